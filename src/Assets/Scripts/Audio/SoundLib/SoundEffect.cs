/*
 * Plays one AudioClip through an AudioSource that it adds to its own GameObject, and each frame in
 * Update handles ending, partial looping, temporary dimming and fading of that source.
 * InitialiseSound must run first, because it creates the AudioSource that every other method
 * touches. FadeIn and FadeOut only record a start time and a period, and Update turns these into
 * volume. When the component was given its own GameObject (isSoleObject), destroying it removes
 * that whole object. Otherwise it removes only the AudioSource and itself.
 */
using UnityEngine;
using DG.Tweening;

namespace SoundLib
{
	public class SoundEffect : Actor {
		
		private AudioSource audioSource;
		    
		private string fileName;
		/// <summary>
		/// True when the caller created a GameObject just for this sound; it picks the fade clock
		/// and decides what DestroyActor removes.
		/// </summary>
		private bool isSoleObject;
		// using UNix clock for gameplay sessions, and Unity Time.time for menu music, because it doesnt stop ticking
		
		private float fadeoutTime = -1;
		private float fadeoutPeriod = 1;
		/// <summary>
		/// fadeoutTime and fadeinTime hold -1 while no fade runs; from 0 up they are the fade's
		/// start time on the chosen clock.
		/// </summary>
		private float fadeinTime = -1;
		private float fadeinPeriod = 1;

		// used to lower volume when playing UI sound
		private float mDimPeriod = 2.0f;
		private float mDimVolume = 0.2f;
		/// <summary>
		/// Zero means no dim has been requested; DimVolume sets it to a positive Time.time.
		/// </summary>
		private float mDimStartTime = 0;
		/// <summary>
		/// Length in seconds of the ramp down at the start of a dim and back up at its end.
		/// </summary>
		private readonly float FadeDuration = 0.5f;

		/// <summary>
		/// Volume captured when a fade starts; both fades scale from this value.
		/// </summary>
		private float mInitVolume = 0;
		// the level the volume is set to, which a dim returns to
		private float mLevel = 1.0f;

		private bool loopClip;
		private bool loopPart;
		/// <summary>
		/// startSample and endSample stay -1 until SetLoopRange converts its seconds into sample
		/// indices.
		/// </summary>
		private int startSample = -1;
		private int endSample = -1;
		/// <summary>
		/// Becomes true once playback first reaches startSample, so the clip's opening plays once
		/// before the loop range takes over.
		/// </summary>
		private bool inLoopingPart;

		private bool isBackgroundSound;

		private readonly string backLoop1 = "background_loop";
		private readonly string backLoop2 = "background_loop_2";

		/// <summary>
		/// Update lowers the volume linearly from its current value to zero over time seconds, then
		/// destroys the actor once it is at or below 0.01; fade-out is checked before fade-in, so
		/// it wins if both are set.
		/// </summary>
		public void FadeOut(float time=1f)
		{
			mInitVolume = audioSource.volume;
			fadeoutPeriod = time;
			this.fadeoutTime = isSoleObject? Time.time : TimerEventListener.GetElapsedSeconds();
		}

		/// <summary>
		/// Silences the source at once; Update then ramps it back toward the earlier volume, e.g.
		/// 0.8 with time 2 gives 0.4 after one second.
		/// </summary>
		public void FadeIn(float time=1f)
		{
			mInitVolume = audioSource.volume;
			audioSource.volume = 0;
			fadeinPeriod = time;
			this.fadeinTime = isSoleObject? Time.time : TimerEventListener.GetElapsedSeconds();
		}
		
		/// <summary>
		/// A null clip destroys only this component and returns before an AudioSource exists.
		/// Background loops, matched by file name, never subscribe to the pause events.
		/// </summary>
		public void InitialiseSound(string filename, AudioClip clip, bool loop, bool soleObject)
		{
			isSoleObject = soleObject;
			fileName = filename;
			isBackgroundSound = filename == backLoop1 || filename == backLoop2;
            if (clip == null)
			{
                Debug.LogWarning ("Trying to play null audioclip");
				Destroy(this);
				return;
			}
			// Create an audio source to actually play the sound
			
			audioSource = this.gameObject.AddComponent<AudioSource>();
			audioSource.clip = clip;
			audioSource.loop = loop;
			
			// Anything not attached to the main camera becomes a fully 3D sound that is audible
			// only between 0.3 and 1.8 units; this needs Camera.main to exist.
			if (this.transform.parent != Camera.main.transform && this.transform != Camera.main.transform)
			{
				audioSource.spatialBlend = 1;
				audioSource.minDistance = 0.3f;
				audioSource.maxDistance = 1.8f;
			}
			
			loopClip = loop;
						
			audioSource.Play();
			if (!isBackgroundSound) {
				EventManager.StartListening("Pause", this.Pause);
				EventManager.StartListening("Resume", this.Resume);	
                EventManager.StartListening("InteractionResume", this.Resume);	
			}
		}

		/// <summary>
		/// Seconds become sample indices by the ratio samples / length: a 1 s clip of 44100 samples
		/// with startTime 0.5 gives 22050. A negative endTime means the clip's last sample.
		/// </summary>
		public void SetLoopRange(float startTime=0, float endTime=-1)
		{
			loopPart = true;
			loopClip = true;
			inLoopingPart = false;
			AudioClip clip = audioSource.clip;
			audioSource.loop = true;
			startSample = (int)Mathf.Floor(clip.samples * startTime / clip.length);
			endSample = endTime < 0 ? clip.samples : (int)Mathf.Floor(clip.samples * endTime / clip.length);
		}

