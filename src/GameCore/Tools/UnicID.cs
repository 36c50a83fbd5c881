namespace GameCore.Tools
{
    using System;
    using UnityEngine;

    /// <summary>
    /// An identifier of this installation, shown on the login screen for support requests.
    /// </summary>
    public static class UnicID
    {
        const string PrefsKey = "UnicID";

        /// <summary>
        /// A new random id (32 hex digits). With keep, the first id is stored in PlayerPrefs and
        /// returned again by every later call.
        /// </summary>
        public static string generateDeviceUniqueIdentifier(bool keep)
        {
            if (keep)
            {
                string stored = PlayerPrefs.GetString(PrefsKey, string.Empty);
                if (!string.IsNullOrEmpty(stored))
                {
                    return stored;
                }
            }
            string id = Guid.NewGuid().ToString("N");
            if (keep)
            {
                PlayerPrefs.SetString(PrefsKey, id);
                PlayerPrefs.Save();
            }
            return id;
        }
    }
}
