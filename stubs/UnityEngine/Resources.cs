// Stand-in for the Unity engine's Resources and assets. Text and data come from the output folder's
// Resources/ (copied from src/Resources); a ScriptableObject is read from a JSON file there, field by field;
// prefabs are registered by the host; missing art (Sprite, Texture2D, AudioClip, Material, Mesh) is a blank
// placeholder. JsonUtility reads and writes the same field-by-field JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }
        /// <summary>
        /// A type in this list always gets a new blank object in this stub, even when nothing is
        /// registered or stored at the path, whereas Unity's Resources.Load returns null when no
        /// asset exists there.
        /// </summary>
        static readonly Type[] art = { typeof(Sprite), typeof(Texture2D), typeof(Texture), typeof(AudioClip), typeof(Material), typeof(Mesh) };

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            string key = path;
            if (loaded.TryGetValue(key, out var cached) && cached != null && type.IsInstanceOfType(cached)) return cached;
            Object result = null;
            if (registered.TryGetValue(path, out var reg) && type.IsInstanceOfType(reg)) result = reg;
            else if (registered.TryGetValue(path, out reg) && reg is GameObject prefab && typeof(Component).IsAssignableFrom(type)) result = prefab.GetComponent(type);
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && FileFor(path, ".json") is string json)
                result = JsonUtility.LoadAsset(JsonNode.Parse(File.ReadAllText(json)), type);
            else if ((type == typeof(TextAsset) || type == typeof(Object)) && FileFor(path, ".txt", ".json", ".bytes", ".csv", ".xml") is string file)
                result = new TextAsset(File.ReadAllBytes(file));
            else if (art.Contains(type))
                result = (Object)Activator.CreateInstance(type, true);
            if (result != null && string.IsNullOrEmpty(result.name)) result.name = Path.GetFileName(path);
            if (result != null) loaded[key] = result;
            return result;
        }

        static string FileFor(string path, params string[] extensions)
        {
            foreach (var ext in extensions)
            {
                var f = Path.Combine(Root, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            var found = new List<T>();
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir).OrderBy(f => f))
                    if (Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/')) is T t && !found.Contains(t)) found.Add(t);
            found.AddRange(registered.Where(p => p.Key.StartsWith(path + "/") && p.Value is T).Select(p => (T)p.Value));
            return found.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// The asset is loaded at once inside this call and only isDone waits for the next frame,
        /// whereas Unity loads the asset in the background and the request finishes when that load
        /// does.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            request.asset = Load(path, type);
            EngineHost.CompleteNextFrame(request);
            return request;
        }

        /// <summary>
        /// This stub frees nothing, and every asset stays in the load cache, whereas Unity unloads
        /// the assets that nothing references any more.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            EngineHost.CompleteNextFrame(op);
            return op;
        }
        /// <summary>
        /// The body is empty in this stub, unlike Unity, which unloads the given asset from memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
        internal static void Reset() { registered.Clear(); loaded.Clear(); }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this(new byte[0]) { }
        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        /// <summary>
        /// A ScriptableObject type is created and filled here, whereas Unity's FromJson refuses
        /// types derived from UnityEngine.Object and needs FromJsonOverwrite on an existing
        /// instance for them.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            object target = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);
            Fill(JsonNode.Parse(json), target);
            return target;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) { Fill(JsonNode.Parse(json), objectToOverwrite); }
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint) { return ToNode(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint }); }

        // A ScriptableObject asset, in its own file or inline as a sub-asset; m_Script names its class when it
        // is a subclass of the type asked for.
        internal static ScriptableObject LoadAsset(JsonNode node, Type type)
        {
            var script = node["m_Script"]?.GetValue<string>();
            var asset = ScriptableObject.CreateInstance(script == null ? type : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(script)).First(t => t != null));
            Fill(node, asset);
            return asset;
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var fields = new List<FieldInfo>();
            for (; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)));
            return fields;
        }

        static void Fill(JsonNode node, object target)
        {
            if (!(node is JsonObject obj)) return;
            if (target is Object o && obj.TryGetPropertyValue("m_Name", out var assetName)) o.name = assetName.GetValue<string>();
            foreach (var f in Fields(target.GetType()))
                if (obj.TryGetPropertyValue(f.Name, out var value))
                    f.SetValue(target, Convert(value, f.FieldType, f.GetValue(target)));
        }

        static object Convert(JsonNode node, Type type, object existing = null)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return node.GetValue<JsonElement>().ToString();
            if (type.IsEnum)
            {
                var e = node.GetValue<JsonElement>();
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
            }
            if (type == typeof(bool)) return node.GetValue<JsonElement>().ValueKind == JsonValueKind.True || node.GetValue<JsonElement>().ValueKind == JsonValueKind.Number && node.GetValue<JsonElement>().GetDouble() != 0;
            if (type.IsPrimitive) return System.Convert.ChangeType(node.GetValue<JsonElement>().GetDouble(), type);
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (node is JsonValue) return Resources.Load(node.GetValue<JsonElement>().GetString(), type);
                return typeof(ScriptableObject).IsAssignableFrom(type) ? LoadAsset(node, type) : null;
            }
            if (type.IsArray)
            {
                var items = node.AsArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Convert(items[i], type.GetElementType()), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in node.AsArray()) list.Add(Convert(item, type.GetGenericArguments()[0]));
                return list;
            }
            object result = existing ?? Activator.CreateInstance(type, true);
            Fill(node, result);
            return result;
        }

        static JsonNode ToNode(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(System.Convert.ToInt64(e));
                // An asset reference is written as its name in this stub, whereas Unity's
                // JsonUtility writes such a reference as its instance ID.
                case Object o: return JsonValue.Create(o.name);
                case IEnumerable items:
                    var array = new JsonArray();
                    foreach (var item in items) array.Add(ToNode(item));
                    return array;
            }
            if (value.GetType().IsPrimitive) return JsonValue.Create(System.Convert.ToDouble(value));
            var obj = new JsonObject();
            foreach (var f in Fields(value.GetType())) obj[f.Name] = ToNode(f.GetValue(value));
            return obj;
        }
    }
}
