/*
 * Drives the clan panel: Set takes a PanelData snapshot and rebuilds the view. It toggles the
 * action buttons from the link flags, lays out up to three page-number buttons plus first and last
 * jumps, spawns one row per member and one icon object per building, and fills the stat labels.
 * Layout and image work wait for Update: Set only raises the reposition flags and stores the data.
 * Update then repositions the table and grid once and polls the building and emblem downloads
 * every frame, turning each finished texture into a sprite and disposing the download. Start wires
 * the fixed action buttons once, while Set rebuilds the page and member handlers on every call.
 * SetNotInClan swaps the two background roots.
 */
using UnityEngine;
using GameCore.Common;
using I2.Loc;

namespace GameCore.UI.Clan
{
    public class UIClan : MonoBehaviour, Common.UIRootNode
    {
        [SerializeField]
        public GameObject Background_Clan;
        [SerializeField]
        public GameObject Background_NotInClan;
        [SerializeField]
        public UIButton Page_ToStart;
        [SerializeField]
        public UIButton Page_ToEnd;
        [SerializeField]
        public UIButton Page_1, Page_2, Page_3;
        [SerializeField]
        public GameObject Prefab_element;
        [SerializeField]
        public GameObject Scroll_anchor;
        /// <summary>
        /// Set raises this after spawning member rows; Update consumes it, so the table is
        /// repositioned and the scroll view reset only once per rebuild.
        /// </summary>
        private bool IsNeedReposition = false;
        [SerializeField]
        public UI2DSprite Spr_gerb;
        [SerializeField]
        public UILabel Label_name;
        [SerializeField]
        public UILabel Label_data;
        [SerializeField]
        public UILabel Label_description;
        [SerializeField]
        public UILabel Label_level;
        [SerializeField]
        public UILabel Label_exp;
        [SerializeField]
        public GameObject Prefab_build;
        [SerializeField]
        public GameObject Scroll_build;
        /// <summary>
        /// Same one-shot flag, for the building icon grid.
        /// </summary>
        private bool IsNeedBuildReposition = false;
        /// <summary>
        /// Parallel arrays: Obj_build[i] is the icon object that receives the texture of download
        /// WWW_build[i]. Set resizes both to the building count, and Update sets WWW_build entries
        /// to null as they finish.
        /// </summary>
        [SerializeField]
        public GameObject[] Obj_build = new GameObject[5];
        [SerializeField]
        public GameCore.Data.WWWWrapped[] WWW_build = new GameCore.Data.WWWWrapped[5];
        [SerializeField]
        public UIButton Button_bonus;
        [SerializeField]
        public UIButton Button_builds;
        [SerializeField]
        public UIButton Button_budget;
        [SerializeField]
        public UIButton Button_portal;
        [SerializeField]
        public UIButton Button_forum;
        [SerializeField]
        public UIButton Button_chat;
        [SerializeField]
        public UIButton Button_history;
        [SerializeField]
        public UIButton Button_invites;
        [SerializeField]
        public UIButton Button_hint;
        [SerializeField]
        public UIButton Button_inviteClan;
        [SerializeField]
        public UIButton Button_want_to_clan;
        [SerializeField]
        public UIButton Button_best_clans;
        [SerializeField]
        public UIButton Button_create_clan;
        /// <summary>
        /// Last data passed to Set; Update polls downloads only once this is non-null, and clears
        /// its gerb field after using the texture.
        /// </summary>
        private PanelData panel_data;
        /// <summary>
        /// Rebuilds the whole clan view from data, so calling it again replaces rows, icons and
        /// page handlers instead of adding to them. The emblem sprite is hidden here and shown
        /// again by Update when the emblem download finishes.
        /// </summary>
        public void Set(PanelData data)
        {
            if (Spr_gerb.gameObject.activeSelf)
                Spr_gerb.gameObject.SetActive(false);
            if (!Background_Clan.activeSelf)
                Background_Clan.SetActive(true);
            if (Background_NotInClan.activeSelf)
                Background_NotInClan.SetActive(false);
            // Old member rows and building icons are removed so that repeated Set calls do not
            // stack duplicates.
            foreach (Transform child in Scroll_anchor.transform)
                GameObject.Destroy(child.gameObject);
            foreach (Transform child in Scroll_build.transform)
                GameObject.Destroy(child.gameObject);
            
            //bank
            if (!data.budget_link)
                Button_budget.gameObject.SetActive(false);
            else
                Button_budget.gameObject.SetActive(true);
            
            //portal
            if (!data.portal_link)
                Button_portal.gameObject.SetActive(false);
            else
                Button_portal.gameObject.SetActive(true);
            
            // Unlike the other action buttons, the clan invite button is shown regardless of the
            // data flags.
            Button_inviteClan.gameObject.SetActive(true);
            
            
            // Each link flag maps to one button: true shows it and false hides it, and the click
            // handler attached in Start stays in place either way.
            if (!data.bonus_link)
                Button_bonus.gameObject.SetActive(false);
            else
                Button_bonus.gameObject.SetActive(true);
            if (!data.builds_link)
                Button_builds.gameObject.SetActive(false);
            else
                Button_builds.gameObject.SetActive(true);
            if (!data.forum_link)
                Button_forum.gameObject.SetActive(false);
            else
                Button_forum.gameObject.SetActive(true);
            if (!data.chat_link)
                Button_chat.gameObject.SetActive(false);
            else
                Button_chat.gameObject.SetActive(true);
            if (!data.history_link)
                Button_history.gameObject.SetActive(false);
            else
                Button_history.gameObject.SetActive(true);
            if (!data.invites_link)
                Button_invites.gameObject.SetActive(false);
            else
                Button_invites.gameObject.SetActive(true);
            if (!data.hint_link)
                Button_hint.gameObject.SetActive(false);
            else
                Button_hint.gameObject.SetActive(true);

            // Page count rounds up: 45 members with a page size of 20 gives 2.25, so 3 pages; no
            // members gives 0 pages.
            int Max_page = Mathf.CeilToInt((float)data.members_count / (float)data.page_size);

            //Moving buttons
            Page_ToStart.onClick.Clear();
            // Handlers are cleared first because Set can run many times, and EventDelegate.Add
            // would otherwise pile up jumps.
            Page_ToEnd.onClick.Clear();
            // The jump-to-first button is hidden on pages 1 and 2 and appears from page 3 on.
            if (data.page < 3)
                Page_ToStart.gameObject.SetActive(false);
            else
            {
                Page_ToStart.gameObject.SetActive(true);
                EventDelegate.Add(Page_ToStart.onClick, delegate()
                {
                    GoToPage(1);
                });
            }
            // Jump-to-last is hidden on the last two pages: with 10 pages it shows on page 8 and
            // hides on pages 9 and 10. Its handler captures the Max_page computed in this call.
            if (data.page > Max_page - 2)
                Page_ToEnd.gameObject.SetActive(false);
            else
            {
                Page_ToEnd.gameObject.SetActive(true);
                EventDelegate.Add(Page_ToEnd.onClick, delegate()
                {
                    GoToPage(Max_page);
                });
            }

            //Setting buttons of pages
            if (Max_page == 0)
            {
                // No pages: all three number buttons are hidden.
                SetPageButton(Page_1);
                SetPageButton(Page_2);
                SetPageButton(Page_3);
            }
            else
                if (Max_page == 1)
                {
                    // One page: only the middle button shows, as current page 1.
                    SetPageButton(Page_1);
                    SetPageButton(Page_2, true);
                    SetPageButton(Page_3);
                }
                else
                    if (Max_page == 2)
                        if (data.page == 1)
                        {
                            // Two pages while on page 1: the middle button shows current page 1
                            // and the right one offers page 2.
                            SetPageButton(Page_1);
                            SetPageButton(Page_2, true);
                            SetPageButton(Page_3, true, 2, false);
                        }
                        else
                        {
                            // Two pages on any other page: the left button offers page 1 and the
                            // middle shows current page 2.
                            SetPageButton(Page_1, true, 1, false);
                            SetPageButton(Page_2, true, 2);
                            SetPageButton(Page_3);
                        }
                    else
                        if (data.page == 1)
                        {
                            // Three or more pages on page 1: the buttons read 1 (current), 2 and
                            // 3.
                            SetPageButton(Page_1, true);
                            SetPageButton(Page_2, true, 2, false);
                            SetPageButton(Page_3, true, 3, false);
                        }
                        else
                            if (data.page == Max_page)
                            {
                                // On the last page the window ends there: with 10 pages the
                                // buttons read 8, 9 and 10, with 10 as current.
                                SetPageButton(Page_1, true, Max_page - 2, false);
                                SetPageButton(Page_2, true, Max_page - 1, false);
                                SetPageButton(Page_3, true, Max_page);
                            }
                            else
                            {
                                // Otherwise the current page sits in the middle, so page 5 shows
                                // 4, 5 and 6.
                                SetPageButton(Page_1, true, data.page - 1, false);
                                SetPageButton(Page_2, true, data.page);
                                SetPageButton(Page_3, true, data.page + 1, false);
                            }
            //When there is some members, create them
            if (data.members != null)
            {
                // Each member becomes one row under the table anchor; scale and position are reset
                // so the UITable can place it when Update repositions.
                foreach (PanelData_members Item in data.members)
                    {
                        GameObject temp_object = (GameObject)GameObject.Instantiate(Prefab_element);
                        temp_object.transform.parent = Scroll_anchor.transform;
                        temp_object.transform.localScale = new Vector3(1f, 1f, 1f);
                        temp_object.transform.localPosition = new Vector3(0f, 0f, 0f);
                        // Row text is name, rank name and clan experience, so name A, rank B and
                        // 120 experience give "A B (120)".
                        string temp_string =
                            Item.name +
                            " " +
                            Item.rank_name +
                            " (" +
                            Item.clan_exp + ")";
                        temp_object.transform.Find("Label").GetComponent<UILabel>().text = temp_string;
                        // The id is copied into a local declared inside the loop, so each row's
                        // click handler requests the profile of its own member.
                        int this_id = Item.id;
                        EventDelegate.Add(temp_object.GetComponent<UIButton>().onClick, delegate ()
                        {
                            ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, this_id, new string[0]);
                        });
                    }


                // Raised only when the member list is non-null; a null list leaves the table empty
                // and not repositioned.
                IsNeedReposition = true;
            }
            Label_name.text = data.name;
            // Localized stat texts serve as format strings that are filled with the clan values.
            Label_level.text = string.Format(ScriptLocalization.clan_stats_level, data.level);
            Label_data.text = string.Format(ScriptLocalization.clan_stats_founded, data.date_added);
            Label_description.text = string.Format(ScriptLocalization.clan_stats_about, data.about);
            // The experience text takes two arguments: current experience, then the amount needed.
            Label_exp.text = string.Format(ScriptLocalization.clan_stats_exp, data.exp, data.need_exp);
            //Build ico

