/*
 * Shows, hides or changes the text of an instructions panel in response to three timeline events,
 * each of which reports its event complete at once.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InstructionsUI : MonoBehaviour
{
    CanvasGroup canvasGroup;

    [SerializeField]
    private Text instructionsText;

    void OnEnable()
    {
        // Fetched here, before the listeners are registered, so the handlers have the CanvasGroup
        // whenever they fire.
        canvasGroup = GetComponent<CanvasGroup>();

        EventManager.StartListening("ChangeInstructionsUI", ChangeInstructionsUI);
        EventManager.StartListening("ShowInstructionsUI", ShowInstructionsUI);
        EventManager.StartListening("HideInstructionsUI", HideInstructionsUI);
    }

    void OnDisable()
    {
        EventManager.StopListening("ChangeInstructionsUI", ChangeInstructionsUI);
        EventManager.StopListening("ShowInstructionsUI", ShowInstructionsUI);
        EventManager.StopListening("HideInstructionsUI", HideInstructionsUI);
    }

    public void ShowInstructionsUI(string parameters, TimeLineEventData e)
    {
        Debug.Log("showing instructions UI");
        canvasGroup.alpha = 1;
        // Each handler reads e without a null check, so these events must arrive with their event
        // data.
        e.parentEpisode.OnEventComplete(e.uid);
    }

    public void HideInstructionsUI(string parameters, TimeLineEventData e)
    {
        Debug.Log("hiding instructions UI");
        canvasGroup.alpha = 0;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    public void ChangeInstructionsUI(string parameters, TimeLineEventData e)
    {
        Debug.Log("Changing instructions UI");
        // The event's parameter string becomes the displayed text as is.
        instructionsText.text = parameters;
        e.parentEpisode.OnEventComplete(e.uid);
    }
}
