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

	float mTime;
	float mSentenceLength;

	Dictionary<string, List<string>> mText;
	string mChapterTitle;
	int mChapterIndex = 0;
	int mContentIndex = 0;
	int mState;
	bool mFadeout;
	bool mSpeaking;
	bool mIntroFinish;

	// Use this for initialization
	void Awake () {

		// parse intro text
		var N = JSON.Parse(textFile.text);
		mText = new Dictionary<string, List<string>>();

		// the length of first-chapter's text is used to determine the length of loading
		int q = 0;

		foreach (KeyValuePair<string, JSONNode> p in N)
		{
			string key = p.Key;
			List<string> value = new List<string>();

			foreach (var q2 in p.Value)
			{
				// first chapter length
				if (q == 0 && value.Count == 0)
				{
					mSentenceLength = timeScale * (((string)q2.Value).Length / 96.0f);
				}
				
				value.Add( (string)q2.Value );
			}

			mText[key] = value;

			// the first chapter title
			if (q == 0)
				mChapterTitle = key;

			q++;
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
		if (!mFadeout)
		{
			mFadeout = true;
			mTime = Time.time;
			startBtn.gameObject.SetActive(false);
		}
	}

	// Update is called once per frame
	void Update () {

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
			float p = (Time.time - mTime) / loadingTime;

			if (p > 1)
			{
				Debug.Log("fadeout loading title");

				mState = 1;
				mTime = Time.time;
			}
		}
		else if (mState == 1)
		{
			// title fadeout
			float p = (Time.time - mTime) / fadeoutTime;

			// fadeout title, [1, 4] exponetial
			loadingTitle.color = new Color(1, 1, 1, Mathf.Pow(1f - p, 4.0f));
			introText.color = new Color(1, 1, 1, Mathf.Sqrt(p));

			if (p > 1)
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

	public void setCurrentChapter(int chapter)
	{
		string s = string.Empty;

		int chapter2 = chapter;

		foreach (KeyValuePair<string, List<string>> q in mText)
		{
			if (chapter == 0)
			{
				s = q.Key;
				break;
			}
			chapter--;
		}

		mChapterIndex = chapter2;
		mChapterTitle = s;
		mContentIndex = 0;
		titleText.text = mChapterTitle;

		backpanel.SetActive(true);
		contentText.gameObject.SetActive(false);
		titleText.color = new Color(titleText.color.r, titleText.color.g, titleText.color.b, 1);
	}

	public void speakNextVoiceover()
	{
		mSpeaking = true;

		if (mContentIndex < mText[mChapterTitle].Count)
		{
			string s = mText[mChapterTitle][mContentIndex++];
			Debug.Log("speak: " + s);
			ttsHelper.Speak(s);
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

	public void speak(int chapter, int index)
	{
		string s = string.Empty;

		mContentIndex = index;

		foreach (KeyValuePair<string, List<string>> q in mText)
		{
			if (chapter == 0)
			{
				s = q.Key;
				break;
			}
			chapter--;
		}

		mSpeaking = true;

		Debug.Log("speak: " + mText[s][index]);
		ttsHelper.Speak(mText[s][index]);
	}

	public void showText(int index)
	{
		if (index != mChapterIndex)
		{
			mChapterIndex = index;
			mContentIndex = 0;

			foreach (KeyValuePair<string, List<string>> q in mText)
			{
				if (index == 0)
				{
					mChapterTitle = q.Key;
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
			string s = mText[mChapterTitle][mContentIndex];

			mSentenceLength = timeScale * (s.Length / 96.0f);

			contentText.text += "\r\n\r\n" + s;
		}

		mTime = Time.time;
	}

	public bool isIntroFinished()
	{
		bool val = mIntroFinish;
		mIntroFinish = false;

		return val;
	}
}
