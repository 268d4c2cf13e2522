/*
 * Shows a localised hint line and swaps its text when the timeline raises instruction events. A
 * text swap plays an out animation, sets the new string, then plays an in animation; a newer swap
 * stops an older one. Pause and resume events hide and reshow the hint, except pauses of the
 * interaction type. _visible records whether the hint should be on screen, so those events don't
 * replay the same animation. Listeners added in OnCreate are removed when hiding starts.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UView;
using TMPro;
using Localisation;

public class ViewHints : AbstractView
{
	[SerializeField]
	private TextMeshProUGUI _textHint = null;

	private ViewAnimationController _animation;
	private Coroutine _routineChangeText;

	/// <summary>
	/// True while the hint is shown or being shown; Pause only hides when it is true and Resume
	/// only shows when it is false.
	/// </summary>
	private bool _visible;

	protected override void OnCreate()
	{
		this._visible = false;
		this._animation = base.GetComponent<ViewAnimationController>();

		// Set animator parameters.
		this._animation.SampleAndHold("HintShow", 0f);

		EventManager.StartListening("ShowInstructionsUI", OnChangeInstructions);
		EventManager.StartListening("ChangeInstructionsUI", OnChangeInstructions);

		EventManager.StartListening("Pause", OnPause);
		EventManager.StartListening("Resume", OnResume);
		EventManager.StartListening("InteractionResume", OnResume);
	}

	protected override void OnShowStart(object data = null)
	{
		// Only string data replaces the text; other data keeps the text already set.
		if (data is string)
		{
			this._textHint.text = LocalisationController.instance.GetString((string)data);
		}

		this._visible = true;
		float duration = this._animation.Play("HintShow");

		// Wait for animation to complete.
		base.Invoke("OnShowComplete", duration);
	}

	protected override void OnHideStart()
	{
		this._visible = false;

		EventManager.StopListening("ShowInstructionsUI", OnChangeInstructions);
		EventManager.StopListening("ChangeInstructionsUI", OnChangeInstructions);

		EventManager.StopListening("Pause", OnPause);
		EventManager.StopListening("Resume", OnResume);
		EventManager.StopListening("InteractionResume", OnResume);

		float duration = this._animation.Play("HintHide");
		// Wait for animation to complete.
		base.Invoke("OnHideComplete", duration);
	}

	private void OnHideInstructions(string parameters, TimeLineEventData e)
	{
		e.parentEpisode.OnEventComplete(e.uid);
		this.CloseOverlay(this);
	}

	private void OnChangeInstructions(string parameters, TimeLineEventData e)
	{
		// Stops an unfinished swap so two routines don't animate and set text at once.
		if (this._routineChangeText != null)
		{
			StopCoroutine(this._routineChangeText);
		}
		this._routineChangeText = base.StartCoroutine(this.RoutineChangeText(parameters));
		// The timeline event is reported complete right away, not when the swap finishes.
		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void OnPause(string param, TimeLineEventData e)
	{
		// The parameter is the integer value of a PauseType.
		Timeline.PauseType type = (Timeline.PauseType)int.Parse(param);
		// Cannot show / hide for interaction and if visibility is false.
		if (type == Timeline.PauseType.Interaction || !this._visible) return;

		this._visible = false;
		this._animation.Play("HintHide");
	}

	private void OnResume(string param, TimeLineEventData e)
	{
		Timeline.PauseType type = (Timeline.PauseType)int.Parse(param);

		// Cannot show / hide for interaction and if already visible.
		if (type == Timeline.PauseType.Interaction || this._visible) return;

		this._visible = true;
		this._animation.Play("HintShow");
	}

	private IEnumerator RoutineChangeText(string text)
	{
		// Counts as hidden while the old text animates out, and visible again once the new text is
		// set.
		this._visible = false;
		float duration = this._animation.Play("HintChangeIn");
		yield return new WaitForSeconds(duration);

		this._textHint.text = LocalisationController.instance.GetString(text);
		this._visible = true;
		duration = this._animation.Play("HintChangeOut");
		yield return new WaitForSeconds(duration);
		// Cleared at the end so a later change doesn't try to stop a finished routine.
		this._routineChangeText = null;
	}
}
