/*
 * Receives OK SDK callbacks on WebGL by method name, logs each one and relays init and order
 * results to the shared Events instance; the permissions callback is only logged and raises no
 * event.
 */
using UnityEngine;

namespace OkSdk.Listeners
{
    public class WebGlListener : MonoBehaviour
    {
        public void OnSuccess_Init()
        {
            Debug.Log("OnSuccess_Init");

            Events.Instance().CallOnSuccessInit();
        }

        public void OnError_Init()
        {
            Debug.LogError("OnError_Init");

            Events.Instance().CallOnErrorInit();
        }
        
        public void OnSuccess_Order()
        {
            Debug.LogFormat("OnSuccess_Order");

            Events.Instance().CallOnSuccessOrder();
        }

        public void OnCallback_HasAppPermissions(bool isAccessAllowed)
        {
            Debug.LogFormat("OnCallback_HasAppPermissions isAccessAllowed:{0}", isAccessAllowed);
        }
    }
}