            if (data.builds.Count > 0)
            {
                // Both arrays are sized to the building count so that index i lines up between
                // downloads and icon objects.
                System.Array.Resize<GameObject>(ref Obj_build, data.builds.Count);
                System.Array.Resize<GameCore.Data.WWWWrapped>(ref WWW_build, data.builds.Count);

                // WWW_build then takes the list's elements directly, so it holds the same download
                // objects as data.builds.
                WWW_build = data.builds.ToArray();


                // One icon object is spawned per building and kept at the same index; its sprite
                // stays empty until Update sees the matching download finish.
                for (int i = 0; i < WWW_build.Length; i++)
                {
                    GameObject temp_object = (GameObject)GameObject.Instantiate(Prefab_build);
                    temp_object.transform.parent = Scroll_build.transform;
                    temp_object.transform.localScale = new Vector3(1f, 1f, 1f);
                    temp_object.transform.localPosition = new Vector3(0f, 0f, 0f);
                    Obj_build[i] = temp_object;
                }
                IsNeedBuildReposition = true;
            }
            // Stored so that Update can poll this data's emblem download.
            panel_data = data;
        }
        /// <summary>
        /// Switches to the not-in-clan background; the clan view's content is left as it was and is
        /// not cleared.
        /// </summary>
        public void SetNotInClan()
        {
            Background_Clan.SetActive(false);
            Background_NotInClan.SetActive(true);
        }


