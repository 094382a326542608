// Stand-in for Unity's object model, components, coroutines and frame loop (UnityEngine): plain behaviour for running the plug-in outside the game; not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Objects enter a shared id-ordered table when created or cloned and leave it when killed. A
    /// GameObject owns its component list and Transform tree, and activation walks that tree,
    /// sending Awake, OnEnable and OnDisable by reflection. Engine.RunFrame advances time and then
    /// runs Start and Update, due Invoke timers, coroutine steps, LateUpdate and timed destroys, in
    /// that order. Reset and UnloadScene kill root objects first so their children and components
    /// go with them.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public class Object
    {
        static int nextId;
        internal static readonly SortedDictionary<int, Object> Live = new();
        internal int id;
        internal bool destroyed, dying;
        string objName = "";
        public Object() => Register();
        public virtual string name { get => objName; set => objName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        internal void Register() { id = ++nextId; destroyed = dying = false; Live[id] = this; if (this is MonoBehaviour mb) Engine.Behaviours[id] = mb; }
        internal void MarkDead() { destroyed = true; Live.Remove(id); Engine.Behaviours.Remove(id); }
        internal virtual void AfterClone() => Register();
        internal virtual void OnKill() { }
        internal static void Kill(Object o) { if (o is null || o.destroyed || o.dying) return; o.dying = true; o.OnKill(); o.MarkDead(); }
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            return (a is null && (b is null || b.destroyed)) || (b is null && a.destroyed);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            // A zero or negative delay destroys at once here, so the object already compares equal
            // to null on the next line. Unity's Destroy always waits until after the current
            // Update loop before it destroys the object.
            if (t <= 0f) DestroyImmediate(obj); else Engine.Delayed.Add((obj, Time.timeAsDouble + t));
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead."); return; }
            Kill(obj);
        }
        /// <summary>
        /// The allowDestroyingAssets flag is ignored and nothing here is treated as an asset. Unity
        /// refuses to destroy assets unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);
        internal static readonly HashSet<Object> Persistent = new();
        public static void DontDestroyOnLoad(Object target) => Persistent.Add(target);
        public static T FindObjectOfType<T>() where T : Object { var all = FindObjectsOfType<T>(); return all.Length > 0 ? all[0] : null; }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var l = new List<T>();
            foreach (var o in Live.Values)
                if (o is T t && (o is GameObject g ? g.activeInHierarchy : o is not Component c || (c.go is not null && c.go.activeInHierarchy))) l.Add(t);
            return l.ToArray();
        }
        public static Object Instantiate(Object original) => Instantiate<Object>(original);
        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, false, default, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, true, true, position, rotation);
        static T Clone<T>(T original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!parent) parent = null;
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src is null)
            {
                var o = (Object)original.MemberwiseClone();
                o.AfterClone();
                o.name = original.name + "(Clone)";
                return (T)o;
            }
            var map = new Dictionary<Object, Object>();
            var root = CloneGo(src, map);
            foreach (var o in map.Values) Remap(o, map);
            root.name = src.name + "(Clone)";
            var t = root.tr;
            if (parent is null) { t.localPosition = src.tr.position; t.localRotation = src.tr.rotation; }
            else
            {
                t._parent = parent; parent.children.Add(t);
                if (worldStays) { t.position = src.tr.position; t.rotation = src.tr.rotation; }
            }
            if (setPose) { t.position = pos; t.rotation = rot; }
            if (root.activeInHierarchy) root.Propagate(true);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }
        static GameObject CloneGo(GameObject s, Dictionary<Object, Object> map)
        {
            var g = (GameObject)s.MemberwiseClone();
            g.AfterClone(); map[s] = g; g.comps = new List<Component>();
            foreach (var c in s.comps)
            {
                var k = (Component)c.MemberwiseClone();
                k.AfterClone(); k.go = g; g.comps.Add(k); map[c] = k;
                if (ReferenceEquals(c, s.tr)) g.tr = (Transform)k;
            }
            g.tr.children = new List<Transform>(); g.tr._parent = null;
            foreach (var ch in s.tr.children) { var cg = CloneGo(ch.go, map); cg.tr._parent = g.tr; g.tr.children.Add(cg.tr); }
            return g;
        }
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new();
        static List<FieldInfo> Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var l)) return l;
            l = new List<FieldInfo>();
            for (var t = type; t is not null && t != typeof(Object) && t != typeof(GameObject) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsValueType && !f.IsLiteral) l.Add(f);
            return fieldCache[type] = l;
        }
        static bool IsObj(Type t) => t is not null && typeof(Object).IsAssignableFrom(t);
        static object Map(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out var r) ? r : v;
        static void Remap(Object target, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(target.GetType()))
            {
                var v = f.GetValue(target);
                var vt = v?.GetType();
                if (v is Object o) { if (map.TryGetValue(o, out var r)) f.SetValue(target, r); }
                else if (v is UnityEventBase e) f.SetValue(target, e.CloneEvent());
                else if (v is Array a && IsObj(vt.GetElementType()))
                {
                    var c = (Array)a.Clone();
                    for (int i = 0; i < c.Length; i++) c.SetValue(Map(c.GetValue(i), map), i);
                    f.SetValue(target, c);
                }
                else if (v is IList list && vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>) && IsObj(vt.GetGenericArguments()[0]))
                {
                    var c = (IList)Activator.CreateInstance(vt);
                    foreach (var x in list) c.Add(Map(x, map));
                    f.SetValue(target, c);
                }
            }
        }
    }
    public sealed class GameObject : Object
    {
        internal List<Component> comps = new();
        internal Transform tr;
        internal bool active = true;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            tr = new Transform { go = this };
            comps.Add(tr);
        }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }
        public Transform transform => tr;
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Tags are never validated here, so any string can be set or compared. Unity reports an
        /// error when the setter or CompareTag gets a tag that is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (tr._parent is null || tr._parent.go.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Propagate(!was);
        }
        internal void Propagate(bool on)
        {
            foreach (var c in comps.ToArray())
            {
                if (c.destroyed || c.dying) continue;
                if (on) c.Activate(); else c.Deactivate();
                if (destroyed || activeInHierarchy != on) return;
            }
            foreach (var ch in tr.children.ToArray()) if (ch.go.active && !ch.go.destroyed) ch.go.Propagate(on);
        }
        internal override void OnKill()
        {
            foreach (var ch in tr.children.ToArray()) Kill(ch.go);
            foreach (var c in comps.ToArray()) Kill(c);
            tr._parent?.children.Remove(tr);
        }
        internal RectTransform MakeRect()
        {
            if (tr is RectTransform r) return r;
            var old = tr;
            r = new RectTransform { go = this, _parent = old._parent, children = old.children, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            foreach (var c in r.children) c._parent = r;
            if (r._parent is not null) r._parent.children[r._parent.children.IndexOf(old)] = r;
            comps[comps.IndexOf(old)] = r; tr = r;
            old.dying = true; old.MarkDead();
            return r;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return tr;
            if (type == typeof(RectTransform)) return MakeRect();
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req is not null && GetComponent(req) is null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this; comps.Add(c);
            if (activeInHierarchy) c.Activate();
            return c;
        }
        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component is not null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in comps) if (c is T t) results.Add(t); }
        public T GetComponentInParent<T>() { for (var t = tr; t is not null; t = t._parent) { var c = t.go.GetComponent<T>(); if (c is not null) return c; } return default; }
        /// <summary>
        /// The includeInactive flag is ignored, and both overloads search inactive parents too.
        /// Unity's form without the flag, or with false, skips components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentInParent<T>();
        /// <summary>
        /// Overloads without the flag default to including inactive children here, for
        /// GetComponentsInChildren below as well. Unity's forms without the flag search only active
        /// GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(true);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, includeInactive, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(true);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, includeInactive, false); return l.ToArray(); }
        public T[] GetComponentsInParent<T>() { var l = new List<T>(); for (var t = tr; t is not null; t = t._parent) foreach (var c in t.go.comps) if (c is T x) l.Add(x); return l.ToArray(); }
        bool Collect<T>(List<T> l, bool inactive, bool first)
        {
            if (!inactive && !activeInHierarchy) return false;
            foreach (var c in comps) if (c is T t) { l.Add(t); if (first) return true; }
            foreach (var ch in tr.children) if (ch.go.Collect(l, inactive, first)) return true;
            return false;
        }
        public static GameObject Find(string name)
        {
            // Only the bare object name is matched. Unity also reads a '/' in the argument as a
            // path through the hierarchy.
            foreach (var o in Live.Values) if (o is GameObject g && g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, enabledMsg;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go is null ? base.name : go.name; set { if (go is null) base.name = value; else go.name = value; } }
        public string tag { get => go?.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go is not null && go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => go.GetComponentsInParent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        internal virtual bool On => true;
        internal override void AfterClone() { base.AfterClone(); awoken = started = enabledMsg = false; }
        internal void Msg(string method) { if (this is MonoBehaviour) Engine.Call(this, method); }
        internal void Activate()
        {
            if (!awoken) { awoken = true; Msg("Awake"); if (destroyed || dying || !go.activeInHierarchy) return; }
            if (On && !enabledMsg) { enabledMsg = true; Msg("OnEnable"); }
        }
        internal void Disable() { if (enabledMsg) { enabledMsg = false; Msg("OnDisable"); } }
        internal void Deactivate() { Disable(); if (this is MonoBehaviour m) m.StopAllCoroutines(); }
        internal override void OnKill()
        {
            Disable();
            if (awoken) Msg("OnDestroy");
            Engine.Forget(this);
            go?.comps.Remove(this);
        }
    }
    public class Behaviour : Component
    {
        bool en = true;
        public bool enabled
        {
            get => en;
            set { if (en == value) return; en = value; if (awoken && go is not null && go.activeInHierarchy) { if (value) Activate(); else Disable(); } }
        }
        internal override bool On => en;
        public bool isActiveAndEnabled => en && go is not null && go.activeInHierarchy;
    }
    public class MonoBehaviour : Behaviour
    {
        internal bool Runnable => !destroyed && awoken && isActiveAndEnabled;
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null) throw new NullReferenceException("routine is null");
            if (go is null || !go.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!"); return null; }
            var c = new Coroutine(this, routine);
            Engine.Coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Engine.Find(GetType(), methodName).Invoke(this, null));
        public void StopCoroutine(Coroutine routine) { if (routine is not null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.Coroutines) if (c.root == routine) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.Coroutines) if (c.owner == this) c.done = true; }
        public void Invoke(string methodName, float time) => AddInvoke(methodName, time, 0f, false);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => AddInvoke(methodName, time, repeatRate, true);
        void AddInvoke(string m, float time, float rate, bool repeat)
        {
            if (Engine.Find(GetType(), m) is null) { Debug.LogError($"Trying to Invoke method: {GetType().Name}.{m} couldn't be called."); return; }
            Engine.Invokes.Add(new Engine.Inv { mb = this, name = m, due = Time.timeAsDouble + time, rate = rate, repeat = repeat });
        }
        public void CancelInvoke() => Engine.Invokes.RemoveAll(i => i.mb == this);
        public void CancelInvoke(string methodName) => Engine.Invokes.RemoveAll(i => i.mb == this && i.name == methodName);
        public bool IsInvoking() => Engine.Invokes.Exists(i => i.mb == this);
        public bool IsInvoking(string methodName) => Engine.Invokes.Exists(i => i.mb == this && i.name == methodName);
        public static void print(object message) => Debug.Log(message);
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) => this.seconds = seconds; }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> p; public WaitUntil(Func<bool> predicate) => p = predicate; public override bool keepWaiting => !p(); }
    public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> p; public WaitWhile(Func<bool> predicate) => p = predicate; public override bool keepWaiting => p(); }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float wait; double until = -1;
        public WaitForSecondsRealtime(float time) => wait = time;
        public override bool keepWaiting { get { if (until < 0) until = Time.realtimeSinceStartupAsDouble + wait; return Time.realtimeSinceStartupAsDouble < until - Engine.Eps; } }
        public override void Reset() => until = -1;
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new();
        object wait; bool waiting; int waitFrame; double waitUntil;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; this.root = root; stack.Push(root); }
        /// <summary>
        /// WaitForEndOfFrame and WaitForFixedUpdate fall to the default case. They resume on the
        /// next frame's coroutine pass, which runs before LateUpdate, because frameCount must pass
        /// waitFrame. Unity resumes them at the end of the same frame or after the next physics
        /// step.
        /// </summary>
        bool Ready => Time.frameCount > waitFrame && wait switch
        {
            WaitForSeconds _ => Time.timeAsDouble >= waitUntil - Engine.Eps,
            Coroutine c => c.done,
            _ => true
        };
        internal void Step()
        {
            if (done || (waiting && !Ready)) return;
            waiting = false; wait = null;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Engine.Report(owner, top.GetType().Name, e); done = true; return; }
                if (done) return;
                if (!more) { stack.Pop(); if (stack.Count == 0) done = true; continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waiting = true; wait = y; waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) waitUntil = Time.timeAsDouble + w.seconds;
                return;
            }
        }
    }
    public static class Engine
    {
        internal const double Eps = 1e-5;
        internal static readonly SortedDictionary<int, MonoBehaviour> Behaviours = new();
        internal static readonly List<Coroutine> Coroutines = new();
        internal static readonly List<Inv> Invokes = new();
        internal static readonly List<(Object obj, double due)> Delayed = new();
        internal sealed class Inv { public MonoBehaviour mb; public string name; public double due; public float rate; public bool repeat; }
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();
        internal static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t is not null && m is null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }
        internal static void Call(object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m is null) return;
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Report(target, name, e); }
        }
        internal static void Report(object target, string method, Exception e) =>
            System.Console.Error.WriteLine($"[Unity] Exception in {target.GetType().FullName}.{method}: {e}");
        internal static void Forget(Component c)
        {
            foreach (var co in Coroutines) if (ReferenceEquals(co.owner, c)) co.done = true;
            Invokes.RemoveAll(i => ReferenceEquals(i.mb, c));
        }
        public static void RunFrame(float deltaTime = 0.02f)
        {
            Time.Advance(deltaTime);
            var mbs = new List<MonoBehaviour>(Behaviours.Values);
            foreach (var b in mbs)
            {
                if (!b.Runnable) continue;
                if (!b.started) { b.started = true; Call(b, "Start"); }
                if (b.Runnable) Call(b, "Update");
            }
            foreach (var i in Invokes.ToArray())
            {
                if (!Invokes.Contains(i)) continue;
                if (i.mb.destroyed) { Invokes.Remove(i); continue; }
                if (i.mb.go is null || !i.mb.go.activeInHierarchy || Time.timeAsDouble < i.due - Eps) continue;
                if (i.repeat) i.due += Math.Max(i.rate, 0f); else Invokes.Remove(i);
                Call(i.mb, i.name);
            }
            foreach (var c in Coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) c.done = true; else c.Step();
            }
            Coroutines.RemoveAll(c => c.done);
            foreach (var b in mbs) if (b.started && b.Runnable) Call(b, "LateUpdate");
            foreach (var d in Delayed.ToArray())
                if (Time.timeAsDouble >= d.due - Eps) { Delayed.Remove(d); Object.DestroyImmediate(d.obj); }
        }
        public static void RunFrames(int count, float deltaTime = 0.02f) { for (int i = 0; i < count; i++) RunFrame(deltaTime); }
        public static void RunSeconds(float seconds, float deltaTime = 0.02f) => RunFrames((int)Math.Ceiling(seconds / deltaTime - 1e-4), deltaTime);
        public static void UnloadScene()
        {
            foreach (var o in new List<Object>(Object.Live.Values))
                if (o is GameObject g && g.tr._parent is null && !Object.Persistent.Contains(g)) Object.Kill(o);
        }
        public static void Reset()
        {
            Object.Persistent.Clear();
            foreach (var o in new List<Object>(Object.Live.Values)) if (o is GameObject g && g.tr._parent is null) Object.Kill(o);
            foreach (var o in new List<Object>(Object.Live.Values)) Object.Kill(o);
            Object.Live.Clear(); Behaviours.Clear(); Coroutines.Clear(); Invokes.Clear(); Delayed.Clear();
            Time.Clear();
            Random.InitState(0);
        }
    }
}
