using Localisation;
using UnityEngine;

/// <summary>
///     The ApplicationController is a global, persistant controller for the application.
///     It is responsible for managing any data created by the user such as their language and sound settings. All of this
///     data is stored persistently
///     on the device so that even if the application is closed the user preferences are remembered.
///     It also manages any global actions, such as calling to the Android system to close the application entirely.
/// </summary>
public class ApplicationController : Singleton<ApplicationController>
{
    public delegate void ApplicationControllerEvent(ApplicationController sender);

    public event ApplicationControllerEvent EventSubtitlesChanged;

    // Last chapter that the user viewed
    public int LastChapterIndex { get; private set; }

    // Whether to show subtitles
    public bool SubtitlesEnabled { get; private set; }

    // Whether to show the popup telling use we've surpassed the time limit
    // to complete hand tracking
    public bool HasSeenTimelinePrompt { get; private set; }

    // Whether the user has completed the onboarding experience
    public bool HasCompletedOnboarding { get; private set; }

    // Whether the user has completed a full loop of hand detection
    public bool HasCompletedHandDetection { get; private set; }

    // Which AR camera mode the user currently has
    public int ARMode { get; private set; }

    public bool SoundEnabled { get; private set; }

    // Player Prefs keys
    private static readonly string KEY_COMPLETED_ONBOARDING = "keyCompletedOnboarding";
    private static readonly string KEY_COMPLETED_HAND_DETECTION = "keyCompletedHandDetection";
    private static readonly string KEY_LANGUAGE = "keyLanguage";
    private static readonly string KEY_SUBTITLES = "keySubtitles";
    private static readonly string KEY_LAST_CHAPTER = "keyLastChapter";
    private static readonly string KEY_TIMELINE_PROMPT = "keyTimelinePrompt";
    private static readonly string KEY_AR_MODE = "keyARMode";
    private static readonly string KEY_SOUND_ENABLED = "keySoundEnabled";

    protected void Awake()
    {
        // Initialise settings
        HasCompletedOnboarding = PlayerPrefs.GetInt(KEY_COMPLETED_ONBOARDING, 0) == 1;
        HasCompletedHandDetection = PlayerPrefs.GetInt(KEY_COMPLETED_HAND_DETECTION, 0) == 1;
        // -1 means no chapter has been viewed yet.
        LastChapterIndex = PlayerPrefs.GetInt(KEY_LAST_CHAPTER, -1);
        SubtitlesEnabled = PlayerPrefs.GetInt(KEY_SUBTITLES, 0) == 1;
        HasSeenTimelinePrompt = PlayerPrefs.GetInt(KEY_TIMELINE_PROMPT, 0) == 1;
        // A fresh install starts in AR mode 1 with sound on.
        ARMode = PlayerPrefs.GetInt(KEY_AR_MODE, 1);
        SoundEnabled = PlayerPrefs.GetInt(KEY_SOUND_ENABLED, 1) == 1;

        // Start loading analytics services
        AnalyticsController.Instance.Load();

        // Load the localisation text data
        LocalisationController.instance.Load();

        // Set the last used language
        if (PlayerPrefs.HasKey(KEY_LANGUAGE))
            LocalisationController.instance.currentLanguage = PlayerPrefs.GetString(KEY_LANGUAGE);

        // Muting goes through the global listener, so every audio source is silenced without
        // tracking each one.
        AudioListener.volume = SoundEnabled ? 1 : 0;
    }

    /// <summary>
    ///     This function acts as a wrapper for an Android function call
    /// </summary>
    public void CloseApplication()
    {
        // We use Native Java function (via Unity) instead of Application.Quit because
        // the Application.Quit kills the hosts app without proper closing the AR
        var jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        // Passing true sends the whole task to the background instead of finishing the activity.
        // This only works on an Android player.
        jo.Call<bool>("moveTaskToBack", true);
    }

    public void SetCompletedOnboarding(bool complete)
    {
        HasCompletedOnboarding = complete;

        PlayerPrefs.SetInt(KEY_COMPLETED_ONBOARDING, complete ? 1 : 0);
        // Saving on every change keeps the value if the process is killed before a normal quit.
        PlayerPrefs.Save();
    }

    public void SetCompletedHandDetection(bool complete)
    {
        HasCompletedHandDetection = complete;

        PlayerPrefs.SetInt(KEY_COMPLETED_HAND_DETECTION, complete ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void SetLastChapterIndex(int index)
    {
        LastChapterIndex = index;

        PlayerPrefs.SetInt(KEY_LAST_CHAPTER, index);
        PlayerPrefs.Save();
    }

    public void SetLanguage(string language)
    {
        // Compared before assigning, so SoundController reacts only to a real change, while the
        // value is saved either way.
        var changed = LocalisationController.instance.currentLanguage != language;
        LocalisationController.instance.currentLanguage = language;

        PlayerPrefs.SetString(KEY_LANGUAGE, language);
        PlayerPrefs.Save();

        if (changed)
            SoundController.Instance.HandleLanguageChange();
    }

    public void SetSubtitlesEnabled(bool enabled)
    {
        // Listeners are notified only when the value actually changes.
        if (enabled == SubtitlesEnabled)
            return;

        SubtitlesEnabled = enabled;

        PlayerPrefs.SetInt(KEY_SUBTITLES, enabled ? 1 : 0);
        PlayerPrefs.Save();

        if (EventSubtitlesChanged != null)
            EventSubtitlesChanged(this);
    }

    public void SetSoundEnabled(bool enabled)
    {
        SoundEnabled = enabled;
        AudioListener.volume = SoundEnabled ? 1 : 0;

        PlayerPrefs.SetInt(KEY_SOUND_ENABLED, enabled ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void SetHasSeenTimelinePrompt(bool enabled)
    {
        HasSeenTimelinePrompt = enabled;

        PlayerPrefs.SetInt(KEY_TIMELINE_PROMPT, enabled ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void SetARMode(int mode)
    {
        ARMode = mode;

        // The mode is stored as given.
        PlayerPrefs.SetInt(KEY_AR_MODE, mode);
        PlayerPrefs.Save();
    }
}
