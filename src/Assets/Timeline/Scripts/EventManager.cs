/*
 * Routes named timeline events to handlers. StartListening attaches a handler under a name, and
 * TriggerEvent invokes every handler for that name with a string parameter and a TimeLineEventData
 * that lets the handler report back to its episode. Each name maps to one TimelineEvent, which
 * also keeps a list of live handlers so TriggerEvent can tell whether anyone is listening. Awake
 * also adds the timer and user listener components when the scene has none.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class TimelineEvent : UnityEvent<string, TimeLineEventData>
{
	// the listeners added and not removed (a UnityEvent does not count them)
	public readonly List<UnityAction<string, TimeLineEventData>> listeners = new List<UnityAction<string, TimeLineEventData>>();
}

/// <summary>
/// Carries the in-progress id and the episode that fired the event. Handlers pass uid to
/// parentEpisode.OnEventComplete.
/// </summary>
public class TimeLineEventData
{
	public int uid;
	public Episode parentEpisode;
	public TimeLineEventData(int uniqueIdentifier, Episode pParentEpisode)
	{
		parentEpisode = pParentEpisode;
		uid = uniqueIdentifier;
	}
}

public class EventManager : Singleton<EventManager>
{
	/// <summary>
	/// Also created lazily in StartListening, so registration works whichever of the two runs
	/// first.
	/// </summary>
	private Dictionary<string, TimelineEvent> eventDictionary;

	protected EventManager()
	{
	}

	void Awake()
    {
        if (eventDictionary == null)
        {
            eventDictionary = new Dictionary<string, TimelineEvent>();
        }

		if (FindObjectOfType<TimerEventListener>() == null)
		{
			gameObject.AddComponent<TimerEventListener>();
		}

		if (FindObjectOfType<UserEventListener>() == null)
		{
			gameObject.AddComponent<UserEventListener>();
		}
    }

    public static void StartListening(string eventName, UnityAction<string, TimeLineEventData> listener)
    {
		if (Instance.eventDictionary == null)
		{
			Instance.eventDictionary = new Dictionary<string, TimelineEvent>();
		}

        TimelineEvent thisEvent = null;
        if (Instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.AddListener(listener);
        }
        else
        {
            thisEvent = new TimelineEvent();
            thisEvent.AddListener(listener);
            Instance.eventDictionary.Add(eventName, thisEvent);
        }
        // The list is updated on both branches, so listeners.Count always equals handlers added
        // minus those removed.
        thisEvent.listeners.Add(listener);
    }

    public static void StopListening(string eventName, UnityAction<string, TimeLineEventData> listener)
    {
        TimelineEvent thisEvent = null;
        if (Instance != null && Instance.eventDictionary != null && Instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.RemoveListener(listener);
            // RemoveAll drops every matching entry, so a handler added twice is gone from the list
            // after one StopListening.
            thisEvent.listeners.RemoveAll(listener.Equals);
        }
    }

    public static void TriggerEvent(string eventName, string param, TimeLineEventData eventData)
    {
        TimelineEvent thisEvent = null;
		bool success = false;
        // an episode's event that no one listens to any more is completed below, as one never listened to
        if (Instance.eventDictionary.TryGetValue(eventName, out thisEvent) && (thisEvent.listeners.Count > 0 || eventData == null))
        {
            thisEvent.Invoke(param, eventData);
			success = true;
        }

		if (!success)
		{
			// Without a live listener the event is marked complete immediately so its episode does
			// not wait forever. A name that was never registered also ends up here.
			eventData.parentEpisode.OnEventComplete(eventData.uid);
			Debug.LogError("no event listeners for : " + eventName);
		}
    }
}
