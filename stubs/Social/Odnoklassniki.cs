// Stand-in for the Odnoklassniki (OK.ru) Unity SDK (namespaces Odnoklassniki and Odnoklassniki.Util: OK,
// OKSettings, OKUserInfo, the OK*Callback delegates, HTTP), which is not shipped with the project and
// has no OK.ru behind it here. It is never initialised nor signed in: Init and Auth call back with false,
// API calls and dialogs call back with an error reply, user-list queries call back with empty lists, and
// the current user is never given (there is none).
using System;
using System.Collections;
using System.Collections.Generic;
using Odnoklassniki.Util;
using UnityEngine;

namespace Odnoklassniki.Util
{
    public static class HTTP
    {
        public enum Method
        {
            GET
        }
    }
}

namespace Odnoklassniki
{
    public delegate void OKInitCallback(bool success);
    public delegate void OKAuthCallback(bool success);
    public delegate void OKRequestCallback(OKResponse response);
    public delegate void OKGetAppUsersCallback(string[] uids);
    public delegate void OKGetInfoCallback(OKUserInfo[] users);
    public delegate void OKGetCurrentUserCallback(OKUserInfo user);

    public static class OKSettings
    {
        public static string AppId;
        public static string AppKey;
        public static string AppName;
    }

    /// <summary>
    /// A reply of the OK API: its text, and its items where the reply is a JSON array.
    /// </summary>
    public class OKResponse
    {
        public string Text;
        public ArrayList Array = new ArrayList();
    }

    public class OKUserInfo
    {
        /// <summary>The field names that OK's users.getInfo takes.</summary>
        public static class Field
        {
            public const string uid = "uid";
            public const string name = "name";
            public const string first_name = "first_name";
            public const string last_name = "last_name";
            public const string age = "age";
            public const string pic128x128 = "pic128x128";
        }

        public string uid;
        public string name;
        public string firstName;
        public string lastName;
        public int age;
        public string pic128x128;
    }

    public static class OK
    {
        public static bool IsInitialized
        {
            get { return false; }
        }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        /// <summary>Null: nobody is signed in.</summary>
        public static string AccessToken
        {
            get { return null; }
        }

        /// <summary>Null: no advertising id on this device.</summary>
        public static string AdvertisingId
        {
            get { return null; }
        }

        public static void Init(OKInitCallback callback)
        {
            Debug.Log("OK: Odnoklassniki SDK is not available, not initialised");
            callback(false);
        }

        public static void Auth(OKAuthCallback callback)
        {
            Debug.Log("OK: Odnoklassniki sign-in is not available, not signed in");
            callback(false);
        }

        public static void Logout()
        {
        }

        public static void API(string method, HTTP.Method httpMethod, OKRequestCallback callback, bool useSession)
        {
            API(method, httpMethod, new Dictionary<string, string>(), callback, useSession);
        }

        public static void API(string method, HTTP.Method httpMethod, Dictionary<string, string> args, OKRequestCallback callback, bool useSession)
        {
            callback(NotSignedIn(method));
        }

        public static void GetAppUsers(OKGetAppUsersCallback callback)
        {
            callback(new string[0]);
        }

        public static void GetInfo(OKGetInfoCallback callback, string[] uids, string[] fields, bool emptyPictures)
        {
            callback(new OKUserInfo[0]);
        }

        /// <summary>
        /// Nobody is signed in, so there is no current user and the callback is not called.
        /// </summary>
        public static void GetCurrentUser(OKGetCurrentUserCallback callback, string[] fields)
        {
            Debug.Log("OK: not signed in, no current user");
        }

        public static void OpenInviteDialog(OKRequestCallback callback, string text, string[] uids)
        {
            callback(NotSignedIn("invite dialog"));
        }

        public static void OpenSuggestDialog(OKRequestCallback callback, string text, string[] uids)
        {
            callback(NotSignedIn("suggest dialog"));
        }

        static OKResponse NotSignedIn(string what)
        {
            var error = new Dictionary<string, object>
            {
                { "error_msg", "Not signed in to Odnoklassniki: " + what }
            };
            return new OKResponse { Text = global::MiniJSON.Json.Serialize(error) };
        }
    }
}

namespace odnoklassniki
{
    public static class LifecicleMonitor
    {
        /// <summary>
        /// Lifts the SDK's mute of the game's sound. The stand-in never opens an OK window and so
        /// never mutes anything: there is nothing to lift.
        /// </summary>
        public static void UnmuteGlobalSound()
        {
        }
    }
}
