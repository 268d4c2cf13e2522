/*
 * Runs a space-key animation that turns the blob into particles. The Triggered phase, 0.3 of
 * blobExpandPeriod, raises the blob's noise scale and power. The Desolve phase, 0.7 of the period,
 * drives noise, radius and visibility through piecewise curves and cross-fades the particle layer
 * in. It fires the particle reaction once past 80%. Expanded then turns on bloom, stops core
 * updates and frees the blob buffer.
 */
using UnityEngine;


public class InflationTester : MonoBehaviour
{
    public BlobCore core;
    public LabelRender labelRender;
    public Kino.Bloom bloom;
    public FoundamentalParticle particle;

    [Range(0, 3)]
    public float maxHandDistance = 0.4f;

    [Range(0, 0.2f)]
    public float minHandDistance = 0.1f;
    
    [Range(0, 1)]
    public float smoothRate = 0.75f;

    [Range(1, 5)]
    public float blobExpandPeriod = 2.0f;

    [Range(1, 5)]
    public float particleFadeInPeriod = 1.0f;
    
    protected float mCastDistance, mExpandTime, mTriggerTime, mDesolveTime, mBlobSize;
    protected bool mTargetFound, mExpand, mFinished, particleReact;
    
    protected Vector2 mHandPos = new Vector2();
    protected Vector3 hitPosition = new Vector3();
    protected Quaternion hitRotation = new Quaternion();

    protected State mState;

    // Use this for initialization
    void Start()
    {
        if (particle == null)
        {
            particle = Camera.main.GetComponent<FoundamentalParticle>();
        }
        
        mCastDistance = 0.15f;
        mBlobSize = 0.0f;

        mTargetFound = false;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    
    /// <summary>
    /// Eases to 0.25 by t = 0.4 and holds 0.25 until 0.7. It then eases to 1 by 0.9 and stays at 1.
    /// The t &lt; 0.8 branch catches only 0.4 &lt; t &lt; 0.7, because 0.7 to 0.9 is matched first.
    /// </summary>
    private float sizeCurve(float t)
    {
        if(t <= 0.4f)
        {
            return 0.25f * Easing.easeWithType(EasingType.EaseInOutCirc, t / 0.4f);
        }
        else if(t >= 0.7f && t <= 0.9f)
        {
            return 0.25f + 0.75f * Easing.easeWithType(EasingType.EaseInOutExpo, (t - 0.7f)/0.2f);
        }
        else if(t < 0.8f)
        {
            return 0.25f;
        }
       
        return 1.0f;
    }

    /// <summary>
    /// Full visibility until t = 0.7, then an ease-in fade to 0 at t = 1.
    /// </summary>
    private float visibleCurve(float t)
    {
        if(t <= 0.7f)
        {
            return 1.0f;
        }

        return 1.0f - Easing.easeWithType(EasingType.EaseInQuint, (t - 0.7f) / 0.3f);
    }

    /// <summary>
    /// Quartic rise to 0.4 by t = 0.3, hold until 0.6, then a climb to 1.3 at 0.8, which it keeps.
    /// For example, t = 0.7 gives 0.4 + 0.9 × 0.5^2.5 ≈ 0.56. At exactly 0.6, the t &lt; 0.7 branch
    /// returns 0.4.
    /// </summary>
    private float powerCurve(float t)
    {
        if(t <= 0.3f)
        {
            return 0.4f * Mathf.Pow(t/0.3f, 4);
        }
        else if(t > 0.6 && t < 0.8f)
        {
            return 0.4f + 0.9f * Mathf.Pow((t - 0.6f)/0.2f, 2.5f);
        }
        else if(t < 0.7f)
        {
            return 0.4f;
        }
        return 1.3f;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown("space"))
        {
            mState = State.Triggered;
            core.update = true;
            // With mCastDistance 0.15, the target radius is (0.375 − 0.01) / 2 = 0.1825.
            mBlobSize = (2.5f * mCastDistance - 0.01f) / 2.0f;

            core.NoiseScale = 0.01f;
            core.NoisePower = 0.01f;
            core.Radius = 0.008f;
            mTriggerTime = Time.time;
            Debug.Log("time: " + Time.time);
        }

        if (mState == State.Triggered)
        {
            // At the default period of 2, Triggered lasts 0.6 s and Desolve 1.4 s.
            float phase = 0.3f * blobExpandPeriod;
            float t = (Time.time - mTriggerTime) / phase;
            if(t < 1.0f)
            {
                core.NoiseScale = 0.01f + 0.49f * Easing.easeWithType(EasingType.EaseOutQuart, t);
                core.NoisePower = 0.01f + 0.39f * Mathf.Pow(t, 0.3f);
            }
            else
            {
                mState = State.Desolve;
                mDesolveTime = Time.time;
            }
        }
        else if(mState == State.Desolve)
        {
            float phase = 0.7f * blobExpandPeriod;

            float t = Mathf.Min(1.0f, (Time.time - mDesolveTime) / phase);
            // t is clamped, so opaq reaches 1 exactly when the elapsed time reaches the phase,
            // which ends Desolve.
            float opaq = Mathf.Sqrt(t);
            if (opaq < 1.0f)
            {
                core.NoiseScale = 0.5f + 0.8f * powerCurve(t);
                core.NoisePower = 0.4f + 0.6f * Mathf.Pow(t, 0.3f);
                core.Radius = 0.008f + (mBlobSize - 0.008f) * sizeCurve(t);
                core.Visibility = visibleCurve(t);

                // Particle alpha mirrors the blob's fade. Star size goes from 1 to 3 and star
                // scale from 1 to 25, matching the 25 set on expansion.
                particle.alpha = 1.0f - core.Visibility;
                particle.starSize = 1.0f + 2.0f * particle.alpha;
                particle.starScale = 1.0f + 24.0f * Easing.easeWithType(EasingType.EaseOutExpo, particle.alpha);
                // particleReact is never cleared, so the reaction fires at most once for this
                // component, even after another space press.
                if (!particleReact && t > 0.8f)
                {
                    core.TriggerParticleReaction();
                    particleReact = true;
                }
            }
            else
            {
                Debug.Log("expand time: " + Time.time);
                mState = State.Expanded;
                mExpandTime = Time.time;
                bloom.enabled = true;
                particle.starScale = 25.0f;

                core.update = false;
                core.ReleaseBlobBuffer();
            }
        }
        else if(mState == State.Expanded)
        {
            
        }
    }

    /// <summary>
    /// Update moves only among Triggered, Desolve and Expanded. The default Undetected does nothing
    /// until space is pressed.
    /// </summary>
    protected enum State
    {
        Undetected,
        HandDetected,
        FistDetected,
        Triggered,
        Desolve,
        Expanded,
        Finished,
    }
}
