/*
 * Hosts one timeline interaction chosen by name, and finishes it on a tap or after a timeout.
 * OnShowStart instantiates the prefab, may enable a black-and-white effect tinted by it, and
 * starts the timeout routine for pausable interactions. AutoComplete runs once, stops the timer
 * and asks the interaction to play out; its callback OnInteractionComplete destroys it, resumes
 * the timeline's interaction pause, reports the timeline event done and closes the overlay. The
 * camera interaction instead completes through its own pin event and has no timer. Hiding removes
 * the effect, destroys any remaining interaction and stops routines.
 */
using System.Collections;
using UView;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ViewInteraction : AbstractView, IPointerClickHandler
{
	/// <summary>
	/// Seconds before the interaction completes itself; the count halts while the timeline is
	/// paused for any reason but an interaction.
	/// </summary>
	private const float kTimeoutTime = 6.0f;

	// Prefabs
	[SerializeField]
	private BaseInteraction _protonAnimation = null;
	[SerializeField]
	private BaseInteraction _atomAnimation = null;
	[SerializeField]
	private BaseInteraction _starInteraction = null;
	[SerializeField]
	private BaseInteraction _cameraInteraction = null;
	[SerializeField]
	private Image _raycastTarget = null;

	// Variables
	private InteractionData _data;
	private BaseInteraction _interaction;
	/// <summary>
	/// Set on the first completion so Interact is not called twice.
	/// </summary>
	private bool _complete;
	private bool _blackAndWhite;

	protected override void OnShowStart(object data = null)
	{
		this._data = data as InteractionData;

		AnalyticsController.Instance.TrackScreen("Interaction");

		// We need to handle pause so we don't accidentally skip this.
		bool interactionCanPause = false;
		this._blackAndWhite = false;

		// Create interactions
		switch (this._data.parameters)
		{
			case "proton":
				this._interaction = Instantiate(this._protonAnimation);
				_blackAndWhite = true;
				interactionCanPause = true;
				break;
			case "atom":
				this._interaction = Instantiate(this._atomAnimation);
				_blackAndWhite = true;
				interactionCanPause = true;
				break;
			case "star":
				this._interaction = Instantiate(this._starInteraction);
				interactionCanPause = true;
				break;
			case "camera":
				this._interaction = Instantiate(this._cameraInteraction);
				(this._interaction as InteractionCamera).BindPinEvent(this.OnInteractionComplete);
				break;
		}

		if (this._blackAndWhite)
		{
			Blackwhite effect = ActorPool.FindActor<Blackwhite>() as Blackwhite;
			// The effect is tinted and enabled only when IsDisabling returns true.
			if (effect.IsDisabling())
			{
				Color shade = (ActorPool.FindActor("ARFeed") as ARFeed).getBackgroundShade();
				effect.brightColor = this._interaction.backgroundLight;
				effect.darkColor = this._interaction.backgroundDark;

				effect.enableEffect();
			}
		}

		if (interactionCanPause)
		{
			base.StartCoroutine(this.RoutineSkip());
		}

		OnShowComplete();
	}

	protected override void OnHideStart()
	{
		if (this._blackAndWhite)
		{
			Blackwhite effect = ActorPool.FindActor<Blackwhite>() as Blackwhite;
			effect.disableEffect();
		}

		// The interaction may already be destroyed by OnInteractionComplete.
		if (this._interaction != null) Destroy(this._interaction.gameObject);

		base.StopAllCoroutines();

		OnHideComplete();
	}

	public bool IsBlackAndWhiteActive()
	{
		return this._blackAndWhite;
	}

	public bool IsPaused()
	{
		return this._interaction != null && this._interaction.IsPaused;
	}

	public void PauseForTimeline()
	{
		this._interaction.Pause();
	}

	public void ResumeFromTimeline()
	{
		this._interaction.Resume();
	}

	#region Pointer Events
	// Pointer Events
	public void OnPointerClick(PointerEventData eventData)
	{
		if (this.state != ViewState.Visible) return;

		Timeline timeline = GameObject.FindObjectOfType<Timeline>();
		// Taps are ignored while the timeline is paused for something other than an interaction.
		if (timeline.IsPaused() && timeline.GetPauseType() != Timeline.PauseType.Interaction) return;

		// Any tap completes a non-blocking interaction; a blocking one only completes when the
		// tap's ray from the interaction camera hits its button collider.
		if (!this._interaction.blockInteraction)
		{
			this.AutoComplete();
		}
		else if (this._interaction.button != null)
		{
			Ray ray = this._interaction.interactionCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (this._interaction.button.Raycast(ray, out hit, float.MaxValue))
			{
				this.AutoComplete();
			}
		}
	}
	#endregion

	private void OnInteractionComplete()
	{
		// Already exited.
		if (this._interaction == null) return;

		Destroy(this._interaction.gameObject);
		this._interaction = null;

		Timeline timeline = GameObject.FindObjectOfType<Timeline>();
		timeline.Resume(Timeline.PauseType.Interaction);

		this._data.eventData.parentEpisode.OnEventComplete(this._data.eventData.uid);
		this.CloseOverlay(this);
	}

	private void AutoComplete()
	{
		if (this._complete) return;
		EventManager.TriggerEvent("Vibrate", "medium", null);
		this._complete = true;

		// Stops the timeout so it can't call AutoComplete again after a tap.
		base.StopAllCoroutines();
		this._interaction.Interact(this.OnInteractionComplete);
	}

	private IEnumerator RoutineSkip()
	{
		Timeline timeline = GameObject.FindObjectOfType<Timeline>();
		// Run timer.
		float startTime = Time.time;
		while (Time.time - startTime < ViewInteraction.kTimeoutTime)
		{
			if (timeline.IsPaused() && timeline.GetPauseType() != Timeline.PauseType.Interaction)
			{
				// Moving the start forward by each paused frame freezes the elapsed time, e.g. a 2
				// second pause makes it complete after 8 seconds.
				startTime += Time.deltaTime;
			}
			yield return null;
		}

		Debug.Log("auto complete");
		this.AutoComplete();
	}
}

/// <summary>
/// Show data for ViewInteraction: the name that picks the prefab and the timeline event reported
/// complete at the end.
/// </summary>
public class InteractionData
{
	public string parameters;
	public TimeLineEventData eventData;

	public InteractionData(string parameters, TimeLineEventData e)
	{
		this.parameters = parameters;
		this.eventData = e;
	}
}
