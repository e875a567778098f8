// Stand-in for Unity's UnityEngine.SceneManagement: scenes are built by the builders the start program registers
// (no scene files); Single loads destroy the old scenes' objects except those kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private readonly TaskCompletionSource<bool> done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); done.TrySetResult(true); }
        public TaskAwaiter GetAwaiter() => ((Task)done.Task).GetAwaiter();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneRecord
    {
        internal string name; internal int buildIndex; internal bool loaded; internal int handle;
    }

    public struct Scene : IEquatable<Scene>
    {
        internal SceneRecord record;
        internal Scene(SceneRecord record) { this.record = record; }
        public string name => record?.name;
        public int buildIndex => record?.buildIndex ?? -1;
        public bool isLoaded => record != null && record.loaded;
        public int handle => record?.handle ?? 0;
        public bool IsValid() => record != null;
        public GameObject[] GetRootGameObjects()
        {
            SceneRecord r = record;
            return GameObject.SceneObjects().Where(g => g.transform.parent == null && g.sceneData.record == r).ToArray();
        }
        public bool Equals(Scene other) => record == other.record;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.record == b.record;
        public static bool operator !=(Scene a, Scene b) => a.record != b.record;
    }

    public static class SceneManager
    {
        private static readonly List<(string name, Action build)> builders = new List<(string, Action)>();
        private static readonly List<SceneRecord> loaded = new List<SceneRecord>();
        private static SceneRecord active;
        private static int nextHandle;
        internal static readonly Scene dontDestroyOnLoadScene = new Scene(new SceneRecord { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true, handle = -1 });

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => loaded.Count;
        public static int loadedSceneCount => loaded.Count(s => s.loaded);

        internal static void Register(string name, Action build) => builders.Add((name, build));

        public static Scene GetActiveScene() => new Scene(active);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || !loaded.Contains(scene.record)) return false;
            active = scene.record;
            return true;
        }
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name));

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        /// <summary>
        /// An unknown name becomes index -1, so the logged error names build index -1, whereas
        /// Unity's message names the scene itself.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(IndexOf(sceneName), mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            if (sceneBuildIndex < 0 || sceneBuildIndex >= builders.Count)
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            EngineLoop.AtEndOfFrame(() => { LoadNow(sceneBuildIndex, mode); operation.Complete(); });
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unity refuses to unload the last loaded scene; this stub unloads it as well, after
            // which the active scene has no record and IsValid is false.
            if (!scene.IsValid() || !loaded.Contains(scene.record)) return null;
            var operation = new AsyncOperation();
            EngineLoop.AtEndOfFrame(() => { Unload(scene.record); operation.Complete(); });
            return operation;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // Unity reports an error when the object is not a root or the scene is invalid; in
            // those cases this stub silently does nothing.
            if (go && go.transform.parent == null && scene.IsValid()) go.MoveToScene(scene);
        }

        private static int IndexOf(string name) => builders.FindIndex(b => b.name == name);

        internal static void LoadNow(int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneRecord old in loaded.ToList()) Unload(old);
            var record = new SceneRecord { name = builders[buildIndex].name, buildIndex = buildIndex, handle = ++nextHandle };
            loaded.Add(record);
            if (mode == LoadSceneMode.Single || active == null) active = record;
            var scene = new Scene(record);
            using (EngineLoop.CreateObjectsIn(scene)) builders[buildIndex].build();
            Lifecycle.WakeAll(scene.GetRootGameObjects().SelectMany(g => Lifecycle.Scripts(g, true)));
            record.loaded = true;
            sceneLoaded?.Invoke(scene, mode);
        }

        private static void Unload(SceneRecord record)
        {
            var scene = new Scene(record);
            foreach (GameObject root in scene.GetRootGameObjects()) Lifecycle.DestroyNow(root);
            loaded.Remove(record);
            record.loaded = false;
            if (active == record) active = loaded.FirstOrDefault();
        }
    }
}
