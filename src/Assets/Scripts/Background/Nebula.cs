/*
 * A background nebula actor made of four child mesh layers (wires, field, cloud and stars), each
 * spun at its own rate while its shader "_Color_Multiplier" is animated frame by frame. Awake
 * caches the renderers by child path and starts the wire and field layers at double their material
 * brightness. Update eases the object's scale, rotates the layers, and drives the multipliers
 * toward targets picked by mStatus. Timeline events, registered in OnEnable, switch the status or
 * snap values, and each reports completion to its episode. In the Disappear state the actor
 * removes itself through ActorPool once the star layer has faded out.
 */
using UnityEngine;

public class Nebula : Actor {
	/// <summary>
	/// Scale captured in Awake; Update moves localScale 15% of the remaining gap toward it each
	/// frame.
	/// </summary>
	protected Vector3 targetScale;

	protected MeshRenderer mWireRender;
	protected MeshRenderer mFieldRender;
	protected MeshRenderer mCloudRender;
	protected MeshRenderer mStarRender;

	/// <summary>
	/// Current multipliers last written to each layer's material; Update lerps these and writes
	/// them back, so they must match the materials.
	/// </summary>
	protected float mWireCol;
	protected float mFieldCol;
	protected float mCloudCol;
	protected float mStarCol;
	/// <summary>
	/// Rest levels that the Normal state eases the wire and field layers back to.
	/// </summary>
	protected float mInitWire;
	protected float mInitField;

	protected enum Status
	{
		Hidden,
		Normal,
		Fadeout,
		Dead,
		Disappear,
	}
	/// <summary>
	/// Starts as Hidden, the first enum member, so no colour animation runs until FadeoutSpaceCloud
	/// or an event changes it.
	/// </summary>
	protected Status mStatus;

	protected float mTime;

	/// <summary>
	/// Stays true until the Normal fade settles or PrepareForSecondGenPhase runs; nothing in this
	/// class sets it back to true.
	/// </summary>
	protected bool mExtraRender = true;

	protected Vector3 mGoldPos;
	protected Vector3 mSilverPos;

	void Awake()
	{
		targetScale = transform.localScale;

		mWireRender 	= transform.Find("StarCluster_ViolentSpace/StarCluster_Wires_02").GetComponent<MeshRenderer> ();
		// Example: a material multiplier of 1 gives mWireCol 2 and mInitWire 1, and for the field
		// mFieldCol 2 and mInitField 0.5.
		mWireCol 		= 2 * mWireRender.material.GetFloat ("_Color_Multiplier");
		mInitWire   	= mWireCol / 2;
		mFieldRender 	= transform.Find("StarCluster_GoldNebulae/StarCluster_Field_01").GetComponent<MeshRenderer> ();
		mFieldCol 		= 2 * mFieldRender.material.GetFloat ("_Color_Multiplier");
		mInitField  	= mFieldCol / 4;
		mCloudRender 	= transform.Find("StarCluster_ViolentSpace/StarCluster_Field_03").GetComponent<MeshRenderer> ();
		mCloudCol 		= mCloudRender.material.GetFloat ("_Color_Multiplier");
		mStarRender  	= transform.Find("StarCluster_RegularStars").GetComponent<MeshRenderer> ();
		mStarCol 		= mStarRender.material.GetFloat ("_Color_Multiplier");
		// Writes the doubled values back, so the wire and field layers begin brighter than
		// authored and later fade down to their rest levels.
		mFieldRender.material.SetFloat ("_Color_Multiplier", mFieldCol);
		mWireRender.material.SetFloat ("_Color_Multiplier", mWireCol);
	}

	void Start()
	{
		mTime 			= TimerEventListener.GetElapsedSeconds();
	}

	void updateLabel()
	{

	}

