// Stand-in for UnityEngine.Object (no engine here): names, destruction, cloning, finding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class UnityException : Exception { public UnityException(string message) : base(message) { } }
    public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }

    public class Object
    {
        static int s_nextId;
        int _id = ++s_nextId;
        string _name = "";
        internal bool _destroyed;

        public Object() { }

        public virtual string name { get => _name; set => _name = value ?? ""; }
        internal void NewId() { _id = ++s_nextId; _destroyed = false; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => o is Object x ? this == x : (o == null && !this);
        public override int GetHashCode() => _id;

        static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Player.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Player.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, (position, rotation));

        static Object Clone(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? pose)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var t = original.GetType();
                var copyCtor = t.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { t }, null);
                // Without a copy constructor the copy is memberwise, so arrays, lists and other
                // objects held in fields are shared with the original, whereas Unity's Instantiate
                // copies serialized data into new instances.
                var copy = copyCtor != null ? (Object)copyCtor.Invoke(new object[] { original }) : Placeholders.Shallow(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = Placeholders.CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            var st = srcGo.transform; var rt = root.transform;
            if (pose.HasValue)
            {
                rt.SetParentRaw(parent);
                rt.position = pose.Value.Item1; rt.rotation = pose.Value.Item2;
            }
            else if (parent != null)
            {
                rt.SetParentRaw(parent);
                if (worldStays) { rt.position = st.position; rt.rotation = st.rotation; }
            }
            else
            {
                Vector3 p = st.position; Quaternion r = st.rotation;
                rt.SetParentRaw(null);
                rt.position = p; rt.rotation = r;
            }
            if (root.activeInHierarchy) Player.Activate(root);
            return map[original];
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var l = new List<T>();
            foreach (var o in Player.FindAll(typeof(T))) l.Add((T)o);
            return l.ToArray();
        }
        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in Player.FindAll(type)) return o;
            return null;
        }
        public static Object[] FindObjectsOfType(Type type) => new List<Object>(Player.FindAll(type)).ToArray();
    }
}
