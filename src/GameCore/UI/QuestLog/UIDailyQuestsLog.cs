/*
 * Drives the daily-quests window: the header with today's multiplier, the stars and progress bar,
 * the day countdown, and a scrolling list of UIDailyQuest rows. Set fills the header, then
 * rebuilds the list in pairs: a visual row under listOverlay and a placeholder column, sized to
 * match, in the UITable_Galvaro under list. The row's mover is given the column as its target. Set
 * flags a reposition that FixedUpdate performs once. Complete takes the updated data, soft-deletes
 * the columns of newly finished quests and, when a reward is present, shows it after half a second
 * and rebuilds the list through Set with that data.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Tools.Memory;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.UI.Tooltip;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace GameCore.UI.QuestLog {

    public class UIDailyQuestsLog : MonoBehaviour, UIRootNode {

        /// <summary>
        /// Whole-window payload: progress indexes progress_steps and picks the star sprites, and
        /// kToday selects the x2/x3 bubble.
        /// </summary>
        public class PanelData
        {
            public int id;
            public int kToday;
            public int kTomorrow;
            public int timeLeft;
            public int progress;
            public Reward reward;
            public List<QuestInfo> quests = new List<QuestInfo>();

        }

        /// <summary>
        /// One quest row. It counts as complete when current_status reaches goal_status, and its
        /// column is tracked until isFinished is set.
        /// </summary>
        public class QuestInfo {
            public string description;
            public int current_status;
            public int goal_status;
            public int gold;
            public string keys;

            public int id;
            public int type_id;

            public string hint;

            public bool isFinished;

            public int silverPrice;
        }

        public class Reward {
            public int exp;
            public int silver;
            public int gold;
            public int keys;
            public string bonus;
        }

        /// <summary>
        /// The last UIDailyQuest that sent a completion request; the row sets it itself.
        /// </summary>
        public static UIDailyQuest quest_complete = null;
    


        public bool FirstInitExpBar = false;
        public bool ShowAnimation = false;

        
        public GameObject list, listOverlay;
        public GameObject objQuestElement;
        public Transform trTooltipAnchor;

        public bool IsShownExpQuestBarChange = true;
        public List<UI2DSprite> StarNumbers = new List<UI2DSprite>();
        
        [Header("Переменные для теста отображения разных состояний", order = 1)]
        public int test_Ktoday = -1; //0-1 обычный, 2 - х2, 3 - х3
        public int test_progress = -1; //количество заданий выполнено

        private bool IsExpQuest = false;
        private float CurExpQuest = 0;

        public UILabel todayDescription, todayComplete, timeLeft;
        public UIProgressBar progressBar;
		public UIButton btnClose;
		public Color colNormal, colComplete, colGold, colDisactive;

        public UILabel xStarLabel;
        public Color xColNormal, xColComplete;
        public UILabel bubleLabel;

        /// <summary>
        /// Columns of quests not yet finished, keyed by quest id. Complete looks here for the
        /// column to animate away, and every Set clears and refills it.
        /// </summary>
        Dictionary<int, GameObject> IdObjNotReadyToComplete = new Dictionary<int,GameObject>(); // Id, objTable

        public List<Sprite> xNumbers = new List<Sprite>();
        
		/// <summary>
		/// Day countdown, handled the same way as in the rows.
		/// </summary>
		int timeLeftSeconds;
		float timeDiv;
        private bool IsChangeExp = true;
        private bool IsNeedReposition = false;
        /// <summary>
        /// Bar fill for each progress count from 0 to 8; a progress value outside that range throws
        /// when indexed.
        /// </summary>
        float[] progress_steps = new float[] { 0, 0.088f, 0.214f, 0.354f, 0.484f, 0.614f, 0.744f, 0.877f, 1f };

        public UILabel labelKeysCount;


        public GameObject objKeyInfo;

        public void ShowKeyInfo()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "keys_tournament");
        }

        public void HideKeyInfo()
        {
        }

        PanelData panel_data;
        public void Set(PanelData data) {
            
            if (test_Ktoday >= 0)
                data.kToday = test_Ktoday;

            if (test_progress >= 0)
                data.progress = test_progress;

            labelKeysCount.text = Player.keys.ToString();

            Debug.Log(data.reward);

            string AddString = "[9a7448]" + I2.Loc.ScriptLocalization.quest_daily_x1 + " ";
            if (data.kToday == 2)
                AddString = "[CBD3DB]" + I2.Loc.ScriptLocalization.quest_daily_x2 + " ";
            else if (data.kToday == 3)
                AddString = "[FFEE00]" + I2.Loc.ScriptLocalization.quest_daily_x3 + " ";

            todayDescription.text = AddString + "[9a7448]";

            // The right-hand star pair always shows xNumbers 0 and 1. The left pair depends on
            // progress: below 6 gives sprites 2 and 3, exactly 6 gives 4 and 5, and 7 or more
            // gives 6 and 7. The description text follows the same three cases.
            StarNumbers[2].sprite2D = xNumbers[0];
            StarNumbers[3].sprite2D = xNumbers[1];

            if (data.progress < 6)
            {
                StarNumbers[0].sprite2D = xNumbers[2];
                StarNumbers[1].sprite2D = xNumbers[3];
                todayDescription.text = "[9a7448]" + I2.Loc.ScriptLocalization.quest_daily_x1condition;
            }
            if (data.progress == 6)
            {
                StarNumbers[0].sprite2D = xNumbers[4];
                StarNumbers[1].sprite2D = xNumbers[5];
                todayDescription.text = "[9a7448]" + I2.Loc.ScriptLocalization.quest_daily_x2condition;
            }
            else if (data.progress >= 7)
            {
                StarNumbers[0].sprite2D = xNumbers[6];
                StarNumbers[1].sprite2D = xNumbers[7];
                todayDescription.text = "[9a7448]" + I2.Loc.ScriptLocalization.quest_daily_x3condition;
            }

            // The bubble is visible only on x2 or x3 days; any other kToday hides its parent.
            if (data.kToday == 3)
            {
                GeneralPrefs.SetObjActive(bubleLabel.transform.parent.gameObject, true);
                bubleLabel.text = I2.Loc.ScriptLocalization.quest_daily_x3today + " (x3)";
            }
            else if (data.kToday == 2)
            {
                GeneralPrefs.SetObjActive(bubleLabel.transform.parent.gameObject, true);
                bubleLabel.text = I2.Loc.ScriptLocalization.quest_daily_x2today + " (x2)";
            }
            else
                GeneralPrefs.SetObjActive(bubleLabel.transform.parent.gameObject, false);


            todayComplete.text = "[9C8055]" + string.Format(I2.Loc.ScriptLocalization.quest_daily_completed, "[59D010]" + data.progress.ToString());

            // Target for the bar animation in Update; for example, progress 3 gives 0.354.
            NewValExp = progress_steps[data.progress];
            Debug.Log("progress_steps " + progress_steps[data.progress]);
            
            // Every row is built with this same value, so the row countdowns start equal to the
            // header countdown.
            timeLeftSeconds = data.timeLeft;
			


            // Old columns and rows are removed before rebuilding; objects passed to Destroy go
            // away at the end of the frame, not at once.
            list.GetComponent<UITable_Galvaro>().DeleteAll(true);

                //Вычистить дочерние объекты UIQLog, асинхранно удалить их
                foreach (Transform t in listOverlay.transform)
                    UnityEngine.Object.Destroy(t.gameObject);

                IdObjNotReadyToComplete.Clear();

                int num = 1;
                if (data.quests != null) {
                    Debug.Log("Количество заданий: " + data.quests.Count);
                    foreach (QuestInfo q in data.quests) {

                        // The row is set up first, so the column copies its final widget size.
                        // Unfinished quests with a silver price get 30 extra height in the column.
                        GameObject Obj_element = NGUITools.AddChild(listOverlay, objQuestElement);
                        Obj_element.SetActive(true);
                        Obj_element.GetComponent<UIDailyQuest>().Set(q, timeLeftSeconds);
                        
                        GameObject columnObj = NGUITools.AddChild(list);
                        UIWidget columnWidget = columnObj.AddMissingComponent<UIWidget>();
                        columnWidget.width = Obj_element.GetComponent<UIWidget>().width;
                        columnWidget.height = Obj_element.GetComponent<UIWidget>().height;
                        if(q.silverPrice > 0 && !q.isFinished)
                            columnWidget.height += 30;

                        // Only complete rows get a clickable column; incomplete rows are reached
                        // through their own button.
                        if (q.current_status >= q.goal_status)
                            EventDelegate.Add(columnObj.AddMissingComponent<UIButton>().onClick, () => { Obj_element.GetComponent<UIDailyQuest>().OnComplete(); });
                        
                        // num keeps the columns in data order, starting at 1.
                        list.GetComponent<UITable_Galvaro>().Add(columnObj, num++, false, true);
                        
                        Obj_element.GetComponent<FENNOVO_Scroll_ClonMover>().SetTarget(columnObj.transform);
                        
                        // Dictionary.Add throws on a duplicate key, so ids of unfinished quests
                        // must be unique.
                        if (!q.isFinished)
                            IdObjNotReadyToComplete.Add(q.id, columnObj);
                    }
                    // Only set when quests is non-null; with null the list stays empty and no
                    // reposition runs.
                    IsNeedReposition = true;
                }
        }


        /// <summary>
        /// Shows the bonus text from the last Complete reward at the tooltip anchor. Nothing is
        /// shown if no reward arrived or after OnDisable.
        /// </summary>
        public void CheckBonus()
        {
            if (reward_bonus != null)
                UITooltip.Show(reward_bonus, trTooltipAnchor, 6, false);
        }
        string reward_bonus;
        /// <summary>
        /// data.quests must be non-null here; Set tolerates null, but the loop below does not.
        /// </summary>
        public void Complete(PanelData data) {

            panel_data = data;

            if (data.reward != null) {
                Debug.Log("награда");
                var p = new UIReward_v4.PanelData();
                p.type = UIReward_v4.RewardType.Quest;

                p.exp = data.reward.exp;
                p.gold = data.reward.gold;
                p.keys = data.reward.keys;
                p.silver = data.reward.silver;
                p.state = true;

                // The reward window and the list rebuild wait 0.5 s; without a reward, the list is
                // not rebuilt here.
                StartCoroutine(ShowRewardDelayed(p));

                reward_bonus = data.reward.bonus;
            }

            foreach(QuestInfo q in data.quests)
                if (q.isFinished && IdObjNotReadyToComplete.ContainsKey(q.id))  //локально сравниваем ID выполненного задания с заявкой на выполнение
                {                                                               //А потом анимируем закрытие задания и открытие награды
                    GameObject d = IdObjNotReadyToComplete[q.id];
                    if (d != null) {
                        list.GetComponent<UITable_Galvaro>().Init_SoftDelete(d.gameObject, V_delay_time:0, V_time:0.4f);
                    }
                }
        }

        void Awake() {
            GeneralPrefs.SetObjActive(objKeyInfo, false);
            ShowAnimation = true;
            
            FirstInitExpBar = true;

			// A first click closes an open tooltip; otherwise it plays the close sound and
			// requests the main menu.
			EventDelegate.Add(btnClose.onClick, delegate {
                    if (UITooltip.IsShown())
                    {
                        UITooltip.Hide();
                        return;
                    }

                    AudioManager.PlaySound(AudioManager.SoundList.Close);
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
			});
        }

        /// <summary>
        /// Tears down everything Set built and unloads the quest sprites, so the window needs a new
        /// Set after it is enabled again.
        /// </summary>
        void OnDisable() {
            reward_bonus = null;
            list.GetComponent<UITable_Galvaro>().DeleteAll(true);
            IconCollection.UnloadQuestTypeSprite();
            foreach (Transform t in listOverlay.transform)
                UnityEngine.Object.Destroy(t.gameObject);
        }

        /// <summary>
        /// Progress-bar target written by Set.
        /// </summary>
        private float NewValExp;
        private float ExpLastValue;

        public void Update() {
            //Прогрессбар
            if (!UIReward_v4.isRewardActive && NewValExp >= 0)
            {
                if (progressBar.value + 0.01f < NewValExp)
                {
                    Debug.Log("chapter_progress.value += 0.01f    ==! " + NewValExp.ToString());
                    progressBar.value += 0.01f;
                }
                else if (progressBar.value != NewValExp)
                {
                    Debug.Log("chapter_progress.value + 0.01f < NewValExp  ==! " + NewValExp.ToString());
                    progressBar.value = NewValExp;
                }
            }

			if (timeLeftSeconds > 0) {
				timeDiv += Time.deltaTime;
				if (timeDiv >= 1) {
					int difSecond = (int)timeDiv;
					timeLeftSeconds -= difSecond;
					if (timeLeftSeconds < 0)
						timeLeftSeconds = 0;
					timeDiv -= difSecond;
				}
			}
			timeLeft.text = string.Format(I2.Loc.ScriptLocalization.quest_daily_dayTimeLeft, StringTools.SecondsToCooldown(timeLeftSeconds));
        }

        void FixedUpdate() {

            // The reposition runs once per Set, here rather than inside Set.
            if (IsNeedReposition) {
                IsNeedReposition = false;
                Reposit();
            }
        }


        void OnEnable() {
            PlayStar();
        }

        private void PlayStar()
        {
            GeneralPrefs.PlayTweenAnimationFromStart(StarNumbers[1].GetComponent<TweenColor>(), true);
            GeneralPrefs.PlayTweenAnimationFromStart(StarNumbers[3].GetComponent<TweenColor>(), true);
            GeneralPrefs.PlayTweenAnimationFromStart(xStarLabel.transform.parent.GetComponent<TweenHighlight>(), true);
        }

        /// <summary>
        /// Recalculates the table positions and enables the scroll view so ResetPosition can run.
        /// It registers the panel with offset 0, then turns scrolling off when the content is
        /// shorter than the panel.
        /// </summary>
        public void Reposit()
        {
            Debug.Log("============= IsNeedReposition");
            list.GetComponent<UITable_Galvaro>().Reposition();
            list.GetComponent<UITable_Galvaro>().LocalReposition();
            var scroll = list.transform.parent.GetComponent<UIScrollView>();
            scroll.enabled = true;
            scroll.ResetPosition();
            ActionManager.AddPanelPosition(scroll.GetComponent<UIPanel>(), 0f);
            if (scroll.bounds.size.y < scroll.gameObject.GetComponent<UIPanel>().height)
                scroll.enabled = false;
            else
                scroll.enabled = true;
        }


        /// <summary>
        /// Uses the data stored by the Complete call that started the coroutine, so the header and
        /// list reflect that data.
        /// </summary>
        private IEnumerator ShowRewardDelayed(UIReward_v4.PanelData reward_data) {
            yield return new WaitForSeconds(.5f);
            UIReward_v4.inst.Set(reward_data);
            Set(panel_data);
        }
    }
}
