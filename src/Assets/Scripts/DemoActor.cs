using UnityEngine;

/// <summary>
/// Demo class of custom actor functions that interacts
/// with current scene object, such as particle play, particle stop,
/// object animation play etc.
///
/// When coding different effects, you could isolate your logic into
/// unique functions so that maybe you could collaborate with other
/// co-workers while each one is working on an different section.
/// It also simplifies the maintenance work and allows you to
/// group your codes together in this class.
/// </summary>
public class DemoActor : Actor
{
    /// <summary>
    /// Subscribed only while enabled, so a disabled actor ignores these events.
    /// </summary>
    void OnEnable()
    {
        EventManager.StartListening("TestActorFunctionOne", TestActorFunctionOne);
        EventManager.StartListening("TestActorFunctionTwo", TestActorFunctionTwo);
    }

    private void OnDisable()
    {
        EventManager.StopListening("TestActorFunctionOne", TestActorFunctionOne);
        EventManager.StopListening("TestActorFunctionTwo", TestActorFunctionTwo);
    }

    void Update()
    {
       
    }

    /// <summary>
    /// you can use the event manager to invoke different actors'
    /// functions
    /// when both actors are listening to the same event
    /// </summary>
    /// <param name="parameters"></param>
    public void TestActorFunctionOne(string parameters, TimeLineEventData e)
    {
        Debug.Log("Test action function one");
        // Each handler must report completion, or the episode keeps waiting on this event.
        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// can also like this
    /// </summary>
    /// <param name="parameters"></param>
    public void TestActorFunctionTwo(string parameters, TimeLineEventData e)
    {
        Debug.Log("Test action function two");
        e.parentEpisode.OnEventComplete(e.uid);
    }


    /// <summary>
    /// Removes the whole GameObject, not just this component.
    /// </summary>
    public override void DestroyActor()
    {
        Object.Destroy(gameObject);
    }

}
