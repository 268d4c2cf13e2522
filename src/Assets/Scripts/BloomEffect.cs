/*
 * Drives a Kino.Bloom post effect on the same GameObject from named timeline events and eases it
 * toward target values each frame. Awake caches the component, starts it disabled at zero
 * intensity and records its starting threshold and radius as the defaults. While auto control is
 * on, Update moves intensity toward mIntensityTarget and threshold and radius toward their
 * defaults by lerpRatio each unpaused frame. The event handlers either set the bloom directly or
 * change the targets, and each one ends by reporting its event complete to the parent episode.
 * disableAutoControl and enableAutoControl let other code hold the values still, for example while
 * SetIntensity drives them by hand.
 */
using System.Globalization;
using UnityEngine;

public class BloomEffect : Actor
{
    protected Kino.Bloom mBloom;
    protected Material mBWMat;
    protected const float initIntensity = 0;
    /// <summary>
    /// Value that Update eases intensity toward; handlers that set intensity directly copy it here
    /// so Update holds it instead of pulling it back.
    /// </summary>
    protected float mIntensityTarget;
    protected float mBackupIntensity;
    /// <summary>
    /// When true, Update leaves intensity, threshold and radius wherever they were last set.
    /// </summary>
    protected bool mExtraControl;
    /// <summary>
    /// Share of the remaining gap closed each frame; 0.045 is also the value ResetLerpRatio
    /// restores.
    /// </summary>
    protected float lerpRatio = 0.045f;

    protected float defaultThreshold;
    protected float defaultRadius;
    /// <summary>
    /// Copies of the Awake values; ResetParameters restores the defaults from these.
    /// </summary>
    protected float backupThreshold;
    protected float backupRadius;

    private void Awake()
    {
        // Needs a Kino.Bloom on this GameObject; the effect starts off at zero intensity until an
        // event or SetIntensity enables it.
        mBloom = gameObject.GetComponent<Kino.Bloom>();
        mBloom.enabled = false;
        mBloom.intensity = initIntensity;

        backupThreshold = defaultThreshold = mBloom.thresholdGamma;
        backupRadius = defaultRadius = mBloom.radius;
    }

    void Update()
    {
        if (mPaused) return;

        if (!mExtraControl)
        {
            // The easing depends on the frame rate: at 0.045, intensity 8 heading to 0 becomes
            // 7.64 after one frame and keeps closing 4.5% of what is left.
            mBloom.intensity = Mathf.Lerp(mBloom.intensity, mIntensityTarget, lerpRatio);
            mBloom.thresholdGamma = Mathf.Lerp(mBloom.thresholdGamma, defaultThreshold, lerpRatio);
            mBloom.radius = Mathf.Lerp(mBloom.radius, defaultRadius, lerpRatio);
        }
    }

    public void disableAutoControl()
    {
        mExtraControl = true;
        // Freezes the target at the current intensity, so after enableAutoControl intensity eases
        // back to this value, while threshold and radius drift back to their defaults.
        mIntensityTarget = mBloom.intensity;
    }

    public void SetIntensity(float val)
    {
        mBloom.enabled = true;
        // val 0 gives intensity 0, the default threshold and the default radius; with val 0.5 and
        // radius 2.5 the result is intensity 1, half the threshold and radius 2.5 + 4.5 * 0.5 =
        // 4.75.
        mBloom.intensity = 2 * val;
        mBloom.thresholdGamma = defaultThreshold * (1 - val);
        mBloom.radius = defaultRadius + (7 - defaultRadius) * val;
    }

    public void enableAutoControl()
    {

        mExtraControl = false;
    }

    public void SetLerpRatio(float val)
    {
        mBloom.enabled = true;
        // ResetLerpRatio puts this target back after a temporary easing speed.
        mBackupIntensity = mIntensityTarget;
        lerpRatio = Mathf.Clamp01(val);
    }

    public void ResetLerpRatio()
    {
        lerpRatio = 0.045f;
        mIntensityTarget = mBackupIntensity;
    }

    public override string GetActorName()
    {
        return "BloomEffect";
    }

    public override void DestroyActor()
    {
        Destroy(this);
    }

