using UnityEngine;

/// <summary>
/// Plays the story: a list of chapters (ChapterSO data read with Resources.Load from
/// "<_chapterFolder>/<name>") run one after the other, episode by episode, and the
/// star-face chapter on request. The first chapters (onboarding) come before the
/// playhead; the others are the chapters shown on the timeline, whose durations add
/// up to the playhead time. Pauses are announced to every listener with the "Pause",
/// "Resume" and "InteractionResume" events (parameter: the PauseType as an int).
/// </summary>
public class Timeline : MonoBehaviour
{
	public enum PauseType
	{
		None,
		Timeline,
		Interaction,
		ChapterSelect
	}

	[SerializeField]
	private string _chapterFolder = "Chapters";

	// every chapter in story order
	[SerializeField]
	private string[] _chapterNames = { "Onboarding", "Chapter1", "Chapter2", "Chapter3", "Chapter4", "Chapter5" };

	// index in _chapterNames of the first chapter on the playhead
	[SerializeField]
	private int _firstPlayheadChapter = 1;

	[SerializeField]
	private string _starFaceChapterName = "StarFace";

	// seconds without a touch in the chapter selection before the interface goes idle
	[SerializeField]
	private float _idleDuration = 5f;

	private ChapterSO[] mChapterData;
	private Chapter[] mChapters;
	private ChapterSO mStarFaceData;

	private Chapter mCurrentChapter;
	/// <summary>
	/// -1 while nothing runs, and for the star face.
	/// </summary>
	private int mCurrentIndex = -1;
	private bool mChapterRunning;
	private bool mStarFace;

	// playhead: the playhead chapter it stands on (count = past the last one) and the
	// seconds the running chapter has played
	private int mPlayheadIndex;
	private float mChapterTime;
	private bool mPendingStart;
	// a clean start waits a frame, until the cleared actors are gone and no longer listen
	private bool mCleanStartPending;
	private int mCleanStartFrame;
	// a stopped chapter keeps its events until the next chapter is announced, so that the
	// listeners clearing up on "ChapterChange" can still complete them
	private Chapter mStoppedChapter;

	private bool mPaused;
	private PauseType mPauseType = PauseType.None;

	private bool mIdle;
	private float mLastInputTime;

	void Awake()
	{
		mChapterData = new ChapterSO[_chapterNames.Length];
		mChapters = new Chapter[_chapterNames.Length];
		for (int i = 0; i < _chapterNames.Length; i++)
		{
			mChapterData[i] = LoadChapter(_chapterNames[i]);
			mChapters[i] = new Chapter(mChapterData[i]);
		}
		mStarFaceData = LoadChapter(_starFaceChapterName);

		// a returning user finds the playhead on the chapter they last played
		mPlayheadIndex = Mathf.Clamp(Singleton<ApplicationController>.Instance.LastChapterIndex, 0, GetPlayheadChapterCount() - 1);
	}

	void OnEnable()
	{
		EventManager.StartListening("EnterNewChapter", OnChapterEntered);
		EventManager.StartListening("ChapterChange", OnChapterEntered);
		EventManager.StartListening("ToggleIdle", OnToggleIdle);
	}

	void OnDisable()
	{
		EventManager.StopListening("EnterNewChapter", OnChapterEntered);
		EventManager.StopListening("ChapterChange", OnChapterEntered);
		EventManager.StopListening("ToggleIdle", OnToggleIdle);
	}

	void Update()
	{
		// Strictly greater, so the clean start runs on a later frame than Begin at the earliest.
		if (mCleanStartPending && Time.frameCount > mCleanStartFrame)
		{
			mCleanStartPending = false;
			mCurrentChapter.CleanStart();
		}

		// A playhead move waits here until the pause is lifted.
		if (mPendingStart && !mPaused)
		{
			StartPlayheadChapter();
		}

		// Chapter time keeps running during an interaction pause, but not during other pauses.
		if ((!mPaused || mPauseType == PauseType.Interaction) && mChapterRunning)
		{
			mChapterTime += Time.deltaTime;
		}

		UpdateIdle();
	}

	private ChapterSO LoadChapter(string chapterName)
	{
		string path = _chapterFolder + "/" + chapterName;
		ChapterSO data = Resources.Load<ChapterSO>(path);
		if (data == null)
		{
			Debug.LogError("Timeline: no chapter data at Resources/" + path);
		}
		return data;
	}

	// Flow
	// ------------------------------------------------

	public void StartOnboarding(bool cleanStart)
	{
		Begin(0, cleanStart);
	}

	// leaves the onboarding for the first chapter of the story
	public void SkipIntro()
	{
		Begin(_firstPlayheadChapter, true);
	}

