/*
 * Runs a chat screen for either the general chat or one clan's chat, and keeps a bounded pool of
 * post slots shared with a virtualised list component. Set resets the screen, wires the list's
 * create and load callbacks, and loads the first batch of posts. Set_additional adds later batches
 * through PDE_add, which asks the list for a free slot index and stores the post in Posts_array at
 * that index. InitPostObject reads a post back by that index to build its row. Sending a message
 * disables input until SendRequest reports a post id; the matching post then arrives through
 * Set_additional, and LateUpdate re-enables input and keeps the view scrolled to the newest post.
 */
namespace GameCore.UI.Chat
{
    using GameCore.Common;
    using GameCore.Data;
    using GameCore.Net;
    using GameCore.Tools.FENNOVO;
    using GameCore.UI.Common;
    using I2.Loc;
    using EvnoNor;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;

    public class UIChat : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Cached result of the Inst lookup, shared by every static access.
        /// </summary>
        private static UIChat instValue;
        /// <summary>
        /// Name that AddNameToInput last inserted; it is replaced on the next insert if the input
        /// still contains it.
        /// </summary>
        private string Last_add_name = string.Empty;
        /// <summary>
        /// A negative value selects the general chat. A value of zero or more selects that clan's
        /// chat, which changes the close target, the reload request and the title.
        /// </summary>
        public static int clanId = -1;
        public static string clanName;
        public UILabel labelTitle;
        public UIButton Button_close;
        public UIButton Button_smiles;
        public UIButton Button_add_post;
        public UIInput Input_post;
        public GameObject objModerHalpMessage;
        public GameObject Obj_smile_panel;
        public GameObject Message_Girl;
        public Sprite Spr_men_on;
        public Sprite Spr_men_off;
        public Sprite Spr_women_on;
        public Sprite Spr_women_off;
        /// <summary>
        /// Sets the size of Post_object to 160 entries.
        /// </summary>
        private const int V_max_array = 160;
        private bool Is_wait_request;
        /// <summary>
        /// Count of send attempts for the current message. It is set to 1 when sending and
        /// incremented by each failed SendRequest.
        /// </summary>
        private float V_wait_time;
        private int V_send_try_num;
        private GameObject[] Post_object = new GameObject[V_max_array];
        private bool Is_last_goto_stat;
        /// <summary>
        /// Highest post id seen since the last SetNull. LateUpdate compares it with the last table
        /// item to decide whether auto-scrolling may resume.
        /// </summary>
        private int V_last_id;
        private int V_goto = -1;
        private int V_goto_from = -1;
        public GameObject Obj_post_prefab;
        public GameObject Obj_panel_anchor;
        public GameObject Input_post_error;
        /// <summary>
        /// While true, LateUpdate scrolls toward the newest post. A user drag clears it.
        /// </summary>
        public bool Is_spring_to_new = true;
        public float PanelOffsetY = -10f;
        private bool Is_PanelUpdate;
        private PanelData panel_data;
        private const int Posts_array_count = 100;
        public int V_posts_array_num;
        /// <summary>
        /// Holds 100 post slots. The index of each slot is the slot index returned by
        /// UList.SetFreeElement, so the list and this array must agree on size (see SetNull).
        /// </summary>
        public PanelData_Element[] Posts_array = new PanelData_Element[0x64];
        private UITable_Galvaro Table;
        private UIUnlimitedList_Galvaro UList;
        /// <summary>
        /// (0,0,1) is a sentinel meaning the panel's resting position has not been captured yet.
        /// SetNull replaces it once with the real local position.
        /// </summary>
        private Vector3 Panel_pos_null = new Vector3(0f, 0f, 1f);
        private Vector2 Panel_offset_null = new Vector2(0f, 0f);
        /// <summary>
        /// Seconds left during which LateUpdate keeps resetting the scroll position. OnEnable sets
        /// it to 0.5.
        /// </summary>
        private float forceUpdatePosition;
        private int Memory_index = -1;
        /// <summary>
        /// Id of the player's own post that the server confirmed. It is -1 when none is pending.
        /// </summary>
        private int My_chat_message_id = -1;
        /// <summary>
        /// Set when the confirmed own post arrives. While it is not -1, LateUpdate re-runs its goto
        /// check every frame until the input is reactivated.
        /// </summary>
        private int My_chat_message_id_beforeactivation = -1;
        private bool Is_awaked;
        public UIScrollView ScrollV;
        public UIPanel PanL;
        private int last_element_id;
        private int first_element_id;

