// Stand-in for UnityEngine's Canvas and CanvasGroup and UnityEngine.UI's CanvasScaler and LayoutRebuilder (no engine here).
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }

        // The outermost canvas among this one and its parents.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        float _alpha = 1f;
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    // Clips the UI under it to its rect (the host's screen leaves out what lies outside).
    public class RectMask2D : UIBehaviour { }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        Canvas _canvas;

        protected override void OnEnable() { _canvas = GetComponent<Canvas>(); Handle(); }

        protected virtual void Update() { Handle(); }

        // Unity scales for the screen here; the stand-in screen keeps the canvas at its current factor.
        protected virtual void Handle() { }

        protected void SetScaleFactor(float scaleFactor)
        {
            if (_canvas != null) _canvas.scaleFactor = scaleFactor;
        }
    }

    public static class LayoutRebuilder
    {
        // No layout groups are laid out here, so there is nothing to rebuild.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