	// the story again from its first chapter (after the end)
	public void Restart()
	{
		Begin(_firstPlayheadChapter, true);
	}

	public void StartStarFace()
	{
		Begin(-1, true);
	}

	// Called by the running chapter when its last episode has ended
	public void OnChapterComplete()
	{
		mChapterRunning = false;

		// The star face never chains on, and after the last chapter nothing more starts.
		if (!mStarFace && mCurrentIndex + 1 < mChapters.Length)
		{
			Begin(mCurrentIndex + 1, false);
		}
	}

	// Runs chapter index of the list (-1: the star face), after the current one is stopped.
	// A chapter reached by a jump starts clean (the scene's actors cleared, its clean start
	// episode first) and announces "ChapterChange"; the next chapter of the story
	// announces "EnterNewChapter".
	private void Begin(int index, bool cleanStart)
	{
		StopChapter();
		// Any pause is lifted, and "Resume" is announced before the new chapter starts.
		ClearPause(mPauseType);

		if (cleanStart && ActorPool.Instance != null)
		{
			ActorPool.DestroyActors();
		}

		mStarFace = index < 0;
		mCurrentChapter = new Chapter(mStarFace ? mStarFaceData : mChapterData[index]);
		if (!mStarFace)
		{
			// The fresh instance replaces the stored one, so GetChapter returns the running
			// chapter.
			mChapters[index] = mCurrentChapter;
		}
		mCurrentIndex = index;
		mChapterRunning = true;
		mChapterTime = 0f;
		// Example with _firstPlayheadChapter 1: index 3 gives playhead 2, onboarding (0) gives 0,
		// and the star face gives count (past the end).
		mPlayheadIndex = mStarFace ? GetPlayheadChapterCount() : Mathf.Max(0, index - _firstPlayheadChapter);

		EventManager.TriggerEvent(cleanStart ? "ChapterChange" : "EnterNewChapter", mStarFace ? string.Empty : index.ToString(), null);
		if (mStoppedChapter != null)
		{
			mStoppedChapter.DestroyChapterAndEvents();
			mStoppedChapter = null;
		}

		if (cleanStart)
		{
			mCleanStartPending = true;
			mCleanStartFrame = Time.frameCount;
		}
		else
		{
			mCurrentChapter.ProgressiveStart();
		}
	}

	private void StopChapter()
	{
		if (mCurrentChapter != null)
		{
			// a paused chapter ignores the late completion of its events
			mCurrentChapter.Pause();
			mStoppedChapter = mCurrentChapter;
			mCurrentChapter = null;
		}
		mCurrentIndex = -1;
		mChapterRunning = false;
		mStarFace = false;
		mPendingStart = false;
		mCleanStartPending = false;
	}

	private void StartPlayheadChapter()
	{
		Begin(_firstPlayheadChapter + mPlayheadIndex, true);
	}

	private void OnChapterEntered(string parameters, TimeLineEventData e)
	{
		if (string.IsNullOrEmpty(parameters))
		{
			return;
		}

		// Example: "3" with first chapter 1 saves 2; onboarding "0" gives -1 and is not saved; the
		// star face sends an empty string and returns above.
		int playheadIndex = int.Parse(parameters) - _firstPlayheadChapter;
		if (playheadIndex >= 0)
		{
			Singleton<ApplicationController>.Instance.SetLastChapterIndex(playheadIndex);
		}
	}

	// Pause
	// ------------------------------------------------

	public void Pause(PauseType type)
	{
		// The chapter is paused only on the first pause; a later Pause just changes the type and
		// announces again.
		if (!mPaused && mCurrentChapter != null)
		{
			mCurrentChapter.Pause();
		}

		mPaused = true;
		mPauseType = type;
		EventManager.TriggerEvent("Pause", ((int)type).ToString(), null);
	}

	// The user pauses while an interaction holds the timeline
	public void PauseInteraction()
	{
		Pause(PauseType.Timeline);
	}

	// A resume lifts its own kind of pause; leaving the chapter selection lifts any pause,
	// and any resume lifts a pause of no kind.
	public void Resume(PauseType type)
	{
		// Example: while paused for Interaction, Resume(Timeline) is ignored, but
		// Resume(ChapterSelect) lifts it.
		if (mPaused && type != mPauseType && type != PauseType.ChapterSelect && mPauseType != PauseType.None)
		{
			return;
		}

		bool wasPaused = mPaused;
		ClearPause(type);

		if (mPendingStart)
		{
			StartPlayheadChapter();
		}
		else if (wasPaused && mCurrentChapter != null)
		{
			mCurrentChapter.Resume();
		}
	}