        /// <summary>
        /// Returns true only when the game state is Chat and this screen's object is active. With
        /// isClose set, it also runs the close button handlers, which request the main menu or the
        /// clan screen.
        /// </summary>
        public static bool CheckShown(bool isClose)
        {
            if (StateMachine.inst.state == StateMachine.GameState.Chat && Inst.gameObject.activeSelf)
            {
                if (isClose)
                {
                    EventDelegate.Execute(Inst.Button_close.onClick);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers every button handler once. The Is_awaked guard stops the repeated calls from
        /// SetNull from stacking duplicate delegates on the same events.
        /// </summary>
        private void Awake_Script()
        {
            if (!this.Is_awaked)
            {
                this.Is_awaked = true;
                EventDelegate.Add(this.Button_smiles.onClick, delegate {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    if (!this.Obj_smile_panel.activeSelf)
                    {
                        this.Obj_smile_panel.SetActive(true);
                    }
                });
                EventDelegate.Add(this.Obj_smile_panel.transform.Find("BG").Find("Button_cancel").GetComponent<UIButton>().onClick, delegate {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    if (this.Obj_smile_panel.activeSelf)
                    {
                        this.Obj_smile_panel.SetActive(false);
                    }
                });
                // Smile buttons Smile_1 to Smile_3 map to listSmilesTags[0] to [2]. Each appends
                // its tag and a space to the input.
                for (int num = 1; num <= 3; num++)
                {
                    Transform transform = this.Obj_smile_panel.transform.Find("BG").Find("Smile_" + num);
                    // The tag is declared inside the loop, so each closure keeps its own tag
                    // rather than the last one.
                    string tag = FENNOVO_BBcodes.inst.listSmilesTags[num - 1] + " ";
                    EventDelegate.Add(transform.GetComponent<UIButton>().onClick, delegate {
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        this.Input_post.value = this.Input_post.value + tag;
                    });
                }
                // Closing returns to the main menu for the general chat (clanId < 0) and to the
                // clan screen otherwise.
                EventDelegate.Add(this.Button_close.onClick, delegate {
                    AudioManager.PlaySound(AudioManager.SoundList.Close);
                    if (clanId < 0)
                    {
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu, new object[0]);
                    }
                    else
                    {
                        Debug.Log("Закрыть чат--===--");
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan, new object[0]);
                    }
                });
                EventDelegate.Add(this.Input_post.onSubmit, delegate {
                    Debug.Log("123 send message");
                    // Submitting from the keyboard sends the post on every platform except
                    // Android. On Android only the send button sends.
                    if (Application.platform != RuntimePlatform.Android)
                    {
                        EventDelegate.Execute(this.Button_add_post.onClick);
                    }
                });
                // Empty input is ignored. Otherwise the input and button are locked and greyed
                // until SendRequest or the arrival of the confirmed post reactivates them. The try
                // counter starts at 1 so that SendRequest allows two resends.
                EventDelegate.Add(this.Button_add_post.onClick, delegate {
                    if (this.Input_post.value.Length > 0)
                    {
                        this.Input_post.enabled = false;
                        this.Input_post.gameObject.GetComponent<BoxCollider>().enabled = false;
                        this.Button_add_post.enabled = false;
                        this.Button_add_post.GetComponent<UIWidget>().color = new Vector4(0.5f, 0.5f, 0.5f, 1f);
                        this.V_send_try_num = 1;
                        // Only_way is set to 1 while a send is in flight. InputActivateIfNeed sets
                        // it back to 0.
                        this.UList.Only_way = 1;
                        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Chat_SendPost, this.Input_post.value, new int[0]);
                        this.Is_wait_request = true;
                    }
                });
            }
        }

