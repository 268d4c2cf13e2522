/*
 * Runs a supernova in three timed phases driven by TimerEventListener's elapsed seconds, while the
 * object scales from 10% up to its scene scale. Prepare (1.2 s) plays the shockwave and haptics.
 * Exploding (2.5 s) ramps bloom, the AR feed's space-map ratio and the soft stars with EaseInCirc,
 * and then spawns a nebula. FadingAway (3 s) shrinks the soft stars, fades the nebula's cloud and
 * removes this actor. mTime moves forward at each phase change, so each phase measures time from
 * its own start.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.Rendering;

public class Supernova : Actor {
    protected enum Status
    {
        Prepare = 0,
        Exploding,
        FadingAway
    }
    
    protected Vector3       targetScale;

    protected ParticleSystem    mShockwave;
    protected MeshRenderer      mSoftRender;

    protected Status        mStatus;
    protected float         mTime;

    protected ARFeed        mFeed;
    protected BloomEffect   mBloom;
    protected float         mColorVal;
    protected float         mSoftSize;

    protected readonly float    explodeTime = 2.5f;
    protected readonly float    fadeoutTime = 3f;
    protected readonly float    colorVal = 3f;
    protected readonly float    sizeVal = 5.5f;


    private void Awake() {
        mFeed = ActorPool.FindActor<ARFeed>() as ARFeed;
        mBloom = ActorPool.FindActor<BloomEffect>() as BloomEffect;

        targetScale = transform.localScale;
        // Stores the scene scale as the goal and starts at 10% of it; Update closes 12.5% of the
        // remaining gap each frame.
        transform.localScale *= 0.1f;

        mShockwave = transform.Find("Shockwave").GetComponent<ParticleSystem>();
        mSoftRender = transform.Find("StarCluster_SoftStars").GetComponent<MeshRenderer>();
        mSoftRender.enabled = false;
    }

    private void Start() {
        // Start runs once; mStatus defaults to Prepare, so the intro fires on spawn.
        if (mStatus == Status.Prepare) {
            (ActorPool.FindActor<Haptic>() as Haptic).vibrateSupernova();
            mShockwave.Play();
            mTime = TimerEventListener.GetElapsedSeconds();
        }
    }

    private void Update() {
        Vector3 position2D = Camera.main.WorldToScreenPoint(transform.position);
        // The speck position is sent before the pause check, so the feed tracks the object even
        // while paused.
        mFeed.setSpeckPosition(new Vector2(position2D.x, position2D.y));

        if (mPaused) return;
        transform.localScale = Vector3.Lerp(transform.localScale, targetScale, 0.125f);

        if (mStatus == Status.Prepare) {
            float p = (TimerEventListener.GetElapsedSeconds() - mTime) / 1.2f;
            p = Mathf.Clamp01(p);
            if (p >= 1f) {
                mStatus = Status.Exploding;
                mSoftRender.enabled = true;
                // Moves mTime to the end of Prepare, so Exploding starts its clock at 0.
                mTime += 1.2f;

                mBloom.disableAutoControl();
            }
        }
        else if (mStatus == Status.Exploding) {
            float time = TimerEventListener.GetElapsedSeconds() - mTime;
            float p = (Mathf.Clamp01((time)/ explodeTime));
            // EaseInCirc keeps the ramp low early and steep near the end.
            p = Easing.easeWithType(EasingType.EaseInCirc, p);
            mBloom.SetIntensity(p);

            mFeed.setSpaceMapRatio(p);

            // Peaks at 4 × 5.5 = 22 size and 4 × 3 = 12 color at p = 1.
            mSoftRender.material.SetFloat("_Size_Multiplier", 4f* sizeVal * p);
            mSoftRender.material.SetFloat("_Color_Multiplier", 4f*colorVal * p);

            if (time > explodeTime) {
                mBloom.enableAutoControl();
                mBloom.SetLerpRatio(0.09f);
                mStatus = Status.FadingAway;
                // Adds the full elapsed time, overshoot included, so FadingAway starts its clock
                // at 0.
                mTime += time;
                mFeed.disableEffect();

                Singleton<ActorFactory>.Instance.spawnNebula(transform.position);
            }
        }
        else if (mStatus == Status.FadingAway) {
            float time = TimerEventListener.GetElapsedSeconds() - mTime;
            float p = Mathf.Clamp01(time / fadeoutTime);
            p = 1f - Easing.easeWithType(EasingType.EaseInQuad, p);
            // FadingAway starts at 5.5 size and 3 color, lower than Exploding's peak, and eases
            // down to 0 over 3 s.
            mSoftRender.material.SetFloat("_Size_Multiplier", sizeVal * p);
            mSoftRender.material.SetFloat("_Color_Multiplier", colorVal * p);
            if (time >= fadeoutTime) {
                (ActorPool.FindActor<Nebula>() as Nebula).FadeoutSpaceCloud();
                ActorPool.DestroyActor(name);
            }
        }
    }

    private void OnEnable() {
        bindDefaultEvents();
        EventManager.StartListening("SupernovaExplode", Explode);
    }

    private void OnDisable() {
        unbindDefaultEvents();
        EventManager.StopListening("SupernovaExplode", Explode);
    }

    private void Explode(string parameters, TimeLineEventData e) {
        Debug.Log("Fading Away Supernova");
        // Only reports completion; the phases advance on their own timer, not on this event.
        e.parentEpisode.OnEventComplete(e.uid);
    }

    
    public override bool CanBeDestroyed() {
        return true;
    }

    public override string GetActorName() {
        return "Supernova";
    }

    public override void DestroyActor() {
        Destroy(this.gameObject);
    }
}