	// Update is called once per frame
	void Update () 
	{
		if(mPaused)
			return;

		transform.localScale = Vector3.Lerp (transform.localScale, targetScale, 0.15f);

		updateLabel ();

		// Rotation speeds are in degrees per second because they are scaled by deltaTime; the
		// colour lerps below are per frame and are not.
		mWireRender.transform.Rotate(-Vector3.up*Time.deltaTime*2);
		mFieldRender.transform.Rotate(Vector3.up*Time.deltaTime*1);
		mCloudRender.transform.Rotate(-Vector3.up*Time.deltaTime*0.6f);
		mStarRender.transform.Rotate(Vector3.up*Time.deltaTime*1.4f);

		if (mStatus == Status.Hidden) 
		{
		}
		else if (mStatus == Status.Normal)
		{
			if (mExtraRender)
			{
				// Each frame closes 3.5% of the gap, so the fade takes longer at low frame rates.
				mFieldCol 	= Mathf.Lerp (mFieldCol, mInitField, 0.035f);
				mWireCol 	= Mathf.Lerp (mWireCol,  mInitWire,  0.035f);
				mFieldRender.material.SetFloat ("_Color_Multiplier", mFieldCol);
				mWireRender.material.SetFloat ("_Color_Multiplier", mWireCol);
				// The differences are not absolute, so this holds once both values are within 0.01
				// above their targets; after that the Normal branch stops writing the materials.
				if (mFieldCol - mInitField <= 0.01f && mWireCol - mInitWire <= 0.01f) 
				{
					mExtraRender = false;
				}
			}
		}
		else if (mStatus == Status.Fadeout) 
		{
			// The field and cloud layers fade to zero while the wires only dim to 0.22, the same
			// level PrepareForDisk sets directly.
			mFieldCol 	= Mathf.Lerp (mFieldCol, 0, 0.025f);
			mWireCol  	= Mathf.Lerp (mWireCol,  0.22f,  0.025f);
			mCloudCol 	= Mathf.Lerp (mCloudCol,  0, 0.025f);
			mFieldRender.material.SetFloat ("_Color_Multiplier", mFieldCol);
			mWireRender.material.SetFloat ("_Color_Multiplier", mWireCol);
			mCloudRender.material.SetFloat ("_Color_Multiplier", mCloudCol);
		}
		else if (mStatus == Status.Dead)
		{
			// A target below zero pushes the star layer past zero brightness.
			mStarCol = Mathf.Lerp (mStarCol, -0.2f,  0.015f);
			mStarRender.material.SetFloat ("_Color_Multiplier", mStarCol);
		}
		else if (mStatus == Status.Disappear) 
		{
			// Lerp never reaches -2 exactly, so the check below uses a 0.01 tolerance; starting
			// from 1, the gap shrinks by 0.75% per frame and takes about 757 frames to drop under
			// it.
			mStarCol	= Mathf.Lerp (mStarCol, -2, 0.0075f);
			mWireCol	= Mathf.Lerp (mWireCol, 0,  0.0125f);
			mStarRender.material.SetFloat ("_Color_Multiplier", mStarCol);
			mWireRender.material.SetFloat ("_Color_Multiplier", mWireCol);
			if (Mathf.Abs (mStarCol + 2) < 0.01f) 
			{
				ActorPool.DestroyActor (name);
			}

		}

	}

	/// <summary>
	/// Packs the sun position into xyz and five times the distance into w, then gives the same
	/// vector to the star and wire materials.
	/// </summary>
	public void SetSunFilter(Vector3 sunPosition, float distance)
	{
		if (mStarRender != null && mStarRender.material != null) 
		{
			Vector4 temp = new Vector4(sunPosition.x, sunPosition.y, sunPosition.z, 5.0f*distance);
			mStarRender.material.SetVector ("_sunPosition", temp);
			mWireRender.material.SetVector ("_sunPosition", temp);
		}
	}

	public void SetFilterHeight(float height)
	{
	}

