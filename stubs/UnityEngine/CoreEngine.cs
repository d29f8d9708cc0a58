// Stand-in for the Unity engine: the player loop (Awake/OnEnable/Start/Update/LateUpdate, coroutines, Invoke,
// Destroy at the end of the frame), Instantiate's cloning, and Host, the class that drives it (tests and the example).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static event Action<float> FixedStep;
        internal static event Action<float, float> Frame;
        internal static event Action Resetting;
        internal static List<GameObject> Objects = new List<GameObject>();
        internal static List<Touch> pendingTouches = new List<Touch>();

        public static string DataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-data");
        public static SystemLanguage SystemLanguage = SystemLanguage.English;
        public static bool Online = true;
        public static int FrameCount { get; private set; }

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
        /// <summary>Names the scene the driver has built (the first scene, before any load).</summary>
        public static void SetScene(string name) { SceneManagement.SceneManager.SetActive(name); }

        /// <summary>Hands in a touch, seen by the scripts through Input during the next frame.</summary>
        public static void Touch(Vector2 position, TouchPhase phase, int fingerId = 0)
        {
            pendingTouches.Add(new Touch { position = position, phase = phase, fingerId = fingerId });
        }

        /// <summary>Runs one frame.</summary>
        public static void Step(float dt = 1f / 60f)
        {
            FrameCount++;
            Time.unscaledDeltaTime = dt;
            // Time.deltaTime here is the whole step scaled by timeScale with no upper bound; Unity
            // caps it at Time.maximumDeltaTime, so a long step such as Step(1f) gives a 1-second
            // delta here where Unity would report a capped value.
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += dt;
            Input.touchList = pendingTouches.ToArray();
            pendingTouches.Clear();
            foreach (MonoBehaviour mb in Live(m => !m.started && m.awoken && !m.go.doomed)) if (!mb.started) { mb.started = true; Engine.Call(mb, "Start"); }
            // FixedStep handlers run exactly once per frame, and they get the scaled frame delta.
            // Unity's fixed update runs on Time.fixedDeltaTime steps instead, which can mean zero
            // or several times in one frame.
            FixedStep?.Invoke(Time.deltaTime);
            foreach (MonoBehaviour mb in Live(m => m.started && Engine.Has(m, "Update"))) Engine.Call(mb, "Update");
            Engine.RunCoroutines(false);
            Engine.RunInvokes();
            foreach (MonoBehaviour mb in Live(m => m.started && Engine.Has(m, "LateUpdate"))) Engine.Call(mb, "LateUpdate");
            Frame?.Invoke(Time.deltaTime, dt);
            Engine.RunCoroutines(true);
            Engine.EndOfFrame();
            SceneManagement.SceneManager.Process();
        }

        /// <summary>Runs frames for the given span of unscaled time.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < seconds - 1e-5f; t += dt) Step(dt);
        }

        /// <summary>Runs frames until the condition holds or the time is spent; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float dt = 1f / 60f)
        {
            for (float t = 0; t < maxSeconds && !condition(); t += dt) Step(dt);
            return condition();
        }

        static List<MonoBehaviour> Live(Func<MonoBehaviour, bool> wanted)
        {
            Engine.Components.RemoveAll(c => c.destroyed);
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (Component c in Engine.Components)
                if (c is MonoBehaviour mb && mb.enabled && wanted(mb) && mb.go.activeInHierarchy) list.Add(mb);
            return list;
        }

        /// <summary>Destroys every object and clears the engine's state (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject g in Objects.ToArray()) if (!g.destroyed && g.transform.parentT == null) Engine.DestroyNow(g); // OnDisable/OnDestroy, as Destroy
            foreach (GameObject g in Objects.ToArray()) { g.destroyed = true; foreach (Component c in g.components) c.destroyed = true; }
            Objects.Clear();
            Engine.Clear();
            pendingTouches.Clear();
            Input.touchList = new Touch[0];
            Time.time = Time.unscaledTime = 0; Time.timeScale = 1;
            PlayerPrefs.Unload();
            SceneManagement.SceneManager.Clear();
            Resetting?.Invoke();
        }
    }

    internal static class Engine
    {
        internal class Invocation { public string method; public float at, rate; }
        static List<Coroutine> running = new List<Coroutine>();
        static List<(Object obj, float at)> toDestroy = new List<(Object, float)>();

        internal static readonly HashSet<MonoBehaviour> invokers = new HashSet<MonoBehaviour>();
        /// <summary>Every script, collider and rigidbody made, in order (destroyed ones are dropped as they are met).</summary>
        internal static readonly List<Component> Components = new List<Component>();
        internal static void Clear() { running.Clear(); toDestroy.Clear(); invokers.Clear(); Components.Clear(); }
        internal static void Register(Component c) { if (c is MonoBehaviour || c is Collider || c is Rigidbody) Components.Add(c); }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool Has(MonoBehaviour mb, string name)
        {
            if (mb.hooks == null) mb.hooks = new[] { "Update", "LateUpdate" }.Where(n => FindMethod(mb.GetType(), n) != null).ToArray();
            return Array.IndexOf(mb.hooks, name) >= 0;
        }

        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (!methods.TryGetValue((t, name), out MethodInfo found)) methods[(t, name)] = found = Lookup(t, name);
            return found;
        }
        static MethodInfo Lookup(Type t, string name)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) return m;
            }
            return null;
        }

        internal static void Call(MonoBehaviour mb, string message)
        {
            if (mb.destroyed) return;
            MethodInfo m = FindMethod(mb.GetType(), message);
            if (m == null || m.GetParameters().Length != 0) return;
            try
            {
                object r = m.Invoke(mb, null);
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && mb.go.activeInHierarchy) Call(mb, "OnEnable");
        }
        internal static void Enable(MonoBehaviour mb)
        {
            if (!mb.awoken) Awaken(mb); else Call(mb, "OnEnable");
        }

        internal static void ActiveChanged(Transform root, bool nowActive)
        {
            foreach (Transform t in root.All().ToList())
            {
                if (t != root && !t.go.activeSelfValue) continue;
                if (t != root && !IsUnderActive(t, root)) continue;
                foreach (Component c in t.go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb)) continue;
                    if (nowActive) Awaken(mb);
                    else { if (mb.enabled && mb.awoken) Call(mb, "OnDisable"); foreach (Coroutine co in mb.coroutines.ToArray()) co.Stop(); }
                }
            }
        }
        static bool IsUnderActive(Transform t, Transform root)
        {
            for (Transform p = t; p != root; p = p.parentT) if (!p.go.activeSelfValue) return false;
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            Coroutine co = new Coroutine(mb, routine);
            if (!mb.go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!"); co.done = true; return co; }
            mb.coroutines.Add(co);
            running.Add(co);
            co.MoveNext();
            return co;
        }

        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done) { running.Remove(co); continue; }
                if (co.Ready(endOfFrame)) co.MoveNext();
            }
            running.RemoveAll(c => c.done);
        }

        internal static void RunInvokes()
        {
            invokers.RemoveWhere(mb => mb.destroyed || mb.invokes.Count == 0);
            foreach (MonoBehaviour mb in invokers.ToArray())
                foreach (Invocation inv in mb.invokes.ToArray())
                {
                    if (inv.at > Time.time || !mb.go.activeInHierarchy && inv.rate >= 0) continue;
                    if (inv.rate < 0) mb.invokes.Remove(inv); else inv.at += inv.rate;
                    MethodInfo m = FindMethod(mb.GetType(), inv.method);
                    if (m != null && !mb.destroyed) m.Invoke(mb, null);
                }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (t <= 0 && obj is GameObject g) g.doomed = true;
            toDestroy.Add((obj, Time.time + t));
        }

        internal static void EndOfFrame()
        {
            foreach (var d in toDestroy.ToArray())
                if (d.at <= Time.time) { toDestroy.Remove(d); DestroyNow(d.obj); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                if (g.activeInHierarchy) ActiveChanged(g.transform, false);
                foreach (Transform t in g.transform.All().Reverse().ToList())
                {
                    foreach (Component c in t.go.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                        Kill(c);
                    }
                    t.go.destroyed = true;
                    Host.Objects.Remove(t.go);
                }
                if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
            }
            else if (obj is Component c)
            {
                // Asking to destroy a Transform does nothing here and logs nothing. Unity also
                // keeps the Transform, but it logs an error saying the Transform can't be
                // destroyed.
                if (c is Transform) return;
                if (c is MonoBehaviour mb && mb.go.activeInHierarchy && mb.enabled && mb.awoken) Call(mb, "OnDisable");
                if (c is MonoBehaviour mb2 && mb2.awoken) Call(mb2, "OnDestroy");
                Kill(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }
        static void Kill(Component c)
        {
            if (c is MonoBehaviour mb) { foreach (Coroutine co in mb.coroutines.ToArray()) co.Stop(); mb.invokes.Clear(); }
            c.destroyed = true;
        }

        internal static void Quit()
        {
            foreach (GameObject g in Host.Objects.ToArray())
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray()) Call(mb, "OnApplicationQuit");
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool world, Vector3 pos, Quaternion rot)
        {
            GameObject src = original as GameObject ?? ((Component)original).go;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(src.transform, map).go;
            copy.name = src.name + "(Clone)";
            Transform ct = copy.transform;
            if (parent != null) { ct.parentT = parent; parent.children.Add(ct); }
            foreach (var pair in map) if (pair.Key is Component oc) CopyFields(oc, (Component)pair.Value, map);
            if (world) { ct.position = pos; ct.rotation = rot; }
            copy.activeSelfValue = false;
            copy.activeSelfValue = src.activeSelfValue;
            if (copy.activeInHierarchy) ActiveChanged(ct, true);
            return original is GameObject ? copy : map[original];
        }

        static Transform CloneTree(Transform t, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(true) { name = t.go.name, tag = t.go.tag, layer = t.go.layer };
            g.activeSelfValue = t.go.activeSelfValue;
            map[t.go] = g;
            foreach (Component c in t.go.components)
            {
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                Register(n);
                g.components.Add(n);
                map[c] = n;
            }
            Host.Objects.Add(g);
            Transform nt = g.transform;
            nt.localPosition = t.localPosition; nt.localRotation = t.localRotation; nt.localScale = t.localScale;
            foreach (Transform child in t.children)
            {
                Transform cc = CloneTree(child, map);
                cc.parentT = nt; nt.children.Add(cc);
            }
            return nt;
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Engine).Assembly))
                        yield return f;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                object v = f.GetValue(from);
                // A script's plain class that is not [Serializable] is not serialized: the clone keeps its own instance.
                if (v != null && f.DeclaringType.Assembly != typeof(Engine).Assembly && v.GetType().IsClass && !(v is Object) && !(v is string) && !(v is IList) && !v.GetType().IsDefined(typeof(SerializableAttribute))) continue;
                f.SetValue(to, CopyValue(v, map));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = v.GetType();
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) n.Add(CopyValue(e, map));
                return n;
            }
            if (t.IsDefined(typeof(SerializableAttribute)) && !t.IsValueType && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object n = Activator.CreateInstance(t);
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator Root;
        internal string MethodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        float waitUntil;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner; Root = routine; stack.Push(routine);
            string n = routine.GetType().Name;
            MethodName = n.StartsWith("<") ? n.Substring(1, n.IndexOf('>') - 1) : n;
        }

        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        internal bool Ready(bool endOfFrame)
        {
            if (waiting is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (waiting)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= waitUntil;
                case WaitForSecondsRealtime _: return Time.unscaledTime >= waitUntil;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                default: return true;
            }
        }

        internal void MoveNext()
        {
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waiting = y;
                if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                if (y is WaitForSecondsRealtime r) waitUntil = Time.unscaledTime + r.seconds;
                return;
            }
            if (!done) Stop();
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal float seconds; float until = -1;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting { get { if (until < 0) until = Time.unscaledTime + seconds; return Time.unscaledTime < until; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool ready;
        public bool allowSceneActivation = true;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }
}
