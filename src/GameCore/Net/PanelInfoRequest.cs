/*
 * Shows help text for a named topic, fetching it from the server or reusing a copy cached in
 * PlayerPrefs. The cache is keyed by topic name plus current language, and it stores the hour of
 * the fetch. A new fetch is made when the current hour differs, or always on an admin device. Text
 * is shown with the helper portrait of whichever maze panel is active, or plainly otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using I2.Loc;
using GameCore.UI;
using GameCore.UI.PanelInfo;

namespace GameCore.Net
{
    public class PanelInfoRequest : MonoBehaviour
    {
        /// <summary>
        /// Shared counter, advanced once per fetch coroutine.
        /// </summary>
        public static int num = 0;
        public void GetInfoText(string str)
        {
            UIPanelInfo.instance.SetLinkButtonTag(str);
            // Cache key is the topic name followed by the language text, so each language keeps
            // its own copy.
            string tag = str + FENNOVO_Localization.currentLang.ToString();
          
            // The stored value is an hour of day only: text cached at 14:10 is served again at
            // 14:50, and also at 14:30 on a later day.
            if(AppplicationData.checkAdminDevice)
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/help?name=" + str, str));
            else if (DateTime.Now.Hour != PlayerPrefs.GetInt("InfoPanelHashTime_" + tag, -1))
                StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/help?name=" + str, str));
            else
            {
                // The maze entry panel takes priority over the maze map; each passes its own
                // portrait and the same offset of (-62, 349).
                if (UIMaze_Enter.Inst.gameObject.activeSelf)
                {
                    UIPanelInfo.ShowInfo(PlayerPrefs.GetString("InfoPanel_" + tag), tag, UIMaze_Enter.Inst.sprGirlHalp.sprite2D, -Vector3.right * 62 + Vector3.up * 349);
                }
                else if (UIMaze_Map.Inst.gameObject.activeSelf)
                {
                    UIPanelInfo.ShowInfo(PlayerPrefs.GetString("InfoPanel_" + tag), tag, UIMaze_Map.Inst.sprGirlHalp.sprite2D, -Vector3.right * 62 + Vector3.up * 349);
                }
                else
                {
                    UIPanelInfo.ShowInfo(PlayerPrefs.GetString("InfoPanel_" + tag), tag);
                }
            }
        }
        
        private IEnumerator ProcessRequest(string url, string TypeLoc)
        {
            string tag = TypeLoc + FENNOVO_Localization.currentLang.ToString();
            int thisnum = num++;
            int Request_number = ActionManager.Request_number;
            JSONWWW www_ = new JSONWWW(url);
            while (www_.processing) yield return 0;
            JSONObject response = www_.GetResponse();
            www_.Dispose();
            Debug.Log("Client: "+url);
            // A stale reply is dropped before caching, so it neither updates PlayerPrefs nor shows
            // anything.
            if (Request_number != ActionManager.Request_number) yield break;

            if (response != null && response.ContainsKey("text"))
            {
                Debug.Log("Server: " + response.ToString());
                // Text and hour are saved before display, so the next call within this hour reads
                // the cache.
                PlayerPrefs.SetString ("InfoPanel_" + tag, response.GetString ("text"));
                PlayerPrefs.SetInt("InfoPanelHashTime_" + tag, DateTime.Now.Hour);
                if (UIMaze_Enter.Inst.gameObject.activeSelf)
                {
                    UIPanelInfo.ShowInfo(response.GetString("text"), TypeLoc, UIMaze_Enter.Inst.sprGirlHalp.sprite2D, -Vector3.right * 62 + Vector3.up * 349);
                }
                else if (UIMaze_Map.Inst.gameObject.activeSelf)
                {
                    UIPanelInfo.ShowInfo(response.GetString("text"), TypeLoc, UIMaze_Map.Inst.sprGirlHalp.sprite2D, -Vector3.right * 62 + Vector3.up * 349);
                }
                else
                {
                    UIPanelInfo.ShowInfo(response.GetString("text"), TypeLoc);
                }
                Tools.Log.Write(response.ToString());   

            }

            ActionManager.is_request_wait = false;

        }

    }
}
