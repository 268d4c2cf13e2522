/*
 * Shows the timeline overlay: the current time readout, a rendered timeline, subtitles, pause and
 * chapter buttons, a camera button, and an upward drag gesture that opens chapter selection. Its
 * state comes from the Timeline object. Update follows the playhead while it plays, and MoveTimeTo
 * tweens the displayed time while paused. EventManager events from timeline episodes drive the
 * intro stages, the first-use prompt, interaction pauses and idle hiding. Subscriptions made in
 * OnCreate are removed in OnHideStart. The pause flags _paused, _interaction, _dragging,
 * _forceIdle and _touchEnabled gate every input handler.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UView;
using System.Collections;
using DG.Tweening;
using UnityEngine.EventSystems;


public class ViewTimeline : AbstractView, IBeginDragHandler, IDragHandler, IEndDragHandler
{

    /// <summary>
    /// Drag progress, in the 0–0.35 range used by OnDrag, at or above which releasing the drag
    /// pauses for chapter select; that is about 23 px of upward drag.
    /// </summary>
    const float kDragTrigger = 0.08f;


    // Interface
    // ------------------------------------------------

    // View Components
    [Header("Components")]
    [SerializeField] TimelineRenderer _timelineRenderer;
    [SerializeField] TextMeshProUGUI _textTime;
    [SerializeField] TextMeshProUGUI _textUnit;
    [SerializeField] TextMeshProUGUI _textSubtitles;
    [SerializeField] RectTransform _container;
    [SerializeField] RectTransform _containerSubtitles;
    [SerializeField] RectTransform _containerChevron;
    [SerializeField] ViewAnimationController _animationChevron;
    [SerializeField] CanvasGroup _promptTextGroup;
    [SerializeField] ChapterScrollSFX _scrollSFX;
    [SerializeField] Button _buttonCamera;
    [SerializeField] Button _buttonPause;
    [SerializeField] Button _buttonChapters;
    [SerializeField] Image _imageCameraFlash;
    [SerializeField] Image _imagePause;
    [SerializeField] ComponentCameraPreview _imagePreview;


    // View Settings
    [Header("Settings")]
    [SerializeField] Sprite _spritePlay;
    [SerializeField] Sprite _spritePause;
    /// <summary>
    /// Number of zeros shown when the time value is empty or "0"; a fractional part fades in the
    /// last zero (see UpdateTime).
    /// </summary>
    [SerializeField] float _zerosAnimation;

    // Private Variables
    // ------------------------------------------------
    bool _touchEnabled;
    bool _paused;
    /// <summary>
    /// True during a timeline interaction, so the pause button still works even though _paused is
    /// set.
    /// </summary>
    bool _interaction;
    /// <summary>
    /// Scroll sound effects follow time changes only while this is true, which is after the pause
    /// animation has finished and until resume starts.
    /// </summary>
    bool _sfxEnabled;
    float _time;
    Timeline _timeline;
    RectTransform _rectTransform;
    RectTransform _imagePreviewTransform;
    ViewAnimationController _animation;
    Vector2 _dragStartPosition;
    /// <summary>
    /// Drag progress from OnDrag, reused by EnterPause to continue the up animation from where the
    /// drag left it.
    /// </summary>
    float _dragDelta;
    bool _dragging;
    bool _isIdle;
    /// <summary>
    /// Set by HideTimeline; it blocks dragging and idle toggling until OnHideStart clears it.
    /// </summary>
    bool _forceIdle;


    // View Setup
    // ------------------------------------------------
    [Header("Tweens")]
    [SerializeField] DOTweenVO _tweenPrompt = new DOTweenVO(1f, 4f, Ease.InExpo);


    protected override void OnCreate ()
    {
        _rectTransform = GetComponent<RectTransform>();
        _imagePreviewTransform = _imagePreview.GetComponent<RectTransform>();
        _containerChevron.gameObject.SetActive(false);

        _timeline = FindObjectOfType<Timeline>();
        _animation = GetComponent<ViewAnimationController>();

		// timeline renderer
        var chapters = _timeline.GetPlayheadChapters();
        var list = new System.Collections.Generic.List<Chapter>(chapters);
        // The renderer gets the chapter list with its last chapter appended a second time; the
        // scroll SFX gets the plain array.
        list.Add(chapters[chapters.Length-1]);
        _timelineRenderer.Setup(list);
        _scrollSFX.Setup(chapters);

		// add button events
        _buttonPause.onClick.AddListener(HandlePausePressed);
        _buttonChapters.onClick.AddListener(HandleChaptersPressed);
		_buttonCamera.onClick.AddListener(HandleCameraPressed);

		// start values
		_paused = _timeline.IsPaused();
        _containerSubtitles.gameObject.SetActive(Singleton<ApplicationController>.Instance.SubtitlesEnabled);
        _imageCameraFlash.enabled = false;
        _imagePreview.gameObject.SetActive(false);

        Singleton<VoiceOverController>.Instance.EventSubtitleChanged += HandleSubtitleChanged;

        // Hanlder Events
        EventManager.StartListening("InteractionStart", OnInteractionStart);
        EventManager.StartListening("InteractionStop", OnInteractionStop);
        EventManager.StartListening("ShowTimelinePrompt", OnShowTimelinePrompt);
        EventManager.StartListening("SetTimelineStage", OnSetTimelineStage);
        EventManager.StartListening("ToggleIdle", OnToggleIdle);
        EventManager.StartListening("HideTimeline", HideTimeline);

    }

    protected override void OnShowStart (object data)
    {
        const bool allowForceShow = true;

        _sfxEnabled = false;

		// update values
        _time = _timeline.GetPlayheadTime();
        _timelineRenderer.Render(_time);
        UpdateTime();
        HandleSubtitleChanged(Singleton<VoiceOverController>.Instance.currentSubtitle);

        // Only a boxed true counts as a force-show; null, false or any other data does not.
        bool forceShow = data is bool && (bool)data == allowForceShow;


        // Returning via welcome back jumps straight to the final intro stage; a paused timeline
        // with no force-show plays the normal show animation with touch and SFX on; otherwise it
        // starts at intro stage 1 with touch off until stage 2 arrives.
        if(this._controller.currentLocation is ViewWelcomeBack) {
            _touchEnabled = true;
            _animation.SampleAndHold(Singleton<ApplicationController>.Instance.SubtitlesEnabled ? "TimelineIntroStage3Subtitles" : "TimelineIntroStage3", 1f);
            OnShowComplete();

        } else if(_timeline.IsPaused() && !forceShow) {
            _touchEnabled = true;
            _sfxEnabled = true;
            _animation.SampleAndHold("TimelineShow", 0f);
            var duration = _animation.Play("TimelineShow");
            Invoke("OnShowComplete", duration);

        } else {
            _touchEnabled = false;
            _animation.SampleAndHold("TimelineIntroStage1", 0f);
            OnShowComplete();
        }

    }

    protected override void OnHideStart ()
    {

        Singleton<VoiceOverController>.Instance.EventSubtitleChanged -= HandleSubtitleChanged;

        EventManager.StopListening("InteractionStart", OnInteractionStart);
        EventManager.StopListening("InteractionStop", OnInteractionStop);
        EventManager.StopListening("ShowTimelinePrompt", OnShowTimelinePrompt);
        EventManager.StopListening("SetTimelineStage", OnSetTimelineStage);
        EventManager.StopListening("ToggleIdle", OnToggleIdle);
        EventManager.StopListening("HideTimeline", HideTimeline);

        _forceIdle = false;

        // An idle view has already played the hide animation, so hiding completes at once.
        if(_isIdle) {
            OnHideComplete();
        } else {
            var duration = _animation.Play("TimelineHide");
            Invoke("OnHideComplete", duration);
        }

    }

    public override int GetSiblingIndex (Transform viewParent, ViewDisplayMode displayMode)
    {
        // the timeline is an overlay, above the main view canvas is inside
        return 1;
    }


    // Drag Gesture
    // ------------------------------------------------

    public void OnBeginDrag (PointerEventData eventData)
    {
        if(state != ViewState.Visible || _paused || _forceIdle)
            return;

        _dragDelta = 0;
        _dragging = true;

        // Records the press point in this view's local space; OnDrag measures vertical travel from
        // it.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, eventData.pressEventCamera, out _dragStartPosition);
    }

    public void OnDrag (PointerEventData eventData)
    {
        if(state != ViewState.Visible || _paused || _forceIdle)
            return;

        Vector2 localPoint;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, eventData.pressEventCamera, out localPoint)) {
            float dragDistancePixels = localPoint.y - _dragStartPosition.y;
            // Upward travel only: 50 px gives 0.5 × 0.35 = 0.175, past the trigger; 20 px gives
            // 0.07, below it; a downward drag clamps to 0.
            _dragDelta = Mathf.Clamp01(dragDistancePixels / 100f) * 0.35f;
            _animation.SampleAndHold(Singleton<ApplicationController>.Instance.SubtitlesEnabled ? "TimelineUpSubtitlesSmooth" : "TimelineUpSmooth", _dragDelta);
        }
    }

    public void OnEndDrag (PointerEventData eventData)
    {
        // The flag is cleared before the state check, so a drag interrupted by a state change
        // never stays marked as dragging.
        var wasDragging = _dragging;
        _dragging = false;

        if(state != ViewState.Visible || _paused || _forceIdle)
            return;

        if(wasDragging) {
            if(_dragDelta >= kDragTrigger) {
                // The Timeline reacts to this pause; EnterPause then uses _dragDelta to play the
                // smooth up animation from the current point.
                _timeline.Pause(Timeline.PauseType.ChapterSelect);
            } else {
                _dragDelta = 0;
                // Below the trigger, the panel snaps back to the start of the up animation.
                _animation.SampleAndHold(Singleton<ApplicationController>.Instance.SubtitlesEnabled ? "TimelineUpSubtitles" : "TimelineUp", 0f);
            }
        }

    }
    
    // Time Property
    // ------------------------------------------------

    protected void Update ()
    {
        // While the timeline plays and no MoveTimeTo tween (id this) runs, the time follows the
        // playhead, capped at the start time reported for the chapter index equal to the chapter
        // count.
        if(!_timeline.IsPaused() && !DG.Tweening.DOTween.IsTweening(this, true)) {
            _time = Mathf.Min(_timeline.GetPlayheadTime(), _timeline.GetPlayheadChapterStartTime(_timeline.GetPlayheadChapterCount()));
            UpdateTime();
        }
        // Renders every frame, whether the time comes from the playhead, a tween or the setter.
        _timelineRenderer.Render(_time);
    }

    public float time
    {
        get
        {
            return _time;
        }

        // MoveTimeTo tweens through this setter, so each tween step re-renders and, once SFX are
        // enabled, drives the scroll sound.
        set
        {
            _time = value;
            _timelineRenderer.Render(_time);
            if(_sfxEnabled)
                _scrollSFX.time = _time;
        }
    }
    
    public void MoveTimeTo (float t, float duration, Ease ease)
    {
        // Kills earlier tweens with this id so only one time tween runs; the target is clamped to
        // 0..totalDuration.
        DG.Tweening.DOTween.Kill(this);
        DOTween.To(() => time, x => time = x, Mathf.Clamp(t, 0f, _timelineRenderer.totalDuration), duration)
            .SetEase(ease).SetId(this);
    }


    // Time UI
    // ------------------------------------------------
    
    void UpdateTime ()
    {
        var data = _timeline.GetPlayheadTimeData();

        // An empty or "0" value shows an animated zero string. With _zerosAnimation = 2.25: "0."
        // becomes "0.0", then the last zero gets alpha round(0.25 × 255) = 64, hex 40, giving
        // "0.0<alpha=#40>0". Values below 1 leave "0.", and 0 gives "0".
        if(string.IsNullOrEmpty(data.value) || data.value == "0") {
            var str = _zerosAnimation > 0f ? "0." : "0";
            for(int i=0, l=Mathf.FloorToInt(_zerosAnimation); i<l; i++) {
                if(i < l-1) {
                    str += "0";
                } else {
                    float a = _zerosAnimation - Mathf.Floor(_zerosAnimation);
                    str = string.Format("{1}<alpha=#{0}>0", Mathf.RoundToInt(a * 255f).ToString("X2"), str);
                }
            }
            _textTime.text = str;
        } else {
            _textTime.text = data.value;
        }

        _textUnit.text = TimeBlendOutput.GetUnitString(data.rawValue, data.unit);
    }
    
    // Timeline Control
    // ------------------------------------------------
 
    public void EnterPause ()
    {
        _paused = true;

        string animationName = Singleton<ApplicationController>.Instance.SubtitlesEnabled ? "TimelineUpSubtitles" : "TimelineUp";
        // After a drag past the trigger it plays the Smooth variant from _dragDelta; button
        // presses reset _dragDelta to 0, so they play the plain animation from its start.
        if(_dragDelta >= kDragTrigger) {
            animationName += "Smooth";
        }
        float duration = _animation.PlayFrom(animationName, _dragDelta);

        _animationChevron.Play("ChevronPanelHide");
        // Scroll SFX and the chevron hide wait until the up animation has finished.
        Invoke("OnPauseComplete", duration);
    }

    public void ExitPause ()
    {
        StartCoroutine(RoutineDelayResume());
    }

    void OnPauseComplete ()
    {
        // Syncs the scroll sound to the current time before enabling it, so it starts from the
        // paused position.
        _scrollSFX.JumpTime(time);
        _sfxEnabled = true;
        _containerChevron.gameObject.SetActive(false);
    }

    void OnInteractionStart (string parameters, TimeLineEventData e)
    {
        _interaction = true;

        // Marks the view paused but, because _interaction is set, the pause button keeps working
        // during the interaction.
        _paused = true;
        _timeline.Pause(Timeline.PauseType.Interaction);
    }

    void OnInteractionStop  (string parameters, TimeLineEventData e)
    {
        _paused = false;
        _timeline.Resume(Timeline.PauseType.Interaction);
        _interaction = false;
    }

    void OnShowTimelinePrompt (string parameters, TimeLineEventData e)
    {
        // Shown only once per user and not while paused; the prompt text fades to 0 using the
        // serialized tween's time, delay and ease, with the text group as tween id so DOKill can
        // stop it.
        if(!Singleton<ApplicationController>.Instance.HasSeenTimelinePrompt && !_paused) {
            _containerChevron.gameObject.SetActive(true);
            _animationChevron.Play("ChevronPanelShow");
            _promptTextGroup.DOKill();
            DOTween.To(() =>  {
                    return _promptTextGroup.alpha;
                }, x => {
                    _promptTextGroup.alpha = x;
                }, 0f, _tweenPrompt.time)
                .SetEase(_tweenPrompt.ease).SetDelay(_tweenPrompt.delay).SetId(_promptTextGroup);
        }
        // The event is completed whether or not the prompt was shown.
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void OnSetTimelineStage(string parameters, TimeLineEventData e)
    {
        if(!_timeline.IsPaused()) {
            // parameters must be an integer string or int.Parse throws; only stage 2 changes
            // anything, and the event is completed even while paused.
            int stage = int.Parse(parameters);

            if(stage == 2) {
                Singleton<ApplicationController>.Instance.SetCompletedHandDetection(true);
                _touchEnabled = true;
                _animation.Play(Singleton<ApplicationController>.Instance.SubtitlesEnabled ? "TimelineIntroStage3Subtitles" : "TimelineIntroStage3");
            }
        }
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void HideTimeline(string parameters, TimeLineEventData e)
    {
        _isIdle = true;
        // Unlike idle toggling, this locks the view hidden: dragging and later ToggleIdle events
        // are ignored until OnHideStart.
        _forceIdle = true;
        _animation.Play("TimelineHide");
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void OnToggleIdle(string parameters, TimeLineEventData e)
    {
        if(_forceIdle)
            return;

        // parameters must parse as a boolean ("true"/"false", any case) or bool.Parse throws.
        _isIdle = bool.Parse(parameters);

        if(_isIdle) {
            _animation.Play("TimelineHide");
        } else {
            _animation.Play("TimelineShow");
        }
    }

    public void HandleChaptersPressed ()
    {
		// Blocked while paused unless an interaction caused it, during a drag, or before touch is
		// enabled.
		if(state != ViewState.Visible || (_paused && !_interaction) || _dragging || !_touchEnabled)
			return;

        _dragDelta = 0;
        _timeline.Pause(Timeline.PauseType.ChapterSelect);
    }
    
    public void HandlePausePressed ()
    {
		if(state != ViewState.Visible || (_paused && !_interaction) || _dragging || !_touchEnabled)
			return;

        // With the interaction overlay open, the button toggles the interaction's pause instead of
        // the timeline's own pause.
        if(_controller.IsOverlayOpen<ViewInteraction>()) {
            ViewInteraction interactionView = FindObjectOfType<ViewInteraction>();
            if(interactionView.IsPaused()) {
                _timeline.ResumeInteraction(Timeline.PauseType.Timeline);
                interactionView.ResumeFromTimeline();
            } else {
                _timeline.PauseInteraction();
                interactionView.PauseForTimeline();
            }
            UpdateButtons(interactionView.IsPaused());
        } else {
            _dragDelta = 0;
            if(_timeline.IsPaused()) {
                _timeline.Resume(Timeline.PauseType.Timeline);
            } else {
                _timeline.Pause(Timeline.PauseType.Timeline);
            }
            UpdateButtons(_timeline.IsPaused());
        }
    }

    // Subtitles
    // ------------------------------------------------

    void HandleSubtitleChanged (SubtitleLine subtitle)
    {
        // With subtitles off, the text keeps whatever it last showed; a null line clears it.
        if(!Singleton<ApplicationController>.Instance.SubtitlesEnabled) {
            return;
        }

        if(subtitle != null) {
            _textSubtitles.text = subtitle.text;
        } else {
            _textSubtitles.text = string.Empty;
        }
    }
    
    
    // Camera
    // ------------------------------------------------
    
    void HandleCameraPressed ()
	{
        if(state != ViewState.Visible)
            return;

        // track event
		Singleton<AnalyticsController>.Instance.TrackButton("Take Photo");

        // Turns off the root canvas so the overlay stays out of the captured photo;
        // HandlePhotoTaken turns it back on.
        Canvas ui = transform.root.GetComponent<Canvas>();

        // hide timeline to take a photo
        ui.enabled = false;

        // take the photo
        Singleton<TakePhotoController>.Instance.TakePhoto(HandlePhotoTaken);
    }

	void HandlePhotoTaken (Texture2D texture)
	{
        Canvas ui = transform.root.GetComponent<Canvas>();

        // show timeline and preview
        ui.enabled = true;
        _imagePreview.Show(texture);

        // flash effect on canvas
        _imageCameraFlash.enabled = true;
        // Starts fully opaque white and fades to 0 over 0.35 s; DOKill restarts the fade if a new
        // photo arrives mid-flash.
        _imageCameraFlash.color = new Color(1f, 1f, 1f, 1f);
        _imageCameraFlash.DOKill();
        _imageCameraFlash.DOFade(0f, 0.35f).SetEase(Ease.InQuad).OnComplete(HandleFlashComplete);

        // save photo in background
        Singleton<TakePhotoController>.Instance.SavePhoto(null);
    }

	void HandleFlashComplete ()
	{
        _imagePreview.Hide();
        _imageCameraFlash.enabled = false;
    }


    IEnumerator RoutineDelayResume ()
    {
        // Waits one frame before clearing _paused and playing the down animation; scroll SFX go
        // off first so the change doesn't drive the scroll sound.
        yield return null;
        _paused = false;

        _sfxEnabled = false;
        _animation.Play(Singleton<ApplicationController>.Instance.SubtitlesEnabled ? "TimelineDownSubtitles" : "TimelineDown");
        UpdateButtons(_timeline.IsPaused());
    }

    void UpdateButtons( bool paused )
    {

        // When paused by an interaction overlay, the sprite follows that overlay's own pause
        // state; otherwise paused shows play and running shows pause.
        if(paused) {
            var forInteraction = _controller.IsOverlayOpen<ViewInteraction>();
            if( forInteraction )
                _imagePause.sprite = FindObjectOfType<ViewInteraction>().IsPaused() ? _spritePlay : _spritePause;
            else
                _imagePause.sprite = _spritePlay;
        } else {
            _imagePause.sprite = _spritePause;
        }

    }
}
