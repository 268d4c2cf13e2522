/*
 * Renders a full-screen background for the attached camera by blitting one shader pass per frame
 * into a half-resolution render texture, which a command buffer copies to the camera target before
 * opaque geometry. The public enable, disable and set methods only change requested effects,
 * targets and flags, then call fixModeSelection to turn the requested effect and background mode
 * into the effect and mode actually drawn. Update eases the current values toward those targets
 * and runs the timed fade-out, ripple, blend and skybox curves. In ARBackground mode it also feeds
 * the camera image and its UV corners from Frame.CameraImage to the clear material. OnPreRender
 * pushes the shared state into both materials and draws with the clear material in ARBackground
 * mode or the space material otherwise, but only once mStartRender has been set by
 * TurnOnCameraFeed or a prepareChapter method.
 */
using UnityEngine;
using UnityEngine.Rendering;
using DG.Tweening;

namespace GoogleARCore
{
	//this class is completely DIY, needs a camera where it is attached.
	//suggestion is that the shader switches between regular, greyscale and blackscale, or some blurred versions of it,
	//the method exposed are all for initiate interaction.
	[RequireComponent(typeof(Camera))]
	public class ARCoreBackgroundRenderer : MonoBehaviour
	{
		/// <summary>
		/// Each member's integer value is used as the shader pass index in OnPreRender and
		/// processFlow, so reordering or inserting members changes which pass runs.
		/// </summary>
		public enum Effect
		{
			Background,
			Fadeout,
			HeatShimmer,
			Fog,
			Blob,
			Speck,
			Ripple,
			Blackwhite,
			RippleBlackWhite,
			Star,
			CMB,
			StarFade,
			CMBMix,
			BackgroundMix,
			Direct,
			StarMix,
			ChapterBlend,
		}


		/// <summary>
		/// m_EffectType is the requested effect, while m_ActualEffect is the pass drawn after
		/// fixModeSelection maps it, for example CMB to CMBMix in Mix mode.
		/// </summary>
		public Effect m_EffectType = Effect.Background;
		public Mode m_ActualMode = Mode.ARBackground;
		public Effect m_ActualEffect = Effect.Background;

		/// <summary>
		/// Seconds that disableEffect copies into EffectFadeoutTime; Ripple uses 0.15 of the
		/// regular time, which is 1.2 s with the default of 8.
		/// </summary>
		public float regularFadeOutTime = 8f;//regular handling
		public float blobFadeOutTime = 25f;
		
		/// <summary>
		/// Divisor of the elapsed time in Update's timed fade-out, so it is the fade length in
		/// seconds.
		/// </summary>
		protected float EffectFadeoutTime = 8f;
		/// <summary>
		/// Requested mode; Mix lets fixModeSelection pick ARBackground or Space for each effect.
		/// </summary>
		public Mode m_BackgroundMode = Mode.Mix;
		
		public Material m_ClearMaterial;
		public Material m_SpaceMaterial;
		
		/// <summary>
		/// Sent to both materials as _effectScalar in the 0 to 1 range; it is eased toward 1 at
		/// mEffectFade per frame unless a timed fade-out is running.
		/// </summary>
		private float effectScalar = 1f;//for fade out purpose
		
		private float mTime = 0f;
		
		private float effectTime = 0f;
		
		/// <summary>
		/// Per-frame lerp factor that moves _zoneCurrent toward _zoneTarget; setLerpRatio switches
		/// it between 0.2 and 0.05.
		/// </summary>
		private float mLerpRatio = 0.2f;//fast whenever switching
		/// <summary>
		/// Per-frame lerp factor that moves _darkShade toward _darkTarget; a value of 0 freezes the
		/// shade where it is.
		/// </summary>
		private float shadeLerpRatio = 0.08f;//little slow for color blend
		
		/// <summary>
		/// Start intensity, target and start time of the 1.5 second skybox ease, which Update runs
		/// only while the actual mode is Space.
		/// </summary>
		private float mSkyboxIntensity = 0f;
		private float mSkyboxTarget = 0f;
		private float mSkyboxTime = 0f;
		
		/// <summary>
		/// Eased toward its target at normalFade and written as _colPower to both materials on
		/// every unpaused frame.
		/// </summary>
		private float mARBackgroundRatio = 0f;
		private float mARBackgroundTarget = 0f;

		/// <summary>
		/// Keeps the dark alpha across a background mode change in SetBackgroundMode.
		/// </summary>
		private float mArFadeRatio = 0.8f;
		private float mEffectFade = 0.05f;

		/// <summary>
		/// Ripple overlay start and length, measured with TimerEventListener.GetElapsedSeconds.
		/// </summary>
		private float mRippleTime = 0f;
		private float mRippleDuration = 0f;
		
		/// <summary>
		/// Drives _heatScalar in updateFogCameraFade; a negative target switches that update off.
		/// </summary>
		private float mFlowRatio = 0f;
		private float mFlowTarget = 0f;

		/// <summary>
		/// A positive mBlendStartTime means a blend ramp is running, while -1 or -2 means none is;
		/// mBlendBase is the offset added to _blendScalar.
		/// </summary>
		private float mBlendTarget = 0f;
		private float mBlendStartTime = -2f;
		private float mBlendBase = 0f;
		
		/// <summary>
		/// Holds the screen centre in x and y, computed from the Screen size when the component is
		/// created.
		/// </summary>
		private readonly Vector4 defaultScrBound  = new Vector4 (Screen.width / 2, Screen.height / 2, 65535f, 0f);
		/// <summary>
		/// Default dark shade; its alpha of 0.8 is also the level from which the skybox fade lowers
		/// _darkTarget.w.
		/// </summary>
		public Vector4 defaultBackCol = new Vector4 (0.1f, 0.1f, 0.1f, 0.8f);
		
