using System;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Tools;

namespace GameCore.Data
{
    /// <summary>
    /// Server addresses of the client. They are read by LoadAppData from the settings file that
    /// ships with the code (Resources/appdata.json). The environment variable GAME_SERVER, when set
    /// (e.g. "http://127.0.0.1:5123"), replaces the scheme, host and port of every address, so a
    /// host or a test can point the client at its own server.
    /// </summary>
    public static class AppplicationData
    {
        public static string server_api;
        public static string server_bundles;
        public static string server_assets;
        public static string server_images;
        public static string server_data;
        public static string otherGamesLink;

        /// <summary>
        /// Devices allowed to log in with a password on the release server and to use the admin
        /// tools. None is known to this build.
        /// </summary>
        static readonly string[] adminDevices = new string[0];

        /// <summary>
        /// The addresses are there from the first use; StateMachine and the bundle loader read them
        /// again on start.
        /// </summary>
        static AppplicationData()
        {
            LoadAppData();
        }

        public static void LoadAppData()
        {
            TextAsset asset = Resources.Load<TextAsset>("appdata");
            if (asset == null)
            {
                Debug.LogError("AppplicationData: settings file Resources/appdata.json not found");
                return;
            }
            Dictionary<string, object> data = MiniJSON.Json.Deserialize(asset.text) as Dictionary<string, object>;
            if (data == null)
            {
                Debug.LogError("AppplicationData: settings file is not a JSON object");
                return;
            }

            string origin = Environment.GetEnvironmentVariable("GAME_SERVER");

            server_api = Read(data, "server_api", origin);
            server_bundles = Read(data, "server_bundles", origin);
            server_assets = Read(data, "server_assets", origin);
            server_images = Read(data, "server_images", origin);
            server_data = Read(data, "server_data", origin);
            otherGamesLink = Read(data, "otherGamesLink", origin);

            Log.Write("AppplicationData: server_api = {0}", server_api);
        }

        static string Read(Dictionary<string, object> data, string key, string origin)
        {
            object value;
            if (!data.TryGetValue(key, out value) || value == null)
            {
                return string.Empty;
            }
            string url = value.ToString();
            Uri uri;
            if (!string.IsNullOrEmpty(origin) && Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                // Only the origin changes; the path stays as the settings give it.
                url = origin.TrimEnd('/') + uri.PathAndQuery.TrimEnd('/');
            }
            return url;
        }

        /// <summary>
        /// The settings name a single server, the game's own, so the client is always on the
        /// release server.
        /// </summary>
        public static bool checkReleseServer
        {
            get
            {
                return true;
            }
        }

        public static bool checkAdminDevice
        {
            get
            {
                return Array.IndexOf(adminDevices, SystemInfo.deviceUniqueIdentifier) >= 0;
            }
        }

        /// <summary>
        /// A release client: on the release server and not on an admin device. Test labels and
        /// admin tools are off then.
        /// </summary>
        public static bool isReleaseVersion()
        {
            return checkReleseServer && !checkAdminDevice;
        }

        /// <summary>
        /// Moves to the next server of the settings. There is only the one, so the addresses are
        /// read again and stay the same.
        /// </summary>
        public static void SwitchServer()
        {
            LoadAppData();
        }
    }
}