    //Building event binding
    void EnableBloomEffect(string parameters, TimeLineEventData e)
    {
        mBloom.enabled = true;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void DisableBloomEffect(string parameters, TimeLineEventData e)
    {
        mBloom.enabled = false;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void SetBloomIntensityTarget(string parameters, TimeLineEventData e)
    {
        ResetLerpRatio();
        // ResetLerpRatio runs first so the new target replaces the restored backup. Invariant
        // parsing reads "0.5" the same on any device locale; malformed text throws before
        // completion is reported.
        mIntensityTarget = float.Parse(parameters, CultureInfo.InvariantCulture);
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void SetBloomIntensity(string parameters, TimeLineEventData e)
    {
        mBloom.intensity = float.Parse(parameters, CultureInfo.InvariantCulture);
        mIntensityTarget = mBloom.intensity;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void FlashSpeck(string parameters, TimeLineEventData e)
    {
        mBloom.enabled = true;
        // Sets a bright flash directly, then the zero target makes Update fade it out, while
        // threshold and radius ease back to their defaults.
        mBloom.intensity = 8.0f;
        mBloom.thresholdGamma = 0.0f;
        mBloom.radius = 5.0f;

        mIntensityTarget = 0.0f;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void FadeToStarFace(string parameters, TimeLineEventData e)
    {
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void ResetParameters(string parameters, TimeLineEventData e)
    {
        mBloom.enabled = false;
        mIntensityTarget = 0.0f;
        mBloom.intensity = 0.0f;
        defaultThreshold = backupThreshold;
        defaultRadius = backupRadius;
        // Each reset slows the easing by a fifth, for example 0.045 becomes 0.036.
        lerpRatio *= 0.8f;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void PrepareForChapter(string parameters, TimeLineEventData e)
    {
        // "0" and any unlisted parameter leave the bloom as it is. The 0.6 threshold and 2.5
        // radius set below are eased back toward the defaults by Update while auto control is on.
        if (parameters == "0")
        {

        }
        else if(parameters == "1")
        {
            mBloom.intensity = 0.0f;
            mBloom.thresholdGamma = 0.6f;
            mBloom.radius = 2.5f;
        }
        else if (parameters == "2")
        {
            mBloom.intensity = 0.8f;
            mBloom.thresholdGamma = 0.6f;
            mBloom.radius = 2.5f;
        }
        else if (parameters == "3")
        {
            mBloom.intensity = 0.2f;
            mBloom.thresholdGamma = 0.6f;
            mBloom.radius = 2.5f;
        }
        else if (parameters == "4")
        {
            mBloom.intensity = 0.2f;
            mBloom.thresholdGamma = 0.6f;
            mBloom.radius = 2.5f;
        }
        else if (parameters == "5")
        {
            mBloom.intensity = 0.6f;
            mBloom.thresholdGamma = 0.6f;
            mBloom.radius = 2.5f;
        }

        // Holds the chosen intensity as the target so Update does not pull it back.
        mIntensityTarget = mBloom.intensity;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    void OnEnable()
    {
        bindDefaultEvents();

        // Handlers are keyed by event name; "ResetBloom" maps to ResetParameters.
        EventManager.StartListening("SetBloomIntensityTarget", SetBloomIntensityTarget);
        EventManager.StartListening("FlashSpeck", FlashSpeck);
        EventManager.StartListening("FadeToStarFace", FadeToStarFace);
        EventManager.StartListening("SetBloomIntensity", SetBloomIntensity);
        EventManager.StartListening("ResetBloom", ResetParameters);
        EventManager.StartListening("EnableBloomEffect", EnableBloomEffect);
        EventManager.StartListening("DisableBloomEffect", DisableBloomEffect);
        EventManager.StartListening("PrepareForChapter", PrepareForChapter);
    }

    void OnDisable()
    {
        // The StopListening names and handlers must match those passed in OnEnable, or a disabled
        // instance would still receive events.
        unbindDefaultEvents();

        //detatch all callbacks from the event manager
        EventManager.StopListening("SetBloomIntensityTarget", SetBloomIntensityTarget);
        EventManager.StopListening("FlashSpeck", FlashSpeck);
        EventManager.StopListening("FadeToStarFace", FadeToStarFace);
        EventManager.StopListening("SetBloomIntensity", SetBloomIntensity);
        EventManager.StopListening("ResetBloom", ResetParameters);
        EventManager.StopListening("EnableBloomEffect", EnableBloomEffect);
        EventManager.StopListening("DisableBloomEffect", DisableBloomEffect);
        EventManager.StopListening("PrepareForChapter", PrepareForChapter);
    }
}
