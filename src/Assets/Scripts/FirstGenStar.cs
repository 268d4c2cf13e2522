/*
 * Drives one star actor through a timed life: after a delay it fades and grows in from a detached
 * gas cloud, shifts colour along two gradients, and later collapses and removes itself. The
 * per-frame work is a small state machine in Update: Normal expands, Idle eases the shrink ratio
 * to zero, and Explode waits half a second before switching to Shrink. Shrink plays the collapse
 * curve and then destroys the actor. The star named "FirstGenStar0" is the main one; it alone
 * drives haptics and sound by camera distance and listens for the explode event. An explosion
 * pulls every other star into a collapse that spawns no supernova.
 */
using System.Collections.Generic;
using UnityEngine;

public class FirstGenStar : Actor
{
    protected enum Status 
    {
        Normal,
        Explode,
        Shrink,
        Idle
    }

    public float shrinkTime = 7.2f;
    public float colorShiftTime = 13f;
    public float lerpRatio = 0.002f; 
    public float collapseWaitTime = 6f;
    public Gradient lifeGradient1;
    public Gradient lifeGradient2;
    public float waitingTime = 0f;
    public Color cloudStartColor;
    public AnimationCurve ExpandCurve;   
    public AnimationCurve ExplodeCurve;   

    /// <summary>
    /// Normal until Show runs; prepareHotspot, Explode or the full-size path switch it to Idle,
    /// which stops the expansion branch of Update.
    /// </summary>
    protected Status mStatus = Status.Normal;
    protected Vector3 targetScale;
    protected Vector3 originScale;
    protected Vector3 cloudScale;
    /// <summary>
    /// Reference time for the current phase: set by Show, then reset to the explode start so
    /// Explode and Shrink timings measure from it.
    /// </summary>
    protected float mTime = 0f;
    /// <summary>
    /// Start of the Shrink curve, always 0.5 s after mTime, which is the moment Explode hands over
    /// to Shrink.
    /// </summary>
    protected float mShrinkTime = 0f;
    protected float mColorShiftTime;
    /// <summary>
    /// Multiplied by 1.2 in Start, so the expansion actually lasts 7.2 s.
    /// </summary>
    protected float mExpansionTime = 6f;
    protected float mStartTime = 0f;
    /// <summary>
    /// Negative means no pending pick; Explode sets it to the current time so the next Update
    /// chooses a star to explode.
    /// </summary>
    protected float mExplodeIdleTime = -1f;
    protected HU_Star mStar;
    protected Transform mCorona;
    protected Transform mCloud;
    protected ARFeed mFeed;
    protected bool mIsExploding;
    protected bool mStarFullsize;
    protected bool mIsMain;
    protected bool mPrevInside = false;
    /// <summary>
    /// Gradient position where the pre-collapse shift ends and the collapse shift begins, so the
    /// two colour ramps join at 0.45.
    /// </summary>
    protected readonly float colorClipBeforeExplosion = 0.45f;

    protected float mDefaultProminence;
    protected float mRatio;

    protected float mVibrateTime;
    protected LensFlare mFlare;
    protected TimeLineEventData eventData;

    protected ElementaryParticle mFoundation;
    protected Haptic mHaptic;
    protected Color mCloudInitColor;

    protected Material mCloudMat;
    protected HotspotHelper mHotspot;

    /// <summary>
    /// Runs before Start and Show; it leaves the star invisible and at shrink ratio 1 so the
    /// expansion can start from nothing.
    /// </summary>
    void Awake()
    {
        mFlare = GetComponent<LensFlare>();
        mFlare.brightness = 0;
        // Final size is 70 times the scene scale; Start later scales it again by a random factor.
        targetScale = 70 * this.transform.localScale;
        mFeed = ActorPool.FindActor<ARFeed>() as ARFeed;
        
        mFeed.fadeInSkybox();
        mStar = GetComponent<HU_Star>();
        mStar._alpha = 0;
        // Negative start time keeps the expansion branch of Update idle until Show stamps a real
        // time.
        mStartTime = -1;
        mRatio = 1f;
        mStar.SetShrinkRatio(mRatio);
        mDefaultProminence = mStar.prominenceAmount;
        mStar.prominenceAmount = 0;
        mCloud = transform.Find("Cloud");
        // The cloud is reparented to this star's parent, so it no longer follows the star's scale
        // and must be destroyed on its own.
        mCloud.parent = transform.parent;
        cloudScale = mCloud.localScale;
        mCloud.localScale = Vector3.zero;
        mCloudMat = mCloud.GetComponent<MeshRenderer>().material;
        mCloudInitColor = mCloudMat.GetColor("_starColor");
        mCloudMat.SetColor("_starColor", cloudStartColor);
    }

