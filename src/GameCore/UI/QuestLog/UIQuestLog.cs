/*
 * Drives the quest log screen for one chapter: it shows the chapter header and a progress bar,
 * builds one row per quest, and plays the reward and trophy popups. Set clears the list and
 * rebuilds it from a PanelData. Complete, called with fresh data for the same chapter, fades out
 * rows whose quests are gone, then rebuilds after a reward delay. Each row is two objects: a
 * visible element under listOverlay, and a sized placeholder in List that the table lays out and
 * the element follows. Update animates the progress bar toward NewValExp and moves floating reward
 * items.
 */
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using UnityEngine;
using GameCore.UI.Notification;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI.Tooltip;
using GameCore.UI.Common;

namespace GameCore.UI.QuestLog
{
    public class UIQuestLog : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Data for one chapter; progress_current over progress_max gives the bar fill, and number
        /// is the chapter number shown and used to pick decor.
        /// </summary>
        public class PanelData
        {
            public int id;
            public int number;
            public string name;
            public string description;
            public int progress_current;
            public int progress_max;
            public List<QuestInfo> quests;
            public TrophyInfo trophy_info;
            public Reward reward;
        }

        /// <summary>
        /// One quest row; when current_status reaches goal_status the row becomes clickable to
        /// complete it.
        /// </summary>
        public class QuestInfo
        {
            public string description;
            public int current_status;
            public int goal_status;
            public int id;
            public int type_id;
            public string hint;
            public int reward_gold;
            public int reward_silver;
            public int reward_exp;
        }

        public class TrophyInfo
        {
            public int id;
            public string name;
            public int bonus_param;
            public int bonus_exp;
            public int bonus_silver;
            public int bonus_diamond;
        }

        public class Reward
        {
            public int exp;
            public int silver;
            public int gold;
        }

        private List<UIWidget> widget_list = new List<UIWidget>();
        private List<UIQuest> item_list = new List<UIQuest>();

        /// <summary>
        /// Maps each shown quest id to its placeholder in List, so Complete can fade out rows whose
        /// quests no longer appear.
        /// </summary>
        private Dictionary<int, GameObject> IdObjNotReadyToComplete = new Dictionary<int, GameObject>();
        /// <summary>
        /// Holds the same ids in insertion order and is what Complete iterates; it must stay in
        /// step with the dictionary.
        /// </summary>
        private List<int> IdObjNotReadyToCompleteKeys = new List<int>();

        /// <summary>
        /// Chapter number whose decor is loaded; -1 means none, so the first UpdateDecor call
        /// always loads.
        /// </summary>
        private int V_decore_loaded = -1;
        /// <summary>
        /// Five decor slots, matched by the fixed five-step loops in UpdateDecor.
        /// </summary>
        public UI2DSprite[] L_spr2d_decore = new UI2DSprite[5];

        public bool FirstInitExpBar = false;
        public bool ShowAnimation = false;
        private bool IsExpQuest = false;
        private float CurExpQuest = 0;

        private int number = 1;
        /// <summary>
        /// When false, Set refreshes the header and decor but leaves the quest list empty; PreSet
        /// lowers it around its call.
        /// </summary>
        private bool Is_init_quests = true;
        public GameObject List = null;
        public GameObject listOverlay = null;
        public GameObject List_element = null;
        private bool IsNeedReposition = false;
        public UIButton Button_close = null;
        public UILabel chapter_name = null;
        public UILabel chapter_title = null;
        public UIProgressBar chapter_progress = null;
        public UILabel chapter_description = null;
        public UILabel chapter_description2 = null;
        public UIQuestReward quest_reward = null;

        public UIScrollView scroll_list = null;
        public UIPanel panel_list = null;
        /// <summary>
        /// Static, so it is shared by every instance of this screen; SetReward resets it to null.
        /// </summary>
        public static UIQuest quest_complete = null;
        private bool isRewardAnimation = false;
        private float animation_timer = 0f;
        public GameObject flying_text_prefab;
        public UI2DSprite Spr2d_title = null;
        private PanelData panel_data = null;

        public bool IsShownExpQuestBarChange = true;

