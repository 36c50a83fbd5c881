/*
 * Sends clan requests to the game server and turns each JSON reply into data for a clan UI panel
 * plus a new game state. Every public Send method builds a URL, either as a query string or a
 * WWWForm, and starts the ProcessRequest coroutine with a RequestType tag. The coroutine waits for
 * the JSONWWW reply and for the clan scenes, then drops the reply if ActionManager.Request_number
 * has moved on. It handles error codes, then branches on the tag, and some branches start
 * follow-up requests of their own. The coroutines share the clanValidate field and the static
 * budget filter fields, and clear ActionManager.is_request_wait when they finish.
 * SendAcceptInvation and ChangeRank go through ActionManager.RequestCallback instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using GameCore.Common;
using UnityEngine;
using GameCore.Data;

namespace GameCore.Net
{
    /// <summary>
    /// A MonoBehaviour, because every request runs as a Unity coroutine started on this component,
    /// so the component must stay alive until the reply has been handled.
    /// </summary>
    public class ClanRequest : MonoBehaviour
	{
		/// <summary>
		/// Holds the name last passed to SendValidateMyClan. The ValidateClan branch compares the
		/// server's returned name with it: when they match, creation goes ahead with this name;
		/// when they differ, the player is asked to accept the server's spelling.
		/// </summary>
		private string clanValidate = string.Empty;
		/// <summary>
		/// Set by SendClanBudgetHistory before its request starts. Being static, the values are
		/// shared by every ClanRequest instance.
		/// </summary>
		public static int lastTypeBudget;
		public static int lastSortType;

		/// <summary>
		/// Tagged Main, so the reply goes through the clan-page branch of ProcessRequest. That
		/// branch shows the sign-in panel when the reply has no_user_clan, and otherwise fills
		/// UIClanMain from the clan object.
		/// </summary>
		public void SendClan(int id)
		{
			Debug.Log("go to clan with id= " + id);
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan?id=" + id, null, RequestType.Main));
		}
		/// <summary>
		/// The name travels as a POST form field rather than in the query. The Main tag means a
		/// found clan is shown through the same clan-page branch as SendClan.
		/// </summary>
		public void SendBest_find_clan(string name)
		{
			WWWForm form = new WWWForm ();
			form.AddField ("name", name);
			Debug.Log("name: "+name);

			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/best/searchClan", form, RequestType.Main));

		}
		
		/// <summary>
		/// The MyClan tag is one of the five tags accepted by the clan-page branch, so its reply is
		/// handled exactly like a Main reply.
		/// </summary>
		public void SendMyClan()
		{
            Debug.Log("Вызов клана SendMyClan();");
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/myClan", null, RequestType.MyClan));
		}
		
		/// <summary>
		/// The flag is sent as the integer 1 or 0. A no_user_clan reply then feeds clan_want into
		/// the sign-in panel's isSignInProcess.
		/// </summary>
		public void SendClanWantToClan(bool isWant)
		{
			WWWForm form = new WWWForm();
			if(isWant)
				form.AddField("want", 1);
			else
				form.AddField("want", 0);
			
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/want", form, RequestType.WantToClan));
		}
		/// <summary>
		/// rewrite=1 is always sent. The ClanAddMe tag makes the reply pass through the clan-page
		/// branch and then the separate ClanAddMe block, which sets UIClanMain.IsAddRequest.
		/// </summary>
		public void SendClanAddToClan(string clanId)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/enter?clan_id=" + clanId + "&rewrite=1", null, RequestType.ClanAddMe));
		}
		
		/// <summary>
		/// The reply is read only by the ClanDontAddMe block near the end of ProcessRequest. A
		/// reply with no success key changes nothing there.
		/// </summary>
		public void SendClanDontAddToClan(string clanId)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/enterCancel?clan_id=" + clanId, null, RequestType.ClanDontAddMe));
		}
		
		/// <summary>
		/// Example: TypeBudget 2 and SortType 1 produce
		/// ".../api/clan/budgetHistory?type=2&amp;sort=1". The filter is stored in the statics
		/// before the request starts.
		/// </summary>
		public void SendClanBudgetHistory(int TypeBudget, int SortType)
		{
			lastTypeBudget = TypeBudget;
			lastSortType = SortType;

			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/budgetHistory?" + "type=" + TypeBudget + "&sort=" + SortType, null, RequestType.ClanBudget));
		}
		
		/// <summary>
		/// These four per-currency methods send the same id-only query. Which column a row shows is
		/// decided later by the ClanBudget branch from the keys each history row carries.
		/// </summary>
		public void SendClanBudgetHistoryGold(int clanId)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/budgetHistory?" + "id=" + clanId, null, RequestType.ClanBudget));
		}
		public void SendClanBudgetHistorySilver(int clanId)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/budgetHistory?" + "id=" + clanId, null, RequestType.ClanBudget));
		}
		public void SendClanBudgetHistoryExp(int clanId)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/budgetHistory?" + "id=" + clanId, null, RequestType.ClanBudget));
		}
		public void SendClanBudgetHistoryDiamond(int clanId)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/budgetHistory?" + "id=" + clanId, null, RequestType.ClanBudget));
		}

		/// <summary>
		/// An empty id adds no query, so the server picks the clan. A value of "42" becomes
		/// "/api/clan/members?clan_id=42". A null id is not equal to string.Empty, so it yields
		/// "?clan_id=" with no value.
		/// </summary>
		public void SendClanMembers(string clanId)
		{
			WWWForm form = new WWWForm();
			if (clanId != string.Empty) 
			{
				clanId = "?clan_id=" + clanId;
			}
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/members" + clanId, null, RequestType.MembersClan));

			Debug.Log ("SendClanMembers(" + clanId + ") " + "/api/clan/members" + clanId);
		}
		/// <summary>
		/// Reads the id from UIClanMain.clanInfo. It therefore relies on a clan page having been
		/// shown earlier, so that clanInfo has been filled.
		/// </summary>
		public void SendClanMembers()
		{
			WWWForm form = new WWWForm();
			string clanId = "?clan_id=" + Common.ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().clanInfo.id;
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/members" + clanId, null, RequestType.MembersClan));
			
			Debug.Log ("SendClanMembers2(" + clanId + ") " + "/api/clan/members" + clanId);
		}

		/// <summary>
		/// Runs through ActionManager.RequestCallback with the "UIClanMain" scene name instead of
		/// ProcessRequest. On success it reloads the player's own clan through SendMyClan. On
		/// failure it resets the main menu and queues a MainMenu request.
		/// </summary>
		public void SendAcceptInvation()
		{
			string server = AppplicationData.server_api+"/api/clan/acceptInvite";

			Common.ActionManager.RequestCallback(server,null,"UIClanMain",(success,response) => 
			                                     {
			if (success) {
				SendMyClan();
			}else{
			     Common.ActionManager.Instance.State.GetSceneComponent<UI.MainMenu.UIMainMenu>().Set();
			     Common.ActionManager.RequestClass_add(Common.ActionManager.RequestTypes.MainMenu);


			}

		});
		}
		
		/// <summary>
		/// The switch back to the main menu happens right away, without waiting for the reply. The
		/// reply itself only reaches the ClanDeclineInvation branch, which clears
		/// Player.highlight_invation.
		/// </summary>
		public void SendDeclineInvation()
		{
			WWWForm form = new WWWForm();
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/declineInvite", null, RequestType.ClanDeclineInvation));
			Common.ActionManager.Instance.State.GetSceneComponent<UI.MainMenu.UIMainMenu>().Set();
			Common.ActionManager.RequestClass_add(Common.ActionManager.RequestTypes.MainMenu);
			Debug.Log ("Вы отклонили приглашение--------------");
		}

		/// <summary>
		/// The reply is handled by the shared ClanTreasury/ClanAddMoney branch, which builds the
		/// treasury panel from clan_budget.
		/// </summary>
		public void SendTreasury()
		{
			WWWForm form = new WWWForm();
			string url = "/api/clan/budget";
			Tools.Log.WriteToScreen("Treasury: 2");
			StartCoroutine(ProcessRequest(AppplicationData.server_api + url, null, RequestType.ClanTreasury));
		}
		
		/// <summary>
		/// Posts gold and silver to the same budget endpoint that SendTreasury reads. The
		/// ClanAddMoney tag shares the treasury branch, so a successful deposit redraws the
		/// treasury panel from the returned clan_budget.
		/// </summary>
		public void SendTreasuryAddMoney(int gold, int silver)
		{
			WWWForm form = new WWWForm();
			form.AddField("gold", gold);
			form.AddField("silver", silver);
			
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/budget", form, RequestType.ClanAddMoney));
		}
		
		/// <summary>
		/// The ClanLeave branch reacts only to a success key. It then shows a tooltip and sets the
		/// state to MainMenu.
		/// </summary>
		public void SendClanLeave()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/leave", null, RequestType.ClanLeave));
		}
		
		/// <summary>
		/// Same endpoint as SendMyClan but tagged Main. Both tags take the same clan-page branch.
		/// </summary>
		public void SendRatingClan()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/myClan", null, RequestType.Main));
		}
		
		public void SendValidateMyClan(string clanName)
		{
			// Stored before the request starts, so the ValidateClan branch can compare the name
			// the server returns against what the player typed.
			clanValidate = clanName;
			WWWForm form = new WWWForm();
			form.AddField("name", clanName);
			Debug.Log ("SEND REQUEST:" + clanName);
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/validateName", form, RequestType.ValidateClan));
		}
		
		/// <summary>
		/// StartCoroutine runs ProcessRequest up to its first yield before returning, so the scene
		/// loads are already queued when resetPosition is called. The reply, though, arrives later.
		/// Tagged Main, so a successful create shows the new clan page.
		/// </summary>
		public void SendCreateMyClan(string clanName)
		{
			WWWForm form = new WWWForm();
			form.AddField("name", clanName);
			Debug.Log ("SEND REQUEST:" + clanName);
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/create", form, RequestType.Main));

	        ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().resetPosition();

		}

		/// <summary>
		/// Tagged ClanSettings. When the reply's success is true, that branch re-fetches myClan as
		/// UpdateClan and refreshes UIClanSettings. A returned clan name is pushed to
		/// UIClanSettings.UpdateClanName.
		/// </summary>
		public void SendClanRename(string newName)
		{
			WWWForm form = new WWWForm();
			form.AddField("name", newName);
			Debug.Log ("SEND REQUEST:" + newName);
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/clanRename", form, RequestType.ClanSettings));
		}
		/// <summary>
		/// Like SendClanRename, except the text is posted to setAbout. The reply is handled by the
		/// ClanSettings branch.
		/// </summary>
		public void SendClanAbout(string text)
		{
			WWWForm form = new WWWForm();
			form.AddField("text", text);
			Debug.Log ("SEND REQUEST:" + text);
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/setAbout", form, RequestType.ClanSettings));
		}
		/// <summary>
		/// The request passes the id in the setGerb query string with a null form. The reply goes
		/// through the ClanSettings branch.
		/// </summary>
		public void SendClanChangeGerb(int gerbId)
		{
			WWWForm form = new WWWForm();
			form.AddField("gerb_id", gerbId.ToString());
			Debug.Log ("SendClanChangeGerb(" + gerbId.ToString() +"); //запрос смены герба");
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/setGerb?gerb_id=" + gerbId.ToString(), null, RequestType.ClanSettings));
		}

		/// <summary>
		/// The ClanAdvertCreate tag makes ProcessRequest call UIClanMain.inst.OnAdvertSuccess, but
		/// only after the error check has passed.
		/// </summary>
		public void SendClanAdvert(string clanHint)
		{
			WWWForm form = new WWWForm();
			form.AddField("text", clanHint);
			Debug.Log ("SEND REQUEST:" + clanHint);
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/hintAdd", form, RequestType.ClanAdvertCreate));
		}

		/// <summary>
		/// Tagged ClanSettings, so on success the clan page and settings panel are refreshed as
		/// after a rename.
		/// </summary>
		public void SendClanClearAdvert()
		{
			Debug.Log("SendClanClearAdvert(/api/clan/hintDel);");
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/hintDel", null, RequestType.ClanSettings));
		}
		/// <summary>
		/// ClanHintRead is the one tag that skips loading and waiting for UIClanMain and
		/// UIClanSettings. It can therefore run without those scenes, and only the gold and error
		/// checks act on its reply.
		/// </summary>
		public void SendClanReadAdvert()
		{
			Debug.Log("SendClanClearAdvert(/api/clan/hintRead);");
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/hintRead", null, RequestType.ClanHintRead));
		}

		/// <summary>
		/// The ClanBonuses branch turns clan_bonus into ClanBonusesInfo and opens UIClanBonusPanel.
		/// The same request is also started automatically after a ClanBuildsBonuses reply.
		/// </summary>
		public void SendClanBonuses(int clanId)
		{
			Debug.Log("Запрос бонусов клана "+clanId);
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/bonuses?id=" + clanId, null, RequestType.ClanBonuses));
				}

		/// <summary>
		/// The reply builds a ClanBuildingsInfo and shows UIClanBonusPanel. It then chains a
		/// bonuses request for the same clan, so one call fills the panel twice.
		/// </summary>
		public void BuildingsInfo(int clan_id){
			Debug.Log("запрос бонусов зданий "+clan_id);
			StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/clan/builds?clan_id="+clan_id,null,RequestType.ClanBuildsBonuses));
		}

		/// <summary>
		/// Build, BuildUpgrade, BuildSpeed and BuildBuff all share the ClanBuilds tag. A reply with
		/// a build object opens UIClanBuildingPanel and then chains an UpdateClan request.
		/// </summary>
		public void Build(int id,int buildingId){
			StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/clan/build?clan_id="+id+"&build_id="+buildingId,null,RequestType.ClanBuilds));
		}
		public void BuildUpgrade(int id,int buildingId){
			StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/clan/buildUpgrade?clan_id="+id+"&build_id="+buildingId,null,RequestType.ClanBuilds));
		}
		public void BuildSpeed(int id,int buildingId){
			StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/clan/buildSpeed?clan_id="+id+"&build_id="+buildingId,null,RequestType.ClanBuilds));
		}
		/// <summary>
		/// The gold flag is sent as gold=1 or gold=0. Both calls are otherwise identical.
		/// </summary>
		public void BuildBuff(int id,int buildingId,bool gold = false){
			if (gold) {
				StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/clan/buildBuff?clan_id="+id+"&build_id="+buildingId+"&gold=1",null,RequestType.ClanBuilds));
			}
			else {
				StartCoroutine(ProcessRequest(AppplicationData.server_api+"/api/clan/buildBuff?clan_id="+id+"&build_id="+buildingId+"&gold=0",null,RequestType.ClanBuilds));
			}
		}

		/// <summary>
		/// Returns -1 when the key is missing, so -1 in the panel data marks a field the server
		/// left out. Example: for {"level":3}, "level" gives 3 and "level_max" gives -1.
		/// </summary>
		private int GetResInt(string dataName, JSONObject responce){
			if (responce.ContainsKey(dataName))
				return responce.GetInt(dataName);
			else
				return -1;
		}

		/// <summary>
		/// Order of work: snapshot the request number, load the clan scenes, wait for the HTTP
		/// reply, and wait for the scenes. It then drops stale replies, handles errors, and runs
		/// the branch for RT. Only the error path and the normal end clear
		/// ActionManager.is_request_wait.
		/// </summary>
		private IEnumerator ProcessRequest(string url, WWWForm form, RequestType RT)
		{
			// Kept so that, after every wait, the reply can be discarded if
			// ActionManager.Request_number changed. The scene-ready checks are also keyed to this
			// number.
			int Request_number = ActionManager.Request_number;
			
			Tools.Log.WriteToScreen("Treasury: 3");

			// Loading these two scenes before the request starts lets them load while the HTTP
			// call is in flight.
			if (RT != RequestType.ClanHintRead) {
				StateMachine.LoadScene("UIClanMain");
				StateMachine.LoadScene("UIClanSettings");
			}
			
			// JSONWWW is polled once per frame until it stops processing. The response is taken
			// before Dispose.
			JSONWWW www = new JSONWWW(url, form);
			while (www.processing)
				yield return 0;
            Tools.Log.WriteToScreen("Treasury: 4 " + www.GetTextWWW());
			JSONObject response = www.GetResponse();
			www.Dispose();

			// Both scenes must report ready for this request number before any branch touches
			// their components, so the GetSceneComponent calls below find UIClanMain.
			if (RT != RequestType.ClanHintRead) {
				while (!ActionManager.Instance.State.SceneReady("UIClanMain", Request_number))
					yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
				
				while (!ActionManager.Instance.State.SceneReady("UIClanSettings", Request_number))
					yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			Tools.Log.WriteToScreen("Treasury: 5");
			
			// A newer request has started, so this reply is dropped without showing anything and
			// without clearing is_request_wait.
			if (Request_number != ActionManager.Request_number)
				yield break;
			
			if (response != null)
			{
				// Runs before the error check, so even an error reply with a gold key updates the
				// static price. The clan-page branch later copies that price into createClanPrice.
				if(response.ContainsKey("gold"))
				{
					UI.Clan.UIClanSignIn.price = response.GetInt("gold");
				}

				// With error_code, three codes get their own UI: 134 opens the clan-silver dialog,
				// 133 the clan-gold dialog, and 138 hides UIClanMain.AddMePlease. Any other code
				// shows nothing. Without error_code, a message key is shown as a tooltip.
				if (response.ContainsKey("error"))
				{
					if (response.ContainsKey("error_code"))
					{
						if (response.GetInt("error_code") == 134)
						{
							// The dialog's apply action fetches a ClanRequest from ActionManager's
							// request_pool and reopens the treasury, rather than capturing this
							// component.
							Action actionApply = delegate {
								ActionManager.Instance.request_pool.GetRequest<ClanRequest>().SendTreasury();
							};
							
							string message = I2.Loc.ScriptLocalization.Get("В казне не хватает серебра");
							UI.Common.UIGoldDialog.ShowDialogClanSilver(actionApply, message);
						}

						if (response.GetInt("error_code") == 133)
						{
							Action actionApply = delegate {
								ActionManager.Instance.request_pool.GetRequest<ClanRequest>().SendTreasury();
							};

							UI.Common.UIGoldDialog.ShowDialogClanGold(actionApply);
						}
						if(response.GetInt("error_code") == 138)
						{
							ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().AddMePlease.SetActive(false);
						}
					}
					else if (response.ContainsKey("message")) 
					{
                        UI.Tooltip.UITooltip.Show(response.GetString("message"));

					}
				}
				
				// Every error reply stops here and clears is_request_wait, so none of the branches
				// below ever sees an error response.
				if (response.ContainsKey("error"))
				{
					ActionManager.is_request_wait = false;
					yield break;
				}
				
				// The ifs for ClanAdvertCreate, ClanBuildsBonuses and ClanBonuses are independent.
				// Then comes one else-if chain starting with the clan-page tags, followed by
				// separate ClanAddMe and ClanDontAddMe blocks. A single RT can therefore match the
				// clan-page branch and one of the trailing blocks.
				if(RT == RequestType.ClanAdvertCreate)
				{
					UI.Clan.UIClanMain.inst.OnAdvertSuccess();
				}

				if(RT == RequestType.ClanBuildsBonuses)
				{
					if(response.ContainsKey("builds"))
					{
						Debug.Log("Обрабатывается информация бонусах зданий");
						
						// The builds object holds clan_id and its own builds array. If the array
						// is missing, the foreach below has nothing to iterate.
						JSONObject clan_builds = response.GetObject("builds");
						UI.Clan.ClanBuildingsInfo clanBuilds = new UI.Clan.ClanBuildingsInfo();
						
						clanBuilds.clanId = clan_builds.GetInt("clan_id");

						JSONArray buildsArray = clan_builds.GetArray("builds");
						clanBuilds.builds = new List<UI.Clan.BuildBonus>();
						
						foreach (var r in buildsArray){
							JSONObject build = new JSONObject(r);
							UI.Clan.BuildBonus bb = new UI.Clan.BuildBonus();
							
							bb.build_id = GetResInt("build_id", build);
							bb.level = GetResInt("level", build);
							bb.level_max = GetResInt("level_max", build);

							// bonus defaults to 0, not -1, because it is read as a float and only
							// when present. bonus_type is read with no presence check.
							bb.bonus = 0;
							if (build.ContainsKey("bonus"))
								bb.bonus = build.GetFloat("bonus");

							bb.next_bonus = GetResInt("next_bonus", build);
							bb.time_to_build = GetResInt("time_to_build", build);
							bb.build_length = GetResInt("build_length", build);

							bb.bonus_type = build.GetString("bonus_type");

							bb.upgrade_gold = GetResInt("upgrade_gold", build);
							bb.upgrade_silver = GetResInt("upgrade_silver", build);
							bb.gold_build = GetResInt("gold_build", build);
							bb.gold_speed = GetResInt("gold_speed", build);
							bb.upgrade_gold = GetResInt("upgrade_gold", build);
							bb.upgrade_silver = GetResInt("upgrade_silver", build);
							bb.buff_gold = GetResInt("buff_gold", build);
							bb.buff_silver = GetResInt("buff_silver", build);

							bb.time_to_build = GetResInt("time_to_build", build);
							bb.build_length = GetResInt("build_length", build);
							bb.buff_gold_time = GetResInt("buff_gold_time", build);
							bb.buff_silver_time = GetResInt("buff_silver_time", build);
							bb.time_to_buff = GetResInt("time_to_buff", build);
							
							if (build.ContainsKey("in_progress"))
								bb.in_progress = build.GetBoolean("in_progress");
							
							// The same top-level clan object is read for every building, so each
							// BuildBonus gets its own ClanInfo copy carrying only id, gold and
							// silver.
							if(response.ContainsKey("clan"))
							{
								var clan = response.GetObject("clan");
								
								var newClanInfo = new UI.Clan.ClanInfo();
								
								newClanInfo.id = clan.GetInt("id");       
								newClanInfo.clanGold = clan.GetInt("gold");                    
								newClanInfo.clanSilver = clan.GetLong("silver");

								bb.clan_info = newClanInfo;
								
								
							}
							
							clanBuilds.builds.Add(bb);
						}
						
						// The bonus panel is loaded and awaited before Set. Set is given the
						// buildings, and then the state becomes ClanBonuses.
						StateMachine.LoadScene("UIClanBonusPanel");
						while (!ActionManager.Instance.State.SceneReady("UIClanBonusPanel", Request_number))
							yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
					 
						ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanBonusPanel>().Set(clanBuilds);
						ActionManager.Instance.State.state = StateMachine.GameState.ClanBonuses;
						
						// Chains a ClanBonuses request for the clan id from this reply. When it
						// answers, the same UIClanBonusPanel is set again with ClanBonusesInfo.
						StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/bonuses?id=" + clanBuilds.clanId, null, RequestType.ClanBonuses));
					}
				}

                if (RT == RequestType.ClanBonuses)
				{
					if(response.ContainsKey("clan_bonus"))
					{
						Debug.Log("Обрабатывается информация о бонусах");
						
						// Every key of clan_bonus and of each bonus entry is read without a
						// presence check. The panel is loaded and awaited before Set, as in the
						// buildings case.
						JSONObject clan_bonus = response.GetObject("clan_bonus");
						UI.Clan.ClanBonusesInfo clanBonus = new UI.Clan.ClanBonusesInfo();
						
						clanBonus.clanId = clan_bonus.GetInt("clan_id");
						clanBonus.level = clan_bonus.GetInt("level");
						clanBonus.clanGold = clan_bonus.GetInt("clan_gold");
						clanBonus.clanSilver = clan_bonus.GetInt("clan_silver");

						JSONArray bonuses = clan_bonus.GetArray("bonuses");
						clanBonus.bonuses = new List<UI.Clan.BonusInfo>();
						
						foreach (var r in bonuses){
							JSONObject bonus = new JSONObject(r);
							UI.Clan.BonusInfo bi = new UI.Clan.BonusInfo();
							
							bi.level = bonus.GetInt("level");
							bi.name = bonus.GetString("name");
							bi.type = bonus.GetString("type");
							bi.value = bonus.GetInt("value");
							bi.active = bonus.GetBoolean("active");

							clanBonus.bonuses.Add(bi);
						}

                        UI.Clan.ClanBuildingsInfo clanBuilds = new UI.Clan.ClanBuildingsInfo();

                        Debug.Log("UIClanBonusPanel Loading");

                        StateMachine.LoadScene("UIClanBonusPanel");

                        while (!ActionManager.Instance.State.SceneReady("UIClanBonusPanel", Request_number))
                            yield return new WaitForSeconds(StateMachine.V_waitfor_scene);

                        Debug.Log("UIClanBonusPanel Activating State");

                        ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanBonusPanel>().Set(clanBonus);
                        ActionManager.Instance.State.state = StateMachine.GameState.ClanBonuses;
					}
				}

				// Clan-page branch for Main, WantToClan, MyClan, ClanAddMe and UpdateClan. A
				// no_user_clan object means the player has no clan. Otherwise a clan object fills
				// UIClanMain.
				if (RT == RequestType.Main || RT == RequestType.WantToClan || RT == RequestType.MyClan || RT == RequestType.ClanAddMe || RT == RequestType.UpdateClan)
				{
					// With a pending invitation highlighted, only the state changes to
					// ClanInvation and the sign-in panel is not loaded. Otherwise UIClanSignIn is
					// loaded, awaited, and given the panel data.
					if(response.ContainsKey("no_user_clan"))
					{
						var no_user_clan = response.GetObject("no_user_clan");
						var data = new UI.Clan.UIClanSignIn.PanelData();


						// isSignInProcess stays false when clan_want is absent.
						data.isSignInProcess = false;

						if(no_user_clan.ContainsKey("clan_want"))
						{
						  data.isSignInProcess = no_user_clan.GetBoolean("clan_want");	
						}

						data.createClanPrice = UI.Clan.UIClanSignIn.price;
						if(Player.highlight_invation == true)
						{
							ActionManager.Instance.State.state = StateMachine.GameState.ClanInvation;
						}
						else
						{
							StateMachine.LoadScene("UIClanSignIn");
							while (!ActionManager.Instance.State.SceneReady("UIClanSignIn", Request_number))
								yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
							ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanSignIn>().Set(data);
							ActionManager.Instance.State.state = StateMachine.GameState.ClanSignIn;
						}
					}
					else
					{
						// UIClanMain was already loaded at the top of the coroutine. This wait
						// repeats the readiness check in case time has passed in the branches
						// above.
						while (!ActionManager.Instance.State.SceneReady("UIClanMain", Request_number))
							yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
					
						if (response.ContainsKey("clan")) 
						{
							var clan = response.GetObject("clan");


							var newClanInfo = new UI.Clan.ClanInfo();

							// Set from the state before this reply changes it. When true, the
							// header step below pushes the clan id even for the player's own clan.
							newClanInfo.forceShowHeader = ActionManager.Instance.State.state == StateMachine.GameState.BattleForLands;
							
							newClanInfo.id = clan.GetInt("id");
							newClanInfo.page = clan.GetInt("page");
							newClanInfo.pageSize = clan.GetInt("page_size");
							newClanInfo.membersCount = clan.GetInt("members_count");
							newClanInfo.name = clan.GetString("name");
							newClanInfo.lang = I2.Loc.FENNOVO_Localization.GetLangByString(clan.GetString("lang")); 
							newClanInfo.about = clan.GetString("about");
							newClanInfo.level = clan.GetInt("level");
							// DefGetInt returns 10 when clanTaskLevel is missing. Most other
							// fields here use plain getters and are expected in every clan object.
							newClanInfo.clanTaskLevel = clan.DefGetInt("clanTaskLevel",10);
							newClanInfo.dateAdded = clan.GetString("date_added");
							
							newClanInfo.exp = clan.GetLong("exp");
							newClanInfo.needExp = clan.GetLong("need_exp");
                            newClanInfo.buildPercent = clan.GetInt("build_percent");
                       
							newClanInfo.bonusLink = clan.GetBoolean("bonus_link");
							
							newClanInfo.buildsLink = clan.GetBoolean("builds_link");
							
							newClanInfo.historyLink = clan.GetBoolean("history_link");
							
							newClanInfo.probation = clan.GetBoolean("probation");
							newClanInfo.member = clan.GetBoolean("member");
							
							newClanInfo.gerb = clan.GetString("gerb");
							
							newClanInfo.diamond = clan.GetInt("diamond");
							
							newClanInfo.tournamentLink = clan.GetBoolean("tournament_link");
							
							newClanInfo.settingsLink = clan.GetBoolean("settings_link");
							newClanInfo.budgetLink = clan.GetBoolean("budget_link");
							newClanInfo.portalLink = clan.GetBoolean("portal_link");
							newClanInfo.clanGold = clan.GetInt("clan_gold");
							newClanInfo.clanSilver = clan.GetLong("clan_silver");

							newClanInfo.chatLink = clan.GetBoolean("chat_link");
							newClanInfo.chatnewmessage = clan.GetBoolean("chat_new_message");
							newClanInfo.clanquestreward = clan.GetBoolean("clan_task_reward");
								
							newClanInfo.invitesLink = clan.GetBoolean("invites_link");
							
							newClanInfo.hintLink = clan.GetBoolean("hint_link");
							newClanInfo.forumLink = clan.GetBoolean("forum_link");
							
							
							// Only the presence of sent_invite matters, not its value.
							if(clan.ContainsKey("sent_invite"))
							{
								newClanInfo.sentInvite = true;
							}
							else
							{
								newClanInfo.sentInvite = false;
							}
							
							
							newClanInfo.price_gerb = GetResInt("price_gerb", clan);
							newClanInfo.price_change_name = GetResInt("price_change_name", clan);

                            newClanInfo.canOnlyHelpTask = clan.DefGetBool("canOnlyHelpTask",false);

							// Missing keys get fixed defaults: gerb_id becomes 0 and clan_rank_id
							// becomes 999. Further down, myClan is true only when clan_rank_id is
							// actually present.
							if(clan.ContainsKey("gerb_id"))
							{
								newClanInfo.gerb_id = clan.GetInt("gerb_id");
							}
							else
							{
								newClanInfo.gerb_id = 0;
							}

							if(clan.ContainsKey("clan_rank_id"))
							{
								newClanInfo.clan_rank_id = clan.GetInt("clan_rank_id");
							}
							else
							{
								newClanInfo.clan_rank_id = 999;
							}
							Debug.Log("Звание игрока в клане "+newClanInfo.clan_rank_id);

						
							// Each building becomes a BuildingInfoBase. buffBonus defaults to 0,
							// timeToBuild becomes -1 when absent, and inProgress is set only when
							// in_progress is sent.
							var builds = clan.GetArray("builds");
							newClanInfo.builds = new List<UI.Clan.BuildingInfoBase>();
							
							foreach (var r in builds){
								JSONObject build = new JSONObject(r);
								UI.Clan.BuildingInfoBase bi = new UI.Clan.BuildingInfoBase();
								
								bi.level = build.GetInt("level");
								bi.levelMax = build.GetInt("level_max");
								bi.buffBonus = build.DefGetInt("buff_bonus", 0);
								
								if (build.ContainsKey("in_progress"))
									bi.inProgress = build.GetBoolean("in_progress");
								
								bi.timeToBuild = GetResInt("time_to_build", build);
								
								newClanInfo.builds.Add(bi);
							}

							// The common panel is switched to its default buttons before the clan
							// page is shown.
							ActionManager.Instance.State.GetSceneComponent<UI.CommonPanel.UICommonPanel>().SetButtonConfig("default");
						
							ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().ShowMainPanel(newClanInfo);
							ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().myClan = clan.ContainsKey("clan_rank_id");
			                                             
							// UpdateClan refreshes the data without changing state. This is why
							// the ClanBuilds and ClanSettings branches chain UpdateClan, so their
							// own panels stay on screen.
							if(RT != RequestType.UpdateClan)
								ActionManager.Instance.State.state = StateMachine.GameState.Clan;

							//добавляем id клана
							if(newClanInfo != null){
								// Example: with Player.clan_id 5, viewing clan 7 pushes 7 as a
								// previous-state entry and stores it in otherClanId. Viewing clan
								// 5 outside BattleForLands clears listPrevState instead.
								if(newClanInfo.id != Player.clan_id || newClanInfo.forceShowHeader){
									UI.CommonPanel.UICommonPanel.AddPrevStateElement(newClanInfo.id);
									
									UI.Clan.UIClanMain.otherClanId = newClanInfo.id;

								}else{
									UI.CommonPanel.UICommonPanel.listPrevState.Clear();
								}
							}
						}

						if (response.ContainsKey("clan_bonus"))
						{

                            Debug.Log("clan bonus stub");

                            // clan_bonus is decoded into a fresh ClanBonusesInfo through MiniJSON,
                            // using its string form.
                            var clan_bonus = response.GetObject("clan_bonus");
                            var bonus = MiniJSON.MiniJSON.JsonDecode<UI.Clan.ClanBonusesInfo>(new UI.Clan.ClanBonusesInfo(), clan_bonus.ToString(),true);
                        }


						
						
						
					}
				}
				else if (RT == RequestType.ValidateClan)
				{
					// Nothing happens unless success is present. If success lacks data, or data
					// lacks name, the NewClan request is queued with the typed name.
					if (response.ContainsKey("success"))
					{
						JSONObject success = response.GetObject("success");

						if(success.ContainsKey("data"))
						{
							JSONObject data = success.GetObject("data");
							if(data.ContainsKey("name"))
							{
								string responseName = data.GetString("name");
								// The server returned a different name, so the player is asked to
								// confirm it. Yes queues the NewClan request with the server's
								// name, and No only plays the click sound.
								if(responseName != clanValidate)
								{
									Action actionYes = delegate{
										AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
										ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewClan, responseName);
									};

									Action actionNo = delegate{
										AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
									};

									// The server's name is wrapped in double quotes and inserted
									// into the localized question.
									ActionManager.Instance.ShowYesNo(string.Format(I2.Loc.ScriptLocalization.dialogs_question_createClan, "\"" + responseName + "\""), actionYes, actionNo);
									
								}
								else
								{
									// запрос предварительной проверки всей инфы при переходе к созданию клана
									ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewClan, clanValidate);
								}
							}
							else
							{
								ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewClan, clanValidate);
							}
							
						}
						else
						{
							ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewClan, clanValidate);
						}
					}
				}
				else if (RT == RequestType.QuestsClan)
				{
					if(response.ContainsKey("members"))
					{
						// Builds the member list the same way as the MembersClan branch. This
						// path, however, sets the ClanQuests state and calls Set without loading
						// or awaiting UIClanMembers.
						UIClanMembers.PanelData data = new UIClanMembers.PanelData();
						if(response.ContainsKey("members_count"))
						{
							data.members = response.GetInt("members_count");
						}
						if(response.ContainsKey("members_limit"))
						{
							data.membersMax = response.GetInt("members_limit");
						}
						data.members = response.GetInt("members_count");
						data.membersMax = response.GetInt("members_limit");

						var members = response.GetArray("members");
						foreach (var r in members)
						{
							var member = new JSONObject(r);
							UIClanMembers.ClanMember newMember = new UIClanMembers.ClanMember();
							
							newMember.id = member.GetInt("id");
							newMember.name = member.GetString("name");
							newMember.status = member.GetString("rank_name");
							newMember.rating = member.GetLong("clan_exp");
							
							newMember.rank_id = member.GetInt("rank_id");
							newMember.online = member.GetBoolean("online");
							newMember.warning = member.GetBoolean("red_icon");
							
							// The avatar loader gets the full static-data URL built from img,
							// while the raw img string is stored alongside it.
							newMember.avatar_str = new WWWWrapped(NetHelper.FormStaticDataURL(member.GetString("img")));
							newMember.img = member.GetString("img");
							
							data.listMembers.Add(newMember);
						}
						
						ActionManager.Instance.State.state = StateMachine.GameState.ClanQuests;
						ActionManager.Instance.State.GetSceneComponent<UIClanMembers>().Set(data);
					}
				}
				else if (RT == RequestType.MembersClan)
				{
					// Unlike the QuestsClan path, UIClanMembers is loaded and awaited here. The
					// state is set to ClanMembers before the data is passed to the panel.
					if(response.ContainsKey("members"))
					{
						UIClanMembers.PanelData data = new UIClanMembers.PanelData();
						if(response.ContainsKey("members_count"))
						{
							data.members = response.GetInt("members_count");
						}
						if(response.ContainsKey("members_limit"))
						{
							data.membersMax = response.GetInt("members_limit");
						}
						data.members = response.GetInt("members_count");
						data.membersMax = response.GetInt("members_limit");
						
						var members = response.GetArray("members");
						foreach (var r in members)
						{
							var member = new JSONObject(r);
							UIClanMembers.ClanMember newMember = new UIClanMembers.ClanMember();
							
							newMember.id = member.GetInt("id");
							newMember.name = member.GetString("name");
							newMember.status = member.GetString("rank_name");
							newMember.rating = member.GetLong("clan_exp");
	
							newMember.rank_id = member.GetInt("rank_id");
							newMember.online = member.GetBoolean("online");
							newMember.warning = member.GetBoolean("red_icon");
							
							newMember.avatar_str = new WWWWrapped(NetHelper.FormStaticDataURL(member.GetString("img")));
							newMember.img = member.GetString("img");
							
							data.listMembers.Add(newMember);
						}
						
                        StateMachine.LoadScene("UIClanMembers");
                        while (!ActionManager.Instance.State.SceneReady("UIClanMembers", Request_number))
                            yield return new WaitForSeconds(StateMachine.V_waitfor_scene);

                        ActionManager.Instance.State.state = StateMachine.GameState.ClanMembers;
						ActionManager.Instance.State.GetSceneComponent<UIClanMembers>().Set(data);
					}
				}
				else if (RT == RequestType.ClanAcceptInvation)
				{
					// Only the invitation highlight flag is cleared. No panel is shown for this
					// tag.
					Player.highlight_invation = false;
				}
				else if (RT == RequestType.ClanLeave)
				{
					if (response.ContainsKey("success"))
					{
						UI.Tooltip.UITooltip.Show("Вы успешно покинули клан");
						Debug.Log("Вы успешно покинули клан");
						ActionManager.Instance.State.state = StateMachine.GameState.MainMenu;
						
					}
				}
				else if (RT == RequestType.ClanDeclineInvation)
				{
                    Player.highlight_invation = false;
					
				}
				else if (RT == RequestType.ClanTreasury || RT == RequestType.ClanAddMoney)
				{
					// Treasury and deposit replies both rebuild the panel from clan_budget. A
					// reply without clan_budget leaves the current screen unchanged.
					if(response.ContainsKey("clan_budget"))
					{
						Debug.Log("----Clan Budget Answer-----");
						
						JSONObject clan_budget = response.GetObject("clan_budget");

						UI.Clan.UIClanTreasury.PanelData pdata= new UI.Clan.UIClanTreasury.PanelData();
						
						pdata.name = clan_budget.GetString("name");
						pdata.gold = clan_budget.GetLong("gold");
						pdata.silver = clan_budget.GetLong("silver");
						pdata.diamond = clan_budget.GetInt("diamond");
						pdata.can_add_budget = clan_budget.GetBoolean("can_add_budget");
						pdata.can_budget_time_left = clan_budget.GetInt("can_budget_time_left");
						pdata.gold_limit = clan_budget.GetInt("gold_limit");

						// The scene is loaded and checked for readiness with the same extra true
						// argument on both calls, then Set, and only then is the state switched.
						StateMachine.LoadScene("UIClanTreasury", true);
						while (!ActionManager.Instance.State.SceneReady("UIClanTreasury", Request_number, true))
							yield return new WaitForSeconds(StateMachine.V_waitfor_scene);

						ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanTreasury>().Set(pdata);
						
						ActionManager.Instance.State.state = StateMachine.GameState.ClanTreasury;
					}
				}
				else if (RT == RequestType.ClanBuilds)
				{
					// Unlike the bonus list, next_bonus here is read as a float defaulting to 0,
					// so only integer fields use the -1 marker.
					if(response.ContainsKey("build"))
					{
						var build = response.GetObject("build");
						
						UI.Clan.UIClanBuildingPanel.PanelData pdata = new UI.Clan.UIClanBuildingPanel.PanelData();
						
						pdata.build_id = GetResInt("build_id", build);
						pdata.level = GetResInt("level", build);
						pdata.level_max = GetResInt("level_max", build);
						
						pdata.bonus = 0;
						if (build.ContainsKey("bonus"))
							pdata.bonus = build.GetFloat("bonus");

						pdata.next_bonus = 0;
						if (build.ContainsKey("next_bonus"))
							pdata.next_bonus = build.GetFloat("next_bonus");
						
						pdata.time_to_build = GetResInt("time_to_build", build);
						pdata.build_length = GetResInt("build_length", build);
						
						pdata.bonus_type = build.GetString("bonus_type");
						
						pdata.upgrade_gold = GetResInt("upgrade_gold", build);
						pdata.upgrade_silver = GetResInt("upgrade_silver", build);
						pdata.gold_build = GetResInt("gold_build", build);
						pdata.gold_speed = GetResInt("gold_speed", build);
						pdata.upgrade_gold = GetResInt("upgrade_gold", build);
						pdata.upgrade_silver = GetResInt("upgrade_silver", build);
						pdata.buff_gold = GetResInt("buff_gold", build);
						pdata.buff_silver = GetResInt("buff_silver", build);
						
						pdata.time_to_build = GetResInt("time_to_build", build);
						pdata.build_length = GetResInt("build_length", build);
						pdata.buff_gold_time = GetResInt("buff_gold_time", build);
						pdata.buff_silver_time = GetResInt("buff_silver_time", build);
						pdata.time_to_buff = GetResInt("time_to_buff", build);
						
						if (build.ContainsKey("in_progress"))
							pdata.in_progress = build.GetBoolean("in_progress");

						// Clan data starts from UIClanMain.clanInfo. The id, gold and silver are
						// then overwritten from the reply's clan object when it is present.
						pdata.clan_info = ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().clanInfo;
						
						if(response.ContainsKey("clan"))
						{
							var clan = response.GetObject("clan");

							pdata.clan_info.id = clan.GetInt("id");
							pdata.clan_info.clanGold = clan.GetInt("gold");
							pdata.clan_info.clanSilver = clan.GetLong("silver");
						}

						Debug.Log("Открытие окна здания. Клан: золото:"+ pdata.clan_info.clanGold + " серебро:"+ pdata.clan_info.clanSilver);

						
						// The building panel is shown first. The chained UpdateClan request then
						// refreshes the clan data without changing the state away from
						// ClanBuilPanel.
						StateMachine.LoadScene("UIClanBuildingPanel", true);
						while (!ActionManager.Instance.State.SceneReady("UIClanBuildingPanel", Request_number, true))
							yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
						
						ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanBuildingPanel>().set(pdata);
						ActionManager.Instance.State.state = StateMachine.GameState.ClanBuilPanel;
						
						StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan?id=" + pdata.clan_info.id, null, RequestType.UpdateClan));
					}

					Debug.Log("--==Build request here==--");
				}
				else if (RT == RequestType.ClanSettings)
				{
					// Handles every settings-style reply: rename, about text, emblem, and hint
					// removal. Each key is checked on its own, so one reply can update the name,
					// the hint and the panel together.
					Debug.Log("Clan Settings. Answer//");

					if(response.ContainsKey("clan"))
					{
						var clan = response.GetObject("clan");
						if(clan.ContainsKey("name"))
						{
							UIClanSettings.UpdateClanName(clan.GetString("name"));
						}
					}

					if(response.ContainsKey("clan_hint"))
					{
						// A clan_hint object is read into a ClanAdvert, and
						// Player.highlight_invation is set to true.
						var chint = response.GetObject("clan_hint");
						var clanAdvert = new UIClanAdvertPanel.ClanAdvert();

						clanAdvert.hint = chint.GetString("hint");
						clanAdvert.hintDate = chint.GetString("hint_date");
						clanAdvert.hintId = chint.GetString("hint_id");
						clanAdvert.hintName = chint.GetString("hint_name");
						clanAdvert.hintRankId = chint.GetInt("hint_rank_id");

                        Player.highlight_invation = true;
						Debug.Log("DATA SETTED !!!");
					}


					// Only an explicit success of true triggers the refresh. When an advert change
					// was pending, its flag is cleared first and UIClanMain.OnAdvertSucces is
					// called.
					if(response.ContainsKey("success"))
					{
						if(response.GetBoolean("success"))
						{
							Debug.Log("Clan Settings. Answer: Succes=True;//");
							if(Common.ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().isAdvertChange)
							{
								Common.ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().isAdvertChange = false;
								Common.ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().OnAdvertSucces();
							}

							// The re-fetch is tagged UpdateClan, so UIClanMain is refreshed but
							// the state stays on the settings screen.
							StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/clan/myClan", null, RequestType.UpdateClan));
							ActionManager.Instance.State.GetSceneComponent<UIClanSettings>().Set();
						}
					}
				}
				else if(RT == RequestType.ClanBudget)
				{
					if(response.ContainsKey("history"))
					{
						UIClanStats.PanelData data = new UIClanStats.PanelData();
				
						var history = response.GetArray("history");
						foreach (var r in history)
						{
							var bud = new JSONObject(r);
							UIClanStats.TableElement element = new UIClanStats.TableElement();
							element.playerName = bud.GetString("name");
							element.id = bud.GetInt("player_id");

							// The total comes from the first key present, in the order gold,
							// silver, expirience, diamond. Example:
							// {"name":"A","player_id":3,"silver":500} gives 500. A row with none
							// of these keys keeps the default.
							if (bud.ContainsKey("gold"))
								element.totalStats = bud.GetLong("gold");
							else if (bud.ContainsKey("silver"))
								element.totalStats = bud.GetLong("silver");
							else if (bud.ContainsKey("expirience"))
								element.totalStats = bud.GetLong("expirience");
							else if(bud.ContainsKey("diamond"))
								element.totalStats = bud.GetLong("diamond");

							if (bud.ContainsKey("img"))
								element.avatar = bud.GetString("img");

							data.listElements.Add(element);
						}
		
                        StateMachine.LoadScene("UIClanStats");
                        while (!ActionManager.Instance.State.SceneReady("UIClanStats", Request_number))
                            yield return new WaitForSeconds(StateMachine.V_waitfor_scene);

                        ActionManager.Instance.State.GetSceneComponent<UIClanStats>().Set(data);
						ActionManager.Instance.State.state = StateMachine.GameState.ClanStats;
					}
				}
				// This block runs after the clan-page branch has already redrawn UIClanMain. up is
				// true only when success is present and true, and a reply without success leaves
				// the flags alone.
				if(RT == RequestType.ClanAddMe)
				{
                    bool up = false;
					if(response.ContainsKey("success"))
					{
						if(response.GetBoolean("success"))
						{
							Debug.Log(" ClanAddMe success");

							ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().IsAddRequest = true;
                            up = true;
						}
						else
						{
							Debug.Log(" ClanAddMe nosuccess");

							ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().IsAddRequest = false;

						}
                        ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().UpdateSentAddMe(up);
                        
					}
				}
                
				// go starts true and turns false only on a successful cancel. UpdateSentAddMe
				// therefore receives false after a cancel succeeds and true after one fails.
				if(RT == RequestType.ClanDontAddMe)
				{
					bool go = true;
					if(response.ContainsKey("success"))
					{
						if(response.GetBoolean("success"))
						{
							go = false;

							Debug.Log(" ClanDontAddMe success");
							ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().IsAddRequest = false;

						}
						else
						{
							Debug.Log(" ClanDontAddMe nosuccess");
							ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().IsAddRequest = true;

						}
                        ActionManager.Instance.State.GetSceneComponent<UI.Clan.UIClanMain>().UpdateSentAddMe(go);
					}
				}
			}

			// если мы дошли дотуда - (не было ошибок) - то запрос закончился.
			ActionManager.is_request_wait = false;
		}

		/// <summary>
		/// Both ids go into the query unencoded. On success rank_id is parsed with Convert.ToInt32,
		/// which throws FormatException for non-numeric text, and that rank is selected. On failure
		/// every rank button is enabled again, both in ChangeRang and in the profile's change-rank
		/// dialog.
		/// </summary>
		public void ChangeRank(string player_id, string rank_id)
		{
			string server = AppplicationData.server_api+"/api/clan/assign_rank?player_id="+player_id+"&rank_id="+rank_id;
			Common.ActionManager.RequestCallback(server,null,"UIClanMain",(success,response) => 
			                                     {
			            if(success)
			           {
					int _newRank = Convert.ToInt32(rank_id);
						UI.ProfileMain.UIProfileMain.ChangeRang.SelectRunk(_newRank);
				}
				else
				{
					UI.ProfileMain.UIProfileMain.ChangeRang.EnableRunkAll(true);
					Common.ActionManager.Instance.State.GetSceneComponent<UI.ProfileMain.UIProfileMain>().changeRankDialog.GetComponent<UIChangeRankDialog>().EnableRunkAll(true);
				}


			});
		}

		/// <summary>
		/// Picks which branch of ProcessRequest reads the reply. ClanHintRead is the one value that
		/// also changes the scene loading and waiting at the start of the coroutine.
		/// </summary>
		private enum RequestType
		{
			Main,
			MyClan,
			UpdateClan,
			WantToClan,
			ValidateClan,
			CreateClan,
			MembersClan,
			QuestsClan,
			ClanLeave,
			ClanAcceptInvation,
			ClanDeclineInvation,
			ClanTreasury,
			ClanAddMoney,
			ClanBuilds,
			ClanBudget,
			ClanSettings,
			ClanAdvertDelete,
			ClanAdvertCreate,
			ClanBonuses,
			ClanBuildsBonuses,
			ClanAddMe,
			ClanDontAddMe,
			ClanBuildUpgrade,
			ClanBuildSpeed,
			ClanBuildBuff,
			ClanHintRead
		}
    }
}
