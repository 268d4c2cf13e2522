using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays its episodes in list order and reports to the Timeline when the last one completes.
/// mEpisodeIndex is -1 while the clean start episode runs, and 0..Count-1 for the list.
/// </summary>
public class Chapter
{
    /// <summary>
    /// Episode List
    /// </summary>
    private List<Episode> episodes;

    /// <summary>
    /// Clean Start Episode
    /// </summary>
    private Episode cleanStartepisode;
    
    /// <summary>
    /// Timeline Controller
    /// </summary>
    private Timeline timeline;

    /// <summary>
    /// Current played episode index
    /// Based on this var value, episodes will execute the method
    /// OnEpisodeCompelte which trigger the next episode in the list.
    /// </summary>
    private int mEpisodeIndex;

    /// <summary>
    /// Time component of current chapter
    /// </summary>
    private ChapterTime mChapterTime;



    private InfoCardList infoCardList;
    private SoundEffect[] soundEffectList;

    /// <summary>
    /// States to remember the playback state of current chapter
    /// </summary>
    private bool mPaused;

    /// <summary>
    /// If current chapter is paused, and the episode ends during the pause,
    /// this value will set to true and waiting for the onResume function to
    /// invoke OnEpisodeComplete to manually process the end of this episode
    /// </summary>
    private bool mEpisodeAlreadyEnded;

    /// <summary>
    /// Set once the sound effects have been handed to SoundController, so the clean start and
    /// progressive paths do not load them a second time.
    /// </summary>
    private bool mAudioAlreadyLoaded;


 
    private string mTitle, mIndex, mDescription, mCTA, mTranscript;

    private float mMarkerSpacing = 30.0f;

  

    public Chapter() { }

    /// <summary>
    /// Parse chapter serializable object into useful in-app data structure
    /// </summary>
    /// <param name="chapterSO"></param>
    public Chapter(ChapterSO chapterSO)
    {
        // initialize episode list
        episodes = new List<Episode>();
        foreach(EpisodeDict episodeDict in chapterSO.episodes)
        {
            episodes.Add(new Episode(episodeDict.events, this));
        }

        // initialize clean start episode
        cleanStartepisode = new Episode(chapterSO.cleanStartEpisode.events, this);

        infoCardList = chapterSO.infoCardList;
        soundEffectList = chapterSO.soundEffects;

        // Looked up once at construction. OnEpisodeComplete reports the chapter end to this
        // instance.
        timeline = Object.FindObjectOfType<Timeline>();

        // The index shown for the chapter comes from chapterTitle, and the title from
        // chapterTitle2.
        mIndex = chapterSO.chapterTitle;

        mTitle = chapterSO.chapterTitle2;

        mDescription = chapterSO.chapterDescription;

        mMarkerSpacing = chapterSO.markerDistance;

        mChapterTime = chapterSO.time;

        mCTA = chapterSO.chapterCTA;

        mTranscript = chapterSO.chapterTranscript;
    }

    /// <summary>
    /// Control the whole chapter quota,
    /// put the chapter on holding and prevent it from executing
    /// any event in the event list
    /// </summary>
    public void Pause()
    {
        mPaused = true;
        // Drops any end left over from an earlier pause, so Resume only replays an episode that
        // ended during this pause.
        mEpisodeAlreadyEnded = false;
    }

    /// <summary>
    /// Resume the on hold chapter, also prevent multiple call of OnEpisodeComplete
    /// if the episode is already ended while chapter was paused
    /// </summary>
    public void Resume()
    {
        // resume the playback setting
        mPaused = false;
        
        // resume execution of episodes and events
        if (mEpisodeAlreadyEnded)
        {
            // Cleared before the call so the pending completion is processed once, not again on a
            // later Resume.
            mEpisodeAlreadyEnded = false;
            OnEpisodeComplete();
            Debug.Log("resuming finished episode");
        }

        // resume with the body area clean start phase
        if(mEpisodeIndex == -1)
        {
            ProgressiveStart();
        }
    }



    /// <summary>
    /// Execute Generic progressive playback
    /// </summary>
    public void ProgressiveStart()
    {
        if (!mAudioAlreadyLoaded)
        {
            mAudioAlreadyLoaded = true;    
            Singleton<SoundController>.Instance.compareAndOrganzeSoundEffects(soundEffectList);
        }
         

        mEpisodeIndex = 0;
        // Requires at least one episode. There is no count check here.
        episodes[0].Trigger();
    }

    /// <summary>
    /// Execute the Clean Start phase for Body specific playbacks
    /// </summary>
    public void CleanStart()
    {
        // Always loads the sound effects and marks them loaded, so the switch to episode 0 after
        // the clean start skips reloading.
        mAudioAlreadyLoaded = true;
        Singleton<SoundController>.Instance.compareAndOrganzeSoundEffects(soundEffectList);
       

        // -1 tells OnEpisodeComplete, Resume and DestroyChapterAndEvents that the clean start
        // phase is active.
        mEpisodeIndex = -1;
        cleanStartepisode.Trigger();
        
    }



    /// <summary>
    /// Common task to handle with the end of each episode,
    /// it also has conditional call to prevent calling
    /// the next episode when chapter exceeds its boundary
    /// </summary>
    public void OnEpisodeComplete()
    {
        // if complete after chapter is on hold
        // put it on pending and waiting for resume
        // function to trigger it again
        if (mPaused)
        {
            Debug.Log("episode ended while paused");
            mEpisodeAlreadyEnded = true;
            
            return;
        }

        // if this is a clean start episode
        if (mEpisodeIndex == -1)
        {
            Debug.Log("clean start complete");
            if (!mAudioAlreadyLoaded)
            {
                mAudioAlreadyLoaded = true;
                Singleton<SoundController>.Instance.compareAndOrganzeSoundEffects(soundEffectList);
            }
            
            mEpisodeIndex = 0;
            // With no episodes after a clean start, the index stays 0, nothing is triggered and
            // the timeline is not told the chapter ended.
            if(episodes.Count > 0)
            {
                episodes[0].Trigger();
            }
            
            return;

        }

        // Example: with 3 episodes, completing index 2 moves to 3, which ends the chapter.
        mEpisodeIndex++;

        // if exceeds episode boundary, chapter ends
        if (mEpisodeIndex >= episodes.Count)
        {
            timeline.OnChapterComplete();
        }
        // else trigger the next episode
        else
        {
            episodes[mEpisodeIndex].Trigger();
        }
    }




    /// <summary>
    /// Clear memory allocations, called when exiting current chapter
    /// </summary>
    public void DestroyChapterAndEvents()
    {
        // clear in progress events first
        if (mEpisodeIndex > -1 && mEpisodeIndex < episodes.Count)
        {
            episodes[mEpisodeIndex].ClearAllInProgressEvents();
        }
        else if (mEpisodeIndex == -1)
        {
            cleanStartepisode.ClearAllInProgressEvents();
        }

        // Only the episode list is emptied. The clean start episode is still referenced.
        episodes.Clear();

    }

    public ChapterTime GetTime()
    {
        return mChapterTime;
    }

    public InfoCardList GetInfoCardList()
    {
        return infoCardList;
    }

    public string GetIndex()
    {
        return mIndex;
    }

    public string GetTitle()
    {
        return mTitle;
    }

    public string GetDescription()
    {
        return mDescription;
    }

    public float GetMarkerSpacing()
    {
        return mMarkerSpacing;
    }

    public string GetCTA()
    {
        return mCTA;
    }

    public string GetTranscript()
    {
        return mTranscript;
    }
}