	// Goes back from the user's pause to the interaction that holds the timeline
	public void ResumeInteraction(PauseType type)
	{
		if (!mPaused)
		{
			return;
		}

		mPauseType = PauseType.Interaction;
		SetIdle(false);
		EventManager.TriggerEvent("InteractionResume", ((int)type).ToString(), null);
	}

	private void ClearPause(PauseType type)
	{
		if (!mPaused)
		{
			return;
		}

		mPaused = false;
		mPauseType = PauseType.None;
		SetIdle(false);
		EventManager.TriggerEvent("Resume", ((int)type).ToString(), null);
	}

	public bool IsPaused()
	{
		return mPaused;
	}

	public PauseType GetPauseType()
	{
		return mPauseType;
	}

	// a chapter is in progress and the playhead has not been moved away from it
	public bool CanResumeTimeline()
	{
		return mCurrentChapter != null && mChapterRunning && !mStarFace;
	}

	// nothing to go back to from the chapter selection
	public bool ShouldCancelButtonHidden()
	{
		return !CanResumeTimeline();
	}

	// Idle: the chapter selection fades away after a while without a touch
	// ------------------------------------------------

	private void UpdateIdle()
	{
		bool touching = Input.GetMouseButton(0) || Input.touchCount > 0;

		// The idle timer restarts on any touch, and whenever the timeline is not paused in the
		// chapter selection.
		if (touching || !mPaused || mPauseType != PauseType.ChapterSelect)
		{
			mLastInputTime = Time.time;
			if (touching)
			{
				SetIdle(false);
			}
		}
		else if (Time.time - mLastInputTime > _idleDuration)
		{
			SetIdle(true);
		}
	}

	private void SetIdle(bool idle)
	{
		// mIdle changes only through the ToggleIdle listener, so this compares against the last
		// announced state.
		if (idle != mIdle)
		{
			EventManager.TriggerEvent("ToggleIdle", idle.ToString(), null);
		}
	}

	private void OnToggleIdle(string parameters, TimeLineEventData e)
	{
		mIdle = bool.Parse(parameters);
	}

	// Chapters and playhead
	// ------------------------------------------------

	public Chapter GetCurrentChapter()
	{
		return mCurrentChapter;
	}

	public Chapter GetChapter(int index)
	{
		return index >= 0 && index < mChapters.Length ? mChapters[index] : null;
	}

	public bool GetPlayheadStarted()
	{
		return mCurrentChapter != null && mChapterRunning;
	}

	public int GetPlayheadChapterCount()
	{
		return mChapters.Length - _firstPlayheadChapter;
	}

	public Chapter[] GetPlayheadChapters()
	{
		Chapter[] chapters = new Chapter[GetPlayheadChapterCount()];
		System.Array.Copy(mChapters, _firstPlayheadChapter, chapters, 0, chapters.Length);
		return chapters;
	}

	public Chapter GetPlayheadChapter(int index)
	{
		return index >= 0 && index < GetPlayheadChapterCount() ? mChapters[_firstPlayheadChapter + index] : null;
	}

	public int GetPlayheadChapterIndex()
	{
		return mPlayheadIndex;
	}

	// Moves the playhead to the start of a chapter; it plays once the timeline is not paused
	public void SetPlayheadChapter(int index)
	{
		StopChapter();
		mPlayheadIndex = Mathf.Clamp(index, 0, GetPlayheadChapterCount() - 1);
		mChapterTime = 0f;
		mPendingStart = true;
	}

	// seconds from the start of the first playhead chapter; index == count gives the end
	public float GetPlayheadChapterStartTime(int index)
	{
		float time = 0f;
		// Adds the durations of the playhead chapters before index; an index above count is
		// treated as count.
		for (int i = 0, l = Mathf.Min(index, GetPlayheadChapterCount()); i < l; i++)
		{
			time += GetPlayheadChapter(i).GetTime().GetDuration();
		}
		return time;
	}

	public float GetPlayheadTime()
	{
		return GetPlayheadChapterStartTime(mPlayheadIndex) + mChapterTime;
	}

	// the time in the history of the universe the playhead shows
	public TimeBlendOutput GetPlayheadTimeData()
	{
		Chapter chapter = GetPlayheadChapter(mPlayheadIndex);
		if (chapter == null)
		{
			// Past the last chapter (the star face), the end of the last chapter is shown.
			return GetPlayheadChapter(GetPlayheadChapterCount() - 1).GetTime().Evaluate(1f);
		}

		float duration = chapter.GetTime().GetDuration();
		// A chapter with zero duration shows its end.
		return chapter.GetTime().Evaluate(duration > 0f ? mChapterTime / duration : 1f);
	}
}
