// Stand-in for what Unity's scene/prefab deserialisation provides: blank values for unset serialized fields, and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Placeholders
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        // Serialized fields of a project type, base classes first; fields of engine (stub) classes are the engine's business.
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out var l)) return l;
            l = new List<FieldInfo>();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                if (t.Assembly != Engine || !typeof(Object).IsAssignableFrom(t))
                    foreach (var f in t.GetFields(Declared)) if (IsSerialized(f)) l.Add(f);
            return s_fields[type] = l;
        }

        internal static Type Concrete(Type t)
        {
            if (!t.IsAbstract && !t.IsInterface) return t;
            foreach (var c in t.Assembly.GetTypes())
                if (!c.IsAbstract && t.IsAssignableFrom(c) && c.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null) return c;
            return null;
        }

        static bool IsDataClass(Type t) =>
            t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.Assembly != typeof(object).Assembly && ((t.Attributes & TypeAttributes.Serializable) != 0 || t.Assembly == Engine)
            && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        internal static void Fill(Component c)
        {
            var go = c.gameObject;
            if (go._placeholderDepth >= 2 || c.GetType().Assembly == Engine) return;
            FillFields(c, go, go._placeholderDepth, 0);
        }
        internal static void FillFields(object target, GameObject owner, int goDepth, int depth)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                var cur = f.GetValue(target);
                if (cur is Object o ? (object)o != null : cur != null) continue;
                var v = Blank(f.FieldType, f.Name, owner, goDepth, depth);
                if (v != null) f.SetValue(target, v);
            }
        }

        static object Blank(Type t, string name, GameObject owner, int goDepth, int depth)
        {
            if (t == typeof(string)) return "";
            // Nested data stops past depth 3 here, well short of the depth limit of 10 in Unity's
            // serializer.
            if (t.IsValueType || depth > 3) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            // Unity leaves an unassigned GameObject or component field null; this stub instead
            // builds a child GameObject named after the field, with the matching component, under
            // the owner, and Fill stops this two placeholder levels down.
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                if (owner == null) return null;
                var ct = t == typeof(GameObject) ? null : Concrete(t);
                if (t != typeof(GameObject) && ct == null) return null;
                var child = new GameObject(name, true, ct == typeof(RectTransform) || owner.transform is RectTransform) { _placeholderDepth = goDepth + 1 };
                child.transform.SetParentRaw(owner.transform);
                if (ct == null) return child;
                return typeof(Transform).IsAssignableFrom(ct) ? child.transform : child.GetComponent(ct) ?? child.AddComponent(ct);
            }
            // An unassigned ScriptableObject field stays null in Unity; here it gets a new
            // instance with its own fields filled.
            if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                var st = Concrete(t);
                if (st == null) return null;
                var so = ScriptableObject.CreateInstance(st);
                so.name = name;
                FillFields(so, null, goDepth, depth + 1);
                (so as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                return so;
            }
            // Other engine object fields, also null in Unity, get a new instance named after the
            // field when a public parameterless constructor exists.
            if (typeof(Object).IsAssignableFrom(t))
            {
                var at = Concrete(t);
                if (at == null || at.GetConstructor(Type.EmptyTypes) == null) return null;
                var a = (Object)Activator.CreateInstance(at);
                a.name = name;
                return a;
            }
            if (IsDataClass(t))
            {
                var d = Activator.CreateInstance(t, true);
                if (t.Assembly != Engine) FillFields(d, owner, goDepth, depth + 1);
                return d;
            }
            return null;
        }

        // Instantiate: copies a GameObject tree; references to objects inside it point at the copies.
        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            var root = CloneGo(src, null, map, pairs);
            foreach (var (o, c) in pairs) CopyFields(o, c, map);
            return root;
        }
        static GameObject CloneGo(GameObject s, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var st = s._transform;
            var g = new GameObject(s.name, false) { _activeSelf = s._activeSelf, layer = s.layer, tag = s.tag, _placeholderDepth = s._placeholderDepth };
            var t = (Transform)Activator.CreateInstance(st.GetType(), true);
            t._localPosition = st._localPosition; t._localRotation = st._localRotation; t._localScale = st._localScale;
            if (st is RectTransform sr && t is RectTransform tr) { tr.anchorMin = sr.anchorMin; tr.anchorMax = sr.anchorMax; tr.pivot = sr.pivot; tr.sizeDelta = sr.sizeDelta; }
            g.AttachTransform(t);
            map[s] = g; map[st] = t;
            if (parent != null) t.SetParentRaw(parent);
            foreach (var oc in s._components.ToArray())
            {
                if (oc is Transform || oc._destroyed) continue;
                var c = (Component)Activator.CreateInstance(oc.GetType(), true);
                c._gameObject = g;
                if (oc is Behaviour ob) ((Behaviour)c)._enabled = ob._enabled;
                g._components.Add(c);
                Player.RegisterComponent(c);
                map[oc] = c;
                pairs.Add((oc, c));
            }
            foreach (var ch in st._children.ToArray()) CloneGo(ch._gameObject, t, map, pairs);
            return g;
        }
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (!f.IsStatic && (t.Assembly == Engine ? !f.IsInitOnly : IsSerialized(f)))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            // Past depth 6 a data class, array or list is shared with the original rather than
            // copied, unlike Unity's Instantiate.
            if (t.IsValueType || v is string || depth > 6) return v;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) n.Add(CopyValue(x, map, depth + 1));
                return n;
            }
            if (!IsDataClass(t)) return v;
            var copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }

        internal static Object Shallow(Object original)
        {
            var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            copy.NewId();
            return copy;
        }
    }
}
