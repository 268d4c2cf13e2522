// Stand-in for DOTween's settings and shortcut extension methods (DG.Tweening).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitForTweenCompletion(t);
    }

    public static class ShortcutExtensions
    {
        static float LerpF(float a, float b, float p) => a + (b - a) * p;
        static Vector2 Lerp2(Vector2 a, Vector2 b, float p) => a + (b - a) * p;
        static Vector3 Lerp3(Vector3 a, Vector3 b, float p) => a + (b - a) * p;

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        /// <summary>
        /// DOTween's DOMove, DOLocalMoveX, DOAnchorPos and DOSizeDelta also take an optional
        /// snapping flag that rounds values to whole numbers; these overloads have no such
        /// parameter, so values are never snapped.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => new ValueTweener<Vector3>(() => target.position, v => target.position = v, Lerp3, endValue, duration, target);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
            => new ValueTweener<float>(() => target.localPosition.x,
                v => { var p = target.localPosition; p.x = v; target.localPosition = p; }, LerpF, endValue, duration, target);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
            => new ValueTweener<Vector2>(() => target.anchoredPosition, v => target.anchoredPosition = v, Lerp2, endValue, duration, target);

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
            => new ValueTweener<Vector2>(() => target.sizeDelta, v => target.sizeDelta = v, Lerp2, endValue, duration, target);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => new ValueTweener<float>(() => target.alpha, v => target.alpha = v, LerpF, endValue, duration, target);

        public static Tweener DOFade(this Image target, float endValue, float duration)
            => new ValueTweener<float>(() => target.color.a,
                v => { var c = target.color; c.a = v; target.color = c; }, LerpF, endValue, duration, target);
    }
}
