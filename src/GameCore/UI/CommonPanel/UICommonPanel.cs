/*
 * Runs the shared header, footer and resource bar shown over the menu screens, and keeps a
 * back-navigation stack of earlier screens. Awake builds a table of click callbacks indexed by
 * category number. SetBottomButton assigns a category to each of the four footer slots, sets the
 * slot's label and icon, and queues the matching callback in cback_set; Update attaches it to the
 * button on the next frame. Update also copies player stats and currencies into the header
 * whenever Player.Is_update_panel is set. The static listPrevState list gets entries from
 * AddPrevStateElement as screens change, and BackButtonAction pops the top entry after issuing the
 * request that returns to that screen.
 */
using System;
using System.Collections;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using I2.Loc;
using UnityEngine;
using System.Collections.Generic;
using GameCore.UI.Clan;
using GameCore.UI.Common;
using GameCore.UI.Tooltip;
using GameCore.UI.MainMenu;
using GameCore.UI.Maniken;
using GameCore.UI.Chat;
using GameCore.UI.Fight;
using GameCore.UI.ProfileMain;


namespace GameCore.UI.CommonPanel
{
    /// <summary>
    /// One component per scene, reached through the static inst property. The other screens drive
    /// it through its public methods and static flags.
    /// </summary>
    public class UICommonPanel : MonoBehaviour, UIRootNode
    {
        public bool IsShownExpBarChange;
        public bool FirstInitExpBar;
		[SerializeField] private TweenValueCommon playerExpTween;

        public static bool waitInvation = false;

        private static UICommonPanel instValue = null;

        /// <summary>
        /// Lazily looks the panel up in the current state's scene and caches it. Unity's overloaded
        /// null check makes a destroyed cached instance compare equal to null, so it is looked up
        /// again.
        /// </summary>
        public static UICommonPanel inst
        {
            get
            {
                if (instValue == null)
                    instValue = ActionManager.Instance.State.GetSceneComponent<UICommonPanel>();
                return instValue;
            }
        }
        /// <summary>
        /// Four footer slots. Each slot is expected to have children named "Ico", "Label",
        /// "BG_notification" and "Chest_num", which are found by name throughout this class.
        /// </summary>
        public GameObject[] Obj_footer_buttons = new GameObject[4];
        public GameObject BlackPanel;
        public GameObject Obj_avatar;
        public Transform T_avatar_anchor;
        public UILabel languageLabel;
        public GameObject Obj_bottom_resources;

        public GameObject CommonPanel_footer;
        public GameObject CommonPanel_header;
        public GameObject CommonPanel_header_WithBackButton;
        /// <summary>
        /// When false, Update refreshes the stat labels without the scale and colour pulse. Update
        /// sets it to true after its first refresh, so only later changes are animated.
        /// </summary>
        public static bool is_show_upgrade_animation = false;
        /// <summary>
        /// SetNull sets this to true, and SetSpecialArenaAmulet and SetSpecialShop set it to false.
        /// Update redraws the avatar after a stats refresh only while it is true.
        /// </summary>
        public static bool is_update_maneken = true;
        /// <summary>
        /// While true, Update leaves Player.Is_update_panel set and skips the stats refresh, so the
        /// refresh is held back until the flag is cleared rather than lost.
        /// </summary>
        public static bool bloack_update_stats = false;
        public static bool is_update_avatar = true;

        [HideInInspector]
        public int other_profile_id;

        /// <summary>
        /// Write-only property. Setting it to null hides the label's parent object. Any other
        /// value, including an empty string, shows the parent and sets the text.
        /// </summary>
        public static string langLabelText
        {
            set
            {
                if (value == null)
                {
                    GeneralPrefs.SetObjActive(inst.languageLabel.transform.parent, false);
                }
                else
                {
                    GeneralPrefs.SetObjActive(inst.languageLabel.transform.parent);
                    inst.languageLabel.text = value;
                }
            }
        }

