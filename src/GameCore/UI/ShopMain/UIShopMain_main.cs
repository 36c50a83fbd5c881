/*
 * Builds the content of the shop's scroll view for each shop page: the category grid, the clothing
 * quality and set lists, the upgrade (grind) list, rune and mifril item choice, the rune purchase
 * page, skills, premium and gold. Every Init_* method first calls Awake, which builds the shared
 * click handlers only once. Most then clear the scroll view's "Table" child with SetNull and fill
 * it with clones of prefab rows placed in a two-column grid. Grind, skills, premium and gold
 * compare the new data with the current PanelType and the last data, so a repeated call can update
 * rows in place and play upgrade animations instead of rebuilding. Update uses a per-frame
 * countdown to settle the scroll position after a rebuild, and it drives a small state machine for
 * the rune purchase animation. Clicks do not change game state here; each one queues an
 * ActionManager request, mostly only when no other request is pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.CommonPanel;
using GameCore.UI.Animations;

namespace GameCore.UI.ShopMain
{
	/// <summary>
	/// Expects several things in the scene: a UIShopMain_sets component on the same object (for
	/// quality and rune sprites), a UIShopMain on the parent transform (for the currency sprites in
	/// SetButtonBuy), and a Scroll with a "Table" child and a FENNOVO_panel_drag_scroller.
	/// </summary>
	public class UIShopMain_main : MonoBehaviour
	{
		/// <summary>
		/// Page currently shown. Init_grind, Init_ability, Init_premium and Init_gold read it
		/// before overwriting it, to decide between refreshing rows in place and rebuilding the
		/// whole table.
		/// </summary>
		private PanelType PType;
		/// <summary>
		/// Full-screen input blocker used during the rune purchase animation. Init_rune_runes shows
		/// it and schedules HideCollider after 2 seconds, and Update states 5 and 10 hide it
		/// earlier if the animation ends first.
		/// </summary>
		public GameObject ColliderBlockObject;
		/// <summary>
		/// Rune purchase animation state. 0 is idle. Init_rune_runes sets 1, Update moves it to 2,
		/// and the scale tween's final callback sets 5. State 5 rebuilds the rune rows and starts
		/// the shake, then sets 6 while the shake runs. The shake sets 10 when it has died out, and
		/// state 10 rebuilds the page and returns to 0.
		/// </summary>
		private int RuneAnimation_state;

		public UIShopMain MainScr;
		public UIScrollView Scroll;
		/// <summary>
		/// Template for the category buttons. Its local position is also the origin of the grid on
		/// nearly every page: even-index rows sit at Item.x, odd-index rows at −Item.x.
		/// </summary>
		public GameObject Item;
		public GameObject Item_items;
		public GameObject Item_sets;
		public GameObject Item_grind;
		public GameObject Item_grind_rune;
		public GameObject Item_label;
		public GameObject Item_item_tab;
		public GameObject Item_runes;
		public GameObject Item_ability;
		public GameObject Item_ability_other;
		public GameObject Item_ability_descr;
		public GameObject Item_rune_big_descr;
		public GameObject Item_premium;
		public GameObject Item_premium_descr;
		/// <summary>
		/// Rows of the grind or skills page, kept by row index so that a refresh on the same page
		/// can reuse them. Both pages write into the same array, and each overwrites its slots
		/// whenever it is entered from another page.
		/// </summary>
		GameObject[] Obj_memory = new GameObject[25];

		public GameObject screen_ability_info;
		public GameObject screen_rune_info;
		public UILabel premium_left_label;
		public UILabel help_label;

		/// <summary>
		/// Item detail popup opened by tapping the icon of a grind row.
		/// </summary>
		public UIShopMain_ShowItem ShowItemPanel;

		/// <summary>
		/// Buy button last pressed in single-item grind mode. When the next refresh shows a grind
		/// increase, its scroll view is locked for 2 seconds and then released by ActivateScroll.
		/// </summary>
		FENNOVO_ExtraButton Btn_Scroll;

		//Основные вещи
		public List <UI2DSprite> List_img_spr = new List<UI2DSprite>();
		public List <Sprite> List_img = new List<Sprite>();
		/// <summary>
		/// Eight category click handlers, built once in Awake. The index equals the category id
		/// used by GetCategorynameById and List_img_spr (0 clothing sets, 1 amulet, 2 grind, 3
		/// skills, 4 premium, 5 runes, 6 training, 7 gold).
		/// </summary>
		List <EventDelegate> List_events = new List<EventDelegate>();
		/// <summary>
		/// Vertical gap added between grid rows. With the default of 15 and a row height of 200,
		/// each grid row is 215 units below the previous one.
		/// </summary>
		public float V_padding = 15f;

		//Готовые комплекты
		public List<UI2DSprite> List_items_img_spr = new List<UI2DSprite>();
		public List<string> List_items_names = new List<string>();
		/// <summary>
		/// Label colour for each clothing quality row, indexed by the set id, like
		/// List_items_img_spr.
		/// </summary>
		public List<Color> List_items_colors = new List<Color>();
		/// <summary>
		/// Five handlers that queue Shop_Set with values 1 to 5. A set with id n uses entry n − 1,
		/// so only ids 1 to 5 can be enabled sets.
		/// </summary>
		List<EventDelegate> List_events_items = new List<EventDelegate>();
			
		/// <summary>
		/// Set on the first Awake pass so the click handler lists are filled only once, even though
		/// every Init_* method calls Awake again.
		/// </summary>
		bool is_awaked;
		/// <summary>
		/// Number of upcoming frames in which Update forces the scroll position. The Init methods
		/// set it to 2 (3 for gold) after rebuilding content.
		/// </summary>
		int V_reset_times;
		float V_y_pos;

		//Runes
		public UI2DSprite[] Spr_runes_obj = new UI2DSprite[5];
		/// <summary>
		/// Per-rune offset added to the rune icon in rune rows, and subtracted from its glow child
		/// so the glow stays in place. Indexed by rune id − 1.
		/// </summary>
		public Vector2[] PosDelta_runes = new Vector2[5];
		/// <summary>
		/// Width and height applied to the rune icon in rune rows, indexed by rune id − 1.
		/// </summary>
		public int[] Scale_runes = new int[5];

		//Abilities
		bool is_grind;
		/// <summary>
		/// Skill icons indexed by the skill's position in the ability array, used both for the rows
		/// and for the info popup.
		/// </summary>
		public UI2DSprite[] Spr_abilities_obj = new UI2DSprite[5];

		public string[] Str_abilities = new string[5];
		public string[] Str_abilities_about = new string[5];

		//premium
		public UI2DSprite[] Spr_premium_obj = new UI2DSprite[4];
		public string[] Str_premium = new string[4];

		/// <summary>
		/// When false, the Update countdown still disables the spring but does not reset the scroll
		/// position. Each Awake sets it back to true. The premium and gold refresh paths and the
		/// empty rune list set it to false to keep the user's scroll position.
		/// </summary>
		bool is_reset_pos = true;
		float V_y_flast;
		/// <summary>
		/// Promo flags for whole categories, set by Init from the main store data. They stay until
		/// the next Init call, and the clothing and rune pages read them.
		/// </summary>
		public static bool isClothPromoSale = false;
		public static bool isRunePromoSale = false;
		public static bool isGrindPromoSale = false;
		/// <summary>
		/// Grind data from the previous Init_grind call. A row whose item id matches and whose
		/// grind level rose gets the upgrade animation. OnDisable clears it, so reopening the page
		/// plays no animation.
		/// </summary>
		UIShopMain.SetGrindData grind_data_last;

		/// <summary>
		/// Category caption by the same id used for List_events and the icon list. Ids outside 0 to
		/// 7 give an empty string.
		/// </summary>
		public string GetCategorynameById(int id)
		{
			switch (id)
			{
				case 0: return I2.Loc.ScriptLocalization.Get("shop.category.items");
				case 1: return I2.Loc.ScriptLocalization.Get("shop.category.amulet");
				case 2: return I2.Loc.ScriptLocalization.Get("shop.category.grind");
				case 3: return I2.Loc.ScriptLocalization.Get("shop.category.skills");
				// The premium caption gets a space after each hyphen, giving the label a break
				// point.
				case 4: string tmp = I2.Loc.ScriptLocalization.Get("shop.category.premium"); return tmp.Replace("-", "- ");
				case 5: return I2.Loc.ScriptLocalization.Get("shop.category.runes");
				case 6: return I2.Loc.ScriptLocalization.Get("shop.category.training");
				case 7: return I2.Loc.ScriptLocalization.Get("shop.category.gold");
				default: return string.Empty;
			}
		}

		/// <summary>
		/// Callers pass the rune id minus one, so the key suffix is zero-based.
		/// </summary>
		public string GetRuneQulityById(int id)
		{
			return I2.Loc.ScriptLocalization.Get("runes.short." + id);
		}

		/// <summary>
		/// Looks up the skill description by the skill's index in the ability array, as used by
		/// AbilityInfoShow.
		/// </summary>
		public string GetSkillDescriptionById(int id)
		{
			return I2.Loc.ScriptLocalization.Get("shop.skills.desc." + id);
		}

		/// <summary>
		/// Runs both from Unity and explicitly from every Init method. The first two steps repeat
		/// on each call, while the handler lists after the guard are built only once.
		/// </summary>
		void Awake()
		{
			is_reset_pos = true;

			
			// Init_rune_runes disables the scroll view when there are no runes to list, so each
			// new page switches it back on.
			if (!Scroll.enabled)
				Scroll.enabled = true;

			// Without this guard every Init call would append another eight category handlers and
			// five set handlers, and List_events[n] would no longer match category n.
			if (is_awaked) return;
			is_awaked = true;


			// Every category handler plays a click and queues its request only while ActionManager
			// has no pending requests, so taps during a running request are ignored.
			List_events.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Sets);
				}
			}));

			List_events.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Amulet);
				}
			}));

			List_events.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Grind);
				}
			}));

			List_events.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Abilities);
				}
			}));	

			List_events.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Premium);
				}
			}));

			List_events.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Rune);
				}
			}));

			List_events.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Training);
				}
			}));

			List_events.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Gold);
				}
			}));


			//и их описания
			List_events_items.Add(new EventDelegate(delegate ()
			{
				// Set handlers follow the same pending-request rule and pass the set number 1 to 5
				// with the Shop_Set request.
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set, 1);
				}
			}));

			List_events_items.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set, 2);
				}
			}));

			List_events_items.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set, 3);
				}
			}));

			List_events_items.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set, 4);
				}
			}));

			List_events_items.Add(new EventDelegate(delegate ()
			{
				if (ActionManager.List_requests.Count == 0)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set, 5);
				}
			}));
		}
			
		/// <summary>
		/// Runs two jobs each frame: the scroll-position countdown started by the Init methods, and
		/// the rune purchase animation states.
		/// </summary>
		void Update()
		{
			// The test uses the value before the decrement, so a countdown of 2 acts on exactly
			// two frames. After that the counter keeps going negative and the else branch runs.
			if (V_reset_times-- > 0)
			{
				// Stops any spring motion left from before the rebuild, so it cannot drag the new
				// content away from the reset position.
				if (Scroll.GetComponent<SpringPanel>() != null)
					Scroll.GetComponent<SpringPanel>().enabled = false;

				if (is_reset_pos)
				{
					Scroll.ResetPosition();
					if (PType == PanelType.Main)
					{
						// Only content taller than the visible panel is scrolled back to the saved
						// main-page offset. Shorter content stays at its reset position.
						if (Scroll.bounds.size.y > Scroll.GetComponent<UIPanel>().height)
							Scroll.MoveRelative(MainScr.lastMainScrollPosition + Vector3.up * 15f);
						else
						{
							Scroll.ResetPosition();
							Scroll.UpdatePosition();
						}
					}
				}
			}
			else if (PType == PanelType.Main)
			{
				// Once settled on the main page, the position is saved every frame, so returning
				// to the category grid restores where the user was.
				MainScr.lastMainScrollPosition = Scroll.transform.localPosition + Vector3.up * 25f;
			} 

			// Only states 1, 5 and 10 do work here. States 2 and 6 wait for tween callbacks to
			// move the machine on.
			if (RuneAnimation_state != 0)
			{
				switch (RuneAnimation_state)
				{
					// State 1 is set by Init_rune_runes after it starts the tweens. Moving to 2
					// leaves the machine waiting for the scale tween to set 5.
					case 1:
					RuneAnimation_state = 2;
					break;

					case 5:
					{
						// Rebuilds only the rune rows. It keeps the item tab, which now holds the
						// reparented rune sprite, and the description.
						Rearange_runes(rune_data_new);
						if (ColliderBlockObject.activeSelf)
						{
							ColliderBlockObject.SetActive(false);
						}

						// Damped shake of the item sprite. Each finished leg multiplies the offset
						// by −0.5 (30, −15, 7.5, −3.75, 1.875, −0.94, 0.47, −0.23, 0.12). The
						// eighth leg brings it under 0.2 and sets state 10.
						float div_pos = 30f;
						bool is_reverse = false;
						TweenPosition TP = T_rune_item.Find("Spr").gameObject.AddMissingComponent<TweenPosition>();
						TP.from = TP.transform.localPosition;
						TP.to = TP.from + Vector3.right * div_pos;
						TP.duration = 0.1f;
						TP.onFinished.Clear();
						EventDelegate.Add(TP.onFinished, delegate {
							// Even legs play back to the start. Odd legs restart forward towards
							// the new, smaller offset in the opposite direction.
							div_pos *= -0.5f;

							if (is_reverse)
							{
								TP.to = TP.from + Vector3.right * div_pos;
								TP.ResetToBeginning();
								TP.value = TP.from;
								TP.tweenFactor = 0f;
								TP.PlayForward();
							}
							else
								TP.PlayReverse();

							is_reverse = !is_reverse;

							if (Mathf.Abs(div_pos) < 0.2f)
							{
								RuneAnimation_state = 10;
							}
						});
						TP.PlayForward();

						// Shows the new rune's bonus and icon on the item tab with a pop animation
						// while the shake runs.
						T_rune_item.transform.Find("Label_rune_bonus").GetComponent<UILabel>().text = "+" + rune_data_new.Item.rune_bonus;
						GeneralPrefs.PlayTweenAnimation(T_rune_item.Find("Label_rune_bonus").GetComponent<TweenScale>());
						GeneralPrefs.PlayTweenAnimation(T_rune_item.Find("Label_rune_bonus").GetComponent<TweenColor>());
						// Rune sprites are indexed by rune id − 1, so rune ids start at 1.
						T_rune_item.transform.Find("Spr_rune_2").GetComponent<UI2DSprite>().sprite2D = GetComponent<UIShopMain_sets>().Spr_runes[rune_data_new.Item.rune_id - 1];
						GeneralPrefs.PlayTweenAnimation(T_rune_item.Find("Spr_rune_2").GetComponent<TweenScale>());

						UICommonPanel.bloack_update_stats = false;

						// State 6 waits for the shake callback to reach 10.
						RuneAnimation_state = 6;
					}
					break;

					// rune_data_new had is_buy cleared when the animation started, so this call
					// takes the full rebuild path instead of animating again.
					case 10:
					{
						Init_rune_runes(rune_data_new);
						RuneAnimation_state = 0;

						if (ColliderBlockObject.activeSelf)
						{
							ColliderBlockObject.SetActive(false);
						}
					}
					break;
				}

			}
		}

		/// <summary>
		/// Builds the main category grid. Categories appear in a fixed order when the store lists
		/// them; training and gold are always shown.
		/// </summary>
		public void Init(UIShopMain.SetMainStore store_data)
		{
			// Ensures the handlers exist before AddCategoryItem indexes List_events, even if Unity
			// has not yet run Awake on this object.
			Awake();

			PType = PanelType.Main;
			// Clearing happens after PType is set. Destroyed children stay in the hierarchy until
			// the end of the frame, but new rows are added beside them.
			SetNull();
			int i = 0;

			V_y_flast = 0f;

			// These static flags are read later by the clothing and rune pages, which receive no
			// promo data of their own.
			isClothPromoSale = store_data.PromoSaleCategories.Contains("cloth");
			isRunePromoSale = store_data.PromoSaleCategories.Contains("runes");
			isGrindPromoSale = store_data.PromoSaleCategories.Contains("grind");

			// The position counter i threads through each call, so every shown category takes the
			// next grid cell. If amulet is missing, training moves up into cell 1.
			if (store_data.Categories.Contains("cloth"))
				i = AddCategoryItem(position: i, spriteNumber: 0, isPromoSale: store_data.PromoSaleCategories.Contains("cloth"));
			if (store_data.Categories.Contains("amulet"))
				i = AddCategoryItem(position: i, spriteNumber: 1, isPromoSale: store_data.PromoSaleCategories.Contains("amulet"));
			
			// Training is added with no category check.
			i = AddCategoryItem(position: i, spriteNumber: 6, isPromoSale: store_data.PromoSaleCategories.Contains("train"));
			
			if (store_data.Categories.Contains("runes"))
				i = AddCategoryItem(position: i, spriteNumber: 5, isPromoSale: store_data.PromoSaleCategories.Contains("runes"));
			// The blacksmith category's sale badge follows the "grind" promo key.
			if (store_data.Categories.Contains("blacksmith"))
				i = AddCategoryItem(position: i, spriteNumber: 2, isPromoSale: store_data.PromoSaleCategories.Contains("grind"));
			if (store_data.Categories.Contains("ability"))
				i = AddCategoryItem(position: i, spriteNumber: 3, isPromoSale: store_data.PromoSaleCategories.Contains("ability"));
			if (store_data.Categories.Contains("premium"))
				i = AddCategoryItem(position: i, spriteNumber: 4, isPromoSale: store_data.PromoSaleCategories.Contains("premium"));

			// Gold is always last and uses icon and handler 7.
			i = AddCategoryItem(position: i, spriteNumber: 7, isPromoSale: store_data.PromoSaleCategories.Contains("gold"));

			V_y_pos = 0f;
			// Two frames of forced scroll positioning let Update restore the saved main-page
			// offset once the new content exists.
			V_reset_times = 2;
			is_grind = false;

			// Extra drag space above and below the content, used by the drag scroller component.
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 42f;
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 100f;
		}

		/// <summary>
		/// Adds one category button at grid cell position and returns position + 1 for the next
		/// call.
		/// </summary>
		int AddCategoryItem(int position, int spriteNumber, bool isPromoSale)
		{
			int i = position;
			GameObject obj1 = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item);
			if (!obj1.activeSelf) obj1.SetActive(true);
			// The notification marker follows a per-category player highlight flag. Gold (7) has
			// no branch and keeps the prefab's default.
			if (spriteNumber == 0)
				GeneralPrefs.SetObjActive(obj1.transform.Find("BG_notification").gameObject, Player.highlight_cloth_all);
			else if (spriteNumber == 1)
				GeneralPrefs.SetObjActive(obj1.transform.Find("BG_notification").gameObject, Player.highlight_amulet);
			else if (spriteNumber == 2)
				GeneralPrefs.SetObjActive(obj1.transform.Find("BG_notification").gameObject, Player.highlight_blacksmith);
			else if (spriteNumber == 3)
				GeneralPrefs.SetObjActive(obj1.transform.Find("BG_notification").gameObject, Player.highlight_ability);
			else if (spriteNumber == 4)
				GeneralPrefs.SetObjActive(obj1.transform.Find("BG_notification").gameObject, Player.highlight_premium);
			else if (spriteNumber == 5)
				GeneralPrefs.SetObjActive(obj1.transform.Find("BG_notification").gameObject, Player.highlight_runes);
			else if (spriteNumber == 6)
				GeneralPrefs.SetObjActive(obj1.transform.Find("BG_notification").gameObject, Player.highlight_train);
			
			// The icon and the click handler are both chosen by spriteNumber, so it must be a
			// valid index into both List_img_spr and List_events.
			obj1.transform.Find("Spr").GetComponent<UI2DSprite>().sprite2D = List_img_spr[spriteNumber].sprite2D;
			// The category's prebuilt handler from Awake is attached.
			EventDelegate.Add(obj1.GetComponent<UIButton>().onClick, List_events[spriteNumber]);

			obj1.transform.localPosition = Item.transform.localPosition;
			// Two-column grid. q is the row (i / 2 in integers). p is −1 for even i and +1 for odd
			// i, so x = −Item.x·p puts even cells at Item.x and odd cells opposite. For i = 3 with
			// height 200: q = 1, p = 1, x = −Item.x, y = Item.y − 215.
			float q = i / 2;
			float p = (i - (q * 2f)) * 2f - 1;
			// Row spacing uses this clone's own height plus V_padding.
			obj1.transform.localPosition = new Vector3(-obj1.transform.localPosition.x * p, obj1.transform.localPosition.y - q * (obj1.GetComponent<UI2DSprite>().height + V_padding), obj1.transform.localPosition.z);
			V_y_flast = obj1.transform.localPosition.y;

			obj1.transform.Find("Label").GetComponent<UILabel>().text = GetCategorynameById(spriteNumber);
			// Category-level sale badge taken from the store's promo list.
			obj1.transform.Find("SaleBadge").gameObject.SetActive(isPromoSale);
			i++;
			return i;
		}

		/// <summary>
		/// Builds the clothing quality grid. Disabled qualities show a placeholder sprite and a
		/// tooltip; enabled ones queue a set request.
		/// </summary>
		public void Init_SetsMain(List<UIShopMain.SetData> sets_data)
		{
			Awake();

			PType = PanelType.ChooseQuality;
			SetNull();
			float col = 0f;
			int i = 0;

			//Инициализируем наборы одеды
			foreach (var el in sets_data)
			{
				GameObject Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_items);
				if (!Obj.activeSelf) Obj.SetActive(true);
				// Handlers are cleared first, because the prefab clone may carry handlers and the
				// rows are about to get new ones.
				Obj.GetComponent<UIButton>().onClick.Clear();
				Obj.GetComponent<UI2DSprite>().sprite2D = List_items_img_spr[el.id].sprite2D;
				Obj.transform.Find("Label").GetComponent<UILabel>().color = List_items_colors[el.id];
				// The badge shows only when the clothing promo is active and this quality is
				// available.
				Obj.transform.Find("SaleBadge").gameObject.SetActive(isClothPromoSale && !el.disabled);

				// Enabled rows use their set's sprite. Disabled rows fall through to sprite 0 and
				// a tooltip.
				if (!el.disabled)
				{
					// The notification clear handler is added before the request handler, so the
					// flag in the main panel data is already off when the request is queued.
					if (el.notification)
					{
						Obj.transform.Find("BG_notification").gameObject.SetActive(true);
						// The set id is copied into a local so each closure matches its own row.
						int buttonId = el.id;
						EventDelegate.Add(Obj.GetComponent<UIButton>().onClick, delegate {
							for (int s = 0; s < MainScr.panel_data_SetsQuality.sets.Count; s++)
							{
								if (MainScr.panel_data_SetsQuality.sets[s].id == buttonId)
								{
									// Clears the flag both in the stored panel data and in this
									// loop's item, so a rebuild of the page does not show the
									// marker again.
									MainScr.panel_data_SetsQuality.sets[s].notification = el.notification = false;
									break;
								}
							}	
						});
					}
					// Set id n maps to handler n − 1, which queues Shop_Set with value n.
					EventDelegate.Add(Obj.GetComponent<UIButton>().onClick, List_events_items[el.id - 1]);
				}
				else
				{
					// Disabled qualities always show the first sprite, regardless of id.
					Obj.GetComponent<UI2DSprite>().sprite2D = List_items_img_spr[0].sprite2D;
					// The description is copied into a local for the tooltip closure. A disabled
					// tap plays a click and shows the text, but queues no request.
					string desc = el.desc;
					EventDelegate.Add(Obj.GetComponent<UIButton>().onClick, new EventDelegate(delegate () {
						if (ActionManager.List_requests.Count == 0)
						{
							GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);

							GameCore.UI.Tooltip.UITooltip.Show(desc);
						}
					}));
				}

				// Same two-column placement as AddCategoryItem, starting from the category
				// template's position.
				Obj.transform.localPosition = Item.transform.localPosition;
				float q = i / 2;
				float p = (i - (q * 2f)) * 2f - 1;
				Obj.transform.localPosition = new Vector3(-Obj.transform.localPosition.x * p, Obj.transform.localPosition.y - q * (Obj.GetComponent<UI2DSprite>().height + V_padding), Obj.transform.localPosition.z);

				if (i == 0 || col > Obj.transform.localPosition.y)
					col = Obj.transform.localPosition.y;

				// For ids 0 to 9, a name with exactly one space is split onto two lines. "Iron
				// Guard" becomes "Iron" and "Guard" on separate lines, while a three-word name is
				// left as it is.
				if (el.id <= 9 && el.id >= 0)
				{
					// The word count is the number of spaces plus one.
					int deltaPos = System.Linq.Enumerable.Count(el.name, f =>  f == ' ') + 1;
					if (deltaPos == 2)
					{
						el.name = el.name.Replace(' ', '\n');
					}
				}

				Obj.transform.Find("Label").GetComponent<UILabel>().text = el.name;
				i++;
			}

			V_y_pos = 0f;
			V_reset_times = 2;
			is_grind = false;

			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 42f;
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 100f;
		}

		/// <summary>
		/// Builds the list of clothing sets inside a chosen quality, each with a mannequin preview
		/// of the full set for the player's gender.
		/// </summary>
		public void Init_Sets(List<UIShopMain.SetData> sets_data)
		{
			Awake();

			PType = PanelType.ChooseSet;
			SetNull();
			float col = 0f;

			//Инициализируем наборов одеды
			for (int i = 0; i < sets_data.Count; i++)
			{
				Debug.Log("  = = =  " + sets_data[i].name);

				GameObject Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_sets);
				if (!Obj.activeSelf) Obj.SetActive(true);
				// Both the mannequin button and the whole row queue Shop_Set_Store with the same
				// set id.
				GameObject Maneken_img = Obj.transform.Find("ManekenPanel").Find("Button").gameObject;
				Obj.transform.Find("SaleBadge").gameObject.SetActive(sets_data[i].isPromoSale);

				Debug.Log("Загружаем комплект " + sets_data[i].id + " ___ " + Player.gender);

				// The armor icon pool draws the set's full mannequin into the row's sprite.
				ActionManager.Instance.GetComponent<GameCore.Tools.Memory.FENNOVO_Armor_icons_pool>().Get_full_set(Obj.transform.Find("ManekenPanel").Find("Maneken").GetComponent<UI2DSprite>(), sets_data[i].id, Player.gender);
				// Copied into a local so each row's closures keep their own set id.
				int id_num = sets_data[i].id;
				Maneken_img.GetComponent<UIButton>().onClick.Clear();
				EventDelegate.Add(Maneken_img.GetComponent<UIButton>().onClick, delegate ()
				{
					if (ActionManager.List_requests.Count == 0)
					{
						GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
						ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set_Store, id_num);
					}
				});

				Obj.transform.Find("ManekenPanel").Find("Label").GetComponent<UILabel>().text = sets_data[i].name;

				// The row button is cleared before binding so the prefab's handlers do not fire as
				// well.
				UIButton UIButton = Obj.GetComponent<UIButton>();
				UIButton.onClick.Clear();
				EventDelegate.Add(UIButton.onClick, delegate ()
				{
					if (ActionManager.List_requests.Count == 0)
					{
						GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
						ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Set_Store, id_num);
					}
				});

				// This overwrites the label set above, adding the rarity colour prefix before the
				// name.
				Obj.transform.Find("ManekenPanel").Find("Label").GetComponent<UILabel>().text = StringTools.GetRarityColor_string(sets_data[i].quality, true) + sets_data[i].name;

				// Grid placement starts from the set template's position, not the category
				// template's.
				Obj.transform.localPosition = Item_sets.transform.localPosition;
				float q = i / 2;
				float p = (i - (q * 2f)) * 2f - 1;
				Obj.transform.localPosition = new Vector3(-Obj.transform.localPosition.x * p, Obj.transform.localPosition.y - q * (Obj.GetComponent<UI2DSprite>().height + V_padding), Obj.transform.localPosition.z);

				if (i == 0 || col > Obj.transform.localPosition.y)
					col = Obj.transform.localPosition.y;
			}

			V_y_pos = 0f;
			V_reset_times = 2;
			is_grind = false;

			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 42f;
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 100f;
		}

		/// <summary>
		/// Forces the next Init call to treat its page as new, so it rebuilds instead of refreshing
		/// in place.
		/// </summary>
		public void NullStat()
		{
			PType = PanelType.Null;
		}

		/// <summary>
		/// Leaving the panel resets the page type and drops the previous grind data, so the next
		/// grind view rebuilds and animates nothing.
		/// </summary>
		void OnDisable()
		{
			PType = PanelType.Null;
			grind_data_last = null;
		}

		/// <summary>
		/// Multi-item form: buy buttons queue Shop_Grind with only the row id, and rows use the
		/// two-column grid.
		/// </summary>
		public void Init_grind(UIShopMain.SetGrindData grind_data)
		{
			Init_grind(grind_data, false);
		}

		/// <summary>
		/// Builds or refreshes the grind (upgrade) list. On the same page, existing rows are reused
		/// by index, and any item whose grind level rose since the last call is animated.
		/// </summary>
		public void Init_grind(UIShopMain.SetGrindData grind_data, bool is_one_item)
		{
			Awake();

			// A refresh keeps the table, so rows and the description footer survive.
			if (PType != PanelType.Grind) SetNull();
			float col = 0f;

			//Инициализируем торги
			for (int i = 0; i < grind_data.items.Count; i++)
			{
				GameObject Obj;

				// A new row is needed when entering from another page, or when the list grew
				// beyond the rows kept so far.
				if (PType != PanelType.Grind || Obj_memory[i] == null)
				{
					Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_grind);
					// Obj_memory has 25 slots, so a list may hold at most 25 items. When the panel
					// is reused, a slot that holds no row yet gets a new one here.
					Obj_memory[i] = Obj;
				}
				else Obj = Obj_memory[i];

				// Per-item sale badge, updated on every refresh.
				Obj.transform.Find("SaleBadge").gameObject.SetActive(grind_data.items[i].isPromoSale);

				// The animation runs only when the same item id sits at the same index with a
				// higher grind than in the previous call.
				if (grind_data_last != null && i < grind_data_last.items.Count && grind_data.items[i].item_id == grind_data_last.items[i].item_id && grind_data.items[i].grind > grind_data_last.items[i].grind)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.GrindItem);

					// The name label's colour tween targets the green highlight colour, and
					// UpStats plays the stat increase.
					Obj.transform.Find("Label_name").GetComponent<TweenColor>().to = ActionManager.Instance.State.GetSceneComponent<UIShopMain>().GreenLabelUp;
					Obj.transform.Find("Label_name").GetComponent<UIShopGrindElementTextFormat>().UpStats();

					// Two-phase flash. It fades in with no delay. On the first finish, delay is 0,
					// so it sets delay 0.4 and plays in reverse. On the second finish, delay is
					// 0.4, so it resets to the start and removes the handler.
					TweenAlpha TA = Obj.transform.Find("Spr_black").GetComponent<TweenAlpha>();
					TA.delay = 0f;
					TA.ResetToBeginning();
					TA.tweenFactor = 0f;
					TA.Sample(0f, true);
					TA.onFinished.Clear();

					// The handler tells the two phases apart by the delay value it set itself.
					EventDelegate.Add(TA.onFinished, delegate () {
						if (TA.delay == 0f)
						{
							TA.delay = 0.4f;
							TA.Sample(1f, true);
							TA.PlayReverse();
						}
						else
						{							
							TA.delay = 0f;
							TA.ResetToBeginning();
							TA.Sample(0f, true);
							TA.onFinished.Clear();
						}
					});
					TA.PlayForward();	

					Obj.transform.Find("Animation2").GetComponent<IAnimation>().Play();

					// Only in single-item mode, where a buy button was pressed. That button's
					// scroll view is made horizontal and disabled for 2 seconds while the
					// animation plays.
					if (Btn_Scroll != null)
					{
						Btn_Scroll.GetComponent<UIDragScrollView>().scrollView.movement = UIScrollView.Movement.Horizontal;
						Btn_Scroll.GetComponent<UIDragScrollView>().scrollView.enabled = false;
						// ActivateScroll restores vertical movement and re-enables the scroll
						// view.
						Invoke("ActivateScroll", 2f);
					}
				}

				// Shown as "[ level/level_max ]".
				Obj.transform.Find("Label_level").GetComponent<UILabel>().text = "[ " + grind_data.items[i].level + "/" + grind_data.items[i].level_max + " ]";
				// The highlight colour is set on every refresh, so a later upgrade animation uses
				// the current green.
				Obj.transform.Find("Label_name").GetComponent<UIShopGrindElementTextFormat>().ColorUp = ActionManager.Instance.State.GetSceneComponent<UIShopMain>().GreenLabelUp;

				// Grind 0 shows only the coloured name. A higher grind appends a colour reset tag
				// and "+grind".
				if (grind_data.items[i].grind == 0)
				{
					Obj.transform.Find("Label_name").GetComponent<UILabel>().text = StringTools.GetRarityColor_string(grind_data.items[i].quality, true) + grind_data.items[i].name;
					Obj.transform.Find("Label_name").GetComponent<UIShopGrindElementTextFormat>().TextColor = StringTools.GetRarityColor_string(grind_data.items[i].quality, true);
					Obj.transform.Find("Label_name").GetComponent<UIShopGrindElementTextFormat>().text = Obj.transform.Find("Label_name").GetComponent<UILabel>().text;
				}
				else
				{			

					// The trailing space on the formatter's copy differs from the zero-grind
					// branch.
					Obj.transform.Find("Label_name").GetComponent<UILabel>().text = StringTools.GetRarityColor_string(grind_data.items[i].quality, true) + grind_data.items[i].name + " [-]+" + grind_data.items[i].grind;
					Obj.transform.Find("Label_name").GetComponent<UIShopGrindElementTextFormat>().TextColor = StringTools.GetRarityColor_string(grind_data.items[i].quality, true);
					Obj.transform.Find("Label_name").GetComponent<UIShopGrindElementTextFormat>().text = Obj.transform.Find("Label_name").GetComponent<UILabel>().text + " ";
				}

				Obj.transform.Find("Label_quality").GetComponent<UILabel>().text = StringTools.GetRarityString(grind_data.items[i].quality);
				Obj.transform.Find("Label_quality").GetComponent<UILabel>().color = StringTools.GetRarityColor(grind_data.items[i].quality);
				// Quality is 1-based in the data, while the sprite array is 0-based.
				Obj.transform.Find("Spr_quality").GetComponent<UI2DSprite>().sprite2D = GetComponent<UIShopMain_sets>().Spr_quality[grind_data.items[i].quality - 1];

				// The armor icon pool sets the row icon from the item and slot ids.
				ActionManager.Instance.GetComponent<GameCore.Tools.Memory.FENNOVO_Armor_icons_pool>().Get_armor_icon_color(Obj.transform.Find("Spr").GetComponent<UI2DSprite>(), grind_data.items[i].item_id, grind_data.items[i].slot_id, true);

				UIButton Btn_spr = Obj.transform.Find("Spr").GetComponent<UIButton>();

				// The button's normal sprite is synced to the icon just set, so the hover and
				// press states do not swap it back to the prefab sprite.
				Btn_spr.normalSprite2D = Obj.transform.Find("Spr").GetComponent<UI2DSprite>().sprite2D;
				Btn_spr.onClick.Clear();

				// The index is copied so each icon opens its own item in ShowItemPanel.
				int ii = i;
				Btn_spr.onClick.Add(new EventDelegate(delegate { ShowItemPanel.Show(grind_data.items[ii]); }));
			
				// Rune id 0 means no rune is fitted, so the rune sprite is cleared.
				if (grind_data.items[i].rune_id == 0)
				{
					Obj.transform.Find("Spr_rune").GetComponent<UI2DSprite>().sprite2D = null;
				}
				else
				{
					Obj.transform.Find("Spr_rune").GetComponent<UI2DSprite>().sprite2D = GetComponent<UIShopMain_sets>().Spr_runes[grind_data.items[i].rune_id - 1];
				}

				// A price of zero gold and zero silver hides the buy button.
				SetButtonBuy(grind_data.items[i].price, Obj.transform.Find("Button"), false, true);

				GeneralPrefs.SetObjActive(Obj, true);

				// Row id sent with the grind request. It is captured per row for the buy closures.
				int id = grind_data.items[i].id;

				FENNOVO_ExtraButton Btn = Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>();
				Btn.onClick.Clear();

				// Both modes check affordability through PaymentVerificator first and play an
				// error sound when the player's gold or silver is short. Only single-item mode
				// also sends the item id and remembers the pressed button.
				if (is_one_item)
				{
					int item_id = grind_data.items[i].id;
					int gold_try = grind_data.items[i].price.gold;
					int silver_try = grind_data.items[i].price.silver;

					EventDelegate.Add(Btn.onClick, delegate {
						if (!PaymentVerificator.CanPay(gold_try, silver_try, 0))
							return;	

						// Saved so the next refresh can lock this button's scroll view during the
						// upgrade animation.
						Btn_Scroll = Btn;

						// Enough currency plays no extra sound. Too little plays the error sound,
						// and the request is still queued either way.
						if (Player.gold >= gold_try && Player.silver >= silver_try)
						{
						}
						else
						{
							GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.LoginError);
							GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick, 0.1f);
						}

						// Single-item request carries both the row id and the item id.
						ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Grind, id, item_id);
					});
				}
				else
				{
					int item_id = grind_data.items[i].id;
					int gold_try = grind_data.items[i].price.gold;
					int silver_try = grind_data.items[i].price.silver;

					EventDelegate.Add(Btn.onClick, delegate {
						if (!PaymentVerificator.CanPay(gold_try, silver_try, 0))
							return;

						if (Player.gold >= gold_try && Player.silver >= silver_try)
						{
						}
						else
						{
							GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.LoginError);
							GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick, 0.1f);
						}

						// Multi-item request carries only the row id.
						ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Grind, id);
					});
				}


				Obj.transform.localPosition = Item.transform.localPosition;
				float q = i / 2;
				float p = (i - (q * 2f)) * 2f - 1;
				// In single-item mode the row is centred: p = 0 makes x = 0 for every index.
				if (is_one_item)
					p = 0f;

				Obj.transform.localPosition = new Vector3(-Obj.transform.localPosition.x * p, Obj.transform.localPosition.y - q * (Obj.GetComponent<UI2DSprite>().height + V_padding), Obj.transform.localPosition.z);

				// Keeps the y of the last row, used to place the description footer below it.
				col = Obj.transform.localPosition.y;
			}

			//Подчищаем
			for (int i = grind_data.items.Count; i < Obj_memory.Length; i++)
			{
				// Rows beyond the new count are destroyed up to the first empty slot, so a list
				// that shrank from 6 to 4 items destroys rows 4 and 5.
				if (Obj_memory[i] == null) break;
				Destroy(Obj_memory[i]);
				Obj_memory[i] = null;
			}

			//Описание
			if (PType != PanelType.Grind)
			{
				// The description footer is added only when the page is entered, and only then are
				// two frames of scroll reset scheduled. A refresh keeps the scroll position.
				GameObject is_descr_ = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_ability_descr);
				if (!is_descr_.activeSelf) is_descr_.SetActive(true);
				is_descr_.transform.localPosition = Item.transform.localPosition;
				is_descr_.transform.Find("Label_descr").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.shop_grind_descr;
				V_reset_times = 2;
	
				// Short lists put the footer 640 below the last row, others 380 below it.
				if (grind_data.items.Count < 3)
				{
					Debug.Log("NEW POS BIG");
					is_descr_.transform.localPosition = new Vector3(0f, col - 640f, is_descr_.transform.localPosition.z);
				}
				else
				{
					is_descr_.transform.localPosition = new Vector3(0f, col - 380f, is_descr_.transform.localPosition.z);
				}
			}

			// Coming from a page that is not grind, skills or premium starts V_y_pos at 0.
			// Otherwise it takes the current scroll offset.
			if (!is_grind)
			{
				V_y_pos = 0f;
			}
			else
				V_y_pos = Scroll.transform.localPosition.y;

			is_grind = true;

			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 42f;
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 0f;

			// Stored for the next call's comparison of grind levels.
			grind_data_last = grind_data;

			// Set last, because the loop's reuse checks need the page type from before this call.
			PType = PanelType.Grind;
		}

		/// <summary>
		/// Undoes the horizontal lock set in Init_grind.
		/// </summary>
		void ActivateScroll()
		{
			Btn_Scroll.GetComponent<UIDragScrollView>().scrollView.movement = UIScrollView.Movement.Vertical;
			Btn_Scroll.GetComponent<UIDragScrollView>().scrollView.enabled = true;
		}

		/// <summary>
		/// Lists items that can take a rune. Each row's "Choose" button and its icon queue
		/// Shop_Rune with the item id only.
		/// </summary>
		public void Init_rune_items(UIShopMain.SetGrindData grind_data)
		{
			Awake();

			PType = PanelType.RuneChooseItem;
			SetNull();
			float col = 0f;
			// Rune and mifril item lists shift all rows up by 150 units.
			float add_y = 150f;

			//Инициализируем торги
			for (int i = 0; i < grind_data.items.Count; i++)
			{
				GameObject Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_grind_rune);
				if (!Obj.activeSelf) Obj.SetActive(true);

				// The badge is first set from the rune promo flag, then turned off by the next
				// line.
				Obj.transform.Find("SaleBadge").gameObject.SetActive(isRunePromoSale);
				Obj.transform.Find("SaleBadge").gameObject.SetActive(false);

				Obj.transform.Find("Label_level").GetComponent<UILabel>().text = "[ " + grind_data.items[i].level + "/" + grind_data.items[i].level_max + " ]";

				if (grind_data.items[i].grind == 0)
				{
					Obj.transform.Find("Label_name").GetComponent<UILabel>().text = StringTools.GetRarityColor_string(grind_data.items[i].quality, true) + grind_data.items[i].name;
				}
				else
				{						
					Obj.transform.Find("Label_name").GetComponent<UILabel>().text = StringTools.GetRarityColor_string(grind_data.items[i].quality, true) + grind_data.items[i].name + " [-]+" + grind_data.items[i].grind;
				}

				Obj.transform.Find("Label_quality").GetComponent<UILabel>().text = StringTools.GetRarityString(grind_data.items[i].quality);
				Obj.transform.Find("Label_quality").GetComponent<UILabel>().color = StringTools.GetRarityColor(grind_data.items[i].quality);
				Obj.transform.Find("Spr_quality").GetComponent<UI2DSprite>().sprite2D = GetComponent<UIShopMain_sets>().Spr_quality[grind_data.items[i].quality - 1];
			
				ActionManager.Instance.GetComponent<GameCore.Tools.Memory.FENNOVO_Armor_icons_pool>().Get_armor_icon_color(Obj.transform.Find("Spr").GetComponent<UI2DSprite>(), grind_data.items[i].item_id, grind_data.items[i].slot_id, true);

				if (grind_data.items[i].rune_id == 0)
				{
					Obj.transform.Find("Spr_rune").GetComponent<UI2DSprite>().sprite2D = null;
				}
				else
				{
					Obj.transform.Find("Spr_rune").GetComponent<UI2DSprite>().sprite2D = GetComponent<UIShopMain_sets>().Spr_runes[grind_data.items[i].rune_id - 1];
				}

				// The price positioner is removed and the button's bottom label is unlinked,
				// making the buy button a plain button with a centred caption.
				Destroy(Obj.transform.Find("Button").Find("Positioner").gameObject, 0f);
				Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().labelBottom = null;
				// Re-anchors the button after its label link was removed.
				Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().UpdateAnchors();

				Obj.transform.Find("Button").Find("Label").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.shop_choose;
				Obj.transform.Find("Button").Find("Label").localPosition = new Vector3(0f, 0f, 0f);
				Obj.transform.Find("Button").GetComponent<UI2DSprite>().height = 70;
				int id = grind_data.items[i].id;

				FENNOVO_ExtraButton Btn = Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>();
				Btn.onClick.Clear();
				// Both the button and the icon queue the same Shop_Rune request for this item,
				// gated on no pending request.
				EventDelegate.Add(Btn.onClick, delegate ()
				{
					if (ActionManager.List_requests.Count == 0)
					{
						GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
						ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Rune, id);
					}
				});

				UIButton UIButton = Obj.transform.Find("Spr").GetComponent<UIButton>();
				UIButton.onClick.Clear();
				EventDelegate.Add(UIButton.onClick, delegate ()
				{
					if (ActionManager.List_requests.Count == 0)
					{
						GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
						ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Rune, id);
					}
				});

				Obj.transform.localPosition = Item.transform.localPosition;
				float q = i / 2;
				float p = (i - (q * 2f)) * 2f - 1;

				// Grid placement as elsewhere, plus add_y. For i = 2 with height 200: x = Item.x,
				// y = 150 + Item.y − 215.
				Obj.transform.localPosition = new Vector3(-Obj.transform.localPosition.x * p, add_y + Obj.transform.localPosition.y - q * (Obj.GetComponent<UI2DSprite>().height + V_padding), Obj.transform.localPosition.z);

				col = Obj.transform.localPosition.y;
			}

			//Описание
			GameObject is_descr_ = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_ability_descr);
			// The description footer always follows the rows here, because this page is rebuilt on
			// every call.
			if (!is_descr_.activeSelf) is_descr_.SetActive(true);
			is_descr_.transform.localPosition = Item.transform.localPosition;
			is_descr_.transform.Find("Label_descr").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.shop_runes_descr;

			// Short lists push the footer 640 below the last row, longer lists 380 below.
			if (grind_data.items.Count < 3)
			{
				Debug.Log("NEW POS BIG");
				is_descr_.transform.localPosition = new Vector3(0f, col - 640f, is_descr_.transform.localPosition.z);
			}
			else
			{
				is_descr_.transform.localPosition = new Vector3(0f, col - 380f, is_descr_.transform.localPosition.z);
			}
		
			V_y_pos = 0f;
			V_reset_times = 2;
			is_grind = false;

			// Less top drag space than the other pages, and none at the bottom.
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 20f;
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 0f;
		}

		/// <summary>
		/// Lists items that mifril can be used on. It builds the same rows as the rune item list,
		/// but the button spends mifril.
		/// </summary>
		public void Init_mifril_items(UIShopMain.SetGrindData grind_data)
		{
			Awake();

			PType = PanelType.MifrilChooseItem;
			SetNull();
			float col = 0f;
			float add_y = 150f;

			// With no items, an empty widget at y −50 gives the table some content. The footer is
			// then placed relative to col = 0.
			if (grind_data.items.Count == 0)
			{
				GameObject Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject);
				NGUITools.AddMissingComponent<UIWidget>(Obj);
				Obj.transform.localPosition = Vector3.up * -50f;
			}
			else
			{
				//Инициализируем торги
				for (int i = 0; i < grind_data.items.Count; i++)
				{
					GameObject Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_grind_rune);
					if (!Obj.activeSelf) Obj.SetActive(true);

					Obj.transform.Find("SaleBadge").gameObject.SetActive(false);
					Obj.transform.Find("Label_level").GetComponent<UILabel>().text = "[ " + grind_data.items[i].level + "/" + grind_data.items[i].level_max + " ]";

					if (grind_data.items[i].grind == 0)
					{
						Obj.transform.Find("Label_name").GetComponent<UILabel>().text = StringTools.GetRarityColor_string(grind_data.items[i].quality, true) + grind_data.items[i].name;
					}
					else
					{						
						Obj.transform.Find("Label_name").GetComponent<UILabel>().text = StringTools.GetRarityColor_string(grind_data.items[i].quality, true) + grind_data.items[i].name + " [-]+" + grind_data.items[i].grind;
					}

					Obj.transform.Find("Label_quality").GetComponent<UILabel>().text = StringTools.GetRarityString(grind_data.items[i].quality);
					Obj.transform.Find("Label_quality").GetComponent<UILabel>().color = StringTools.GetRarityColor(grind_data.items[i].quality);
					Obj.transform.Find("Spr_quality").GetComponent<UI2DSprite>().sprite2D = GetComponent<UIShopMain_sets>().Spr_quality[grind_data.items[i].quality - 1];

					ActionManager.Instance.GetComponent<GameCore.Tools.Memory.FENNOVO_Armor_icons_pool>().Get_armor_icon_color(Obj.transform.Find("Spr").GetComponent<UI2DSprite>(), grind_data.items[i].item_id, grind_data.items[i].slot_id, true);

					if (grind_data.items[i].rune_id == 0)
					{
						Obj.transform.Find("Spr_rune").GetComponent<UI2DSprite>().sprite2D = null;
					}
					else
					{
						Obj.transform.Find("Spr_rune").GetComponent<UI2DSprite>().sprite2D = GetComponent<UIShopMain_sets>().Spr_runes[grind_data.items[i].rune_id - 1];
					}

					Destroy(Obj.transform.Find("Button").Find("Positioner").gameObject, 0f);
					Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().labelBottom = null;
					Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().UpdateAnchors();

					Obj.transform.Find("Button").Find("Label").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.shop_choose;
					Obj.transform.Find("Button").Find("Label").localPosition = new Vector3(0f, 0f, 0f);
					Obj.transform.Find("Button").GetComponent<UI2DSprite>().height = 70;
					int id = grind_data.items[i].id;

					FENNOVO_ExtraButton Btn = Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>();
					Btn.onClick.Clear();
					EventDelegate.Add(Btn.onClick, delegate ()
					{
						if (ActionManager.List_requests.Count == 0)
						{
							GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);

							// The mifril count comes from the local PlayerPrefs key. With none
							// left, an error sound and a localized tooltip are shown instead of a
							// request.
							if (PlayerPrefs.GetInt("MifrilCount") > 0)
							{
								GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.GrindItem);
								ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Use_mifril, id);
							}
							else
							{
								GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.LoginError);
								UI.Tooltip.UITooltip.Show(I2.Loc.ScriptLocalization.Get("error.noMifril"), gameObject.transform, 0f, 320f);
							}
						}
					});

					UIButton UIButton = Obj.transform.Find("Spr").GetComponent<UIButton>();
					UIButton.onClick.Clear();
					EventDelegate.Add(UIButton.onClick, delegate ()
					{
						if (ActionManager.List_requests.Count == 0)
						{
						}
					});

					Obj.transform.localPosition = Item.transform.localPosition;
					float q = i / 2;
					float p = (i - (q * 2f)) * 2f - 1;

					// Same grid with the 150-unit lift as the rune item list.
					Obj.transform.localPosition = new Vector3(-Obj.transform.localPosition.x * p, add_y + Obj.transform.localPosition.y - q * (Obj.GetComponent<UI2DSprite>().height + V_padding), Obj.transform.localPosition.z);

					col = Obj.transform.localPosition.y;
				}
			}

			//Описание
			GameObject is_descr_ = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_ability_descr);
			if (!is_descr_.activeSelf) is_descr_.SetActive(true);
			is_descr_.transform.localPosition = Item.transform.localPosition;
			is_descr_.transform.Find("Label_descr").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.item_mifrill_description2;

			if (grind_data.items.Count < 3)
			{
				Debug.Log("NEW POS BIG");
				is_descr_.transform.localPosition = new Vector3(0f, col - 640f, is_descr_.transform.localPosition.z);
			}
			else
			{
				is_descr_.transform.localPosition = new Vector3(0f, col - 380f, is_descr_.transform.localPosition.z);
			}

			V_y_pos = 0f;
			V_reset_times = 2;
			is_grind = false;

			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 20f;
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 0f;
		}

		/// <summary>
		/// Scheduled with Invoke 2 seconds after the rune animation starts, so input cannot stay
		/// blocked if the animation does not finish.
		/// </summary>
		void HideCollider()
		{
			if (ColliderBlockObject.activeSelf)
			{
				ColliderBlockObject.SetActive(false);
			}
		}

		/// <summary>
		/// Rune sprite transform of each rune row, indexed by rune id − 1. A purchase looks up the
		/// bought rune's slot here to animate that exact sprite.
		/// </summary>
		Transform[] T_runes_quality = new Transform[5];
		/// <summary>
		/// Rune sprite being animated from its row onto the item.
		/// </summary>
		Transform T_rune_anim;
		/// <summary>
		/// Item tab at the top of the rune page. The animated rune is reparented under its "Spr"
		/// child, and Rearange_runes keeps this tab.
		/// </summary>
		Transform T_rune_item;
		/// <summary>
		/// Rune page description footer, moved by Rearange_runes without being recreated.
		/// </summary>
		Transform T_rune_descr;
		/// <summary>
		/// Rune data kept for the Update states that finish the purchase animation.
		/// </summary>
		UIShopMain.SetRuneData rune_data_new;

		/// <summary>
		/// Shows the rune page for one item. If the data reports a purchase and the bought rune's
		/// row is on screen, it only starts the purchase animation and returns; otherwise it
		/// rebuilds the whole page.
		/// </summary>
		public void Init_rune_runes(UIShopMain.SetRuneData rune_data)
		{
			Debug.Log("ИНИЦИАЛИЗАЦИЯ РУН 2");
			Awake();

			// Rune id 0 means no rune, so only a real purchased rune can animate.
			if (rune_data.is_buy && rune_data.Item.rune_id > 0)
			{
				Debug.Log(rune_data.Item.rune_id - 1);
				// The bounds check and null check cover rune ids without a row from the last
				// rebuild. Those fall through to a full rebuild.
				if (T_runes_quality.Length > rune_data.Item.rune_id - 1 && T_runes_quality[rune_data.Item.rune_id - 1] != null)
				{
					// Blocks input while the animation runs, with a 2-second fallback unblock.
					if (!ColliderBlockObject.activeSelf)
					{
						ColliderBlockObject.SetActive(true);
						Invoke("HideCollider", 2f);
					}

					T_rune_anim = T_runes_quality[rune_data.Item.rune_id - 1];

					// The row's background is kept before reparenting, so it can fade out after
					// the sprite has left it.
					GameObject rune_bgd = T_rune_anim.parent.gameObject;

					// Moving the rune under the item sprite and raising its depth to 315 (glow
					// 314) draws it above the item while it flies over.
					T_rune_anim.parent = T_rune_item.Find("Spr");
					T_rune_anim.GetComponent<UIWidget>().depth = 315;
					T_rune_anim.Find("Spr_rune_light").GetComponent<UIWidget>().depth = 314;
					T_rune_anim.GetComponent<UIWidget>().ResetAndUpdateAnchors();
					// Toggling the object off and on makes the widgets refresh under their new
					// parent.
					T_rune_anim.gameObject.SetActive(false);
					T_rune_anim.gameObject.SetActive(true);

					// Fades the old row background from 1 to 0 in 0.35 seconds.
					TweenAlpha TA = rune_bgd.AddMissingComponent<TweenAlpha>();
					TA.from = 1f;
					TA.to = 0f;
					TA.duration = 0.35f;
					TA.PlayForward();

					TweenPosition TP = T_rune_anim.gameObject.AddMissingComponent<TweenPosition>();
					TP.from = T_rune_anim.localPosition;
					// The rune moves to a fixed spot on the item sprite, 30 right and 25 down.
					TP.to = Vector3.right * 30f + Vector3.up * -25f;
					TP.PlayForward();

					// Grows to 1.25 in 0.35 seconds. The finish handler then sets from to 0.5 and
					// plays in reverse over 0.65 seconds, so the rune shrinks from 1.25 to 0.5.
					TweenScale TS_anim = T_rune_anim.gameObject.AddMissingComponent<TweenScale>();
					TS_anim.from = Vector3.one;
					TS_anim.to = Vector3.one * 1.25f;
					TS_anim.duration = 0.35f;
					TS_anim.PlayForward();
					TS_anim.onFinished.Clear();

					TweenAlpha TA_anim = T_rune_anim.Find("Spr_rune_light").GetComponent<TweenAlpha>();
					TA_anim.PlayForward();

					// Handlers are nested: the first finish starts the shrink and swaps in a
					// second handler. The second handler plays the sound and sets state 5 for
					// Update.
					EventDelegate.Add(TS_anim.onFinished, delegate ()
						{
							TS_anim.from = Vector3.one * 0.5f;
							TS_anim.duration = 0.65f;
							TS_anim.PlayReverse();
							TS_anim.onFinished.Clear();

							EventDelegate.Add(TS_anim.onFinished, delegate ()
								{
									GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.GrindItem);
									RuneAnimation_state = 5;

									TS_anim.onFinished.Clear();
								});
						});

					// is_buy is cleared so the rebuild at state 10 takes the normal path instead
					// of animating again.
					rune_data_new = rune_data;
					rune_data_new.is_buy = false;
					RuneAnimation_state = 1;

					return;
				}
			}

			// Full rebuild path: item tab at the top, rune rows below in two columns, and a
			// description footer.
			PType = PanelType.Rune;
			SetNull();
			float col = 0f;

			GameObject Obj_item = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_item_tab);
			if (!Obj_item.activeSelf) Obj_item.SetActive(true);

			// The item tab sits at the table origin. col_pos_delta puts the rune grid below it:
			// with height 200 and padding 15, it is 0 − 15 − 200 − 220 = −435.
			Obj_item.transform.localPosition = new Vector3(0f, 0f, 0f);
			float col_pos_delta = Obj_item.transform.localPosition.y - V_padding - Obj_item.GetComponent<UIWidget>().height - 220f;

			if (rune_data.Item.grind == 0)
			{
				Obj_item.transform.Find("Label_name").GetComponent<UILabel>().text = StringTools.GetRarityColor_string(rune_data.Item.quality, true) + rune_data.Item.name;
			}
			else
			{						
				Obj_item.transform.Find("Label_name").GetComponent<UILabel>().text = StringTools.GetRarityColor_string(rune_data.Item.quality, true) + rune_data.Item.name + " [-]+" + rune_data.Item.grind;
			}

			Obj_item.transform.Find("Label_quality").GetComponent<UILabel>().text = StringTools.GetRarityString(rune_data.Item.quality) + " [" + rune_data.Item.level + "/" + rune_data.Item.level_max + "]";
			Obj_item.transform.Find("Label_quality").GetComponent<UILabel>().color = StringTools.GetRarityColor(rune_data.Item.quality);
			Obj_item.transform.Find("Spr_quality").GetComponent<UI2DSprite>().sprite2D = GetComponent<UIShopMain_sets>().Spr_quality[rune_data.Item.quality - 1];

			ActionManager.Instance.GetComponent<GameCore.Tools.Memory.FENNOVO_Armor_icons_pool>().Get_armor_icon_color(Obj_item.transform.Find("Spr").GetComponent<UI2DSprite>(), rune_data.Item.item_id, rune_data.Item.slot_id, true);
		
			// With no rune fitted, both rune sprites and the bonus label are cleared. Otherwise
			// they show the fitted rune and its "+bonus".
			if (rune_data.Item.rune_id == 0)
			{
				Sprite empty = null;
				Obj_item.transform.Find("Spr").Find("Spr_rune").GetComponent<UI2DSprite>().sprite2D = empty;
				Obj_item.transform.Find("Spr_rune_2").GetComponent<UI2DSprite>().sprite2D = empty;
				Obj_item.transform.Find("Label_rune_bonus").GetComponent<UILabel>().text = string.Empty;
			}
			else
			{
				Sprite rune_spr = GetComponent<UIShopMain_sets>().Spr_runes[rune_data.Item.rune_id - 1];
				Obj_item.transform.Find("Spr_rune_2").GetComponent<UI2DSprite>().sprite2D = rune_spr;
				Obj_item.transform.Find("Spr").Find("Spr_rune").GetComponent<UI2DSprite>().sprite2D = rune_spr;
				Obj_item.transform.Find("Label_rune_bonus").GetComponent<UILabel>().text = "+" + rune_data.Item.rune_bonus;
			}

			// Kept for the purchase animation, which reparents the bought rune under this tab and
			// later shakes its sprite.
			T_rune_item = Obj_item.transform;

			// One row per offered rune. Each row's rune id drives its sprite, size, offset, glow
			// and colour, all by id − 1.
			for (int i = 0; i < rune_data.Rune_list.Count; i++)
			{
				GameObject Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_runes);
				if (!Obj.activeSelf) Obj.SetActive(true);

				Obj.transform.Find("SaleBadge").gameObject.SetActive(rune_data.Rune_list[i].isPromoSale);

				// The quality text uses a zero-based id, while the rarity colour uses the rune id
				// itself.
				Obj.transform.Find("Label_quality").GetComponent<UILabel>().text = GetRuneQulityById(rune_data.Rune_list[i].id - 1);
				Obj.transform.Find("Label_quality").GetComponent<UILabel>().color = StringTools.GetRarityColor(rune_data.Rune_list[i].id);

				UI2DSprite rune_spr = Obj.transform.Find("Spr_rune").GetComponent<UI2DSprite>();
				rune_spr.sprite2D = GetComponent<UIShopMain_sets>().Spr_runes[rune_data.Rune_list[i].id - 1];
				// A square icon whose side comes from Scale_runes for this rune.
				rune_spr.width = rune_spr.height = Scale_runes[rune_data.Rune_list[i].id - 1];
				// The offset is added, so it moves the icon from the prefab's position.
				rune_spr.transform.localPosition += (Vector3)PosDelta_runes[rune_data.Rune_list[i].id - 1];
				UIButton rune_btn = rune_spr.gameObject.GetComponent<UIButton>();
				rune_btn.onClick.Clear();
				int index = i;
				int item_id = rune_data.Item.id;
				int rune_id = rune_data.Rune_list[i].id;
				rune_btn.onClick.Add(new EventDelegate(delegate {
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					// Tapping the rune icon plays a click and opens the rune info popup for that
					// rune, with the ids needed to buy it there.
					RuneInfoShow(rune_data.Rune_list[index], item_id, rune_id);
				}));

				rune_spr = Obj.transform.Find("Spr_rune").Find("Spr_rune_light").GetComponent<UI2DSprite>();
				rune_spr.sprite2D = Spr_runes_obj[rune_data.Rune_list[i].id - 1].sprite2D;
				// The glow sits at the negated offset under the shifted icon, so it stays where
				// the prefab put it.
				rune_spr.transform.localPosition = -PosDelta_runes[rune_data.Rune_list[i].id - 1];

				Obj.transform.Find("Spr_FG").GetComponent<UI2DSprite>().color = StringTools.GetRarityColor(rune_data.Rune_list[i].id);

				Obj.transform.Find("Label_rune_bonus").GetComponent<UILabel>().text = "+" + rune_data.Rune_list[i].bonus;
			
				FENNOVO_ExtraButton Btn = Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>();
				Btn.onClick.Clear();
				int gold_try = rune_data.Rune_list[i].price.gold;

				// Buying runs the currency check first, then queues Shop_Rune with the item id and
				// rune id when nothing is pending.
				EventDelegate.Add(Btn.onClick, delegate ()
				{
					if (!PaymentVerificator.CanPay(gold_try, 0, 0))
						return;

					if (ActionManager.List_requests.Count == 0)
					{

						if (Player.gold >= gold_try)
						{
							GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
						}
						else
						{
							GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
						}
						ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Rune, item_id, rune_id);
					}
				});

				SetButtonBuy(rune_data.Rune_list[i].price, Obj.transform.Find("Button"), false, true);

				// Registers this row's sprite so a later purchase of this rune id can animate it.
				// Two rows with the same id leave only the last one registered.
				T_runes_quality[rune_data.Rune_list[i].id - 1] = Obj.transform.Find("Spr_rune");

				Obj.transform.localPosition = Item.transform.localPosition;
				float q = i / 2;
				float p = (i - (q * 2f)) * 2f - 1;

				// Grid placement offset by col_pos_delta. For i = 1: x = −Item.x, y =
				// col_pos_delta + Item.y.
				Obj.transform.localPosition = new Vector3(-Obj.transform.localPosition.x * p, col_pos_delta + Obj.transform.localPosition.y - q * (Obj.GetComponent<UI2DSprite>().height + V_padding), Obj.transform.localPosition.z);

				col = Obj.transform.localPosition.y;
			}


			// With no runes, scrolling is turned off and the position reset, and the Update
			// countdown leaves the view where it is.
			if (rune_data.Rune_list.Count == 0)
			{
				col += 100f;
				is_reset_pos = false;
				Scroll.ResetPosition();
				Scroll.enabled = false;
			}

			//Описание
			Debug.Log("Create RUNE DESCRIPTION");
			// Update and Rearange_runes keep this footer by its clone name, and T_rune_descr keeps
			// a reference to it.
			GameObject is_descr_ = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_rune_big_descr);
			T_rune_descr = is_descr_.transform;
			if (!is_descr_.activeSelf) is_descr_.SetActive(true);

			// Fewer than three runes places the footer at a fixed −600. Otherwise it goes 265
			// below the last row.
			if (rune_data.Rune_list.Count < 3)
			{
				Debug.Log("NEW POS BIG");
				is_descr_.transform.localPosition = new Vector3(0f, -600f, is_descr_.transform.localPosition.z);
			}
			else
			{
				is_descr_.transform.localPosition = new Vector3(0f, col - 265f, is_descr_.transform.localPosition.z);
			}

			V_y_pos = 0f;
			V_reset_times = 2;
			is_grind = false;

			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 42f;
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 0f;
		}

		/// <summary>
		/// Rebuilds only the rune rows after a purchase. It keeps the item tab and the description
		/// footer, and repositions the footer for the new number of rows.
		/// </summary>
		void Rearange_runes(UIShopMain.SetRuneData rune_data)
		{
			float col_pos_delta = 0f;
			float col = 0f;

			// Destroy is deferred, so removing children while iterating the table is allowed; the
			// destroyed rows stay in the loop until the frame ends.
			foreach (Transform el in Scroll.transform.Find("Table"))
			{
				// Clones are named after their prefab with "(Clone)" appended, so a substring test
				// finds the item tab. The rune grid offset is computed again from the tab's
				// current position.
				if (el.name.Contains(Item_item_tab.name))
				{
					col_pos_delta = el.localPosition.y - V_padding - el.GetComponent<UIWidget>().height - 220f;
				}
				else
				{
					// The footer is matched by its exact clone name, so renaming the prefab would
					// get it destroyed here.
					if (el.name == "Item_rune_big_description(Clone)")
						continue;
					
					Destroy(el.gameObject);
				}
			}

			// Same row setup as Init_rune_runes, except the rune icon has no info-popup handler
			// and a purchase with enough gold plays the upgrade sound.
			for (int i = 0; i < rune_data.Rune_list.Count; i++)
			{
				GameObject Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_runes);
				GeneralPrefs.SetObjActive(Obj, true);

				Obj.transform.Find("SaleBadge").gameObject.SetActive(rune_data.Rune_list[i].isPromoSale);
				Obj.transform.Find("Label_quality").GetComponent<UILabel>().text = GetRuneQulityById(rune_data.Rune_list[i].id - 1);
				Obj.transform.Find("Label_quality").GetComponent<UILabel>().color = StringTools.GetRarityColor(rune_data.Rune_list[i].id);

				UI2DSprite rune_spr = Obj.transform.Find("Spr_rune").GetComponent<UI2DSprite>();
				rune_spr.sprite2D = GetComponent<UIShopMain_sets>().Spr_runes[rune_data.Rune_list[i].id - 1];
				rune_spr.width = rune_spr.height = Scale_runes[rune_data.Rune_list[i].id - 1];
				rune_spr.transform.localPosition += (Vector3)PosDelta_runes[rune_data.Rune_list[i].id - 1];

				rune_spr = Obj.transform.Find("Spr_rune").Find("Spr_rune_light").GetComponent<UI2DSprite>();
				rune_spr.sprite2D = Spr_runes_obj[rune_data.Rune_list[i].id - 1].sprite2D;
				rune_spr.transform.localPosition = -PosDelta_runes[rune_data.Rune_list[i].id - 1];

				Obj.transform.Find("Spr_FG").GetComponent<UI2DSprite>().color = StringTools.GetRarityColor(rune_data.Rune_list[i].id);

				Obj.transform.Find("Label_rune_bonus").GetComponent<UILabel>().text = "+" + rune_data.Rune_list[i].bonus;

				int item_id = rune_data.Item.id;
				int rune_id = rune_data.Rune_list[i].id;
				FENNOVO_ExtraButton Btn = Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>();
				Btn.onClick.Clear();
				int gold_try = rune_data.Rune_list[i].price.gold;

				EventDelegate.Add(Btn.onClick, delegate ()
					{
						if (!PaymentVerificator.CanPay(gold_try, 0, 0))
							return;

						if (ActionManager.List_requests.Count == 0)
						{

							if (Player.gold >= gold_try)
							{
								GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.GrindItem);
							}
							else
							{
								GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
							}
							ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Rune, item_id, rune_id);
						}
					});
				
				SetButtonBuy(rune_data.Rune_list[i].price, Obj.transform.Find("Button"), false, true);

				T_runes_quality[rune_data.Rune_list[i].id - 1] = Obj.transform.Find("Spr_rune");

				Obj.transform.localPosition = Item.transform.localPosition;
				float q = i / 2;
				float p = (i - (q * 2f)) * 2f - 1;

				Obj.transform.localPosition = new Vector3(-Obj.transform.localPosition.x * p, col_pos_delta + Obj.transform.localPosition.y - q * (Obj.GetComponent<UI2DSprite>().height + V_padding), Obj.transform.localPosition.z);

				col = Obj.transform.localPosition.y;
			}


			// Same empty-list handling as the full rebuild.
			if (rune_data.Rune_list.Count == 0)
			{
				col += 100f;
				is_reset_pos = false;
				Scroll.ResetPosition();
				Scroll.enabled = false;
			}

			// Moves the kept footer instead of creating a new one.
			if (rune_data.Rune_list.Count < 3)
			{
				Debug.Log("NEW POS BIG");
				T_rune_descr.localPosition =  new Vector3(0f, -600f, 0f);
			}
			else
			{
				T_rune_descr.localPosition = new Vector3(0f, col - 265f, 0f);
			}
		}
			
		/// <summary>
		/// Ability data from the previous call. Rows whose level changed since then play the
		/// training animation.
		/// </summary>
		UIShopMain.SetAbilityItem ability_data_old = null;

		/// <summary>
		/// Builds or refreshes the skills list in one column. In your own shop, rows have info
		/// popups and upgrade buttons; another player's shop uses a plain row prefab with no
		/// handlers set.
		/// </summary>
		public void Init_ability(UIShopMain.SetAbilityItem ability_data)
		{
			Awake();

			Debug.Log(PType);
			// Entering from another page clears the table and forgets old data, so nothing
			// animates on first display.
			if (PType != PanelType.Abilities)
			{
				SetNull();
				ability_data_old = null;
			}
			float col = 0f;

			//Инициализируем торги
			for (int i = 0; i < ability_data.abilities.Length; i++)
				if (ability_data.abilities[i] != null)
				{
					// Null entries are skipped, but their index still takes a slot in the column,
					// leaving a gap.
					UIShopMain.AbilityItem item = ability_data.abilities[i];
					GameObject Obj;

					// New rows only on entry. A refresh reuses the row stored at the same index.
					if (PType != PanelType.Abilities)
					{
						// Own shop uses the full row with a sale badge; another player's shop uses
						// the other prefab.
						if (ActionManager.Instance.State.GetSceneComponent<UIShopMain>().IsMyShop)
						{
							Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_ability);
							Obj.transform.Find("SaleBadge").gameObject.SetActive(item.isPromoSale);
						}
						else
							Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_ability_other);
						Obj_memory[i] = Obj;
					}
					else Obj = Obj_memory[i];

					if (!Obj.activeSelf) Obj.SetActive(true);

					Obj.transform.Find("Label_bonus").Find("Label_2").GetComponent<TweenColor>().to = ActionManager.Instance.State.GetSceneComponent<UIShopMain>().GreenLabelUp;
					Obj.transform.Find("Label_name").Find("Label_2").GetComponent<TweenColor>().to = ActionManager.Instance.State.GetSceneComponent<UIShopMain>().GreenLabelUp;
					Obj.transform.Find("Spr_progress").Find("Label").GetComponent<TweenColor>().to = ActionManager.Instance.State.GetSceneComponent<UIShopMain>().GreenLabelUp;

					// The name is written to both the label and its "Label" child. The value text
					// is then appended to the main label and also kept in "Label_2" for the colour
					// tween.
					UILabel Label_name = Obj.transform.Find("Label_name").GetComponent<UILabel>();
					string ability_name = item.name + "[-] ";
					Obj.transform.Find("Label_name").Find("Label").GetComponent<UILabel>().text = ability_name;
					Label_name.text = ability_name;

					// The value format depends on the skill index: 4 is a duration in seconds, 5
					// is a heal amount, and the rest are percentages.
					if (i == 4)
					{
						Obj.transform.Find("Label_name").Find("Label_2").GetComponent<UILabel>().text = item.percent + " " + I2.Loc.ScriptLocalization.main_time_seconds;
					}
					else if (i == 5)
					{
						Obj.transform.Find("Label_name").Find("Label_2").GetComponent<UILabel>().text = item.heal.ToString();
					}
					else
					{
						Obj.transform.Find("Label_name").Find("Label_2").GetComponent<UILabel>().text = item.percent + I2.Loc.ScriptLocalization.Get("%");
					}

					// The main name label ends up as "name[-] value".
					Obj.transform.Find("Label_name").GetComponent<UILabel>().text += Obj.transform.Find("Label_name").Find("Label_2").GetComponent<UILabel>().text;	
					Obj.transform.Find("Label_descr").GetComponent<UILabel>().text = item.desc;

					Obj.transform.Find("Label_bonus").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.main_bonus + ": ";
					// Indices 0 and 1 grant strength, 2 and 3 defense, and the rest health.
					if (i < 2) Obj.transform.Find("Label_bonus").GetComponent<UILabel>().text += I2.Loc.ScriptLocalization.main_stats_strength + " ";
					else if (i < 4) Obj.transform.Find("Label_bonus").GetComponent<UILabel>().text += I2.Loc.ScriptLocalization.main_stats_defense + " ";
					else Obj.transform.Find("Label_bonus").GetComponent<UILabel>().text += I2.Loc.ScriptLocalization.main_stats_health + " ";

					Obj.transform.Find("Label_bonus").Find("Label").GetComponent<UILabel>().text = Obj.transform.Find("Label_bonus").GetComponent<UILabel>().text;

					Obj.transform.Find("Label_bonus").GetComponent<UILabel>().text += "+" + item.bonus;
					Obj.transform.Find("Label_bonus").Find("Label_2").GetComponent<UILabel>().text = "+" + item.bonus;
					// The coloured "+bonus" label starts right after the plain prefix label, so
					// the two read as one line.
					Obj.transform.Find("Label_bonus").Find("Label_2").localPosition = Vector3.right * Obj.transform.Find("Label_bonus").Find("Label").GetComponent<UILabel>().width;

					Obj.transform.Find("Spr_progress").Find("Label").GetComponent<UILabel>().text = item.level + "/" + item.level_max;
					Obj.transform.Find("Spr").GetComponent<UI2DSprite>().sprite2D = Spr_abilities_obj[i].sprite2D;

					// Scale is reset first so the 1.2 enlargement for skill 5 does not compound
					// over refreshes.
					Obj.transform.Find("Spr").localScale = Vector3.one;
					if (i == 5)
						Obj.transform.Find("Spr").localScale *= 1.2f;

					UIButton UIButton = Obj.transform.Find("Spr").GetComponent<UIButton>();

					UnityEngine.Debug.Log("IsMyShop1:" + ActionManager.Instance.State.GetSceneComponent<UIShopMain>().IsMyShop);
					// Only your own shop gets click handlers; the other prefab's buttons keep
					// whatever the prefab has.
					if (ActionManager.Instance.State.GetSceneComponent<UIShopMain>().IsMyShop)
					{
						UIButton.onClick.Clear();
						int index = i;
						UIButton.onClick.Add(new EventDelegate(delegate ()
						{
							if (ActionManager.Instance.State.GetSceneComponent<UIShopMain>().IsMyShop)
							{
								AbilityInfoShow(ability_data.abilities[index], index);
							}
							GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
						}));

						
						FENNOVO_ExtraButton Btn = Obj.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>();
						Btn.onClick.Clear();
						// A negative ability_data id enables upgrade buttons. Otherwise the button
						// is hidden and the row shortened.
						if (ability_data.id < 0)
						{
							int Num = i;
							int gold_try = item.price.gold;
							int silver_try = item.price.silver;
							// The upgrade queues Shop_Abilities_Upgrade with the skill index after
							// the currency check. An error sound plays when gold or silver is
							// short.
							EventDelegate.Add(Btn.onClick, delegate ()
							{
								if (!PaymentVerificator.CanPay(gold_try, silver_try, 0))
									return;	
								
								if (Player.gold >= gold_try && Player.silver >= silver_try)
								{
								}
								else
								{
									GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.LoginError);
								}
								ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Abilities_Upgrade, Num);
							});

							SetButtonBuy(item.price, Obj.transform.Find("Button"), false, true);
						}
						else
						{
							// This height also sets this row's spacing: at height 300, row i sits
							// at Item.y − i·315.
							if (Btn.gameObject.activeSelf) Btn.gameObject.SetActive(false);
							Obj.GetComponent<UI2DSprite>().height = 300;
						}
					}
				
					//Анимашки процесса кача
					if (ability_data_old != null)
						for (int j = 0; j < ability_data_old.abilities.Length; j++)
							if (ability_data_old.abilities[j] != null && ability_data_old.abilities[j].name == ability_data.abilities[i].name)
							{
								// Old and new skills are matched by name, not by index, and the
								// animation plays only when the level differs.
								if (ability_data_old.abilities[j].level != ability_data.abilities[i].level)
								{
									// All tweens and the upgrade effect start after the same
									// 0.2-second delay, so they play together.
									float add_d = 0.2f;
									GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.TrainParams);
									Obj.transform.Find("Animation2_panel/Animation2").GetComponent<UpgradeAnima>().Play(add_d);
									Obj.transform.Find("Label_bonus").GetComponent<TweenScale>().delay = add_d;
									Obj.transform.Find("Label_name").GetComponent<TweenScale>().delay = add_d;
									Obj.transform.Find("Spr_progress").GetComponent<TweenScale>().delay = add_d;
									Obj.transform.Find("Label_bonus").Find("Label_2").GetComponent<TweenColor>().delay = add_d;
									Obj.transform.Find("Label_name").Find("Label_2").GetComponent<TweenColor>().delay = add_d;
									Obj.transform.Find("Spr_progress").Find("Label").GetComponent<TweenColor>().delay = add_d;

									GeneralPrefs.PlayTweenAnimation(Obj.transform.Find("Label_bonus").GetComponent<TweenScale>());
									GeneralPrefs.PlayTweenAnimation(Obj.transform.Find("Label_name").GetComponent<TweenScale>());
									GeneralPrefs.PlayTweenAnimation(Obj.transform.Find("Spr_progress").GetComponent<TweenScale>());
									GeneralPrefs.PlayTweenAnimation(Obj.transform.Find("Label_bonus").Find("Label_2").GetComponent<TweenColor>());
									GeneralPrefs.PlayTweenAnimation(Obj.transform.Find("Label_name").Find("Label_2").GetComponent<TweenColor>());
									GeneralPrefs.PlayTweenAnimation(Obj.transform.Find("Spr_progress").Find("Label").GetComponent<TweenColor>());
								}
								break;
							}

					Obj.transform.localPosition = Item.transform.localPosition;
					// Single column: the row index is the vertical step and p = 0 centres every
					// row.
					float q = i;
					float p = 0f;

					Obj.transform.localPosition = new Vector3(-Obj.transform.localPosition.x * p, Obj.transform.localPosition.y - q * (Obj.GetComponent<UI2DSprite>().height + V_padding), Obj.transform.localPosition.z);

					col = Obj.transform.localPosition.y;
				}

			Debug.Log(" PType: " + PType.ToString() + " PanelType.Abilities: " + PanelType.Abilities.ToString());
			// The footer is added only on entry, with two frames of scroll reset. A refresh keeps
			// both the footer and the scroll position.
			if (PType != PanelType.Abilities)
			{
				//Описание
				GameObject is_descr_ = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_ability_descr);
				if (!is_descr_.activeSelf) is_descr_.SetActive(true);
				if (ability_data.id < 0)
				{
					is_descr_.transform.Find("Label_descr").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.shop_skills_descr;
				}	
				else
				{
					is_descr_.transform.Find("Label_descr").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.shop_skills_descr;
				}

				is_descr_.transform.localPosition = Item.transform.localPosition;

				Debug.Log("fail descr");
				// Both branches place the footer 235 below the last row.
				if (ActionManager.Instance.State.GetSceneComponent<UIShopMain>().IsMyShop)
				{
					is_descr_.transform.localPosition = new Vector3(0f, col - 235f, is_descr_.transform.localPosition.z);
				}
				else
				{
					is_descr_.transform.localPosition = new Vector3(0f, col - 235f, is_descr_.transform.localPosition.z);
				}

				col = is_descr_.transform.localPosition.y;

				V_reset_times = 2;

				Debug.Log("ISMYSHop " + ActionManager.Instance.State.GetSceneComponent<UIShopMain>().IsMyShop);
			}

			//Определение текущей позиции
			if (!is_grind)
			{
				// Keeps the current scroll offset when coming from another grind, skills or
				// premium view.
				V_y_pos = 0f;
			}
			else
				V_y_pos = Scroll.transform.localPosition.y;

			is_grind = true;

			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 42f;
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 0f;

			// Set after the loop, because the reuse checks read the page type from before this
			// call.
			PType = PanelType.Abilities;

			// Stored so the next call can compare levels.
			ability_data_old = ability_data;
			Debug.Log(PType);
		}

		/// <summary>
		/// Premium data from the previous call. The refresh path compares its offer count with the
		/// new data.
		/// </summary>
		UIShopMain.SetPremiumItem premium_data_last;
		/// <summary>
		/// Timer label inside the premium header, updated by the refresh path.
		/// </summary>
		UILabel premiumTimer;

		/// <summary>
		/// Shows premium offers. When already on this page with the same number of offers, only the
		/// remaining-time label is updated.
		/// </summary>
		public void Init_premium(UIShopMain.SetPremiumItem premium_data)
		{
			// Refresh path: the countdown text changes, or the timer is hidden when premium has
			// run out.
			if (premium_data_last != null && 
				PType == PanelType.Premium && 
				premium_data_last.Prem_list.Count == premium_data.Prem_list.Count)
			{
				if (premium_data.premium_left > 0)
				{
					premiumTimer.text = string.Format(I2.Loc.ScriptLocalization.main_timeLeft, ": " + StringTools.SecondsToLongCooldown(premium_data.premium_left));
					premiumTimer.gameObject.SetActive(true);
				}
				else
				{
					premiumTimer.gameObject.SetActive(false);
				}
				return;
			}

			// Rebuild path, taken on entry or when the number of offers changed.
			Awake();
			SetNull();
			float col = 0f;

			// This label lives outside the table, so SetNull does not remove it.
			if (premium_data.premium_left > 0)
			{
				premium_left_label.text = string.Format(I2.Loc.ScriptLocalization.main_timeLeft, ": " + StringTools.SecondsToLongCooldown(premium_data.premium_left));
				premium_left_label.gameObject.SetActive(true);
			}
			else
			{
				premium_left_label.gameObject.SetActive(false);
			}

			// Header block at the top of the table. The offer grid starts below it, 230 lower than
			// its height plus padding.
			GameObject is_descr_ = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_premium_descr);
			if (!is_descr_.activeSelf) is_descr_.SetActive(true);

			is_descr_.transform.localPosition = Item.transform.localPosition;
			is_descr_.transform.localPosition = new Vector3(0f, is_descr_.transform.localPosition.y, is_descr_.transform.localPosition.z);
			float col_pos_delta = is_descr_.transform.localPosition.y - V_padding - is_descr_.GetComponent<UIWidget>().height - 230f;
			// The header's timer is found by the name of the label outside the table, so both
			// objects must have the same name.
			premiumTimer = is_descr_.transform.Find(premium_left_label.name).GetComponent<UILabel>();

			int id = 0;
			foreach (UIShopMain.PremiumItem item in premium_data.Prem_list)
			{
				GameObject Obj = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_premium);
				if (!Obj.activeSelf) Obj.SetActive(true);

				Obj.transform.Find("Label_name").GetComponent<UILabel>().text = "[919192]" + string.Format(I2.Loc.ScriptLocalization.shop_premium_time, item.time);

				// The first three offers get their own icons, and every later offer reuses the
				// fourth.
				if (id < 3)
					Obj.transform.Find("Spr").GetComponent<UI2DSprite>().sprite2D = Spr_premium_obj[id].sprite2D;
				else
					Obj.transform.Find("Spr").GetComponent<UI2DSprite>().sprite2D = Spr_premium_obj[3].sprite2D;
				
				UIButton UIButton = Obj.transform.Find("Button").GetComponent<UIButton>();
				UIButton.onClick.Clear();
				int Num = item.id;
				int gold_try = item.price.gold;

				EventDelegate.Add(UIButton.onClick, delegate ()
				{
					if (!PaymentVerificator.CanPay(gold_try, 0, 0))
						return;
					
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					if (Player.gold >= gold_try)
					{
						GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.BuyPremium, 0.1f);
					}
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Premium, Num);
				});

				// Premium button caption: a plain "buy" text when premium has run out, otherwise
				// the premium-buy text.
				SetButtonBuy(item.price, Obj.transform.Find("Button"), true, premium_data.premium_left == 0);
				// Runs after SetButtonBuy, so the item's active flag decides visibility even for a
				// zero-price offer.
				Obj.transform.Find("Button").gameObject.SetActive(item.active);

				Obj.transform.localPosition = Item.transform.localPosition;
				// Two-column grid under the header, indexed by offer count.
				float q = id / 2;
				float p = (id - (q * 2f)) * 2f - 1;

				Obj.transform.localPosition = new Vector3(-Obj.transform.localPosition.x * p, col_pos_delta + Obj.transform.localPosition.y - q * (Obj.GetComponent<UI2DSprite>().height + V_padding), Obj.transform.localPosition.z);

				col = Obj.transform.localPosition.y;
				id++;
			}

			//Описание
			is_descr_ = NGUITools.AddChild(Scroll.transform.Find("Table").gameObject, Item_ability_descr);
			if (!is_descr_.activeSelf) is_descr_.SetActive(true);
			is_descr_.transform.localPosition = Item.transform.localPosition;
			// The footer takes the last row's y directly. Its text is set to font size 22.
			is_descr_.transform.localPosition = new Vector3(0f, col, is_descr_.transform.localPosition.z);
			col = is_descr_.transform.localPosition.y;

			UILabel descr_lab = is_descr_.transform.Find("Label_descr").GetComponent<UILabel>();
			descr_lab.fontSize = 22;
			descr_lab.text = I2.Loc.ScriptLocalization.shop_premium_descr;

			//Определение текущей позиции
			if (!is_grind)
			{
				V_y_pos = 0f;
			}
			else
				V_y_pos = Scroll.transform.localPosition.y;

			V_reset_times = 2;
			is_grind = true;

			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 42f;
			Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 100f;

			// A rebuild while already on the premium page keeps the scroll position.
			if (PType == PanelType.Premium)
			{
				is_reset_pos = false;
			}
			else
			{
				PType = PanelType.Premium;
			}

			premium_data_last = premium_data;
		}

		/// <summary>
		/// Shows gold packages copied from the gold screen. If it is already shown, nothing is
		/// rebuilt and the scroll position is kept.
		/// </summary>
		public void Init_gold()
		{
			if (PType == PanelType.Gold)
			{
				is_reset_pos = false;
			}
			else
			{
				Awake();
				SetNull();

				// UIGold fills the table itself, and this class adds no rows.
				ActionManager.Instance.State.GetSceneComponent<GameCore.UI.Gold.UIGold>().DuplicateitemsToParent(Scroll.transform.Find("Table").gameObject);

				Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_up = 42f;
				Scroll.GetComponent<FENNOVO_panel_drag_scroller>().Add_space_down = 100f;

				PType = PanelType.Gold;
				is_reset_pos = true;
				// One more frame of forced positioning than the other pages.
				V_reset_times = 3;
			}
		}

		/// <summary>
		/// Shows the given text as a tooltip over the main shop background.
		/// </summary>
		public void BetterRuneBought(string text)
		{
			GameCore.UI.Tooltip.UITooltip.Show(text, MainScr.BackGround.transform, 0f, -25f);
		}

		/// <summary>
		/// Fills a buy button with one price. Gold takes priority over silver, and an old price
		/// shows a struck-through second price. prem and buy_prem_op only change the caption.
		/// </summary>
		public void SetButtonBuy(UIShopMain.PriceClass price, Transform Button, bool prem, bool buy_prem_op)
		{
			// A price of zero in both currencies hides the button and leaves it untouched.
			if (price.gold == 0 && price.silver == 0)
			{
				Button.gameObject.SetActive(false);
				return;
			}

			if (!Button.gameObject.activeSelf) Button.gameObject.SetActive(true);

			
			// Only premium buttons get their caption rewritten.
			if (prem) 
			{
				Button.Find("Label").GetComponent<UILabel>().text = buy_prem_op ? I2.Loc.ScriptLocalization.shop_buy : I2.Loc.ScriptLocalization.shop_premium_buy;
			}

			// Gold at or below 0 falls to the silver branch, even when silver is also 0 because of
			// negative gold.
			if (price.gold > 0)
			{
				Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = transform.parent.GetComponent<UIShopMain>().Spr_gold;
				Button.Find("Positioner").Find("Label").GetComponent<UILabel>().text = price.gold.ToString();

				// A discount hides the plain caption and shows the old price with a strike line.
				if (price.old_gold > 0)
				{
					GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, false);
					GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, true);
					GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, true);
					Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = transform.parent.GetComponent<UIShopMain>().Spr_gold;
					Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_gold.ToString();
				}
				else
				{
					GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, true);
					GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, false);
					GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, false);
				}
			}
			else
			{
				Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = transform.parent.GetComponent<UIShopMain>().Spr_silver;
				Button.Find("Positioner").Find("Label").GetComponent<UILabel>().text = price.silver.ToString();

				if (price.old_silver > 0)
				{
					GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, false);
					GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, true);
					GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, true);
					Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = transform.parent.GetComponent<UIShopMain>().Spr_silver;
					Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_silver.ToString();
				}
				else
				{
					GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, true);
					GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, false);
					GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, false);
				}
			}

			// Both positioners re-lay out after their icon and text change.
			Button.Find("Positioner").GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();
			Button.Find("Positioner 2").GetComponent<RIU_widget_positioner>().UpdatePos();
		}

		/// <summary>
		/// Destroys every child of the table. The destruction finishes at the end of the frame, so
		/// the old rows stay findable until then.
		/// </summary>
		void SetNull()
		{
			foreach (Transform el in Scroll.transform.Find("Table"))
			{
				Destroy(el.gameObject);
			}
		}

		/// <summary>
		/// Format strings for each skill's effect by index, with {0} as the value slot.
		/// </summary>
		private string GetEffectsString(int num)
		{
			switch (num)
			{
				case 0: return I2.Loc.ScriptLocalization.skill_rageDescr;
				case 1: return I2.Loc.ScriptLocalization.skill_punchDescr;
				case 2: return I2.Loc.ScriptLocalization.skill_blockDescr;
				case 3: return I2.Loc.ScriptLocalization.skill_protectDescr;
				case 4: return I2.Loc.ScriptLocalization.shop_skills_time;
				case 5: return I2.Loc.ScriptLocalization.Get("skill.healing") + " {0}";

				default: return string.Empty;
			}
		}

		/// <summary>
		/// Fills and opens the skill info popup: name, level, stat bonus, effect, next-level
		/// preview and a buy button with its price.
		/// </summary>
		private void AbilityInfoShow(UIShopMain.AbilityItem item, int index)
		{
			Transform bgdTransform = screen_ability_info.transform.Find("TweenScale").Find("background");
			UILabel nameLabel = bgdTransform.Find("title_background/name").GetComponent<UILabel>();
			UILabel levelLabel = bgdTransform.Find("stat_block/label_level").GetComponent<UILabel>();
			UILabel statBonusLabel = bgdTransform.Find("stat_block/label_stat_bonus").GetComponent<UILabel>();
			UILabel skillBonusLabel = bgdTransform.Find("stat_block/label_skill_bonus").GetComponent<UILabel>();
			UILabel chanceLabel = bgdTransform.Find("stat_block/label_chance").GetComponent<UILabel>();
			Transform infoBlock = bgdTransform.Find("stat_block");
			UI2DSprite spr = bgdTransform.Find("Ico").GetComponent<UI2DSprite>();
			FENNOVOLabel buyBtnLabel = bgdTransform.Find("BottomAnchor/Button_buy_it").Find("fennovo_label").GetComponent<FENNOVOLabel>();
			FENNOVO_ExtraButton buyBtn = bgdTransform.Find("BottomAnchor/Button_buy_it").GetComponent<FENNOVO_ExtraButton>();
			UILabel nextLevelLabel = bgdTransform.Find("next_level_label").GetComponent<UILabel>();
			nameLabel.text = item.name;
			// The level template gets the coloured current level as {0} and the maximum as {1}.
			levelLabel.text = string.Format("[bfbfbf]" + I2.Loc.ScriptLocalization.skill_level, "[-]" + item.level + "[bfbfbf]", item.level_max);
			string statText = "[bfbfbf]" + I2.Loc.ScriptLocalization.main_bonus + ": ";
			if (index < 2)
				statText += I2.Loc.ScriptLocalization.main_stats_strength;
			else if (index < 4)
				statText += I2.Loc.ScriptLocalization.main_stats_defense;
			else
				statText += I2.Loc.ScriptLocalization.main_stats_health;
			statText += string.Format("[-][ffffff] +{0}[-]", item.bonus);
			statBonusLabel.text = statText;
			// Help text comes from the localized description keyed by skill index.
			help_label.text = GetSkillDescriptionById(index);

			// Skills 0 to 3 show a fixed 10% chance and a percentage effect. Skills 4 and 5 show
			// duration or heal, hide the chance line and move the stat block down.
			if (index < 4)
			{
				chanceLabel.text = string.Format("[bfbfbf]" + I2.Loc.ScriptLocalization.shop_skills_chance, "[-][ffffff]10" + I2.Loc.ScriptLocalization.Get("%") + "[-]");
				skillBonusLabel.text = string.Format("[bfbfbf]" + GetEffectsString(index), ": [-][ffffff]" + item.percent + I2.Loc.ScriptLocalization.Get("%") + "[-]");
				infoBlock.transform.localPosition = new Vector3(17f, 34f, 0f);
			}
			else if (index == 4 || index == 5)
			{
				// Skill 4 shows a duration in long seconds, and skill 5 shows a heal amount.
				if (index == 4)
				{
					skillBonusLabel.text = string.Format("[bfbfbf]" + I2.Loc.ScriptLocalization.shop_skills_time, string.Format("[-][ffffff]{0} " + I2.Loc.ScriptLocalization.main_time_secondsLong + ".[-]", item.percent));

				}
				else
				{
					skillBonusLabel.text = string.Format("[bfbfbf]" + I2.Loc.ScriptLocalization.Get("skill.healing") + ": {0}", string.Format("[-][ffffff]{0}[-]", item.heal));

				}
				chanceLabel.text = string.Empty;
				infoBlock.transform.localPosition = new Vector3(17f, 17f, 0f);
			}

			// The next-level preview appears only below maximum level. It combines the next stat
			// bonus with the lower-case effect text for the same index.
			if (item.level != item.level_max)
			{
				if (index < 2)
				{
					// The "+bonus_next" value fills {0}, and the formatted effect fills the
					// appended {1}.
					nextLevelLabel.text = string.Format(I2.Loc.ScriptLocalization.main_stats_strengthTo + ", {1}", "[-][ffffff]+" + item.bonus_next.ToString() + "[-][defd7f]",
						string.Format(GetEffectsString(index).ToLower(), "[-][ffffff] " + item.percent_next + I2.Loc.ScriptLocalization.Get("%")));
				}
				else
				if (index < 4)
				{
					nextLevelLabel.text = string.Format(I2.Loc.ScriptLocalization.main_stats_defenseTo + ", {1}", "[-][ffffff]+" + item.bonus_next.ToString() + "[-][defd7f]",
						string.Format(GetEffectsString(index).ToLower(), "[-][ffffff] " + item.percent_next + I2.Loc.ScriptLocalization.Get("%")));
				}
				else
				if (index < 5)
				{
					nextLevelLabel.text = string.Format(I2.Loc.ScriptLocalization.main_stats_healthTo + ", {1}", "[-][ffffff]+" + item.bonus_next.ToString() + "[-][defd7f]",
						string.Format(GetEffectsString(index).ToLower(), "[-][ffffff] " + item.percent_next + I2.Loc.ScriptLocalization.main_time_secondsLong + "."));
				}
				else
				{
					nextLevelLabel.text = string.Format(I2.Loc.ScriptLocalization.main_stats_healthTo + ", {1}", "[-][ffffff]+" + item.bonus_next.ToString() + "[-][defd7f]",
						string.Format(GetEffectsString(index).ToLower(), "[-][ffffff] " + item.heal_next + "."));
				}
				// Wraps the preview in the "becomes" template.
				nextLevelLabel.text = string.Format("[defd7f]" + I2.Loc.ScriptLocalization.shop_skills_become, nextLevelLabel.text);
			}
			else
			{
				nextLevelLabel.text = string.Empty;
			}

			spr.sprite2D = Spr_abilities_obj[index].sprite2D;
			buyBtn.gameObject.SetActive(true);
			buyBtn.labelTop.GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.shop_skills_buy;
			// Gold is shown first, then silver. With neither, the buy button is hidden.
			if (item.price.gold > 0)
			{
				buyBtn.labelBottom.GetComponent<FENNOVO_WidgetPositioner>().typeOfIcon = FENNOVO_WidgetPositioner.IconType.Gold;
				buyBtn.labelBottom.GetComponent<FENNOVO_WidgetPositioner>().labelPost.text = item.price.gold.ToString();
			}
			else
			if (item.price.silver > 0)
			{
				buyBtn.labelBottom.GetComponent<FENNOVO_WidgetPositioner>().typeOfIcon = FENNOVO_WidgetPositioner.IconType.Silver;
				buyBtn.labelBottom.GetComponent<FENNOVO_WidgetPositioner>().labelPost.text = item.price.silver.ToString();
			}
			else
			{
				buyBtn.gameObject.SetActive(false);
			}
			buyBtn.labelBottom.GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();
			int item_id = index;
			int gold_try = item.price.gold;
			int silver_try = item.price.silver;
			// Cleared first because the popup is shared, so one handler must not pile up per
			// opening.
			buyBtn.onClick.Clear();
			// After the currency check, this queues the upgrade for this skill index and closes
			// the popup. The error sound plays when gold or silver is short.
			EventDelegate.Add(buyBtn.onClick, delegate ()
				{
					if (!PaymentVerificator.CanPay(gold_try, silver_try, 0))
						return;

					if (Player.gold >= gold_try && Player.silver >= silver_try)
						GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					else
					{
						GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.LoginError);
					}
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Abilities_Upgrade, item_id);
					GeneralPrefs.SetObjActive(screen_ability_info.gameObject, false);
				});
			// Opened last, after all its text is filled in.
			GeneralPrefs.SetObjActive(screen_ability_info.gameObject, true);
		}

		/// <summary>
		/// Closes the skill popup without any sound.
		/// </summary>
		public void AbilityInfoClose()
		{
			GeneralPrefs.SetObjActive(screen_ability_info.gameObject, false);
		}

		/// <summary>
		/// Fills and opens the rune info popup, whose buy button queues Shop_Rune for the given
		/// item and rune ids.
		/// </summary>
		private void RuneInfoShow(UIShopMain.RuneItem item, int item_id, int rune_id)
		{
			Transform bgdTransform = screen_rune_info.transform.Find("TweenScale").Find("background");
			UILabel nameLabel = bgdTransform.Find("title_background/name").GetComponent<UILabel>();
			UILabel descLabel = bgdTransform.Find("label_desc").GetComponent<UILabel>();
			UI2DSprite spr = bgdTransform.Find("rune_root/Ico").GetComponent<UI2DSprite>();
			FENNOVOLabel buyBtnLabel = bgdTransform.Find("Button_buy_it/fennovo_label").GetComponent<FENNOVOLabel>();
			FENNOVO_ExtraButton buyBtn = bgdTransform.Find("Button_buy_it").GetComponent<FENNOVO_ExtraButton>();
			spr.sprite2D = Spr_runes_obj[item.id - 1].sprite2D;
			// The icon is drawn at 1.4 times the sprite's native rect and placed at the rune's
			// offset.
			spr.width = (int)(spr.sprite2D.rect.width * 1.4f);
			spr.height = (int)(spr.sprite2D.rect.height * 1.4f);
			spr.transform.localPosition = PosDelta_runes[item.id - 1];
			buyBtn.onClick.Clear();
			int gold_try = item.price.gold;
			// The handler checks gold only and ignores silver, queues the purchase, then closes
			// the popup.
			EventDelegate.Add(buyBtn.onClick, delegate ()
				{
					if (!PaymentVerificator.CanPay(gold_try, 0, 0))
						return;

					if (Player.gold >= gold_try)
					{
						GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					}
					else
					{
						GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
					}
					ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Rune, item_id, rune_id);
					GeneralPrefs.SetObjActive(screen_rune_info, false);
				});
			buyBtn.gameObject.SetActive(true);
			buyBtn.labelTop.GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.Get("clan.build.buy");
			if (item.price.gold > 0)
			{
				buyBtn.labelBottom.GetComponent<FENNOVO_WidgetPositioner>().typeOfIcon = FENNOVO_WidgetPositioner.IconType.Gold;
				buyBtn.labelBottom.GetComponent<FENNOVO_WidgetPositioner>().labelPost.text = item.price.gold.ToString();
			}
			else
			if (item.price.silver > 0)
			{
				buyBtn.labelBottom.GetComponent<FENNOVO_WidgetPositioner>().typeOfIcon = FENNOVO_WidgetPositioner.IconType.Silver;
				buyBtn.labelBottom.GetComponent<FENNOVO_WidgetPositioner>().labelPost.text = item.price.silver.ToString();
			}
			else
			{
				buyBtn.gameObject.SetActive(false);
			}

			// The name and the description both use the rune's id; the bonus fills the first slot
			// of the description template.
			nameLabel.text = StringTools.GetRuneName(item.id - 1);
			descLabel.text = string.Format("[bfbfbf]" + I2.Loc.ScriptLocalization.runes_descr, "[FFFFFF]" + item.bonus.ToString(), "[bfbfbf]", "[bfbfbf]");
			GeneralPrefs.SetObjActive(screen_rune_info, true);
		}

		/// <summary>
		/// Plays the close sound and hides the rune popup.
		/// </summary>
		public void RuneInfoClose()
		{
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.Close);
			GeneralPrefs.SetObjActive(screen_rune_info, false);
		}

		/// <summary>
		/// Page shown by the panel. Null, set by NullStat and OnDisable, makes the next Init call
		/// rebuild the page.
		/// </summary>
		private enum PanelType
		{
			Null = 0,
			Main = 1,
			ChooseQuality = 2,
			ChooseSet = 3,
			MifrilChooseItem = 4,
			RuneChooseItem = 5,
			Rune = 6,
			Abilities = 7,
			Grind = 8,
			Premium = 9,
			Gold = 10,
		}
	}
}