		/// <summary>
		/// Dims always run on Time.time, whatever isSoleObject says.
		/// </summary>
		public void DimVolume(float period, float target = 0.2f)
		{
			mDimStartTime = Time.time;
			mDimPeriod = period;
			mDimVolume = target;
		}

		public void SetVolume( float level)
		{
			// Also stores the level so that a dim returns to it.
			audioSource.volume = mLevel = level;
		}

		public void SetPitch( float pitch)
		{
			//NOTICE!!  as it turns out the changing pitch changes the speed as well
			// thus may not be a good option 
		}

		void Update(){
			float currentTime = TimerEventListener.GetElapsedSeconds();
			float sysTime = Time.time;

			if (!loopClip)
			{
				// a frame ahead: the clip's last 1% can end between two frames, and a stopped clip is back at 0
				float elapsed = Mathf.Clamp01((audioSource.time + Time.deltaTime) / audioSource.clip.length);
				if (elapsed >= 0.99f) {
					ActorPool.DestroyActor(this);
				}
			}
			else if (loopPart)
			{
				if (inLoopingPart)
				{
					// Past endSample the playhead jumps back to startSample; if AudioSource
					// looping wrapped it to 0, Max pulls it up to startSample.
					audioSource.timeSamples = audioSource.timeSamples >= endSample ? startSample : Mathf.Max(audioSource.timeSamples, startSample);
				}
				else
				{
					inLoopingPart = audioSource.timeSamples >= startSample;
				}
			}

			// mDimStartTime > 0 means that there is UI sound effect currently playing
			if( mDimStartTime > 0 && sysTime < (mDimStartTime + mDimPeriod))
			{
				float dimElapsed = sysTime - mDimStartTime;
				// middleDistance is 1 at both ends of the period and 0 at its middle, and edgeFade
				// falls from 1 to 0 over the first FadeDuration and rises again over the last.
				// With period 2 at 0.25 s, the values are 0.75 and 0.5, so min² = 0.25 and the
				// volume is 0.2 + 0.8 × 0.25 = 0.4.
				float middleDistance = 2.0f * Mathf.Abs (Mathf.Clamp01(dimElapsed / mDimPeriod) - 0.5f);
				float edgeFade = Mathf.Clamp01 (1.0f - dimElapsed / FadeDuration) + 
					Mathf.Clamp01((1.0f- (mDimPeriod - dimElapsed) / FadeDuration));

				// the volume >= target;
				audioSource.volume = mDimVolume + ( mLevel - mDimVolume ) *  Mathf.Pow ( Mathf.Min(middleDistance, edgeFade), 2.0f);
			}

			// Fades run after the dim in the same frame, so a running fade overrides the dim's
			// volume.
			float 	timeElapsed = isSoleObject ? sysTime : currentTime;
			if (fadeoutTime >= 0)
			{
				float fade = (timeElapsed - fadeoutTime) / fadeoutPeriod;
				audioSource.volume = mInitVolume * Mathf.Clamp01(1 - fade);
				if (audioSource.volume <= 0.01f)
				{
					ActorPool.DestroyActor(this);
				}
			}
			else if (fadeinTime >= 0)
			{
				float fade = (timeElapsed - fadeinTime) / fadeinPeriod;
				audioSource.volume = mInitVolume * Mathf.Clamp01(fade);
			}
		}
		
		/// <summary>
		/// Drops the same three subscriptions that InitialiseSound added.
		/// </summary>
		void OnDisable()
		{
			if (!isBackgroundSound) {
				EventManager.StopListening("Pause", this.Pause);
				EventManager.StopListening("Resume", this.Resume);	
                EventManager.StopListening("InteractionResume", this.Resume);	
			}
		}
		
		/// <summary>
		/// param must parse as an integer PauseType, or int.Parse throws; interaction pauses leave
		/// the effect playing.
		/// </summary>
		public override void Pause(string param, TimeLineEventData eventData){
            // do not allow user interaction do control background mussic, otherwise you can control background sound
            Timeline.PauseType tp = (Timeline.PauseType)int.Parse(param);
            if (tp == Timeline.PauseType.Interaction)
                return;
            audioSource.Pause();
		}
		
		public override void Resume(string param, TimeLineEventData eventData){
            Timeline.PauseType tp = (Timeline.PauseType)int.Parse(param);
            if (tp == Timeline.PauseType.Interaction)
                return;
            audioSource.UnPause();
		}
		
		/// <summary>
		/// A sole object loses its whole GameObject, children included; a sound attached to another
		/// actor removes only its AudioSource and itself.
		/// </summary>
		public override void DestroyActor()
		{
            Debug.Log ("destroy sound effect: " + fileName);
            audioSource.Stop();
			if (isSoleObject) {
				Destroy (this.gameObject);
			} else {
				Destroy (audioSource);
				Destroy (this);
			}
		}

		public override string GetActorName(){
			return fileName;
		}
		
		public override bool CanBeDestroyed()
		{
			return true;
		}
    }
}
