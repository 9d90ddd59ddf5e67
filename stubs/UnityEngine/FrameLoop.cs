// Stand-in for the Unity player loop: frames, game time, lifecycle messages, coroutines, Invoke, Destroy, Instantiate,
// the blank placeholders for references a scene would have filled, and the hierarchy dump that stands in for rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class FrameLoop
    {
        /// <summary>Game time per frame (before Time.timeScale).</summary>
        public const float FrameTime = 1f / 30f;

        internal class Invocation { public MonoBehaviour owner; public string method; public float at, repeat; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<(float at, Action action)> timers = new List<(float, Action)>();
        static readonly List<Component> creating = new List<Component>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Assembly engine = typeof(Object).Assembly;
        internal static bool quitPending, inStep;

        /// <summary>True once the application has quit (Application.Quit or FrameLoop.Quit).</summary>
        public static bool HasQuit { get; private set; }
        /// <summary>Raised by Reset so other stand-ins can clear their static state.</summary>
        public static event Action Resetting;

        internal static List<GameObject> SceneObjects() => objects.Where(g => !g.destroyed).ToList();

        /// <summary>Runs one frame: Start, FixedUpdate, Update, invokes, coroutines, LateUpdate, end of frame, destroys.</summary>
        public static void Step()
        {
            inStep = true;
            try { RunFrame(); } finally { inStep = false; }
            if (quitPending) Quit();
        }

        static void RunFrame()
        {
            Input.BeginFrame();
            Time.Advance();
            SceneManagement.SceneManager.RunPending();
            List<MonoBehaviour> live = LiveBehaviours();
            StartNew(live);
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it on its own fixed
            // timestep, zero or more times per frame.
            foreach (string message in new[] { "FixedUpdate", "Update" })
                foreach (MonoBehaviour b in live) if (b.started && Running(b)) Call(b, message);
            RunInvokes();
            RunCoroutines(false);
            // What Update and the coroutines created starts before LateUpdate and the end of this frame.
            live = LiveBehaviours();
            StartNew(live);
            foreach (MonoBehaviour b in live) if (b.started && Running(b)) Call(b, "LateUpdate");
            RunCoroutines(true);
            foreach (var d in destroyQueue.ToList())
                if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
        }

        static void StartNew(List<MonoBehaviour> live)
        {
            foreach (MonoBehaviour b in live)
                if (!b.started && Running(b)) { b.started = true; object r = Call(b, "Start"); if (r is IEnumerator e && Running(b)) b.StartCoroutine(e); }
        }

        /// <summary>Runs frames until the given amount of game time has passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            int guard = 0;
            while (Time.time < end - 1e-4f && !HasQuit)
            {
                Step();
                if (Time.timeScale <= 0f && ++guard >= Math.Ceiling(seconds / FrameTime)) break;
            }
        }

        /// <summary>Sends OnApplicationPause(paused) to every running behaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in LiveBehaviours()) if (Running(b)) Call(b, "OnApplicationPause", paused);
        }

        /// <summary>Quits: OnApplicationQuit to every running behaviour, PlayerPrefs saved, then every object destroyed.</summary>
        public static void Quit()
        {
            quitPending = false;
            if (HasQuit) return;
            HasQuit = true;
            foreach (MonoBehaviour b in LiveBehaviours()) if (Running(b)) Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            foreach (GameObject g in SceneObjects().Where(g => g.transform.parent == null)) DestroyNow(g);
        }

        /// <summary>Destroys every object and clears the engine's static state (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject g in SceneObjects().Where(g => g.transform.parent == null)) DestroyNow(g);
            objects.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); creating.Clear(); timers.Clear();
            quitPending = false; HasQuit = false;
            Time.Reset(); Input.Reset(); Screen.Reset(); PlayerPrefs.Unload(); Resources.Reset(); Application.Reset();
            SceneManagement.SceneManager.Reset();
            Resetting?.Invoke();
        }

        /// <summary>The stand-in renderer: every active object's path, world position and what it shows.</summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            foreach (GameObject g in SceneObjects().Where(g => g.transform.parent == null && g.activeSelf)) DumpTree(g, g.name, sb);
            return sb.ToString();
        }
        static void DumpTree(GameObject g, string path, StringBuilder sb)
        {
            Vector3 p = g.transform.position;
            sb.Append(path).Append($" ({p.x:0.##}, {p.y:0.##}, {p.z:0.##})");
            foreach (Component c in g.components.ToList())
            {
                string d = c.DescribeForDump();
                if (d != null) sb.Append(" [").Append(d).Append(']');
            }
            sb.AppendLine();
            foreach (Transform t in g.transform.children.ToList())
                if (t.gameObject.activeSelf) DumpTree(t.gameObject, path + "/" + t.name, sb);
        }

        // ---- lifecycle ----
        static bool Running(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.live;

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject g in objects.ToList())
                if (g.live) foreach (Component c in g.components.ToList()) if (c is MonoBehaviour b) list.Add(b);
            return list;
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.ContainsGenericParameters && m.GetParameters().Length <= 1).ToList();
                found = candidates.FirstOrDefault(m => m.GetParameters().Length == args) ?? (args == 1 ? candidates.FirstOrDefault() : null);
            }
            return methods[(type, name, args)] = found;
        }

        /// <summary>Calls a message method by name (any access level); exceptions are logged, as Unity does.</summary>
        internal static object Call(MonoBehaviour b, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo m = FindMethod(b.GetType(), name, hasArg || arg != null ? 1 : 0);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try { return m.Invoke(b, args); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
        }
        static object Call(MonoBehaviour b, string name, bool arg) => Call(b, name, arg, true);

        internal static bool Message(GameObject g, string name, object value)
        {
            bool any = false;
            if (!g.activeInHierarchy) return false;
            foreach (Component c in g.components.ToList())
                if (c is MonoBehaviour b && !b.destroyed && FindMethod(b.GetType(), name, value == null ? 0 : 1) != null)
                { any = true; Call(b, name, value, value != null); }
            return any;
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b.onEnableCalled && !b.destroyed && b.gameObject.live) { b.onEnableCalled = true; Call(b, "OnEnable"); }
        }
        static void Disable(MonoBehaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (GameObject g in go.Tree(false).ToList())
                if (g.live) foreach (Component c in g.components.ToList()) if (c is MonoBehaviour b && !b.destroyed && g.live) Wake(b);
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject g in go.Tree(false).ToList())
                if (g.live) foreach (Component c in g.components.ToList())
                        if (c is MonoBehaviour b) { Disable(b); StopRoutines(b); invokes.RemoveAll(i => i.owner == b); }
        }
        internal static void EnabledChanged(MonoBehaviour b) { if (b.enabled) Wake(b); else Disable(b); }

        internal static void StopRoutines(MonoBehaviour b) { foreach (Coroutine c in coroutines) if (c.owner == b) c.done = true; }

        /// <summary>Runs a stand-in's action once that much game time has passed (an animation clip's end event).</summary>
        internal static void After(float seconds, Action action) => timers.Add((Time.time + seconds, action));

        static void RunInvokes()
        {
            foreach (var timer in timers.Where(t => t.at <= Time.time).ToList()) { timers.Remove(timer); timer.action(); }
            foreach (Invocation i in invokes.ToList())
            {
                if (!invokes.Contains(i) || i.at > Time.time) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                if (FindMethod(i.owner.GetType(), i.method, 0) == null) Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.method} couldn't be called.");
                else Call(i.owner, i.method);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done || c.owner.destroyed) { c.done = true; continue; }
                if (endOfFrame ? c.wait is WaitForEndOfFrame : c.lastFrame < Time.frameCount && c.Ready)
                {
                    c.lastFrame = Time.frameCount;
                    c.Advance();
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- components, destroy, instantiate ----
        internal static Component AddComponent(GameObject go, Type type, bool fill = true)
        {
            if (type == typeof(Transform)) return go.transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.type != null && go.GetComponent(r.type) == null) AddComponent(go, r.type);
            Component c;
            if (type == typeof(RectTransform))
            {
                if (go.transform is RectTransform rt) return rt;
                c = go.transform.ReplaceWithRect();
            }
            else
            {
                c = (Component)Activator.CreateInstance(type, true);
                go.AttachComponent(c);
            }
            if (fill) FillPlaceholders(c);
            if (c is MonoBehaviour b && go.live) Wake(b);
            return c;
        }

        internal static void ScheduleDestroy(Object obj, float at) => destroyQueue.Add((obj, at));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = go.Tree(true).ToList();
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToList())
                        if (c is MonoBehaviour b)
                        {
                            Disable(b); StopRoutines(b); invokes.RemoveAll(i => i.owner == b);
                            if (b.awoken) Call(b, "OnDestroy");
                        }
                go.transform.parent?.children.Remove(go.transform);
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (c is MonoBehaviour b)
                {
                    Disable(b); StopRoutines(b); invokes.RemoveAll(i => i.owner == b);
                    if (b.awoken) Call(b, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? place)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject copy = CopyTree(src, map, pairs);
            copy.name = src.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            Transform t = copy.transform;
            if (place.HasValue) { t.localPosition = place.Value.pos; t.localRotation = place.Value.rot; }
            else if (parent == null || worldSpace) { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; }
            if (parent != null) t.Attach(parent, worldSpace || place.HasValue);
            if (copy.live) Activate(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, true) { tag = src.tag, layer = src.layer };
            g.SetActiveRaw(src.activeSelf);
            map[src] = g;
            if (src.transform is RectTransform) g.transform.ReplaceWithRect();
            pairs.Add((src.transform, g.transform));
            map[src.transform] = g.transform;
            foreach (Component c in src.components.Skip(1))
            {
                if (c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.AttachComponent(n);
                if (c is Behaviour b) ((Behaviour)n).SetEnabledRaw(b.enabled);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in src.transform.children)
                CopyTree(child.gameObject, map, pairs).transform.Attach(g.transform, false);
            return g;
        }

        // Game classes keep what Unity's serializer keeps; the stand-ins keep all their state.
        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.DeclaringType.Assembly == engine) return true;
            return ((f.IsPublic && (f.Attributes & FieldAttributes.NotSerialized) == 0) || f.IsDefined(typeof(SerializeField), false)) && Storable(f.FieldType);
        }

        // Simple values, engine objects and structs, [Serializable] classes, and one-level arrays or lists of those.
        static bool Storable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Storable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && !t.GetGenericArguments()[0].IsGenericType && Storable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Assembly == engine)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) yield return f;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                if (f.DeclaringType != typeof(Transform) || f.Name.Contains("local")) f.SetValue(to, Copy(f.GetValue(from), map, 0));
        }

        // A copy as Unity's serializer makes it: references into the copied tree remapped, lists and serializable classes copied.
        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string: return v;
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) nl.Add(Copy(e, map, depth + 1));
                    return nl;
            }
            Type t = v.GetType();
            if (t.IsValueType || depth > 7 || !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in Fields(t)) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
            return n;
        }

        /// <summary>Each serialized reference that is still null gets a blank child named after the field, carrying that component
        /// (or the ancestor of that type whose placeholders are being made); but those a view keeps empty (object, field).</summary>
        internal static void FillPlaceholders(Component c, ICollection<(GameObject, string)> empty = null)
        {
            Type type = c.GetType();
            if (type.Assembly == engine) return;
            creating.Add(c);
            try
            {
                // In a Unity player, a reference left unassigned stays null, but here each such
                // field gets an existing match or a blank child object instead.
                foreach (FieldInfo f in Fields(type))
                {
                    Type ft = f.FieldType;
                    if (f.DeclaringType.Assembly == engine || f.IsDefined(typeof(HideInInspector), false) || f.GetValue(c) != null || empty?.Contains((c.gameObject, f.Name)) == true) continue;
                    // Serialized arrays and lists are never null in the engine: they stay empty.
                    if (ft.IsArray) { f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0)); continue; }
                    if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(c, Activator.CreateInstance(ft)); continue; }
                    bool isGo = ft == typeof(GameObject);
                    // A reference to a type being created higher up the chain is the prefab's back reference to that ancestor.
                    // In a view, so is a reference to a component on an ancestor object, and one to a component on the child the view names after the field.
                    Component up = isGo ? null : creating.Take(creating.Count - 1).LastOrDefault(ft.IsInstanceOfType);
                    for (Transform t = c.transform; up == null && !isGo && !c.gameObject.inScene && t != null; t = t.parent)
                        up = t == c.transform ? t.Find(f.Name)?.GetComponent(ft) : t.GetComponent(ft);
                    if (up != null) { f.SetValue(c, up); continue; }
                    if (!isGo && IsPlainSerializable(ft)) { f.SetValue(c, NewSerializable(ft, c.transform.Find(f.Name) ?? NewChild(c.gameObject, f.Name).transform)); continue; }
                    if (!isGo && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.ContainsGenericParameters)) continue;
                    if (!isGo && ft.IsInstanceOfType(c)) continue;
                    Transform existing = c.transform.Find(f.Name);
                    GameObject child = existing != null ? existing.gameObject : NewChild(c.gameObject, f.Name);
                    object value = isGo ? child : ft == typeof(Transform) ? child.transform : (object)(child.GetComponent(ft) ?? AddComponent(child, ft));
                    f.SetValue(c, value);
                }
            }
            finally { creating.RemoveAt(creating.Count - 1); }
        }

        static bool IsPlainSerializable(Type t) => t.IsClass && t.Assembly != engine && !typeof(Object).IsAssignableFrom(t) && Storable(t) && !t.IsArray && !t.IsGenericType && t != typeof(string);

        /// <summary>A serialized plain class is never null in the engine: a new one, whose engine references are
        /// placeholders on children of the holder (the child named after the field), named after their fields.</summary>
        static object NewSerializable(Type t, Transform holder)
        {
            object o = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            // Unity also creates the plain class, but it leaves the object references inside it
            // null, whereas this stub fills them with children of the holder.
            foreach (FieldInfo f in Fields(t))
            {
                Type ft = f.FieldType;
                if (f.GetValue(o) != null) continue;
                if (ft.IsArray) { f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0)); continue; }
                if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(o, Activator.CreateInstance(ft)); continue; }
                bool isGo = ft == typeof(GameObject);
                if (!isGo && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.ContainsGenericParameters)) continue;
                GameObject child = holder.Find(f.Name)?.gameObject ?? NewChild(holder.gameObject, f.Name);
                f.SetValue(o, isGo ? child : ft == typeof(Transform) ? child.transform : (object)(child.GetComponent(ft) ?? AddComponent(child, ft)));
            }
            return o;
        }

        internal static GameObject NewChild(GameObject parent, string name)
        {
            var child = new GameObject(name, parent.inScene) { layer = parent.layer };
            child.transform.Attach(parent.transform, false);
            return child;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        static float unscaledTime;
        /// <summary>
        /// Grows by a fixed step each frame rather than following the wall clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameLoop.FrameTime;
            unscaledTime += unscaledDeltaTime;
            deltaTime = FrameLoop.FrameTime * timeScale;
            time += deltaTime;
        }
        internal static void Reset() { time = deltaTime = unscaledDeltaTime = unscaledTime = 0f; timeScale = 1f; frameCount = 0; }
    }
}
