/*
 * The overlay view has show and hide animations that the timeline's ToggleIdle message can play
 * without closing the view. Hiding while idle skips the animation, because the overlay is already
 * hidden.
 */
using UnityEngine;
using UView;

public class ViewOverlay : UView.AbstractView
{
	private ViewAnimationController _animation;
	private bool _isIdle = false;

	protected override void OnCreate()
	{
		_animation = GetComponent<ViewAnimationController>();
		_animation.SampleAndHold("OverlayShow", 0);

		EventManager.StartListening("ToggleIdle", OnToggleIdle);
	}

	protected override void OnShowStart(object data = null)
	{
		float duration = _animation.Play("OverlayShow");
		Invoke("OnShowComplete", duration);
	}

	protected override void OnHideStart()
	{
		EventManager.StopListening("ToggleIdle", OnToggleIdle);

		if (_isIdle)
		{
			OnHideComplete();
		}
		else
		{
			float duration = _animation.Play("OverlayHide");
			Invoke("OnHideComplete", duration);
		}
	}

	public override int GetSiblingIndex(Transform viewParent, ViewDisplayMode displayMode)
	{
		return 0;
	}

	private void OnToggleIdle(string parameters, TimeLineEventData e)
	{
		// The parameters must parse as "true" or "false", ignoring case; any other value throws.
		_isIdle = bool.Parse(parameters);

		if (_isIdle)
		{
			_animation.Play("OverlayHide");
		}
		else
		{
			_animation.Play("OverlayShow");
		}
	}
}