    private static void SetLayerRecursive(Transform target, int layer)
    {
        target.gameObject.layer = layer;        
        for (int i = 0, count = target.childCount; i < count; ++i)
            SetLayerRecursive(target.GetChild(i), layer);
    }

    /// <summary>
    /// The cloud and corona are moved out from under this transform, so the recursive walk misses
    /// them and they are set here separately.
    /// </summary>
    public void SetLayerAllComponents(int layer)
    {
        gameObject.layer = layer;
        for (int i = 0, count = transform.childCount; i < count; ++i)
            SetLayerRecursive(transform.GetChild(i), layer);

        if (mCloud != null)
            mCloud.gameObject.layer = layer;
        mCorona.gameObject.layer = layer;
    }


    public void ApplyInitialColor()
    {
        mStar._color = lifeGradient1.Evaluate (0f);
        mStar._color2 = lifeGradient2.Evaluate (0f);
        mStar._coronaColor = mStar._color;
    }

    public void SetFullSize()
    {
        mStarFullsize = true;
    }

    /// <summary>
    /// Called by Invoke from Start. The full-size branch jumps straight to the finished look with
    /// mid-gradient colour, opaque material and Idle status, and removes the cloud at once; the
    /// other branch starts transparent and lets Update expand the star.
    /// </summary>
    void Show()
    {
        GetComponent<MeshRenderer> ().enabled = true;
        GetComponentInChildren<ParticleSystem> (true).Play ();

        mStar.enabled = true;
        mStar.MakeUniqueRunTime();

        mTime = TimerEventListener.GetElapsedSeconds();
        mStartTime = mTime;
        // Colour shift starts 13/3 s before expansion ends: with the 7.2 s expansion, 7.2 - 4.33 ≈
        // 2.87 s after Show.
        mColorShiftTime = mTime + mExpansionTime - colorShiftTime/3f;
        mCorona = GetComponentInChildren<ParticleSystem> (true).transform;
        if (mStarFullsize)
        {
            mTime -= mExpansionTime - 0.5f;
            mStartTime = mTime;
            transform.localScale = targetScale;
            mStar.prominenceAmount = mDefaultProminence;            
            mCorona.GetComponent<ScaleParticles>().enabled = false;
            mCorona.parent = transform.parent;
            mCorona.localScale = targetScale;
            mFlare.brightness = 0f;
            mStar._alpha = 1f;
            mStar._color = lifeGradient1.Evaluate (0.5f);
            mStar._color2 = lifeGradient2.Evaluate (0.5f);
            mStatus = Status.Idle;
            Destroy(mCloud.gameObject);
            mStar.UseTransparentMaterial(false);
            mStar.SetShrinkRatio(0f);
            createLabel();
        }
        else
        {
            mStar._color = lifeGradient1.Evaluate (0f);
            mStar._color2 = lifeGradient2.Evaluate (0f);
            mStar.UseTransparentMaterial(true);
            mStar._alpha = 0f;
            mFoundation = ActorPool.FindActor<ElementaryParticle>() as ElementaryParticle;
        }
    }

    /// <summary>
    /// Main star only, and not while it is exploding. proximity maps camera distance 0.45..2.5 to
    /// 0..1, then is squared for volume. At 1.475 m: proximity 0.5, vibrate cooldown 0.575 s,
    /// squared 0.25, so voice volume 0.9 and star sound 0.75.
    /// </summary>
    void checkDistance()
    {
        if ( !mIsMain || mIsExploding)
        {
            return;
        }
        float distance = Vector3.Distance(transform.position, Camera.main.transform.position);
        float proximity = Mathf.Clamp01((distance - 0.45f) / 2.05f);
        float vibrateCooldown = 0.175f + 0.8f * proximity;
        proximity = Mathf.Pow(proximity, 2f);

        if (distance < 2.5f)
        {
            if (Time.time - mVibrateTime > vibrateCooldown)
            {
                mHaptic.vibrateDistance();
                mVibrateTime = Time.time;
            }

            SoundController.Instance.SetVOVolume(1f - 0.4f * proximity);
            SoundController.Instance.SetSoundEffectLevel("star_sound_1", 1f - proximity);
        }
        else
        {
            SoundController.Instance.SetVOVolume(0.6f);
            SoundController.Instance.SetSoundEffectLevel("star_sound_1", 0f);
        }
    }

