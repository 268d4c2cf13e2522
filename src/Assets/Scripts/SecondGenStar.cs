/*
 * Animates a star actor through timed stages and simulates and draws a disk of dust particles on
 * the GPU. Timeline events received through EventManager set mStatus and stamp mTime, and Update
 * picks each frame's animation from the time elapsed since that stamp. Particle state is kept in
 * two RenderTextures: each frame a compute shader reads one and writes the other, then the two are
 * swapped. A camera CommandBuffer draws numDust procedural points with mRenderMat, which samples
 * the texture that was just written. While the disk is being absorbed, planet positions relative
 * to the star are uploaded to a small ComputeBuffer that the absorb shader reads.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UView;
using DG.Tweening;
using UnityEngine.Rendering;
using UnityEngine.Events;
/// <summary>
/// Planetary disk, accretion disk
/// </summary>
public class SecondGenStar : Actor {
	/// <summary>
	/// Indices into mProtoBuffer. swapBuffers exchanges the two entries, so after a dispatch the
	/// READ slot always holds the newest particle state.
	/// </summary>
	protected readonly int READ = 0;
	protected readonly int WRITE = 1;
	/// <summary>
	/// Durations in seconds, used as divisors to turn elapsed time into 0..1 progress.
	/// diskFadeInTime drives the ProtoPlanetary stage, and diskFadeInTime - 0.25 drives the disk
	/// alpha in processProtoDisk.
	/// </summary>
	protected readonly float diskFadeInTime = 6f;
	protected readonly float diskFadeOutTime = 4f;
	protected readonly float diskProcessTime = 8f;
	/// <summary>
	/// Starting disk point size. Absorption shrinks mDiskSize from this value toward zero.
	/// </summary>
	protected readonly float diskInitSize = 0.12f;
	/// <summary>
	/// Minimum number of seconds between two label openings in checkLabel.
	/// </summary>
	protected readonly float labelDuration = 3f;

	/// <summary>
	/// Defaults that ShowSelf overwrites from its "delay:duration" parameter. The Born stage grows
	/// the scale over their sum and fades the star colour in only after the delay.
	/// </summary>
	protected float fadeDelayTime = 12f;
	protected float fadeDuration = 9f;

	/// <summary>
	/// How much time should it take to absorb all dusts?
	/// </summary>
	protected float diskAbsorbTime = 10f;

	/// <summary>
	/// Written only by the event handlers and BindWithSolarSystem. Update has no branch for Idle,
	/// so an idle star stays as it was left.
	/// </summary>
	protected enum Status
	{
		Hidden,
		Born,
		ProtoPlanetary,
		FormPlanets,
		Fadeout,
		Idle,
		Shrink}

	;

	protected ViewController _viewCon;
	protected Color mStarCol1;
	protected Color mStarCol2;
	protected Status mStatus = Status.Hidden;
	/// <summary>
	/// mTime is the start of the current stage. mDiskTime is the start of the disk simulation
	/// clock. mAbsorbTime is the start of absorption.
	/// </summary>
	protected float mTime = 0f;
	protected float mDiskTime = 0f;
	protected float mAbsorbTime = 0f;
	protected float mDiskSize = 0.12f;
	/// <summary>
	/// Start and ShowProtoDisk read these two flags to decide which initial particle layout, if
	/// any, is written into the READ texture.
	/// </summary>
	protected bool mTriggerRipple = true;
	protected bool mInitWithDefaultPos = true;
	protected float mDefaultProminence;
	/// <summary>
	/// Sent to the nebula every frame. The ProtoPlanetary stage narrows it from 0.2 to 0.01.
	/// </summary>
	protected float mFilterDistance = 0.2f;
	protected float mLabelTimeout = 0f;

	protected bool mCanActivateLabel = true;

	protected struct Proto {
		Vector3 velocity;
		float radius;
		Vector3 position;
		float length;
	};

	public GameObject lensPrefab;
	public Color starColor1;
	public Color starColor2;
	public Color initInnerColor;
	public Color initOuterColor;

	public Color endInnerColor;
	public Color endOuterColor;

	/// <summary>
	/// Set in Awake to 0.15 times the scale the object was placed with, before that scale is
	/// zeroed.
	/// </summary>
	protected Vector3 targetScale;
	// 星星从初始化转变出场位置
	protected Vector3 targetPosition;
	// 星星渲染过程中运动位置
	protected Vector3 initPosition;
	protected Vector3 diskPosition;
	protected ComputeShader mReactShader;
	protected ComputeShader mInitShader;
	protected ComputeShader mDiskShader;
	protected ComputeShader mAbsorbShader;
	/// <summary>
	/// Holds eight 12-byte elements, that is eight Vector3s or 24 floats, matching mPlanetPosition.
	/// </summary>
	protected ComputeBuffer mProtoTarget;
	protected RenderTexture[] mProtoBuffer;

	protected PlanetUtil[] mPlanets;
	// planetary position data
	protected float[] mPlanetPosition;

	protected HU_Star mStar;
	protected ARFeed mFeed;

	[Range(0f, 2f)]
	public float Radius = 1.2f;

	protected Material mRenderMat;
	protected LensFlare mFlare;
	protected GameObject mOtherFlare;

	/// <summary>
	/// Awake replaces this with the value from PerformanceWatcher. It is also the instance count
	/// passed to DrawProcedural.
	/// </summary>
	protected int numDust = 1936;

	/// <summary>
	/// mSqNum is the texture side length and mThread the dispatch group count per axis. For
	/// example, 1936 particles give mSqNum 44 and mThread ceil(44/11) = 4. A count that is not a
	/// perfect square, such as 2000, still gets a side of 44.
	/// </summary>
	public int mThread = 0;
	public int mSqNum = 0;
	/// <summary>
	/// Null means the disk is not being drawn. The process methods return early on null, and every
	/// removal path sets the field back to null.
	/// </summary>
	protected CommandBuffer m_CommandBuffer;
	/// <summary>
	/// When set, the absorb shader and the planet targets replace the react shader.
	/// </summary>
	protected bool mAbsorbDisk = false;
	protected bool mPrevInside = false;

	/// <summary>
	/// Kept up to date by OnBecameVisible and OnBecameInvisible. checkLabel ignores clicks while
	/// the star is off screen.
	/// </summary>
	protected bool mStarVisible = true;
	protected Nebula mNebula;
	// Use this for initialization
	void Start () {
		// May stay null. Update checks for that before calling the nebula.
		mNebula = ActorPool.FindActor<Nebula>() as Nebula;

		_viewCon = FindObjectOfType<ViewController>();

		mStarVisible = true;

		// Both flags start true, so unless they were cleared before Start runs, the flat initial
		// layout centred at the origin is written into the READ texture once.
		if (mTriggerRipple && mInitWithDefaultPos) {
			mInitShader.SetInt("_Size", mSqNum);
			mInitShader.SetVector("_center", Vector3.zero);
			mInitShader.SetTexture(0, "_output", mProtoBuffer[READ]);
			mInitShader.Dispatch(0, mThread, mThread, 1);
		}
	}

	void OnBecameInvisible() {
		mStarVisible = false;
	}

	void OnBecameVisible() {
		mStarVisible = true;
	}

	/// <summary>
	/// 判断是否相机位于星星内部.
	/// </summary>
	public bool IsCameraInsideStar() {
		// A squared distance below 0.25 means the camera is within 0.5 world units of the centre.
		var dis = (Camera.main.transform.position - transform.position).sqrMagnitude;
		if (dis < 0.25f) {
			return true;
		} else {
			return false;
		}
	}

	public Vector3 getPushForce() {
		// The force points away from the camera. Intensity is 0.1 + clamp01(1 - 0.25/d²): at
		// distance 1 it is 0.85, giving a magnitude of 4.25. Within 0.5 units the clamp yields 0,
		// leaving only the 0.1 floor, a magnitude of 0.5.
		var force = transform.position - Camera.main.transform.position;
		var intensity = 0.1f + Mathf.Clamp01(1f - 0.25f / force.sqrMagnitude);
		return 5f * intensity * force.normalized;
	}

	void Awake () {
		// targetScale must be read before the scale is zeroed. The star then starts invisible, 0.5
		// units below its placed spot, and its final rest position is 0.1 units below that spot.
		targetScale = 0.15f * transform.localScale;
		mDiskSize = diskInitSize;
		transform.localScale = Vector3.zero;

		targetPosition = transform.position - 0.1f * Vector3.up;
		initPosition = transform.position - 0.5f * Vector3.up;

		transform.position = initPosition;
		mFilterDistance = 0.2f;

		mStar = GetComponent<HU_Star>();
		mStar._alpha = 0f;
		mDefaultProminence = mStar.prominenceAmount;
		mStar.prominenceAmount = 0f;
		mStar.SetShrinkRatio(1f);
		mReactShader = Resources.Load<ComputeShader>("AndroidCompute/diskReact");
		mInitShader = Resources.Load<ComputeShader>("AndroidCompute/diskInitFlat");
		mDiskShader = Resources.Load<ComputeShader>("AndroidCompute/diskClean");
		mAbsorbShader = Resources.Load<ComputeShader>("AndroidCompute/diskAbsorb");
		mRenderMat = Resources.Load<Material>("MaterialAndroid/ProtoDisk");

		mFlare = GetComponent<LensFlare>();

		// Eight Vector3 slots for planet positions, read by the absorb shader.
		mProtoTarget = new ComputeBuffer(8, 12);

		numDust = PerformanceWatcher.getProtoParticleNumber();
		mSqNum = (int)Mathf.Sqrt(numDust);
		mThread = Mathf.CeilToInt(mSqNum / 11.0f);

		mProtoBuffer = new RenderTexture[2];
		// Both ping-pong textures must share the same size so they can be swapped. DestroyActor
		// frees them with ReleaseTemporary.
		mProtoBuffer[READ] = ComputeRenderHelper.createRenderTexture(mSqNum, 2, true);
		mProtoBuffer[WRITE] = ComputeRenderHelper.createRenderTexture(mSqNum, 2, true);

		mRenderMat.SetFloat("_moveRatio", 0f);
		mFeed = ActorPool.FindActor<ARFeed>() as ARFeed;
	}

	/// <summary>
	/// Opens the star label on a click outside the UI, but ignores clicks in the bottom 22% of the
	/// screen. The label opens only when no label overlay is already open and more than
	/// labelDuration seconds have passed since the last one.
	/// </summary>
	void checkLabel() {
		if (mPaused || !mStarVisible || !mCanActivateLabel) {
			return;
		}
		if (UtilInput.IsMouseDownOutsideOfUI ()) {
			// 比例尺的高度
			var scaleHeight = 0.22f * Screen.height;
			if (Input.mousePosition.y < scaleHeight) {
				return;
			}
			if (!_viewCon.IsOverlayOpen<ViewLabel>() &&
				(TimerEventListener.GetElapsedSeconds () - mLabelTimeout) > labelDuration) {
						mLabelTimeout = TimerEventListener.GetElapsedSeconds();
						_viewCon.OpenOverlay<ViewLabel>(
							new LabelData("star", null), false);
			}
		}
	}
	// Update is called once per frame
	void Update () {
		// While paused, no animation, simulation or label handling runs.
		if (mPaused) {
			return;
		}
		updateLabel();
		if (mNebula != null) {
			mNebula.SetSunFilter(transform.position, mFilterDistance);
		}
		// In the Hidden and Born stages the feed follows the star's screen position.
		if (mStatus == Status.Hidden) {
			var postion = Camera.main.WorldToScreenPoint(transform.position);
			mFeed.setSpeckPosition(postion);
		} else if (mStatus == Status.Born) {
			var postion = Camera.main.WorldToScreenPoint(transform.position);
			mFeed.setSpeckPosition(postion);
			var elapsedTime = TimerEventListener.GetElapsedSeconds() - mTime; // 星星逐渐出现的效果
			// The spin grows from 0 to 1 degree per frame over the first second.
			var dt = Mathf.Min(1f, elapsedTime);
			transform.eulerAngles -= new Vector3(0f, dt, 0f);
			// With the default 12 + 9 seconds, the scale eases from zero to targetScale over 21
			// seconds.
			var lerp = Mathf.Clamp01(elapsedTime / (fadeDelayTime + fadeDuration));
			transform.localScale = Easing.easeWithType (EasingType.EaseInOutCubic, lerp) * targetScale; // 星星随时间变化的scale
			// Creates the command buffer on the first Born frame only, then returns at once on
			// later frames.
			initComputeProcess();
			processProtoDisk();
			checkLabel();
			// After the delay, eased progress moves the colours from those captured in ShowSelf to
			// the targets, raises alpha, and lowers the shrink ratio from 1 to 0. Once it reaches
			// 1, the star switches to the opaque material and gets back the prominence that Awake
			// zeroed.
			if (elapsedTime > fadeDelayTime) {
				dt = Easing.easeWithType (EasingType.EaseOutQuad, Mathf.Min(1f, ((elapsedTime - fadeDelayTime) / fadeDuration)));
				mStar._color = Color.Lerp(mStarCol1, starColor1, dt);
				mStar._color2 = Color.Lerp(mStarCol2, starColor2, dt);
				mStar._alpha = dt;
				mStar.SetShrinkRatio(1f - dt);
				mFlare.brightness = Mathf.Lerp(mFlare.brightness, 1f - dt, 0.2f);
				if (dt >= 1f) {
					mStar.UseTransparentMaterial(false);
					mStar.prominenceAmount = mDefaultProminence;
				}
			} else {
				// Before the delay, the flare pulses with a period of 0.25 seconds, moving 20% of
				// the way toward the sine value each frame.
				mFlare.brightness = Mathf.Lerp(mFlare.brightness, 0.5f + 0.5f * Mathf.Sin(8f * Mathf.PI * elapsedTime), 0.2f);
			}
		} else if (mStatus == Status.ProtoPlanetary) {
			// Over diskFadeInTime the star rises 0.4 units from initPosition to targetPosition and
			// the nebula filter narrows.
			float diskTime = TimerEventListener.GetElapsedSeconds() - mTime;
			float lerp1 = Mathf.Min(1f, diskTime / diskFadeInTime);
			var dem = Easing.easeWithType (EasingType.EaseInOutSine, lerp1);
			transform.eulerAngles -= new Vector3(0f, 1f, 0f);

			transform.position = Vector3.Lerp(initPosition, targetPosition, dem);
			mFilterDistance = Mathf.Lerp(0.2f, 0.01f, lerp1);

			// 将颜色变换放置到 shader 里面
			float power = Mathf.Pow(lerp1, 3.5f);
			mRenderMat.SetFloat("_moveRatio", power);
			mRenderMat.SetColor("_innerColor", Color.Lerp(initInnerColor, endInnerColor, power));
			mRenderMat.SetColor("_outerColor", Color.Lerp(initOuterColor, endOuterColor, power));
			processProtoDisk();
			checkLabel();
		} else if (mStatus == Status.FormPlanets) {
			// The flare fades out linearly over diskFadeOutTime while the disk keeps simulating.
			float diskTime = TimerEventListener.GetElapsedSeconds() - mTime;
			float lerp1 = Mathf.Min(1f, diskTime / diskFadeOutTime);
			mFlare.brightness = 1f - lerp1;
			processFadeout(lerp1);
		} else if (mStatus == Status.Fadeout) {
			float diskTime = TimerEventListener.GetElapsedSeconds() - mTime;
			float lerp2 = Mathf.Min(1f, diskTime / 1.5f);
			lerp2 = Easing.easeWithType (EasingType.EaseOutCubic, lerp2);
			// Over 1.5 seconds both colours go to black and the scale shrinks to zero. mStar sits
			// on this same GameObject, so its transform is this object's transform.
			mStar._color = Color.Lerp(mStarCol1, 0f * mStarCol1, lerp2);
			mStar._color2 = Color.Lerp(mStarCol2, 0f * mStarCol2, lerp2);
			mStar.transform.localScale = Vector3.Lerp(targetScale, Vector3.zero, lerp2);
		} else if (mStatus == Status.Shrink) {
			float diskTime = TimerEventListener.GetElapsedSeconds() - mTime;
			// Over 0.75 seconds the star shrinks from targetScale to a uniform 0.091.
			float lerp = Mathf.Min(1f, diskTime / 0.75f);
			lerp = Easing.easeWithType (EasingType.EaseInAtan, lerp);
			transform.localScale = Vector3.Lerp(targetScale, 0.091f * Vector3.one, lerp);
		}
	}

	// swap read and write buffers
	void swapBuffers(RenderTexture[] buffer) {
		RenderTexture temp = buffer[READ];
		buffer[READ] = buffer[WRITE];
		buffer[WRITE] = temp;
	}

	// Absorb disk when needed
	void updateAbsorbParam() {
		float absorbTime = TimerEventListener.GetElapsedSeconds();
		var lerp1 = Mathf.Min(1f, (absorbTime - mAbsorbTime) / diskAbsorbTime);
		var lerp2 = Easing.easeWithType (EasingType.EaseInQuad, lerp1);
		mDiskSize = (1f - lerp2) * diskInitSize;
		mAbsorbShader.SetFloat("_ratio", lerp2);
		mAbsorbShader.SetBuffer(0, "_targets", mProtoTarget);
		mAbsorbShader.SetFloat("_scale", 1f + 0.006f * lerp2);

		if (lerp1 >= 1f) {
			if (m_CommandBuffer != null) {
				Camera.main.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, m_CommandBuffer);
				m_CommandBuffer.Clear();
				m_CommandBuffer = null;
			}
		}
	}

	// compute the displacement vector
	void updatePlanetPosition() {
		// Packs each planet's offset from the star as x, y, z triplets and uploads all 24 floats.
		// Slots with no planet keep zeros from the new array. mPlanets and mPlanetPosition must
		// first be set by AbsorbDisk or PrepreForPlanets, and the array fits eight planets.
		int cnt = 0;
		foreach (var planet in mPlanets) {
			var position = planet.transform.position - transform.position;
			mPlanetPosition[3 * cnt] = position.x;
			mPlanetPosition[3 * cnt + 1] = position.y;
			mPlanetPosition[3 * cnt + 2] = position.z;
			++cnt;
		}

		mProtoTarget.SetData(mPlanetPosition);

	}

	/// <summary>
	/// dt is the FormPlanets progress and is used only for the disk alpha. Unlike processProtoDisk,
	/// the force power here stays fixed at Radius.
	/// </summary>
	void processFadeout(float dt) {
		if (m_CommandBuffer == null) {
			return;
		}
		ComputeShader shader = (mAbsorbDisk) ? mAbsorbShader : mReactShader;
		shader.SetFloat("_dt", 0.002f);
		shader.SetFloat("_radius", Radius);
		shader.SetFloat("_power", Radius);
		shader.SetInt("_Size", mSqNum);
		shader.SetTexture(0, "_input", mProtoBuffer[READ]);
		shader.SetTexture(0, "_output", mProtoBuffer[WRITE]);

		// updateAbsorbParam sets its parameters on mAbsorbShader, which is the selected shader
		// whenever this branch runs.
		if (!mAbsorbDisk) {
			shader.SetFloat("_scale", 1f);
			shader.SetVector("_center", Vector3.zero);
		} else {
			updateAbsorbParam();
			updatePlanetPosition();
		}

		shader.Dispatch(0, mThread, mThread, 1);

		float elapseTime = TimerEventListener.GetElapsedSeconds();
		// The swap must follow the dispatch so the material samples the texture that was just
		// written.
		swapBuffers(mProtoBuffer);
		mRenderMat.SetTexture("_buffer", mProtoBuffer[READ]);
		mRenderMat.SetFloat("_alpha", Easing.easeWithType (EasingType.EaseOutQuad, dt));
		mRenderMat.SetFloat("_size", mDiskSize);
		mRenderMat.SetFloat("_time", -0.1f * elapseTime);
		mRenderMat.SetVector("_center", transform.position);
		// Six seconds after the stage began, the disk draw is removed even if absorption has not
		// finished.
		if (elapseTime - mTime > 6f && m_CommandBuffer != null) {
			Camera.main.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, m_CommandBuffer);
			m_CommandBuffer.Clear();
			m_CommandBuffer = null;
		}
	}

	/// <summary>
	/// The workflow for dispatch buffer
	/// </summary>
	void processProtoDisk() {
		if (m_CommandBuffer == null) {
			return;
		}
		float elapsedTime = TimerEventListener.GetElapsedSeconds();

		float dt = Mathf.Min(1f, (elapsedTime - mDiskTime) / diskProcessTime);

		float bornprogress = Easing.easeWithType (EasingType.EaseInOutCubic, Mathf.Min(1f, (elapsedTime - mDiskTime) / (diskFadeInTime - 0.25f)));
		if (dt >= 0.25f) {
			diskPosition = targetPosition + 0.4f * Vector3.right;
		}
		ComputeShader shader = (mAbsorbDisk) ? mAbsorbShader : mReactShader;
		shader.SetFloat("_dt", 0.002f);
		shader.SetFloat("_radius", Radius);
		// The power is dt³(2R - R√dt). With R = 1.2 it is 0 at the start, about 0.194 at dt = 0.5,
		// and 1.2 at dt = 1.
		shader.SetFloat("_power", dt * dt * dt * (2f * Radius - Radius * Mathf.Sqrt(dt)));
		shader.SetInt("_Size", mSqNum);
		shader.SetTexture(0, "_input", mProtoBuffer[READ]);
		shader.SetTexture(0, "_output", mProtoBuffer[WRITE]);

		// During absorption the scale gains up to 0.012 more, and disk size and _ratio follow the
		// same eased absorb progress used in updateAbsorbParam.
		if (mAbsorbDisk) {
			updatePlanetPosition();
			float absorbTime = TimerEventListener.GetElapsedSeconds();
			var lerp1 = Mathf.Min(1f, (absorbTime - mAbsorbTime) / diskAbsorbTime);
			var lerp2 = Easing.easeWithType (EasingType.EaseInQuad, lerp1);
			mDiskSize = (1f - lerp2) * diskInitSize;
			shader.SetFloat("_ratio", lerp2);
			shader.SetBuffer(0, "_targets", mProtoTarget);
			shader.SetFloat("_scale", 0.993f + 0.007f * dt * dt + 0.012f * lerp2);
		} else {
			shader.SetVector("_center", Vector3.zero);
			// The scale goes from 0.993 at the start to 1.0 once dt reaches 1.
			shader.SetFloat("_scale", 0.993f + 0.007f * dt * dt);
		}

		shader.Dispatch(0, mThread, mThread, 1);
		swapBuffers(mProtoBuffer);
		mRenderMat.SetTexture("_buffer", mProtoBuffer[READ]);
		mRenderMat.SetFloat("_alpha", bornprogress);
		mRenderMat.SetFloat("_size", mDiskSize);
		mRenderMat.SetFloat("_time", -0.1f * TimerEventListener.GetElapsedSeconds());
		mRenderMat.SetVector("_center", transform.position);
	}

	/// <summary>
	/// The event names and delegates must match the OnDisable list so that each handler is removed
	/// again.
	/// </summary>
	void OnEnable() {
		bindDefaultEvents ();
		EventManager.StartListening ("ShowSecondGenStar", ShowSelf);
		EventManager.StartListening ("ShowProtoDisk", ShowProtoDisk);
		EventManager.StartListening ("FadeOutDisk", FadeoutDisk);
		EventManager.StartListening ("AbsorbDisk", AbsorbDisk);
		EventManager.StartListening ("PrepreForPlanets", PrepreForPlanets);
		EventManager.StartListening ("FadeOutSecondStar", FadeOut);
		EventManager.StartListening ("ShrinkSecondGenStar", ShrinkSecondGenStar);
		EventManager.StartListening ("DisableSecondGenStarLabel", DisableSecondGenStarLabel);
	}

	void OnDisable() {
		unbindDefaultEvents ();
		EventManager.StopListening ("ShowSecondGenStar", ShowSelf);
		EventManager.StopListening ("ShowProtoDisk", ShowProtoDisk);
		EventManager.StopListening ("FadeOutDisk", FadeoutDisk);
		EventManager.StopListening ("AbsorbDisk", AbsorbDisk);
		EventManager.StopListening ("PrepreForPlanets", PrepreForPlanets);
		EventManager.StopListening ("FadeOutSecondStar", FadeOut);
		EventManager.StopListening ("ShrinkSecondGenStar", ShrinkSecondGenStar);
		EventManager.StopListening ("DisableSecondGenStarLabel", DisableSecondGenStarLabel);
	}

	/// <summary>
	/// parameters is the absorb duration in seconds, and float.Parse throws on text that is not a
	/// number. mStatus is left unchanged, so the current stage keeps running but now selects the
	/// absorb shader.
	/// </summary>
	void AbsorbDisk(string parameters, TimeLineEventData e) {
		mStar.UseTransparentMaterial(false);
		mFeed.disableEffect();
		mAbsorbDisk = true;
		diskAbsorbTime = float.Parse(parameters);
		var solarSystem = ActorPool.FindActor<SolarSystem>().transform;
		mPlanets = solarSystem.GetComponentsInChildren<PlanetUtil>();
		// initialize
		mAbsorbTime = TimerEventListener.GetElapsedSeconds();
		mPlanetPosition = new float[24];

		// NOTE: 让残影消失
		mStar.prominenceAmount = mDefaultProminence;
		updatePlanetPosition();
		// Each handler reports completion to its timeline episode so the timeline can continue.
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void FadeOut(string parameters, TimeLineEventData e) {
		// The current colours become the start point of the Fadeout colour lerp.
		mStarCol1 = mStar._color;
		mStarCol2 = mStar._color2;
		mTime = TimerEventListener.GetElapsedSeconds();
		mStatus = Status.Fadeout;
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void updateLabel() {
		var dist = Vector3.Distance(Camera.main.transform.position, transform.position);
		// Counts as inside when the camera is closer than half the star's x scale. Only
		// mPrevInside is updated.
		if (dist < 0.5f * transform.localScale.x) {
			if (!mPrevInside) {
				mPrevInside = true;
			}
		} else {
			mPrevInside = false;
		}
	}

	void ShowSelf (string parameters, TimeLineEventData e) {
		// The expected format is "delay:duration", for example "12:9". A missing colon throws at
		// inputs[1].
		var inputs = parameters.Split(new char[]{':'});
		fadeDelayTime = float.Parse(inputs[0]);
		fadeDuration = float.Parse(inputs[1]);
		mOtherFlare = Instantiate(lensPrefab, Vector3.zero, Quaternion.identity);
		// The ripple overlay lasts at least 2 seconds even when the delay is shorter.
		mFeed.triggerRippleOverlay(Mathf.Max(2f, fadeDelayTime));
		mStatus = Status.Born;
		mTime = TimerEventListener.GetElapsedSeconds();
		mStar.enabled = true;
		mStarCol1 = mStar._color;
		mStarCol2 = mStar._color2;
		mStar._alpha = 0f;
		mStar.MakeUniqueRunTime();
		mStar.SetShrinkRatio(1f);
		mStar.UseTransparentMaterial(true);
		GetComponent<MeshRenderer>().enabled = true;
		GetComponentInChildren<ParticleSystem>(true).Play();
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Sets mDiskTime 5 seconds in the past, so the disk clock in processProtoDisk starts at 5/8 =
	/// 0.625 instead of 0. Then writes the mDiskShader layout into the READ texture.
	/// </summary>
	void PrepareForDisk(string parameters, TimeLineEventData e) {
		mTriggerRipple = false;
		mInitWithDefaultPos = true;
		mTime = TimerEventListener.GetElapsedSeconds();
		mDiskTime = mTime - 5.0f;
		mStar.enabled = true;
		mStar._color = starColor1;
		mStar._color2 = starColor2;
		mStar.MakeUniqueRunTime();

		mDiskShader.SetFloat("_radius", Radius);
		mDiskShader.SetFloat("_power", Radius);
		mDiskShader.SetFloat("_scale", 1f);
		mDiskShader.SetInt("_Size", mSqNum);
		mDiskShader.SetVector("_center", Vector3.zero);
		mDiskShader.SetTexture(0, "_output", mProtoBuffer[READ]);
		mDiskShader.Dispatch(0, mThread, mThread, 1);

		GetComponent<MeshRenderer>().enabled = true;
		GetComponentInChildren<ParticleSystem>(true).Play();
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Moves the disk draw from one camera to another. Does nothing when no disk is being drawn.
	/// </summary>
	public void addCommandBufferToLayer(Camera camera, Camera oldCamera) {
		if (m_CommandBuffer == null) {
			return;
		}
		oldCamera.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, m_CommandBuffer);
		camera.AddCommandBuffer(CameraEvent.AfterForwardAlpha, m_CommandBuffer);
	}

	/// <summary>
	/// Builds the disk draw only if none exists. It draws numDust instances of 6 point vertices
	/// each, after the event that renders transparent geometry, and restarts the disk clock.
	/// </summary>
	void initComputeProcess() {
		if (m_CommandBuffer != null) {
			return;
		}
		mDiskTime = TimerEventListener.GetElapsedSeconds();
		mRenderMat.SetTexture("_buffer", mProtoBuffer[READ]);
		mRenderMat.SetFloat("_alpha", 1.0f);
		mRenderMat.SetFloat("_size", mDiskSize);
		mRenderMat.SetFloat("_time", -0.1f * TimerEventListener.GetElapsedSeconds());
		mRenderMat.SetVector("_center", transform.position);
		mRenderMat.SetColor("_innerColor", initInnerColor);
		mRenderMat.SetColor("_outerColor", initOuterColor);
		m_CommandBuffer = new CommandBuffer();
		m_CommandBuffer.name = "ProtoDiskCommand";
		m_CommandBuffer.DrawProcedural(
			Matrix4x4.identity,
			mRenderMat,
			0,
			MeshTopology.Points,
			6,
			numDust);
		Camera.main.AddCommandBuffer(
			CameraEvent.AfterForwardAlpha,
			m_CommandBuffer);
	}

	/// <summary>
	/// Jumps straight to the late-disk look: absorbing, end colours, move ratio 1, full scale and
	/// an opaque star. mStatus is left unchanged.
	/// </summary>
	void PrepreForPlanets(string parameters, TimeLineEventData e) {
		mTriggerRipple = false;
		mInitWithDefaultPos = false;
		mTime = TimerEventListener.GetElapsedSeconds();
		mDiskTime = mTime;
		mStar.enabled = true;
		mStar.MakeUniqueRunTime();
		mStar._color = starColor1;
		mStar._color2 = starColor2;
		GetComponent<MeshRenderer>().enabled = true;
		GetComponentInChildren<ParticleSystem>(true).Play();
		mAbsorbDisk = true;
		var solarSystem = ActorPool.FindActor<SolarSystem>().transform;
		mPlanets = solarSystem.GetComponentsInChildren<PlanetUtil>();

		// Backdates the absorb clock by 3 seconds so absorption starts partway through.
		mAbsorbTime = TimerEventListener.GetElapsedSeconds() - 3f;
		// 将密度向量数据放置在 GPU 中
		mPlanetPosition = new float[24];
		updatePlanetPosition();
		initComputeProcess();
		mRenderMat.SetTexture("_buffer", mProtoBuffer[READ]);
		mRenderMat.SetFloat("_radius", Radius);
		mRenderMat.SetColor("_innerColor", endInnerColor);
		mRenderMat.SetColor("_outerColor", endOuterColor);
		mRenderMat.SetFloat("_moveRatio", 1f);

		mStar.UseTransparentMaterial(false);
		mStar.SetShrinkRatio(0f);
		transform.localScale = targetScale;

		var cloud = transform.Find("Cloud");
		if (cloud != null) {
			Destroy(cloud.gameObject);
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}

	// Disable interaction.
	private void DisableSecondGenStarLabel(string parameters, TimeLineEventData e) {
		mCanActivateLabel = false;
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void FadeoutDisk(string parameters, TimeLineEventData e) {
		mStatus = Status.FormPlanets;
		mTime = TimerEventListener.GetElapsedSeconds();
		// Setting parent keeps the world position, so the star does not jump when it moves under
		// the solar system.
		transform.parent = ActorPool.FindActor<SolarSystem>().transform;
		e.parentEpisode.OnEventComplete(e.uid);
	}

	// This is the prev module (Birth planetary disk)
	public void BindWithSolarSystem(Transform solarSystem) {
		transform.localScale = targetScale;
		transform.parent = solarSystem;
		transform.localPosition = Vector3.zero;
		var cloud = transform.Find("Cloud");
		if (cloud != null) {
			Destroy(cloud.gameObject);
		}

		mTriggerRipple = false;
		mInitWithDefaultPos = false;

		mStatus = Status.Idle;
		mStar.enabled = true;
		mStar.MakeUniqueRunTime();
		mStar._color = starColor1 * 0.3f;
		mStar._color2 = starColor2 * 0.3f;
		mStar._alpha = 1f;
		mStar.prominenceAmount = mDefaultProminence;
		mStar.UseTransparentMaterial(false);
		mStar.SetShrinkRatio(0f);
		GetComponent<MeshRenderer>().enabled = true;
		GetComponentInChildren<ParticleSystem>(true).Play();
	}

	void ShrinkSecondGenStar(string parameters, TimeLineEventData e) {
		mTime = TimerEventListener.GetElapsedSeconds();
		mStatus = Status.Shrink;
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Creates the disk draw if the Born stage never did. mTime is reset at the end so the
	/// ProtoPlanetary lerps start from zero.
	/// </summary>
	void ShowProtoDisk(string parameters, TimeLineEventData e) {
		mStatus = Status.ProtoPlanetary;
		var cloud = transform.Find("Cloud");
		if (cloud != null) {
			Destroy(cloud.gameObject);
		}
		mRenderMat.SetTexture("_buffer", mProtoBuffer[READ]);
		mRenderMat.SetFloat("_radius", Radius);

		if (m_CommandBuffer == null) {
			m_CommandBuffer = new CommandBuffer();
			m_CommandBuffer.name = "ProtoDiskCommand";
			m_CommandBuffer.DrawProcedural(
				Matrix4x4.identity,
				mRenderMat,
				0,
				MeshTopology.Points,
				6,
				numDust);
			Camera.main.AddCommandBuffer(
				CameraEvent.AfterForwardAlpha,
				m_CommandBuffer);
		}

		// This flag combination is set only by PrepareForDisk. In that case the star is shown at
		// full size and the clean disk layout is written again.
		if (!mTriggerRipple && mInitWithDefaultPos) {
			transform.localScale = targetScale;
			mStar.prominenceAmount = mDefaultProminence;
			mStar._alpha = 1f;
			mStar.SetShrinkRatio(0f);
			mStar.UseTransparentMaterial(false);
			var cloudObject = transform.Find("Cloud");
			if (cloudObject != null) {
				Destroy(cloudObject.gameObject);
			}
			mDiskShader.SetFloat("_radius", Radius);
			mDiskShader.SetFloat("_power", Radius);
			mDiskShader.SetFloat("_scale", 1f);
			mDiskShader.SetInt("_Size", mSqNum);
			mDiskShader.SetVector("_center", Vector3.zero);
			mDiskShader.SetTexture(0, "_output", mProtoBuffer[READ]);
			mDiskShader.Dispatch(0, mThread, mThread, 1);
		}

		mTime = TimerEventListener.GetElapsedSeconds();
		e.parentEpisode.OnEventComplete(e.uid);
	}

	public override bool CanBeDestroyed() {
		return true;
	}

	public override string GetActorName() {
		return "SecondGenStar";
	}

	/// <summary>
	/// Removes the draw from Camera.main and releases both textures and the target buffer before
	/// destroying the object.
	/// </summary>
	public override void DestroyActor() {
		if (m_CommandBuffer != null) {
			Camera.main.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, m_CommandBuffer);
			m_CommandBuffer.Clear();
		}
		m_CommandBuffer = null;
		if (mProtoBuffer[READ] != null) {
			RenderTexture.ReleaseTemporary(mProtoBuffer[READ]);
		}
		if (mProtoBuffer[WRITE] != null) {
			RenderTexture.ReleaseTemporary(mProtoBuffer[WRITE]);
		}
		if (mProtoTarget != null) {
			mProtoTarget.Release();
		}
		if (mOtherFlare != null) {
			Destroy(mOtherFlare);
		}
		Destroy(gameObject);
	}
}