		/// <summary>
		/// Per-frame lerp factors and fade steps shared by the enable methods, plus the blend
		/// amount and its length in seconds.
		/// </summary>
		private readonly float defaultLerpRatio = 0.1f;
		private readonly float blobLerpRatio = 0.03f;
		private readonly float normalFade = 0.05f;
		private readonly float slowFade = 0.003f;
		private readonly float BlendRatio = 0.2f;
		private readonly float BlendDuration = 2f;
		
		private Camera m_Camera;
		private CommandBuffer m_CommandBuffer;

		private bool mUseFadeoutMat = true;
		/// <summary>
		/// Set by disableEffect and triggerRippleOnce while a timed fade-out runs; mShouldReset
		/// chooses whether it ends on Background or on Blackwhite.
		/// </summary>
		private bool mFadeoutEffect;
		private bool mShouldReset = true;
		private bool mPaused;
		/// <summary>
		/// Becomes true once the first camera texture arrives, so later frames without a texture
		/// still render using the last one set.
		/// </summary>
		private bool mTexFetched;

		/// <summary>
		/// In Mix mode, makes the Background effect draw as BackgroundMix over the camera feed
		/// rather than in Space.
		/// </summary>
		private bool mForceMixBackground = false;
		private bool mStartRender = false;
		private bool mRippleEffect = false;
		private bool mOpticalFlow = false;

		private OpticalFlow.OpticalFlow mFlow = null;

		/// <summary>
		/// Zone xyz comes from setZoneTarget and w from setColorShift; shade rgb is a colour and w
		/// is its intensity.
		/// </summary>
		private Vector4 _zoneTarget, _zoneCurrent;
		private Vector4 _darkShade, _darkTarget;
		private RenderTexture _renderTarget;
		private RenderTexture _flowTarget;

		/// <summary>
		/// A negative x means no speck position has been seen yet, so the first call takes the
		/// position directly.
		/// </summary>
		private Vector2 mLastPos = -Vector2.one;

		/// <summary>
		/// Returns null until OnEnable has created the render target.
		/// </summary>
		public Texture getScreenTexture(){
			return _renderTarget;
		}

		/// <summary>
		/// Does nothing when the value is unchanged. Enabling adds an OpticalFlow component, ramps
		/// _heatScalar from 0 to 1 through updateFogCameraFade and allocates a half-size flow
		/// texture; disabling sets the ramp target to 0 and frees both.
		/// </summary>
		public void SetOpticalFlowEnabled(bool val){
			if (mOpticalFlow != val) {
				mOpticalFlow = val;
				if (val) {
					mFlow = gameObject.AddComponent<OpticalFlow.OpticalFlow> ();
					mFlowRatio = 0f;
					mFlowTarget = 1f;

					// Must run after mOpticalFlow is set, because in Mix mode Fog uses
					// ARBackground only while optical flow is on.
					fixModeSelection ();

					_flowTarget = new RenderTexture (Screen.width / 2, Screen.height / 2, 0);
					_flowTarget.Create ();
				} else {
					mFlowTarget = 0f;

					if ( _flowTarget != null ) {
						_flowTarget.Release ();
						_flowTarget = null;
					}

					if (mFlow != null) {
						DestroyImmediate (mFlow);
						mFlow = null;
					}
				}
			}
		}

		/// <summary>
		/// Called from every Update: it draws the Direct pass of the clear material into
		/// _flowTarget and hands that texture to the flow calculation.
		/// </summary>
		private void processFlow(){
			if (!mOpticalFlow)
				return;

			Graphics.Blit(null, _flowTarget, m_ClearMaterial, (int) Effect.Direct);
			mFlow.Calculate (_flowTarget);

		}

		public Texture getFlowTexture(){
			if ( !mOpticalFlow )
				return null;

			return mFlow.Flow;
		}
		
		/// <summary>
		/// Only Fog or Background start the overlay. Update then drives _speckPower as sin(pi ×
		/// progress), so with a time of 2 it peaks at 1 after 1 s and returns to 0 at 2 s. Any
		/// other effect cancels the overlay and zeroes _speckPower at once.
		/// </summary>
		public void triggerRippleOverlay(float time){
			if (m_EffectType == Effect.Fog || m_EffectType == Effect.Background) {
				mRippleEffect = true;
				mRippleTime = TimerEventListener.GetElapsedSeconds ();
				mRippleDuration = time;
			} else {
				mRippleEffect = false;
				mRippleTime = 0f;
				mRippleDuration = 0f;
				m_SpaceMaterial.SetFloat ("_speckPower", 0f);
				m_ClearMaterial.SetFloat ("_speckPower", 0f);
			}
		}
		
		/// <summary>
		/// Restarts the camera colour ratio from 0 so _colPower fades in again after the remapping.
		/// </summary>
		public void setForceMixBackground(bool val){
			mForceMixBackground = val;
			mARBackgroundRatio = 0f;
			mARBackgroundTarget = 0f;
			
			fixModeSelection ();
		}

		/// <summary>
		/// If the requested mode is already ARBackground the colour ratio starts at 1 with no fade;
		/// otherwise it ramps from 0 to 1. The effect restarts from 0 and returns at the slow 0.003
		/// step.
		/// </summary>
		public void setForceARBackground(){
			setForceMixBackground (true);
			if ( m_BackgroundMode != Mode.ARBackground ){
				mARBackgroundRatio = 0f;
				mARBackgroundTarget = 1f;
			}else{
				mARBackgroundRatio = 1f;
				mARBackgroundTarget = 1f;
			}
			effectScalar = 0f;
			mEffectFade = slowFade;
			
			_darkTarget = new Vector4(0.1f,0.1f,0.1f,0f);
		}
		
