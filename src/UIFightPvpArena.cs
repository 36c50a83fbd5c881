/*
 * Runs the battle screen for the coliseum, tournament, survival, army war and battle-for-lands
 * modes, and sends each player action or periodic state poll to the request path of the current
 * mode. Most of the state is static: assigning curBattleType resets the shared animation, log and
 * fight components and switches which mode-specific objects are shown. Set enters active fighting
 * and SetWatching enters the spectating wait panel; both assign the type first, then call Awake,
 * then restart the poll timer. Update counts down the dodge, switch and poll timers, and its poll
 * goes through SendUpdateFightRequest. OnDisable saves the log memory, clears target ids and puts
 * the type back to None, so the next entry always counts as a type change.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Common;
using GameCore.UI.Fight;
using GameCore.UI.FightMain_PVP;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene singleton for the PvP battle screen; static members reach the instance through Inst, so
/// the component must exist in the current scene state before any static call.
/// </summary>
public class UIFightPvpArena : MonoBehaviour, UIRootNode
{
    /// <summary>
    /// Cached instance that Inst fills lazily.
    /// </summary>
    private static UIFightPvpArena InstVal;

    /// <summary>
    /// Seconds left until the next state poll. It is static so that Set, SetWatching and
    /// ForceUpdating can restart it without an instance, and Update only counts it down while it is
    /// above zero.
    /// </summary>
    private static float timeToUpdate = 2f;
    /// <summary>
    /// Poll period, also used as the delay when a poll has to wait for pending requests.
    /// </summary>
    private static float timeToUpdateMax = 2f;

    //======================================================================================
    // Объявления элементов интерфейса
    //======================================================================================

    [Header("Переменные для разделения колизея и турнира", order = 1)]
    public List<GameObject> objColiseys = new List<GameObject>();
    /// <summary>
    /// Shown only in tournament mode. In survival, army war and battle for lands both lists are
    /// hidden.
    /// </summary>
    public List<GameObject> objTorneys = new List<GameObject>();

    [Header("Общие переменные", order = 1)]
    public GameObject waitPanel;
    /// <summary>
    /// Filled by SetWatching; the curBattleType setter retitles its objTitle for each mode.
    /// </summary>
    public UIFightMain_WaitPanel waitComponent;

    /// <summary>
    /// Hidden while isWatching is true.
    /// </summary>
    public GameObject objButtonsAnchor;
    /// <summary>
    /// Its swipe event calls Attack. It is subscribed once in Awake, started in OnEnable and
    /// stopped in OnDisable.
    /// </summary>
    public UISliceTrail sliceTool;

    /// <summary>
    /// Its parent is hidden for army war and battle for lands.
    /// </summary>
    public UILabel enemyCounter;

    public FENNOVO_ExtraButton buttonAttack;
    public FENNOVO_ExtraButton buttonDodge;
    public FENNOVO_ExtraButton buttonSwitch;
    public FENNOVO_ExtraButton buttonHeal;

    /// <summary>
    /// Set to 1.5 s by OnSwitch; when Update runs it down to zero, the switch button is made usable
    /// again.
    /// </summary>
    private float buttonSwitchDarkTimer;

    public UI2DSprite sprAttackFillProgress;

    /// <summary>
    /// Seconds left on the dodge cooldown. While it is above zero, Update disables and darkens the
    /// dodge button and shows the countdown label.
    /// </summary>
    [NonSerialized] public float waitDodge;

    public Transform objPlayerAvatarAnchor;
    public GameObject objShadow;

    //======================================================================================
    // Важные свойства, которые инициализируются из внешних функций
    //======================================================================================

    public static UIFightPvpArena Inst
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed component as null, so a stale
            // reference gets looked up again.
            if (InstVal == null)
            {
                InstVal = ActionManager.Instance.State.GetSceneComponent<UIFightPvpArena>();
            }
            return InstVal;
        }
    }

    /// <summary>
    /// Backing field; the action switches read it directly rather than through the property.
    /// </summary>
    private static BattleType curBattleTypeSv;
    public static BattleType curBattleType
    {
        get
        {
            return curBattleTypeSv;
        }
        set
        {
            // Only a real change runs the reset. Assigning the same type again keeps the logs,
            // animations and fight state as they are.
            if (curBattleTypeSv != value)
            {
                curBattleTypeSv = value;
                // Set stores new panel data after this, so a type change never keeps data from the
                // previous mode.
                panelData = null;
                switch (curBattleTypeSv)
                {
                    // Coliseum shows its own objects, resets the shared components and marks a
                    // pending PvP result both in the static flag and in PlayerPrefs.
                    case BattleType.Colisey:
                        foreach (GameObject obj in Inst.objColiseys)
                        {
                            GeneralPrefs.SetObjActive(obj);
                        }
                        foreach (GameObject obj in Inst.objTorneys)
                        {
                            GeneralPrefs.SetObjActive(obj, false);
                        }
                        AnimationManager.SetNull();
                        LogManager.listLogs.Clear();
                        FightComponent.SetNull();
                        UIFightMain_PVP.is_waiting_pvp_result = true;
                        PlayerPrefs.SetInt("is_waiting_pvp_result", 1);

                        // The log list is cleared before its saved memory is loaded. The key is
                        // the enum name, for example "Colisey", and it matches the key that
                        // OnDisable saves under.
                        FENNOVO_log_list_2 log_list = Inst.GetComponent<FENNOVO_log_list_2>();
                        log_list.ClearMessages();
                        FENNOVO_log_list_2.LoadMemoryColisey(curBattleType.ToString());

                        // Only the coliseum raises the title to 530 and shows the death text with
                        // a wait message; the other modes use 512, the watch-final text and an
                        // empty subtitle.
                        Inst.waitComponent.objTitle.transform.localPosition = Vector3.up * 530f;
                        Inst.waitComponent.objTitle.GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.fight_youDied;
                        Inst.waitComponent.objTitle.transform.Find("Title_message").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.fight_waitOfFinish;
                        break;
                    case BattleType.Turnament:
                        foreach (GameObject obj in Inst.objColiseys)
                        {
                            GeneralPrefs.SetObjActive(obj, false);
                        }
                        foreach (GameObject obj in Inst.objTorneys)
                        {
                            GeneralPrefs.SetObjActive(obj);
                        }
                        AnimationManager.SetNull();
                        LogManager.listLogs.Clear();
                        FightComponent.SetNull();
                        UnityEngine.Debug.Log("Подготавливаем колизей: анимации обнулены, логи очищены");

                        log_list = Inst.GetComponent<FENNOVO_log_list_2>();
                        log_list.ClearMessages();
                        FENNOVO_log_list_2.LoadMemoryColisey(curBattleType.ToString());

                        Inst.waitComponent.objTitle.transform.localPosition = Vector3.up * 512f;
                        Inst.waitComponent.objTitle.GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.fight_watchFinal;
                        Inst.waitComponent.objTitle.transform.Find("Title_message").GetComponent<UILabel>().text = string.Empty;
                        break;
                    // These three modes hide both object lists but otherwise prepare the screen
                    // the same way as the tournament.
                    case BattleType.Survival:
                    case BattleType.ArmyWar:
                    case BattleType.BattleForLands:
                        foreach (GameObject obj in Inst.objColiseys)
                        {
                            GeneralPrefs.SetObjActive(obj, false);
                        }
                        foreach (GameObject obj in Inst.objTorneys)
                        {
                            GeneralPrefs.SetObjActive(obj, false);
                        }
                        AnimationManager.SetNull();
                        LogManager.listLogs.Clear();
                        FightComponent.SetNull();
                        UnityEngine.Debug.Log("Подготавливаем выживание: анимации обнулены, логи очищены");

                        log_list = Inst.GetComponent<FENNOVO_log_list_2>();
                        log_list.ClearMessages();
                        FENNOVO_log_list_2.LoadMemoryColisey(curBattleType.ToString());

                        Inst.waitComponent.objTitle.transform.localPosition = Vector3.up * 512f;
                        Inst.waitComponent.objTitle.GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.fight_watchFinal;
                        Inst.waitComponent.objTitle.transform.Find("Title_message").GetComponent<UILabel>().text = string.Empty;
                        break;
                }
                // These run for every new type, None included. Example: BattleForLands shows the
                // shadow but hides the enemy counter and the enemy name; ArmyWar hides the shadow
                // and the counter but keeps the name.
                GeneralPrefs.SetObjActive(Inst.objShadow, curBattleTypeSv != BattleType.ArmyWar);
                GeneralPrefs.SetObjActive(Inst.enemyCounter.transform.parent, curBattleTypeSv != BattleType.ArmyWar && curBattleTypeSv != BattleType.BattleForLands);
                GeneralPrefs.SetObjActive(AnimationManager.labelEnemyName.gameObject, curBattleTypeSv != BattleType.BattleForLands);
            }
        }
    }

    /// <summary>
    /// Only the tournament forwards a new target; in every other mode the id is ignored.
    /// </summary>
    public static void UpdateTargetId(int newId)
    {
        if (curBattleType == BattleType.Turnament)
        {
            GameCore.Net.HeroTournament_Request.SwitchTargetId(newId);
        }
    }

    // анимация претендента
    private static PvpBattleAnimationManager AnimationManagerSv;
    /// <summary>
    /// This and the next two getters lazily fetch sibling components on the same GameObject as the
    /// singleton, so the type setter and the fight logic all share one instance of each.
    /// </summary>
    public static PvpBattleAnimationManager AnimationManager
    {
        get
        {
            if (AnimationManagerSv == null)
            {
                AnimationManagerSv = Inst.gameObject.GetComponent<PvpBattleAnimationManager>();
            }
            return AnimationManagerSv;
        }
    }

    // логи
    private static PvpBattleLogManager LogManagerSv;
    public static PvpBattleLogManager LogManager
    {
        get
        {
            if (LogManagerSv == null)
            {
                LogManagerSv = Inst.gameObject.GetComponent<PvpBattleLogManager>();
            }
            return LogManagerSv;
        }
    }

    // вычисления
    private static FightPVPcomponent FightComponentSv;
    public static FightPVPcomponent FightComponent
    {
        get
        {
            if (FightComponentSv == null)
            {
                FightComponentSv = Inst.gameObject.GetComponent<FightPVPcomponent>();
            }
            return FightComponentSv;
        }
    }

    private bool isWatchingVal;
    /// <summary>
    /// The setter swaps the wait panel against the target mannequin, the enemy name panel and the
    /// action buttons, then refreshes the player's strength, defense and HP labels. Setting the
    /// value it already has does nothing.
    /// </summary>
    public bool isWatching
    {
        get
        {
            return isWatchingVal;
        }
        set
        {
            if (isWatchingVal == value)
            {
                return;
            }
            
            GeneralPrefs.SetObjActive(waitPanel, value);
            GeneralPrefs.SetObjActive(AnimationManager.targetManiken.gameObject, !value);
            GeneralPrefs.SetObjActive(AnimationManager.labelEnemyName.transform.parent.gameObject, !value);
            GeneralPrefs.SetObjActive(objButtonsAnchor, !value);

            isWatchingVal = value;
            
            AnimationManager.labelPlStrength.text = Player.strength.ToString();
            AnimationManager.labelPlDefense.text = Player.defense.ToString();

            UpdateWatchPlayerHP();
        }
    }

    private bool isWatchingAliveVal;
    /// <summary>
    /// Changing this only refreshes the HP display; it does not touch panel visibility.
    /// </summary>
    public bool isWatchingAlive
    {
        get
        {
            return isWatchingAliveVal;
        }
        set
        {
            if (isWatchingAliveVal == value)
            {
                return;
            }
            
            isWatchingAliveVal = value;
            UpdateWatchPlayerHP();
        }
    }

    /// <summary>
    /// Alive shows the player's health, full bars and a heart overlay fill of 0. Dead shows "0",
    /// empty bars and an overlay fill of 1.
    /// </summary>
    private void UpdateWatchPlayerHP()
    {
        AnimationManager.labelPlHealth.text = (isWatchingAliveVal ? Player.health.ToString() : "0");
        AnimationManager.progressHpPlayer.value = isWatchingAliveVal ? 1 : 0;
        AnimationManager.progressHpPlayer.transform.Find("heart").GetChild(0).GetComponent<UI2DSprite>().fillAmount = (isWatchingAliveVal ? 0 : 1);
        AnimationManager.progressHpPlayerAnim.value = isWatchingAliveVal ? 1 : 0;
    }

    /// <summary>
    /// The last data passed to Set; the type setter nulls it on every mode change.
    /// </summary>
    private static UIFightMain_PVP.PanelData_fight panelData;

    //======================================================================================
    // Важные процедуры, вызываемые из внешних вызовов 
    //======================================================================================
    public static void Set(BattleType newType, UIFightMain_PVP.PanelData_fight data)
    {
        // Same as the full overload with isFinished false.
        Set(newType, data, false);
    }

    /// <summary>
    /// Order matters here. The type setter may reset FightComponent, so it runs before
    /// FightComponent.Set. panelData is stored after the setter has nulled it. Awake is called so
    /// the swipe subscription exists even if Unity has not yet awakened the object.
    /// </summary>
    public static void Set(BattleType newType, UIFightMain_PVP.PanelData_fight data, bool isFinished)
    {
        curBattleType = newType;
        // Null data leaves the previous target id in place.
        if (data != null)
        {
            GameCore.Net.PvpRequestConfigurator.target_id = data.enemy_id;
        }

        Inst.Awake();

        timeToUpdate = timeToUpdateMax;
        FightComponent.Set(data, isFinished);

        panelData = data;

        Inst.isWatching = false;
    }

    /// <summary>
    /// A tiny positive value is used because Update only counts down while the timer is above zero;
    /// setting it to 0 would stop polling instead of triggering it.
    /// </summary>
    public static void ForceUpdating()
    {
        timeToUpdate = 0.001f;
    }

    /// <summary>
    /// Coliseum and tournament report the result to their request classes. Battle for lands plays a
    /// white flash on a win and a black one on a loss. Other types do nothing.
    /// </summary>
    public static void FinalizeBattle(bool isWin)
    {
        switch (curBattleTypeSv)
        {
            case BattleType.Colisey:
                FightMain_PVP_Request.FinalizeBattle(isWin);
                break;
            case BattleType.Turnament:
                GameCore.Net.HeroTournament_Request.FinalizeBattle(isWin);
                break;
            case BattleType.BattleForLands:
                if (isWin)
                {
                    ActionManager.Instance.State.Flash.PlayForward(false, 0.5f, Color.white);
                }
                else
                {
                    ActionManager.Instance.State.Flash.PlayForward(false, 0.5f, Color.black);
                }
                break;
        }
    }

    /// <summary>
    /// Unlike Set, this leaves FightComponent and the target id alone. It fills the wait panel with
    /// the given players and log and then switches to the watching view.
    /// </summary>
    public static void SetWatching(BattleType newType, bool isPlayerDead, List<UIFightMain_PVP.players> players_data, List<UIFightMain_PVP.PanelData_fight_log> L_log)
    {
        curBattleType = newType;
        Inst.Awake();

        timeToUpdate = timeToUpdateMax;

        Inst.waitComponent.Set(players_data, L_log);
        Inst.isWatching = true;
    }

    //==========================================================================================================
    //
    //==========================================================================================================

    public enum BattleType
    {
        /// <summary>
        /// The type after OnDisable. The setter's mode switch has no case for it, so only the
        /// shadow, counter and name visibility are applied.
        /// </summary>
        None,
        Colisey,
        Turnament,
        Survival,
        ArmyWar,
        BattleForLands
    }

    /// <summary>
    /// Guards the one-time setup, because Set and SetWatching call Awake explicitly and Unity calls
    /// it too; without it Attack would be subscribed several times and fire once per subscription.
    /// </summary>
    private bool isAwaked = false;

    public void Awake()
    {
        if (isAwaked == false)
        {
            isAwaked = true;
            // задание значений для переменных, которые не задаются в инспекторе
            isWatching = isWatching;
            sliceTool.OnSwipeEvent += Attack;
        }
    }

    /// <summary>
    /// Each time the screen opens, swipe detection restarts, the player's avatar is placed at its
    /// anchor and the attack fill is reset.
    /// </summary>
    private void OnEnable()
    {
        sliceTool.Run();

        ActionManager.Instance.State.TUT_Mnaiken.SetPlayerAvatar(null, 0, objPlayerAvatarAnchor, 25f, Player.str_avatar);

        sprAttackFillProgress.fillAmount = 0f;
    }

    private void OnDisable()
    {
        // Saved before the type is reset, while ToString still gives the mode's name; after the
        // reset the key would be "None".
        FENNOVO_log_list_2.SaveMemoryColisey(curBattleType.ToString());
        // Clears the target on the request class that the current mode uses.
        if (curBattleType == BattleType.Turnament) {
            GameCore.Net.HeroTournament_Request.target_id = 0;
        } else {
            GameCore.Net.PvpRequestConfigurator.target_id = 0;
        }
        curBattleType = BattleType.None;

        sliceTool.Stop();

        GeneralPrefs.SetObjActive(waitPanel, false);
        // The raw alive flag is reset after isWatching, so the HP display is not refreshed for it
        // until the next change.
        isWatching = false;
        isWatchingAliveVal = false;
    }

    private void Update()
    {
        if (waitDodge > 0) {
            if (buttonDodge.isEnabled) {
                buttonDodge.isEnabled = false;
            }
            // The button is re-enabled on the same frame the countdown crosses zero, and waitDodge
            // is clamped to exactly 0.
            waitDodge -= Time.deltaTime;
            if (waitDodge <= 0f) {
                waitDodge = 0f;
                buttonDodge.isEnabled = true;
            }

            // The label is looked up each frame while the cooldown runs.
            UILabel labelDodgeTimer = buttonDodge.transform.Find("cooldown").GetComponent<UILabel>();
            if (waitDodge > 0f) {
                // Truncation plus one rounds up, so 2.3 s shows 3 and 0.4 s shows 1.
                labelDodgeTimer.text = ((int)waitDodge + 1) + " " + I2.Loc.ScriptLocalization.main_time_seconds;
                if (!labelDodgeTimer.gameObject.activeSelf) {
                    labelDodgeTimer.gameObject.SetActive(true);
                }
            } else {
                if (labelDodgeTimer.gameObject.activeSelf) {
                    labelDodgeTimer.gameObject.SetActive(false);
                }
            }
        }

        if (timeToUpdate > 0)
        {
            timeToUpdate -= Time.deltaTime;
            if (timeToUpdate <= 0)
            {
                // If requests are still pending, the poll waits one more full period rather than
                // queuing behind them. Example: the timer hits 0 with one request pending, so it
                // is reset to 2 s.
                if (ActionManager.RequestCount > 0)
                {
                    timeToUpdate = timeToUpdateMax;
                }
                else
                {
                    // After sending, the timer stays at or below zero and polling stops until Set,
                    // SetWatching or ForceUpdating restarts it.
                    SendUpdateFightRequest();
                }
            }
        }

        if (buttonSwitchDarkTimer > 0F)
        {
            buttonSwitchDarkTimer -= Time.deltaTime;
            if (buttonSwitchDarkTimer <= 0F)
            {
                buttonSwitch.darkAndInactive = false;
            }
        }

        // Keeps the dodge button's dark state in line with the cooldown every frame, whoever set
        // waitDodge.
        if (buttonDodge.darkAndInactive)
        {
            if (waitDodge <= 0)
            {
                buttonDodge.darkAndInactive = false;
            }
        }
        else if (waitDodge > 0)
        {
            buttonDodge.darkAndInactive = true;
        }
    }

    /// <summary>
    /// The coliseum picks between the watching and the fighting update request. The other modes
    /// queue a lambda to their request class, and None sends nothing.
    /// </summary>
    public void SendUpdateFightRequest()
    {
        switch (curBattleTypeSv)
        {
            case BattleType.Colisey:
                if (isWatching) {
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_Update_Wait);
                } else {
                    ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_Update);
                }
                break;
            case BattleType.Turnament:
                // The lambda is handed to ActionManager, so the request is sent when ActionManager
                // runs it, not during this call.
                ActionManager.RequestAdd(() => GameCore.Net.HeroTournament_Request.Inst.SendBattle_Update());
                break;
            case BattleType.Survival:
                ActionManager.RequestAdd(() => PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.Survival, PvpRequestConfigurator.RequstTypeEnum.BattleUpdate, GameCore.Net.SurvivalRequest.Inst.SendNotBattle));
                break;
            case BattleType.ArmyWar:
                ActionManager.RequestAdd(() => PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.ArmyWar, PvpRequestConfigurator.RequstTypeEnum.BattleUpdate, GameCore.Net.ArmyWarRequest.Inst.Send));
                break;
            case BattleType.BattleForLands:
                ActionManager.RequestAdd(() => PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.BattleForLands, PvpRequestConfigurator.RequstTypeEnum.BattleUpdate, GameCore.Net.BattleForLandsRequest.Inst.SendNotBattle));
                break;
        }
    }

    /// <summary>
    /// Only the coliseum acts here: when reward data is present it hides the wait panel, shows the
    /// reward and clears the saved log memory, so a finished battle's log is not loaded again.
    /// </summary>
    public void CheckShowReward()
    {
        switch (curBattleTypeSv)
        {
            case BattleType.Colisey:
                if (UIFightMain_PVP.Inst.HasRewardData())
                {
                    GeneralPrefs.SetObjActive(waitPanel, false);
                    UIFightMain_PVP.Inst.ForceShowReward();
                    FENNOVO_log_list_2.ClearMemoryColisey(curBattleTypeSv.ToString());
                }
                break;
            case BattleType.Turnament:
                break;
        }
    }

    /// <summary>
    /// Button handler that adds the click sound; swipes call Attack directly without a sound.
    /// </summary>
    public void OnAttack()
    {
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        Attack();
    }

    /// <summary>
    /// Every mode except None uses the same asynchronous attack on the fight component.
    /// </summary>
    public void Attack()
    {
        switch (curBattleTypeSv)
        {
            case BattleType.Colisey:
            case BattleType.Turnament:
            case BattleType.Survival:
            case BattleType.ArmyWar:
            case BattleType.BattleForLands:
                FightComponent.AsyncAttack();
                break;
        }
    }

    public void OnSwitch()
    {
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        // Darkened for 1.5 s so repeated taps cannot queue several switch requests in a row;
        // Update clears it.
        Inst.buttonSwitch.darkAndInactive = true;
        buttonSwitchDarkTimer = 1.5F;
        switch (curBattleTypeSv)
        {
            case BattleType.Colisey:
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_ChangeEnemy);
                break;
            case BattleType.Turnament:
                ActionManager.RequestAdd(() => ActionManager.Request<GameCore.Net.HeroTournament_Request>().SendBattle_Switch());
                break;
            case BattleType.Survival:
            case BattleType.ArmyWar:
            case BattleType.BattleForLands:
                ActionManager.RequestAdd(() => ActionManager.Request<PvpRequestConfigurator>().Send(PvpRequestConfigurator.RequstTypeEnum.Switch));
                break;
        }
    }

    /// <summary>
    /// Only queues the request. The dodge cooldown comes from waitDodge, which this method does not
    /// set.
    /// </summary>
    public void OnDodge()
    {
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        switch (curBattleTypeSv)
        {
            case BattleType.Colisey:
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_Dodge);
                break;
            case BattleType.Turnament:
                ActionManager.RequestAdd(() => ActionManager.Request<GameCore.Net.HeroTournament_Request>().SendBattle_Dodge());
                break;
            case BattleType.Survival:
            case BattleType.ArmyWar:
            case BattleType.BattleForLands:
                ActionManager.RequestAdd(() => ActionManager.Request<PvpRequestConfigurator>().Send(PvpRequestConfigurator.RequstTypeEnum.Dodge));
                break;
        }

    }

    /// <summary>
    /// Coliseum uses a request type, the tournament its own request class, and the remaining three
    /// modes the shared configurator.
    /// </summary>
    public void OnHeal()
    {
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        switch (curBattleTypeSv)
        {
            case BattleType.Colisey:
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_Heal);
                break;
            case BattleType.Turnament:
                ActionManager.RequestAdd(() => ActionManager.Request<GameCore.Net.HeroTournament_Request>().SendBattle_Heal());
                break;
            case BattleType.Survival:
            case BattleType.ArmyWar:
            case BattleType.BattleForLands:
                ActionManager.RequestAdd(() => ActionManager.Request<PvpRequestConfigurator>().Send(PvpRequestConfigurator.RequstTypeEnum.Healing));
                break;
        }

    }

    /// <summary>
    /// Queues the main menu request before playing the click sound.
    /// </summary>
    public void OnLeave()
    {
        ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
    }

    /// <summary>
    /// Handled for coliseum, tournament, survival and battle for lands; types not listed queue
    /// nothing.
    /// </summary>
    public void OnSuicide()
    {
        switch (curBattleTypeSv)
        {
            case BattleType.Colisey:
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_Suicide);
                break;
            case BattleType.Turnament:
                ActionManager.RequestAdd(() => ActionManager.Request<GameCore.Net.HeroTournament_Request>().SendBattle_TestSuicide());
                break;
            case BattleType.Survival:
            case BattleType.BattleForLands:
                ActionManager.RequestAdd(() => ActionManager.Request<PvpRequestConfigurator>().Send(PvpRequestConfigurator.RequstTypeEnum.Suicide));
                break;
        }
    }
}
