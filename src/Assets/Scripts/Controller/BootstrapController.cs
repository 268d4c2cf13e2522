/*
 * Runs app start-up as a small state machine. Load asks AssetController for the bundles. On
 * success, a coroutine waits for analytics and localisation, adds the timeline scene, makes it
 * active and initialises its ViewEventResponder. EventComplete fires with true at the end, or with
 * false if the assets failed. state records the stage reached.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class BootstrapController : Singleton<BootstrapController>
{
    private static readonly string kTimelineScene = "fullTimeline";

    public enum State
    {
        NotStarted,
        LoadingAssets,
        LoadingScene,
        Complete,
        Error
    }

    public State state
    {
        get; private set;
    }

    public event System.Action<bool> EventComplete;

    void Awake()
    {
        state = State.NotStarted;
    }

    public void Load()
    {
        state = State.LoadingAssets;
        AssetController.Instance.Load(HandleAssetControllerLoaded);
    }

    void HandleAssetControllerLoaded(bool success)
    {
        if(success)
        {
            StartCoroutine(RoutineLoadScene());
        }
        else
        {
            state = State.Error;
            if (EventComplete != null)
                EventComplete(false);
        }
        
    }

    IEnumerator RoutineLoadScene()
    {
        state = State.LoadingScene;

        // Wait for analytics to load, if it's going to load at all
        while(!AnalyticsController.Instance.IsLoaded)
        {
            // AnalyticsController sets IsLoaded after its dependency check whether or not
            // analytics is available, so an unavailable service does not hold start-up here.
            yield return null;
        }

        // Wait for localisation text to load
        while(!Localisation.LocalisationController.instance.IsLoaded)
        {
            yield return null;
        }

        yield return SceneManager.LoadSceneAsync(kTimelineScene, LoadSceneMode.Additive);

        // Make the scene we've just loaded the active one
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(kTimelineScene));

        // Waits one more frame before searching the new scene for its ViewEventResponder.
        yield return null;
        GameObject.FindObjectOfType<ViewEventResponder>().Init();

        state = State.Complete;
        if (EventComplete != null)
            EventComplete(true);
    }
}
