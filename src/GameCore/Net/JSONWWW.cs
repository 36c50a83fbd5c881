using System;
using UnityEngine;
using MiniJSON;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameState = GameCore.Common.StateMachine.GameState;

namespace GameCore.Net
{
    /// <summary>
    /// A request to the game's server that answers {"response": {...}}. The session id goes with
    /// it (UrlFinalizer). GetResponse gives the "response" object, or null when the request failed
    /// or the reply is not of that form; it also takes the player's and the server's data from the
    /// reply and handles the errors that concern every screen (see HandleError).
    /// </summary>
    public class JSONWWW : IDisposable
    {
        /// <summary>
        /// Error code of the last reply (0 without error), and for code 3, the silver missing and
        /// the gold that would pay for it.
        /// </summary>
        public static int V_last_request_error = 0;
        public static int V_need_gold = 0;
        public static int V_need_silver = 0;

        /// <summary>
        /// Error codes handled here for every request.
        /// </summary>
        public const int ErrorAuthRequired = 101;
        public const int ErrorPlayerBanned = 102;

        static float V_last_request_time = -1000f;

        /// <summary>
        /// When set, the server status of the reply (its ping) is taken into Player.
        /// </summary>
        public bool isCheckPing = true;

        readonly WWW www;
        bool is_parsed = false;
        JSONObject response;

        public JSONWWW(string url) : this(url, null)
        {
        }

        /// <summary>
        /// With a form the request is a POST of its fields.
        /// </summary>
        public JSONWWW(string url, WWWForm form)
        {
            url = UrlFinalizer(url);
            www = (form == null) ? new WWW(url) : new WWW(url, form);
            V_last_request_time = Time.time;
        }

        /// <summary>
        /// Seconds since the last JSONWWW was started.
        /// </summary>
        public static float TimeFromLastRequest
        {
            get
            {
                return Time.time - V_last_request_time;
            }
        }

        /// <summary>
        /// Adds the session id that the login stored (Player.phpsessid) as the PHPSESSID parameter,
        /// once.
        /// </summary>
        public static string UrlFinalizer(string url)
        {
            if (string.IsNullOrEmpty(Player.phpsessid) || url.Contains("PHPSESSID="))
            {
                return url;
            }
            return NetHelper.AddGetParam(url, "PHPSESSID", Player.phpsessid);
        }

        public bool processing
        {
            get
            {
                return !www.isDone;
            }
        }

        public string error
        {
            get
            {
                return www.error;
            }
        }

        /// <summary>
        /// The reply as text.
        /// </summary>
        public string requestString
        {
            get
            {
                return www.text;
            }
        }

        public string GetTextWWW()
        {
            return www.text;
        }

        public JSONObject GetResponse()
        {
            if (is_parsed)
            {
                return response;
            }
            is_parsed = true;

            if (!string.IsNullOrEmpty(www.error))
            {
                Log.Write("JSONWWW error: {0}", www.error);
                return null;
            }
            JSONObject json = JSONObject.Parse(www.text);
            if (json == null || !json.ContainsKey("response"))
            {
                Log.Write("JSONWWW: not a reply of the server: {0}", www.text);
                return null;
            }
            response = json.GetObject("response");

            NetHelper.Net_player_update(response);
            if (isCheckPing)
            {
                NetHelper.Net_server_update(response);
            }

            if (response.ContainsKey("error"))
            {
                HandleError(response.GetObject("error"));
            }
            else
            {
                V_last_request_error = 0;
            }
            return response;
        }

        /// <summary>
        /// Keeps the code and the amounts; a reply saying that the session is not signed in
        /// (ErrorAuthRequired) opens the login, and one saying that the player is banned for a time
        /// (ErrorPlayerBanned with banned_time) opens the block screen. The caller still gets the
        /// reply.
        /// </summary>
        static void HandleError(JSONObject error)
        {
            V_last_request_error = error.GetInt("code");
            V_need_gold = error.GetInt("need_gold");
            V_need_silver = error.GetInt("need_silver");
            Log.Write("JSONWWW server error {0}: {1}", V_last_request_error, error.GetString("message"));

            if (V_last_request_error == ErrorAuthRequired)
            {
                Player.phpsessid = null;
                ActionManager.Instance.State.ClearPHPSESSID();
                ActionManager.Instance.State.state = GameState.Login;
            }
            else if (V_last_request_error == ErrorPlayerBanned && error.ContainsKey("banned_time"))
            {
                Player.SetTimerBlock(error.GetInt("banned_time"));
                ActionManager.Instance.State.state = GameState.PlayerBlock;
            }
        }

        public void Dispose()
        {
            www.Dispose();
        }
    }
}
