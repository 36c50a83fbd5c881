// Stand-in for the VK Unity plugin's GlobalErrorHandler (com.playGenesis.VkUnityPlugin; the plugin
// is not shipped with the project): the scene object that VK error replies are handed to. Its
// Notification reports the error of a request to the log; nothing is shown and nobody is signed in.
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
    public class GlobalErrorHandler : MonoBehaviour
    {
        public ErrorNotification Notification = new ErrorNotification();

        public class ErrorNotification
        {
            /// <summary>Called with a request whose error is set.</summary>
            public void Notify(VKRequest request)
            {
                Debug.LogWarning("VK error " + request.error.error_code + ": " + request.error.error_msg + " (" + request.url + ")");
            }
        }
    }
}
