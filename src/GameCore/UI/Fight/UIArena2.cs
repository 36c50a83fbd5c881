/*
 * Drives the arena fight screen, which switches between a waiting state with refill countdowns and
 * a main state where the player swipes or taps through a queue of pre-computed fights. Set takes a
 * PanelData, sums its rewards, resumes or starts the front target, and then OnAttack replays that
 * target's log entries one by one through UIArenaAnimator. NextTarget removes finished targets
 * from the front of targetList, so index 0 is always the current opponent. HpChange and Update
 * share the progress-bar targets: drops are applied at once and rises are animated each frame.
 * OnDisable resets the guard so the next Set processes fresh data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.UI.Fight;
using GameCore.UI.Maniken;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;

namespace GameCore.UI.Fight
{
    public class UIArena2 : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// Cached singleton. The getter looks up the scene component lazily, caches it, and retries
        /// on later reads while the lookup still returns null.
        /// </summary>
        private static UIArena2 instValue;
        public static UIArena2 inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIArena2>();
                }
                return instValue;
            }
        }

        /// <summary>
        /// Payload for one arena session. targetList is consumed from the front as fights end,
        /// while the reward totals are computed once up front.
        /// </summary>
        public class PanelData
        {
            public bool isShowAmuletUpgrade;
            public bool needShowTutorial;

            public int rewardSilver;
            public int rewardExp;
            public int rewardWins;

            public List<DataTarget> targetList = new List<DataTarget>();

            public List<UIReward_v4.ItemData> listRewItems = new List<UIReward_v4.ItemData>();

            /// <summary>
            /// Adds every target's silver, exp, items and wins onto the current totals without
            /// resetting them, so a second call would count everything twice. Set calls it only
            /// once per enable because of the isDataSeted guard.
            /// </summary>
            public void PrepareReward()
            {
                if (targetList.Count > 0)
                {
                    for (int i = 0; i < targetList.Count; i++)
                    {
                        rewardSilver += targetList[i].rewardSilver;
                        rewardExp += targetList[i].rewardExp;
                        foreach (UIReward_v4.ItemData itemData in targetList[i].rewItems)
                        {
                            listRewItems.Add(itemData);
                        }
                        if (targetList[i].isWin)
                        {
                            rewardWins++;
                        }
                    }
                }
            }

            /// <summary>
            /// With more than two reward items only their count is passed as items_trash and the
            /// item list is left unset. For example, three items give items_trash = 3, while two
            /// items are copied into data.items one by one.
            /// </summary>
            public void ShowReward()
            {
                UIReward_v4.PanelData data = new UIReward_v4.PanelData();
                data.exp = rewardExp;
                data.silver = rewardSilver;
                data.winCount = rewardWins;
                data.state = true;
                data.type = UIReward_v4.RewardType.Arena;

                if (listRewItems.Count > 2)
                {
                    data.items_trash = listRewItems.Count;
                }
                else
                {
                    data.items = new List<UIReward_v4.ItemData>();
                    foreach (UIReward_v4.ItemData itemData in listRewItems)
                    {
                        data.items.Add(itemData);
                    }
                }

                UIReward_v4.inst.Set(data);
            }

            /// <summary>
            /// The extra-wait flag is set in every case, but avatars are preloaded only when two or
            /// more targets are queued.
            /// </summary>
            public void PrepareAvatars()
            {
                TestUnloadTextures.additionalWaitingPreload = 1;
                if (targetList.Count > 1)
                {
                    for (int i = 0; i < targetList.Count; i++)
                    {
                        TestUnloadTextures.PreloadAvatarTextures(targetList[i].targetAvatar);
                    }
                }
            }
        }

        /// <summary>
        /// One queued opponent with its outcome decided in advance. logList holds the exchange
        /// sequence, and plHealthCur/plHealthMax track the player's health for this fight only.
        /// </summary>
        public class DataTarget
        {
            public DataTarget() { }

            public int fightId;

            public int plHealthCur;
            public int plHealthMax;

            public bool isWin;
            public int rewardSilver;
            public int rewardExp;
            public List<UIReward_v4.ItemData> rewItems = new List<UIReward_v4.ItemData>();

            public List<DataLog> logList = new List<DataLog>();

            public string targetAvatar;
            public string targetName;

            public int str;
            public int def;
            public int healthMax;
            public int healthCur;

            public bool isForced;
        }

        /// <summary>
        /// One exchange of the fight log, holding the damage and ability name in each direction.
        /// </summary>
        public class DataLog
        {
            public int damageToTarget;
            public string abilityToTarget;
            public int damageToPlayer;
            public string abilityToPlayer;
        }

        public enum SceneType
        {
            Null,
            Wait,
            Main
        }

        static SceneType sceneTypeValue = SceneType.Null;
        /// <summary>
        /// The setter acts only on a real change. It shows the wait-only objects and hides the
        /// others (or the reverse) through inst, so it needs the scene component to exist.
        /// </summary>
        public static SceneType sceneType
        {
            get
            {
                return sceneTypeValue;
            }
            set
            {
                if (sceneTypeValue != value)
                {
                    sceneTypeValue = value;

                    foreach (GameObject go in inst.listObjWaitActivate)
                    {
                        GeneralPrefs.SetObjActive(go, sceneTypeValue == SceneType.Wait);
                    }
                    foreach (GameObject go in inst.listObjWaitDectivate)
                    {
                        GeneralPrefs.SetObjActive(go, sceneTypeValue != SceneType.Wait);
                    }

                    switch (sceneTypeValue)
                    {
                        case SceneType.Null:
                            break;
                        case SceneType.Wait:
                            break;
                        case SceneType.Main:
                            break;
                    }
                }
            }
        }

        [Header("Переменные для переключения между состоянием ожидания и боя", order = 1)]
        public List<GameObject> listObjWaitActivate = new List<GameObject>();
        public List<GameObject> listObjWaitDectivate = new List<GameObject>();

        [Header("Основные переменные", order = 1)]
        public List<GameObject> listHudPanels = new List<GameObject>();
        public List<GameObject> listRedenemyPanels = new List<GameObject>();
        public FENNOVO_WidgetPositioner positionerTop;
        public FENNOVO_WidgetPositioner positionerBottom;
        public UILabel labelCooldownOne;
        public UILabel labelCooldownAll;

        static UIArenaAnimator arenaAnimatorValue;

        /// <summary>
        /// Lazily fetched from the same GameObject as the singleton and cached.
        /// </summary>
        public static UIArenaAnimator arenaAnimator
        {
            get
            {
                if (arenaAnimatorValue == null)
                {
                    arenaAnimatorValue = inst.GetComponent<UIArenaAnimator>();
                }
                return arenaAnimatorValue;
            }
        }

        /// <summary>
        /// True only when the current front target carries checkId. It is false before any data is
        /// set or once the queue is empty.
        /// </summary>
        public bool HasElements(int checkId)
        {
            if (panelDataMemory == null)
            {
                return false;
            }
            if (panelDataMemory.targetList.Count == 0)
            {
                return false;
            }
            return panelDataMemory.targetList[0].fightId == checkId;
        }

        static DateTime timeAddOneTarget;
        static int timerAddOneTarget;
        public static int cooldownAddOneTarget { get { return Data.Player.GetDeltatTime(timerAddOneTarget, timeAddOneTarget); } }

        /// <summary>
        /// Rounds up to whole seconds and stamps the start time, so 2.1 s becomes a 3 s timer. The
        /// cooldown property then derives the remaining time from this pair.
        /// </summary>
        public static void SetTimerAddOneTarget(float timeSeconds)
        {
            timerAddOneTarget = Mathf.CeilToInt(timeSeconds);
            timeAddOneTarget = DateTime.Now;
        }

        static DateTime timeAddAllTarget;
        static int timerAddAllTarget;
        public static int cooldownAddAllTarget { get { return Data.Player.GetDeltatTime(timerAddAllTarget, timeAddAllTarget); } }

        public static void SetTimerAddAllTarget(float timeSeconds)
        {
            timerAddAllTarget = Mathf.CeilToInt(timeSeconds);
            timeAddAllTarget = DateTime.Now;
        }

        public Color colorNormalEnemy;
        public Color colorRedEnemy;

        public TweenAlpha TA_Amulet;

        public FENNOVO_ExtraButton btnKick;
        public UISliceTrail slice_tool;
        bool isCanAttackValue;
        /// <summary>
        /// The setter keeps the swipe slicer and the kick button in step with the flag. In the main
        /// state Update still overrides the slicer each frame.
        /// </summary>
        public bool isCanAttack
        {
            get
            {
                return isCanAttackValue;
            }
            set
            {
                isCanAttackValue = value;
                slice_tool.GetComponent<FENNOVO_Slicer>().isActive = isCanAttackValue;
                btnKick.darkAndInactive = !isCanAttackValue;
            }
        }
        public GameObject prefabWin;
        public EffectInitializer effectWin;

        public GameObject prefabLose;
        public EffectInitializer effectLose;


        public GameObject objFireWall;
        public UILabel paramTargetName;
        public UIManikenMasterNGUI ManikenMaster;
        public UI2DSprite sprTargetAvatar;
        public UILabel paramTargetStr;
        public UILabel paramTargetHealth;
        public UILabel paramTargetDef;
        public UILabel paramPlayerStr;
        public UILabel paramPlayerHealth;
        public UILabel paramPlayerDef;
        public UIProgressBar progressHpTarget;
        public UIProgressBar progressHpPlayer;
        public UILabel labelCounter;
        public UILoot lootAnimator;
        public GameObject objPlayerAvatarAnchor;

        float progressHpTargetValue = 1;
        float progressHpPlayerValue = 1;

        /// <summary>
        /// Resume bookkeeping. rememberedTarget is the front target's name concatenated with its
        /// fightId, and rememberedStep is the log position reached. Set compares them to continue
        /// an interrupted fight.
        /// </summary>
        int rememberedStep = 0;
        /// <summary>
        /// fightId of the most recently finished target, or -1 if none. OnBackButton uses it to
        /// choose between leaving and reporting the finish.
        /// </summary>
        int lastKilledId = -1;
        string rememberedTarget = string.Empty;

        PanelData panelDataMemory;
        int currentStep;

        /// <summary>
        /// Game state and scene type are switched before the guard, so repeated calls still enter
        /// the main view but do not reprocess data. targetList must hold at least one entry. When
        /// the front target matches the remembered key, health is restored up to rememberedStep,
        /// otherwise the fight starts from step 0.
        /// </summary>
        public void Set(PanelData data)
        {
            ActionManager.Instance.State.state = StateMachine.GameState.FightArena;
            sceneType = SceneType.Main;

            if (isDataSeted)
            {
                return;
            }
            isDataSeted = true;

            if (data.needShowTutorial)
            {
                ActionManager.Instance.Tutorial.V_height_sv = 50;
                ActionManager.Instance.Tutorial.Init_OneTimeTutorial(3);
                data.needShowTutorial = false;
            }

            data.isShowAmuletUpgrade = Data.Player.isCanUpgradeAmuletOnArena;
            data.PrepareReward();

            panelDataMemory = data;
            if ((panelDataMemory.targetList[0].targetName + panelDataMemory.targetList[0].fightId.ToString()) == rememberedTarget)
            {
                PreparePlayer(rememberedStep);
                NextTarget(false, rememberedStep);
            }
            else
            {
                PreparePlayer();
                NextTarget(false);
            }
            isCanAttack = false;
            // The flag passed on is true only for a fresh session with seven or more targets,
            // starting at step 0.
            arenaAnimator.PrepareTarget(data.targetList.Count >= 7 && currentStep == 0);

            UpdateAmuletStatus(data.isShowAmuletUpgrade);
            data.PrepareAvatars();
        }

        /// <summary>
        /// Enters the waiting view. timeToNext drives the single-target countdown and timeTotal the
        /// full-refill countdown.
        /// </summary>
        public void SetWait(float timeToNext, float timeTotal)
        {
            ActionManager.Instance.State.state = StateMachine.GameState.FightArenaWaiting;
            sceneType = SceneType.Wait;

            SetTimerAddOneTarget(timeToNext);
            SetTimerAddAllTarget(timeTotal);

            UpdateTimers();
        }

        /// <summary>
        /// Called on entering the wait state and then every 0.45 s from Update.
        /// </summary>
        void UpdateTimers()
        {
            int co = cooldownAddOneTarget;
            var lst = labelCooldownOne.text;
            labelCooldownOne.text = "[47351A]" + StringTools.SecondsToTwoCount(co);
            // Widgets are repositioned only when the label's text length changes, for example
            // going from 10:00 to 9:59.
            if (lst.Length != labelCooldownOne.text.Length)
            {
                positionerTop.UpdatePositions();
            }

            var lst2 = labelCooldownAll.text;
            labelCooldownAll.text = "[47351A]" + StringTools.SecondsToTwoCount(cooldownAddAllTarget);
            if (lst2.Length != labelCooldownAll.text.Length)
            {
                positionerBottom.UpdatePositions();
            }

            // Once the single-target countdown has run out, a new arena request is queued. This
            // repeats on each refresh while the countdown stays at or below zero.
            if (co <= 0)
            {
                ActionManager.RequestAdd(() =>
                {
                    ActionManager.Request<Arena2Request>().Send();
                });
            }
        }

        float stepper = 0.45f;

        /// <summary>
        /// Runs every frame in the main state and ties the player health bar width to the amulet
        /// tween. For example, value 0 gives 445 + 110·1 = 555 (foreground 515), value 1 gives 445
        /// (foreground 405), and value 0.5 gives 500.
        /// </summary>
        void UpdateFooterVisualization()
        {

            int size = hpMinlength + (int)((hpMaxlength - hpMinlength) * (1 - TA_Amulet.value));
            progressHpPlayer.transform.Find("foreground").GetComponent<UI2DSprite>().width = size - 40;
            progressHpPlayer.transform.parent.Find("healthbar_anim/foreground").GetComponent<UI2DSprite>().width = size - 40;
            progressHpPlayer.transform.parent.Find("healthbar_anim/background").GetComponent<UI2DSprite>().width = size;

            paramPlayerDef.transform.parent.GetComponent<TweenPosition>().Sample(TA_Amulet.value, true);
            paramPlayerHealth.transform.parent.GetComponent<TweenPosition>().Sample(TA_Amulet.value, true);
            paramPlayerStr.transform.parent.GetComponent<TweenPosition>().Sample(TA_Amulet.value, true);
        }

        static int hpMinlength = 445;
        static int hpMaxlength = 555;

        /// <summary>
        /// Plays the amulet alpha and position tweens forward when fully reversed, and in reverse
        /// otherwise.
        /// </summary>
        public void TestAmuletAnimation()
        {
            if (TA_Amulet.tweenFactor <= 0)
            {
                GeneralPrefs.PlayTweenAnimations(new UITweener[] {
                    TA_Amulet,
                    TA_Amulet.GetComponent<TweenPosition>()
                });
            }
            else
            {
                GeneralPrefs.PlayTweenAnimationsReverse(new UITweener[] {
                    TA_Amulet,
                    TA_Amulet.GetComponent<TweenPosition>()
                });
            }
        }

        public void ShowReward()
        {
            panelDataMemory.ShowReward();
        }

        /// <summary>
        /// On activation the slicer follows isCanAttack and the player avatar is reapplied. On
        /// deactivation the slicer is switched off.
        /// </summary>
        public void HUD_SetActive(bool isActive)
        {
            if (isActive)
            {
                slice_tool.GetComponent<FENNOVO_Slicer>().isActive = isCanAttack;
                TestUnloadTextures.inst.SetPlayerAvatar(null, 0, objPlayerAvatarAnchor.transform, 25, Player.str_avatar);
            }
            else
            {
                slice_tool.GetComponent<FENNOVO_Slicer>().isActive = false;
            }
            foreach (GameObject go in listHudPanels)
            {
                GeneralPrefs.SetObjActive(go, isActive);
            }

            // The upgrade flag is re-read from the player. The amulet is only ever hidden here,
            // never shown.
            panelDataMemory.isShowAmuletUpgrade = Data.Player.isCanUpgradeAmuletOnArena;
            if (!panelDataMemory.isShowAmuletUpgrade)
            {
                UpdateAmuletStatus(panelDataMemory.isShowAmuletUpgrade);
            }
            if (isActive)
            {
                ActionManager.Instance.State.state = StateMachine.GameState.FightArena;
            }
        }

        /// <summary>
        /// Plays the tweens only when they are not already at the wanted end. Hiding also clears
        /// the stored flag so later refreshes stay hidden.
        /// </summary>
        public void UpdateAmuletStatus(bool status)
        {
            if (status)
            {
                if (TA_Amulet.tweenFactor < 1)
                {
                    TA_Amulet.PlayForward();
                    TA_Amulet.GetComponent<TweenPosition>().PlayForward();
                }
            }
            else
            {
                if (panelDataMemory != null)
                {
                    panelDataMemory.isShowAmuletUpgrade = false;
                }
                if (TA_Amulet.tweenFactor > 0)
                {
                    TA_Amulet.PlayReverse();
                    TA_Amulet.GetComponent<TweenPosition>().PlayReverse();
                }
            }
        }

        void PreparePlayer()
        {
            PreparePlayer(0);
        }

        /// <summary>
        /// Restores player health for a resumed fight by subtracting damageToPlayer of the first
        /// min(step, logCount − 1) entries. For example, step 3 with 3 log entries sums entries 0
        /// and 1. The bar is always set immediately.
        /// </summary>
        void PreparePlayer(int step)
        {
            TestUnloadTextures.inst.SetPlayerAvatar(null, 0, objPlayerAvatarAnchor.transform, 25, Player.str_avatar);
            paramPlayerStr.text = Player.strength.ToString();
            paramPlayerDef.text = Player.defense.ToString();

            if (step == 0)
            {
                HpChange(false, 0, true);
            }
            else
            {
                int damage = 0;
                for (int i = 0; i < step && i < (panelDataMemory.targetList[0].logList.Count - 1); i++)
                {
                    damage += panelDataMemory.targetList[0].logList[i].damageToPlayer;
                }
                HpChange(false, damage, true);
            }
        }

        void PrepareTarget(bool isProgressFillImidiatly)
        {
            PrepareTarget(isProgressFillImidiatly, 0);
        }

        /// <summary>
        /// Fills the target panel from targetList[0]. Forced targets get the red colour, the fire
        /// wall and the red panels. labelCounter shows how many targets remain, including this one.
        /// </summary>
        void PrepareTarget(bool isProgressFillImidiatly, int step)
        {
            DataTarget target = panelDataMemory.targetList[0];
            paramTargetStr.text = target.str.ToString();
            paramTargetHealth.text = target.healthMax.ToString();
            paramTargetDef.text = target.def.ToString();
            paramTargetName.text = target.targetName;

            paramTargetName.color = paramTargetStr.color
                = paramTargetDef.color
                = paramTargetHealth.color
                = panelDataMemory.targetList[0].isForced ? colorRedEnemy : colorNormalEnemy;

            GeneralPrefs.SetObjActive(objFireWall, panelDataMemory.targetList[0].isForced);
            foreach (GameObject go in listRedenemyPanels)
            {
                GeneralPrefs.SetObjActive(go, panelDataMemory.targetList[0].isForced);
            }

            arenaAnimator.mClass = TestUnloadTextures.inst.WearAvatar(ManikenMaster, null, target.targetAvatar, 1);
            TestUnloadTextures.inst.GetSmallAvatar(sprTargetAvatar, target.targetAvatar);
            labelCounter.text = panelDataMemory.targetList.Count.ToString();
            // Past damage is replayed only for an immediate fill on a resumed step, with the same
            // min(step, logCount − 1) bound as PreparePlayer.
            if (isProgressFillImidiatly && step > 0)
            {
                int damage = 0;
                for (int i = 0; i < step && i < (panelDataMemory.targetList[0].logList.Count - 1); i++)
                {
                    damage += panelDataMemory.targetList[0].logList[i].damageToTarget;
                }
                HpChange(true, damage, isProgressFillImidiatly);
            }
            else
            {
                HpChange(true, 0, isProgressFillImidiatly);
            }
        }

        /// <summary>
        /// Collects any loot still flying, then queues the current target's reward items by id.
        /// </summary>
        public void AnimateLoot()
        {
            lootAnimator.ForceCollect();
            if (panelDataMemory.targetList[0].rewItems.Count > 0)
            {
                foreach (GameCore.UI.UIReward_v4.ItemData data in panelDataMemory.targetList[0].rewItems)
                {
                    lootAnimator.AddItemLoot(data.item_id);
                }
            }
        }

        public bool NextTarget(bool isCurrentFinished)
        {
            return NextTarget(isCurrentFinished, 0);
        }

        bool isDataSeted = false;

        /// <summary>
        /// With isCurrentFinished the front target is removed and its fightId remembered. The
        /// return value is true when no targets remain. Otherwise the resume key is updated and the
        /// player bar is refreshed without damage.
        /// </summary>
        public bool NextTarget(bool isCurrentFinished, int step)
        {
            currentStep = step;
            if (isCurrentFinished)
            {
                lastKilledId = panelDataMemory.targetList[0].fightId;
                panelDataMemory.targetList.RemoveAt(0);
            }
            if (panelDataMemory.targetList.Count == 0)
            {
                return true;
            }

            rememberedTarget = panelDataMemory.targetList[0].targetName
                + panelDataMemory.targetList[0].fightId.ToString();
            rememberedStep = currentStep;

            HpChange(false, 0, false);
            // After a kill the new target is prepared without an immediate fill. Its bar, left at
            // 0 by the previous target, then rises in Update at 5 units per second, taking about
            // 0.2 s to fill.
            PrepareTarget(!isCurrentFinished, step);
            return false;
        }

        /// <summary>
        /// Clearing isDataSeted lets the next Set after re-enabling process new data.
        /// </summary>
        void OnDisable()
        {
            lastKilledId = -1;
            isDataSeted = false;
            TestUnloadTextures.ClearPreloadedAvatarTextures();
        }

        /// <summary>
        /// Only bar increases are animated here, since HpChange applies decreases directly. In the
        /// main state the slicer is enabled only while no reward window and no tutorial are showing
        /// and the game state is FightArena. In the wait state the timers refresh every 0.45 s and
        /// the slicer stays off.
        /// </summary>
        void Update()
        {
            if (sceneType == SceneType.Main)
            {
                if (progressHpPlayer.value < progressHpPlayerValue)
                {
                    progressHpPlayer.value += 5f * Time.deltaTime;
                }
                if (progressHpTarget.value < progressHpTargetValue)
                {
                    progressHpTarget.value += 5f * Time.deltaTime;
                }

                UpdateFooterVisualization();

                bool isCanTesSlicer = true;
                if (UIReward_v4.isRewardActive)
                {
                    isCanTesSlicer = false;
                }
                if (ActionManager.Instance.Tutorial.MainObj.activeSelf)
                {
                    isCanTesSlicer = false;
                }

                if (StateMachine.currentState != StateMachine.GameState.FightArena)
                {
                    isCanTesSlicer = false;
                }

                slice_tool.GetComponent<FENNOVO_Slicer>().isActive = isCanTesSlicer;
            }
            else if (sceneType == SceneType.Wait)
            {
                stepper -= Time.deltaTime;
                if (stepper <= 0)
                {
                    stepper = 0.45f;
                    UpdateTimers();
                }
                slice_tool.GetComponent<FENNOVO_Slicer>().isActive = false;
            }
        }

        /// <summary>
        /// Swipes reach OnAttack(), which attacks at the slice midpoint.
        /// </summary>
        void Awake()
        {
            slice_tool.GetComponent<FENNOVO_Slicer>().OnSwipeEvent += OnAttack;
        }

        public void OnAmuletBtn()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Amulet_Arena);
        }

        /// <summary>
        /// With no finished target the player returns to the main menu. Otherwise the finish is
        /// reported with the last killed fightId.
        /// </summary>
        public void OnBackButton()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (lastKilledId < 0)
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            }
            else
            {
                ActionManager.RequestAdd(() =>
                {
                    Arena2Request.inst.SendFinish(lastKilledId);
                });
            }
        }

        public void OnAttack()
        {
            OnAttack(false);
        }

        /// <summary>
        /// Plays the log entry at currentStep and then advances the step. Reaching the last entry
        /// clamps the step there and resolves the fight as 1 for a win or -1 for a loss. For
        /// example, with 4 entries and currentStep 3, entry 3 plays with the result, the step
        /// becomes 4, and further attacks are blocked.
        /// </summary>
        public void OnAttack(bool isRandomPoint)
        {
            if (isCanAttack)
            {
                int resultType = 0;
                if (currentStep >= (panelDataMemory.targetList[0].logList.Count - 1))
                {
                    currentStep = panelDataMemory.targetList[0].logList.Count - 1;
                    resultType = panelDataMemory.targetList[0].isWin ? 1 : -1;
                }
                if (isRandomPoint)
                {
                    arenaAnimator.AttackAnimation(panelDataMemory.targetList[0].logList[currentStep++], resultType, panelDataMemory.targetList[0].fightId, slice_tool.GetComponent<FENNOVO_Slicer>().randomSlicePoint);
                }
                else
                {
                    arenaAnimator.AttackAnimation(panelDataMemory.targetList[0].logList[currentStep++], resultType, panelDataMemory.targetList[0].fightId, slice_tool.GetComponent<FENNOVO_Slicer>().midPoint);
                }

                rememberedStep = currentStep;
                if (resultType != 0)
                {
                    isCanAttack = false;
                }
            }
        }

        public void OnScreenTap()
        {
            if (isCanAttack)
            {
                // A tap draws a synthetic slice 300 to 500 units long, then attacks at a random
                // slice point.
                slice_tool.GetComponent<FENNOVO_Slicer>().TapSlice(0.1f, 300 + 200f * UnityEngine.Random.value, false);
                OnAttack(true);
            }
        }

        public void OnAttackBtn()
        {
            if (isCanAttack)
            {
                slice_tool.GetComponent<FENNOVO_Slicer>().RandomSlice(0.1f, 300 + 200f * UnityEngine.Random.value, false);
                OnAttack(true);
            }
        }

        /// <summary>
        /// Subtracts damage from the stored current health of the target or the player, clamped at
        /// 0, and derives the bar ratio from it. For example, 30 of 120 with 50 damage clamps to 0,
        /// giving ratio 0. The bar is set at once when requested or when the value drops, otherwise
        /// Update animates the rise.
        /// </summary>
        public void HpChange(bool isTarget, int damage, bool isImidiatlySet)
        {
            if (isTarget)
            {
                panelDataMemory.targetList[0].healthCur -= damage;
                if (panelDataMemory.targetList[0].healthCur < 0)
                {
                    panelDataMemory.targetList[0].healthCur = 0;
                }

                progressHpTargetValue = panelDataMemory.targetList[0].healthCur / (float)panelDataMemory.targetList[0].healthMax;
                if (isImidiatlySet || (progressHpTarget.value > progressHpTargetValue))
                {
                    progressHpTarget.value = progressHpTargetValue;
                }
                paramTargetHealth.text = panelDataMemory.targetList[0].healthCur.ToString();
            }
            else
            {
                Debug.Log(panelDataMemory.ToString());
                Debug.Log(panelDataMemory.targetList.Count.ToString());
                Debug.Log(panelDataMemory.targetList[0].ToString());

                panelDataMemory.targetList[0].plHealthCur -= damage;
                if (panelDataMemory.targetList[0].plHealthCur < 0)
                {
                    panelDataMemory.targetList[0].plHealthCur = 0;
                }
                progressHpPlayerValue = panelDataMemory.targetList[0].plHealthCur / (float)panelDataMemory.targetList[0].plHealthMax;
                if (isImidiatlySet || (progressHpPlayer.value > progressHpPlayerValue))
                {
                    progressHpPlayer.value = progressHpPlayerValue;
                }
                paramPlayerHealth.text = panelDataMemory.targetList[0].plHealthCur.ToString();
            }
        }
    }
}