		/// <summary>
		/// Same mapping as fixModeSelection, except that it never resets effectScalar;
		/// SetBackgroundMode uses it so that a mode change does not restart the effect fade.
		/// </summary>
		private void handleModeSwitch(){
			Effect prev = m_ActualEffect;
			m_ActualEffect = m_EffectType;
			if (m_BackgroundMode == Mode.Mix ){
				if ( m_EffectType == Effect.CMB ) {
					m_ActualEffect = Effect.CMBMix;
					m_ActualMode = Mode.ARBackground;
				}else if ( m_EffectType == Effect.Background ){
					
					if (mForceMixBackground){
						m_ActualEffect = Effect.BackgroundMix;
						m_ActualMode = Mode.ARBackground;
					}else{
						m_ActualMode = Mode.Space;
					}
					
				} else if ( m_EffectType == Effect.Star ) {
					if ( prev == Effect.CMBMix ){
						m_ActualMode = Mode.ARBackground;
					}else{
						m_ActualMode = Mode.Space;
					}
				} else if ( m_EffectType == Effect.Fog ) {
					if ( mOpticalFlow ){
						m_ActualMode = Mode.ARBackground;
					}else{
						m_ActualMode = Mode.Space;
					}
					
				}else{
					m_ActualMode = Mode.Space;
				}
			}else{
				m_ActualMode = m_BackgroundMode;
			}
			
			if ( m_EffectType == Effect.Blackwhite || m_EffectType == Effect.RippleBlackWhite ){
				m_ActualMode = Mode.ARBackground;
			}
			
			if ( m_BackgroundMode == Mode.ARBackground && m_EffectType == Effect.Fog ) {
				mBlendBase = BlendRatio;
			} else {
				mBlendBase = 0f;
			}
		}

		/// <summary>
		/// In Mix mode, CMB becomes CMBMix on the camera feed, and Background becomes BackgroundMix
		/// on it when forced. Star stays on the feed only after CMBMix, Fog only with optical flow,
		/// and every other effect goes to Space. Other modes are used as they are, Blackwhite
		/// variants always use the feed, and Fog in ARBackground mode keeps a base blend of
		/// BlendRatio.
		/// </summary>
		private void fixModeSelection(){

			// The previous actual effect is read before it is overwritten, because Star and
			// BackgroundMix depend on it.
			Effect prev = m_ActualEffect;
			m_ActualEffect = m_EffectType;
			if (m_BackgroundMode == Mode.Mix ){
				if ( m_EffectType == Effect.CMB ) {
					// Entering CMBMix, or newly entering BackgroundMix, restarts effectScalar at 0
					// so the mix fades in.
					effectScalar = 0f;
					m_ActualEffect = Effect.CMBMix;
					m_ActualMode = Mode.ARBackground;
				}else if ( m_EffectType == Effect.Background ){
	
					if (mForceMixBackground){
						if (prev != Effect.BackgroundMix ){
							effectScalar = 0f;
						}
						
						m_ActualEffect = Effect.BackgroundMix;
						m_ActualMode = Mode.ARBackground;
					}else{
						m_ActualMode = Mode.Space;
					}
					
				} else if ( m_EffectType == Effect.Star ) {
					if ( prev == Effect.CMBMix ){
						m_ActualMode = Mode.ARBackground;
					}else{
						m_ActualMode = Mode.Space;
					}
				} else if ( m_EffectType == Effect.Fog ) {
					if ( mOpticalFlow ){
						m_ActualMode = Mode.ARBackground;
					}else{
						m_ActualMode = Mode.Space;
					}
					
				}else{
					m_ActualMode = Mode.Space;
				}
			}else{
				m_ActualMode = m_BackgroundMode;
			}
			
			if ( m_EffectType == Effect.Blackwhite || m_EffectType == Effect.RippleBlackWhite ){
				m_ActualMode = Mode.ARBackground;
			}
			
			if ( m_BackgroundMode == Mode.ARBackground && m_EffectType == Effect.Fog ) {
				mBlendBase = BlendRatio;
			} else {
				mBlendBase = 0f;
			}
	
		}

		
		/// <summary>
		/// The colour ratio is always reset. When the mode changes and the result draws on the
		/// camera feed, the current dark alpha target is saved; when it draws in Space, the saved
		/// alpha is restored at once to both shade and target.
		/// </summary>
		public void SetBackgroundMode(Mode mode)
		{
			mARBackgroundRatio = 0f;
			mARBackgroundTarget = 0f;
			bool changed = m_BackgroundMode != mode;
			m_BackgroundMode = mode;
			
			handleModeSwitch ();
			
			if ( changed ){
				//fade to black if it's not GO transite, ready to switch
				if ( m_ActualMode == Mode.ARBackground ){
					mArFadeRatio = _darkTarget.w;
				}else{
					//reset to previous state before switching
					_darkShade.w = mArFadeRatio;
					_darkTarget.w = mArFadeRatio;
				}
			}
			
		}

		/// <summary>
		/// Reports the resolved mode, so in Mix mode the answer depends on the current effect.
		/// </summary>
		public bool IsARBackground(){
			return (m_ActualMode == Mode.ARBackground);
		}

		/// <summary>
		/// Without a clear material it returns before creating anything, so no command buffer is
		/// attached. The render target is created only once and cleared to a fixed colour; the
		/// command buffer is reused and cleared so re-enabling never stacks a second blit.
		/// </summary>
		public void OnEnable(){
			
			if (m_ClearMaterial == null)
			{
				Debug.LogError("ArCameraBackground:: No material assigned.");
				return;
			}
			
			m_ClearMaterial.SetFloat ("_blendScalar", 0f);
			m_SpaceMaterial.SetFloat ("_starScalar", 0f);
			m_SpaceMaterial.SetFloat ("_crossFade", 0f);
			
			//background render texture
			if (_renderTarget == null) {
				_renderTarget = new RenderTexture (Screen.width / 2, Screen.height / 2, 0);
				_renderTarget.wrapMode = TextureWrapMode.Repeat;
				
				// The previously active render texture is restored so GL.Clear affects only the
				// new target.
				RenderTexture active=RenderTexture.active;
				RenderTexture.active=_renderTarget;
				
				GL.Clear (true, true, new Color (0f, 0.043137256f, 0.101960786f));
				RenderTexture.active = active;
			}
			
			//command buffer
			m_Camera = GetComponent<Camera>();
			
			if (m_CommandBuffer == null)
				m_CommandBuffer = new CommandBuffer();
			else
				m_CommandBuffer.Clear();
			
			m_CommandBuffer.name = "ARBackgroundBuffer";
			m_CommandBuffer.Blit(_renderTarget, BuiltinRenderTextureType.CurrentActive);
			
			// BeforeForwardOpaque draws the background ahead of opaque scene geometry on the
			// forward rendering path.
			m_Camera.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, m_CommandBuffer);
			
