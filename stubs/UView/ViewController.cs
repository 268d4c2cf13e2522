// Stand-in for UView's ViewController: one location at a time and any number of overlays.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UView
{
    public class ViewController : MonoBehaviour
    {
        // Type name of the first location, shown at Start (set in the boot scene).
        public string startLocation;

        // View prefabs (inactive GameObjects carrying the view component); a view type without one
        // gets a new GameObject with just that component.
        public List<GameObject> viewPrefabs = new List<GameObject>();

        public Type lastLocation { get; private set; }
        public Type targetLocation { get; private set; }
        public AbstractView currentLocation { get; private set; }

        private readonly List<AbstractView> _overlays = new List<AbstractView>();

        // Open overlays, oldest first (read by the host's screen listing).
        public IReadOnlyList<AbstractView> overlays => _overlays;

        // Called by ViewEventResponder.Awake; views are made on demand, so there is nothing to prepare.
        public void Setup() { }

        // The first location opens at Start, once every boot-scene object is awake.
        private void Start()
        {
            if (currentLocation == null && !string.IsNullOrEmpty(startLocation)) ChangeLocation(FindViewType(startLocation));
        }

        private static Type FindViewType(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(name);
                if (t != null && typeof(AbstractView).IsAssignableFrom(t)) return t;
            }
            throw new ArgumentException("No view type named " + name);
        }

        public void ChangeLocation<T>(object data = null) where T : AbstractView => ChangeLocation(typeof(T), data);

        public void ChangeLocation(Type type, object data = null)
        {
            var old = currentLocation;
            lastLocation = old != null ? old.GetType() : null;
            targetLocation = type;
            var view = Create(type, ViewDisplayMode.Location);
            currentLocation = view;
            view.Create(this, ViewDisplayMode.Location);
            if (old != null) old.Hide();
            if (currentLocation == view) view.Show(data);
        }

        public void OpenOverlay<T>(object data = null, bool? unused = null) where T : AbstractView
        {
            var view = Create(typeof(T), ViewDisplayMode.Overlay);
            _overlays.Add(view);
            view.Create(this, ViewDisplayMode.Overlay);
            if (_overlays.Contains(view)) view.Show(data);
        }

        public bool IsOverlayOpen<T>() where T : AbstractView => _overlays.Exists(v => v is T);

        public void CloseOverlay<T>() where T : AbstractView
        {
            foreach (var v in _overlays.FindAll(v => v is T)) CloseOverlay(v);
        }

        public void CloseOverlay(AbstractView view)
        {
            if (_overlays.Remove(view)) view.Hide();
        }

        public void CloseAllOverlays()
        {
            foreach (var v in _overlays.ToArray()) CloseOverlay(v);
        }

        private AbstractView Create(Type type, ViewDisplayMode mode)
        {
            var prefab = viewPrefabs.Find(p => p != null && p.GetComponent(type) != null);
            GameObject go;
            if (prefab != null)
            {
                go = Instantiate(prefab, transform);
                go.name = type.Name;
                go.SetActive(true);
            }
            else
            {
                go = new GameObject(type.Name, typeof(RectTransform));
                go.transform.SetParent(transform, false);
                go.AddComponent(type);
            }
            var view = (AbstractView)go.GetComponent(type);
            int index = view.GetSiblingIndex(transform, mode);
            if (index >= 0) go.transform.SetSiblingIndex(index);
            return view;
        }
    }
}
