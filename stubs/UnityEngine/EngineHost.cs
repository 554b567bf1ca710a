// Stand-in for the Unity player's host side, calls that Unity has no name for: register a scene or a prefab,
// load the first scene, run frames, press the mouse or a key, click a Button as the EventSystem would, and
// reset everything for a new run of the program (tests run several in one process).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static readonly List<AsyncOperation> nextFrame = new List<AsyncOperation>();
        static GameObject prefabHolder;

        static readonly List<KeyValuePair<float, Action>> later = new List<KeyValuePair<float, Action>>();

        internal static void CompleteNextFrame(AsyncOperation op) { nextFrame.Add(op); }

        /// <summary>For the service stand-ins: runs an action on a later frame, after the given unscaled seconds.</summary>
        public static void Later(float seconds, Action action) { later.Add(new KeyValuePair<float, Action>(Time.unscaledTime + seconds, action)); }

        static void RunLater()
        {
            foreach (var pair in later.ToArray())
                if (pair.Key <= Time.unscaledTime && later.Remove(pair))
                {
                    try { pair.Value(); }
                    catch (Exception e) { Report(e); }
                }
        }

        /// <summary>The app goes to the background (true) or comes back (false): OnApplicationPause to every script.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (var c in Live()) if (c is MonoBehaviour) Call(c, "OnApplicationPause", paused);
        }

        /// <summary>Registers a scene by build index: build makes its objects (they wake after it returns).</summary>
        public static void RegisterScene(int buildIndex, string name, Action build) { SceneManager.Register(buildIndex, name, build); }
        /// <summary>Loads a scene now, as the player does with the first scene.</summary>
        public static void LoadScene(int buildIndex) { SceneManager.Load(buildIndex); }

        /// <summary>A prefab: a template object that never wakes, found by Resources.Load under its path.</summary>
        public static GameObject RegisterPrefab(string path, GameObject prefab)
        {
            if (prefabHolder == null)
            {
                prefabHolder = new GameObject("Prefabs");
                prefabHolder.SetActive(false);
                Object.DontDestroyOnLoad(prefabHolder);
            }
            prefab.transform.SetParent(prefabHolder.transform, false);
            Resources.registered[path] = prefab;
            return prefab;
        }
        /// <summary>Any other asset found by Resources.Load under its path.</summary>
        public static void RegisterResource(string path, Object asset) { Resources.registered[path] = asset; }

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        public static void PressKey(KeyCode key) { Input.Press(key); }
        public static void ReleaseKey(KeyCode key) { Input.Release(key); }
        /// <summary>Presses the mouse at a screen position for one frame (down this frame, up the next).</summary>
        public static void Tap(Vector2 position)
        {
            Input.mousePosition = position;
            Input.Press(KeyCode.Mouse0);
            Frame();
            Input.Release(KeyCode.Mouse0);
        }
        public static void Tap() { Tap(new Vector2(Screen.width / 2f, Screen.height / 2f)); }

        /// <summary>Clicks a Button as the EventSystem would: only when it is shown, interactable, and no
        /// CanvasGroup above it blocks interaction. Returns whether the click went through.</summary>
        public static bool Click(UI.Button button)
        {
            if (button == null || !button.isActiveAndEnabled || !button.IsInteractable()) return false;
            for (var t = button.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && (!group.interactable || !group.blocksRaycasts)) return false;
                if (group != null && group.ignoreParentGroups) break;
            }
            button.Press();
            return true;
        }

        /// <summary>Drags the pointer across an object from one screen position to another, in steps, as the
        /// EventSystem would: begin, a drag per step (one frame each), end.</summary>
        public static void Drag(GameObject target, Vector2 from, Vector2 to, int steps = 5)
        {
            var data = new EventSystems.PointerEventData(null) { position = from, pressPosition = from };
            foreach (var h in target.GetComponents<EventSystems.IBeginDragHandler>()) h.OnBeginDrag(data);
            for (int i = 1; i <= steps; i++)
            {
                var next = Vector2.Lerp(from, to, i / (float)steps);
                data.delta = next - data.position;
                data.position = next;
                foreach (var h in target.GetComponents<EventSystems.IDragHandler>()) h.OnDrag(data);
                Frame();
            }
            foreach (var h in target.GetComponents<EventSystems.IEndDragHandler>()) h.OnEndDrag(data);
        }

        /// <summary>Finds an active object by a path from a root object ("Canvas/HUD/Start/Play").</summary>
        public static GameObject Find(string path) { return GameObject.Find(path); }

        /// <summary>Raises the application's low-memory event.</summary>
        public static void LowMemory() { Application.RaiseLowMemory(); }

        /// <summary>Ends the current run: every object goes, engine state clears, PlayerPrefs are read again from
        /// their file, and the static fields of the given assemblies return to their initial values, as in a
        /// new process.</summary>
        public static void Reset(params Assembly[] assemblies)
        {
            foreach (var go in GameObject.all.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            GameObject.all.Clear();
            behaviours.Clear(); invokes.Clear(); destroyQueue.Clear(); nextFrame.Clear(); later.Clear();
            log.Clear(); errors.Clear();
            prefabHolder = null;
            fixedAccumulator = 0;
            Time.Reset(); Input.Reset(); PlayerPrefs.Reload(); Resources.Reset(); SceneManager.Reset(); SetScreen(1920, 1080);
            ResetStatics(typeof(EngineHost).Assembly.GetTypes().Where(t => t.Namespace == null || !t.Namespace.StartsWith("UnityEngine") || t.Namespace == "UnityEngine.Analytics"));
            foreach (var a in assemblies) ResetStatics(a.GetTypes());
        }

        // Static fields go back to their defaults, then the static initializer runs again (called through its
        // code pointer, since the runtime runs a type initializer only once).
        static unsafe void ResetStatics(IEnumerable<Type> types)
        {
            foreach (var type in types)
            {
                if (type.IsGenericTypeDefinition) continue;
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                if (type.TypeInitializer != null) ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
            }
        }
    }
}
