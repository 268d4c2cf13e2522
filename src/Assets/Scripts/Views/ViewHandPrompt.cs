/*
 * Shows a hand or fist prompt some seconds after a timeline event asks for one, and hides it again
 * when instructions change. ShowState parses the "value:seconds" string, arms a timer and stores
 * the pending state. Update plays the matching show animation once that timer passes. HideState
 * plays the matching hide animation, clears the state and returns the animation length so callers
 * can wait for it. The three event listeners are added in OnCreate and removed when the view
 * starts hiding.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UView;

public class ViewHandPrompt : AbstractView
{
	[SerializeField]
	private ViewAnimationController _animation = null;
	[SerializeField]
	private float _timeoutDuration = 5f;

	/// <summary>
	/// Time.time when the wait began, pushed later by any hide transition, so the delay counts from
	/// when the old prompt has gone.
	/// </summary>
	private float _stateTimeout;
	private string _currentState;
	/// <summary>
	/// Set once the show animation has played; it stops Update replaying it and tells HideState
	/// there is something to hide.
	/// </summary>
	private bool _showing;

	protected override void OnCreate()
	{
		EventManager.StartListening("WaitTillTargetDetected", OnWaitForTarget);
		EventManager.StartListening("SetTimelineStage", OnSetTimelineStage);
		EventManager.StartListening("ChangeInstructionsUI", OnChangeInstructionsUI);

		// Set animator parameters.
		this._animation.SampleAndHold("ShowHand", 0f);
	}

	protected override void OnShowStart(object data = null)
	{
		ShowState(data as string);
		OnShowComplete();
	}

	protected override void OnHideStart()
	{
		EventManager.StopListening("WaitTillTargetDetected", OnWaitForTarget);
		EventManager.StopListening("SetTimelineStage", OnSetTimelineStage);
		EventManager.StopListening("ChangeInstructionsUI", OnChangeInstructionsUI);

		float duration = this.HideState();
		// The duration is 0 when nothing is showing, so the view then completes hiding at once.
		base.Invoke(nameof(OnHideComplete), duration);
	}

	protected void Update()
	{
		// Waits only while the view is visible, a state is pending and it has not yet been shown.
		if (this.state != ViewState.Visible || this._showing || string.IsNullOrEmpty(this._currentState)) return;

		if (Time.time - this._stateTimeout > this._timeoutDuration)
		{
			this._showing = true;
			if (this._currentState == "hand")
			{
				this._animation.Play("ShowHand");
			}
			else if (this._currentState == "fist")
			{
				this._animation.Play("ShowFist");
			}
		}
	}

	private void OnWaitForTarget(string parameters, TimeLineEventData eventData)
	{
		this.ShowState(parameters);
	}

	private void OnSetTimelineStage(string parameters, TimeLineEventData eventData)
	{
		// The parameter must be an integer; only stage 2 closes this overlay.
		int stageIndex = int.Parse(parameters);
		if (stageIndex == 2)
		{
			this.CloseOverlay(this);
		}
	}

	private void OnChangeInstructionsUI(string parameters, TimeLineEventData eventData)
	{
		this.HideState();
	}

	private void ShowState(string state)
	{
		// Value is "hand" or "fist"
		string[] pack = state.Split(':');
		string value = pack[0].ToLower();
		// The parameter must contain ':'. The prompt appears 3 seconds before the given time, e.g.
		// "fist:10" gives a 7 second wait.
		this._timeoutDuration = float.Parse(pack[1], System.Globalization.CultureInfo.InvariantCulture) - 3f;

		// Transition out current state if on already.
		float transitionTime = 0f;
		// Hide current state?
		if (this._showing && !string.IsNullOrEmpty(this._currentState))
		{
			// Hides the shown prompt first; the wait for the new one starts after that hide
			// animation.
			transitionTime = this.HideState();
		}

		this._stateTimeout = Time.time + transitionTime;
		this._currentState = value;
	}

	private float HideState()
	{
		// When nothing is showing it returns early and keeps _currentState, so a prompt still
		// waiting to appear is not cancelled.
		if (!this._showing) return 0f;

		float duration = 0f;
		if (this._currentState == "hand")
		{
			duration = this._animation.Play("HideHand");
		}
		else if (this._currentState == "fist")
		{
			duration = this._animation.Play("HideFist");
		}

		this._showing = false;
		this._currentState = null;
		return duration;
	}
}
