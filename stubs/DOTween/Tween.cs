// Stand-in for DOTween's tween types (DG.Tweening): Tween, Tweener, Ease, TweenCallback, getter/setter delegates.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    // Values follow DOTween's enum order, so serialized numbers keep their meaning.
    public enum Ease
    {
        /// <summary>
        /// Only these members are defined in this stub, while DOTween's Ease has many more, such as
        /// InSine at 2 and the cubic and quart curves in the numbers skipped here.
        /// </summary>
        Unset = 0, Linear = 1, InOutSine = 4, InQuad = 5, OutQuad = 6, InOutQuad = 7,
        OutQuint = 15, InOutQuint = 16, InExpo = 17
    }

    public abstract class Tween
    {
        internal object id, target;
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool active = true, started, completed;

        // Reads the start value (once the delay is over).
        internal abstract void Startup();
        internal abstract void Apply(float easedPosition);

        internal bool Matches(object o) => o != null && (Equals(o, id) || Equals(o, target));

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        // Advances by dt seconds; returns false once the tween is no longer active.
        internal bool Advance(float dt)
        {
            if (!active) return false;
            if (TargetDestroyed) { active = false; return false; }
            elapsed += dt;
            if (elapsed < delay) return true;
            float t = elapsed - delay;
            bool done = duration <= 0f || t >= duration - 1e-5f;
            if (!Set(done ? 1f : t / duration)) return false;
            if (done) Finish();
            return active;
        }

        internal bool Set(float position)
        {
            try
            {
                if (!started) { started = true; Startup(); }
                Apply(position >= 1f ? 1f : EaseMath.Evaluate(ease, position));
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: tween killed after an error in its target: " + e.Message);
                active = false;
                return false;
            }
        }

        internal void Finish()
        {
            completed = true;
            active = false;
            if (onComplete == null) return;
            try { onComplete(); }
            catch (Exception e) { Debug.LogError("DOTween: error in OnComplete: " + e); }
        }
    }

    public class Tweener : Tween
    {
        internal override void Startup() { }
        internal override void Apply(float easedPosition) { }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly T end;
        T start;

        internal ValueTweener(Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T end, float duration, object target)
        {
            this.getter = getter; this.setter = setter; this.lerp = lerp; this.end = end;
            this.duration = duration; this.target = target;
            DOTween.Add(this);
        }

        internal override void Startup() => start = getter();
        internal override void Apply(float p) => setter(p >= 1f ? end : lerp(start, end, p));
    }

    // Robert Penner's easing equations, position t in [0,1].
    internal static class EaseMath
    {
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.OutQuint: { float u = t - 1f; return u * u * u * u * u + 1f; }
                case Ease.InOutQuint:
                    if (t < 0.5f) return 16f * t * t * t * t * t;
                    { float u = 2f * t - 2f; return 0.5f * (u * u * u * u * u + 2f); }
                case Ease.InExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
                // Any other value, even one DOTween defines (InSine read back from a serialized 2,
                // say), eases as OutQuad in this stub, whereas DOTween would apply that curve.
                default: return -t * (t - 2f); // OutQuad, DOTween's default (also for Unset)
            }
        }
    }
}
