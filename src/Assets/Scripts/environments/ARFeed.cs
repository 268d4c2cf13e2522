/*
 * Drives the ARCore camera background renderer from timeline events. Awake makes sure the parent
 * has an ARCoreSession and takes the renderer from the main camera. OnEnable then binds each named
 * event to a handler, and each handler forwards to that renderer. Most handlers then report
 * completion to the event's parent episode. A request for a new effect while another is active
 * turns off the active one and queues the new one. Update starts queued effects one per frame once
 * the renderer reports no active effect. The public methods are thin wrappers that let other code
 * reach the same renderer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

using GoogleARCore;

public class ARFeed : Actor {
	/// <summary>
	/// Effects that can wait in mEffectList; None means EnableEffect has nothing to queue and is
	/// never enqueued.
	/// </summary>
	protected enum Effect {
		Heat = 0,
		Fog = 1,
		Ripple = 2,
		CMB = 3,
		Star = 4,
		None = 5
	}

	/// <summary>
	/// Assigned in Awake and used by every handler without a null check, so Awake must run before
	/// any event arrives.
	/// </summary>
	protected ARCoreBackgroundRenderer mARVideo;
	/// <summary>
	/// Read back in Resume to work out how long the pause lasted.
	/// </summary>
	protected float mPauseTime;				// The time when the game is paused

	public Color normalBackground = Color.black;

	/// <summary>
	/// FIFO of deferred effects: filled by EnableEffect when an effect is already running and
	/// drained by Update.
	/// </summary>
	protected Queue<Effect> mEffectList = new Queue<Effect>();

	public ARFeed() {
		
	}

	void Awake( ) {
		

		// Caps the frame rate at 30; vSyncCount 2 waits for every second vertical blank.
		Application.targetFrameRate = 30;
		QualitySettings.vSyncCount = 2;

		// The session is looked up on the parent, so this object must have a parent transform or
		// this throws.
		ARCoreSession session = transform.parent.GetComponent<ARCoreSession>();
		if( session == null )
		{
			Debug.Log("create ARCoreSession");
			session = transform.parent.gameObject.AddComponent<ARCoreSession>();
			// The config asset is loaded from Resources by name; if the asset is not found, Load
			// returns null and the session gets no config.
			session.SessionConfig = Resources.Load<ARCoreSessionConfig>("DefaultSessionConfig");
			session.enabled = true;
		}

		// Needs a camera tagged MainCamera that carries an ARCoreBackgroundRenderer; otherwise the
		// next line throws.
		mARVideo = Camera.main.GetComponent<ARCoreBackgroundRenderer>();
		mARVideo.enabled = true;
	}
		

	public override void DestroyActor( ) {
		Destroy(this);
	} // end DestroyActor()


	// === Common methods from Actor class ===

	public override void Pause(string parameters, TimeLineEventData e) {
		// store the time when we pause
		mPauseTime = Time.time;

		mARVideo.Pause();

		base.Pause(parameters, e);
	}

	public override void Resume(string parameters, TimeLineEventData e) {
		// Paused time is the gap between the two calls, e.g. paused at t=10 and resumed at t=13
		// passes 3 to the renderer.
		float pauseTime = Time.time - mPauseTime;
		mARVideo.Resume(pauseTime);

		base.Resume(parameters, e);
	}

	/// EVENTS ///

	void OnEnable() {
		// Listen to default UI events (ex: PAUSE/RESUME)
		bindDefaultEvents();

		// Each subscription here has a matching StopListening in OnDisable with the same method
		// group, and any new one must be added to both lists. Some event names differ from their
		// handlers, e.g. FadeBlobToDark goes to FadeBlob2Dark and PrepareForChapter goes to
		// PrepareFeedMode.
		EventManager.StartListening("RestoreAR", RestoreAR);
		EventManager.StartListening("EnableEffect", EnableEffect);
		EventManager.StartListening("EnableEffectNow", EnableEffectNow);
		EventManager.StartListening("DisableEffect", DisableEffect);
		EventManager.StartListening("FadeToDark", FadeToDark);
		EventManager.StartListening("SetToDark", SetToDark);
		EventManager.StartListening("SetToBlackWhite", SetToBlackWhite);
		EventManager.StartListening("TurnOffAR", TurnOffAR);
		EventManager.StartListening("FadeBlobToDark", FadeBlob2Dark);
		EventManager.StartListening("TransitionToNormal", TransitionToNormal);
		EventManager.StartListening("SetToNormal", SetToNormal);
		EventManager.StartListening("FadeToCompleteWhite", FadeToCompleteWhite);
		EventManager.StartListening("FadeInSkybox", FadeInSkybox);
		EventManager.StartListening("EnableSkybox", EnableSkybox);
		EventManager.StartListening("DisableSkybox", DisableSkybox);
		EventManager.StartListening("SetBackgroundMode", SetBackgroundMode);
		EventManager.StartListening("EnableMixBackground", EnableMixBackground);
		EventManager.StartListening("ForceARBackground", ForceARBackground);
		EventManager.StartListening("SetOpticalFlowEnabled", SetOpticalFlowEnabled);
		EventManager.StartListening("PrepareForChapter", PrepareFeedMode);
		EventManager.StartListening("SetEndOfChapterBlend", SetEndOfChapterBlend);
	}

	void OnDisable() {
		// Unlisten to default UI events (ex: PAUSE/RESUME)
		unbindDefaultEvents();

		EventManager.StopListening("RestoreAR", RestoreAR);
		EventManager.StopListening("EnableEffect", EnableEffect);
		EventManager.StopListening("EnableEffectNow", EnableEffectNow);
		EventManager.StopListening("DisableEffect", DisableEffect);
		EventManager.StopListening("FadeToDark", FadeToDark);
		EventManager.StopListening("SetToDark", SetToDark);
		EventManager.StopListening("SetToBlackWhite", SetToBlackWhite);
		EventManager.StopListening("TurnOffAR", TurnOffAR);
		EventManager.StopListening("FadeBlobToDark", FadeBlob2Dark);
		EventManager.StopListening("TransitionToNormal", TransitionToNormal);
		EventManager.StopListening("SetToNormal", SetToNormal);
		EventManager.StopListening("FadeToCompleteWhite", FadeToCompleteWhite);
		EventManager.StopListening("FadeInSkybox", FadeInSkybox);
		EventManager.StopListening("EnableSkybox", EnableSkybox);
		EventManager.StopListening("DisableSkybox", DisableSkybox);
		EventManager.StopListening("SetBackgroundMode", SetBackgroundMode);
		EventManager.StopListening("EnableMixBackground", EnableMixBackground);
		EventManager.StopListening("ForceARBackground", ForceARBackground);
		EventManager.StopListening("SetOpticalFlowEnabled", SetOpticalFlowEnabled);
		EventManager.StopListening("PrepareForChapter", PrepareFeedMode);
		EventManager.StopListening("SetEndOfChapterBlend", SetEndOfChapterBlend);
	}

	/// <summary>
	/// Maps an integer AR mode to a renderer mode: 1 is Mix, 2 is ARBackground, and any other
	/// value, including 0, falls back to Space.
	/// </summary>
	public void SetARBackgroundMode(int val)
	{
		ARCoreBackgroundRenderer.Mode mode = ARCoreBackgroundRenderer.Mode.Space;

		if(val == 1)
		{
			mode = ARCoreBackgroundRenderer.Mode.Mix;
		}
		else if(val == 2)
		{
			mode = ARCoreBackgroundRenderer.Mode.ARBackground;
		}

		mARVideo.SetBackgroundMode(mode);
	}

	//******************** Interface - ARFeed ********************//

	public Color getBackgroundShade() {
		return mARVideo.getDarkShade();
	}

	public void setSpaceMapRatio(float val) {
		mARVideo.setSpaceMapRatio(val);
	}

	public void setSpeckRange(float val) {
		mARVideo.setSpeckRange(val);
	}

	public void setSpeckPosition(Vector2 pos) {
		mARVideo.setSpeckPosition(pos);
	}

	public Texture getScreenTexture() {
		return mARVideo.getScreenTexture();
	}

	public void setLerpRatio(bool fast) {
		mARVideo.setLerpRatio(fast);
	}

	public void setZoneTarget(Vector3 target) {
		mARVideo.setZoneTarget(target);
	}

	public void setColorPower(float val) {
		mARVideo.setColorPower(val);
	}

	public void setColorShift(float val) {
		mARVideo.setColorShift(val);
	}

	public void setDarkShade(Vector4 color) {
		mARVideo.setDarkShade(color);
	}

	public void setDarkShadeImmediately(Vector4 color) {
		mARVideo.setDarkShadeImmediately(color);
	}

	public void restoreDarkShadeAutoLerp() {
		mARVideo.restoreDarkShadeAutoLerp();
	}

	public void fadeToDarkBackground() {
		mARVideo.fadeToDarkBackground();
	}

	public void fadeInSkybox() {
		mARVideo.fadeInSkybox();
	}

	public void enableBackgroundMaterial() {
		mARVideo.enableBackgroundMaterial();
	}

	public void enableBlobEffect() {
		mARVideo.enableBlobEffect();
	}

	public void enableSpeckEffect() {
		mARVideo.enableSpeckEffect();
	}

	public void enableRippleEffect() {
		mARVideo.enableRippleEffect();
	}

	public void enableHeatEffect() {
		mARVideo.enableHeatEffect();
	}

	public void triggerRippleOnce() {
		mARVideo.triggerRippleOnce();
	}

	public void disableEffect() {
		mARVideo.disableEffect();
	}

	public void setBackgroundColor(Color col) {
		// Only the RGB channels are passed on; the colour's alpha is dropped.
		mARVideo.setDarkColor(new Vector3(col.r, col.g, col.b));
	}

	public void setBackgroundColorIntensity(float val) {
		mARVideo.setBackgroundColorIntensity(val);
	}

	public void triggerRippleOverlay(float time) {
		mARVideo.triggerRippleOverlay(time);
	}

	/// <summary>
	/// trs is the identity matrix, so the result equals projection times view. It uses the Camera
	/// on this GameObject, not Camera.main, and throws if this object has none.
	/// </summary>
	public Matrix4x4 calculateMVPMatrix() {

		Matrix4x4 trs = Matrix4x4.TRS( Vector3.zero, Quaternion.identity, Vector3.one );
		Camera maincam = this.GetComponent<Camera>();
		Matrix4x4 view = maincam.worldToCameraMatrix;
		Matrix4x4 projection = maincam.projectionMatrix;

		return projection * view * trs;
	}

	public void setOpticalFlowEnabled(bool val) {
		mARVideo.SetOpticalFlowEnabled(val);
	}

	public Texture getFlowTexture() {
		return mARVideo.getFlowTexture();
	}
	//******************** Actor-wide Methods - ARFeed ********************//
	public void resetDarkShade() {
		// Stores normalBackground at alpha 0.8 as the renderer's default and starts a transition
		// toward it; transitionToDark uses the same target but leaves the default alone.
		mARVideo.defaultBackCol = new Vector4(normalBackground.r, normalBackground.g, normalBackground.b, 0.8f);
		mARVideo.setDarkShade(mARVideo.defaultBackCol);
	}

	public void transitionToDark() {
		mARVideo.setDarkShade(new Vector4(normalBackground.r, normalBackground.g, normalBackground.b, 0.8f));
	}

	//******************** Event Methods - ARFeed ********************//
	void TransitionToNormal(string parameters, TimeLineEventData e) {
		// Alpha 0 is the "normal" shade, compared with 0.8 for the dark handlers. Like most
		// handlers, this dereferences e, so it needs a real event.
		mARVideo.setDarkShade(new Vector4(normalBackground.r, normalBackground.g, normalBackground.b, 0f));

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void SetToNormal(string parameters, TimeLineEventData e) {
		mARVideo.setDarkShade(new Vector4(normalBackground.r, normalBackground.g, normalBackground.b,0f));

		// "now" in any case also applies the shade immediately, after the ordinary setDarkShade
		// call has set the same target.
		if( parameters.ToLower() == "now" )
			mARVideo.setDarkShadeImmediately(new Vector4(normalBackground.r, normalBackground.g, normalBackground.b,0f));

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void SetToBlackWhite(string parameters, TimeLineEventData e) {
		mARVideo.setToBlackWhite();

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void SetToDark(string parameters, TimeLineEventData e) {
		// The default is updated before switching to dark, so setToDarkBackground can use the new
		// colour.
		mARVideo.defaultBackCol = new Vector4(normalBackground.r, normalBackground.g, normalBackground.b, 0.8f);

		mARVideo.setToDarkBackground();

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// This handler and TurnOffAR check e for null before reporting completion, so they can be
	/// called directly with no event.
	/// </summary>
	void FadeToDark(string parameters, TimeLineEventData e) {
		mARVideo.fadeToDarkBackground();

		// call end of event
		if(e != null)
			e.parentEpisode.OnEventComplete(e.uid);
	}

	void FadeToCompleteWhite(string parameters, TimeLineEventData e) {
		mARVideo.fadeToCompleteWhite(parameters);
		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void FadeInSkybox(string parameters, TimeLineEventData e) {
		mARVideo.fadeInSkybox();

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void EnableSkybox(string parameters, TimeLineEventData e) {
		// Parses with the invariant culture so "0.5" reads the same on any device locale. Text
		// that is not a number throws before completion is reported.
		mARVideo.enableSkybox(float.Parse(parameters, CultureInfo.InvariantCulture));

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void DisableSkybox(string parameters, TimeLineEventData e) {
		mARVideo.disableSkybox();

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void EnableMixBackground(string parameters, TimeLineEventData e) {
		// Only "true", in any case, enables forced mix; any other text disables it.
		bool enable = (parameters.ToLower() == "true");
		mARVideo.setForceMixBackground(enable);

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	void ForceARBackground(string parameters, TimeLineEventData e) {
		mARVideo.setForceARBackground();

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Parameters are matched exactly as chapter numbers. "0" changes nothing, and "1" through "5"
	/// apply the app's ARMode through SetARBackgroundMode. "2" through "5" also run that chapter's
	/// renderer preparation.
	/// </summary>
	void PrepareFeedMode(string parameters, TimeLineEventData e) {
		if (parameters == "0")
		{
			// not required
		}
		else if (parameters == "1")
		{
			SetARBackgroundMode(ApplicationController.Instance.ARMode);
		}
		else if (parameters == "2")
		{
			SetARBackgroundMode(ApplicationController.Instance.ARMode);
			mARVideo.prepareChapter2 ();
		}
		else if (parameters == "3")
		{
			SetARBackgroundMode(ApplicationController.Instance.ARMode);
			mARVideo.prepareChapter3 ();
		}
		else if (parameters == "4")
		{
			SetARBackgroundMode(ApplicationController.Instance.ARMode);
			mARVideo.prepareChapter4 ();
		}
		else if (parameters == "5")
		{
			SetARBackgroundMode(ApplicationController.Instance.ARMode);
			mARVideo.prepareChapter5 ();
		}
	}

	void Update() {
		// Starts at most one queued effect per frame and waits while the renderer still reports an
		// active effect. For example, "fog" sent while heat runs disables heat and queues Fog,
		// which starts here on the first frame IsEffectActive returns false.
		if (mEffectList.Count > 0 && !mARVideo.IsEffectActive() )
		{
			switch(mEffectList.Dequeue()) {
				case Effect.Heat:
					mARVideo.enableHeatEffect();
					break;
				case Effect.Fog:
					mARVideo.enableFogEffect();
					break;
				case Effect.Ripple:
					mARVideo.enableRippleEffect();
					break;
				case Effect.Star:
					mARVideo.enableStarEffect();
					break;
				case Effect.CMB:
					mARVideo.enableCMBEffect();
					break;
			}
		}

	}

	void SetEndOfChapterBlend(string parameters, TimeLineEventData e) {

		// Only "true", in any case, turns the blend on; anything else turns it off.
		if(parameters.ToLower() == "true")
			mARVideo.setBlendEffect(true);
		else
			mARVideo.setBlendEffect(false);

		e.parentEpisode.OnEventComplete(e.uid);
	}

	void SetOpticalFlowEnabled(string parameters, TimeLineEventData e) {

		if(parameters.ToLower() == "true")
			mARVideo.SetOpticalFlowEnabled(true);
		else
			mARVideo.SetOpticalFlowEnabled(false);

		e.parentEpisode.OnEventComplete(e.uid);
	}

	void RestoreAR(string parameters, TimeLineEventData e) {
		// Forced mix is always cleared first. Then "ar", matched case-sensitively, selects Mix.
		// Any other text reapplies the app's ARMode unless that mode is 1; for example, ARMode 2
		// gives ARBackground.
		mARVideo.setForceMixBackground(false);

		if(parameters == "ar") {
			mARVideo.SetBackgroundMode(ARCoreBackgroundRenderer.Mode.Mix);
		} else {
			if (ApplicationController.Instance.ARMode != 1)
			{
				SetARBackgroundMode(ApplicationController.Instance.ARMode);
			}
		}

		e.parentEpisode.OnEventComplete(e.uid);
	}


	void SetBackgroundMode(string parameters, TimeLineEventData e) {

		// Lowercased so "AR", "Space" and "Auto" match. Each mode is skipped when ARMode already
		// excludes it: "ar" does nothing when ARMode is 0, "space" when it is 2, and "auto" when
		// it is 1. Unknown text changes nothing, but the event still completes.
		parameters = parameters.ToLower();

		if(parameters == "ar")
		{
			if(ApplicationController.Instance.ARMode != 0)
			{
				mARVideo.SetBackgroundMode(ARCoreBackgroundRenderer.Mode.ARBackground);
			}
		}
		else if(parameters == "space")
		{
			if(ApplicationController.Instance.ARMode != 2)
			{
				mARVideo.SetBackgroundMode(ARCoreBackgroundRenderer.Mode.Space);
			}
		}
		else if (parameters == "auto")
		{
			if (ApplicationController.Instance.ARMode != 1)
			{
				mARVideo.SetBackgroundMode(ARCoreBackgroundRenderer.Mode.Mix);
			}
		}

		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Destroys the parent's session if there is one and disables the renderer. It then passes this
	/// actor to ActorPool.DestroyActor before reporting completion.
	/// </summary>
	void TurnOffAR(string parameters, TimeLineEventData e) {
		// No more ARCore
		ARCoreSession session = transform.parent.GetComponent<ARCoreSession>();
		if( session != null )
		{
			Destroy(session);
		}
		mARVideo.enabled = false;

		ActorPool.DestroyActor(this);

		if(e != null)
			e.parentEpisode.OnEventComplete(e.uid);
	}

	void FadeBlob2Dark(string parameters, TimeLineEventData e) {
		mARVideo.enableBlobColorInterpolation();

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Starts the named effect at once without checking for or queuing behind an active effect.
	/// Unknown names are logged, and the event still completes.
	/// </summary>
	void EnableEffectNow(string parameters, TimeLineEventData e) {
		parameters = parameters.ToLower();

		if(parameters == "heat") {
			mARVideo.enableHeatEffectNow();
		} else if(parameters == "fog") {
			mARVideo.enableFogEffectNow();
		} else if (parameters == "ripple"){
		} else if (parameters == "star"){
			mARVideo.enableStarEffect();
		} else if(parameters == "cmb") {
			mARVideo.enableCMBEffectNow();
		} else {
			Debug.Log("no effect named "+parameters+" is available");
		}

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// For heat, fog, ripple and star, an active effect is disabled and the requested one is queued
	/// for Update; with nothing active, the request starts directly. cmb and space start directly
	/// without that check. These two and unknown names leave current at None, so nothing is queued.
	/// </summary>
	void EnableEffect(string parameters, TimeLineEventData e) {
		parameters = parameters.ToLower();

		Effect current = Effect.None;
		if(parameters == "heat") {
			if( mARVideo.IsEffectActive() )
			{
				current = Effect.Heat;
				mARVideo.disableEffect();
			}
			else
			{
				mARVideo.enableHeatEffect();
			}
		} else if(parameters == "fog") {
			if( mARVideo.IsEffectActive() )
			{
				current = Effect.Fog;
				mARVideo.disableEffect();
			}
			else
			{
				mARVideo.enableFogEffect();
			}
		} else if (parameters == "ripple"){
			if( mARVideo.IsEffectActive() )
			{
				current = Effect.Ripple;
				mARVideo.disableEffect();
			}
			else
			{
				mARVideo.enableRippleEffect();
			}
		} else if(parameters == "cmb") {
			mARVideo.enableCMBEffect();
		} else if (parameters == "star"){
			if( mARVideo.IsEffectActive() )
			{
				current = Effect.Star;
				mARVideo.disableEffect();
			}
			else
			{
				mARVideo.enableStarEffect();
			}
		}else if (parameters == "space"){
			mARVideo.enableSpaceEffect();
		} else {
			Debug.Log("no effect named "+parameters+" is available");
		}

		if( current != Effect.None ) {
			Debug.Log("enqueue effect");
			mEffectList.Enqueue(current);
		}

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Every known name ends in the same disableEffect call. Heat and ripple first restore the
	/// renderer's default shade to normalBackground at alpha 0.8.
	/// </summary>
	void DisableEffect(string parameters, TimeLineEventData e) {
		parameters = parameters.ToLower();

		if(parameters == "heat") {
			mARVideo.defaultBackCol = new Vector4(normalBackground.r, normalBackground.g, normalBackground.b, 0.8f);
			mARVideo.disableEffect();
		} else if(parameters == "fog") {
			mARVideo.disableEffect();
		} else if (parameters == "ripple"){
			mARVideo.defaultBackCol = new Vector4(normalBackground.r, normalBackground.g, normalBackground.b, 0.8f);
			mARVideo.disableEffect();
		} else if (parameters == "blob") {
			mARVideo.disableEffect();
		} else if (parameters == "star") {
			mARVideo.disableEffect();
		} else {
			Debug.Log("no effect named "+parameters+" is available");
		}

		// call end of event
		e.parentEpisode.OnEventComplete(e.uid);
	}

	//******************** Uncategorized Methods - ARFeed ********************//

	public override string GetActorName() {
		return "ARFeed";
	}
}
