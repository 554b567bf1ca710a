// Stand-in for the Unity engine's scene loading: scenes are registered by the host by build index (a function
// that builds the scene's objects); LoadScene/LoadSceneAsync build them, wake them and raise sceneLoaded; the
// objects of the old scene that were not marked DontDestroyOnLoad go with it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public int buildIndex { get { return SceneManager.IndexOf(handle); } }
        public string name { get { int i = buildIndex; return i >= 0 && SceneManager.names.ContainsKey(i) ? SceneManager.names[i] : "DontDestroyOnLoad"; } }
        public bool isLoaded { get { return handle == SceneManager.activeHandle || handle == SceneManager.dontDestroyHandle; } }
        public bool IsValid() { return handle != 0; }
        public GameObject[] GetRootGameObjects() { int h = handle; return GameObject.all.Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray(); }
    }

    public static class SceneManager
    {
        internal const int dontDestroyHandle = -1;
        internal static int activeHandle = 1;
        internal static bool building;
        static int activeIndex = -1, nextHandle = 1;
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly List<AsyncOperation> loading = new List<AsyncOperation>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        /// <summary>
        /// The count is always 1 in this stub, whereas Unity counts every loaded scene, which can
        /// be more than one after additive loads.
        /// </summary>
        public static int sceneCount { get { return 1; } }
        public static int sceneCountInBuildSettings { get { return builders.Count; } }
        public static Scene GetActiveScene() { return new Scene(activeHandle); }

        internal static int IndexOf(int handle) { return handle == activeHandle ? activeIndex : -1; }

        internal static void Register(int buildIndex, string name, Action build) { builders[buildIndex] = build; names[buildIndex] = name; }

        // A plain load completes at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) { LoadSceneAsync(sceneBuildIndex).progress = 0.9f; }
        public static void LoadScene(string sceneName) { LoadScene(IndexOfName(sceneName)); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(IndexOfName(sceneName)); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (!builders.ContainsKey(sceneBuildIndex)) throw new ArgumentException("Scene with build index " + sceneBuildIndex + " couldn't be loaded: it is not in the build settings.");
            var op = new AsyncOperation { sceneIndex = sceneBuildIndex };
            loading.Add(op);
            return op;
        }
        /// <summary>
        /// An unknown name gives 0 here, so scene 0 is loaded if it is registered and an
        /// ArgumentException is thrown if it is not, whereas Unity reports that the scene is not in
        /// the build settings.
        /// </summary>
        static int IndexOfName(string sceneName) { return names.FirstOrDefault(p => p.Value == sceneName).Key; }

        // Called at the end of each frame: async loads progress to 0.9, then activate once allowed.
        internal static void ProcessPending()
        {
            foreach (var op in loading.ToArray())
            {
                if (op.progress < 0.9f) { op.progress = Mathf.Min(0.9f, op.progress + 0.3f); continue; }
                if (!op.allowSceneActivation) continue;
                loading.Remove(op);
                Load(op.sceneIndex);
                op.Complete();
            }
        }

        // Builds a scene now: the old scene's objects go, the new ones are built, woken, and sceneLoaded is raised.
        internal static void Load(int buildIndex)
        {
            int old = activeHandle;
            foreach (var go in GameObject.all.ToArray())
                if (go.transform.parent == null && go.sceneHandle == old) EngineHost.DestroyNow(go);
            if (activeIndex >= 0) sceneUnloaded?.Invoke(new Scene(old));
            activeHandle = ++nextHandle;
            activeIndex = buildIndex;
            building = true;
            try { builders[buildIndex](); }
            finally { building = false; }
            foreach (var root in new Scene(activeHandle).GetRootGameObjects()) EngineHost.Activate(root);
            Time.levelLoadTime = Time.time;
            sceneLoaded?.Invoke(new Scene(activeHandle), LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            builders.Clear(); names.Clear(); loading.Clear();
            sceneLoaded = null; sceneUnloaded = null;
            activeIndex = -1;
            activeHandle = ++nextHandle;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { progress = 1f; isDone = true; completed?.Invoke(this); }
    }
}