			_zoneCurrent = defaultScrBound;
			_zoneTarget = defaultScrBound;
			
			_darkShade = new Vector4 (0.1f, 0.1f, 0.1f, 0f);
			_darkTarget = new Vector4 (0.1f, 0.1f, 0.1f, 0f);

			setColorPower (1f);

			fixModeSelection ();
			
			Debug.Log ("ar command buffer added");
		}
		
		/// <summary>
		/// Returns the eased current shade, not the target.
		/// </summary>
		public Color getDarkShade(){
			return new Color(_darkShade.x, _darkShade.y, _darkShade.z, _darkShade.w);
		}
		
		public void setLerpRatio(bool fast)
		{
			if (fast)
				mLerpRatio = 0.2f;
			else
				mLerpRatio = 0.05f;
		}

		/// <summary>
		/// Sets only the alpha target, which Update then eases in at shadeLerpRatio.
		/// </summary>
		public void setBackgroundColorIntensity(float val){
			_darkTarget.w = val;
		}
		
		public void setSpaceMapRatio(float ratio){
			m_SpaceMaterial.SetFloat ("_crossFade", ratio);
		}
		
		/// <summary>
		/// Leaves w alone, because w holds the colour shift.
		/// </summary>
		public void setZoneTarget(Vector3 target){
			_zoneTarget.x = target.x;
			_zoneTarget.y = target.y;
			_zoneTarget.z = target.z;
		}
		
		/// <summary>
		/// Update writes _colPower and OnPreRender writes _effectScalar every frame, so these
		/// values are replaced on the next frame.
		/// </summary>
		public void setColorPower(float val){
			m_ClearMaterial.SetFloat ("_colPower", val);
			m_SpaceMaterial.SetFloat ("_effectScalar", val);
		}
		
		public void setColorShift(float val){
			//the shift is usually 0.6 ~ -0.1
			_zoneTarget.w = val;
		}

		/// <summary>
		/// Alpha is forced to 0; once rendering has started, OnPreRender replaces _darkCol with
		/// _darkShade each frame.
		/// </summary>
		public void setDarkColor(Vector3 color){
			Vector4 col = new Vector4(color.x, color.y, color.z, 0f);
			m_ClearMaterial.SetVector ("_darkCol", col);
			m_SpaceMaterial.SetVector ("_darkCol", col);
				
		}

		//for blob colouring
		public void setDarkShade(Vector4 color){
			_darkTarget = color;
			shadeLerpRatio = blobLerpRatio;
		}

		/// <summary>
		/// A lerp ratio of 0 holds the shade at this colour until a later call, such as
		/// restoreDarkShadeAutoLerp, restores easing.
		/// </summary>
		public void setDarkShadeImmediately(Vector4 color){
			_darkShade = color;
			shadeLerpRatio = 0f;
		}
		
		public void restoreDarkShadeAutoLerp(){
			shadeLerpRatio = blobLerpRatio;
		}
		
		public void fadeToDarkBackground(){
			_darkTarget = new Vector4(0f, 0f, 0f ,1f);
		}
		
		
		/// <summary>
		/// Snaps both shade and target to the default so there is no eased transition.
		/// </summary>
		public void setToDarkBackground(){
			_darkShade = defaultBackCol;
			_darkTarget = defaultBackCol;
			mUseFadeoutMat = false;
			m_EffectType = Effect.Background;
			fixModeSelection();
		}

		/// <summary>
		/// On the camera feed it switches the actual effect straight to StarMix without remapping,
		/// fading in from 0; the next fixModeSelection call replaces StarMix. In Space it only
		/// raises the skybox target.
		/// </summary>
		public void fadeToCompleteWhite(string hexcode){
			shadeLerpRatio = 0.02f;
			mEffectFade = normalFade;
			if ( m_ActualMode == Mode.ARBackground ) {
				m_ActualEffect = Effect.StarMix;
				effectScalar = 0f;
			}else{
				mSkyboxTarget = 1f;
			}
			
		}

		/// <summary>
		/// Starts the 1.5 second skybox ease from now; the ease advances only while the actual mode
		/// is Space.
		/// </summary>
		public void fadeInSkybox(){
			mSkyboxTime = Time.time;
			mSkyboxTarget = 1f;
			m_SpaceMaterial.SetFloat ("_crossFade", 0f);
		}
		
		/// <summary>
		/// Intensity and target are both 1, so Update sees no difference and runs no ease; the
		/// skybox appears at once.
		/// </summary>
		public void enableSkybox(float ratio){
			mSkyboxIntensity = 1f;
			mSkyboxTarget = 1f;
			
			//to be sure
			_darkShade.w = 0f;
			_darkTarget.w = 0f;
			m_SpaceMaterial.SetFloat ("_starScalar", 1f);
			m_SpaceMaterial.SetFloat ("_crossFade", ratio);
		}

		public void disableSkybox(){
			mSkyboxIntensity = 0f;
			mSkyboxTarget = 0f;
			_darkTarget = defaultBackCol;
			_darkShade = defaultBackCol;
			m_SpaceMaterial.SetFloat ("_starScalar", 0f);
		}
		
