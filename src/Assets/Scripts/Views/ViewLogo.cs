/*
 * Plays the logo animation and picks, from the show data, where the app goes next. A
 * TimeLineEventData means Start and is reported complete when the show ends; a NextStage value is
 * used as given with a title or restart sound; anything else means OnBoarding. Start and Restart
 * also trigger the first VO one frame later. OnShowComplete marks the animation done, completes a
 * stored event and changes location for OnBoarding, Restart and Permission. For Start, a
 * ToggleCameraView event leads to ViewMain once the VO and animation have both finished.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UView;

public class ViewLogo : AbstractView
{
	public enum NextStage
	{
		OnBoarding = 1,
		Start,
		Restart,
		Permission,
	}

	[SerializeField]
	private ViewAnimationController _animationLogo = null;

	[SerializeField] private AudioClip _titleSoundClip = null;
	[SerializeField] private AudioClip _restartSoundClip = null;

	private NextStage _nextStage;
	/// <summary>
	/// Set when the show completes; ToggleCameraView and OnBoardingComplete wait on it.
	/// </summary>
	private bool _animationComplete;
	/// <summary>
	/// Event reported complete when the show finishes, from the show data or stored by
	/// OnBoardingComplete.
	/// </summary>
	private TimeLineEventData _event;

	protected override void OnCreate()
	{
		EventManager.StartListening("ShowInstructionsUI", this.OnAutoCompleteEvent);
		EventManager.StartListening("HideInstructionsUI", this.OnAutoCompleteEvent);
		EventManager.StartListening("ToggleCameraView", this.ToggleCameraView);
		EventManager.StartListening("OnBoardingComplete", this.OnBoardingComplete);
	}

	protected override void OnShowStart(object data = null)
	{
		if (data is TimeLineEventData)
		{
			this._event = data as TimeLineEventData;
			this._nextStage = NextStage.Start;
		}
		else if (data is NextStage)
		{
			this._nextStage = (NextStage)data;

			if (this._nextStage == NextStage.Restart)
			{
				// Play the intro again sound
				Singleton<SoundController>.Instance.PlayUISound(_restartSoundClip);
			}
			else
			{
				// Play the title sound
				Singleton<SoundController>.Instance.PlayUISound(_titleSoundClip);
			}
		}
		else
		{
			// Any other data, including null, starts onboarding.
			this._nextStage = NextStage.OnBoarding;
		}

		if (this._nextStage == NextStage.Start || this._nextStage == NextStage.Restart) base.StartCoroutine(this.TriggerVO());

		// OnBoarding plays "Logo"; otherwise "LogoVO" after ViewOnBoarding and "LogoVOFull" from
		// anywhere else.
		string animationName = this._nextStage == NextStage.OnBoarding ? "Logo" : base._controller.lastLocation == typeof(ViewOnBoarding) ? "LogoVO" : "LogoVOFull";
		float duration = this._animationLogo.Play(animationName);

		// This view needs to stick around for a little longer to wait for the title vo.
		if (this._nextStage == NextStage.Restart)
		{
			SoundLib.Sound vo = Singleton<SoundController>.Instance.GetCurrentVO();
			// E.g. animation 4 s: with no VO it waits 5 s; with 6 s of VO left, 6 s; with 2 s
			// left, still 4 s.
			float waitForVO = duration + 1.0f; // Extra 1 sec buffer.
			if (vo != null)
			{
				waitForVO = vo.GetRemainingTime();
			}
			base.Invoke("OnShowComplete", Mathf.Max(waitForVO, duration));
		}
		else
		{
			base.Invoke("OnShowComplete", duration);
		}
	}

	protected override void OnShowComplete()
	{
		base.OnShowComplete();

		this._animationComplete = true;
		if (this._event != null)
		{
			this._event.parentEpisode.OnEventComplete(this._event.uid);
			this._event = null;
		}

		// Start changes no location here; ViewMain is reached through ToggleCameraView.
		if (this._nextStage == NextStage.OnBoarding)
		{
			this.ChangeLocation<ViewOnBoarding>(null);
		}
		else if (this._nextStage == NextStage.Restart)
		{
			this.ChangeLocation<ViewMain>(null);
		}
		else if (this._nextStage == NextStage.Permission)
		{
			this.ChangeLocation<ViewPermission>(null);
		}
	}

	protected override void OnHideComplete()
	{
		base.OnHideComplete();

		EventManager.StopListening("ShowInstructionsUI", this.OnAutoCompleteEvent);
		EventManager.StopListening("HideInstructionsUI", this.OnAutoCompleteEvent);
		EventManager.StopListening("ToggleCameraView", this.ToggleCameraView);

		if (this._nextStage == NextStage.Restart)
		{
			// Restarts the timeline only after the logo has finished hiding.
			GameObject.FindObjectOfType<Timeline>().Restart();
		}
	}

	// Wait for next frame so we're sure timeline has loaded VO assets.
	private IEnumerator TriggerVO()
	{
		yield return null;

		EventManager.TriggerEvent("PlayVO", "1_0", null);
	}

	protected void ToggleCameraView(string parameters, TimeLineEventData e)
	{
		// The camera feed turns on at once; only the location change waits.
		Camera.main.GetComponent<GoogleARCore.ARCoreBackgroundRenderer>().TurnOnCameraFeed();

		// Wait till logo VO finishes playing and animation cycle completes.
		SoundLib.Sound vo = Singleton<SoundController>.Instance.GetCurrentVO();
		if (vo == null && this._animationComplete)
		{
			this.HandleLogoComplete(e);
		}
		else
		{
			// With no VO the end time is -1, so the routine waits only for the animation.
			float endTime = vo != null ? Time.time + vo.GetRemainingTime() : -1f;
			base.StartCoroutine(this.RoutineDelayComplete(e, endTime));
		}
	}

	private void OnBoardingComplete(string parameters, TimeLineEventData e)
	{
		// This is to prevent a race condition, because the VO needs to finish playing before next step
		// is reached.
		if (this._animationComplete)
		{
			this.OnAutoCompleteEvent(parameters, e);
		}
		else
		{
			// Stored so OnShowComplete reports it once the animation ends.
			this._event = e;
		}
	}

	private IEnumerator RoutineDelayComplete(TimeLineEventData e, float time)
	{
		while (Time.time < time || !this._animationComplete)
		{
			yield return null;
		}

		this.HandleLogoComplete(e);
	}

	private void HandleLogoComplete(TimeLineEventData e)
	{
		this.ChangeLocation<ViewMain>(null);
		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void OnAutoCompleteEvent(string parameters, TimeLineEventData e)
	{
		// Events can be raised without data, so e is null-checked.
		if (e != null)
		{
			e.parentEpisode.OnEventComplete(e.uid);
		}
	}
}
