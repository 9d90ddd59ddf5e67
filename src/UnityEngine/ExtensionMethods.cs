/*
 * Extension methods on MonoBehaviour that defer a call by starting a coroutine on the given
 * behaviour. The call runs either after a number of end-of-frame waits, or after a delay in
 * seconds. A delayed target is given either as a method name, found by reflection on the
 * behaviour's runtime type, or as a delegate with zero to four arguments. Each public method
 * returns at once, so any failure of the deferred call surfaces inside the coroutine, not at the
 * call site.
 */
using UnityEngine;
using System.Collections;
using System;

namespace UnityEngine
{
    public static class ExtensionMethods
    {  
		public static void InvokeAfterWaitFrame(this MonoBehaviour behaviour, System.Action action, int frameCount = 1)
        {
		    behaviour.StartCoroutine(InvokeAfterWaitFrameCoroutine(action, frameCount));
	    }
	
	    private static IEnumerator InvokeAfterWaitFrameCoroutine(Action action, int frameCount)
        {
		    int i = 0;
		    // The condition uses <=, so the loop yields frameCount + 1 times. For example,
		    // frameCount = 1 waits through two end-of-frame points before the action runs, and
		    // frameCount = 0 still waits once.
		    while (i <= frameCount)
            {
			    yield return new WaitForEndOfFrame();
			    ++i;
		    }
		    action();
	    }
	
	    public static void Invoke(this MonoBehaviour behaviour, float delay, string method, params object [] options)
        {
		    behaviour.StartCoroutine(_invoke(behaviour, method, delay, options));
	    }
	
	    private static IEnumerator _invoke(this MonoBehaviour behaviour, string method, float delay, params object [] options)
        {
		    yield return new WaitForSeconds(delay);
		    var instance = behaviour.GetType();
		    // Public instance methods are searched first, then non-public ones, so static methods
		    // are never found. If the name is overloaded, GetMethod throws for the ambiguous match
		    // instead of choosing one.
		    System.Reflection.MethodInfo mthd = instance.GetMethod(method, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
		    if(mthd == null)
			    mthd = instance.GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		   
		    // The lookup happens only after the delay, so a wrong name fails late, inside the
		    // coroutine.
		    if(mthd == null)
			    throw new Exception("Method " + method + " not found!");

		    // The number and types of the options must match the found method's parameters, or
		    // reflection throws at this point.
		    mthd.Invoke(behaviour, options);
        }

        public static void Invoke(this MonoBehaviour behaviour, float delay, System.Action method)
        {
            behaviour.StartCoroutine(_invokeAction(behaviour, method, delay));
        }

        private static IEnumerator _invokeAction(this MonoBehaviour behaviour, System.Action method, float delay)
        {
            yield return new WaitForSeconds(delay);
            method();
        }

        public static void Invoke<T>(this MonoBehaviour behaviour, float delay, System.Action<T> method, T param)
        {
          // The typed parameter is packed into the params object array. It is then passed
          // late-bound, so type checking is done again at invocation.
          behaviour.StartCoroutine(_invokeAction(behaviour, method, delay, param));
        }
		
		private static IEnumerator _invokeAction<T>(this MonoBehaviour behaviour, System.Action<T> method, float delay, params object [] options)
        {
          yield return new WaitForSeconds(delay);
          // DynamicInvoke wraps any exception thrown by the delegate in a
          // TargetInvocationException.
          method.DynamicInvoke(options);
        }
		
        public static void Invoke<T1, T2>(this MonoBehaviour behaviour, float delay, System.Action<T1, T2> method, T1 param1, T2 param2)
        {
          behaviour.StartCoroutine(_invokeAction(behaviour, method, delay, param1, param2));
        }
		
		private static IEnumerator _invokeAction<T1, T2>(this MonoBehaviour behaviour, System.Action<T1, T2> method, float delay, params object [] options)
        {
          yield return new WaitForSeconds(delay);
          method.DynamicInvoke(options);
        }
		
		
        public static void Invoke<T1, T2, T3>(this MonoBehaviour behaviour, float delay, System.Action<T1, T2, T3> method, T1 param1, T2 param2, T3 param3)
        {
          behaviour.StartCoroutine(_invokeAction(behaviour, method, delay, param1, param2, param3));
        }
		
		private static IEnumerator _invokeAction<T1, T2, T3>(this MonoBehaviour behaviour, System.Action<T1, T2, T3> method, float delay, params object [] options)
        {
          yield return new WaitForSeconds(delay);
          method.DynamicInvoke(options);
        }
		
		
        public static void Invoke<T1, T2, T3, T4>(this MonoBehaviour behaviour, float delay, System.Action<T1, T2, T3, T4> method, T1 param1, T2 param2, T3 param3, T4 param4)
        {
          behaviour.StartCoroutine(_invokeAction(behaviour, method, delay, param1, param2, param3, param4));
        }
		
		private static IEnumerator _invokeAction<T1, T2, T3, T4>(this MonoBehaviour behaviour, System.Action<T1, T2, T3, T4> method, float delay, params object [] options)
        {
          yield return new WaitForSeconds(delay);
          method.DynamicInvoke(options);
        }
		
		
    }
}
