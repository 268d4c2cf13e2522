/*
 * Shows one label prefab chosen by name over a black-and-white effect tinted by it, and closes
 * itself after a fixed time. OnShowStart creates the label, sets up the effect, starts the timer,
 * completes the show and vibrates. RoutineSkip counts elapsed seconds from TimerEventListener and
 * calls AutoComplete, which runs once and destroys the label before closing the overlay. Hiding
 * stops the timer, disables the effect if enabled and destroys any label left.
 */
using System.Collections;
using UView;
using UnityEngine;

public class ViewLabel : AbstractView
{
	private const float kTimeoutTime = 3.0f;

	// Prefabs
	[SerializeField]
	private BaseLabel _quarkLabel = null;
	[SerializeField]
	private BaseLabel _protonLabel = null;
	[SerializeField]
	private BaseLabel _nucleiLabel = null;
	[SerializeField]
	private BaseLabel _atomLabel = null;
	[SerializeField]
	private BaseLabel _starLabel = null;

	// Variables
	private LabelData _data;
	private BaseLabel _label;
	/// <summary>
	/// Set on first completion so the label is not closed twice.
	/// </summary>
	private bool _complete;

	protected override void OnShowStart(object data = null)
	{
		this._data = data as LabelData;
		AnalyticsController.Instance.TrackScreen("Label");

		switch (this._data.parameters)
		{
			case "quark":
				this._label = Instantiate(this._quarkLabel);
				break;
			case "proton":
				this._label = Instantiate(this._protonLabel);
				break;
			case "nuclei":
				this._label = Instantiate(this._nucleiLabel);
				break;
			case "atom":
				this._label = Instantiate(this._atomLabel);
				break;
			case "star":
				this._label = Instantiate(this._starLabel);
				break;
		}

		Blackwhite effect = ActorPool.FindActor<Blackwhite>() as Blackwhite;
		// The effect is tinted and enabled only when IsDisabling returns true.
		if (effect.IsDisabling())
		{
			effect.brightColor = this._label.backgroundLight;
			effect.darkColor = this._label.backgroundDark;

			effect.enableEffect();
		}

		base.StartCoroutine(this.RoutineSkip());

		OnShowComplete();

		EventManager.TriggerEvent("Vibrate", "medium", null);
	}

	public void EnterPause()
	{
		this._label.EnterPause();
	}

	public void ExitPause()
	{
		this._label.ExitPause();
	}

	protected override void OnHideStart()
	{
		base.StopAllCoroutines();
		Blackwhite effect = ActorPool.FindActor<Blackwhite>() as Blackwhite;
		// Hiding checks the component's enabled flag rather than IsDisabling.
		if (effect.enabled)
		{
			effect.disableEffect();
		}

		// OnLabelComplete may already have destroyed the label.
		if (this._label != null) Destroy(this._label.gameObject);

		OnHideComplete();
	}

	private void OnLabelComplete()
	{
		// Already exited.
		if (this._label == null) return;

		Destroy(this._label.gameObject);
		this._label = null;

		this.CloseOverlay(this);
	}

	private void AutoComplete()
	{
		if (this._complete) return;
		this._complete = true;

		base.StopAllCoroutines();
		this.OnLabelComplete();
	}

	private IEnumerator RoutineSkip()
	{
		// Run timer.
		float startTime = TimerEventListener.GetElapsedSeconds();
		while (TimerEventListener.GetElapsedSeconds() - startTime < ViewLabel.kTimeoutTime)
		{
			// While chapter selection is the current location, the start moves forward each frame
			// so the countdown holds.
			if (base._controller.currentLocation is ViewChapterSelection)
			{
				startTime += Time.deltaTime;
			}
			yield return null;
		}

		this.AutoComplete();
	}
}

/// <summary>
/// Show data for ViewLabel; parameters picks the label prefab.
/// </summary>
public class LabelData
{
	public string parameters;
	public TimeLineEventData eventData;

	public LabelData(string parameters, TimeLineEventData e)
	{
		this.parameters = parameters;
		this.eventData = e;
	}
}
