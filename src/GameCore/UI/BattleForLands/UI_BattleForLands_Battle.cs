/*
 * Drives the in-battle overlay for castle and land fights. While the battle panel is active,
 * Update copies the friend and enemy counts and the current target's name, clan, rank text and
 * crest from the arena and animation manager into labels every frame, then tries to finish the
 * battle. Set reads the pvp_fight block of a response, stores our player count, titles the screen
 * with the castle name for status 2 or the land name otherwise, and records a status-2 reward wait
 * in PlayerPrefs. The final server response and its reward are held in static fields until the
 * flash tween reaches 1; BattleFinalization then refreshes the map, shows the reward once and
 * clears the wait.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools.Memory;
using GameCore.UI.FightMain_PVP;
using MiniJSON;
using UnityEngine;

namespace GameCore.UI.BattleForLands
{
    public class UI_BattleForLands_Battle : MonoBehaviour
    {
        #region Значения для ожидания окончания анимации
        /// <summary>
        /// Static so they outlive this component between the final server response arriving and the
        /// end of the animation; only the finalResponse setter fills reward and the two flags.
        /// </summary>
        static JSONObject finalResponseValue;
        static JSONObject reward;
        public static bool isRewardWin;
        public static bool isRewardClanOut;
        #endregion

        /// <summary>
        /// Cached; found on the same GameObject as UI_BattleForLands.
        /// </summary>
        static UI_BattleForLands_Battle InstVal = null;
        public static UI_BattleForLands_Battle Inst
        {
            get
            {
                if (InstVal == null)
                    InstVal = UI_BattleForLands.Inst.GetComponent<UI_BattleForLands_Battle>();
                return InstVal;
            }
        }

        #region Элементы UI
        public GameObject panelBattle;
        public UILabel labelEnemies, labelFriends, labelCastle, labelTargetName, labelTargetClan, labelOursEnemies;
        #endregion

        #region Вспомогательные переменные
        /// <summary>
        /// Starts at 1 and is replaced only when a response carries players_our.
        /// </summary>
        int ourCount = 1;

        /// <summary>
        /// Stored in PlayerPrefs under a key that includes the player id, so each player on the
        /// device has a separate value that survives restarts; it reads 0 when nothing is stored.
        /// Setting 0 also drops the held final response.
        /// </summary>
        public static int isWaitReward
        {
            get
            {
                return PlayerPrefs.GetInt(
                    "BattleForLandsWaitReward" +
                    Player.player_id.ToString(), 0);
            }
            set
            {
                PlayerPrefs.SetInt(
                    "BattleForLandsWaitReward" +
                    Player.player_id.ToString(),
                    value);
                if (value == 0)
                {
                    finalResponseValue = null;
                }
            }
        }
        /// <summary>
        /// Assign a non-null object: the setter reads status from the value straight away.
        /// </summary>
        public static JSONObject finalResponse
        {
            get
            {
                return finalResponseValue;
            }
            set
            {
                finalResponseValue = value;
                // isWaitReward is read from PlayerPrefs here, and the reward is captured only when
                // the response's status equals it and a reward key exists. With a stored wait of
                // 2, a status-2 response carrying a reward is captured, while a status-4 response
                // leaves the previous reward and flags unchanged.
                if ((isWaitReward == finalResponseValue.DefGetInt("status", 0)) && (finalResponseValue.ContainsKey("reward")))
                {
                    reward = finalResponseValue.GetObject("reward");
                    isRewardWin = finalResponseValue.DefGetBool("is_winner", false);
                    isRewardClanOut = finalResponseValue.DefGetBool("is_clan_out", false);
                }
            }
        }
        #endregion

        private void Update()
        {
            if (!panelBattle.activeSelf)
                return;

            // Our side comes from ourCount, the enemy side is copied as text from the arena's
            // enemy counter.
            labelOursEnemies.text = UI_BattleForLands.GetCounterString(ourCount.ToString(), UIFightPvpArena.Inst.enemyCounter.text);
            labelEnemies.text = UIFightPvpArena.Inst.enemyCounter.text;

            #region Показ цели
            // Three cases: with no target name the name is cleared and the clan line hidden; a
            // target without a clan shows only the name; otherwise the clan line shows clan and
            // rank and its Ico child gets the crest sprite.
            if (string.IsNullOrEmpty(PvpBattleAnimationManager.currentTargetName))
            {
                labelTargetName.text = string.Empty;
                GeneralPrefs.SetObjActive(labelTargetClan.gameObject, false);
            }
            else if (string.IsNullOrEmpty(PvpBattleAnimationManager.currentTargetClan))
            {
                labelTargetName.text = PvpBattleAnimationManager.currentTargetName;
                GeneralPrefs.SetObjActive(labelTargetClan.gameObject, false);
            }
            else
            {
                labelTargetName.text = PvpBattleAnimationManager.currentTargetName;
                GeneralPrefs.SetObjActive(labelTargetClan.gameObject);
                labelTargetClan.text = PvpBattleAnimationManager.currentTargetClan + ", " + PvpBattleAnimationManager.currentTargetRange;
                // Requires a child named Ico with a UI2DSprite under the clan label.
                labelTargetClan.transform.Find("Ico").GetComponent<UI2DSprite>().sprite2D = IconCollection.GetClanHerb(PvpBattleAnimationManager.currentTargetClanGerb);
            }
            #endregion

            // Runs every frame while the panel is active; it does nothing until the tween
            // completes.
            BattleFinalization();
        }
        public void Set(JSONObject response)
        {
            if (response.ContainsKey("pvp_fight"))
            {
                JSONObject obj = response.GetObject("pvp_fight");
                if (obj.ContainsKey("players_our"))
                {
                    ourCount = obj.GetInt("players_our");
                    labelFriends.text = obj.GetInt("players_our").ToString();
                }

                // A missing status is treated as 2, which selects the castle name and sets the
                // reward wait.
                int status = obj.DefGetInt("status", 2);
                if (status == 2)
                {
                    labelCastle.text = string.Format(UI_BattleForLands.localize_BattleFor, obj.GetString("castle_name"));
                }
                else
                {
                    labelCastle.text = string.Format(UI_BattleForLands.localize_BattleFor, obj.GetString("land_name"));
                }

                if (status == 2)
                {
                    // Only status 2 sets the wait; other statuses leave any stored value as it
                    // was.
                    isWaitReward = 2;
                }
            }
        }

        // Функция срабатывает когда анимация всех соперников заканчивается
        // И после ответа с сервера
        // Происходит обновление карты и вывод награды
        void BattleFinalization()
        {
            // Exact comparison: the remaining steps run only once the tween factor is exactly 1.
            if (ActionManager.Instance.State.Flash.TA_light.tweenFactor != 1f) return;

            FENNOVO_log_list_2.ClearMemoryColisey(UIFightPvpArena.BattleType.BattleForLands.ToString());
            // With no final response held, the screen falls back to a main menu request instead of
            // the map.
            if (finalResponse == null)
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
                return;
            }
            // Re-enters the map through the JSON overload, so its status and land-info rules
            // apply.
            UI_BattleForLands.Inst.Set(finalResponse);
            StateMachine.inst.state = StateMachine.GameState.BattleForLands;

            // After the reward is shown, reward is nulled so later frames do not show it again,
            // and setting the wait to 0 also drops the held final response through the
            // isWaitReward setter.
            if (reward == null) return;
            UIReward_v4.PanelData rewardData = new UIReward_v4.PanelData(reward, isRewardWin, UIReward_v4.RewardType.BattleForLands);
            UIReward_v4.inst.Set(rewardData);
            reward = null;
            isWaitReward = 0;
        }
    }
}