        public List<GameObject> AnimList = new List<GameObject>();
        public GameObject RewardItem;
        public GameObject RewardPanel;
        private float ExpLastValue;
        private bool IsChangeExp = true;
        /// <summary>
        /// Target fill for the progress bar that Update moves toward; -1 means no target yet.
        /// </summary>
        private float NewValExp = -1;

        /// <summary>
        /// Clamps the chapter number to the highest one the player has, clears both row containers,
        /// sets the header and the bar target, and rebuilds rows only when Is_init_quests is set.
        /// For example, 3 of 8 gives a target of 0.375, and a progress_max of 0 gives 0.
        /// </summary>
        public void Set(PanelData data)
        {
            UINotification.ClearQuestNotifications();
            scroll_list.enabled = true;

            if (data.number > GameCore.Data.Player.get_chapter_id_max)
                data.number = GameCore.Data.Player.get_chapter_id_max;

            panel_data = data;

            List.GetComponent<UITable_Galvaro>().DeleteAll(true);
            foreach (Transform child in listOverlay.transform)            
                Destroy(child.gameObject);            

            string description = data.description;
            chapter_name.text = description;
            chapter_title.text = string.Format(I2.Loc.ScriptLocalization.quests_chapter, data.number);
            
            NewValExp = data.progress_max > 0 ? ((float)data.progress_current / (float)data.progress_max) : 0f;
            Debug.Log("((float)data.progress_current /(float) data.progress_max) " + ((float)data.progress_current /(float) data.progress_max));

            foreach (Transform child in List.transform)
            {
                Destroy(child.gameObject);
            }
            // After the immediate layout, IsNeedReposition makes FixedUpdate run Reposit once more
            // on the next physics step.
            if (Is_init_quests && data.quests != null)
            {
                AddElements(data);
                List.GetComponent<UITable_Galvaro>().LocalReposition();
                Reposit();
                IsNeedReposition = true;
            }

            int number_loaded = data.number;
            UpdateDecor(data.number);
        }

        /// <summary>
        /// Redraws the header and decor from the last data, or from an empty chapter 0, without
        /// building quest rows.
        /// </summary>
        public void PreSet()
        {

            if (panel_data != null)
            {
                Is_init_quests = false;
                Set(panel_data);
                Is_init_quests = true;
            }
            else
            {
                PanelData l_panel_data = new PanelData();
                l_panel_data.description = string.Empty;
                l_panel_data.name = string.Empty;
                l_panel_data.id = 0;
                l_panel_data.number = 0;
                l_panel_data.progress_current = 0;
                l_panel_data.progress_max = 0;
                l_panel_data.quests = new List<QuestInfo>();
                Is_init_quests = false;
                Set(l_panel_data);
                Is_init_quests = true;
            }
        }

        private void Awake()
        {            
            ShowAnimation = true;
            FirstInitExpBar = true;
        }


        /// <summary>
        /// A first call, or a call for a different chapter number, falls through to a full Set. For
        /// the same chapter it keeps the existing rows and fades out each one whose id is missing
        /// from the new data.
        /// </summary>
        public void Complete(PanelData data)
        {
            Debug.Log("UIQuestLog.Complete");
            if (panel_data == null || panel_data.number != data.number)
            {
                Debug.Log("==Set and skip");
                Set(data);
                return;
            }


            panel_data = data;

            chapter_name.text = data.description;

            foreach (int id in IdObjNotReadyToCompleteKeys)
            {
                bool isEx = false;
                if (data.quests != null)
                    foreach (QuestInfo quest in data.quests)
                    {
                        if (quest.id == id)
                        {
                            isEx = true;
                            break;
                        }

                    }
                if (!isEx)
                    List.GetComponent<UITable_Galvaro>().Init_SoftDelete(IdObjNotReadyToComplete[id], 0f, 0.4f); 
            }

            // A chapter with no quests left marks the player as due the chapter trophy.
            if (data.quests == null || data.quests.Count <= 0)
            {
                Player.is_chapter_trophy = true;
            }

            Debug.Log("==check reward");
            // panel_data was just replaced, so this tests the reward of the new data.
            if (panel_data.reward != null)
            {
                Debug.Log("==set reward==");
                UIReward_v4.PanelData reward_data = new UIReward_v4.PanelData();
                reward_data.type = UIReward_v4.RewardType.Quest;
                reward_data.exp = data.reward.exp;
                reward_data.gold = data.reward.gold;
                reward_data.silver = data.reward.silver;
                reward_data.state = true;
                StartCoroutine(ShowRewardDelayed(reward_data));
                
            }
        }

