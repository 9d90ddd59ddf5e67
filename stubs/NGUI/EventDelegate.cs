// Stand-in for NGUI's EventDelegate: a callback (a delegate, or a method named on a target, with the arguments a prefab stored) kept in lists and run in order.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    public MonoBehaviour target;
    public string methodName;
    public bool oneShot;
    internal object[] arguments = new object[0];
    Callback callback;

    public EventDelegate() { }
    public EventDelegate(Callback call) { callback = call; }
    public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

    public bool Execute()
    {
        if (callback != null) { callback(); return true; }
        if (target == null || string.IsNullOrEmpty(methodName)) return false;
        MethodInfo m = UnityEngine.Events.PersistentCall.FindMethod(target.GetType(), methodName, arguments.Length);
        if (m != null) { m.Invoke(target, arguments); return true; }
        Debug.LogError("EventDelegate: no method " + methodName + " on " + target.GetType().Name);
        return false;
    }

    bool Matches(Callback call) => callback != null && callback.Equals(call);

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray())
        {
            if (del == null || !list.Contains(del)) continue;
            // A one-shot delegate leaves the list before it runs, and an exception stops the
            // delegates after it; NGUI runs the delegate first, then removes it, and logs each
            // exception and carries on.
            if (del.oneShot) list.Remove(del);
            del.Execute();
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) => Add(list, callback, false);
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        foreach (EventDelegate d in list) if (d.Matches(callback)) return d;
        EventDelegate del = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(del);
        return del;
    }
    public static void Add(List<EventDelegate> list, EventDelegate ev) => Add(list, ev, ev.oneShot);
    public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
    {
        if (list.Contains(ev)) return;
        ev.oneShot = oneShot;
        list.Add(ev);
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        list.Clear();
        EventDelegate del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }
}
