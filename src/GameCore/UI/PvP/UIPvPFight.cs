/*
 * Displays a PvP fight: both fighters' attack, defense and health values, their health bars, the
 * battle log and a dodge ability with a cooldown counter. Set receives a full snapshot each time.
 * A health bar is rebuilt only when its maximum changes; otherwise it is just moved to the new
 * remaining health. The dodge countdown is seeded by Set and counted down every frame in Update
 * between snapshots. OnLogOpen and OnLogClose swap between the log layout and the normal layout,
 * and Awake starts in the closed layout.
 */
using System.Collections.Generic;
using GameCore.UI.Common.Parts;
using UnityEngine;
using GameCore.UI.Common;

namespace GameCore.UI.PvP
{
    public class UIPvPFight : MonoBehaviour, UIRootNode
    {
        public UILabel  enemy_name;
        public UILabel  enemy_attack;
        public UILabel  enemy_defense;
        public UILabel  enemy_health;
        public HealthBar    enemy_healthbar;
        public UILabel  player_name;
        public UILabel  player_attack;
        public UILabel  player_defense;
        public UILabel  player_health;
        public HealthBar    player_healthbar;

        public UIBattleLog battle_log;
        public Vector3      log_closed_pos;
        public Vector3      log_opened_pos;

        public GameObject   player_frame;
        public GameObject   log_open_button;
        public GameObject   log_close_button;
        public GameObject   button_mainmenu;
        public GameObject   button_profile;

        public UILabel      dodge_cooldown;
        public UI2DSprite   dodge_icon;
        /// <summary>
        /// Seconds of dodge cooldown left, kept as a float so Update can subtract frame time; it is
        /// shown truncated to whole seconds.
        /// </summary>
        float               dodge_cooldown_value = 0;
        
        public void Set(
            int heroes_counter,
            int enemy_attack,
            int enemy_health,
            int enemy_defense,
            int enemy_health_left,
            string enemy_name,
            Texture2D enemy_avatar,
            int player_attack,
            int player_health,
            int player_defense,
            int player_health_left,
            string player_name,
            Texture2D player_avatar,
            bool hasDodge,
            int dodge_cooldown,
            List<string> messages
            )
        {
            this.enemy_name.text        = enemy_name;
            this.enemy_attack.text      = enemy_attack.ToString();
            this.enemy_defense.text     = enemy_defense.ToString();
            this.enemy_health.text      = enemy_health.ToString();

            // The bar is reset with both its max and current values only when the max differs,
            // such as on the first snapshot or after a stat change. Otherwise the bar keeps its
            // state and only Set moves it.
            if (enemy_healthbar.maxHealth != enemy_health)
                enemy_healthbar.Reset(enemy_health, enemy_health_left);

            enemy_healthbar.Set(enemy_health_left);

            this.player_attack.text     = player_attack.ToString();
            this.player_health.text     = player_health.ToString();
            this.player_defense.text    = player_defense.ToString();
            this.player_name.text       = player_name;

            if (player_healthbar.maxHealth != player_health)
                player_healthbar.Reset(player_health, player_health_left);

            player_healthbar.Set(player_health_left);

            battle_log.Set(messages);

            // When there is no dodge, the icon is hidden. Because Update checks the icon's active
            // state, hiding the icon also stops the countdown.
            if (hasDodge)
            {
                if (!dodge_icon.gameObject.activeSelf)
                    dodge_icon.gameObject.SetActive(true);

                // Every snapshot overwrites the local countdown with the incoming value, replacing
                // whatever Update had counted down since the last call.
                dodge_cooldown_value = dodge_cooldown;

                if (dodge_cooldown > 0)
                {
                    this.dodge_cooldown.text = ((int)dodge_cooldown_value).ToString();

                    if (!this.dodge_cooldown.gameObject.activeSelf)
                        this.dodge_cooldown.gameObject.SetActive(true);
                }
                else if (this.dodge_cooldown.gameObject.activeSelf)
                    this.dodge_cooldown.gameObject.SetActive(false);
            }
            else if (dodge_icon.gameObject.activeSelf)
                dodge_icon.gameObject.SetActive(false);
        }

        void Update()
        {
            // While the icon is hidden, the remaining value is held and not decremented.
            if (dodge_cooldown_value > 0 && dodge_icon.gameObject.activeSelf)
            {
                dodge_cooldown_value -= Time.deltaTime;

                // Example: from 1.2 with a deltaTime of 0.5, the value becomes 0.7 and the label
                // shows "0". After the next frame it is 0.2 and still shows "0". After that it is
                // -0.3, and the label is hidden.
                if (dodge_cooldown_value > 0)
                    dodge_cooldown.text = ((int)dodge_cooldown_value).ToString();
                else if (dodge_cooldown.gameObject.activeSelf)
                    dodge_cooldown.gameObject.SetActive(false);
            }
        }

        void Awake()
        {
            // Forces the closed layout at load, whatever active states the scene was saved with.
            OnLogClose();
        }

        /// <summary>
        /// Calls the parameterless Reset on both bars. Labels, the log and the dodge state are left
        /// unchanged.
        /// </summary>
        public void Reset()
        {
            enemy_healthbar.Reset();
            player_healthbar.Reset();
        }
        
        /// <summary>
        /// Closed layout: the frame moves to log_closed_pos, the open, main menu and profile
        /// buttons are shown, and the log and close button are hidden. OnLogOpen is the exact
        /// mirror. The activeSelf checks skip SetActive calls when an object is already in the
        /// wanted state.
        /// </summary>
        public void OnLogClose()
        {
            player_frame.transform.localPosition = log_closed_pos;

            if (!log_open_button.gameObject.activeSelf)
                log_open_button.gameObject.SetActive(true);

            if (log_close_button.gameObject.activeSelf)
                log_close_button.gameObject.SetActive(false);

            if (!button_mainmenu.gameObject.activeSelf)
                button_mainmenu.gameObject.SetActive(true);

            if (!button_profile.gameObject.activeSelf)
                button_profile.gameObject.SetActive(true);

            if (battle_log.gameObject.activeSelf)
                battle_log.gameObject.SetActive(false);

        }

        public void OnLogOpen()
        {
            player_frame.transform.localPosition = log_opened_pos;

            if (log_open_button.gameObject.activeSelf)
                log_open_button.gameObject.SetActive(false);

            if (!log_close_button.gameObject.activeSelf)
                log_close_button.gameObject.SetActive(true);

            if (button_mainmenu.gameObject.activeSelf)
                button_mainmenu.gameObject.SetActive(false);

            if (button_profile.gameObject.activeSelf)
                button_profile.gameObject.SetActive(false);

            if (!battle_log.gameObject.activeSelf)
                battle_log.gameObject.SetActive(true);
        }
    }
}
