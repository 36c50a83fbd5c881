/*
 * Fetches another player's questionnaire by id and shows it in the questionnaire panel.
 * SendOtherProfileAnketa stores the id in a field and starts a coroutine that polls JSONWWW until
 * the reply is in. The reply's player_anketa fields and the stored id go into a PanelData, which
 * is handed to the panel before the game state is switched. If two calls overlap, both replies are
 * labelled with the later id, because they share the one field.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.OtherProfileAnketa;

namespace GameCore.Net
{
    public class OtherProfileAnketaRequest : MonoBehaviour
    {

        /// <summary>
        /// Read when the reply arrives, because the parsed fields do not include the id.
        /// </summary>
        private int profile_id_saved;

        public void SendOtherProfileAnketa(int profile_id)
        {
            profile_id_saved = profile_id;

            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/anketa/player?id=" + profile_id,
                null
                    ));
        }

        private IEnumerator ProcessRequest(string url, WWWForm form)
        {
            int Request_number = ActionManager.Request_number;
            JSONWWW www = new JSONWWW(url, form);
            while (www.processing) yield return 0;
            JSONObject response = www.GetResponse();
            www.Dispose();

            // If the request number changed while waiting, this reply is stale: it is dropped and
            // the panel and state are left as they are.
            if (Request_number != ActionManager.Request_number) yield break;

            if (response != null)
            {
                // Even without player_anketa, a default PanelData is still set and the state still
                // switches.
                UIOtherProfileAnketa.PanelData data = new UIOtherProfileAnketa.PanelData();
                if (response.ContainsKey("player_anketa"))
                {
                    JSONObject player_json = response.GetObject("player_anketa");

                    data.about = player_json.GetString("about");
                    data.name = player_json.GetString("name");
                    data.gender = player_json.GetString("gender");
                    data.city = player_json.GetString("city");
                    data.birth_date = player_json.GetString("birth_date");

                    data.profile_id = profile_id_saved;
                }
                ActionManager.Instance.State.GetSceneComponent<UIOtherProfileAnketa>().Set(data);
                ActionManager.Instance.State.state = StateMachine.GameState.OtherProfileAnketa;
            }
            ActionManager.is_request_wait = false;

        }
    }
}
