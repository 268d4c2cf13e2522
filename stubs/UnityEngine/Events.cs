// Stand-in for UnityEngine.Events (UnityEvent and UnityAction; no engine here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Listener list as Unity keeps it: a listener whose target object was destroyed is skipped, and
    // listeners added or removed while the event runs take effect from the next Invoke.
    public abstract class UnityEventBase
    {
        readonly List<Delegate> _calls = new List<Delegate>();

        protected void Add(Delegate call) { if (call != null) _calls.Add(call); }
        protected void Remove(Delegate call) { _calls.RemoveAll(c => c.Equals(call)); }

        protected Delegate[] Calls() { return _calls.ToArray(); }

        protected static bool Alive(Delegate c)
        {
            var target = c.Target as Object;
            return ReferenceEquals(target, null) || target != null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void Invoke() { foreach (var c in Calls()) if (Alive(c)) ((UnityAction)c)(); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (var c in Calls()) if (Alive(c)) ((UnityAction<T0, T1>)c)(arg0, arg1); }
    }
}
