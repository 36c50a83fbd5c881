using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using GameCore.Data;
using GameCore.Net;
using GameCore.Net.Gold;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI.Best;
using GameCore.UI.Chat;
using GameCore.UI.Loading;
using GameCore.UI.ProfileMain;
using GameState = GameCore.Common.StateMachine.GameState;

namespace GameCore.Common
{
	/// <summary>
	/// The component on the main object. It keeps the request queue: requests are added by type
	/// (RequestClass_add) or as an action (RequestAdd) and run one at a time. A running request
	/// stays first in List_requests until it clears is_request_wait; one that sets is_need_resend
	/// runs again. Each start raises Request_number, so a coroutine that still waits for an older
	/// reply drops it.
	/// </summary>
	public class ActionManager : MonoBehaviour
	{
		#region Main object

		static ActionManager instance;

		public static ActionManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<ActionManager>();
				}
				return instance;
			}
		}

		StateMachine state_machine;

		/// <summary>
		/// The StateMachine on the same object.
		/// </summary>
		public StateMachine State
		{
			get
			{
				if (state_machine == null)
				{
					state_machine = GetComponent<StateMachine>();
				}
				return state_machine;
			}
		}

		RequestPool request_pool_value;

		/// <summary>
		/// The pool of request components, on the same object (added when missing).
		/// </summary>
		public RequestPool request_pool
		{
			get
			{
				if (request_pool_value == null)
				{
					request_pool_value = GetComponent<RequestPool>();
					if (request_pool_value == null)
					{
						request_pool_value = gameObject.AddComponent<RequestPool>();
					}
				}
				return request_pool_value;
			}
		}

		public static RequestPool request_pool_static
		{
			get
			{
				return Instance.request_pool;
			}
		}

		/// <summary>
		/// The one request component T of the pool, added on first use.
		/// </summary>
		public static T Request<T>() where T : MonoBehaviour
		{
			return request_pool_static.GetRequest<T>();
		}

		public static IconCollection Icons
		{
			get
			{
				return IconCollection.inst;
			}
		}

		public static class SceneNames
		{
			public const string UIGold = "UIGold";
			public const string UIShopMain = "UIShopMain";
		}

		/// <summary>
		/// Build option: some menu buttons are disabled in release builds and the clan footer button
		/// gets another handler.
		/// </summary>
		public static bool Deactivate_some_buttons = false;

		public UITutorial Tutorial;
		public bool Show_tutorial = true;
		public GameObject UI_root;
		/// <summary>
		/// Message popup: a UILabel for the text and a TweenAlpha that fades it out.
		/// </summary>
		public GameObject Prefab_popup;

		/// <summary>
		/// Bundle versions. versScenes is also the client version sent to the server.
		/// </summary>
		public int versScenes = 1;
		public string versScenesPostfix = string.Empty;
		public int versMusicIos = 1;
		public int versMusicAndroid = 1;
		public int versManikenIos = 1;
		public int versManikenAndroid = 1;
		public int versBossIos = 1;
		public int versBossAndroid = 1;

		void Awake()
		{
			instance = this;
			// Requests of an earlier main object can no longer finish: the queue starts empty.
			List_requests.Clear();
			current_request = null;
			last_request = null;
			V_resend_count = 0;
			is_need_resend = false;
			is_request_wait = false;
			V_resend_at = 0f;
		}

		#endregion

		#region Request queue

		public enum RequestTypes
		{
			Admin_100G,
			Admin_Silver,
			Admin_Silver1kk,
			ArenaAllFights,
			ArenaItem,
			ArenaReward,
			Arena_Fight,
			Best,
			Best_Additional,
			Best_Clans,
			Best_PVP,
			CLan_changeGerb,
			Chat,
			ChatClan,
			Chat_GetAdditionalPosts,
			Chat_SendPost,
			ChestsRequest,
			Clan,
			ClanDragonEnter,
			ClanDragonFight,
			ClanDragonOpenDoor,
			ClanDragonOpenNotif,
			ClanDragonReward,
			ClanShow,
			Clan_AcceptInvation,
			Clan_AddMe,
			Clan_DeclineAllRequestsToClan,
			Clan_DeclineInvation,
			Clan_DontAddMe,
			Clan_History,
			Clan_Leave,
			Clan_Members,
			Clan_NewClan,
			Clan_NewMembers,
			Clan_NewMembersWithoutClan,
			Clan_NewMembersWithoutClanInvite,
			Clan_Quests,
			Clan_Rating,
			Clan_about,
			Clan_advert,
			Clan_build,
			Clan_delete_advert,
			Clan_read_advert,
			Clan_rename,
			Coliseum,
			Coliseum_ChangeEnemy,
			Coliseum_CompleteTask,
			Coliseum_Dodge,
			Coliseum_Enter,
			Coliseum_Heal,
			Coliseum_Suicide,
			Coliseum_Update,
			Coliseum_Update_Wait,
			DailyQuest,
			DailyQuestComplete,
			ForumClan,
			LairFightsAll,
			LairReward,
			Login,
			LoginNewGame,
			LoginVkAttachToken,
			LoginVkAttachTokenRewrite,
			LoginVkRestorePlayer,
			Mail_Add_BlackList,
			Mail_Delete,
			Mail_DeleteAllRead,
			MainMenu,
			MainMenu_ExitGame,
			MainMenu_SavePlayer,
			MainMenu_TutorialShown,
			MainMenu_WakeUp,
			OtherProfile,
			OtherProfile_Fast,
			OtherProfile_Search,
			PanelInfoText,
			ProfileMain,
			ProfileMain_About,
			ProfileMain_Chest,
			ProfileMain_DeleteItem,
			ProfileMain_Fast,
			ProfileMain_JoinAllItems,
			ProfileMain_JoinItem,
			ProfileMain_OpenChest,
			ProfileMain_Trophies,
			ProfileMain_WearStripItem,
			Quest,
			QuestComplete,
			SendVkDetachToken,
			Settings,
			SettingsSave,
			Shop_Abilities,
			Shop_Abilities_Upgrade,
			Shop_Amulet,
			Shop_Amulet_Arena,
			Shop_Amulet_Upgrade,
			Shop_Gold,
			Shop_Grind,
			Shop_Grind_OneItem,
			Shop_Main,
			Shop_OneItem_Store,
			Shop_Premium,
			Shop_Rune,
			Shop_Rune_FromProfile,
			Shop_Set,
			Shop_Set_Store,
			Shop_Set_Store_BuyOneItem,
			Shop_Set_Store_BuySet,
			Shop_Sets,
			Shop_Training,
			Shop_Training_Player,
			Shop_Training_Upgrade,
			Shop_Use_mifril,
			Shop_mifril,
			Travel,
			TravelEnter,
			TravelFight,
			TravelGoto,
			WhoOnline,
			WhoOnlineNoClan,
			WhoOnline_Additional,
		}

		/// <summary>
		/// One entry of the queue: what to run, with the type or key it was added under.
		/// </summary>
		public class RequestClass
		{
			public bool has_type;
			public RequestTypes type;
			public string key;
			public Action action;
		}

		/// <summary>
		/// Queued requests; the running one stays first until it finishes.
		/// </summary>
		public static List<RequestClass> List_requests = new List<RequestClass>();

		public static int Request_number = 0;
		public static bool is_request_wait = false;
		public static bool is_need_resend = false;

		/// <summary>
		/// A request that never clears is_request_wait frees the queue after this many seconds of
		/// real time (game time may run faster than the server answers).
		/// </summary>
		public static float V_request_timeout = 20f;
		/// <summary>
		/// A resend waits this long, and is done at most V_resend_max times in a row; then the
		/// connection error is shown and the request dropped.
		/// </summary>
		public static float V_resend_delay = 1f;
		public static int V_resend_max = 3;

		static RequestClass current_request;
		static RequestClass last_request;
		static DateTime V_request_start;
		static float V_resend_at;
		static int V_resend_count;

		public static int RequestCount
		{
			get
			{
				return List_requests.Count;
			}
		}

		public static int RequestsInList()
		{
			return List_requests.Count;
		}

		public static bool HasRequest(RequestTypes type)
		{
			return CheckRequesttypeInList(type);
		}

		public static bool CheckRequesttypeInList(RequestTypes type)
		{
			foreach (RequestClass r in List_requests)
			{
				if (r.has_type && r.type == type)
				{
					return true;
				}
			}
			return false;
		}

		public static bool CheckRequestKeyInList(string key)
		{
			foreach (RequestClass r in List_requests)
			{
				if (r.key == key)
				{
					return true;
				}
			}
			return false;
		}

		public static void RequestAdd(Action action)
		{
			RequestAdd(action, null);
		}

		public static void RequestAdd(Action action, string key)
		{
			RequestClass r = new RequestClass();
			r.key = key;
			r.action = action;
			List_requests.Add(r);
		}

		/// <summary>
		/// Queues the request of the type; it runs the Send method of its request class with args.
		/// </summary>
		public static void RequestClass_add(RequestTypes type, params object[] args)
		{
			RequestClass r = new RequestClass();
			r.has_type = true;
			r.type = type;
			r.action = () => SendRequest(type, args);
			List_requests.Add(r);
		}

		/// <summary>
		/// Drops every queued request and makes the replies still awaited stale.
		/// </summary>
		public static void UnActualizeRequests()
		{
			List_requests.Clear();
			current_request = null;
			last_request = null;
			is_request_wait = false;
			is_need_resend = false;
			V_resend_at = 0f;
			V_resend_count = 0;
			Request_number++;
		}

		/// <summary>
		/// Called on every change of screen: the main menu requests that have not started yet are
		/// dropped, so they do not pull the player back from the new screen.
		/// </summary>
		public static void UnActualizeRequests_WithMain()
		{
			List_requests.RemoveAll(r => r != current_request && r.has_type && r.type == RequestTypes.MainMenu);
		}

		void Update()
		{
			if (is_need_resend)
			{
				is_need_resend = false;
				if (last_request != null && V_resend_count < V_resend_max)
				{
					V_resend_count++;
					Log.Write("ActionManager: resend {0}", V_resend_count);
					current_request = last_request;
					if (!List_requests.Contains(last_request))
					{
						List_requests.Insert(0, last_request);
					}
					V_resend_at = Time.time + V_resend_delay;
				}
				else if (last_request != null)
				{
					Log.Write("ActionManager: the request failed {0} times, dropped", V_resend_count + 1);
					FinishCurrent();
					last_request = null;
					V_resend_count = 0;
					UILoadingConnectionError.Show("request failed");
				}
			}

			if (current_request != null)
			{
				if (V_resend_at > 0f)
				{
					if (Time.time < V_resend_at)
					{
						return;
					}
					V_resend_at = 0f;
					StartRequest(current_request);
					return;
				}
				if (!is_request_wait)
				{
					V_resend_count = 0;
					FinishCurrent();
				}
				else if ((DateTime.UtcNow - V_request_start).TotalSeconds > V_request_timeout)
				{
					Log.Write("ActionManager: no answer in {0} s, the queue goes on", V_request_timeout);
					FinishCurrent();
				}
			}

			if (current_request == null && List_requests.Count > 0)
			{
				current_request = List_requests[0];
				StartRequest(current_request);
			}
		}

		static void StartRequest(RequestClass r)
		{
			Request_number++;
			is_request_wait = true;
			is_need_resend = false;
			V_request_start = DateTime.UtcNow;
			last_request = r;
			r.action();
		}

		static void FinishCurrent()
		{
			List_requests.Remove(current_request);
			current_request = null;
			is_request_wait = false;
		}

		/// <summary>
		/// Sends url (a form makes it a POST), waits for the scene, and calls back with success
		/// (a reply without "error") and the reply. A reply to an older request is dropped.
		/// </summary>
		public static void RequestCallback(string url, WWWForm form, string scene, Action<bool, JSONObject> callback)
		{
			Instance.StartCoroutine(Instance.RequestCallbackProcess(url, form, scene, callback));
		}

		IEnumerator RequestCallbackProcess(string url, WWWForm form, string scene, Action<bool, JSONObject> callback)
		{
			int number = Request_number;
			StateMachine.LoadScene(scene);

			JSONWWW www = new JSONWWW(url, form);
			while (www.processing)
			{
				yield return 0;
			}
			JSONObject response = www.GetResponse();
			www.Dispose();

			while (!State.SceneReady(scene, number))
			{
				yield return new WaitForSeconds(StateMachine.V_waitfor_scene);
			}
			if (number != Request_number)
			{
				yield break;
			}

			is_request_wait = false;
			callback(response != null && !response.ContainsKey("error"), response);
		}

		/// <summary>
		/// The request of each type. Callers pass the values loose or in an array
		/// (new int[] { a, b }); empty arrays only pad the call.
		/// </summary>
		static void SendRequest(RequestTypes type, object[] args)
		{
			object[] a = Flat(args);
			switch (type)
			{
			case RequestTypes.Admin_100G:
				Request<AdminButtonsRequest>().SendAdd100Goldmoney(IntArg(a, 0, 100));
				break;
			case RequestTypes.Admin_Silver:
				Request<GoldBySilverRequest>().SendGoldBySilverBuy_Admin(100000);
				break;
			case RequestTypes.Admin_Silver1kk:
				Request<GoldBySilverRequest>().SendGoldBySilverBuy_Admin(1000000);
				break;

			case RequestTypes.ArenaAllFights:
				Request<ArenaRequest>().GetFights();
				break;
			case RequestTypes.ArenaItem:
				Request<ArenaRequest>().GetItem(IntArg(a, 0, 0));
				break;
			case RequestTypes.ArenaReward:
				Request<ArenaRequest>().GetReward();
				break;
			case RequestTypes.Arena_Fight:
				Request<ArenaRequest>().SendAttack();
				break;

			case RequestTypes.Best:
				Request<BestRequest>().SendBest();
				break;
			case RequestTypes.Best_Additional:
				Request<BestRequest>().SendBest_new_pve(IntArg(a, 0, 0), IntArg(a, 1, 0), (UIBest.ListType)IntArg(a, 2, 0));
				break;
			case RequestTypes.Best_Clans:
				Request<BestRequest>().SendBestClans();
				break;
			case RequestTypes.Best_PVP:
				Request<BestRequest>().SendBestPVP();
				break;

			case RequestTypes.Chat:
				UIChat.clanId = -1;
				Request<ChatRequest>().SendChat();
				break;
			case RequestTypes.ChatClan:
				// Given as (name, id) or as (id, { name }).
				UIChat.clanId = FirstInt(a, -1);
				UIChat.clanName = FirstString(a, string.Empty);
				Request<ChatRequest>().SendChat();
				break;
			case RequestTypes.Chat_GetAdditionalPosts:
				// (is_goto_request, { id, way, limit })
				Request<ChatRequest>().SendChat_additional(IntArg(a, 1, 0), IntArg(a, 2, -1), IntArg(a, 3, 30), BoolArg(a, 0, false));
				break;
			case RequestTypes.Chat_SendPost:
				Request<ChatRequest>().SendChat_post(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.ForumClan:
				Request<ForumRequest>().SendForumClan(FirstInt(a, -1));
				break;

			case RequestTypes.ChestsRequest:
				Request<DailyPrizeRequest>().GetChestPrize(IntArg(a, 0, 0));
				break;

			case RequestTypes.Clan:
				Request<ClanRequest>().SendMyClan();
				break;
			case RequestTypes.ClanShow:
				Request<ClanRequest>().SendClan(IntArg(a, 0, 0));
				break;
			case RequestTypes.Clan_AcceptInvation:
				Request<ClanRequest>().SendAcceptInvation();
				break;
			case RequestTypes.Clan_DeclineInvation:
				Request<ClanRequest>().SendDeclineInvation();
				break;
			case RequestTypes.Clan_AddMe:
				Request<ClanRequest>().SendClanAddToClan(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.Clan_DontAddMe:
				Request<ClanRequest>().SendClanDontAddToClan(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.Clan_Leave:
				Request<ClanRequest>().SendClanLeave();
				break;
			case RequestTypes.Clan_Members:
				Request<ClanRequest>().SendClanMembers(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.Clan_NewClan:
				Request<ClanRequest>().SendCreateMyClan(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.Clan_Rating:
				// (period, type) loose or as an array
				Request<ClanRequest>().SendClanBudgetHistory(IntArg(a, 0, 1), IntArg(a, 1, 1));
				break;
			case RequestTypes.Clan_about:
				Request<ClanRequest>().SendClanAbout(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.Clan_advert:
				Request<ClanRequest>().SendClanAdvert(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.Clan_build:
				// { clan_id, build_id }
				Request<ClanRequest>().Build(IntArg(a, 0, 0), IntArg(a, 1, 0));
				break;
			case RequestTypes.Clan_delete_advert:
				Request<ClanRequest>().SendClanClearAdvert();
				break;
			case RequestTypes.Clan_read_advert:
				Request<ClanRequest>().SendClanReadAdvert();
				break;
			case RequestTypes.Clan_rename:
				Request<ClanRequest>().SendClanRename(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.CLan_changeGerb:
				Request<ClanRequest>().SendClanChangeGerb(IntArg(a, 0, 0));
				break;
			case RequestTypes.Clan_History:
				// (clan_id) for the first page, ({ way, last_id }) for the next ones
				if (a.Length >= 2)
				{
					Request<ClanHistoryRequest>().Send(IntArg(a, 0, 1), IntArg(a, 1, 0));
				}
				else
				{
					Request<ClanHistoryRequest>().Send(StrArg(a, 0, string.Empty));
				}
				break;
			case RequestTypes.Clan_NewMembers:
				Request<ClanNewMembersRequest>().SendWantToClanList();
				break;
			case RequestTypes.Clan_NewMembersWithoutClan:
				// () for the first page, ({ way, last_id }) for the next ones
				if (a.Length >= 2)
				{
					Request<ClanNewMembersRequest>().SendWhoOnlineNoClan(IntArg(a, 0, 1), IntArg(a, 1, 0));
				}
				else
				{
					Request<ClanNewMembersRequest>().SendWhoOnlineNoClan();
				}
				break;
			case RequestTypes.Clan_NewMembersWithoutClanInvite:
				Request<ClanNewMembersRequest>().SendWhoOnlineNoClanInvite(StrArg(a, 0, "0"));
				break;
			case RequestTypes.Clan_DeclineAllRequestsToClan:
				Request<ClanNewMembersRequest>().SendDeclineAllRequestsToClan(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.Clan_Quests:
				Request<ClanQuestRequest>().SendViewClanTasks();
				break;

			case RequestTypes.ClanDragonEnter:
				Request<ClanDragonRequest>().SendClanDragonView();
				break;
			case RequestTypes.ClanDragonFight:
				Request<ClanDragonRequest>().SendFight();
				break;
			case RequestTypes.ClanDragonOpenDoor:
				Request<ClanDragonRequest>().SendClanDragonId(IntArg(a, 0, 1));
				break;
			case RequestTypes.ClanDragonOpenNotif:
				Request<ClanDragonRequest>().SendSetNotified();
				break;
			case RequestTypes.ClanDragonReward:
				Request<ClanDragonRequest>().SendGetReward();
				break;

			case RequestTypes.Coliseum:
				Request<FightMain_PVP_Request>().Send();
				break;
			case RequestTypes.Coliseum_ChangeEnemy:
				Request<FightMain_PVP_Request>().Send_Switch();
				break;
			case RequestTypes.Coliseum_CompleteTask:
				Request<FightMain_PVP_Request>().Send_Get_Reward();
				break;
			case RequestTypes.Coliseum_Dodge:
				Request<FightMain_PVP_Request>().Send_Dodge();
				break;
			case RequestTypes.Coliseum_Enter:
				Request<FightMain_PVP_Request>().Send_Enter();
				break;
			case RequestTypes.Coliseum_Heal:
				Request<FightMain_PVP_Request>().Send_Heal();
				break;
			case RequestTypes.Coliseum_Suicide:
				Request<FightMain_PVP_Request>().Send_Suicide();
				break;
			case RequestTypes.Coliseum_Update:
				Request<FightMain_PVP_Request>().Send_Update_Fight();
				break;
			case RequestTypes.Coliseum_Update_Wait:
				Request<FightMain_PVP_Request>().Send_Update_Wait();
				break;

			case RequestTypes.DailyQuest:
				Request<DailyQuestRequest>().SendView();
				break;
			case RequestTypes.DailyQuestComplete:
				Request<DailyQuestRequest>().SendComplete(IntArg(a, 0, 0));
				break;
			case RequestTypes.Quest:
				Request<QuestRequest>().SendView();
				break;
			case RequestTypes.QuestComplete:
				Request<QuestRequest>().SendComplete(IntArg(a, 0, 0));
				break;

			case RequestTypes.LairFightsAll:
				Request<LairRequest>().SendAttack();
				break;
			case RequestTypes.LairReward:
				Request<LairRequest>().GetLairReward();
				break;

			case RequestTypes.Login:
				Request<LoginRequest>().Send(StrArg(a, 0, string.Empty), StrArg(a, 1, string.Empty));
				break;
			case RequestTypes.LoginNewGame:
				Request<LoginRequest>().SendNewGame();
				break;
			case RequestTypes.MainMenu_ExitGame:
				Request<LoginRequest>().SendExit();
				break;
			case RequestTypes.LoginVkAttachToken:
				Request<VkontakteRequest>().SendVkAttachToken(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.LoginVkAttachTokenRewrite:
				Request<VkontakteRequest>().SendRewriteVkAttachToken(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.LoginVkRestorePlayer:
				Request<VkontakteRequest>().LoginVkRestorePlayer(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.SendVkDetachToken:
				Request<VkontakteRequest>().SendVkDetachToken();
				break;

			case RequestTypes.Mail_Add_BlackList:
				// (is_add, player_id)
				Request<MailMainRequest>().SendAddBlackList(IntArg(a, 1, 0), BoolArg(a, 0, true));
				break;
			case RequestTypes.Mail_Delete:
				Request<MailMainRequest>().SendDeleteChat(IntArg(a, 0, 0));
				break;
			case RequestTypes.Mail_DeleteAllRead:
				Request<MailMainRequest>().SendDeleteReded();
				break;

			case RequestTypes.MainMenu:
				Request<MainMenuRequest>().Send(true);
				break;
			case RequestTypes.MainMenu_SavePlayer:
				// (is_men, { name, password, email })
				Request<MainMenuRequest>().SendSavePlayer(StrArg(a, 1, string.Empty), StrArg(a, 2, string.Empty), StrArg(a, 3, string.Empty), BoolArg(a, 0, true));
				break;
			case RequestTypes.MainMenu_TutorialShown:
				Request<MainMenuRequest>().SendTutorialShown(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.MainMenu_WakeUp:
				Request<MainMenuRequest>().SendWakeUp();
				break;

			case RequestTypes.PanelInfoText:
				Request<PanelInfoRequest>().GetInfoText(StrArg(a, 0, string.Empty));
				break;

			case RequestTypes.ProfileMain:
				Request<ProfileMainRequest>().SendProfileMain();
				break;
			case RequestTypes.ProfileMain_Fast:
				ProfileFast(true, -1);
				break;
			case RequestTypes.OtherProfile:
				Request<ProfileMainRequest>().SendProfileOther(IntArg(a, 0, 0));
				break;
			case RequestTypes.OtherProfile_Fast:
				ProfileFast(false, IntArg(a, 0, 0));
				break;
			case RequestTypes.OtherProfile_Search:
				Request<OtherProfileRequest>().SendOtherProfile_find(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.ProfileMain_About:
				Request<ProfileMainRequest>().SendProfileMain_about_info(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.ProfileMain_Chest:
				Request<ProfileMainRequest>().SendProfileMain_chest();
				break;
			case RequestTypes.ProfileMain_DeleteItem:
				Request<ProfileMainRequest>().SendProfileMain_delete_item(IntArg(a, 0, 0));
				break;
			case RequestTypes.ProfileMain_JoinAllItems:
				Request<ProfileMainRequest>().SendProfileMain_join_all_items();
				break;
			case RequestTypes.ProfileMain_JoinItem:
				Request<ProfileMainRequest>().SendProfileMain_join_item(IntArg(a, 0, 0));
				break;
			case RequestTypes.ProfileMain_OpenChest:
				// (is_key, item_id)
				Request<ProfileMainRequest>().SendProfileMain_open_chest(BoolArg(a, 0, false), IntArg(a, 1, 0));
				break;
			case RequestTypes.ProfileMain_Trophies:
				// () for the player's own, (profile_id) for another player's
				Request<ProfileMainRequest>().SendProfileMain_trophies(IntArg(a, 0, -1));
				break;
			case RequestTypes.ProfileMain_WearStripItem:
				// (is_wear, item_id)
				Request<ProfileMainRequest>().SendProfileMain_wear_strip_item(BoolArg(a, 0, true), IntArg(a, 1, 0));
				break;

			case RequestTypes.Settings:
				Request<SettingsRequest>().SendSettings();
				break;
			case RequestTypes.SettingsSave:
				// (gender, name, password)
				Request<SettingsRequest>().SaveSettings(StrArg(a, 1, string.Empty), StrArg(a, 2, string.Empty), IntArg(a, 0, -1));
				break;

			case RequestTypes.Shop_Main:
				Request<ShopMainRequest>().SendShopMain();
				break;
			case RequestTypes.Shop_Sets:
				Request<ShopMainRequest>().SendShopMain_Sets();
				break;
			case RequestTypes.Shop_Set:
				Request<ShopMainRequest>().SendShopMain_Set(IntArg(a, 0, 1));
				break;
			case RequestTypes.Shop_Set_Store:
				Request<ShopMainRequest>().SendShopMain_Set_Store(IntArg(a, 0, 0));
				break;
			case RequestTypes.Shop_OneItem_Store:
				Request<ShopMainRequest>().SendShopMain_Set_Store_one_item(IntArg(a, 0, 0));
				break;
			case RequestTypes.Shop_Set_Store_BuySet:
				Request<ShopMainRequest>().SendShopMain_Set_Store_buySet(IntArg(a, 0, 0));
				break;
			case RequestTypes.Shop_Set_Store_BuyOneItem:
				Request<ShopMainRequest>().SendShopMain_Set_Store_buyItem(IntArg(a, 0, 0));
				break;
			case RequestTypes.Shop_Amulet:
				// A negative id is the player's own amulet.
				Request<ShopMainRequest>().SendShopMain_amulet(IntArg(a, 0, -1));
				break;
			case RequestTypes.Shop_Amulet_Arena:
				Request<ShopMainRequest>().SendShopMain_amulet_arena();
				break;
			case RequestTypes.Shop_Amulet_Upgrade:
				Request<ShopMainRequest>().SendShopMain_amulet_upgrade();
				break;
			case RequestTypes.Shop_Training:
				Request<ShopMainRequest>().SendShopMain_training();
				break;
			case RequestTypes.Shop_Training_Player:
				Request<ShopMainRequest>().SendShopMain_training(IntArg(a, 0, -1));
				break;
			case RequestTypes.Shop_Training_Upgrade:
				Request<ShopMainRequest>().SendShopMain_training(StrArg(a, 0, string.Empty));
				break;
			case RequestTypes.Shop_Grind:
				// () the list, (id) grind it, (id, item_id) grind and show that item
				if (a.Length >= 2)
				{
					Request<ShopMainRequest>().SendShopMain_grind_one_item(IntArg(a, 0, 0), IntArg(a, 1, 0));
				}
				else if (a.Length == 1)
				{
					Request<ShopMainRequest>().SendShopMain_grind(IntArg(a, 0, 0));
				}
				else
				{
					Request<ShopMainRequest>().SendShopMain_grind();
				}
				break;
			case RequestTypes.Shop_Grind_OneItem:
				Request<ShopMainRequest>().SendShopMain_grind_one_item(IntArg(a, 0, 0));
				break;
			case RequestTypes.Shop_Rune:
				// () the runes, (item_id) the runes of an item, (item_id, rune_id) buy one
				if (a.Length >= 2)
				{
					Request<ShopMainRequest>().SendShopMain_rune(IntArg(a, 0, 0), IntArg(a, 1, 0));
				}
				else if (a.Length == 1)
				{
					Request<ShopMainRequest>().SendShopMain_rune(IntArg(a, 0, 0));
				}
				else
				{
					Request<ShopMainRequest>().SendShopMain_rune();
				}
				break;
			case RequestTypes.Shop_Rune_FromProfile:
				Request<ShopMainRequest>().SendShopMain_rune_profile(IntArg(a, 0, 0));
				break;
			case RequestTypes.Shop_mifril:
				Request<ShopMainRequest>().SendShopMain_mifril();
				break;
			case RequestTypes.Shop_Use_mifril:
				Request<ShopMainRequest>().SendShopMain_mifril_upgrade(IntArg(a, 0, 0));
				break;
			case RequestTypes.Shop_Abilities:
				Request<ShopMainRequest>().SendShopMain_abilities(IntArg(a, 0, -1));
				break;
			case RequestTypes.Shop_Abilities_Upgrade:
				Request<ShopMainRequest>().SendShopMain_abilities_upgrade(IntArg(a, 0, 0));
				break;
			case RequestTypes.Shop_Premium:
				if (a.Length >= 1)
				{
					Request<ShopMainRequest>().SendShopMain_premium(IntArg(a, 0, 0));
				}
				else
				{
					Request<ShopMainRequest>().SendShopMain_premium();
				}
				break;
			case RequestTypes.Shop_Gold:
				Request<GoldProductList>().Send(true);
				break;

			case RequestTypes.Travel:
				Request<TravelRequest>().SendView();
				break;
			case RequestTypes.TravelEnter:
				Request<TravelRequest>().SendEnter();
				break;
			case RequestTypes.TravelFight:
				Request<TravelRequest>().SendFight();
				break;
			case RequestTypes.TravelGoto:
				Request<TravelRequest>().SendDirection(IntArg(a, 0, 0));
				break;

			case RequestTypes.WhoOnline:
				Request<OnlineRequest>().SendOnline(true);
				break;
			case RequestTypes.WhoOnlineNoClan:
				Request<OnlineRequest>().SendOnline(false);
				break;
			case RequestTypes.WhoOnline_Additional:
				// (from, to, category): pages of 40 players; category 0 is everyone, the others
				// players without a clan.
				Request<OnlineRequest>().SendOnline_page(Math.Min(IntArg(a, 0, 0), IntArg(a, 1, 0)) / 40 + 1, IntArg(a, 2, 0) == 0);
				break;

			default:
				Debug.LogError("ActionManager: no request for " + type);
				is_request_wait = false;
				break;
			}
		}

		/// <summary>
		/// Back to a profile that the profile screen still holds: it is shown again at once and
		/// refreshed by a new request. Otherwise the profile is requested.
		/// </summary>
		static void ProfileFast(bool me, int profile_id)
		{
			UIProfileMain.PanelData data = UIProfileMain.static_panel_data;
			if (data != null && data.me == me && (me || data.profile_id == profile_id))
			{
				UIProfileMain.inst.SetOldData();
				Instance.State.state = me ? GameState.ProfileMain : GameState.OtherProfile;
				is_request_wait = false;
			}
			else if (me)
			{
				Request<ProfileMainRequest>().SendProfileMain();
			}
			else
			{
				Request<ProfileMainRequest>().SendProfileOther(profile_id);
			}
		}

		/// <summary>
		/// The arguments with arrays spread out.
		/// </summary>
		static object[] Flat(object[] args)
		{
			List<object> list = new List<object>();
			if (args != null)
			{
				foreach (object o in args)
				{
					if (o is Array && !(o is string))
					{
						foreach (object e in (Array)o)
						{
							list.Add(e);
						}
					}
					else
					{
						list.Add(o);
					}
				}
			}
			return list.ToArray();
		}

		static int IntArg(object[] a, int index, int def)
		{
			if (index >= a.Length || a[index] == null)
			{
				return def;
			}
			return Convert.ToInt32(a[index]);
		}

		static string StrArg(object[] a, int index, string def)
		{
			if (index >= a.Length || a[index] == null)
			{
				return def;
			}
			return a[index].ToString();
		}

		static bool BoolArg(object[] a, int index, bool def)
		{
			if (index >= a.Length || !(a[index] is bool))
			{
				return def;
			}
			return (bool)a[index];
		}

		static int FirstInt(object[] a, int def)
		{
			foreach (object o in a)
			{
				if (o is int)
				{
					return (int)o;
				}
			}
			return def;
		}

		static string FirstString(object[] a, string def)
		{
			foreach (object o in a)
			{
				if (o is string)
				{
					return (string)o;
				}
			}
			return def;
		}

		#endregion

		#region Calls of the screens

		public void Forum()
		{
			RequestAdd(() => Request<ForumRequest>().SendForum());
		}

		public void ForumShow(int id)
		{
			RequestAdd(() => Request<ForumRequest>().SendForumShow(id));
		}

		public void ForumShow_additional(int id, int page, int count)
		{
			RequestAdd(() => Request<ForumRequest>().SendForumShow_additional(id, page, count));
		}

		public void ThreadShow(int id)
		{
			RequestAdd(() => Request<ForumRequest>().SendThreadShow(id));
		}

		public void ThreadShow_additional(int id, int page, int count)
		{
			RequestAdd(() => Request<ForumRequest>().SendThreadShow_additional(id, page, count));
		}

		public void Forum_add_thread(string name, string message, int forum_id)
		{
			RequestAdd(() => Request<ForumRequest>().SendForumNewThread(name, message, forum_id));
		}

		public void Forum_add_thread(string name, string message, string[] votes, int forum_id)
		{
			RequestAdd(() => Request<ForumRequest>().SendForumNewThread(name, message, votes, forum_id));
		}

		public void Forum_add_message(string message, int thread_id)
		{
			RequestAdd(() => Request<ForumRequest>().SendThreadNewMessage(message, thread_id));
		}

		public void Forum_check_all(int forum_id)
		{
			RequestAdd(() => Request<ForumRequest>().SendForumCheckAll(forum_id));
		}

		public void Forum_voting(int thread_id, int forum_id, int vote)
		{
			RequestAdd(() => Request<ForumRequest>().SendForumVoting(thread_id, forum_id, vote));
		}

		public void Forum_thread_close(int thread_id, bool is_close)
		{
			RequestAdd(() => Request<ForumRequest>().SendThreadClose(thread_id, is_close));
		}

		public void Forum_thread_pick(int thread_id, bool is_pick)
		{
			RequestAdd(() => Request<ForumRequest>().SendThreadPick(thread_id, is_pick));
		}

		public void Forum_thread_protect(int thread_id, bool is_protect)
		{
			RequestAdd(() => Request<ForumRequest>().SendThreadProtect(thread_id, is_protect));
		}

		public void Forum_thread_delete(int thread_id)
		{
			RequestAdd(() => Request<ForumRequest>().SendThreadDelete(thread_id));
		}

		/// <summary>
		/// The mail list opened from the profile: closing it goes back to the profile.
		/// </summary>
		public void Mail_main()
		{
			RequestAdd(() => Request<MailMainRequest>().SendMailMain(-1, -1));
		}

		/// <summary>
		/// The mail list opened from the main menu: closing it goes back there.
		/// </summary>
		public void Mail_main_from_main_screen()
		{
			RequestAdd(() => Request<MailMainRequest>().SendMailMain(-1, -2));
		}

		public void Mail_main_add(int page)
		{
			RequestAdd(() => Request<MailMainRequest>().SendMailMain(page, -1));
		}

		public void Mail_main_show(int player_id)
		{
			RequestAdd(() => Request<MailMainRequest>().SendMailMainShow(player_id, -1, 0));
		}

		public void Mail_main_show_add(int player_id, int from_id, int way)
		{
			RequestAdd(() => Request<MailMainRequest>().SendMailMainShow(player_id, from_id, way));
		}

		public void Mail_main_check_all()
		{
			RequestAdd(() => Request<MailMainRequest>().SendMailMain_check_all());
		}

		public void Mail_main_send_post(int player_id, string text)
		{
			RequestAdd(() => Request<MailMainRequest>().SendNewPost(player_id, text));
		}

		public void Mail_add_friend(int player_id, bool is_add)
		{
			RequestAdd(() => Request<MailMainRequest>().SendAddFriend(player_id, is_add));
		}

		/// <summary>
		/// Unconsumed purchases of the player are sent to the server again (checked on each visit of
		/// the main menu).
		/// </summary>
		public void RestorePayments()
		{
			Request<RestorePaymentRequest>().RestorePayments();
		}

		public void TestManiken()
		{
			State.state = GameState.TestManiken;
		}

		/// <summary>
		/// Scrolls the panel's content by offset, keeping its clip region in place.
		/// </summary>
		public static void AddPanelPosition(UIPanel panel)
		{
			AddPanelPosition(panel, 0f);
		}

		public static void AddPanelPosition(UIPanel panel, float offset)
		{
			panel.transform.localPosition += Vector3.up * offset;
			panel.clipOffset -= Vector2.up * offset;
		}

		#endregion

		#region Messages and dialogs

		public void ShowError(string text)
		{
			ShowError((Transform)null, text);
		}

		/// <summary>
		/// With is_debug the message is for testers: a release client only logs it.
		/// </summary>
		public void ShowError(string text, bool is_debug)
		{
			if (is_debug && AppplicationData.isReleaseVersion())
			{
				Debug.Log(text);
				return;
			}
			ShowError(text);
		}

		/// <summary>
		/// A popup with the text under parent (the UI root when null); it is destroyed when its
		/// fade ends.
		/// </summary>
		public void ShowError(Transform parent, string text)
		{
			Debug.Log("ShowError: " + text);
			if (Prefab_popup == null)
			{
				return;
			}
			GameObject popup = Instantiate(Prefab_popup) as GameObject;
			popup.transform.parent = parent != null ? parent : UIRootTransform;
			popup.transform.localScale = Vector3.one;
			popup.transform.localPosition = Vector3.zero;
			popup.GetComponentInChildren<UILabel>().text = text;
			EventDelegate.Add(popup.GetComponent<TweenAlpha>().onFinished, delegate ()
			{
				Destroy(popup);
			});
		}

		public void ShowYesNo(string text, Action first, Action second)
		{
			ShowYesNo(text, first, second, true, false, false, null, null);
		}

		public void ShowYesNo(string text, Action first, Action second, bool is_modal)
		{
			ShowYesNo(text, first, second, is_modal, false, false, null, null);
		}

		public void ShowYesNo(string text, Action first, Action second, bool is_modal, bool is_wide)
		{
			ShowYesNo(text, first, second, is_modal, is_wide, false, null, null);
		}

		/// <summary>
		/// A dialog with the text and two buttons under the UI root: the first runs first, the
		/// second second, and either closes it. The buttons read "Yes" and "No" unless the texts
		/// are given (is_own_texts). is_modal and is_wide choose the look of the original dialog;
		/// this one has a single look.
		/// </summary>
		public void ShowYesNo(string text, Action first, Action second, bool is_modal, bool is_wide, bool is_own_texts, string first_text, string second_text)
		{
			if (!is_own_texts || first_text == null)
			{
				first_text = I2.Loc.ScriptLocalization.main_yes;
			}
			if (!is_own_texts || second_text == null)
			{
				second_text = I2.Loc.ScriptLocalization.main_no;
			}
			Log.Write("ShowYesNo: {0}", text);

			GameObject dialog = new GameObject("DialogYesNo");
			dialog.transform.parent = UIRootTransform;
			dialog.transform.localScale = Vector3.one;
			dialog.transform.localPosition = Vector3.zero;

			GameObject label = new GameObject("Label");
			label.transform.parent = dialog.transform;
			label.AddComponent<UILabel>().text = text;

			AddDialogButton(dialog, "Button_1", first_text, first);
			AddDialogButton(dialog, "Button_2", second_text, second);
		}

		/// <summary>
		/// The yes/no dialog with a smaller second text under the main one.
		/// </summary>
		public void ShowYesNo2(string text, string mini_text, float mini_scale, Action yes, Action no, bool is_modal)
		{
			ShowYesNo(text + "\n" + mini_text, yes, no, is_modal);
		}

		void AddDialogButton(GameObject dialog, string name, string text, Action action)
		{
			GameObject button = new GameObject(name);
			button.transform.parent = dialog.transform;
			GameObject label = new GameObject("Label");
			label.transform.parent = button.transform;
			label.AddComponent<UILabel>().text = text;
			EventDelegate.Add(button.AddComponent<UIButton>().onClick, delegate ()
			{
				Destroy(dialog);
				if (action != null)
				{
					action();
				}
			});
		}

		Transform UIRootTransform
		{
			get
			{
				return UI_root != null ? UI_root.transform : transform;
			}
		}

		#endregion
	}
}
