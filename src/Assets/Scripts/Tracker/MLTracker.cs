/*
 * Turns a detector's 2D hand or fist result into a smoothed 3D point in front of the AR camera and
 * reports detections to the timeline. Each Update reads status, screen position and boundary from
 * the camera's YoloProcessor, or fakes a detection once a wait has timed out. When tracking is on,
 * an ARCore raycast supplies only a distance, clamped between minHandDistance and maxHandDistance,
 * and the point is placed along the camera ray through the detected screen position. Detection
 * results are passed to the ARFeed actor, and a pending WaitTillTargetDetected event is completed
 * the first time the active target is seen. Awake needs a main camera with a YoloProcessor and an
 * ARFeed in the pool.
 */
using System;
using UnityEngine;

using GoogleARCore;
using DG.Tweening;
using DG.Tweening.Core;

public class MLTracker : Actor{

	public enum DetectTarget
    {
		Invalid = -1,
		No,
		Hand,
		Fist
	}

	/// <summary>
	/// The target that counts as detected; No means nothing is awaited.
	/// </summary>
	public DetectTarget activeTarget = DetectTarget.Hand;
	/// <summary>
	/// Bounds in world units applied to every raycast distance before the tracked point is placed.
	/// </summary>
	public float maxHandDistance 	= 0.4f;
	public float minHandDistance 	= 0.1f;
	/// <summary>
	/// Fraction of the remaining gap the tracked point and distance move each frame.
	/// </summary>
	public float smoothRate 		= 0.2f;

	/// <summary>
	/// Timeline event held open by WaitTillTargetDetected; it is completed and cleared once the
	/// target is seen.
	/// </summary>
	protected TimeLineEventData detectEventData;

	protected YoloProcessor finder;
	protected ARFeed 		mArFeed;

	protected DetectTarget	mStatus				= DetectTarget.Invalid;
	protected Vector3 	    hitPosition 		= new Vector3();
	protected Vector3 		mHandBoundary		= new Vector3();
	protected Vector2 		mHandPos 			= new Vector2();
	protected float 		mCastDistance;
	protected float	 		mHandDistance;
	protected float 		mDetectTime;
	protected float			DetectTimeout		= 6f;
	/// <summary>
	/// Set by the first successful raycast; nothing in this class sets it back to false after
	/// Awake.
	/// </summary>
	protected bool 			mTargetFound;
	protected bool 			mTrackHand;
	protected bool 			mActive				= true;
	protected Vector3 		targetPos 			= new Vector3();

	public override string GetActorName()
	{
		return "MLTracker";
	}

	public override bool CanBeDestroyed()
	{
		return true;
	}

	public override void DestroyActor()
	{
		UnityEngine.Object.Destroy(this);
	}

	private bool HitTestWithResultType(Vector2 screenPos, TrackableHitFlags raycastFilter)
	{
		TrackableHit hit;
		// The y coordinate is flipped before the raycast, while ScreenPointToRay below takes
		// mHandPos as it is.
		bool foundHit = Frame.Raycast(screenPos.x, Screen.height - screenPos.y, raycastFilter, out hit);

		if (foundHit)
		{
		    // Only the hit's distance is kept, clamped: a hit 0.6 away gives 0.4 and one 0.05 away
		    // gives 0.1. The point is then placed that far along the ray through the hand
		    // position.
		    mCastDistance = Mathf.Max(minHandDistance, Mathf.Min(maxHandDistance,Vector3.Distance(Camera.main.transform.position, hit.Pose.position)));
			Ray ray = Camera.main.ScreenPointToRay (mHandPos);

			targetPos 	= Camera.main.transform.position + mCastDistance * ray.direction;
			return true;
		}

		return false;
	}


	private bool UpdateHandHitPosition	(Vector2 screenPos, TrackableHitFlags raycastFilter, ref Vector3 position)
	{
		TrackableHit hit;
		bool foundHit = Frame.Raycast(screenPos.x, Screen.height - screenPos.y, raycastFilter, out hit);
		if(foundHit)
		{
			position = hit.Pose.position;
		
			// Also updates mCastDistance as a side effect; trackHand compares it with the value it
			// saved before the call.
			mCastDistance = Mathf.Max(minHandDistance, Mathf.Min(maxHandDistance,Vector3.Distance(Camera.main.transform.position, position)));
			Ray ray = Camera.main.ScreenPointToRay (mHandPos);
			position = Camera.main.transform.position + mCastDistance * ray.direction;

			return true;
		}
		return false;
	}