		//this method will turn the background to b&w, and no effect on the change when you change position
		public void setToBlackWhite(){
			
			_zoneCurrent = defaultScrBound;
			_zoneTarget = defaultScrBound;
			
			_darkShade = new Vector4 (0.1f, 0.1f, 0.1f, 0f);
			_darkTarget = new Vector4 (0.1f, 0.1f, 0.1f, 0f);
			
			setColorPower (1f);
			
			m_EffectType = Effect.Blackwhite;
			fixModeSelection ();
			
		}

		//this method reset the background to regular AR, no fading ~
		public void enableBackgroundMaterial(){
			mUseFadeoutMat = false;
			m_EffectType = Effect.Background;
			fixModeSelection();
		}

		/// <summary>
		/// Chooses the shade speed and fade length for each effect, turns Star into StarFade, then
		/// starts the timed fade-out. For example, Blob fades over 25 s before Update resets the
		/// effect to Background.
		/// </summary>
		public void disableEffect(){

			if (m_EffectType == Effect.HeatShimmer) {
				_darkTarget = defaultBackCol;
				shadeLerpRatio = defaultLerpRatio;
				EffectFadeoutTime = regularFadeOutTime;
			} else if (m_EffectType == Effect.Blob) {
				_darkTarget = defaultBackCol;
				shadeLerpRatio = blobLerpRatio;
				EffectFadeoutTime = blobFadeOutTime;
			} else if (m_EffectType == Effect.Star) {
				m_EffectType = Effect.StarFade;
				shadeLerpRatio = blobLerpRatio;
				EffectFadeoutTime = regularFadeOutTime;
			} else if (m_EffectType == Effect.Ripple) {
				shadeLerpRatio = blobLerpRatio;
				EffectFadeoutTime = regularFadeOutTime * 0.15f;
			} else {
				shadeLerpRatio = blobLerpRatio;
				EffectFadeoutTime = regularFadeOutTime;
			}
			
			fixModeSelection();
			
			mFadeoutEffect = true;
			mShouldReset = true;
			effectTime = Time.time;
		}

		/// <summary>
		/// Starts Fog from 0 and fades it in at 0.05 per frame; enableFogEffectNow starts it at
		/// full strength.
		/// </summary>
		public void enableFogEffect(){
			effectScalar = 0f;
			mEffectFade = normalFade;
			m_EffectType = Effect.Fog;
			fixModeSelection();
		}

		public void enableFogEffectNow(){
			effectScalar = 1f;
			mEffectFade = normalFade;
			m_EffectType = Effect.Fog;
			fixModeSelection();
		}

		public void setSpeckRange(float val){
			m_ClearMaterial.SetFloat ("_speckPower", val);
			m_SpaceMaterial.SetFloat ("_speckPower", val);
		}

		/// <summary>
		/// A lerp factor of 0.95 means the stored position is mostly the new one. It is then
		/// divided by the screen size, so (540, 960) on a 1080×1920 screen gives (0.5, 0.5).
		/// </summary>
		public void setSpeckPosition(Vector2 pos){

			if ( mLastPos.x < 0f )
				mLastPos = pos;
			else
				mLastPos = Vector2.Lerp(mLastPos, pos, 0.95f);

			Vector2 refpos = mLastPos * new Vector2 (1f / Screen.width, 1f / Screen.height);

			m_ClearMaterial.SetVector ("_speckPos", refpos);
			m_SpaceMaterial.SetVector ("_speckPos", refpos);
		}

		/// <summary>
		/// Skips fixModeSelection. In Space mode only the requested effect changes; a blend ramp
		/// that ends at 0 later turns ChapterBlend back into Background.
		/// </summary>
		public void enableSpaceEffect(){
			m_EffectType = Effect.ChapterBlend;
			if ( m_BackgroundMode == Mode.ARBackground || m_BackgroundMode == Mode.Mix ) {
				m_ActualEffect = Effect.ChapterBlend;
				m_ActualMode = Mode.ARBackground;
			}
		}

		public void enableSpeckEffect(){
			effectScalar = 1f;
			mEffectFade = normalFade;
			m_EffectType = Effect.Speck;
			fixModeSelection();
		}

		public void enableRippleEffect(){
			effectScalar = 0f;
			mEffectFade = normalFade;
			m_EffectType = Effect.Ripple;
			fixModeSelection();
		}

		/// <summary>
		/// Returns early while Star or StarFade is requested, so repeated calls do not restart the
		/// fade-in, which runs at 0.009 per frame.
		/// </summary>
		public void enableStarEffect(){
			if (m_EffectType == Effect.Star || m_EffectType == Effect.StarFade) {
				return;
			}

			effectScalar = 0f;
			mEffectFade = slowFade * 3f;
			
			m_EffectType = Effect.Star;
			fixModeSelection ();
		}

		public void enableCMBEffect(){
			effectScalar = 0f;
			mEffectFade = slowFade;
			m_EffectType = Effect.CMB;
			fixModeSelection();
			
		}

		public void enableCMBEffectNow(){
			effectScalar = 1f;
			mEffectFade = normalFade;
			m_EffectType = Effect.CMB;
			fixModeSelection();
			
		}

		public UnityEngine.Color heatBackgroundColor = Color.red;
		public UnityEngine.Color blobBrightColor = Color.white;
		public UnityEngine.Color blobDarkColor = Color.white;

		/// <summary>
		/// The shade eases at 0.006 per frame toward the heat colour at 0.6 intensity.
		/// </summary>
		public void enableBlobColorInterpolation(){

			shadeLerpRatio = 0.2f * blobLerpRatio;
			_darkTarget = new Vector4 (heatBackgroundColor.r, heatBackgroundColor.g, heatBackgroundColor.b, 0.6f);

		}

