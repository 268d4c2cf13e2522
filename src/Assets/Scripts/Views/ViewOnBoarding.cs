/*
 * The onboarding view pages through a horizontal scroll of stages, with pagination dots and
 * prev/next buttons, while the timeline drives it through EventManager messages. Timeline events
 * that wait on the user, such as the subtitle choice or a camera or location permission, are
 * cached. They are completed only when the answer arrives, which lets the episode continue. A
 * denied camera permission swaps the current panel to the camera stage, locks scrolling, shows a
 * settings button and polls until permission appears. Subscriptions made in OnCreate are removed
 * in OnHideComplete.
 */
using System.Collections;
using DG.Tweening;
using UView;
using UnityEngine;
using UnityEngine.UI;

public class ViewOnBoarding : AbstractView
{
	[Header("Components")]
	[SerializeField] private Button _buttonSkip;
	[SerializeField] private Button _buttonSettings;
	[SerializeField] private Button _buttonPrev;
	[SerializeField] private Button _buttonNext;
	[SerializeField] private OnboardingHorizontalScroll _scroll;
	[SerializeField] private RectTransform _containerDots;
	[SerializeField] private ViewAnimationController _prefabDot;
	[SerializeField] private AudioLibraryReference _timelineScrollAudio;

	[Header("Data")]
	[SerializeField] private OnboardingStage[] _stages;
	[SerializeField] private OnboardingStage _stageCamera;

	[Header("Sound")]
	[SerializeField] private AudioLibraryReference _audio;

	[Header("Debug")]
	[SerializeField] private bool _testPersmissionsFailed = false;

	/// <summary>
	/// There is one dot per stage, created in OnCreate. Update weights each dot by its distance
	/// from the current scroll position.
	/// </summary>
	private ViewAnimationController[] _dots;

	private ViewAnimationController _animation;

	/// <summary>
	/// Holds the ProceedOnBoarding event until Yes or No completes it. Null means no answer is
	/// pending.
	/// </summary>
	private TimeLineEventData _cacheEvent = null;
	/// <summary>
	/// The camera and location requests share this field, so only the most recent request's event
	/// is completed.
	/// </summary>
	private TimeLineEventData _cachedPermissionEvent = null;

	/// <summary>
	/// This is the scroll distance over which a panel icon fades from fully shown to hidden. At
	/// 0.5, an icon is gone halfway to the next panel.
	/// </summary>
	[SerializeField, Range(0, 1)] private float _iconFade = 0.5f;

	protected override void OnCreate()
	{
		_buttonSkip.onClick.AddListener(HandleSkipPressed);
		// The skip button is only visible when running in the editor.
		_buttonSkip.gameObject.SetActive(Application.isEditor);

		_buttonSettings.onClick.AddListener(HandleSettingsPressed);
		_buttonPrev.onClick.AddListener(HandlePrevPressed);
		_buttonNext.onClick.AddListener(HandleNextPressed);

		_buttonSettings.gameObject.SetActive(false);

		_animation = GetComponent<ViewAnimationController>();
		_animation.SampleAndHold("OnboardingShow", 0);

		// The scroll starts at stage 0, which gives UpdateButtons its initial prev/next state.
		_scroll.Init(_stages, 0);
		_dots = new ViewAnimationController[_stages.Length];

		_scroll.EventChanged += HandleScrollChanged;

		int i = 0;
		int max = _stages.Length;

		for (; i < max; i++)
		{
			var dot = Instantiate(_prefabDot, _containerDots);
			_dots[i] = dot;
		}

		// Yes and No listeners go on each display panel, counted separately from the stages.
		max = _scroll.displays.Length;

		for (i = 0; i < max; i++)
		{
			ComponentOnboardingPanel panel = _scroll.displays[i];
			panel.buttonNo.onClick.AddListener(HandleNoPressed);
			panel.buttonYes.onClick.AddListener(HandleYesPressed);
		}

		AllowCameraPlugin.OnCameraPermissionFinished += OnCameraPermissionFinished;

		UpdateButtons();
		
		EventManager.StartListening("ProceedOnBoarding", OnProceed);
        EventManager.StartListening("RequestCameraPersmission", OnRequestCameraPermission);
        EventManager.StartListening("RequestGalleryPermission", OnRequestGalleryPermission);
        EventManager.StartListening("RequestLocationPermission", OnRequestLocationPermission);
        EventManager.StartListening("ShowLogo", OnShowLogo);
		EventManager.StartListening("ShowInstructionsUI", OnAutoCompleteEvent);
		EventManager.StartListening("HideInstructionsUI", OnAutoCompleteEvent);
    }