        /// <summary>
        /// Waits 0.5 s, opens the reward window, and 0.25 s later rebuilds the list from whatever
        /// panel_data holds at that moment.
        /// </summary>
        private System.Collections.IEnumerator ShowRewardDelayed(UIReward_v4.PanelData reward_data)
        {
            yield return new WaitForSeconds(0.5f);
            UIReward_v4.inst.Set(reward_data);
            yield return new WaitForSeconds(0.25f);
            Set(panel_data);
        }

        private void SetDescription(string Text)
        {
            chapter_description.text = Text;
        }

        /// <summary>
        /// Spawns a copy of RewardItem under RewardPanel for Update to float and fade. It also
        /// starts a one-second timer after which Update clears panel_data.reward.
        /// </summary>
        public void SetReward(int gold, int silver, int exp)
        {
             GameObject Reward_cur = NGUITools.AddChild(RewardPanel, RewardItem);
             Reward_cur.SetActive(true);            
             AnimList.Add(Reward_cur);
             isRewardAnimation = true;
             animation_timer = 1.0f;
             quest_complete = null;
        }

        public void CompleteMainQuest()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.QuestComplete, panel_data.id);
        }

        private void FixedUpdate()
        {
            if (IsNeedReposition)
            {
                IsNeedReposition = false;
                Reposit();
            }
        }

        /// <summary>
        /// Jumps the bar straight to val when no target exists yet or val is below the current
        /// target. A higher value is left for Update to animate: for example, a target of 0.4
        /// raised to 0.7 climbs step by step, while 0.7 lowered to 0.2 snaps at once.
        /// </summary>
        private void SetNewValExp(float val)
        {
            bool IsBigger = NewValExp < 0 || NewValExp > val;

            NewValExp = val;

            if (IsBigger)
                chapter_progress.value = val;
        }

        private void Update()
        {
            if (!UIReward_v4.isRewardActive)
            {
                // While no reward window is open, the bar grows 0.01 per frame and snaps once it
                // is within 0.01. For example, from 0.30 toward 0.345 it steps to 0.34, then sets
                // 0.345. Any value above the target also snaps down.
                if ((chapter_progress.value + 0.01f) < NewValExp)
                {
                    Debug.Log("chapter_progress.value += 0.01f");
                    chapter_progress.value += 0.01f;
                }
                else if (chapter_progress.value != NewValExp )
                {
                    Debug.Log("chapter_progress.value + 0.01f < NewValExp");
                    chapter_progress.value = NewValExp;
                }
            }
            
            if (scroll_list.enabled == false)
            {
                // Turns scrolling back on once the content is taller than the visible panel.
                if (scroll_list.bounds.size.y > panel_list.height)
                    scroll_list.enabled = true;
            }
            
            if (isRewardAnimation)
            {
                animation_timer -= Time.deltaTime;
                if (animation_timer < 0f)
                {
                    panel_data.reward = null;
                    isRewardAnimation = false;
                }
            }

            if (AnimList.Count > 0)
            {
                // Finished items are gathered first and removed afterward, because removing from
                // AnimList inside its own foreach would throw.
                List<GameObject> DeleteList = new List<GameObject>();
                foreach (GameObject Obj in AnimList)
                {
                    Vector3 V3 = Vector3.up;
                    // Each item rises 40 units per second and loses 0.35 alpha per second, so from
                    // full alpha it disappears after about 2.9 s.
                    V3 *= Time.deltaTime * 40;

                    Obj.transform.localPosition = Obj.transform.localPosition + V3;
                    Obj.GetComponent<UIWidget>().alpha -= 0.35f * Time.deltaTime;
                
                    if (Obj.GetComponent<UIWidget>().alpha <= 0f)
                    {
                        DeleteList.Add(Obj);
                    }
                }

                if (DeleteList.Count > 0)
                {
                    foreach (GameObject Obj in DeleteList)
                    {
                        AnimList.Remove(Obj);
                        Destroy(Obj);
                    }
                }
            }
        }

        private void Start()
        {
            // If a tooltip is open, a click on close only hides it; a second click plays the sound
            // and asks for the main menu.
            EventDelegate.Add(Button_close.onClick, delegate ()
            {
                if (UITooltip.IsShown())
                {
                    UITooltip.Hide();
                    return;
                }

                AudioManager.PlaySound(AudioManager.SoundList.Close);
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            });
        }

        private void OnEnable()
        {
            UINotification.HideQuestNotification();
        }

        /// <summary>
        /// Clears rows, reward items and quest-type sprites, and resets NewValExp to -1, so the
        /// next target set by SetNewValExp is applied directly rather than animated.
        /// </summary>
        private void OnDisable()
        {
            List.GetComponent<UITable_Galvaro>().DeleteAll(true);
            IconCollection.UnloadQuestTypeSprite();
            foreach (Transform child in listOverlay.transform)
                Destroy(child.gameObject);

            foreach (Transform child in RewardPanel.transform)
                Destroy(child.gameObject);
            AnimList.Clear();
            Debug.Log("OnDisable NewValExp = -1f");
            NewValExp = -1;
        }

        /// <summary>
        /// Runs only when the chapter carries trophy info. It empties the placeholder list, opens
        /// the trophy reward window with the chapter and bonus values, and passes the trophy id to
        /// UIMarketRating.CheckRewardTrophy.
        /// </summary>
        public void InitTrophy()
        {
            Debug.Log("InitTrophy ============================");
            if (panel_data.trophy_info != null)
            {
                foreach (Transform child in List.transform)
                {
                    Destroy(child.gameObject);
                }
                UIReward_v4.PanelData reward_data = new UIReward_v4.PanelData();
                reward_data.type = UIReward_v4.RewardType.Trophy;
                reward_data.chapterId = panel_data.id;
                reward_data.trophy_id = panel_data.trophy_info.id;
                reward_data.trophy_name = panel_data.trophy_info.name;
                reward_data.parameters = panel_data.trophy_info.bonus_param;
                reward_data.exp = panel_data.trophy_info.bonus_exp;
                reward_data.silver = panel_data.trophy_info.bonus_silver;
                reward_data.state = true;
                UIReward_v4.inst.Set(reward_data);
                GameCore.UI.MarketRating.UIMarketRating.CheckRewardTrophy(panel_data.trophy_info.id);
            }


        }
        /// <summary>
        /// Opens the trophy reward window with fixed values rather than chapter data.
        /// </summary>
        public void ShowReward_Test()
        {
            UIReward_v4.PanelData reward_data = new UIReward_v4.PanelData();
            reward_data.type = UIReward_v4.RewardType.Trophy;
            reward_data.chapterId = 0;
            reward_data.trophy_id = 1;
            reward_data.trophy_name = "Голова оборотня";
            reward_data.parameters = 30;
            reward_data.exp = 3;
            reward_data.silver = 3;
            reward_data.state = true;
            UIReward_v4.inst.Set(reward_data);
        }
        /// <summary>
        /// Lays out the grid, resets the parent scroll view and registers its panel with
        /// ActionManager. Scrolling is disabled when the content fits: for example, bounds of 300
        /// in a 500-high panel disable it.
        /// </summary>
        public void Reposit()
        {
            List.GetComponent<UIGrid>().Reposition();

            UIScrollView List_parent = List.transform.parent.GetComponent<UIScrollView>();

            List_parent.enabled = true;
            List_parent.ResetPosition();
            UIPanel panel = List_parent.GetComponent<UIPanel>();
            ActionManager.AddPanelPosition(panel);

            if (List_parent.bounds.size.y < List_parent.gameObject.GetComponent<UIPanel>().height)
                List_parent.enabled = false;
            else List_parent.enabled = true;
        }

        /// <summary>
        /// For each quest, creates the visible element under listOverlay and a placeholder in List
        /// with the same size. The table orders the placeholders by a running index from 1, and the
        /// element's mover follows its placeholder. A repeated quest id makes Dictionary.Add throw.
        /// </summary>
        private void AddElements(PanelData data)
        {
            number = 1;
            
            IdObjNotReadyToComplete.Clear();
            IdObjNotReadyToCompleteKeys.Clear();
            foreach (QuestInfo info in data.quests)
            {
                GameObject Obj_element = NGUITools.AddChild(listOverlay, List_element);
                Obj_element.SetActive(true);
                Obj_element.GetComponent<UIQuest>().Set(info, data.number);

                
                GameObject Obj = NGUITools.AddChild(List);
                UIWidget widget = NGUITools.AddMissingComponent<UIWidget>(Obj);

                widget.width = Obj_element.GetComponent<UIWidget>().width;
                widget.height = Obj_element.GetComponent<UIWidget>().height;
                // Only quests that have reached their goal get a button on the placeholder that
                // calls the element's OnComplete.
                if (info.current_status >= info.goal_status)
                    EventDelegate.Add(NGUITools.AddMissingComponent<UIButton>(Obj).onClick, delegate ()
                      {
                          Obj_element.GetComponent<UIQuest>().OnComplete();
                      });

                List.GetComponent<UITable_Galvaro>().Add(Obj, number++, false, true);
                Obj_element.GetComponent<FENNOVO_Scroll_ClonMover>().SetTarget(Obj.transform);
                IdObjNotReadyToComplete.Add(info.id, Obj);
                IdObjNotReadyToCompleteKeys.Add(info.id);
            }
        }

        private void UpdateDecor(int number)
        {
            // Decor reloads only when the chapter number changes. All slots and the title are
            // cleared first, so sprites from the previous chapter cannot remain.
            if (V_decore_loaded != number)
            {
                #region nullify sprites
                for (int x = 0; x < 5; x++)
                {
                    L_spr2d_decore[x].sprite2D = null;
                }
                Spr2d_title.sprite2D = null;
                #endregion
                V_decore_loaded = number;

                #region all FENNOVO loading are here
                FENNOVO_loader.FENNOVO_quest_decore_loader.PrepareChapter(V_decore_loaded);
                
                for (int x = 0; x < 5; x++)
                {                    
                    // Slots with no sprite for this chapter are hidden; the others take the
                    // loader's sprite, position and depth.
                    if (FENNOVO_loader.FENNOVO_quest_decore_loader.Spr_decore [x]== null)
                    {
                        if (L_spr2d_decore[x].gameObject.activeSelf)
                        {
                            L_spr2d_decore [x].gameObject.SetActive (false);
                        }
                    }
                    else
                    {
                        L_spr2d_decore [x].sprite2D = FENNOVO_loader.FENNOVO_quest_decore_loader.Spr_decore [x];
                        L_spr2d_decore [x].transform.localPosition = FENNOVO_loader.FENNOVO_quest_decore_loader.V3_decore_pos [x];
                        // The size comes from the sprite bounds scaled by 100, so bounds of 2.56 ×
                        // 1.28 give 256 × 128.
                        L_spr2d_decore [x].width = (int)(L_spr2d_decore [x].sprite2D.bounds.size.x * 100f);
                        L_spr2d_decore [x].height = (int)(L_spr2d_decore [x].sprite2D.bounds.size.y * 100f);
                        L_spr2d_decore [x].depth = FENNOVO_loader.FENNOVO_quest_decore_loader.int_decore_depth [x];

                        if (!L_spr2d_decore[x].gameObject.activeSelf)
                        {
                            L_spr2d_decore[x].gameObject.SetActive (true);
                        }
                    }
                }

                Spr2d_title.sprite2D = FENNOVO_loader.FENNOVO_quest_decore_loader.Spr_title;
                #endregion


            }
        }

        /// <summary>
        /// Does nothing in release builds; otherwise it queues a request that sends a chapter skip
        /// for the current chapter id.
        /// </summary>
        public void AdminSkipChapter()
        {
            if (AppplicationData.isReleaseVersion()) {
                return;
            }

            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestAdd(delegate()
            {
                GameCore.Net.AdminButtonsRequest admin_button = ActionManager.Request<GameCore.Net.AdminButtonsRequest>();
                admin_button.SendSkipChapter (panel_data.id);

            });
        }

    }
}