        /// <summary>
        /// Category numbers 0–8 map to localized names, while 9 and any other number give an empty
        /// string. The same category numbers index Spr_icons, V_icon_height and cback in
        /// SetBottomButton.
        /// </summary>
        public string GetCategoryName(int num)
        {
            switch (num)
            {
                case 0:
                    return ScriptLocalization.main_category_main;
                case 1:
                    return ScriptLocalization.main_category_clan;
                case 2:
                    return ScriptLocalization.main_category_shop;
                case 3:
                    return ScriptLocalization.main_category_profile;
                case 4:
                    return ScriptLocalization.main_category_chest;
                case 5:
                    return ScriptLocalization.main_category_info;
                case 6:
                    return ScriptLocalization.main_category_myMail;
                case 7:
                    return ScriptLocalization.main_category_write;
                case 8:
                    return ScriptLocalization.main_category_about;
                case 9:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Both arrays are indexed by category number, so a category passed to SetBottomButton must
        /// be 0–9. Awake and SetNull treat a zero in V_icon_height[0] as meaning the heights have
        /// not been read yet.
        /// </summary>
        public Sprite[] Spr_icons = new Sprite[10];
        public float[] V_icon_height = new float[10];

        /// <summary>
        /// One entry of the back stack. state and id give the screen to return to and its profile
        /// or clan id. stateNew and idNew give the screen that was entered from it, where idNew -1
        /// means no id.
        /// </summary>
        public class BackActionClass
        {
            public GameCore.Common.StateMachine.GameState state;
            public int id;
            public GameCore.Common.StateMachine.GameState stateNew;
            public int idNew = -1;

            public BackActionClass(GameCore.Common.StateMachine.GameState st, int newId)
            {
                state = st;
                id = newId;
            }

            public BackActionClass(GameCore.Common.StateMachine.GameState st, int newId, GameCore.Common.StateMachine.GameState stNew, int newIdNew)
            {
                state = st;
                id = newId;
                stateNew = stNew;
                idNew = newIdNew;
            }

            /// <summary>
            /// Compares only the return target (state and id) and ignores stateNew and idNew. The
            /// three-argument AddPrevStateElement uses it to avoid pushing a copy of the top entry.
            /// </summary>
            public bool CompareActions(GameCore.Common.StateMachine.GameState st, int newId)
            {
                return (state == st) && (id == newId);
            }
        }

        /// <summary>
        /// Static stack of return targets that outlives any single panel instance. The last element
        /// is the top and is the one BackButtonAction uses.
        /// </summary>
        public static List<BackActionClass> listPrevState = new List<BackActionClass>();

        /// <summary>
        /// Ids for AddPrevStateElement(int); -1 is "no id", as BackActionClass.idNew defaults.
        /// </summary>
        public static class PrevStatesList
        {
            public const int OtherPlayerProfile = -1;
        }
        public static BackActionClass LastRemovedState = new BackActionClass(GameCore.Common.StateMachine.GameState.MainMenu, 0);
        /// <summary>
        /// BackButtonAction sets this to the screen being left. The state change caused by going
        /// back then finds prevState equal to it and is not pushed. After each successful push it
        /// is reset to MainMenu.
        /// </summary>
        public static GameCore.Common.StateMachine.GameState lastState = GameCore.Common.StateMachine.GameState.MainMenu;

        /// <summary>
        /// Callbacks waiting to be attached, one per footer slot. SetBottomButton fills a slot and
        /// Update moves it onto the button's onClick and clears it.
        /// </summary>
        EventDelegate[] cback_set = new EventDelegate[4];
        /// <summary>
        /// Click callbacks indexed by category number, built once in Awake. Index 1 and index 9
        /// hold the same clan delegate.
        /// </summary>
        EventDelegate[] cback = new EventDelegate[10];

        private void Start()
        {
			// Wires the info button once. ClickInfo applies its own two-second throttle.
			EventDelegate.Add(InfoButton.onClick, () =>
			{
				ClickInfo();
			});
		}

        void Awake()
        {
			// The is_awaked guard makes Awake run its body only once, so SetNull can call it again
			// safely.
			if (is_awaked == true)
			{
				return;
			}

			is_awaked = true;

            PlayerLastLvl = Player.level;

            // The currency counters are set directly here. Update later uses Play to move them to
            // new values.
            Label_silver.SetValue(Player.silver);
			Label_gold.SetValue(Player.gold);
			Label_diamond.SetValue(Player.diamond);

            if(CommonPanel_header_WithBackButton.activeSelf)
                CommonPanel_header_WithBackButton.SetActive(false);

            // Only indexes 0–3 are filled here, from the starting icon y of the four slots. The
            // heights for categories 4–9 keep their serialized values.
            if (V_icon_height[0] == 0)
            {
                for (int i = 0; i < 4; ++i)
                {
                    V_icon_height[i] = Obj_footer_buttons[i].transform.Find("Ico").localPosition.y;

                    // Every footer button gets a click sound. Its current onClick delegates,
                    // including this one, are then copied into LED before the list is cleared.
                    EventDelegate.Add(Obj_footer_buttons[i].GetComponent<UIButton>().onClick, () => {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    });
                    List<EventDelegate> LED = new List<EventDelegate>();
                    foreach (EventDelegate ED in Obj_footer_buttons[i].GetComponent<UIButton>().onClick)
                    {
                        LED.Add(ED);
                    }
                    Obj_footer_buttons[i].GetComponent<UIButton>().onClick.Clear();
                    EventDelegate.Callback callback = () =>
                    {
                        Debug.Log(LED.Count);
                        foreach (EventDelegate ED in LED)
                        {
                            ED.Execute();
                        }
                    };
                }
            }

            //cback[0] = MainMenu
            EventDelegate.Callback cBack = new EventDelegate.Callback(() => {
                // A click while a tooltip is open only closes the tooltip. The main menu, shop,
                // profile and clan callbacks all follow this rule, while the chest, character info
                // and mail callbacks do not.
                if(UITooltip.IsShown())
                {
                    UITooltip.Hide();
                    return;
                }
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                UISettingsPanel.HideWindowStatic();
                // If the main menu is already showing with a left panel open, the click only
                // closes that panel. Otherwise main menu is requested.
                if(UIMainMenu.inst.gameObject.activeSelf && UIMainMenu.inst.LeftPanelStat != UIMainMenu.LeftPanelEnum.None)
                {
                    UIMainMenu.inst.LeftPanelStat = UIMainMenu.LeftPanelEnum.None;
                }else
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            });
            cback[0] = new EventDelegate(cBack); 

            //cback[2] = Shop
            cBack = new EventDelegate.Callback(() => {
                if(UITooltip.IsShown())
                {
                    UITooltip.Hide();
                    return;
                }
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                // The shop button works as a toggle. Pressed inside the shop, it returns to main
                // menu. Pressed anywhere else, it marks the shop as the player's own and opens it.
                if (ActionManager.Instance.State.state == StateMachine.GameState.Shop_main)
                {
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
                }
                else
                {
                    ActionManager.Instance.State.GetSceneComponent<GameCore.UI.ShopMain.UIShopMain>().IsMyShop = true;
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Main);
                }
            });
            cback[2] = new EventDelegate(cBack); 

            //cback[3] = Profile
            cBack = new EventDelegate.Callback(() => {
                if(UITooltip.IsShown())
                {
                    UITooltip.Hide();
                    return;
                }
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                // The profile callback also marks the shop as the player's own before requesting
                // the profile screen.
                ActionManager.Instance.State.GetSceneComponent<GameCore.UI.ShopMain.UIShopMain>().IsMyShop = true;
                ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain);
            });
            cback[3] = new EventDelegate(cBack); 

            cBack = new EventDelegate.Callback(() => {
                // The chest callback requests the chest view directly, with no sound and no
                // tooltip check.
                ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain_Chest);
            });
            cback[4] = new EventDelegate(cBack); 
            
