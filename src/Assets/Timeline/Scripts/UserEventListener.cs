/*
 * Lets a timeline step wait for the user to make a fist, signalled here by pressing F. WaitForFist
 * pauses the timeline and records the pending event. UserMakingAFist completes each pending fist
 * wait and resumes the timeline. Pause and Resume events only set a static flag.
 */
using System.Collections.Generic;
using UnityEngine;

public struct UserEvent
{
	public string eventToWaitFor;
	public TimeLineEventData e;
	public UserEvent(string waitingFor, TimeLineEventData eventData)
	{
		eventToWaitFor = waitingFor;
		e = eventData;
	}
}

public class UserEventListener : Singleton<UserEventListener>
{
	List<UserEvent> userEventsInProgress;
	Timeline timeline;

	float mTimeElapsed;
	static bool mPaused = false;

	public UserEventListener()
	{
	}

	void Awake()
	{
		userEventsInProgress = new List<UserEvent>();
		mTimeElapsed = 0;

		timeline = FindObjectOfType<Timeline>();
	}

	private void OnEnable()
	{
		EventManager.StartListening("Pause", Pause);
		EventManager.StartListening("Resume", Resume);
	}

	private void OnDisable()
	{
		EventManager.StopListening("Pause", Pause);
		EventManager.StopListening("Resume", Resume);
	}

	public void Pause(string parameters, TimeLineEventData e)
	{
		mPaused = true;
	}

	public void Resume(string parameters, TimeLineEventData e)
	{
		mPaused = false;
	}

	public void OnChapterChange(string parameters, TimeLineEventData e)
	{
		userEventsInProgress.Clear();
	}

	// Update is called once per frame
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.F))
		{
			// The call goes through the singleton instance rather than through this component
			// directly.
			Instance.UserMakingAFist();
		}
	}

	public void UserMakingAFist()
	{
		if (userEventsInProgress.Count > 0)
		{
			// Works on a copy so entries can be removed inside the loop. Every matching entry is
			// completed, and the timeline is resumed once per match.
			foreach (UserEvent ue in userEventsInProgress.ToArray())
			{
				if (ue.eventToWaitFor == "MakeAFist")
				{
					ue.e.parentEpisode.OnEventComplete(ue.e.uid);
					userEventsInProgress.Remove(ue);
					timeline.Resume(Timeline.PauseType.Timeline);
				}
			}
		}
	}

	public void WaitForFist(string parameters, TimeLineEventData e)
	{
		Debug.Log("waiting for user to make a fist");
		// The timeline is paused before the wait is recorded, so it stays paused until a fist
		// completes this event.
		timeline.Pause(Timeline.PauseType.Timeline);
		userEventsInProgress.Add(new UserEvent("MakeAFist", e));
	}
}
