// The stand-in's own frame loop (not a Unity API): UnityEngine.Engine runs frames on a simulated clock (tests) or in
// real time (the host), calling the components' messages by reflection in Unity's order. It also holds the live
// objects, the coroutines, the Invoke timers and the pending Destroy calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();   // live objects, creation order
        internal static readonly List<GameObject> roots = new List<GameObject>();         // live root objects, sibling order
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, float due)> pendingDestroy = new List<(Object, float)>();
        /// <summary>For the other stand-ins: raised by Reset so they clear their own statics.</summary>
        internal static event Action Resetting;
        static bool s_QuitDone;
        static double s_FixedAccumulator;

        internal sealed class Invocation { public MonoBehaviour owner; public string method; public double due; public float rate; }

        /// <summary>Raised at the start of each frame, before input is read (the host feeds keys here).</summary>
        public static event Action FrameStarted;

        /// <summary>One frame on the simulated clock.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(Math.Max(0, deltaTime));
            try { FrameStarted?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            Input.NewFrame();
            RunStarts();
            s_FixedAccumulator += Time.deltaTime;
            for (int n = 0; s_FixedAccumulator >= Time.fixedDeltaTime && n < 10; n++)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.s_InFixed = true;
                RunMessage("FixedUpdate");
                Time.s_InFixed = false;
            }
            RunMessage("Update");
            RunCoroutines(false);
            RunInvokes();
            RunMessage("LateUpdate");
            RunCoroutines(true);
            ProcessDestroys();
            SceneManager.ProcessLoads();
            ProcessDestroys();
            if (Application.s_QuitRequested && !s_QuitDone) { s_QuitDone = true; QuitSequence(); }
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count && !s_QuitDone; i++) Step(deltaTime);
        }

        /// <summary>Runs frames until the condition holds (true) or maxSeconds of simulated time have passed (false).</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds, float deltaTime = 1f / 60f)
        {
            for (double waited = 0; ; waited += deltaTime)
            {
                if (condition()) return true;
                if (waited >= maxSeconds - 1e-6 || s_QuitDone) return false;
                Step(deltaTime);
            }
        }

        /// <summary>Frames in real time (Application.targetFrameRate, else 60 per second) until Application.Quit was
        /// called (its exit code is returned) or stop() is true (0 unless Quit was called).</summary>
        public static int RunRealTime(Func<bool> stop = null)
        {
            var clock = Stopwatch.StartNew();
            Time.s_WallOffset = Time.realtimeSinceStartupAsDouble;
            Time.s_Wall = clock;
            double last = 0, frame = 1.0 / 60;
            while (!s_QuitDone && (stop == null || !stop()))
            {
                double now = clock.Elapsed.TotalSeconds;
                Step((float)Math.Min(last == 0 ? frame : now - last, Time.maximumDeltaTime));
                last = now;
                frame = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                double wait = last + frame - clock.Elapsed.TotalSeconds;
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            Time.SetRealtime(Time.realtimeSinceStartupAsDouble);
            Time.s_Wall = null;
            return Application.s_ExitCode;
        }

        /// <summary>For tests: destroys every object, clears DontDestroyOnLoad, and sets the engine's statics (time,
        /// input, screen, registered scenes and resources, player prefs cache, quit flag, the game's
        /// Application/SceneManager event handlers) back to their start. Kept: Application's paths and version, and
        /// FrameStarted handlers (the host's and other stand-ins').</summary>
        public static void Reset()
        {
            foreach (var r in roots.ToArray()) DestroyNow(r);
            foreach (var g in gameObjects.ToArray()) DestroyNow(g);
            gameObjects.Clear(); roots.Clear(); behaviours.Clear(); pendingStart.Clear();
            coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            s_QuitDone = false;
            s_FixedAccumulator = 0;
            Time.Reset(); Input.Reset(); Application.Reset(); Screen.Reset(); Cursor.Reset();
            Resources.Reset(); SceneManager.Reset(); PlayerPrefs.Reset(); RenderTexture.active = null;
            try { Resetting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>For the host and the asset bundle stand-in: fills the reference fields a loaded scene object or prefab
        /// leaves unset, as a scene load does (call it before the object is activated).</summary>
        public static void FillUnsetReferences(GameObject root) => Serial.FillReferences(root);

        // ---- objects ----

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
            foreach (var c in go.components) if (c is Behaviour b) behaviours.Add(b);
        }

        /// <summary>Turns a live root object into a prefab-like asset: out of the scene, no lifecycle (Resources.Register).</summary>
        internal static void MakeAsset(GameObject go)
        {
            if (go.m_IsAsset) return;
            if (go.transform.parent != null) go.transform.SetParent(null, true);
            bool wasActive = go.activeInHierarchy;
            var list = new List<GameObject>();
            Collect(go, list, false);
            foreach (var g in list) g.m_IsAsset = true;
            if (wasActive) ActivationChanged(go, false);
            roots.Remove(go);
            gameObjects.RemoveAll(g => g.m_IsAsset);
            behaviours.RemoveAll(b => b.gameObject.m_IsAsset);
            pendingStart.RemoveAll(b => b.gameObject.m_IsAsset);
        }

        /// <summary>go and its descendants, depth first; with skipInactive, subtrees under inactive children are left out.</summary>
        internal static void Collect(GameObject go, List<GameObject> list, bool skipInactive)
        {
            list.Add(go);
            foreach (var t in go.transform.children)
                if (!skipInactive || t.gameObject.m_ActiveSelf) Collect(t.gameObject, list, skipInactive);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            var list = new List<GameObject>();
            Collect(go, list, true);
            foreach (var g in list)
                foreach (var c in g.components.ToArray())
                {
                    if (!(c is Behaviour b) || b.m_Destroyed) continue;
                    if (active) { if (g.activeInHierarchy) AwakeAndEnable(b); }
                    else if (b.m_OnEnabled) Disable(b);
                }
            if (!active)
                foreach (var co in coroutines.ToArray())
                    if (co.owner.gameObject != null && !co.owner.gameObject.activeInHierarchy) co.Stop();
        }

        internal static void AwakeAndEnable(Behaviour b)
        {
            if (!b.m_Awoken) { b.m_Awoken = true; Call(b, "Awake"); }
            if (b.m_Destroyed || !b.enabled || b.m_OnEnabled || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            b.m_OnEnabled = true;
            Call(b, "OnEnable");
            if (!b.m_Started && !b.m_StartQueued) { b.m_StartQueued = true; pendingStart.Add(b); }
        }

        static void Disable(Behaviour b) { b.m_OnEnabled = false; Call(b, "OnDisable"); }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_Destroyed || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) AwakeAndEnable(b);
            else if (b.m_OnEnabled) Disable(b);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_Destroyed || o.m_Destroying) return;
            o.m_Destroying = true;   // an OnDisable/OnDestroy that destroys it again does nothing
            switch (o)
            {
                case GameObject g:
                    var list = new List<GameObject>();
                    Collect(g, list, false);
                    var all = list.SelectMany(x => x.components.OfType<Behaviour>()).ToArray();
                    foreach (var b in all) if (b.m_OnEnabled && !b.m_Destroyed) Disable(b);
                    foreach (var b in all) if (b.m_Awoken && !b.m_Destroyed) Call(b, "OnDestroy");
                    var t = g.transform;
                    if (t.parent != null) t.parent.children.Remove(t); else roots.Remove(g);
                    foreach (var x in list)
                    {
                        x.m_Destroyed = true;
                        foreach (var c in x.components) c.m_Destroyed = true;
                    }
                    Forget();
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is Behaviour cb)
                    {
                        if (cb.m_OnEnabled) Disable(cb);
                        if (cb.m_Awoken && !cb.m_Destroyed) Call(cb, "OnDestroy");
                    }
                    c.gameObject?.components.Remove(c);
                    c.m_Destroyed = true;
                    Forget();
                    break;
                default:
                    if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); }
                    o.m_Destroyed = true;
                    break;
            }
        }

        /// <summary>Drops what belongs to destroyed objects from the loop's lists.</summary>
        static void Forget()
        {
            gameObjects.RemoveAll(g => g.m_Destroyed);
            behaviours.RemoveAll(b => b.m_Destroyed);
            pendingStart.RemoveAll(b => b.m_Destroyed);
            foreach (var co in coroutines) if (co.owner.m_Destroyed) co.Stop();
            invokes.RemoveAll(i => i.owner.m_Destroyed);
        }

        static void ProcessDestroys()
        {
            for (int pass = 0; pass < 10 && pendingDestroy.Count > 0; pass++)
            {
                float now = Time.time;
                var due = pendingDestroy.Where(p => p.due <= now).Select(p => p.obj).ToArray();
                if (due.Length == 0) return;
                pendingDestroy.RemoveAll(p => p.due <= now);
                foreach (var o in due) DestroyNow(o);
            }
        }

        static void QuitSequence()
        {
            foreach (var b in behaviours.ToArray())
                if (!b.m_Destroyed && b.gameObject.activeInHierarchy) Call(b, "OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (var r in roots.ToArray()) DestroyNow(r);
            PlayerPrefs.Save();
        }

        // ---- messages by reflection ----

        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The most derived instance method of that name and parameter count, of any visibility.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(Object); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters && !x.IsGenericMethodDefinition);
            return s_Methods[key] = m;
        }

        internal static object Call(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            return m == null ? null : Invoke(m, target, null);
        }

        static object Invoke(MethodInfo m, Object target, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e, target); return null; }
        }

        /// <summary>SendMessage to one object's behaviours: a method with one parameter takes the value, else one with none.</summary>
        internal static bool Deliver(GameObject g, string name, object value)
        {
            bool any = false;
            foreach (var c in g.components.ToArray())
            {
                if (!(c is Behaviour) || c.m_Destroyed) continue;
                var m1 = FindMethod(c.GetType(), name, 1);
                var p = m1?.GetParameters()[0].ParameterType;
                if (m1 != null && (value == null ? !(FindMethod(c.GetType(), name, 0) != null) : p.IsInstanceOfType(value)))
                    Invoke(m1, c, new[] { value ?? (p.IsValueType ? Activator.CreateInstance(p) : null) });
                else if (FindMethod(c.GetType(), name, 0) is MethodInfo m0) Invoke(m0, c, null);
                else continue;
                any = true;
            }
            return any;
        }

        static void RunStarts()
        {
            var list = pendingStart.ToArray();
            pendingStart.Clear();
            foreach (var b in list)
            {
                b.m_StartQueued = false;
                if (b.m_Destroyed || b.m_Started || !b.m_OnEnabled) continue;
                b.m_Started = true;
                if (Call(b, "Start") is IEnumerator e && b is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
        }

        static void RunMessage(string name)
        {
            foreach (var b in behaviours.ToArray())
                if (b.m_OnEnabled && b.m_Started && !b.m_Destroyed && FindMethod(b.GetType(), name, 0) is MethodInfo m)
                    Invoke(m, b, null);
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.owner.m_Destroyed || Time.timeAsDouble < i.due - Time.Tolerance) continue;
                if (i.rate > 0) i.due += i.rate; else invokes.Remove(i);
                if (FindMethod(i.owner.GetType(), i.method, 0) is MethodInfo m) Invoke(m, i.owner, null);
                else Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.method} couldn't be called.");
            }
        }

        // ---- coroutines ----

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
                if (Ready(co, endOfFrame)) Advance(co);
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.done || co.owner.m_Destroyed) return false;
            if (co.endOfFrame || endOfFrame) return co.endOfFrame && endOfFrame;
            if (co.waitFor is Coroutine c) return c.done;
            if (co.waitFor is AsyncOperation op) return op.isDone;
            return Time.frameCount > co.waitFrame && Time.timeAsDouble >= co.waitUntil - Time.Tolerance;
        }

        /// <summary>Runs a coroutine to its next yield; nested enumerators (and custom yield instructions) run inside it.</summary>
        internal static void Advance(Coroutine co)
        {
            co.waitFor = null; co.endOfFrame = false; co.waitUntil = 0;
            while (!co.done)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.owner); Finish(co); return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator inner) { co.stack.Push(inner); continue; }
                co.waitFrame = Time.frameCount;
                // Any other yield value, WaitForFixedUpdate included, only waits until the next
                // frame's pass after Update here, while Unity resumes a WaitForFixedUpdate after
                // the next FixedUpdate.
                switch (y)
                {
                    case WaitForSeconds w: co.waitUntil = Time.timeAsDouble + w.seconds; break;
                    case WaitForEndOfFrame _: co.endOfFrame = true; break;
                    case Coroutine c when !c.done: co.waitFor = c; c.waiters.Add(co); break;
                    case AsyncOperation op: co.waitFor = op; break;
                }
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.Stop();
            foreach (var w in co.waiters.ToArray())
                if (!w.done && w.waitFor == co && !w.owner.m_Destroyed) Advance(w);
            co.waiters.Clear();
        }
    }
}
