/*
 * Turns 2D hand detections from a YoloProcessor into a smoothed 3D position in front of the AR
 * camera. After the first five seconds, each Update reads the detection status and hand pixel;
 * when the status equals activeTarget and tracking is enabled, trackHand raycasts against ARCore
 * planes and feature points. The hit supplies only a depth, clamped to the min and max range, and
 * the position is placed along the camera ray through the hand pixel and eased toward with
 * smoothRate. mHandDistance is refreshed every active frame from that result.
 */
using UnityEngine;
using GoogleARCore;

public class HandTracker : MonoBehaviour
{
    public enum DetectTarget
    {
        Invalid = -1,
        No = 0,
        Hand,
        Fist
    };
    // core
    public YoloProcessor finder;
    // public
    public DetectTarget activeTarget = DetectTarget.Hand;
    [Range(0, 3.0f)]
    public float maxHandDistance = 0.4f;
    [Range(0, 0.2f)]
    public float minHandDistance = 0.1f;
    [Range(0, 1)]
    public float smoothRate = 0.75f;
    // protected
    protected float mCastDistance;
    protected float mHandDistance;
    /// <summary>
    /// Starts Invalid and returns to it on setActive, so the detection queries report nothing until
    /// the next active Update.
    /// </summary>
    protected DetectTarget mStatus = DetectTarget.Invalid;
    protected bool mTargetFound;
    protected Vector2 mHandPos = new Vector2();
    protected bool mActive = true;
    protected bool mTrackHand;
    protected Vector3 hitPosition = new Vector3();
    protected Vector3 mHandBoundary = new Vector3();
    protected Vector3 targetPos = new Vector3();

    bool HitTestWithResultType(Vector2 screenPos, TrackableHitFlags raycastFilter)
    {
        TrackableHit hit;

        if (Frame.Raycast(screenPos.x, Screen.height - screenPos.y, raycastFilter, out hit))
        {
            // Example: a hit 1.2 m away clamps to 0.4 and one at 0.05 clamps to 0.1, with the
            // default limits.
            mCastDistance = Mathf.Max(minHandDistance, Mathf.Min(maxHandDistance, Vector3.Distance(Camera.main.transform.position, hit.Pose.position)));
            Ray ray = Camera.main.ScreenPointToRay(mHandPos);
            targetPos = Camera.main.transform.position + mCastDistance * ray.direction;


            return true;
        }

        return false;
    }
    bool UpdateHandHitPosition(Vector2 screenPos, TrackableHitFlags raycastFilter, ref Vector3 position)
    {
        TrackableHit hit;

        bool result = Frame.Raycast(screenPos.x, Screen.height - screenPos.y, raycastFilter, out hit);

        if(result)
        {
            // The hit point is used only for its distance, then replaced by a point on the ray
            // through mHandPos.
            position = hit.Pose.position;
            mCastDistance = Mathf.Max(minHandDistance, Mathf.Min(maxHandDistance, Vector3.Distance(Camera.main.transform.position, position)));
            Ray ray = Camera.main.ScreenPointToRay(mHandPos);
            position = Camera.main.transform.position + mCastDistance * ray.direction;
            return true;
        }

        return false;
    }
    void trackHand()
    {
        TrackableHitFlags raycastFilter = TrackableHitFlags.PlaneWithinPolygon
                        | TrackableHitFlags.PlaneWithinBounds
                        | TrackableHitFlags.FeaturePoint;

        if (!mTargetFound)
        {
            // Until the first hit succeeds, the position follows the ray at the last cast
            // distance, 0.15 from Start.
            mTargetFound = HitTestWithResultType(mHandPos, raycastFilter);
            if (!mTargetFound)
            {
                // updates hand position
                Ray ray = Camera.main.ScreenPointToRay(mHandPos);
                targetPos = Camera.main.transform.position + mCastDistance * ray.direction;
            }
        }
        else if (mTargetFound)
        {
            float rememberCast = mCastDistance;
            bool hitFound = false;
            Vector3 hitPos = new Vector3();

            hitFound = UpdateHandHitPosition(mHandPos, raycastFilter, ref hitPos);

            // A miss, or a depth change over 15 percent, only eases the depth. Example: 0.3 to 0.4
            // is 25 percent, so the cast becomes 0.375.
            if (!hitFound || Mathf.Abs(mCastDistance - rememberCast) / mCastDistance > 0.15f)
            {
                mCastDistance = Mathf.Lerp(rememberCast, mCastDistance, smoothRate);
                Ray ray = Camera.main.ScreenPointToRay(mHandPos);
                Vector3 castPos = Camera.main.transform.position + mCastDistance * ray.direction;
                targetPos = Vector3.Lerp(targetPos, castPos, smoothRate);
            }
            else
            {
                // A steady hit moves the target 75 percent of the way to the new point with the
                // default smoothRate.
                targetPos = Vector3.Lerp(targetPos, hitPos, smoothRate);
            }
        }
    }

    public void setActive(bool val)
    {
        finder.setActive(val);
        mActive = val;
        mStatus = DetectTarget.Invalid;
    }
    public DetectTarget getTrackIdx()
    {
        return mStatus;
    }
    public Vector3 getBoundary()
    {
        return mHandBoundary;
    }
    public Vector3 getPosition()
    {
        return targetPos;
    }
    public bool isObjectDetected()
    {
        // True only for Hand or Fist.
        return (mStatus != DetectTarget.Invalid && mStatus != DetectTarget.No);
    }
    public float getCastDistance()
    {
        // Example: a hand 0.21 m from the camera gives 0.1.
        return (mHandDistance-0.01f) / 2f;
    }
    public bool isHandDetected()
    {
        return (mStatus == DetectTarget.Hand);
    }
    public bool isFistDetected()
    {
        return (mStatus == DetectTarget.Fist);
    }
    public void enableHandTracking()
    {
        mTrackHand = true;
    }
    public void disableHandTracking()
    {
        mTrackHand = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        if(finder == null)
        {
            finder = Camera.main.GetComponent<YoloProcessor>();
        }
        mTargetFound = false;
        mCastDistance = 0.15f;
        mHandDistance = 0.15f;
    }

    // Update is called once per frame
    void Update()
    {
        // Detection is ignored for the first five seconds of play time and whenever inactive.
        if (!mActive || Time.time < 5f)
        {
            return;
        }
        // The finder's integer status is cast straight onto DetectTarget and also fills mHandPos.
        mStatus = (DetectTarget) finder.getDetectionStatus(out mHandPos);
        mHandBoundary = finder.getHandBoundary();

        if (mStatus == activeTarget && mTrackHand)
        {
            trackHand();
        }
        mHandDistance = Vector3.Distance(targetPos, Camera.main.transform.position);
    }
}
