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

        // Stand-in only (host `click NAME`): a click on the active object of that name, delivered as Unity's
        // input module does to the nearest object up its parents that handles clicks (Button.onClick, IPointerClickHandler).
        public static bool Click(string name)
        {
            foreach (var go in Candidates(name))
            {
                var target = Handler<IPointerClickHandler>(go);
                if (target == null) continue;
                var data = NewData(go, Input.mousePosition);
                bool delivered = false;
                foreach (var h in Handlers<IPointerClickHandler>(target))
                {
                    if (h is Selectable s && !s.IsInteractable()) continue;
                    h.OnPointerClick(data);
                    delivered = true;
                }
                if (delivered) return true;
            }
            return false;
        }

        // Stand-in only (host `drag NAME DX DY`): begin, one drag step by delta (screen pixels, y up), end.
        public static bool Drag(string name, Vector2 delta)
        {
            foreach (var go in Candidates(name))
            {
                var target = Handler<IDragHandler>(go);
                if (target == null) continue;
                var start = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                var data = NewData(go, start);
                foreach (var h in Handlers<IBeginDragHandler>(target)) h.OnBeginDrag(data);
                data.position = start + delta;
                data.delta = delta;
                foreach (var h in Handlers<IDragHandler>(target)) h.OnDrag(data);
                data.delta = Vector2.zero;
                foreach (var h in Handlers<IEndDragHandler>(target)) h.OnEndDrag(data);
                return true;
            }
            return false;
        }

        static PointerEventData NewData(GameObject go, Vector2 position)
        {
            return new PointerEventData(current) { position = position, pointerEnter = go };
        }

        // Active objects with that name that a pointer can hit, newest first.
        static List<GameObject> Candidates(string name)
        {
            var list = new List<GameObject>();
            foreach (var t in Object.FindObjectsOfType<Transform>())
                if (t.name == name && t.gameObject.activeInHierarchy && Raycastable(t)) list.Insert(0, t.gameObject);
            return list;
        }

        // A disabled canvas or a CanvasGroup with blocksRaycasts off above the object hides it from the pointer.
        static bool Raycastable(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled) return false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.blocksRaycasts) return false;
            }
            return true;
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