    /// <summary>
    /// Show is deferred 0.2 s plus waitingTime; Start runs first, so the random scale (0.8 to 1.6×)
    /// and the longer expansion time are in place before Show reads them.
    /// </summary>
    void Start () {
        Invoke ("Show", 0.2f + waitingTime);
        mIsMain = name == "FirstGenStar0";
        targetScale *= 0.8f + 0.8f * Random.value;
        mExpansionTime *= 1.2f;

        if (mIsMain)
        {
            mHaptic = ActorPool.FindActor<Haptic>() as Haptic;
            mVibrateTime = Time.time;
            EventManager.StartListening("ExplodeFirstGenStar", Explode);
            SoundController.Instance.PlaySoundAtPosition("star_sound_1", transform.position, 17f);
        }
    }

    /// <summary>
    /// Puts a non-exploding star into the collapse without setting mIsExploding, so when Shrink
    /// ends it is destroyed without a supernova. It returns at once for the star that started the
    /// explosion.
    /// </summary>
    public void ShrinkButNoExplode()
    {
        if (mIsExploding)
        {
            return;
        }
        mExplodeIdleTime = -1f;
        mStatus = Status.Explode;
        mTime = TimerEventListener.GetElapsedSeconds();
        mShrinkTime = mTime + 0.5f;
        if (mHotspot != null)
        {
            LabelFactory.Instance.DestroyHotspot(mHotspot);
            mHotspot = null;
        }
        if (eventData != null)
        {
            eventData.parentEpisode.OnEventComplete(eventData.uid);
            eventData = null;
        }
    }

    /// <summary>
    /// Perpendicular distance from the star to the camera's forward axis: the component along
    /// forward is removed and the rest measured, so 0 means dead centre in view.
    /// </summary>
    public float CalculateOffset()
    {
        Vector3	vecToOrigin = transform.position - Camera.main.transform.position;
        float	dot = Vector3.Dot(vecToOrigin, Camera.main.transform.forward);
        return (vecToOrigin - dot * Camera.main.transform.forward).magnitude;
    }

    /// <summary>
    /// Explodes each star whose GameObject name equals the given string.
    /// </summary>
    public void explodeStar(string name)
    {
        List<Actor> actors = ActorPool.FindActors<FirstGenStar>();
        foreach (Actor actor in actors)
        {
            if (actor.gameObject.name.Equals(name))
            {
                (actor as FirstGenStar).explodeSelf();
            }
        }
    }

    /// <summary>
    /// Marks this star as the exploding one, then calls ShrinkButNoExplode on every star; that call
    /// returns early here because mIsExploding is already true. Every other star also gets its
    /// pending pick cleared.
    /// </summary>
    public void explodeSelf()
    {
        mExplodeIdleTime = -1f;
        mIsExploding = true;
        mStatus = Status.Explode;
        mTime = TimerEventListener.GetElapsedSeconds();
        mShrinkTime = mTime + 0.5f;
        if (mHotspot != null)
        {
            LabelFactory.Instance.DestroyHotspot(mHotspot);
            mHotspot = null;
        }
        if (eventData != null)
        {
            eventData.parentEpisode.OnEventComplete(eventData.uid);
            eventData = null;
        }

        List<Actor> actors = ActorPool.FindActors<FirstGenStar>();
        foreach (Actor actor in actors)
        {
            (actor as FirstGenStar).ShrinkButNoExplode();

        }
    }

    /// <summary>
    /// The hotspot's event is bound to explodeSelf, so tapping it explodes this star.
    /// </summary>
    void createHotspot()
    {
        GetComponent<SphereCollider>().enabled = true;
        mHotspot = LabelFactory.Instance.CreateHotspot("ARLabelExplode");
        mHotspot.UpdatePosition(transform.position, 1f);
        mHotspot.BindEvent(explodeSelf);
    }

    void createLabel()
    {
    }

    /// <summary>
    /// The hotspot is force-hidden once on entering a radius of half the x scale, and re-shown and
    /// repositioned every frame while outside it.
    /// </summary>
    void updateLabel()
    {
        float distance = Vector3.Distance(Camera.main.transform.position, transform.position);
        if (distance < 0.5f * transform.localScale.x)
        {
            if (!mPrevInside && mHotspot != null)
            {
                mHotspot.ForceHide();
            }
            mPrevInside = true;
        }
        else
        {
            if (mHotspot != null)
            {
                mHotspot.ForceShow();
            }
            mPrevInside = false;
            if (mHotspot != null)
            {
                mHotspot.UpdatePosition(transform.position, 1f);
            }
        }
    }

