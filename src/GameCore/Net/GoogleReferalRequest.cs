/*
 * Sends Google Play tracking parameters to the auth endpoint once a session id exists, and retries
 * every 10 seconds after a transport error.
 */
using UnityEngine;
using System.Collections;
using GameCore.Data;
using GameCore.Common;
using GameCore.Tools;

namespace GameCore.Net
{
    public class GoogleReferalRequest : MonoBehaviour
    {
        void Start()
        {
        }

		public void Send()
		{
			string url  = AppplicationData.server_api + "/api/auth/googlePlayTrack";

            WWWForm form = StringTools.UrlAddGooglePlayParams();

            StartCoroutine(RequestProcess(url, form));
		}

        IEnumerator RequestProcess(string url, WWWForm form)
        {
            // Polls each frame until Player.phpsessid is non-empty, so nothing is sent before a
            // session exists.
            while (string.IsNullOrEmpty(Data.Player.phpsessid))
            {
                yield return 0;
            }
            QueueWWW www_ = QueueWWW.GetInstance("google_referal_request", url, form);
            while (www_.processing)
            {
                yield return 0;
            }
            if (!string.IsNullOrEmpty(www_.error))
            {
                Debug.Log(www_.error);
                // The retry calls Send again after 10 s, which rebuilds the form and waits for the
                // session again.
                Invoke("Send", 10.0f);
                yield break;
            }
            GameCore.Tools.Log.Write("referal data send success");

        }
    }
}
