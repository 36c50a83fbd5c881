/*
 * Loads, pages and deletes the gifts shown on a profile, either the viewer's own or another
 * player's. Send builds a GET URL with AddGetParam, and the coroutine fills the panel's unlimited
 * list from the reply. A first-page load clears the list and shows the panel. Paging only appends.
 * SendDelete keeps the gift id in a field so the reply handler can remove that element and lower
 * the gift count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.ProfileMain;
using EvnoNor;

#pragma warning disable CS0108
#pragma warning disable CS0219

namespace GameCore.Net
{
    public class ProfileGiftRequest : MonoBehaviour
    {
        /// <summary>
        /// Created on first use through ActionManager.Request and kept in a static field
        /// afterwards.
        /// </summary>
        public static ProfileGiftRequest Inst
        {
            get
            {
                if (InstVal == null) InstVal = ActionManager.Request<ProfileGiftRequest>();
                return InstVal;
            }
        }

        /// <summary>
        /// Uses ? for the first parameter and &amp; after that: "x/gifts" then "limit=8" gives
        /// "x/gifts?limit=8", and adding "way=1" then gives "x/gifts?limit=8&amp;way=1".
        /// </summary>
        public string AddGetParam(string url, string value)
        {
            if (url.Contains("?"))
            {
                url = url + "&" + value;
            }
            else
            {
                url = url + "?" + value;
            }
            return url;
        }

        public void Send()
        {
            // A negative lastId means a first-page load with no paging parameters.
            Send(true, -1);
        }

        public void Send(bool isPrevios, int lastId)
        {
            string url = AppplicationData.server_api + "/api/profile/gifts";
            // Another player's gifts come from a different endpoint, with that player's id as a
            // parameter.
            if (!UIProfileMain.static_panel_data.me)
            {
                url = AppplicationData.server_api + "/api/player/gifts";
                url = AddGetParam(url, "player_id="+ UIProfileMain.static_panel_data.profile_id.ToString());
            }
            // For player 7 with Send(false, 120), the URL becomes
            // .../api/player/gifts?player_id=7&way=1&filter=120&limit=8; way is -1 for earlier
            // pages and 1 for later ones.
            if (lastId >= 0)
            {
                if (isPrevios)
                {
                    url = AddGetParam(url, "way=-1");
                }
                else
                {
                    url = AddGetParam(url, "way=1");
                }
                url = AddGetParam(url, "filter=" + lastId.ToString());
            }
            url = AddGetParam(url, "limit=8");

            // isMain is true only for a first-page load, which clears and then shows the list.
            StartCoroutine(ProcessRequest(url,
                null, lastId < 0, false
                    ));
           
        }
        /// <summary>
        /// Held in one field, so with overlapping deletes the handler matches the most recent id.
        /// </summary>
        int deleteId = -1;
        public void SendDelete(int giftId)
        {
            deleteId = giftId;            
            string url = AppplicationData.server_api + "/api/profile/deleteGift";
            url = AddGetParam(url, "player_gift_id=" + giftId.ToString());
            StartCoroutine(ProcessRequest(url,
                null, false, true
                    ));

        }
        private IEnumerator ProcessRequest(string url, WWWForm form, bool isMain, bool isDelete)
        {
            int Request_number = ActionManager.Request_number;
            JSONWWW www = new JSONWWW(url, form);
            while (www.processing) yield return 0;
            JSONObject response = www.GetResponse();
            www.Dispose();

            // A stale reply changes neither the list nor the gift count.
            if (Request_number != ActionManager.Request_number) yield break;

            if (response != null)
            {
                if (isDelete)
                {
                    // Only a reply that has a success key removes anything; otherwise the list is
                    // left unchanged.
                    if (response.ContainsKey("success"))
                    {
                        foreach (GalvaroUnlimitedList.ElementData ed in UIProfileMain_Gifts.inst.unlimitedList.listOfElements)
                        {
                            // Stops after the first element whose id matches, after deleting it,
                            // fixing the scroll and lowering the shown gift count by one.
                            if (ed.id == deleteId)
                            {
                               
                                UIProfileMain_Gifts.inst.unlimitedList.DeleteElement(ed, false);
                                UIProfileMain_Gifts.inst.unlimitedList.CheckForceDeleting();
                                UIProfileMain_Gifts.inst.unlimitedList.CheckForceScrollReposition();
                                UIProfileMain_CharInfoAbout.DecrementGifts();
                                break;
                            }
                        }

                    }
                }
                else
                {
                    // Clearing comes before PrepareList and the appends, so a first page replaces
                    // the old items.
                    if (isMain)
                    {
                        UIProfileMain_Gifts.inst.unlimitedList.SetNull();
                    }

                    UIProfileMain_Gifts.inst.PrepareList();

                    if (response.ContainsKey("gifts"))
                    {

                        JSONArray gifts_list = response.GetArray("gifts");
                        foreach (object gi in gifts_list)
                        {
                            JSONObject gift_json = new JSONObject(gi);

                            int id = gift_json.GetInt("id");
                            // Each element keeps its raw gift JSON for the list to render later.
                            GalvaroUnlimitedList.ElementData element = new GalvaroUnlimitedList.ElementData(id, 0, gift_json);

                            UIProfileMain_Gifts.inst.unlimitedList.AddElement(element);
                        }
                    }
                    if (isMain)
                    {
                        UIProfileMain_Gifts.inst.Show();
                    }
                }



            }

            ActionManager.is_request_wait = false;

        }


        /// <summary>
        /// Backing field for Inst.
        /// </summary>
        static ProfileGiftRequest InstVal = null;

    }
}
