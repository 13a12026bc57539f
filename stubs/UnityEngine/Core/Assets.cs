// Stand-in for UnityEngine's asset types and loading: Texture/Texture2D/RenderTexture, Sprite, Material, Shader, Font,
// TextAsset, ScriptableObject, Resources (assets registered with the stand-in's own Resources.Register or read as text),
// AssetBundle (a text file of prefabs, AssetBundleData.cs), Camera and Canvas.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        /// <summary>
        /// Always 1 here, whatever the size, unlike Unity, which counts the texture's mip levels.
        /// </summary>
        public int mipmapCount => 1;
        public Vector2 texelSize => new Vector2(m_Width == 0 ? 0 : 1f / m_Width, m_Height == 0 ? 0 : 1f / m_Height);
    }

    /// <summary>A texture with real pixels (Color32), sized from the PNG/JPEG header by LoadImage (the pixels of a
    /// loaded image are not decoded; they read as white).</summary>
    public class Texture2D : Texture
    {
        Color32[] m_Pixels;
        internal byte[] m_ImageData;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        /// <summary>
        /// Always true here, even after Apply with makeNoLongerReadable, which Unity honours by
        /// making the pixels unreadable.
        /// </summary>
        public bool isReadable => true;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_Width = width; m_Height = height; format = textureFormat; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public static Texture2D whiteTexture => Filled(Color.white, "UnityWhite");
        public static Texture2D blackTexture => Filled(Color.black, "UnityBlack");
        static Texture2D Filled(Color c, string n) { var t = new Texture2D(4, 4) { name = n }; t.SetPixels(Enumerable.Repeat(c, 16).ToArray()); return t; }

        Color32[] Pixels => m_Pixels != null && m_Pixels.Length == m_Width * m_Height ? m_Pixels : m_Pixels = Enumerable.Repeat(new Color32(255, 255, 255, 255), m_Width * m_Height).ToArray();
        public Color GetPixel(int x, int y) => Pixels[Math.Clamp(y, 0, m_Height - 1) * m_Width + Math.Clamp(x, 0, m_Width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) Pixels[y * m_Width + x] = c; }
        public Color[] GetPixels() => Pixels.Select(p => (Color)p).ToArray();
        public void SetPixels(Color[] colors) { var p = Pixels; for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i]; }
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void SetPixels32(Color32[] colors) { var p = Pixels; Array.Copy(colors, p, Math.Min(colors.Length, p.Length)); }
        /// <summary>
        /// Apply does nothing here; Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Reinitialize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = null; return true; }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        /// <summary>
        /// Leaves the texture unchanged, unlike Unity, which copies pixels from the active render
        /// target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ImageSize(data, out int w, out int h)) { Reinitialize(8, 8); return false; }
            Reinitialize(w, h);
            m_ImageData = data;
            return true;
        }
        /// <summary>
        /// Returns the bytes last given to LoadImage unchanged (JPEG bytes stay JPEG, and null if
        /// none were loaded), so SetPixel edits never show; Unity encodes the current pixels as
        /// PNG.
        /// </summary>
        public byte[] EncodeToPNG() => m_ImageData;

        /// <summary>Width and height from a PNG (IHDR) or JPEG (SOFn) header.</summary>
        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 8 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int marker = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = d[i + 5] << 8 | d[i + 6];
                    w = d[i + 7] << 8 | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + (marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7) ? 0 : len);
            }
            return false;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        bool m_Created;
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public bool Create() => m_Created = true;
        public bool IsCreated() => m_Created;
        public void Release() => m_Created = false;
        public void DiscardContents() { }
        /// <summary>
        /// Always a new texture here; Unity reuses pooled ones.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, 0, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, int meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture?.name ?? "" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        /// <summary>
        /// Never null here: any name gives a new shader, whereas Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        /// <summary>
        /// IDs count up from 1 in order of first use, so they differ from Unity's values and can
        /// change from run to run if names come in another order.
        /// </summary>
        public static int PropertyToID(string name) { lock (s_Ids) return s_Ids.TryGetValue(name, out int id) ? id : s_Ids[name] = s_Ids.Count + 1; }
        internal static string NameOf(int id) { lock (s_Ids) return s_Ids.FirstOrDefault(p => p.Value == id).Key ?? id.ToString(); }
    }

    /// <summary>A material keeps the properties set on it by name.</summary>
    public class Material : Object
    {
        Dictionary<string, object> m_Props = new Dictionary<string, object>();
        HashSet<string> m_Keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; m_Props = new Dictionary<string, object>(source.m_Props); m_Keywords = new HashSet<string>(source.m_Keywords); }
        internal override void AfterClone(Object original) { m_Props = new Dictionary<string, object>(m_Props); m_Keywords = new HashSet<string>(m_Keywords); }

        T Get<T>(string n, T d) => m_Props.TryGetValue(n, out var v) && v is T t ? t : d;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// True only for properties set on this material, unlike Unity, which asks the shader.
        /// </summary>
        public bool HasProperty(string n) => m_Props.ContainsKey(n);
        public bool HasProperty(int id) => HasProperty(Shader.NameOf(id));
        public void SetFloat(string n, float v) => m_Props[n] = v;
        public void SetFloat(int id, float v) => SetFloat(Shader.NameOf(id), v);
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public void SetInt(string n, int v) => m_Props[n] = (float)v;
        public int GetInt(string n) => (int)Get(n, 0f);
        public void SetColor(string n, Color v) => m_Props[n] = v;
        public void SetColor(int id, Color v) => SetColor(Shader.NameOf(id), v);
        public Color GetColor(string n) => Get(n, Color.white);
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetVector(string n, Vector4 v) => m_Props[n] = v;
        public void SetVector(int id, Vector4 v) => SetVector(Shader.NameOf(id), v);
        public Vector4 GetVector(string n) => Get(n, Vector4.zero);
        public void SetTexture(string n, Texture v) => m_Props[n] = v;
        public void SetTexture(int id, Texture v) => SetTexture(Shader.NameOf(id), v);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public Texture GetTexture(int id) => GetTexture(Shader.NameOf(id));
        public void EnableKeyword(string k) => m_Keywords.Add(k);
        public void DisableKeyword(string k) => m_Keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => m_Keywords.Contains(k);
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public bool dynamic => true;
        public int fontSize { get; set; } = 16;
        public string[] fontNames { get; set; } = new string[0];
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public long dataSize => m_Bytes.Length;
        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className) =>
            CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null));
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var so = (ScriptableObject)Serial.CreateInstance(type);
            so.name = "";
            Engine.Call(so, "Awake");
            Engine.Call(so, "OnEnable");
            return so;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>Assets by path: those registered through the stand-in's own Resources.Register, and prefabs read from
    /// StreamingAssets/Resources text files.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> s_Builtin = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The stand-in's own hook: makes an asset loadable at a Resources path (no extension, '/' separated).
        /// A GameObject made in code becomes a prefab: it leaves the scene and its components stop running.</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) Engine.MakeAsset(go);
            s_Assets[path] = asset;
        }

        static Object Pick(Object o, Type type) =>
            o == null ? null : type.IsInstanceOfType(o) ? o :
            o is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance) => s_Assets.TryGetValue(path, out var o) || (o = FromText(path)) != null ? Pick(o, systemTypeInstance) : null;

        /// <summary>A prefab of the stand-in's text format (AssetBundleData.cs): "Prefabs/X" is prefab X of the file
        /// StreamingAssets/Resources/Prefabs.</summary>
        static Object FromText(string path)
        {
            int i = path.LastIndexOf('/');
            var file = Path.Combine(Application.streamingAssetsPath ?? "", "Resources", i < 0 ? "_" : path.Substring(0, i));
            if (!File.Exists(file) || !AssetBundleData.Read(File.ReadAllBytes(file)).TryGetValue(path.Substring(i + 1), out var lines)) return null;
            return s_Assets[path] = AssetBundleData.Build(path.Substring(i + 1), lines);
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/') + "/";
            return s_Assets.Where(p => path.Length == 0 || p.Key.Equals(path, StringComparison.OrdinalIgnoreCase) || p.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                           .Select(p => Pick(p.Value, systemTypeInstance)).Where(o => o != null).ToArray();
        }
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        /// <summary>
        /// Loads at once and returns a finished request, where Unity completes it over later
        /// frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) { var r = new ResourceRequest { asset = Load(path, type) }; r.Finish(); return r; }
        /// <summary>
        /// Does nothing here; Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }

        /// <summary>The built-in fonts (Arial.ttf, LegacyRuntime.ttf); other built-in resources are not here.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        public static Object GetBuiltinResource(Type type, string path)
        {
            if (s_Builtin.TryGetValue(path, out var o)) return o;
            if (type == typeof(Font) && path.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase))
                return s_Builtin[path] = new Font(Path.GetFileNameWithoutExtension(path));
            Debug.LogError($"The resource {path} could not be loaded from the resource file!");
            return null;
        }
        internal static void Reset() { s_Assets.Clear(); s_Builtin.Clear(); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; } = new Object[0];
    }

    /// <summary>An opened bundle file: its prefabs as text (AssetBundleData.cs), each built as an asset when first loaded.</summary>
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        internal byte[] m_Data;
        Dictionary<string, List<string>> m_Prefabs;
        readonly Dictionary<string, GameObject> m_Built = new Dictionary<string, GameObject>();
        public bool isStreamedSceneAssetBundle => false;

        static AssetBundle Open(byte[] data, string name)
        {
            var b = new AssetBundle { m_Data = data, name = name, m_Prefabs = AssetBundleData.Read(data) };
            s_Loaded.Add(b);
            return b;
        }
        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);
        /// <summary>
        /// The crc and offset are ignored: the whole file is read with no check, unlike Unity,
        /// which checks the crc and starts reading at the offset.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path)) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
            return Open(File.ReadAllBytes(path), Path.GetFileName(path));
        }
        public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, 0);
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            if (binary == null || binary.Length == 0) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
            return Open(binary, "");
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { var r = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) }; r.Finish(); return r; }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => LoadFromFileAsync(path);
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { var r = new AssetBundleCreateRequest { assetBundle = LoadFromMemory(binary) }; r.Finish(); return r; }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) => LoadFromMemoryAsync(binary);
        public static AssetBundle[] GetAllLoadedAssetBundles() => s_Loaded.ToArray();
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in s_Loaded.ToArray()) b.Unload(unloadAllObjects); }

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type)
        {
            if (m_Data == null || !m_Prefabs.TryGetValue(name ?? "", out var lines)) return null;
            if (!m_Built.TryGetValue(name, out var go) || go == null) m_Built[name] = go = AssetBundleData.Build(name, lines);
            return type.IsInstanceOfType(go) ? go : typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }
        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();
        public Object[] LoadAllAssets(Type type) => GetAllAssetNames().Select(n => LoadAsset(n, type)).Where(o => o != null).ToArray();
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { var r = new AssetBundleRequest { asset = LoadAsset(name, type) }; r.Finish(); return r; }
        public string[] GetAllAssetNames() => m_Prefabs?.Keys.ToArray() ?? new string[0];
        public bool Contains(string name) => m_Prefabs != null && m_Prefabs.ContainsKey(name ?? "");
        /// <summary>
        /// unloadAllLoadedObjects is ignored, so prefabs already built stay, whereas Unity destroys
        /// them when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { s_Loaded.Remove(this); m_Data = null; m_Destroyed = true; }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => Engine.behaviours.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera") && !c.m_Destroyed);
        public static Camera current => main;
        public static Camera[] allCameras => Engine.behaviours.OfType<Camera>().Where(c => c.isActiveAndEnabled && !c.m_Destroyed).ToArray();
        public static int allCamerasCount => allCameras.Length;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect { get => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        float m_Aspect = -1;
        public float aspect { get => m_Aspect > 0 ? m_Aspect : pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = -1;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public float depth { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        /// <summary>
        /// Draws nothing; Unity renders the camera's view.
        /// </summary>
        public void Render() { }

        /// <summary>World point to screen pixels (z: distance in front of the camera), orthographic or perspective.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = orthographic ? orthographicSize : Math.Max(l.z, 1e-5f) * (float)Math.Tan(fieldOfView * Math.PI / 360);
            return new Vector3(0.5f + l.x / (h * aspect) / 2, 0.5f + l.y / h / 2, l.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>A root canvas in screen space sizes its RectTransform to the screen (divided by scaleFactor), as Unity does.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float planeDistance { get; set; } = 100;
        public float scaleFactor { get; set; } = 1;
        public float referencePixelsPerUnit { get; set; } = 100;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool pixelPerfect { get; set; }
        public int targetDisplay { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;
        public Canvas rootCanvas { get { var r = this; foreach (var c in GetComponentsInParent<Canvas>(true)) r = c; return r; } }
        /// <summary>
        /// Does nothing here; Unity brings canvas layouts up to date.
        /// </summary>
        public static void ForceUpdateCanvases() { }

        void Awake() => FitScreen();
        void LateUpdate() => FitScreen();
        void FitScreen()
        {
            if (renderMode == RenderMode.WorldSpace || !isRootCanvas || !(transform is RectTransform rt)) return;
            float s = scaleFactor <= 0 ? 1 : scaleFactor;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            rt.anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            rt.localScale = new Vector3(s, s, s);
        }
    }

    /// <summary>Low-level drawing: the stand-in has no renderer, so there is no pixel to clear.</summary>
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}
