using UnityEngine;

namespace DebugCallback
{
    /// <summary>
    /// Passes every engine log message (Debug.Log calls and uncaught exceptions) to its subscribers.
    /// </summary>
    public static class DebugCallback
    {
        public static event Application.LogCallback logCallback
        {
            add { Application.logMessageReceived += value; }
            remove { Application.logMessageReceived -= value; }
        }
    }
}
