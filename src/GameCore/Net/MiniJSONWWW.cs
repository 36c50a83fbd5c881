/*
 * Two MonoBehaviours send clan HTTP requests from coroutines and turn the JSON replies into data
 * for the clan screens. ClanNewMembersRequest covers join requests, pages of online players
 * without a clan, accepting, declining, kicking and invites; ClanQuestRequest loads clan tasks and
 * claims their rewards. Each ProcessRequest stores ActionManager.Request_number, starts loading
 * its scenes, waits for JSONWWW, and drops the reply if that number has changed by the time the
 * scene is ready. Every path that reaches the end of a request clears
 * ActionManager.is_request_wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using GameCore;
using GameCore.Data;
using GameCore.Common;
using GameCore.UI;
using GameCore.Net;
using GameCore.UI.Fight;
using ClanQuest = GameCore.UI.ClanQuest;
 
namespace GameCore.Net
{
	public class ClanNewMembersRequest: MonoBehaviour
	{
		/// <summary>
		/// Page size sent as the limit parameter; a page of players shorter than this is treated as
		/// the end of the list in that direction.
		/// </summary>
		const int unlimitedLimit = 40;		
		
		/// <summary>
		/// Holds the id parsed by the invite, cancel and kick senders, and -1 until one of them
		/// runs; Convert.ToInt32 throws FormatException on a non-numeric string.
		/// </summary>
		public int profile_id = -1;
		
		public void SendWantToClanList()
		{
			// Loads the clan's join requests; the id argument of 0 is not read by the
			// WantToClanList branch.
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/reception",null,RequestType.WantToClanList,0));				
		}
		public void SendWhoOnlineNoClan()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/online?clan=1&limit=" + unlimitedLimit.ToString(),null,RequestType.WhithoutClan,0));				
		}
		/// <summary>
		/// Fetches the next page of players; way is passed as id, so when a page comes back short,
		/// 1 marks the max end and -1 the min end of the list; lastId goes as the filter.
		/// </summary>
		public void SendWhoOnlineNoClan(int way, int lastId)
		{
			Debug.Log("Get NEXT REQUEST");
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/online?clan=1&limit=" + unlimitedLimit.ToString() + "&way="+way.ToString()+ "&filter=" + lastId.ToString()
				,null,RequestType.WhithoutClanAdditional, way));				
		}
		public void SendAddToClan(int id)
		{
			// The accepted id is passed through so that PlayerAdded(id) receives it once the
			// server replies.
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/reception?accept_id=" + id.ToString(),null,RequestType.AddToClan, id));				
		}
		public void SendDeclineRequestToClan(int id)
		{
			// RequestType.WhithoutClanInvite matches no branch in ProcessRequest, so only the
			// player and server updates run for this reply.
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/reception?decline_id=" + id.ToString(), null, RequestType.WhithoutClanInvite, id));				
		}
		public void SendDeclineAllRequestsToClan(string clanId)
		{
			// The DeclineAll branch answers by setting the panel to an empty PanelData.
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/reception?decline_all=1", null, RequestType.DeclineAll, 0));				
		}
		
		public void SendWhoOnlineNoClanInvite(string id)		
		{
			profile_id = Convert.ToInt32(id);
			// Goes through ProcessRequestInvite, which loads no scene and does not compare
			// Request_number.
			StartCoroutine(ProcessRequestInvite(AppplicationData.server_api + "/api/clan/invite?id=" + id, null, RequestType.WhithoutClanInvite, 0));				
		}
		
		public void SendDeclineInvation(string id)
		{
			profile_id = Convert.ToInt32(id);
			Debug.Log("ClanNewMembersRequesr: отправка запроса /api/clan/inviteCancel?id=" + id);
			StartCoroutine(ProcessRequestInvite(AppplicationData.server_api + "/api/clan/inviteCancel?id=" + id, null, RequestType.WhithoutClanInvite, 0));				
		}
				
		public void SendClanKick(string player_id)
		{
			profile_id = Convert.ToInt32(player_id);
			Debug.Log("ClanNewMembersRequesr: отправка запроса /api/clan/kick?player_id=" + player_id);
			// profile_id is also passed as id; a reply without an error queues a fresh
			// Clan_Members request.
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/kick?player_id=" + player_id, null, RequestType.MemberKick, profile_id));				
		}
		
		/// <summary>
		/// Chooses which branch of ProcessRequest handles the reply.
		/// </summary>
		enum RequestType
		{
			WantToClanList,
			AddToClan,
			WhithoutClan,
			WhithoutClanAdditional,
			WhithoutClanInvite,
			DeclineInvation,
			ChangeRank,
			MemberKick,
			DeclineAll,
		}		
		
		private IEnumerator ProcessRequest(string url, WWWForm form, RequestType RT, int id)
		{
			// Stored before any waiting; if another request bumps ActionManager.Request_number
			// meanwhile, this reply is discarded at the check below.
			int Request_number = ActionManager.Request_number;
			
			// Both scenes start loading before the network call, so loading and the request
			// overlap.
			StateMachine.LoadScene("UIClanNewMembers");		
			StateMachine.LoadScene("UIClanMain");		
			
			JSONWWW www = new JSONWWW(url, form);
			while (www.processing) yield return 0;
			
			JSONObject response = www.GetResponse();		
			// The parsed response is read before Dispose and used from here on.
			www.Dispose();
			
			// Both scenes must report ready for this same request number before any component is
			// touched.
			while ((!ActionManager.Instance.State.SceneReady("UIClanNewMembers",Request_number)))
			{
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			while ((!ActionManager.Instance.State.SceneReady("UIClanMain",Request_number)))
			{
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			
			if (Request_number != ActionManager.Request_number) yield break;
			
			if (response != null)
			{
				// Player and server data are updated before the error check, so replies carrying
				// an error still apply them.
				NetHelper.Net_player_update(response);
				NetHelper.Net_server_update(response);					
				
				// An error clears the wait flag and ends the coroutine without touching the UI.
				if (response.ContainsKey("error"))
				{	
					Debug.Log ("Ошибка при смене звания");
					ActionManager.is_request_wait = false;					
					yield break;
				}
				
				if (RT == RequestType.WantToClanList)
				{
					if (response.ContainsKey("invites"))
					{
						UIClanNewMembers.PanelData data = new UIClanNewMembers.PanelData();						
						
						
						JSONArray jsonArray1 = response.GetArray("invites");
						foreach (object Obj in jsonArray1) 
						{
							JSONObject jsonObject = new JSONObject(Obj);
							UIClanNewMembers.TableElement EMain1 = new UIClanNewMembers.TableElement();
							
							EMain1.id = jsonObject.GetInt("player_id");
							EMain1.totalStats= jsonObject.GetInt("sum_stats");
							EMain1.playerName= jsonObject.GetString("name");	
							if (jsonObject.ContainsKey("img"))	EMain1.avatar= jsonObject.GetString("img");	
							data.listElements.Add(EMain1);
						}
					
						JSONObject jsonObject1 = response.GetObject("clan");
						data.clanId = jsonObject1.GetInt("id");
						
						// An empty request list, while the clan new members screen is not already
						// showing, queues the players-without-clan request instead of showing an
						// empty table; otherwise the table is filled and the state switched.
						if ((data.listElements.Count == 0)
							&& (ActionManager.Instance.State.state != StateMachine.GameState.ClanNewMembers))
						{
							ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewMembersWithoutClan);
						} 
						else
						{
							ActionManager.Instance.State.GetSceneComponent<UIClanNewMembers>().Set(data);
							ActionManager.Instance.State.state = StateMachine.GameState.ClanNewMembers;	
						}
					}
					// Only the key's presence counts, not its value.
					Player.is_clan_members_limit = response.ContainsKey("clan_members_limit");					
				}
				else if (RT == RequestType.DeclineAll)
				{
					UIClanNewMembers.PanelData data = new UIClanNewMembers.PanelData();						
					ActionManager.Instance.State.GetSceneComponent<UIClanNewMembers>().Set(data);
					ActionManager.Instance.State.state = StateMachine.GameState.ClanNewMembers;	
				}
				else if (RT == RequestType.AddToClan)
				{
					ActionManager.Instance.State.GetSceneComponent<UIClanNewMembers>().PlayerAdded(id);
				}
				else if (RT == RequestType.WhithoutClan || RT == RequestType.WhithoutClanAdditional)
				{
					Debug.Log("Игроки без клана");
					
					// Only the first page resets the panel; additional pages are added to the
					// existing list.
					if (RT == RequestType.WhithoutClan) ActionManager.Instance.State.GetSceneComponent<UIClanNewMembers>().SetWhithoutClan();
					FENNOVO_UnlimitedList unlimitedList = ActionManager.Instance.State.GetSceneComponent<UIClanNewMembers>().unlimitedList;
					
					//Игроки, которые хотят вступить в этот клан
					if ((RT == RequestType.WhithoutClan) && (response.ContainsKey("players_want")))
					{
						JSONArray jsonArray1 = response.GetArray("players_want");
												

						// The want-to-join separator takes key 1 and the entries keys 2 to 29:
						// after the entry at 29, count1 becomes 30 and the loop breaks, so at most
						// 28 entries are added.
						FENNOVO_UnlimitedList.ElementClass Separator = new FENNOVO_UnlimitedList.ElementClass();
						Separator.data.Add("separator",I2.Loc.ScriptLocalization.Get("clan.newMembers.want"));

						unlimitedList.AddElement(1,Separator,true);
													

						// Entry keys for the want-to-join group start right after the separator at
						// key 1.
						int count1 = 2;
						
						foreach (object Obj in jsonArray1) 
						{
							
							JSONObject jsonObject1 = new JSONObject(Obj);
							
							FENNOVO_UnlimitedList.ElementClass Elem = new FENNOVO_UnlimitedList.ElementClass();
							if(jsonObject1.ContainsKey("name"))
								Elem.data.Add("name", jsonObject1.GetString("name"));
							if(jsonObject1.ContainsKey("img"))							
								Elem.data.Add("img", jsonObject1.GetString("img"));
							if(jsonObject1.ContainsKey("player_id"))							
								Elem.data.Add("player_id", jsonObject1.GetInt("player_id").ToString());
							if(jsonObject1.ContainsKey("rating"))
								Elem.data.Add("rating", jsonObject1.GetInt("rating").ToString());
							// The online key is added only when the value is true, so an absent
							// key means offline or unknown.
							if(jsonObject1.ContainsKey("online")  && jsonObject1.GetBoolean("online") == true)
								Elem.data.Add("online", "true");

							// Marks these rows apart from the plain online players added below.
							Elem.data.Add("wantToClan", "true");
							
							unlimitedList.AddElement(count1, Elem, true);
							count1++;
							
							if (count1 >= 30) break;
						}						
					}
							
					if (response.ContainsKey("online"))
					{
						JSONObject jsonObject1 = response.GetObject("online");
						if (jsonObject1.ContainsKey("players"))
						{
							//Separator
							FENNOVO_UnlimitedList.ElementClass Separator = new FENNOVO_UnlimitedList.ElementClass();
							// This separator takes key 100 and the players keys of 1000 plus their
							// id, so the groups never share keys: 1, 2 to 29, 100, then 1000 and
							// up.
							Separator.data.Add("separator",I2.Loc.ScriptLocalization.Get("clan.newMembers.withoutClan"));
							unlimitedList.AddElement(100,Separator,true);

							
							
							JSONArray jsonArray1 = jsonObject1.GetArray("players");

							foreach (object Obj in jsonArray1) 
							{
								
								JSONObject jsonObject = new JSONObject(Obj);
								
								FENNOVO_UnlimitedList.ElementClass Elem = new FENNOVO_UnlimitedList.ElementClass();
								
								// For example, a player with id 57 gets key 1057.
								int index = 1000+jsonObject.GetInt("id");
								if(jsonObject.ContainsKey("name"))
									Elem.data.Add("name", jsonObject.GetString("name"));
								if(jsonObject.ContainsKey("img"))							
									Elem.data.Add("img", jsonObject.GetString("img"));
								if(jsonObject.ContainsKey("player_id"))							
									Elem.data.Add("player_id", jsonObject.GetInt("player_id").ToString());
								if(jsonObject.ContainsKey("id"))							
									Elem.data.Add("id", jsonObject.GetInt("id").ToString());
								if(jsonObject.ContainsKey("rating"))
									Elem.data.Add("rating", jsonObject.GetInt("rating").ToString());
								if(jsonObject.ContainsKey("online")  && jsonObject.GetBoolean("online") == true)
									Elem.data.Add("online", "true");

								// The last argument is true for the first page and false for
								// additional pages.
								if (RT == RequestType.WhithoutClan) unlimitedList.AddElement(index,Elem,true);
								else if (RT == RequestType.WhithoutClanAdditional) unlimitedList.AddElement(index,Elem,false);
										
							}						
							
							// A short page means no more players that way; for example 12 players
							// against a limit of 40. The first page marks both ends, while an
							// additional page marks only the end in its way direction.
							if (jsonArray1.Length < unlimitedLimit)
							{
								if (RT == RequestType.WhithoutClan || id == 1) 
								{
									unlimitedList.SetMaxId(true);
								}
								if (RT == RequestType.WhithoutClan || id == -1) 
								{
									unlimitedList.SetMinId(true);
								}
							}
						}
						else
						{
							// No players key is treated the same as a short page.
							if (RT == RequestType.WhithoutClan || id == 1) 
							{
								unlimitedList.SetMaxId(true);
							}
							if (RT == RequestType.WhithoutClan || id == -1) 
							{
								unlimitedList.SetMinId(true);
							}
						}
						
						// Only the first page switches the game state; additional pages leave it
						// as it is.
						if (RT == RequestType.WhithoutClan) ActionManager.Instance.State.state = StateMachine.GameState.ClanNewMembers;
					}
					
					// The members limit flag is refreshed for both first and additional pages.
					Player.is_clan_members_limit = response.ContainsKey("clan_members_limit");
				}
				
				else if (RT == RequestType.MemberKick)
				{
					// The members list again, without the player.
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Members, Player.clan_id.ToString());
				}
				
				if (response.ContainsKey("error"))	Debug.Log ("Ошибка при смене звания");
			}
		
			ActionManager.is_request_wait = false;	
		}

		/// <summary>
		/// Sends an invite or invite cancel, logs the raw text and clears the wait flag whatever
		/// the reply holds.
		/// </summary>
		private IEnumerator ProcessRequestInvite(string url, WWWForm form, RequestType RT, int id)
		{
			JSONWWW www = new JSONWWW(url, form);
			while (www.processing) yield return 0;
			
			Debug.Log("Приглашение отправлено " + www.GetTextWWW());	
			
			JSONObject response = www.GetResponse();			
					
			if (response != null && response.ContainsKey("success") && response.GetBoolean("success") == true)
			{
			}
				
			ActionManager.is_request_wait = false;																						
			
			// Disposed only after the text and the response have been read.
			www.Dispose();
		}
		
	}	
	
	/// <summary>
	/// Loads clan tasks and claims rewards; every reply is parsed into a UIClanQuestLog_v02 panel.
	/// </summary>
	public class ClanQuestRequest: MonoBehaviour
	{
		public void SendViewClanTasks()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clanTasks",null,RequestType.Main));
		}
		public void SendGetTask(int ID)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clanTasks/getTask?type_id=" + ID ,null,RequestType.Main));
		}
		
		public void SendRemoveTask(int ID)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clanTasks/removeTask?type_id=" + ID ,null,RequestType.Main));
		}
		public void SendRewardTask(int ID)
		{
			// Reward requests use RequestType.Complete, so the panel receives Complete(data)
			// instead of Set(data).
			string url = AppplicationData.server_api + "/api/clanTasks/rewardTask";
			url = NetHelper.AddGetParam(url,"type_id",ID.ToString());
			
			StartCoroutine(ProcessRequest(url,null,RequestType.Complete));
		}
		public void SendSilverBuyTast()
		{
			string url = AppplicationData.server_api + "/api/clanTasks/rewardTask";
			// Same reward endpoint, sending silver=1 in place of a type_id.
			url = NetHelper.AddGetParam(url,"silver","1");
			
			StartCoroutine(ProcessRequest(url,null,RequestType.Complete));
		}
		
		public void SendRefresh_Admin(int id)
		{
			string url = AppplicationData.server_api + "/api/admin/timeClanTask";
			// Admin request built from type_id and a time parameter; its reply is shown like a
			// normal task list.
			url = NetHelper.AddGetParam(url,"type_id",id.ToString());
			url = NetHelper.AddGetParam(url,"time","86400");
			
			StartCoroutine(ProcessRequest(url,null,RequestType.Main));
		}
		
		public void TestComplete(int id, int count)
		{
			// Admin request adding count to a task; its reply refreshes the panel like a normal
			// view.
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/admin/addClanTask?type_id="+id+"&count="+count, null,RequestType.Main));
		}
		
		enum RequestType
		{
			Main,
			Complete,
		}
		
		/// <summary>
		/// Unlike the new-members flow, the reply is parsed into panel data before waiting for the
		/// scene, and the request number is checked both before parsing and after the wait.
		/// </summary>
		private IEnumerator ProcessRequest(string url, WWWForm form, RequestType RType)
		{
			int Request_number = ActionManager.Request_number;
			
			// Starts loading the quest log scene while the request is in flight.
			StateMachine.LoadScene("UIClanQuestLog_v02");		
			
			JSONWWW www = new JSONWWW(url, form);
			while (www.processing) yield return 0;
			
			JSONObject response = www.GetResponse();		
			www.Dispose();
			
			// Drops the reply before parsing if another request has started meanwhile.
			if (Request_number != ActionManager.Request_number) yield break;
			
			if (response != null)
			{
				ClanQuest.UIClanQuestLog_v02.PanelData data = new ClanQuest.UIClanQuestLog_v02.PanelData();	

				
				// These static fields are reset on each reply and rebuilt from the task list
				// below.
				ClanQuest.UIClanQuestLog_v02.PanelData.quest_id_my = 0;
				
				if (response.ContainsKey("reward"))
				{
					JSONObject jsonObject = response.GetObject("reward");
					if (jsonObject != null)
					{
						data.reward = new ClanQuest.UIClanQuestLog_v02.Reward();
						
						data.reward.gold = jsonObject.GetInt("gold");
						data.reward.diamond = jsonObject.GetInt("diamond");
						data.reward.silver = jsonObject.GetInt("silver");
					}
				}
				
				
				if (response.ContainsKey("clan"))
				{
					JSONObject jsonObject = response.GetObject("clan");
					data.diamond = jsonObject.GetInt("collect_diamond");
					data.canOnlyHelpTask = jsonObject.DefGetBool("canOnlyHelpTask", false);
				}
				
				
				ClanQuest.UIClanQuestLog_v02.PanelData.quest_id_my_completed = false;
				
				if (response.ContainsKey("tasks"))
				{
					JSONArray json_array = response.GetArray("tasks");
			
					foreach (object Obj in json_array) 
					{
						JSONObject jsonObject = new JSONObject(Obj);
						
						ClanQuest.UIClanQuestLog_v02.QuestInfo quest = new ClanQuest.UIClanQuestLog_v02.QuestInfo();
						quest.type_id = jsonObject.GetInt("typeId");
						quest.sort_id = quest.type_id;
						quest.description = jsonObject.GetString("name");
						quest.count = jsonObject.GetInt("count");
						quest.finish = jsonObject.GetInt("finish");
						quest.name1 = jsonObject.GetString("userName");
						quest.name2 = jsonObject.GetString("helperName");
						// Any non-zero value counts as true.
						quest.can_remove = (jsonObject.GetInt("canRemove") != 0)? true : false;
						quest.can_complete = (jsonObject.GetInt("reward") != 0)? true : false;
					
						quest.timeFinish = jsonObject.GetInt("timeFinish");
						quest.bonus_x2 = jsonObject.GetBoolean("bonus");
						quest.timeCoolDown = jsonObject.GetInt("timeCoolDown");

						quest.reward_gold = jsonObject.GetInt("reward_gold");
						// The diamond reward is read as a string, unlike gold and silver.
						quest.reward_diamind = jsonObject.GetString("diamond");
						quest.reward_silver = jsonObject.GetInt("silver");
						
						quest.userOnline 	= jsonObject.GetBoolean("userOnline");
						quest.userGender 	= jsonObject.GetInt("userGender");
						quest.helperOnline 	= jsonObject.GetBoolean("helperOnline");
						quest.helperGender 	= jsonObject.GetInt("helperGender");
						
						quest.silverPrice = jsonObject.GetInt("silverPrice");
					
						//to find 					
						if ((quest.name1 == Player.player_name) || (quest.name2 == Player.player_name))
						{
							// The first task that names the player is chosen; a later one replaces
							// it only while the current choice is flagged completed. For example,
							// if the first is at count 5 of finish 5 with the player as helper,
							// the flag is true and the next own task takes over.
							if ((ClanQuest.UIClanQuestLog_v02.PanelData.quest_id_my == 0) || (ClanQuest.UIClanQuestLog_v02.PanelData.quest_id_my_completed))
							{
								ClanQuest.UIClanQuestLog_v02.PanelData.quest_id_my_completed = (quest.count >= quest.finish) && (quest.name2 == Player.player_name);
								
								ClanQuest.UIClanQuestLog_v02.PanelData.quest_id_my = quest.type_id;
							}
							// The player's own tasks get sort_id 0 and others keep their type_id;
							// a cooldown adds 1000, so type 7 on cooldown becomes 1007 and an own
							// task on cooldown becomes 1000.
							quest.sort_id = 0;
						}
						if (quest.timeCoolDown > 0)
						{
							quest.sort_id += 1000;
						}
						
						data.quests.Add(quest);
					}		
				}
				
				// Waiting for the scene can take a while, so the request number is checked again
				// afterwards.
				while ((!ActionManager.Instance.State.SceneReady("UIClanQuestLog_v02",Request_number)))
				{
					yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
				}	
				if (Request_number != ActionManager.Request_number) yield break;
					
				if (RType == RequestType.Main)	ActionManager.Instance.State.GetScene("UIClanQuestLog_v02").GetComponent<ClanQuest.UIClanQuestLog_v02>().Set(data);
				if (RType == RequestType.Complete)	ActionManager.Instance.State.GetScene("UIClanQuestLog_v02").GetComponent<ClanQuest.UIClanQuestLog_v02>().Complete(data);
	
				ActionManager.Instance.State.state = StateMachine.GameState.ClanQuests;		
			}
			else
			{
				// With no parseable reply, the panel is left untouched and ActionManager is
				// flagged to resend.
				ActionManager.is_need_resend = true;
			}
			ActionManager.is_request_wait = false;																						
			
		}		
	}	
}
