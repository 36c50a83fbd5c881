/*
 * Drives the waiting screen shown before a tournament round starts. Set reads
 * UIHeroTournament.Inst.panel_data to fill the title, the participant grid, the bonus panel and
 * the frame size. Update then runs a countdown built from a stored second count plus the moment it
 * was stored. Once the countdown reaches zero, Update queues a HeroTournament_Request every three
 * seconds. While the panel is hidden, Update destroys the grid rows so that the next Set rebuilds
 * them, and OnDisable clears the last shown timer value.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Tooltip;
using GameCore.Tools;
using I2.Loc;


namespace GameCore.UI.HeroTournament
{
    public class UIHeroTournament_Waiting : MonoBehaviour
    {
        public GameObject panel;

        /// <summary>
        /// Seconds between repeated requests once the countdown has reached zero.
        /// </summary>
        const float RequestTimer = 3;
        float updateTimer;
        /// <summary>
        /// -1 means nothing has been shown yet. Update plays the scale tween and heartbeat only
        /// when the previous value was positive, so the first value after enabling appears without
        /// them.
        /// </summary>
        int lastTimerValue = -1;
        public GameObject prefabPlayer;
        public UIGrid gridPanel;
        public UILabel labelTitle;
        public UILabel labelTimer;
        public UILabel labelHeroes;
        public UI2DSprite sprTitleHeader;

        public UIWidget wgtFrameSize;

        [Header("Панель бонусов", order = 1)]
        public GameObject objBonusPanel;
        public GameObject objBtnBonus;
        public GameObject objBonusActivated;

        /// <summary>
        /// Remaining seconds at the moment stored in timeDateSet. Zero means no start time is set,
        /// and GetTimeToStart then returns 0.
        /// </summary>
        int timeToStart_s;
        System.DateTime timeDateSet;

        //используем после создания новых станиц, потому что грид может не занимать все они
        int isNeedReposition = 0;

        int GetTimeToStart()
        {
            if(timeToStart_s == 0)
                return 0;

            return Player.GetDeltatTime(timeToStart_s, timeDateSet);
        }

        public void Set()
        {
            labelTitle.text = UIHeroTournament.GetRoundName().ToUpper();
            // One second is added, so a time_left of 0 is stored as 1 and still goes through
            // Player.GetDeltatTime instead of the unset check in GetTimeToStart.
            timeToStart_s = UIHeroTournament.Inst.panel_data.time_left + 1;
            timeDateSet = System.DateTime.Now;



            if(UIHeroTournament.Inst.panel_data.listHeroes.Count > 0)
            {
                labelHeroes.text = ScriptLocalization.fight_tornament_participants;

                // Rows are built only into an empty grid. Update clears the grid while the panel
                // is hidden, so repeated Set calls while it is visible do not duplicate rows.
                if(gridPanel.transform.childCount == 0)
                {
                    for(int i = 0; i < UIHeroTournament.Inst.panel_data.listHeroes.Count; ++i)
                    { 
                        AddHeroElement(UIHeroTournament.Inst.panel_data.listHeroes[i], i);
                    }
                }
            }
            else
            {
                // With no hero list, the participant label carries the alive-user count instead of
                // a list of rows.
                labelHeroes.text = string.Format(ScriptLocalization.fight_tornament_participants, UIHeroTournament.Inst.panel_data.aliveUsersCnt.ToString());
            }

            gridPanel.Reposition();
            gridPanel.transform.parent.GetComponent<UIScrollView>().ResetPosition();
            // Update repeats the reposition and scroll reset on each of the next five frames.
            isNeedReposition = 5;

            UIHeroTournament.Inst.UpdateTitleHeaderObj(this.sprTitleHeader.gameObject);


            int needAnchorTopForScroll = 0;
            
            // The bonus panel appears only when bonuses are allowed and the user status is 3. The
            // buy button is hidden whenever the activated marker is shown for an owned bonus.
            if(UIHeroTournament.Inst.panel_data.canUseBonuses && UIHeroTournament.Inst.panel_data.tornUserData.status == 3)
            {
                GameCore.Data.GeneralPrefs.SetObjActive(objBonusPanel, true);
                GameCore.Data.GeneralPrefs.SetObjActive(objBonusActivated, UIHeroTournament.Inst.panel_data.tornUserData.hasBonus);
                GameCore.Data.GeneralPrefs.SetObjActive(objBtnBonus, !objBonusActivated.activeSelf);
                needAnchorTopForScroll = -375;

            
                var pos = objBtnBonus.transform.GetChild(0).GetComponent<FENNOVO_WidgetPositioner>();
                // The "shop.buy" text is formatted with an empty argument and the price goes into
                // labelPost. UpdatePositions then lays out the two labels together.
                pos.labelPrev.text = string.Format(ScriptLocalization.Get("shop.buy"), string.Empty);
                pos.labelPost.text = UIHeroTournament.Inst.panel_data.tornUserData.bonusPrice.ToString();
                pos.UpdatePositions();

            }
            else
            {
                GameCore.Data.GeneralPrefs.SetObjActive(objBonusPanel, false);
                needAnchorTopForScroll = -165;
            }
            // The scroll panel's top anchor follows the chosen offset: -375 with the bonus panel,
            // -165 without it.
            gridPanel.transform.parent.GetComponent<UIPanel>().topAnchor.absolute = needAnchorTopForScroll;

            // Example: with the bonus panel (-375), four heroes and a cellHeight of 100, the
            // height is 35 + 375 + 400 = 810. The next line places the frame's centre 405 units
            // up.
            wgtFrameSize.height = 35 -
                needAnchorTopForScroll + UIHeroTournament.Inst.panel_data.listHeroes.Count * (int)gridPanel.cellHeight;

            wgtFrameSize.transform.localPosition = Vector3.up * (wgtFrameSize.height * 0.5f);

        }

        void AddHeroElement(UIHeroTournament.PanelDataHeroData data, int num)
        {
            GameObject obj = NGUITools.AddChild(gridPanel.gameObject, prefabPlayer);
            GeneralPrefs.SetObjActive(obj);

            // Rows are named by their 1-based order in the hero list.
            obj.name = (num + 1).ToString();
            obj.transform.Find("LabelName").GetComponent<UILabel>().text = data.name;
            obj.transform.Find("LabelRating").GetComponent<UILabel>().text = data.totalStats.ToString();

            ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(obj.transform.Find("RoundFrame").Find("Avatar").GetComponent<UI2DSprite>(), data.avatar);
        }

        void Update()
        {
            if(!panel.activeSelf)
            {
                if(gridPanel.transform.childCount > 0)
                {
                    foreach(Transform child in gridPanel.transform)
                    {
                        Destroy(child.gameObject);
                    }
                }
                return;
            }


            if(isNeedReposition > 0)
            {
                isNeedReposition--;
                gridPanel.Reposition();
                gridPanel.transform.parent.GetComponent<UIScrollView>().ResetPosition();
            }


            int timerValue = GetTimeToStart();
            // While time remains, updateTimer is held at 0, so the first request goes out on the
            // first frame the countdown hits zero. After that, a request goes out each time
            // RequestTimer seconds have run down.
            if(timerValue <= 0)
            {
                timerValue = 0;
                if(updateTimer <= 0)
                {
                    ActionManager.RequestAdd(delegate
                        {
                            ActionManager.Request<HeroTournament_Request>().Send();
                        }
                    );


                    updateTimer = RequestTimer;
                }
                else
                    updateTimer -= Time.deltaTime;

            }
            else
            {
                updateTimer = 0;
            }

            {
                // The label, tween and sound change only on frames where the whole-second value
                // differs from the last one shown.
                var val = GetTimeToStart();
                if(lastTimerValue != val)
                {
                    if(lastTimerValue > 0)
                    {
                        GeneralPrefs.PlayTweenAnimationFromStart(labelTimer.GetComponent<TweenScale>(), true);
                        // The heartbeat plays on each tick from 10 down to 1, but not on 0.
                        if(val <= 10 && val > 0)
                            AudioManager.PlaySound(AudioManager.SoundList.HeartBeat, 0.485f);
                    }

                    lastTimerValue = val;

                    labelTimer.text = val.ToString();
                }
            }
        }

        public void OnBonus()
        {
            // The sound and the bonus request happen only when PaymentVerificator.CanPay accepts
            // the bonus price. Otherwise this method does nothing.
            if(GameCore.Tools.PaymentVerificator.CanPay(UIHeroTournament.Inst.panel_data.tornUserData.bonusPrice, 0))
            {
                AudioManager.PlaySound(AudioManager.SoundList.Reward);


                ActionManager.RequestAdd(delegate
                    {
                        ActionManager.Request<HeroTournament_Request>().SendBonus();
                    }
                );
            }
        }

        public void OnBonusInfo()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            UITooltip.Show(ScriptLocalization.tooltip_tornament_bonus);
        }


        void OnDisable()
        {
            // This makes the next enabled session show its first timer value without the tween.
            lastTimerValue = -1;
        }
    }
}
