// Stand-in for Unity's player loop (no engine here): frames, life cycle, coroutines, Invoke, destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Component> s_comps = new List<Component>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float at)> s_destroy = new List<(Object, float)>();
        static readonly List<AsyncOperation> s_ops = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly object NextFrame = new object();
        static bool s_inEndOfFrame;

        sealed class InvokeEntry { public MonoBehaviour owner; public string name; public float at; }

        // Runs one frame of dt seconds: Start, Update, Invoke, coroutines, LateUpdate, end of frame, destruction.
        public static void Step(float dt)
        {
            // No FixedUpdate or OnGUI message is ever sent and no physics step runs, all of which
            // Unity's player loop provides.
            RunDestroys(); // what the host's input destroyed between frames goes before the next frame, as in Unity's input frame
            Time.Advance(dt);
            Input.BeginFrame();
            foreach (var op in s_ops.ToArray())
                if (op.readyFrame <= Time.frameCount) { s_ops.Remove(op); Guard(op.Finish); }
            RunStarts();
            RunMessage("Update");
            RunInvokes();
            RunCoroutines(false);
            RunMessage("LateUpdate");
            RunRender();
            s_inEndOfFrame = true;
            RunCoroutines(true);
            s_inEndOfFrame = false;
            RunDestroys();
            s_objects.RemoveAll(o => o._destroyed);
            s_comps.RemoveAll(c => c._destroyed);
            s_coroutines.RemoveAll(c => c.done);
        }

        static void RunDestroys()
        {
            foreach (var d in s_destroy.ToArray())
                if (d.at <= Time.time) { s_destroy.Remove(d); if (d.obj) DestroyNow(d.obj); }
        }

        // Destroys every object, clears the frame state and the clock (for tests).
        public static void Reset()
        {
            foreach (var go in s_objects.ToArray())
                if (!go._destroyed && go._transform._parent == null) DestroyNow(go);
            s_objects.Clear(); s_comps.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroy.Clear(); s_ops.Clear();
            Time.Reset();
            Input.ResetAll();
            Application.quitRequested = false;
            AudioListener.volume = 1f;
            Resources.ResetCache();
            SceneManager.ResetScenes();
            PlayerPrefs.Reload();
            AndroidJavaObject.ResetPermissions();
        }

        internal static void Register(GameObject go) => s_objects.Add(go);
        internal static void RegisterComponent(Component c) => s_comps.Add(c);
        internal static IEnumerable<GameObject> Objects()
        {
            foreach (var go in s_objects.ToArray()) if (!go._destroyed) yield return go;
        }
        internal static IEnumerable<Object> FindAll(Type type)
        {
            if (type == typeof(GameObject))
            {
                foreach (var go in Objects()) if (go.activeInHierarchy) yield return go;
                yield break;
            }
            foreach (var c in s_comps.ToArray())
                if (!c._destroyed && type.IsInstanceOfType(c) && c._gameObject.activeInHierarchy) yield return c;
        }

        // Stand-in only (host `grant`/`revoke`): the app comes back to the front; OnApplicationFocus to every active script.
        public static void Focus(bool hasFocus)
        {
            foreach (var c in s_comps.ToArray())
                if (c._enabledCalled && !c._destroyed && FindMethod(c.GetType(), "OnApplicationFocus", typeof(bool)) is MethodInfo m)
                    Guard(() => m.Invoke(c, new object[] { hasFocus }));
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
        }

        // Components and the life cycle.
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go._destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go._transform is RectTransform)) ReplaceTransform(go);
                return go._transform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && go.GetComponent(req) == null)
                    {
                        var concrete = Placeholders.Concrete(req);
                        if (concrete != null) AddComponent(go, concrete);
                    }
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            c._gameObject = go;
            go._components.Add(c);
            RegisterComponent(c);
            if (go.activeInHierarchy) Wake(c);
            return c;
        }

        static void ReplaceTransform(GameObject go)
        {
            var old = go._transform;
            var rt = new RectTransform { _localPosition = old._localPosition, _localRotation = old._localRotation, _localScale = old._localScale };
            rt._gameObject = go;
            rt._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            rt._children = old._children;
            foreach (var ch in rt._children) ch._parent = rt;
            old._children = new List<Transform>();
            old._parent = null;
            old._destroyed = true;
            go._components[go._components.IndexOf(old)] = rt;
            go._transform = rt;
            RegisterComponent(rt);
        }

        static void Wake(Component c)
        {
            if (c._awoken) return;
            c._awoken = true;
            Guard(() => Placeholders.Fill(c));
            Call(c, "Awake");
            if (!c._destroyed && c.IsEnabled && c._gameObject.activeInHierarchy && !c._enabledCalled) CallEnable(c);
        }
        internal static void CallEnable(Component c) { c._enabledCalled = true; Call(c, "OnEnable"); }
        internal static void CallDisable(Component c)
        {
            if (!c._enabledCalled) return;
            c._enabledCalled = false;
            Call(c, "OnDisable");
        }

        static List<Component> Subtree(GameObject go)
        {
            var l = new List<Component>();
            void Walk(Transform t)
            {
                l.AddRange(t._gameObject._components);
                foreach (var ch in t._children.ToArray()) Walk(ch);
            }
            Walk(go._transform);
            return l;
        }
        internal static void Activate(GameObject go)
        {
            foreach (var c in Subtree(go))
            {
                if (c._destroyed || !c._gameObject.activeInHierarchy) continue;
                if (!c._awoken) Wake(c);
                else if (c.IsEnabled && !c._enabledCalled) CallEnable(c);
            }
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in Subtree(go))
            {
                if (c._destroyed) continue;
                CallDisable(c);
                if (c is MonoBehaviour mb) StopAllCoroutines(mb);
            }
        }

        // A message by name, with these parameters (none when left out); a message name has one form.
        internal static MethodInfo FindMethod(Type type, string name, params Type[] parameters)
        {
            if (s_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
            return s_methods[(type, name)] = m;
        }
        static void Call(Component c, string name) => CallMessage(c, name);
        internal static void CallMessage(object c, string name)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(c, null);
                // Any message that returns an IEnumerator becomes a coroutine here; Unity allows
                // this for Start but reports an error for Awake and Update.
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
        static void RunStarts()
        {
            foreach (var c in s_comps.ToArray())
                if (!c._started && c._enabledCalled && !c._destroyed) { c._started = true; Call(c, "Start"); }
        }
        static void RunMessage(string name, Func<Component, bool> where = null)
        {
            foreach (var c in s_comps.ToArray())
                if (c._started && c._enabledCalled && !c._destroyed && (where == null || where(c))) Call(c, name);
        }
        // The render messages: scripts on an enabled camera before and after it draws, every script after drawing.
        static void RunRender()
        {
            Func<Component, bool> onCamera = c => c.GetComponent<Camera>() is Camera cam && cam.enabled;
            RunMessage("OnPreRender", onCamera);
            RunMessage("OnRenderObject");
            RunMessage("OnPostRender", onCamera);
        }

        // Destruction.
        internal static void QueueDestroy(Object obj, float delay)
        {
            foreach (var d in s_destroy) if (ReferenceEquals(d.obj, obj) && d.at <= Time.time + delay) return;
            s_destroy.Add((obj, Time.time + delay));
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                var comps = Subtree(go);
                if (go.activeInHierarchy) foreach (var c in comps) if (!c._destroyed) CallDisable(c);
                foreach (var c in comps) if (!c._destroyed && c._awoken) Call(c, "OnDestroy");
                foreach (var c in comps)
                {
                    c._destroyed = true;
                    if (c is Transform t) t._gameObject._destroyed = true;
                }
                go._transform.SetParentRaw(null);
                go._destroyed = true;
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component comp)
            {
                CallDisable(comp);
                if (comp._awoken) Call(comp, "OnDestroy");
                comp._destroyed = true;
                comp._gameObject._components.Remove(comp);
            }
            else obj._destroyed = true;
        }

        // Coroutines.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner._destroyed || !owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            s_coroutines.Add(co);
            Advance(co, s_inEndOfFrame);
            return co;
        }
        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) { if (co != null && co.owner == owner) co.done = true; }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in s_coroutines) if (co.owner == owner) co.done = true;
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner._destroyed) { co.done = true; continue; }
                Advance(co, endOfFrame);
            }
        }
        static bool Ready(Coroutine co, bool eof)
        {
            var w = co.waitFor;
            if (w == null) return true;
            if (w is WaitForEndOfFrame) return eof && !(co.yieldFrame == Time.frameCount && co.yieldedInEof);
            if (eof || co.yieldFrame >= Time.frameCount) return false;
            switch (w)
            {
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                // Any other YieldInstruction simply resumes on the next frame, since this loop has
                // no fixed step to wait for.
                default: return true;
            }
        }
        static void Advance(Coroutine co, bool eof)
        {
            while (!co.done)
            {
                if (!Ready(co, eof)) return;
                co.waitFor = null;
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    co.done = true;
                    foreach (var w in s_coroutines.ToArray()) if (w.waitFor == co && !w.done) Advance(w, eof);
                    return;
                }
                var y = top.Current;
                if (y is IEnumerator e2 && !(y is CustomYieldInstruction)) { co.stack.Push(e2); continue; }
                co.waitFor = y is YieldInstruction || y is CustomYieldInstruction ? y : NextFrame;
                if (y is WaitForSeconds ws) co.resumeAt = Time.time + ws.seconds;
                co.yieldFrame = Time.frameCount;
                co.yieldedInEof = eof;
                return;
            }
        }

        // Invoke.
        internal static void AddInvoke(MonoBehaviour owner, string name, float delay)
        {
            if (FindMethod(owner.GetType(), name) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_invokes.Add(new InvokeEntry { owner = owner, name = name, at = Time.time + delay });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string name) =>
            s_invokes.RemoveAll(i => i.owner == owner && (name == null || i.name == name));
        internal static bool IsInvoking(MonoBehaviour owner, string name) =>
            s_invokes.Exists(i => i.owner == owner && i.name == name);
        static void RunInvokes()
        {
            foreach (var i in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(i)) continue;
                if (i.owner._destroyed) { s_invokes.Remove(i); continue; }
                if (i.at > Time.time) continue;
                s_invokes.Remove(i);
                Call(i.owner, i.name);
            }
        }

        internal static void AddOperation(AsyncOperation op) => s_ops.Add(op);
    }

}
