/*
 * Runs a staged GPU particle animation that moves forward through the Status phases, from
 * dissolving white dots to quarks, protons, nuclei, atoms, fusion and a final fade. Named timeline
 * events registered with EventManager drive the phase changes, and every handler reports
 * completion to its episode once, whether or not the change was allowed. Each LateUpdate eases the
 * AR feed's dark shade along a gradient, checks for label taps, then dispatches the compute shader
 * for the current phase. Those dispatches ping-pong pairs of render textures: index 0 is read,
 * index 1 is written, then the two are swapped. OnRenderObject draws the index-0 textures through
 * several materials, while the fusion phase spawns first-generation stars through ActorFactory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Camera))]
public class ElementaryParticle : Actor
{
	/// <summary>
	/// Per-star fusion data: the target is stored divided by starScale and relative to mCentroid,
	/// and speed sets the spawn time in processFuse. That spawn time is 15.25 - 9.5 * speed
	/// seconds, so speed 1 spawns at 5.75 s.
	/// </summary>
	protected struct Fuse
	{
		public Vector3 target;
		public float speed;
	}

	/// <summary>
	/// Declaration order matters, because OnRenderObject tests mStatus &lt; Status.Atom to limit
	/// the gluon layer to the phases before Atom.
	/// </summary>
	public enum Status
	{
		Hidden,
		Dissolve,
		RandomMove,
		Quark,
		Nuclei,
		Atom,
		Fuse,
		Final
	}

	/// <summary>
	/// Sampled at mFeedProgress in LateUpdate; the phase handlers raise the target through 0.2,
	/// 0.4, 0.6, 0.8 and 1.0.
	/// </summary>
	public Gradient backgroundGradient;

	/// <summary>
	/// Kernel 0 of each shader is dispatched by the phase methods below, with x and y group counts
	/// taken from threadX and threadY.
	/// </summary>
	public ComputeShader mLoopShader;
	public ComputeShader mQuarkShader;
	public ComputeShader mNucleiShader;
	public ComputeShader mAtomShader;
	public ComputeShader mFuseShader;
	public ComputeShader mNucleiSpawnShader;
	public ComputeShader mNucleiCleanShader;
	public ComputeShader mAtomGenShader;
	public ComputeShader mAtomCopyShader;
	public ComputeShader mNucleiRotateShader;
	public ComputeShader mNucleiAxisShader;

	public Material mParticleMat;
	public Material mSphereMat;
	public Material mAtomMat;
	public Material mCrossFadeMat;

	/// <summary>
	/// starScale turns stored Fuse targets back into world offsets and is also passed to the
	/// shaders as _radius and _scale; starSize scales the sprite and atom sizes.
	/// </summary>
	public float starSize = 1.0f;
	public float starScale = 1.0f;

	/// <summary>
	/// Master fade for the main particles: in Dissolve it triggers proceed2Quarks once it passes
	/// 0.9, and in Final it eases back toward 0.
	/// </summary>
	public float alpha = 0.0f;
	/// <summary>
	/// Durations in seconds, each measured from the mQuarkTime of the phase that uses it.
	/// </summary>
	public float crossfadePeriod = 2.8f;
	public float quarkPeriod = 3.5f;
	public float nucleiPeriod = 2.0f;
	public float atomPeriod = 3f;

	/// <summary>
	/// Multiplied by 0.016666668 (1/60) to give the per-frame _dt: 0.2 gives about 0.0033. One step
	/// is taken per frame, whatever the actual frame time.
	/// </summary>
	public float reactionSpeed = 0.2f;

	/// <summary>
	/// Ensures mFeed.resetDarkShade runs only once, the first time processNuclei passes 80% of
	/// nucleiPeriod.
	/// </summary>
	private bool mBackgroundDarkened = false;

	/// <summary>
	/// World centre added to every particle, star and atom position, so SetPosition moves the
	/// effect without moving the transform.
	/// </summary>
	protected Vector3 mCentroid = Vector3.zero;
	protected Vector3 mInitPos = Vector3.zero;

	protected Status mStatus = Status.Hidden;

	/// <summary>
	/// Particle count: zero or less skips LateUpdate and rendering, and OnDestroy sets it to -1.
	/// Size is the floor of its square root, the edge length of the square particle texture.
	/// </summary>
	protected int mCount = 0;
	protected int threadX = 0;
	protected int threadY = 0;
	protected int Size = 0;

	protected bool mDrawNuclei = false;
	protected bool mDrawAncientParticle = true;
	protected bool mDrawLabelParticle = true;
	protected bool mInited = false;
	protected bool mSpaceFadedIn = false;

	/// <summary>
	/// Read once in Start; it scales the number of instances in each procedural draw.
	/// </summary>
	protected float mQualityRatio = 1f;

	/// <summary>
	/// Bound to the materials only while mProcessFlow or mFadeoutFlow is set.
	/// </summary>
	protected ComputeBuffer[] mFlowBuffers;
	protected ComputeBuffer mNucleiBindingBuffer;
	protected ComputeBuffer mNucleiAxisBuffer;
	protected ComputeBuffer mNucleiInitPositionBuffer;
	protected ComputeBuffer mNucleiFusePositionBuffer;

	/// <summary>
	/// Ping-pong pairs: slot 0 holds the current state that is read and drawn, and slot 1 receives
	/// the next dispatch before swapBuffers exchanges them.
	/// </summary>
	public RenderTexture[] mQuarkBuffers;
	public RenderTexture[] mNucleiBuffers;
	/// <summary>
	/// A 2 by 1 texture that the fuse shader writes as starTargets and the atom material reads as
	/// _targetBuffer.
	/// </summary>
	protected RenderTexture mStarTargetBuffer;

	/// <summary>
	/// mQuarkTime is the timestamp each phase restarts, and updateAnimation measures mTime from it.
	/// mSwitchTime is the offset from mQuarkTime at which Nuclei moves from proton to nuclei
	/// processing.
	/// </summary>
	protected float mQuarkTime = 0.0f;
	protected float mSwitchTime = -5.0f;
	protected float mAncientTime = 0.0f;
	/// <summary>
	/// Decays by 17% per frame during Dissolve, slowing the white-dot clock mAncientTime and
	/// driving the material's _blend.
	/// </summary>
	protected float mWhiteDotSpeed = 1.0f;
	protected float mWhiteDotSize = 1.0f;
	protected float mWhiteDotTime = 0.0f;
	protected float mGluonTime = 0.0f;
	/// <summary>
	/// Eased 5% per rendered frame toward mAtomTarget inside OnRenderObject; the FadeoutAtoms and
	/// FadeinAtoms events set that target.
	/// </summary>
	protected float mAtomAlpha = 1.0f;
	protected float mAtomTarget = 1.0f;
	/// <summary>
	/// Set once by FadeoutFusion; processFuse applies the fade only when the stored duration
	/// exceeds 1.
	/// </summary>
	protected float mFuseFadeTime = 0.0f;
	protected float mFuseFadeDuration = 0.0f;

	/// <summary>
	/// Arrays of length starNum + extraStarNum. mFuseScale goes to the atom material and grows
	/// toward just under 1 before a star spawns and toward just under 3 after.
	/// </summary>
	protected Fuse[] mFuseData;
	protected bool[] mStarGenerated;
	protected float[] mFuseScale;

	protected ARFeed mFeed;
	protected float mFeedTarget = 0.2f;
	protected float mFeedProgress = 0.0f;

	/// <summary>
	/// Time the label last opened; a new label needs labelDuration seconds to have passed since
	/// then.
	/// </summary>
	protected float mLabelTimeout = 0.0f;
	protected readonly float labelDuration = 4.5f;

	[SerializeField]
	protected ComputeShader mFlowCompute;

	protected bool mProcessFlow = false;
	protected bool mFadeoutFlow = false;
	protected bool mFlowBufferGenerated = false;

	protected float mFlowTime = 0.0f;

	/// <summary>
	/// mVertCnt is the vertex count of one atom instance drawn from the baked sphere; Init sets it.
	/// </summary>
	protected int mVertCnt = 0;
	protected int mHalfCnt = 0;

	protected UView.ViewController _viewCon;

	/// <summary>
	/// finParticleScale is the starScale reached at the end of Dissolve, and quarkScale is the
	/// value starScale eases to during Quark and Nuclei.
	/// </summary>
	protected const float finParticleScale = 22f;
	protected const float quarkScale = 16f;
	protected const int starNum = 1;
	protected const int extraStarNum = 0;

	/// <summary>
	/// Dispatch group counts divide Size by this constant, rounding up.
	/// </summary>
	private const int NUM_THREADS = 11;
	private const int THREAD_X_CNT = 2;

	private const int READ = 0;
	private const int WRITE = 1;

	protected void enableFlowInteraction()
	{
	}

	protected void disableFlowInteraction()
	{
	}

	protected void processFlowInteraction()
	{
	}

	/// <summary>
	/// Switches off optical flow and restores automatic dark-shade lerping on the feed, then
	/// destroys only this component, which runs OnDestroy to release GPU resources. mFeed must
	/// already be set by Init.
	/// </summary>
	public override void DestroyActor()
	{
		mFeed.setOpticalFlowEnabled(false);
		mFeed.restoreDarkShadeAutoLerp();
		Destroy(this);
	}

	public override bool CanBeDestroyed()
	{
		return true;
	}

	public override void SetPosition(Vector3 pos)
	{
		mCentroid = pos;
	}

	/// <summary>
	/// The white dots start from a point 0.3 units past pos along the main camera's forward
	/// direction; OnRenderObject keeps that origin within 0.75 units of this camera.
	/// </summary>
	public void SetInitPosition(Vector3 pos)
	{
		Vector3 direction = Camera.main.transform.forward;
		mInitPos = pos + 0.3f * direction;
	}

	/// <summary>
	/// Only takes effect while the stored duration is below 0.5, so the first call that stores 0.5
	/// or more fixes it. Duration 1 gives a 6 s fade.
	/// </summary>
	public void FadeoutFusion(float duration)
	{
		if (mFuseFadeDuration < 0.5f)
		{
			mFuseFadeTime = TimerEventListener.GetElapsedSeconds();
			mFuseFadeDuration = 6f * duration;
		}
	}

	/// <summary>
	/// pos is relative to mCentroid and is divided by starScale, so GetStarPosition's starScale *
	/// target + mCentroid returns it in world space. Star 0 moves at speed 1.
	/// </summary>
	public void SetStarPosition(Vector3 pos)
	{
		mFuseData[0].target = pos/starScale;
		mFuseData[0].speed = 1f;

		Transform mMainCamera = Camera.main.transform;

		// Camera axes flattened onto the horizontal plane, so height variation comes only from the
		// explicit up offsets.
		Vector3 forward = Vector3.Normalize(new Vector3(mMainCamera.forward.x, 0, mMainCamera.forward.z));
		Vector3 right = Vector3.Normalize(new Vector3(mMainCamera.right.x, 0, mMainCamera.right.z));

		// Starts at index 1 because star 0 was placed above. With starNum 1 and extraStarNum 0 the
		// loop body does not run.
		for (int i = 1; i < starNum + extraStarNum; i++)
		{
			if (i == 1)
			{
				mFuseData[i].target = (pos + 1.2f * right + 0.6f * forward + 0.3f * Vector3.up)/starScale;
			}
			else
			{
				// Gives an angle from 0.3π/1.8 = π/6 to 0.6π/1.8 = π/3. Subtracting the rotated
				// axes places the star 1.8 to 2.6 units behind and to the side of the camera.
				float ratio = (0.3f + 0.3f * UnityEngine.Random.value) * Mathf.PI / 1.8f;

				float sin = Mathf.Sin(ratio);
				float cos = Mathf.Cos(ratio);

				float height = -0.2f + 0.4f * UnityEngine.Random.value;
				float dist = 1.8f + 0.8f * UnityEngine.Random.value;

				mFuseData[i].target = (mMainCamera.position - dist * (sin * right + cos * forward) + (height) * Vector3.up)/starScale;
			}

			// Star 1 gets speed 0.4, which spawns at 15.25 - 3.8 = 11.45 s. Extra stars get 2.5 to
			// 3.25, which gives a negative threshold, so they spawn on the first fuse frame.
			// Clearing the flag lets processFuse spawn each star again.
			mFuseData[i].speed = (i > 1) ? (2.5f + 0.75f * UnityEngine.Random.value) : (0.4f);
			mStarGenerated[i] = false;
		}
	}

	public override string GetActorName()
	{
		return "ElementaryParticle";
	}

	public List<Vector3> GetStarPosition()
	{
		List<Vector3> starPosition = new List<Vector3>();
		foreach (Fuse mFuse in mFuseData)
		{
			starPosition.Add(starScale * mFuse.target + mCentroid);
		}
		return starPosition;
	}

	/// <summary>
	/// Registers one handler per timeline event; OnDisable must remove the same pairs, including
	/// "FadeinAtoms" mapped to FadeinAtom.
	/// </summary>
	void OnEnable()
	{
		bindDefaultEvents();
		EventManager.StartListening("EnableElementaryParticle", EnableElementaryParticle);
		EventManager.StartListening("ShowQuarks", ShowQuarks);
		EventManager.StartListening("EnableProtonBinding", EnableProtonBinding);
		EventManager.StartListening("EnableNucleiBinding", EnableNucleiBinding);
		EventManager.StartListening("EnableAtomBinding", EnableAtomBinding);
		EventManager.StartListening("EnableNuclearFusion", EnableNuclearFusion);
		EventManager.StartListening("DisableElementaryParticle", DisableElementaryParticle);
		EventManager.StartListening("StartAfterNuclei", StartAfterNuclei);
		EventManager.StartListening("StartAfterAtom", StartAfterAtom);
		EventManager.StartListening("FadeoutAtoms", FadeoutAtoms);
		EventManager.StartListening("FadeinAtoms", FadeinAtom);
		EventManager.StartListening("DisableOpticalFlow", DisableOpticalFlow);
		EventManager.StartListening("EnableOpticalFlow", EnableOpticalFlow);
	}

	void OnDisable()
	{
		unbindDefaultEvents();
		EventManager.StopListening("EnableElementaryParticle", EnableElementaryParticle);
		EventManager.StopListening("ShowQuarks", ShowQuarks);
		EventManager.StopListening("EnableProtonBinding", EnableProtonBinding);
		EventManager.StopListening("EnableNucleiBinding", EnableNucleiBinding);
		EventManager.StopListening("EnableAtomBinding", EnableAtomBinding);
		EventManager.StopListening("EnableNuclearFusion", EnableNuclearFusion);
		EventManager.StopListening("DisableElementaryParticle", DisableElementaryParticle);
		EventManager.StopListening("StartAfterNuclei", StartAfterNuclei);
		EventManager.StopListening("StartAfterAtom", StartAfterAtom);
		EventManager.StopListening("FadeoutAtoms", FadeoutAtoms);
		EventManager.StopListening("FadeinAtoms", FadeinAtom);
		EventManager.StopListening("DisableOpticalFlow", DisableOpticalFlow);
		EventManager.StopListening("EnableOpticalFlow", EnableOpticalFlow);
	}

	/// <summary>
	/// Jumps straight to fusion. StartAfterNuclei rebuilds the buffers with the clean shader's
	/// _power set to 1 and reports the event complete, so this method does not report it again. The
	/// Fuse status is set afterwards because StartAfterNuclei leaves Nuclei.
	/// </summary>
	void StartAfterAtom(string parameters, TimeLineEventData e)
	{
		mDrawLabelParticle = false;
		StartAfterNuclei("atom", e);

		mStatus = Status.Fuse;
		mDrawNuclei = false;

		mFeedProgress = 0.8f;
		mAtomAlpha = 1.0f;
		mAtomTarget = 1.0f;
		mFeedTarget = 1f;

		prepareNuclearFusion();
	}

	void FadeinAtom(string parameters, TimeLineEventData e)
	{
		mAtomTarget = 1f;
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Rebuilds the whole simulation at a fixed 24336 particles, without setBuffer. Size is 156,
	/// threadX and threadY are ceil(156/11) = 15, there are 2028 nuclei, and the nuclei edge is
	/// ceil(√2028) = 46. mInited is cleared first so Init recreates the buffer arrays.
	/// </summary>
	void StartAfterNuclei(string parameters, TimeLineEventData e)
	{
		mStatus = Status.Nuclei;
		mFeedProgress = 0.59f;
		mFeedTarget = 0.6f;

		float init = parameters == "atom" ? 1f : 0f;

		mNucleiCleanShader.SetFloat("_power", init);
		mParticleMat.SetVector("_camPos", transform.position);

		mQuarkTime = 0.0f;
		mSwitchTime = 0.0f;
		mAncientTime = 0.0f;
		mWhiteDotTime = 0.0f;
		mWhiteDotSpeed = 1f;
		mWhiteDotSize = 1f;
		mGluonTime = 0.0f;
		mCount = 0;
		threadX = 0;
		threadY = 0;
		Size = 0;
		mDrawAncientParticle = true;
		mDrawNuclei = false;
		mInited = false;
		mDrawLabelParticle = true;
		mSpaceFadedIn = false;

		Init();
		disableOutsideParticle();

		prepareARLabel();

		mCentroid = Camera.main.transform.position + (0.5f * Random.insideUnitSphere);

		starSize = 3f;
		starScale = finParticleScale;
		mDrawNuclei = true;
		alpha = 1;
		// Doubles on each call, so a second call makes the nuclei phase four times its inspector
		// value.
		nucleiPeriod *= 2f;
		mCount = 24336;
		Size = (int)Mathf.Sqrt(mCount);

		threadX = Mathf.CeilToInt(Size / (float)NUM_THREADS);
		threadY = Mathf.CeilToInt(Size / (float)NUM_THREADS);

		mQuarkBuffers[0] = ComputeRenderHelper.createRenderTexture(Size, 3, true);
		mQuarkBuffers[1] = ComputeRenderHelper.createRenderTexture(Size, 3, true);

		int nucleiCount = mCount / 12;
		int nucleiEdge = Mathf.CeilToInt(Mathf.Sqrt(nucleiCount));

		mNucleiBuffers[0] = ComputeRenderHelper.createRenderTexture(nucleiEdge, 2, true);
		mNucleiBuffers[1] = ComputeRenderHelper.createRenderTexture(nucleiEdge, 2, true);

		mParticleMat.SetFloat("_particleEdge", Size);
		mParticleMat.SetFloat("_nucleiEdge", nucleiEdge);

		mSphereMat.SetFloat("_particleEdge", Size);
		mSphereMat.SetFloat("_nucleiEdge", nucleiEdge);
		mCrossFadeMat.SetFloat("_particleEdge", Size);
		mCrossFadeMat.SetFloat("_nucleiEdge", nucleiEdge);

		mAtomMat.SetFloat("_particleEdge", Size);
		mAtomMat.SetFloat("_nucleiEdge", nucleiEdge);

		mNucleiInitPositionBuffer = new ComputeBuffer(nucleiCount, sizeof(float) * 3);
		mNucleiFusePositionBuffer = new ComputeBuffer(nucleiCount, sizeof(float) * 3);
		mNucleiAxisBuffer = new ComputeBuffer(nucleiCount, sizeof(float) * 3);

		mAtomMat.SetFloat("_atomSize", 0.51000005f * starSize);

		mNucleiCleanShader.SetInt("_Size", Size);
		mNucleiCleanShader.SetFloat("_time", Time.time);
		mNucleiCleanShader.SetInt("_maxCnt", mCount);
		mNucleiCleanShader.SetFloat("_edgeNuclei", nucleiEdge);
		mNucleiCleanShader.SetFloat("_edge", Size);
		mNucleiCleanShader.SetTexture(0, "nucleiBuffer", mNucleiBuffers[0]);
		mNucleiCleanShader.SetTexture(0, "particleBuffer", mQuarkBuffers[0]);
		// The clean kernel initialises both texture pairs, so either slot can be read first after
		// later swaps.
		mNucleiCleanShader.Dispatch(0, 2, threadY, 1);
		mNucleiCleanShader.SetTexture(0, "nucleiBuffer", mNucleiBuffers[1]);
		mNucleiCleanShader.SetTexture(0, "particleBuffer", mQuarkBuffers[1]);
		mNucleiCleanShader.Dispatch(0, 2, threadY, 1);

		mParticleMat.SetTexture("particleBuffer", mQuarkBuffers[0]);
		mSphereMat.SetTexture("particleBuffer", mQuarkBuffers[0]);
		mCrossFadeMat.SetTexture("particleBuffer", mQuarkBuffers[0]);
		mAtomMat.SetTexture("particleBuffer", mNucleiBuffers[0]);

		float mNow = TimerEventListener.GetElapsedSeconds();
		// Backdating by one second makes mTime start at 1. mSwitchTime becomes max(3 * 3.5, 1) =
		// 10.5 with the default quarkPeriod, so proton motion runs for about 9.5 s before the
		// nuclei step.
		mQuarkTime = mNow - 1f;

		mSwitchTime = Mathf.Max(mQuarkTime + 3f * quarkPeriod, mNow) - mQuarkTime;

		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Moves Hidden to Dissolve only; other states just log. Completion is reported either way, so
	/// the timeline keeps running.
	/// </summary>
	void EnableElementaryParticle(string parameters, TimeLineEventData e)
	{
		if (mStatus == Status.Hidden)
		{
			mStatus = Status.Dissolve;
			mQuarkTime = TimerEventListener.GetElapsedSeconds();
		}
		else
		{
			Debug.Log("Trying to enable ElementaryParticle at wrong status: " + mStatus);
		}
		
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Restarts the white-dot clock. startReacting returns at once if Size is already set or there
	/// are no particles.
	/// </summary>
	public void prepareWhiteDots()
	{
		mWhiteDotSpeed = 1.0f;
		mWhiteDotTime = TimerEventListener.GetElapsedSeconds();
		startReacting();
	}

	private void prepareARLabel()
	{
	}

	/// <summary>
	/// Reached once from Dissolve, since the status change stops updateAnimation calling it again.
	/// startReacting must come first because prepareProcessBuffer reads mNucleiBuffers[1] and
	/// writes the position buffers that startReacting allocates.
	/// </summary>
	private void proceed2Quarks()
	{
		mFeedTarget = 0.2f;

		mStatus = Status.RandomMove;

		mQuarkTime = TimerEventListener.GetElapsedSeconds();
		mGluonTime = mQuarkTime;
		startReacting();
		
		prepareProcessBuffer();
		prepareARLabel();
	}

	void FadeoutAtoms(string parameters, TimeLineEventData e)
	{
		mAtomTarget = 0f;
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void EnableOpticalFlow(string parameters, TimeLineEventData e)
	{
		enableFlowInteraction();
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void DisableOpticalFlow(string parameters, TimeLineEventData e)
	{
		disableFlowInteraction();
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Also leaves Dissolve for RandomMove but without a gluon timestamp or buffer setup. When this
	/// event arrives first, updateAnimation no longer reaches proceed2Quarks.
	/// </summary>
	void ShowQuarks(string parameters, TimeLineEventData e)
	{
		if (mStatus == Status.Dissolve)
		{
			mFeedTarget = 0.2f;

			mStatus = Status.RandomMove;
			mQuarkTime = TimerEventListener.GetElapsedSeconds();
			enableFlowInteraction();
			disableOutsideParticle();
		}
		else
		{
			Debug.Log("Trying to show quarks at wrong status: " + mStatus);
		}
		
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Restarting mQuarkTime makes processProton's ratio run from 0 to 1 over quarkPeriod starting
	/// now.
	/// </summary>
	void EnableProtonBinding(string parameters, TimeLineEventData e)
	{
		if (mStatus == Status.RandomMove)
		{
			disableFlowInteraction();
			mFeedTarget = 0.4f;

			mStatus = Status.Quark;
			mQuarkTime = TimerEventListener.GetElapsedSeconds();
		}
		else
		{
			Debug.Log("Trying to enable ProtonBinding at wrong status: " + mStatus);
		}
		
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void EnableNucleiBinding(string parameters, TimeLineEventData e)
	{
		if (mStatus == Status.Quark)
		{
			mFeedTarget = 0.6f;

			mStatus = Status.Nuclei;
			// mQuarkTime is not reset, so the switch happens at least 3 * quarkPeriod after Quark
			// began. An event 4 s in gives max(10.5, 4) = 10.5; an event 12 s in gives 12, so the
			// switch is immediate.
			mSwitchTime = Mathf.Max(mQuarkTime + 3f * quarkPeriod, TimerEventListener.GetElapsedSeconds()) - mQuarkTime;
		}
		else
		{
			Debug.Log("Trying to enable NucleiBinding at wrong status: " + mStatus);
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Restarts the clock that processAtom and the electron fade in OnRenderObject both measure
	/// from.
	/// </summary>
	void EnableAtomBinding(string parameters, TimeLineEventData e)
	{
		if (mStatus == Status.Nuclei)
		{
			mAtomMat.SetFloat("_atomRatio", 0.0f);
			mAtomMat.SetFloat("_atomSize", 0.51000005f * starSize);
			mFeedTarget = 0.8f;

			mStatus = Status.Atom;
			mQuarkTime = TimerEventListener.GetElapsedSeconds();
		}
		else
		{
			Debug.Log("Trying to enable AtomBinding at wrong status: " + mStatus);
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Restarts the fuse clock and places star 0 1.2 units in front of the main camera. It then
	/// snapshots the current nuclei texture into the init-position and axis buffers, so the nuclei
	/// texture must hold valid positions first.
	/// </summary>
	private void prepareNuclearFusion()
	{
		mQuarkTime = TimerEventListener.GetElapsedSeconds();

		Transform mMainCamera = Camera.main.transform;
		SetStarPosition(mMainCamera.position + 1.2f * mMainCamera.forward - mCentroid);

		mAtomCopyShader.SetInt("_Size", Size);
		mAtomCopyShader.SetTexture(0, "nucleiBufferIn", mNucleiBuffers[0]);
		mAtomCopyShader.SetBuffer(0, "BufferOut", mNucleiInitPositionBuffer);
		mAtomCopyShader.Dispatch(0, 2, threadY, 1);

		mNucleiAxisShader.SetInt("_Size", Size);
		mNucleiAxisShader.SetTexture(0, "nucleiBufferIn", mNucleiBuffers[0]);
		mNucleiAxisShader.SetBuffer(0, "BufferOut", mNucleiAxisBuffer);
		mNucleiAxisShader.Dispatch(0, 2, threadY, 1);

		// Replaces the _nucleiOffset binding that prepareProcessBuffer set with the fuse-position
		// buffer.
		mSphereMat.SetBuffer("_nucleiOffset", mNucleiFusePositionBuffer);
		mSphereMat.SetBuffer("_nucleiCenter", mNucleiInitPositionBuffer);
	}

	void EnableNuclearFusion(string parameters, TimeLineEventData e)
	{
		if (mStatus == Status.Atom)
		{
			mFeedTarget = 1.0f;
			mAtomTarget = 1.0f;

			mStatus = Status.Fuse;
			mDrawNuclei = false;

			prepareNuclearFusion();
		}
		else
		{
			Debug.Log("Trying to enable NuclearFusion at wrong status: " + mStatus);
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Spawns any star that processFuse has not spawned yet; mStarGenerated keeps each star to one
	/// spawn.
	/// </summary>
	void DisableElementaryParticle(string parameters, TimeLineEventData e)
	{
		if (mStatus == Status.Fuse)
		{
			mDrawNuclei = false;

			mStatus = Status.Final;

			for (int i = 0; i < starNum; i++)
			{
				if (!mStarGenerated[i])
				{
					Fuse curFuse = mFuseData[i];

					mStarGenerated[i] = true;
					Singleton<ActorFactory>.Instance.instantiateFirstGenStar(mCentroid + starScale * curFuse.target, i, 0f);
				}
			}

			Transform mMainCamera = Camera.main.transform;

			Vector3 forward = Vector3.Normalize(new Vector3(mMainCamera.forward.x, 0, mMainCamera.forward.z));
			Vector3 right = Vector3.Normalize(new Vector3(mMainCamera.right.x, 0, mMainCamera.right.z));

			for (int i = 0; i < extraStarNum; i++)
			{
				// Spreads the extras evenly over -π/2 to π/2: with two extras the angles are -π/4
				// and π/4. Each gets a random height and distance, and its factory index starts at
				// 1.
				float ratio = Mathf.Lerp(-0.5f, 0.5f, (i + 0.5f) / extraStarNum) * Mathf.PI;
				float sin = Mathf.Sin(ratio);
				float cos = Mathf.Cos(ratio);

				float height = -0.4f + 0.8f * UnityEngine.Random.value;
				float dist = 1.4f + 0.8f * UnityEngine.Random.value;
				Vector3 pos = mMainCamera.position - dist * (sin * right + cos * forward) + (height) * Vector3.up;

				Singleton<ActorFactory>.Instance.instantiateFirstGenStar(pos, i + 1, 0.5f * UnityEngine.Random.value);
			}
		}
		else
		{
			Debug.Log("Trying to fadeout ElementaryParticle at wrong status: " + mStatus);
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void updateAnimation()
	{
		if (mPaused)
		{
			return;
		}

		// Seconds since the current phase started; the process methods receive it as their time
		// argument.
		float mTime = TimerEventListener.GetElapsedSeconds() - mQuarkTime;
		mAncientTime += mWhiteDotSpeed * Time.deltaTime;

		if (mStatus == Status.Hidden)
		{
		}
		else if (mStatus == Status.Dissolve)
		{		
			// Normalised over crossfadePeriod and clamped to 1 for the expansion curve.
			mTime = Mathf.Min(1.0f, mTime / crossfadePeriod);

			// Per-frame decay that depends on frame rate: after 12 frames the speed is 0.83^12 ≈
			// 0.107.
			mWhiteDotSpeed = Mathf.Max(0f, mWhiteDotSpeed * 0.83f);

			float ratio = AnimationUtil.expandCurve(mTime);
			float alphaRatio = AnimationUtil.visibleCurve(1 - mWhiteDotSpeed);
			alpha = alphaRatio;
			starSize = 1.0f + 2.0f * alpha;
			// Grows from 1 to finParticleScale (22) as the expansion curve goes from 0 to 1.
			starScale = 1.0f + (finParticleScale-1f) * ratio;

			if (alpha > 0.9f)
			{
				proceed2Quarks();
			}
		}
		else if (mStatus == Status.RandomMove)
		{
			if (mDrawAncientParticle)
			{
				// Shrinks 7% per frame, so 0.93^n drops to 0.01 after 64 frames; the dots then
				// stop drawing.
				mWhiteDotSize *= 0.93f;

				if (mWhiteDotSize <= 0.01f)
				{
					disableOutsideParticle();
				}
			}

			alpha = Mathf.Lerp(alpha, 1.0f, 0.1f);

			processQuark(mTime);
			processFlowInteraction();
		}
		else if (mStatus == Status.Quark)
		{
			// Eases 3.5% per frame toward quarkScale, shrinking the cloud from the value of 22
			// reached in Dissolve.
			starScale = Mathf.Lerp(starScale, quarkScale, 0.035f);
			processProton(mTime);
			processFlowInteraction();
		}
		else if (mStatus == Status.Nuclei)
		{
			starScale = Mathf.Lerp(starScale, quarkScale, 0.035f);

			// Before mSwitchTime the proton step and flow interaction continue, and the nuclei
			// step takes over after it.
			if (mTime < mSwitchTime)
			{
				processProton(mTime);
				processFlowInteraction();
			}
			else
			{
				processNuclei(mTime);
			}
		}
		else if (mStatus == Status.Atom)
		{
			processAtom(mTime);
		}
		else if (mStatus == Status.Fuse)
		{
			processFuse(mTime);
		}
		else if (mStatus == Status.Final)
		{
			// Keeps the fusion simulation running while the master alpha fades out 5% per frame.
			processFuse(mTime);
			alpha = Mathf.Lerp(alpha, 0f, 0.05f);
		}

		// Rebinds after the swaps, because the texture in slot 0 changes on every frame that
		// dispatches.
		mParticleMat.SetTexture("particleBuffer", mQuarkBuffers[0]);
		mSphereMat.SetTexture("particleBuffer", mQuarkBuffers[0]);
		mCrossFadeMat.SetTexture("particleBuffer", mQuarkBuffers[0]);
		mAtomMat.SetTexture("particleBuffer", mNucleiBuffers[0]);
	}

	/// <summary>
	/// Takes the external particle texture into slot 0. The first call, with mCount still 0, starts
	/// the white-dot clock so its draw scale ramps over 2 s. mQuarkBuffers must already exist from
	/// Init.
	/// </summary>
	public void setBuffer(RenderTexture buffer, int count)
	{
		if (mCount == 0)
		{
			mWhiteDotTime = TimerEventListener.GetElapsedSeconds();
		}

		mCount = count;
		mQuarkBuffers[0] = buffer;
		mParticleMat.SetTexture("particleBuffer", buffer);
		mSphereMat.SetTexture("particleBuffer", buffer);
		mCrossFadeMat.SetTexture("particleBuffer", buffer);
	}

	/// <summary>
	/// Seeds both nuclei textures, then fills both nuclei position buffers from the origin.
	/// _edgeNuclei takes the nuclei edge from the texture height.
	/// </summary>
	private void prepareProcessBuffer()
	{
		mNucleiSpawnShader.SetInt("_Size", Size);
		mNucleiSpawnShader.SetFloat("_edgeNuclei", mNucleiBuffers[1].height);
		mNucleiSpawnShader.SetTexture(0, "nucleiBuffer", mNucleiBuffers[0]);
		mNucleiSpawnShader.Dispatch(0, 2, threadY, 1);
		mNucleiSpawnShader.SetTexture(0, "nucleiBuffer", mNucleiBuffers[1]);
		mNucleiSpawnShader.Dispatch(0, 2, threadY, 1);

		mAtomGenShader.SetInt("_Size", Size);
		mAtomGenShader.SetVector("_position", Vector3.zero);
		mAtomGenShader.SetBuffer(0, "BufferOut", mNucleiInitPositionBuffer);
		mAtomGenShader.Dispatch(0, 2, threadY, 1);
		mAtomGenShader.SetBuffer(0, "BufferOut", mNucleiFusePositionBuffer);
		mAtomGenShader.Dispatch(0, 2, threadY, 1);
		mSphereMat.SetBuffer("_nucleiOffset", mNucleiInitPositionBuffer);
	}

	/// <summary>
	/// Runs once per setup: a positive Size or an empty count returns early. A count of 24336 gives
	/// Size 156, 15 thread groups per axis and 2028 nuclei on a 46-wide texture.
	/// </summary>
	public void startReacting()
	{
		if (Size > 0 || mCount <= 0)
		{
			return;
		}

		mSphereMat.SetFloat("_fusion", 1.0f);
		mAncientTime = TimerEventListener.GetElapsedSeconds();
		// Backdated 2 s, so with labelDuration 4.5 the first label can open 2.5 s after reacting
		// starts.
		mLabelTimeout = mAncientTime - 2f;

		Size = (int)Mathf.Sqrt(mCount);
		threadX = Mathf.CeilToInt(Size / (float)NUM_THREADS);
		threadY = Mathf.CeilToInt(Size / (float)NUM_THREADS);

		// Only slot 1 is created here, because slot 0 is the texture handed in by setBuffer.
		mQuarkBuffers[1] = ComputeRenderHelper.createRenderTexture(Size, 3, true);
		mDrawNuclei = true;

		int nucleiCount = mCount / 12;
		int nucleiEdge = Mathf.CeilToInt(Mathf.Sqrt(nucleiCount));

		mNucleiBuffers[0] = ComputeRenderHelper.createRenderTexture(nucleiEdge, 2, true);
		mNucleiBuffers[1] = ComputeRenderHelper.createRenderTexture(nucleiEdge, 2, true);

		mParticleMat.SetFloat("_particleEdge", Size);
		mParticleMat.SetFloat("_nucleiEdge", nucleiEdge);

		mSphereMat.SetFloat("_particleEdge", Size);
		mSphereMat.SetFloat("_nucleiEdge", nucleiEdge);
		mCrossFadeMat.SetFloat("_particleEdge", Size);
		mCrossFadeMat.SetFloat("_nucleiEdge", nucleiEdge);

		mAtomMat.SetFloat("_particleEdge", Size);
		mAtomMat.SetFloat("_nucleiEdge", nucleiEdge);

		mNucleiInitPositionBuffer = new ComputeBuffer(nucleiCount, sizeof(float) * 3);
		mNucleiFusePositionBuffer = new ComputeBuffer(nucleiCount, sizeof(float) * 3);
		mNucleiAxisBuffer = new ComputeBuffer(nucleiCount, sizeof(float) * 3);

		enableFlowInteraction();
	}

	/// <summary>
	/// Exchanges the slots so the texture just written becomes the one read and drawn.
	/// </summary>
	private void swapBuffers(ComputeBuffer[] buffer)
	{
		ComputeBuffer t = buffer[0];
		buffer[0] = buffer[1];
		buffer[1] = t;
	}

	private void swapBuffers(RenderTexture[] buffer)
	{
		RenderTexture t = buffer[0];
		buffer[0] = buffer[1];
		buffer[1] = t;
	}

	private void disableOutsideParticle()
	{
		mDrawAncientParticle = false;
	}

	void OnDestroy()
	{
		// A negative count stops LateUpdate and OnRenderObject from using buffers released below.
		mCount = -1;

		if (mFadeoutFlow || mProcessFlow)
		{
			mFlowBuffers[0].Release();
			mFlowBuffers[1].Release();
		}

		if (mStarTargetBuffer != null) mStarTargetBuffer.Release();

		if (mNucleiInitPositionBuffer != null) mNucleiInitPositionBuffer.Release();
		if (mNucleiFusePositionBuffer != null) mNucleiFusePositionBuffer.Release();
		if (mNucleiAxisBuffer != null) mNucleiAxisBuffer.Release();

		if (mQuarkBuffers[0] != null) RenderTexture.ReleaseTemporary(mQuarkBuffers[0]);
		if (mQuarkBuffers[1] != null) RenderTexture.ReleaseTemporary(mQuarkBuffers[1]);

		if (mNucleiBuffers[0] != null) RenderTexture.ReleaseTemporary(mNucleiBuffers[0]);
		if (mNucleiBuffers[1] != null) RenderTexture.ReleaseTemporary(mNucleiBuffers[1]);
	}

	/// <summary>
	/// Guarded by mInited, so only the first call does the setup. It creates new buffer arrays,
	/// which drops any textures stored in them before.
	/// </summary>
	public void Init()
	{
		if (mInited)
		{
			return;
		}
		mInited = true;
		mProcessFlow = false;
		mFadeoutFlow = false;
		mFlowBufferGenerated = false;
		mFeed = ActorPool.FindActor<ARFeed>() as ARFeed;
		mFeedProgress = 0;
		_viewCon = FindObjectOfType<UView.ViewController>();
		mAncientTime = TimerEventListener.GetElapsedSeconds();

		mFlowBuffers = new ComputeBuffer[2];
		mQuarkBuffers = new RenderTexture[2];
		mNucleiBuffers = new RenderTexture[2];

		mAtomMat.SetFloat("_fusion", 0.0f);
		mAtomMat.SetFloat("_fadeIn", 0.0f);

		mSphereMat.SetFloat("_fadeIn", 0.0f);
		mParticleMat.SetFloat("_gluonAlpha", 0.0f);

		mFuseData = new Fuse[starNum + extraStarNum];
		mStarGenerated = new bool[starNum + extraStarNum];
		mFuseScale = new float[starNum + extraStarNum];

		for (int i = 0; i < starNum + extraStarNum; i++)
		{
			mFuseScale[i] = 0.0f;
		}

		for (int i = 0; i < starNum + extraStarNum; i++)
		{
			// Initial fusion targets sit on a sphere of radius 50 in stored units until
			// SetStarPosition replaces them.
			mFuseData[i].target = UnityEngine.Random.onUnitSphere * 50.0f;
			mFuseData[i].speed = 1.0f;
		}

		mStarTargetBuffer = ComputeRenderHelper.createRenderTexture(2, 1, true);

		mVertCnt = 216;
		mAtomMat.SetTexture("_sphereBuffer", ComputeRenderHelper.getBakedSphere());
	}

	void Start()
	{
		mQualityRatio = PerformanceWatcher.getQualityRatio();
		Init();
	}

	/// <summary>
	/// A single step of the random-motion kernel over the full threadX by threadY grid; _time runs
	/// at four times the phase clock.
	/// </summary>
	private void processQuark(float deltaTime)
	{
		ComputeShader curCompute = mLoopShader;

		curCompute.SetFloat("_radius", starScale);
		curCompute.SetFloat("_time", 4.0f * deltaTime);
		curCompute.SetInt("_Size", Size);
		curCompute.SetFloat("_dt", reactionSpeed * 0.016666668f);
		curCompute.SetInt("_maxCnt", mCount);
		curCompute.SetFloat("_edge", Size);
		curCompute.SetTexture(0, "particleBufferIn", mQuarkBuffers[0]);
		curCompute.SetTexture(0, "particleBufferOut", mQuarkBuffers[1]);
		curCompute.Dispatch(0, threadX, threadY, 1);

		swapBuffers(mQuarkBuffers);
	}

	private void processProton(float deltaTime)
	{
		ComputeShader curCompute = mQuarkShader;

		// _ratio goes from 1 to 0 over quarkPeriod: 1.75 s into a 3.5 s period gives 0.5.
		float ratio = Mathf.Clamp01(deltaTime / quarkPeriod);
		curCompute.SetFloat("_ratio", 1f - ratio);
		curCompute.SetFloat("_radius", starScale);
		curCompute.SetFloat("_dt", reactionSpeed * 0.016666668f);
		curCompute.SetFloat("_time", deltaTime);
		curCompute.SetInt("_Size", Size);
		curCompute.SetInt("_maxCnt", mCount);
		curCompute.SetFloat("_edge", Size);
		curCompute.SetTexture(0, "particleBufferIn", mQuarkBuffers[0]);
		curCompute.SetTexture(0, "particleBufferOut", mQuarkBuffers[1]);
		curCompute.Dispatch(0, threadX, threadY, 1);

		swapBuffers(mQuarkBuffers);
	}

	private void processCPUNuclei()
	{
	}

	private void processNuclei(float deltaTime)
	{
		ComputeShader curCompute = mNucleiShader;

		// Time since the switch. Its raw ratio goes to _scale and can exceed 1, while the clamped
		// form drives _ratio.
		float tOffset = deltaTime - mSwitchTime;
		float ratio = tOffset / nucleiPeriod;
		float sRatio = Mathf.Clamp01(ratio);

		// Eases 8% per frame toward the current absolute time, which is mQuarkTime plus elapsed;
		// the gluon fade-in in OnRenderObject reads it.
		mGluonTime = Mathf.Lerp(mGluonTime, mQuarkTime + deltaTime, 0.08f);

		// Triggers once at 80% of nucleiPeriod: 1.6 s with a 2 s period, or 3.2 s after
		// StartAfterNuclei doubles it.
		if (!mBackgroundDarkened && sRatio > 0.8f)
		{
			mBackgroundDarkened = true;
			mFeed.resetDarkShade();
		}

		curCompute.SetFloat("_ratio", 1f - sRatio);
		curCompute.SetFloat("_scale", ratio);
		curCompute.SetFloat("_radius", starScale);
		curCompute.SetFloat("_dt", reactionSpeed * 0.016666668f);
		curCompute.SetFloat("_time", tOffset + 3f * quarkPeriod);
		curCompute.SetInt("_Size", Size);
		curCompute.SetInt("_maxCnt", mCount);
		curCompute.SetVector("_camPos", transform.position);
		curCompute.SetVector("_camRight", transform.right);
		curCompute.SetVector("_camUp", transform.up);
		curCompute.SetFloat("_edgeNuclei", mNucleiBuffers[1].height);
		curCompute.SetFloat("_edge", Size);
		curCompute.SetTexture(0, "particleBufferIn", mQuarkBuffers[0]);
		curCompute.SetTexture(0, "particleBufferOut", mQuarkBuffers[1]);
		curCompute.SetTexture(0, "nucleiBufferIn", mNucleiBuffers[0]);
		curCompute.SetTexture(0, "nucleiBufferOut", mNucleiBuffers[1]);
		curCompute.Dispatch(0, 2, threadY, 1);

		swapBuffers(mQuarkBuffers);
		swapBuffers(mNucleiBuffers);

		processCPUNuclei();
	}

	private void processAtom(float deltaTime)
	{
		ComputeShader curCompute = mAtomShader;

		// Measured from EnableAtomBinding. Like processNuclei, it passes the raw ratio as _scale
		// and the clamped one as _ratio.
		float ratio = deltaTime / atomPeriod;
		float sRatio = Mathf.Clamp01(ratio);

		curCompute.SetFloat("_ratio", 1f - sRatio);
		curCompute.SetFloat("_scale", ratio);
		curCompute.SetFloat("_radius", starScale);
		curCompute.SetFloat("_dt", reactionSpeed * 0.016666668f);
		curCompute.SetFloat("_time", deltaTime);
		curCompute.SetInt("_Size", Size);
		curCompute.SetInt("_maxCnt", mCount);
		curCompute.SetVector("_camPos", transform.position);
		curCompute.SetVector("_camRight", transform.right);
		curCompute.SetVector("_camUp", transform.up);
		curCompute.SetFloat("_edgeNuclei", mNucleiBuffers[1].height);
		curCompute.SetFloat("_edge", Size);
		curCompute.SetTexture(0, "particleBufferIn", mQuarkBuffers[0]);
		curCompute.SetTexture(0, "particleBufferOut", mQuarkBuffers[1]);
		curCompute.SetTexture(0, "nucleiBufferIn", mNucleiBuffers[0]);
		curCompute.SetTexture(0, "nucleiBufferOut", mNucleiBuffers[1]);
		curCompute.Dispatch(0, 2, threadY, 1);

		swapBuffers(mQuarkBuffers);
		swapBuffers(mNucleiBuffers);

		processCPUNuclei();

		mAtomMat.SetFloat("_atomSize", 0.51000005f * starSize);
	}

	private void processFuse(float duration)
	{
		processCPUNuclei();

		// Fusion runs on a 10 s clock from prepareNuclearFusion. At 60 fps add is 0.5, which keeps
		// the growth steps below independent of frame rate.
		float ratio = duration / 10f;
		float sRatio = Mathf.Clamp01(ratio);
		float fuseRatio = Mathf.Clamp01(1.2f * ratio);
		float add = 30f * Time.deltaTime;

		//Star generation
		for (int i = 0; i < starNum + extraStarNum; i++)
		{
			if (mStarGenerated[i])
			{
				// After spawning, each frame adds 0.00325 at 60 fps, so the cap just under 3 is
				// reached about 10 s after the reset to 1.
				mFuseScale[i] = Mathf.Min(3.0f - 1e-6f, mFuseScale[i] + 0.0065f * add);
			}
			else
			{
				Fuse curFuse = mFuseData[i];
				// Spawns once elapsed fusion time passes the speed-based threshold: speed 1 spawns
				// at 5.75 s.
				if (15.25f - 9.5f * curFuse.speed < duration)
				{
					mStarGenerated[i] = true;
					mFuseScale[i] = 1f;
					Singleton<ActorFactory>.Instance.instantiateFirstGenStar(mCentroid + starScale * curFuse.target, i, 0f);
				}
				else
				{
					// Before spawning, each frame adds 0.0025 at 60 fps, so the value reaches its
					// cap just under 1 in about 6.7 s.
					mFuseScale[i] = Mathf.Min(1.0f - 1e-7f, mFuseScale[i] + 0.005f * add);
				}
			}
		}

		//Fuse star target buffer
		ComputeShader curCompute = mFuseShader;

		// Eased 1 - sRatio drives the nuclei toward the star targets over the 10 s clock.
		curCompute.SetFloat("_ratio", Easing.easeWithType(EasingType.EaseInCirc, 1.0f - sRatio));
		curCompute.SetFloat("_radius", starScale);
		curCompute.SetFloat("_dt", reactionSpeed * 0.1f);
		curCompute.SetFloat("_time", TimerEventListener.GetElapsedSeconds());
		curCompute.SetInt("_Size", Size);
		curCompute.SetTexture(0, "starTargets", mStarTargetBuffer);
		curCompute.SetTexture(0, "nucleiBufferIn", mNucleiBuffers[0]);
		curCompute.SetTexture(0, "nucleiBufferOut", mNucleiBuffers[1]);
		curCompute.SetBuffer(0, "initPositionBuffer", mNucleiInitPositionBuffer);
		curCompute.SetBuffer(0, "offsetPositionBuffer", mNucleiFusePositionBuffer);
		curCompute.Dispatch(0, 2, threadY, 1);

		swapBuffers(mNucleiBuffers);

		//Rotate particle buffer
		ComputeShader rotateCompute = mNucleiRotateShader;

		rotateCompute.SetFloat("_radius", starScale);
		// Rotates the particle texture about the per-nucleus axes at one sixth of the fuse step,
		// 0.0033 with the default reactionSpeed.
		rotateCompute.SetFloat("_dt", reactionSpeed * 0.1f / 6f);
		rotateCompute.SetInt("_Size", Size);
		rotateCompute.SetInt("_maxCnt", mCount);
		rotateCompute.SetTexture(0, "particleBufferIn", mQuarkBuffers[0]);
		rotateCompute.SetTexture(0, "particleBufferOut", mQuarkBuffers[1]);
		rotateCompute.SetBuffer(0, "nucleiAxis", mNucleiAxisBuffer);
		rotateCompute.SetBuffer(0, "initPositionBuffer", mNucleiInitPositionBuffer);
		rotateCompute.Dispatch(0, 2, threadY, 1);

		swapBuffers(mQuarkBuffers);

		float fadeout = 1f;
		if (mFuseFadeDuration > 1f)
		{
			float fadeRatio = (TimerEventListener.GetElapsedSeconds() - mFuseFadeTime) / mFuseFadeDuration;
			// Fades from 1 down to a floor of 0.05 along an ease-in quintic curve over the stored
			// duration.
			fadeout = 1f - 0.95f * Easing.easeWithType(EasingType.EaseInQuint, Mathf.Clamp01(fadeRatio));
			mAtomMat.SetFloat("_fuseAlpha", fadeout);
		}

		float subratio = Mathf.Pow(sRatio, 4f);

		// bfr reaches 1 at 4 s. ibfr = (t/5)^2 passes 0.75 at about 4.33 s, which starts the
		// skybox fade once. bbfr ramps from 8 s to 14 s.
		float bfr = Mathf.Pow(Mathf.Clamp01(ratio * 2.5f), 1.25f);
		float ibfr = Mathf.Pow(Mathf.Clamp01(duration / 5f), 2);
		float bbfr = Easing.easeWithType(EasingType.EaseOutQuad, Mathf.Clamp01((duration - 8f) / 6f));

		if (!mSpaceFadedIn && ibfr > 0.75f)
		{
			mSpaceFadedIn = true;
			mFeed.fadeInSkybox();
		}

		mSphereMat.SetFloat("_fusion", 1f - subratio);
		// The atom size falls to 0 as ibfr reaches 1 at 5 s, fuseRatio reaches 1 at about 8.3 s,
		// and subratio = sRatio^4 is 0.0625 at 5 s.
		mAtomMat.SetFloat("_atomSize", 0.51000005f * starSize * Mathf.Pow(1f - ibfr, 0.8f));
		mAtomMat.SetFloat("_atomRatio", fuseRatio);
		mAtomMat.SetFloat("_fusion", subratio + 8f * bbfr);
		mAtomMat.SetFloat("_baseAlpha", 1f - bbfr);
		mAtomMat.SetFloat("_fadeIn", bfr);
		mSphereMat.SetFloat("_fadeIn", bfr);
	}

	/// <summary>
	/// Label key for the current phase. Atom counts only while mAtomAlpha is above 0.1; every other
	/// state gives "none".
	/// </summary>
	public string GetLabelPhase()
	{
		if (mStatus == Status.RandomMove)
		{
			return "quark";
		}
		else if (mStatus == Status.Quark)
		{
			return "proton";
		}
		else if (mStatus == Status.Nuclei)
		{
			return "nuclei";
		}
		else if (mStatus == Status.Atom && mAtomAlpha > 0.1f)
		{
			return "atom";
		}
		else
		{
			return "none";
		}
	}

	void checkLabel()
	{
		if (mPaused)
		{
			return;
		}

		string phase = GetLabelPhase();

		if (phase == "none")
		{
			return;
		}

		if (UtilInput.IsMouseDownOutsideOfUI())
		{
			// Mouse y is measured from the bottom, so taps in the lowest 22% of the screen are
			// ignored.
			if (Input.mousePosition.y < 0.22f * Screen.height)
			{
				return;
			}

			// Opens a label only when none is showing and at least 4.5 s have passed since the
			// last one.
			if (!_viewCon.IsOverlayOpen<ViewLabel>() && TimerEventListener.GetElapsedSeconds() - mLabelTimeout > labelDuration)
			{
				mLabelTimeout = TimerEventListener.GetElapsedSeconds();
				_viewCon.OpenOverlay<ViewLabel>(new LabelData(phase, null), false);
			}
		}

	}

	void LateUpdate()
	{
		if (mCount <= 0)
		{
			return;
		}

		// Eases the shade 1.5% per frame toward the phase target before the animation step runs.
		mFeedProgress = Mathf.Lerp(mFeedProgress, mFeedTarget, 0.015f);
		mFeed.setDarkShadeImmediately(backgroundGradient.Evaluate(mFeedProgress));

		checkLabel();

		updateAnimation();
	}

	void OnRenderObject()
	{
		// Called for every camera; ORing in the layer bit leaves the mask unchanged only if this
		// object's layer is already in it.
		if (mCount <= 0 || Camera.current.cullingMask != (Camera.current.cullingMask | (1 << gameObject.layer)))
		{
			return;
		}

		bool isFlowInteraction = mProcessFlow || mFadeoutFlow;

		if (mDrawAncientParticle || alpha >= 0.5f)
		{
			mParticleMat.SetVector("_center", mCentroid);
			mParticleMat.SetInt("_count", mCount);
		}

		if (mDrawNuclei)
		{
			bool isFusing = mStatus == Status.Fuse;
			mSphereMat.SetFloat("_starSize", 0.5f * alpha * starSize);
			mSphereMat.SetVector("_center", mCentroid);
			mSphereMat.SetFloat("_scale", starScale);
			mSphereMat.SetFloat("_alpha", mAtomAlpha * alpha);

			if (isFlowInteraction)
			{
				mSphereMat.SetBuffer("flowBuffer", mFlowBuffers[0]);
			}
			// Pass 1 is used while fusing, pass 3 during flow interaction, and pass 0 otherwise.
			// Each instance draws 6 vertices, two triangles.
			mSphereMat.SetPass((isFusing) ? 1 : ((isFlowInteraction) ? 3 : 0));
			Graphics.DrawProcedural(MeshTopology.Triangles, 6, (int) (mQualityRatio * mCount));
		}

		// The cross-fade layer shows during Quark and during Nuclei before the switch, using a
		// third of the particle count.
		if (mStatus == Status.Quark || (mStatus == Status.Nuclei && TimerEventListener.GetElapsedSeconds() - mQuarkTime < mSwitchTime))
		{
			mCrossFadeMat.SetFloat("_starSize", 0.5f * alpha * starSize);
			mCrossFadeMat.SetVector("_center", mCentroid);
			mCrossFadeMat.SetFloat("_scale", starScale);
			mCrossFadeMat.SetPass(0);
			Graphics.DrawProcedural(MeshTopology.Triangles, 6, (int) (mQualityRatio * mCount/3));
		}

		if (mDrawAncientParticle)
		{
			// The white-dot origin lies toward mInitPos but at most 0.75 units from this camera.
			float distance = Mathf.Min(0.75f, Vector3.Distance(mInitPos, transform.position));
			Vector3 initialPosition = transform.position + distance * (mInitPos - transform.position).normalized;
			float scale = Mathf.Min(1.0f, 0.5f * (TimerEventListener.GetElapsedSeconds() - mWhiteDotTime));
			mParticleMat.SetFloat("_blend", mWhiteDotSpeed);
			mParticleMat.SetFloat("_gluonTime", 2f * mAncientTime);
			mParticleMat.SetFloat("_scale", scale);
			mParticleMat.SetFloat("_starSize", .8f * mWhiteDotSize);
			// Fades the dots as alpha rises: alpha 0.5 gives 0.125.
			mParticleMat.SetFloat("_alpha", Mathf.Pow(1-alpha, 3f));
			mParticleMat.SetVector("_initPos", initialPosition);
			mParticleMat.SetVector("_camPos", transform.position);
			mParticleMat.SetVector("_camUp", transform.up);
			mParticleMat.SetPass(0);
			Graphics.DrawProcedural(MeshTopology.Triangles, 6, (int)(mQualityRatio * 1.5f * mCount * mWhiteDotSize));
		}

		// Needs a gluon timestamp from proceed2Quarks or processNuclei. The alpha ramps over 3 s
		// and is raised to the fourth power, so 1.5 s gives 0.0625.
		if (mGluonTime > 0 && alpha > 0.8f && mStatus < Status.Atom)
		{
			float gluonAlpha = Mathf.Clamp01((TimerEventListener.GetElapsedSeconds() - mGluonTime) / 3f);
			gluonAlpha = Mathf.Pow(gluonAlpha, 4);
			mParticleMat.SetFloat("_gluonAlpha", gluonAlpha);
			mParticleMat.SetFloat("_gluonTime", 2f * TimerEventListener.GetElapsedSeconds());
			mParticleMat.SetFloat("_starSize", starSize);
			mParticleMat.SetFloat("_scale", starScale);
			mParticleMat.SetFloat("_alpha", alpha);
			mParticleMat.SetFloat("_gluonHeight", 0.036f * starSize);
			mParticleMat.SetPass(1);
			Graphics.DrawProcedural(MeshTopology.Triangles, 6, (int)(mQualityRatio * 2f * mCount/3));
		}

		if (mStatus == Status.RandomMove || mStatus == Status.Quark || mStatus == Status.Nuclei || mStatus == Status.Atom)
		{
			float electronAlpha = 1f;
			if (mStatus == Status.Atom)
			{
				float dur = TimerEventListener.GetElapsedSeconds() - mQuarkTime;
				// With atomPeriod 3 the electrons shrink to nothing over 3 / 0.75 = 4 s after
				// EnableAtomBinding.
				electronAlpha = 1f - Mathf.Clamp01(0.75f * dur/atomPeriod);
			}

			mParticleMat.SetFloat("_electronSize", 0.005f * electronAlpha);
			mParticleMat.SetFloat("_scale", starScale);
			mParticleMat.SetFloat("_radius", 0.1f * starSize);
			mParticleMat.SetInt("_cnt", mCount/12);
			mParticleMat.SetTexture("particleBuffer", mQuarkBuffers[0]);
			mParticleMat.SetTexture("nucleiBuffer", mNucleiBuffers[0]);
			mParticleMat.SetFloat("_gluonTime", 2f * TimerEventListener.GetElapsedSeconds());

			if (isFlowInteraction)
			{
				mParticleMat.SetBuffer("flowBuffer", mFlowBuffers[0]);
			}
			mParticleMat.SetPass((isFlowInteraction) ? 6 : 3);
			Graphics.DrawProcedural(MeshTopology.Triangles, 6, (int)(mQualityRatio * mCount/6f));
		}

		if (mStatus == Status.Atom)
		{
			mParticleMat.SetFloat("_gluonAlpha", 1f);
			mParticleMat.SetPass(4);
			Graphics.DrawProcedural(MeshTopology.Triangles, 6, (int)(mQualityRatio * mCount/12f));
		}

		if (alpha > 0f)
		{
			if (mStatus == Status.Atom || mStatus == Status.Fuse || mStatus == Status.Final)
			{
				// Because mAtomAlpha is eased here, it changes only when this camera pass reaches
				// this block.
				mAtomAlpha = Mathf.Lerp(mAtomAlpha, mAtomTarget, 0.05f);
				mAtomMat.SetFloat("_scale", starScale);
				mAtomMat.SetFloat("_atomAlpha", mAtomAlpha);
				mAtomMat.SetVector("_center", mCentroid);
				mAtomMat.SetTexture("_sphereBuffer", ComputeRenderHelper.getBakedSphere());
				mAtomMat.SetTexture("_targetBuffer", mStarTargetBuffer);
				mAtomMat.SetFloat("_time", TimerEventListener.GetElapsedSeconds());
				mAtomMat.SetFloat("_starSize", 0.51000005f * starSize);
				mAtomMat.SetFloatArray("_fuseScale", mFuseScale);

				// Quality 1 with 24336 particles gives min(1, 1.25) * 24336 / 24 = 1014 atom
				// instances of mVertCnt vertices each; quality 0.6 gives 760.
				int drawVertCnt = Mathf.FloorToInt(Mathf.Min(1.0f, 1.25f * mQualityRatio) * mCount / 24);

				// Pass 0 draws only during Atom, while pass 1 draws in Atom, Fuse and Final
				// whenever the atom alpha is above 0.
				if (mStatus == Status.Atom && mAtomAlpha > 0f)
				{
					mAtomMat.SetPass(0);
					Graphics.DrawProcedural(MeshTopology.Triangles, mVertCnt, drawVertCnt);
				}

				if (mAtomAlpha > 0f)
				{
					mAtomMat.SetPass(1);
					Graphics.DrawProcedural(MeshTopology.Triangles, mVertCnt, drawVertCnt);
				}
			}
		}
	}
}
