/*
 * Runs the clan dragon battle screen by replaying a fight that arrives already computed: Set
 * receives a PanelData whose fightSequence holds one FightStep per exchange, and each swipe on the
 * slicer or button press plays the next step. OnNextPunch reads fightSteps[CountPunch], calls
 * checkKills for log lines, damage numbers and rage, schedules the dragon animation, and starts
 * ShowDamage coroutines that move both health bars. When a bar reaches zero or the dragon object
 * is hidden, GetReward ends the fight, and doEndOfFight resets the step counter. CountPunch,
 * IsHit, exitRequest, DragonBattleFinished and isDragonFirstAttack persist across enable and
 * disable, and OnEnable uses them to rebuild which buttons, panels and health values are shown
 * when the screen is reopened mid-fight or between fights.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Animations;
using GameCore.UI.ClanDragon;
using GameCore.UI.Common;
using GameCore.UI.Common.Parts;
using GameCore.UI.CommonPanel;
using GameCore.UI.MainMenu;
using UnityEngine;
using Random = System.Random;

namespace GameCore.UI.Fight
{
    public class UIClanDragon : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// One side's state after a single exchange: damage taken in that step, health remaining,
        /// rage gained (added to DragonStrength in checkKills) and an ability string that
        /// OnNextPunch matches against fixed names.
        /// </summary>
        public class FighterStep
        {
            public int last_damage;
            public int health_left;
            public int rage;
            public string ability;
        }

        /// <summary>
        /// Another player's attack on the dragon; OnEnable lists these in the log only when Id
        /// differs from the current Player.player_id.
        /// </summary>
        public class LogStep
        {
            public int damage;
            public string name;
            public int Id;
        }

        /// <summary>
        /// One exchange of the replay: target is the dragon's side and player is the current
        /// player's side.
        /// </summary>
        public class FightStep
        {
            public FighterStep target = new FighterStep();
            public FighterStep player = new FighterStep();
        }

        /// <summary>
        /// Starting stats of a fighter; Set copies health into health_left before replay, and the
        /// enemy's health_left becomes the divisor for the enemy bar in OnNextPunch.
        /// </summary>
        public class FighterParam
        {
            public string name;
            public int strength;
            public int defense;
            public int health;
            public int health_left;
            public int damage;
            public string texture_str;
        }

        /// <summary>
        /// Everything Set needs to run one fight; isWin chooses between requesting a
        /// ClanDragonReward and showing the damage reward panel in GetReward.
        /// </summary>
        public class PanelData
        {
            public int fightId;
            public bool isWin;
            public FighterParam enemy = new FighterParam();
            public FighterParam player = new FighterParam();
            public List<FightStep> fightSequence = new List<FightStep>();
            public UIReward_v4.PanelData reward;
        }

        /// <summary>
        /// Shown as the enemy name when Set fills the enemy stat frame.
        /// </summary>
        [NonSerialized] public static string NameDragon = string.Empty;
        /// <summary>
        /// Filled from outside and re-listed in the log by OnEnable whenever no fight is in
        /// progress.
        /// </summary>
        public List<LogStep> FightLog = new List<LogStep>();

        /// <summary>
        /// Indexed by idDragon, the same index used for AllDragons and the main menu's
        /// ColorsDragons, so all three must line up and be long enough for every id.
        /// </summary>
        public Sprite[] IconsDragon;
        public int idDragon = 0;
        /// <summary>
        /// Divisor for the dragon's bar at the start of a fight: curHealthDragon 750 with
        /// MaxHPDragon 1000 gives a bar of 0.75.
        /// </summary>
        public int MaxHPDragon;
        public TweenPosition tweenPosEnemyAttack;
        public TweenScale tweenScaleEnemyAttack;
        public GameObject prefabBigBloodAnimation;
        public GameObject prefabPlayerProtect;
        public GameObject prefabPlayerBlock;
        /// <summary>
        /// AnimateBoss sets the dragon's scale tween target to its start scale times this value, so
        /// 2 doubles the size during the lunge.
        /// </summary>
        public float ScaleBossParam = 2f;
        /// <summary>
        /// Parsed back from the enemy strength label in OnEnable and raised by each step's rage in
        /// checkKills.
        /// </summary>
        public int DragonStrength = 0;
        public Color ColorStats;
        /// <summary>
        /// True when no fight is being replayed; Set clears it and GetReward sets it, and OnEnable
        /// uses it to choose between resetting the screen and resuming it.
        /// </summary>
        public bool DragonBattleFinished = true;
        /// <summary>
        /// Flipped by ActivateSlice; callers test it first so they can force it on or off.
        /// </summary>
        public bool isActiveSlice = false;
        /// <summary>
        /// For dragon id 1 these two head sprites swap during AnimateBoss and swap back when the
        /// scale tween finishes.
        /// </summary>
        public GameObject DragonHeadSprite1;
        public GameObject DragonHeadSprite2;
        /// <summary>
        /// Dragon transforms already punched during the current checkKills call, so PunchMonster
        /// runs at most once per transform per step; cleared at the end of each call.
        /// </summary>
        private List<Transform> PosNumbs = new List<Transform>();
        /// <summary>
        /// Player id saved in PlayerPrefs under "PlayerId"; a different id on enable clears the log
        /// and battle flags left from another account.
        /// </summary>
        private int PlayerIdCur;
        public PanelData get_panel_data
        {
            get
            {
                return panel_data;
            }
        }

        /// <summary>
        /// Data of the fight being replayed; GetReward and OnNextPunch read it, so it must be set
        /// by Set before either runs.
        /// </summary>
        private UIClanDragon.PanelData panel_data;
        public int DamageTotalValue;
        private UIReward_v4 reward;
        private bool playerStep = true;
        private bool FirstPunch = true;
        /// <summary>
        /// Replay sequence taken from Set; CountPunch is the index of the next step to play.
        /// </summary>
        public List<FightStep> fightSteps = new List<FightStep>();
        public GameObject ButtonKickSecond;
        /// <summary>
        /// True once at least one step has been replayed; OnEnable and Set then redisplay
        /// fightSteps[CountPunch - 1] instead of starting over, which needs CountPunch of at least
        /// 1.
        /// </summary>
        public bool IsHit = false;
        /// <summary>
        /// True while the screen waits for the player to enter a new fight; swipes then go to
        /// StartBattle instead of replaying.
        /// </summary>
        public bool isDragonFirstAttack = false;
        /// <summary>
        /// Set arms it and GetReward disarms it, so the win or loss handling in GetReward runs once
        /// per received fight even though GetReward is called from several places.
        /// </summary>
        private bool exitRequest = false;
        public GameObject ButtonEnterBattle;
        private bool IsWin = false;
        public bool isWin;
        private bool IsShowReward = false;

        /// <summary>
        /// Overwritten with the enemy's full health in Set.
        /// </summary>
        public float allHealth = 30;

        private float oneEnemyHealts = 10;

        private Random SysRand = new Random();

        public UIStatFrame player_stats;
        public UIStatFrame enemy_stats;
        public Transform player_anchor;
        public UILabel counter_enemy;
        public GameObject playerPanel;

        /// <summary>
        /// Returns the flags to their between-fights values: nothing replayed, no reward pending,
        /// fight finished.
        /// </summary>
        public void ResetPreferenceBattle()
        {
            this.IsHit = false;
            this.IsShowReward = false;
            this.DragonBattleFinished = true;
        }
        /// <summary>
        /// Write-only shortcut that sets the enemy name label on the scene's UIClanDragon
        /// component.
        /// </summary>
        public static string dragonName
        {
            set
            {
                ActionManager.Instance.State.GetSceneComponent<UIClanDragon>().enemy_stats.name_label.text = value;
            }
        }
        /// <summary>
        /// Dragon health before the fight, used for the enemy bar and label and as the baseline for
        /// the first damage number.
        /// </summary>
        public int curHealthDragon = 0;
        /// <summary>
        /// Rebuilds the screen each time it is shown, from the persisted flags, in this order:
        /// hidden panels and avatar, account check, first-attack or in-fight layout, resume of the
        /// last step, reset when finished, button-driven slice state, then the selected dragon.
        /// </summary>
        private void OnEnable()
        {
            this.sliceTool.isActive = true;
            enemy_stats.SetAllMax();
            ActionManager.Instance.State.TUT_Mnaiken.SetPlayerAvatar(
                null,
                0.0f,
                ActionManager.Instance.State.GetSceneComponent<UICommonPanel>().T_avatar_anchor,
                25.0f,
                Player.str_avatar);
            this.player_stats.healthbar_heart.enabled = true;
            this.tweenPosEnemyAttack.GetComponent<UI2DSprite>().alpha = 1f;
            // Panels start almost transparent and ShowPanels raises them to full alpha once a
            // fight is under way.
            this.enemy_stats.GetComponent<UIWidget>().alpha = 0.01f;
            this.player_stats.transform.GetChild(0).GetComponent<UI2DSprite>().alpha = 0.01f;
            AudioManager.PlayBackgroundSound(AudioManager.BackGroundSoundList.MainBattle);

            PlayerIdCur = PlayerPrefs.GetInt("PlayerId", 0);
            // A different account since the last visit discards the previous account's log and
            // battle flags before anything below reads them.
            if (Player.player_id != PlayerIdCur)
            {
                logListDisplay.ClearMessages();
                PlayerPrefs.SetInt("PlayerId", Player.player_id);

                ResetPreferenceBattle();

            }
            Debug.Log("Player.player_id: " + Player.player_id + " PlayerIdCur: " + PlayerIdCur);

            Debug.Log("IsHit:" + IsHit);
            // Waiting to enter: only the enter button is visible and the replay is treated as not
            // started.
            if (isDragonFirstAttack)
            {
                IsHit = false;
                ButtonKickSecond.SetActive(false);
                ButtonEnterBattle.SetActive(true);
                playerPanel.SetActive(false);
            }
            else
            {
                // The shared header and footer are hidden for the duration of the fight.
                if (ActionManager.Instance.State.GetSceneComponent<UICommonPanel>() != null)
                {
                    UICommonPanel uICommonPanel = ActionManager.Instance.State.GetSceneComponent<UICommonPanel>();
                    if (uICommonPanel.CommonPanel_footer.activeSelf)
                    {
                        uICommonPanel.CommonPanel_footer.SetActive(false);
                    }
                    if (uICommonPanel.CommonPanel_header.activeSelf)
                    {
                        uICommonPanel.CommonPanel_header.SetActive(false);
                    }
                }
                ButtonEnterBattle.SetActive(false);
                playerPanel.SetActive(true);
                // The avatar is placed once player_anchor is active; InitAvatarPlayerBot keeps
                // retrying every 0.1 seconds until then.
                Invoke("InitAvatarPlayerBot", 0.1f);
            }
            // Resuming after at least one step: the player's bar is restored from the last
            // replayed step against the full health in panel_data.
            if (IsHit)
            {
                ButtonKickSecond.SetActive(false);
                if (!isDragonFirstAttack)
                {
                    Debug.Log("ShowPanel1");
                    ShowPanels();
                }
                this.enemy_stats.strength_label.text = DragonStrength.ToString();
                StartCoroutine(ShowDamage(0.1f, fightSteps[CountPunch - 1].player.health_left, this.panel_data.player.health, true));

                Debug.Log(" enemy_stats.strength_label.text: " + enemy_stats.strength_label.text + "  DragonStrength: " + DragonStrength);
            }
            // No fight in progress: strength colour and bars are reset, the dragon bar shows
            // curHealthDragon against MaxHPDragon, and the kick button offers a new fight.
            if (DragonBattleFinished)
            {
                this.enemy_stats.strength_label.color = ColorStats;

                this.logListDisplay.ClearMessages();
                this.enemy_stats.Set(curHealthDragon);
                this.player_stats.health_bar.value = 1;
                this.player_stats.health_bar_anim.value = 1;

                Debug.Log("enemy_stats.health_bar.value:" + enemy_stats.health_bar.value);
                Debug.Log("enemy_stats.health_bar_anim.value:" + enemy_stats.health_bar_anim.value);

                // Both values passed are the current bar value, so the animated bar is set level
                // with the real one.
                this.enemy_stats.SetHealthbar_adv(enemy_stats.health_bar.value, enemy_stats.health_bar.value);

                this.enemy_stats.health_bar_anim.value = curHealthDragon / (float)MaxHPDragon;
                StartCoroutine(this.ShowDamage(0.1f, curHealthDragon, MaxHPDragon, false));

                ButtonKickSecond.SetActive(true);
                this.logListDisplay.ClearMessages();
                Debug.Log("FightLog.CountBEFORE:" + FightLog.Count);
                // Other players' hits are listed on log channel 2; the current player's own
                // entries are skipped.
                if (FightLog.Count > 0)
                {
                    for (int i = 0; i < FightLog.Count; i++)
                    {
                        if (FightLog[i].Id != Player.player_id)
                        {
                            logListDisplay.AddMessage(StringTools.GetBattleLogMessage(
                            StringTools.BattleLogType.OtherAttackDragon,
                            FightLog[i].name,
                            string.Empty,
                            FightLog[i].damage.ToString()), 2);
                        }
                    }
                }
                Debug.Log("FightLog.CountAFTER:" + FightLog.Count);
            }
            else
            {
                ButtonKickSecond.SetActive(false);
                Debug.Log("ShowPanel1");
                ShowPanels();
                if (!isActiveSlice)
                {
                    ActivateSlice();
                }
            }
            Debug.Log("isDragonFirstAttack:" + isDragonFirstAttack);
            // While the enter button is up, slicing is switched off if on and the kick button is
            // hidden.
            if (ButtonEnterBattle.activeSelf)
            {
                ButtonKickSecond.SetActive(false);
                if (isActiveSlice)
                {
                    ActivateSlice();
                }
                if (FightLog.Count == 0)
                {
                    logListDisplay.ClearMessages();
                    Debug.Log("FightLog.Count: Начните бой с драконом " + FightLog.Count);
                }

            }
            // With only the kick button showing, slicing is switched off if on and the panels are
            // shown.
            if (ButtonKickSecond.activeSelf == true && ButtonEnterBattle.activeSelf != true)
            {
                if (isActiveSlice)
                {
                    ActivateSlice();
                }
                ShowPanels();
                Debug.Log("ShowPanel1");
            }
            Debug.Log("Player.str_avatar: " + Player.str_avatar);
            // A player bar already at zero when the screen opens ends the fight at once.
            if (player_stats.health_bar.value == 0)
            {
                Debug.Log("награда");
                GetReward();
            }

            // The label text must hold an integer here, or int.Parse throws a FormatException.
            DragonStrength = int.Parse(enemy_stats.strength_label.text);

            // The dragon id comes from the entry screen and must be a valid index into AllDragons,
            // IconsDragon and the menu colours.
            idDragon = ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().idDragon;
            Dragon = AllDragons[idDragon];
            enemy_stats.name_label.color = ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().ColorsDragons[idDragon];
            enemy_stats.transform.Find("avatar").GetComponent<UI2DSprite>().sprite2D = IconsDragon[idDragon];
            // Only the selected dragon stays active; the others are hidden.
            foreach (GameObject dragon in AllDragons)
            {
                if (dragon != Dragon)
                {
                    dragon.SetActive(false);
                }
                else
                {
                    dragon.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Set calls Awake directly, so this guard keeps the body from running twice; a second run
        /// would subscribe SwipeEvent again and every swipe would then act twice.
        /// </summary>
        private bool isAwaked = false;

        private void Awake()
        {
            if (this.isAwaked)
            {
                return;
            }
            this.isAwaked = true;
            // Off-screen hiding is turned off for these panels.
            this.enemy_stats.GetComponent<UIWidget>().hideIfOffScreen = false;
            this.player_stats.transform.GetChild(0).GetComponent<UI2DSprite>().hideIfOffScreen = false;
            this.action_stopper = false;
            this.sliceTool.isActive = true;
            this.sliceTool.OnSwipeEvent += this.SwipeEvent;
        }

        /// <summary>
        /// Polls every 0.1 seconds until player_anchor is active, then places the player's avatar
        /// on it.
        /// </summary>
        private void InitAvatarPlayerBot()
        {
            Debug.Log("123");
            if (player_anchor.gameObject.activeSelf)
            {
                ActionManager.Instance.State.TUT_Mnaiken.SetPlayerAvatar(
                null,
                0.0f,
                this.player_anchor,
                25.0f,
                Player.str_avatar);
            }
            else
            {
                Invoke("InitAvatarPlayerBot", 0.1f);
            }

        }
        /// <summary>
        /// Flips isActiveSlice; it does not touch the slicer itself.
        /// </summary>
        public void ActivateSlice()
        {
            if (!isActiveSlice)
            {
                isActiveSlice = true;

            }
            else
            {
                isActiveSlice = false;

            }
        }

        /// <summary>
        /// Stops the dragon tweens and clears the slicer midpoint, which Set later treats as no
        /// swipe yet and answers with PunchButtonHUD; the slice flag is forced off and the panels
        /// dimmed.
        /// </summary>
        private void OnDisable()
        {
            this.ResetDragonAnimation();
            this.sliceTool.midPoint = Vector3.zero;
            if (isActiveSlice)
            {
                ActivateSlice();
            }
            this.enemy_stats.GetComponent<UIWidget>().alpha = 0.01f;
            this.player_stats.transform.GetChild(0).GetComponent<UI2DSprite>().alpha = 0.01f;
        }

        /// <summary>
        /// Routes every slicer swipe: enter a fight while waiting, ask for a new fight while the
        /// kick button is visible, otherwise replay the next step.
        /// </summary>
        private void SwipeEvent()
        {
            this.is_tap_blood_anim = false;
            this.is_slice_self = false;
            if (isDragonFirstAttack)
            {
                StartBattle();
            }
            else
            {
                if (ButtonKickSecond.activeSelf)
                {
                    doPunchSecondTime();
                }
                else
                {
                    this.doPunch();
                }
            }
        }

        /// <summary>
        /// Leaves the waiting state, plays the explosion at the enter button and queues a
        /// ClanDragonFight request, then switches to the fight layout.
        /// </summary>
        public void StartBattle()
        {
            isDragonFirstAttack = false;
            BoomEffect(this.ButtonEnterBattle.transform.position);
            Debug.Log("ButtonEnterBattle PRESS");
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonFight);
            if (ActionManager.Instance.State.GetSceneComponent<UICommonPanel>() != null)
            {
                UICommonPanel uICommonPanel = ActionManager.Instance.State.GetSceneComponent<UICommonPanel>();
                if (uICommonPanel.CommonPanel_footer.activeSelf)
                {
                    uICommonPanel.CommonPanel_footer.SetActive(false);
                }
                if (uICommonPanel.CommonPanel_header.activeSelf)
                {
                    uICommonPanel.CommonPanel_header.SetActive(false);
                }
                uICommonPanel.SetHideResources();
            }
            Debug.Log("ShowPanel1");
            ShowPanels();
            Invoke("InitAvatarPlayerBot", 0.1f);

            // The enter button is hidden after the request is queued, so later swipes go to the
            // replay path.
            GeneralPrefs.SetObjActive(this.ButtonEnterBattle, false);
            playerPanel.SetActive(true);
        }

        /// <summary>
        /// Asks for another fight from the finished state; does nothing while the screen is still
        /// waiting for the first entry.
        /// </summary>
        public void doPunchSecondTime()
        {
            if (isDragonFirstAttack == false)
            {
                if (ActionManager.Instance.State.GetSceneComponent<UICommonPanel>() != null)
                {
                    UICommonPanel uICommonPanel = ActionManager.Instance.State.GetSceneComponent<UICommonPanel>();
                    if (uICommonPanel.CommonPanel_footer.activeSelf)
                    {
                        uICommonPanel.CommonPanel_footer.SetActive(false);
                    }
                    if (uICommonPanel.CommonPanel_header.activeSelf)
                    {
                        uICommonPanel.CommonPanel_header.SetActive(false);
                    }
                    uICommonPanel.SetHideResources();
                }
                ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonFight);
            }
        }
        /// <summary>
        /// Shows or hides the real and animated bars of both sides together.
        /// </summary>
        private void HealthbarsShow(bool value)
        {
            GeneralPrefs.SetObjActive(this.enemy_stats.health_bar.gameObject, value);
            GeneralPrefs.SetObjActive(this.player_stats.health_bar.gameObject, value);
            GeneralPrefs.SetObjActive(this.enemy_stats.health_bar_anim.gameObject, value);
            GeneralPrefs.SetObjActive(this.player_stats.health_bar_anim.gameObject, value);
        }

        /// <summary>
        /// Entry point for a received fight; it re-arms exitRequest, stores the data and either
        /// starts a replay at step 0 or redisplays the last replayed step when IsHit is set.
        /// </summary>
        public void Set(UIClanDragon.PanelData data)
        {
            this.Awake();

            DragonBattleFinished = false;
            if (!isActiveSlice)
            {
                ActivateSlice();
            }
            Debug.Log("curHealthDragon: " + curHealthDragon);
            ButtonEnterBattle.SetActive(false);
            ButtonKickSecond.SetActive(false);
            playerPanel.SetActive(true);
            this.exitRequest = true;
            this.reward = UIReward_v4.inst;
            UIClanDragon uibattlepvp = this;
            // Only on the first fight is the HUD alpha tween rewound to its start.
            if (uibattlepvp.panel_data == null)
            {
                this.TA_hud.enabled = true;
                this.TA_hud.ResetToBeginning();
                this.TA_hud.tweenFactor = 0;
                this.TA_hud.enabled = false;
            }
            uibattlepvp.panel_data = new PanelData();
            uibattlepvp.panel_data = data;
            Debug.Log("data.isWin: " + isWin);
            HealthbarsShow(true);
            Debug.Log("data.fightSequence.Count:" + data.fightSequence.Count);
            // An empty sequence goes straight to the end of the fight.
            if (data.fightSequence.Count > 0)
            {
                fightSteps = data.fightSequence;
                playerStep = true;
                player_stats.Set(
                                    data.player.name,
                                    data.player.strength,
                                    data.player.defense,
                                    data.player.health);
                // Both fighters start the replay at full health_left.
                data.player.health_left = data.player.health;

                // The enemy frame shows curHealthDragon instead of data.enemy.health as its
                // current health.
                enemy_stats.Set(
                    UIClanDragon.NameDragon,
                    data.enemy.strength,
                    data.enemy.defense,
                    this.curHealthDragon);
                data.enemy.health_left = data.enemy.health;
                this.allHealth = (float)data.enemy.health;
                // Pending animation calls from an earlier fight are cancelled so they cannot fire
                // into this one.
                CancelInvoke("ThreeLinesFunc");
                CancelInvoke("AnimateBoss");
                Debug.Log("IsHit:" + IsHit);
                // Fresh replay: the step counter restarts and the bars are set from the dragon's
                // current and maximum health and the player's full bar.
                if (IsHit == false)
                {
                    this.CountPunch = 0;
                    this.enemy_stats.health_bar.value = curHealthDragon / (float)MaxHPDragon;
                    this.enemy_stats.health_bar_anim.value = curHealthDragon / (float)MaxHPDragon;
                    this.player_stats.health_bar.value = 1;
                    this.player_stats.SetHealthbar_adv(1f, 1f);
                    // Baseline for the first step's damage number in checkKills.
                    lastEnemyHP = curHealthDragon;

                    sliceTool.isActive = true;
                    // With no swipe midpoint yet, a random slice is triggered on the slicer;
                    // otherwise the first step is played at once.
                    if (sliceTool.midPoint == Vector3.zero)
                    {
                        PunchButtonHUD();
                    }
                    else
                    {
                        this.doPunch();
                    }
                }
                else
                {
                    // Resumed replay: both bars are redrawn from the last step played, which
                    // requires CountPunch of at least 1.
                    this.PosNumbs.Clear();
                    ButtonKickSecond.SetActive(false);
                    FightStep currentLogItem = fightSteps[CountPunch - 1];
                    StartCoroutine(ShowDamage(0.1f, currentLogItem.target.health_left, panel_data.enemy.health_left, false));
                    Debug.Log("currentLogItem.target.health_left:" + currentLogItem.target.health_left);
                    StartCoroutine(this.ShowDamage(0.4f, currentLogItem.player.health_left, Player.health, true));
                }

                if (fightSteps.Count == 0)
                {
                    Debug.Log(" end start ");
                    GetReward();
                }
            }
            else
            {
                Debug.Log("end start ");
                GetReward();
            }


        }
        /// <summary>
        /// Triggers a random slice; its last argument varies from 300 up to just under 500 because
        /// UnityEngine.Random.value is in 0 to 1.
        /// </summary>
        public void PunchButtonHUD()
        {
            if (this.sliceTool.isActive)
            {
                this.sliceTool.RandomSlice(0.1f, 300f + 200f * UnityEngine.Random.value, true);
            }
        }

        /// <summary>
        /// Marks the punch as a self-made slice before replaying the step; checkKills clears the
        /// mark.
        /// </summary>
        public void doPunchSlice()
        {
            this.is_slice_self = true;
            doPunch();
        }

        /// <summary>
        /// Plays the attack sound on every call but advances the replay only when there are steps.
        /// </summary>
        public void doPunch()
        {
            Debug.Log("doPunch");
            Is_anim_stat = !Is_anim_stat;
            AudioManager.PlaySound(AudioManager.SoundList.BattlePvpAttackPlayer);

            if (this.fightSteps.Count > 0)
            {
                this.OnNextPunch();
                DragonBattleFinished = false;
            }
        }

        /// <summary>
        /// Parameterless overload so Invoke can call it by name with the default 0.8 second
        /// duration.
        /// </summary>
        private void AnimateBoss()
        {
            AnimateBoss(0.8f);
        }
        /// <summary>
        /// Plays the dragon's lunge: a scale tween, a move tween on its parent and a move tween on
        /// itself, all with the same duration; does nothing if the dragon is hidden.
        /// </summary>
        private void AnimateBoss(float duration)
        {
            if (!this.Dragon.gameObject.activeSelf)
            {
                return;
            }
            if (idDragon == 1)
            {
                DragonHeadSprite1.SetActive(false);
                DragonHeadSprite2.SetActive(true);
            }
            TweenScale scaleTween = Dragon.GetComponent<TweenScale>();
            scaleTween.duration = duration;
            // The target is recomputed from the start scale each time, so repeated calls never
            // compound the scale.
            scaleTween.to = scaleTween.from * this.ScaleBossParam;
            scaleTween.animationCurve = this.bossScaleCurve;
            scaleTween.method = UITweener.Method.Linear;

            scaleTween.ResetToBeginning();
            // Old finish handlers are removed first so the head swap-back does not pile up across
            // calls.
            scaleTween.onFinished.Clear();
            EventDelegate.Add(scaleTween.onFinished, delegate ()
            {
                if (idDragon == 1)
                {
                    DragonHeadSprite2.SetActive(false);
                    DragonHeadSprite1.SetActive(true);
                }
            }
                                      );

            TweenPosition parentMoveTween = Dragon.transform.parent.GetComponent<TweenPosition>();
            parentMoveTween.duration = duration;
            parentMoveTween.animationCurve = this.bossScaleCurve;
            parentMoveTween.method = UITweener.Method.Linear;

            parentMoveTween.ResetToBeginning();
            parentMoveTween.Play();
            // The scale part plays only once a step has been replayed.
            if (IsHit == true)
            {
                scaleTween.Play();
            }
            // The red-lines effect is skipped for a won fight whose sequence has at most one step;
            // otherwise it fires 0.8 seconds later, as the lunge ends.
            if ((fightSteps.Count <= 1) && (isWin == true))
            {
                CancelInvoke("ThreeLinesFunc");
            }
            else
            {
                Invoke("ThreeLinesFunc", 0.8f);
            }

            TweenPosition moveTween = this.Dragon.GetComponent<TweenPosition>();
            moveTween.duration = duration;
            moveTween.animationCurve = this.bossPositionCurve;
            moveTween.method = UITweener.Method.Linear;
            moveTween.ResetToBeginning();
            moveTween.Play();
        }
        /// <summary>
        /// Stops the dragon's own scale and move tweens only if the scale tween is running, and
        /// hands both to GeneralPrefs.SetTweensToNull.
        /// </summary>
        private void ResetDragonAnimation()
        {
            TweenScale scaleTween = Dragon.GetComponent<TweenScale>();
            TweenPosition moveTween = Dragon.GetComponent<TweenPosition>();
            if (scaleTween.enabled)
            {
                scaleTween.enabled = false;
                moveTween.enabled = false;
                GeneralPrefs.SetTweensToNull(true, new UITweener[]
                {
                    scaleTween,
                    moveTween
                });
            }
        }

        /// <summary>
        /// Red lines plus a shake of the player's panel; the activeSelf check matters because Unity
        /// cannot start a coroutine on an inactive object.
        /// </summary>
        private void ThreeLinesFunc()
        {
            Anim_red_lines_soft.Play();
            if (this.gameObject.activeSelf)
            {
                StartCoroutine(ShakePanel(player_stats.gameObject, 0f));
            }
        }

        private void destroyEnemies()
        {
            BoomEffect(Dragon.transform.position);
        }

        /// <summary>
        /// Plays the step at CountPunch: sound, log and numbers through checkKills, dragon
        /// animation, ability effects and bar updates, then advances the counter.
        /// </summary>
        private void OnNextPunch()
        {
            // Past the last step nothing is played; only the reward flag is raised.
            if (this.CountPunch >= this.fightSteps.Count)
            {
                IsShowReward = true;
                return;
            }
            IsShowReward = false;
            // The dragon's attack sound plays only if it survives this step.
            if (fightSteps[CountPunch].target.health_left > 0)
            {
                AudioManager.PlaySound(AudioManager.SoundList.BattleBossAttack, 0.55f);
            }
            Debug.Log("CountPunch: " + CountPunch + " fightSteps: " + fightSteps.Count);
            if (this.CountPunch < this.fightSteps.Count && IsShowReward == false)
            {
                FightStep currentLogItem = this.fightSteps[CountPunch];
                // checkKills reads fightSteps[CountPunch], so it must run before the counter is
                // advanced below.
                checkKills();
                Invoke("AnimateBoss", 0.2f);
                StartCoroutine(this.ShakePanel(this.enemy_stats.transform.parent.gameObject, 0.1f));

                // Dragon-side abilities: "rage" adds a blood splash at a random spot on the
                // dragon, and "punch" replays the enemy attack tweens.
                switch (currentLogItem.target.ability)
                {
                    case "rage":
                        this.ShowAnimBlood(true, Dragon.transform, UnityEngine.Random.Range(-100, 100), UnityEngine.Random.Range(-100, 100), 1);
                        this.logListDisplay.AddMessage(StringTools.GetBattleLogMessage(
                            StringTools.BattleLogType.YouUseAbility,
                            string.Empty,
                            string.Empty,
                            currentLogItem.target.ability), 0);
                        break;
                    case "punch":
                        this.logListDisplay.AddMessage(StringTools.GetBattleLogMessage(
                            StringTools.BattleLogType.YouUseAbility,
                            string.Empty,
                            string.Empty,
                            currentLogItem.target.ability), 0);
                        GeneralPrefs.PlayTweenAnimationFromStart(this.tweenPosEnemyAttack, true);
                        GeneralPrefs.PlayTweenAnimationFromStart(this.tweenScaleEnemyAttack, true);
                        break;
                    default:
                        break;
                }
                // Player-side abilities show the matching shield or block effect from their
                // prefabs.
                switch (currentLogItem.player.ability)
                {
                    case "protect":
                        this.AnimateTweenerPrefab(this.prefabPlayerProtect);
                        this.logListDisplay.AddMessage(StringTools.GetBattleLogMessage(
                        StringTools.BattleLogType.YouUseAbility,
                        string.Empty,
                        string.Empty,
                        currentLogItem.target.ability), 0);
                        break;
                    case "block":
                        this.AnimateTweenerPrefab(this.prefabPlayerBlock);
                        this.logListDisplay.AddMessage(StringTools.GetBattleLogMessage(
                        StringTools.BattleLogType.YouUseAbility,
                        string.Empty,
                        string.Empty,
                        currentLogItem.target.ability), 0);

                        break;
                    default:
                        break;
                }
                // Enemy bar is scaled by the enemy's starting health_left and updates after 0.1
                // seconds; the player bar uses Player.health and follows after 0.4 seconds.
                StartCoroutine(ShowDamage(0.1f, currentLogItem.target.health_left, panel_data.enemy.health_left, false));
                StartCoroutine(this.ShowDamage(0.4f, currentLogItem.player.health_left, Player.health, true));
                CountPunch++;
                if (this.CountPunch >= this.fightSteps.Count)
                {
                    IsShowReward = true;
                }
                // Marks the replay as started so a reopened screen resumes from the last step.
                IsHit = true;
            }
        }

        /// <summary>
        /// Same slice as PunchButtonHUD but triggered as a tap.
        /// </summary>
        public void PunchCenter()
        {
            if (this.sliceTool.isActive)
            {
                this.sliceTool.TapSlice(0.1f, 300f + 200f * UnityEngine.Random.value, true);
            }
        }

        /// <summary>
        /// Moves the soft blood effect to the given local position and plays both blood animations.
        /// </summary>
        public void BloodAnimation(Vector3 mf)
        {
            this.Anim_bad_blood_soft.transform.localPosition = mf;
            this.Anim_bad_blood_soft.Play();
            this.Anim_bad_blood.Play();
        }

        /// <summary>
        /// Builds the visible result of the current step: dragon hit reaction, damage numbers,
        /// rage, log lines and the kill check.
        /// </summary>
        public void checkKills()
        {
            if (Dragon != null && Dragon.GetComponent<UICDragonControl>() != null)
            {
                Dragon.GetComponent<UICDragonControl>().PunchMonster(0.5f);
                if (!this.PosNumbs.Contains(Dragon.transform))
                {
                    this.PosNumbs.Add(Dragon.transform);
                }
            }
            bool isBoom = false;
            float rand;
            // Damage shown to the dragon is the drop in its health: with lastEnemyHP 1000 and step
            // 0 at 940 this gives 60, and a step 1 at 880 gives 940 - 880 = 60.
            if (CountPunch == 0)
            {
                rand = lastEnemyHP - fightSteps[CountPunch].target.health_left;
            }
            else
            {
                rand = fightSteps[CountPunch - 1].target.health_left - fightSteps[CountPunch].target.health_left;
            }
            // Rage raises the shown dragon strength and turns its label red; OnEnable restores
            // ColorStats once the fight is over.
            if (fightSteps[CountPunch].target.rage > 0)
            {
                Debug.Log("ЯРОСТЬ");
                this.DragonStrength += fightSteps[CountPunch].target.rage;
                enemy_stats.strength_label.text = DragonStrength.ToString();
                enemy_stats.strength_label.color = new Color(1, 0, 0);
                Debug.Log("DragonStrength: " + DragonStrength);
            }
            // Log channel 0 carries the player's own hit, channel 2 the rage notice and channel 1
            // the dragon's hit.
            this.logListDisplay.AddMessage(StringTools.GetBattleLogMessage(
                StringTools.BattleLogType.YouAttackDragon,
                string.Empty,
                string.Empty,
                fightSteps[CountPunch].target.last_damage.ToString()), 0);
            if (fightSteps[CountPunch].target.rage > 0)
            {
                this.logListDisplay.AddMessage(StringTools.GetBattleLogMessage(
                    StringTools.BattleLogType.DragonRage,
                    string.Empty,
                    string.Empty), 2);
            }
            this.logListDisplay.AddMessage(StringTools.GetBattleLogMessage(
                StringTools.BattleLogType.DragonAttackYou,
                string.Empty,
                string.Empty,
                fightSteps[CountPunch].player.last_damage.ToString()), 1);
            // The player's damage number appears near HP_damage_anchor at x from -285 to -246 and
            // y from 130 to 159, since the integer Random.Range excludes its maximum.
            ShowAnimHP(fightSteps[CountPunch].player.last_damage, HP_damage_anchor.transform, -265 + UnityEngine.Random.Range(-20, 20), UnityEngine.Random.Range(130, 160));
            // Health of exactly zero ends the fight and, if the dragon is still shown, plays the
            // kill explosion.
            if (fightSteps[CountPunch].target.health_left == 0)
            {
                Debug.Log("Kill Dragon");
                GetReward();
                if (Dragon.gameObject.activeSelf)
                {
                    killMonster();
                    isBoom = true;
                }
            }
            Debug.Log("IsBoom: " + isBoom);
            if (isBoom == true)
            {
                if (Dragon.gameObject.activeSelf)
                {

                    Transform position = Dragon.transform;
                    if (!this.PosNumbs.Contains(position))
                    {
                        this.PosNumbs.Add(position);
                        position.gameObject.GetComponent<UICDragonControl>().PunchMonster(0.5f);
                    }
                }
            }
            Transform enemy_avatar_transform = Dragon.transform.parent;
            // The dragon's damage number and blood splash are placed at the slicer's midpoint,
            // where the swipe crossed.
            Vector3 enemy_avatar_localPosition = sliceTool.midPoint;
            ShowAnimHP((int)rand, sliceTool.transform, enemy_avatar_localPosition.x, enemy_avatar_localPosition.y);
            this.Anim_bad_blood_soft.PlayInParent(this.sliceTool.gameObject, enemy_avatar_localPosition);
            // Cleared so the next step can punch the dragon again.
            PosNumbs.Clear();
            is_slice_self = false;

        }

        /// <summary>
        /// Moves the explosion effect to the given world position, plays it and plays the boss-kill
        /// sound.
        /// </summary>
        public void BoomEffect(Vector3 pos)
        {
            this.BangEffect.transform.position = pos;
            this.BangEffect.Play();
            AudioManager.PlaySound(AudioManager.SoundList.BattleKillBoss);
        }
        /// <summary>
        /// Explosion on the dragon, then any pending lunge is replaced by one started immediately.
        /// </summary>
        public void killMonster()
        {
            BoomEffect(this.Dragon.transform.position);
            is_tap_blood_anim = false;
            CancelInvoke("AnimateBoss");
            AnimateBoss();


        }

        /// <summary>
        /// Tap attack that does nothing while action_stopper is set, which Awake clears.
        /// </summary>
        public void AttackCurrentTarget()
        {
            if (action_stopper)
            {
                return;
            }
            this.is_tap_blood_anim = true;
            if (sliceTool.isActive)
            {
                this.sliceTool.TapSlice(0.1f, 300f + 200f * UnityEngine.Random.value, true);
            }
        }

        /// <summary>
        /// Ends the fight; the first lines run on every call, but the outcome branch runs only
        /// while exitRequest is armed, that is once per fight given to Set, although it is reached
        /// from ShowDamage, checkKills, OnEnable and Invoke.
        /// </summary>
        public void GetReward()
        {
            sliceTool.isActive = false;
            IsShowReward = false;
            DragonBattleFinished = true;
            logListDisplay.ClearMessages();

            Debug.Log("exitRequest: " + exitRequest);
            if (this.exitRequest == true)
            {
                CancelInvoke("GetReward");
                IsHit = false;
                this.StartCoroutine(this.doEndOfFight());
                this.exitRequest = false;
                Debug.Log("panel_data.isWin:" + panel_data.isWin);
                // Win: back to the waiting layout, explosion on the dragon, enemy attack sprite
                // dimmed and a ClanDragonReward request queued.
                if (panel_data.isWin == true)
                {
                    this.isDragonFirstAttack = true;
                    this.IsHit = false;
                    destroyEnemies();
                    this.tweenPosEnemyAttack.GetComponent<UI2DSprite>().alpha = 0.01f;
                    Debug.Log("ClanDragonReward!!!!!!!!!!!!!!!!!!");
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonReward);
                }
                else
                {
                    panel_data.reward.state = false;
                    panel_data.reward.type = UIReward_v4.RewardType.DragonDamage;
                    UIReward_v4.inst.Set(panel_data.reward);
                }
            }
        }

        /// <summary>
        /// Brings both stat panels to full alpha, the opposite of the 0.01 used while hidden.
        /// </summary>
        private void ShowPanels()
        {
            enemy_stats.GetComponent<UIWidget>().alpha = 1f;
            this.player_stats.transform.GetChild(0).GetComponent<UI2DSprite>().alpha = 1f;
        }

        /// <summary>
        /// Plays the click sound and queues a move to the main menu.
        /// </summary>
        public void Leave()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
        }
        /// <summary>
        /// One second after the fight ends, clears the log and rewinds CountPunch so the next fight
        /// replays from step 0.
        /// </summary>
        IEnumerator doEndOfFight()
        {
            yield return new WaitForSeconds(1);
            this.logListDisplay.ClearMessages();
            CountPunch = 0;
            if (this.panel_data.isWin == true)
            {
                isDragonFirstAttack = true;
                IsHit = false;

            }
            IsHit = false;
            yield break;
        }

        /// <summary>
        /// Waits del seconds and then shakes gg; gg must carry a ShakeAnimation component.
        /// </summary>
        private IEnumerator ShakePanel(GameObject gg, float del)
        {
            yield return new WaitForSeconds(del);

            if (gg.activeSelf)
            {
                gg.GetComponent<ShakeAnimation>().Run();
            }
            yield break;
        }
        /// <summary>
        /// Sets one side's bar to health over maxHealth after the delay, for example 300 of 1200
        /// gives 0.25, tweens the animated bar from its old value, and 1.5 seconds later checks for
        /// the end of the fight.
        /// </summary>
        IEnumerator ShowDamage(float delay, int health, int maxHealth, bool isPlayer)
        {
            yield return new WaitForSeconds(delay);
            if (isPlayer)
            {
                player_stats.health_bar.value = (float)health / (float)maxHealth;
                playerHealthTween.Play(player_stats.health_bar_anim.value, player_stats.health_bar.value);
                player_stats.Set(health);
            }
            else
            {
                enemy_stats.health_bar.value = (float)health / (float)maxHealth;
                enemyHealthTween.Play(enemy_stats.health_bar_anim.value, enemy_stats.health_bar.value);
                enemy_stats.Set(health);
            }
            Debug.Log("player_health_bar_anim.value: " + player_stats.health_bar_anim.value);
            Debug.Log("enemy_health_bar_anim.value: " + enemy_stats.health_bar_anim.value);
            yield return new WaitForSeconds(1.5f);

            // Either animated bar at or below zero ends the fight.
            if ((player_stats.health_bar_anim.value <= 0f) || (enemy_stats.health_bar_anim.value <= 0f))
            {
                Debug.Log("GG2");
                GetReward();
            }
            // A hidden dragon ends the fight two seconds later.
            if (!Dragon.gameObject.activeSelf)
            {
                Debug.Log("killDragons");
                Invoke("GetReward", 2f);

            }

            yield break;
        }


        /// <summary>
        /// Spawns the floating number at the parent's local origin.
        /// </summary>
        public void ShowAnimHP(int num, Transform parent)
        {
            ShowAnimHP(num, parent, 0.0f, 0.0f);
        }

        /// <summary>
        /// Spawns a floating damage number under parent at the given local point; the prefab needs
        /// a UILabel, a TweenPosition and a TweenAlpha, it rises 250 units and destroys itself when
        /// the alpha tween finishes.
        /// </summary>
        public void ShowAnimHP(int num, Transform parent, float x, float y)
        {
            Debug.Log("X = " + x + " / Y = " + y);
            GameObject New_obj = NGUITools.AddChild(parent.gameObject, Prefab_HP_anim);
            if (!New_obj.activeSelf)
            {
                New_obj.SetActive(true);
            }
            New_obj.GetComponent<UILabel>().text = num.ToString();
            New_obj.transform.localPosition = new Vector3(x, y, 0f);
            New_obj.GetComponent<TweenPosition>().from = New_obj.transform.localPosition;
            New_obj.GetComponent<TweenPosition>().to = New_obj.GetComponent<TweenPosition>().from
                + new Vector3(0f, 250f, 0f);
            EventDelegate.Add(New_obj.GetComponent<TweenAlpha>().onFinished, delegate ()
            {
                Destroy(New_obj);
            }
            );
        }

        private void AnimateTweenerPrefab(GameObject prefab)
        {
            this.AnimateTweenerPrefab(prefab, true);
        }

        /// <summary>
        /// Activates the prefab and restarts its alpha and scale tweens, then every UITweener found
        /// by GetComponentsInChildren, which in Unity includes the prefab's own tweens as well.
        /// </summary>
        private void AnimateTweenerPrefab(GameObject prefab, bool withChilds)
        {
            GeneralPrefs.SetObjActive(prefab, true);
            this.tweenerComponent = prefab.GetComponent<TweenAlpha>();
            if (this.tweenerComponent != null)
            {
                GeneralPrefs.PlayTweenAnimationFromStart(this.tweenerComponent, true);
            }
            this.tweenerComponent = prefab.GetComponent<TweenScale>();
            if (this.tweenerComponent != null)
            {
                GeneralPrefs.PlayTweenAnimationFromStart(this.tweenerComponent, true);
            }
            if (withChilds && prefab.transform.childCount > 0)
            {
                UITweener[] componentsInChildren = prefab.transform.GetComponentsInChildren<UITweener>();
                if (componentsInChildren.Length > 0)
                {
                    for (int i = 0; i < componentsInChildren.Length; i++)
                    {
                        GeneralPrefs.PlayTweenAnimationFromStart(componentsInChildren[i], true);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns a blood splash under parent at the given local point with a uniform scale.
        /// </summary>
        public void ShowAnimBlood(bool isBig, Transform parent, float x, float y, float scale)
        {
            GameObject bloodAnimation = NGUITools.AddChild(parent.gameObject, prefabBigBloodAnimation);
            if (!bloodAnimation.activeSelf)
            {
                bloodAnimation.SetActive(true);
            }
            bloodAnimation.transform.localScale = Vector3.one * scale;
            bloodAnimation.transform.localPosition = new Vector3(x, y, 0);
        }

        /// <summary>
        /// Curve shared by the dragon's scale tween and its parent's move tween.
        /// </summary>
        [SerializeField]
        private AnimationCurve bossScaleCurve;
        [SerializeField]
        private AnimationCurve bossPositionCurve;
        /// <summary>
        /// Reused scratch reference while AnimateTweenerPrefab looks up tweens.
        /// </summary>
        private UITweener tweenerComponent;
        public UI2DSpriteAnimation Anim_bad_blood;
        public BloodSpliterAnim Anim_bad_blood_soft;
        public UI2DSpriteAnimation Anim_red_lines;
        public BloodRipAnim Anim_red_lines_soft;
        public GameObject Prefab_HP_anim;
        public GameObject HP_damage_anchor;
        public UI2DSpriteAnimation BangAnim;
        public EffectInitializer BangEffect;
        /// <summary>
        /// Supplies swipe events, taps, random slices and the swipe midpoint used to place damage
        /// numbers.
        /// </summary>
        public FENNOVO_Slicer sliceTool;
        /// <summary>
        /// Blocks AttackCurrentTarget while set.
        /// </summary>
        private bool action_stopper;
        private int anim_stage;
        public TweenAlpha TA_hud;
        /// <summary>
        /// Animates the player's bar from its old value to the new one in ShowDamage.
        /// </summary>
        [SerializeField]
        private GameCore.Tools.TweenValueCommon playerHealthTween;
        [SerializeField]
        private GameCore.Tools.TweenValueCommon enemyHealthTween;
        /// <summary>
        /// Dragon health before step 0, taken from curHealthDragon in Set.
        /// </summary>
        private int lastEnemyHP;
        private bool is_random_blood_anim;
        private bool is_tap_blood_anim;
        private bool is_slice_self;
        private bool Is_anim_stat;
        /// <summary>
        /// Index of the next step to replay, from 0 up to fightSteps.Count; doEndOfFight rewinds it
        /// to 0.
        /// </summary>
        public int CountPunch;

        public FENNOVO_log_list_2 logListDisplay;

        public GameObject[] AllDragons;//ДРАКОНЫ НА СЦЕМЕ
        /// <summary>
        /// The active dragon picked from AllDragons in OnEnable; most animation and kill code uses
        /// it without a null check.
        /// </summary>
        public GameObject Dragon;
    }
}
