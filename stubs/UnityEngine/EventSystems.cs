// Stand-in for UnityEngine.EventSystems (no engine here): pointer events, and the host's click/drag by name.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerEnter { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDidApplyAnimationProperties() { }
    }

    public class EventSystem : UIBehaviour
    {
        // As in Unity: the event system of the scene (the last one enabled); null when the scene has none.
        public static EventSystem current { get; set; }

        protected override void OnEnable() { current = this; }

        // Stand-in only: the host sets this while its current press is on a UI element.
        public static bool pointerOverUI { get; set; }

        public bool IsPointerOverGameObject() { return pointerOverUI; }
        public bool IsPointerOverGameObject(int pointerId) { return pointerOverUI; }

        // Stand-in only (host `click NAME [N]`): a click on that object, delivered as Unity's input module does to the nearest
        // object up its parents that handles clicks (Button.onClick, IPointerClickHandler); false when nothing there takes it.
        public static bool Click(GameObject go)
        {
            var target = Handler<IPointerClickHandler>(go);
            if (target == null) return false;
            var data = NewData(go, Input.mousePosition);
            bool delivered = false;
            foreach (var h in Handlers<IPointerClickHandler>(target))
            {
                if (h is Selectable s && !s.IsInteractable()) continue;
                Execute(() => h.OnPointerClick(data));
                delivered = true;
            }
            return delivered;
        }

        // Stand-in only (host `drag NAME DX DY [N]`): begin, one drag step by delta (screen pixels, y up), end.
        public static bool Drag(GameObject go, Vector2 delta)
        {
            var target = Handler<IDragHandler>(go);
            if (target == null) return false;
            var start = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            var data = NewData(go, start);
            foreach (var h in Handlers<IBeginDragHandler>(target)) Execute(() => h.OnBeginDrag(data));
            data.position = start + delta;
            data.delta = delta;
            foreach (var h in Handlers<IDragHandler>(target)) Execute(() => h.OnDrag(data));
            data.delta = Vector2.zero;
            foreach (var h in Handlers<IEndDragHandler>(target)) Execute(() => h.OnEndDrag(data));
            return true;
        }

        // As in Unity's event execution: an exception in a handler is logged and the app goes on.
        static void Execute(System.Action handler)
        {
            try { handler(); } catch (System.Exception e) { Debug.LogException(e); }
        }

        static PointerEventData NewData(GameObject go, Vector2 position)
        {
            return new PointerEventData(current) { position = position, pointerEnter = go };
        }

        // Stand-in only: whether a pointer can hit the object: active, under no disabled canvas or CanvasGroup with
        // blocksRaycasts off, and not clipped away.
        public static bool Reachable(Transform t)
        {
            if (!t.gameObject.activeInHierarchy || Clipped(t)) return false;
            for (; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled) return false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.blocksRaycasts) return false;
            }
            return true;
        }

        // Stand-in only: outside the rect of a RectMask2D above it (e.g. the cards beside the current one in a scroll).
        public static bool Clipped(Transform t)
        {
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                Vector3 d = t.position - p.position;
                if (p.GetComponent<RectMask2D>() != null && !((RectTransform)p).rect.Contains(new Vector2(d.x, d.y))) return true;
            }
            return false;
        }

        static GameObject Handler<T>(GameObject go) where T : class
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.enabled)) list.Add(h);
            return list;
        }
    }
}
