/*
 * Drives the clan dragon screens. Each public Send method starts ProcessRequest with an endpoint
 * and a RequestType, and the type selects how the response is handled. ProcessRequest starts
 * loading the UIClanDragonEnter scene when the request is made, then waits for that scene and for
 * its isReadyToBattle flag. It drops the result if ActionManager.Request_number changed in the
 * meantime. Main and Enter responses either fill UIClanDragonEnter with the dragon list and the
 * last fight's history, or, when a dragon object is present, load UIClanDragonV2 through
 * OnUIClanDragonLoading. Fight and Reward responses feed the fight log or the reward panel, and a
 * null response sets is_need_resend.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;
using GameCore.Data;

using GameCore.UI.ClanDragon;
using GameCore.Common;
using GameCore.UI.Fight;
using I2.Loc;
using GameCore.UI;
using GameCore.UI.MainMenu;
using GameCore.UI.Tooltip;

namespace GameCore.Net
{
	public class ClanDragonRequest : MonoBehaviour {
		
        /// <summary>
        /// Selects the branch in ProcessRequest. MainMenu and Notification match none of the
        /// type-specific branches, so for them only the shared minClanLevel and clan level updates
        /// apply, and is_request_wait is left as it is.
        /// </summary>
        enum RequestType
        {
            Main, 
            MainMenu, 
            Enter, 
            Fight, 
            Reward,
            Notification,
        };

		int dir_id = -1;

		public void SendClanDragonView()
        {
            Debug.Log("SendClanDragonId");
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clanDragon", null, RequestType.Main));
        }

        /// <summary>
        /// This overload always opens dragon id 1.
        /// </summary>
        public void SendClanDragonId()
		{
            Debug.Log("SendClanDragonId");
			SendClanDragonId(1);
		}

		public void SendClanDragonId(int IDD)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api+ "/api/clanDragon/open?id="+IDD, null, RequestType.Enter));
		}
		public void SendFight()
		{
            Debug.Log("SendClanDragonId");
			StartCoroutine(ProcessRequest(AppplicationData.server_api+ "/api/clanDragon/fight", null, RequestType.Fight));
		}

		public void SendClanDragonMain()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/main", null, RequestType.MainMenu));
		}

		public void SendSetNotified()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api+ "/api/clanDragon/setNotified", null, RequestType.Notification));
		}

		/// <summary>
		/// Uses the same endpoint as SendSetNotified and differs only in RequestType; neither type
		/// has a handling branch in ProcessRequest.
		/// </summary>
		public void SendSetNotifiedRewardGet()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api+ "/api/clanDragon/setNotified", null, RequestType.MainMenu));
		}

		public void SendGetReward()
		{
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clanDragon/getReward", null, RequestType.Reward));
        }
		/// <summary>
		/// Posts target_id to the travel endpoint and handles the reply as a Main request, so the
		/// result is either the entry screen or the fight scene, the same as SendClanDragonView.
		/// </summary>
		public void SendDirection(int id)
        {
            WWWForm form = new WWWForm();
            form.AddField("target_id", id);
			dir_id = id;
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/travel", form, RequestType.Main));
        }


		/// <summary>
		/// Waits until UIClanDragonV2 reports ready before touching its singleton. Only then does
		/// it set the ClanDragon state, pass the whole response to Set and clear is_request_wait.
		/// </summary>
		IEnumerator OnUIClanDragonLoading(JSONObject resp) {
            StateMachine.LoadScene("UIClanDragonV2");

			while(!ActionManager.Instance.State.SceneReady("UIClanDragonV2")){
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
				
			}

			ActionManager.Instance.State.state = StateMachine.GameState.ClanDragon;
			UIClanDragonV2.inst.Set(resp); 

            ActionManager.is_request_wait = false;
		}

		IEnumerator ProcessRequest(string url, WWWForm form, RequestType RType) {	

            // Takes a snapshot of the global request counter; the check after the waits compares
            // against it to detect a newer request.
            int Request_number = ActionManager.Request_number;
            

			// The entry scene load starts before the request is sent, for every RequestType,
			// including fight and reward requests.
			StateMachine.LoadScene("UIClanDragonEnter");
			JSONWWW www_ = new JSONWWW(url,form);
			
			while(www_.processing){
				yield return 0;
			}
			
			JSONObject response = www_.GetResponse();
			
			www_.Dispose ();
            while (!ActionManager.Instance.State.SceneReady("UIClanDragonEnter"))
            {
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
            }

            // A second gate: no response is applied until the static isReadyToBattle on
            // UIClanDragonEnter is true.
            while (!UIClanDragonEnter.isReadyToBattle)
			{
                yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			
            // A superseded request exits here without touching the UI or is_request_wait.
            if (Request_number != ActionManager.Request_number)
            {
                yield break;
            }
			if (response != null)
			{
				
				
				// These two statics are updated for every request type before the type-specific
				// branch runs.
				if (response.ContainsKey("minClanLevel"))
				{
					UIClanDragonEnter.minClanLevel = response.GetInt("minClanLevel");
				}

                if (response.ContainsKey("clan"))
                {
                    JSONObject clanRes = response.GetObject("clan");
                    UIClanDragonEnter.clanLevel = clanRes.GetInt("level");
                }
                // win defaults to false when the packet lacks it. The reward panel opens only if
                // exp, silver, gold or items are non-empty; an empty reward instead queues a main
                // menu request.
                if (RType == RequestType.Reward)
                {
                    if(response.ContainsKey("reward"))
					{
						JSONObject reward_packet = response.GetObject ("reward");

						bool win = false;
						if (reward_packet.ContainsKey ("win")) {
							win = reward_packet.GetBoolean ("win");
						}

						UIReward_v4.PanelData reward = new UIReward_v4.PanelData (response.GetObject ("reward"), win, UIReward_v4.RewardType.Dragon);
						if (reward.exp > 0 || reward.silver > 0 || reward.gold > 0 || reward.items.Count > 0)
						{
							UIReward_v4.inst.Set(reward);
						}
						else
						{
							ActionManager.RequestAdd(() => 
							{ 
								ActionManager.Request<MainMenuRequest>().Send(true); 
							});
						}
                        ActionManager.is_request_wait = false;
					}
                }
                else if(RType == RequestType.Main || RType == RequestType.Enter)
                {
                    // Without a dragon object the response describes the entry screen, or a reward
                    // still waiting to be collected.
                    if (!response.ContainsKey("dragon"))
                    {
						// A true reward flag hands control to the main menu's clan dragon button
						// handler and stops.
						if(response.ContainsKey("reward") && response.GetBoolean("reward"))
						{
							ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().OnBtnClanDragon();
							ActionManager.is_request_wait = false;
							yield break;
						}

						ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().WithoutClan = false;
						
						bool clan_error = false;
						if (response.ContainsKey("error"))
						{
							// Code 400 shows the daysLimitEnter tooltip and stops. Code 173
							// continues, but first marks the screen as without a clan, with a
							// closed door, zero diamonds and cleared data, and it also skips the
							// isBlockedDoor update below. Any other code changes nothing here.
							if (response.GetObject("error").GetInt("code") == 173 || response.GetObject("error").GetInt("code") == 400)
							{
								if (response.GetObject("error").GetInt("code") == 400)
								{
									Debug.Log("игрок не в клане");
									UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.Get("clan.dragon.tooltip.daysLimitEnter")));
                                    ActionManager.is_request_wait = false;
                                    yield break;
								}
								else
								{
									ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().isOpenDoor = false;
									ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().WithoutClan = true;

									ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().DiamondsLabelPositioner.labelPrev.text = I2.Loc.ScriptLocalization.clan_inCoffersOfClan;

									
									ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().DiamondsLabelPositioner.labelPost.text = "0";
									ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().SetNull();
									clan_error = true;
								}
							}
						}
						
						
						if (!clan_error)
						{
							// A top-level error equal to -1 blocks the door; a missing or
							// different error unblocks it.
							if (response.ContainsKey("error") && response.GetInt("error") == -1)
							{
								ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().isBlockedDoor = true;
							}
							else
							{
								ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().isBlockedDoor = false;
							}
						}
						
						
						// isLeader follows the open flag and is false when the flag is missing.
						if (response.ContainsKey("open"))
						{
							ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().isLeader = response.GetBoolean("open");
						}
						else
						{
							ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().isLeader = false;
						}

						if (response.ContainsKey("openCount"))
						{
							// Only an explicit openCount of 0 clears CanOpenDragonTwiceAtWeek. Any
							// other count, or a missing key, sets it to true.
							ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().CanOpenDragonTwiceAtWeek = (response.GetInt("openCount") == 0) ? false:true;
						}
						else
						{
							ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().CanOpenDragonTwiceAtWeek = true;
						}
						
						
						// HistoryEmpty is reset on every response and set again, together with
						// Flash_Reset, only when history is absent.
						ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().HistoryEmpty = false;
						
						if (!response.ContainsKey("history"))
						{
							Debug.Log("нет истории");
                            
							ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().HistoryEmpty = true;
                            ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().Flash_Reset();
						}
						if (response.ContainsKey("clan"))
						{
							JSONObject clanRes = response.GetObject("clan");
							ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().DiamondsLabelPositioner.labelPrev.text = I2.Loc.ScriptLocalization.clan_inCoffersOfClan;
							ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().DiamondsLabelPositioner.labelPost.text = clanRes.GetInt("diamond").ToString();
							// The clan's diamond count is both shown in the label and cached in
							// Player.clan_diamond.
							Player.clan_diamond =  clanRes.GetInt("diamond");
						}

						// Reset so that a value from an earlier response does not carry over;
						// below, only the dragon with server id 1 can set it again.
						ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().not_allow = false;
						
						if (response.ContainsKey("dragons"))
						{
							ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().isOpenDoor = false;

							UIClanDragonEnter.DragonsList DL = new UIClanDragonEnter.DragonsList();

							JSONArray dragonsJ = response.GetArray("dragons");
							foreach (object dragonJ in dragonsJ)
							{
								JSONObject dragonSingle = new JSONObject(dragonJ);

								UIClanDragonEnter.DragonLog dragon = new UIClanDragonEnter.DragonLog();
								// Server ids start at 1 and the list stores them from 0, so server
								// id 1 becomes 0.
								dragon.id = dragonSingle.GetInt("id") - 1;
								dragon.image1 = dragonSingle.GetString("image1");
								dragon.image2 = dragonSingle.GetString("image2");
								dragon.straight = dragonSingle.GetInt("straight");
								dragon.health = dragonSingle.GetInt("health");
								dragon.defense = dragonSingle.GetInt("defense");
								dragon.imageWin = dragonSingle.GetString("image_win");
								dragon.imageLose = dragonSingle.GetString("image_nowin");
								dragon.description = dragonSingle.GetString("description");
								dragon.name1 = dragonSingle.GetString("name");
								dragon.name2 = dragonSingle.GetString("name2");
								dragon.name3 = dragonSingle.GetString("name3");
								dragon.name4 = dragonSingle.GetString("name4");
								dragon.diamond = dragonSingle.GetInt("diamond");

								DL.DragonLogs.Add(dragon);
								Debug.Log("tdi.description: " + dragon.description);
								
								// not_allow comes only from the entry with server id 1 and
								// defaults to false when the key is missing.
								if (dragonSingle.GetInt("id") == 1)
								{
									UIClanDragonEnter.inst.not_allow = dragonSingle.DefGetBool("not_allow", false);
								}
							}
							UIClanDragonEnter.DragonHistory DHis = new UIClanDragonEnter.DragonHistory();
							
							if (response.ContainsKey("history"))
							{
								Debug.Log("Contains history");
								JSONObject histories = response.GetObject("history");

								if (histories.ContainsKey("kill_player"))
								{
									JSONObject history = histories.GetObject ("kill_player");

									DHis.killer_gold = history.GetInt ("gold");
									DHis.killer = history.GetString ("name");
									Debug.Log("history killer "+DHis.killer);
								}

								if (histories.ContainsKey("mithril_players"))
								{
									JSONArray mifril_players = histories.GetArray ("mithril_players");
									foreach (object history in mifril_players)
									{
										JSONObject history_par = new JSONObject(history);	
										DHis.listMifrilPlayers.Add (history_par.GetString ("name"));
									}
								}


								if (histories.ContainsKey("dragon"))
								{
									JSONObject history = histories.GetObject ("dragon");
									DHis.loc = history.GetString ("location");
									DHis.dragon_name = history.GetString ("dragonName");
									Debug.Log("dragon Name "+DHis.dragon_name);
								}

								// The fight summary fields are read from the history object
								// itself, not from each player, and only when a players array
								// exists. DHP is cleared before the players are added.
								if (histories.ContainsKey("players"))
								{
									JSONArray players = histories.GetArray ("players");
									DHis.fast_kill = histories.GetBoolean("fast_kill");
									DHis.win = histories.GetBoolean("win");
									DHis.date = histories.GetString("date");
									DHis.budget_silver = histories.GetInt("budget_silver");
									DHis.budget_exp = histories.GetInt("budget_exp");
									DHis.percent = histories.GetInt("percent");
									DHis.budget_gold = histories.GetInt("budget_gold");
									DHis.DHP.Clear();

									foreach (object history in players)
									{
										JSONObject history_par = new JSONObject(history);	

										UIClanDragonEnter.DragonHistoryPlayers dhps = new UIClanDragonEnter.DragonHistoryPlayers();
										dhps.name = history_par.GetString ("name");
										dhps.damage = history_par.GetInt ("damage");

										dhps.avatar = history_par.GetString ("avatar");
										Debug.Log("players Name "+dhps.name);
										DHis.DHP.Add (dhps);
									}
									Debug.Log("DHis.DHP:"+DHis.DHP.Count);
								}
							}
							DL.DragonH = DHis;
							
							
							// When not_allow is set, only the tooltip is shown and the entry
							// screen is neither filled nor switched to. Otherwise the list is
							// passed to Set before the state changes.
							if (UIClanDragonEnter.inst.not_allow)
							{
								Debug.Log("игрок не в клане");
								UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.Get("clan.dragon.tooltip.daysLimitEnter")));
							}
							else
							{
								ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().Set(DL);
								ActionManager.Instance.State.state = StateMachine.GameState.ClanDragonEnter;
							}
                            ActionManager.is_request_wait = false;
                            yield break;
						}
						else
						{
							// Without a dragons array the state still switches to ClanDragonEnter,
							// which shows whatever data the screen already holds.
							ActionManager.is_request_wait = false;
							ActionManager.Instance.State.state = StateMachine.GameState.ClanDragonEnter;
						}
                        yield break;
                    }
                    else
                    {
                        // A dragon object means a fight is in progress. Unless not_allow is set,
                        // the fight scene is loaded, and OnUIClanDragonLoading clears
                        // is_request_wait once that scene is ready.
                        JSONObject dragonSingle = response.GetObject("dragon");
                        UIClanDragonEnter.inst.not_allow = dragonSingle.DefGetBool("not_allow", false);

                        if (UIClanDragonEnter.inst.not_allow)
                        {
                            Debug.Log("игрок не в клане");
                            UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.Get("clan.dragon.tooltip.daysLimitEnter")));
                        }
                        else
                        {
                            StartCoroutine(OnUIClanDragonLoading(response));
                        }
                    }
                }
                else if(RType == RequestType.Fight)
                {
                    // A reward with no dragon means the fight has ended, so a ClanDragonReward
                    // request is queued. Any other Fight response updates the fight log in
                    // UIClanDragonV2.
                    if(response.ContainsKey("reward") && !response.ContainsKey("dragon"))
                    {
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonReward);
                    }
                    else
                    {
                        UIClanDragonV2.inst.SetFightLog(response);
                    }
                    ActionManager.is_request_wait = false;
                }
			}
			else
			{
				// A null response asks ActionManager to resend the request and releases the wait
				// flag.
				ActionManager.is_need_resend = true;
				ActionManager.is_request_wait = false;
			}
		}
	
	}
}
