/*
 * Lets the user switch subtitles on or off, moving a highlight to the chosen option and storing
 * the choice in ApplicationController. It returns to the menu with the chapter index it received
 * as show data.
 */
using UnityEngine;
using UnityEngine.UI;
using UView;
using DG.Tweening;
using TMPro;


public class ViewSubtitles : AbstractLocationView
{

	// Serialized Fields
	// ------------------------------------------------

	// View Components
	[SerializeField] Button _buttonBack;
	[SerializeField] Button _buttonOn;
	[SerializeField] Button _buttonOff;
	[SerializeField] RectTransform _selectionHighlight;
	

	// Private Fields
	// ------------------------------------------------
	ViewAnimationController _animation;
	/// <summary>
	/// Chapter index received on show and passed back to the menu.
	/// </summary>
	int _browsingChapterIndex;
	

	// View Management
	// ------------------------------------------------

	protected override void OnCreate ()
	{
		// get animation component
		_animation = GetComponent<ViewAnimationController>();
		_animation.SampleAndHold("SubtitlesShow", 0f);

		// add button events
		_buttonBack.onClick.AddListener(HandleBackPressed);
		_buttonOn.onClick.AddListener(HandleOnPressed);
		_buttonOff.onClick.AddListener(HandleOffPressed);
	}

	protected override void OnShowStart (object data=null)
	{
		// intialise tracking for this screen
		Singleton<AnalyticsController>.Instance.TrackScreen("Subtitles");

		// The show data must be a boxed int; a null or other type throws here.
		_browsingChapterIndex = (int)data;
		// Forced, so the highlight snaps to the stored setting without animating as the view
		// opens.
		SetHighlight(Singleton<ApplicationController>.Instance.SubtitlesEnabled, true);

		var duration = _animation.Play("SubtitlesShow");
		Invoke("OnShowComplete", duration);
	}

	protected override void OnHideStart ()
	{
		var duration = _animation.Play("SubtitlesHide");
		Invoke("OnHideComplete", duration);
	}

	public override int GetSiblingIndex (Transform viewParent, ViewDisplayMode displayMode)
	{
		return -1;
	}
	
	
	// Events
	// ------------------------------------------------

	protected override void OnBack ()
	{
		ChangeLocation<ViewMenu>(_browsingChapterIndex);
	}

	void HandleBackPressed ()
	{
		// Back is accepted while fully visible and also while still fading in.
		if(state != ViewState.Visible && state != ViewState.FadingIn)
			return;

		OnBack();
	}

	void HandleOnPressed ()
	{
		Singleton<AnalyticsController>.Instance.TrackButton("Subtitles", "Yes");
		Singleton<ApplicationController>.Instance.SetSubtitlesEnabled(true);
		SetHighlight(true, false);
	}

	void HandleOffPressed ()
	{
		Singleton<AnalyticsController>.Instance.TrackButton("Subtitles", "No");
		Singleton<ApplicationController>.Instance.SetSubtitlesEnabled(false);
		SetHighlight(false, false);
	}
	
	
	// Interaction Feedback
	// ------------------------------------------------
	
	void SetHighlight (bool on, bool force)
	{
		var pos = _selectionHighlight.anchoredPosition;
		// Fixed local y positions of the two options: 32 for on, -28 for off.
		pos.y = on ? 32 : -28;
		if(force) {
			_selectionHighlight.anchoredPosition = pos;
		} else {
			// Kills any running highlight tween first, so quick repeated taps don't leave two
			// tweens fighting over the position.
			_selectionHighlight.DOKill();
			_selectionHighlight.DOAnchorPos(pos, 0.3f).SetEase(Ease.InOutQuad);
		}
	}
}
