/*
 * Positions a floating UI label next to a projected world point and combines three separate
 * visibility states. A timed hide (HideLabelFor, also started when a name replaces an earlier one)
 * zeroes the scale until Update sees the timer expire. Hide and Show set a pause flag, and
 * ForceHide overrides both. Each path restores mScale, the size set by Resize, only when none of
 * the other states still applies. Positioning eases toward a target built from the canvas scale
 * and a corner offset chosen by SetOffsetMode.
 */
using Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LabelHelper : MonoBehaviour
{
    protected RectTransform mBound;
    /// <summary>
    /// The starting value marks a label that has never been named, so the first SetLabelName does
    /// not trigger a timed hide.
    /// </summary>
    protected string mName = "none";
    protected OffsetMode mMode;
    protected float mCanvasScale;
    protected CanvasGroup mGroup;

    protected bool mHiding;
    protected bool mPaused;
    protected bool mForceHide;

    /// <summary>
    /// Absolute time, in TimerEventListener seconds, at which a timed hide ends.
    /// </summary>
    protected float mHideTime = -1;
    protected float scalar = 1.5f;
    /// <summary>
    /// Scale restored whenever the label becomes visible; Resize keeps it in step with scalar.
    /// </summary>
    protected Vector3 mScale = Vector3.one;

    private void Awake()
    {
        mBound = GetComponent<RectTransform>();
        mMode = OffsetMode.TopRight;
        mGroup = GetComponent<CanvasGroup>();
    }
    private void Update()
    {
        if (mHiding)
        {
            if(TimerEventListener.GetElapsedSeconds() >= mHideTime)
            {
                mHiding = false;
                // The timed hide ends either way, but the label reappears only if it is neither
                // paused nor force-hidden.
                if(!mPaused && !mForceHide)
                    mBound.localScale = mScale;
            }
        }
    }
    public void Resize(float size)
    {
        scalar = size;
        // Also scales the label at once, even when it is currently hidden.
        mBound.localScale = scalar * Vector3.one;
        mScale = mBound.localScale;

    }
    public string GetLabelName()
    {
        return mName;
    }

    public void ForceHide()
    {
        mForceHide = true;
        // A timed hide has already zeroed the scale, and Update checks mForceHide before restoring
        // it.
        if (mHiding)
            return;
        mBound.localScale = Vector3.zero;
    }
    public void ForceShow()
    {
        mForceHide = false;
        // Stays hidden while a timed hide or a pause is still active.
        if (mHiding || mPaused)
            return;
        mBound.localScale = mScale;
    }

    public void Hide()
    {
        mPaused = true;
        if (mHiding || mForceHide)
            return;
        mBound.localScale = Vector3.zero;
    }
    public void Show()
    {
        mPaused = false;
        if (mHiding || mForceHide)
            return;
        mBound.localScale = mScale;
    }
    public void HideLabelFor(float hideTime = 4)
    {
        // Example: called at 10 s with the default of 4, the label reappears on the first Update
        // at or after 14 s.
        mHideTime = TimerEventListener.GetElapsedSeconds() + hideTime;
        mHiding = true;
        mBound.localScale = Vector3.zero;
    }
    public void SetTransparency(float alpha)
    {
        mGroup.alpha = alpha;
    }
    public void SetLabelName(string name, float hideTime = 4)
    {
        if (mName != "none")
        {
            HideLabelFor(hideTime);
        }
        mName = name;
        transform.Find("LabelText").GetComponent<TextMeshProUGUI>().text = LocalisationController.instance.GetString(name);
        mBound.ForceUpdateRectTransforms();
    }
    public void SetCanvasScale(float scale)
    {
        mCanvasScale = scale;
    }
    public void SetOffsetMode(OffsetMode mode)
    {
        mMode = mode;

        Transform diagonal = transform.Find("DiagonalLine");

        if(diagonal == null)
        {
            return;
        }

        RectTransform diagRect = diagonal.GetComponent<RectTransform>();

        if(mMode == OffsetMode.TopRight)
        {
        }
        else if(mMode == OffsetMode.BottomRight)
        {
            // Rotate and the coordinate changes act on the line's current state, so they take for
            // granted that it starts in its TopRight layout.
            diagRect.Rotate(new Vector3(0, 0, 90));
            diagRect.anchoredPosition = new Vector2(diagRect.anchoredPosition.x, -diagRect.anchoredPosition.y);
        }
        else if(mMode == OffsetMode.BottomLeft)
        {
            diagRect.Rotate(new Vector3(0, 0, 90));
            diagRect.anchoredPosition = new Vector2(diagRect.anchoredPosition.x + 101, -diagRect.anchoredPosition.y);
        }
        else if(mMode == OffsetMode.TopLeft)
        {
            diagRect.Rotate(new Vector3(0, 0, 90));
            diagRect.anchoredPosition = new Vector2(diagRect.anchoredPosition.x + 101, diagRect.anchoredPosition.y);
        }
    }
    private Vector2 GetOffset(Rect bound)
    {
        Vector2 offset = new Vector2();

        if(mMode == OffsetMode.TopLeft)
        {
            offset.x = -1.5f * bound.width / 2;
            offset.y = bound.height;
        }
        else if(mMode == OffsetMode.TopRight)
        {
            // Example: width 100, height 40, scalar 1.5 gives (99, 56), scaled to (148.5, 84).
            offset.x = 1.5f * bound.width / 2 + 24;
            offset.y = bound.height + 16;
        }
        else if(mMode == OffsetMode.BottomLeft)
        {
            offset.x = -1.5f * bound.width / 2;
            offset.y = -bound.height;
        }
        else if(mMode == OffsetMode.BottomRight)
        {
            offset.x = 1.5f * bound.width / 2 + 24;
            offset.y = -bound.height - 24;

        }

        // Scaling by scalar keeps the gap in proportion after Resize.
        return scalar * offset;
    }
    private Vector2 GetOffset3(Rect bound)
    {

        Vector2 offset = new Vector2(-bound.width * 0.09f, 0);

        return offset;
    }

    public void UpdatePosition(Vector3 centeroid, Vector3 pos0, Vector3 pos1, Vector3 pos2, float ratio = 0.5f)
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(centeroid);

        if (screenPosition.z <= 0f)
        {
            screenPosition.x = 2f * Screen.width;
            screenPosition.y = 2f * Screen.height;
        }

        // Unlike the other overload, a point behind the camera ends up at plus screen height,
        // above the canvas.
        Vector2 screenCoord = mCanvasScale * new Vector2(screenPosition.x, screenPosition.y - Screen.height);
        Vector2 addition = new Vector2(-22, -7);
        // A fixed nudge of (-22, -7), scaled with the label.
        Vector2 targetPos = screenCoord + scalar * addition;

        // With the default ratio of 0.5 the label covers half the remaining distance each call.
        mBound.anchoredPosition += ratio * (targetPos - mBound.anchoredPosition);
    }
    public void UpdatePosition(Vector3 position, float ratio = 0.5f)
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(position);

        if (screenPosition.z <= 0f)
        {
            screenPosition.x = 2f * Screen.width;
            screenPosition.y = 2f * Screen.height;
        }
        else
        {
            screenPosition.y = Screen.height - screenPosition.y;
        }

        // Same conversion as the centroid overload for visible points: y minus screen height,
        // scaled.
        Vector2 screenCoord = mCanvasScale * new Vector2(screenPosition.x, -screenPosition.y);
        Vector2 offset = GetOffset(mBound.rect);

        Vector2 targetPos = screenCoord + offset;

        mBound.anchoredPosition += ratio * (targetPos - mBound.anchoredPosition);

    }
}
