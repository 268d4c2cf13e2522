/*
 * Represents one step of a chapter: a list of named events with string parameters. Trigger fires
 * them all through EventManager and then tracks each one until it is reported complete. Every
 * fired event gets a random id stored in inProgressEvents, and listeners pass that id back through
 * OnEventComplete. Once every event has been fired and none remain pending, the parent chapter is
 * told the episode is done.
 */
using System.Collections.Generic;
using UnityEngine;

public class Episode
{
    List<KeyValuePair<string, string>> events;
	Dictionary<int,string> inProgressEvents;
	Chapter parentChapter;

	int mNumberOfEventsTriggered;

	public Episode()
	{
	}
		
    public Episode(StringDict[] pEvents, Chapter pParentChapter)
    {
		events = new List<KeyValuePair<string, string>>();
        for (int i = 0; i < pEvents.Length; ++i)
        {
            events.Add(new KeyValuePair<string, string>(pEvents[i].mEvent, pEvents[i].mParamater));
        }
		parentChapter = pParentChapter;
    }

	void Awake()
	{
		inProgressEvents = new Dictionary<int, string>();
	}
	
	public void Trigger()
    {
		// With no events the chapter is completed here, because no OnEventComplete call would ever
		// arrive to do it.
		if (events.Count == 0)
		{
			parentChapter.OnEpisodeComplete();
		}

		foreach (KeyValuePair<string,string> newEvent in events)
		{
			Debug.Log("Triggering event: " + newEvent.Key);
			// The counter rises before firing, so a listener that completes synchronously cannot
			// end the episode early. Example: with three events, if the first completes at once,
			// triggered is 1 of 3 and the chapter is not notified.
			mNumberOfEventsTriggered++;
			int uid = CreateNewInProgressEvent(newEvent.Key);
			TimeLineEventData eventData = new TimeLineEventData(uid, this);
			EventManager.TriggerEvent(newEvent.Key, newEvent.Value, eventData);
		}
	}

	public void ClearAllInProgressEvents()
	{
		if (inProgressEvents != null)
		{
			inProgressEvents.Clear();
		}
	}

	private int CreateNewInProgressEvent(string eventName)
	{
		if (inProgressEvents == null)
		{
			inProgressEvents = new Dictionary<int, string>();
		}

		int uniqueIdentifier = Random.Range(0, int.MaxValue);
		// Dictionary.Add throws if the random id is already pending.
		inProgressEvents.Add(uniqueIdentifier, eventName);

		return uniqueIdentifier;
	}

	public void OnEventComplete(int eventID)
	{
		bool success = false;
		if (inProgressEvents.ContainsKey(eventID))
		{
			string name = "null";
			inProgressEvents.TryGetValue(eventID, out name);
			Debug.Log("Event: " + name + " completed.");
			inProgressEvents.Remove(eventID);
			success = true;
		}
		
		if (!success)
		{
			Debug.LogError("no in progress event for : " + eventID);
		}

		// Completion requires both conditions, so the last event to finish, whether synchronous or
		// later, is the one that notifies the chapter.
		if (mNumberOfEventsTriggered >= events.Count && inProgressEvents.Count == 0)
		{
			parentChapter.OnEpisodeComplete();
		}
	}
}
