/*
 * Lets the user browse chapters on a horizontal scroller that stays in step with the ViewTimeline
 * overlay, and then resume, replay or explore the chosen chapter. OnShowStart picks a starting
 * index and builds the scroller from the playhead chapters plus one extra star-selfie entry. After
 * that, buttons, drags and MoveToChapter change _currentChapterIndex, tween the overlay's time to
 * that chapter's start and move the scroller to match. _startChapterIndex keeps the chapter the
 * playhead was on when the view was shown, and UpdateButtons and HandlePlayPressed compare against
 * it. The three drag handlers share _isDragging and _dragStartPosition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UView;
using DG.Tweening;

public class ViewChapterSelection : AbstractLocationView, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    /// <summary>
    /// Fraction of the view's width that a released drag must pass to step to a neighbouring
    /// chapter; a shorter drag snaps back to the current chapter.
    /// </summary>
    private const float kMinScrollAmount = 0.1f;
    /// <summary>
    /// Scroller position treated as the star-selfie entry; Play, the CTA buttons and the visibility
    /// of Play and Replay all test against it.
    /// </summary>
    private const int kStarSelfieChapterIndex = 5;

    [SerializeField] private Button _buttonPlay;
    [SerializeField] private Button _buttonReplay;
    [SerializeField] private Button _buttonNext;
    [SerializeField] private Button _buttonPrev;
    [SerializeField] private Button _buttonClose;
    [SerializeField] private Button _buttonMenu;
    [SerializeField] private RectTransform _dragHitArea;
    [SerializeField] private ChapterHorizontalScroll _chapterScroll;
    [SerializeField] private ChapterSO _chapterStarSelfie;
    [SerializeField] private float _idleDuration = 5f;
    [SerializeField] private AudioLibraryReference _timelineScrollAudio;
    [Header("Tweens")]
    [SerializeField] private DOTweenVO _tweenChange = new DOTweenVO(0.3f, 0f, Ease.InOutQuint);
    [SerializeField] private DOTweenVO _tweenRestore = new DOTweenVO(0.3f, 0f, Ease.InOutQuint);
    [SerializeField] private Ease _easeMouseRelease = Ease.OutQuint;

    private RectTransform _rectTransform;
    private Timeline _timeline;
    private ViewAnimationController _animation;
    private ViewTimeline _viewTimeline;
    /// <summary>
    /// Chapter the playhead sat on when the view was shown, or the chapter count when that index
    /// had no chapter.
    /// </summary>
    private int _startChapterIndex;
    private int _currentChapterIndex;
    private bool _isDragging;
    private Vector2 _dragStartPosition;

    /// <summary>
    /// The ViewTimeline overlay is opened, if it is not already open, before the FindObjectOfType
    /// lookups below. The show animation is held at its first frame so the view starts hidden.
    /// </summary>
    protected override void OnCreate()
    {
        if (!_controller.IsOverlayOpen<ViewTimeline>())
        {
            _controller.OpenOverlay<ViewTimeline>();
        }

        _timeline = FindObjectOfType<Timeline>();
        _viewTimeline = FindObjectOfType<ViewTimeline>();
        _rectTransform = GetComponent<RectTransform>();
        _animation = GetComponent<ViewAnimationController>();
        _animation.SampleAndHold("ChapterSelectionShow", 0f);

        _buttonPlay.onClick.AddListener(HandlePlayPressed);
        _buttonReplay.onClick.AddListener(HandleReplayPressed);
        _buttonNext.onClick.AddListener(HandleNextPressed);
        _buttonPrev.onClick.AddListener(HandlePrevPressed);
        _buttonClose.onClick.AddListener(HandleClosePressed);
        _buttonMenu.onClick.AddListener(HandleMenuPressed);

        EventManager.StartListening("ToggleIdle", OnToggleIdle);
    }

    protected override void OnShowStart(object data = null)
    {
        Singleton<AnalyticsController>.Instance.TrackScreen("Chapter Select");
		Singleton<ApplicationController>.Instance.SetHasSeenTimelinePrompt(true);
		// Index priority: an int passed as data wins (for example the chapter index
		// ViewDiscoverQuestions passes back). Otherwise index 4 is used when arriving from
		// ViewEnd, and in every other case the playhead's chapter.
		_currentChapterIndex = _startChapterIndex = _timeline.GetPlayheadChapterIndex();
		// Close is hidden when arriving from ViewEnd, or when the timeline asks for the cancel
		// button to be hidden.
		_buttonClose.gameObject.SetActive(_controller.lastLocation != typeof(ViewEnd) && !_timeline.ShouldCancelButtonHidden());

        if (data is int)
        {
            _currentChapterIndex = (int)data;
        }
        else if (_controller.lastLocation == typeof(ViewEnd))
        {
            _currentChapterIndex = 4;
        }

        // When the timeline gives no chapter for the index, both indices fall back to the chapter
        // count. That is the position of the star-selfie entry appended below.
        if (_timeline.GetPlayheadChapter(_currentChapterIndex) == null)
        {
            _currentChapterIndex = _startChapterIndex = _timeline.GetPlayheadChapterCount();
        }

        List<Chapter> chapters = new List<Chapter>(_timeline.GetPlayheadChapters());
        // The star-selfie entry goes last, so with N playhead chapters it sits at index N, which
        // is the upper bound that MoveToChapter clamps to.
        chapters.Add(new Chapter(_chapterStarSelfie));

        // The scroller is made non-interactive; its position is set by this view's drag handlers
        // and by MoveToChapter.
        _chapterScroll.interactable = false;
        _chapterScroll.Init(chapters.ToArray(), _currentChapterIndex);

        // Every display's CTA button routes to HandleCTAPressed, which checks the scroller's
        // current child rather than which button fired.
        for (int i = 0, iLen = _chapterScroll.displays.Length; i < iLen; i++)
        {
            _chapterScroll.displays[i].buttonCTA.onClick.AddListener(HandleCTAPressed);
        }

        UpdateButtons();

        // From ViewMain, the overlay's time tweens to the chapter start and the full show
        // animation plays. From anywhere else, the time is set at once and the fast animation
        // plays. In both cases OnShowComplete runs after the duration the animation returns.
        if (_controller.lastLocation == typeof(ViewMain))
        {
            _viewTimeline.MoveTimeTo(_timeline.GetPlayheadChapterStartTime(_currentChapterIndex), _tweenRestore.time, _tweenRestore.ease);
            float delay = _animation.Play("ChapterSelectionShow");
            Invoke("OnShowComplete", delay);
        }
        else
        {
            _viewTimeline.time = _timeline.GetPlayheadChapterStartTime(_currentChapterIndex);
            float delay = _animation.Play("ChapterSelectionShowFast");
            Invoke("OnShowComplete", delay);
        }
    }

    protected override void OnHideStart()
    {
        EventManager.StopListening("ToggleIdle", OnToggleIdle);

        // Returning to ViewMain tweens the overlay's time back to the playhead time. Once the
        // playhead has started, the target is moved forward by the tween's own duration.
        if (_controller.targetLocation == typeof(ViewMain))
        {
            float delayOffset = _timeline.GetPlayheadStarted() ? _tweenRestore.time : 0f;
            _viewTimeline.MoveTimeTo(_timeline.GetPlayheadTime() + delayOffset, _tweenRestore.time, _tweenRestore.ease);
            float delay = _animation.Play("ChapterSelectionHide");
            Invoke("OnHideComplete", delay);
        }
        else
        {
            float delay = _animation.Play("ChapterSelectionHideFast");
            Invoke("OnHideComplete", delay);
        }
    }

    protected override void OnBack()
    {
        // Resumes the event responder with false. HandlePlayPressed uses this path when the
        // selected chapter is the one already playing.
        FindObjectOfType<ViewEventResponder>().Resume(false);
    }

    protected override void Update()
    {
        // Base Update is skipped while a drag is in progress and whenever the view is not Active.
        if (state != ViewState.Active || _isDragging)
        {
            return;
        }

        base.Update();
    }

    public override int GetSiblingIndex(Transform viewParent, ViewDisplayMode displayMode)
    {
        return -1;
    }

    public void OnBeginDrag(PointerEventData data)
    {
        // A drag counts only when the pointer entered the hit area's own transform, not one of its
        // children. The start point is stored in the view's local space either way.
        _isDragging = data.pointerEnter.transform == _dragHitArea;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, data.position, data.pressEventCamera, out _dragStartPosition);
    }

    public void OnDrag(PointerEventData data)
    {
        if (!_isDragging)
        {
            return;
        }

        // Worked example: a drag of a quarter width to the right gives 0.25, so direction is -1
        // and the end time is the previous chapter's start. The time moves a quarter of the way
        // there and the scroller shows current minus 0.25. The neighbour index is clamped to
        // 0..count, and LerpUnclamped lets drags longer than a full width overshoot the neighbour.
        float scrollDelta = GetScrollDelta(data);
        int direction = scrollDelta > 0f ? -1 : 1;
        float startTime = _timeline.GetPlayheadChapterStartTime(_currentChapterIndex);
        float endTime = _timeline.GetPlayheadChapterStartTime(Mathf.Clamp(_currentChapterIndex + direction, 0, _timeline.GetPlayheadChapterCount()));

        _viewTimeline.time = Mathf.LerpUnclamped(startTime, endTime, Mathf.Abs(scrollDelta));
        _chapterScroll.scroll = _currentChapterIndex - scrollDelta;
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (!_isDragging)
        {
            return;
        }

        float scrollDelta = GetScrollDelta(data);
        // A release beyond ±0.1 steps one chapter against the drag direction: 0.3 goes to the
        // previous chapter, -0.3 to the next. Inside that band the direction is 0, and force makes
        // MoveToChapter still tween back to the current chapter's start.
        int direction = scrollDelta > kMinScrollAmount ? -1 : scrollDelta < -kMinScrollAmount ? 1 : 0;
        _isDragging = false;
        MoveToChapter(_currentChapterIndex + direction, true, Mathf.Abs(scrollDelta), _easeMouseRelease);
    }

    private void OnToggleIdle(string parameters, TimeLineEventData e)
    {
        // parameters must parse as a bool; "true" plays the idle-in animation, anything that
        // parses as false plays idle-out.
        bool isIdle = bool.Parse(parameters);

        if (isIdle)
        {
            _animation.Play("ChapterSelectionIdleIn");
        }
        else
        {
            _animation.Play("ChapterSelectionIdleOut");
        }
    }

    /// <summary>
    /// Returns the horizontal offset from the drag start as a fraction of the view's width,
    /// positive to the right; for example, 300 units on a 1200-wide view gives 0.25. It returns 0
    /// when the pointer cannot be mapped into the rectangle.
    /// </summary>
    private float GetScrollDelta(PointerEventData data)
    {
        Vector2 localCursor;

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, data.position, data.pressEventCamera, out localCursor))
        {
            return (localCursor - _dragStartPosition).x / _rectTransform.rect.width;
        }
        else
        {
            return 0f;
        }
    }

    private void HandlePlayPressed()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        // Uses the scroller's child index, not _currentChapterIndex, to detect the star-selfie
        // entry.
        if (_chapterScroll.childIndex == kStarSelfieChapterIndex)
        {
            HandleStarSelfie();
        }
        else
        {
            Singleton<AnalyticsController>.Instance.TrackButton("Play Chapter", _currentChapterIndex.ToString());

            // On the chapter that was already playing, Play only resumes; on any other chapter,
            // HandleResume moves the playhead first.
            if (_currentChapterIndex == _startChapterIndex)
            {
                OnBack();
            }
            else
            {
                HandleResume();
            }
        }
    }

    private void HandleReplayPressed()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Replay Chapter", _currentChapterIndex.ToString());
        HandleResume();
    }

    /// <summary>
    /// Closes the hints overlay if it is open, points the playhead at the selected chapter, then
    /// resumes the event responder.
    /// </summary>
    private void HandleResume()
    {
        if (_controller.IsOverlayOpen<ViewHints>())
        {
            _controller.CloseOverlay<ViewHints>();
        }

        _timeline.SetPlayheadChapter(_currentChapterIndex);
        FindObjectOfType<ViewEventResponder>().Resume();
    }

    private void HandleClosePressed()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Close");
        OnBack();
    }

    private void HandleNextPressed()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Next Chapter", (_currentChapterIndex + 1).ToString());
        MoveToChapter(_currentChapterIndex + 1);
    }

    private void HandlePrevPressed()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Previous Chapter", (_currentChapterIndex - 1).ToString());
        MoveToChapter(_currentChapterIndex - 1);
    }

    private void HandleMenuPressed()
    {
        // Menu and CTA also respond while the view is Showing, unlike Play, Replay, Next, Prev and
        // Close.
        if (state != ViewState.Active && state != ViewState.Showing)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Menu");
        CloseOverlay<ViewTimeline>();
        // The menu receives the selected chapter index.
        ChangeLocation<ViewMenu>(_currentChapterIndex);
    }

    private void HandleCTAPressed()
    {
        if (state != ViewState.Active && state != ViewState.Showing)
        {
            return;
        }

        if (_chapterScroll.childIndex == kStarSelfieChapterIndex)
        {
            HandleStarSelfie();
        }
        else
        {
            Singleton<AnalyticsController>.Instance.TrackButton("Discover");
            CloseOverlay<ViewTimeline>();
            ChangeLocation<ViewDiscoverQuestions>(_currentChapterIndex);
        }
    }

    private void HandleStarSelfie()
    {
        if (state != ViewState.Active)
        {
            return;
        }

        Singleton<AnalyticsController>.Instance.TrackButton("Star Selfie");
        FindObjectOfType<Timeline>().StartStarFace();
        _controller.CloseAllOverlays();
        ChangeLocation<ViewStarFace>(kStarSelfieChapterIndex);
    }

    private void MoveToChapter(int index, bool force = false, float startOffset = 0f, Ease easeOverride = Ease.Unset)
    {
        // The index is clamped to 0..chapter count inclusive, where the top value is the
        // star-selfie slot; for example, with count 5 an index of 6 becomes 5. Without force, an
        // unchanged index does nothing. Drags pass force so that a short release still snaps back.
        index = Mathf.Clamp(index, 0, _timeline.GetPlayheadChapterCount());

        if (index == _currentChapterIndex && !force)
        {
            return;
        }

        // If the previous tween is still running, the scroller first jumps to the old index before
        // the new move starts.
        if (DOTween.IsTweening(_viewTimeline, true))
        {
            _chapterScroll.JumpTo(_currentChapterIndex);
        }

        bool changed = _currentChapterIndex != index;
        _currentChapterIndex = index;
        Ease ease = easeOverride == Ease.Unset ? _tweenChange.ease : easeOverride;
        // Any running tween is killed, and the new one is tagged with _viewTimeline as its id, so
        // the next call can detect and kill it and two tweens never drive the time at once.
        DOTween.Kill(_viewTimeline);
        DOTween.To(() => _viewTimeline.time, x => _viewTimeline.time = x, _timeline.GetPlayheadChapterStartTime(index), _tweenChange.time).SetEase(ease).SetId(_viewTimeline);

        // The scroll sound plays only when the index actually changed, not on a snap-back.
        if (changed)
        {
            Singleton<SoundController>.Instance.PlayUISound(_timelineScrollAudio.GetClip());
        }

        _chapterScroll.MoveTo(_currentChapterIndex, _tweenChange.time, ease);
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        // Prev is disabled at 0 and Next at the chapter count. Replay is enabled only on the
        // chapter that was playing. Play is enabled elsewhere, or on that chapter only when the
        // timeline can resume. Both Play and Replay are hidden on index 5.
        _buttonPrev.GetComponent<DisableButton>().IsButtonEnabled = _currentChapterIndex > 0;
        _buttonNext.GetComponent<DisableButton>().IsButtonEnabled = _currentChapterIndex < _timeline.GetPlayheadChapterCount();
        _buttonReplay.GetComponent<DisableButton>().IsButtonEnabled = _currentChapterIndex == _startChapterIndex;
        _buttonPlay.GetComponent<DisableButton>().IsButtonEnabled = _currentChapterIndex != _startChapterIndex || _timeline.CanResumeTimeline();
        _buttonReplay.gameObject.SetActive(_currentChapterIndex != kStarSelfieChapterIndex);
        _buttonPlay.gameObject.SetActive(_currentChapterIndex != kStarSelfieChapterIndex);
    }
}
