// Stand-in for UnityEngine.Object: instance ids, Unity's null rules for destroyed objects, Destroy (end of frame,
// optional delay), DestroyImmediate, DontDestroyOnLoad, Instantiate (whole hierarchies, references remapped to the
// clone's own objects) and FindObject(s)OfType over live objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_NextId;
        [NonSerialized] internal int m_InstanceID = NewInstanceID();
        [NonSerialized] internal bool m_Destroyed, m_Destroying;
        [NonSerialized] string m_Name;
        [NonSerialized] public HideFlags hideFlags;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;
        public int GetInstanceID() => m_InstanceID;
        internal Object CloneShallow() { var o = (Object)MemberwiseClone(); o.m_InstanceID = NewInstanceID(); o.m_Destroyed = o.m_Destroying = false; return o; }
        internal static int NewInstanceID() => System.Threading.Interlocked.Increment(ref s_NextId);
        /// <summary>For objects and components that hold state the field copy leaves shared or leaves out.</summary>
        internal virtual void AfterClone(Object original) { }
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            Engine.pendingDestroy.Add((obj, Time.time + Math.Max(0, t)));
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// The flag is ignored in this stub, so an asset is destroyed either way; Unity refuses to
        /// destroy an asset and logs an error unless allowDestroyingAssets is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_DontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, false, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => Find(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Find(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Find(type, false).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Find(type, includeInactive).ToArray();

        /// <summary>
        /// This stub searches only GameObjects and their components, so a ScriptableObject instance
        /// is never found; Unity's FindObjectsOfType can also return such loaded objects.
        /// </summary>
        static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var go in Engine.gameObjects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }
    }

    /// <summary>Instantiate: clones GameObject hierarchies (fields copied by Unity's serialization rules, references into
    /// the copied hierarchy remapped) and other objects (a copy of their fields).</summary>
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = original.CloneShallow();
                var copyMap = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                Serial.CopyFields(original, copy, copyMap, 0);
                copy.AfterClone(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcRoot = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(srcRoot, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src)
                {
                    Serial.CopyFields(src, pair.Value, map, 0);
                    pair.Value.AfterClone(src);
                    Serial.FillDefaults(pair.Value, 0);
                }
            root.name = srcRoot.name + "(Clone)";
            var t = root.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldStays) { t.position = srcRoot.transform.position; t.rotation = srcRoot.transform.rotation; }
            }
            else if (srcRoot.transform.parent != null)
            {
                t.position = srcRoot.transform.position;
                t.rotation = srcRoot.transform.rotation;
            }
            // Made as an asset (no lifecycle) until whole, then brought to life: Awake/OnEnable in hierarchy order.
            var all = new List<GameObject>();
            Engine.Collect(root, all, false);
            foreach (var go in all) go.m_IsAsset = false;
            if (t.parent == null) Engine.roots.Add(root);
            foreach (var go in all) Engine.Register(go);
            if (root.activeInHierarchy) Engine.ActivationChanged(root, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, true);
            if (src.transform is RectTransform) dst.AddComponent(typeof(RectTransform));
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            foreach (var c in src.components)
                if (!(c is Transform) && !c.m_Destroyed) map[c] = dst.AttachNew(c.GetType());
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(dst.transform, false);
            return dst;
        }
    }
}