	void trackHand()
	{
		TrackableHitFlags raycastFilter = TrackableHitFlags.PlaneWithinPolygon | 
										  TrackableHitFlags.PlaneWithinBounds  | 
										  TrackableHitFlags.FeaturePoint;
		if(!mTargetFound)
		{
			// Until the first hit, the point sits at the current cast distance along the hand ray.
			mTargetFound = HitTestWithResultType(mHandPos, raycastFilter);
			if(!mTargetFound)
			{
				Ray ray = Camera.main.ScreenPointToRay (mHandPos);
				targetPos 	= Camera.main.transform.position + mCastDistance * ray.direction;
			}
		}
		else if(mTargetFound)
		{
		    float castDis  = mCastDistance;
		    bool newer     = false;
		    Vector3 newPos = new Vector3();
		    newer = UpdateHandHitPosition(mHandPos, raycastFilter, ref newPos);

		    // A relative jump above 15% is smoothed. Example: 0.2 to 0.3 gives 0.1/0.3 ≈ 0.33, so
		    // the distance becomes Lerp(0.2, 0.3, 0.2) = 0.22. With no hit, mCastDistance is
		    // unchanged and the point just follows the ray.
		    if (!newer || (Mathf.Abs(mCastDistance - castDis) / mCastDistance) > 0.15f)
		    {
		        mCastDistance   = Mathf.Lerp(castDis, mCastDistance, smoothRate);
		        Ray ray         = Camera.main.ScreenPointToRay(mHandPos);

		        Vector3 castPos = Camera.main.transform.position + mCastDistance * ray.direction;

		        targetPos       = Vector3.Lerp(targetPos, castPos, smoothRate);
		    }
		    else
		    {
		        // newPos already lies on the hand ray at the clamped distance, so only positional
		        // smoothing is needed.
		        targetPos       = Vector3.Lerp(targetPos, newPos, smoothRate);
		    }
		}
	}

	private Vector3 getBoundary()
	{
		return mHandBoundary;
	}

	private bool isObjectDetected()
	{
		return (mStatus != DetectTarget.Invalid) && (mStatus != DetectTarget.No);
	}

	public override Vector3 GetPosition()
	{
		return targetPos;
	}

	public float GetCastDistance()
	{
		// Example: the initial hand distance of 0.15 gives 0.07.
		return (mHandDistance-0.01f)/2;
	}

	private void OnDestroy()
	{
		finder.setActive (false);
	}

	void OnEnable()
	{
		bindDefaultEvents();

		EventManager.StartListening("WaitTillTargetDetected", WaitTillTargetDetected);
		EventManager.StartListening("EnableHandTracking", 	  EnableHandTracking);
		EventManager.StartListening("DisableHandTracking", 	  DisableHandTracking);
		EventManager.StartListening("EnableRecognition", 	  EnableRecognition);
		EventManager.StartListening("DisableRecognition", 	  DisableRecognition);
		EventManager.StartListening("SetAutomaticPosition",	  SetAutomaticPosition);
	}

	void OnDisable()
	{
		unbindDefaultEvents();

		EventManager.StopListening("WaitTillTargetDetected", WaitTillTargetDetected);
		EventManager.StopListening("EnableHandTracking", 	EnableHandTracking);
		EventManager.StopListening("DisableHandTracking", 	DisableHandTracking);
		EventManager.StopListening("EnableRecognition", 	EnableRecognition);
		EventManager.StopListening("DisableRecognition", 	DisableRecognition);
		EventManager.StopListening("SetAutomaticPosition",	SetAutomaticPosition);
	}

	void EnableRecognition(string parameters, TimeLineEventData e)
	{
		finder.setActive (true);
		mActive 	 = true;
		mStatus 	 = DetectTarget.Invalid;
		e.parentEpisode.OnEventComplete (e.uid);
	}

	void DisableRecognition(string parameters, TimeLineEventData e)
	{
		finder.setActive(false);
		mTrackHand = false;

		mActive 	 = false;
		mStatus 	 = DetectTarget.Invalid;
		e.parentEpisode.OnEventComplete (e.uid);
	}

