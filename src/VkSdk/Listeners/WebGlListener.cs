/*
 * Receives VK callbacks on WebGL by method name, logs each one and relays it to the Events
 * singleton. Several handlers take an int instead of a string. This listener handles orders,
 * settings, the invite box, wall posts and app permissions, but not login or friend lists.
 */
namespace VkSdk.Listeners
{
    using UnityEngine;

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
        
        /// <summary>
        /// The order id is logged, but CallOnSuccessOrder receives nothing.
        /// </summary>
        public void OnSuccess_Order(int orderId)
        {
            Debug.LogFormat("OnSuccess_Order orderId:{0}", orderId);

            Events.Instance().CallOnSuccessOrder();
        }

        /// <summary>
        /// The error code is logged as an error and then dropped, so subscribers only learn that
        /// the order failed.
        /// </summary>
        public void OnError_Order(int errorCode)
        {
            Debug.LogErrorFormat("OnError_Order errorCode:{0}", errorCode);

            Events.Instance().CallOnErrorOrder();
        }

        public void OnCancel_Order()
        {
            Debug.Log("OnCancel_Order");

            Events.Instance().CallOnCancelOrder();
        }

        /// <summary>
        /// Passes the settings value through unchanged, so subscribers get the same int that was
        /// logged.
        /// </summary>
        public void OnChanged_Settings(int settings)
        {
            Debug.LogFormat("OnChanged_Settings settings mask:{0}", settings);

            Events.Instance().CallOnChangedSettings(settings);
        }

        public void OnCancel_Settings()
        {
            Debug.Log("OnCancel_Settings");

            Events.Instance().CallOnCancelSettings();
        }

        public void OnClosed_InviteBox()
        {
            Debug.Log("OnClosed_InviteBox");

            Events.Instance().CallOnClosedInviteBox();
        }

        public void OnSuccess_WallPost(int postId)
        {
            Debug.LogFormat("OnSuccess_WallPost postId:{0}", postId);

            Events.Instance().CallOnSuccessWallPost();
        }

        /// <summary>
        /// Takes no argument, so a fixed "unknown error" string fills the event's error payload.
        /// </summary>
        public void OnError_WallPost()
        {
            Debug.Log("OnError_WallPost");

            Events.Instance().CallOnErrorWallPost("unknown error");
        }

        /// <summary>
        /// The permissions value goes unchanged to OnSuccess_GetAppPermissions subscribers.
        /// </summary>
        public void OnSuccess_GetAppPermissions(int settings)
        {
            Debug.LogFormat("OnSuccess_GetAppPermission settings mask:{0}", settings);

            Events.Instance().CallOnSuccessGetAppPermissions(settings);
        }

        public void OnError_GetAppPermissions()
        {
            Debug.Log("OnError_GetAppPermissions");

            Events.Instance().CallOnErrorGetAppPermissions();
        }
    }
}
