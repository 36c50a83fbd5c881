/*
 * Runs one shop window that switches between category screens: main, item sets, amulet, training,
 * grind, runes, Mifril, abilities, premium and gold. Each public Set_* entry calls Awake, resets
 * the view with SetNull, records the SceneType and sets the heading. It then fills one sub-scene
 * with the given data, wires the back button and sizes the pager. SetBackCommon and the static
 * last_id let a screen opened from outside the shop send its close button elsewhere, and
 * is_back_satted stops Awake from undoing that binding. Update watches SceneType changes to time
 * seller messages in the speak bubble, and the nested classes only carry each screen's data.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.UI.Common;
using GameCore.Data;
using GameCore.UI.Gold;
using GameCore.UI.Fight;
using GameCore.UI.CommonPanel;
using GameCore.Tools;
using GameCore.Common;
using GameCore.UI.SpeakBubble;
using I2.Loc;


namespace GameCore.UI.ShopMain
{
	public class UIShopMain : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Cache behind inst, filled lazily from the current scene state on first access.
        /// </summary>
        private static UIShopMain instValue = null;
        public Color GreenLabelUp;
        /// <summary>
        /// Static switches shared across the program; in this class only Is_on_to_off writes them,
        /// clearing all five together.
        /// </summary>
        public static bool Is_grind_on, Is_rune_on, Is_premium_on, Is_ability_on, Is_amulet_on;

        /// <summary>
        /// SetNull clears this first, then each Set_* method that computes a sale flag assigns it
        /// afterwards, so the order of those two steps matters. Update reads it to swap the seller
        /// message for the literal promo text. The main, Mifril, gold and single-item screens never
        /// assign it, so it stays false there.
        /// </summary>
        public static bool isPromoSaleCategory;
        public GameObject objPromoSaleBelt;
        public GameObject Footer_Mifril;

        /// <summary>
        /// Category names for the main screen, handed to Scene_main.Init by Set and kept in
        /// panel_data_SetMainStore.
        /// </summary>
        public class SetMainStore
        {
            public List< string >       Categories = new List<string>();
            public List< string >       PromoSaleCategories = new List<string>();
        }

        /// <summary>
        /// Wraps a list of SetData; Set_sets and Set_set_num each store one so Back_To_Qulitys and
        /// Back_To_Sets can rebuild those screens later.
        /// </summary>
        public class Data_SetData
        {
            public int          quality;
            public List<SetData> sets = new List<SetData>();
        }
		public class SetData
		{
			public int          id;
			public string       name;
			public bool			disabled;
			public bool			notification;
			public string		desc;
			public int          quality;
			public bool         isPromoSale;
		}
		
		/// <summary>
		/// Set_set_items builds its heading from items[0].quality, so items needs at least one
		/// entry by the time it reaches that method.
		/// </summary>
		public class SetItemsData
		{
            public int V_chest_free_space;
            public int          id;
            public int          type_id;
            public string       name;
			public string		avatar;
			public string		desc;
			public bool         isPromoSale;

			public PriceClass	price = new PriceClass();
			
			public List< SetItemsData_items > items = new List<SetItemsData_items>();			
		}

		public class SetItemsData_items
		{
			public int		id;
			public int		level;
			public int		level_max;
			public string	name;
			public int		place;
			public int		quality;
			public int		best;
			public int		strength;
			public int		health;
			public int		defense;
			public bool     isPromoSale;

			public PriceClass	price = new PriceClass();
		}
        /// <summary>
        /// An id of -1 makes SetBackCommon keep a back button that returns to the shop main screen;
        /// is_upgraded makes Set_amulet call UpgradeAmulet instead of Init_amulet.
        /// </summary>
        public class SetAmuletData
        {
            public int  id = -1;
            public bool is_upgraded;

            public int quality_current;

            public int stat_bonus;
            public int silver_bonus;
            public int exp_bonus;

            public int quality_max;

            public int upgraded_stat;
            public int upgraded_silver;
            public int upgraded_exp;

            public int                  require_level;
            public int                  best;
            public int quality_player;
            public bool                 isPromoSale;

			public PriceClass	price = new PriceClass();
        }
		public class SetTriningData
		{
			public int	id = -1;

			/// <summary>
			/// Three slots that may arrive null; Set_training replaces each null slot with an empty
			/// TrainingPar before passing the data on.
			/// </summary>
			public TrainingPar[]        Par = new TrainingPar[3];
			
			public SetTriningData ()
			{
			}

            /// <summary>
            /// True when any of the first three slots is non-null and flagged; null slots are
            /// skipped, so an all-null array yields false.
            /// </summary>
            public bool         isPromoSale
            {
                get
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (Par[i] != null && Par[i].isPromoSale)
                            return true;
                    }
                    return false;
                }
            }
		}
		public class TrainingPar
		{
			public int	value;
			public int	level;
			public int	level_max;
			public bool isPromoSale;

			public PriceClass    price = new PriceClass();
		}
        public class SetGrindData
        {
            public List<GrindItem> items = new List<GrindItem>();
            /// <summary>
            /// True as soon as one grind item is flagged; an empty list yields false.
            /// </summary>
            public bool         isPromoSale
            {
                get
                {
                    foreach (GrindItem item in this.items)
                    {
                        if (item.isPromoSale)
                            return true;
                    }
                    return false;
                }
            }
        }

		public class ItemMifrilStats
		{
			public List<GrindItem> oldnewItem = new List<GrindItem>();
			
		}

        public class GrindItem
        {
            public int      id;
			public int      item_id;
			public int      level;
			public int      level_max;
			public int      ore_point;
			public int      points;
			public int      points_next;
			public int      quality;
			public int      rune_id;
			public int      rune_bonus;
			public int      slot_id;
			public int      sum_stats;
            public int      total_bonus;
            public int      grind;
            public bool     isPromoSale = false;

			public string	name = string.Empty;

			public PriceClass	price = new PriceClass();
        }
        public class SetRuneData
        {
            public bool         is_buy;
			public int	id = -1;

            public GrindItem Item = new GrindItem();
			public List<RuneItem> Rune_list = new List<RuneItem>();
            /// <summary>
            /// Checks only Rune_list, not Item, so a flagged Item alone does not mark the rune
            /// screen as on sale.
            /// </summary>
            public bool         isPromoSale
            {
                get
                {
                    foreach (RuneItem item in this.Rune_list)
                    {
                        if (item.isPromoSale)
                            return true;
                    }
                    return false;
                }
            }
        }

        public class RuneItem
        {
            public int          id;
            public int          bonus;
			public bool         isPromoSale;

			public string	name = string.Empty;

			public PriceClass	price = new PriceClass();
        }
        
        /// <summary>
        /// Each purchasable data class starts with its own empty PriceClass instance.
        /// </summary>
        public class PriceClass
        {
            public int  gold;
            public int  silver;
            public int  old_gold;
            public int  old_silver;
        }
		
		public class SetAbilityItem
		{
			public int						id = -1;
            /// <summary>
            /// Six slots that may stay null; isPromoSale skips null entries.
            /// </summary>
            public AbilityItem[]            abilities = new AbilityItem[6];
			public bool isPromoSale
            {
                get
                {
                    foreach (AbilityItem item in this.abilities)
                    {
                        if (item != null && item.isPromoSale)
                            return true;
                    }
                    return false;
                }
            }
		}
        public class AbilityItem
        {
            public int          level;
            public int          level_max;
			public int			bonus;
			public int			percent;
			public int			heal;
			public int			heal_next;
			public int			bonus_next;
			public int			percent_next;
            public bool         isPromoSale;

			public string	name = string.Empty;
			public string	desc = string.Empty;

			public PriceClass	price = new PriceClass();
        }


		
		public class SetPremiumItem
		{
            public int          premium_left;
            public List<PremiumItem> Prem_list = new List<PremiumItem>();
            /// <summary>
            /// True if any premium option is flagged; an empty Prem_list yields false.
            /// </summary>
            public bool isPromoSale
            {
                get
                {
                    foreach (PremiumItem item in this.Prem_list)
                    {
                        if (item.isPromoSale)
                            return true;
                    }
                    return false;
                }
            }
		}

        public class PremiumItem
        {
			public int	   id;
			public bool    isPromoSale;

			public string  time = string.Empty;
			public PriceClass   price = new PriceClass();
			public bool	active = true;
        }



        /// <summary>
        /// Fetches the UIShopMain component from the current scene state whenever the cache is
        /// null. UnityEngine.Object's equality override also treats a destroyed component as null,
        /// so a destroyed instance is looked up again.
        /// </summary>
        public static UIShopMain inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIShopMain>();
                }
                return instValue;
            }
        }

        /// <summary>
        /// Holds the profile_id last passed to SetBackCommon. Set resets it to -1, and
        /// Set_rune_store reuses any other value as its exit. For example, Set_ability_store with
        /// id 7 leaves 7 here, so a later Set_rune_store calls SetBackCommon(7).
        /// </summary>
        public static int last_id = -1;

        public GameObject BackGround;
		public UIWidget BackGround_alpha;

        public Transform Tr_main_panel;
        public UILabel Label_main;
        public UI2DSprite Sprite_main;

        public UIButton Button_close;
        public UIButton Button_back;

        /// <summary>
        /// Enables the seller messages in Update and chooses the amulet heading variant.
        /// </summary>
        public bool IsMyShop = false;

        public UIShopMain_main Scene_main;
        public UIShopMain_sets Scene_sets;
        public UIShopMain_amulet Scene_amulet;
        public UIShopMain_training Scene_training;
        public UIShopMain_Premium Scene_premium;

        public UIShopMain_paging Paging;

        public GameObject Obj_gradient;

        public UnityEngine.Sprite Spr_gold;
		public UnityEngine.Sprite Spr_silver;

        /// <summary>
        /// Returns whether the shop object is active. When isClose is true it also dismisses
        /// exactly one layer per call, checked from innermost to outermost: set preview, item
        /// panel, item info, ability info and rune info. If none of those is open, it presses the
        /// back button if visible, otherwise the close button.
        /// </summary>
        public static bool CheckShown (bool isClose)
        {
            if (inst.gameObject.activeSelf)
            {
                if (inst.gameObject.activeSelf)
                {
                    if (isClose)
                    {
                        if (inst.Scene_sets.showSets.hideObject.activeSelf)
                        {
                            inst.Scene_sets.showSets.InitHide();
                        }
                        else if (inst.Scene_main.ShowItemPanel.gameObject.activeSelf)
                        {
                            inst.Scene_main.ShowItemPanel.Hide();
                        }
                        else if (inst.Scene_sets.screen_item_info.activeSelf)
                        {
                            GeneralPrefs.SetObjActive(inst.Scene_sets.screen_item_info, false);
                        }
                        else if (inst.Scene_main.screen_ability_info.activeSelf)
                        {
                            GeneralPrefs.SetObjActive(inst.Scene_main.screen_ability_info, false);
                        }
                        else if (inst.Scene_main.screen_rune_info.activeSelf)
                        {
                            GeneralPrefs.SetObjActive(inst.Scene_main.screen_rune_info, false);
                        }
                        else if (inst.Button_back.gameObject.activeSelf)
                        {
                            EventDelegate.Execute(inst.Button_back.onClick);
                        }
                        else
                        {
                            EventDelegate.Execute(inst.Button_close.onClick);
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Clears all five static category switches at once.
        /// </summary>
        public static void Is_on_to_off()
        {
            Is_grind_on = false;
            Is_rune_on = false;
            Is_premium_on = false;
            Is_ability_on = false;
            Is_amulet_on = false;
        }

        /// <summary>
        /// Определение сцены
        /// </summary>
        public enum SceneType
        {
            Null = 0,
            Main,
            Sets,
            Set_Num,
			Set_store,
            Set_store_one_item,
			Amulet,
            Training,
            Grind,
			Rune_items,

			Mifril_items,
            Rune_runes,
			Ability,
            Premium,
            Gold,
        }
        /// <summary>
        /// ThisType starts as Main while LastType defaults to Null, so the first Update sees a
        /// change and arms the message timer.
        /// </summary>
        private SceneType ThisType = SceneType.Main;
        private SceneType LastType;
        public SceneType GetThisType
        {
            get { return ThisType; }
        }

		/// <summary>
		/// Marked NonSerialized, so Unity never saves it with the component; OnDisable sets it back
		/// to zero.
		/// </summary>
		[System.NonSerialized]
		public Vector3 lastMainScrollPosition = Vector3.zero;
		/// <summary>
		/// Seconds left before Update asks for a seller message; at or below zero no message is
		/// pending.
		/// </summary>
		private float timerBeforeShowMessage = 1f;
        UnityEngine.Random rnd = new UnityEngine.Random ();
        public FENNOVO_SpeakBubbleField speakBubble;

        public SetMainStore panel_data_SetMainStore;

        /// <summary>
        /// panel_data_SetData backs Back_To_Sets and panel_data_SetsQuality backs Back_To_Qulitys.
        /// Each is replaced by the matching Set method and not cleared in this class.
        /// </summary>
        public Data_SetData panel_data_SetData;
        public Data_SetData panel_data_SetsQuality;

        /// <summary>
        /// Для обработки OnAwake
        /// </summary>
        private bool is_awaked = false;

        /// <summary>
        /// Time.time of the last accepted back press; every back handler ignores presses within 0.5
        /// seconds of it, while close handlers do not check it.
        /// </summary>
        private float LastPressTime = 0;

		/// <summary>
		/// Kept so strMessagesAmulet and strMessagesPremium can build their text in Update, long
		/// after the Set_* call has returned.
		/// </summary>
		SetAmuletData amulet_data_remembered;
        SetPremiumItem premium_data_remembered;

        /// <summary>
        /// Every Set_* method calls this just before SetNull, so it still sees the previous
        /// screen's is_back_satted. If that flag is set, the early return keeps the close handler
        /// SetBackCommon installed. Otherwise the close button is rebound to play the close sound
        /// and request the main menu. Linking Scene_main to this component happens only on the
        /// first pass.
        /// </summary>
        private void Awake()
        {
            if (is_back_satted)
                return;
            // Cleared before adding because this runs on every screen change; without the clear,
            // each call would stack another main-menu handler.
            Button_close.onClick.Clear();
            EventDelegate.Add(Button_close.onClick, () =>
            {
                AudioManager.PlaySound(AudioManager.SoundList.Close);
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            });

            if (is_awaked)
                return;
            is_awaked = true;

            Scene_main.MainScr = this;
        }
        private void Disable()
        {
            SetNull();
        }

        public void Set(SetMainStore data)
        {
			// With last_id reset on the main screen, a following Set_rune_store binds back to
			// the rune item list.
			last_id = -1;
            // Refreshes the common panel's notification state each time the main screen is built.
            ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().CheckNotif();
            panel_data_SetMainStore = data;
			
			Awake();
            SetNull();
            ThisType = SceneType.Main;
            Label_main.text = ScriptLocalization.shop_category_main;
            Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
            Scene_main.Init(data);
            Button_back.gameObject.SetActive(false);
            // On the main screen the back button is hidden and its handler only updates
            // LastPressTime.
            Button_back.onClick.Clear();
            EventDelegate.Add(Button_back.onClick, () =>
                {
                    if (Time.time - LastPressTime > 0.5f)
                    {
                        LastPressTime = Time.time;
                    }
                });

            Obj_gradient.SetActive(true);
            // The second argument is the page count for the pager; the main, sets-quality and gold
            // screens all pass two.
            Paging.SetPaging(Scene_main.Scroll, 2);
        }
		
		
        /// <summary>
        /// Stores the list so Back_To_Qulitys can rebuild this screen, then shows it with a back
        /// button that returns to the shop main screen.
        /// </summary>
        public void Set_sets(List<SetData> sets_data)
        {            
            panel_data_SetsQuality = new Data_SetData();
            panel_data_SetsQuality.sets = sets_data;
            Awake();
            SetNull();
            ThisType = SceneType.Sets;
            UIShopMain.isPromoSaleCategory = UIShopMain_main.isClothPromoSale;
            Label_main.text = ScriptLocalization.shop_category_items;
            Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
            Scene_main.Init_SetsMain(sets_data);
            Button_back.gameObject.SetActive(true);
            Button_back.onClick.Clear();
            EventDelegate.Add(Button_back.onClick, () =>
                {
                    if (Time.time - LastPressTime > 0.5f)
                    {
                        Back_To_Main();
                        LastPressTime = Time.time;
                    }
                });

            Obj_gradient.SetActive(true);
            Paging.SetPaging(Scene_main.Scroll, 2);
        }
		
		
        /// <summary>
        /// Stores the list for Back_To_Sets and pages two sets at a time. (Count+1)/2 rounds up, so
        /// five sets give three pages and an empty list gives zero.
        /// </summary>
        public void Set_set_num(List<SetData> sets_data)
        {
            panel_data_SetData = new Data_SetData();
            panel_data_SetData.sets = sets_data;
            Awake();
            SetNull();
            ThisType = SceneType.Set_Num;
            UIShopMain.isPromoSaleCategory = UIShopMain_main.isClothPromoSale;
            Label_main.text = ScriptLocalization.shop_category_items;
            Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
            Scene_main.Init_Sets(sets_data);
            Button_back.gameObject.SetActive(true);
            Button_back.onClick.Clear();
            EventDelegate.Add(Button_back.onClick, () =>
                {
                    if (Time.time - LastPressTime > 0.5f)
                    {
                        Back_To_Qulitys();
                        LastPressTime = Time.time;
                    }
                });

            Obj_gradient.SetActive(true);
            Paging.SetPaging(Scene_main.Scroll, (sets_data.Count+1)/2);
        }
		
		
        /// <summary>
        /// The heading is the rarity colour tag for the first item's quality followed by the set
        /// name. An empty items list makes the List indexer throw here.
        /// </summary>
        public void Set_set_items(SetItemsData items_data)
        {
            Awake();
            SetNull();
            ThisType = SceneType.Set_store;
            UIShopMain.isPromoSaleCategory = items_data.isPromoSale;
            GeneralPrefs.SetObjActive(objPromoSaleBelt, items_data.isPromoSale);
            Label_main.text = StringTools.GetRarityColor_string(items_data.items[0].quality, true) + items_data.name;
            Label_main.color = Color.white;
			Sprite_main.width = 500;
            Scene_sets.gameObject.SetActive(true);
            Scene_sets.Init_set_store(items_data);
            Scene_main.NullStat();
            Button_back.gameObject.SetActive(true);
            Button_back.onClick.Clear();
            EventDelegate.Add(Button_back.onClick, () =>
                {
                    if (Time.time - LastPressTime > 0.5f)
                    {
                        Back_To_Sets();
                        LastPressTime = Time.time;
                    }
                });

            Obj_gradient.SetActive(true);
            Paging.SetPaging(Scene_main.Scroll, 4);
        }
		
		/// <summary>
		/// Shows a single item opened from outside the shop. Scene_main survives SetNull, and
		/// SetBackCommon(-2) hides the back button and points close at the fast profile request.
		/// </summary>
		public void Set_set_items_one_item(SetItemsData_items item_data)
		{
			Awake();
			SetNull(Scene_main.gameObject);
			ThisType = SceneType.Set_store_one_item;
			Label_main.text = item_data.name;
			Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
			Scene_sets.Init_set_store(item_data);
			Button_back.gameObject.SetActive(true);
			Button_back.onClick.Clear();
			SetBackCommon (-2); // -2 = назад в рюкзак
			Obj_gradient.SetActive(true);
			Paging.SetPaging(Scene_main.Scroll, 0);
			
			
		}
		
		
		/// <summary>
		/// Only the single-item screen reacts to a purchase, by requesting the profile screen; all
		/// other screens ignore it.
		/// </summary>
		public void ItemBoughtSuccess()
		{
			if (ThisType==SceneType.Set_store_one_item) {
			
				ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain);

			
			}
		}

		
	    /// <summary>
	    /// Remembers the data for the amulet speak message, then lets SetBackCommon route the exit
	    /// by amulet id. An id of -1 keeps a back button to the main screen, while other ids hide
	    /// it and reroute close. Gradient and pager are hidden for this screen.
	    /// </summary>
	    public void Set_amulet(SetAmuletData amulet_data)
		{
            amulet_data_remembered = amulet_data;

			Awake();
			SetNull();
			ThisType = SceneType.Amulet;
            UIShopMain.isPromoSaleCategory = amulet_data.isPromoSale;
            GeneralPrefs.SetObjActive(objPromoSaleBelt, amulet_data.isPromoSale);

			
			Log.Write("is_upgraded = {0}, require_level = {1}, price = {2}", amulet_data.is_upgraded, amulet_data.require_level, amulet_data.price);

            if (IsMyShop)
            {
                Label_main.text = ScriptLocalization.shop_category_amuletMy;
            }
            else
            {
			    Label_main.text = ScriptLocalization.shop_category_amulet;
            }
			Label_main.color = new Color32 (199, 158, 72, 255);			
			Sprite_main.width = 500;
			Scene_main.NullStat();
			SetBackCommon (amulet_data.id);
			
			Obj_gradient.SetActive(false);
            Paging.gameObject.SetActive(false);
            
            if (amulet_data.is_upgraded)
            {
				Scene_amulet.UpgradeAmulet (amulet_data);	
            }
            else
            {
                Scene_amulet.Init_amulet(amulet_data);
            }
		}
		
		
		
        /// <summary>
        /// Keeps Scene_training alive through SetNull. The sale flag is read before null slots are
        /// filled, which gives the same result because new TrainingPar entries are unflagged.
        /// </summary>
        public void Set_training(SetTriningData training_data)
        {
            Awake();
            SetNull(Scene_training.gameObject);
            ThisType = SceneType.Training;
            UIShopMain.isPromoSaleCategory = training_data.isPromoSale;
            // After this loop, Scene_training.Init receives no null entries in Par.
            for (int i = 0; i < training_data.Par.Length; i++)
            {
                if (training_data.Par[i] == null)
                    training_data.Par[i] = new TrainingPar();
            }
            Label_main.text = ScriptLocalization.shop_category_training;
            Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.NullStat();
            SetBackCommon (training_data.id);
			
            Obj_gradient.SetActive(false);
            Paging.gameObject.SetActive(false);
			Scene_training.Init(training_data);
        }
		
		/// <summary>
		/// Overload for the shop's own grind list, whose back button returns to the main screen.
		/// </summary>
		public void Set_grind(SetGrindData grind_data)
		{
			Set_grind (grind_data, false);
		}

        /// <summary>
        /// With one_item false, back returns to the shop main screen; with one_item true,
        /// SetBackCommon(-2) hides back and points close at the fast profile request. Pages are
        /// (items.Count+1)/2, so three items give two pages.
        /// </summary>
        public void Set_grind(SetGrindData grind_data, bool one_item)
        {
            Awake();
            SetNull(Scene_main.gameObject);
            ThisType = SceneType.Grind;
            UIShopMain.isPromoSaleCategory = grind_data.isPromoSale;
            Label_main.text = ScriptLocalization.shop_category_grind;
            Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
            Scene_main.Init_grind(grind_data, one_item);
            Button_back.gameObject.SetActive(true);
            Button_back.onClick.Clear();
			if (!one_item) {
	            EventDelegate.Add(Button_back.onClick, () =>
	                {
	                    if (Time.time - LastPressTime > 0.5f)
	                    {
	                        Back_To_Main();
	                        LastPressTime = Time.time;
	                    }
	                });
				} else {
				SetBackCommon (-2);
			}
            Obj_gradient.SetActive(true);
            Paging.SetPaging(Scene_main.Scroll, (grind_data.items.Count+1)/2);



        }
        /// <summary>
        /// Takes the sale flag stored on UIShopMain_main rather than computing it from grind_data.
        /// </summary>
        public void Set_rune_items(SetGrindData grind_data)
        {
            Awake();
            SetNull();
            ThisType = SceneType.Rune_items;
            UIShopMain.isPromoSaleCategory = UIShopMain_main.isRunePromoSale;
            Label_main.text = ScriptLocalization.shop_category_runes;
            Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
            Scene_main.Init_rune_items(grind_data);
            Button_back.gameObject.SetActive(true);
            Button_back.onClick.Clear();
            EventDelegate.Add(Button_back.onClick, () =>
                {
                    if (Time.time - LastPressTime > 0.5f)
                    {
                        Back_To_Main();
                        LastPressTime = Time.time;
                    }
                });

            Obj_gradient.SetActive(true);
            Paging.SetPaging(Scene_main.Scroll, (grind_data.items.Count+1)/2);
        }



		/// <summary>
		/// Expects at least two entries: the first is shown in the item panel and the second's
		/// stats go to UpStatsMifril.
		/// </summary>
		public void UpItemMifril(ItemMifrilStats ItemUp)
		{
			Scene_main.ShowItemPanel.Show(ItemUp.oldnewItem[0]);
			Debug.Log("sum_stats: "+ItemUp.oldnewItem[0].level);
			Debug.Log("sum_stats: "+ItemUp.oldnewItem[0].sum_stats);
			Scene_main.ShowItemPanel.UpStatsMifril(ItemUp.oldnewItem[1]);
		}

        /// <summary>
        /// The footer count comes from the MifrilCount PlayerPrefs key, which GetInt reads as 0
        /// when the key is absent. SetBackCommon(-22) points close at the fast profile request,
        /// then the back button is hidden, although a main-return handler is still attached to it.
        /// </summary>
        public void Set_mifril_items(SetGrindData grind_data)
        {
            Awake();
            SetNull();
            ThisType = SceneType.Mifril_items;
            Label_main.text = ScriptLocalization.Get("mythril.useIt");
            Label_main.color = new Color32 (199, 158, 72, 255);
            Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
            Scene_main.Init_mifril_items(grind_data);
			Footer_Mifril.transform.Find("Labelmif").GetComponent<UILabel>().text = PlayerPrefs.GetInt("MifrilCount").ToString();
            Footer_Mifril.SetActive(true);
			SetBackCommon(-22);
			Button_back.gameObject.SetActive(false);
			Button_back.onClick.Clear();
			EventDelegate.Add(Button_back.onClick, () =>
			                  {
				if (Time.time - LastPressTime > 0.5f)
				{
					Back_To_Main();
					LastPressTime = Time.time;
				}
			});
			
            Obj_gradient.SetActive(true);
            Paging.SetPaging(Scene_main.Scroll, (grind_data.items.Count+1)/2);
        }


        /// <summary>
        /// Back routing depends on last_id. A value other than -1, left by an earlier
        /// SetBackCommon, is reused as the exit; otherwise back requests the rune item list. Pages
        /// are (Rune_list.Count+1)/2.
        /// </summary>
        public void Set_rune_store(SetRuneData rune_data)
        {
            Awake();
            SetNull();
            ThisType = SceneType.Rune_runes;
            UIShopMain.isPromoSaleCategory = rune_data.isPromoSale;
            Label_main.text = ScriptLocalization.shop_category_runes;
            Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
            Scene_main.Init_rune_runes(rune_data);
            Button_back.gameObject.SetActive(true);
            Button_back.onClick.Clear();
			if (last_id != -1) 
			{
				SetBackCommon (last_id);
			} 
			else 
			{
			
	            EventDelegate.Add(Button_back.onClick, () =>
	                {
	                    if (Time.time - LastPressTime > 0.5f)
	                    {
	                        Back_To_Rune_Items();
	                        LastPressTime = Time.time;
	                    }
	                });
			}
            Obj_gradient.SetActive(true);
            Paging.SetPaging(Scene_main.Scroll, (rune_data.Rune_list.Count+1)/2);
        }
		
		
		
		/// <summary>
		/// ability_data.id drives both the exit through SetBackCommon and the page count: a
		/// negative id gives three pages, any other id gives two.
		/// </summary>
		public void Set_ability_store(SetAbilityItem ability_data)
		{
			Awake();
            SetNull(Scene_main.gameObject);
			ThisType = SceneType.Ability;
            UIShopMain.isPromoSaleCategory = ability_data.isPromoSale;
			Label_main.text = ScriptLocalization.shop_category_skills;
			Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
			Scene_main.Init_ability(ability_data);
			SetBackCommon (ability_data.id);
			
            Obj_gradient.SetActive(true);
            if (ability_data.id<0)
			    Paging.SetPaging(Scene_main.Scroll, 3);
            else
                Paging.SetPaging(Scene_main.Scroll, 2);
		}
		
		
		/// <summary>
		/// A zero or negative premium_left both set the shared timer to 0. The header sprite is 414
		/// wide here, unlike the 500 used on the other screens.
		/// </summary>
		public void Set_premium_store(SetPremiumItem premium_data)
		{
            premium_data_remembered = premium_data;

			Awake();
            SetNull(Scene_premium.gameObject);
			ThisType = SceneType.Premium;
            UIShopMain.isPromoSaleCategory = premium_data.isPromoSale;
			
            if (premium_data.premium_left > 0)
            {
                UIShopMain_Premium.timerCurrentValue = premium_data.premium_left;
            }
            else
            {
                UIShopMain_Premium.timerCurrentValue = 0;
            }
			
			Label_main.text = ScriptLocalization.shop_category_premium;
			Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 414;
			Scene_premium.Init_premium(premium_data);
            Scene_premium.gameObject.SetActive(true);
			Button_back.gameObject.SetActive(true);
			Button_back.onClick.Clear();
			EventDelegate.Add(Button_back.onClick, () =>
			                  {
				if (Time.time - LastPressTime > 0.5f)
				{
					Back_To_Main();
					LastPressTime = Time.time;
				}
			});
			
			Scene_main.NullStat();
            Obj_gradient.SetActive(false);
            Paging.gameObject.SetActive(false);
		}
		
		
		/// <summary>
		/// When already on the gold screen, Scene_main is spared from SetNull so it is not hidden;
		/// otherwise the full reset runs. UIGold is filled before Scene_main.Init_gold runs.
		/// </summary>
		public void Set_gold_store(UIGold.PanelData goldData)
		{
			Awake();
			if (ThisType == SceneType.Gold)
			{
				SetNull(Scene_main.gameObject);
			}
			else
			{
				SetNull();
			}
			ThisType = SceneType.Gold;
			ActionManager.Instance.State.GetSceneComponent<UIGold>().Set(goldData);
			Label_main.text = ScriptLocalization.shop_category_gold;
			Label_main.color = new Color32 (199, 158, 72, 255);
			Sprite_main.width = 500;
            Scene_main.gameObject.SetActive(true);
			Scene_main.Init_gold();
			Button_back.gameObject.SetActive(true);
			Button_back.onClick.Clear();
			EventDelegate.Add(Button_back.onClick, () =>
			                  {
				if (Time.time - LastPressTime > 0.5f)
				{
					Back_To_Main();
					LastPressTime = Time.time;
				}
			});
			
			Obj_gradient.SetActive(true);
			Paging.SetPaging(Scene_main.Scroll, 2);
		}
		
		
		
        /// <summary>
        /// Records the exit in last_id and sets is_back_satted so the next Awake leaves the close
        /// handler alone. -1 shows back to the shop main screen; -2 and -22 send close to the fast
        /// profile request; -3 restores the arena HUD. Any other id hides the footer and defers to
        /// UICommonPanel.BackButtonAction. Only ids other than -1 hide back and rebind close.
        /// </summary>
        public void SetBackCommon(int profile_id)
        {
            last_id = profile_id;
            is_back_satted = true;
            Debug.Log("Переназначаем кнопки возврата: " + profile_id.ToString());
            if (profile_id == -1)
            {
                Button_back.gameObject.SetActive(true);
                Button_back.onClick.Clear();
                EventDelegate.Add(Button_back.onClick, () =>
                {
                    if (Time.time - LastPressTime > 0.5f)
                    {
                        Back_To_Main();
                        LastPressTime = Time.time;
                    }
                });
            }
            else
            {
                Button_back.gameObject.SetActive(false);
                Button_close.onClick.Clear();
                if (profile_id == -2)
                {
                    EventDelegate.Add(Button_close.onClick, () =>
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.Close);
                        GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.ProfileMain_Fast);
                    });
                }
				else if(profile_id == -22)//for mifril
					{
					EventDelegate.Add(Button_close.onClick, () =>
					                  {
										
						AudioManager.PlaySound (AudioManager.SoundList.Close);
						GameCore.Common.ActionManager.RequestClass_add (GameCore.Common.ActionManager.RequestTypes.ProfileMain_Fast);
					});

					}
                else if (profile_id == -3)
                {
                    EventDelegate.Add(Button_close.onClick, () =>
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.Close);
                        UIArena2.inst.HUD_SetActive(true);
                    });
                }
                else
                {
                    GeneralPrefs.SetObjActive(objFooter, false);
                    EventDelegate.Add(Button_close.onClick, () =>
                    {
                        AudioManager.PlaySound(AudioManager.SoundList.Close);
                        UICommonPanel.BackButtonAction();
                    });
                }
            }
        }

        /// <summary>
        /// Rebuilds the stored set list, or falls back one more level to the quality list when none
        /// is stored.
        /// </summary>
        public void Back_To_Sets()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (panel_data_SetData != null)
            {
                Set_set_num(panel_data_SetData.sets);
            }
            else
            {
                Back_To_Qulitys();
            }       
        }

        /// <summary>
        /// Rebuilds the stored quality list, or requests the shop main screen when none is stored.
        /// </summary>
        public void Back_To_Qulitys()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (panel_data_SetsQuality != null)
            {
                Set_sets(panel_data_SetsQuality.sets);
            }
            else
            {
                Back_To_Main();
            }      
        }

        /// <summary>
        /// Requests the rune item list through ActionManager; nothing is rebuilt from stored data.
        /// </summary>
        public void Back_To_Rune_Items()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Rune);
        }

        public void Back_To_Main()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Main);
        }

        /// <summary>
        /// Set by SetBackCommon and cleared by SetNull and OnDisable; Awake reads it before SetNull
        /// clears it.
        /// </summary>
        bool is_back_satted;

        public void SetNull()
        {
            SetNull(null);
        }
        /// <summary>
        /// Shared reset run by every Set_* method. It clears the promo state, places the main panel
        /// at y -75, shows the background and clears is_back_satted. It then hides each sub-scene
        /// except NotDisable_object, so the scene about to be reused is not switched off.
        /// </summary>
        public void SetNull(GameObject NotDisable_object)
        {
            UIShopMain.isPromoSaleCategory = false;
            GeneralPrefs.SetObjActive(objPromoSaleBelt, false);

            Tr_main_panel.localPosition = Vector3.up * -75;
            BackGround.SetActive(true);

            is_back_satted = false;
            if (Scene_main.gameObject != NotDisable_object)
                Scene_main.gameObject.SetActive(false);

            if (Scene_sets.gameObject != NotDisable_object)
                Scene_sets.gameObject.SetActive(false);

            if (Scene_amulet.gameObject != NotDisable_object)
                Scene_amulet.gameObject.SetActive(false);

            if (Scene_training.gameObject != NotDisable_object)
                Scene_training.gameObject.SetActive(false);

            if (Scene_premium.gameObject != NotDisable_object)
                Scene_premium.gameObject.SetActive(false);

            Obj_gradient.SetActive(false);
            GeneralPrefs.SetObjActive(objFooter);
        }

        /// <summary>
        /// Looked up by name under the close button's parent on every access.
        /// </summary>
        GameObject objFooter
        {
            get
            {
                return Button_close.transform.parent.Find("Footer").gameObject;
            }
        }
        /// <summary>
        /// On a screen type change, sets the delay before a seller message: 0.1 s on Main,
        /// otherwise 1.25 s if the bubble had already shown text (cleared first) or 1 s if not.
        /// When the delay ends with IsMyShop set, the check repeats every 25 s. Without IsMyShop
        /// the timer stays below zero until the next type change.
        /// </summary>
        void Update ()
        {
            if (LastType != ThisType)
            {
                if (!speakBubble.notInitedThisTime)
                {
                    speakBubble.InitText (string.Empty);
                    if (ThisType == SceneType.Main)
                        timerBeforeShowMessage = 0.1f;
                    else
                        timerBeforeShowMessage = 1.25f;
                }
                else
                {
                    if (ThisType == SceneType.Main)
                        timerBeforeShowMessage = 0.1f;
                    else
                        timerBeforeShowMessage = 1f;
                }
                LastType = ThisType;
            }

            if (timerBeforeShowMessage > 0)
            {
                timerBeforeShowMessage -= Time.deltaTime;
                if (timerBeforeShowMessage <= 0)
                {
                    if (IsMyShop)
                    {
                        string str_message = GetSellerMesage();
                        // A non-null message is shown for 5 s only while the bubble is
                        // uninitialised, and a null message closes it. An empty string is not
                        // null, so it goes to InitText rather than CloseText.
                        if (str_message != null && speakBubble.notInitedThisTime)
                        {
                            if (isPromoSaleCategory)
                            {
                                speakBubble.InitText("PromoSale", 5f);
                            }
                            else
                            {
                                speakBubble.InitText(str_message, 5f);
                            }
                            
                        }
                        else if (str_message == null)
                        {
                            speakBubble.CloseText();
                        }
                        timerBeforeShowMessage = 25f;
                    }
                }
            }
        }
		
		private bool showMessageOnMain = false;

        /// <summary>
        /// Resets per-opening state so the next enable starts fresh. Setting LastType back to Null
        /// makes Update re-arm the message timer, and the Main flag and is_back_satted are cleared
        /// too.
        /// </summary>
        private void OnDisable ()
        {
            Debug.Log("==================== 00000000000000000000000000");
			lastMainScrollPosition = new Vector3(0, 00, 0);;
			showMessageOnMain = false;

            LastType = SceneType.Null;
            Debug.Log("IsMyShop " + IsMyShop);
            is_back_satted = false;
			
			Footer_Mifril.SetActive(false);
        }

        /// <summary>
        /// Maps the current screen type to a localized seller message. Main returns null on every
        /// call, and the first call also sets showMessageOnMain. Unlisted types such as Gold or
        /// Set_Num also return null, which closes the bubble in Update.
        /// </summary>
        string GetSellerMesage ()
        {
			Debug.Log("SellerMessage");
			if (ThisType==SceneType.Main && !showMessageOnMain) {
				showMessageOnMain = true;
				return null;
			}
			
            if (ThisType == SceneType.Grind)
            {
                return strMessagesGrind;
            }
            if (ThisType == SceneType.Training)
            {
                return strMessagesTraining;
            }
            if (ThisType == SceneType.Ability)
            {
                return strMessagesAbility;
            }
            if (ThisType == SceneType.Sets)
            {
                return strMessagesQuality;
            }
            if (ThisType == SceneType.Rune_items)
            {
                return strMessagesRunes;
            }
            if (ThisType == SceneType.Rune_runes)
            {
                return strMessagesRunesPlace;
            }
            if (ThisType == SceneType.Amulet)
            {
                return strMessagesAmulet;
            }
            if (ThisType == SceneType.Premium)
            {
                return strMessagesPremium;
            }

            return null;
        }


        string strMessagesMain
        {
            get
            {
                return ScriptLocalization.shop_speakBubble_main;
            }
        }
        string strMessagesGrind
        {
            get
            {
                return ScriptLocalization.shop_speakBubble_grid;
            }
        }
        string strMessagesTraining
        {
            get
            {
                return ScriptLocalization.shop_speakBubble_train;
            }
        }
        string strMessagesAbility
        {
            get
            {
                return ScriptLocalization.shop_speakBubble_abilities;
            }
        }
        string strMessagesQuality
        {
            get
            {
                return ScriptLocalization.shop_speakBubble_items;
            }
        }
        string strMessagesRunes
        {
            get
            {
                return ScriptLocalization.shop_speakBubble_runesItems;
            }
        }
        string strMessagesRunesPlace
        {
            get
            {
                return ScriptLocalization.shop_speakBubble_runes;
            }
        }
        /// <summary>
        /// Empty when the player's level is below require_level or quality_current equals 45,
        /// otherwise the localized amulet text. With no remembered data it always returns the text.
        /// </summary>
        string strMessagesAmulet
        {
            get
            {
                if (amulet_data_remembered != null)
                {
                    if (Player.level < amulet_data_remembered.require_level ||
                        amulet_data_remembered.quality_current == 45)
                    {
                        return "";
                    }
                }
                return ScriptLocalization.shop_speakBubble_amulet;
            }
        }
        /// <summary>
        /// With premium time remaining, formats it as a long cooldown into the premium message;
        /// otherwise returns the bonuses message.
        /// </summary>
        string strMessagesPremium
        {
            get
            {
                if (premium_data_remembered != null && premium_data_remembered.premium_left > 0)
                {
                    return string.Format(ScriptLocalization.shop_speakBubble_premium, StringTools.SecondsToLongCooldown(premium_data_remembered.premium_left));
                }
                else
                {
                    return ScriptLocalization.shop_speakBubble_bonuses;
                }
            }
        }

		/// <summary>
		/// Shows the given text for 1.5 s directly, independent of the timer in Update.
		/// </summary>
		public void speakBubbleAddmessage (string text)
		{
			speakBubble.InitText(text, 1.5f);
		}


    }
}
