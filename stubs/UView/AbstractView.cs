// Stand-in for UView's AbstractView: a view shown and hidden by a ViewController.
using System;
using UnityEngine;

namespace UView
{
    public abstract class AbstractView : MonoBehaviour
    {
        protected ViewController _controller;

        public ViewState state { get; private set; }

        internal ViewDisplayMode displayMode;
        private bool _closed;

        internal void Create(ViewController controller, ViewDisplayMode mode)
        {
            _controller = controller;
            displayMode = mode;
            OnCreate();
        }

        internal void Show(object data)
        {
            state = ViewState.Showing;
            Debug.Log($"[UView] show {GetType().Name} ({displayMode})");
            OnShowStart(data);
        }

        internal void Hide()
        {
            if (_closed) return;
            _closed = true;
            state = ViewState.Hiding;
            Debug.Log($"[UView] hide {GetType().Name} ({displayMode})");
            OnHideStart();
        }

        protected virtual void OnCreate() { }

        protected virtual void OnShowStart(object data = null) => OnShowComplete();

        protected virtual void OnShowComplete()
        {
            if (state == ViewState.Showing) state = ViewState.Visible;
        }

        protected virtual void OnHideStart() => OnHideComplete();

        protected virtual void OnHideComplete()
        {
            if (state != ViewState.Hiding) return;
            state = ViewState.Hidden;
            Destroy(gameObject);
        }

        public virtual int GetSiblingIndex(Transform viewParent, ViewDisplayMode displayMode) => -1;

        protected void ChangeLocation<T>(object data = null) where T : AbstractView => _controller.ChangeLocation(typeof(T), data);

        protected void ChangeLocation(Type type, object data = null) => _controller.ChangeLocation(type, data);

        protected void OpenOverlay<T>(object data = null) where T : AbstractView => _controller.OpenOverlay<T>(data);

        protected void CloseOverlay<T>() where T : AbstractView => _controller.CloseOverlay<T>();

        protected void CloseOverlay(AbstractView view) => _controller.CloseOverlay(view);
    }
}
