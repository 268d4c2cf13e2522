/*
 * Overlay with no behaviour of its own: showing and hiding complete at once, with no animation.
 */
using UnityEngine;
using UView;
using TMPro;
using DG.Tweening;

public class ViewDownloading : AbstractView
{
    protected override void OnCreate()
    {
    }

    protected override void OnShowStart(object data)
    {
        OnShowComplete();
    }

    protected override void OnHideStart()
    {
        OnHideComplete();
    }
}