            cBack = new EventDelegate.Callback(() => {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                // cback[5] and cback[8] do the same thing: they toggle the character info on the
                // UIProfileMain scene.
                ActionManager.Instance.State.GetScene("UIProfileMain").GetComponent<GameCore.UI.ProfileMain.UIProfileMain>().ShowHideCharInfo();
            });
            cback[5] = new EventDelegate(cBack); 

            cBack = new EventDelegate.Callback(() => {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.Instance.GetComponent<ActionManager>().Mail_main();
            });
            cback[6] = new EventDelegate(cBack);

            cBack = new EventDelegate.Callback(() => {
                // Mail is opened for other_profile_id only when it is non-zero.
                if (other_profile_id != 0)
                {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    ActionManager.Instance.GetComponent<ActionManager>().Mail_main_show(other_profile_id);

                }
            });
            cback[7] = new EventDelegate(cBack);

            cBack = new EventDelegate.Callback(() => {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.Instance.State.GetScene("UIProfileMain").GetComponent<GameCore.UI.ProfileMain.UIProfileMain>().ShowHideCharInfo();
            });
            cback[8] = new EventDelegate(cBack);


            cBack = new EventDelegate.Callback(() => {
                if (UITooltip.IsShown())
                {
                    UITooltip.Hide();
                    return;
                }
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
            });
            cback[9] = new EventDelegate(cBack);
            // Slots set to category 1 or 9 both open the clan screen. Because of this, the swap to
            // cback[9] in SetBottomButton leaves the same delegate in place.
            cback[1] = new EventDelegate(cBack);
            
        }

        /// <summary>
        /// Restores the default layout: info button position, no black overlay, avatar visible,
        /// resources at their base position and alpha, footer visible, and avatar updates enabled.
        /// </summary>
        public void SetNull()
        {
            if (V_icon_height[0] == 0)
            {
                Awake();
            }

            InfoButton.transform.localPosition = new Vector3(0, 1108, 0);
            if(BlackPanel.activeSelf)
                BlackPanel.SetActive(false);

            if (!Obj_avatar.activeSelf)
                Obj_avatar.SetActive(true);

            SetShowResources();
            GeneralPrefs.SetObjActive(CommonPanel_footer, true);
            // The two headers are alternatives. The plain header is shown only when the
            // back-button header is not active.
            if (!CommonPanel_header_WithBackButton.activeSelf)
            {
                GeneralPrefs.SetObjActive(CommonPanel_header, true);
            }
            is_update_maneken = true;

            // The default footer is applied only when the profile background is not active.
            // Otherwise the footer keeps its current assignment.
            if (!ActionManager.Instance.State.is_activate_profile_bg)
            {
                SetDefaultFooter();
            }
        }

        /// <summary>
        /// Sets slot 0 to main menu (0), slot 1 to profile (3), slot 2 to clan (1) and slot 3 to
        /// shop (2).
        /// </summary>
        public void SetDefaultFooter()
        {
            SetBottomButton(0, 0);
            SetBottomButton(1, 3);
            SetBottomButton(2, 1);
            SetBottomButton(3, 2);
        }

        public void SetBlackPanel(bool Is_black)
        {
            if (BlackPanel.activeSelf != Is_black)
                BlackPanel.SetActive(Is_black);
        }

        public void SetBackAvatarButton(EventDelegate.Callback cback)
        {
            // Hides the avatar object. SetNull shows it again.
            if(Obj_avatar.activeSelf)
                Obj_avatar.SetActive(false);
        }

        public void SetHideResources()
        {
            GeneralPrefs.SetObjActive(Obj_bottom_resources, false);
        }

        /// <summary>
        /// Default y position and background alpha used by the shorter SetShowResources overloads.
        /// </summary>
        private float yBasePos = -392;
        private float alphaBaseValue = 1;

        public void SetShowResources()
        {
            SetShowResources(yBasePos, alphaBaseValue);
        }

        public void SetShowResources(float alphaVal)
        {
            SetShowResources(yBasePos, alphaVal);
        }

