// Stand-in for UnityEngine.SceneManagement: a scene is the file StreamingAssets/Scenes/<name>, in the asset bundle text
// format (AssetBundleData.cs), each prefab in it one of the scene's root objects; the build order (build indexes) is
// the list of names in StreamingAssets/Scenes/build-order. LoadScene runs at the end of the frame: the objects not kept
// by DontDestroyOnLoad are destroyed, the scene's root objects are made, then sceneLoaded is raised. The host's first
// scene is made the same way at once (Open).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        public int handle => m_Handle;
        public string name => SceneManager.Info(m_Handle)?.name;
        /// <summary>
        /// Built from the name under Assets/Scenes in this stub, wherever the file really lies;
        /// Unity gives the scene asset's own project path.
        /// </summary>
        public string path => name == null ? "" : "Assets/Scenes/" + name + ".unity";
        public int buildIndex => SceneManager.Info(m_Handle)?.buildIndex ?? -1;
        public bool isLoaded => SceneManager.Info(m_Handle)?.loaded ?? false;
        public bool IsValid() => m_Handle != 0;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() { var me = this; return Engine.roots.Where(g => g.scene == me).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo { public string name; public int buildIndex; public bool loaded; }
        sealed class Pending { public string name; public int index; public LoadSceneMode mode; public AsyncOperation op; }

        static string[] s_Order;
        static readonly Dictionary<int, SceneInfo> s_Scenes = new Dictionary<int, SceneInfo>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        static int s_NextHandle = 1, s_Active;
        internal static double s_LoadTime;
        internal static readonly Scene dontDestroyScene = new Scene { m_Handle = -1 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static string PathOf(string name) => System.IO.Path.Combine(Application.streamingAssetsPath, "Scenes", name);

        /// <summary>The scene names in build order (the build-order file's lines, '#' comments).</summary>
        static string[] Order => s_Order ??= System.IO.File.Exists(PathOf("build-order"))
            ? System.IO.File.ReadAllLines(PathOf("build-order")).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToArray()
            : new string[0];

        /// <summary>The stand-in's own: makes the scene of that name (its file's root objects) the active one at once, as
        /// the player starts its first scene; false when there is no such scene file.</summary>
        public static bool Open(string sceneName)
        {
            if (!System.IO.File.Exists(PathOf(sceneName))) return false;
            s_Active = New(sceneName, Array.IndexOf(Order, sceneName)).m_Handle;
            s_LoadTime = Time.timeAsDouble;
            Build(sceneName);
            return true;
        }

        /// <summary>Each prefab of the scene's file, instantiated under its own name as a root object of the active scene.</summary>
        static void Build(string sceneName)
        {
            var file = AssetBundle.LoadFromFile(PathOf(sceneName));
            foreach (var root in file.GetAllAssetNames()) Object.Instantiate(file.LoadAsset<GameObject>(root)).name = root;
            file.Unload(false);
        }

        internal static SceneInfo Info(int handle) =>
            handle == -1 ? new SceneInfo { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true } :
            s_Scenes.TryGetValue(handle, out var i) ? i : null;

        static Scene New(string name, int index)
        {
            int h = s_NextHandle++;
            s_Scenes[h] = new SceneInfo { name = name, buildIndex = index, loaded = true };
            return new Scene { m_Handle = h };
        }

        public static Scene GetActiveScene()
        {
            // With no scene opened yet, this stub makes one named SampleScene on the first call; a
            // Unity player always starts with a scene from the build already loaded.
            if (s_Active == 0) s_Active = New("SampleScene", -1).m_Handle;
            return new Scene { m_Handle = s_Active };
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            s_Active = scene.m_Handle;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static int sceneCount => s_Scenes.Count(s => s.Value.loaded);
        public static int sceneCountInBuildSettings => Order.Length;
        public static Scene GetSceneAt(int index) => new Scene { m_Handle = s_Scenes.Where(s => s.Value.loaded).ElementAt(index).Key };
        public static Scene GetSceneByName(string name) => new Scene { m_Handle = s_Scenes.FirstOrDefault(s => s.Value.loaded && s.Value.name == name).Key };
        public static Scene GetSceneByBuildIndex(int index) => new Scene { m_Handle = s_Scenes.FirstOrDefault(s => s.Value.loaded && s.Value.buildIndex == index).Key };

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(sceneName, -1, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(null, sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Request(sceneName, -1, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(sceneName, -1, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Request(null, sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(null, sceneBuildIndex, mode);

        static AsyncOperation Request(string name, int index, LoadSceneMode mode)
        {
            if (name == null && index >= 0 && index < Order.Length) name = Order[index];
            if (name == null || !System.IO.File.Exists(PathOf(name)))
            {
                Debug.LogError(name != null
                    ? $"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."
                    : $"Cannot load scene: Invalid scene name (empty string) and invalid build index {index}");
                return null;
            }
            var p = new Pending { name = name, index = Array.IndexOf(Order, name), mode = mode, op = new AsyncOperation() };
            s_Pending.Add(p);
            return p.op;
        }

        /// <summary>End of frame: carries out the requested loads whose activation is allowed.</summary>
        internal static void ProcessLoads()
        {
            foreach (var p in s_Pending.ToArray())
            {
                if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; continue; }
                s_Pending.Remove(p);
                if (p.mode == LoadSceneMode.Single)
                {
                    foreach (var r in Engine.roots.ToArray())
                        if (!r.m_DontDestroy) Engine.DestroyNow(r);
                    foreach (var old in s_Scenes.Where(s => s.Value.loaded).ToArray())
                    {
                        old.Value.loaded = false;
                        Guard(() => sceneUnloaded?.Invoke(new Scene { m_Handle = old.Key }));
                    }
                }
                var scene = New(p.name, p.index);
                var before = GetActiveScene();
                s_Active = scene.m_Handle;   // the scene's objects go into the new scene
                s_LoadTime = Time.timeAsDouble;
                Guard(() => Build(p.name));
                if (p.mode == LoadSceneMode.Additive) s_Active = before.m_Handle;
                if (before != GetActiveScene()) Guard(() => activeSceneChanged?.Invoke(before, scene));
                Guard(() => sceneLoaded?.Invoke(scene, p.mode));
                p.op.Finish();
            }
        }

        static void Guard(Action a) { try { a?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }

        internal static void Reset()
        {
            s_Order = null; s_Scenes.Clear(); s_Pending.Clear();
            s_Active = 0; s_LoadTime = 0;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }
}