        /// <summary>
        /// Hides the button.
        /// </summary>
        private void SetPageButton(UIButton Button)
        {
            SetPageButton(Button, false, 1, true);
        }
        /// <summary>
        /// Shows the button as current page 1 when Is_active is true, and hides it otherwise.
        /// </summary>
        private void SetPageButton(UIButton Button, bool Is_active)
        {
            SetPageButton(Button, Is_active, 1, true);
        }
        /// <summary>
        /// Shows the button labelled with Page, marked as current, or hides it.
        /// </summary>
        private void SetPageButton(UIButton Button, bool Is_active, int Page)
        {
            SetPageButton(Button, Is_active, Page, true);
        }
        /// <summary>
        /// Clears the old handler, then either hides the button or shows it labelled with Page and
        /// bound to GoToPage(Page). The current page is tinted green with its UIButton component
        /// disabled; other pages are white and enabled.
        /// </summary>
        private void SetPageButton(UIButton Button, bool Is_active, int Page, bool Is_current)
        {
            Button.onClick.Clear();
            if (Is_active)
            {
                Button.gameObject.SetActive(true);
                if (Is_current)
                {
                    Button.enabled = false;
                    Button.defaultColor = new Vector4(0f, 1f, 0f, 1f);
                }
                else
                {
                    Button.enabled = true;
                    Button.defaultColor = new Vector4(1f, 1f, 1f, 1f);
                }
                // The number label sits on the button's own game object.
                Button.GetComponent<UILabel>().text = Page.ToString();
                EventDelegate.Add(Button.onClick, delegate()
                {
                    GoToPage(Page);
                });
            }
            else
                Button.gameObject.SetActive(false);
        }
        public void GoToPage(int page)
        {
        }


