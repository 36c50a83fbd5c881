/*
 * Requests the player's PvP league status (Send) or calls the out endpoint (SendLeave), then shows
 * the lobby. Both share one coroutine. A reply with pvp_status becomes an Enter-phase
 * UIPvPLobby.PanelData with optional quest data, which is pushed to the lobby component.
 */
using UnityEngine;
using System.Collections;
using GameCore.Common;
using static GameCore.Common.StateMachine;
using GameCore.UI.PvP;
using GameCore.Data;

namespace GameCore.Net
{
    public class PvPLeagueRequest : MonoBehaviour
    {
        public void Send()
        {
	        string url = AppplicationData.server_api + "/api/pvp/league";
            StartCoroutine(RequestProcess(url));
        }
        
		public void SendLeave()
        {
	        string url = AppplicationData.server_api + "/api/pvp/out";
            StartCoroutine(RequestProcess(url));
        }

		IEnumerator RequestProcess(string url)
		{
            JSONWWW www = new JSONWWW(url);
			while (www.processing)
			{
				yield return 0;
			}
            MiniJSON.JSONObject response = www.GetResponse();
			www.Dispose();

			if (response != null)
			{
                if (response.ContainsKey("pvp_status"))
                {
                    var pvp_node = response.GetObject("pvp_status");
                    var private_quest = response.GetObject("pvp_task");

					UIPvPLobby.PanelData data = new UIPvPLobby.PanelData();
					data.league_id = pvp_node.GetInt("league_id");
					data.rating = pvp_node.GetInt("rating");
					data.phase = UIPvPLobby.PvPPhase.Enter;

                    // Reads the same quest fields that PvPFight.ProcessQuestData reads; a null
                    // task leaves data.quest unset.
                    if (private_quest != null)
                    {
                        var reward_node = private_quest.GetObject("reward");
                        data.quest = new UIPvPLobby.QuestData();
                        data.quest.description = private_quest.GetString("description");
                        data.quest.progress = private_quest.GetInt("progress_current");
                        data.quest.progress_max = private_quest.GetInt("progress_max");
                        data.quest.reward_gold = reward_node.GetInt("gold");
                        data.quest.reward_exp = reward_node.GetInt("exp");
                    }

					ActionManager.Instance.State.GetSceneComponent<UIPvPLobby>().Set(data);
                }
				// The state switches to PvPLobby for any non-null reply, even one without
				// pvp_status, in which case no new panel data is set.
				ActionManager.Instance.State.state = GameState.PvPLobby;
            }
		}
    }
}
