/*
 * Sends requests to two server endpoints built from the configured API base; one of them passes a
 * rating value of 10000. ProcessRequest yields once per frame until the request stops processing,
 * reads the response, disposes the request, and logs the response when there is one.
 */
using System.Collections;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Tests
{
    public class PvPHackTest : MonoBehaviour
    {
        public void TogglePvPHack()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/pvp/hack"));
        }

        public void SetHighRating()
        {
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/pvp/setrating?value=10000"));
        }

        IEnumerator ProcessRequest(string url)
        {
            JSONWWW www = new JSONWWW(url);
            while (www.processing)
                yield return 0;

            var response = www.GetResponse();
            www.Dispose();

            if (response != null)
            {
                Log.Write(response.ToString());
            }
        }
    }
}
