/*
 * Drives a horizontal timeline bar whose layout blends between a running view and a paused view.
 * Awake bakes the gradient into a texture for the line and subscribes to EventManager events.
 * Update moves the line, the item markers and the circle by lerping between the two layouts with
 * PauseFadeLevel, and advances a Hidden/Intro/Timeline/Pausing/Paused/Resuming state machine.
 * While running, chapter time moves the circle between two item positions. A circle click pauses
 * and opens the card list; dragging then snaps the circle to items and switches cards, and a tap
 * or the resume button restores the saved position.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;


public class TimelineUI : MonoBehaviour {

    
    /// <summary>
    /// Hidden is the default state, and Update moves nothing in it. Intro is set by
    /// EnableTimelineUI.
    /// </summary>
    public enum State { Hidden, Intro, Timeline, Pausing, Paused, Resuming }

    
    [System.Serializable]
    public struct Item {
        /// <summary>
        /// A 0..1 point along the timeline. It places the marker in the running layout and bounds
        /// the circle's travel within a chapter.
        /// </summary>
        public float Position;
        public string Label;
    }


    List<Image> chapterNodes;

    /// <summary>Gradient used to color the timeline.</summary>
    public Gradient gradient;
    /// <summary>Holds different items.  </summary>
    public Item[] items;
    /// <summary>Holds the texture generated from the gradient.</summary>
    public Texture2D gradientTexture;
    /// <summary>Main Canvas</summary>
    public Canvas MainCanvas;
    /// <summary>Line that displays the gradient texture.</summary>
    public RawImage Line;
    /// <summary>Silder that represents where the user is currently at in the timeline.</summary>
    public Image Circle;

    /// <summary>Current chapter of the timeline.</summary>
    private Chapter currentChapter;

    /// <summary>Index of Current Chapter</summary>
    private int mCurrentChapterIndex;

    /// <summary>
    /// 0..1 share of the current chapter that has elapsed, clamped by InverseLerp.
    /// </summary>
    public float chapterProgress;

    private bool mIsPaused;

    [SerializeField] private GameObject resumeButton;


    [SerializeField] InformationCardListUI informationCardListUI;


    public RectTransform ItemsContainer;

    public RectTransform TimeLineContainer;


    public int CurrentSlideIndex;

    public State CurrentState;

    /// <summary>
    /// 0..1 position of the circle along the timeline. It also samples the gradient for the
    /// circle's colour.
    /// </summary>
    public float Fraction;

    /// <summary>
    /// 0 shows the running layout and 1 shows the paused layout; values between blend the two.
    /// </summary>
    private float PauseFadeLevel;

    private bool dragging;

    /// <summary>
    /// The position the circle moves toward while paused. It is set by dragging or snapping.
    /// </summary>
    private float targetFraction;

    /// <summary>
    /// One row of 2048 gradient samples.
    /// </summary>
    private int textureWidth = 2048;
    private int textureHeight = 1;

    public float SlideWidth = 386.0f;
    public float DragMoveSpeed = 1.0f;
    public float ReleaseMoveSpeed = 1.0f;
    public float MoveSpeed = 0.01f;

    /// <summary>
    /// Length of the line in canvas units while running. It is usually wider than the view, so the
    /// line scrolls.
    /// </summary>
    public float NormalTimelineWidth = 1500.0f;

    /// <summary>
    /// Margin on each side when the line is stretched across the canvas in the paused layout.
    /// </summary>
    public float PausedBorder = 20.0f;

    /// <summary>
    /// Seconds for the pausing and resuming transitions.
    /// </summary>
    private float transitionTime = 0.5f;

    /// <summary>
    /// Start time of the current transition, set by ContractTimeLine and ExpandTimeline.
    /// </summary>
    private float mTime;

    private bool hasPlayerDraggedCircle;

    /// <summary>Before dragging, will store the position that the circle was at before being dragged.</summary>
    private float previousPosition;

    private bool doingSlideTransition;

    private Timeline timeline;

    /// <summary>
    /// Index of the item where the current chapter begins. The chapter runs to the next item.
    /// </summary>
    public int timeLineChapterIndex;
    public float chapterTime;

    private bool mouseDownOverCircle;
    private float mouseDownTime;

    /// <summary>
    /// Longest press-to-release time, in seconds, that still counts as a tap on the circle.
    /// </summary>
    public float TapMaxDuration = 0.2f;


    private void Awake() {

        if (timeline == null) {
            // Finds the Timeline in the scene only when no Timeline reference has been set.
            timeline = Object.FindObjectOfType<Timeline>();
        }

        EventManager.StartListening("EnableTimelineUI", EnableTimelineUI);
        EventManager.StartListening("Pause", Pause);
        EventManager.StartListening("Resume", Resume);

        resumeButton.SetActive(false);


        // Create texture to hold gradient.
        gradientTexture = new Texture2D(textureWidth, textureHeight);
        gradientTexture.wrapMode = TextureWrapMode.Clamp;
        Color[] pixels = new Color[textureWidth];

        // Convert from gradient to texture.
        for (int i = 0; i < textureWidth; i++) {
            // Dividing by textureWidth leaves the last pixel at 2047/2048, just short of the end.
            // Clamp wrap repeats the edge colours when sampling outside 0..1.
            pixels[i] = gradient.Evaluate(i / (float)textureWidth);
        }

        // Update Texture.
        gradientTexture.SetPixels(pixels);
        gradientTexture.Apply();
        Line.texture = gradientTexture;

    }


    private void OnDestroy() {
        EventManager.StopListening("EnableTimelineUI", EnableTimelineUI);
        EventManager.StopListening("Pause", Pause);
        EventManager.StopListening("Resume", Resume);
    }


    public void StartNewChapter(int chapterIndex) {

        // currentChapter is assigned only here. The Timeline branch of Update reads it, so this
        // must run before that state is reached.
        currentChapter = timeline.GetCurrentChapter();

        mCurrentChapterIndex = chapterIndex;

        // Update reads items at this index and at the next one, so chapterIndex must be from 1 to
        // items.Length - 1. Worked example: chapterIndex 2 moves between items[1] and items[2].
        timeLineChapterIndex = mCurrentChapterIndex - 1;

        chapterProgress = 0;

        chapterTime = 0f;
    }


    private void Update() {

        float width = (MainCanvas.transform as RectTransform).rect.width;
        float pausedWidth = width - (2.0f * PausedBorder);

        // Update Width of timeline.
        Line.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Lerp(NormalTimelineWidth, pausedWidth, PauseFadeLevel));
        // In the running layout, the line is shifted so the point at Fraction sits at the canvas
        // centre. Worked example: width 1920 and Fraction 0.5 give 960 - 750 = 210. In the paused
        // layout, the left edge sits at PausedBorder.
        Line.rectTransform.anchoredPosition = new Vector3(Mathf.Lerp((Fraction * -NormalTimelineWidth) + (width * 0.5f), PausedBorder, PauseFadeLevel), 0f, 0f);

        for (var i = 0; i < items.Length; i++) {
            var timelinePosition = items[i].Position;
            // The paused layout spaces markers evenly. Worked example: five items go to 0, 0.25,
            // 0.5, 0.75 and 1.
            var pausedPosition = i / (items.Length - 1.0f);
            var position = Mathf.Lerp(timelinePosition, pausedPosition, PauseFadeLevel);
            ItemsContainer.GetChild(i).localPosition = new Vector3(position * ItemsContainer.rect.width, 0.0f, 0.0f);
        }

        if (CurrentState == State.Timeline) {
            // Time is Paused during a timeline pause event
            // or reading info card.
            if (!mIsPaused) {
                // Update Current chapter progress.
                chapterTime += Time.deltaTime;
            }

            // Update Chapter Progress
            chapterProgress = Mathf.InverseLerp(0, currentChapter.GetTime().GetDuration(), chapterTime);

            // Lerp from one point in timeline to the next.
            Fraction = ((items[timeLineChapterIndex + 1].Position - items[timeLineChapterIndex].Position) * chapterProgress) + items[timeLineChapterIndex].Position;

            // Both values track the live position, so a later pause starts here and resuming
            // returns here.
            targetFraction = Fraction;
            previousPosition = Fraction;

        } else if (CurrentState == State.Pausing) {

            // Worked example: 0.25 s into the 0.5 s transition, progress is 0.5 and EaseOutQuad
            // gives 0.75.
            var progress = Mathf.Min(1.0f, (Time.time - mTime) / transitionTime);
            PauseFadeLevel = Easing.easeWithType(EasingType.EaseOutQuad, progress);
            
            if (progress >= 1.0f) {
                CurrentState = State.Paused;
                PauseFadeLevel = 1.0f;
            }

            // Clearing this every frame of the transition means a new pause starts with no drag
            // recorded.
            hasPlayerDraggedCircle = false;

        } else if (CurrentState == State.Resuming) {
            // Lerp Circle based on the fade level.
            Fraction = Mathf.Lerp(items[CurrentSlideIndex].Position, targetFraction, PauseFadeLevel);

            var progress = Mathf.Min(1.0f, (Time.time - mTime) / transitionTime);
            // The same curve runs backwards, taking PauseFadeLevel from 1 to 0. The Fraction lerp
            // above uses the previous frame's level.
            PauseFadeLevel = Easing.easeWithType(EasingType.EaseOutQuad, 1 - progress);
            
            if (progress >= 1.0f) {

                CurrentState = State.Timeline;
                PauseFadeLevel = 0.0f;

                
            }

        } else if (CurrentState == State.Paused) {

            Vector2 mousePositionInRect;
            // Converts the pointer from screen space into TimeLineContainer's local space.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(TimeLineContainer, Input.mousePosition, MainCanvas.worldCamera, out mousePositionInRect);

            var mouseOffset = Mathf.Min(mousePositionInRect.x - PausedBorder, pausedWidth);
            // Worked example: a paused width of 1880 and a local x of 960 give (960 - 20) / 1880 =
            // 0.5.
            var mouseFraction = Mathf.Clamp01(mouseOffset / pausedWidth);
            var containsMousePosition = TimeLineContainer.rect.Contains(mousePositionInRect);

            // A press inside the container starts a drag. Whether it began on the circle, and
            // when, is kept for tap detection on release.
            if (Input.GetMouseButtonDown(0) && containsMousePosition) {

                dragging = true;

                hasPlayerDraggedCircle = true;

                mouseDownOverCircle = MouseOverCircle();
                mouseDownTime = Time.time;

            } else if (Input.GetMouseButtonUp(0)) {
                
                dragging = false;
                
                if (hasPlayerDraggedCircle ) {

                    // Snap when player drags the circle.
                    targetFraction = Snap(targetFraction);
                }

                // A tap means the press and release were both over the circle and less than
                // TapMaxDuration apart. It resumes the timeline as the resume button does.
                if (mouseDownOverCircle && MouseOverCircle() && Time.time - mouseDownTime < TapMaxDuration) {

                    hasPlayerDraggedCircle = false;
                    
                    HandleResumeClick();
                }
            }

            if (dragging) {
                targetFraction = mouseFraction;
            }

            
            // The speeds are fractions of the full timeline per second. Worked example: at 1.0 the
            // circle crosses the whole line in one second.
            Fraction = Mathf.MoveTowards(
                    Fraction,
                    targetFraction,
                    (dragging ? DragMoveSpeed : ReleaseMoveSpeed) * Time.deltaTime);
            // Worked example: five items and Fraction 0.6 give round(2.4) = 2. While a transition
            // runs, CurrentSlideIndex stays unchanged, so a later frame picks up any change.
            var currentSlideIndex = Mathf.RoundToInt(Fraction * (items.Length - 1));
            if (currentSlideIndex != CurrentSlideIndex && !doingSlideTransition) {
                StartCoroutine(SlideTransition(CurrentSlideIndex, currentSlideIndex));
                CurrentSlideIndex = currentSlideIndex;
            }
        }


        // Update Circle Color based on position in timeline.
        Circle.color = gradient.Evaluate(Fraction);

        // Lerp Circle based on the fade level.
        Circle.rectTransform.anchoredPosition =  new Vector3(Mathf.Lerp(0.5f, Fraction, PauseFadeLevel) * pausedWidth + PausedBorder, 0.0f, 0.0f) ;

	    SetPauseFade(PauseFadeLevel);
    }


    /* Checks if mouse is over circle's rect transform. Returns true if it is.*/
    public bool MouseOverCircle() {
        return RectTransformUtility.RectangleContainsScreenPoint(Circle.rectTransform, new Vector2(Input.mousePosition.x, Input.mousePosition.y));
    }


	/// <summary>EnableTimelineUI</summary>
	public void EnableTimelineUI(string parameters, TimeLineEventData e) {
		// The event is reported complete at once, before the fade-in ends.
		CurrentState = State.Intro;
        e.parentEpisode.OnEventComplete(e.uid);
        StartCoroutine(IntroSequence());
	}

    private IEnumerator IntroSequence() {
        var group = TimeLineContainer.GetComponent<CanvasGroup>();
        group.alpha = 0.0f;
        group.interactable = true;
        group.blocksRaycasts = true;
        // The 0.5 s fade uses DOTween. The coroutine waits for the tween before switching to the
        // Timeline state and zeroing the chapter clock.
        var fadeInTween = group.DOFade(1f, 0.5f);
        yield return fadeInTween.WaitForCompletion();
        CurrentState = State.Timeline;
        chapterProgress = 0;
        chapterTime = 0f;


        yield break;
    }

	public void ContractTimeLine() {
		mTime = Time.time;
		CurrentState = State.Pausing;
	}

	public void ExpandTimeline() {
		mTime = Time.time;
		CurrentState = State.Resuming;
	}

	/// <summary>Pause</summary>
    public void Pause(string param, TimeLineEventData eventData) {

		Debug.Log("PAUSE");
        // This only stops chapterTime from advancing. The state machine and layout keep running.
        mIsPaused = true;
    }

	/// <summary>Resume</summary>
	public void Resume(string param, TimeLineEventData eventData) {

		Debug.Log("RESUME");
		mIsPaused = false;
    }


    private float Snap(float freePos) {
        // Rounds to the nearest evenly spaced paused marker. Worked example: five items and 0.6
        // give round(2.4) / 4 = 0.5.
        return (Mathf.Round(freePos * (items.Length - 1))) / (items.Length - 1.0f);
    }


    private void SetPauseFade(float val) {
        PauseFadeLevel = val;
    }



	private void OnResumeDone() {
		CurrentState = State.Timeline;
	}


	private void OnPauseDone() {
		CurrentState = State.Paused;
	}


    private IEnumerator SlideTransition(int fromIndex, int toIndex) {

        // This flag stops Update from starting another slide transition until this one ends.
        doingSlideTransition = true;

        // hide and show info cards as needed.
        yield return informationCardListUI.TransitionToIndex(toIndex + 1, fromIndex < toIndex);

        // Cleared only after the card list's transition has finished.
        doingSlideTransition = false;
    }


    /// <summary>Handles uiEvents fired when player clicks on the resume button.</summary>
    public void HandleResumeClick() {
        // Does nothing outside the Paused state, so repeated clicks during a transition are
        // ignored.
        if ( CurrentState == State.Paused ) {

            // Player wants to close timeline ui and resume normal timeline.
            resumeButton.SetActive(false);

            if (hasPlayerDraggedCircle) {

                // Player has dragged the circle.
                Debug.Log("Jumping chapters is not supported yet.");

                // Both branches return the circle to previousPosition, the spot saved while the
                // timeline last ran.
                targetFraction = Fraction = previousPosition;

            } else {
                targetFraction = Fraction = previousPosition;
            }

            // Resuming starts from the current slide's item position and eases back to
            // targetFraction.
            ExpandTimeline();

            // Remove all the information cards.
            informationCardListUI.HideInfoCardList();
        }
    }

    /// <summary>Handles uiEvents fired when player clicks on the circle.</summary>
    public void HandleCircleClick() {
        // Only a running timeline can be paused this way.
        if( CurrentState == State.Timeline ) {

            // Let user resume video.
            resumeButton.SetActive(true);

            ContractTimeLine();

            // Create all the cards as icons.
            informationCardListUI.ShowInfoCardList();

            // Store current position incase user drags the circle and then clicks the resume button.
            Fraction = targetFraction = (float)timeLineChapterIndex / (items.Length - 1);
            // The circle starts at the chapter's own marker in the paused layout. Worked example:
            // five items and chapter index 1 give 0.25, and CurrentSlideIndex becomes 1, so Update
            // starts no slide transition on the first paused frame.
            CurrentSlideIndex = Mathf.RoundToInt(Fraction * (items.Length - 1));
        }
    }
}