	void EnableHandTracking(string parameters, TimeLineEventData e)
	{
		mTrackHand 	 = true;
		e.parentEpisode.OnEventComplete (e.uid);
	}

	void DisableHandTracking(string parameters, TimeLineEventData e)
	{
		mTrackHand 	 = false;
		e.parentEpisode.OnEventComplete (e.uid);
	}

	void WaitTillTargetDetected(string parameters, TimeLineEventData e)
	{
		string[] parts 	 = parameters.Split(':');
		string  targetStr = parts[0].ToLower();
		// Parameters have the form "target:timeout", e.g. "fist:5". Without a colon, parts[1]
		// throws, and the timeout is parsed with invariant culture.
		float timeout	  = float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);

		DetectTimeout  = timeout;
		// Hand, palm and fist keep the event pending until detection or timeout; any other target
		// clears the wait and completes at once.
		if(targetStr == "hand" || targetStr == "palm")
		{
			Debug.Log("Detecting hand");

		    activeTarget  = DetectTarget.Hand;
			detectEventData = e;
	    }
		else if(targetStr == "fist")
		 {
			Debug.Log("Detecting fist");

				activeTarget  = DetectTarget.Fist;
			detectEventData = e;
		}
		else
		{
			Debug.Log("Remove Hand Detect target");

			activeTarget  = DetectTarget.No;
			e.parentEpisode.OnEventComplete(e.uid);
		}

		// Start of the timeout window that Update measures against DetectTimeout.
		mDetectTime   = Time.time;
	}

	void SetAutomaticPosition(string parameters, TimeLineEventData e)
	{
		Transform tr = Camera.main.transform;

		targetPos       = tr.position + mCastDistance * tr.forward;

		e.parentEpisode.OnEventComplete (e.uid);
	}

	void Awake()
	{
		finder	  	  = Camera.main.GetComponent<YoloProcessor>();
		mArFeed 	  = ActorPool.FindActor<ARFeed>()  as ARFeed;

		mTargetFound  = false;

		// Starting distance used for placement before any raycast succeeds.
		mCastDistance = 0.15f;
		mHandDistance = 0.15f;

		Transform tr = Camera.main.transform;
		targetPos    = tr.position + mCastDistance * tr.forward;
	}

	void Update () 
	{
		
		// Skips the first second after startup as well as paused or disabled states.
		if (!mActive || mPaused || Time.time < 1f)
			return;

		// The detector's integer status is cast straight to DetectTarget, so its values must match
		// Invalid, No, Hand and Fist (-1 to 2).
		mStatus		  = (DetectTarget)finder.getDetectionStatus(out mHandPos);
		mHandBoundary = finder.getHandBoundary ();
		// After the timeout, detection of the awaited target is faked at screen centre, a quarter
		// up from the bottom, with a fixed boundary.
		if (detectEventData != null && DetectTarget.No != activeTarget && Time.time - mDetectTime > DetectTimeout)
		{
			mStatus	  	  = activeTarget;
			mHandPos	  = new Vector3(0.5f*Screen.width,0.25f*Screen.height);
			mHandBoundary = new Vector3(0.5f,0.75f,0.3f);
		}

		if(mStatus == activeTarget && mTrackHand && DetectTarget.No != activeTarget)
		{
			trackHand();
		}

		// Measured after trackHand so GetCastDistance reflects this frame's point.
		mHandDistance  = Vector3.Distance (targetPos, Camera.main.transform.position);

		if(isObjectDetected())
		{
			mArFeed.setZoneTarget(getBoundary());
		}
		// With activeTarget set to No, a No status also matches here, but neither branch runs and
		// no event is pending.
		if(mStatus == activeTarget)
		{
			// if we detect the target
			if (activeTarget == DetectTarget.Hand) 
			{
				mArFeed.setLerpRatio (false);
				mArFeed.setColorShift (1f);
				mArFeed.setZoneTarget (getBoundary ());
			} 
			else if (activeTarget == DetectTarget.Fist) 
			{
				mArFeed.setLerpRatio (true);
				// A fist detection also turns hand tracking on, so trackHand runs from the next
				// frame.
				mTrackHand 	 = true;
			}
			if (detectEventData != null) 
			{
				// Completing and clearing the event ensures a wait is reported only once.
				detectEventData.parentEpisode.OnEventComplete(detectEventData.uid);
				detectEventData = null;
			}
		}
	}

}