    void Update ()
    {
        if (mPaused)
        {
            return;
        }

        float now = TimerEventListener.GetElapsedSeconds();
        updateLabel();
        checkDistance();

        // Runs one frame after Explode if no star matched the tag, because a match clears every
        // pending pick. It then explodes the star nearest the centre of view.
        if (mIsMain && mExplodeIdleTime > 0 && now >= mExplodeIdleTime)
        {
            float	minOffset = 65535;
            int		nearestIndex = -1;
            int		acc = 0;
            List<Actor> actors = ActorPool.FindActors<FirstGenStar>();
            foreach (Actor actor in actors)
            {
                float offset = (actor as FirstGenStar).CalculateOffset();
                if (offset < minOffset)
                {
                    minOffset = offset;
                    nearestIndex = acc;
                }
                ++acc;
            }
            (actors[nearestIndex] as FirstGenStar).explodeSelf();
            mExplodeIdleTime = -1f;
        }

        if (mStatus == Status.Idle)
        {
            // Decreases by 0.025 per frame, so from a ratio of 1 it reaches 0 after 40 frames.
            mRatio = Mathf.Max(0f, mRatio - 0.025f);
            mStar.SetShrinkRatio(mRatio);
        }
            
        if (mStatus == Status.Normal)
        {
            if (mCloud != null)
            {
                // Per-frame lerps: colour moves 1% and scale 10% of the remaining gap each frame,
                // so both approach their targets without a fixed end time.
                cloudStartColor = Color.Lerp(cloudStartColor, mCloudInitColor, 0.01f);
                mCloudMat.SetColor("_starColor", cloudStartColor);
                mCloud.localScale = Vector3.Lerp(mCloud.localScale, cloudScale, 0.1f);
            }
            if (mStartTime > 0)
            {
                float deltaTime = now - mStartTime;
                float progress = Mathf.Clamp01 (deltaTime / mExpansionTime);
                // With E = 7.2 s, alpha progress starts at 1.44 s and reaches 1 at 12.24 s; alpha
                // itself is already full at 10.44 s because of the 1.2 factor.
                float alphaProgress = Mathf.Clamp01((deltaTime - 0.2f*mExpansionTime)/(1.5f*mExpansionTime));
                mStar._alpha = Easing.easeWithType(EasingType.EaseOutSine, Mathf.Clamp01(1.2f*alphaProgress));
                mRatio = Mathf.Clamp01(1f - Easing.easeWithType(EasingType.EaseInQuad, alphaProgress));
                mStar.SetShrinkRatio(mRatio);

                float p = Easing.easeWithType(EasingType.EaseInCirc, mStar._alpha);
                transform.localScale = p * targetScale;
                // The cloud and flare are removed once at 80% alpha; setting mCloud to null stops
                // this from repeating.
                if (mStar._alpha >= 0.8f)
                {
                    if (mCloud != null)
                    {
                        mStar.prominenceAmount = mDefaultProminence;
                        mFeed.disableEffect();
                        Destroy(mFlare);
                        mFlare = null;
                        Destroy(mCloud.gameObject);
                        mCloud = null;
                    }
                }
                // might only show flares in the early stage of expansion
                if (mFlare != null)
                {
                    // Flicker of sin(8πt) is four cycles a second, dimmed linearly to half
                    // strength over the expansion.
                    mFlare.brightness = 1f*(1f-0.5f*progress)*
                        Mathf.Lerp(mFlare.brightness, 0.5f + 0.5f*Mathf.Sin(8f*Mathf.PI*now), 0.2f);
                }
            }
        }

        if (mStatus == Status.Shrink){
            // Shrink colour runs over shrinkTime - 2.5 = 4.7 s from explode start. At p = 0.5 the
            // gradient is read at 0.45 + 0.55 × 0.5 = 0.725.
            float p = (now - mTime)/(shrinkTime - 2.5f);
            if (p <= 1f && p >= 0f)
            {
                float range = 1f - colorClipBeforeExplosion;
                mStar._color = lifeGradient1.Evaluate (colorClipBeforeExplosion + range*p);
                mStar._color2 = lifeGradient2.Evaluate (colorClipBeforeExplosion + range*p);
                mStar._coronaColor = mStar._color;
            }
        }
        else if (!mStarFullsize)
        {
            // Over 13 s from mColorShiftTime the gradient moves from 0 to 0.45, stopping at the
            // collapse colour's start.
            float q = (now - mColorShiftTime)/colorShiftTime;

            if (q <= 1f && q >= 0f)
            {
                mStar._color = lifeGradient1.Evaluate (colorClipBeforeExplosion*q);
                mStar._color2 = lifeGradient2.Evaluate (colorClipBeforeExplosion*q);
                mStar._coronaColor = mStar._color;
            }
        }

        // Explode is a 0.5 s hold; afterwards the current scale is snapshotted as originScale for
        // the collapse curve.
        if (mStatus == Status.Explode){
            float p = (now - mTime)/0.5f;
            if (p >= 1f)
            {
                lerpRatio = 0.02f;
                mStatus = Status.Shrink;
                targetScale = Vector3.zero;
                originScale = transform.localScale;
                mFeed.transitionToDark();
                if (!mStarFullsize)
                {

                    if (mCorona == null)
                        mCorona = GetComponentInChildren<ParticleSystem>(true).transform;
                    mCorona.GetComponent<ScaleParticles>().enabled = false;
                    mCorona.parent = transform.parent;
                    // Once detached, the corona's local scale no longer includes the star's scale,
                    // so it is divided by the star's x scale.
                    mCorona.localScale = mCorona.localScale/transform.localScale.x;
                }

                if (mIsMain)
                {
                    SoundController.Instance.FadeoutSoundEffect("star_sound_1", 1f);
                    SoundController.Instance.PlaySoundAtPosition("star_collapse_1", transform.position, 0f);
                }
            }
        }
        else if (mStatus == Status.Shrink){
            // Rotation speed ramps up over the first 3 s of shrinking; the corona eases toward
            // zero at lerpRatio/10 per frame, 0.002 after the switch.
            float currentTimer = now - mShrinkTime;
            float d = Mathf.Clamp01(currentTimer/3f);
            transform.eulerAngles += new Vector3(0f, 0.3f*d, 0f);
            mCorona.localScale = Vector3.Lerp(mCorona.localScale, targetScale, lerpRatio/10f);
            d = Mathf.Clamp01(currentTimer/shrinkTime);
            var value = ExplodeCurve.Evaluate(d);
            transform.localScale = value * originScale;
            // The shrink ratio is capped at 0.2, so it rises only while the curve value is above
            // 0.8.
            mStar.SetShrinkRatio(Mathf.Min( 0.2f, 1f - value));
            if (d >= 1f)
            {
                // Only the star that started the explosion spawns the supernova and ripple; the
                // others just disappear.
                if (mIsExploding)
                {
                    mFeed.enableRippleEffect();
                    Vector3 pos = Camera.main.WorldToScreenPoint(transform.position);
                    mFeed.setSpeckPosition(pos);
                    ActorFactory.Instance.spawnSupernova(transform.position);
                    mIsExploding = false;
                }
                Destroy(mCorona.gameObject);
                ActorPool.DestroyActor(name);
            }
        }
    }
    void OnEnable() {
        bindDefaultEvents();
    }