		/// <summary>
		/// When the current effect is Blackwhite, it uses RippleBlackWhite and clears mShouldReset,
		/// so the fade ends back on Blackwhite at full strength instead of Background. The fade
		/// length is whatever EffectFadeoutTime was last set to.
		/// </summary>
		public void triggerRippleOnce(){
			effectScalar = 1f;
			mEffectFade = normalFade;
			
			mShouldReset = ( m_EffectType != Effect.Blackwhite );
			m_EffectType = mShouldReset ? Effect.Ripple : Effect.RippleBlackWhite;
			shadeLerpRatio = defaultLerpRatio;
			
			mFadeoutEffect = true;
			effectTime = Time.time;
			fixModeSelection();
		}

		/// <summary>
		/// The blob colours are pushed to both materials at once; the shade starts from the heat
		/// colour at zero intensity.
		/// </summary>
		public void enableBlobEffect(){
			_darkShade = new Vector4 (heatBackgroundColor.r, heatBackgroundColor.g, heatBackgroundColor.b, 0f);
			m_ClearMaterial.SetColor ("_blobBrightCol", blobBrightColor);
			m_ClearMaterial.SetColor ("_blobDarkCol", blobDarkColor);
			m_SpaceMaterial.SetColor ("_blobBrightCol", blobBrightColor);
			m_SpaceMaterial.SetColor ("_blobDarkCol", blobDarkColor);

			mEffectFade = normalFade;
			effectScalar = 1f;
			m_EffectType = Effect.Blob;
			fixModeSelection();
		}

		public void enableHeatEffectNow(){
			
			effectScalar = 1f;
			mEffectFade = normalFade;
			m_EffectType = Effect.HeatShimmer;
			fixModeSelection();
			
			_darkTarget = new Vector4 (heatBackgroundColor.r, heatBackgroundColor.g, heatBackgroundColor.b, 0.6f);
			_darkShade = _darkTarget;
		}
		
		public void enableHeatEffect()
		{
			_darkTarget = new Vector4 (heatBackgroundColor.r, heatBackgroundColor.g, heatBackgroundColor.b, 0.6f);
			
			mEffectFade = normalFade;
			
			effectScalar = 0f;
			m_EffectType = Effect.HeatShimmer;
			fixModeSelection();
		}
		
		//fog presets
		
		public void setBlendEffect( bool val ){
			
			if (m_BackgroundMode == Mode.ARBackground && m_EffectType == Effect.Fog) {
				return;
			}
			
			mBlendStartTime = TimerEventListener.GetElapsedSeconds ();
			mBlendTarget = val ? 1f : 0f;
			
			mBlendBase = 0f;
			
			if ( m_ActualEffect == Effect.Fog )
				m_ActualMode = Mode.ARBackground;
		}

		void OnDisable()
		{
			Disable ();
		}
		


		

		void resetBackgroundTexture(){
			m_EffectType = Effect.Background;
			fixModeSelection();
		}


		/// <summary>
		/// True during any timed fade-out, or while HeatShimmer, Fog or Blob is requested.
		/// </summary>
		public bool IsEffectActive()
		{
			return mFadeoutEffect || m_EffectType == Effect.HeatShimmer
				|| m_EffectType == Effect.Fog
				|| m_EffectType == Effect.Blob;
		}
		
		/// <summary>
		/// While paused, Update skips all easing and timers, but the camera image, projection and
		/// flow still update.
		/// </summary>
		public void Pause()
		{
			mPaused = true;
		}
		
		/// <summary>
		/// deltaTime should be the time spent paused, so that the fade-out resumes where it
		/// stopped; the ripple and blend timers are not shifted.
		/// </summary>
		public void Resume(float deltaTime)
		{
			mPaused = false;
			effectTime += deltaTime;
		}

		/// <summary>
		/// Resets all effect, skybox, colour and blend state to a Fog start with rendering switched
		/// on. The shade is frozen at its current value until something sets the lerp ratio again.
		/// </summary>
		public void prepareChapter2(){
			m_EffectType = Effect.Fog;
			fixModeSelection();
			mBlendTarget = 0f;
			mBlendStartTime = -1f;
			m_ClearMaterial.SetFloat ("_blendScalar", 0f);
			mStartRender = true;
			effectScalar = 1f;
			shadeLerpRatio = 0f;
			
			mSkyboxIntensity = 0f;
			mSkyboxTarget = 0f;
			
			mArFadeRatio = 0.8f;
			mEffectFade = normalFade;
			
			mARBackgroundRatio = 0f;
			mARBackgroundTarget = 0f;
			
			mUseFadeoutMat = true;
			mFadeoutEffect = false;
			mShouldReset = true;
			mForceMixBackground = false;
			mRippleEffect = false;
		}

		/// <summary>
		/// Like prepareChapter2, but also turns off optical flow. A flow target of -1 stops
		/// updateFogCameraFade, so _heatScalar is not ramped down.
		/// </summary>
		public void prepareChapter3(){
			m_EffectType = Effect.Fog;
			fixModeSelection();
			mBlendTarget = 0f;
			mBlendStartTime = -1f;
			m_ClearMaterial.SetFloat ("_blendScalar", 0f);
			mStartRender = true;
			effectScalar = 1f;
			shadeLerpRatio = 0f;
			
			mSkyboxIntensity = 0f;
			mSkyboxTarget = 0f;
			
			mArFadeRatio = 0.8f;
			mEffectFade = normalFade;
			
			mARBackgroundRatio = 0f;
			mARBackgroundTarget = 0f;
			
			mFlowRatio = 0f;
			SetOpticalFlowEnabled (false);
			mFlowTarget = -1f;
			
			mUseFadeoutMat = true;
			mFadeoutEffect = false;
			mShouldReset = true;
			mForceMixBackground = false;
			mRippleEffect = false;
			mOpticalFlow = false;
		}

