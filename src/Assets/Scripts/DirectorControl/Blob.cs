/*
 * Drives a glowing blob through a timeline-driven sequence of states (Spawn, Speck, Inflation,
 * Dissolve, Final), where each EventManager handler acts only in its expected state, logs
 * otherwise, and always reports completion to its episode. Awake packs the sphere mesh's vertices
 * into a square grid held in two ping-pong render textures. Update advances that grid each frame
 * with a react compute shader and feeds the newest texture to the blob material. As the radius
 * grows, a spawn compute shader fills successive slices of a larger particle texture handed to the
 * ElementaryParticle renderer, which starts reacting once every slice is filled.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Blob : Actor
{
	/// <summary>
	/// Radius is set to initSize when the speck spawns and eases toward middleSize during Speck;
	/// middleSize is also the lower end of the Inflation size curve.
	/// </summary>
	protected const float initSize = 0.001f;
	protected const float middleSize = 0.004f;
	/// <summary>
	/// Noise values come in triples: Speck lerps from init to mid by its ease ratio, and Inflation
	/// lerps from mid to fin by the power curve.
	/// </summary>
	protected const float initNoisePower = 0.4f;
	protected const float midNoisePower = 0.5f;
	protected const float finNoisePower = 1.0f;
	protected const float initNoiseScale = 0.4f;
	protected const float midNoiseScale = 2f-0.8f;
	protected const float finNoiseScale = 0.4f;
	protected const float blobViewportScale = 2.5f;
	protected const float finParticleScale = 12.0f;
	protected const float quarkScale = 25.0f;
	/// <summary>
	/// Defaults to Spawn, the enum's first value, so SpawnSpeck is the only handler that can act
	/// first.
	/// </summary>
	private Status mState;

	public enum Status
	{
		Spawn,
		Speck,
		Inflation,
		Dissolve,
		Final
	}
	
	/// <summary>
	/// Speck lerps entries 0 to 1 and Inflation lerps 1 to 2, so each color array needs at least
	/// three entries.
	/// </summary>
	public Color[] glowColor;
	public Color[] blobColor;
	public Color[] specColor;
	
	/// <summary>
	/// Seconds for the Inflation ratio to go from 0 to 1; StartAfterInflation also backdates mTime
	/// by this amount.
	/// </summary>
	public float blobExpandPeriod = 3.0f;
	public float blobFadePeriod = 1.2f;
	public float timelineAnimPeriod = 1.0f;
	public float particleFadeInPeriod = 2.0f;
	public float Size = 1.0f;
	public float Radius = 0.06f;
	public float NoisePower = 0.3f;
	public float NoiseScale = 0.3f;
	public float Visibility = 1.0f;
	/// <summary>
	/// Gates the compute and material work in Update; SpawnSpeck and StartAfterInflation set it,
	/// ReleaseElementaryParticle clears it.
	/// </summary>
	public bool update;
	/// <summary>
	/// Set only by switch2CommandBuffer; once true, Inflation pulls the blob onto the camera and
	/// fades its alpha.
	/// </summary>
	public bool coverViewport;
	/// <summary>
	/// The particle texture edge is ParticleMultiply * mSqrtCnt, so it holds ParticleMultiply²
	/// slices of mSqrtCnt² particles each; 3 gives 9 slices.
	/// </summary>
	public int ParticleMultiply = 3;
	/// <summary>
	/// Radius at which the last slice spawns; thresholds are spaced evenly from 0.01 up to this
	/// value.
	/// </summary>
	public float MaxRadius = 0.09f;
	public float VerticalLiftDistance = 0.200f;
	public ComputeShader mReactShader = null;	
	public ComputeShader mSpawnShader = null;	

	protected GameObject mLightningParticle = null;

	protected ElementaryParticle mParticleRender = null;
	protected MLTracker mTracker = null;
	protected ARFeed mARFeed = null;

	/// <summary>
	/// Slot 0 holds the current grid and slot 1 is the write target; swapping after each react
	/// dispatch keeps the newest result in slot 0.
	/// </summary>
	public RenderTexture[] mBlobBuffer = null;	
	public RenderTexture mParticleBuffer = null;	

	/// <summary>
	/// Edge of the square grid, large enough that mSqrtCnt² covers the mesh's vertex count.
	/// </summary>
	protected int mReactKernel = 0;
	protected int mSqrtCnt = 0;
	protected int mSpawnKernel = 0;

	// for easy access
	protected int threadX = 0;
	protected int threadY = 0;
	/// <summary>
	/// Number of particle slices already spawned.
	/// </summary>
	protected int spawnStep = 0;

	/// <summary>
	/// Time of the last state change; each state measures its elapsed time from it.
	/// </summary>
	protected float mTime	= 0.0f;
	protected float mBlobSize = 1.0f;
	protected float mBlobDistance = 0.0f;
	/// <summary>
	/// Multiplied by 0.93 each covering frame, so after 10 frames it is about 0.48.
	/// </summary>
	protected float mAlpha = 1.0f;
	/// <summary>
	/// Accumulated phase of the speck's glow pulse.
	/// </summary>
	protected float mBloomTime = 0.0f;

	protected bool mReact = false;
	protected Mesh mSphereMesh = null;
	protected MeshRenderer mRenderer = null;
	protected Material mRenderMat = null;
	protected Material mGlowMat = null;

	private struct Particle {
		public float type;			
		public float active;		
		public Vector3 velocity;	
		public Vector4 position;	
	}

	/// <summary>
	/// Six floats, matching the 6 * sizeof(float) stride of the ComputeBuffer in initBuffer; field
	/// order sets the uploaded layout.
	/// </summary>
	private struct Star {
		public Vector3 position;
		public Vector3 velocity;	
	}

	/// <summary>
	/// Group counts are ceil(mSqrtCnt / 11) per axis; mSqrtCnt 23 gives 3 x 3 groups.
	/// </summary>
	private const int NUM_THREADS = 11;
	private const int READ = 0;
	private const int WRITE = 1;

	public void setScreenTexture(Texture tex)
    {
		mRenderMat.SetTexture("_CameraTex", tex);
	}

	// This is for setting glow color, blob color and so on. 
	// ratio is for interpolation, and startIndex and startIndex+1 two color will be lerped.
	private void setInflationRatio(float ratio, int startIndex)
    {
		Color blobGlow = Color.Lerp(glowColor[startIndex], glowColor[startIndex + 1], ratio);
		Color blobColor = Color.Lerp(this.blobColor[startIndex], this.blobColor[startIndex + 1], ratio);
		Color blobSpec = Color.Lerp(specColor[startIndex], specColor[startIndex + 1], ratio);

		mRenderMat.SetColor("_glowColor", blobGlow);
		mRenderMat.SetColor("_color", blobColor);
		mRenderMat.SetColor("_specColor", blobSpec);
		mRenderMat.SetFloat("_reflIntensity", ratio);
	}

	/// <summary>
	/// Reparented under the blob while hidden.
	/// </summary>
	private void disableLightningParticle()
    {
		mLightningParticle.transform.parent = transform;
		mLightningParticle.SetActive(false);
	}

	/// <summary>
	/// Moved to the blob's parent while active, so the per-frame jitter written to the blob's own
	/// transform does not carry it; updateAnimation positions it directly.
	/// </summary>
	private void enableLightningParticle()
    {
		mLightningParticle.transform.parent = transform.parent;
		mLightningParticle.SetActive(true);
		mLightningParticle.GetComponent<ParticleSystem>().Play();		
	}

	// 设置computeShader的参数，例如半径，尺寸等等
	private void initComputeShader()
    {
		// Both shaders use a kernel named CSMain and get the same radius, size and grid edge.
		mReactKernel = mReactShader.FindKernel("CSMain");
		mReactShader.SetFloat("_radius", Radius);
		mReactShader.SetFloat("_starSize", Size);
		mReactShader.SetInt("_Size", mSqrtCnt);

		// 2. 此函数只生成一次。由球面粒子扩展到到满屏粒子
		mSpawnKernel = mSpawnShader.FindKernel("CSMain");
		mSpawnShader.SetFloat("_radius", Radius);
		mSpawnShader.SetFloat("_starSize", Size);
		mSpawnShader.SetInt("_Size", mSqrtCnt);

		// update 顶点位置
		mReactShader.SetFloat ("_blobEdge", mSqrtCnt);
		// The spawn shader also gets the wider particle texture edge, while the material's
		// _particleEdge gets the blob grid edge.
		mSpawnShader.SetFloat("_blobEdge", mSqrtCnt);
		mSpawnShader.SetFloat("_particleEdge", ParticleMultiply * mSqrtCnt);
		mRenderMat.SetFloat("_particleEdge", mSqrtCnt);
	}

	// 1. 我们generate blob, 得到粒子具有position and velocity。
	// 2. 然后在这些粒子的位置上继续spawn新的粒子。
	// 3. React particle position & velocity, 这样产生粒子的流动效果。
	private void initBuffer(Star[] data)
    {
		mBlobBuffer = new RenderTexture[2];
		mBlobBuffer[0] = ComputeRenderHelper.createRenderTexture(mSqrtCnt, 2, true);
		mBlobBuffer[1] = ComputeRenderHelper.createRenderTexture(mSqrtCnt, 2, true);
		mParticleBuffer = ComputeRenderHelper.createRenderTexture(ParticleMultiply * mSqrtCnt, 3, true); 
		var buffer = new ComputeBuffer(mSqrtCnt * mSqrtCnt, 6 * sizeof(float));

		buffer.SetData(data);
		var computeInit = Resources.Load<ComputeShader>("AndroidCompute/BlobInit");
		computeInit.SetFloat("_edgeSize", mSqrtCnt);
		computeInit.SetInt ("_Size", mSqrtCnt);
		computeInit.SetBuffer(0, "blobBuffer", buffer);
		computeInit.SetTexture(0, "_texture", mBlobBuffer[0]);
		computeInit.Dispatch(0, threadX, threadY, 1);
		computeInit.SetTexture(0, "_texture", mBlobBuffer[1]);
		computeInit.Dispatch(0, threadX, threadY, 1);
		buffer.Release ();
	}

	// swap for the ping-pang buffers, and it is used by the React			
	private void swapBuffers(RenderTexture[] buffer)
    {
		RenderTexture tmp = buffer [0];
		buffer [0] = buffer [1];
		buffer [1] = tmp;
	}

	private void disableShadow()
    {
    }

	// When the blob disappeared, we need to release buffer, so the compute shader will be no longer reacting to the parameters.
	private void releaseBlobBuffer()
    {		
		if(mBlobBuffer == null)
			return;
		
		if(mBlobBuffer[0] != null){
			RenderTexture.ReleaseTemporary(mBlobBuffer[0]);
			mBlobBuffer[0] = null;
		}		

		if(mBlobBuffer[1] != null){
			RenderTexture.ReleaseTemporary(mBlobBuffer[1]);		
			mBlobBuffer[1] = null;
		}		
	}

	private void OnDestroy() {

		Destroy(mLightningParticle);
		releaseBlobBuffer ();
	}

	public void SetBlobDistance(float val) {
		mBlobDistance = val;
	}
	
	//-------------------- System Events --------------------
	private void OnEnable()
    {
		// Subscriptions pair one to one with OnDisable, so a disabled blob receives no timeline
		// events.
		bindDefaultEvents();
		EventManager.StartListening("SpawnSpeck", SpawnSpeck);
		EventManager.StartListening("InflateSpeck", InflateSpeck);
		EventManager.StartListening("DissolveBlob", DissolveBlob);
		EventManager.StartListening("ReleaseElementaryParticle", ReleaseElementaryParticle);
		EventManager.StartListening("StartAfterInflation", StartAfterInflation);
	}

	private void OnDisable()
    {
		unbindDefaultEvents ();
		EventManager.StopListening("SpawnSpeck", SpawnSpeck);
		EventManager.StopListening("InflateSpeck", InflateSpeck);
		EventManager.StopListening("DissolveBlob", DissolveBlob);
		EventManager.StopListening("ReleaseElementaryParticle", ReleaseElementaryParticle);		
		EventManager.StopListening("StartAfterInflation", StartAfterInflation);
	}

	//-------------------- Actor Events --------------------
	public override void DestroyActor ()
	{
		releaseBlobBuffer();
		Destroy(gameObject);
	}
	
	public override bool CanBeDestroyed()
	{
		return true;
	}

	public override string GetActorName()
	{
		return "Blob";
	}

	/// <summary>
	/// One-shot: the coverViewport guard makes later calls return at once. Callers are Inflation
	/// when the radius passes 78% of the cast distance, DissolveBlob and StartAfterInflation.
	/// </summary>
	private void switch2CommandBuffer(){

		if (coverViewport == true) {
			return;
		}

		coverViewport = true;
		mARFeed.enableHeatEffect ();

		this.transform.Find("Glow").GetComponent<MeshRenderer>().enabled = false;

		mParticleRender.SetInitPosition(this.transform.position);
	}

	//-------------------- Animations --------------------
	private void StartAfterInflation(string parameters, TimeLineEventData e) {

		float newTime = TimerEventListener.GetElapsedSeconds();	
		update = true;
		mTime = newTime - blobExpandPeriod;
		
		switch2CommandBuffer();

		mState = Status.Inflation;
		mBlobSize = blobViewportScale;
		Radius = mBlobSize;
		this.transform.position = Camera.main.transform.position;
		NoiseScale = finNoiseScale;
		NoisePower = finNoisePower;
		setInflationRatio(1.0f, 1);
		disableLightningParticle();
		
		mReactShader.SetFloat ("_starSize", Size);
		mReactShader.SetFloat ("_dt", 1.0f/60);
		mReactShader.SetFloat ("_Frequency", 10.0f);
		mReactShader.SetFloat ("_Lacunarity", 2.0f);
		mReactShader.SetFloat ("_Gain", 0.5f);
		mReactShader.SetFloat ("_Jitter", 1.0f);

		mParticleRender.Init();
		mParticleRender.SetPosition(this.transform.position);
		Vector3 depthShift = Camera.main.transform.forward;
		mParticleRender.SetInitPosition(this.transform.position + 0.5f * depthShift);

		// With ParticleMultiply 3 and MaxRadius 0.09, factor is 9 and restRate is 0.08/9 ≈ 0.0089.
		int factor = ParticleMultiply * ParticleMultiply;
		float restRate = (MaxRadius - 0.01f) / factor;
		spawnStep = 0;
		// Runs for spawnStep 0 through factor, so it ends with spawnStep at factor + 1 and
		// spawnFoundationParticle's spawnStep < count test never passes again.
		while (spawnStep <= factor) {			
			mReactShader.SetFloat("_time", newTime);
			mReactShader.SetTexture(mReactKernel, "particleBufferIn", mBlobBuffer[0]);
			mReactShader.SetTexture(mReactKernel, "particleBufferOut", mBlobBuffer[1]);
			mReactShader.SetFloat("_power", 0.8f);
			mReactShader.SetFloat("_scale", 0.8f);
			// One react step per slice with fixed power and scale 0.8, so each slice seeds from a
			// different blob state.
			mReactShader.Dispatch(mReactKernel, threadX, threadY, 1);
			swapBuffers(mBlobBuffer);				

			mSpawnShader.SetTexture(mSpawnKernel, "blobBuffer", mBlobBuffer[0]);
			mSpawnShader.SetTexture(mSpawnKernel, "particleBuffer", mParticleBuffer);
			// Step 0 with the numbers above gives 1.25 * (0.01 + 0.0089) ≈ 0.0236.
			mSpawnShader.SetFloat("_radius", 1.25f * (0.01f + (spawnStep + 1) * restRate));
			mSpawnShader.SetFloat("_time", newTime);
			mSpawnShader.SetInt("_index", mSqrtCnt * mSqrtCnt * spawnStep);
			mSpawnShader.Dispatch(mSpawnKernel, threadX, threadY, 1);				
			mParticleRender.setBuffer(mParticleBuffer, mSqrtCnt * mSqrtCnt * spawnStep);				
			// Advances shader time by 0.01 * 3 / 9 ≈ 0.0033 s per slice with the default period.
			newTime += 0.01f * blobExpandPeriod / factor;			
			spawnStep++;			
		}

		mParticleRender.prepareWhiteDots();
		SoundController.Instance.playSound ("sfx_white_particle");
		e.parentEpisode.OnEventComplete(e.uid);		
	}

	private void SpawnSpeck(string parameters, TimeLineEventData e) {

		if (mState == Status.Spawn) {
			mRenderer.enabled = true;	
			mARFeed.triggerRippleOnce ();
			update = true;			

			NoiseScale = initNoiseScale;
			NoisePower = initNoisePower;
			Radius = initSize;
			mState = Status.Speck;
			mTime = TimerEventListener.GetElapsedSeconds();	
			enableLightningParticle();
		}else {
			Debug.Log ("SpawnSpeck at wrong status");
		}

		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Resetting mTime makes the Inflation ratio start from 0.
	/// </summary>
	private void InflateSpeck(string parameters, TimeLineEventData e) {		

		if (mState == Status.Speck) {
			mState = Status.Inflation;
			mTime = TimerEventListener.GetElapsedSeconds();	
			disableLightningParticle();
			mParticleRender.SetInitPosition(this.transform.position);
		}else {
			Debug.Log ("InflateSpeck at wrong status");
		}

		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void DissolveBlob(string parameters, TimeLineEventData e) {

		if (mState == Status.Inflation) {	
			// The radius jumps to viewport scale; afterward updateAnimation only keeps spawning
			// slices.
			Radius = blobViewportScale;
			mState = Status.Dissolve;			
			mTime = TimerEventListener.GetElapsedSeconds();	
			disableShadow();

			switch2CommandBuffer();			
		}else {
			Debug.Log ("DissolveBlob at wrong status");		
		}

		e.parentEpisode.OnEventComplete(e.uid);
	}
	
	private void ReleaseElementaryParticle(string parameters, TimeLineEventData e) {

		if (mState == Status.Dissolve) {
			// Final has no branch in updateAnimation, and clearing update stops Update's compute
			// work.
			mRenderer.enabled = false;
			mTime = TimerEventListener.GetElapsedSeconds();
			update = false;
			mState = Status.Final;
			releaseBlobBuffer();
		}else {
			Debug.Log ("ReleaseParticle at wrong status");			
		}

		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void updateAnimation() {

		// 由于Blob是替换手指tip上的光团产生的，所以创建时tip坐标就是blob的中心，因此无须计算“blob位移量”。
		if (mState != Status.Dissolve) {
			Vector3 newPosition = Camera.main.WorldToScreenPoint(this.transform.position);
			mARFeed.setSpeckPosition(newPosition);
		}

		if (mPaused == true)
			return;

		if (mState == Status.Spawn) {			
			// 1. 计算blob的最终位置
			Vector3 castPosition = mTracker.GetPosition ();
			mLightningParticle.transform.position = castPosition;
			// In Spawn the blob follows the tracker with only a small jitter.
			this.transform.position = castPosition + AnimationUtil.noiseJitter (this.transform.position, 50.0f * 0.96f, 0.0002f);

		}else if (mState == Status.Speck) {

			// 1. 判断当前blob是否在进/出画面。
			float elapsedTime = TimerEventListener.GetElapsedSeconds() - mTime;
			// EaseInQuint over 5.25 s, held at 1 afterward.
			float ratio = Easing.easeWithType(EasingType.EaseInQuint, Mathf.Min(1, elapsedTime / 5.25f));
			// 2. 计算blob半径/noise参数/色彩等等的变化规律。
			Radius = Mathf.Lerp(Radius, middleSize, 1 * 0.015f * 0.5f);
			// 1 at initSize, falling toward 0 as Radius nears middleSize; Radius 0.0025 gives 0.5.
			float midRatio = 1.0f - (Radius - initSize) / (middleSize - initSize);

			// 3. 计算blob的最终位置，tracker position lifted upwards
			Vector3 value = mTracker.GetPosition () + ratio * VerticalLiftDistance * Vector3.up;

			setInflationRatio(ratio, 0);
			// noise scale: WAVE FREQUENCY
			NoiseScale = initNoiseScale + (midNoiseScale - initNoiseScale) * ratio;
			NoisePower = initNoisePower + (midNoisePower - initNoisePower) * ratio;

			// Phase speed is 1.2 * 3.14 * (1 + ratio) rad/s, doubling from about 3.8 to 7.5 as
			// ratio goes 0 to 1.
			mBloomTime += (midNoiseScale * (3.14f+3.14f*ratio) * (mPaused ? 0 : Time.deltaTime));
			mGlowMat.SetFloat("_speckPower", 0.2f + 0.8f * Easing.easeWithType(EasingType.EaseInBounce, Mathf.Abs(Mathf.Sin(mBloomTime))));
			mLightningParticle.transform.position = value;

			// 星团要比“光团”大，实现Blob如丸子样的效果
			this.transform.position = value + AnimationUtil.noiseJitter (this.transform.position, 50.0f * midRatio, 0.2f * Radius);

		}else if (mState == Status.Inflation) {
			
			float elapsedTime = TimerEventListener.GetElapsedSeconds() - mTime;
			// Linear over blobExpandPeriod; inflateRatio below cubes it, so the inflate curve
			// starts slowly.
			float ratio = Mathf.Min(1, elapsedTime / blobExpandPeriod);
			float inflateRatio = Mathf.Pow( ratio,3);
			float castDistance = mTracker.GetCastDistance ();
			mBlobSize = 1.0f + AnimationUtil.inflateCurve(inflateRatio) * 1.5f;
			float sizeRatio = AnimationUtil.sizeCurve (ratio);
			float blobSize = middleSize + (mBlobSize - middleSize) * sizeRatio;


			// Closes 0.6% of the gap to the target size per frame.
			Radius = Mathf.Lerp (Radius, blobSize, 0.003f + 0.003f);
			// Glow fades out fully at ratio 1/4.5 ≈ 0.22.
			mGlowMat.SetFloat("_alpha", Mathf.Clamp01(1.0f - 4.5f * ratio));

			if (coverViewport == true) {
				// Factor 0.9 per frame, so the blob settles on the camera within a few frames.
				this.transform.position = Vector3.Lerp (this.transform.position, Camera.main.transform.position,0.01f + 0.89f);
				mAlpha *= 0.93f;
				mRenderMat.SetFloat ("_alpha", mAlpha);
			} else {
				if (ratio > 0.8f) {
					// Past ratio 0.8 the blob drifts toward the camera, with the factor rising to
					// 0.0125 * 0.2 = 0.0025 at ratio 1.
					transform.position = Vector3.Lerp(transform.position, Camera.main.transform.position, 0.025f * 0.5f * Mathf.Max(0.0f, ratio - 0.8f));
				}
				// Once set, coverViewport selects the first branch on later frames.
				if (Radius > 0.78f * castDistance) {
					switch2CommandBuffer();
				}
				mRenderMat.SetFloat("_ratio", ratio*ratio);
			}

			mParticleRender.SetPosition(this.transform.position);
			float scaleRatio = AnimationUtil.scaleCurve(ratio);
			float powerRatio = AnimationUtil.powerCurve(ratio);			
			NoiseScale = midNoiseScale + (finNoiseScale - midNoiseScale) * powerRatio;
			NoisePower = midNoisePower + (finNoisePower - midNoisePower) * powerRatio;

			setInflationRatio(scaleRatio, 1);
			spawnFoundationParticle();
		}else if (mState == Status.Dissolve) {	
			spawnFoundationParticle();
		}
	}

	/// <summary>
	/// Order matters: mSqrtCnt is computed before the thread counts, and both before
	/// initComputeShader and initBuffer.
	/// </summary>
	private void Awake() {
		mParticleRender = ActorPool.FindActor<ElementaryParticle> () as ElementaryParticle;
		mTracker = ActorPool.FindActor<MLTracker> () as MLTracker;
		mARFeed = ActorPool.FindActor<ARFeed> () as ARFeed;

		transform.Find("ShadowPlane").gameObject.SetActive(false);
		transform.Find("ShadowCaster").gameObject.SetActive(false);

		mLightningParticle = GetComponentInChildren<ParticleSystem> (true).gameObject;
		
		var filter = GetComponent<MeshFilter> ();
		mSphereMesh = filter.mesh;
		
		mRenderer = GetComponent<MeshRenderer>();

		mSpawnShader = Resources.Load<ComputeShader>("AndroidCompute/blobMeshSpawn");
		mReactShader = Resources.Load<ComputeShader>("AndroidCompute/blobMeshUpdate");		
		mRenderMat = Resources.Load<Material>("MaterialAndroid/BlobDecayAndroid");

		mRenderer.material = mRenderMat;
		// This is the shared material, so its settings reach every renderer using it.
		mGlowMat = transform.Find ("Glow").GetComponent<MeshRenderer> ().sharedMaterial;
		mGlowMat.SetFloat("_alpha", 1);
		transform.Find ("Glow").GetComponent<MeshRenderer> ().enabled = false;
		
		mRenderer.enabled = false;
		spawnStep = 0;
		
		mRenderMat.SetFloat("_alpha", 1.0f);
		mRenderMat.SetFloat("_ratio", 0.0f);
		
		int count = mSphereMesh.vertexCount;
		// Count 2048 gives ceil(45.25) = 46, and 46² = 2116 covers it. Count 515 gives
		// ClosestPowerOfTwo 512 and (int)22.6 = 22; the loop raises that to 23 because 484 < 515.
		if(Mathf.IsPowerOfTwo(count)){
			mSqrtCnt = Mathf.CeilToInt(Mathf.Sqrt (count));
		}else{
			mSqrtCnt = (int)Mathf.Sqrt (Mathf.ClosestPowerOfTwo (count));
			while(mSqrtCnt * mSqrtCnt < count){
				mSqrtCnt++;
			}
		}

		// 1. 顶点坐标并行化计算：the Count of Stars is mSqrtCnt * mSqrtCnt, that is a MatrixNN		
		threadX = Mathf.CeilToInt (mSqrtCnt / (float)NUM_THREADS);
		threadY = Mathf.CeilToInt (mSqrtCnt / (float)NUM_THREADS);
		
		// for vertex Array, we define (x = index of vertex, y = 2.0*(index%size)/(2.0*size - 1.0), 
		// z = floor(index/size)/(size - 1.0), w = index of vertex).
		var verticesList = mSphereMesh.vertices;

		// for vertex color array, equals attribute of the orignial mesh vertices/normals etc.
		Vector4[] vertexColorArray = new Vector4[count];
		for(int i = 0; i < count; i++){
			// With mSqrtCnt 23 and i = 30: y = 14/45 ≈ 0.311 and z = floor(30/23)/22 ≈ 0.045,
			// while x and w both hold the index.
			vertexColorArray [i] = new Vector4 (i, 2.0f * (i % mSqrtCnt) / (2 * mSqrtCnt - 1), 
		                                    Mathf.Floor(i * 1.0f/ mSqrtCnt) / (mSqrtCnt - 1.0f), i*1.0f);
		}
		
		mSphereMesh.tangents = vertexColorArray;
		// Vertices were read into verticesList before this, since UploadMeshData(true) makes the
		// mesh data non-readable from script.
		mSphereMesh.UploadMeshData(true);

		// 2. collect the stars(vertices) from localDatas, and set into dataList/Buffer
		Star[] dataList = new Star[mSqrtCnt * mSqrtCnt];
		for (int i = 0; i < count; i++) {
			Star item = new Star();
			item.position = verticesList [i];
			// The tiny upward offset gives a vertex at the origin a non-zero direction;
			// Vector3.normalized returns zero for a zero vector.
			item.velocity = (verticesList [i] + new Vector3 (0, 0.000001f, 0)).normalized;
			dataList[i] = item;
		}

		// Grid cells beyond the vertex count are padded with up vectors.
		for (int i = count; i < mSqrtCnt * mSqrtCnt; i++) {
			Star item = new Star();
			item.position = Vector3.up;
			item.velocity = Vector3.up;
			dataList[i] = item;
		}
		
		// 3. 初始化computerShader参数和BlobBuffer（输入&输出）
		initComputeShader();
		initBuffer(dataList);

		// 4. 为Material copy color
		mRenderMat.SetColor("_glowColor", glowColor[0]);
		mRenderMat.SetColor("_color", blobColor[0]);
		mRenderMat.SetColor("_specColor", specColor[0]);
		mRenderMat.SetFloat("_reflIntensity", 0);
	}

	// blobMesh Shader	
	private void reactBlobSphere() {

		if (mPaused == true)
			return;
		
		mReactShader.SetTexture(mReactKernel, "particleBufferIn", mBlobBuffer[0]);
		mReactShader.SetTexture(mReactKernel, "particleBufferOut", mBlobBuffer[1]);
		mReactShader.SetFloat ("_starSize", Size);
		mReactShader.SetFloat ("_dt", 1.0f/60);
		mReactShader.SetFloat ("_time", TimerEventListener.GetElapsedSeconds());
		mReactShader.SetFloat ("_Frequency", 10.0f);
		mReactShader.SetFloat ("_Lacunarity", 2.0f);
		mReactShader.SetFloat ("_Gain", 0.5f);
		mReactShader.SetFloat ("_Jitter", 1.0f);
		mReactShader.SetFloat("_power", NoisePower);
		mReactShader.SetFloat("_scale", NoiseScale);
		mReactShader.Dispatch(mReactKernel, threadX, threadY, 1);

		swapBuffers(mBlobBuffer);	

	}		
	
	/// <summary>
	/// Spawns at most one slice per call, once Radius exceeds 0.01 + k * restRadius for slice k;
	/// with the defaults the thresholds run 0.0189, 0.0278, ... up to 0.09.
	/// </summary>
	private void spawnFoundationParticle() {
		bool change = false;

		int count = ParticleMultiply * ParticleMultiply;
		float restRadius = (MaxRadius - 0.01f) / count;
		if (spawnStep < count && Radius > 0.01f + (spawnStep+1) * restRadius ) {
			spawnStep++;
			change = true;
		}

		if (change) {
			mSpawnShader.SetTexture(mSpawnKernel, "blobBuffer", mBlobBuffer[0]);
			mSpawnShader.SetTexture(mSpawnKernel, "particleBuffer", mParticleBuffer);
			mSpawnShader.SetFloat("_radius", Radius);
			mSpawnShader.SetFloat("_time", TimerEventListener.GetElapsedSeconds());
			// _index is where the new slice starts, while setBuffer below gets the count of
			// particles filled so far.
			mSpawnShader.SetInt("_index", mSqrtCnt*mSqrtCnt*(spawnStep-1));
			mSpawnShader.Dispatch(mSpawnKernel, threadX, threadY, 1);				
			
			mParticleRender.setBuffer(mParticleBuffer, mSqrtCnt * mSqrtCnt * spawnStep);				
			
			// Only the last slice triggers the sound and startReacting.
			if(spawnStep == count){					
				SoundController.Instance.playSound ("sfx_white_particle");
				mParticleRender.startReacting ();
			}
		}
	}		

	private void Update() {
			// Animation runs even while update is false; only the compute and material uploads
			// below are gated.
			updateAnimation();

		if (update == false || mBlobBuffer == null)
			return;

		reactBlobSphere();
		mRenderMat.SetTexture("particleTexture", mBlobBuffer[0]);
		mRenderMat.SetFloat("_starSize", Size);
		mRenderMat.SetFloat("_radius", Radius);
		mRenderMat.SetFloat("_noisePower", NoisePower);

		mGlowMat.SetTexture("_MainTex", mARFeed.getScreenTexture());
		// The glow's time runs at 0.2 times elapsed seconds.
		mGlowMat.SetFloat ("_time", 0.1f * 2 * TimerEventListener.GetElapsedSeconds());
	}
}
