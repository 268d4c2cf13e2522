/*
 * Holds a serializable tween timing preset (duration, delay and easing), set in the inspector or
 * through the constructor and read-only afterwards. Defaults are no delay, 0.25 seconds and
 * InOutQuad.
 */
using System;
using DG.Tweening;
using UnityEngine;

[Serializable]
public class DOTweenVO
{
    [SerializeField]
    private float _delay = 0;

    [SerializeField]
    private float _time = 0.25f;

    [SerializeField]
    private DG.Tweening.Ease _ease = DG.Tweening.Ease.InOutQuad;

    public DOTweenVO()
    {
    }

    public DOTweenVO(float time, float delay, Ease ease)
    {
        this._time = time;
        this._delay = delay;
        this._ease = ease;
    }

    public float time
    {
        get { return _time; }
    }

    public float delay
    {
        get { return _delay; }
    }

    public DG.Tweening.Ease ease
    {
        get { return _ease; }
    }
}
