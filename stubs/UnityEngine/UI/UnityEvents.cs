// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction<T0>): listener lists that Invoke calls in order, after the persistent calls a prefab stored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    // A call that a prefab stored on an event: a method on an object, with the arguments the prefab gave it (none: the event's own).
    [Serializable]
    class PersistentCall
    {
        public Object target;
        public string methodName;
        public object[] arguments;

        internal void Invoke(object[] eventArgs)
        {
            object[] args = arguments.Length > 0 ? arguments : eventArgs;
            MethodInfo m = FindMethod(target.GetType(), methodName, args.Length);
            if (m == null) Debug.LogError("UnityEvent: no method " + methodName + " on " + target.GetType().Name);
            else m.Invoke(target, args);
        }

        internal static MethodInfo FindMethod(Type type, string name, int count)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == count);
                if (m != null) return m;
            }
            return null;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        List<PersistentCall> persistentCalls = new List<PersistentCall>();

        internal void AddPersistentListener(Object target, string methodName, object[] arguments) =>
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, arguments = arguments });

        protected void InvokePersistent(params object[] eventArgs)
        {
            foreach (PersistentCall call in persistentCalls) call.Invoke(eventArgs);
        }
    }

    /// <summary>
    /// Unlike Unity's UnityEvent, this stub has no AddListener or RemoveListener, so Invoke runs
    /// only the calls a prefab stored.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke() => InvokePersistent();
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        /// <summary>
        /// Only adding is offered: unlike Unity, this stub has no RemoveListener or
        /// RemoveAllListeners, so a listener stays on the event for its whole life.
        /// </summary>
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
        }
    }
}
