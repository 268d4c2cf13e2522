/*
 * The settings menu location routes button presses to other locations. It carries the chapter
 * index it was opened with, so each sub-screen and Back can return to that chapter. The show and
 * hide clips are chosen by where navigation came from or is going. OnShowComplete and
 * OnHideComplete are scheduled with Invoke after the duration each clip returns. Navigation
 * buttons are ignored unless the view is in Show or Idle state, so a press during a transition
 * does not start a second location change.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UView;

public class ViewMenu : AbstractLocationView
{
	[SerializeField] private Button _buttonStarSelfie;
	[SerializeField] private Button _buttonSubtitles;
	[SerializeField] private Button _buttonTranscripts;
	[SerializeField] private Button _buttonLanguages;
	[SerializeField] private Button _buttonAbout;
	[SerializeField] private Button _buttonHelp;
	[SerializeField] private Button _buttonBack;

	[SerializeField] private ToggleButton _toggleSound;

    /// <summary>
    /// This is the chapter index received as show data. It is passed unchanged to every location
    /// the menu opens, including chapter selection on Back.
    /// </summary>
    private int _browsingChapterIndex;

	private ViewAnimationController _animation;

    protected override void OnCreate()
	{
		_animation = GetComponent<ViewAnimationController>();
		// Sampling the show clip at time 0 puts the view in its starting pose before it is first
		// displayed.
		_animation.SampleAndHold("MenuShow", 0);

		_toggleSound.IsOn = ApplicationController.Instance.SoundEnabled;

		_buttonStarSelfie.onClick.AddListener(HandleStarSelfiePressed);
		_buttonSubtitles.onClick.AddListener(HandleSubtitlesPressed);
		_buttonTranscripts.onClick.AddListener(HandleTranscriptsPressed);
		_buttonLanguages.onClick.AddListener(HandleLanguagesPressed);
		_buttonAbout.onClick.AddListener(HandleAboutPressed);
		_buttonBack.onClick.AddListener(HandleBackPressed);
		_buttonHelp.onClick.AddListener(HandleHelpPressed);

		_toggleSound.onChanged.AddListener(HandleSoundPressed);
	}

	protected override void OnShowStart(object data = null)
	{
		AnalyticsController.Instance.TrackScreen("Menu");

		// The show data must be a boxed int. The cast throws for null or for any other type.
		_browsingChapterIndex = (int)data;

        // Arriving from chapter selection plays the fading clip. Any other origin, such as coming
        // back from a settings sub-screen, plays the no-fade variant.
        float duration = _controller.lastLocation == typeof(ViewChapterSelection) ? _animation.Play("MenuShow") : _animation.Play("MenuShowNoFade");

		Invoke("OnShowComplete", duration);
	}

	protected override void OnHideStart()
	{
        // Leaving for chapter selection or star face plays the full hide clip. Leaving for any
        // other target plays the setting-selection transition instead.
        float duration = _controller.targetLocation == typeof(ViewChapterSelection) || _controller.targetLocation == typeof(ViewStarFace) ? _animation.Play("MenuHide") : _animation.Play("MenuSelectSetting");

        Invoke("OnHideComplete", duration);
	}

	protected override void OnBack()
	{
		ChangeLocation<ViewChapterSelection>(_browsingChapterIndex);
	}

	public override int GetSiblingIndex(Transform viewParent, ViewDisplayMode displayMode)
	{
		return -1;
	}

	private void HandleSubtitlesPressed()
	{
		if (state != ViewState.Show && state != ViewState.Idle)
		{
			return;
		}

		AnalyticsController.Instance.TrackButton("Subtitles");
		ChangeLocation<ViewSubtitles>(_browsingChapterIndex);
	}

	private void HandleTranscriptsPressed()
	{
		if (state != ViewState.Show && state != ViewState.Idle)
		{
			return;
		}

		AnalyticsController.Instance.TrackButton("Transcripts");
		ChangeLocation<ViewTranscripts>(_browsingChapterIndex);
	}

	private void HandleLanguagesPressed()
	{
		if (state != ViewState.Show && state != ViewState.Idle)
		{
			return;
		}

		AnalyticsController.Instance.TrackButton("Languages");
		ChangeLocation<ViewLanguage>(_browsingChapterIndex);
	}

	private void HandleAboutPressed()
	{
		if (state != ViewState.Show && state != ViewState.Idle)
		{
			return;
		}

		AnalyticsController.Instance.TrackButton("About");
		ChangeLocation<ViewAbout>(_browsingChapterIndex);
	}

	private void HandleHelpPressed()
	{
		if (state != ViewState.Show && state != ViewState.Idle)
		{
			return;
		}

		AnalyticsController.Instance.TrackButton("Help");
		ChangeLocation<ViewHelpContent>(_browsingChapterIndex);
	}

	private void HandleBackPressed()
	{
		if (state != ViewState.Show && state != ViewState.Idle)
		{
			return;
		}

		OnBack();
	}

	private void HandleSoundPressed()
	{
		// IsOn is read after the toggle has changed, so the tracked label and the stored setting
		// both match the new state.
		AnalyticsController.Instance.TrackButton(_toggleSound.IsOn ? "Sound On" : "Sound Off");
		ApplicationController.Instance.SetSoundEnabled(_toggleSound.IsOn);
	}

	private void HandleStarSelfiePressed()
	{
		// This check is stricter than the other buttons: only Show is accepted, not Idle.
		if (state != ViewState.Show)
		{
			return;
		}

		// Star-face mode is started on the timeline and every overlay is closed before moving to
		// the star-face location.
		GameObject.FindObjectOfType<Timeline>().StartStarFace();
		AnalyticsController.Instance.TrackButton("Star Selfie");

		_controller.CloseAllOverlays();
		ChangeLocation<ViewStarFace>(_browsingChapterIndex);
	}
}
