// Stand-in for the engine's player loop: Time, coroutines and yield instructions, the synchronization context that
// runs the scripts' await continuations on the frame loop, and EngineLoop, through which the start program and tests
// register scenes and run frames (RunFor in real time), until Application.Quit is called.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        private static float scale = 1f;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup => (float)EngineLoop.Clock.Elapsed.TotalSeconds;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal const float maximumDeltaTime = 0.3333333f;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime : YieldInstruction { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private Func<bool> waitingFor;
        private bool fixedStep;
        internal bool Done { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal void Stop() { Done = true; owner.coroutines.Remove(this); }

        /// <summary>Resumes the routine if what it waits for has happened; <paramref name="fixedPhase"/> is true in the fixed step.</summary>
        internal void Resume(bool fixedPhase)
        {
            if (Done || fixedStep != fixedPhase || (waitingFor != null && !waitingFor())) return;
            Step();
        }

        internal void Step()
        {
            waitingFor = null;
            fixedStep = false;
            if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            bool moved;
            try { moved = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); Stop(); return; }
            if (!moved) { Stop(); return; }
            switch (routine.Current)
            {
                case WaitForSeconds w: { float until = Time.time + w.seconds; waitingFor = () => Time.time >= until; return; }
                case WaitForSecondsRealtime w: { float until = Time.realtimeSinceStartup + w.seconds; waitingFor = () => Time.realtimeSinceStartup >= until; return; }
                case WaitForFixedUpdate _: fixedStep = true; return;
                default: waitingFor = SkipThisFrame(); return;
            }
        }

        private static Func<bool> SkipThisFrame() { int frame = Time.frameCount; return () => Time.frameCount > frame; }
    }

    /// <summary>Runs posted continuations on the frame loop's thread, as the engine's UnitySynchronizationContext does.</summary>
    internal sealed class FrameSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;
        internal void Drain()
        {
            int count = queue.Count;
            while (count-- > 0 && queue.TryDequeue(out var item))
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public static class EngineLoop
    {
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static readonly FrameSynchronizationContext context = new FrameSynchronizationContext();
        private static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Action> endOfFrame = new List<Action>();
        private static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
        private static double lastFrame = -1, fixedAccumulator;
        private static int deferWake;

        private static Scene? sceneOverride;
        internal static Scene SceneForNewObjects => sceneOverride ?? SceneManager.GetActiveScene();
        internal static bool BuildingPrefab;
        internal static bool IsDeferringWake => deferWake > 0;

        /// <summary>True once Application.Quit has been called.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Called for each message the engine would log (Debug.Log and logged exceptions).</summary>
        public static event Action<string> Logged;

        internal static void Log(string message) { if (Logged != null) Logged(message); else Console.Error.WriteLine(message); }

        /// <summary>Registers a scene builder; build indexes follow the order of registration.</summary>
        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);

        /// <summary>Sets the script execution order of a type (lower wakes and updates first), as the project settings do.</summary>
        public static void SetExecutionOrder(Type type, int order) => executionOrder[type] = order;
        internal static int ExecutionOrder(Type type) => executionOrder.TryGetValue(type, out int order) ? order : 0;

        /// <summary>Builds a prefab: objects made inside <paramref name="build"/> are kept out of every scene.</summary>
        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            bool was = BuildingPrefab;
            BuildingPrefab = true;
            try { return build(); } finally { BuildingPrefab = was; }
        }

        /// <summary>Loads the scene with build index 0 and installs the frame loop's synchronization context on this thread.</summary>
        public static void Start()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            SceneManager.LoadNow(0, LoadSceneMode.Single);
        }

        /// <summary>Runs frames in real time for the given number of seconds (at least one frame), or until Application.Quit.</summary>
        public static void RunFor(float seconds)
        {
            double end = Clock.Elapsed.TotalSeconds + seconds;
            do
            {
                RunFrame();
                if (seconds > 0f) Thread.Sleep(10);
            } while (!QuitRequested && Clock.Elapsed.TotalSeconds < end);
        }

        /// <summary>Runs one frame: fixed steps, continuations, Start, Update, coroutines, LateUpdate, then destroys, scene
        /// loads and the end of this frame's input.</summary>
        public static void RunFrame()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            double now = Clock.Elapsed.TotalSeconds;
            double real = lastFrame < 0 ? 0 : Math.Min(now - lastFrame, Time.maximumDeltaTime);
            lastFrame = now;
            Time.frameCount++;
            float scaled = (float)real * Time.timeScale;

            fixedAccumulator += scaled;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                ForEachRunning(mb => Lifecycle.Call(mb, "FixedUpdate"));
                Physics2D.Simulate(Time.fixedDeltaTime);
                ForEachRunning(mb => { foreach (Coroutine c in mb.coroutines.ToList()) c.Resume(true); });
            }

            Time.deltaTime = scaled;
            Time.time += scaled;
            context.Drain();
            ForEachRunning(mb => { if (!mb.started) { mb.started = true; Lifecycle.Call(mb, "Start"); } });
            ForEachRunning(mb => { if (mb.started) Lifecycle.Call(mb, "Update"); });
            ForEachRunning(mb => { foreach (Coroutine c in mb.coroutines.ToList()) c.Resume(false); });
            ForEachRunning(mb => { if (mb.started) Lifecycle.Call(mb, "LateUpdate"); });

            ProcessDestroyQueue();
            foreach (Action action in endOfFrame.ToList()) { endOfFrame.Remove(action); action(); }
            ProcessDestroyQueue();
            scripts.RemoveAll(mb => mb.isDestroyed);
            Input.EndFrame();
        }

        private static void ForEachRunning(Action<MonoBehaviour> action)
        {
            foreach (MonoBehaviour mb in scripts.ToList())
                if (!mb.isDestroyed && mb.enabledCalled && mb.gameObject.IsLive) action(mb);
        }

        internal static void Register(MonoBehaviour mb) { if (!scripts.Contains(mb)) scripts.Add(mb); }
        internal static void QueueDestroy(Object obj) { if (!obj.destroyQueued) { obj.destroyQueued = true; destroyQueue.Add(obj); } }
        internal static void AtEndOfFrame(Action action) => endOfFrame.Add(action);

        private static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                List<Object> batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object obj in batch) Lifecycle.DestroyNow(obj);
            }
        }

        /// <summary>New objects go into <paramref name="scene"/> (not a prefab) and wake only when the returned scope ends.</summary>
        internal static IDisposable CreateObjectsIn(Scene scene)
        {
            Scene? previousScene = sceneOverride;
            bool previousPrefab = BuildingPrefab;
            sceneOverride = scene;
            BuildingPrefab = false;
            deferWake++;
            return new Scope(() => { deferWake--; sceneOverride = previousScene; BuildingPrefab = previousPrefab; });
        }

        private sealed class Scope : IDisposable
        {
            private Action onDispose;
            public Scope(Action onDispose) { this.onDispose = onDispose; }
            public void Dispose() { onDispose?.Invoke(); onDispose = null; }
        }
    }
}
