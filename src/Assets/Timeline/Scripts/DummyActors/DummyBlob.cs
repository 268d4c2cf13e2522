/*
 * Scales the actor up continuously once InflateBlob arrives, and freezes that growth from a Pause
 * event until a Resume event. The inflate and destroy handlers report completion as soon as they
 * run. Handlers are registered only while the component is enabled.
 */
using UnityEngine;

public class DummyBlob : Actor {

	bool mInflating;
	bool mIsPaused;

	void OnEnable()
	{
		EventManager.StartListening("InflateBlob", InflateBlob);
		EventManager.StartListening("DestroyBlob", DestoyBlob);
		EventManager.StartListening("Pause", Pause);
		EventManager.StartListening("Resume", Resume);
	}

	private void OnDisable()
	{
		EventManager.StopListening("InflateBlob", InflateBlob);
		EventManager.StopListening("DestroyBlob", DestoyBlob);
		EventManager.StopListening("Pause", Pause);
		EventManager.StopListening("Resume", Resume);
	}

	private void Update()
	{
		if(mInflating && !mIsPaused)
		{
			// Growth compounds each frame. At 60 fps the scale rises about 1.7% per frame, which
			// is roughly 2.7 times per second.
			transform.localScale = transform.localScale * (1 + Time.deltaTime);
		}
	}

	public void InflateBlob(string parameters, TimeLineEventData e)
	{
		Debug.Log("Inflating Blob");
		mInflating = true;
		e.parentEpisode.OnEventComplete(e.uid);
	}

	public void DestoyBlob(string parameters, TimeLineEventData e)
	{
		Debug.Log("Destroy Blob");
		e.parentEpisode.OnEventComplete(e.uid);
		ActorPool.DestroyActor(this);
	}

	public override void DestroyActor()
	{
		Destroy(gameObject);
	}

	public override bool CanBeDestroyed()
	{
		return true;
	}

	public void Pause(string param, TimeLineEventData eventData)
	{
		// Only growth stops here. No completion is reported for the Pause event.
		mIsPaused = true;
	}

	public void Resume(string param, TimeLineEventData eventData)
	{
		mIsPaused = false;
	}
}
