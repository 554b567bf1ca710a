// Stand-in for the Unity engine's player loop: the life cycle called by name (Awake, OnEnable, Start, Update,
// LateUpdate, FixedUpdate, OnDisable, OnDestroy), coroutines and yield instructions, Invoke, deferred Destroy,
// Time with a fixed step per frame, Input, Screen, Debug, Application, SystemInfo and PlayerPrefs.
// EngineHost holds the host-side calls Unity has no name for: run frames, press the mouse or a key, click a
// Button as the EventSystem would, register scenes and prefabs, reset for a new run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static readonly List<Component> behaviours = new List<Component>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static float fixedAccumulator;

        /// <summary>Log lines (Debug.Log and friends, Application.OpenURL, the Android bridge); also echoed to logWriter when set.</summary>
        public static readonly List<string> log = new List<string>();
        public static TextWriter logWriter;
        /// <summary>Exceptions thrown by game code inside the life cycle; Unity logs them and goes on.</summary>
        public static readonly List<Exception> errors = new List<Exception>();

        internal class PendingInvoke { public MonoBehaviour target; public string method; public float at, repeat; }

        internal static void Register(Component c) { behaviours.Add(c); }

        static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + "." + name;
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[key] = m;
        }

        internal static object Invoke(object target, string name, object arg)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            try { return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        /// <summary>Calls a message by name (private methods too), as Unity does; true when the target has it.</summary>
        internal static bool Call(object target, string name, object arg)
        {
            if (Find(target.GetType(), name) == null) return false;
            if (target is Object o && o.destroyed) return false;
            var result = Invoke(target, name, arg);
            if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            return true;
        }

        // An object became active in the hierarchy: Awake (once) then OnEnable for each component, children after.
        internal static void Activate(GameObject go)
        {
            if (SceneManagement.SceneManager.building || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) Wake(c);
            foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake", null);
            }
            if (c is Behaviour b && b.enabled && !b.live && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                b.live = true;
                Call(c, "OnEnable", null);
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.live) return;
            b.live = false;
            Call(b, "OnDisable", null);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c is Behaviour b) Disable(b);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj.pendingDestroy) return;
            if (delay <= 0) obj.pendingDestroy = true;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) Finish(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.transform.parentValue = null;
                GameObject.all.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                Finish(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                Call(obj, "OnDestroy", null);
                obj.destroyed = true;
            }
        }

        static void Finish(Component c)
        {
            if (c.awoken) Call(c, "OnDestroy", null);
            behaviours.Remove(c);
            invokes.RemoveAll(i => i.target == c);
            c.destroyed = true;
        }

        static IEnumerable<Component> Live()
        {
            foreach (var c in behaviours.ToArray())
                if (!c.destroyed && c.awoken && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy) yield return c;
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            Time.Advance();
            foreach (var op in nextFrame.ToArray()) { nextFrame.Remove(op); op.Complete(); }
            RunLater();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                foreach (var c in Live()) Call(c, "FixedUpdate", null);
                StepCoroutines(y => y is WaitForFixedUpdate);
            }
            foreach (var c in Live()) Call(c, "Update", null);
            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.time || !invokes.Contains(inv)) continue;
                if (inv.repeat > 0) inv.at += inv.repeat; else invokes.Remove(inv);
                if (inv.target.isActiveAndEnabled || inv.target.gameObject.activeInHierarchy) Invoke(inv.target, inv.method, null);
            }
            StepCoroutines(y => !(y is WaitForFixedUpdate) && !(y is WaitForEndOfFrame));
            RunStarts();
            foreach (var c in Live()) Call(c, "LateUpdate", null);
            StepCoroutines(y => y is WaitForEndOfFrame);
            foreach (var pair in destroyQueue.ToArray())
                if (pair.Value <= Time.time) { destroyQueue.Remove(pair); DestroyNow(pair.Key); }
            SceneManagement.SceneManager.ProcessPending();
            Input.EndFrame();
            Time.frameCount++;
        }

        /// <summary>Runs frames.</summary>
        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }
        /// <summary>Runs frames until the given number of scaled (or, when timeScale is 0, unscaled) seconds pass.</summary>
        public static void Seconds(float seconds) { Frames(Mathf.CeilToInt(seconds / Time.unscaledStep)); }

        static void RunStarts()
        {
            foreach (var c in Live())
                if (!c.started && c is MonoBehaviour) { c.started = true; Call(c, "Start", null); }
        }

        static void StepCoroutines(Func<object, bool> ready)
        {
            foreach (var c in behaviours.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    foreach (var co in mb.coroutines.ToArray())
                        if (!co.done && co.stepFrame != Time.frameCount && ready(co.Current) && co.Ready()) co.Step();
        }

        // Game code runs inside a try: Unity logs an exception and carries on with the next call.
        internal static void Report(Exception e)
        {
            errors.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int stepFrame = -1;
        float waitUntil;
        bool realtime;
        internal IEnumerator Root { get; }
        internal object Current { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; Root = routine; stack.Push(routine); }

        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        internal bool Ready()
        {
            switch (Current)
            {
                case WaitForSeconds w: return Time.time >= waitUntil;
                case WaitForSecondsRealtime w: return Time.realtimeSinceStartup >= waitUntil;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction y: return !y.keepWaiting;
                default: return true;
            }
        }

        internal void Step()
        {
            stepFrame = Time.frameCount;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { EngineHost.Report(e); Stop(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                Current = top.Current;
                if (Current is IEnumerator nested && !(Current is CustomYieldInstruction)) { stack.Push(nested); continue; }
                if (Current is WaitForSeconds w) { waitUntil = Time.time + w.seconds; }
                else if (Current is WaitForSecondsRealtime r) { waitUntil = Time.realtimeSinceStartup + r.waitTime; }
                return;
            }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        /// <summary>
        /// keepWaiting is always false in this stub, unlike Unity, where it stays true until
        /// waitTime seconds of real time have passed. Here the coroutine runner times the wait
        /// itself, so code that reads keepWaiting directly never sees it wait.
        /// </summary>
        public override bool keepWaiting { get { return false; } }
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

    public static class Time
    {
        internal const float unscaledStep = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// No smoothing is done: this stub returns deltaTime as is, while Unity gives a smoothed
        /// average of recent frame times.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        internal static float levelLoadTime;
        /// <summary>
        /// This follows the simulated clock, which advances 0.02 per frame, not the wall clock
        /// Unity reads. Frames that take longer or shorter in real time do not change it.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static int frameCount { get; internal set; }

        internal static void Advance()
        {
            unscaledDeltaTime = unscaledStep;
            deltaTime = unscaledStep * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }
        internal static void Reset() { timeScale = 1f; deltaTime = unscaledDeltaTime = time = unscaledTime = fixedTime = levelLoadTime = 0; fixedDeltaTime = 0.02f; frameCount = 0; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319, Mouse0 = 323, Mouse1, JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch { public int fingerId; public Vector2 position; public Vector2 deltaPosition; public TouchPhase phase; }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return up.Contains(KeyCode.Mouse0 + button); }
        public static bool anyKeyDown { get { return down.Count > 0; } }
        /// <summary>
        /// Every axis name reads 0 here. Unity instead throws an ArgumentException for an axis name
        /// that is not set up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }
        public static string[] GetJoystickNames() { return new string[0]; }
        /// <summary>
        /// Always false, whatever name is given. Unity throws an ArgumentException for a button
        /// name that is not set up.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return false; }

        internal static void Press(KeyCode key) { held.Add(key); down.Add(key); }
        internal static void Release(KeyCode key) { held.Remove(key); up.Add(key); }
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); EndFrame(); mousePosition = Vector3.zero; }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        /// <summary>
        /// A fixed 320 in this stub, where Unity reports the device's own screen density.
        /// </summary>
        public static float dpi { get { return 320f; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(string level, object message)
        {
            string line = level + message;
            EngineHost.log.Add(line);
            EngineHost.logWriter?.WriteLine(line);
        }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception exception) { EngineHost.Report(exception); }
        public static void Assert(bool condition, object message = null) { if (!condition) Write("Assertion failed: ", message); }
        /// <summary>
        /// Always false here. Unity returns true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { English = 10, Unknown = 42 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string version { get; internal set; } = "1.0";
        public static string identifier { get { return "com.example.game"; } }
        /// <summary>
        /// Fixed at LinuxPlayer whatever the host system is. Likewise isEditor, isMobilePlatform,
        /// isFocused, systemLanguage and internetReachability return fixed values instead of the
        /// real device state.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return true; } }
        /// <summary>
        /// The value is only stored. Frames here run when the host calls Frame, each one a fixed
        /// time step, so setting this changes no timing, unlike Unity.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "Cache"); Directory.CreateDirectory(p); return p; } }
        /// <summary>
        /// The folder comes from an environment variable or, when that is unset or empty, from a
        /// folder under the system temp path. It is created on each read. Unity builds this path
        /// per platform from the company and product names.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "game-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public delegate void LowMemoryCallback();
        public static event LowMemoryCallback lowMemory;
        internal static void RaiseLowMemory() { lowMemory?.Invoke(); }
        /// <summary>
        /// Only writes a log line. Unity opens the URL in the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        /// <summary>
        /// Only writes a log line and the run goes on. Unity closes the player.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed values in this stub. Unity reports the real memory size and device identity, and
        /// the same holds for deviceModel below.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
        public static string deviceUniqueIdentifier { get { return "stand-in-device"; } }
        public static string deviceModel { get { return "stand-in"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    /// <summary>PlayerPrefs kept in a JSON file in Application.persistentDataPath; read once, written by Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> store;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, JsonElement> Store
        {
            get
            {
                if (store == null)
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return store;
            }
        }
        static void Set(string key, object value) { Store[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Store.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Store.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? (float)v.GetDouble() : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Store.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
        public static bool HasKey(string key) { return Store.ContainsKey(key); }
        public static void DeleteKey(string key) { Store.Remove(key); }
        public static void DeleteAll() { Store.Clear(); }
        /// <summary>
        /// Only this call writes the file. Unity also writes PlayerPrefs to disk by itself when the
        /// application quits, which this stub never does.
        /// </summary>
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Store)); }
        internal static void Reload() { store = null; }
    }
}

namespace UnityEngine
{
    /// <summary>Unity's random numbers, from one seedable generator.</summary>
    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) { generator = new System.Random(seed); }
        /// <summary>
        /// NextDouble never returns 1, so this stub's value lies in [0, 1). Unity's Random.value
        /// can return 1.0 as well.
        /// </summary>
        public static float value { get { return (float)generator.NextDouble(); } }
        public static int Range(int minInclusive, int maxExclusive) { return maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive); }
        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive); }
    }
}