	protected override void OnShowStart(object data = null)
	{
		AnalyticsController.Instance.TrackScreen("Onboarding");

        FindObjectOfType<Timeline>().StartOnboarding(false);
        float duration = _animation.Play("OnboardingShow");
		Invoke("OnShowComplete", duration);
	}

	protected void HandleScrollChanged(AbstractHoriztonalDataScroll<OnboardingStage, ComponentOnboardingPanel> sender, int index)
	{
		SoundController.Instance.PlayUISound(_timelineScrollAudio.GetClip());
		UpdateButtons();
	}

	protected override void OnHideStart()
	{
		// Onboarding is recorded as completed as soon as hiding starts, before the hide animation
		// finishes.
		ApplicationController.Instance.SetCompletedOnboarding(true);

		float duration = _animation.Play("OnboardingHide");

		Invoke("OnHideComplete", duration);
	}

	protected void Update()
	{
		float scroll = _scroll.scroll;
		int i = 0;
		int length = _dots.Length;

		for (; i < length; i++)
		{
			// Each dot samples 1 minus its distance from the fractional scroll. At scroll 1.25,
			// dot 1 samples 0.75, dot 2 samples 0.25 and dot 0 gets -0.25.
			float diff = Mathf.Abs(scroll - i);
			ViewAnimationController dot = _dots[i];
			dot.SampleAndHold("PaginationDotOn", 1.0f - diff);
		}

		length = _scroll.displays.Length; 
		i = 0;
		for (; i < length; i++)
		{
			ComponentOnboardingPanel panel = _scroll.displays[i];
			// InverseLerp maps a distance of 0 to _iconFade onto 0 to 1, and Clamp01 bounds the
			// result. With _iconFade at 0.5, a panel 0.25 away samples 0.5, and a panel 0.5 or
			// more away samples 0.
			float diff2 = Mathf.InverseLerp(0, _iconFade, Mathf.Abs(scroll - panel.index));
			panel.iconAnimation.SampleAndHold("OnboardingIconShow", 1 - Mathf.Clamp01(diff2));
		}
	}

    protected override void OnHideComplete()
    {
        base.OnHideComplete();

        EventManager.StopListening("ProceedOnBoarding", OnProceed);
        EventManager.StopListening("ShowInstructionsUI", OnAutoCompleteEvent);
        EventManager.StopListening("HideInstructionsUI", OnAutoCompleteEvent);
        EventManager.StopListening("RequestCameraPersmission", OnRequestCameraPermission);
        EventManager.StopListening("RequestLocationPermission", OnRequestLocationPermission);
        EventManager.StopListening("RequestGalleryPermission", OnRequestGalleryPermission);
        EventManager.StopListening("ShowLogo", OnShowLogo);

		AllowCameraPlugin.OnCameraPermissionFinished -= OnCameraPermissionFinished;
    }

    private void OnProceed(string parameters, TimeLineEventData e)
	{
		// ProceedOnBoarding is only cached while fully shown. Events that arrive during the show
		// animation are ignored here.
		if (state != ViewState.Show)
		{
			return;
		}

		_cacheEvent = e;
    }

	private void OnAutoCompleteEvent(string parameters, TimeLineEventData e)
	{
		if (e != null)
		{
			e.parentEpisode.OnEventComplete(e.uid);
		}
	}

    private void OnRequestCameraPermission(string paramters, TimeLineEventData e)
	{
		_cachedPermissionEvent = e;

		// This editor-only switch exercises the denied path without a device prompt.
		if (Application.isEditor && _testPersmissionsFailed)
		{
			OnCameraPermissionFinished(false);
			return;
		}

        // If permission is already granted, the event completes right away. Otherwise the plugin
        // prompts, and its OnCameraPermissionFinished callback, subscribed in OnCreate, finishes
        // the request.
        if (AllowCameraPlugin.Instance.HasCameraPermissions())
        {
            OnCameraPermissionFinished(true);
		}
        else
        {
            AllowCameraPlugin.Instance.AskCameraPermissions();
		}
	}

    private void OnRequestGalleryPermission(string paramters, TimeLineEventData e)
	{
		// No gallery permission is requested; the event completes immediately.
		e.parentEpisode.OnEventComplete(e.uid);
		return;
	}

