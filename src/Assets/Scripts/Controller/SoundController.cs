/*
 * Caches AudioClips by name and spawns pooled SoundLib.SoundEffect actors for effects and Sound
 * actors for voice-over. It also drives the AudioSource on its own GameObject, which handles UI
 * one-shots and background music. Handlers registered in OnEnable under string event names parse
 * colon-separated parameter strings and call the public play, fade and dim methods. Most of them
 * then report completion through e.parentEpisode.OnEventComplete. Play methods only accept names
 * already cached by loadAudioClips or compareAndOrganzeSoundEffects. Every spawned effect is added
 * to ActorPool, so later calls can find it by name to fade, dim or set its volume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using SoundLib;

[RequireComponent(typeof(AudioSource))]
public class SoundController : Singleton<SoundController> {

	/// <summary>
	/// Clip cache keyed by effect name; every play method checks it and logs a warning for names it
	/// lacks.
	/// </summary>
	private Dictionary<string, AudioClip> stringClip = new Dictionary<string, AudioClip>();

	//region for background sound
	private bool mSpeaking;
	private float mBgmTarget = 1.0f;
	/// <summary>
	/// Gates jumpBackgroundTo, Pause, Resume and StopBgm; in this class it is only ever cleared.
	/// </summary>
	private bool mBgmPlaying;

	// background sound being handled separately
	private AudioSource mSource;
	private float mBgmTime;

	private float mCurrentVOLength;

	private readonly string backLoop1 = "background_loop";
	private readonly string backLoop2 = "background_loop_2";

	/// <summary>
	/// Reconciles the cache with a new effect list without reloading clips it keeps. It removes
	/// names that are no longer listed and fades any live actor under such a name over 2 s. It then
	/// loads each newly listed name.
	/// </summary>
	public void compareAndOrganzeSoundEffects( SoundEffect[] effects)
	{



		//determine match 1: background sound
		string mBackgroundName =   string.Empty;
		for( int i = 0; i < effects.Length; ++ i)
		{
			if( effects[i].Name == backLoop1 || effects[i].Name == backLoop2)
			{
				mBackgroundName = effects[i].Name;
				break;
			}
		}

		//determin match 2: clear useless sound from dictionary
		if( stringClip.Count > 0)
		{
			// Keys are collected first because removing from a Dictionary while enumerating its
			// Keys throws InvalidOperationException.
			List<string> removeKeys = new List<string>();
			foreach (string key in stringClip.Keys)
			{
				bool mContain = false;
				for( int i = 0; i < effects.Length; ++i)
				{
					if( key.Equals( effects[i].Name))
					{
						mContain = true;
						break;
					}
				}
				if( !mContain)
				{
					removeKeys.Add( key);
				}

			}

			foreach( var removeKey in removeKeys)
			{
				stringClip.Remove( removeKey);
				if( !removeKey.Equals( mBackgroundName))
				{
					SoundLib.SoundEffect removeSound = ActorPool.FindActor( removeKey) as SoundLib.SoundEffect;
					if( removeSound != null)
					{
						removeSound.FadeOut( 2.0f);

					}
				}
			}
		}

		//hanlde match 3: add loss sound new;
		foreach( SoundEffect effect in effects)
		{
			if( ! stringClip.ContainsKey( effect.Name))
			{
				// Clips come from the "audio" bundle by each entry's FileLocation.
				stringClip.Add(effect.Name, Singleton<AssetController>.Instance.LoadAsset<AudioClip>(effect.FileLocation, "audio"));
			}
		}

	}

	/// <summary>
	/// Rebuilds the cache from scratch; Dictionary.Add throws ArgumentException if two entries
	/// share a Name.
	/// </summary>
	public void loadAudioClips(SoundEffect[] effects)
	{
        stringClip.Clear();
		foreach (SoundEffect effect in effects)
		{
			stringClip.Add(effect.Name, Singleton<AssetController>.Instance.LoadAsset<AudioClip>(effect.FileLocation, "audio"));
		}
	}



	/// <summary>
	/// Seeks the controller's background source, and only while mBgmPlaying is set.
	/// </summary>
	public void jumpBackgroundTo(float seconds) {
		if (mBgmPlaying) {
			mSource.time = seconds;
		}
	}

	/// <summary>
	/// Attaches the sound under parent, so it becomes 3D unless that parent is the main camera; a
	/// positive fadeInTime starts it silent and ramps it up.
	/// </summary>
	public void PlaySoundWithTransform(string name, Transform parent, bool loop = false, float fadeInTime = 0)
	{
		if(!stringClip.ContainsKey( name))
		{
			Debug.LogWarning("sound effect " + name + " is not loaded");
			return;
		}
		GameObject newObject = new GameObject("Sound: " + name);
		newObject.transform.parent = parent;
		SoundLib.SoundEffect soundEffect = newObject.AddComponent<SoundLib.SoundEffect>();
		// Component.name is the GameObject's name, so this replaces the "Sound: " label with the
		// bare clip name, the same name the fade, dim and level methods pass to
		// ActorPool.FindActor.
		soundEffect.name = name;
		ActorPool.AddActor (soundEffect);
		soundEffect.InitialiseSound(name, stringClip[name], loop, true);
		if (fadeInTime > 0) {
			soundEffect.FadeIn (fadeInTime);
		}
	}

	/// <summary>
	/// Plays on the controller's own source, so the sound is not pooled and cannot be faded or
	/// dimmed.
	/// </summary>
	public void PlayUISound(AudioClip clip){
		mSource.PlayOneShot (clip);
	}

	public void FadeoutSoundEffect(string name, float time=1f)
	{
		SoundLib.SoundEffect effect = ActorPool.FindActor(name) as SoundLib.SoundEffect;
		if (effect != null) {
			effect.FadeOut (time);
		}
	}


	public void FadeInSoundEffect(string name, float time = 1f)
	{
		SoundLib.SoundEffect effect = ActorPool.FindActor(name) as SoundLib.SoundEffect;
		if (effect != null) {
			effect.FadeIn (time);
		}
	}

	public void SetSoundEffectLevel(string name, float level)
	{
		SoundLib.SoundEffect effect = ActorPool.FindActor(name) as SoundLib.SoundEffect;
		if (effect != null) {
			effect.SetVolume (level);
		}
        // Runs even when no effect is found: level 0.5 gives background volume (1 − 0.5)² = 0.25,
        // and level 1 mutes it.
        mSource.volume = Mathf.Pow(1.0f - level, 2.0f); //reduce background sound loudness with UI sound changing
	}

	public void DimAllSoundEffectWithTime(float time=3f)
	{
		// Each pooled SoundEffect dims over time seconds toward DimVolume's default target of 0.2.
		List<Actor> effects = ActorPool.FindActors<SoundLib.SoundEffect>();
		foreach (Actor a in effects) {
			(a as SoundLib.SoundEffect).DimVolume (time);
		}
	}

	public void DimSoundEffectWithTime(string name, float time=2f, float target = 0.2f)
	{
		SoundLib.SoundEffect effect = ActorPool.FindActor(name) as SoundLib.SoundEffect;
		if (effect != null) {
			effect.DimVolume (time, target);
		}
	}
		

	/// <summary>
	/// Waits one frame before spawning the sound.
	/// </summary>
	private IEnumerator playAudioCoroutine(string name, AudioClip clip){
		yield return null;
		generateSoundEffect (name, clip);
	}

	private void generateSoundEffect(string name, AudioClip clip){
		GameObject newObject = new GameObject("Sound: " + name);
		newObject.transform.parent = Camera.main.transform;
		SoundLib.SoundEffect soundEffect = newObject.AddComponent<SoundLib.SoundEffect>();
		soundEffect.name = name;
		ActorPool.AddActor (soundEffect);
		// Non-looping and owned, so the effect destroys itself and its GameObject near the clip's
		// end.
		soundEffect.InitialiseSound(name, clip, false, true);
	}

	public void playSound(string name)
	{
		if(!stringClip.ContainsKey( name))
		{
			Debug.LogWarning("sound effect " + name + " is not loaded");
			return;
		}
		StartCoroutine( playAudioCoroutine( name, stringClip[name]));
	}

	/// <summary>
	/// Unparented at a world position, so always 3D. A positive loopStart makes SetLoopRange loop
	/// from that second to the clip's end after the first full pass.
	/// </summary>
	public void PlaySoundAtPosition( string name, Vector3 pos, float loopStart = 0)
	{
		if(!stringClip.ContainsKey( name))
		{
			Debug.LogWarning("sound effect " + name + " is not loaded");
			return;
		}
		GameObject newObject = new GameObject("Sound: " + name);
		newObject.transform.position = pos;
		SoundLib.SoundEffect soundEffect = newObject.AddComponent<SoundLib.SoundEffect>();
		soundEffect.name = name;
		ActorPool.AddActor (soundEffect);
		soundEffect.InitialiseSound(name, stringClip[name], false, true);
		if (loopStart > 0) {
			soundEffect.SetLoopRange (loopStart);
		}
	}

	public void PlaySoundWithActor(string nameClip, string nameActor)
	{
		if(!stringClip.ContainsKey( nameClip))
		{
			Debug.LogWarning("sound effect " + nameClip + " is not loaded");
			return;
		}
		// The sound lives on the named actor's own GameObject, without a rename; soleObject false
		// means destroying it leaves that actor in place.
		GameObject stageObject = ActorPool.FindActor(nameActor).gameObject;
		SoundLib.SoundEffect soundEffect = stageObject.AddComponent<SoundLib.SoundEffect> ();
		ActorPool.AddActor(soundEffect);
		soundEffect.InitialiseSound (nameClip, stringClip [nameClip], false, false);

	}

	public void PlaySoundWithActorAndLoop(string nameClip, string nameActor)
	{
		if(!stringClip.ContainsKey( nameClip))
		{
			Debug.LogWarning("sound effect " + nameClip + " is not loaded");
			return;
		}
		GameObject stageObject = ActorPool.FindActor(nameActor).gameObject;
		SoundLib.SoundEffect soundEffect = stageObject.AddComponent<SoundLib.SoundEffect>();
		ActorPool.AddActor(soundEffect);
		soundEffect.InitialiseSound (nameClip, stringClip [nameClip], true, false);

	}

	/// <summary>
	/// Parented to the camera, so it stays 2D; it loops the whole clip, or from loopStart onward
	/// once that point is reached.
	/// </summary>
	public void PlaySoundAndLoop(string name, float loopStart = 0)
	{
		if(!stringClip.ContainsKey( name))
		{
			Debug.LogWarning("sound effect " + name + " is not loaded");
			return;
		}
		GameObject newObject = new GameObject("Sound: " + name);
		newObject.transform.parent = Camera.main.transform;
		SoundLib.SoundEffect soundEffect = newObject.AddComponent<SoundLib.SoundEffect>();
		soundEffect.name = name;
		ActorPool.AddActor (soundEffect);
		soundEffect.InitialiseSound(name, stringClip[name], true, true);
		if (loopStart > 0) {
			soundEffect.SetLoopRange (loopStart);
		}
	}

	public void PlaySoundAndLoopFadeIn(string name, float fadeIntime)
	{
		if(!stringClip.ContainsKey( name))
		{
			Debug.LogWarning("sound effect " + name + " is not loaded");
			return;
		}
		GameObject newObject = new GameObject("Sound: " + name);
		newObject.transform.parent = Camera.main.transform;
		SoundLib.SoundEffect soundEffect = newObject.AddComponent<SoundLib.SoundEffect>();
		soundEffect.name = name;
		ActorPool.AddActor (soundEffect);
		soundEffect.InitialiseSound(name, stringClip[name], true, true);

		soundEffect.FadeIn (fadeIntime);
	}

	//	functions for Timeline
	private void PlaySoundLoopWithFadeIn(string parameters, TimeLineEventData e)
	{
		// Parameters are "name" or "name:seconds", with a default fade of 2 s; invariant culture
		// means the decimal point must be ".".
		string[] paraAll = parameters.Split(':');
		if (paraAll.Length < 2) {
			PlaySoundAndLoopFadeIn (paraAll [0].Trim (), 2.0f);
		} else {
			float time = float.Parse (paraAll[1], CultureInfo.InvariantCulture);
			PlaySoundAndLoopFadeIn( paraAll[0].Trim(), time);
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void PlaySoundAndLoop(string parameters, TimeLineEventData e)
	{
		string[] paraAll = parameters.Split(':');
		if (paraAll.Length < 2) {
			// "name" alone loops the whole clip.
			PlaySoundAndLoop (paraAll [0].Trim (), 0);
		} else {
			float loopStart = float.Parse (paraAll[1], CultureInfo.InvariantCulture);
			PlaySoundAndLoop( paraAll[0].Trim(), loopStart);
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void PlaySound(string parameters, TimeLineEventData e)
	{
		playSound (parameters);
		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void PlaySoundAtPosition(string parameters, TimeLineEventData e)
	{
		//e.g. parameters should be: "coverop1:1.1,2.2,3.3"
		string[] parameter = parameters.Split(':');
		// Without a ':' the event completes without playing anything.
		if (parameter.Length < 2) {
			e.parentEpisode.OnEventComplete(e.uid);
			return;
		}
		// Needs three comma-separated numbers; fewer throws IndexOutOfRangeException before the
		// event completes.
		string[] pos = parameter[1].Split(','); // split position values
		Vector3 position = new Vector3(float.Parse(pos[0], CultureInfo.InvariantCulture), float.Parse(pos[1], CultureInfo.InvariantCulture), float.Parse(pos[2], CultureInfo.InvariantCulture));
		PlaySoundAtPosition (parameter[0].Trim(), position);
		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void PlaySoundWithActor(string parameters, TimeLineEventData e)
	{
		// Expects "clip:actor"; without a ':' paraAll[1] throws before completion is reported.
		string[] paraAll = parameters.Split(':');
		PlaySoundWithActor (paraAll [0].Trim (), paraAll [1].Trim ());
		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void PlaySoundWithActorAndLoop(string parameters, TimeLineEventData e)
	{
		string[] paraAll = parameters.Split(':');
		PlaySoundWithActorAndLoop (paraAll [0].Trim (), paraAll [1].Trim ());
		e.parentEpisode.OnEventComplete(e.uid);
	}

    //	functions for Timeline
    private void DimSoundEffectWithTime(string parameters, TimeLineEventData e)
    {
        string[] paraAll = parameters.Split(':');
        // Expects "name:seconds" and always dims toward 0.2.
        this.DimSoundEffectWithTime(paraAll[0].Trim(), float.Parse(paraAll[1], CultureInfo.InvariantCulture), 0.2f);
        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// The event registration picks the two-argument PlayVO overload by delegate type; this one
    /// only sets mSpeaking.
    /// </summary>
    public void PlayVO(string content){
	mSpeaking = true;
}

	/// <summary>
	/// Delays the fade by one frame.
	/// </summary>
	private IEnumerator fadeOutSound(SoundLib.SoundEffect effect, float time)
	{
		yield return null;
		effect.FadeOut( time);
	}

	//	functions for Timeline
	private void FadeinSoundEffect(string parameters, TimeLineEventData e)
	{
		string[] paraAll = parameters.Split(':');
		float time = 1;
		if (paraAll.Length >= 2) {
			time = float.Parse (paraAll [1], CultureInfo.InvariantCulture);
		}
		SoundLib.SoundEffect effect = ActorPool.FindActor(paraAll[0].Trim()) as SoundLib.SoundEffect;
		if (effect != null) {
			effect.FadeIn (time);
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}

	//	functions for Timeline
	private void FadeoutSoundEffect(string parameters, TimeLineEventData e)
	{
		string[] paraAll = parameters.Split(':');
		float time = 1;
		if (paraAll.Length >= 2) {
			time = float.Parse (paraAll [1], CultureInfo.InvariantCulture);
		}
		SoundLib.SoundEffect effect = ActorPool.FindActor(paraAll[0].Trim()) as SoundLib.SoundEffect;
		if (effect != null) {
			// The fade starts on the next frame, while the event below completes at once.
			StartCoroutine(fadeOutSound(effect, time));
		}
		e.parentEpisode.OnEventComplete(e.uid);

	}

	//	functions for Timeline
	private void ClearSoundEffects(string parameters, TimeLineEventData e)
	{
		// Removes every pooled SoundEffect, each through its DestroyActor.
		ActorPool.ClearActors<SoundLib.SoundEffect>();
		e.parentEpisode.OnEventComplete(e.uid);
	}

	// Use this for initialization
	void OnEnable () {
		// RequireComponent guarantees this AudioSource exists; it serves background music and UI
		// one-shots.
		mSource = GetComponent<AudioSource>();
		
		// background music related callback
		EventManager.StartListening("PlayVO", this.PlayVO);
		EventManager.StartListening("StopVO", this.StopVO);
		EventManager.StartListening("PlayVOAndWait", this.PlayVOAndWait);
		EventManager.StartListening("WaitForCurrentVO", this.WaitForCurrentVO);
		EventManager.StartListening("Pause", this.Pause);
        EventManager.StartListening("Resume", this.Resume);
        EventManager.StartListening("InteractionResume", this.Resume);

		EventManager.StartListening("SetBackgroundSoundTime", this.SetBgmTime);
		EventManager.StartListening("StopBackgroundSound", this.StopBgm);
		EventManager.StartListening("PlaySoundAndLoop", this.PlaySoundAndLoop);
		EventManager.StartListening("PlaySoundLoopWithFadeIn", this.PlaySoundLoopWithFadeIn);
		EventManager.StartListening("PlaySound", this.PlaySound);
		EventManager.StartListening("PlaySoundAtPosition", this.PlaySoundAtPosition);
		EventManager.StartListening("PlaySoundWithActor", this.PlaySoundWithActor);
		EventManager.StartListening("PlaySoundWithActorAndLoop", this.PlaySoundWithActorAndLoop);
		EventManager.StartListening("FadeinSoundEffect", this.FadeinSoundEffect);
		EventManager.StartListening("FadeoutSoundEffect", this.FadeoutSoundEffect);
		EventManager.StartListening("ClearSoundEffects", this.ClearSoundEffects);
		EventManager.StartListening("DimSoundEffectWithTime", this.DimSoundEffectWithTime);

	}

	void OnDisable()
	{
		EventManager.StopListening("PlayVO", this.PlayVO);
		EventManager.StopListening("StopVO", this.StopVO);
		EventManager.StopListening("PlayVOAndWait", this.PlayVOAndWait);
		EventManager.StopListening("WaitForCurrentVO", this.WaitForCurrentVO);
		EventManager.StopListening("ShowInstructionsUI", this.ShowInstructionsUI);
        EventManager.StopListening("Pause", this.Pause);
        EventManager.StopListening("Resume", this.Resume);
        EventManager.StopListening("InteractionResume", this.Resume);

        EventManager.StopListening("SetBackgroundSoundTime", this.SetBgmTime);
		EventManager.StopListening("StopBackgroundSound", this.StopBgm);
		EventManager.StopListening("PlaySoundAndLoop", this.PlaySoundAndLoop);
		EventManager.StopListening("PlaySoundLoopWithFadeIn", this.PlaySoundLoopWithFadeIn);
		EventManager.StopListening("PlaySound", this.PlaySound);
		EventManager.StopListening("PlaySoundAtPosition", this.PlaySoundAtPosition);
		EventManager.StopListening("PlaySoundWithActor", this.PlaySoundWithActor);
		EventManager.StopListening("PlaySoundWithActorAndLoop", this.PlaySoundWithActorAndLoop);
		EventManager.StopListening("FadeinSoundEffect", this.FadeinSoundEffect);
		EventManager.StopListening("FadeoutSoundEffect", this.FadeoutSoundEffect);
		EventManager.StopListening("ClearSoundEffects", this.ClearSoundEffects);
		EventManager.StopListening("DimSoundEffectWithTime", this.DimSoundEffectWithTime);
	}

	void ShowInstructionsUI(string parameters, TimeLineEventData e){
		if (e != null){
			e.parentEpisode.OnEventComplete(e.uid);
		}
	}
	
	/// <summary>
	/// parameters must be an integer PauseType; interaction pauses leave the background running.
	/// </summary>
	void Pause(string parameters, TimeLineEventData e){
        // do not allow user interaction do control background mussic
        Timeline.PauseType tp = (Timeline.PauseType)int.Parse(parameters);
        if (tp == Timeline.PauseType.Interaction)
            return;
        if ( mBgmPlaying){
			mSource.Pause();
		}
	}
	
	void Resume(string parameters, TimeLineEventData e){
        // Empty parameters are ignored here, while Pause would throw on them in int.Parse.
        if (parameters.Length <= 0)
            return;
        Timeline.PauseType tp = (Timeline.PauseType)int.Parse(parameters);
        if (tp == Timeline.PauseType.Interaction)
            return;
        if ( mBgmPlaying){
			mSource.UnPause();
		}
	}
	
	void StopVO(string parameters, TimeLineEventData e)
	{
		// Stops one Sound actor, the one FindActor returns.
		Actor a = ActorPool.FindActor<SoundLib.Sound>();
		if (a != null){
			Debug.Log("stop vo:" + a.name);
			ActorPool.DestroyActor(a);
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}
	
	private void SetBgmTime(string parameters, TimeLineEventData e){
		float newVal = float.Parse(parameters, CultureInfo.InvariantCulture);
		jumpBackgroundTo(newVal);
		e.parentEpisode.OnEventComplete(e.uid);
	}

	private void StopBgm(string parameters, TimeLineEventData e){
		if (mBgmPlaying){
			mBgmPlaying = false;
			mSource.Stop();
		}
		e.parentEpisode.OnEventComplete(e.uid);
	}

	/// <summary>
	/// Waits one frame, then plays at full level.
	/// </summary>
	IEnumerator playVOCoroutine (string parameters)
	{
		yield return null;
		generateVO (parameters, 1.0f);
	}
	
	/// <summary>
	/// generate SoundObject
	/// </summary>
	/// <param name="parameters"></param>
	/// <param name="level"></param>
	private void generateVO(string parameters, float level){
		
		// The voice-over id resolves to an asset name and bundle before loading.
		AssetReference assetInfo = VoiceOverController.Instance.GetAudioForID(parameters);
		AudioClip clip = AssetController.Instance.LoadAsset<AudioClip>(assetInfo.assetName, assetInfo.assetBundle);

		GameObject newObject = new GameObject ("Sound: " + parameters);
		Sound mSound = newObject.AddComponent<Sound>();
		ActorPool.AddActor(mSound);
		// No event data is passed, so no timeline event waits on this voice-over.
		mSound.InitialiseSound(clip, null);
		mSound.SetSoundLevel(level);
	}

	public Sound GetCurrentVO(){
		return ActorPool.FindActor<Sound>() as Sound;
	}

	public void SetVOVolume (float level) {
		Sound effect = ActorPool.FindActor<Sound>() as Sound;
		if (effect != null) {
			effect.SetSoundLevel (level);
		}
	}
	
	
	/// <summary>
	/// Replays the current voice-over in the newly selected language. It reads the elapsed time and
	/// the id, destroys the old Sound and loads the same id again. It starts the new one paused at
	/// that time, carrying over the old sound's event data.
	/// </summary>
	public void HandleLanguageChange(){
		// stop current VO if there is
		Sound cSound = GetCurrentVO ();
		float mCcurrentTime = 0;
		string cName = string.Empty;
		if (cSound != null) {
			mCcurrentTime = cSound.getElapsedTime ();
			// Strips the 7-character "Sound: " prefix that generateVO and PlayVOAndWait give the
			// object.
			cName = cSound.gameObject.name.Substring (7);
			
			ActorPool.DestroyActor (cSound);
            Debug.Log("changing VO during: " + cName + " / " + mCcurrentTime);
            AssetReference nAssetInfo = VoiceOverController.Instance.GetAudioForID (cName);
			AudioClip nClip = AssetController.Instance.LoadAsset<AudioClip> (nAssetInfo.assetName, nAssetInfo.assetBundle);
			GameObject newObject = new GameObject ("Sound: " + cName);
			Sound mSound = newObject.AddComponent<Sound> ();
			ActorPool.AddActor (mSound);
			mSound.InitialiseSoundWhilePaused (nClip, cSound.GetEventData(), mCcurrentTime);
		}
	}
	
	private void PlayVO(string parameters, TimeLineEventData e)
	{
		// Without a ':' (or with one at index 0) the whole string is the id at level 1;
		// "intro:0.5" plays "intro" at 0.5.
		if( parameters.IndexOf(":") <= 0)
		{
			generateVO (parameters, 1.0f);
		}
		else
		{
			string[] parmeters = parameters.Split(':');
			generateVO (parmeters[0].Trim(), float.Parse(parmeters[1], CultureInfo.InvariantCulture));
		}
		if (e != null){
			e.parentEpisode.OnEventComplete(e.uid);
		}
	}

	/// <summary>
	/// The Sound takes over e and so decides when the event completes; without a playing
	/// voice-over, the event completes at once.
	/// </summary>
	private void WaitForCurrentVO(string parameters, TimeLineEventData e){
		Sound sound = ActorPool.FindActor<Sound>() as Sound;
		if (sound == null){
			Debug.LogWarning("There is no VO playing back");
			e.parentEpisode.OnEventComplete(e.uid);
			return;
		}
		sound.SetEventData(e);
	}

	/// <summary>
	/// Never completes the event itself; the Sound receives e, and its level is not set here.
	/// </summary>
	private void PlayVOAndWait(string parameters, TimeLineEventData e)
	{
		GameObject newObject = new GameObject ("Sound: " + parameters);
		Sound mSound = newObject.AddComponent<Sound>();
		ActorPool.AddActor(mSound);

		AssetReference assetInfo = VoiceOverController.Instance.GetAudioForID(parameters);
		AudioClip clip = AssetController.Instance.LoadAsset<AudioClip>(assetInfo.assetName, assetInfo.assetBundle);


		mSound.InitialiseSound(clip, e);
	}
}
