// Stand-in's own (not a Unity API): reads the text that stands in for an asset bundle's (or a Resources folder's)
// prefabs and builds a named prefab as an asset (no lifecycle); Instantiate clones it. One line each, '#' comments:
//   prefab NAME                              a prefab; its root object is named NAME
//   obj PATH : Type, Type                    an object (path from the root, "." = the root) with these components
//   off PATH : Type, Type                    the same, the object starting inactive
//   set PATH Type.field = VALUE              VALUE: a plain value (number, bool, enum name, text, a Vector2's "x y"; a TextAsset's text with
//                                            \n; a curve's keys "time value [inTangent outTangent], ..."; another asset type's: the name of a blank
//                                            one), #N (an array or list of N: blank placeholders for references), or
//                                            references @PATH / @PATH:Type, ...
//   on PATH Type.event = PATH[:Type].Method [ARG]  a persistent listener of a UnityEvent field (a button's onClick) on a component or
//                                            object, with one fixed argument (a plain value or @reference) if ARG is given
//   anim PATH TRIGGER = Method [delay]       an animation event of the object's Animator for TRIGGER (* = entry state)
//   from PATH = BUNDLE PREFAB                another bundle's (StreamingAssets/AssetBundles/BUNDLE) prefab as the object PATH
//                                            (as the first line with PATH ".": the prefab is that one, under its own name)
// Reference fields left unset are filled (Engine.FillUnsetReferences) once the prefab is built.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    static class AssetBundleData
    {
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        /// <summary>The prefab names in the text, each with its lines.</summary>
        internal static Dictionary<string, List<string>> Read(byte[] data)
        {
            var prefabs = new Dictionary<string, List<string>>();
            List<string> current = null;
            foreach (var raw in System.Text.Encoding.UTF8.GetString(data).Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("prefab ")) prefabs[line.Substring(7).Trim()] = current = new List<string>();
                else current?.Add(line);
            }
            return prefabs;
        }

        internal static GameObject Build(string name, List<string> lines)
        {
            bool whole = lines.Count > 0 && lines[0].StartsWith("from . =");
            var root = whole ? Other(lines[0]) : GameObject.NewAsset(name);
            root.name = name;
            foreach (var line in whole ? lines.Skip(1) : lines)
            {
                string kind = line.Split(' ')[0], rest = line.Substring(kind.Length).Trim();
                try
                {
                    if (kind == "obj" || kind == "off")
                    {
                        var parts = rest.Split(':');
                        var go = Path(root, parts[0].Trim(), true);
                        if (kind == "off") go.m_ActiveSelf = false;
                        if (parts.Length > 1)
                            foreach (var t in parts[1].Split(',').Select(s => s.Trim()).Where(s => s.Length > 0))
                                if (go.AddComponent(TypeOf(t)) == null) throw new Exception("can't add " + t);
                    }
                    else if (kind == "set" || kind == "on")
                    {
                        int eq = rest.IndexOf('=');
                        var head = rest.Substring(0, eq).Trim().Split(' ');
                        string member = head[1], value = rest.Substring(eq + 1).Trim();
                        int dot = member.LastIndexOf('.');
                        var c = Find(root, head[0], member.Substring(0, dot));
                        var f = Field(c.GetType(), member.Substring(dot + 1));
                        if (kind == "set") Set(root, c, f, value);
                        else
                        {
                            var call = value.Split(' ', 2);
                            int m = call[0].LastIndexOf('.');
                            var ev = (UnityEventBase)(f is FieldInfo fi ? fi.GetValue(c) : ((PropertyInfo)f).GetValue(c));
                            var target = Ref(root, call[0].Substring(0, m), typeof(Object));
                            string method = call[0].Substring(m + 1);
                            if (call.Length == 1) ev.AddPersistentListener(target, method);
                            else ev.AddPersistentListener(target, method, Value(root, target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                .First(x => x.Name == method && x.GetParameters().Length == 1).GetParameters()[0].ParameterType, call[1].Trim()));
                        }
                    }
                    else if (kind == "anim")
                    {
                        int eq = rest.IndexOf('=');
                        var head = rest.Substring(0, eq).Trim().Split(' ');
                        var ev = rest.Substring(eq + 1).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        var animator = (Animator)Find(root, head[0], "Animator");
                        string trigger = head[1] == "*" ? "" : head[1];
                        if (ev.Length > 1) animator.AddTriggerEvent(trigger, ev[0], Float(ev[1]));
                        else animator.AddTriggerEvent(trigger, ev[0]);
                    }
                    else if (kind == "from")
                    {
                        var go = Other(rest);
                        var path = rest.Substring(0, rest.IndexOf('=')).Trim();
                        go.name = path.Substring(path.LastIndexOf('/') + 1);
                        go.transform.SetParent(Path(root, path.Contains('/') ? path.Substring(0, path.LastIndexOf('/')) : ".", true).transform, false);
                    }
                    else throw new Exception("unknown line kind");
                }
                catch (Exception e) { Debug.LogError($"Prefab {name}: can't read '{line}': {e.Message}"); }
            }
            Engine.FillUnsetReferences(root);
            return root;
        }

        /// <summary>The prefab a from line names, built from its bundle's file.</summary>
        static GameObject Other(string line)
        {
            var other = line.Substring(line.IndexOf('=') + 1).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var file = System.IO.Path.Combine(Application.streamingAssetsPath, "AssetBundles", other[0]);
            return Build(other[1], Read(System.IO.File.ReadAllBytes(file))[other[1]]);
        }

        static GameObject Path(GameObject root, string path, bool create)
        {
            var go = root;
            if (path == "." || path.Length == 0) return go;
            foreach (var part in path.Split('/'))
            {
                var t = go.transform.children.FirstOrDefault(x => x.gameObject.name == part);
                if (t == null)
                {
                    if (!create) throw new Exception("no object " + path);
                    var child = new GameObject(part, true);
                    child.transform.SetParent(go.transform, false);
                    t = child.transform;
                }
                go = t.gameObject;
            }
            return go;
        }

        static Component Find(GameObject root, string path, string type) =>
            Path(root, path, false).GetComponent(TypeOf(type)) ?? throw new Exception($"no {type} on {path}");

        internal static Type TypeOf(string name)
        {
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out var t)) return t;
                t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                    .Where(x => typeof(Object).IsAssignableFrom(x) && (x.FullName == name || x.Name == name))
                    .OrderBy(x => x.FullName == name ? 0 : 1).FirstOrDefault();
                return s_Types[name] = t ?? throw new Exception("no type " + name);
            }
        }

        static MemberInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                if (((MemberInfo)t.GetField(name, flags) ?? t.GetProperty(name, flags)) is MemberInfo m) return m;
            }
            throw new Exception($"no field {name} in {type.Name}");
        }

        static Object Ref(GameObject root, string text, Type wanted)
        {
            var parts = text.Trim().TrimStart('@').Split(':');
            var go = Path(root, parts[0], false);
            if (parts.Length > 1) return Find(root, parts[0], parts[1]);
            return wanted == typeof(GameObject) || wanted == typeof(Object) ? go : go.GetComponent(wanted) ?? throw new Exception($"no {wanted.Name} on {parts[0]}");
        }

        static void Set(GameObject root, Component c, MemberInfo m, string value)
        {
            var type = m is FieldInfo fi ? fi.FieldType : ((PropertyInfo)m).PropertyType;
            var element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
            object v;
            if (element != null && type != typeof(string))
            {
                var items = value.StartsWith("#")
                    ? Enumerable.Range(0, int.Parse(value.Substring(1))).Select(i => Blank(root, element, m.Name + i)).ToList()
                    : value.Split(',').Select(s => Value(root, element, s.Trim())).ToList();
                var arr = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                if (type.IsArray) v = arr;
                else { var list = (IList)Activator.CreateInstance(type); foreach (var x in arr) list.Add(x); v = list; }
            }
            else v = Value(root, type, value);
            if (m is FieldInfo f) f.SetValue(c, v); else ((PropertyInfo)m).SetValue(c, v);
        }

        static object Value(GameObject root, Type type, string text)
        {
            if (text.StartsWith("@")) return Ref(root, text, type);
            if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"")) text = text.Substring(1, text.Length - 2);
            if (type == typeof(string)) return text;
            if (type == typeof(TextAsset)) return new TextAsset(text.Replace("\\n", "\n"));
            if (type == typeof(AnimationCurve))
                return new AnimationCurve(text.Split(',').Select(k => k.Trim().Split(' '))
                    .Select(k => new Keyframe(Float(k[0]), Float(k[1]), k.Length > 3 ? Float(k[2]) : 0, k.Length > 3 ? Float(k[3]) : 0)).ToArray());
            if (typeof(Object).IsAssignableFrom(type)) return Blank(null, type, text);
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Vector2)) { var xy = text.Split(' '); return new Vector2(Float(xy[0]), Float(xy[1])); }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>An array element the data only counts, or an asset it only names: a blank value, a blank asset (sprite,
        /// clip, ...), or a placeholder object under the root.</summary>
        static object Blank(GameObject root, Type type, string name)
        {
            if (!typeof(Object).IsAssignableFrom(type)) return type.IsValueType ? Activator.CreateInstance(type) : type == typeof(string) ? "" : Serial.CreateInstance(type);
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 1, 1, 44100, false);
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) { var o = (Object)Serial.CreateInstance(type); o.name = name; return o; }
            var child = new GameObject(name, true);
            child.transform.SetParent(root.transform, false);
            return type == typeof(GameObject) ? child : child.AddComponent(type);
        }
    }
}
