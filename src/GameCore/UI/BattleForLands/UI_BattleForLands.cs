/*
 * Holds the localized text getters, the NGUI color tags and the cached scene lookup shared by the
 * castle and land battle screens, and switches the screen between the map and the battle panels.
 * Set(JSONObject) wraps a server response into map panel data, clears the BattleForLands arena log
 * memory unless the status is 2 or 4, and, only when land info is present, shows the map and moves
 * the state machine into the BattleForLands state. Set(PanelData) hides both battle panels, closes
 * the enter, watching and history windows if the map was not already visible, and then initialises
 * and shows the map. SetBattle does the reverse swap, and disabling the component resets the
 * request class's static castle id to -1.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Common;
using I2.Loc;
using UnityEngine;

namespace GameCore.UI.BattleForLands
{
    public class UI_BattleForLands : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// NGUI color tag for a light gray run of text; pair it with closeColorTag, whose [-] ends
        /// the color and which pads with a space on each side.
        /// </summary>
        public const string lightGray = "[ACACAC]";
        public const string closeColorTag = " [-] ";

        /// <summary>
        /// Cached result of the Inst lookup; null until first access.
        /// </summary>
        static UI_BattleForLands InstVal;

        #region Локализованные строки
        /// <summary>
        /// Every getter below calls ScriptLocalization.Get on each read and caches nothing, so the
        /// text always follows the current language.
        /// </summary>
        public static string localize_BattleFor
        {
            // The key holds a plain 0 rather than {0}; callers such as
            // UI_BattleForLands_Battle.Set pass the result to string.Format, which only inserts
            // the name if the translated text contains a {0} slot.
            get { return ScriptLocalization.Get("Битва за 0"); }
        }
        public static string localize_EnterButton
        {
            get { return ScriptLocalization.Get("Биться за замок"); }
        }
        public static string localize_ClanCount
        {
            get { return ScriptLocalization.Get("Кланов"); }
        }
        public static string localize_BattleInProcess
        {
            // The ellipsis is appended after translation, so it is not part of the lookup key.
            get { return ScriptLocalization.Get("Идет бой") + "..."; }
        }
        public static string localize_MapTimer_0
        {
            // The ': {0}' slot is appended after translation and is filled by the caller's
            // string.Format; MapTimer_2 and MapTimer_4 carry no slot.
            get { return ScriptLocalization.Get("До начала битвы") + ": {0}"; }
        }
        public static string localize_MapTimer_1
        {
            get { return ScriptLocalization.Get("Битва за Престол начнется через") + ": {0}"; }
        }
        public static string localize_MapTimer_2
        {
            get { return ScriptLocalization.Get("Идёт битва за Замки"); }
        }
        public static string localize_MapTimer_4
        {
            get { return ScriptLocalization.Get("Идёт битва за Земли"); }
        }
        public static string localize_CastleTitle
        {
            get { return ScriptLocalization.Get("Замок 0"); }
        }
        public static string localize_CommonBonus
        {
            get { return ScriptLocalization.Get("Бонус 0: 1 к опыту, 2 золота в сутки"); }
        }
        public static string localize_CastleBonus
        {
            // Built from two separately translated keys joined by ': ', so each half is translated
            // on its own.
            get { return ScriptLocalization.Get("За захват замка") + ": " + ScriptLocalization.Get("0 опыта в клан"); }
        }
        public static string localize_LandBonus
        {
            get { return ScriptLocalization.Get("За захват земли") + ": " + ScriptLocalization.Get("0 опыта в клан"); }
        }
        public static string localize_CastleDescrTime
        {
            get { return ScriptLocalization.Get("Записаться на битву можно за 15 минут до начала"); }
        }
        public static string localize_CastleDescr
        {
            get { return ScriptLocalization.Get("Замок достанется тому клану, чьи бойцы победят"); }
        }
        public static string localize_LandDescr
        {
            get { return ScriptLocalization.Get("В битве за земли участвуют только кланы, захватившие замки этой земли"); }
        }
        public static string localize_Baron_M
        {
            get { return ScriptLocalization.Get("Барон"); }
        }
        public static string localize_Baron_W
        {
            get { return ScriptLocalization.Get("Баронесса"); }
        }
        public static string localize_King_M
        {
            get { return ScriptLocalization.Get("Король"); }
        }
        public static string localize_King_W
        {
            get { return ScriptLocalization.Get("Королева"); }
        }
        public static string localize_CastleOwn
        {
            get { return ScriptLocalization.Get("Владеют"); }
        }
        public static string localize_LandOwn
        {
            get { return ScriptLocalization.Get("Правят"); }
        }
        public static string localize_NoKing
        {
            get { return ScriptLocalization.Get("Нет правителя"); }
        }
        public static string localize_EnterDescr_1
        {
            get { return ScriptLocalization.Get("Вы сражаетесь здесь"); }
        }
        public static string localize_EnterDescr_1a
        {
            get { return ScriptLocalization.Get("Вы записались на битву за 0"); }
        }
        public static string localize_EnterDescr_2
        {
            // Uses the same key as localize_MapTimer_2, and EnterDescr_4 the same key as
            // MapTimer_4, so each pair always reads identically.
            get { return ScriptLocalization.Get("Идёт битва за Замки"); }
        }
        public static string localize_EnterDescr_3
        {
            get { return ScriptLocalization.Get("Владельцы замков определены"); }
        }
        public static string localize_EnterDescr_4
        {
            get { return ScriptLocalization.Get("Идёт битва за Земли"); }
        }
        public static string localize_EnterDescr_5
        {
            get { return ScriptLocalization.Get("Сражение за земли завершено"); }
        }
        public static string localize_Log_1
        {
            get { return ScriptLocalization.Get("Выбыл клан"); }
        }
        public static string localize_Log_2
        {
            // Unlike the literal-text keys above, this and localize_LogTime look up dotted
            // identifier keys.
            get { return ScriptLocalization.Get("fight.tornament.log.kill"); }
        }
        public static string localize_LogTime
        {
            get { return ScriptLocalization.Get("fight.tornament.timeLeft"); }
        }
        public static string localize_ClanTotal
        {
            get { return ScriptLocalization.Get("Ещё кланов") + ": {0}"; }
        }
        public static string localize_ClanWin
        {
            get { return ScriptLocalization.Get("Клан 0 захватил 1"); }
        }
        public static string localize_MyClanWin
        {
            get { return ScriptLocalization.Get("battle.win") + "! " + ScriptLocalization.Get("Ваш клан захватил 0"); }
        }
        public static string localize_Lose
        {
            get { return ScriptLocalization.Get("Ваш герой погиб"); }
        }
        public static string localize_RewardDescription_1
        {
            get { return ScriptLocalization.Get("Ваш клан успешно захватил землю!"); }
        }
        public static string localize_RewardDescription_2
        {
            get { return ScriptLocalization.Get("Ваш клан продолжает сражение за землю"); }
        }
        public static string localize_RewardDescription_3
        {
            get { return ScriptLocalization.Get("Ваш клан выбыл из битвы"); }
        }
        /// <summary>
        /// Замок
        /// </summary>
        public static string localize_RewardDescription_4
        {
            get { return ScriptLocalization.Get("Ваш клан успешно захватил замок!"); }
        }
        public static string localize_RewardDescription_5
        {
            get { return ScriptLocalization.Get("Ваш клан продолжает сражение за замок"); }
        }
        public static string localize_RewardDescription_6
        {
            // Same key as localize_RewardDescription_3, so both show identical text.
            get { return ScriptLocalization.Get("Ваш клан выбыл из битвы"); }
        }
        public static string localize_RewardDescriptionAdditional
        {
            get { return ScriptLocalization.Get("Вы можете наблюдать за боем дальше"); }
        }
        #endregion

        #region Строки не на локализации
        /// <summary>
        /// Builds a two-color clan counter: the first color tag is prepended to the translated
        /// template, and the second tag is glued onto our count after a comma, so slot {0} renders
        /// as our count followed by a switch to the second color and slot {1} is the enemy count.
        /// For our "5" and enemis "12", slot 0 becomes "5,[FB2318FF]" and slot 1 becomes "12"; the
        /// template needs both slots for both counts to appear.
        /// </summary>
        public static string GetCounterString(string our, string enemis)
        {
            return string.Format("[007205FF]" + ScriptLocalization.Get("count_clans_other"), our + ",[FB2318FF]", enemis);
        }
        #endregion

        #region Элементы UI
        /// <summary>
        /// Inspector-assigned screens; Set and SetBattle toggle them so that either the map or the
        /// two battle panels are showing.
        /// </summary>
        [Header("Основные экраны боевки", order = 1)]
        public GameObject panelBattle;
        public GameObject panelBattleOverlay;
        public GameObject panelEnterPanel;
        public GameObject panelMap;
        #endregion

        #region Геттеры
        /// <summary>
        /// Looks the component up through the current scene state on first access and caches it; a
        /// null result is not cached, so the next access looks again, and so does access after the
        /// cached object is destroyed, since Unity's null check covers that.
        /// </summary>
        public static UI_BattleForLands Inst
        {
            get {
                if (InstVal == null)
                    InstVal = ActionManager.Instance.State.GetSceneComponent<UI_BattleForLands>();
                return InstVal;
            }
        }
        #endregion

        #region Логика отображений панелей боевки
        /// <summary>
        /// Shows the map for already parsed panel data; the battle panels are turned off first so
        /// only the map remains visible.
        /// </summary>
        public void Set(UI_BattleForLands_Map.PanelData mapData)
        {
            GeneralPrefs.SetObjActive(panelBattle, false);
            GeneralPrefs.SetObjActive(panelBattleOverlay, false);
            // The windows are closed only when the map is not yet active in the hierarchy, so
            // refreshing an already open map leaves an open enter, watching or history window in
            // place.
            if (!panelMap.gameObject.activeInHierarchy)
            {
                UI_BattleForLands_WindowEnter.Inst.OnHide();
                UI_BattleForLands_WindowWatching.Inst.OnHide();
                UI_BattleForLands_History.Inst.OnHide();
            }

            // The map is filled before its panel is activated, so it never appears with stale
            // data.
            UI_BattleForLands_Map.Inst.Init(mapData);
            GeneralPrefs.SetObjActive(panelMap);
        }
        public void Set(MiniJSON.JSONObject throne)
        {
            // Entry point for a raw server response; parses it into map panel data before deciding
            // anything.
            UI_BattleForLands_Map.PanelData mapData = new UI_BattleForLands_Map.PanelData(throne);
            // Statuses 2 and 4 keep the BattleForLands arena log memory; every other status,
            // including a missing one, clears it.
            if ((mapData.status != 2) && (mapData.status != 4))
            {
                FENNOVO_log_list_2.ClearMemoryColisey(UIFightPvpArena.BattleType.BattleForLands.ToString());
            }

            if (mapData.hasLandInfo)
            {
                // Routed through Inst rather than this, so the cached scene component receives the
                // data.
                Inst.Set(mapData);
                // Without land info neither the map nor the game state changes, although the log
                // memory may already have been cleared above.
                StateMachine.inst.state = StateMachine.GameState.BattleForLands;
            }
        }
        /// <summary>
        /// Hides the map, the enter panel and the watching window and shows both battle panels;
        /// unlike Set(PanelData), it leaves the history window untouched.
        /// </summary>
        public void SetBattle()
        {
            GeneralPrefs.SetObjActive(panelMap, false);
            GeneralPrefs.SetObjActive(panelEnterPanel.gameObject, false);
            GeneralPrefs.SetObjActive(UI_BattleForLands_WindowWatching.Inst.window, false);
            GeneralPrefs.SetObjActive(panelBattle, true);
            GeneralPrefs.SetObjActive(panelBattleOverlay, true);
        }
        #endregion

        /// <summary>
        /// Resets the static castle id on BattleForLandsRequest whenever this component is
        /// disabled, so the value does not persist into the next time the screen opens.
        /// </summary>
        private void OnDisable()
        {
            Net.BattleForLandsRequest.castleIdStat = -1;
        }
    }
}