        /// <summary>
        /// Fills a pooled row object with the post stored in Posts_array[PDE_index]: text and
        /// colours, reply arrow, delete control, profile link, online icon, background visibility,
        /// timer and layout sizes. Every button list is cleared before delegates are added because
        /// row objects are reused for different posts.
        /// </summary>
        public void InitPostObject(GameObject post, int PDE_index, float Pos_y)
        {
            PanelData_Element element = this.Posts_array[PDE_index];
            // The shared array element itself is changed here, so a deleted post keeps the
            // placeholder text from then on.
            if (element.Is_deleted)
            {
                element.text = ModerationRequest.strDeletedMessage;
            }
            bool hasMarkup = false;
            UILabel messageLabel = post.transform.Find("Label_Message").GetComponent<UILabel>();
            // A post is rendered as BB-code markup if its text contains any non-empty smile tag.
            // The first match wins and the loop stops.
            foreach (string str in FENNOVO_BBcodes.inst.listSmilesTags)
            {
                if ((str.Length >= 1) && (element.text.IndexOf(str) >= 0))
                {
                    hasMarkup = true;
                    string bbTextColor = "[/color][color=#502E10]";
                    if (element.msg_from_moder)
                    {
                        bbTextColor = "[/color][color=#143D57]";
                    }
                    else if (element.msg_for_me)
                    {
                        bbTextColor = "[/color][color=#273E00]";
                    }
                    // The markup form opens with a name colour, then closes it and opens the body
                    // colour. Moderator posts take precedence over posts addressed to the player.
                    messageLabel.text = "[color=#251A12]      " + element.name + ": " + bbTextColor + element.text + "[/color]";
                    post.GetComponent<UIForum_mesage_BBcode>().Init_BB_code(element.player_id > 1);
                    // This moves the label so its local y becomes exactly 13. For example, y = 8
                    // gives 8 + (13 - 8) = 13. The plain path below uses 5 in the same way.
                    messageLabel.transform.localPosition += Vector3.up * (13f - messageLabel.transform.localPosition.y);
                    break;
                }
            }
            // Posts from player_id 1 that contain a "[" also use the markup path, even when no
            // smile tag is present.
            if (!hasMarkup && ((element.player_id == 1) && (element.text.IndexOf("[") >= 0)))
            {
                hasMarkup = true;
                string bbTextColor = "[/color][color=#502E10]";
                if (element.msg_from_moder)
                {
                    bbTextColor = "[/color][color=#143D57]";
                }
                else if (element.msg_for_me)
                {
                    bbTextColor = "[/color][color=#273E00]";
                }
                messageLabel.text = "[color=#251A12]      " + element.name + ": " + bbTextColor + element.text + "[/color]";
                post.GetComponent<UIForum_mesage_BBcode>().Init_BB_code(element.player_id > 1);
                messageLabel.transform.localPosition += Vector3.up * (13f - messageLabel.transform.localPosition.y);
            }
            if (!hasMarkup)
            {
                messageLabel.transform.localPosition += Vector3.up * (5f - messageLabel.transform.localPosition.y);
            }
            // The inline colour codes used by the plain-text path. A deleted post resets to the
            // label's default colour through "[-]".
            string textColor = "[502E10]";
            if (element.msg_from_moder)
            {
                textColor = "[143D57]";
            }
            else if (element.msg_for_me)
            {
                textColor = "[273E00]";
            }
            if (element.Is_deleted)
            {
                textColor = "[-]";
            }
            string nameColor = "[251A12]";
            if (element.player_id == 1)
            {
                nameColor = "[143D57]";
            }
            // Only plain posts get a height-resizing label and this text assignment. The markup
            // path has already set the text.
            if (!hasMarkup)
            {
                post.transform.Find("Label_Message").GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeHeight;
                post.transform.Find("Label_Message").GetComponent<UILabel>().UpdateNGUIText();
                post.transform.Find("Label_Message").GetComponent<UILabel>().text = nameColor + "      " + element.name + ": " + textColor + element.text;
                post.transform.Find("Label_name").GetComponent<UILabel>().text = "      " + element.name + ": ";
            }
            // The name and, further down, the id are copied into locals so that each row's
            // closures keep the values of this post.
            string profile_name = element.name;
            post.transform.Find("ArrowIco").GetComponent<UIButton>().onClick.Clear();
            // No reply arrow for the player's own login name or for player ids of 1 or less.
            // Otherwise clicking it puts the author's name into the input.
            if ((element.name == PlayerPrefs.GetString("Login")) || (element.player_id <= 1))
            {
                GeneralPrefs.SetObjActive(post.transform.Find("ArrowIco").gameObject, false);
                post.transform.Find("ArrowIco").GetComponent<BoxCollider>().enabled = false;
            }
            else
            {
                GeneralPrefs.SetObjActive(post.transform.Find("ArrowIco").gameObject, true);
                post.transform.Find("ArrowIco").GetComponent<BoxCollider>().enabled = true;
                EventDelegate.Add(post.transform.Find("ArrowIco").GetComponent<UIButton>().onClick, delegate {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    this.AddNameToInput(profile_name);
                });
            }
            // The default background bottom inset is -15. It becomes -55 later for short rows that
            // show the arrow, and then 5 less for markup rows.
            post.transform.Find("Background").GetComponent<UIWidget>().bottomAnchor.absolute = -15;
            UIButton deleteButton = post.transform.Find("DeleteIco").GetComponent<UIButton>();
            GeneralPrefs.SetObjActive(deleteButton.gameObject, false);
            deleteButton.onClick.Clear();
            // The delete icon starts hidden. Its click opens a yes/no dialog, and only confirming
            // calls ModerationRequest to delete this post, passing the row, its name prefix, the
            // post id and the clan id.
            EventDelegate.Add(deleteButton.onClick, delegate {
                AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
                Action action = () => {
                    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                    ModerationRequest.Inst.DeleteChatMes(post, "[251A12]      " + element.name + ": ", element.id, clanId, element);
                };
                Action action2 = () => AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.Instance.ShowYesNo(ScriptLocalization.Get("moderation.deleteMessage"), action, action2, true, false, true, ScriptLocalization.forum_action_delete, ScriptLocalization.main_noLong);
            });
            GalvaroLongPress press = post.transform.Find("Label_Message").GetComponent<GalvaroLongPress>();
            press.onClick.Clear();
            press.itemTag = element.text;
            FENNOVO_Button button = post.transform.Find("Label_Message").GetComponent<FENNOVO_Button>();
            button.onClick.Clear();
            // When the post belongs to someone else, the arrow swaps visibility with the delete
            // icon on long press.
            bool isShowArrowOnDeleteDisable = element.player_id != Player.player_id;
            // A long press toggles the delete icon only for players with rights of at least 1, or
            // for posts marked moderEdit, and never for posts already deleted.
            if (((Player.rights >= 1) || element.moderEdit) && !element.Is_deleted)
            {
                EventDelegate.Add(press.onClick, delegate {
                    AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
                    bool activeSelf = post.transform.Find("DeleteIco").gameObject.activeSelf;
                    GeneralPrefs.SetObjActive(post.transform.Find("DeleteIco"), !activeSelf);
                    if (isShowArrowOnDeleteDisable)
                    {
                        GeneralPrefs.SetObjActive(post.transform.Find("ArrowIco").gameObject, activeSelf);
                    }
                });
            }
            button.GetComponent<UIWidget>().ResizeCollider();
            if (element.Is_deleted)
            {
                GeneralPrefs.SetObjActive(post.transform.Find("ArrowIco").gameObject, false);
            }
            if (element.Is_deleted)
            {
                post.transform.Find("Label_Message").GetComponent<UILabel>().color = Color.white;
            }
            // The arrow is hidden for the local player's own posts even when their login name did
            // not match above.
            int profile_id = element.player_id;
            if (profile_id == Player.player_id)
            {
                post.transform.Find("ArrowIco").gameObject.SetActive(false);
            }
            post.transform.Find("ButtonGoto").GetComponent<UIButton>().onClick.Clear();
            EventDelegate.Add(post.transform.Find("ButtonGoto").GetComponent<UIButton>().onClick, delegate {
                AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
                ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, profile_id, new string[0]);
            });
            // Gender 0 uses the male icons and any other value uses the female icons, with online
            // and offline variants. The icon is then sized to its texture.
            if (element.gender == 0)
            {
                if (element.online)
                {
                    post.transform.Find("Icon_online").GetComponent<UI2DSprite>().sprite2D = this.Spr_men_on;
                }
                else
                {
                    post.transform.Find("Icon_online").GetComponent<UI2DSprite>().sprite2D = this.Spr_men_off;
                }
            }
            else if (element.online)
            {
                post.transform.Find("Icon_online").GetComponent<UI2DSprite>().sprite2D = this.Spr_women_on;
            }
            else
            {
                post.transform.Find("Icon_online").GetComponent<UI2DSprite>().sprite2D = this.Spr_women_off;
            }
            post.transform.Find("Icon_online").GetComponent<UI2DSprite>().width = post.transform.Find("Icon_online").GetComponent<UI2DSprite>().sprite2D.texture.width;
            post.transform.Find("Icon_online").GetComponent<UI2DSprite>().height = post.transform.Find("Icon_online").GetComponent<UI2DSprite>().sprite2D.texture.height;
            post.transform.Find("Background").GetComponent<UIWidget>().ResetAndUpdateAnchors();
            post.transform.Find("DragIt").GetComponent<UIWidget>().ResetAndUpdateAnchors();
            post.transform.Find("DragIt").GetComponent<UIWidget>().ResizeCollider();
            // Background and dividers are hidden when the table is empty. They are also hidden
            // when the post is older than the first item, or newer than the last item, and that
            // item's background is fully visible. In every other case they are shown.
            if (this.Table.V_last_index < 0)
            {
                post.transform.Find("Background").GetComponent<UIWidget>().alpha = 0f;
                post.transform.Find("Div_1").GetComponent<UIWidget>().alpha = 0f;
                post.transform.Find("Div_2").GetComponent<UIWidget>().alpha = 0f;
            }
            else if ((element.id < this.Table.items[0].ID) && (this.Table.items[0].GObject.transform.Find("Background").GetComponent<UIWidget>().alpha == 1f))
            {
                post.transform.Find("Background").GetComponent<UIWidget>().alpha = 0f;
                post.transform.Find("Div_1").GetComponent<UIWidget>().alpha = 0f;
                post.transform.Find("Div_2").GetComponent<UIWidget>().alpha = 0f;
            }
            else if ((element.id > this.Table.items[this.Table.V_last_index].ID) && (this.Table.items[this.Table.V_last_index].GObject.transform.Find("Background").GetComponent<UIWidget>().alpha == 1f))
            {
                post.transform.Find("Background").GetComponent<UIWidget>().alpha = 0f;
                post.transform.Find("Div_1").GetComponent<UIWidget>().alpha = 0f;
                post.transform.Find("Div_2").GetComponent<UIWidget>().alpha = 0f;
            }
            else
            {
                post.transform.Find("Background").GetComponent<UIWidget>().alpha = 1f;
                post.transform.Find("Div_1").GetComponent<UIWidget>().alpha = 1f;
                post.transform.Find("Div_2").GetComponent<UIWidget>().alpha = 1f;
            }
            UIChatTimer timer = post.transform.Find("Label_timer").GetComponent<UIChatTimer>();
            // Places the timer at (235, -12) in the row's local space.
            timer.transform.localPosition = (Vector3.right * 235f) + (Vector3.down * 12f);
            timer.Init(element.timeOfCreation, element.realCurrentTime);
            if (post.transform.Find("ArrowIco").gameObject.activeSelf && (post.transform.Find("Background").GetComponent<UIWidget>().height < 100))
            {
                post.transform.Find("Background").GetComponent<UIWidget>().bottomAnchor.absolute = -55;
            }
            if (hasMarkup)
            {
                post.transform.Find("Background").GetComponent<UIWidget>().bottomAnchor.absolute -= 5;
            }
            // Stretches the arrow's collider vertically to cover the DragIt widget, centred on
            // DragIt's y. This makes the full row height clickable.
            post.transform.Find("ArrowIco").GetComponent<BoxCollider>().center = new Vector3(0f, post.transform.Find("DragIt").localPosition.y - post.transform.Find("ArrowIco").localPosition.y, 0f);
            post.transform.Find("ArrowIco").GetComponent<BoxCollider>().size = new Vector3(post.transform.Find("ArrowIco").GetComponent<BoxCollider>().size.x, (float) post.transform.Find("DragIt").GetComponent<UIWidget>().height, 1f);
        }

        /// <summary>
        /// Runs each frame to toggle scrolling, reactivate input after a send or goto, and spring
        /// the view toward the newest post.
        /// </summary>
        private void LateUpdate()
        {
            // If the panel is taller than the content bounds, the content fits and scrolling is
            // disabled. Otherwise scrolling is enabled, and for 0.5 seconds after enabling the
            // position is reset each frame.
            if (this.PanL.height > this.ScrollV.bounds.size.y)
            {
                if (this.ScrollV.enabled)
                {
                    this.ScrollV.enabled = false;
                }
            }
            else
            {
                if (!this.ScrollV.enabled)
                {
                    this.ScrollV.enabled = true;
                }
                if (this.forceUpdatePosition > 0f)
                {
                    this.ScrollV.ResetPosition();
                    this.ScrollV.UpdatePosition();
                }
            }
            if (this.forceUpdatePosition > 0f)
            {
                this.forceUpdatePosition -= Time.deltaTime;
            }
            // Reacts when the list's goto state changes, or while a confirmed own post is pending.
            // During a goto the scroll view is locked. Once it ends, InputActivate clears the
            // input and unlocks everything.
            if ((this.Is_last_goto_stat != this.UList.CheckGoto()) || (this.My_chat_message_id_beforeactivation != -1))
            {
                this.Is_last_goto_stat = this.UList.CheckGoto();
                if (this.Is_last_goto_stat)
                {
                    Debug.Log("Деактивируем!!!");
                    this.Obj_panel_anchor.transform.parent.GetComponent<UIScrollView>().enabled = false;
                }
                else
                {
                    Debug.Log("Активируем!!!");
                    this.InputActivate();
                }
            }
            if (this.V_goto >= 0)
            {
                int index = this.Table.FindById(this.V_goto);
                if ((index >= 0) && (this.Table.items[index].V_top > (this.UList.V_scroll_bottom + this.UList.V_overload_posts_pos)))
                {
                    this.Input_post.value = string.Empty;
                }
            }
            if (this.Table.V_last_index > 0)
            {
                if (this.Obj_panel_anchor.transform.parent.GetComponent<UIScrollView>().isDragging)
                {
                    this.Is_spring_to_new = false;
                }
                if ((!this.Is_spring_to_new && !this.Obj_panel_anchor.transform.parent.GetComponent<UIScrollView>().isDragging) && ((this.Table.items[this.Table.V_last_index].ID == this.V_last_id) && (this.Table.items[this.Table.V_last_index].V_bottom > ((this.UList.V_scroll_bottom + this.UList.V_overload_posts_pos) - 20f))))
                {
                    this.Is_spring_to_new = true;
                }
                if (this.Is_spring_to_new && (this.Table.items[this.Table.V_last_index].V_bottom < (this.UList.V_scroll_bottom + this.UList.V_overload_posts_pos)))
                {
                    // The step is -1.5 × deltaTime, clamped to the range -0.15 to 0.15. For
                    // example, at 0.016 s per frame the step is -0.024, while a 0.2 s frame gives
                    // -0.3, which is clamped to -0.15.
                    float step = -1.5f * Time.deltaTime;
                    float stepLimit = -0.15f;
                    if (step < stepLimit)
                    {
                        step = stepLimit;
                    }
                    else if (step > -stepLimit)
                    {
                        step = -stepLimit;
                    }
                    this.Obj_panel_anchor.transform.parent.GetComponent<UIScrollView>().Scroll(step);
                }
            }
        }

        public void OnSmileBtn()
        {
            UISmilePanel.Inst.OnActive(this.Input_post);
        }

        /// <summary>
        /// Tracks the highest id and stores the post in the slot the list assigns for its id and
        /// neighbour ids. Only during Set's creating mode is a row object created immediately.
        /// Otherwise the list creates rows on demand through onCreateNew.
        /// </summary>
        private void PDE_add(PanelData_Element New_DPE)
        {
            Debug.Log("CHAT MESSAGE === " + New_DPE.name);
            if (New_DPE.id > this.V_last_id)
            {
                this.V_last_id = New_DPE.id;
            }
            this.Memory_index = this.UList.SetFreeElement(New_DPE.id, New_DPE.prev_id, New_DPE.next_id);
            this.Posts_array[this.Memory_index] = New_DPE;
            if (this.UList.Is_creating_mode)
            {
                this.UList.AddObject(this.Memory_index);
            }
        }

        /// <summary>
        /// Fully rebuilds the screen from a first batch. Callbacks are cleared before they are
        /// re-added so repeated Set calls do not stack them. Creating mode is on only during the
        /// initial Set_additional, so those posts get rows at once. The scroll reset and Reposition
        /// then lay out the rows.
        /// </summary>
        public void Set(PanelData data)
        {
            this.SetNull();
            GeneralPrefs.SetObjActive(this.objModerHalpMessage, data.can_moder);
            this.UList.onCreateNew.Clear();
            EventDelegate.Add(this.UList.onCreateNew, delegate {
                this.InitPostObject(this.UList.New_object, this.UList.index, 0f);
            });
            this.UList.onLoadRequest.Clear();
            EventDelegate.Add(this.UList.onLoadRequest, delegate {
                // Asks the server for more posts with the list's start id, direction and count.
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Chat_GetAdditionalPosts, false, new int[] { this.UList.load_from, this.UList.load_way, this.UList.V_load_num });
            });
            this.UList.Is_creating_mode = true;
            if (!base.gameObject.activeSelf)
            {
                base.gameObject.SetActive(true);
            }
            this.Set_additional(data, false);
            this.UList.Is_creating_mode = false;
            this.panel_data = data;
            this.Obj_panel_anchor.transform.parent.GetComponent<UIScrollView>().ResetPosition();
            this.Obj_panel_anchor.transform.parent.GetComponent<UIScrollView>().UpdatePosition();
            if (this.Table.V_last_index >= 0)
            {
                this.UList.Reposition(-1, this.Table.V_last_index);
            }
            this.UpdateCanWriteMessage(data);
            if (clanId < 0)
            {
                this.labelTitle.text = ScriptLocalization.chat_title;
            }
            else
            {
                this.labelTitle.text = ScriptLocalization.chat_title + " \"" + clanName + "\"";
            }
        }

        /// <summary>
        /// Merges a later batch of posts. Posts are ignored while the screen is inactive, but the
        /// write permission is always refreshed.
        /// </summary>
        public void Set_additional(PanelData data, bool Is_goto_request)
        {
            this.UpdateCanWriteMessage(data);
            if (base.gameObject.activeSelf)
            {
                if (data.posts != null)
                {
                    foreach (PanelData_Element element in data.posts)
                    {
                        // This is the player's own post confirmed by SendRequest. It plays the
                        // send sound and reactivates input at once if the content fits without
                        // scrolling. Otherwise LateUpdate reactivates it when the goto ends.
                        if (element.id == this.My_chat_message_id)
                        {
                            this.My_chat_message_id_beforeactivation = this.My_chat_message_id;
                            this.My_chat_message_id = -1;
                            AudioManager.PlaySound(AudioManager.SoundList.MessageSend);
                            if (this.PanL.height > this.ScrollV.bounds.size.y)
                            {
                                this.InputActivate();
                            }
                        }
                        this.PDE_add(element);
                    }
                }
                this.UList.Is_wait_request = false;
            }
            // For a goto batch, the goto range runs from the last post's id to the first post's
            // id.
            if (Is_goto_request)
            {
                Debug.Log("Запрос перехода к сообщению получен");
                PanelData_Element[] elementArray = data.posts.ToArray();
                Debug.Log("С " + elementArray[0].id + " до " + elementArray[elementArray.Length - 1].id);
                this.UList.V_goto_from = elementArray[elementArray.Length - 1].id;
                this.UList.V_goto_to = elementArray[0].id;
            }
        }

        /// <summary>
        /// Handles the server's reply to a send. A non-negative id is the new post's id, and a
        /// negative id means failure.
        /// </summary>
        public void SendRequest(int id)
        {
            Debug.Log("Пришел ответ на новое сообщение: " + id);
            if (id >= 0)
            {
                Debug.Log("Отправлен реквест");
                // If rows exist, this fetches 30 posts starting from id + 5 in direction -1 and
                // jumps to the new post. With no rows, it reloads the whole general or clan chat
                // instead.
                if (this.UList.transform.childCount > 0)
                {
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.Chat_GetAdditionalPosts, true, new int[] { id + 5, -1, 30 });
                    this.UList.V_goto = id;
                    this.UList.V_goto_from = id;
                    this.UList.V_goto_to = id;
                    this.My_chat_message_id = id;
                }
                else
                {
                    Debug.Log("Отправлен реквест = " + clanId);
                    if (clanId < 0)
                    {
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.Chat, new object[0]);
                    }
                    else
                    {
                        Debug.Log("Отправлен реквест == " + clanId);
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.ChatClan, clanId, new string[] { clanName });
                    }
                }
            }
            else
            {
                // The counter was set to 1 on send. Failures raise it to 2 and 3, and each time
                // the same text is resent. A third failure (4) shows an error, cancels the goto
                // and clears the input, for three attempts in total.
                this.V_send_try_num++;
                if (this.V_send_try_num <= 3)
                {
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.Chat_SendPost, this.Input_post.value, new int[0]);
                }
                else
                {
                    ActionManager.Instance.ShowError(ScriptLocalization.message_chatNotSended);
                    this.UList.V_goto = -1;
                    this.UList.V_goto_from = -1;
                    this.UList.V_goto_to = -1;
                    this.InputActivate();
                }
            }
        }

        /// <summary>
        /// Returns the screen to an empty state. It must run before posts are added because it
        /// ensures handlers, caches the list and table components, and wipes all 100 slots.
        /// </summary>
        public void SetNull()
        {
            this.Awake_Script();
            if (this.Obj_smile_panel.activeSelf)
            {
                this.Obj_smile_panel.SetActive(false);
            }
            Debug.Log("Обнуление экрана чата");
            if (this.UList == null)
            {
                this.UList = this.Obj_panel_anchor.GetComponent<UIUnlimitedList_Galvaro>();
            }
            if (this.Table == null)
            {
                this.Table = this.Obj_panel_anchor.GetComponent<UITable_Galvaro>();
            }
            this.UList.V_goto_pos = -270f;
            // The panel's resting position is captured only the first time. Every later reset
            // restores the panel to it.
            if (this.Panel_pos_null == new Vector3(0f, 0f, 1f))
            {
                this.Panel_pos_null = this.Obj_panel_anchor.transform.parent.localPosition;
                this.SetOffset();
            }
            this.Table.DeleteAll(true);
            for (int i = 0; i < this.Posts_array.Length; i++)
            {
                this.Posts_array[i] = new PanelData_Element();
            }
            this.V_posts_array_num = 0;
            // Grows the list's element array to 100 whenever it is not larger than Posts_array, so
            // that slot indices stay in range.
            if (this.UList.A_elements.Length <= this.Posts_array.Length)
            {
                this.UList.ResizeElements(this.Posts_array.Length);
            }
            this.V_last_id = 0;
            this.Input_post.enabled = true;
            this.Input_post.gameObject.GetComponent<BoxCollider>().enabled = true;
            this.Button_add_post.enabled = true;
            this.Button_add_post.GetComponent<UIWidget>().color = new Vector4(1f, 1f, 1f, 1f);
            this.V_goto = -1;
            this.V_goto_from = -1;
            this.Input_post.value = string.Empty;
            this.Obj_panel_anchor.transform.parent.GetComponent<UIScrollView>().enabled = true;
            this.UList.Preparetion();
            // Removes any running spring animation before restoring the position, so that the
            // spring does not drag the panel away again.
            Destroy(this.Obj_panel_anchor.transform.parent.GetComponent<SpringPanel>());
            this.Obj_panel_anchor.transform.parent.localPosition = this.Panel_pos_null;
            this.SetOffset();
            Debug.Log("======================Обнуление экрана чата 2 " + this.Obj_panel_anchor.transform.parent.localPosition.ToString());
        }

        private void OnEnable()
        {
            this.forceUpdatePosition = 0.5f;
        }

        /// <summary>
        /// Records the id of the last post the server reports and passes it to the list as its
        /// upper bound.
        /// </summary>
        public void SetLastElement(int id)
        {
            Debug.Log("================================Установлен последний ID элемент: " + id);
            this.last_element_id = id;
            this.UList.V_id_last = this.last_element_id;
        }

        /// <summary>
        /// Records the id of the first post the server reports and passes it to the list as its
        /// lower bound.
        /// </summary>
        public void SetFirstElement(int id)
        {
            Debug.Log("--------------------------------Установлен первый ID элемент: " + id);
            this.first_element_id = id;
            this.UList.V_id_first = this.first_element_id;
        }

        /// <summary>
        /// Switches between the message input and an error line. When writing is not allowed, an
        /// active ban cooldown shows the ban message, and otherwise the server's reason is shown.
        /// </summary>
        public void UpdateCanWriteMessage(PanelData data)
        {
            if (!data.can_write)
            {
                if (Player.cooldownBan > 0)
                {
                    this.Input_post_error.GetComponent<UILabel>().text = Player.banMessage;
                }
                else
                {
                    this.Input_post_error.GetComponent<UILabel>().text = data.can_write_msg;
                }
                if (this.Button_add_post.gameObject.activeSelf)
                {
                    this.Button_add_post.gameObject.SetActive(false);
                }
                if (this.Input_post.label.gameObject.activeSelf)
                {
                    this.Input_post.label.gameObject.SetActive(false);
                }
                if (this.Input_post.gameObject.activeSelf)
                {
                    this.Input_post.gameObject.SetActive(false);
                }
                if (!this.Input_post_error.transform.parent.gameObject.activeSelf)
                {
                    this.Input_post_error.transform.parent.gameObject.SetActive(true);
                }
                if (!this.Input_post_error.activeSelf)
                {
                    this.Input_post_error.SetActive(true);
                }
            }
            else
            {
                this.Message_Girl.SetActive(false);
                if (!this.Button_add_post.gameObject.activeSelf)
                {
                    this.Button_add_post.gameObject.SetActive(true);
                }
                if (!this.Input_post.label.gameObject.activeSelf)
                {
                    this.Input_post.label.gameObject.SetActive(true);
                }
                if (!this.Input_post.gameObject.activeSelf)
                {
                    this.Input_post.gameObject.SetActive(true);
                }
                if (this.Input_post_error.transform.parent.gameObject.activeSelf)
                {
                    this.Input_post_error.transform.parent.gameObject.SetActive(false);
                }
                if (this.Input_post_error.activeSelf)
                {
                    this.Input_post_error.SetActive(false);
                }
                if (this.Message_Girl.activeSelf)
                {
                    this.Message_Girl.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Unlocks the input, send button and scroll view, clears the pending confirmation and goto
        /// markers, and sets the list back to Only_way 0. The typed text is left unchanged.
        /// </summary>
        public void InputActivateIfNeed()
        {
            this.My_chat_message_id_beforeactivation = -1;
            this.Obj_panel_anchor.transform.parent.GetComponent<UIScrollView>().enabled = true;
            this.Input_post.enabled = true;
            this.Input_post.CancelInvoke();
            this.Input_post.RemoveFocus();
            this.Input_post.gameObject.GetComponent<BoxCollider>().enabled = true;
            this.Button_add_post.enabled = true;
            this.Button_add_post.GetComponent<UIWidget>().color = Color.white;
            this.UList.Only_way = 0;
            this.V_goto = -1;
            this.V_goto_from = -1;
        }

        /// <summary>
        /// Clears the typed text before unlocking. It is used after a post is confirmed, after a
        /// goto ends, and after sending is abandoned.
        /// </summary>
        private void InputActivate()
        {
            this.Input_post.value = string.Empty;
            this.InputActivateIfNeed();
        }

        /// <summary>
        /// Prepends "name, " unless the input still contains the previously added name, which is
        /// then swapped for the new name. StringBuilder.Replace swaps every occurrence. For
        /// example, Last_add_name "Ann" with input "Ann, hi" and a click on "Bob" gives "Bob, hi".
        /// </summary>
        private void AddNameToInput(string name)
        {
            if ((this.Last_add_name == string.Empty) || !this.Input_post.value.Contains(this.Last_add_name))
            {
                this.Input_post.value = name + ", " + this.Input_post.value;
            }
            else
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(this.Input_post.value);
                builder.Replace(this.Last_add_name, name);
                this.Input_post.value = builder.ToString();
            }
            this.Last_add_name = name;
        }

        private void SetOffset()
        {
            // The clip offset y equals minus the panel's local y plus PanelOffsetY. For example, a
            // y of 120 with the default -10 gives -130.
            this.Table.transform.parent.GetComponent<UIPanel>().clipOffset = new Vector2(0f, -this.Table.transform.parent.localPosition.y + this.PanelOffsetY);
        }

        /// <summary>
        /// Looks up the scene instance through the current ActionManager state on first use and
        /// caches it.
        /// </summary>
        public static UIChat Inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIChat>();
                }
                return instValue;
            }
        }

        /// <summary>
        /// Batch payload for Set and Set_additional, with the write permission, its message and the
        /// posts.
        /// </summary>
        public class PanelData
        {
            public int id;
            public bool can_write;
            public bool can_moder;
            public string can_write_msg = string.Empty;
            public int can_write_id;
            public List<GameCore.UI.Chat.UIChat.PanelData_Element> posts;
        }

        /// <summary>
        /// One chat post. The prev_id and next_id values give the list its neighbours, Obj is the
        /// row object, and timeOfCreation with realCurrentTime drive the row timer.
        /// </summary>
        public class PanelData_Element
        {
            public int id;
            public int player_id;
            public string name;
            public int gender;
            public bool online;
            public string text;
            public int text_link_id;
            public int next_id;
            public int prev_id;
            public GameObject Obj;
            public bool Is_locked;
            public bool Is_deleted;
            public bool moderEdit;
            public bool msg_for_me;
            public bool msg_from_moder;
            public int timeOfCreation;
            public float realCurrentTime;
            public int send_count;
            public bool Is_sended;
        }
    }
}
