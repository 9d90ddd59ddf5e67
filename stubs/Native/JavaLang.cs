// Stand-in for the java.lang classes the game builds through the bridge (java.lang.String, java.lang.reflect.Array).
using UnityEngine;

namespace AndroidNative
{
    [JavaClass("java.lang.String")]
    public class JavaString
    {
        readonly string value;
        public JavaString(string value) { this.value = value; }
        public override string ToString() => value;
    }

    [JavaClass("java.lang.reflect.Array")]
    public static class JavaArray
    {
        public static object[] newInstance(System.Type componentType, int length) => new object[length];
        public static void set(object[] array, int index, object value) => array[index] = value;
    }
}