        /// <summary>
        /// Attaches each fixed action button to its handler once for the component's lifetime; Set
        /// only toggles visibility, so these handlers survive repeated Set calls.
        /// </summary>
        void Start()
        {
            EventDelegate.Add(Button_bonus.onClick, delegate ()
            {
                Button_Bonus_Scr();
            });
            EventDelegate.Add(Button_budget.onClick, delegate ()
            {
                Button_Budget_Scr();
            });
            EventDelegate.Add(Button_builds.onClick, delegate ()
            {
                Button_Builds_Scr();
            });
            EventDelegate.Add(Button_chat.onClick, delegate ()
            {
                Button_Chat_Scr();
            });
            EventDelegate.Add(Button_forum.onClick, delegate ()
            {
                Button_Forum_Scr();
            });
            EventDelegate.Add(Button_hint.onClick, delegate ()
            {
                Button_Hint_Scr();
            });
            EventDelegate.Add(Button_history.onClick, delegate ()
            {
                Button_History_Scr();
            });

            EventDelegate.Add(Button_inviteClan.onClick, delegate ()
            {
                Button_InviteClan_Scr();
            });

            EventDelegate.Add(Button_invites.onClick, delegate ()
            {
                Button_Invites_Scr();
            });
            EventDelegate.Add(Button_portal.onClick, delegate ()
            {
                Button_Portal_Scr();
            });

            EventDelegate.Add(Button_want_to_clan.onClick, delegate ()
            {
                Button_want_to_clan_Scr();
            });
            EventDelegate.Add(Button_best_clans.onClick, delegate ()
            {
                Button_best_Scr();
            });
            EventDelegate.Add(Button_create_clan.onClick, delegate ()
            {
                Button_create_clan_Scr();
            });
        }


