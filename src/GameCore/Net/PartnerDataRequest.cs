/*
 * Reports partner attribution data to the server, either on install or as a separate partner save.
 * The JSON overload pulls the af_sub3, af_sub4 and af_sub5 values and also forwards the whole
 * JSON. The other overload sends only the base form. The coroutine builds a form with store and
 * system info and posts it through a keyed QueueWWW. After a successful install report it sets
 * firstInstall, so later install reports stop before sending.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using System.Text;

#pragma warning disable CS1061

namespace GameCore.Net
{
    public class PartnerDataRequest : MonoBehaviour
    {
        public void SendPartnerData(string json, bool isInstall)
        {
            // If parsing fails, all three values stay null but the raw string is still forwarded
            // as params.
            JSONObject json_obj = JSONObject.Parse(json);

            string extra = null;
            string partnerUrl = null;
            string channelId = null;

            if (json_obj != null)
            {
                if (json_obj.ContainsKey("af_sub3"))
                {
                    extra = json_obj.GetString("af_sub3");
                }

                if (json_obj.ContainsKey("af_sub4"))
                {
                    partnerUrl = json_obj.GetString("af_sub4");
                }

                if (json_obj.ContainsKey("af_sub5"))
                {
                    channelId = json_obj.GetString("af_sub5");
                }

                Log.Write("AppsFlyerTrackerCallbacks extra " + extra);
                Log.Write("AppsFlyerTrackerCallbacks partnerUrl " + partnerUrl);
                Log.Write("AppsFlyerTrackerCallbacks channelId " + channelId);
            }
            else
            {
                Log.Write("AppsFlyerTrackerCallbacks json_obj = NULL !!!");
            }

            Log.Write("AppsFlyerTrackerCallbacks try 1");
            // The null url is replaced inside ProcessRequest, where isInstall picks the endpoint.
            StartCoroutine(ProcessRequest(null
                                        , extra
                                        , partnerUrl
                                        , channelId
                , json,
                isInstall));
            Log.Write("AppsFlyerTrackerCallbacks try 2");


        }
        /// <summary>
        /// Posts only the base form with store and system fields and no partner values.
        /// </summary>
        public void SendPartnerData(bool isInstall)
        {
            Log.Write("AppsFlyerTrackerCallbacks REQUEST SENDED NULL DATA");

            StartCoroutine(ProcessRequest(null
                                        , null
                                        , null
                                        , null
                ,null,
                isInstall));
        }

        private IEnumerator ProcessRequest(string url,
            string a,
            string b,
            string c,
            string fullJson,
            bool isInstall
                                            )
        {
            Log.Write("AppsFlyerTrackerCallbacks REQUEST SENDED isInstall = " + isInstall);
            url = isInstall ? AppplicationData.server_api + "/api/auth/install" : AppplicationData.server_api + "/api/auth/savePartner";

            // An install already reported returns before any form is built; partner saves are
            // never skipped this way.
            if (isInstall && PlayerPrefs.GetInt("firstInstall", 0) == 1) yield break;

            Log.Write("AppsFlyerTrackerCallbacks REQUEST SENDED url = " + url);
            WWWForm newForm = StringTools.UrlAddGooglePlayParams();
            newForm = StringTools.FormAddSystemInfo(newForm);

            // Only non-null values are added, so keys absent from the JSON are left out of the
            // form.
            if (a != null)
            {
                newForm.AddField("extra", a);
            }
            if (b != null)
            {
                newForm.AddField("partnerUrl", b);
            }
            if (c != null)
            {
                newForm.AddField("channelId", c);
            }

            if (fullJson != null)
            {
                newForm.AddField("params", fullJson);
            }

            if (newForm != null)
            {
                Log.Write("AppsFlyerTrackerCallbacks REQUEST SENDED " + a + "   " + b + "   " + c + "   " +
                                                newForm);
            }

            // Separate queue keys for install and partner save, so one kind of request does not
            // share a queue entry with the other.
            string key = isInstall ? "appFlyer_install" : "appFlyer_data";
            QueueWWW www = QueueWWW.GetInstance(key, url, newForm);
            while (www.processing) yield return 0;

            // On error, firstInstall stays unset, so a later install call posts again.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("Error at PartnerDataRequest = " + www.error);
                yield break;
            }

            www.Dispose();

            if (isInstall)
            {
                PlayerPrefs.SetInt("firstInstall", 1);
            }

            yield break;
        }

        
    }
}
