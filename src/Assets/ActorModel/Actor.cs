using UnityEngine;

/// <summary>
/// Base of every object the timeline directs (kept in the ActorPool).
/// Actors follow the timeline's Pause/Resume events once they bind the default events.
/// </summary>
public class Actor : MonoBehaviour
{
	protected bool mPaused;

	protected void bindDefaultEvents()
	{
		EventManager.StartListening("Pause", Pause);
		EventManager.StartListening("Resume", Resume);
	}

	protected void unbindDefaultEvents()
	{
		EventManager.StopListening("Pause", Pause);
		EventManager.StopListening("Resume", Resume);
	}

	public virtual void Pause(string parameters, TimeLineEventData e)
	{
		mPaused = true;
	}

	public virtual void Resume(string parameters, TimeLineEventData e)
	{
		mPaused = false;
	}

	public virtual void DestroyActor()
	{
		Destroy(gameObject);
	}

	// only actors that say so are removed when the timeline clears the scene
	public virtual bool CanBeDestroyed()
	{
		return false;
	}

	public virtual string GetActorName()
	{
		return name;
	}

	public virtual void SetPosition(Vector3 pos)
	{
		transform.position = pos;
	}

	public virtual Vector3 GetPosition()
	{
		return transform.position;
	}
}