        public void SetShowResources(float yPos, float alphaValue)
        {
            Obj_bottom_resources.SetActive(true);
            // Moves only the y coordinate by adding the difference and keeps x and z. For example,
            // with a current y of -300 and yPos -392, the method adds -92 and the bar ends at
            // -392.
            Obj_bottom_resources.transform.localPosition += Vector3.up * (yPos - Obj_bottom_resources.transform.localPosition.y);
            
                // Enumerating a Transform gives only direct children. The alpha is set on each
                // child's "bg" object, and children without one are skipped.
                foreach (Transform child in Obj_bottom_resources.transform)
                {
                    Transform tBg = child.Find("bg");
                    if (tBg != null)
                    {
                        tBg.GetComponent<UIWidget>().alpha = alphaValue;
                    }
                }
        }

        public void SetShowResourcesFade(float duration = 0.5f)
        {
            Obj_bottom_resources.SetActive(true);
            // Adds a new TweenAlpha from 0 to 1 to each active UI2DSprite under the bar.
            // DestoyResourceTween removes these tweens once the duration has passed. Invoke finds
            // that method by its string name.
            Array.ForEach(Obj_bottom_resources.GetComponentsInChildren<UI2DSprite>(), x => {
                TweenAlpha ta = x.gameObject.AddComponent<TweenAlpha>();
                Debug.LogWarning(x.name);
                ta.from = 0;
                ta.to = 1;
                ta.duration = duration;
                ta.PlayForward();
            });
            Invoke("DestoyResourceTween", duration);
        }

        public void SetHideResourcesFade(float duration = 0.5f)
        {
            // Same as the fade-in but from 1 to 0. When the duration has passed, the tweens are
            // removed, the sprites' alpha goes back to 1 and the bar is deactivated, so a later
            // plain show starts fully visible.
            Array.ForEach(Obj_bottom_resources.GetComponentsInChildren<UI2DSprite>(), x => {
                TweenAlpha ta = x.gameObject.AddComponent<TweenAlpha>();
                ta.from = 1;
                ta.to = 0;
                ta.duration = duration;
                ta.PlayForward();
            });
            Invoke("DestoyResourceTween", duration);
            Invoke("SetHideResources", duration);
        }

        void DestoyResourceTween()
        {
            // Removes every TweenAlpha under the bar, not only the ones added by the fade methods.
            // It expects each of them to sit on an object that has a UI2DSprite.
            Array.ForEach(Obj_bottom_resources.GetComponentsInChildren<TweenAlpha>(), x => {
                x.gameObject.GetComponent<UI2DSprite>().alpha = 1;
                Destroy(x);
            });
        }

        public void SetHideHeader()
        {
            if (CommonPanel_header.activeSelf)
            {
                CommonPanel_header.SetActive(false);
            }

            // With the header hidden, the info button moves up to y 1175. SetNull puts it back at
            // 1108.
            InfoButton.transform.localPosition = new Vector3(0, 1175, 0);
        }


        /// <summary>
        /// Clears the screen for the arena amulet view by hiding resources, footer, header and the
        /// arena HUD, and stops avatar redraws. SetNull restores the panel parts and avatar
        /// updates.
        /// </summary>
        public void SetSpecialArenaAmulet()
        {
            SetHideResources();
            if (CommonPanel_footer.activeSelf)
            {
                CommonPanel_footer.SetActive(false);
            }
            if (CommonPanel_header.activeSelf)
            {
                CommonPanel_header.SetActive(false);
            }
            UIArena2.inst.HUD_SetActive(false);
            is_update_maneken = false;
        }

        public void SetSpecialShop()
        {
            SetHideResources();
            if (CommonPanel_footer.activeSelf)
            {
                CommonPanel_footer.SetActive(false);
            }
            is_update_maneken = false;
        }

