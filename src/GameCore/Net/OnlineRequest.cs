/*
 * Fetches a page of the online player list and shows it in the UIOnline scene. SendOnline and
 * SendOnline_page store the caller's flag in IsClan_request and start the coroutine; a false flag
 * adds clan=1 to the URL. When the reply arrives, the coroutine copies the stored flag into the
 * panel data. It parses the page info, the "players" list with online flags and the "want" list
 * without them, and then switches to the Online state.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using GameCore.UI.Online;
using GameCore.Data;
using GameCore.Common;
using System.Collections.Generic;

namespace GameCore.Net {
    public class OnlineRequest : MonoBehaviour {
        
        /// <summary>
        /// Read when the reply arrives, so it holds the flag of the latest call rather than the one
        /// that started this coroutine.
        /// </summary>
        bool IsClan_request;
        
        public void SendOnline(bool IsClan) {
            IsClan_request = IsClan;
			if (IsClan) StartCoroutine (ProcessRequest (AppplicationData.server_api + "/api/online", null));
			else StartCoroutine (ProcessRequest (AppplicationData.server_api + "/api/online?clan=1", null));
        }
        public void SendOnline_page(int page, bool IsClan) {
            IsClan_request = IsClan;
            if (IsClan) StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/online?page=" + page, null));
            else StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/online?clan=1&page=" + page, null));
        }
        
        IEnumerator ProcessRequest(string url, WWWForm form) {
            JSONWWW www = new JSONWWW (url, form);
			while (www.processing)
				yield return 0;
			JSONObject response = www.GetResponse ();
            www.Dispose ();
            
			// A missing reply or one without "online" skips all parsing but still clears
			// is_request_wait below.
			if (response != null && response.ContainsKey ("online")) {
				UIOnline.PanelData PD = new UIOnline.PanelData();
				JSONObject online = response.GetObject ("online");
                PD.page = online.GetInt("page");
                PD.page_size = online.GetInt("page_size");
                PD.online_count = online.GetInt("online_count");
                PD.Is_clan = IsClan_request;
				if (online.ContainsKey ("players")) {
					
					JSONArray tourRating = online.GetArray ("players");
					PD.players = new List<UIOnline.PanelData_Element>();
					foreach (object item in tourRating) {
						JSONObject itemObject = new JSONObject (item);
                        
						UIOnline.PanelData_Element PDE = new UIOnline.PanelData_Element();
						PDE.id = itemObject.GetInt ("id");
						PDE.name = itemObject.GetString ("name");
						PDE.rating = itemObject.GetInt ("rating");
						// Only "players" entries read the online flag; "want" entries keep the
						// default for Is_online.
						PDE.Is_online = itemObject.GetBoolean("online");
						PD.players.Add(PDE);
					}
				}
				if (online.ContainsKey ("want")) {
					
					JSONArray tourRating = online.GetArray ("want");
					PD.want = new List<UIOnline.PanelData_Element>();
					foreach (object item in tourRating) {
						JSONObject itemObject = new JSONObject (item);
                        
						UIOnline.PanelData_Element PDE = new UIOnline.PanelData_Element();
						PDE.id = itemObject.GetInt ("id");
						PDE.name = itemObject.GetString ("name");
						PDE.rating = itemObject.GetInt ("rating");
						PD.want.Add(PDE);
					}
				}
                
                // Both branches hand PD to the UIOnline scene component and switch to the Online
                // state; the clan choice reaches the view only through PD.Is_clan.
                if (IsClan_request)
                {
                    ActionManager.Instance.State.GetSceneComponent<UIOnline>().Set(PD);
                    ActionManager.Instance.State.state = StateMachine.GameState.Online;
                } else
                {
                    ActionManager.Instance.State.GetSceneComponent<UIOnline>().Set(PD);
                    ActionManager.Instance.State.state = StateMachine.GameState.Online;
                }
				
			}
			// Clears the wait flag whatever the reply contained, so another request can start.
			ActionManager.is_request_wait = false;
        }
    }
}