	public void FadeoutSpaceCloud()
	{
		// Only sets the state to Normal; the two points computed below are stored but are not read
		// in this class.
		mStatus = Status.Normal;

		Transform tr = Camera.main.transform;
		Vector3   p  = tr.position;
		// Camera axes are flattened onto the horizontal plane, so both points lie one unit ahead
		// at the camera's height, 0.3 to each side.
		Vector3   d1 = Vector3.Normalize (new Vector3(tr.forward.x,0, tr.forward.z));
		Vector3   d2 = Vector3.Normalize (new Vector3(tr.right.x , 0, tr.right.z));
		mGoldPos 	 = p + d1 - 0.3f * d2;
		mSilverPos   = p + d1 + 0.3f * d2;
	}


	void OnEnable(){
		bindDefaultEvents();

		// Each handler ends by calling OnEventComplete with the event uid so the timeline can
		// advance.
		EventManager.StartListening("NebulaShrink", Shrink);
		EventManager.StartListening("NebulaFadeout", FadeoutStars);
		EventManager.StartListening("NebulaDisappear", Disappear);
		EventManager.StartListening("PrepareForSecondGenPhase", PrepareForSecondGenPhase);
		EventManager.StartListening("PrepareForDisk", PrepareForDisk);
		EventManager.StartListening("HideNebulaLabel", HideNebulaLabel);
	}

	void OnDisable(){
		unbindDefaultEvents();

		EventManager.StopListening("NebulaShrink", Shrink);
		EventManager.StopListening("NebulaFadeout", FadeoutStars);
		 EventManager.StopListening("NebulaDisappear", Disappear);
		EventManager.StopListening("PrepareForSecondGenPhase", PrepareForSecondGenPhase);
		EventManager.StopListening("PrepareForDisk", PrepareForDisk);
		EventManager.StopListening("HideNebulaLabel", HideNebulaLabel);
	}


	void HideNebulaLabel(string parameters, TimeLineEventData e)
	{
		e.parentEpisode.OnEventComplete (e.uid);
	}

	void PrepareForSecondGenPhase(string parameters, TimeLineEventData e)
	{
		// Snaps the layers to their rest levels at once instead of letting the Normal branch ease
		// toward them.
		mFieldCol = mInitField;
		mWireCol  = mInitWire;
		mFieldRender.material.SetFloat ("_Color_Multiplier", mInitField);
		mWireRender.material.SetFloat  ("_Color_Multiplier", mInitWire);
		mExtraRender = false;
		e.parentEpisode.OnEventComplete (e.uid);
	}

	void PrepareForDisk(string parameters, TimeLineEventData e)
	{
		// Sets the same end values that Fadeout and Dead approach and hides the field and cloud
		// layers, without changing mStatus.
		mWireCol = 0.22f;
		mStarCol = -0.2f;
		mWireRender.material.SetFloat  ("_Color_Multiplier", mWireCol);
		mFieldRender.enabled = false;
		mCloudRender.enabled = false;
		mStarRender.material.SetFloat ("_Color_Multiplier", mStarCol);
		e.parentEpisode.OnEventComplete (e.uid);
	}

	void FadeoutStars(string parameters, TimeLineEventData e)
	{
		// Dead animates only the star layer, so the field and cloud layers are hidden here rather
		// than faded.
		mStatus = Status.Dead;
		mFieldRender.enabled = false;
		mCloudRender.enabled = false;
		mTime = TimerEventListener.GetElapsedSeconds ();
		e.parentEpisode.OnEventComplete (e.uid);
	}

	void Shrink(string parameters, TimeLineEventData e)
	{
		mTime = TimerEventListener.GetElapsedSeconds ();
		// Fadeout changes colours only; the scale target is left as it was.
		mStatus = Status.Fadeout;
		e.parentEpisode.OnEventComplete (e.uid);
	}

	void Disappear(string parameters, TimeLineEventData e)
	{
		mStatus = Status.Disappear;
		e.parentEpisode.OnEventComplete (e.uid);
	}

	public override bool CanBeDestroyed()
	{
		return true;
	}

	public override string GetActorName()
	{
		return "Nebula";
	}

	public override void DestroyActor()
	{
		UnityEngine.Object.Destroy(gameObject);
	}
}