        public void ProfileButton()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ProfileMain);
        }

        public void CheckNotif()
        {
            // Passing -1 refreshes the badges of all four slots.
            CheckNotif(-1);
        }

        public void setCheckActive(int pos, bool active)
        {
            GeneralPrefs.SetObjActive(Obj_footer_buttons[pos].transform.Find("BG_notification").gameObject, active);
        }

        /// <summary>
        /// Refreshes notification badges from the category held by each slot. If pos is 0 or more,
        /// the loop jumps to that slot and breaks after one pass. Category 1 uses the clan flag, 2
        /// uses the shop or train flag, 3 the profile flag and 4 the chest flag, and any other
        /// category hides the badge. For example, if slot 3 holds category 2 and
        /// Player.highlight_train is true, its badge is shown.
        /// </summary>
        public void CheckNotif(int pos)
        {
            for (int i = 0; i < V_m_array.Length; ++i)
            {
                if (pos >= 0)
                {
                    i = pos;
                }
                // The chest counter is hidden first. It is shown again only for the chest category
                // when the count is above zero.
                GeneralPrefs.SetObjActive(Obj_footer_buttons[i].transform.Find("Chest_num").gameObject, false);
                if (V_m_array[i] == 1)
                {
                    GeneralPrefs.SetObjActive(Obj_footer_buttons[i].transform.Find("BG_notification").gameObject, Player.highlight_clan);
                }
                else if (V_m_array[i] == 2)
                {
                    GeneralPrefs.SetObjActive(Obj_footer_buttons[i].transform.Find("BG_notification").gameObject, Player.highlight_shop_all || Player.highlight_train);
                }
                else if (V_m_array[i] == 3)
                {
                    GeneralPrefs.SetObjActive(Obj_footer_buttons[i].transform.Find("BG_notification").gameObject, Player.highlight_profile);
                }
                else if (V_m_array[i] == 4)
                {
                    GeneralPrefs.SetObjActive(Obj_footer_buttons[i].transform.Find("BG_notification").gameObject, Player.highlight_chest);
                    if (Player.highlight_chest_num > 0)
                    {
                        GeneralPrefs.SetObjActive(Obj_footer_buttons[i].transform.Find("Chest_num").gameObject, true);
                        Obj_footer_buttons[i].transform.Find("Chest_num").Find("Label").GetComponent<UILabel>().text = Player.highlight_chest_num.ToString();
                    }
                }
                else
                {
                    GeneralPrefs.SetObjActive(Obj_footer_buttons[i].transform.Find("BG_notification").gameObject, false);
                }
                if (pos >= 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Category currently assigned to each footer slot. CheckNotif reads it to choose the badge
        /// rule. All slots start at 0.
        /// </summary>
        int[] V_m_array = new int[4];

        /// <summary>
        /// A negative array_num records the value, hides the slot and returns early; CheckNotif
        /// then finds no matching category and hides the badge. Otherwise array_num must be 0–9,
        /// and the slot gets the category's label, icon, icon height and callback.
        /// </summary>
        public void SetBottomButton(int button_num, int array_num)
        {
            V_m_array[button_num] = array_num;

            CheckNotif(button_num);
            GeneralPrefs.SetObjActive(Obj_footer_buttons[button_num], (array_num >= 0));

            if (array_num < 0)
                return;

            Obj_footer_buttons[button_num].transform.Find("Label").GetComponent<UILabel>().text = GetCategoryName(array_num);
            Obj_footer_buttons[button_num].transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = Spr_icons[array_num];
            // When the category has a sprite, the icon widget is resized to the sprite texture's
            // pixel size.
            if (Spr_icons[array_num] != null)
            {
                Obj_footer_buttons[button_num].transform.Find("Ico").GetComponent<UI2DSprite>().width = Spr_icons[array_num].texture.width;
                Obj_footer_buttons[button_num].transform.Find("Ico").GetComponent<UI2DSprite>().height = Spr_icons[array_num].texture.height;
            }
            Obj_footer_buttons[button_num].transform.Find("Ico").localPosition = new Vector3(0, V_icon_height[array_num], 0);
            Obj_footer_buttons[button_num].GetComponent<UIButton>().normalSprite2D = Spr_icons[array_num];
            // onClick is cleared right away, but the new callback is only queued. The button has
            // no click handler until the next Update attaches it.
            Obj_footer_buttons[button_num].GetComponent<UIButton>().onClick.Clear();
            cback_set[button_num] = cback[array_num];
            Obj_footer_buttons[button_num].GetComponent<UIButton>().isEnabled = true;

            // While ActionManager.Deactivate_some_buttons is set, a clan slot gets cback[9], and
            // the other slots stay enabled with their label alpha at 1.
            if (ActionManager.Deactivate_some_buttons == true)
            {
                if (array_num == 1)
                {
                    cback_set[button_num] = cback[9];
                }
                else
                {
                    Obj_footer_buttons[button_num].GetComponent<UIButton>().isEnabled = true;
                    Obj_footer_buttons[button_num].transform.Find("Label").GetComponent<UILabel>().alpha = 1;
                }
            }
        }

        /// <summary>
        /// Assigns a caller-supplied callback to the slot instead of one from the cback table. It
        /// has no negative-category check, does not change isEnabled and ignores
        /// Deactivate_some_buttons, so array_num must be a valid index from 0 to 9.
        /// </summary>
        public void SetBottomButton(int button_num, int array_num, EventDelegate cback_new)
        {
            Tools.Log.Write("SetBottomButton 2, num = " + button_num);

            V_m_array[button_num] = array_num;

            CheckNotif(button_num);

            Obj_footer_buttons[button_num].transform.Find("Label").GetComponent<UILabel>().text = GetCategoryName(array_num);
            Obj_footer_buttons[button_num].transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = Spr_icons[array_num];
            if (Spr_icons[array_num] != null)
            {
                Obj_footer_buttons[button_num].transform.Find("Ico").GetComponent<UI2DSprite>().width = Spr_icons[array_num].texture.width;
                Obj_footer_buttons[button_num].transform.Find("Ico").GetComponent<UI2DSprite>().height = Spr_icons[array_num].texture.height;
            }
            Obj_footer_buttons[button_num].transform.Find("Ico").localPosition = new Vector3(0, V_icon_height[array_num], 0);
            Obj_footer_buttons[button_num].GetComponent<UIButton>().normalSprite2D = Spr_icons[array_num];
            Obj_footer_buttons[button_num].GetComponent<UIButton>().onClick.Clear();
            cback_set[button_num] = cback_new;
        }

        #region UPDATE
        /// <summary>
        /// Seconds between refreshes of the FPS and ping text on the info button.
        /// </summary>
        public float updateInterval = 0.5f;
        float timeleft = 0;

        void Update()
        {
            // The flag is cleared before the refresh, so one set of Player.Is_update_panel causes
            // exactly one refresh.
            if (Player.Is_update_panel && !bloack_update_stats)
            {
                Player.Is_update_panel = false;

                // Only stats whose shown text differs from the player's value are tweened. For
                // example, if the label shows "120" and Player.strength is 125, the label plays
                // toward 125; if it already shows "125", nothing is played.
                if (Label_strength.text != Player.strength.ToString())
                {
                    if (is_show_upgrade_animation)
                    {
                        Debug.Log("CP bloack_update_stats:" + bloack_update_stats);
                        GeneralPrefs.PlayTweenAnimation(Label_strength.GetComponent<TweenScale>());
                        GeneralPrefs.PlayTweenAnimation(Label_strength.GetComponent<TweenColor>());
                    }
                    Label_strength.GetComponent<TweenValue>().Play(Player.strength);
                }
                if (Label_health.text != Player.health.ToString())
                {
                    if (is_show_upgrade_animation)
                    {
                        GeneralPrefs.PlayTweenAnimation(Label_health.GetComponent<TweenScale>());
                        GeneralPrefs.PlayTweenAnimation(Label_health.GetComponent<TweenColor>());
                    }
                    Label_health.GetComponent<TweenValue>().Play(Player.health);
                }
                if (Label_defense.text != Player.defense.ToString())
                {
                    if (is_show_upgrade_animation)
                    {
                        GeneralPrefs.PlayTweenAnimation(Label_defense.GetComponent<TweenScale>());
                        GeneralPrefs.PlayTweenAnimation(Label_defense.GetComponent<TweenColor>());
                    }
                    Label_defense.GetComponent<TweenValue>().Play(Player.defense);
                }
                is_show_upgrade_animation = true;
				Label_silver.Play(Player.silver);
				Label_gold.Play(Player.gold);
				Label_diamond.Play(Player.diamond);
                Label_level.text = Player.level.ToString();
                // exp_progress is a percentage. A value of 50 gives a bar value of 0.5.
                progress.value = Player.exp_progress / 100f;

                if (is_update_maneken)
                {
                    UpdatePlayerAvatar();
                }
            }
            // Attaches the callbacks queued by SetBottomButton. Each one replaces the button's
            // whole onClick list and is then removed from the queue.
            for (int i = 0; i < 4; ++i)
            {
                if (cback_set[i] != null)
                {
                    Obj_footer_buttons[i].GetComponent<UIButton>().onClick.Clear();
                    EventDelegate.Add(Obj_footer_buttons[i].GetComponent<UIButton>().onClick, cback_set[i]);
                    cback_set[i] = null;
                }
            }
            timeleft -= Time.deltaTime;
            if (timeleft < 0)
            {
                // Adding the interval instead of resetting to it keeps the average period at
                // updateInterval. The FPS figure comes from the last frame only; for example, a
                // deltaTime of 0.02 shows 50.
                timeleft = timeleft + updateInterval;
                InfoButton.transform.GetChild(0).GetComponent<UILabel>().text = "FPS:" + (int)(1 / Time.deltaTime) + "/SERVER:" + Player.ping;
            }
        }
        #endregion
        /// <summary>
        /// Sets the three stat labels straight to the player's values with no tween.
        /// </summary>
        public void HardSetPlayerParametres()
        {
            Label_strength.GetComponent<TweenValue>().SetValue(Player.strength);
            Label_health.GetComponent<TweenValue>().SetValue(Player.health);
            Label_defense.GetComponent<TweenValue>().SetValue(Player.defense);
        }

        void OnEnable()
        {
        }

        public void UpdatePlayerAvatar()
        {
            // Does nothing when avatar updates are off or the panel is inactive. The avatar is
            // drawn into T_avatar_anchor only while one of the two headers is visible.
            if (!is_update_avatar || !gameObject.activeSelf)
                return;
            if (CommonPanel_header.activeSelf
                || CommonPanel_header_WithBackButton.activeSelf)
            {
                ActionManager.Instance.State.TUT_Mnaiken.SetPlayerAvatar(null, 0, T_avatar_anchor, 25, Player.str_avatar);
            }
        }

        private bool is_awaked = false;
        /// <summary>
        /// Splits a digit string into groups of three from the right. For "1234567" (length 7), a
        /// space goes before index 1 (6 is divisible by 3) and before index 4, giving "1 234 567".
        /// A three-digit string gets no space because index 0 is excluded.
        /// </summary>
        private string MoneyNumber(string num)
        {
            string str = string.Empty;
            for (int i = 0; i < num.Length; ++i)
            {
                if (i > 0 && (num.Length - i) % 3 == 0)
                {
                    str += " ";
                }
                str += num[i];
            }
            return str;
        }

        #region HEADER

        [SerializeField]
        private AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));

        public UIButton InfoButton;
        /// <summary>
        /// Time of the last accepted info click. ClickInfo ignores clicks that come less than two
        /// seconds after it.
        /// </summary>
        private float T_info_last_click = 0;

        private int PlayerLastLvl;
        public UILabel Label_strength;
        public UILabel Label_health;
        public UILabel Label_defense;
        public TweenValue Label_silver;
        public TweenValue Label_gold;
        public TweenValue Label_diamond;
		public ManikenLink maniken;
        public UIProgressBar progress;
        public UILabel Label_level;
        private float ExpLastValue;

        /// <summary>
        /// Whatever type is passed, this applies the same four-slot layout as SetDefaultFooter.
        /// </summary>
        public void SetButtonConfig(string type)
        {
            switch (type)
            {
            }
            SetBottomButton(0, 0);
            SetBottomButton(1, 3);
            SetBottomButton(2, 1);
            SetBottomButton(3, 2);
        }

        void ClickInfo()
        {
            if (Time.time - T_info_last_click < 2)
            {
                return;
            }
            T_info_last_click = Time.time;
        }

        public void UpgradeAnimation(GameObject obj, float time_anim, float time_wait)
        {
            // The panel is activated first because Unity cannot start a coroutine on an inactive
            // GameObject.
            if(!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            StartCoroutine(UpgradeAnimation_(obj));
        }

        /// <summary>
        /// Plays whichever TweenColor and TweenScale the object has forward over 0.35 seconds,
        /// waits that long, then reverses them. Because the duration stays at 0.35, the reverse
        /// takes the same time and the result is one pulse.
        /// </summary>
        IEnumerator UpgradeAnimation_(GameObject obj)
        {
            TweenColor TC = null;
            if (obj.GetComponent<TweenColor>() != null)
            {
                TC = obj.GetComponent<TweenColor>();
            }
            TweenScale TS = null;
            if (obj.GetComponent<TweenScale>() != null)
            {
                TS = obj.GetComponent<TweenScale>();
            }

            if (TC != null)
            {
                TC.duration = 0.35f;
                TC.PlayForward();
            }
            if (TS != null)
            {
                TS.duration = 0.35f;
                TS.PlayForward();
            }
            yield return new WaitForSeconds(0.35f);

            if (TC != null)
            {
                TC.PlayReverse();
            }
            if (TS != null)
            {
                TS.PlayReverse();
            }
            yield return null;
        }

        #endregion
        #region BACK BUTTON AND STATES
        //проверяемся на повторения

        public static void AddPrevStateElement(int idNewOne)
        {
            // Called after a state change to record the screen just left. It pushes nothing when
            // coming from Mail_main, when the state did not change, or when the top entry already
            // has prevState.
            Debug.Log(StateMachine.currentState + "   ____    " + StateMachine.prevState);
            if (StateMachine.prevState == StateMachine.GameState.Mail_main)
            {
                return;
            }
            if (StateMachine.prevState != StateMachine.currentState)
            {
                if ((listPrevState.Count != 0) && (StateMachine.prevState == listPrevState[listPrevState.Count-1].state))
                {
                    Debug.Log(StateMachine.prevState + " __/__ " + listPrevState[listPrevState.Count - 1].state);
                    return;
                }

                //стэк очищается до тех пор пока не встретится аналогичное достояние с те же id
                for (int i = 0; i < listPrevState.Count; ++i)
                {
                    BackActionClass action = listPrevState[i];
                    // If an earlier entry led into the current screen with the same profile or
                    // clan id, the stack is cut back to that entry and nothing is pushed. For
                    // example, with [MainMenu→OtherProfile 7, OtherProfile 7→Clan 3], going from
                    // Clan back to profile 7 matches entry 0 and removes entry 1.
                    if (action.stateNew == StateMachine.currentState)
                    {
                        if ( ( (StateMachine.currentState == StateMachine.GameState.OtherProfile)
                            && action.idNew == UIProfileMain.otherProfileId )
                            || ((StateMachine.currentState == StateMachine.GameState.Clan)
                            && action.idNew == UIClanMain.otherClanId))
                        {

                            for (int j = listPrevState.Count-1; j > i; --j)
                            {
                                listPrevState.RemoveAt(j);
                            }
                            return;
                        }
                    }
                }

                // Profile and clan screens are stored with their own id and the new screen's
                // idNewOne. Any other screen is stored with id 0 and idNew -1 through the
                // two-argument overload.
                if (StateMachine.prevState == StateMachine.GameState.OtherProfile)
                {
                    AddPrevStateElement(StateMachine.prevState, UIProfileMain.otherProfileId, idNewOne);
                }
                else if (StateMachine.prevState == StateMachine.GameState.Clan)
                {
                    AddPrevStateElement(StateMachine.prevState, UIClanMain.otherClanId, idNewOne);
                }
                else
                {
                    AddPrevStateElement(StateMachine.prevState, -1);
                }
            }
        }

        /// <summary>
        /// Shorthand for the three-argument overload with id 0.
        /// </summary>
        public static void AddPrevStateElement(StateMachine.GameState st, int idNew)
        {
            AddPrevStateElement(st, 0, idNew);
        }

        public static void AddPrevStateElement(StateMachine.GameState st, int id, int idNew)
        {
            int count = listPrevState.Count;
            // A push is skipped when the top entry already has the same state and id. It is also
            // skipped when prevState equals lastState, which covers the move that BackButtonAction
            // has just started. Because lastState rests at MainMenu, a move whose previous state
            // is MainMenu is not pushed.
            if (count > 0 && listPrevState[count - 1].CompareActions(st, id))
            {
                return;
            }

            if (StateMachine.prevState == lastState)
            {
                return;
            }
            listPrevState.Add(new BackActionClass(st, id, StateMachine.currentState, idNew));
            lastState = GameCore.Common.StateMachine.GameState.MainMenu;
        }

        /// <summary>
        /// Reports true only when the stack is non-empty and a back-button header is visible,
        /// either on this panel or on an active clan panel.
        /// </summary>
        public static bool CheckBackAction()
        {
            if (listPrevState.Count <= 0)
                return false;
            if (inst.CommonPanel_header_WithBackButton.activeSelf)
            {
                return true;
            }

            if (UIClanMain.inst.headerWithBackButton.activeSelf && UIClanMain.inst.gameObject.activeSelf)
            {
                return true;
            }

            return false;
        }

        public static void BackButtonAction()
        {
            // With an empty stack, the main menu is shown and nothing is popped.
            int count = listPrevState.Count;
            Debug.LogError("BackButton count = " + count);
            if (count == 0)
            {
                ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().Set();
                return;
            }
            // Records the screen being left so that the state change caused by going back is not
            // pushed again.
            lastState = StateMachine.currentState;
            StateMachine.GameState st = listPrevState[count-1].state;
            Debug.LogError("BackButton state = " + st.ToString());
            // Each case reopens the top entry's screen with its stored id. Mail uses the mail
            // panel's current receiver, clan stats use the last budget and sort type, and chat and
            // forum send their requests through RequestAdd. Any other state is set directly on the
            // state machine.
            switch(listPrevState[count-1].state)
            {
                case StateMachine.GameState.OtherProfile:
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile_Fast, listPrevState[count-1].id);
                    break;
                case StateMachine.GameState.ProfileMain:
                    ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.ProfileMain_Fast);
                    break;
                case StateMachine.GameState.Clan:
                    ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.ClanShow,listPrevState[count-1].id );
                    break;
                case StateMachine.GameState.Mail_main:
                    int other_profile_id = ActionManager.Instance.State.GetSceneComponent<GameCore.UI.Mail_main.UIMail_main>().panel_data_show.receiver_id;
                    ActionManager.Instance.GetComponent<ActionManager>().Mail_main_show(other_profile_id);
                    break;
                case StateMachine.GameState.ClanMembers:
                    ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.Clan_Members, listPrevState[count - 1].id);
                    break;
                case StateMachine.GameState.ClanNewMembers:
                    ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.Clan_NewMembers, listPrevState[count - 1].id);
                    break;
                case StateMachine.GameState.ClanStats:
                    ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.Clan_Rating ,ClanRequest.lastTypeBudget, ClanRequest.lastSortType);
                    break;
                case StateMachine.GameState.Chat:
                    ActionManager.RequestAdd(delegate ()
                    {
                        ActionManager.Request<ChatRequest>().SendChat(UIChat.clanId);
                    });
                    break;
                case StateMachine.GameState.Forum:
                    ActionManager.RequestAdd(delegate ()
                    {
                        ActionManager.Request<GameCore.Net.ForumRequest>().SendLastTopic();
                    });
                    break;
                case StateMachine.GameState.BattleForLands:
                    BattleForLandsRequest.Inst.SendReturn();
                    Debug.LogError("Back To Thrones");
                    break;
                default:
                    ActionManager.Instance.State.state = listPrevState[count - 1].state;
                    Debug.Log("listPrevState[count-1].state:" + listPrevState[count - 1].state);
                    break;
            }
            // The entry is popped only after its return action has been issued.
            listPrevState.RemoveAt(count-1);
        }
        #endregion
        #region CommonPanel_header_withBackButton

        /// <summary>
        /// Shows the back-button header in place of the plain one. It copies the level and the
        /// three stat texts from the plain header at the moment of the call, looking them up by
        /// child path names.
        /// </summary>
        public void Init_HeaderWithBackButton()
        {
            Debug.Log("Init_HeaderWithBackButton()");
            if (!CommonPanel_header_WithBackButton.activeSelf)
            {
                CommonPanel_header_WithBackButton.SetActive(true);
                if(CommonPanel_header.activeSelf)
                    CommonPanel_header.SetActive(false);
            }
            CommonPanel_header_WithBackButton.transform.Find("expbar").Find("level").GetComponent<UILabel>().text = CommonPanel_header.transform.Find("expbar").Find("level").GetComponent<UILabel>().text;

            CommonPanel_header_WithBackButton.transform.Find("Stats").Find("attack_value").GetComponent<UILabel>().text
                = CommonPanel_header.transform.Find("Stats").Find("attack_value").GetComponent<UILabel>().text;
            CommonPanel_header_WithBackButton.transform.Find("Stats").Find("defense_value").GetComponent<UILabel>().text
                = CommonPanel_header.transform.Find("Stats").Find("defense_value").GetComponent<UILabel>().text;
            CommonPanel_header_WithBackButton.transform.Find("Stats").Find("health_value").GetComponent<UILabel>().text
                = CommonPanel_header.transform.Find("Stats").Find("health_value").GetComponent<UILabel>().text;
        }

        /// <summary>
        /// Reverses Init_HeaderWithBackButton. The plain header is shown again only if the
        /// back-button header was active.
        /// </summary>
        public void UnInit_HeaderWithBackButton()
        {
            if (CommonPanel_header_WithBackButton.activeSelf)
            {
                CommonPanel_header_WithBackButton.SetActive(false);
                if (!CommonPanel_header.activeSelf)
                    CommonPanel_header.SetActive(true);
            }
        }
        #endregion

        public void OnBackButton()
        {

            // Plays the click sound and then steps back one screen using the static back stack.
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            BackButtonAction();
            
        }

        public void SetFooterActiveState(bool isActive)
        {
            CommonPanel_footer.SetActive(isActive);
        }

        /// <summary>
        /// Activates the whole panel and hides both headers. The footer keeps its current active
        /// state.
        /// </summary>
        public void ShowFooter()
        {
            gameObject.SetActive(true);
            CommonPanel_header.SetActive(false);
            CommonPanel_header_WithBackButton.SetActive(false);
        }
    }
}
