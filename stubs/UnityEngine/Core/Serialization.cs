// Stand-in for Unity's serialization rules as the game meets them: Instantiate's field copy, JsonUtility (handed on to
// Newtonsoft.Json with a resolver that keeps Unity's rules) and PlayerPrefs (a JSON file under persistentDataPath).
// Unity's rules: public or [SerializeField] instance fields, not [NonSerialized], static, const or readonly, of a
// serializable type (primitives, enums, strings, engine structs, UnityEngine.Object references, [Serializable]
// classes and structs, and arrays/List<T> of those); no properties, no dictionaries.
#pragma warning disable SYSLIB0050 // Unity's [Serializable]/[NonSerialized] markers are read here, not used for formatting
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    static class Serial
    {
        static readonly Assembly s_Stubs = typeof(Object).Assembly;
        static readonly Dictionary<(Type, bool), FieldInfo[]> s_Fields = new Dictionary<(Type, bool), FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();

        internal static object CreateInstance(Type t)
        {
            object o;
            try { o = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { o = RuntimeHelpers.GetUninitializedObject(t); }
            if (o is Object u && u.m_InstanceID == 0) u.m_InstanceID = Object.NewInstanceID();
            return o;
        }

        /// <summary>Fields Unity would serialize; for fields the stand-ins declare (engine types keep their state
        /// natively in Unity), every instance field of a serializable type (or of type object) that is not [NonSerialized].</summary>
        internal static FieldInfo[] Fields(Type type, bool unityRulesOnly)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue((type, unityRulesOnly), out var found)) return found;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool stub = !unityRulesOnly && t.Assembly == s_Stubs;
                        if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || !(IsSerializable(f.FieldType) || (stub && f.FieldType == typeof(object)))) continue;
                        if (stub || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly)) list.Add(f);
                    }
                return s_Fields[(type, unityRulesOnly)] = list.ToArray();
            }
        }

        internal static bool IsSerializable(Type t)
        {
            lock (s_Serializable)
            {
                if (s_Serializable.TryGetValue(t, out bool ok)) return ok;
                s_Serializable[t] = false;   // guards recursion
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) ok = true;
                else if (t.IsArray) ok = t.GetArrayRank() == 1 && IsElement(t.GetElementType());
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) ok = IsElement(t.GetGenericArguments()[0]);
                else if (t.IsValueType) ok = !t.IsGenericType && (Marked(t) || t.Assembly == s_Stubs);
                else ok = Marked(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(Delegate).IsAssignableFrom(t)
                          && !(t.Namespace ?? "").StartsWith("System");
                return s_Serializable[t] = ok;
            }
        }
        static bool Marked(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0;
        static bool IsElement(Type e) => !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(e);

        /// <summary>Copies the serialized fields of src into dst; references found in map point at their copies.</summary>
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType(), false))
                f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Copy(e, map, depth));
                    return list;
            }
            var t = v.GetType();
            if (t.IsValueType || !IsSerializable(t)) return v;   // (an object-typed field of a stand-in may hold anything)
            // Nested serializable objects deeper than seven levels are copied as null here;
            // Unity's own serialization depth limit is ten levels.
            if (depth > 7) return null;
            var copy = CreateInstance(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        /// <summary>What a loaded scene or prefab gives a reference field that its data leaves unset: the hierarchy's own
        /// component of that type if it has one (not a Transform: every object has one), else a blank placeholder (a new
        /// child of the field's object, a UI one under a UI object, with that component for a component type, a concrete one
        /// for an abstract type; or a blank asset). Placeholders made on the way are filled too.</summary>
        internal static void FillReferences(GameObject root)
        {
            var done = new HashSet<Component>(ReferenceEqualityComparer.Instance);
            for (var todo = root.GetComponentsInChildren<Component>(true); todo.Length > 0;
                 todo = root.GetComponentsInChildren<Component>(true).Where(c => !done.Contains(c)).ToArray())
                foreach (var c in todo)
                {
                    done.Add(c);
                    FillDefaults(c, 0);
                    foreach (var f in Fields(c.GetType(), true))
                        if (f.DeclaringType.Assembly != s_Stubs && typeof(Object).IsAssignableFrom(f.FieldType) && (Object)f.GetValue(c) == null)
                            f.SetValue(c, Placeholder(root, c.gameObject, f.FieldType, f.Name));
                }
        }

        static Object Placeholder(GameObject root, GameObject owner, Type t, string name)
        {
            if (typeof(Component).IsAssignableFrom(t) && !typeof(Transform).IsAssignableFrom(t) && root.GetComponentInChildren(t, true) is Component own) return own;
            if (t.IsAbstract && (t = t.Assembly.GetTypes().FirstOrDefault(x => t.IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericTypeDefinition)) == null) return null;
            if (t == typeof(AudioClip)) return AudioClip.Create(name, 1, 1, 44100, false);
            if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
            {
                var asset = (Object)CreateInstance(t);
                asset.name = name;
                return asset;
            }
            var child = new GameObject(name, root.m_IsAsset);
            if (owner.transform is RectTransform) child.AddComponent(typeof(RectTransform));
            child.transform.SetParent(owner.transform, false);
            if (!root.m_IsAsset) Engine.Register(child);
            return t == typeof(GameObject) ? child : child.AddComponent(t);
        }

        /// <summary>What Unity's serializer gives a loaded object: no null strings, arrays, lists or serializable
        /// class instances in its game-declared serialized fields.</summary>
        internal static void FillDefaults(object obj, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType(), true))
            {
                if (f.DeclaringType.Assembly == s_Stubs) continue;
                var t = f.FieldType;
                var v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) f.SetValue(obj, "");
                    else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                    else if (t.IsGenericType) f.SetValue(obj, Activator.CreateInstance(t));
                    else if (!typeof(Object).IsAssignableFrom(t) && depth < 7) { var n = CreateInstance(t); FillDefaults(n, depth + 1); f.SetValue(obj, n); }
                }
                else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray && !t.IsGenericType)
                    FillDefaults(v, depth + 1);
            }
        }
    }

    public static class JsonUtility
    {
        /// <summary>Newtonsoft.Json contracts with Unity's field rules (Object references are left out).</summary>
        sealed class UnityRules : DefaultContractResolver
        {
            /// <summary>
            /// Object reference fields are dropped from the JSON here, while Unity's JsonUtility
            /// writes them as instance IDs.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Serial.Fields(objectType, true).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.PropertyName = member.Name;
                p.Readable = p.Writable = true;
                p.Ignored = false;
                var t = ((FieldInfo)member).FieldType;
                if (t == typeof(string)) p.ValueProvider = new NonNull(p.ValueProvider, () => "");
                else if (t.IsArray) p.ValueProvider = new NonNull(p.ValueProvider, () => Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType) p.ValueProvider = new NonNull(p.ValueProvider, () => Activator.CreateInstance(t));
                return p;
            }
            protected override JsonContract CreateContract(Type objectType)
            {
                var c = base.CreateContract(objectType);
                if (c is JsonObjectContract o && o.DefaultCreator == null && !objectType.IsAbstract)
                    o.DefaultCreator = () => Serial.CreateInstance(objectType);
                return c;
            }
        }
        /// <summary>Writes "" / [] where the field holds null, as Unity's serializer does.</summary>
        sealed class NonNull : IValueProvider
        {
            readonly IValueProvider m_Inner; readonly Func<object> m_Empty;
            public NonNull(IValueProvider inner, Func<object> empty) { m_Inner = inner; m_Empty = empty; }
            public object GetValue(object target) => m_Inner.GetValue(target) ?? m_Empty();
            public void SetValue(object target, object value) => m_Inner.SetValue(target, value);
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityRules(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(s_Settings).Serialize(w, obj);
            return sw.ToString();
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var result = JsonConvert.DeserializeObject(json, type, s_Settings);
            if (result != null && !type.IsValueType) Serial.FillDefaults(result, 0);   // no nulls where Unity's serializer makes objects
            return result;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
        }
    }

    /// <summary>Player preferences kept in PlayerPrefs.json under Application.persistentDataPath, written on each change.</summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }
        static Store s_Store;
        static string s_Path;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Store Data
        {
            get
            {
                if (s_Store != null && s_Path == FilePath) return s_Store;
                s_Path = FilePath;
                try { s_Store = File.Exists(s_Path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(s_Path)) : null; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs file could not be read: " + e.Message); s_Store = null; }
                return s_Store ??= new Store();
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Unity keeps preferences in platform storage such as the registry or a plist and writes
        /// them out on Save or on quit. Here each Set and DeleteKey rewrites the JSON file at once.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; Save(); }
        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
        public static void DeleteKey(string key) { Remove(key); Save(); }
        public static void DeleteAll() { s_Store = new Store(); s_Path = FilePath; Save(); }
        static void Remove(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }

        public static void Save()
        {
            if (s_Store == null) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
                File.WriteAllText(s_Path, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file could not be written: " + e.Message); }
        }
        internal static void Reset() { s_Store = null; s_Path = null; }
    }
}
