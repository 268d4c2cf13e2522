/*
 * Drives a gesture-triggered animation as a state machine: processHandTrigger walks Undetected,
 * HandDetected, FistDetected and TimelineExpand from hand-tracker readings, proceed steps through
 * the later states, and Update animates the blob core, bloom and particles each frame for the
 * current state. Each transition returns an AnimInterface.Command (voiceover or timeline, with an
 * index) for the caller to act on, and stamps mTriggerTime so Update can measure time spent in
 * that state. Only Update moves Desolve to Expanded, once the fade completes. pause and resume
 * stop both paths and shift mTriggerTime so paused time is not counted.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GoogleARCore;
public class PlacementController : AnimInterface
{
    public HandTracker tracker;
    public BlobCore core;
    public Kino.Bloom bloom;
    public FoundamentalParticle particle;
    /// <summary>
    /// Seconds over which the Triggered state grows the blob; Update divides elapsed time by it, so
    /// 0.6 means t reaches 1 after 0.6 s.
    /// </summary>
    [Range(0.1f, 5.0f)]
    public float blobExpandPeriod = 0.6f;
    /// <summary>
    /// Seconds for the Desolve fade; Update moves to Expanded once elapsed time reaches it.
    /// </summary>
    [Range(0.1f, 2.0f)]
    public float blobFadePeriod = 0.5f;
    /// <summary>
    /// Minimum seconds proceed waits in TimelineExpand before advancing to Speck.
    /// </summary>
    [Range(1.0f, 3.0f)]
    public float timelineAnimPeriod = 5f;
    /// <summary>
    /// Seconds spent in Expanded before Update releases the blob buffer.
    /// </summary>
    [Range(1.0f, 5.0f)]
    public float particleFadeInPeriod = 1.0f;
    /// <summary>
    /// Time.time when the current state began; every timed animation in Update measures from it,
    /// and resume pushes it forward by the paused span.
    /// </summary>
    protected float mTriggerTime;
    /// <summary>
    /// Target blob radius; seeded from the tracker's cast distance when the timeline starts and
    /// recomputed every frame in Triggered.
    /// </summary>
    protected float mBlobSize;
    protected float mMidBlobSize;
    /// <summary>
    /// Marks that the particle reaction in Desolve has fired, so it fires only once.
    /// </summary>
    protected bool mReact;
    /// <summary>
    /// Set once the open-hand-after-fist gesture starts the timeline; after that processHandTrigger
    /// ignores tracker input.
    /// </summary>
    protected bool mDetected;
    /// <summary>
    /// One-shot flag raised on entering Desolve and cleared by isSwitchingChapter.
    /// </summary>
    protected bool mSwitchChapter;
    /// <summary>
    /// Guards ReleaseBlobBuffer so it runs once, whether Update's timer or proceed from Expanded
    /// gets there first.
    /// </summary>
    protected bool mBufferReleased;
    protected State mState = State.Undetected;
    

    protected ARCoreBackgroundRenderer mARVideo;

    /// <summary>
    /// Core radius at the start of the timeline and the size Speck grows from toward middleSize.
    /// </summary>
    protected const float initSize = 0.001f;
    protected const float middleSize = 0.003f;
    /// <summary>
    /// Noise power and scale run from the init values, through the mid values at the end of
    /// Triggered, to the fin values at the end of Desolve.
    /// </summary>
    protected const float initNoisePower = 0.4f;
    protected const float midNoisePower = 1.4f;
    protected const float finNoisePower = 1.1f;
    protected const float initNoiseScale = 0.4f;
    protected const float midNoiseScale = 0.8f;
    protected const float finNoiseScale = 0.6f;
    
    
    /// <summary>
    /// starScale reached at the end of Desolve; Quark eases it from here up to quarkScale.
    /// </summary>
    protected const float finParticleScale = 12f;
    protected const float quarkScale = 25f;
    /// <summary>
    /// Bloom starts bright when the timeline begins and is eased toward the final intensity during
    /// TimelineExpand.
    /// </summary>
    protected const float initBloomIntensity = 8f;
    protected const float finalBloomIntensity = 0.8f;

    /// <summary>
    /// Returns bloom, flags, core noise, radius and position to their starting values and the state
    /// to Undetected, so the sequence can run again from the first gesture.
    /// </summary>
    public override void reset()
    {
        mBlobSize = 0;
        bloom.enabled = false;
        bloom.intensity = initBloomIntensity;
        mSwitchChapter = false;
        mDetected = false;
        mBufferReleased = false;
        mReact = false;
        core.update = false;
        core.NoiseScale = initNoiseScale;
        core.NoisePower = initNoisePower;
        core.Radius = initSize;
        core.transform.position = Vector3.zero;
        mState = State.Undetected;
    }

    /// <summary>
    /// Falls back to components on the main camera when the inspector leaves tracker or particle
    /// empty; the background renderer is always taken from the main camera.
    /// </summary>
    private void Start()
    {
        if(tracker == null)
            tracker = Camera.main.GetComponent<HandTracker>();

        if(particle == null)
            particle = Camera.main.GetComponent<FoundamentalParticle>();

        mARVideo = Camera.main.GetComponent<ARCoreBackgroundRenderer>();
        mBlobSize = 0;
        bloom.enabled = false;
    }

    public override void printStatus()
    {
        switch (mState)
        {
            case State.Undetected: Debug.Log("Undetected"); break;
            case State.HandDetected: Debug.Log("HandDetected"); break;
            case State.FistDetected: Debug.Log("FistDetected"); break;
            case State.TimelineExpand: Debug.Log("TimelineExpand"); break;
            case State.Speck: Debug.Log("Speck"); break;
            case State.Triggered: Debug.Log("Triggered"); break;
            case State.Desolve: Debug.Log("Desolve"); break;
            case State.HoldLoop: Debug.Log("HoldLoop"); break;
            case State.Expanded: Debug.Log("Expanded"); break;
            case State.Quark: Debug.Log("Quark"); break;
            case State.Proton: Debug.Log("Proton"); break;
            case State.Nuclei: Debug.Log("Nuclei"); break;
            case State.Fadeout: Debug.Log("Fadeout"); break;
            case State.Done: Debug.Log("Done"); break;
            default: break;
        }
    }

    public override State getState()
    {
        return mState;
    }

    public override bool isDetected()
    {
        return mDetected;
    }

    public override bool isDone()
    {
        return mState == State.Done;
    }

    /// <summary>
    /// mPaused and mPauseTime are inherited; pausing twice keeps the first pause time.
    /// </summary>
    public override void pause()
    {
        if(mPaused == false)
        {
            Debug.Log("pause chapter I&II");
            mPaused = true;
            mPauseTime = Time.time;
        }
    }

    /// <summary>
    /// Shifts mTriggerTime only once the timeline has started; e.g. triggered at 10 s, paused at 12
    /// s and resumed at 15 s gives a trigger time of 13 s, so elapsed time still reads 2 s.
    /// </summary>
    public override void resume()
    {
        if(mPaused == true)
        {
            Debug.Log("resume chapter I&II");
            mPaused = false;

            if(mDetected == true)
                mTriggerTime += Time.time - mPauseTime;
        }
    }

    /// <summary>
    /// Called repeatedly by the owner; each call checks only the transition out of the current
    /// state and returns an empty command when nothing changes.
    /// </summary>
    public override AnimInterface.Command processHandTrigger()
    {
        if (mDetected == true || mPaused)
            return new AnimInterface.Command();

        // Runs before the state checks so the background zone follows the detected object on every
        // call until the timeline starts.
        if(tracker.isObjectDetected())
        {
            // reflect marker placement
            mARVideo.setZoneTarget(tracker.getBoundary());
        }

        if (mState == State.Undetected)
        {
            if (tracker.isHandDetected())
            {
                mState = State.HandDetected;
                mARVideo.setLerpRatio(false);
                mARVideo.setColorShift(1.0f);
                mARVideo.setZoneTarget(tracker.getBoundary());
                return new AnimInterface.Command(AnimInterface.Action.Voiceover, 1);
            }
        }
        else if (mState == State.HandDetected)
        {
            // The fist must follow an open hand; it turns hand tracking on for the next step.
            if (tracker.isFistDetected())
            {
                mARVideo.setLerpRatio(true);
                mState = State.FistDetected;
                tracker.enableHandTracking();
                return new AnimInterface.Command(AnimInterface.Action.Voiceover, 1);
            }
        }
        else if (mState == State.FistDetected)
        {
            // An open hand after the fist launches the sequence: the background darkens, tracking
            // stops, and the core is reset to its initial size and noise at the hand position with
            // lightning particles on.
            if (tracker.isHandDetected())
            {
                mState = State.TimelineExpand;
                mARVideo.fadeToDarkBackground();
                // This cast distance only seeds mBlobSize; Triggered later recomputes it from the
                // live cast distance.
                mBlobSize = tracker.getCastDistance();
                tracker.disableHandTracking();
                tracker.setActive(false);

                bloom.enabled = true;
                bloom.intensity = initBloomIntensity;
                core.update = true;
                core.NoiseScale = initNoiseScale;
                core.NoisePower = initNoisePower;
                core.Radius = initSize;
                core.transform.position = tracker.getPosition();
                core.enableLightningParticle();

                mTriggerTime = Time.time;
                mDetected = true;
                return new AnimInterface.Command(AnimInterface.Action.Timeline, 0);
            }
        }
        return new AnimInterface.Command();
    }

    /// <summary>
    /// Read-and-clear: returns true only on the first call after entering Desolve.
    /// </summary>
    public override bool isSwitchingChapter()
    {
        bool ret = mSwitchChapter;
        mSwitchChapter = false;
        return ret;
    }

    public override int getBridgingVO()
    {
        return 1;
    }

    /// <summary>
    /// Each call advances at most one state. TimelineExpand waits for timelineAnimPeriod, while the
    /// other handled states advance immediately; Desolve and Done return an empty command, since
    /// Update owns the Desolve exit.
    /// </summary>
    public override AnimInterface.Command proceed()
    {
        if(mPaused)
            return new AnimInterface.Command();

        if (mState == State.TimelineExpand)
        {
            if ( (Time.time - mTriggerTime) > timelineAnimPeriod)
            {
                Debug.Log("proceed to Speck");
                mState = State.Speck;
                mTriggerTime = Time.time;
                mARVideo.setColorShift(1.0f);
                return new AnimInterface.Command(AnimInterface.Action.Voiceover, 1);
            }
        }
        else if (mState == State.Speck)
        {
            core.disableLightningParticle();
            mState = State.Triggered;

            mTriggerTime = Time.time;
            Debug.Log("proceed to Triggered");
            return new AnimInterface.Command(AnimInterface.Action.Voiceover, 2);
        }
        else if (mState == State.Triggered)
        {
            // A radius of 2.5 with coverViewport makes the blob fill the view as the dissolve
            // begins; mMidBlobSize keeps the size reached in Triggered.
            core.Radius = 2.5f;
            core.coverViewport = true;
            mState = State.Desolve;
            mSwitchChapter = true;
            mTriggerTime = Time.time;
            mMidBlobSize = mBlobSize;
            Debug.Log("proceed to Desolve");
            return new AnimInterface.Command(AnimInterface.Action.Voiceover, 1);
        }
        else if (mState == State.Expanded)
        {
            // Update may already have released the buffer after particleFadeInPeriod; the flag
            // keeps the release to one call.
            if (mBufferReleased == false)
            {
                mBufferReleased = true;
                core.ReleaseBlobBuffer();
            }
            Debug.Log("proceed to Quark");
            mState = State.Quark;
            mTriggerTime = Time.time;
            return new AnimInterface.Command(AnimInterface.Action.Voiceover, 2);
        }
        else if (mState == State.Quark)
        {
            mState = State.Proton;
            mTriggerTime = Time.time;
            particle.setReactionStage(1);
            Debug.Log("proceed to Proton");
            return new AnimInterface.Command(AnimInterface.Action.Voiceover, 1);
        }
        else if (mState == State.Proton)
        {
            mState = State.Nuclei;
            mTriggerTime = Time.time;
            particle.setReactionStage(2);
            Debug.Log("proceed to Nuclei");
            return new AnimInterface.Command(AnimInterface.Action.Voiceover, 1);
        }
        else if (mState == State.Nuclei)
        {
            mState = State.Fadeout;
            mTriggerTime = Time.time;
            mARVideo.disableEffect();
            particle.setReactionStage(3);
            Debug.Log("proceed to Atoms");
            return new AnimInterface.Command(AnimInterface.Action.Voiceover, 2);
        }
        else if (mState == State.Fadeout)
        {
            // Fadeout turns fog on and Fuse turns background effects off again before the final
            // stage ends in Done.
            mARVideo.enableFogEffect();
            mState = State.Fuse;
            mTriggerTime = Time.time;
            return new AnimInterface.Command(AnimInterface.Action.Voiceover, 3);
        }
        else if (mState == State.Fuse)
        {
            Debug.Log("proceed to Stars");
            mARVideo.disableEffect();
            particle.setReactionStage(4);
            mState = State.Done;
            mTriggerTime = Time.time;
            return new AnimInterface.Command(AnimInterface.Action.Voiceover, 1);
        }

        return new AnimInterface.Command();
    }

    // Update is called once per frame
    void Update()
    {
        if (mPaused)
            return;
        
        // core.update is true from the timeline start until Desolve completes, and only then does
        // the core receive the camera frame texture.
        if (core.update == true)
        {
            core.setScreenTexture(mARVideo.getScreenTexture());
        }

        if (mState == State.TimelineExpand)
        {
            // The core follows the tracker, with small jitter sampled from its previous position.
            core.transform.position = tracker.getPosition() +
              AnimationUtil.noiseJitter(core.transform.position, 48f, 0.0003f);

            // Frame-based easing: each frame closes 7.5% of the gap to the final bloom, so the
            // speed depends on frame rate.
            bloom.intensity = Mathf.Lerp(bloom.intensity, finalBloomIntensity, 0.075f);       
        }
        else if (mState == State.Speck)
        {
            // Each frame closes 0.75% of the gap to middleSize; f is the share of growth still
            // remaining, 1 at initSize, 0.5 at 0.002 and 0 at middleSize, so jitter frequency
            // fades as the speck grows while its amplitude scales with the radius.
            core.Radius = Mathf.Lerp(core.Radius, middleSize, 0.0075f);
            float f = 1.0f - ((core.Radius - initSize)/ (middleSize - initSize));
            core.transform.position = tracker.getPosition() + AnimationUtil.noiseJitter(core.transform.position, 48f * f, 0.3f * core.Radius); 
        }
        else if (mState == State.Triggered)
        {
            // first stage - radius expand
            float t = Mathf.Min(1.0f, (Time.time - mTriggerTime) / blobExpandPeriod);
            // t runs 0 to 1 over blobExpandPeriod and t3 is t cubed; e.g. 0.3 s into a 0.6 s
            // period gives t = 0.5 and t3 = 0.125.
            float t3 = Mathf.Pow(t, 3f);

            // The blob size is 1.5 times the cast distance plus up to 4.5 times more, scaled by
            // inflateCurve of t3.
            mBlobSize = (1.5f + 4.5f * AnimationUtil.inflateCurve(t3)) * tracker.getCastDistance();

            float f = AnimationUtil.sizeCurve(t);
            // Blends from middleSize toward mBlobSize by sizeCurve(t), and the radius moves 65% of
            // the way there each frame.
            float target = middleSize + (mBlobSize - middleSize) * f;
            core.Radius = Mathf.Lerp(core.Radius, target, 0.65f);     

            // In the last fifth of the expansion the core slides toward the camera with a
            // per-frame blend of 1.25*(t-0.8): 0.125 at t = 0.9 and 0.25 at t = 1.
            if(t > 0.8f)
            {
                core.transform.position = Vector3.Lerp(core.transform.position, Camera.main.transform.position, 1.25f*(t-0.8f));
            }

            float s = AnimationUtil.scaleCurve(t);
            core.NoiseScale = initNoiseScale + (midNoiseScale - initNoiseScale) * s;
            core.NoisePower = initNoisePower + (midNoisePower - initNoisePower) * AnimationUtil.powerCurve(t);
            core.setInflationRatio(s);
        }
        else if (mState == State.Desolve)
        {
            // opaq stays below 1 until t reaches 1, so this branch animates through the whole
            // blobFadePeriod and the else branch runs on the first frame after.
            float t = Mathf.Min(1.0f, (Time.time - mTriggerTime) / blobFadePeriod);
            
            float opaq = Mathf.Sqrt(t);
            if (opaq < 1.0f)
            {
                opaq = AnimationUtil.expandCurve(t);
                // Moves noise scale from midNoiseScale at opaq 0 to finNoiseScale at opaq 1 (0.8
                // down to 0.6), and noise power from the mid to the fin value.
                core.NoiseScale = midNoiseScale + (midNoiseScale - finNoiseScale) * (-1.0f) * opaq;
                core.NoisePower = midNoisePower + (finNoisePower - midNoisePower) * opaq;
                core.Visibility = AnimationUtil.visibleCurve(t);

                // Particles fade in as the core fades out: visibility 0.5 gives alpha 0.75 and
                // starSize 2.5.
                particle.alpha = 1 - (core.Visibility * core.Visibility);
                particle.starSize = 1.0f + 2.0f * particle.alpha;
                particle.starScale = 1.0f + (finParticleScale - 1.0f) * opaq;

                if (mReact == false)
                {
                    // The reaction fires on the first frame alpha passes 0.7, which is once core
                    // visibility drops below about 0.55.
                    if (particle.alpha > 0.7f)
                    {
                        core.disableShadow();
                        mARVideo.enableHeatEffect();
                        particle.disableOutsideParticle();
                        core.TriggerParticleReaction();
                        mReact = true;
                    }
                }
            }
            else
            {
                Debug.Log("forward to Expanded");
                // expand finished
                mState = State.Expanded;
                mTriggerTime = Time.time;
                // Expanded snaps starScale to its final value and stops feeding the screen texture
                // to the core.
                particle.starScale = finParticleScale;
                core.update = false;
            }
        }
        else if (mState == State.Expanded)
        {
            // release blobbuffer once every particles are fully inflated
            float t = Mathf.Min(1.0f, (Time.time - mTriggerTime) / particleFadeInPeriod);
            // Release happens once particleFadeInPeriod has passed in Expanded, unless proceed
            // released it earlier.
            if (mBufferReleased == false && t >= 1f)
            {
                mBufferReleased = true;
                core.ReleaseBlobBuffer();
            }
        }
        else if (mState == State.Quark)
        {
            // Over 2 seconds starScale rises from finParticleScale to quarkScale, 12 to 25, along
            // an ease-in-quad curve.
            float t = Mathf.Min(1.0f, (Time.time - mTriggerTime) / 2.0f);
            particle.starScale = finParticleScale + (quarkScale - finParticleScale) *
                Easing.easeWithType(EasingType.EaseInQuad, t);
        }
    }
}
