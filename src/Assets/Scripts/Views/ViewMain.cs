/*
 * The main location view turns timeline events into overlay changes. While shown, it listens on
 * five EventManager channels. It opens or closes the hints and interaction overlays and reports
 * each timeline event back to its episode as complete. When the app regains focus without camera
 * permission, it closes the timeline overlay, moves to the permission view and pauses the
 * timeline.
 */
using UnityEngine;
using UnityEngine.UI;
using UView;

public class ViewMain : AbstractLocationView
{
	protected override void OnCreate()
	{
		// Each subscription here is paired with a StopListening call in OnHideStart, so a new
		// channel must be added in both places.
		EventManager.StartListening("InteractionStart", OnInteractionStart);
		EventManager.StartListening("InteractionStop", OnInteractionStop);
		EventManager.StartListening("ShowInstructionsUI", OnShowInstructions);
		EventManager.StartListening("HideInstructionsUI", OnHideInstructions);
		EventManager.StartListening("ToggleCameraView", OnAutoCompleteEvent);
	}

	protected override void OnShowStart(object data = null)
	{
		AnalyticsController.Instance.TrackScreen("Main");

		// There is no show animation, so the view reports show complete at once.
		OnShowComplete();
	}

	void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus is ignored. The permission check runs only when focus comes back, for
        // example after returning from the system settings.
        if (!hasFocus)
        {
            return;
        }
        if (!AllowCameraPlugin.Instance.HasCameraPermissions())
        {
            CloseOverlay<ViewTimeline>();
            ChangeLocation<ViewPermission>();

            var timeline = GameObject.FindObjectOfType<Timeline>();
            timeline.Pause(Timeline.PauseType.None);
        }
    }

    protected override void OnHideStart()
	{
		EventManager.StopListening("InteractionStart", OnInteractionStart);
		EventManager.StopListening("InteractionStop", OnInteractionStop);
		EventManager.StopListening("ShowInstructionsUI", OnShowInstructions);
		EventManager.StopListening("HideInstructionsUI", OnHideInstructions);
		EventManager.StopListening("ToggleCameraView", OnAutoCompleteEvent);

		OnHideComplete();
	}

	private void OnAutoCompleteEvent(string parameters, TimeLineEventData e)
	{
		// A null event means the message did not come from a timeline event, so there is nothing
		// to complete.
		if (e != null)
		{
			e.parentEpisode.OnEventComplete(e.uid);
		}

	}

	protected override void OnBack()
	{
		ApplicationController.Instance.CloseApplication();
	}

	public void OnShowInstructions(string parameters, TimeLineEventData e)
	{
		if (!_controller.IsOverlayOpen<ViewHints>())
		{
			OpenOverlay<ViewHints>(parameters);
		}
		if (e != null)
		{
			e.parentEpisode.OnEventComplete(e.uid);
		}
	}

	public void OnHideInstructions(string parameters, TimeLineEventData e)
	{
		CloseOverlay<ViewHints>();
		if (e != null)
		{
			e.parentEpisode.OnEventComplete(e.uid);
		}
	}

	private void OnInteractionStart(string parameters, TimeLineEventData e)
	{
		// An open label overlay is replaced. Its black-and-white effect is switched off at once
		// before the label closes. Then the interaction overlay opens with the raw parameters and
		// the event wrapped in InteractionData.
		if ( _controller.IsOverlayOpen<ViewLabel>())
		{
			Blackwhite blackwhite = (ActorPool.FindActor<Blackwhite>() as Blackwhite);
			blackwhite.disableEffectImmediately();

			CloseOverlay<ViewLabel>();
		}

		if (!_controller.IsOverlayOpen<ViewInteraction>())
		{
			OpenOverlay<ViewInteraction>(new InteractionData(parameters, e));
		}
	}

	private void OnInteractionStop(string parameters, TimeLineEventData e)
	{
		e.parentEpisode.OnEventComplete(e.uid);
	}
}
