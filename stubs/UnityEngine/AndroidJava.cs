// Stand-in for UnityEngine's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable):
// calls go by method name to the C# stand-in registered under the Java class name with [JavaClass] (stubs/Native).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class JavaClassAttribute : Attribute
    {
        public readonly string name;
        public JavaClassAttribute(string name) { this.name = name; }
    }

    public delegate void AndroidJavaRunnable();

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        static Dictionary<string, Type> registry;
        const BindingFlags Static = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        const BindingFlags Instance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        internal readonly Type type;
        internal object target;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = Find(className);
            target = Construct(type, className, args ?? new object[0]);
        }
        protected AndroidJavaObject(string className, bool isClass) { type = Find(className); }
        // Wraps an object a stand-in hands back to C#.
        internal AndroidJavaObject(object javaObject) { target = javaObject; type = javaObject.GetType(); }

        static Type Find(string className)
        {
            if (registry == null)
            {
                Dictionary<string, Type> map = new Dictionary<string, Type>();
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (Type t in types)
                        if (t.GetCustomAttribute<JavaClassAttribute>() is JavaClassAttribute attr) map[attr.name] = t;
                }
                registry = map;
            }
            if (!registry.TryGetValue(className.Replace('/', '.'), out Type found))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            return found;
        }

        static object Construct(Type t, string className, object[] args)
        {
            foreach (ConstructorInfo c in t.GetConstructors(Instance))
                if (Bind(c.GetParameters(), args, out object[] bound)) return c.Invoke(bound);
            throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " takes " + args.Length + " arguments");
        }

        static object Invoke(Type t, object self, string method, object[] args)
        {
            args = args ?? new object[0];
            foreach (MethodInfo m in t.GetMethods(self == null ? Static : Instance))
                if (m.Name == method && Bind(m.GetParameters(), args, out object[] bound))
                {
                    try { return m.Invoke(self, bound); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + (self == null ? "static " : "") + t.Name + "." + method + " with " + args.Length + " arguments");
        }

        // Matches call arguments to parameters: Java objects are unwrapped, numbers widened, a trailing array takes the rest.
        static bool Bind(ParameterInfo[] ps, object[] args, out object[] bound)
        {
            bound = null;
            bool varargs = ps.Length > 0 && ps[ps.Length - 1].IsDefined(typeof(ParamArrayAttribute));
            if (!(ps.Length == args.Length || varargs && args.Length >= ps.Length - 1)) return false;
            object[] r = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (varargs && i == ps.Length - 1 && !(args.Length == ps.Length && Fits(pt, args[i], out _)))
                {
                    Type et = pt.GetElementType();
                    Array rest = Array.CreateInstance(et, args.Length - i);
                    for (int j = i; j < args.Length; j++)
                    {
                        if (!Fits(et, args[j], out object v)) return false;
                        rest.SetValue(v, j - i);
                    }
                    r[i] = rest;
                }
                else if (!Fits(pt, args[i], out r[i])) return false;
            }
            bound = r;
            return true;
        }

        static bool Fits(Type pt, object arg, out object value)
        {
            if (arg is AndroidJavaObject o && !(arg is AndroidJavaClass) && !typeof(AndroidJavaObject).IsAssignableFrom(pt)) arg = o.target;
            value = arg;
            if (arg == null) return !pt.IsValueType;
            if (pt.IsInstanceOfType(arg)) return true;
            if (arg is AndroidJavaClass c && pt == typeof(Type)) { value = c.type; return true; }
            if (pt.IsPrimitive && arg.GetType().IsPrimitive && pt != typeof(bool) && !(arg is bool))
            {
                try { value = Convert.ChangeType(arg, pt); return Convert.ChangeType(value, arg.GetType()).Equals(arg); }
                catch (Exception) { return false; }
            }
            if (pt.IsArray && arg is Array a && pt.GetElementType() is Type et)
            {
                Array copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { if (!Fits(et, a.GetValue(i), out object v)) return false; copy.SetValue(v, i); }
                value = copy;
                return true;
            }
            return false;
        }

        static T Result<T>(object r)
        {
            if (r == null) return default;
            if (r is T t) return t;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(r);
            if (typeof(T) == typeof(string)) return (T)(object)r.ToString();
            return (T)Convert.ChangeType(r, typeof(T));
        }

        object Self(string method)
        {
            if (target == null) throw new AndroidJavaException("java.lang.NullPointerException: " + method + " on a class, not an object");
            return target;
        }

        public void Call(string methodName, params object[] args) => Invoke(type, Self(methodName), methodName, args);
        public T Call<T>(string methodName, params object[] args) => Result<T>(Invoke(type, Self(methodName), methodName, args));
        public void CallStatic(string methodName, params object[] args) => Invoke(type, null, methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Result<T>(Invoke(type, null, methodName, args));

        public T GetStatic<T>(string fieldName) => Result<T>(Member(fieldName, Static).GetValue(null));

        FieldInfo Member(string name, BindingFlags flags) =>
            type.GetField(name, flags) ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + type.Name + "." + name);

        /// <summary>
        /// This does nothing in the stub. Unity's Dispose releases the Java reference that the
        /// object wraps.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
