// Stand-in for UnityEngine.Resources and the asset types (TextAsset read from Resources/; view files as prefabs; blank art).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Reset()
        {
            foreach (Object o in cache.Values) if (o is GameObject g) FrameLoop.DestroyNow(g);
            cache.Clear();
        }

        // Resource paths ignore case, as in Unity.
        static string FindDir(string path)
        {
            string dir = Root;
            foreach (string part in path.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(dir)) return null;
                dir = Directory.GetDirectories(dir).OrderBy(d => d).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return Directory.Exists(dir) ? dir : null;
        }

        static string FindFile(string path, bool view)
        {
            int slash = path.LastIndexOf('/');
            string dir = FindDir(slash < 0 ? "" : path.Substring(0, slash)), stem = path.Substring(slash + 1);
            if (dir == null) return null;
            return Directory.GetFiles(dir).OrderBy(f => f).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase)
                && (Path.GetExtension(f) == ".prefab") == view && Path.GetExtension(f) != ".meta");
        }

        public static Object Load(string path)
        {
            if (FindFile(path, true) != null) return Load(path, typeof(GameObject));
            if (FindFile(path, false) != null) return Load(path, typeof(TextAsset));
            return null;
        }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path.ToLowerInvariant();
            if (cache.TryGetValue(key, out Object hit) && hit != null) return hit;
            Object result;
            string name = Path.GetFileName(path);
            if (type == typeof(Object)) return Load(path);
            if (type == typeof(GameObject))
            {
                string view = FindFile(path, true);
                // A path with no view file still yields a new empty template named after the path;
                // Unity's Resources.Load gives null when no asset is found.
                result = BuildView(name, view == null ? "" : File.ReadAllText(view));
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject g = (GameObject)Load(path, typeof(GameObject));
                // A component the template's root lacks is added to it here, where Unity's
                // Resources.Load of a component type gives null.
                result = g.GetComponent(type) ?? g.AddComponent(type);
            }
            else if (type == typeof(TextAsset))
            {
                string file = FindFile(path, false);
                if (file == null) return null;
                result = new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            else
            {
                // Other asset types are made blank by reflection whether or not a file exists at
                // the path, where Unity gives null for a path with no asset; an abstract type
                // other than Texture gives null.
                if (type.IsAbstract) type = type == typeof(Texture) ? typeof(Texture2D) : null;
                if (type == null) return null;
                result = (Object)Activator.CreateInstance(type, true);
                result.name = name;
            }
            return cache[key] = result;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = FindDir(path);
            if (dir == null) return (Object[])Array.CreateInstance(type, 0);
            var found = new List<Object>();
            foreach (string f in Directory.GetFiles(dir).Where(f => Path.GetExtension(f) != ".meta").OrderBy(f => f))
            {
                bool view = Path.GetExtension(f) == ".prefab";
                if (view ? type.IsAssignableFrom(typeof(GameObject)) : type.IsAssignableFrom(typeof(TextAsset)))
                    found.Add(Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), view ? typeof(GameObject) : typeof(TextAsset)));
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        /// <summary>Builds a prefab template (kept out of the scene) from a view file's text:
        /// one line of component type names for the root, or "Child/Path: TypeA, TypeB" for a child; "Child/field = [A, B]" fills an array with children ("[A]" on a single reference: that child); "Child/field = value" sets a plain value, a Vector2 "(x, y)" or an object built from JSON "{...}";
        /// "Child/event += Target/Component.Method" joins a persistent call; "Child/Animator.State(seconds) += Method" gives a state its clip's end event.</summary>
        internal static GameObject BuildView(string name, string text)
        {
            var root = new GameObject(name, false);
            var added = new List<(GameObject, Type)>();
            var links = new List<(string, string)>();
            var calls = new List<(string, string)>();
            var empty = new HashSet<(GameObject, string)>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//")) continue;
                int add = line.IndexOf("+=");
                if (add >= 0) { calls.Add((line.Substring(0, add).Trim(), line.Substring(add + 2).Trim())); continue; }
                int eq = line.IndexOf('=');
                if (eq >= 0) { links.Add((line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim())); continue; }
                GameObject target = root;
                int colon = line.IndexOf(':');
                if (colon >= 0)
                {
                    foreach (string part in line.Substring(0, colon).Trim().Split('/'))
                        target = target.transform.Find(part)?.gameObject ?? FrameLoop.NewChild(target, part);
                    line = line.Substring(colon + 1);
                }
                foreach (string typeName in line.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0))
                {
                    Type t = FindType(typeName);
                    if (t == null) { Debug.LogError($"View {name}: unknown component type {typeName}"); continue; }
                    added.Add((target, t));
                }
            }
            // Components are added once the whole tree stands, and placeholders made once all stand, so they reuse the children and components the view names.
            var components = new List<Component>();
            foreach (var (g, t) in added) if (g.GetComponent(t) == null || t == typeof(RectTransform)) components.Add(FrameLoop.AddComponent(g, t, false));
            // "Child/field = Other/View": the field links another prefab (kept out of the scene), as a prefab asset's reference does.
            foreach (var (at, path) in links)
            {
                int slash = at.LastIndexOf('/');
                GameObject g = slash < 0 ? root : root.transform.Find(at.Substring(0, slash)).gameObject;
                string field = at.Substring(slash + 1);
                // "Child/active = false": the object saved inactive; "Child/field = null": a slot the prefab left empty (the code loads or creates the object).
                if (field == "active") { g.SetActive(path == "true"); continue; }
                if (path == "null") { empty.Add((g, field)); continue; }
                foreach (Component c in g.GetComponents(typeof(Component)))
                    for (Type t = c.GetType(); t != null; t = t.BaseType)
                    {
                        var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                        if (f == null) continue;
                        // "field = [ChildA, ChildB]": a serialized array or list of the view's own children, in order.
                        bool list = f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>);
                        if (path.StartsWith("[") && (f.FieldType.IsArray || list))
                        {
                            Type et = list ? f.FieldType.GetGenericArguments()[0] : f.FieldType.GetElementType();
                            string[] names = path.Trim('[', ']').Split(',').Select(n => n.Trim()).ToArray();
                            Array items = Array.CreateInstance(et, names.Length);
                            for (int i = 0; i < names.Length; i++)
                            {
                                GameObject child = g.transform.Find(names[i]).gameObject;
                                items.SetValue(et == typeof(GameObject) ? child : (object)child.GetComponent(et), i);
                            }
                            f.SetValue(c, list ? Activator.CreateInstance(f.FieldType, items) : items);
                            break;
                        }
                        // "field = [Child]" on a single reference: that child of the view (where the name differs from the field's); "[.]": the object itself.
                        if (path.StartsWith("["))
                        {
                            GameObject one = path == "[.]" ? g : g.transform.Find(path.Trim('[', ']').Trim()).gameObject;
                            f.SetValue(c, f.FieldType == typeof(GameObject) ? one : (object)one.GetComponent(f.FieldType));
                            break;
                        }
                        // "field = {...}": a serialized object that the field's type builds from that JSON.
                        if (path.StartsWith("{")) { f.SetValue(c, Activator.CreateInstance(f.FieldType, path)); break; }
                        // "field = true" or "field = 3": a serialized value the prefab sets.
                        if (f.FieldType.IsPrimitive) { f.SetValue(c, Convert.ChangeType(path, f.FieldType, System.Globalization.CultureInfo.InvariantCulture)); break; }
                        // "field = (300, 200)": a serialized Vector2.
                        if (f.FieldType == typeof(Vector2)) { float[] xy = path.Trim('(', ')').Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray(); f.SetValue(c, new Vector2(xy[0], xy[1])); break; }
                        GameObject linked = (GameObject)Load(path, typeof(GameObject));
                        f.SetValue(c, f.FieldType == typeof(GameObject) ? linked : (object)linked.GetComponent(f.FieldType));
                        break;
                    }
            }
            foreach (Component c in components) FrameLoop.FillPlaceholders(c, empty);
            foreach (var (at, call) in calls)
                if (at.StartsWith("Animator.") || at.Contains("/Animator.")) AddStateEnd(root, at, call);
                else AddPersistentCall(name, root, at, call);
            return root;
        }

        /// <summary>"Child/Animator.State(seconds) += Method": the state's clip plays that long, and its end event calls the method on the animator's object.</summary>
        static void AddStateEnd(GameObject root, string at, string method)
        {
            int dot = at.IndexOf("Animator."), open = at.IndexOf('(');
            GameObject g = dot == 0 ? root : root.transform.Find(at.Substring(0, dot - 1)).gameObject;
            float length = float.Parse(at.Substring(open + 1).TrimEnd(')'), System.Globalization.CultureInfo.InvariantCulture);
            g.GetComponent<Animator>().stateEnds.Add((at.Substring(dot + 9, open - dot - 9), length, method));
        }

        /// <summary>"Child/event += Target/Component.Method(arg, ...)": the call that the prefab stored on the child's event (a UnityEvent,
        /// or an NGUI EventDelegate list), to a method of a component on the view's object at that path (none: the root). Each argument is the
        /// view's object at that path (where the method takes an object or component) or a plain value; none on a UnityEvent: the event's own.</summary>
        static void AddPersistentCall(string name, GameObject root, string at, string call)
        {
            GameObject At(string path) => path.Length == 0 ? root : root.transform.Find(path).gameObject;
            int slash = at.LastIndexOf('/'), open = call.IndexOf('('), dot = call.LastIndexOf('.', open < 0 ? call.Length - 1 : open), cut = call.LastIndexOf('/', dot);
            string method = call.Substring(dot + 1, (open < 0 ? call.Length : open) - dot - 1), field = at.Substring(slash + 1);
            Component target = At(cut < 0 ? "" : call.Substring(0, cut)).GetComponent(FindType(call.Substring(cut + 1, dot - cut - 1)));
            string[] texts = open < 0 ? new string[0] : call.Substring(open + 1).TrimEnd(')').Split(',').Select(a => a.Trim()).ToArray();
            System.Reflection.MethodInfo m = Events.PersistentCall.FindMethod(target.GetType(), method, texts.Length);
            if (m == null) { Debug.LogError($"View {name}: no method {method} with {texts.Length} arguments on {target.GetType().Name}"); return; }
            var args = new object[texts.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Type t = m.GetParameters()[i].ParameterType;
                args[i] = t == typeof(GameObject) ? At(texts[i]) : typeof(Component).IsAssignableFrom(t) ? At(texts[i]).GetComponent(t)
                    : Convert.ChangeType(texts[i], t, System.Globalization.CultureInfo.InvariantCulture);
            }
            foreach (Component c in At(slash < 0 ? "" : at.Substring(0, slash)).GetComponents(typeof(Component)))
            {
                object ev = c.GetType().GetField(field)?.GetValue(c) ?? c.GetType().GetProperty(field)?.GetValue(c);
                if (ev is List<EventDelegate> list) { list.Add(new EventDelegate((MonoBehaviour)target, method) { arguments = args }); return; }
                if (ev is Events.UnityEventBase e) { e.AddPersistentListener(target, method, args); return; }
            }
            Debug.LogError($"View {name}: no event {at}");
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); }
            }).Where(x => typeof(Component).IsAssignableFrom(x)).ToList();
            t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name);
            if (t != null) types[name] = t;
            return t;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public int width { get; set; } = 2;
        public int height { get; set; } = 2;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }
        internal Texture2D() { }
        public bool Resize(int width, int height) { this.width = width; this.height = height; return true; }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        internal float pixelsPerUnit = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { rect = rect, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }

    public class AudioClip : Object { }
    public class Font : Object { }
    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }
    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only runs the constructor; Unity's CreateInstance also calls the new object's Awake and
        /// OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
