// Stand-in for the Unity engine: the player's frame loop (scripts' lifecycle, coroutines, destroy queue, posted work).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop. A frame (Tick) runs: time and input, posted actions (Post, UnitySendMessage),
    /// per-frame engine jobs (async loads), Start of new scripts, Update, coroutines, OnTick,
    /// LateUpdate, OnPostRender (scripts beside a Camera), OnGUI, end-of-frame coroutines, then the
    /// objects destroyed during the frame.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly object postLock = new object();
        private static List<Action> posted = new List<Action>();
        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Func<bool>> jobs = new List<Func<bool>>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static bool ticking;

        /// <summary>Raised once per frame after Update and coroutines, before LateUpdate.</summary>
        public static event Action OnTick;

        /// <summary>Raised at the end of Reset, so that other stand-ins can clear their own state.</summary>
        public static event Action OnReset;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Exceptions thrown by scripts, coroutines and posted actions (logged, then kept here); cleared by Reset.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void Tick(float deltaTime = 1f / 60f)
        {
            if (ticking)
            {
                throw new InvalidOperationException("EngineLoop.Tick called from inside a frame");
            }
            ticking = true;
            try
            {
                Time.Advance(deltaTime);
                Input.BeginFrame();
                RunPosted();
                RunJobs();
                MonoBehaviour[] snapshot = behaviours.ToArray();
                foreach (MonoBehaviour mb in snapshot)
                {
                    if (IsRunning(mb) && !mb.started)
                    {
                        mb.started = true;
                        Scripts.Call(mb, "Start");
                    }
                }
                // No FixedUpdate is ever called in this stub, unlike Unity, which runs it on a
                // fixed timestep before Update in each frame.
                CallStarted(snapshot, "Update");
                StepCoroutines(false);
                RaiseTick();
                CallStarted(snapshot, "LateUpdate");
                CallPostRender(snapshot);
                // OnGUI is called once per frame here, unlike Unity, which calls it at least once
                // for layout and once for repaint, plus once per input event.
                CallStarted(snapshot, "OnGUI");
                StepCoroutines(true);
                ProcessDestroyQueue();
                behaviours.RemoveAll(b => b.isDestroyed);
                coroutines.RemoveAll(c => c.done);
            }
            finally
            {
                ticking = false;
            }
        }

        /// <summary>Thread-safe: the action runs on the loop at the start of the next Tick.</summary>
        public static void Post(Action action)
        {
            if (action == null)
            {
                return;
            }
            lock (postLock)
            {
                posted.Add(action);
            }
        }

        /// <summary>As the native side's UnitySendMessage: GameObject.Find(objectName).SendMessage(methodName, message) at the next Tick.</summary>
        public static void UnitySendMessage(string objectName, string methodName, string message)
        {
            Post(() =>
            {
                GameObject go = GameObject.Find(objectName);
                if (go == null)
                {
                    Debug.LogWarning("UnitySendMessage: no object named " + objectName);
                    return;
                }
                go.SendMessage(methodName, message);
            });
        }

        /// <summary>The application gains or loses focus: every running script gets OnApplicationFocus(focus).</summary>
        public static void SetFocus(bool focus)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (IsRunning(mb))
                {
                    Scripts.CallMessage(mb, "OnApplicationFocus", focus);
                }
            }
        }

        /// <summary>Runs frames of 1/60 s in real time for that long (stops early when Application.Quit was called).</summary>
        public static void RunRealtime(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds * 60f));
            Stopwatch clock = Stopwatch.StartNew();
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Tick(1f / 60f);
                double ahead = (i + 1) / 60.0 - clock.Elapsed.TotalSeconds;
                if (ahead > 0.001)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
        }

        /// <summary>Destroys every GameObject and clears the loop's state, time, input and the PlayerPrefs cache (tests).</summary>
        public static void Reset()
        {
            ticking = false;
            DestroyRoots(true);
            sceneObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            jobs.Clear();
            destroyQueue.Clear();
            lock (postLock)
            {
                posted.Clear();
            }
            Exceptions.Clear();
            QuitRequested = false;
            Time.ResetClock();
            Input.ResetState();
            PlayerPrefs.Invalidate();
            RenderTexture.active = null;
            AssetBundle.UnloadAllAssetBundles(true);
            UnityEngine.SceneManagement.SceneManager.ResetScene();
            Action handler = OnReset;
            if (handler != null)
            {
                handler();
            }
        }

        internal static void ReportException(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static GameObject[] SceneObjects()
        {
            return sceneObjects.ToArray();
        }

        /// <summary>A per-frame engine job (async loads): called at the start of each Tick until it returns true.</summary>
        internal static void AddJob(Func<bool> job)
        {
            jobs.Add(job);
        }

        internal static void AddCoroutine(Coroutine c)
        {
            coroutines.Add(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == owner && (routine == null || c.routine == routine))
                {
                    c.Stop();
                }
            }
        }

        internal static void RegisterTree(GameObject go)
        {
            if (!go.inScene)
            {
                go.inScene = true;
                sceneObjects.Add(go);
                foreach (Component c in go.components)
                {
                    RegisterComponent(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                RegisterTree(child.gameObject);
            }
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is MonoBehaviour)
            {
                behaviours.Add((MonoBehaviour)c);
            }
        }

        /// <summary>Brings the scripts of a subtree in line with its active state (Awake, OnEnable, OnDisable).</summary>
        internal static void RefreshActivation(GameObject go)
        {
            if (go.isDestroyed || !go.inScene)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                RefreshComponent(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                RefreshActivation(child.gameObject);
            }
        }

        internal static void RefreshComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.go == null || !mb.go.inScene)
            {
                return;
            }
            if (mb.go.activeInHierarchy && !mb.awoken)
            {
                mb.awoken = true;
                Scripts.Call(mb, "Awake");
            }
            bool shouldEnable = !mb.isDestroyed && mb.enabledFlag && mb.go.activeInHierarchy;
            if (shouldEnable && !mb.enabledState)
            {
                mb.enabledState = true;
                Scripts.Call(mb, "OnEnable");
            }
            else if (!shouldEnable && mb.enabledState)
            {
                mb.enabledState = false;
                Scripts.Call(mb, "OnDisable");
            }
            if (!mb.go.activeInHierarchy)
            {
                StopCoroutines(mb, null);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            if (obj is GameObject)
            {
                DestroyGameObject((GameObject)obj);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component)
            {
                DestroyComponent((Component)obj);
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        /// <summary>Destroys the root objects (loading a scene: those not kept by DontDestroyOnLoad).</summary>
        internal static void DestroyRoots(bool all)
        {
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (go.transform.parentT == null && (all || !go.dontDestroyOnLoad))
                {
                    try
                    {
                        DestroyGameObject(go);
                    }
                    catch (Exception e)
                    {
                        ReportException(e);
                    }
                }
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.isDestroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.enabledState)
                {
                    mb.enabledState = false;
                    Scripts.Call(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyGameObject(child.gameObject);
            }
            foreach (Component c in go.components.ToArray())
            {
                DestroyScript(c);
            }
            Transform t = go.transform;
            if (t.parentT != null)
            {
                t.parentT.children.Remove(t);
                t.parentT = null;
            }
            go.isDestroyed = true;
            sceneObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            DestroyScript(c);
            c.go.components.Remove(c);
        }

        /// <summary>OnDisable (if enabled) and OnDestroy (if awoken) of a script; the component is then destroyed.</summary>
        private static void DestroyScript(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !mb.isDestroyed)
            {
                if (mb.enabledState)
                {
                    mb.enabledState = false;
                    Scripts.Call(mb, "OnDisable");
                }
                StopCoroutines(mb, null);
                if (mb.awoken)
                {
                    Scripts.Call(mb, "OnDestroy");
                }
            }
            c.isDestroyed = true;
        }

        private static bool IsRunning(MonoBehaviour mb)
        {
            return !mb.isDestroyed && mb.enabledState;
        }

        private static void CallStarted(MonoBehaviour[] scripts, string method)
        {
            foreach (MonoBehaviour mb in scripts)
            {
                if (IsRunning(mb) && mb.started)
                {
                    Scripts.Call(mb, method);
                }
            }
        }

        /// <summary>Cameras draw nothing, but each frame's render still ends: scripts beside a Camera get OnPostRender.</summary>
        private static void CallPostRender(MonoBehaviour[] scripts)
        {
            foreach (MonoBehaviour mb in scripts)
            {
                if (IsRunning(mb) && mb.started && mb.GetComponent<Camera>() != null)
                {
                    Scripts.Call(mb, "OnPostRender");
                }
            }
        }

        private static void RunPosted()
        {
            List<Action> batch;
            lock (postLock)
            {
                batch = posted;
                posted = new List<Action>();
            }
            foreach (Action a in batch)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
            }
        }

        private static void RunJobs()
        {
            foreach (Func<bool> job in jobs.ToArray())
            {
                bool finished;
                try
                {
                    finished = job();
                }
                catch (Exception e)
                {
                    ReportException(e);
                    finished = true;
                }
                if (finished)
                {
                    jobs.Remove(job);
                }
            }
        }

        private static void RaiseTick()
        {
            Action handler = OnTick;
            if (handler == null)
            {
                return;
            }
            foreach (Action a in handler.GetInvocationList())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done)
                {
                    continue;
                }
                if (c.owner.isDestroyed || !c.owner.go.activeInHierarchy)
                {
                    c.Stop();
                    continue;
                }
                if (c.IsReady(endOfFrame))
                {
                    c.Step();
                }
            }
        }

        private static void ProcessDestroyQueue()
        {
            if (destroyQueue.Count == 0)
            {
                return;
            }
            List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(p => p.Value <= Time.time);
            destroyQueue.RemoveAll(p => p.Value <= Time.time);
            foreach (KeyValuePair<Object, float> p in due)
            {
                try
                {
                    DestroyNow(p.Key);
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
            }
        }
    }

    /// <summary>Finds and calls scripts' message methods by name, as Unity does (private or public, most derived declaration).</summary>
    internal static class Scripts
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = Lookup(mb.GetType(), name);
            if (m == null)
            {
                return;
            }
            IEnumerator routine = Invoke(mb, m, null) as IEnumerator;
            if (routine != null && name == "Start")
            {
                mb.StartCoroutine(routine);
            }
        }

        private static MethodInfo Lookup(Type type, string name)
        {
            Dictionary<string, MethodInfo> methods;
            if (!cache.TryGetValue(type, out methods))
            {
                methods = new Dictionary<string, MethodInfo>();
                cache[type] = methods;
            }
            MethodInfo m;
            if (!methods.TryGetValue(name, out m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(name, Flags, null, Type.EmptyTypes, null);
                }
                methods[name] = m;
            }
            return m;
        }

        /// <summary>SendMessage: a method of that name taking the value (or taking nothing). Returns whether one was found.</summary>
        internal static bool CallMessage(MonoBehaviour mb, string name, object value)
        {
            for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo noArgs = null;
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        Invoke(mb, m, new object[] { value });
                        return true;
                    }
                    if (ps.Length == 0)
                    {
                        noArgs = m;
                    }
                }
                if (noArgs != null)
                {
                    Invoke(mb, noArgs, null);
                    return true;
                }
            }
            return false;
        }

        private static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                EngineLoop.ReportException(e.InnerException ?? e);
                return null;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        /// <summary>
        /// This stub has no constructor taking the seconds, unlike Unity's WaitForSeconds(float).
        /// The field therefore stays 0, and Step sets resumeAt to the current Time.time, so the
        /// wait ends at the next frame in which the coroutine is stepped.
        /// </summary>
        internal readonly float seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield instruction that keeps the coroutine waiting while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected set; }
        public virtual float progress { get; protected set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>Marks the operation done (progress 1).</summary>
        protected void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs to its end first) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Routine,
            Operation,
            Custom
        }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private Wait wait;
        private float resumeAt;
        private object waitFor;
        private int lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
        }

        internal bool IsReady(bool endOfFrame)
        {
            if (endOfFrame || wait == Wait.EndOfFrame)
            {
                return endOfFrame && wait == Wait.EndOfFrame;
            }
            if (lastStepFrame == Time.frameCount)
            {
                return false;
            }
            switch (wait)
            {
                case Wait.Seconds:
                    return Time.time >= resumeAt;
                case Wait.Routine:
                    return ((Coroutine)waitFor).done;
                case Wait.Operation:
                    return ((AsyncOperation)waitFor).isDone;
                case Wait.Custom:
                    return !((CustomYieldInstruction)waitFor).keepWaiting;
                default:
                    return true;
            }
        }

        internal void Step()
        {
            lastStepFrame = Time.frameCount;
            int guard = 0;
            while (!done)
            {
                if (stack.Count == 0)
                {
                    done = true;
                    return;
                }
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    EngineLoop.ReportException(e);
                    Stop();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (++guard > 100000)
                {
                    wait = Wait.NextFrame;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object y = top.Current;
                waitFor = y;
                if (y is CustomYieldInstruction)
                {
                    wait = Wait.Custom;
                    if (((CustomYieldInstruction)y).keepWaiting)
                    {
                        return;
                    }
                    continue;
                }
                if (y is IEnumerator)
                {
                    stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is WaitForSeconds)
                {
                    wait = Wait.Seconds;
                    resumeAt = Time.time + ((WaitForSeconds)y).seconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    wait = Wait.EndOfFrame;
                }
                else if (y is Coroutine)
                {
                    wait = Wait.Routine;
                }
                else if (y is AsyncOperation)
                {
                    wait = Wait.Operation;
                }
                else
                {
                    wait = Wait.NextFrame;
                }
                return;
            }
        }
    }
}