        void Update()
        {
            // Runs at most once per Set: it rebuilds the member table layout and puts the
            // surrounding scroll view back at its start.
            if (IsNeedReposition)
            {
                Scroll_anchor.GetComponent<UITable>().Reposition();
                Scroll_anchor.transform.parent.GetComponent<UIScrollView>().ResetPosition();
                IsNeedReposition = false;
            }
            if (IsNeedBuildReposition)
            {
                // Same for the building icon grid.
                Scroll_build.GetComponent<UIGrid>().Reposition();
                Scroll_build.transform.parent.GetComponent<UIScrollView>().ResetPosition();
                IsNeedBuildReposition = false;
            }
            // Downloads are polled every frame until each one completes.
            if (panel_data != null)
            {
                //Builds ico
                for (int i = 0; i < WWW_build.Length; i++)
                {
                    // Each finished download is consumed once: its texture is read, the download
                    // is disposed and the slot is set to null so later frames skip it.
                    if (WWW_build[i] != null && WWW_build[i].isDone)
                    {
                        Texture2D temp_texture_build = WWW_build[i].texture;
                        WWW_build[i].Dispose();
                        WWW_build[i] = null;
                        // The sprite spans the whole texture, with its pivot at the bottom-left
                        // corner (Vector2.zero).
                        Obj_build[i].GetComponent<UI2DSprite>().sprite2D = Sprite.Create(temp_texture_build, new Rect(0f, 0f,
                            temp_texture_build.width, temp_texture_build.height), Vector2.zero); 
                    }
                }



                //Gerb
                if (panel_data.gerb != null && panel_data.gerb.isDone)
                {
                    // The emblem follows the same consume-once pattern, and only here is the
                    // emblem sprite made visible again.
                    Texture2D temp_texture = panel_data.gerb.texture;
                    panel_data.gerb.Dispose();
                    panel_data.gerb = null;
                    Spr_gerb.gameObject.SetActive(true);
                    Spr_gerb.sprite2D = Sprite.Create(temp_texture, new Rect(0f, 0f,
                        temp_texture.width, temp_texture.height), Vector2.zero);
                }
            }
        }


        private void Button_Bonus_Scr()
        {
            Debug.Log("Функционал кнопки Бонус");
        }

        private void Button_Builds_Scr()
        {
            Debug.Log("Функционал кнопки Постройки");
        }
        private void Button_Budget_Scr()
        {
        }
        private void Button_Portal_Scr()
        {
            Debug.Log("Функционал кнопки Портал");
        }
        private void Button_Forum_Scr()
        {
            Debug.Log("Функционал кнопки Форум");
        }
        private void Button_Chat_Scr()
        {
            Debug.Log("Функционал кнопки Чат");
        }
        private void Button_History_Scr()
        {
            Debug.Log("Функционал кнопки История клана");
        }
        private void Button_Invites_Scr()
        {
            Debug.Log("Функционал кнопки Набор в клан");
        }
        private void Button_Hint_Scr()
        {
            Debug.Log("Функционал кнопки Объявления");
        }
        private void Button_InviteClan_Scr()
        {
            Debug.Log("Функционал кнопки Вступление в клан");
        }
        private void Button_want_to_clan_Scr()
        {
        }

        /// <summary>
        /// Queues a best-clans request through ActionManager.
        /// </summary>
        private void Button_best_Scr()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Best_Clans);
        }

        private void Button_create_clan_Scr()
        {
            Debug.Log("Функционал кнопки Создание клана");
        }








        /// <summary>
        /// Snapshot of one clan page sent to Set; page is 1-based and, together with page_size and
        /// members_count, drives the page buttons.
        /// </summary>
        public class PanelData
        {
            public int id;
            public int page;
            public int page_size;
            public int members_count;
            public string name;
            public string about;
            public int level;
            public string date_added;
            public string exp;
            public string need_exp;
            public int build_percent;
            /// <summary>
            /// Image downloads for building icons, matched by index to the spawned icon objects.
            /// </summary>
            public System.Collections.Generic.List<GameCore.Data.WWWWrapped> builds;
            /// <summary>
            /// Emblem download; Update disposes it and sets this field to null once it is done.
            /// </summary>
            public GameCore.Data.WWWWrapped gerb;
            public int clan_gold;
            public int clan_silver;
            /// <summary>
            /// Link flags choose which action buttons Set shows.
            /// </summary>
            public bool bonus_link;
            public bool builds_link;
            public bool budget_link;
            public bool portal_link;
            public bool forum_link;
            public bool chat_link;
            public bool chat_new_message;
            public bool history_link;
            public bool invites_link;
            public bool hint_link;
            /// <summary>
            /// Members of the current page; may be null, in which case no rows are created.
            /// </summary>
            public System.Collections.Generic.List<PanelData_members> members;
        }
        /// <summary>
        /// One member row: id feeds the profile request on click, and name, rank_name and clan_exp
        /// form the row label.
        /// </summary>
        public class PanelData_members
        {
            public int id;
            public string name;
            public int rank_id;
            public string rank_name;
            public int clan_exp;
            public int gender;
            public bool not_active;
        }
    }
}
