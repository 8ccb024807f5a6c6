// Stand-in for Unity's player loop (not Unity): the host drives it frame by frame. It keeps the
// scene objects, runs Awake/OnEnable/Start/Update/OnDisable/OnDestroy, coroutines, Invoke,
// physics steps, end-of-frame destruction, scene loads and async continuations on the frame loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Real seconds per frame; also the physics step.</summary>
        public const float FrameStep = 0.02f;

        internal static int creatingAssets;
        static int loadingDepth;
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly CoroutineScheduler Coroutines = new CoroutineScheduler();
        static FrameSynchronizationContext syncContext = new FrameSynchronizationContext();
        static readonly Stopwatch clock = new Stopwatch();
        static double pacedUntil;
        static float fixedAccumulator;

        /// <summary>Set by Application.Quit; the host's loop ends.</summary>
        public static bool QuitRequested { get; set; }
        /// <summary>When false, frames run as fast as they can (game time still advances by FrameStep).</summary>
        public static bool PaceToRealTime = true;
        /// <summary>Called once per frame after the physics step and before scripts run (the host feeds input here).</summary>
        public static event Action BeforeScripts;

        sealed class Invocation { public MonoBehaviour target; public string method; public float at; }

        /// <summary>Host: forget every object and all static engine state (a fresh player start).</summary>
        public static void Reset()
        {
            foreach (var go in roots.ToList()) DestroyNow(go);
            roots.Clear(); behaviours.Clear(); pendingDestroy.Clear(); invokes.Clear();
            Coroutines.Clear();
            Object.liveObjects.Clear();
            Time.Reset();
            Input.Reset();
            SceneManager.ResetState();
            Physics2D.Reset();
            QuitRequested = false;
            loadingDepth = 0;
            fixedAccumulator = 0;
            pacedUntil = 0;
            clock.Restart();
            // A new context per session: continuations of a finished session's awaits never run in this one.
            syncContext = new FrameSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(syncContext);
        }

        internal static void RegisterRoot(GameObject go) { if (!go.IsAsset && !roots.Contains(go)) roots.Add(go); }
        internal static void UnregisterRoot(GameObject go) => roots.Remove(go);

        /// <summary>Every root GameObject of the loaded scenes, in creation order.</summary>
        public static IEnumerable<GameObject> SceneRoots() => roots.Where(r => !r.destroyed).ToList();
        internal static IEnumerable<GameObject> AllSceneGameObjects()
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { if (t.gameObject.destroyed) return; list.Add(t.gameObject); foreach (var c in t.children) Walk(c); }
            foreach (var r in roots.ToList()) Walk(r.transform);
            return list;
        }

        // ---- components and lifecycle ----

        internal static Component CreateComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return go.transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = go;
            SerializedFields.FillDefaults(c);
            go.components.Add(c);
            if (c is Behaviour b) behaviours.Add(b);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1 })
                    if (t != null && go.GetComponent(t) == null) OnComponentAdded(CreateComponent(go, t));
            return c;
        }

        internal static void OnComponentAdded(Component c)
        {
            if (loadingDepth > 0 || c.owner.IsAsset) return;
            if (c is Behaviour b && c.owner.activeInHierarchy) Activate(b);
        }

        static void Activate(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken) { b.awoken = true; Messages.Call(b, "Awake", Array.Empty<object>(), false); }
            if (b.m_Enabled && !b.enabledCalled && !b.destroyed && b.owner.activeInHierarchy)
            {
                b.enabledCalled = true;
                Messages.Call(b, "OnEnable", Array.Empty<object>(), false);
            }
        }

        static void Deactivate(Behaviour b)
        {
            if (!b.enabledCalled) return;
            b.enabledCalled = false;
            Messages.Call(b, "OnDisable", Array.Empty<object>(), false);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (loadingDepth > 0 || b.owner.IsAsset || !b.owner.activeInHierarchy) return;
            if (b.m_Enabled) Activate(b); else Deactivate(b);
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            if (loadingDepth > 0 || go.IsAsset) return;
            var objs = new List<GameObject>();
            void Walk(Transform t) { if (t.gameObject.activeFlag) { objs.Add(t.gameObject); foreach (var c in t.children.ToList()) Walk(c); } }
            Walk(go.transform);
            foreach (var o in objs)
                foreach (var b in o.components.OfType<Behaviour>().ToList())
                {
                    if (active) Activate(b);
                    else { Deactivate(b); if (b is MonoBehaviour mb) Coroutines.StopAll(mb); }
                }
        }

        /// <summary>Host: scene objects created inside Load() wake together when it returns, as a loaded scene does.</summary>
        internal static void BeginLoading() => loadingDepth++;
        internal static void EndLoading()
        {
            if (--loadingDepth > 0) return;
            foreach (var go in AllSceneGameObjects())
                if (go.activeInHierarchy)
                    foreach (var b in go.components.OfType<Behaviour>().ToList()) Activate(b);
        }

        internal static void EndLoadingQuiet() => loadingDepth--;

        /// <summary>Wakes a new hierarchy (Instantiate): Awake and OnEnable before Instantiate returns.</summary>
        internal static void Wake(GameObject root)
        {
            if (loadingDepth > 0 || root.IsAsset || !root.activeInHierarchy) return;
            foreach (var b in root.GetComponentsInChildren<Behaviour>()) Activate(b);
        }

        /// <summary>Host: runs OnValidate on every component of a scene object, as the editor does when it loads the scene.</summary>
        internal static void ValidateAll()
        {
            foreach (var go in AllSceneGameObjects())
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                    Messages.Call(mb, "OnValidate", Array.Empty<object>(), false);
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            // This stub ignores Destroy on a ScriptableObject, Sprite or AudioClip. Unity's
            // Destroy does remove such objects when they were created at runtime.
            if (obj is ScriptableObject || obj is Sprite || obj is AudioClip) return;
            pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                bool wasActive = go.activeInHierarchy;
                foreach (var c in go.components.ToList())
                {
                    if (c is Behaviour b)
                    {
                        if (wasActive) Deactivate(b);
                        if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
                        if (b.awoken) Messages.Call(b, "OnDestroy", Array.Empty<object>(), false);
                    }
                    c.destroyed = true;
                    Object.liveObjects.Remove(c.GetInstanceID());
                }
                go.transform.parentRef?.children.Remove(go.transform);
                go.transform.parentRef = null;
                roots.Remove(go);
                go.destroyed = true;
                Object.liveObjects.Remove(go.GetInstanceID());
            }
            else if (obj is Component comp)
            {
                // Here destroying a Transform destroys its whole GameObject. Unity refuses to
                // destroy a Transform component and logs an error instead.
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                if (comp is Behaviour b)
                {
                    if (comp.owner.activeInHierarchy) Deactivate(b);
                    if (b is MonoBehaviour mb) Coroutines.StopAll(mb);
                    if (b.awoken) Messages.Call(b, "OnDestroy", Array.Empty<object>(), false);
                }
                comp.owner.components.Remove(comp);
                comp.destroyed = true;
                Object.liveObjects.Remove(comp.GetInstanceID());
            }
            else
            {
                obj.destroyed = true;
                Object.liveObjects.Remove(obj.GetInstanceID());
            }
        }

        // ---- Invoke ----

        internal static void ScheduleInvoke(MonoBehaviour mb, string method, float delay)
            => invokes.Add(new Invocation { target = mb, method = method, at = Time.time + delay });
        internal static void CancelInvoke(MonoBehaviour mb, string method)
            => invokes.RemoveAll(i => i.target == (object)mb && i.method == method);

        // ---- the frame ----

        /// <summary>Host: runs one frame of FrameStep real seconds, waiting for real time when paced.</summary>
        public static void Frame()
        {
            if (!clock.IsRunning) clock.Start();
            if (SynchronizationContext.Current != syncContext) SynchronizationContext.SetSynchronizationContext(syncContext);
            if (PaceToRealTime)
            {
                pacedUntil = Math.Max(pacedUntil, clock.Elapsed.TotalSeconds - 0.25) + FrameStep;
                double wait = pacedUntil - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            // Each frame advances game time by the fixed FrameStep. In Unity, deltaTime follows
            // the measured length of each frame.
            Time.Advance(FrameStep);

            // Physics: fixed steps in scaled time; none while timeScale is 0.
            fixedAccumulator += Time.deltaTime;
            // Each fixed step only runs Physics2D and resumes WaitForFixedUpdate coroutines;
            // scripts never receive a FixedUpdate message. Unity calls FixedUpdate on enabled
            // MonoBehaviours before each physics step.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Physics2D.Step(Time.fixedDeltaTime);
                Coroutines.Resume(CoroutineScheduler.Phase.FixedUpdate);
                Time.inFixedStep = false;
            }

            Input.BeginFrame();
            BeforeScripts?.Invoke();

            foreach (var b in behaviours.ToList())
                if (!b.destroyed && !b.started && b.awoken && b.m_Enabled && b.owner.activeInHierarchy)
                {
                    b.started = true;
                    Messages.Call(b, "Start", Array.Empty<object>(), false);
                }
            // Only Update is sent; LateUpdate never runs in this stub, whereas Unity calls it
            // after every Update. Animators also tick in list order among the Update calls,
            // whereas Unity evaluates them after all Update calls have run.
            foreach (var b in behaviours.ToList())
                if (!b.destroyed && b.started && b.m_Enabled && b.owner.activeInHierarchy)
                {
                    if (b is MonoBehaviour) Messages.Call(b, "Update", Array.Empty<object>(), false);
                    else if (b is Animator a) a.Tick(Time.deltaTime);
                }
            behaviours.RemoveAll(b => b.destroyed);

            foreach (var inv in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (inv.target) Messages.Call(inv.target, inv.method, Array.Empty<object>(), false);
            }
            Coroutines.Resume(CoroutineScheduler.Phase.Update);
            syncContext.Pump();
            Coroutines.Resume(CoroutineScheduler.Phase.EndOfFrame);

            foreach (var d in pendingDestroy.Where(p => p.at <= Time.time).ToList())
            {
                pendingDestroy.Remove(d);
                DestroyNow(d.obj);
            }
            Input.EndFrame();
            SceneManager.ProcessPendingLoad();
        }

        /// <summary>Host: runs frames for the given real seconds.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameStep));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Every live scene behaviour of a type, active or not (host and tests).</summary>
        public static IEnumerable<T> All<T>() => AllSceneGameObjects().SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>();

        internal static void UnloadSceneObjects()
        {
            foreach (var r in roots.ToList())
                if (r.sceneRef.name != Scene.DontDestroyOnLoadScene.name) DestroyNow(r);
            pendingDestroy.RemoveAll(p => p.obj.destroyed);
            invokes.RemoveAll(i => !i.target);
        }

        sealed class FrameSynchronizationContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback cb, object state)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            /// <summary>
            /// Send only queues the callback and returns before it runs.
            /// SynchronizationContext.Send is meant to run the callback before returning, so code
            /// that relies on that sees its work delayed until the next Pump.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => Post(d, state);
            public override SynchronizationContext CreateCopy() => this;
            public void Pump()
            {
                int n;
                lock (queue) n = queue.Count;
                for (int i = 0; i < n; i++)
                {
                    (SendOrPostCallback cb, object state) item;
                    lock (queue) item = queue.Dequeue();
                    try { item.cb(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