	private void OnRequestLocationPermission(string paramters, TimeLineEventData e)
	{
		_cachedPermissionEvent = e;
		// The location callback is subscribed for each request and removed inside the handler. It
		// completes the event whether or not permission was allowed.
		AllowLocationPlugin.OnLocationPermissionFinished += OnLocationPermissionFinished;
		AllowLocationPlugin.Instance.AskLocationPermissions();
	}

	private void OnLocationPermissionFinished(bool allowed)
	{
		AllowLocationPlugin.OnLocationPermissionFinished -= OnLocationPermissionFinished;

		if (_cachedPermissionEvent != null)
		{
			_cachedPermissionEvent.parentEpisode.OnEventComplete(_cachedPermissionEvent.uid);
		}
	}

	private void OnCameraPermissionFinished(bool allowed)
	{
		if (allowed)
		{
			_cachedPermissionEvent.parentEpisode.OnEventComplete(_cachedPermissionEvent.uid);
		}
		else
		{
			// On denial, the dots are hidden and scrolling is disabled, so the user stays on the
			// camera stage, which replaces the current display's content.
			_containerDots.gameObject.SetActive(false);
			_scroll.interactable = false;
			_scroll.activeDisplay.Setup(_scroll.childIndex, _stageCamera);
			_buttonSettings.gameObject.SetActive(true);

			// Polling runs only on a device. In the editor, the denied state remains until the
			// view changes.
			if (!Application.isEditor)
			{
                StartCoroutine(RoutineWaitForPersmissions());
			}
		}
	}

	private void OnShowLogo(string paramters, TimeLineEventData e)
	{
		ChangeLocation<ViewLogo>(ViewLogo.NextStage.Start);
		e.parentEpisode.OnEventComplete(e.uid);
    }

    private IEnumerator RoutineWaitForPersmissions()
    {
        // Checks every half second, so the event completes shortly after the user grants
        // permission in settings.
        while (!AllowCameraPlugin.Instance.HasCameraPermissions())
        {
            yield return new WaitForSeconds(0.5f);
        }
        if (_cachedPermissionEvent != null)
        {
            _cachedPermissionEvent.parentEpisode.OnEventComplete(_cachedPermissionEvent.uid);
        }
    }

    private void HandleYesPressed()
	{
		if (_cacheEvent == null)
		{
			return;
		}

		AnalyticsController.Instance.TrackButton("Subtitles", "Yes");
		ApplicationController.Instance.SetSubtitlesEnabled(true);
		_cacheEvent.parentEpisode.OnEventComplete(_cacheEvent.uid);
		// The cached event is cleared so a second press cannot complete the same event again.
		_cacheEvent = null;
	}

	private void HandleNoPressed()
	{
		if (_cacheEvent == null)
		{
			return;
		}

		AnalyticsController.Instance.TrackButton("Subtitles", "No");
		ApplicationController.Instance.SetSubtitlesEnabled(false);
		_cacheEvent.parentEpisode.OnEventComplete(_cacheEvent.uid);
		_cacheEvent = null;
	}

	private void HandleSkipPressed()
	{
		// Jumps straight to the main location and skips the timeline intro.
		ChangeLocation<ViewMain>();

 		FindObjectOfType<Timeline>().SkipIntro();
	}

	private void HandleSettingsPressed()
	{
		AnalyticsController.Instance.TrackButton("Camera Settings");
        AllowCameraPlugin.Instance.OpenSettings();
    }

	private void HandlePrevPressed()
	{
		if (state != ViewState.Show)
		{
			return;
		}

		// Steps one panel back with a 0.3 second ease-out.
		_scroll.MoveTo(_scroll.childIndex - 1, 0.3f, Ease.OutQuad);
	}

	private void HandleNextPressed()
	{
		if (state != ViewState.Show)
		{
			return;
		}

		_scroll.MoveTo(_scroll.childIndex + 1, 0.3f, Ease.OutQuad);
		
	}

	private void UpdateButtons()
	{
		// Prev is enabled past the first stage and Next before the last. With 4 stages, Next is
		// disabled at index 3.
		_buttonPrev.GetComponent<DisableButton>().IsButtonEnabled = _scroll.childIndex > 0;
		_buttonNext.GetComponent<DisableButton>().IsButtonEnabled = _scroll.childIndex < _stages.Length - 1;
	}
}