		/// <summary>
		/// Starts on CMB at full strength with the slow 0.003 fade and blob-speed shade easing.
		/// </summary>
		public void prepareChapter4(){
			m_EffectType = Effect.CMB;
			fixModeSelection();
			mBlendTarget = 0f;
			mBlendStartTime = -1f;
			m_ClearMaterial.SetFloat ("_blendScalar", 0f);
			mStartRender = true;
			effectScalar = 1f;
			shadeLerpRatio = blobLerpRatio;
			
			mSkyboxIntensity = 0f;
			mSkyboxTarget = 0f;
			
			mArFadeRatio = 0.8f;
			mEffectFade = slowFade;
			
			mARBackgroundRatio = 0f;
			mARBackgroundTarget = 0f;
			
			mFlowRatio = 0f;
			SetOpticalFlowEnabled (false);
			mFlowTarget = -1f;
			
			mUseFadeoutMat = true;
			mFadeoutEffect = false;
			mShouldReset = true;
			mForceMixBackground = false;
			mRippleEffect = false;
			mOpticalFlow = false;
		}

		/// <summary>
		/// Starts the skybox ease from now with target 1 and forces the mixed background.
		/// fixModeSelection runs before that flag is set, so it maps using the previous value.
		/// </summary>
		public void prepareChapter5(){
			
			m_EffectType = Effect.Background;
			fixModeSelection();
			mBlendTarget = 0f;
			mBlendStartTime = -1f;
			m_ClearMaterial.SetFloat ("_blendScalar", 0f);
			mStartRender = true;
			effectScalar = 1f;
			shadeLerpRatio = blobLerpRatio;
			
			mSkyboxIntensity = 0f;
			mSkyboxTarget = 1f;
			mSkyboxTime = Time.time;
			
			mArFadeRatio = 0.8f;
			mEffectFade = normalFade;
			
			mARBackgroundRatio = 0f;
			mARBackgroundTarget = 0f;
			
			mFlowRatio = 0f;
			SetOpticalFlowEnabled (false);
			mFlowTarget = -1f;
			
			mUseFadeoutMat = true;
			mFadeoutEffect = false;
			mShouldReset = true;
			mForceMixBackground = true;
			mOpticalFlow = false;
		}
		
		
		
		
		
		
		//for chapter two fog
		//already tick off the fade
		
		
		private void updateFogCameraFade(){
			if (mFlowTarget < 0) {
				return;
			}

			float diff = Mathf.Abs (mFlowTarget - mFlowRatio);

			//diff > step
			if (diff > 0.02f) {

				mFlowRatio = Mathf.Lerp( mFlowRatio, mFlowTarget, 0.03f);


				m_ClearMaterial.SetFloat ("_heatScalar", mFlowRatio);

			} else {
				//turning off
				if ( mFlowTarget < 0.5f ) {
					fixModeSelection();
					mFlowTarget = -1f;
				}
			}

		}

		public void TurnOnCameraFeed(){
			mStartRender = true;
		}

		private void Update(){

			
			updateFogCameraFade ();
			
			
			// On the camera feed, nothing else runs this frame until a first texture exists; after
			// that, frames without a texture keep the previous one.
			if ( m_ActualMode == Mode.ARBackground ) {
				Texture m_VideoTexture = Frame.CameraImage.Texture;
				if ( m_VideoTexture == null && !mTexFetched )
					return;
				
				mTexFetched = true;

					if (m_VideoTexture != null)
						m_ClearMaterial.SetTexture ("_MainTex", m_VideoTexture);
				
				//replacing all the stuff inside transform for canvas
				DisplayUvCoords displayUvCoords = Frame.CameraImage.DisplayUvCoords;
				
				Vector4 topLeftRight = new Vector4(displayUvCoords.TopLeft.x,displayUvCoords.TopLeft.y,
				                                   displayUvCoords.TopRight.x, displayUvCoords.TopRight.y);
				
				Vector4 bottomLeftRight = new Vector4(displayUvCoords.BottomLeft.x,
				                                      displayUvCoords.BottomLeft.y,
				                                      displayUvCoords.BottomRight.x,
				                                      displayUvCoords.BottomRight.y);
				
				m_ClearMaterial.SetVector ("_UvTopLeftRight", topLeftRight);
				m_ClearMaterial.SetVector ("_UvBottomLeftRight", bottomLeftRight);
				
			}

			
			// The projection matrix comes from the camera image on every frame, in both modes.
			m_Camera.projectionMatrix = Frame.CameraImage.GetCameraProjectionMatrix (m_Camera.nearClipPlane,
			                                                                         m_Camera.farClipPlane);

			processFlow ();

			if ( !mPaused ){
				
				if (mFadeoutEffect) {

					//duration for the fade out
					float timeBleed = (Time.time - effectTime) / EffectFadeoutTime;
					// Past the end of the fade, a resetting fade returns to Background with the
					// default shade, and one that started as BackgroundMix also drops the forced
					// mix. A non-resetting fade returns to Blackwhite.
					if ( timeBleed > 1f ) {
						mFadeoutEffect = false;
						

						//need to reset the background texture
						if ( mShouldReset ) {
							if ( m_ActualEffect == Effect.BackgroundMix ) {
								mForceMixBackground = false;
								fixModeSelection();
								effectScalar = 1f;
							} else {
								effectScalar = 0f;
							}
							
							_darkTarget = defaultBackCol;
							resetBackgroundTexture();
						} else {
							effectScalar = 1f;
							m_EffectType = Effect.Blackwhite;
							fixModeSelection();
						}
						mShouldReset = true;
					} else {
						// With an 8 s fade and 2 s elapsed, timeBleed is 0.25 and the easing is
						// applied to 0.75.
						effectScalar = Easing.easeWithType( EasingType.EaseOutQuad,1f - timeBleed);
					}
				} else {
					// With normalFade this moves 5 % of the way toward 1 each frame, so the first
					// frame from 0 gives 0.05.
					effectScalar = Mathf.Lerp(effectScalar, 1f, mEffectFade );
				}
				
				
				
				mARBackgroundRatio = Mathf.Lerp (mARBackgroundRatio, mARBackgroundTarget, normalFade);
				m_SpaceMaterial.SetFloat ("_colPower", mARBackgroundRatio);
				m_ClearMaterial.SetFloat ("_colPower", mARBackgroundRatio);
				
				
				if ( mRippleEffect ) {
					// The overlay stops after the frame where progress passes 1; clamping keeps
					// the sine at 0 on that last frame.
					float timeBleed = (TimerEventListener.GetElapsedSeconds() - mRippleTime) / mRippleDuration;
					mRippleEffect = timeBleed <= 1f;
					float val = Mathf.Sin ( Mathf.PI * Mathf.Clamp01 (timeBleed));
					m_SpaceMaterial.SetFloat ("_speckPower", val);
					m_ClearMaterial.SetFloat ("_speckPower", val);
				}

				if (mBlendStartTime > 0 ) {
					float timeBleed = (TimerEventListener.GetElapsedSeconds () - mBlendStartTime) / BlendDuration;
					mBlendStartTime = timeBleed <= 1f ? mBlendStartTime : -1f;
					
					// A target above 0.5 ramps upward; otherwise the progress is inverted so the
					// blend runs down from BlendRatio.
					timeBleed = mBlendTarget > 0.5f ? Mathf.Clamp01 (timeBleed) : 1f - (Mathf.Clamp01 (timeBleed));
					
					m_ClearMaterial.SetFloat ("_blendScalar", mBlendBase + BlendRatio * timeBleed);
					
					//end of the blending
					if ( mBlendStartTime < 0 ) {
						if ( mBlendTarget < 0.5f ) {
							if ( m_ActualEffect == Effect.ChapterBlend ) {
								m_EffectType = Effect.Background;
							}
							fixModeSelection();

						}else{
							mBlendBase = BlendRatio;
						}
					}
				} else {
					m_ClearMaterial.SetFloat ("_blendScalar", mBlendBase);
				}
				
				// Only in Space: at 0.75 s the ease input is 0.5, and the shade alpha target
				// becomes 0.8 × (1 − eased value) while _starScalar rises by the same amount.
				if (m_ActualMode == Mode.Space) {
					//skybox scalar 
					
					var diff = Mathf.Abs (mSkyboxTarget - mSkyboxIntensity);
					if (diff > 0.003f) {
						float skyblend = (Time.time - mSkyboxTime) / 1.5f;
						
						float scalar = Easing.easeWithType (EasingType.EaseInQuad,Mathf.Clamp01(skyblend));
						
						_darkTarget.w = defaultBackCol.w * (1f - scalar);
						
						m_SpaceMaterial.SetFloat ("_starScalar", Mathf.Lerp (mSkyboxIntensity, mSkyboxTarget, scalar));
					}


				}
				
				// mTime advances only while unpaused and reaches the shaders scaled by 0.2.
				mTime += Time.deltaTime;
				_zoneCurrent = Vector4.Lerp (_zoneCurrent, _zoneTarget, mLerpRatio);
				
				_darkShade = Vector4.Lerp (_darkShade, _darkTarget, shadeLerpRatio);
			}
		}



