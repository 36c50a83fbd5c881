/*
 * Switches the visible UI screen for each GameState. Screens are children of the scene pool
 * transforms, indexed once by the lowercase simple type name of their UIRootNode component. The
 * state setter hides the other screens through DeactivateAllPanels, enables the target panel, and
 * sets common-panel options and music. ActivateState waits in a coroutine until SceneReady reports
 * the bundle loaded, and stateVersion lets a newer transition cancel that wait. When the static
 * bundle loader TBSL is null, every scene counts as ready. A low-memory path unloads listed scenes
 * behind a black screen and reloads them on request or after a timer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.UI.Anketa;
using GameCore.UI.AmuletComparison;
using GameCore.UI.MainMenu;
using GameCore.UI;
using GameCore.UI.Fight;
using GameCore.UI.Gold;
using GameCore.UI.GoldBySilver;
using GameCore.UI.GoldLairGold;
using GameCore.UI.BlackList;
using GameCore.UI.Best;
using GameCore.UI.Online;
using GameCore.Tools;
using GameCore.UI.Login;
using GameCore.Data;
using GameCore.Common;
using GameCore.Net;
using GameCore.UI.Clan;
using GameCore.UI.ClanBudget;
using GameCore.UI.WhoOnline;
using GameCore.UI.Chat;
using GameCore.UI.ProfileMain;
using GameCore.UI.PVP_Survival;
using GameCore.UI.HeroTournament;
using GameCore.UI.BattleForLands;
using GameCore.UI.Common;
using GameCore.UI.CommonPanel;
using GameCore.UI.OtherProfileAnketa;
using GameCore.UI.ProfileSettings;
using GameCore.UI.PVP_ArmyWar;

namespace GameCore.Common
{
	public class StateMachine:MonoBehaviour
	{
		/// <summary>
		/// Device memory in megabytes from SystemInfo, scaled in Awake.
		/// </summary>
		public static int RAM;
		/// <summary>
		/// Polling interval in seconds that ActivatePanelProcess uses while it waits for a bundle
		/// scene to finish loading.
		/// </summary>
		public static float V_waitfor_scene = .1f;
		float V_log_time;
		#region
		[Space(5, order = 0)]
		[Header("Перечень ссылок на часто используемые компоненты", order = 1)]
		[Space(15, order = 2)]
		public GameObject CommonPanels;
		public TestUnloadTextures TUT_Mnaiken;
		/// <summary>
		/// Bundle scene loader shared by the static helpers. The loading helpers check it for null
		/// first, and a null loader makes SceneReady report every scene as ready.
		/// </summary>
		public static _TEMP_BundleSpriteLoader TBSL;



		/// <summary>
		/// Parents whose direct children are the screens; LoadScenes_EditorMode walks only one
		/// level below each pool.
		/// </summary>
		public Transform[] Tr_scenes_pools = new Transform[1];
		#endregion
		/// <summary>
		/// DeactivateAllPanels skips this object, whichever state is entered.
		/// </summary>
		public GameObject ManekenHostPanels;

		#region 13.12.2014 06:58
		/// <summary>
		/// Current state. Loading is the enum's first member and so the default value, so the first
		/// assignment of Loading hits the setter's equality check and changes nothing.
		/// </summary>
		GameState mState;
		#endregion

		// Grows on every accepted state transition.
		int stateVersion;

		public RequestPool request_pool;

		#region Статик синглтона


		/// <summary>
		/// Resolves through ActionManager rather than a cached field, so it needs
		/// ActionManager.Instance to already hold this component in State.
		/// </summary>
		public static StateMachine inst {
			get {
				return ActionManager.Instance.State;
			}
		}

		/// <summary>
		/// Loads with the loading indicator allowed.
		/// </summary>
		public static void LoadScene (string Scene_name)
		{
			LoadScene (Scene_name, false);
		}

		/// <summary>
		/// Does nothing without a bundle loader. Otherwise it asks SceneReady first, which shows
		/// the loading indicator unless do_not_show_loading is set. It starts a bundle load only
		/// when the scene's root does not yet carry FENNOVO_destroy_on_deactivation.
		/// </summary>
		public static void LoadScene (string Scene_name,
		                             bool do_not_show_loading)
		{
			if (GameCore.Common.StateMachine.TBSL!=null) {
				if (!ActionManager.Instance.State.SceneReady(Scene_name, do_not_show_loading)) {
					TBSL.LoadScene (Scene_name);
				}
			}
		}
		#endregion

		#region Обработка StateMachine и его конечных состояний
		/// <summary>
		/// Lookup is case-insensitive because both the stored keys and the argument are lowercased;
		/// for example "UIMainMenu" finds the key "uimainmenu". LoadScenes_EditorMode builds the
		/// dictionary on first use, so this works even before Awake. An unknown name logs and
		/// returns null. The state setter calls members on the result directly, so each name it
		/// passes must be registered.
		/// </summary>
		public GameObject GetScene (string Scene_name)
		{
			LoadScenes_EditorMode ();
		
			Scene_name = Scene_name.ToLower ();
		
			if (scenes_dictionary.ContainsKey (Scene_name)) {
			
				return scenes_dictionary [Scene_name];
			
			} else {
			
				Debug.Log ("Ненайден объект: " + Scene_name);
				return null;
			}
		}

		/// <summary>
		/// Derives the scene key from the type name. For GameCore.UI.Login.UILogin, the lowercase
		/// full name is cut after its last dot, giving "uilogin", the same key
		/// LoadScenes_EditorMode stores for a root carrying a UILogin component. Returns null when
		/// no such scene exists.
		/// </summary>
		public T GetSceneComponent<T> () where T:MonoBehaviour,UIRootNode
		{
			string a = (typeof(T)).FullName.ToLower();
		
			a = a.Substring (a.LastIndexOf (".") + 1);
		
			GameObject g = GetScene (a);
		
			if (g != null) {
			
				return g.GetComponent<T> ();
			
			} else {
			
				return null;
			}
		}

		/// <summary>
		/// The overloads fill in -1 for no request number and false for do_not_show_loading.
		/// </summary>
		public bool SceneReady (string Scene_name)
		{
			return SceneReady (Scene_name, -1);
		}

		public bool SceneReady (string Scene_name,
		                       bool do_not_show_loading)
		{
			return SceneReady (Scene_name, -1, do_not_show_loading);
		}

		public bool SceneReady (string Scene_name,
		                       int V_request_number)
		{
			return SceneReady (Scene_name, V_request_number, false);
		}

		public bool SceneReady (string Scene_name,
		                       int V_request_number,
		                       bool do_not_show_loading)
		{
			// Without a bundle loader there is nothing to wait for, so callers proceed at once.
			if (TBSL == null) {
				return true;
			}
			
			// A request number that no longer equals ActionManager.Request_number stops the wait:
			// the indicator is hidden and true is returned so the caller moves on. A value of -1
			// skips this check.
			if (V_request_number != -1 && V_request_number != ActionManager.Request_number) {
				HideLoading();
				return true;
			}
			
			// A scene counts as ready only when its root carries FENNOVO_destroy_on_deactivation.
			// Scene_name must be registered, since GetScene returns null for an unknown name.
			if (GetScene(Scene_name).GetComponent<FENNOVO_destroy_on_deactivation>() != null) {
				HideLoading();
				return true;
			}
			
			// Returning false leaves the indicator up. ActivatePanelProcess calls this again on
			// each poll, so ShowLoading repeats until the scene is ready.
			if(!do_not_show_loading){
				Log.Write("ShowLoading scene={0}, request={1}, do_not_show={2}", Scene_name, V_request_number, do_not_show_loading);
				TBSL.ShowLoading();
			}

			return false;
		}

		/// <summary>
		/// Static entry for code without a StateMachine reference; forwards to the instance held by
		/// ActionManager.
		/// </summary>
		public static void HideLoadingStatic()
		{
			ActionManager.Instance.State.HideLoading();
		}

		/// <summary>
		/// Hides the scene-loading indicator; HideLoginLoading below calls the loader's other hide
		/// method.
		/// </summary>
		public void HideLoading()
		{
			if (TBSL == null) {
				return;
			}

			TBSL.HideSceneLoading();
		}


		public void HideLoginLoading()
		{
			if (TBSL == null) {
				return;
			}
			
			TBSL.HideLoading();
		}

		/// <summary>
		/// Every child of every pool, including children without a UIRootNode. Those are still
		/// deactivated by DeactivateAllPanels but can't be found by name.
		/// </summary>
		List<GameObject> All_scenes = new List<GameObject> ();
		/// <summary>
		/// Objects DeactivateAllPanels leaves alone. Awake activates any inactive entry. Several
		/// state cases add an object just around one ActivatePanel call and remove it afterwards,
		/// so it survives only that single pass.
		/// </summary>
		public List<GameObject> L_obj_not_disable = new List<GameObject> ();
		/// <summary>
		/// Maps lowercase UIRootNode type names to pool children; filled once by
		/// LoadScenes_EditorMode.
		/// </summary>
		Dictionary<string, GameObject> scenes_dictionary = new Dictionary<string, GameObject> ();
		bool isScenesPrepared = false;

		/// <summary>
		/// Runs once per instance, guarded by isScenesPrepared. The flag is set before the loop, so
		/// an exception midway is not retried on a later call.
		/// </summary>
		public void LoadScenes_EditorMode ()
		{//Инициализация перечня сцен из пула указанного в StateMachine: переносим туда ключи секенов + сами названия в нижнем ригистре
			if (isScenesPrepared)
			{
				return;
			}
			isScenesPrepared = true;
			foreach (Transform t in Tr_scenes_pools) {
				foreach (Transform t2 in t) {
					All_scenes.Add (t2.gameObject);
				
					string S_t2 = null;
				
					UIRootNode[] All_UIRootNode = t2.gameObject.GetComponents<UIRootNode> ();
				
					// When a child has several UIRootNode components, each pass overwrites S_t2,
					// so the last component returned decides the key.
					foreach (UIRootNode t3 in All_UIRootNode) {
						string S_t3 = t3.GetType () + "";
						S_t2 = S_t3.Substring (S_t3.LastIndexOf (".") + 1);
					}
				
					// Children without a UIRootNode stay in All_scenes but get no key.
					if (S_t2 == null)
					{
						continue;
					}
				
					S_t2 = S_t2.ToLower ();
				
					// Add throws ArgumentException on a repeated key. Two children whose root
					// components share a simple type name, even from different namespaces, stop
					// the indexing at that point.
					scenes_dictionary.Add (S_t2, t2.gameObject);
				
					// Renaming keeps GameObject names equal to the keys, the same lowercase form
					// the cases put into FENNOVO_destroy_on_deactivation.L_not_delete.
					t2.gameObject.name = S_t2;
				}		
			}
		}
		#endregion


		/// <summary>
		/// Looked up on each access; null when no scene has a UIReward_v4 root component.
		/// </summary>
		public GameObject Reward
		{
			get
			{
				return GetScene("UIReward_v4");
			}
		}

		public FlashLightsScript Flash;



		/// <summary>
		/// The low-memory path below runs only when TBSL exists and SystemInfo.systemMemorySize is
		/// below customRamLimit; otherwise CustomSceneUnloading and CustomSceneLoading just run
		/// their callback at once. listScenesToUnload names the scenes handed to TBSL, and
		/// timerCustomUnloading is the countdown Update uses while unloading is in process.
		/// </summary>
		[Space(5, order = 0)]
		[Header("Функционал произвольной выгрузки сцен на слабых девайсах при необходимости", order = 1)]
		[Space(15, order = 2)]
		public const int customRamLimit = 0;
		public static List<string> listScenesToUnload = new List<string>();
		public static float timerCustomUnloading = 1f;

		/// <summary>
		/// Сигнализирует о том что выгрузка сцен выполняется
		/// </summary>
		static bool isCustomUnloadingInProcess
		{
			// The getter also acts as a timeout. When the black screen is up, a load started by
			// CustomSceneLoading has set loadt, and more than 25 seconds have passed since then,
			// the black screen is hidden. The stored flag itself is not cleared here.
			get
			{
				//страховочка на случай если мы по таймауту не смогли завершить выгрузку
				if (GameCore.UI.UILoading.inst.objBlackScreen.activeSelf && loadt > 0f && Time.realtimeSinceStartup - loadt > 25f)
				{
					GeneralPrefs.SetObjActive(GameCore.UI.UILoading.inst.objBlackScreen, false);
				}
				return isCustomUnloadingInProcessValue;
			}
			// Setting the flag shows or hides the black screen to match, so the screen covers the
			// whole unload-and-reload cycle.
			set
			{
				isCustomUnloadingInProcessValue = value;
				GeneralPrefs.SetObjActive(GameCore.UI.UILoading.inst.objBlackScreen, isCustomUnloadingInProcessValue);
			}
		}

		static bool isCustomUnloadingInProcessValue = false;
		/// <summary>
		/// Time of the last CustomSceneLoading call, in realtimeSinceStartup seconds.
		/// CustomSceneUnloading resets it to 0, which turns the 25-second guard off.
		/// </summary>
		static float loadt = 0;

		/// <summary>
		/// The caller passes its continuation in eve. It runs after the unload coroutine finishes,
		/// or at once when the low-memory path is off.
		/// </summary>
		public static void CustomSceneUnloading(EventDelegate eve)
		{
			loadt = 0;
			if (checkCustomUnloading)
			{
				inst.StartCoroutine(inst.AsyncUnloadingCustomScenes(eve));
			}
			else
			{
				eve.Execute();
			}
		}

		/// <summary>
		/// Starts the reload half of the cycle and the 25-second black-screen guard; eve runs once
		/// all listed scenes have loaded.
		/// </summary>
		public static void CustomSceneLoading(EventDelegate eve)
		{
			loadt = Time.realtimeSinceStartup;
			if (checkCustomUnloading)
			{
				inst.StartCoroutine(inst.AsyncLoadingCustomScenes(eve));
			}
			else
			{
				eve.Execute();
			}
		}

		static bool checkCustomUnloading
		{
			get
			{
				if (StateMachine.TBSL != null && SystemInfo.systemMemorySize < customRamLimit)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Sets the in-process flag first, which raises the black screen, then unloads each listed
		/// scene. Two 0.15-second waits surround Resources.UnloadUnusedAssets. The timer is set to
		/// 30 seconds before the callback runs, so if no CustomSceneLoading follows, Update reloads
		/// the scenes about 30 seconds later. The flag stays set until the loading coroutine ends.
		/// </summary>
		IEnumerator AsyncUnloadingCustomScenes(EventDelegate xe)
		{
			isCustomUnloadingInProcess = true;


			foreach (string sceneName in listScenesToUnload)
			{
				TBSL.UnLoadScene(sceneName);
				timerCustomUnloading = 3f;
			}

			yield return new WaitForSeconds(0.15f);
			Resources.UnloadUnusedAssets();
			yield return new WaitForSeconds(0.15f);
			timerCustomUnloading = 30f;
			xe.Execute();
		}

		/// <summary>
		/// Requests every listed scene, then polls every 0.15 seconds until the loader's
		/// L_loading_scenes list is empty. The callback runs before the flag is cleared, so it
		/// executes while the black screen is still up.
		/// </summary>
		IEnumerator AsyncLoadingCustomScenes(EventDelegate xe)
		{
			foreach (string sceneName in listScenesToUnload)
			{
				StateMachine.TBSL.LoadScene(sceneName);
				timerCustomUnloading = 3f;
			}

			yield return new WaitForSeconds(0.15f);
			while (TBSL.L_loading_scenes.Count > 0)
			{
				yield return new WaitForSeconds(0.15f);
			}
			timerCustomUnloading = 3f;
			xe.Execute();
			isCustomUnloadingInProcess = false;
		}


		/// <summary>
		/// Counts timerCustomUnloading down only while unloading is in process, and starts a reload
		/// with an empty callback when it reaches zero. For example, after
		/// AsyncUnloadingCustomScenes sets 30, about 30 seconds of frames pass before that reload.
		/// </summary>
		void Update()
		{
			if (isCustomUnloadingInProcess && timerCustomUnloading > 0)
			{
				timerCustomUnloading -= Time.deltaTime;
				if (timerCustomUnloading <= 0)
				{
					CustomSceneLoading(new EventDelegate());
				}
			}
		}

		/// <summary>
		/// Shown or hidden by DeactivateAllPanels to match is_activate_profile_bg.
		/// </summary>
		public GameObject ProfileBG;
		/// <summary>
		/// Desired visibility of ProfileBG. Most cases set it before their ActivatePanel call, so
		/// the DeactivateAllPanels inside that call applies it.
		/// </summary>
		[HideInInspector]
		public bool is_activate_profile_bg;

		/// <summary>
		/// Hidden in Awake when the game starts from a level other than BuildThisScene.
		/// </summary>
		public GameObject Loading_indicator;
		/// <summary>
		/// Reference height used until Awake_scr replaces it with
		/// ScreenHelper.CalculateManualHeight; read through ScreenHeight.
		/// </summary>
		int screenHeight=1136;
		/// <summary>
		/// One-shot request: the next DeactivateAllPanels calls Resources.UnloadUnusedAssets and
		/// clears it.
		/// </summary>
		[HideInInspector]
		public bool is_need_unloadassets;

		/// <summary>
		/// State that OtheProfileGoBack returns to. Best, WhoOnline, Chat, ClanMembers and Forum
		/// record themselves here on entry.
		/// </summary>
		public GameState LastStateBeforeOtherProfile = GameState.MainMenu;

		#region Первичная инициализация системы
		public UILabel L_build_version;

		/// <summary>
		/// Decides in Awake whether Awake_scr runs.
		/// </summary>
		bool is_start_imidiatly=true;

		/// <summary>
		/// Goes through the state setter, so all of its transition steps run. The default MainMenu
		/// applies if none of the recording states has been entered.
		/// </summary>
		public void OtheProfileGoBack ()
		{
			state = LastStateBeforeOtherProfile;
		}

		/// <summary>
		/// Sets up localization, screen fix, quality settings and app data before building the
		/// scene index. Awake_scr, which hides screens and queues the main menu request, runs
		/// before the inactive L_obj_not_disable entries are switched back on.
		/// </summary>
		void Awake ()
		{
			I2.Loc.FENNOVO_Localization.InitLang ();
			ScreenTool.FixLongScreen();		
			// Fixed 30 frames per second; vSync is turned off so the target rate applies, and
			// anti-aliasing is off.
			Application.targetFrameRate = 30;
			QualitySettings.vSyncCount = 0;
			QualitySettings.antiAliasing = 0;

			AppplicationData.LoadAppData();

			RAM = SystemInfo.systemMemorySize;

			// Scaled by 1.15 and truncated; for example, 2048 becomes 2355.
			RAM = (int)(RAM * 1.15f);

			UIBest.CheckRatingState();

			LoadScenes_EditorMode ();
			if (Application.loadedLevelName == "BuildThisScene") {
				is_start_imidiatly=false;//Стартуем систему только при загрузки через StateMachine.LoadScene();
			} else {//Загружаемся из главной сцены Login (ну или скриптом через ActionManager)
				if(Loading_indicator.activeSelf){
					Loading_indicator.SetActive(false);
				}
				GeneralPrefs.isLoaded=true;
			}
			if (is_start_imidiatly) {
				Awake_scr ();
			}
			// Ensures every non-null entry is active, whatever its saved state in the scene.
			foreach(GameObject L_t in L_obj_not_disable){
				if(L_t!=null&&!L_t.activeSelf){
					L_t.SetActive(true);
				}
			}

			// On a fresh instance mState already equals Loading, so this returns at the setter's
			// equality check.
			state=GameState.Loading;
		}



		/// <summary>
		/// Full startup: sets a Debug pref, measures screen height, hides every screen, then queues
		/// the first MainMenu request.
		/// </summary>
		void Awake_scr ()
		{
			PlayerPrefs.SetInt("Debug", 1);

			screenHeight = ScreenHelper.CalculateManualHeight ();

			DeactivateAllPanels ();

			state = GameState.Loading;

			InitMainScene ();
			
		}

		/// <summary>
		/// A saved phpsessid is restored into Player.phpsessid before the MainMenu request is
		/// queued.
		/// </summary>
		public void InitMainScene ()
		{
			#region 23.10.2014 18:33 phpsessid from prefs
			if (PlayerPrefs.HasKey("phpsessid")) {
				Player.phpsessid = PlayerPrefs.GetString ("phpsessid");
			}
			#endregion
			GameCore.UI.Loading.UILoadingConnectionError.isResendMainIfEmpty = true;
			ActionManager.RequestClass_add (ActionManager.RequestTypes.MainMenu);
		}
		#endregion

		/// <summary>
		/// Does nothing when no session is saved. Otherwise it clears Player.AuthMethod as well as
		/// the stored key; Player.phpsessid itself is not touched.
		/// </summary>
		public void ClearPHPSESSID ()
		{
			if (PlayerPrefs.HasKey("phpsessid")) {
				Player.AuthMethod = null;
				PlayerPrefs.DeleteKey ("phpsessid");
			}
		}


		#region 14.12.2014 20:37 - Процедура получения данных с последнего состояния
		/// <summary>
		/// State being left at the most recent transition, set before the switch runs.
		/// </summary>
		public static GameState BackState;
		/// <summary>
		/// Also records the state being left, but it is written after the switch. Inside a case it
		/// still holds the state that preceded the one being left.
		/// </summary>
		public static GameState prevState;

		/// <summary>
		/// Static read of the current state through ActionManager's instance.
		/// </summary>
		public static GameState currentState
		{
			get
			{
				return ActionManager.Instance.State.state;
			}
		}

		/// <summary>
		/// Each accepted assignment runs the shared resets, then one case of the switch, then
		/// updates prevState and mState. mState changes only after the case, so a case can still
		/// read the state being left.
		/// </summary>
		public GameState state {
			get {
				return mState;
			}
			set {

				// Re-entering the current state does nothing, not even the common-panel reset.
				if (state == value) {
					return;
				}

				//Если показывается окно наград, то находимся в состоянии боя
				//Кроме "домашних" сцен 
				//	главных - MainMenu, MainMenu, 
				//	дополнительных - QuestLog, BlackList, Mail и т.д.
				if (UIReward_v4.isRewardActive)
				{
					//Через 3 секунды после появления окон наград нам разрешают перейти в броню за пину награду.
					if (UIReward_v4.isReadyToClose)
					{
						// Once the reward window may close, the flag is cleared and the transition
						// continues to any state.
						UIReward_v4.isRewardActive = false;
					}
					//Если бы не этот блок:
					//Бой | окна наград | PVP лобби
					//Мы бы могли в бою переходить в PVP лобби - а нам тогда нельзя
					//По той причине, что невозможно будет отсчитать заветные 3 секунды, сбросить и продолжить игру - 
					//	так как PVP лобби уже будет перекрывать все.
					//Разрешить react'ов на Pvp_Fight, Pvp_Wait, PvPLobby - очень плохо. React на эти 3 состояния всесто главного меню, 
					//	очистит boevoepole, и статус 1 будет неверен - будет другой экран (независимо от того что пишет сервер)
					else if (value == GameState.Pvp_Fight || value == GameState.Pvp_Wait || value == GameState.PvPLobby)
					{
						return;
					}
				}

				// Records the state being left before anything else changes.
				if (BackState != mState) {
					BackState = mState;
				}

				// Here state is still the one being left. Leaving Login keeps the gyro setting;
				// every other transition re-enables gyro unless running in the Windows editor. The
				// Login and PlayerBlock cases set it back to ignored.
				if (state != GameState.Login && Application.platform != RuntimePlatform.WindowsEditor)
				{
					ActionManager.Instance.GetComponent<FENNOVO_Paralax>().RoutineIgnoreGyro = false;			
				}

				// Common panels are reset on every transition; the cases then choose header,
				// resources and black-panel settings.
				CommonPanels.GetComponent<UICommonPanel> ().SetNull ();
				UICommonPanel.is_update_maneken = false;

				bool b_is = false;
				// Bumping the version makes any ActivatePanelProcess still waiting from an earlier
				// transition stop instead of showing its panel.
				stateVersion++;

				// Cleared so names from the previous state don't carry over; the cases below add
				// the lowercase names to keep for the new state.
				FENNOVO_destroy_on_deactivation.L_not_delete.Clear();

				// OtherProfile gets a header with a back button. Every other state except
				// Shop_main removes it, and Shop_main keeps whatever header was there.
				if (value == GameState.OtherProfile)
				{
					CommonPanels.GetComponent<UICommonPanel>().Init_HeaderWithBackButton();
				}
				else if (value != GameState.Shop_main) // костыль для магазина!!!
				{
					CommonPanels.GetComponent<UICommonPanel>().UnInit_HeaderWithBackButton();
				}
				
				UICommonPanel.bloack_update_stats = false;
				UICommonPanel.langLabelText = null;
				ActionManager.UnActualizeRequests_WithMain();


				// ClanInfo has no case, so entering it runs only the shared steps before and after
				// the switch.
				switch (value) {

				case GameState.Loading:
					AudioManager.PlayBackgroundSoundLoader();
					break;

				// Clears the common panel's previous-state list and re-enables IABModule and
				// AppsFlyer data sending. It turns the profile background flag off before
				// DeactivateAllPanels, then brings back the menu, background and common panels.
				// Ambient light is set to full white instead of the dimmed light ActivatePanel
				// uses.
				case GameState.MainMenu:
					UILogin.isClearPlayerOnEnable = true;
					UICommonPanel.listPrevState.Clear();
					IABModule.can_send_data = true;
					AppsFlyerTrackerCallbacks.isCanSendData = true;
					ActionManager.Instance.GetComponent<FENNOVO_Paralax> ().RoutineIgnoreGyro = false;

					is_activate_profile_bg = false;

					CommonPanels.GetComponent<UICommonPanel> ().SetNull ();
					DeactivateAllPanels ();
					if (!GetScene("UIMainMenu").activeSelf) {
						GetScene("UIMainMenu").SetActive (true);
					}
					if (!GetScene("UIBackground").activeSelf)
					{
						GetScene("UIBackground").SetActive(true);
					}
					GetScene("UIBackground").GetComponent<UIBackground>().SetControlsState(true);
					if (!CommonPanels.activeSelf) {
						CommonPanels.SetActive (true);
					}
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					CommonPanels.GetComponent<UICommonPanel>().UpdatePlayerAvatar();

					RenderSettings.ambientLight = new Vector4 (1f, 1f, 1f, 1f);
					AudioManager.PlayBackgroundMusic();
					break;

				case GameState.TestManiken:
					ActivatePanel (GetScene ("ManikenPerformanceTest"), true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					CommonPanels.GetComponent<UICommonPanel> ().SetHideHeader ();
					break;

				// PvP states clear the profile background flag before ActivatePanel, so its
				// DeactivateAllPanels hides ProfileBG.
				case GameState.PvPLobby:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIFightMain_PVP"), true, true);
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
					AudioManager.PlayBackgroundBattleMusic("pvp");
					break;

				case GameState.Pvp_Wait:
					Debug.Log("PVP WAIT ACTIVATION");
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					UIFightPvpArena.AnimationManager.SetNull();
					ActivatePanel(GetScene("UIFightPvpArena"), false);
					UIFightPvpArena.Inst.isWatching = true;
					AudioManager.PlayBackgroundBattleMusic("pvp");
					break;

				case GameState.Pvp_Fight:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIFightMain_PVP"), false);
					AudioManager.PlayBackgroundBattleMusic("pvp");
					break;
					
				// Keeps the tournament and PvP screen names for the new state; the music follows
				// UIFightPvpArena.curBattleType.
				case GameState.FightPvpArena:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIHeroTournament".ToLower());
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIFightMain_PVP".ToLower());
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIFightPvpArena"), false);
					if (UIFightPvpArena.curBattleType == UIFightPvpArena.BattleType.Turnament)
					{
						AudioManager.PlayBackgroundBattleMusic("tournament");
					}
					else
					{
						AudioManager.PlayBackgroundBattleMusic("pvp");
					}
					break;

				// Hides every screen without activating one.
				case GameState.TravelReward: // :Ты странник? Ты странник!!! - страничка приключений без какого-либо выбранного похода
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundBattleMusic("travel");
					break;

				case GameState.TravelDirection: // :Ты странник? Ты странник!!! - страничка приключений с выбранным походом

					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UITravelDirection".ToLower());

					ActivatePanel(GetScene("UITravelDirection"), true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					AudioManager.PlayBackgroundBattleMusic("travel");
					break;

				// Same layout as TravelDirection, but UITravelComplete, the travel screen and the
				// common panels are forced active afterwards.
				case GameState.TravelComplete: //Похоже, что идет проверка страницы результатов похода
					
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UITravelDirection".ToLower());
					
					ActivatePanel(GetScene("UITravelDirection"), true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					if (!GetScene ("UITravelComplete").activeSelf) {
						GetScene ("UITravelComplete").SetActive (true);
					}
					if (!GetScene ("UITravelDirection").activeSelf) {
						GetScene ("UITravelDirection").SetActive (true);
					}
					if (!CommonPanels.gameObject.activeSelf) {
						CommonPanels.gameObject.SetActive (true);
					}
					AudioManager.PlayBackgroundBattleMusic("travel");
					break;

				case GameState.TravelProgress: //Похоже страничка ожидания анимации в походах (Девочка смотрит в глаза)
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UITravelDirection".ToLower());
					ActivatePanel(GetScene("UITravelDirection"), true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					AudioManager.PlayBackgroundBattleMusic("travel");
					break;

				case GameState.TravelFight:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UITravelDirection".ToLower());
					ActivatePanel(GetScene("UIFightTravel"), false, false);
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();//Когда убирал этот код, то выылезали ресурсы - НО играла та или иная музыка - на баге не нашелся
					CommonPanels.GetComponent<UICommonPanel>().SetHideHeader();
					AudioManager.PlayBackgroundBattleMusic("travel");
					break;

				case GameState.QuestLog:
					ActivatePanel (GetScene ("UIQuestLog"), true, true);
					AudioManager.PlayBackgroundMusic ();
					if (!GetScene("UIBackground").activeSelf) {
						GetScene("UIBackground").SetActive (true);
					}
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					break;

				case GameState.DailyQuestsLog:
					ActivatePanel (GetScene ("UIDailyQuestsLog"), true, true);
					AudioManager.PlayBackgroundMusic ();
					// Unlike QuestLog, the daily log hides UIBackground.
					if (GetScene("UIBackground").activeSelf) {
						GetScene("UIBackground").SetActive (false);
					}
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					break;

				// Login ignores gyro, keeps UILogin by name, shows the input form, and stops and
				// resets AppsFlyer sending.
				case GameState.Login:
					ActionManager.Instance.GetComponent<FENNOVO_Paralax> ().RoutineIgnoreGyro = true;
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UILogin".ToLower());
					ActivatePanel(GetScene("UILogin"), false);

					GetSceneComponent<UILogin>().ShowInput();

					AudioManager.PlayBackgroundSoundLoader();

					AppsFlyerTrackerCallbacks.isCanSendData = false;
					AppsFlyerTrackerCallbacks.ResetAppsFlyer();
					break;


				// Activates no pool screen; the common panels are shown with the black panel on.
				case GameState.ProfileAvatar:
					DeactivateAllPanels ();
					if (!CommonPanels.activeSelf) {
						CommonPanels.SetActive (true);
					}
					CommonPanels.GetComponent<UICommonPanel> ().SetBlackPanel (true);
					CommonPanels.GetComponent<UICommonPanel> ().UpdatePlayerAvatar ();
					AudioManager.PlayBackgroundMusic();
					break;

				// This case and the following profile, shop and mail cases only hide all pool
				// screens and play the background music; no screen is activated here.
				case GameState.ProfileOutfit:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ProfileItem:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;
					
				case GameState.ProfileChest:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;
				// Hides every screen, disables the UIBackground controls, and shows the common
				// panels with resources hidden.
				case GameState.Training:
					DeactivateAllPanels();
					
					GetSceneComponent<UIBackground>().SetControlsState(false);
					
					if (!CommonPanels.activeSelf)
					{
						CommonPanels.SetActive (true);
					}
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					CommonPanels.GetComponent<UICommonPanel> ().UpdatePlayerAvatar ();
					AudioManager.PlayBackgroundMusic();
					break;
				case GameState.ProfileSkills:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ProfileSkillInfo:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ProfileTrophiesList:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ProfileTrophyView:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.Shop:
					CommonPanels.GetComponent<UICommonPanel> ().SetNull ();
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ShopEquipmentCategories:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ShopEquipmentSets:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ShopEquipmentSetView:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ShopEquipmentItemView:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ShopEquipmentFittingRoom:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ShopRuneItemList:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;
				case GameState.ShopRuneItemView:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;
				case GameState.ShopBlacksmith:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;
				case GameState.ShopBlacksmithSingleItem:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.Mail:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.MailLetterList:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.MailNewLetter:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.MailGiftChoice:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;
				case GameState.MailFriendPanel:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;
				case GameState.MailFriendAdd:
					DeactivateAllPanels ();
					AudioManager.PlayBackgroundMusic ();
					break;

				// These cases resolve the screen by component type and use ActivatePanel's
				// single-argument form, which turns the common panels off.
				case GameState.BlackList:
					ActivatePanel(GetSceneComponent<UIBlackList>().gameObject);					
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.AmuletComparison:
					ActivatePanel(GetSceneComponent<UIAmuletComparison>().gameObject);
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.Anketa:
					ActivatePanel(GetSceneComponent<UIAnketa>().gameObject);
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.OtherProfileAnketa:
					ActivatePanel(GetSceneComponent<UIOtherProfileAnketa>().gameObject);
					AudioManager.PlayBackgroundMusic ();
					break;

				// Best and WhoOnline go through ActivateState, which shows the screen only once
				// its bundle scene is ready. The rest of the case runs immediately, before the
				// screen appears.
				case GameState.Best:
					LastStateBeforeOtherProfile = GameState.Best;

					is_activate_profile_bg = false;
					ActivateState ("UIBest", true, true);
					if (!GetScene("UIBackground").activeSelf) {
						GetScene("UIBackground").SetActive (true);
					}

					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.WhoOnline:
					LastStateBeforeOtherProfile = GameState.WhoOnline;
					is_activate_profile_bg = false;
					ActivateState ("UIWhoOnline", true, true);

					GeneralPrefs.SetObjActive(GetScene("UIBackground"), true);

					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ProfileSettings:
					ActivatePanel(GetSceneComponent<UIProfileSettings>().gameObject);
					AudioManager.PlayBackgroundMusic();
					break;

				case GameState.Online:
					ActivatePanel(GetSceneComponent<UIOnline>().gameObject);
					AudioManager.PlayBackgroundMusic();
					break;
				// Keeps UIChat by name. A negative UIChat.clanId shows it with UIBackground;
				// otherwise UIClanMain stays active alongside it and the header is hidden.
				case GameState.Chat:
					LastStateBeforeOtherProfile = GameState.Chat;
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIChat".ToLower());
					if (UIChat.clanId < 0)
					{
						ActivatePanel(GetScene("UIChat"), true,false);

						if (!GetScene("UIBackground").activeSelf) {
							GetScene("UIBackground").SetActive (true);
						}
					}
					else
					{
						ActivatePanel(GetScene("UIChat"), true,false);
						if (!GetScene("UIClanMain").activeSelf) {
							GetScene("UIClanMain").SetActive (true);
						}
						CommonPanels.GetComponent<UICommonPanel> ().SetHideHeader ();
					}
					AudioManager.PlayBackgroundMusic ();
					break;
				// Calls no DeactivateAllPanels, so the current screens stay active. UITickets and
				// UIBackground are added, and the main menu's left panel tween plays in reverse.
				case GameState.Ticket:
					Log.WriteToScreen ("Go to Tickets");

					GetScene ("UIMainMenu").GetComponent<UIMainMenu> ().TP_left_panel.PlayReverse ();
	
					GeneralPrefs.SetObjActive(GetScene("UITickets"), true);
					GeneralPrefs.SetObjActive(GetScene("UIBackground"), true);
					AudioManager.PlayBackgroundMusic ();
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					break;

				case GameState.Gold:
					if (!GetScene("UIBackground").activeSelf) {
						GetScene("UIBackground").SetActive (true);
					}
					ActivatePanel(GetSceneComponent<UIGold>().gameObject, true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.GoldBySilver:
					ActivatePanel(GetSceneComponent<UIGoldBySilver>().gameObject);
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.GoldLairGold:
					ActivatePanel(GetSceneComponent<UIGoldLairGold>().gameObject);
					AudioManager.PlayBackgroundMusic ();
					break;

				// Keeps UIClanSettings by name. The single-argument ActivatePanel turns the common
				// panels off before ShowFooter is called.
				case GameState.Clan:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanSettings".ToLower());

					ActivatePanel(GetSceneComponent<UIClanMain>().gameObject);
					CommonPanels.GetComponent<UICommonPanel> ().ShowFooter ();
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();

					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanBudget:
					ActivatePanel(GetSceneComponent<UIClanBudget>().gameObject);
					AudioManager.PlayBackgroundMusic ();
					break;

				// Clan sub-screens keep UIClanMain by name and re-enable it after ActivatePanel
				// hid it, so both stay active.
				case GameState.ClanStats:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());

					ActivatePanel(GetScene("UIClanStats"), true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideHeader ();

					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();

					if (!GetScene ("UIClanMain").activeSelf) {
						GetScene ("UIClanMain").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					break;

				// Sets the profile background flag after ActivatePanel, so ProfileBG changes only
				// at the next DeactivateAllPanels.
				case GameState.ClanSignIn:
					ActivatePanel(GetScene("UIClanSignIn"), true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					is_activate_profile_bg=true;
					if (!GetScene ("UIBackground").activeSelf) {
						GetScene ("UIBackground").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanMembers:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanSettings".ToLower());

					LastStateBeforeOtherProfile = GameState.ClanMembers;
					ActivatePanel(GetScene("UIClanMembers"));
					CommonPanels.GetComponent<UICommonPanel> ().ShowFooter ();

					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();

					if (!GetScene ("UIClanMain").activeSelf) {
						GetScene ("UIClanMain").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					is_activate_profile_bg=false;
					break;

				case GameState.ClanNewMembers:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());

					ActivatePanel(GetScene("UIClanNewMembers"));
					CommonPanels.GetComponent<UICommonPanel> ().ShowFooter ();

					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();

					if (!GetScene ("UIClanMain").activeSelf) {
						GetScene ("UIClanMain").SetActive (true);
					}
					is_activate_profile_bg = false;
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanHistory:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());

					ActivatePanel(GetScene("UIClanHistory"));
					CommonPanels.GetComponent<UICommonPanel> ().ShowFooter ();

					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();

					if (!GetScene ("UIClanMain").activeSelf) {
						GetScene ("UIClanMain").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanSettings:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());

					ActivatePanel(GetScene("UIClanSettings"), true, true);
					Debug.Log("Открыть окно настроек ");

					CommonPanels.GetComponent<UICommonPanel> ().SetHideHeader ();

					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();

					if (!GetScene ("UIClanMain").activeSelf) {
						GetScene ("UIClanMain").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanInvation:
					ActivatePanel(GetScene("UIClanInvation"), true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					GetScene("UIBackground").SetActive(true);
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanTreasury:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanSettings".ToLower());

					ActivatePanel(GetScene("UIClanTreasury"), true, true);
					CommonPanels.GetComponent<UICommonPanel>().SetHideHeader();
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();

					if (!GetScene ("UIClanMain").activeSelf) {
						GetScene ("UIClanMain").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanBuilPanel:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());

					ActivatePanel(GetScene("UIClanBuildingPanel"), true, true);
					CommonPanels.GetComponent<UICommonPanel>().SetHideHeader();
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();

					if (!GetScene ("UIClanMain").activeSelf) {
						GetScene ("UIClanMain").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanBonuses:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());

					ActivatePanel(GetScene("UIClanBonusPanel"), true, true);
					CommonPanels.GetComponent<UICommonPanel>().SetHideHeader();
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();

					if (!GetScene ("UIClanMain").activeSelf) {
						GetScene ("UIClanMain").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanQuests:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());

					ActivatePanel(GetScene("UIClanQuestLog_v02"), false, false);

					if (!GetScene ("UIClanMain").activeSelf) {
						GetScene ("UIClanMain").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					break;

				case GameState.ClanDragonEnter:
					Debug.Log("open ClanDragonEnter"); 
					ActivatePanel(GetScene("UIClanDragonEnter"), true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();

					AudioManager.PlayBackgroundBattleMusic("travel");
					break;

				case GameState.ClanDragon:
					ActivatePanel(GetScene("UIClanDragonV2"), true, true);
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();

					AudioManager.PlayBackgroundBattleMusic("travel");
					break;

				// Reads whether UIClanMain is active before ActivatePanel hides it. If it was,
				// UIClanMain is re-enabled; otherwise UIBackground is shown.
				case GameState.Forum:
					LastStateBeforeOtherProfile = GameState.Forum;
					is_activate_profile_bg = false;
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIForum".ToLower());
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIBackground".ToLower());
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIClanMain".ToLower());

					bool is_clan = GetScene("UIClanMain").activeSelf;
					ActivatePanel(GetScene("UIForum"), true,false);
					if (is_clan) {
						if (!GetScene ("UIClanMain").activeSelf) {
							GetScene ("UIClanMain").SetActive (true);
						}
					} else if (!GetScene ("UIBackground").activeSelf) {
						GetScene ("UIBackground").SetActive (true);
					}
					AudioManager.PlayBackgroundMusic ();
					break;
				// OtherProfile shares the ProfileMain layout; its back-button header was set
				// before the switch.
				case GameState.OtherProfile:
				case GameState.ProfileMain:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIHeroTournament".ToLower());
					if (!is_activate_profile_bg) {
						is_activate_profile_bg = true;
					}                                                  

					ActivatePanel(GetScene("UIProfileMain"), true);
					EventDelegate.Callback xj = () =>
					{
						ActionManager.RequestClass_add (ActionManager.RequestTypes.MainMenu);
					};
					UIProfileMain.inst.CheckResoursesStateLocal();

					AudioManager.PlayBackgroundMusic();
					break;
				case GameState.Mail_main:
					ActivatePanel(GetScene("UIMail_main"), true,false);

					// mState is still the state being left here. Arriving from a profile keeps the
					// profile background on; any other origin shows UIBackground instead.
					if (mState == GameState.ProfileMain || mState == GameState.OtherProfile) {

						if (!is_activate_profile_bg) {
							is_activate_profile_bg = true;
						}
					}
					else {
						GeneralPrefs.SetObjActive(GetScene("UIBackground"), true);
					}
				
					AudioManager.PlayBackgroundMusic ();
					break;
				// Shop_main kept its header at the start of the setter and switches the common
				// panel to its shop mode.
				case GameState.Shop_main:
					ActivatePanel(GetScene("UIShopMain"), true, true);
					AudioManager.PlayBackgroundMusic ();
					CommonPanels.GetComponent<UICommonPanel> ().SetSpecialShop ();
					Log.WriteToScreen (">>> SHOP ACTIVATED SUCCESS!");
					break;
				// UIArena2 is spared from this one ActivatePanel pass, and avatar updates are
				// paused around it; no music change follows.
				case GameState.Shop_main_anulet_arena:
					UICommonPanel.is_update_avatar = false;
					L_obj_not_disable.Add(UIArena2.inst.gameObject);
					ActivatePanel(GetScene("UIShopMain"), true, true);
					L_obj_not_disable.Remove(UIArena2.inst.gameObject);
					CommonPanels.GetComponent<UICommonPanel>().SetSpecialArenaAmulet();
					UICommonPanel.is_update_avatar = true;
					break;
				// Common panels are hidden and the music is left as it is.
				case GameState.Fight:
					ActionManager.Instance.GetComponent<FENNOVO_Paralax> ().RoutineIgnoreGyro = false;
					ActivatePanel(GetScene("UIFight"), false, false);
					break;

				case GameState.FightArena:
					// Passes the lowercase key directly; GetScene lowercases anyway.
					ActivatePanel(GetScene("uiarena2"), false, false);

					AudioManager.PlayBackgroundBattleMusic("arena");
					break;
				case GameState.FightArenaWaiting:

					ActivatePanel(GetScene("uiarena2"), true, true);

					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					AudioManager.PlayBackgroundBattleMusic("arena");
					break;
				// Keeps the arena screen name for the new state, resets the common panel again and
				// hides resources.
				case GameState.HeroTournamentMain:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIFightPvpArena".ToLower());
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIHeroTournament"), true, true);
					CommonPanels.GetComponent<UICommonPanel>().SetNull();
					CommonPanels.GetComponent<UICommonPanel> ().SetHideResources ();
					AudioManager.PlayBackgroundBattleMusic("tournament");
					break;
				case GameState.HeroTournamentWait:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIHeroTournament"), false);
					AudioManager.PlayBackgroundBattleMusic("tournament");
					break;
				case GameState.HeroTournamentRoundWait:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIHeroTournament"), false);
					AudioManager.PlayBackgroundBattleMusic("tournament");
					break;
				case GameState.HeroTournamentFight:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIHeroTournament"), false);
					AudioManager.PlayBackgroundBattleMusic("tournament");
					break;
				case GameState.HeroTournamentWatcher:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIHeroTournament"), false);
					AudioManager.PlayBackgroundBattleMusic("tournament");
					break;
				case GameState.SalePromotion:
					if (is_activate_profile_bg) {
						is_activate_profile_bg = false;
					}
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIBackground".ToLower());
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIMainMenu".ToLower());

					ActivatePanel(GetScene("UI_SalePromotion"), true, true);
					AudioManager.PlayBackgroundMusic();

					if (!GetScene("UIBackground").activeSelf)
					{
						GetScene("UIBackground").SetActive(true);
					}
					if (!GetScene("UIMainMenu").activeSelf)
					{
						GetScene("UIMainMenu").SetActive(true);
					}
					break;
				case GameState.ClanAdvert:
					ActivatePanel(GetScene("UIClanAdvert"), true, true);
					if (!GetScene("UIBackground").activeSelf)
					{
						GetScene("UIBackground").SetActive(true);
					}
					if (!GetScene("UIMainMenu").activeSelf)
					{
						GetScene("UIMainMenu").SetActive(true);
					}
					break;
				// Reuses the login screen but sets UILogin.isClearPlayerOnEnable to false, where
				// MainMenu sets it to true. Unlike Login, it does not keep UILogin by name or
				// reset AppsFlyer.
				case GameState.PlayerBlock:
					UILogin.isClearPlayerOnEnable = false;
					ActionManager.Instance.GetComponent<FENNOVO_Paralax>().RoutineIgnoreGyro = true;
					ActivatePanel(GetScene("UILogin"), false);

					GetSceneComponent<UILogin>().ShowInput();

					AudioManager.PlayBackgroundSoundLoader();
					break;

				case GameState.Maze:
					FENNOVO_destroy_on_deactivation.L_not_delete.Add("UIMaze_Map".ToLower());
					if (is_activate_profile_bg) {
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIMaze_Enter"), true, true);
					AudioManager.PlayBackgroundSound(AudioManager.BackGroundSoundList.MainBattle);
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
					break;
				case GameState.MazeMap:
					if (is_activate_profile_bg) {
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UIMaze_Map"), true, true);
					AudioManager.PlayBackgroundSound(AudioManager.BackGroundSoundList.MainBattle);
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
					break;
				case GameState.Survival:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UI_PVP_Survival"), true, true);
					AudioManager.PlayBackgroundSound(AudioManager.BackGroundSoundList.MainBattle);
					CommonPanels.GetComponent<UICommonPanel>().SetNull();
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
					// prevState still holds the state before the one being left, so the history
					// panel opens only when that earlier state was ProfileMain.
					if (prevState == GameState.ProfileMain)
					{
						GeneralPrefs.SetObjActive(UI_PVP_Survival.Inst.panelHistory.gameObject);
					}
					break;
				// The survival screen is set to battle mode, spared from this DeactivateAllPanels
				// pass and forced active after the arena fight view opens. BattleForLandsFight and
				// ArmyWarBattle follow the same pattern.
				case GameState.SurvivalBattle:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					UI_PVP_Survival.Inst.SetBattle();
					L_obj_not_disable.Add(UI_PVP_Survival.Inst.gameObject);
					ActivatePanel(GetScene("UIFightPvpArena"), false);
					L_obj_not_disable.Remove(UI_PVP_Survival.Inst.gameObject);
					GeneralPrefs.SetObjActive(UI_PVP_Survival.Inst.gameObject);
					AudioManager.PlayBackgroundBattleMusic("survival");
					break;
				case GameState.ArmyWar:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UI_PVP_ArmyWar"), true, true);
					AudioManager.PlayBackgroundSound(AudioManager.BackGroundSoundList.MainBattle);
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
					break;
				case GameState.BattleForLands:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					ActivatePanel(GetScene("UI_BattleForLands"), true, true);
					AudioManager.PlayBackgroundSound(AudioManager.BackGroundSoundList.MainBattle);
					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
					BattleForLandsRequest.InitRememberedReward();
					break;
				case GameState.BattleForLandsFight:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					UI_BattleForLands.Inst.SetBattle();
					L_obj_not_disable.Add(UI_BattleForLands.Inst.gameObject);
					ActivatePanel(GetScene("UIFightPvpArena"), false);
					L_obj_not_disable.Remove(UI_BattleForLands.Inst.gameObject);
					GeneralPrefs.SetObjActive(UI_BattleForLands.Inst.gameObject);
					AudioManager.PlayBackgroundBattleMusic("battleforlands");
					break;
				case GameState.ArmyWarBattle:
					if (is_activate_profile_bg)
					{
						is_activate_profile_bg = false;
					}
					UI_PVP_ArmyWar.Inst.SetBattle();
					L_obj_not_disable.Add(UI_PVP_ArmyWar.Inst.gameObject);
					ActivatePanel(GetScene("UIFightPvpArena"), false);
					L_obj_not_disable.Remove(UI_PVP_ArmyWar.Inst.gameObject);
					GeneralPrefs.SetObjActive(UI_PVP_ArmyWar.Inst.gameObject);
					AudioManager.PlayBackgroundBattleMusic("armywar");
					break;
				// Resolved by the UISocialMenu_v2 component type, with the common panels shown and
				// no black panel.
				case GameState.AuthorizationVk:
					ActivatePanel(GetSceneComponent<UISocialMenu_v2>().gameObject, true);

					CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
					AudioManager.PlayBackgroundMusic();          
					break;
				}
				// Reads the getter before mState changes, so prevState becomes the state being
				// left.
				prevState = state;
				mState = value;

				// Runs after mState holds the new state, on every accepted transition.
				ActionManager.Instance.Tutorial.CloseOnSwitchScene();
				Flash.PlayReverse("PlayReverse 5");
			}
		}

		

		/// <summary>
		/// Default form: the common panels are turned off.
		/// </summary>
		private void ActivatePanel (GameObject Obj_panel)
		{
			ActivatePanel (Obj_panel, false, true);
		}

		/// <summary>
		/// The common panels are shown and count as active, so no black panel appears.
		/// </summary>
		private void ActivatePanel (GameObject Obj_panel,
		                           bool Show_main_panel
		                           )
		{
			ActivatePanel (Obj_panel, Show_main_panel, true);
		}

		/// <summary>
		/// Hides every other pool screen first, then shows Obj_panel. With Show_main_panel, the
		/// common panels are shown, the black panel appears when Is_CommonPanel_active is false,
		/// the avatar refreshes and ambient light dims to 0.3 gray. Without it, the common panels
		/// are hidden.
		/// </summary>
		private void ActivatePanel (GameObject Obj_panel,
		                           bool Show_main_panel,
		                           bool Is_CommonPanel_active)
		{
			DeactivateAllPanels (Obj_panel);
			if (!Obj_panel.activeSelf) {
				Obj_panel.SetActive (true);
			}
			if (Show_main_panel) {
				if (!CommonPanels.activeSelf) {
					CommonPanels.SetActive (true);
				}
				CommonPanels.GetComponent<UICommonPanel> ().SetBlackPanel (!Is_CommonPanel_active);
				CommonPanels.GetComponent<UICommonPanel> ().UpdatePlayerAvatar ();
				RenderSettings.ambientLight = new Vector4 (.3f, .3f, .3f, 1f);
			} else {
				if (CommonPanels.activeSelf) {
					CommonPanels.SetActive (false);
				}
			}
		}

		/// <summary>
		/// Hides every pool screen except the standing exclusions.
		/// </summary>
		private void DeactivateAllPanels ()
		{
			DeactivateAllPanels(null);
		}

		/// <summary>
		/// Skips not_delete, L_obj_not_disable entries and ManekenHostPanels. Active screens with a
		/// TweenShowManager are closed through closeEffectWindow rather than SetActive(false);
		/// others are deactivated at once. ProfileBG is then synced to is_activate_profile_bg.
		/// </summary>
		private void DeactivateAllPanels (GameObject not_delete)
		{
			if (is_need_unloadassets)
			{
				is_need_unloadassets = false;
				Resources.UnloadUnusedAssets();
			}
			foreach (GameObject L in All_scenes) {
				if (L != not_delete&&!L_obj_not_disable.Contains(L)&&L!=ManekenHostPanels) {

					if (L.activeSelf) {

						if (L.GetComponent<GameCore.UI.Animations.TweenShowManager>() != null)
						{
							L.GetComponent<GameCore.UI.Animations.TweenShowManager>().closeEffectWindow();
						}
						else
						{
							L.SetActive(false);
						}
					}
				}
			}

			if (ProfileBG.activeSelf != is_activate_profile_bg) {
				ProfileBG.SetActive (is_activate_profile_bg);
			}
		}
		#endregion
		/// <summary>
		/// Height from ScreenHelper once Awake_scr has run, 1136 before that.
		/// </summary>
		public int ScreenHeight{
			get{ 
				return screenHeight;
			}
		}


		/// <summary>
		/// Bundle-aware counterpart of ActivatePanel: it takes a scene name and shows the panel
		/// only after its scene has loaded.
		/// </summary>
		public void ActivateState (string panel_name,
		                          bool Show_main_panel,
		                          bool Is_CommonPanel_active)
		{
			StartCoroutine (ActivatePanelProcess (panel_name, Show_main_panel, Is_CommonPanel_active));
		}

		/// <summary>
		/// Captures the panel and the current stateVersion, hides the other screens, and asks the
		/// loader for the scene. It then polls SceneReady every V_waitfor_scene seconds. If another
		/// transition bumps stateVersion meanwhile, it hides the indicator and quits without
		/// showing anything. Example: entering Best and then MainMenu before UIBest loads leaves
		/// only the main menu.
		/// </summary>
		IEnumerator ActivatePanelProcess (string panel_name,
		                           bool Show_main_panel,
		                           bool Is_CommonPanel_active)
		{

			// Obj_panel is looked up before loading starts, so the root must already sit in a
			// scene pool; the wait only decides when it is shown.
			GameObject Obj_panel = GetScene (panel_name);
			int V_state_version = stateVersion;
		
			DeactivateAllPanels (Obj_panel);
		
			LoadScene (panel_name);
		
			while (!ActionManager.Instance.State.SceneReady (panel_name)) {
				yield return new WaitForSeconds (V_waitfor_scene);
				if (V_state_version != stateVersion) {
					HideLoading ();
					yield break;
				}
			}
		
			GeneralPrefs.SetObjActive (Obj_panel, true);
		
			if (Show_main_panel) {
				if (!CommonPanels.activeSelf) {
					CommonPanels.SetActive (true);
				}
				CommonPanels.GetComponent<UICommonPanel> ().SetBlackPanel (!Is_CommonPanel_active);
				CommonPanels.GetComponent<UICommonPanel> ().UpdatePlayerAvatar ();
				RenderSettings.ambientLight = new Vector4 (.3f, .3f, .3f, 1f);
			} else {
				if (CommonPanels.activeSelf) {
					CommonPanels.SetActive (false);
				}
			}
		
		}

		/// <summary>
		/// Loading is the first member and so the default value of a GameState field. Members are
		/// numbered by position, so inserting one shifts the values of all members that follow.
		/// </summary>
		public enum GameState
		{
			Loading,
			MainMenu,
			PvPLobby,
			TravelReward,
			TravelDirection,
			TravelComplete,
			TravelProgress,
			TravelFight,
			ProfileAvatar,
			ProfileOutfit,
			ProfileItem,
			ProfileChest,
			ProfileSkills,
			ProfileSkillInfo,
			ProfileTrophiesList,
			ProfileTrophyView,
			QuestLog,
			DailyQuestsLog,
			Login,
			Training,
			Shop,
			ShopEquipmentCategories,
			ShopEquipmentSets,
			ShopEquipmentSetView,
			ShopEquipmentItemView,
			ShopEquipmentFittingRoom,
			ShopRuneItemList,
			ShopRuneItemView,
			ShopBlacksmith,
			ShopBlacksmithSingleItem,
			Mail,
			MailLetterList,
			MailNewLetter,
			MailGiftChoice,
			MailFriendPanel,
			MailFriendAdd,
			BlackList,
			AmuletComparison,
			Anketa,
			OtherProfileAnketa,
			Best,
			OtherProfile,
			ProfileSettings,
			Online,
			Chat,
			Ticket,
			Gold,
			GoldBySilver,
			GoldLairGold,
			Clan,
			ClanInfo,
			ClanBudget,
			ClanStats,
			ClanSignIn,
			ClanQuests,
			ClanMembers,
			ClanNewMembers,
			ClanHistory,
			ClanSettings,
			ClanInvation,
			ClanTreasury,
			ClanBuilPanel,
			ClanBonuses,
			ClanDragon,
			ClanDragonEnter,
			Forum,
			ProfileMain,
			Mail_main,
			Shop_main,
			Shop_main_anulet_arena,
			Fight,
			Pvp_Fight,
			Pvp_Wait,
			FightArena,
			FightArenaWaiting,
			FightPvpArena,
			TestManiken,
			WhoOnline,
			HeroTournamentMain,
			HeroTournamentWait,
			HeroTournamentFight,
			HeroTournamentRoundWait,
			HeroTournamentWatcher,
			SalePromotion,
			ClanAdvert,
			PlayerBlock,
			Maze,
			MazeMap,
			AuthorizationVk,
			Survival,
			SurvivalBattle,
			ArmyWar,
			ArmyWarBattle,
			BattleForLands,
			BattleForLandsFight
		}
	}
}
