/*
 * Sends the main-menu family of requests to the game server and applies the replies to the UI and
 * to the static Player state. Each public Send method starts a coroutine that polls a JSONWWW
 * request until it finishes. For Main and AutoWakeUp requests, ProcessRequest waits for the
 * UIMainMenu scene and then parses "main_screen" into a UIMainMenu.PanelData, dragon visuals,
 * player timers, a clan invite and push notifications. Every coroutine first snapshots
 * ActionManager.Request_number and drops its reply if that number has changed in the meantime. The
 * coroutines report back through the shared static flags ActionManager.is_need_resend and
 * ActionManager.is_request_wait.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI;
using GameCore.UI.Clan;
using GameCore.UI.CommonPanel;
using GameCore.UI.MainMenu;
using GameCore.UI.Notification;
using GameCore.UI.Social;
using I2.Loc;
using MiniJSON;
using System;
using System.Collections;
using UnityEngine;

namespace GameCore.Net
{
	public class MainMenuRequest : MonoBehaviour
	{
		/// <summary>
		/// Cached instance that the Inst getter fills on first access.
		/// </summary>
		private static MainMenuRequest InstVal = null;

		/// <summary>
		/// Counts consecutive null tutorial replies. It is reset to 0 by a non-null reply, or by a
		/// null reply that arrives once the count has reached the maximum.
		/// </summary>
		private static int tutorRequestTryCount = 0;
		private const int tutorRequestTotalMaxCount = 3;
		/// <summary>
		/// Counts consecutive null notification replies, with the same reset rule as
		/// tutorRequestTryCount.
		/// </summary>
		private static int NotificationRequestTryCount = 0;
		private const int NotificationRequestTotalMaxCount = 3;


		public static MainMenuRequest Inst
		{
			get
			{
				// Obtains the instance from ActionManager once and returns the cached reference on
				// every later access.
				if (InstVal == null)
				{
					InstVal = ActionManager.Request<MainMenuRequest>();
				}
				return InstVal;
			}
		}
		/// <summary>
		/// Selects whether the auto-wakeup reward handling runs after the shared main-screen
		/// parsing.
		/// </summary>
		private enum RequestType
		{
			Main,
			AutoWakeUp
		}
		/// <summary>
		/// TR is passed as isNeedFastSet, so true loads the main menu scene and shows it before the
		/// reply arrives.
		/// </summary>
		public void Send(bool TR)
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api", TR, RequestType.Main));
		}

		/// <summary>
		/// Behaves the same as Send(false): no fast scene set, and the reply is parsed as a Main
		/// request.
		/// </summary>
		public void SendLogout()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api", false, RequestType.Main));
		}

		public void SendVersion()
		{
			Debug.Log("=== SEND Version");
			// The scene version is appended as a query parameter. The true argument shows the main
			// menu immediately.
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api" + "?version=" + ActionManager.Instance.versScenes.ToString(), true, RequestType.Main));
		}

		public void SendWakeUp()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/main/wakeup", true, RequestType.Main));
			// The per-player counter in PlayerPrefs is incremented as soon as the request starts,
			// whatever reply comes back later.
			int value = PlayerPrefs.GetInt("wake_up_" + Player.player_id, 0) + 1;
			PlayerPrefs.SetInt("wake_up_" + Player.player_id, value);
		}

		public void SendAutoWakeUp(bool isMultiple)
		{
			// isMultiple adds super=1 to the query. Neither variant preloads the scene, and both
			// route the reply through the auto-wakeup reward branch.
			if (isMultiple)
			{
				StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/main/autoWakeup?super=1", isNeedFastSet: false, RequestType.AutoWakeUp));
			}
			else
			{
				StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/main/autoWakeup", isNeedFastSet: false, RequestType.AutoWakeUp));
			}
		}

		public void SendTutorialShown(string tutorId)
		{
			// Sets this per-player PlayerPrefs entry to 0 before the tutorial request is sent.
			PlayerPrefs.SetInt("RegisterForNotifications_" + Player.player_id, 0);

			// Builds a relative path with the tutorial id as the "type" parameter.
			// ProcessTutorialRequest prepends the server address.
			string urlShown = NetHelper.AddGetParam("/api/main/tutorial", "type", tutorId);
			StartCoroutine(ProcessTutorialRequest(urlShown));
		}

		public void SendSavePlayer(string name, string pass, string email, bool is_men)
		{
			WWWForm form = new WWWForm();
			form.AddField("name", name);
			if (pass == null || pass.Length <= 1)
			{
				pass = "123";
			}
			form.AddField("password", pass);
			form.AddField("email", email);
			// is_men true sends gender "0", and false sends "1".
			if (is_men)
			{
				form.AddField("gender", "0");
			}
			else
			{
				form.AddField("gender", "1");
			}
			// The path is relative. ProcessRequest_save_new_player prefixes it with
			// AppplicationData.server_api.
			StartCoroutine(ProcessRequest_save_new_player("/api/main/save", form));
		}

		private IEnumerator ProcessRequest(string url, bool isNeedFastSet, RequestType RT)
		{
			// Snapshot used at the stale check below. If ActionManager.Request_number changes
			// while this coroutine waits, its reply is discarded.
			int Request_number = ActionManager.Request_number;
			// Remembered so that a player name changed by the reply can trigger a hard refresh of
			// the common panel after Set(data).
			string curPlayerName = Player.player_name;
			if (isNeedFastSet)
			{
				// Fast set shows the main menu with the current data while the request is in
				// flight.
				StateMachine.LoadScene("UIMainMenu");
				if (ActionManager.Instance != null)
				{
					ActionManager.Instance.State.GetScene("UIMainMenu").GetComponent<UIMainMenu>().Set();
				}
			}

			JSONWWW www = new JSONWWW(url);
			// Polls once per frame until the request completes.
			while (www.processing)
			{
				yield return 0;
			}
			JSONObject response = www.GetResponse();
			www.Dispose();
			// Waits, checking every V_waitfor_scene seconds, until the main menu scene is ready
			// for this request number.
			while (!ActionManager.Instance.State.SceneReady("UIMainMenu", Request_number))
			{
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			// A newer request has started, so this reply is dropped without changing any
			// ActionManager flag.
			if (Request_number != ActionManager.Request_number)
			{
				yield break;
			}
			if (response != null)
			{
				if (RT == RequestType.Main || RT == RequestType.AutoWakeUp)
				{
					if (response.ContainsKey("main_screen"))
					{
						// These timers stay 0 when their key is absent. For the tourney, 0 cancels
						// its push notification further down.
						int tornamentNotificationTimer = 0;
						int survivalNotificationTimer = 0;
						int armyNotificationTimer = 0;
						int throneNotificationTimer = 0;
						int arenaNotificationTimer = 0;

						JSONObject main_screen = response.GetObject("main_screen");
						JSONObject boss_info = main_screen.GetObject("boss_info");
						JSONObject arena_status = main_screen.GetObject("arena_status");
						JSONObject wake_up = main_screen.GetObject("wake_up");
						JSONObject travel_info = main_screen.GetObject("travel_status");
						JSONObject player = response.GetObject("player");

						if (main_screen.ContainsKey("tourney"))
						{
							tornamentNotificationTimer = main_screen.GetObject("tourney").DefGetInt("timeLeft", 0);
						}
						if (main_screen.ContainsKey("survival"))
						{
							survivalNotificationTimer = main_screen.GetObject("survival").DefGetInt("timeLeft", 0);
						}
						if (main_screen.ContainsKey("army"))
						{
							armyNotificationTimer = main_screen.GetObject("army").DefGetInt("timeLeft", 0);
						}
						if (main_screen.ContainsKey("throne"))
						{
							// Only the throne value is integer-divided by 1000, so a timeLeft of
							// 90500 becomes 90. The other timers are used as received.
							throneNotificationTimer = main_screen.GetObject("throne").DefGetInt("timeLeft", 0) / 1000;
						}
						if (main_screen.ContainsKey("daily_chests"))
						{
							Player.UpdateChests(main_screen.GetObject("daily_chests"));
						}
						UIMainMenu.PanelData data = new UIMainMenu.PanelData();
						// boss_info and arena_status are read without a null check, so every
						// main_screen is expected to carry both objects.
						data.lair_cooldown = boss_info.GetInt("cooldown");
						Player.cooldownLair.cooldown = data.lair_cooldown;
						data.arena_cooldown = arena_status.GetInt("cooldown");
						arenaNotificationTimer = data.arena_cooldown;
						Player.SetTimerArena(data.arena_cooldown);
						// Without travel_status, the travel cooldown is set to 0.
						if (travel_info != null)
						{
							data.travel_cooldown = travel_info.GetInt("time_left");
						}
						else
						{
							data.wakeup_cost_max = 0;
							data.travel_cooldown = 0;
						}
						Player.cooldownTravel.cooldown = data.travel_cooldown;
						if (travel_info != null)
						{
							data.travel_cooldown = travel_info.GetInt("time_left");
						}
						else
						{
							data.travel_cooldown = 0;
						}
						// wake_up is optional. When it is missing, the message is null and both
						// costs are 0.
						data.wakeup_message = ((wake_up == null) ? null : wake_up.DefGetString("message", null));
						data.wakeup_cost = ((wake_up == null) ? 0 : wake_up.GetInt("cost"));
						data.wakeup_cost_max = ((wake_up == null) ? 0 : wake_up.GetInt("cost_max"));
						if (wake_up != null)
						{
							if (wake_up.DefGetBool("auto"))
							{
								data.autoWakeupTimes = 1;
							}
							// auto_super is checked after auto, so when both flags are true
							// autoWakeupTimes ends up as 10.
							if (wake_up.DefGetBool("auto_super"))
							{
								data.autoWakeupTimes = 10;
							}
						}
						data.is_need_save = false;
						// need_save defaults to false when the key is absent.
						if (main_screen.ContainsKey("need_save"))
						{
							data.is_need_save = main_screen.GetBoolean("need_save");
						}

						data.isShowOtherGames = main_screen.DefGetBool("other_games");

						if (main_screen.ContainsKey("task"))
						{
							JSONObject task = main_screen.GetObject("task");
							data.totalQuestsCount = task.GetInt("total");
							data.completedQuestsCount = task.GetInt("finished");
							data.V_quests_ready = task.GetInt("reward");
						}

						if (main_screen.ContainsKey("task_daily"))
						{
							JSONObject task = main_screen.GetObject("task_daily");
							data.dailyQuestTotal = task.GetInt("total");
							data.dailyQuestFinished = task.GetInt("finished");
							data.dailyQuestReward = task.GetInt("reward");
							data.dailyQuestMod = task.GetInt("factor");

						}

						// Either dragonKilled or dragonTimeOuted marks the dragon as dead.
						if (main_screen.ContainsKey("dragonKilled"))
						{
							Debug.Log("ДРАКОН УБИТ ХАХА");
							data.isDragonDead = true;
						}

						if (main_screen.ContainsKey("dragonName"))
						{

							// The dragon name is written straight onto the scene component and
							// cleared to empty when the key is missing.
							ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().NameDragon =
								main_screen.GetString("dragonName");
						}
						else
						{
							ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().NameDragon = string.Empty;
						}

						// dragonOpened supplies the door hint shown on the main menu, along with
						// the id of the opened dragon.
						if (main_screen.ContainsKey("dragonOpened"))
						{
							JSONObject dragonOpenedInfo = main_screen.GetObject("dragonOpened");
							if (dragonOpenedInfo.ContainsKey("clan_hint"))
							{
								JSONObject hintDoor = dragonOpenedInfo.GetObject("clan_hint");
								ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().OpenDoorName =
									hintDoor.GetString("hint_name");
								ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().OpenDoorRank =
									hintDoor.GetInt("hint_rank_id");
								ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().OpenDoorAvatar =
									hintDoor.GetString("hint_ava_id");

							}

							data.isDragonOpen = true;
							data.isDragonOpenId = dragonOpenedInfo.GetInt("dragonId");
						}

						if (main_screen.ContainsKey("dragonTimeOuted"))
						{
							Debug.Log("ДРАКОН УБИТ ХАХА");
							data.isDragonDead = true;
							Debug.Log("name:" + ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().Tr_btn_TopRight[3].gameObject.name);

						}
						// Reset to false here so that only the cooldown branch below can turn it
						// on.
						ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().dragon_OpenCooldown =
							false;


						// Every dragon model is hidden first. At most the selected one is
						// re-enabled below.
						foreach (GameObject dragon in ActionManager.Instance.State.GetSceneComponent<UIBackground>().DragonsTypes)
						{
							dragon.SetActive(false);
						}

						// dragonId is 1-based. An id of 2 selects index 1 in both ColorsDragons
						// and DragonsTypes. Without the key, DragonAnimation keeps whichever
						// object it already referenced.
						if (main_screen.ContainsKey("dragonId"))
						{

							ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().ColorDragon =
								ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().ColorsDragons[
									main_screen.GetInt("dragonId") - 1];

							ActionManager.Instance.State.GetSceneComponent<UIBackground>().DragonAnimation =
								ActionManager.Instance.State.GetSceneComponent<UIBackground>().DragonsTypes[
									main_screen.GetInt("dragonId") - 1];
						}

						// The selected dragon is shown only while dragonLeftTime is present.
						ActionManager.Instance.State.GetSceneComponent<UIBackground>().DragonAnimation.SetActive(main_screen.ContainsKey("dragonLeftTime"));


						// With no cooldown, a present dragonLeftTime shows the door and becomes
						// both the open timer and UIClanDragonEnter.OpenTime.
						if (!main_screen.ContainsKey("dragonCoolDown"))
						{
							if (main_screen.ContainsKey("dragonLeftTime"))
							{

								ActionManager.Instance.State.GetSceneComponent<UIBackground>().DragonAnimation.transform.Find("Door").gameObject.SetActive(true);
								data.dragon_open = main_screen.GetInt("dragonLeftTime");
								ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().dragon_OpenCooldown =
									false;


								ActionManager.Instance.State.GetSceneComponent<UI.ClanDragon.UIClanDragonEnter>().OpenTime = main_screen.GetInt("dragonLeftTime");

							}
						}
						else
						{
							// The open timer is the left time minus the cooldown, clamped at 0.
							// Left 600 and cooldown 200 give 400, while left 100 and cooldown 200
							// give 0.
							data.dragon_open = main_screen.GetInt("dragonLeftTime") - main_screen.GetInt("dragonCoolDown");

							if (data.dragon_open <= 0)
							{
								data.dragon_open = 0;
							}

							Player.SetTimerOpenDragon(data.dragon_open);

							// At step 0 the cooldown is shown and the door hidden. At any other
							// step the door is shown and dragon_open is overwritten with the full
							// dragonLeftTime.
							if (UI.Fight.UIClanDragonV2.currentStep == 0)
							{
								ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().dragon_OpenCooldown =
									true;

								data.dragon_cooldown = main_screen.GetInt("dragonCoolDown");

								if (main_screen.ContainsKey("dragonLeftTime"))
								{
									ActionManager.Instance.State.GetSceneComponent<UIBackground>().DragonAnimation.transform.Find("Door").gameObject.SetActive(false);
								}
							}
							else
							{
								if (main_screen.ContainsKey("dragonLeftTime"))
								{
									ActionManager.Instance.State.GetSceneComponent<UIBackground>().DragonAnimation.transform.Find("Door").gameObject.SetActive(true);
									data.dragon_open = main_screen.GetInt("dragonLeftTime");
										ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().dragon_OpenCooldown =
											false;

									ActionManager.Instance.State.GetSceneComponent<UI.ClanDragon.UIClanDragonEnter>().OpenTime =
										main_screen.GetInt("dragonLeftTime");
								}
							}

						}

						// With neither dragon timer present, the treasure button gets its default
						// label and colour, its second cooldown value is hidden and the open flag
						// is cleared.
						if (!main_screen.ContainsKey("dragonCoolDown") && !main_screen.ContainsKey("dragonLeftTime"))
						{
							ActionManager.Instance.State.GetSceneComponent<UIBackground>().dragon_treasure_button.name_label.text = ScriptLocalization.mainscreen_builds_dragon;
							ActionManager.Instance.State.GetSceneComponent<UIBackground>().dragon_treasure_button.name_label.color = ActionManager.Instance.State.GetSceneComponent<UIBackground>().dragon_treasure_button.NameColor;
							data.isDragonOpen = false;
							ActionManager.Instance.State.GetSceneComponent<UIBackground>().dragon_treasure_button.transform.Find("cooldown_value2").gameObject.SetActive(false);
						}

						// DefGetInt and DefGetString fill the Player dragon fields with defaults
						// when the keys are absent.
						Player.dragonId = main_screen.DefGetInt("dragonId");
						Player.dragonName = main_screen.DefGetString("dragonName", string.Empty);
						Player.dragonHp = main_screen.DefGetInt("dragonHealth");
						Player.dragonHpMax = main_screen.DefGetInt("dragonHealthTotal");

						// Fallback for branches that left the cooldown unset. For example, a
						// nonzero dragon step leaves it at 0, so it is taken here from
						// dragonCoolDown, or 0 if that key is missing.
						if (data.dragon_cooldown <= 0)
						{
							data.dragon_cooldown = main_screen.DefGetInt("dragonCoolDown");
						}
						// The open timer falls back to dragonLeftTime only when there is no
						// cooldown key. With a cooldown, the clamped 0 is kept.
						if (data.dragon_open <= 0 && !main_screen.ContainsKey("dragonCoolDown"))
						{
							data.dragon_open = main_screen.DefGetInt("dragonLeftTime");
						}

						Player.SetTimerDragon(data.dragon_cooldown);
						Player.SetTimerOpenDragon(data.dragon_open);

						if (main_screen.ContainsKey("unread_post"))
						{
							data.V_unread_count = main_screen.GetInt("unread_post");
						}
						else
						{
							data.V_unread_count = 0;
						}

						// Whole seconds since startup, rounded. For example, 12.6 becomes 13.
						data.last_update = Mathf.RoundToInt(Time.realtimeSinceStartup);
						data.isFirstTimeShown = main_screen.GetBoolean("tutorial");

						// Without has_offer, the sale promotion is cleared through SetNull instead
						// of being filled in.
						if (main_screen.ContainsKey("has_offer"))
						{
							data.isSale = main_screen.GetBoolean("has_offer");
							data.isBlinkSale = main_screen.DefGetBool("has_offer_blink");
							if (main_screen.ContainsKey("has_offer_text"))
							{
								data.isNewSale = true;
								data.saleName = main_screen.GetString("has_offer_text");
							}
							data.intSaleId = main_screen.DefGetInt("has_offer_icon");
						}
						else
						{
							UI_SalePromotion.SetNull();
						}

						if (main_screen.ContainsKey("news_forum_id"))
						{
							data.newsId = main_screen.GetInt("news_forum_id");
							data.isNewsTopic = false;
						}
						// news_id is read after news_forum_id, so when both keys are present
						// news_id wins and the item is treated as a topic.
						if (main_screen.ContainsKey("news_id"))
						{
							data.newsId = main_screen.GetInt("news_id");
							data.isNewsTopic = true;
						}

						ActionManager.Instance.State.GetScene("UIMainMenu").GetComponent<UIMainMenu>().Set(data);
						// A changed player name forces a hard refresh of the common panel and a
						// 0.25 second wait before the state switches.
						if (curPlayerName != Player.player_name)
						{
							UICommonPanel.inst.HardSetPlayerParametres();
							yield return new WaitForSeconds(0.25f);
						}
						// The state becomes MainMenu before the login loading screen is hidden.
						// ShowClanInvaton relies on that state.
						ActionManager.Instance.State.state = StateMachine.GameState.MainMenu;

						ActionManager.Instance.State.HideLoginLoading();

						if (main_screen.ContainsKey("clan_invite"))
						{
							Debug.Log("----- Clan Invite answer -----");
							JSONObject clan_invite = response.GetObject("main_screen").GetObject("clan_invite");
							Player.highlight_invation = true;
							UIClanInvation.PanelData invationData = new UIClanInvation.PanelData();
							invationData.id = clan_invite.GetInt("id");
							invationData.name = clan_invite.GetString("name");
							invationData.level = clan_invite.GetInt("level");
							if (clan_invite.ContainsKey("gerb_id"))
							{
								invationData.gerbId = clan_invite.GetInt("gerb_id");
							}
							else
							{
								invationData.gerbId = 0;
							}
							if (clan_invite.ContainsKey("builds"))
							{
								JSONObject builds = clan_invite.GetObject("builds");
								// Build keys "1" to "5" map to array indexes 0 to 4. Any key that
								// is missing leaves its entry unchanged.
								for (int i = 1; i <= 5; i++)
								{
									if (builds.ContainsKey(i.ToString()))
									{
										JSONObject B = builds.GetObject(i.ToString());
										invationData.builds[i - 1] = B.GetInt("level");
										Debug.Log("Build level = " + B.GetInt("level").ToString());
									}
								}
							}

							// An invite whose id matches the one already held is not set or shown
							// again.
							if (ActionManager.Instance.State.GetSceneComponent<UIClanInvation>().invitonFromClan != invationData.id)
							{
								ActionManager.Instance.State.GetSceneComponent<UIClanInvation>().Set(invationData);
								StartCoroutine(ShowClanInvaton());
							}
						}
						// Notification Init
						InitNotificationIOS.CheckNotification8oclock();
						if (tornamentNotificationTimer > 0)
						{
							PushNotificationService.RegistrateTournamentPush(tornamentNotificationTimer);
						}
						else
						{
							PushNotificationService.CancelTournamentPush();
						}

						PushNotificationService.RegistrateMassBattlePush("survival",
							string.Format(ScriptLocalization.Get("Выживание начнется через 3 минуты"), 2),
							survivalNotificationTimer, true,
							PushNotificationService.pushType.MassBAttle);
						PushNotificationService.RegistrateMassBattlePush("clanwars",
							string.Format(ScriptLocalization.Get("Войны кланов начнутся через 3 минуты"), 2),
							armyNotificationTimer, true,
							PushNotificationService.pushType.MassBAttle);
						PushNotificationService.RegistrateMassBattlePush("throne",
							string.Format(ScriptLocalization.Get("Битва за Престол начнется через 0 минуты"), 2), throneNotificationTimer, true, PushNotificationService.pushType.MassBAttle);

						PushNotificationService.RegistrateMassBattlePush("arena",
							ScriptLocalization.Get("Арена открыта, мессир!"), (int)PushNotificationService.GetSecondsToDiapazone(
							9f, 21f, arenaNotificationTimer, true),
							false, PushNotificationService.pushType.Arena);

					}
					// clan_hint is read from the top level of the reply, independently of
					// main_screen, and is followed by a Common_set refresh.
					if (response.ContainsKey("clan_hint"))
					{
						JSONObject clanAdvertiseData = response.GetObject("clan_hint");
						UIClanAdvert.Set(new UIClanAdvert.PanelData
						{
							title = clanAdvertiseData.GetString("hint"),
							name = clanAdvertiseData.GetString("hint_name"),
							rangId = clanAdvertiseData.GetInt("hint_rank_id"),
							avatar = clanAdvertiseData.GetString("hint_ava_id")
						}, true, false, false);

						ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().Common_set();
					}
					// The active reward flag is cleared only when the reward is also marked ready
					// to close.
					if (UIReward_v4.isRewardActive && UIReward_v4.isReadyToClose)
					{
						UIReward_v4.isRewardActive = false;
					}
					// An auto-wakeup reply needs wakeup_success and then wakeup_reward. Whether or
					// not these pass, the wakeup panel is shown at the end.
					if (RT == RequestType.AutoWakeUp)
					{
						if (response.ContainsKey("wakeup_success"))
						{
							if (response.ContainsKey("dragon_reward"))
							{
								// The dragon reward is stored statically for the wakeup panel to
								// pick up later.
								UIMainMenu_Wakeup_Panel.autoWakeUpDragonReward = new UIReward_v4.PanelData(response.GetObject("dragon_reward"), true, UIReward_v4.RewardType.Dragon);
							}
							if (response.ContainsKey("wakeup_reward"))
							{
								int DragonID = -1;
								int V_min = -1;
								if (response.ContainsKey("wakeup_dragon"))
								{
									DragonID = response.GetObject("wakeup_dragon").DefGetInt("dragon_id", -1);
								}
								V_min = response.GetObject("wakeup_reward").DefGetInt("dragon_damage", -1);
								// The damage line is added only when both values are positive. A
								// damage of 0 or a missing dragon id (-1) skips it.
								if (V_min > 0 && DragonID > 0)
								{
									UIReward_v4.AddLines(string.Format(ScriptLocalization.Get("reward.res.damageDragon"), "[FFFFFF]" + V_min + "[B0B0B0]"), IconCollection.inst.clan_dragons_icons[DragonID], Vector3.one * 1.2f, Vector3.zero);
								}
								UIReward_v4.inst.Set(new UIReward_v4.PanelData(response.GetObject("wakeup_reward"), true, UIReward_v4.RewardType.AutoWakeUp));
							}
							else
							{
								Debug.LogError("ERROR: Not valid autowakeup - NO reward");
							}
						}
						else
						{
							Debug.LogError("ERROR: Not valid autowakeup - NOT success");
						}
						UIMainMenu.inst.ShowWakeUpPanel();
					}
				}
			}
			else
			{
				// A null reply asks ActionManager to resend. is_request_wait is still cleared just
				// below.
				Log.Write("Пришёл нулевой ответ");
				ActionManager.is_need_resend = true;
			}
			ActionManager.is_request_wait = false;
		}

		/// <summary>
		/// After 1.2 seconds the invite is opened only if the state is still MainMenu. Any state
		/// change in between leaves it unshown.
		/// </summary>
		private IEnumerator ShowClanInvaton()
		{
			yield return new WaitForSeconds(1.2f);
			if (ActionManager.Instance.State.state == StateMachine.GameState.MainMenu)
			{
				ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().panel_reset();
				ActionManager.Instance.State.state = StateMachine.GameState.ClanInvation;
			}
		}

		/// <summary>
		/// A null reply sets the resend flag and stops. A reply with "success" confirms the save,
		/// stores phpsessid in PlayerPrefs, shows a notification, reloads the main menu through
		/// Send(true) and reports registration tracking events.
		/// </summary>
		private IEnumerator ProcessRequest_save_new_player(string url, WWWForm form)
		{
			int Request_number = ActionManager.Request_number;
			JSONWWW www = new JSONWWW(AppplicationData.server_api + url, form);
			while (www.processing)
			{
				yield return 0;
			}
			JSONObject response = www.GetResponse();
			if (response == null)
			{
				ActionManager.is_need_resend = true;
				ActionManager.is_request_wait = false;
				yield break;
			}
			www.Dispose();
			if (Request_number != ActionManager.Request_number)
			{
				yield break;
			}
			if (response.ContainsKey("success"))
			{
				ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().PlayerSaved();
				Debug.Log("Сохраняем куки");
				PlayerPrefs.SetString("phpsessid", Player.phpsessid);
				UINotification.ShowNotification(UINotification.NotificationType.SavePlayer,
					ScriptLocalization.Get("tooltip.character.saved"), 0f);

				// Starts a fresh main request with fast set, so the menu is redrawn with the saved
				// player's data.
				Send(true);

				UISocialMenu_Facebook.TrackRegistration();
				AppsFlyerTrackerCallbacks.TrackEvent("savePlayer");

			}
			ActionManager.is_request_wait = false;
		}

		private void AcceptNotifInvoke()
		{

		}

		/// <summary>
		/// Resends on a null reply at most three times in a row. The fourth consecutive null fails
		/// the limit check, resets the counter to 0 and continues as if it had succeeded.
		/// </summary>
		private IEnumerator ProcessTutorialRequest(string url)
		{
			int Request_number = ActionManager.Request_number;
			JSONWWW www = new JSONWWW(AppplicationData.server_api + url);
			while (www.processing)
			{
				yield return 0;
			}
			JSONObject response = www.GetResponse();
			// With the counter at 0, 1 and 2, null replies request a resend and raise it to 3. The
			// next null reply falls through to the reset below.
			if ((response == null) && (tutorRequestTryCount < tutorRequestTotalMaxCount))
			{
				ActionManager.is_need_resend = true;
				ActionManager.is_request_wait = false;
				tutorRequestTryCount++;
				yield break;
			}
			tutorRequestTryCount = 0;
			www.Dispose();
			if (Request_number != ActionManager.Request_number)
			{
				yield break;
			}

			ActionManager.is_request_wait = false;
		}

		/// <summary>
		/// Follows the same retry scheme as ProcessTutorialRequest, using its own counter and the
		/// same limit of three.
		/// </summary>
		private IEnumerator ProcessNotificationRequest(string url)
		{
			int Request_number = ActionManager.Request_number;
			JSONWWW www = new JSONWWW(AppplicationData.server_api + url);
			while (www.processing)
			{
				yield return 0;
			}
			JSONObject response = www.GetResponse();
			if ((response == null) && (NotificationRequestTryCount < NotificationRequestTotalMaxCount))
			{
				ActionManager.is_need_resend = true;
				ActionManager.is_request_wait = false;
				NotificationRequestTryCount++;
				yield break;
			}
			NotificationRequestTryCount = 0;
			www.Dispose();
			if (Request_number != ActionManager.Request_number)
			{
				yield break;
			}

			ActionManager.is_request_wait = false;
		}
	}
}
