using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Prototype hotspot: a marker offering one of its child contents. A tap opens that content
/// and holds the story (HotspotEvent true); another tap closes it (HotspotEvent false).
/// </summary>
public class Hotspot : MonoBehaviour, IPointerClickHandler
{
    public delegate void HotspotActionCallback(bool open);

    public static event HotspotActionCallback HotspotEvent;

    private int mContentIndex = -1;
    private bool mOpen;

    public void setContentActive(bool active, int index)
    {
        if (mOpen)
        {
            Toggle();
        }
        mContentIndex = active ? index : -1;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (mContentIndex >= 0 && mContentIndex < transform.childCount)
        {
            Toggle();
        }
    }

    private void Toggle()
    {
        mOpen = !mOpen;
        transform.GetChild(mContentIndex).gameObject.SetActive(mOpen);
        if (HotspotEvent != null)
        {
            HotspotEvent(mOpen);
        }
    }
}
