/*
 * Places a screen-space UI hotspot over a world point and shows or hides it by scaling its
 * RectTransform between zero and one. UpdatePosition projects the point through the main camera,
 * converts it to anchored canvas coordinates using the scale from SetCanvasScale, and eases toward
 * it each call. ForceHide blocks Show and Hide until ForceShow is called.
 */
using Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HotspotHelper: MonoBehaviour
{
    protected RectTransform mBound;
    protected string mName;
    protected float mCanvasScale;
    /// <summary>
    /// While true, Hide and Show return early, so only ForceShow makes the hotspot visible again.
    /// </summary>
    protected bool mForceHide;

    private void Awake()
    {
        mBound = GetComponent<RectTransform>();
    }
    public string GetLabelName()
    {
        return mName;
    }
    public void BindEvent(UnityEngine.Events.UnityAction func)
    {
        transform.Find("Button").GetComponent<Button>().onClick.AddListener(func);
    }

    public void ForceHide()
    {
        mForceHide = true;
        mBound.localScale = Vector3.zero;
    }
    public void ForceShow()
    {
        mForceHide = false;
        mBound.localScale = Vector3.one;
    }

    public void Hide()
    {
        if (mForceHide)
            return;
        mBound.localScale = Vector3.zero;
    }
    public void Show()
    {
        if (mForceHide)
            return;
        mBound.localScale = Vector3.one;
    }
    public void SetLabelName(string name)
    {
        mName = name;
        transform.Find("Button/TextMeshPro Text").GetComponent<TextMeshProUGUI>().text = LocalisationController.instance.GetString(name);
        mBound.ForceUpdateRectTransforms();
    }
    public void SetCanvasScale(float scale)
    {
        // Stays 0 until set, which collapses every computed screen position to the origin.
        mCanvasScale = scale;

    }
    private Vector2 GetOffset(Rect bound)
    {
        Vector2 offset = new Vector2();

        // Example: a 200 by 60 bound gives an offset of (150, 35).
        offset.x = 1.5f * bound.width / 2;
        offset.y = bound.height - 25f;

        return offset;
    }
    public void UpdatePosition(Vector3 position, float ratio = 0.25f)
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(position);

        if (screenPosition.z <= 0f)
        {
            // A point behind the camera is sent to twice the screen size, so the hotspot slides
            // off screen.
            screenPosition.x = 2f * Screen.width;
            screenPosition.y = 2f * Screen.height;
        }
        else
        {
            screenPosition.y = Screen.height - screenPosition.y;
        }

        // The two flips give y minus screen height, a negative distance from the top edge: with
        // height 1000 and y 300 this is -700 before scaling.
        Vector2 screenCoord = mCanvasScale * new Vector2(screenPosition.x, -screenPosition.y);
        Vector2 offset = GetOffset(mBound.rect);

        Vector2 targetPos = screenCoord + offset;

        // Moves a fraction of the remaining gap per call: with ratio 0.25 a 100-unit gap closes by
        // 25.
        mBound.anchoredPosition += ratio * (targetPos - mBound.anchoredPosition);

    }
}
