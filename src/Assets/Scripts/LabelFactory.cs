/*
 * Owns the AR label canvas: it instantiates label and hotspot prefabs as children and keeps them
 * in lists. Those lists let the pause, resume and cleanup events hide, show or destroy every
 * tracked element at once. Each new element gets the canvas scale, which is computed once and then
 * cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LabelFactory : Singleton<LabelFactory>
{
    public LabelHelper labelPrefab;
    public HotspotHelper hotspotPrefab;

    protected List<LabelHelper> mLabels;
    protected List<HotspotHelper> mHotspots;

    protected float mCanvasScale;
    protected bool mScaleInited;

    public void Awake()
    {
        mLabels = new List<LabelHelper>();
        mHotspots = new List<HotspotHelper>();
    }

    /// <summary>
    /// Cached after the first call, so later screen or canvas changes are ignored. iPads get a
    /// fixed third. Elsewhere it takes the larger canvas-to-screen ratio: a 1080x1920 rect on a
    /// 2160x3840 screen gives 0.5.
    /// </summary>
    public float GetCanvasScale()
    {
        if (!mScaleInited)
        {
            if (SystemInfo.deviceModel.Contains("iPad"))
            {
                mCanvasScale = 0.333333f;
            }
            else
            {
                var r = GetComponent<RectTransform>().rect;
                float scaleH = r.height / Screen.height;
                float scaleW = r.width / Screen.width;
                mCanvasScale = Mathf.Max(scaleH, scaleW);
            }
            mScaleInited = true;
        }
        return mCanvasScale;
    }

    void OnEnable()
    {
        EventManager.StartListening("CleanUpARLabel", Cleanup);
        EventManager.StartListening("Pause", Pause);
        EventManager.StartListening("Resume", Resume);
    }

    void OnDisable()
    {
        EventManager.StopListening("CleanUpARLabel", Cleanup);
        EventManager.StopListening("Pause", Pause);
        EventManager.StopListening("Resume", Resume);
    }

    void Pause (string parameters, TimeLineEventData e)
    {
        foreach (LabelHelper uiElement in mLabels)
        {
            uiElement.Hide();
        }
        foreach (HotspotHelper uiElement in mHotspots)
        {
            uiElement.Hide();
        }
    }

    void Resume (string parameters, TimeLineEventData e)
    {
        foreach (LabelHelper uiElement in mLabels)
        {
            uiElement.Show();
        }
        foreach (HotspotHelper uiElement in mHotspots)
        {
            uiElement.Show();
        }
    }

    /// <summary>
    /// Parameters default to null so it can be called directly as well as by the event. All
    /// elements are destroyed before the lists are cleared, and the event is completed only when
    /// one is passed.
    /// </summary>
    public void Cleanup(string parameters = null, TimeLineEventData e = null)
    {
        foreach (LabelHelper uiElement in mLabels)
        {
            Destroy(uiElement.gameObject);
        }
        foreach (HotspotHelper uiElement in mHotspots)
        {
            Destroy(uiElement.gameObject);
        }
        mLabels.Clear ();
        mHotspots.Clear ();
        if (e != null)
        {
            e.parentEpisode.OnEventComplete(e.uid);
        }
    }

    //uses for repositioning a specific label
    public LabelHelper CreateIndependentLabel(LabelHelper prefab, string name, OffsetMode mode = OffsetMode.TopRight)
    {
        // Not added to mLabels, so pause, resume, cleanup and FindLabel never see it; the caller
        // must destroy it.
        LabelHelper ret = Instantiate (prefab, transform);
        ret.SetLabelName(name, 4f);
        ret.SetOffsetMode(mode);
        ret.SetCanvasScale (GetCanvasScale());
        return ret;
    }

    public LabelHelper CreateLabel(string name, OffsetMode mode = OffsetMode.TopRight)
    {
        LabelHelper ret = Instantiate (labelPrefab, transform);
        ret.SetLabelName(name, 4f);
        ret.SetOffsetMode(mode);
        ret.SetCanvasScale (GetCanvasScale());
        mLabels.Add (ret);
        return ret;
    }

    public HotspotHelper CreateHotspot(string name)
    {
        HotspotHelper ret = Instantiate (hotspotPrefab, transform);
        ret.SetLabelName(name);
        ret.SetCanvasScale (GetCanvasScale());
        mHotspots.Add (ret);
        return ret;
    }

    /// <summary>
    /// Returns the first label with a matching name, so a duplicate name always resolves to the
    /// earlier one.
    /// </summary>
    public LabelHelper FindLabel(string labelName)
    {
        foreach (LabelHelper label in mLabels)
        {
            if (labelName == label.GetLabelName())
            {
                return label;
            }
        }
        Debug.LogWarning ("Could not find AR label named:" + labelName);
        return null;
    }

    public HotspotHelper FindHotspot(string labelName)
    {
        foreach (HotspotHelper label in mHotspots)
        {
            if (labelName == label.GetLabelName())
            {
                return label;
            }
        }
        Debug.LogWarning ("Could not find Hotspot named:" + labelName);
        return null;
    }

    public void DestroyLabel(LabelHelper label)
    {
        // The object is destroyed even if it was not in the list, for example an independent
        // label.
        mLabels.Remove(label);
        Destroy(label.gameObject);
    }

    public void DestroyHotspot(HotspotHelper label)
    {
        mHotspots.Remove(label);
        Destroy(label.gameObject);
    }

    public void DestroyLabel(string name)
    {
        // FindLabel already logs a warning on a miss, so a missing name logs twice. The test uses
        // Unity's object bool, which is false for null or destroyed objects.
        LabelHelper label = FindLabel(name);
        if (!label)
        {
            Debug.LogWarning("Cannot find AR label with name:" + name);
            return;
        }
        mLabels.Remove(label);
        Destroy(label.gameObject);
    }

    public void DestroyHotspot(string name)
    {
        // Same lookup as DestroyLabel by name: the first hotspot with that name is removed, and a
        // miss logs twice.
        HotspotHelper label = FindHotspot(name);
        if (!label)
        {
            Debug.LogWarning("Cannot find Hotspot with name:" + name);
            return;
        }
        mHotspots.Remove(label);
        Destroy(label.gameObject);
    }
}
