/*
 * Runs an intro sequence and drives chapter text and text-to-speech voiceover from a JSON file
 * mapping each chapter title to a list of sentences. Update steps a small state machine: wait
 * loadingTime, fade the loading title out while the intro text fades in, then show the start
 * button. Pressing it fades the intro panel out and raises a one-shot finished flag. Chapters are
 * addressed by their position in the dictionary's enumeration order, and TtsHelper's completion
 * callback clears mSpeaking and is forwarded through VOCallbackEvent.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

using UnityEngine.UI;
using UnityEngine.Events;

public class UIController : MonoBehaviour {

	public delegate void VOCallback(bool val);
	public static event VOCallback VOCallbackEvent;

	public Button startBtn;
	public Text loadingTitle;
	public Text introText;
	public Image introPanel;
	public Text contentText;
	public Text titleText;
	public float timeScale = 2.0f;
	public float fadeoutTime = 3.0f;
	public float loadingTime = 3.0f;
	public GameObject backpanel;
	public TextAsset textFile;
	public TtsHelper ttsHelper;

	/// <summary>
	/// Start time of the current phase; reset on each state change, on the start button and in
	/// showText.
	/// </summary>
	float mTime;
	/// <summary>
	/// timeScale seconds per 96 characters of a sentence; e.g. 192 characters with timeScale 2
	/// gives 4.
	/// </summary>
	float mSentenceLength;

	Dictionary<string, List<string>> mText;
	string mChapterTitle;
	int mChapterIndex = 0;
	int mContentIndex = 0;
	/// <summary>
	/// 0 waits for loadingTime, 1 fades the loading title, 2 leaves the start button shown.
	/// </summary>
	int mState;
	bool mFadeout;
	bool mSpeaking;
	bool mIntroFinish;

	// Use this for initialization
	void Awake () {

		// parse intro text
		var json = JSON.Parse(textFile.text);
		mText = new Dictionary<string, List<string>>();

		// the length of first-chapter's text is used to determine the length of loading
		int chapterIndex = 0;

		foreach (KeyValuePair<string, JSONNode> chapter in json)
		{
			string key = chapter.Key;
			List<string> value = new List<string>();

			foreach (var sentence in chapter.Value)
			{
				// first chapter length
				if (chapterIndex == 0 && value.Count == 0)
				{
					// Only the first sentence of the first chapter sets mSentenceLength here.
					mSentenceLength = timeScale * (((string)sentence.Value).Length / 96.0f);
				}
				
				value.Add( (string)sentence.Value );
			}

			mText[key] = value;

			// the first chapter title
			if (chapterIndex == 0)
				mChapterTitle = key;

			chapterIndex++;
		}

		// record current time
		mTime = Time.time;
		mChapterIndex = 0;
		mContentIndex = 0;

		// register callback
		TtsHelper.SpeakCallbackEvent += speakCallback;
		// add button click callback

		startBtn.onClick.AddListener(OnStartBtn);
		mTime = Time.time;

		backpanel.SetActive(false);
		titleText.text = string.Empty;
		contentText.text = string.Empty;
		introText.color = new Color(1, 1, 1, 0);

		startBtn.gameObject.SetActive(false);

	}

	void OnDestroy () {
		TtsHelper.SpeakCallbackEvent -= speakCallback;
	}

	void OnStartBtn()
	{
		// Ignores further presses while the fade is already running.
		if (!mFadeout)
		{
			mFadeout = true;
			mTime = Time.time;
			startBtn.gameObject.SetActive(false);
		}
	}

	// Update is called once per frame
	void Update () {

		// This fade runs alongside the mState machine; once fadeoutTime passes it hides the panel
		// and sets mIntroFinish.
		if (mFadeout)
		{
			if (Time.time - mTime <= fadeoutTime)
			{
				float val = 1f - (Time.time - mTime) / fadeoutTime;
				introText.color = new Color(1, 1, 1, val);
				introPanel.color = new Color(0.1f, 0.1f, 0.1f, val);
			}
			else
			{
				introPanel.gameObject.SetActive(false);
				mFadeout = false;
				mIntroFinish = true;
			}
		}

		if (mState == 0)
		{
			// fadeout
			float progress = (Time.time - mTime) / loadingTime;

			if (progress > 1)
			{
				Debug.Log("fadeout loading title");

				mState = 1;
				mTime = Time.time;
			}
		}
		else if (mState == 1)
		{
			// title fadeout
			float progress = (Time.time - mTime) / fadeoutTime;

			// fadeout title, [1, 4] exponetial
			loadingTitle.color = new Color(1, 1, 1, Mathf.Pow(1f - progress, 4.0f));
			introText.color = new Color(1, 1, 1, Mathf.Sqrt(progress));

			if (progress > 1)
			{
				mState = 2;
				mTime = Time.time;
				startBtn.gameObject.SetActive(true);
			}

		}

	}

	public bool isSpeaking()
	{
		return mSpeaking;
	}

	void speakCallback (bool val)
	{
		mSpeaking = false;

		if (VOCallbackEvent != null)
			VOCallbackEvent(val);
	}

	public void setComponentActive(bool val)
	{
		backpanel.SetActive(val);
	}

	/// <summary>
	/// Finds the title by counting down through the dictionary; a chapter past the end leaves it
	/// empty. Shows the back panel with the title and hides the content text.
	/// </summary>
	public void setCurrentChapter(int chapter)
	{
		string title = string.Empty;

		int chapterIndex = chapter;

		foreach (KeyValuePair<string, List<string>> entry in mText)
		{
			if (chapter == 0)
			{
				title = entry.Key;
				break;
			}
			chapter--;
		}

		mChapterIndex = chapterIndex;
		mChapterTitle = title;
		mContentIndex = 0;
		titleText.text = mChapterTitle;

		backpanel.SetActive(true);
		contentText.gameObject.SetActive(false);
		titleText.color = new Color(titleText.color.r, titleText.color.g, titleText.color.b, 1);
	}

	public void speakNextVoiceover()
	{
		mSpeaking = true;

		// Once a chapter's sentences run out, moves to the next chapter and recurses, so empty
		// chapters are skipped; after the last chapter nothing is spoken.
		if (mContentIndex < mText[mChapterTitle].Count)
		{
			string sentence = mText[mChapterTitle][mContentIndex++];
			Debug.Log("speak: " + sentence);
			ttsHelper.Speak(sentence);
		}
		else if (mChapterIndex + 1 < mText.Count)
		{
			setCurrentChapter(mChapterIndex + 1);
			speakNextVoiceover();
		}
	}

	public void setVoiceoverIndex(int index)
	{
		mContentIndex = index;
	}

	/// <summary>
	/// Sets mContentIndex to index but leaves mChapterTitle and mChapterIndex unchanged.
	/// </summary>
	public void speak(int chapter, int index)
	{
		string title = string.Empty;

		mContentIndex = index;

		foreach (KeyValuePair<string, List<string>> entry in mText)
		{
			if (chapter == 0)
			{
				title = entry.Key;
				break;
			}
			chapter--;
		}

		mSpeaking = true;

		Debug.Log("speak: " + mText[title][index]);
		ttsHelper.Speak(mText[title][index]);
	}

	/// <summary>
	/// A new chapter index replaces the text with its first sentence at full alpha; the same index
	/// appends the sentence at mContentIndex after a blank line without advancing mContentIndex.
	/// </summary>
	public void showText(int index)
	{
		if (index != mChapterIndex)
		{
			mChapterIndex = index;
			mContentIndex = 0;

			foreach (KeyValuePair<string, List<string>> entry in mText)
			{
				if (index == 0)
				{
					mChapterTitle = entry.Key;
					break;
				}
				index--;
			}

			titleText.text = mChapterTitle;
			contentText.text = mText[mChapterTitle][mContentIndex];
			mSentenceLength = timeScale * (contentText.text.Length / 96.0f);
			contentText.color = new Color(contentText.color.r, contentText.color.g, contentText.color.b, 1);
			titleText.color = new Color(titleText.color.r, titleText.color.g, titleText.color.b, 1);

		}
		else
		{
			// continuous
			string sentence = mText[mChapterTitle][mContentIndex];

			mSentenceLength = timeScale * (sentence.Length / 96.0f);

			contentText.text += "\r\n\r\n" + sentence;
		}

		mTime = Time.time;
	}

	/// <summary>
	/// Returns true once after the intro fade ends, then false until it ends again.
	/// </summary>
	public bool isIntroFinished()
	{
		bool val = mIntroFinish;
		mIntroFinish = false;

		return val;
	}
}
