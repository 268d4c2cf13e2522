/*
 * Links a hand detector to the star cloud. Each frame it reads the detection status and hand
 * screen position and points the background's fade zone at the hand, or back to screen center. On
 * first detection it places the cloud along the camera ray through the hand and then smooths it
 * after the hand. A fist stops detection and grows the stars over 0.75 s, after which the
 * component disables itself.
 */
using UnityEngine;

public class HandPlacement : MonoBehaviour
{
    public YoloProcessor finder;
    public ComputeCore core;

    [Range(0, 3)]
    public float maxHandDistance = 0.4f;

    [Range(0, 1)]
    public float smoothRate = 0.75f;

    protected float mCastDistance, mStarTime;
    protected bool mTargetFound;
    protected bool mExpand;

    protected GoogleARCore.ARCoreBackgroundRenderer mARVideo;
    protected Vector2 mHandPos = new Vector2();
    protected Vector2 mPalmPos = new Vector2();
    protected Vector3 hitPosition = new Vector3();
    protected Quaternion hitRotation = new Quaternion();

    // Use this for initialization
    void Start()
    {
        if (finder == null)
        {
            finder = Camera.main.GetComponent<YoloProcessor>();
        }

         if (core == null)
        {
            core = Camera.main.GetComponent<ComputeCore>();
        }

        mARVideo = Camera.main.GetComponent<GoogleARCore.ARCoreBackgroundRenderer>();

        mCastDistance = 0.2f;
        mTargetFound = false;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    // Update is called once per frame
    void Update()
    {
        // Also writes the hand's screen position into mHandPos.
        YoloMessageQueue.Item result = finder.getDetectionStatus(out mHandPos);

      
        if (!mExpand)
        {
            if (result != YoloMessageQueue.Item.None)
            {
                mARVideo.setZoneTarget(finder.getHandBoundary());
            }
            else
            {
                mARVideo.setZoneTarget(new Vector3(Screen.width / 2, Screen.height / 2, 65535));
            }
        }

        if (result == YoloMessageQueue.Item.HandDetected)
        {
            if (!mTargetFound)
            {
                if (!mTargetFound)
                {
                    // The cloud sits mCastDistance (0.2) along the camera ray through the hand's
                    // pixel.
                    Ray ray = Camera.main.ScreenPointToRay(mHandPos);
                    Vector3 target = Camera.main.transform.position + mCastDistance * ray.direction;

                    core.centerPosition = target;
                    core.draw = true;
                    core.StarSize = 0.01f;
                    mTargetFound = true;
                }
            }
            else if (mTargetFound)
            {
                float previous = mCastDistance;
                bool active_zone = false;

                if (!active_zone || (Mathf.Abs(mCastDistance - previous) / mCastDistance) > 0.15)
                {
                    mCastDistance = Mathf.Lerp(previous, mCastDistance, smoothRate);

                    Ray ray = Camera.main.ScreenPointToRay(mHandPos);
                    Vector3 target = Camera.main.transform.position + mCastDistance * ray.direction;

                    // A smoothRate of 0.75 moves 75% of the remaining way each frame.
                    core.centerPosition = Vector3.Lerp(core.centerPosition, target, smoothRate);
                }
                else
                {
                    core.centerPosition = Vector3.Lerp(core.centerPosition, new Vector3(), smoothRate);
                }
            }
        }
        else if (!mExpand && mTargetFound && result == YoloMessageQueue.Item.FistDetected)
        {
            // A fist counts only after a hand was placed, and only once. Detection stops here, so
            // later frames take the expand branch.
            mExpand = true;
            mStarTime = Time.time;
            finder.disableProcessing();
        }
        else if (mExpand)
        {
            float phase = 0.75f;
            float diff = Time.time - mStarTime;
            // The 16th power keeps growth near zero, then surges at the end. At 0.6 s, 0.8^16 ≈
            // 0.028 gives a size of about 0.038, and size reaches 1 at 0.75 s.
            float t = Mathf.Pow(Mathf.Min(1.0f, diff / phase), 16);
            core.StarSize = 0.01f + 0.99f * t;

            if (t >= 1.0f)
            {
                // Disabling stops Update, so the final star size and zone stay in place.
                enabled = false;
                mARVideo.setZoneTarget(new Vector3(Screen.width / 2, Screen.height / 2, 65535));
                mARVideo.setColorPower(2.2f);
            }
        }
    }
}
