// Stand-in for the VK (VKontakte) Unity plugin com.playGenesis.VkUnityPlugin (VkApi, VkSettings, VKToken,
// VKRequest, VKUser, Downloader), which is not shipped with the project and has no VK behind it here.
// It is never signed in: Login signs nobody in, every API call answers with VK's error 5 ("user
// authorization failed"), and every download answers with an error.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
    public class VkSettings
    {
        public bool forceOAuth;
        public bool revoke;
    }

    public class VKToken
    {
        public string access_token = string.Empty;
        public string user_id = string.Empty;

        /// <summary>
        /// Seconds for which the current token stays valid: 0, as nobody is signed in.
        /// </summary>
        public static int TokenValidFor()
        {
            return 0;
        }
    }

    public class VKError
    {
        public string error_code;
        public string error_msg;
    }

    public class VKRequest
    {
        public string url;
        public Action<VKRequest> CallBackFunction;
        public string response;
        public VKError error;
    }

    public class VKUser
    {
        public string first_name;
        public string last_name;
        public string photo_100;

        /// <summary>
        /// Reads a user object of a VK API reply (a Dictionary from MiniJSON).
        /// </summary>
        public static VKUser Deserialize(object data)
        {
            var dict = data as Dictionary<string, object>;
            var user = new VKUser();
            if (dict != null)
            {
                user.first_name = Get(dict, "first_name");
                user.last_name = Get(dict, "last_name");
                user.photo_100 = Get(dict, "photo_100");
            }
            return user;
        }

        static string Get(Dictionary<string, object> dict, string key)
        {
            object value;
            return dict.TryGetValue(key, out value) && value != null ? value.ToString() : null;
        }
    }

    public class VkNativeBridge
    {
        /// <summary>
        /// The OAuth address for signing in: none, as no VK app is configured here.
        /// </summary>
        public string FormLoginUrl()
        {
            return string.Empty;
        }
    }

    public class VkApi : MonoBehaviour
    {
        static VkApi instance;

        public static VkSettings VkSetts = new VkSettings();
        public static VKToken CurrentToken = new VKToken();

        public VkNativeBridge nativeBridge = new VkNativeBridge();

        // LoggedIn is never raised: nobody signs in.
#pragma warning disable CS0067
        public event Action LoggedIn;
#pragma warning restore CS0067
        public event Action LoggedOut;

        /// <summary>
        /// The VkApi of the scene; one is made on a new "VkApi" object if the scene has none.
        /// </summary>
        public static VkApi VkApiInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<VkApi>();
                    if (instance == null)
                        instance = new GameObject("VkApi").AddComponent<VkApi>();
                }
                return instance;
            }
        }

        public bool IsUserLoggedIn
        {
            get { return false; }
        }

        /// <summary>
        /// Signs nobody in: LoggedIn is never raised.
        /// </summary>
        public void Login()
        {
            Debug.Log("VkApi: VK sign-in is not available, not signed in");
        }

        public void Logout()
        {
            CurrentToken = new VKToken();
            if (LoggedOut != null)
                LoggedOut();
        }

        public string ReturnToken()
        {
            return CurrentToken.access_token;
        }

        /// <summary>
        /// Answers the request at once with VK's error 5, user authorization failed.
        /// </summary>
        public void Call(VKRequest request)
        {
            request.response = null;
            request.error = new VKError { error_code = "5", error_msg = "User authorization failed: not signed in to VK" };
            if (request.CallBackFunction != null)
                request.CallBackFunction(request);
        }
    }

    public class DownloadResult
    {
        public string error;
        public Texture2D texture;
    }

    public class DownloadRequest
    {
        public string url;
        public Action<DownloadRequest> onFinished;
        public object[] CustomData;
        public DownloadResult DownloadResult;
    }

    public class Downloader : MonoBehaviour
    {
        /// <summary>
        /// Answers at once with an error: VK's picture servers are not reached from here.
        /// </summary>
        public void download(DownloadRequest request)
        {
            request.DownloadResult = new DownloadResult { error = "Not downloaded: no network to " + request.url };
            if (request.onFinished != null)
                request.onFinished(request);
        }
    }
}

namespace com.playGenesis.VkUnityPlugin.MiniJSON
{
    /// <summary>
    /// The VK plugin's copy of MiniJSON: the same parser and writer as MiniJSON.Json.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }
    }
}
