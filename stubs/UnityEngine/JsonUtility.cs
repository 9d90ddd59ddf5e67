// Stand-in for UnityEngine.JsonUtility (Newtonsoft underneath, with Unity's field rules).
// Serialized: instance fields that are public or [SerializeField], not readonly or [NonSerialized], of a type Unity
// serializes (primitives, enums as numbers, strings, Unity value types, [Serializable] classes and structs, arrays and
// List<T> of those). Properties and dictionaries are skipped; null strings, arrays, lists and nested objects come out blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // Engine objects other than MonoBehaviour and ScriptableObject go straight to the
            // serializer here, where Unity throws ArgumentException for them; pretty output also
            // takes Newtonsoft's two-space indent, where Unity indents by four.
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // No check is made on the target type before parsing here, while Unity throws for a
            // null type and ArgumentException for an abstract type or one derived from
            // UnityEngine.Object.
            try { return JsonConvert.DeserializeObject(json, type, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        internal static bool Serializes(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t).IsArray == false && !IsList(Element(t)) && Serializes(Element(t));
            if (IsList(t)) return !Element(t).IsArray && !IsList(Element(t)) && Serializes(Element(t));
            if (t.IsGenericType || typeof(Object).IsAssignableFrom(t)) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type Element(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            List<Type> chain = new List<Type>();
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType) chain.Insert(0, b);
            foreach (Type b in chain)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializes(f.FieldType))
                        yield return f;
        }

        // What Unity puts where a serialized field holds null.
        internal static object Blank(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (t.IsValueType || depth > 7) return null;
            object o = New(t);
            FillNulls(o, depth + 1);
            return o;
        }
        internal static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is ConstructorInfo c
                ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        internal static void FillNulls(object o, int depth)
        {
            if (o == null) return;
            foreach (FieldInfo f in Fields(o.GetType()))
                if (!f.FieldType.IsValueType && f.GetValue(o) == null) f.SetValue(o, Blank(f.FieldType, depth));
        }

        class UnityFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => new List<MemberInfo>(Fields(objectType));

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.ValueProvider = new BlankingProvider((FieldInfo)member);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                c.DefaultCreator = () => New(objectType);
                c.DefaultCreatorNonPublic = false;
                c.OnDeserializedCallbacks.Add((o, ctx) => FillNulls(o, 0));
                return c;
            }
        }

        class BlankingProvider : IValueProvider
        {
            readonly FieldInfo field;
            public BlankingProvider(FieldInfo field) { this.field = field; }
            public object GetValue(object target) => field.GetValue(target) ?? Blank(field.FieldType, 0);
            public void SetValue(object target, object value) => field.SetValue(target, value);
        }
    }
}