		public void OnPreRender(){
			if (!mStartRender)
				return;
			
			
			// Both materials get the same state so that a later mode switch finds the other
			// material current.
			Material mat = (m_ActualMode == Mode.ARBackground ) ? m_ClearMaterial : m_SpaceMaterial;

			m_SpaceMaterial.SetVector ("_darkCol", _darkShade );
			m_SpaceMaterial.SetVector ("_fadeZone", _zoneCurrent );
			m_SpaceMaterial.SetVector ("_screenSize", new Vector2 (Screen.width, Screen.height));
			m_SpaceMaterial.SetFloat ("_effectScalar", effectScalar);
			m_SpaceMaterial.SetFloat ("_time", 0.2f * mTime);
			
			
			m_SpaceMaterial.SetVector ("_CamPos", transform.position);
			
			m_ClearMaterial.SetVector ("_darkCol", _darkShade);
			
			m_ClearMaterial.SetVector ("_fadeZone", _zoneCurrent );
			m_ClearMaterial.SetVector ("_screenSize", new Vector2 (Screen.width, Screen.height));
			m_ClearMaterial.SetFloat ("_effectScalar", effectScalar);
			m_ClearMaterial.SetFloat ("_time", 0.2f * mTime);
			
			
			m_ClearMaterial.SetVector ("_CamPos", transform.position);
			
			m_SpaceMaterial.SetVector ("_CamForward", transform.forward);
			m_SpaceMaterial.SetVector("_CamRight", transform.right);
			m_SpaceMaterial.SetVector ("_CamTop", transform.up);
			
			
			m_ClearMaterial.SetVector ("_CamForward", transform.forward);
			m_ClearMaterial.SetVector ("_CamRight", transform.right);
			m_ClearMaterial.SetVector ("_CamTop", transform.up);
			
			
			// The pass index is the integer value of m_ActualEffect, drawn into the texture that
			// the command buffer then copies to the camera.
			Graphics.Blit (null, _renderTarget, mat, (int) m_ActualEffect);
		}






		
		/// <summary>
		/// Frees the render texture and detaches the command buffer; the fields keep their objects,
		/// which OnEnable reuses.
		/// </summary>
		private void Disable()
		{

			if (_renderTarget != null)
				_renderTarget.Release ();
			
			if (m_CommandBuffer != null)
			{
				m_Camera.RemoveCommandBuffer (CameraEvent.BeforeForwardOpaque, m_CommandBuffer);
				m_CommandBuffer.Clear();
			}
		}
		
		
		/// <summary>
		/// Mix is only a requested mode; the methods shown set m_ActualMode to ARBackground or
		/// Space, and fixModeSelection resolves Mix to one of those two.
		/// </summary>
		public enum Mode
		{
			ARBackground,
			Space,
			Mix,
		}
		
	}

}
