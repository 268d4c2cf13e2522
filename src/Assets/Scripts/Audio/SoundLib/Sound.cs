using UnityEngine;
namespace SoundLib
{
	/// <summary>
	/// Plays a clip once at the main camera's position. It follows timeline Pause/Resume except for
	/// Interaction pauses, and reports its event complete near the clip's end.
	/// </summary>
	public class Sound : Actor
	{
		
		AudioSource audioSource;
		TimeLineEventData eventData;
		
		public void InitialiseSound(AudioClip clip, TimeLineEventData e)
		{
			transform.position = Camera.main.transform.position;
			
			audioSource = gameObject.AddComponent<AudioSource> ();
			audioSource.clip = clip;
			audioSource.Play ();
			
			eventData = e;
			
			EventManager.StartListening ("Pause", Pause);
			EventManager.StartListening ("Resume", Resume);
			EventManager.StartListening ("InteractionResume", Resume);
		}
		
		/// <summary>
		/// Play then Pause leaves the source paused at startTime, so a later Resume starts from
		/// there.
		/// </summary>
		public void InitialiseSoundWhilePaused(AudioClip clip, TimeLineEventData e, float startTime=0.0f)
		{
			transform.position = Camera.main.transform.position;
			
			audioSource = gameObject.AddComponent<AudioSource> ();
			audioSource.clip = clip;
			audioSource.time = startTime;
			audioSource.Play ();
			audioSource.Pause();
			
			eventData = e;
			
			EventManager.StartListening ("Pause", Pause);
			EventManager.StartListening ("Resume", Resume);
			EventManager.StartListening ("InteractionResume", Resume);
		}

		public float getElapsedTime()
		{
			if(audioSource.clip == null){
				return 0;
			}
			return audioSource.time;
		}

		public float GetRemainingTime()
		{
			if(audioSource.clip == null){
				return 0;
			}
			// Remaining seconds of the clip.
			return audioSource.clip.length - audioSource.time;
		}
		public TimeLineEventData GetEventData()
		{
			return eventData;
		}
		public void SetEventData(TimeLineEventData e)
		{
			eventData = e;
		}

		public void SetSoundLevel(float level)
		{
			audioSource.volume = level;
		}
		
		/// <summary>
		/// After this, a disabled sound no longer reacts to Pause or Resume.
		/// </summary>
		void OnDisable()
		{
			EventManager.StopListening ("Pause", Pause);
			EventManager.StopListening ("Resume", Resume);
			EventManager.StopListening ("InteractionResume", Resume);
		}
		
		public override void Pause(string param, TimeLineEventData eventData)
		{
			
			// param must be an integer string; int.Parse throws otherwise.
			Timeline.PauseType pauseType = (Timeline.PauseType)((int.Parse(param)));
			
			// Dont stop sounds being played during user interaction, to prevent page turn audio getting lost as its playing
			if(pauseType == Timeline.PauseType.Interaction){
				return;
			}
			audioSource.Pause();
		}
		
		public override void Resume(string param, TimeLineEventData eventData)
		{
			// An Interaction resume is ignored just as the matching pause was, so the two stay
			// paired.
			Timeline.PauseType pauseType = (Timeline.PauseType)((int.Parse(param)));
			if(pauseType == Timeline.PauseType.Interaction)
			{
				return;
			}
			audioSource.UnPause();
		}

		
		public override void DestroyActor()
		{
			audioSource.Stop();
			Destroy(gameObject);
		}

		
		void Update () {
			if(audioSource.clip == null){
				return;
			}
			// a frame ahead: the clip's last 1% can end between two frames, and a stopped clip is back at 0
			float progress = Mathf.Clamp01((audioSource.time + Time.deltaTime)/audioSource.clip.length);
			if(progress >= 0.99f)
			{
				ActorPool.DestroyActor (this);
				if(eventData != null){
					eventData.parentEpisode.OnEventComplete(eventData.uid);
				}
			}
		}

		public override bool CanBeDestroyed()
		{	
			return  true;
		}
	}	
}
