using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class TimelineEvent : UnityEvent<string, TimeLineEventData> {}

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
    }

    public static void StopListening(string eventName, UnityAction<string, TimeLineEventData> listener)
    {
        TimelineEvent thisEvent = null;
        if (Instance != null && Instance.eventDictionary != null && Instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.RemoveListener(listener);
        }
    }

    public static void TriggerEvent(string eventName, string param, TimeLineEventData eventData)
    {
        TimelineEvent thisEvent = null;
		bool success = false;
        if (Instance.eventDictionary.TryGetValue(eventName, out thisEvent))
        {
            thisEvent.Invoke(param, eventData);
			success = true;
        }

		if (!success)
		{
			eventData.parentEpisode.OnEventComplete(eventData.uid);
			Debug.LogError("no event listeners for : " + eventName);
		}
    }
}
