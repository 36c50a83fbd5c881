/*
 * Loads and saves the player's questionnaire shown in UIAnketa. SendAnketa fetches it, and
 * SendAnketa_update posts the panel's panel_data_sv as a form. Both pass the response to one
 * coroutine, which rebuilds PanelData from the "anketa" object, gives it to the panel and switches
 * the state to Anketa. That coroutine takes no Request_number snapshot and does not change
 * ActionManager.is_request_wait.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GameCore.Data;
using GameCore.UI;
using GameCore.UI.Clan;
using GameCore.UI.CommonPanel;
using GameCore.UI.Anketa;

using GameCore.Common;
using static GameCore.Common.StateMachine;
using MiniJSON;

using UnityEngine;


namespace GameCore.Net
{
	public class AnketaRequest : MonoBehaviour
	{
		public void SendAnketa()
		{ 
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/anketa", null));
		}

		public void SendAnketa_update()
		{
			// The form is built from the copy kept in panel_data_sv, so it carries whatever the
			// panel last stored there.
			UIAnketa.PanelData panel_data_temp = ActionManager.Instance.State.GetSceneComponent<UIAnketa>().panel_data_sv;

			WWWForm form = new WWWForm();
			form.AddField("about_max", panel_data_temp.about_max);
			form.AddField("about", panel_data_temp.about);
			form.AddField("name", panel_data_temp.name);
            // Gender is sent as a number: "male" becomes 0, and any other value, including an
            // empty or unknown string, becomes 1.
            if (panel_data_temp.gendre == "male")
            {
                form.AddField("gendre", 0);
            }
            else
            {
                form.AddField("gendre", 1);
            }
			form.AddField("city", panel_data_temp.city);
			form.AddField("birth_date", panel_data_temp.birth_date);
			// only_date is sent only when true; a false value is expressed by leaving the field
			// out.
			if(panel_data_temp.only_date)
			{
				form.AddField("only_date", 1);
			}
			form.AddField("info", panel_data_temp.info);

			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/anketa/update", form));
		}

        IEnumerator ProcessRequest( string url, WWWForm form )
        {
			JSONWWW www = new JSONWWW(url, form);
		
			while (www.processing)
				yield return 0;
			
			MiniJSON.JSONObject response = www.GetResponse();
			
			www.Dispose();            

            // A null response changes nothing. A response without "anketa" still opens the panel
            // with a default PanelData.
            if (response != null)
            {
                UIAnketa.PanelData panel_data = new UIAnketa.PanelData();

                if (response.ContainsKey("anketa"))
                {
                    JSONObject anketa_data = response.GetObject("anketa");
                    
                    panel_data.about_max    = anketa_data.GetInt("about_max");
                    panel_data.about        = anketa_data.GetString("about");
                    panel_data.name         = anketa_data.GetString("name");
                    panel_data.gendre       = anketa_data.GetString("gendre");
                    panel_data.city         = anketa_data.GetString("city");
                    panel_data.birth_date   = anketa_data.GetString("birth_date");
                    panel_data.only_date    = anketa_data.GetBoolean("only_date");
                    panel_data.info         = anketa_data.GetString("info");
                }

                ActionManager.Instance.State.GetSceneComponent<UIAnketa>().Set(panel_data);
                ActionManager.Instance.State.state = GameState.Anketa;
            }
        }
	}
}
