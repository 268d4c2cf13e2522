// Stand-in for DOTween's DOTween class and its per-frame driver (DG.Tweening).
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenUpdater updater;

        internal static void Add(Tween t)
        {
            if (updater == null)
            {
                tweens.Clear(); // a destroyed driver means a new world: drop the old tweens
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<DOTweenUpdater>();
            }
            tweens.Add(t);
        }

        internal static void Update(float dt)
        {
            // Tweens created during this pass (e.g. in OnComplete) start next frame.
            int n = tweens.Count;
            for (int i = 0; i < n && i < tweens.Count; i++) tweens[i].Advance(dt);
            tweens.RemoveAll(t => !t.active);
        }

        internal static void Reset(DOTweenUpdater from)
        {
            if (updater != from) return;
            tweens.Clear();
            updater = null;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new ValueTweener<float>(() => getter(), v => setter(v), (a, b, p) => a + (b - a) * p, endValue, duration, null);

        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (var t in tweens.ToArray()) // removal happens in Update, never mid-pass
            {
                if (!t.active || !t.Matches(targetOrId)) continue;
                count++;
                if (complete && !t.TargetDestroyed && t.Set(1f)) t.Finish();
                t.active = false;
            }
            return count;
        }

        // No tween is ever paused here, so every active tween is also playing.
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
            => tweens.Exists(t => t.active && t.Matches(targetOrId));
    }

    internal sealed class DOTweenUpdater : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
        void OnDestroy() => DOTween.Reset(this);
    }

    // What WaitForCompletion hands a coroutine: waits while the tween is alive and not complete.
    internal sealed class WaitForTweenCompletion : CustomYieldInstruction
    {
        readonly Tween tween;
        internal WaitForTweenCompletion(Tween tween) { this.tween = tween; }
        public override bool keepWaiting => tween.active && !tween.completed;
    }
}
