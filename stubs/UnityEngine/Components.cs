// Stand-in for the Unity engine's built-in components and assets. No drawing, sound or physics: a Camera
// renders nothing, an AudioSource plays nothing, a Rigidbody keeps the velocity and forces it is given. The
// Animator plays the clips the host gives it (EngineHost.AddClip) and sends their animation events as messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Vehicle", "Driver", "Ground", "Pickup", "Preview", "Traffic" };
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName) is int i && i >= 0 && layerName != "" ? i : -1; }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        public void Encapsulate(Vector3 point) { SetMinMax(Min(min, point), Max(max, point)); }
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        public bool Contains(Vector3 p) { return p.x >= min.x && p.y >= min.y && p.z >= min.z && p.x <= max.x && p.y <= max.y && p.z <= max.z; }
        static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)); }
        static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)); }
    }

    // Assets. Placeholders stand for the missing art: blank, with a size where the code reads one.
    public class Texture : Object
    {
        public virtual int width { get; set; } = 4;
        public virtual int height { get; set; } = 4;
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, RGB565 = 4, ARGB1555 = 6, Default = 7 }

    public class Texture2D : Texture
    {
        Color[] pixels = new Color[16];
        public Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { base.width = width; base.height = height; pixels = new Color[width * height]; this.format = format; }
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        /// <summary>
        /// Each read builds a new 4×4 white texture, whereas Unity returns one shared built-in
        /// texture.
        /// </summary>
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); return t; } }
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public void SetPixel(int x, int y, Color c) { pixels[y * width + x] = c; }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        /// <summary>
        /// This stub copies nothing, so the pixels stay as they were; Unity reads them from the
        /// active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }
        /// <summary>
        /// Always empty in this stub; Unity returns the texture's pixel bytes.
        /// </summary>
        public byte[] GetRawTextureData() { return Array.Empty<byte>(); }

        // PNG, 8-bit RGBA, rows top first (Unity's rows go bottom first).
        public byte[] EncodeToPNG()
        {
            var raw = new System.IO.MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) { Color32 c = GetPixel(x, y); raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4); }
            }
            var png = new System.IO.MemoryStream();
            png.Write(PngSignature, 0, 8);
            Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            var packed = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(packed, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(z);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Reads a PNG as EncodeToPNG writes it (8-bit RGBA, no row filters); false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 33 || !data.Take(8).SequenceEqual(PngSignature) || data[24] != 8 || data[25] != 6) return false;
            int w = ReadBigEndian(data, 16), h = ReadBigEndian(data, 20);
            var packed = new System.IO.MemoryStream();
            for (int at = 8; at + 8 <= data.Length; )
            {
                int length = ReadBigEndian(data, at);
                if (System.Text.Encoding.ASCII.GetString(data, at + 4, 4) == "IDAT") packed.Write(data, at + 8, length);
                at += 12 + length;
            }
            packed.Position = 0;
            var raw = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(packed, System.IO.Compression.CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] rows = raw.ToArray();
            if (rows.Length < h * (w * 4 + 1)) return false;
            Resize(w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = (h - 1 - y) * (w * 4 + 1) + 1 + x * 4;
                    SetPixel(x, y, new Color32(rows[i], rows[i + 1], rows[i + 2], rows[i + 3]));
                }
            return true;
        }

        static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
        static int ReadBigEndian(byte[] d, int at) { return d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]; }
        static void Chunk(System.IO.Stream png, string type, byte[] body)
        {
            byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
            png.Write(BigEndian(body.Length), 0, 4);
            png.Write(typed, 0, typed.Length);
            png.Write(BigEndian((int)~crc), 0, 4);
        }
        /// <summary>
        /// The bytes are ignored and the pixels stay as they were; Unity fills the texture from
        /// them.
        /// </summary>
        public void LoadRawTextureData(byte[] data) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool Create() { return true; }
        public void Release() { }
        public bool IsCreated() { return true; }
        /// <summary>
        /// Always a new texture, and ReleaseTemporary frees nothing; Unity pools temporary textures
        /// and may hand back one that was released.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) { return new RenderTexture(width, height, depthBuffer); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D(4, 4);
        public Rect rect { get; private set; } = new Rect(0, 0, 4, 4);
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Never null in this stub: any name gives a new shader, while Unity gives null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        /// <summary>
        /// This is built on string.GetHashCode; Unity assigns its own ID to each property name, so
        /// the values differ from Unity's.
        /// </summary>
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.properties) properties[p.Key] = p.Value; }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public int renderQueue { get; set; }
        /// <summary>
        /// True only for properties set on this material; Unity asks the shader whether it declares
        /// the property.
        /// </summary>
        public bool HasProperty(string name) { return properties.ContainsKey(name); }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return properties.TryGetValue(name, out var v) ? (float)v : 0f; }
        public void SetInt(string name, int value) { properties[name] = (float)value; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return properties.TryGetValue(name, out var v) ? (Color)v : Color.white; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return properties.TryGetValue(name, out var v) ? (Texture)v : null; }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int vertexCount { get { return vertices.Length; } }
        /// <summary>
        /// The normals are left as they are; Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; triangles = new int[0]; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; } = 1f;
    }

    // Components.
    public class MeshFilter : Component
    {
        Mesh meshValue;
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// On first read this returns sharedMesh itself, so edits reach every user of that mesh;
        /// Unity's first read gives this filter its own copy.
        /// </summary>
        public Mesh mesh { get { return meshValue ?? (meshValue = sharedMesh ?? new Mesh()); } set { meshValue = value; } }
    }

    public class Renderer : Component
    {
        internal bool enabledValue = true;
        Material[] materialsValue = { new Material() };
        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
        /// <summary>
        /// Always false in this stub; Unity reports whether any camera renders the object.
        /// </summary>
        public bool isVisible { get { return false; } }
        /// <summary>The art is missing: a renderer covers its object's unit cube, scaled.</summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        /// <summary>
        /// This is the same Material object that sharedMaterial returns; Unity's material read
        /// gives this renderer its own copy.
        /// </summary>
        public Material material { get { return materialsValue.Length > 0 ? materialsValue[0] : null; } set { materialsValue = new[] { value }; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return materialsValue; } set { materialsValue = value; } }
        public Material[] sharedMaterials { get { return materialsValue; } set { materialsValue = value; } }
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
    }
    public class LineRenderer : Renderer { public int positionCount { get; set; } public void SetPosition(int index, Vector3 position) { } }
    public class TrailRenderer : Renderer { public float time { get; set; } public void Clear() { } }
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }
        public void Emit(int count) { }
    }

    public enum LightType { Spot, Directional, Point }
    public class Light : Behaviour
    {
        public int cullingMask { get; set; } = -1;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightType type { get; set; } = LightType.Directional;
        public float range { get; set; } = 10f;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// The camera's rect is ignored, though Unity scales pixelWidth and pixelHeight by it: a
        /// rect width of 0.5 on a 1080-pixel-wide screen gives 540 in Unity but 1080 here.
        /// </summary>
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        /// <summary>Draws nothing: there is no renderer.</summary>
        public void Render() { }

        // Perspective projection through the camera's transform, as Unity's ViewportToWorldPoint does.
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            if (orthographic)
                return transform.TransformPoint(new Vector3((p.x - 0.5f) * 2f * orthographicSize * aspect, (p.y - 0.5f) * 2f * orthographicSize, p.z));
            float h = 2f * p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return transform.position + transform.rotation * new Vector3((p.x - 0.5f) * h * aspect, (p.y - 0.5f) * h, p.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            if (orthographic)
                return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
            float h = 2f * local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return h == 0 ? new Vector3(0.5f, 0.5f, 0) : new Vector3(local.x / (h * aspect) + 0.5f, local.y / h + 0.5f, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z)); }
        public Vector3 WorldToScreenPoint(Vector3 w) { var v = WorldToViewportPoint(w); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

    /// <summary>Keeps the velocity it is set and the forces it is given; nothing integrates positions.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        /// <summary>The forces given since the last physics step, as Unity accumulates them.</summary>
        public Vector3 accumulatedForce { get; private set; }
        /// <summary>
        /// Velocity changes at once in this stub; Unity applies forces during the next physics
        /// step. For example, ForceMode.Force with (0, 10, 0), mass 2 and fixedDeltaTime 0.02 adds
        /// (0, 0.1, 0) to velocity.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            accumulatedForce += force;
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (dt / mass); break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
        /// <summary>
        /// The transform moves at once; Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) { transform.position = p; }
        public void MoveRotation(Quaternion r) { transform.rotation = r; }
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
    public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; public Vector3 center { get; set; } }
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } public bool convex { get; set; } }
    public class Collision
    {
        public Collider collider { get; set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Vector3 relativeVelocity { get; set; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
    /// <summary>Plays nothing: isPlaying follows Play and Stop.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// This never advances; in Unity the time follows playback.
        /// </summary>
        public float time { get; set; }
        public void Play() { isPlaying = clip != null; }
        public void Play(ulong delay) { Play(); }
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) { return stateName == name; }
        public int shortNameHash { get { return Animator.StringToHash(stateName ?? ""); } }
        /// <summary>
        /// This is the same as shortNameHash here; Unity's full path hash includes the layer name.
        /// </summary>
        public int fullPathHash { get { return shortNameHash; } }
    }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }
    public class RuntimeAnimatorController : Object { }

    /// <summary>Plays host-given clips: the first one added is the entry state, played whenever the animator is
    /// enabled; a trigger or Play names another. At a clip's end its events are sent as messages to the object.</summary>
    public class Animator : Behaviour
    {
        internal class Clip { public string name; public float length; public string[] events; public string next; }
        internal readonly List<Clip> clips = new List<Clip>();
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        Clip current, last;
        float clipTime;
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public bool isInitialized { get { return true; } }
        /// <summary>
        /// This uses string.GetHashCode, so hashes differ from Unity's; Play(int) matches clips
        /// with this same function.
        /// </summary>
        public static int StringToHash(string name) { return name.GetHashCode(); }

        internal void Add(string name, float length, string[] events, string next)
        {
            clips.Add(new Clip { name = name, length = length, events = events, next = next });
        }

        void OnEnable() { if (clips.Count > 0) Begin(clips[0]); }

        void Begin(Clip clip) { current = clip; clipTime = 0f; }
        bool Begin(string name)
        {
            var clip = clips.FirstOrDefault(c => c.name == name);
            if (clip == null) return false;
            Begin(clip);
            return true;
        }

        void Update()
        {
            if (current == null) return;
            clipTime += (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
            if (clipTime < current.length) return;
            var ended = last = current;
            // Unlike Unity, a clip with no next state does not stay or loop: current becomes null,
            // and nothing plays until a trigger, a Play call or a re-enable.
            current = ended.next != null ? clips.FirstOrDefault(c => c.name == ended.next) : null;
            clipTime = 0f;
            foreach (var e in ended.events) gameObject.SendMessage(e, null, SendMessageOptions.DontRequireReceiver);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = current ?? last;
            if (clip == null) return new AnimatorStateInfo { length = 0f, normalizedTime = 1f };
            // After a clip with no next state ends, it is still reported, at normalizedTime 1; in
            // Unity the finished state stays current and normalizedTime keeps growing past 1.
            return new AnimatorStateInfo { stateName = clip.name, length = clip.length, normalizedTime = current == null ? 1f : clipTime / Mathf.Max(clip.length, 1e-6f) };
        }

        /// <summary>
        /// This jumps straight to the clip named like the trigger, and no parameter is kept; Unity
        /// sets the trigger for the controller's transitions to use.
        /// </summary>
        public void SetTrigger(string name) { if (isActiveAndEnabled) Begin(name); }
        public void ResetTrigger(string name) { }
        /// <summary>
        /// Layer and normalizedTime are ignored, so the clip always starts from its beginning.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { Begin(stateName); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { var c = clips.FirstOrDefault(x => StringToHash(x.name) == stateNameHash); if (c != null) Begin(c); }
        /// <summary>
        /// Setting true also starts the clip of that name; in Unity a bool only changes a
        /// parameter.
        /// </summary>
        public void SetBool(string name, bool value) { parameters[name] = value ? 1 : 0; if (value) Begin(name); }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out var v) && v != 0; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return parameters.TryGetValue(name, out var v) ? v : 0f; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { return parameters.TryGetValue(name, out var v) ? (int)v : 0; }
        /// <summary>
        /// No clip is left current, so nothing plays until the animator is re-enabled or told to
        /// play; Unity returns to the entry state.
        /// </summary>
        public void Rebind() { current = null; last = null; }
    }

    public static partial class EngineHost
    {
        /// <summary>Gives an Animator a clip: a state or trigger name, its length in seconds, the animation events
        /// sent at its end, and optionally the state that follows it. The first clip is the entry state.</summary>
        public static void AddClip(Animator animator, string name, float length, params string[] events) { animator.Add(name, length, events, null); }
        public static void AddClip(Animator animator, string name, float length, string next, string[] events) { animator.Add(name, length, events, next); }
    }
}
