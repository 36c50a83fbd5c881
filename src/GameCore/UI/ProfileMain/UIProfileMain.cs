/*
 * Builds the profile screen for either the player's own profile or another player's, from a
 * PanelData snapshot passed to Set. Set first resets the screen through SetNull, then fills the
 * name, clan line, trophies, about window, chest counter, VIP state and avatar, handing most panel
 * work to sibling components reached through static properties. Awake_Script wires buttons once,
 * guarded so SetNull can trigger it early. The is_not_closewindows flag, shared by SetOldData, Set
 * and SetNull, decides whether open sub-windows survive a refresh. CheckShown and its helpers
 * report open overlays and can close them one layer at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameCore.Tools;
using I2.Loc;
using GameCore.Tools.Memory;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.Tooltip;
using GameCore.UI.ShopMain;
using GameCore.UI.CommonPanel;
using GameCore.UI.Maniken;
using FENNOVO;

namespace GameCore.UI.ProfileMain
{
	/// <summary>
	/// Root node of the profile screen; one instance per scene is expected, reached through the
	/// static inst property.
	/// </summary>
	public class UIProfileMain : MonoBehaviour, Common.UIRootNode
	{
		/// <summary>
		/// Snapshot of one profile; me marks the player's own profile and switches Set between
		/// own-profile and other-profile layout.
		/// </summary>
		public class PanelData
		{
			public bool me = true;
			/// <summary>
			/// Compared by Set against the previous snapshot to decide whether open windows may
			/// stay open.
			/// </summary>
			public int profile_id = 0;
			public string Str_avatar = "";
			public string Str_name = "";
			public string Str_kingStatus = ""; //Статус премиума (самый важный статус из имеющихся)
			public FENNOVO_Localization.Langs lang;
			public bool Is_vip;
			public bool canJoinAll;
			public List<TrophyData> trophies = new List<TrophyData>();
			public int trophies_count = 0;
			public int trophies_count_max = 0;
			public string last_get = "Онлайн";
			public int exp;
			public int exp_to_level;
			public int level;
			public int strength;
			public int health;
			public int defense;
			public string about = "";
			public string city = "";
			public string country = "";
			public string clan_name;
			public int clan_id;
			public int clan_rank_id;
			public int clan_gerb_id;
			public int days_in_clan;
			public int clan_loyalty;
			public int clanLoyalityUpgradePrice;
			public string clanLoyalityUpgradeVal = string.Empty;
			public string last_visit = "";
			public int training_times;
			public int skillup_times;
			public int gift_times;
			public int amulet_times;
			public int unread_post;
			public int chest_items;
			public string Str_premium;
			public bool isOnline = false;
			public bool isClanTestPeriod = false;
			/// <summary>
			/// Passed together with blockTime to Ban.SetBlockBan on every Set.
			/// </summary>
			public int banTime = -1;
			public int blockTime;
			public bool can_change_clan_rank = false;
			public bool control_club_invite = false;
			public bool control_clan_uninvite = false;
			public bool isWarningNotActive = false;
			public bool isWarningLowLoaylity = false;
			public bool isWarningTestPeriod = false;
			public bool isModerEdit;
			public bool isModerView;
		}
		/// <summary>
		/// Id and level pair for one trophy; a list of these goes to Trophies.Init.
		/// </summary>
		public class TrophyData
		{
			public int id;
			public int level;
		}

		//=====================================================================
		//== ССЫЛКИ НА ВАЖНЫЕ ОБЪЕКТЫ == 
		//  Скрипты Цвето-Спрайт-Префаб коллекции (списков)
		private static UIProfileMain instValue = null;
		/// <summary>
		/// Looked up from the current scene state on first access and cached in instValue; nothing
		/// in this class clears the cache.
		/// </summary>
		public static UIProfileMain inst
		{
			get
			{
				if (instValue == null)
				{
					instValue = ActionManager.Instance.State.GetSceneComponent<UIProfileMain>();
				}
				
				return instValue;
			}
			
		}

		/// <summary>
		/// These properties only forward to each sibling component's own inst, so every access goes
		/// through that component's lookup.
		/// </summary>
		public static UIProfileMain_ColorSpritePrefabCollection ColorSpritePrefabCollection
		{
			get { return UIProfileMain_ColorSpritePrefabCollection.inst; }
		}

		public static UIProfileMain_WearItems OutfitWearItems
		{
			get { return UIProfileMain_WearItems.inst; }
		}

		public static UIProfileMain_ItemInfoWindow ItemInfoWindow
		{
			get { return UIProfileMain_ItemInfoWindow.inst; }
		}

		public static UIProfileMain_CharInfoAbout CharInfoAbout
		{
			get { return UIProfileMain_CharInfoAbout.inst; }
		}

		public static UIProfileMain_trophies Trophies
		{
			get { return UIProfileMain_trophies.inst; }
		}

		public static UIProfileMain_Chest Chest
		{
			get { return UIProfileMain_Chest.inst; }
		}

		public static UIProfileMain_Ban Ban
		{
			get { return UIProfileMain_Ban.inst; }
		}
		
		/// <summary>
		/// Fetches the UIChangeRankDialog component from changeRankDialog on every access instead
		/// of caching it.
		/// </summary>
		public static UIChangeRankDialog ChangeRang
		{
			get
			{
				return inst.changeRankDialog.GetComponent<UIChangeRankDialog>();
			}
			
		}

		/// <summary>
		/// Drops cached profile and chest data; SetOldData dereferences panel_data, so Set must run
		/// again before SetOldData is used.
		/// </summary>
		public static void SetNullStatic()
		{
			inst.panel_data = null;
			Chest.panel_data_chest = null;
		}

		/// <summary>
		/// The same slot id is used by PreloadAvatar to wear the other player's avatar and to
		/// unload it again.
		/// </summary>
		private const int OtherProfile_maniken_id = 13;
		public static int otherProfileId = 0;

		/// <summary>
		/// When true, SetNull and Set keep the item and character info windows and the outfit as
		/// they are; SetOldData sets it, Set clears it when the profile changes.
		/// </summary>
		[HideInInspector]
		public bool is_not_closewindows = false;

		[Header(" == ССЫЛКИ НА ВАЖНЫЕ ОБЪЕКТЫ == ", order = 1)]
		public UILabel textLangShort;
		public Transform Tr_maniken;
		public UIManikenMasterNGUI OtherProfile_maniken;
		public GameObject Obj_block_touch_panel;
		[SerializeField] private FENNOVO_CopyLink linkCopyElement;
		[SerializeField] private FENNOVO_BtnsPositioner leftButtonsPositioner;


		//=====================================================================
		//== ОСНОВНАЯ ИНФО О ПЕРСОНАЖЕ == 
		[Header(" == ОСНОВНАЯ ИНФО О ПЕРСОНАЖЕ == ", order = 1)]
		public UILabel L_name;
		public UILabel L_clan;
		public UILabel L_rank;
		public UILabel L_kingStatus;
		public UILabel L_str;
		public UILabel L_health;
		public UILabel L_armor;
		public UI2DSprite clan_status_icon;
		public GameObject Obj_other_profile_stats;
		public GameObject Obj_vip_icon;

		[Header(" == ПРОЧИЕ ПЕРЕМЕННЫЕ == ", order = 1)]
		public GameObject Obj_UnreadTag;
		public GameObject Obj_dialog_panel;
		public GameObject changeRankDialog;
		public FENNOVO_ExtraButton inviteToClanButton;

		//================================================================================
		//Всякие переменные
		private PanelData panel_data = null;
		/// <summary>
		/// Filled by Set_outfits; SetNull replaces it with an empty eight-slot outfit when windows
		/// are not kept.
		/// </summary>
		[NonSerialized]
		public UIProfileMain_WearItems.PanelData_outfit panel_data_outfit = null;
		private bool Is_awaked = false;

		/// <summary>
		/// Default local positions captured in Awake_Script: index 0 is the rune upgrade button,
		/// index 1 the grind upgrade button.
		/// </summary>
		[NonSerialized]
		public Vector3[] M_V3_buttons_items = new Vector3[2];
		/// <summary>
		/// Default local positions of the gift, ability, training and amulet buttons, in that index
		/// order.
		/// </summary>
		[NonSerialized]
		public Vector3[] M_V3_buttons_profile = new Vector3[4];

		[NonSerialized]
		public bool isItemIconsHide = false;

		[NonSerialized]
		public UIProfileMain_Chest.PanelData_chest chest_new = null;

		[NonSerialized]
		public bool IsShownInv = false;
		/// <summary>
		/// Recomputed every Update from the chest slide tween and handed to the resource bar by
		/// Set.
		/// </summary>
		[NonSerialized]
		public float additionalFooterAlpha = 1f;

		#region Awake/Update/enable
		void Awake()
		{
			Awake_Script();
		}
		/// <summary>
		/// Guarded by Is_awaked because SetNull also calls it, which can happen before Unity runs
		/// Awake on an inactive object.
		/// </summary>
		private void Awake_Script()
		{
			if (Is_awaked)
			{
				return;
			}

			Is_awaked = true;

			//====================================//

			M_V3_buttons_items[0] = ItemInfoWindow.btnUpgradeRune.transform.localPosition;
			M_V3_buttons_items[1] = ItemInfoWindow.btnUpgradeGrind.transform.localPosition;

			M_V3_buttons_profile[0] = CharInfoAbout.Button_info_gift.transform.localPosition;
			M_V3_buttons_profile[1] = CharInfoAbout.Button_info_ability.transform.localPosition;
			M_V3_buttons_profile[2] = CharInfoAbout.Button_info_training.transform.localPosition;
			M_V3_buttons_profile[3] = CharInfoAbout.Button_info_amulet.transform.localPosition;

			// The close button's onClick list is cleared first so that only the toggle below runs
			// when it is pressed.
			UIButton Button_fuckin_chest_close = Chest.Chest_panel.transform.Find("BG").Find("ButtonClose").GetComponent<UIButton>();
			Button_fuckin_chest_close.onClick.Clear();
			EventDelegate.Add(Button_fuckin_chest_close.onClick, delegate()
			{
				ShowHideChest();
			});

			// Иницилизация отдельных кнопок
			ItemInfoWindow.InitButtons();
			Chest.InitButtons();
			CharInfoAbout.SetButtonsEvents();
			// Subscribed only once thanks to the Is_awaked guard, so a swipe down never triggers
			// HideChest twice.
			Chest.chest_swipe_event.OnSwipeDown += HideChest;
		}

		/// <summary>
		/// Reset in OnEnable, so item icons are shown again on the first Update after every enable.
		/// </summary>
		private bool is_first_frame = true;
		void Update()
		{
			if (is_first_frame)
			{
				is_first_frame = false;
				OutfitWearItems.HideItemIconsTestParam(false);
			}

			// The footer fades twice as fast as the chest slides: tweenFactor 0 gives 1, 0.25
			// gives 0.5, 0.5 or more gives 0 after the clamp.
			if (Chest.Chest_panel.GetComponent<TweenPosition>() != null)
			{
				additionalFooterAlpha = 1f - Chest.Chest_panel.GetComponent<TweenPosition>().tweenFactor * 2f;
				if (additionalFooterAlpha < 0) additionalFooterAlpha = 0;
			}
			else
			{
				additionalFooterAlpha = 1f;
			}
			// Ban.UpdateBlockBan runs every frame while the screen is enabled.
			Ban.UpdateBlockBan();
		}

		void OnEnable()
		{
			is_first_frame = true;
			changeRankDialog.SetActive(false);
		}

		void OnDisable()
		{
			IsShownInv = false;
		}

		#endregion

		#region Цепочка функций для удобства
		//====================================================//
		//====================================================//
		//====================================================//
		public static bool CheckShown(bool isClose)
		{
			if(StateMachine.inst.state == StateMachine.GameState.ProfileMain || StateMachine.inst.state == StateMachine.GameState.OtherProfile)
			{
				if(CheckTrophiesShown(isClose))
				{
					return true;
				}

				if(CheckPlayerInfoShown(isClose))
				{
					return true;
				}

				if(CheckChestShown(isClose))
				{
					return true;
				}
				if(CheckItemInfoShown(isClose))
				{
					return true;
				}
			}
			return false;
		}

		public static bool CheckItemInfoShown(bool isClose)
		{
			// A panel counts as shown only at full alpha; one still fading in or out counts as
			// closed.
			if(inst.gameObject.activeSelf && ItemInfoWindow.Obj_panel_item_info.GetComponent<UIPanel>().alpha >= 1f)
			{
				if(isClose)
				{
					inst.HideItemInfo();
				}
				return true;
			}
			return false;
		}

		public static bool CheckPlayerInfoShown(bool isClose)
		{
			if(inst.gameObject.activeSelf && CharInfoAbout.Obj_panel_char_info.GetComponent<UIPanel>().alpha >= 1f)
			{
				if(isClose)
				{
					inst.HideCharInfo();
				}
				return true;
			}
			return false;
		}

		public static bool CheckChestShown(bool isClose)
		{
			// The chest counts as open only when its slide tween has fully run forward; without a
			// TweenPosition it has never been slid in.
			if (inst.gameObject.activeSelf && Chest.Chest_panel.GetComponent<TweenPosition>() != null && Chest.Chest_panel.GetComponent<TweenPosition>().tweenFactor >= 1f)
			{
				if (isClose)
				{
					inst.HideChest();
				}
				return true;
			}
			return false;
		}

		public static bool CheckTrophiesShown(bool isClose)
		{
			if (inst.gameObject.activeSelf && Trophies.Panel_BigTrophie.activeSelf)
			{
				if (isClose)
				{
					Trophies.Panel_BigTrophie.SetActive(false);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only ever hides the resource bar, when there is no data or the data belongs to another
		/// player; it never shows it.
		/// </summary>
		public void CheckResoursesStateLocal()
		{
			//Если данные в фоне не инсты и текущий не юзер, то скрываем ресурсы
			if (this.panel_data == null || !this.panel_data.me)
			{
				ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
			}
		}

		public void UpdateLeftButtonPositioner()
		{
			leftButtonsPositioner.UpdatePositions();
		}

		/// <summary>
		/// The language badge appears only when the profile's language differs from the current
		/// interface language, and then shows that language's server code.
		/// </summary>
		private void UpdateLangWidget(FENNOVO_Localization.Langs l)
		{
			bool show = l != FENNOVO_Localization.currentLang;
			textLangShort.transform.parent.SetObjActive(show);
			if(!show)
			{
				return;
			}

			textLangShort.text = FENNOVO_Localization.LangsToServerValue(l);
		}

		public void ShowClanLoyalityInfo()
		{
			CharInfoAbout.ShowClanLoyalityInfo();
		}

		//=====================================================================
		//== МЕТОДЫ
		//
		//==================================
		//== 	SetXXX функции устанавливающие значения объекта == 
		//
		public static PanelData static_panel_data
		{
			get { return inst.panel_data; }
		}
		/// <summary>
		/// Always resets the rank dialog, chest animations, trophy data and chest alpha; the window
		/// and outfit reset runs only when is_not_closewindows is false. Set calls this before
		/// storing the new data, so the avatar refresh at the end looks at the previous profile.
		/// </summary>
		void SetNull()
		{
			Awake_Script();
			changeRankDialog.SetObjActive(false);
			//Сбрасываем инфо о трофеях/анимациях
			foreach(var each in Chest.Anim_list)
			{
				Destroy(each);
			}
			Trophies.L_data_trophies.Clear();
			Chest.Chest_panel.GetComponent<UIPanel>().alpha = 0;

			if (!is_not_closewindows)
			{
				// Hiding info windows (Grey background)
				ItemInfoWindow.Obj_panel_item_info.GetComponent<UIPanel>().alpha = 0;
				CharInfoAbout.Obj_panel_char_info.GetComponent<UIPanel>().alpha = 0;
				HideItemInfo();
				// close all open another windows
				foreach (Transform each in Obj_dialog_panel.transform)
				{
					if (each.gameObject.activeSelf)
					{
						each.gameObject.SetActive(false);
					}
				}

				//Сбрасываем трофеи
				Trophies.HideBigPanel();
				//Сбрасываем мини-шмотку
				panel_data_outfit = new UIProfileMain_WearItems.PanelData_outfit();
				// Заполняем пустой класс всей экипировкой
				for (int i = 0; i <= 7; i++)
				{
					panel_data_outfit.item[i] = new UIProfileMain_WearItems.PanelData_item();
				}
				UIProfileMain_WearItems.inst.InitOutfits(panel_data_outfit);
			}
			if (panel_data != null && panel_data.me)
			{
				CharInfoAbout.UpdateAvatar(Data.Player.str_avatar);
			}
		}

		/// <summary>
		/// Re-renders the cached profile without closing windows, then asks the server for fresh
		/// data for the same profile; panel_data must not be null.
		/// </summary>
		public void SetOldData()
		{
			is_not_closewindows = true;
			Set(panel_data);
			Set_outfits(panel_data_outfit);
			// Подгружаем недостающую информацию с сервера - временное решение
			if (panel_data.me)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain);
			}
			else
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, panel_data.profile_id);
			}
		}

		/// <summary>
		/// Fills the whole screen from data. SetNull runs first with the is_not_closewindows value
		/// left by the previous call, and the check below only affects the character info hiding
		/// later in this call.
		/// </summary>
		public void Set(PanelData data)
		{
			SetNull();
			// For example, a previous profile_id of 7 and a new one of 9 clear the flag;
			// re-setting profile 7 keeps it.
			if (panel_data == null || data.profile_id != panel_data.profile_id)
			{
				is_not_closewindows = false;
			}
			panel_data = data;
			// Если окно модерки открыто, то закрываем его
			UIModeration.Inst.OnClose();
			// Получаем состояние скрытия кнопок
			Ban.SwitchModerationButtons(data.isModerEdit, data.isModerView);
			// Блок бана
			Ban.SetBlockBan(data.blockTime, data.banTime);

			UpdateLangWidget(data.lang);
			Chest.InitReforggeButton(data.canJoinAll);

			// The avatar is requested before the labels are filled; PreloadAvatar also swaps which
			// maniken object is visible.
			PreloadAvatar(data.Str_avatar, data.me);

			L_name.text = data.Str_name;
			L_kingStatus.text = data.Str_kingStatus;
			SetClan(data);

			UIShopMain.inst.IsMyShop = data.me;

			// Трофеи
			Trophies.Init(data.trophies, data.trophies_count_max);
			// Подробная инфа
			CharInfoAbout.SetAboutWindow(data);

			SetItemsInShestNumber(data.chest_items);

			CharInfoAbout.SetButtonsVisble(data);

			//Смещения
			if (data.me || string.IsNullOrEmpty(data.Str_kingStatus))
			{
				L_name.transform.localPosition = Vector3.zero;
			}
			else
			{
				L_name.transform.localPosition = Vector3.up * 40;
			}

			// Both the invite button and its parent follow control_club_invite.
			inviteToClanButton.gameObject.SetActive(data.control_club_invite);
			inviteToClanButton.transform.parent.gameObject.SetActive(data.control_club_invite);

			// The tag is shown only for a positive count; the number label is written for any
			// non-zero count.
			Obj_UnreadTag.SetObjActive(data.unread_post > 0);
			if (data.unread_post != 0)
			{
				Obj_UnreadTag.transform.Find("Label").GetComponent<UILabel>().text = data.unread_post.ToString();
			}


			// Own profile: the resource bar shows with the current footer alpha unless a ban
			// cooldown is running, and the other-player stats block is hidden. Other profile:
			// resources are hidden and strength, health and defense are shown.
			if (data.me)
			{
				if (Data.Player.cooldownBan > 0)
				{
					ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
				}
				else
				{
					ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetShowResources(additionalFooterAlpha);
				}
				Obj_other_profile_stats.SetObjActive(false);
			}
			else
			{
				ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResources();
				Obj_other_profile_stats.SetObjActive();
				L_str.text = data.strength.ToString();
				L_health.text = data.health.ToString();
				L_armor.text = data.defense.ToString();
			}
			// The premium text starts with a color hash from the collection; own profiles append
			// ": " and Str_premium after the localized word, others get the word only.
			string premium_color = ColorSpritePrefabCollection.colorCharInfoValue.GetColorHash(true);
			//Это С Вип аккаунт
			bool isPremium = !string.IsNullOrEmpty(data.Str_premium);
			Obj_vip_icon.SetObjActive(isPremium);
			if(isPremium)
			{
				// The name's y from the offset step is kept and x becomes 25 with premium or 0
				// without; for example, y 40 with premium gives (25, 40).
				L_name.transform.localPosition = Vector3.right * 25 + Vector3.up * L_name.transform.localPosition.y;
				if(data.me)
				{
					premium_color = premium_color + ScriptLocalization.player_stats_premium + ": "  + data.Str_premium;
				}
				else
				{
					premium_color += ScriptLocalization.player_stats_premium;
				}
				CharInfoAbout.UpdatePremium(premium_color);
			}
			else
			{
				L_name.transform.localPosition = Vector3.up * L_name.transform.localPosition.y;;
				CharInfoAbout.UpdatePremium();
			}



			// Если окно открыто информации о предмете 
			if(ItemInfoWindow.Obj_panel_item_info.GetComponent<UIPanel>().alpha >= 1f)
			{
				// Информация о предмете осталась если было открыто окно мифрила.
				if (ItemInfoWindow.last_shown_type_id == 9 && PlayerPrefs.GetInt("MifrilCount") > 0)
				{
					Chest.SetChest(Chest.panel_data_chest);
					GeneralPrefs.SetTweensToNull(false, Chest.Chest_panel.GetComponent<TweenPosition>());
					Chest.Chest_panel.GetComponent<UIPanel>().alpha = 1f;
				}
				else
				{
					HideItemInfo();
				}
			}

			// The character info scale tween is rewound unless its parent panel is fully visible,
			// and the scale is then forced to one in both cases.
			if (CharInfoAbout.Obj_panel_char_info_TS.transform.parent.GetComponent<UIPanel>().alpha != 1f)
			{
				CharInfoAbout.Obj_panel_char_info_TS.ResetToBeginning();
				CharInfoAbout.Obj_panel_char_info_TS.tweenFactor = 0;
			}
			CharInfoAbout.Obj_panel_char_info_TS.transform.localScale = Vector3.one;
			// Each child sprite's anchors are reset and recomputed so the info window follows its
			// new content size.
			foreach (Transform each in CharInfoAbout.Obj_anchor_char_info.transform)
			{
				if (each.GetComponent<UI2DSprite>() != null)
				{
					each.GetComponent<UI2DSprite>().ResetAndUpdateAnchors();
					each.GetComponent<UI2DSprite>().Update();
					each.GetComponent<UI2DSprite>().UpdateAnchors();
					each.GetComponent<UI2DSprite>().ResetAnchors();
				}
			}

			if (!is_not_closewindows)
			{
				CharInfoAbout.Obj_panel_char_info.SetObjActive(false);
			}
			CharInfoAbout.charInfoSortingTool.SortItems();
			// The sorting tool's y becomes half its widget height minus 40; for example, a height
			// of 300 puts it at y 110.
			CharInfoAbout.charInfoSortingTool.transform.localPosition += Vector3.up * (-CharInfoAbout.charInfoSortingTool.transform.localPosition.y + CharInfoAbout.charInfoSortingTool.GetComponent<UIWidget>().height / 2 - 40);

			CharInfoAbout.Obj_anchor_char_info.transform.Find("BG").GetComponent<UI2DSprite>().UpdateAnchors();
			CharInfoAbout.Obj_anchor_char_info.transform.Find("BG").GetComponent<UI2DSprite>().ResetAnchors();

			// Builds link text such as "[url=player=42]Hero[/url]" for profile id 42 named Hero.
			linkCopyElement.value = "[url=player=" + data.profile_id + "]" + data.Str_name + "[/url]";

			// Runs last so the positioner sees the final active state of every left button.
			UpdateLeftButtonPositioner();

		}

		/// <summary>
		/// Hides the clan and rank labels when clan_name is null or empty. Otherwise the rank text
		/// comes from clan_rank_id minus one and is placed right after the clan label by its width.
		/// </summary>
		private void SetClan(PanelData data)
		{
			bool isClan = !string.IsNullOrEmpty(data.clan_name);
			L_clan.gameObject.SetObjActive(isClan);
			L_rank.gameObject.SetObjActive(isClan);

			if (isClan)
			{
				L_clan.text = string.Format(ScriptLocalization.clan_name, data.clan_name) + ", ";
				L_clan.UpdateNGUIText();
				L_rank.text = (data.clan_rank_id - 1).GetRangName();
				L_rank.transform.localPosition = Vector3.right * L_clan.width;
				L_rank.leftAnchor.absolute = -25;
				L_rank.ResetAndUpdateAnchors();
				L_rank.UpdateNGUIText();

				float allWidth = L_clan.width + L_rank.width;
				clan_status_icon.gameObject.SetObjActive(false); // скрываем иконку, по умолчанию.
				// For an editable rank, the icon goes to (78, -15), the rank moves 30 further
				// right and the total width grows by 30.
				if (data.can_change_clan_rank) //показываем только в том случае, если можно менять
				{
					L_rank.color = L_clan.color;
					clan_status_icon.transform.localPosition = Vector3.right * 78 + Vector3.down * 15;
					clan_status_icon.gameObject.SetActive(true);
					L_rank.transform.localPosition += Vector3.right * 30;
					allWidth += 30;
				}

				// Centers the pair by setting the clan label's x to minus half the total width;
				// widths 120 and 80 with an editable rank give 230, so x becomes -115.
				L_clan.transform.localPosition += Vector3.right * (-L_clan.transform.localPosition.x - 0.5f * allWidth);
			}
			else
			{
				clan_status_icon.gameObject.SetActive(false);
				// Without a clan the icon is hidden and parked at (72, -15).
				clan_status_icon.transform.localPosition = Vector3.right * 72 + Vector3.down * 15;
			}
		}

		/// <summary>
		/// This method and the ones down to OnChangeFromCountry forward to CharInfoAbout without
		/// extra logic.
		/// </summary>
		public void SetPanelDataFrom()
		{
			CharInfoAbout.SetPanelDataFrom();
		}

		public void SetPanelDataFromCountry()
		{
			CharInfoAbout.SetPanelDataFromCountry();
		}

		public void SetLoyalityData(int loyal, int price, string nextVal)
		{
			CharInfoAbout.SetLoyalityData(loyal, price, nextVal);
		}

		public void WriteMessageAbout()
		{
			CharInfoAbout.WriteMessageAbout();
		}
		
		public void OnChangeAbout()
		{
			CharInfoAbout.OnChangeAbout();
		}
		
		public void WriteMessageFrom()
		{
			CharInfoAbout.WriteMessageFrom();
		}
		
		public void OnChangeFrom()
		{
			CharInfoAbout.OnChangeFrom();
		}
		
		public void OnChangeFromCountry()
		{
			CharInfoAbout.OnChangeFromCountry();
		}

		public void hideInvationDialog()
		{
			Debug.LogError("Неипользуемый метод?");
		}

		/// <summary>
		/// Needs panel_data. At the member limit only a tooltip is shown; otherwise a confirmation
		/// tooltip appears and an invite request is queued with the profile id as a string.
		/// </summary>
		public void OnIviteToClan()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			if (Data.Player.is_clan_members_limit)
			{
				UITooltip.Show(ScriptLocalization.tooltip_clan_noMemberPlace);
			}
			else
			{
				UITooltip.Show(ScriptLocalization.tooltip_clan_signInSended, gameObject.transform, 0, 50);
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewMembersWithoutClanInvite, panel_data.profile_id.ToString());
			}
		}

		public void HideRankDialog()
		{
			changeRankDialog.SetObjActive(false);
		}

		/// <summary>
		/// Passes true to ShowChangeRankDialog, unlike ShowChangeRankDialog below, which uses its
		/// default argument.
		/// </summary>
		public void OnRankChangeFromInfo ()
		{
			ChangeRang.ShowChangeRankDialog(true);
		}

		public void ShowChangeRankDialog()
		{
			ChangeRang.ShowChangeRankDialog();
		}

		/// <summary>
		/// Does nothing, not even the click sound, unless the current profile allows changing the
		/// clan rank.
		/// </summary>
		public void OnClanRange()
		{
			if (panel_data.can_change_clan_rank)
			{
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				ChangeRang.ShowChangeRankDialog(true);
			}
		}

		/// <summary>
		/// Both branches store num, zero included, as the chest highlight count; the common panel
		/// then rechecks notification 1.
		/// </summary>
		public void SetItemsInShestNumber(int num)
		{
			if (num == 0)
			{
				Data.Player.highlight_chest_num = 0;
			}
			else
			{
				Data.Player.highlight_chest_num = num;
			}
			ActionManager.Instance.State.GetSceneComponent<UICommonPanel>().CheckNotif(1);
		}

		/// <summary>
		/// Stores and renders the outfit; the avatar refresh uses whatever panel_data is current,
		/// so order relative to Set matters.
		/// </summary>
		public void Set_outfits(UIProfileMain_WearItems.PanelData_outfit data)
		{
			panel_data_outfit = data;
			UIProfileMain_WearItems.inst.InitOutfits(panel_data_outfit);
			if (panel_data != null && panel_data.me)
			{
				CharInfoAbout.UpdateAvatar(Data.Player.str_avatar);
			}
		}

		/// <summary>
		/// Passes the negation of isItemIconsHide to HideItemIconsTestParam.
		/// </summary>
		public void HideItemIconsTest()
		{
			OutfitWearItems.HideItemIconsTestParam(!isItemIconsHide);
		}


		//==================================
		// Показ/сокрытие табов трофеев, честа, инфы о чаре == 
		//
		public void OnPressTrophie()
		{
			Trophies.OnPressTrophie();
		}
		
		public void ShowTrophies()
		{
			Trophies.ShowTrophies();
		}

		public void ShowChest()
		{
			Chest.ShowChest();
		}
		
		public void HideChest()
		{
			Chest.HideChest();
		}
		
		public void ShowHideChest()
		{
			Chest.ShowHideChest();
		}

		public void HideCharInfo()
		{
			CharInfoAbout.HideCharInfo();
		}

		private void ShowCharInfo()
		{
			CharInfoAbout.ShowCharInfo();
		}

		public void HideItemInfo()
		{
			ItemInfoWindow.ActivateObjBorder();
			ItemInfoWindow.last_shown_item_id = -1;
			TweenAnimation(ItemInfoWindow.Obj_panel_item_info, false, ItemInfoWindow.Obj_panel_item_info.GetComponent<UIPanel>().alpha, ItemInfoWindow.Obj_panel_item_info_TS);
		}
		
		public void ShowHideCharInfo()
		{
			if (CharInfoAbout.Obj_panel_char_info.GetComponent<UIPanel>().alpha == 1f)
			{
				AudioManager.PlaySound(AudioManager.SoundList.Close);
				HideCharInfo();
			}
			else
			{
				HideChest();
				ShowCharInfo();
			}
		}
		public int SetItemImg(UI2DSprite Spr, UIProfileMain_WearItems.PanelData_item item)
		{
			return SetItemImg(Spr, item.type_id, item.slot_id, item.item_id);
		}
		/// <summary>
		/// For type ids 5, 6 and 9 a pool icon is loaded with -1 and 1, 2 or 3 and the method
		/// returns at once. Other types get a colored icon from item and slot, with the empty
		/// sprite as a fallback. Both paths return 0.
		/// </summary>
		public int SetItemImg(UI2DSprite Spr, int type_id, int slot_id, int item_id)
		{
			int next_level = 0;

			if (type_id == 5 || type_id == 6 || type_id == 9)
			{
				if (type_id == 5)
					Spr.sprite2D = ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Load_armor_icon(-1, 1);
				else if (type_id == 6)
					Spr.sprite2D = ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Load_armor_icon(-1, 2);
				else
					Spr.sprite2D = ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Load_armor_icon(-1, 3);
				return next_level;
			}
			ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Get_armor_icon_color(Spr, item_id, slot_id, true);
			if (Spr.sprite2D == null)
				Spr.sprite2D = ColorSpritePrefabCollection.sprItemEmpty;
			return next_level;
		}

		#endregion

		#region
		//===================================================================
		//== Устанавливает функции отвечающие за анимацию ==
		// 
		// Прокручивает функцию "TweenAlpha" на предмете
		public void TweenAnimation(GameObject obj, bool is_forward)
		{
			TweenAnimation(obj, is_forward, -1);
		}

		public void TweenAnimation(GameObject obj, bool is_forward, float V_start)
		{
			TweenAnimation(obj, is_forward, V_start, null);
		}

		/// <summary>
		/// Always activates obj, adds a TweenAlpha if missing and restarts a 0.25 second fade. With
		/// a real V_start the fade begins there; HideItemInfo passes the current alpha, so 0.6
		/// fades from 0.6 to 0.
		/// </summary>
		public void TweenAnimation(GameObject obj, bool is_forward, float V_start, TweenScale TS)
		{
			if (!obj.activeSelf)
				obj.SetActive(true);
			NGUITools.AddMissingComponent<TweenAlpha>(obj);

			if (V_start == -1)
			{
				if (is_forward)
					obj.GetComponent<TweenAlpha>().from = 0;
				else
					obj.GetComponent<TweenAlpha>().from = 1;
				obj.GetComponent<TweenAlpha>().to = 1 - obj.GetComponent<TweenAlpha>().from;
			}
			else
			{
				obj.GetComponent<TweenAlpha>().from = V_start;
				if (is_forward)
					obj.GetComponent<TweenAlpha>().to = 1;
				else
					obj.GetComponent<TweenAlpha>().to = 0;
			}
			obj.GetComponent<TweenAlpha>().duration = 0.25f;
			obj.GetComponent<TweenAlpha>().enabled = true;

			// Начинаем анимировать
			obj.GetComponent<TweenAlpha>().ResetToBeginning();
			obj.GetComponent<TweenAlpha>().PlayForward();
			// The optional scale tween plays only if it is not already at the target end: factor 1
			// when showing, 0 when hiding.
			if (TS != null)
			{
				if (is_forward)
				{
					if (TS.tweenFactor != 1)
						GeneralPrefs.PlayTweenAnimation_show(Animations.AnimationCurvesCollection.NormalScreen, GeneralPrefs.AnimationSpeed.fast, TS);
				}
				else
				{
					if (TS.tweenFactor != 0)
						GeneralPrefs.PlayTweenAnimation_hide(Animations.AnimationCurvesCollection.NormalScreen, GeneralPrefs.AnimationSpeed.fast, TS);
				}
			}
		}

		/// <summary>
		/// The TweenPosition is created once, from 440 units below the current position up to it,
		/// so the position at the first call becomes the shown spot. Alpha is set to 1 immediately
		/// in both directions.
		/// </summary>
		public void TweenAnimation_move(GameObject obj, bool is_forward)
		{
			if (obj.GetComponent<TweenPosition>() == null)
			{
				NGUITools.AddMissingComponent<TweenPosition>(obj);
				obj.GetComponent<TweenPosition>().from = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y - 440, obj.transform.localPosition.z);
				obj.GetComponent<TweenPosition>().to = obj.transform.localPosition;
			}
			obj.GetComponent<TweenPosition>().duration = 0.25f;
			obj.GetComponent<TweenPosition>().enabled = true;
			// Начинаем анимировать
			GeneralPrefs.PlayTweenAnimationFromStart(obj.GetComponent<TweenPosition>(), is_forward);
			obj.GetComponent<UIPanel>().alpha = 1;
		}
		#endregion

		//==================================================================
		// Прочие функции =======
		#region OnClick()
		public void OpenChat()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Chat);
		}
		
		public void OpenBest()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Best);
		}
		
		/// <summary>
		/// Players below level 10 get a tooltip. A profile with clan_id 0 or less does nothing.
		/// Your own clan opens the clan screen; any other clan opens its page with ProfileMain as
		/// the back state.
		/// </summary>
		public void OnClan()
		{
			if (Data.Player.level < 10)
			{
				UITooltip.Show(string.Format(ScriptLocalization.Get("clan_not_available_until_10"), 10));
			}
			else if (panel_data.clan_id > 0)
			{
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				if (Data.Player.clan_id == panel_data.clan_id)
				{
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
				}
				else
				{
					ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanShow, panel_data.clan_id);
					StateMachine.BackState = StateMachine.GameState.ProfileMain;
				}
			}
		}
		#endregion

		#region Preload avatar
		
		/// <summary>
		/// Handle for the current avatar load; is_avatar_loaded stays false until PreloadAvatar
		/// sets it and its coroutine has finished.
		/// </summary>
		TestUnloadTextures.ManikenClass mc_other = null;
		public bool is_avatar_loaded
		{
			get
			{
				if (mc_other == null)
				{
					return false;
				}
				return !mc_other.is_Corutine_playing;
			}
		}

		private bool is_need_unload_other_avatar = false;
		/// <summary>
		/// Own profile: the big and mini avatar are set under Tr_maniken, the other player's
		/// maniken slot is unloaded and its object hidden. Other profile: that object is shown, the
		/// own big avatar is turned off and the avatar is worn into the other player's slot.
		/// </summary>
		public void PreloadAvatar(string avatar, bool is_me)
		{
			if (is_me)
			{
				mc_other = ActionManager.Instance.State.TUT_Mnaiken.SetPlayerAvatar_BigWithMini(Tr_maniken, 35, avatar);

				ActionManager.Instance.State.TUT_Mnaiken.UnLoadManiken(OtherProfile_maniken_id);
				is_need_unload_other_avatar = false;

				if (OtherProfile_maniken.gameObject.activeSelf)
				{
					OtherProfile_maniken.gameObject.SetActive(false);
				}
			}
			else
			{
				if (!OtherProfile_maniken.gameObject.activeSelf)
				{
					OtherProfile_maniken.gameObject.SetActive(true);
				}

				ActionManager.Instance.State.TUT_Mnaiken.SetPlayerAvatar_BigActive(false);
				mc_other = ActionManager.Instance.State.TUT_Mnaiken.WearAvatar(OtherProfile_maniken, null, avatar ,OtherProfile_maniken_id);
				is_need_unload_other_avatar = true;
			}
		}
		#endregion

	}


}
