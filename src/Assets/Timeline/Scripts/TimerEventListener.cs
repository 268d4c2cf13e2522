/*
 * Completes "Wait" events after a number of seconds, counted on a clock that stops while paused.
 * Wait stores a deadline of elapsed time plus the requested seconds. Update advances the clock and
 * completes every entry that is due, and a ChapterChange event completes all pending waits at
 * once. The clock and pause flag are static, so GetElapsedSeconds and IsPaused read them without
 * an instance.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public struct TimerEvent
{
	public float timeToWaitUntil;
	public TimeLineEventData e;
	public TimerEvent(float timeToWaitFor, TimeLineEventData eventData)
	{
		timeToWaitUntil = timeToWaitFor;
		e = eventData;
	}
}

public class TimerEventListener : Singleton<TimerEventListener>
{
	List<TimerEvent> timerEventsInProgress;

	/// <summary>
	/// Reset to 0 in Awake. Only Update advances it, and only while not paused, so pausing pushes
	/// every deadline back.
	/// </summary>
	static float mTimeElapsed = 0;
	static bool mPaused;

	protected TimerEventListener()
	{
	}

	void Awake()
	{
		timerEventsInProgress = new List<TimerEvent>();
		mTimeElapsed = 0;
	}

	private void OnEnable()
	{
		EventManager.StartListening("Wait", Wait);
		EventManager.StartListening("Pause", Pause);
		EventManager.StartListening("Resume", Resume);
		EventManager.StartListening("ChapterChange", OnChapterChange);
	}

	private void OnDisable()
	{
		EventManager.StopListening("Wait", Wait);
		EventManager.StopListening("Pause", Pause);
		EventManager.StopListening("Resume", Resume);
		EventManager.StopListening("ChapterChange", OnChapterChange);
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
		if (timerEventsInProgress.Count > 0)
		{
			// Iterates over a copy so the list can change during the completion callbacks. Every
			// pending wait finishes early.
			foreach (TimerEvent te in timerEventsInProgress.ToArray())
			{
				te.e.parentEpisode.OnEventComplete(te.e.uid);
			}
		}
		timerEventsInProgress.Clear();
	}

	public static float GetElapsedSeconds()
	{
		return mTimeElapsed;
	}

	public static bool IsPaused()
	{
		return mPaused;
	}

	// Update is called once per frame
	void Update()
	{
		if (!mPaused)
		{
			mTimeElapsed += Time.deltaTime;
			if(timerEventsInProgress.Count > 0)
			{
				foreach(TimerEvent te in timerEventsInProgress.ToArray())
				{
					if(mTimeElapsed >= te.timeToWaitUntil)
					{
						te.e.parentEpisode.OnEventComplete(te.e.uid);
						// List.Remove on this struct removes the first entry equal in both
						// deadline and event data.
						timerEventsInProgress.Remove(te);
					}
				}
			}
		}
	}

	public void Wait(string parameters, TimeLineEventData e)
	{
		// The number is read with a dot as decimal separator whatever the system locale, for
		// example "2.5". Text that is not a number throws FormatException.
		float timeToWait = float.Parse(parameters, CultureInfo.InvariantCulture);

		Debug.Log("waiting for " + timeToWait + " seconds");
		// Example: a wait of "2.5" requested at elapsed 10 completes on the first unpaused frame
		// where the clock reaches 12.5.
		timerEventsInProgress.Add(new TimerEvent(mTimeElapsed + timeToWait, e));
	}
}