    void OnDisable() {
        unbindDefaultEvents();
        if (mIsMain) {

            EventManager.StopListening("ExplodeFirstGenStar", Explode);
        }
    }

    /// <summary>
    /// Completes the timeline event immediately; only targetScale changes here.
    /// </summary>
    void RemoveSelf(string parameters, TimeLineEventData e) {
        targetScale = Vector3.zero;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    public void prepareHotspot() {
        createHotspot();
        mStatus = Status.Idle;
    }

    /// <summary>
    /// Handler for "ExplodeFirstGenStar". It stores the event so the star that explodes can
    /// complete it, then explodes stars named after this object's tag.
    /// </summary>
    void Explode(string parameters, TimeLineEventData e) {
        mStatus = Status.Idle;
        mExplodeIdleTime = TimerEventListener.GetElapsedSeconds();
        eventData = e;
        explodeStar(transform.tag);
    }

    public override bool CanBeDestroyed(){ return true; }
    public override string GetActorName() {return "FirstGenStar";}

    /// <summary>
    /// The cloud and corona were reparented, so destroying gameObject alone would leave them
    /// behind.
    /// </summary>
    public override void DestroyActor() {
        if(mCloud != null) {
            Destroy(mCloud.gameObject);
        }
        if(mCorona != null) {
            Destroy(mCorona.gameObject);
        }
        Destroy(gameObject);
    }
}
