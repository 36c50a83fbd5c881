/*
 * Runs the PvP arena lobby as a screen driven by five phases: Enter, Wait, Countdown, WaitResult
 * and Result. Set receives a PanelData snapshot and fills the league, rating and optional quest
 * scroll. It then dispatches on phase to a SetX method that toggles the building labels, the five
 * player slots, the reward frame and the bar's target position. Between snapshots, Update animates
 * using the stored panel_data and the shared update_time timer. In Countdown it runs a local
 * per-second countdown. In Result it plays a sequence that pops each slot's rating change one
 * second apart before showing the reward frame. In every phase it eases the bar toward its target.
 * GateClick, PvPQuestComplete and PvPGetReward queue requests through ActionManager.
 */
using GameCore.Common;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.Tools;
using GameCore.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.PvP
{
    public class UIPvPLobby : MonoBehaviour, UIRootNode
    {
        public UILabel league_label;
        public UILabel rating_label;

        public UILabel building_description;
        public UILabel building_value;
        public UI2DSprite bar;
        public UI2DSprite building;

        /// <summary>
        /// Indices 0 to 4 are used by every SetX that fills slots and by the Result sequence, so
        /// the array must hold at least five entries.
        /// </summary>
        public UIPvPLobbyPlayerSlot[] player_slots;
        public GameObject player_slots_root;

        public UI2DSprite quest_scroll;
        public UILabel quest_description;
        public UIProgress quest_progress;
        public UILabel quest_reward_gold;
        public UILabel quest_reward_exp;

        /// <summary>
        /// The bar has three stops. Each phase picks one through SetBarPosition, either snapping to
        /// it or easing toward it.
        /// </summary>
        public Vector3 bar_closed_position;
        public Vector3 bar_half_open_position;
        public Vector3 bar_opened_position;

        public enum PvPPhase
        {
            Enter,
            Wait,
            Countdown,
            WaitResult,
            Result
        }
        
        public class PanelData
        {
            public PvPPhase         phase;
            public int              league_id;
            public int              rating;
            public int              time_before_fight;
            public List<PlayerData> players;
            public RewardData           reward;
            public QuestData            quest;
            public string               victor_name;
            public bool  status;
        }

        public class PlayerData
        {
            public string       name;
            public WWWWrapped   avatar;
            public int          health;
            public int          health_max;
            public int          rating;
            public bool         is_leader;
            public bool         myself;
            public int          rating_diff;
        }

        public class RewardData
        {
            public int silver_all;
            public int silver_kill;
            public int silver_kill_best;
        }

        public class QuestData
        {
            public string   description;
            public int      progress;
            public int      progress_max;
            public int      reward_gold;
            public int      reward_diamond;
            public int      reward_exp;
        }

        /// <summary>
        /// The last snapshot. Update and GateClick change it locally (countdown seconds, phase)
        /// until the next Set replaces it. GateClick and PvPQuestComplete dereference it without a
        /// null check, so Set must run first.
        /// </summary>
        private UIPvPLobby.PanelData    panel_data;
        /// <summary>
        /// A single timer shared by all phases; each SetX that needs it reseeds it.
        /// </summary>
        private float update_time;
        /// <summary>
        /// The period in seconds used to reload the timer in the Wait and WaitResult phases.
        /// </summary>
        private float update_frequency  = 2;

        public GameObject flying_text_prefab;
        /// <summary>
        /// Index of the next slot in the Result sequence; SetResult resets it to 0.
        /// </summary>
        private int last_slot_id          = 0;

        public UIPvPReward  reward_frame;

        /// <summary>
        /// The position Update eases the bar toward; SetBarPosition writes it.
        /// </summary>
        Vector3 bar_target_pos;

        public void Set(UIPvPLobby.PanelData data)
        {
            league_label.text = StringTools.GetLeagueString(data.league_id);
            rating_label.text = string.Format("{0}: {1}", Localization.Get("Rating"), data.rating);

            if (data.quest != null)
            {
                quest_scroll.gameObject.SetActive(true);
                // Example: progress 3 of 10 renders as "description (3 in 10)", where "in" is
                // localized.
                quest_description.text = string.Format("{0} ({1} {2} {3})", data.quest.description, data.quest.progress, Localization.Get("in"), data.quest.progress_max);
                // Float division gives a 0 to 1 ratio, such as 0.3 for 3 of 10. With a
                // progress_max of 0 the ratio is NaN or infinity, and it is passed to Set as is.
                quest_progress.Set((float)data.quest.progress / data.quest.progress_max);
                quest_reward_gold.text = data.quest.reward_gold.ToString();
                quest_reward_exp.text = data.quest.reward_exp.ToString();
            }
            else
                quest_scroll.gameObject.SetActive(false);

            switch(data.phase)
            {
                case PvPPhase.Enter:
                    {
                        SetEnter(data);
                        break;
                    }

                case PvPPhase.Wait:
                    {
                        SetWait(data);
                        break;
                    }

                case PvPPhase.Countdown:
                    {
                        SetCountdown(data);
                        break;
                    }

                case PvPPhase.WaitResult:
                    {
                        SetWaitResult(data);
                        break;
                    }

                case PvPPhase.Result:
                    {
                        SetResult(data);
                        break;
                    }
            }

            // The snapshot is stored after dispatch, so the SetX methods read the new data from
            // their parameter, not from panel_data.
            panel_data = data;
        }

        public void GateClick()
        {
            // In Enter, a click queues an entry request, and the UI stays in Enter until a
            // snapshot with another phase arrives. In Wait, a click switches back to Enter locally
            // and shows a floating notice; no request is queued in that branch.
            if (panel_data.phase == PvPPhase.Enter)
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_Enter);
            }
            else if (panel_data.phase == PvPPhase.Wait)
            {
                panel_data.phase = PvPPhase.Enter;
                SetEnter(panel_data);

                UIFlyingTextAnimation.Create(building.gameObject, building.gameObject, flying_text_prefab, Localization.Get("You_leave_queue"),
                    new Color32(224, 222, 137, 255), Vector3.zero, new Vector3(0, 100, 0), 1);
            }
        }

        public void PvPQuestComplete()
        {
            // The quest completes only when progress equals progress_max exactly. The scroll is
            // hidden at once instead of waiting for the next Set.
            if (panel_data.quest != null && panel_data.quest.progress == panel_data.quest.progress_max)
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum_CompleteTask);
                quest_scroll.gameObject.SetActive(false);
            }
        }

		public void PvPGetReward()
		{
            // Plays the reward sound, then queues a Coliseum request.
            AudioManager.PlaySound(AudioManager.SoundList.Reward);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum);
		}

        void Update()
        {
            if (this.panel_data != null && this.panel_data.phase == PvPPhase.Wait)
            {
                this.update_time -= Time.deltaTime;

                if (update_time <= 0)
                {
                    this.update_time += update_frequency;
                }
            }
            else if (this.panel_data != null && this.panel_data.phase == PvPPhase.Countdown)
            {
                this.update_time -= Time.deltaTime;

                // SetCountdown seeds the timer to 1, so the count drops once a second. Example: a
                // value of 5 shows "4 sec" after one second, reaches "0 sec" and then stays there,
                // because it is clamped at 0.
                if (update_time <= 0)
                {
                    this.update_time += 1;
                    this.panel_data.time_before_fight -= 1;

                    if (this.panel_data.time_before_fight <= 0)
                        this.panel_data.time_before_fight = 0;

                    this.building_value.text = string.Format("{0} {1}", this.panel_data.time_before_fight, Localization.Get("sec"));
                }
            }
            else if (this.panel_data != null && this.panel_data.phase == PvPPhase.WaitResult)
            {
                this.update_time -= Time.deltaTime;

                if (update_time <= 0)
                {
                    this.update_time += update_frequency;
                }
            }
            else if (this.panel_data != null && this.panel_data.phase == PvPPhase.Result)
            {
                this.update_time -= Time.deltaTime;

                if (update_time <= 0)
                {
                    // SetResult sets the timer and slot index to 0, so slot 0 fires on the first
                    // frame and each later slot one second after the previous one. A slot with a
                    // diff of 12 shows a green "+12", and a diff of -8 shows a red "-8"; a diff of
                    // 0 shows "0" in red. The players list must have at least five entries here.
                    this.update_time += 1;

                    if (this.last_slot_id < 5)
                    {
                        UIFlyingTextAnimation.Create(
                            player_slots[last_slot_id].gameObject,
                            player_slots[last_slot_id].gameObject,
                            flying_text_prefab,
                            string.Format("{0}{1}", panel_data.players[last_slot_id].rating_diff > 0 ? "+" : string.Empty, panel_data.players[last_slot_id].rating_diff),
                            panel_data.players[last_slot_id].rating_diff > 0 ? Color.green : Color.red,
                            Vector3.zero,
                            Vector3.up * 100,
                            1);

                        // Counts the slot's label from rating minus rating_diff up or down to the
                        // new rating over one second.
                        player_slots[last_slot_id].AnimateRatingCounter(panel_data.players[last_slot_id].rating, 1);
                       
                    }
                    else
                    {
                        // On the sixth tick, the reward frame is shown and the timer is pushed far
                        // out, so this branch stops firing.
                        this.update_time = 999999;
                        this.reward_frame.gameObject.SetActive(true);
                    }

                    ++last_slot_id;
                }
            }

            // The bar moves in a straight line at 10 local units per second. It snaps to the
            // target when the remaining distance is shorter than one frame's step, so it never
            // overshoots. Example: a 25-unit gap takes about 2.5 seconds.
            if(bar.transform.localPosition != bar_target_pos)
            {
                float speed = 10.0f;
                
                var target = (bar_target_pos - bar.transform.localPosition);
                var move = speed * Time.deltaTime;

                if(target.magnitude < move)
                {
                    bar.transform.localPosition = bar_target_pos;
                }
                else
                {
                    bar.transform.localPosition = bar.transform.localPosition + target.normalized * move;
                }
            }
        }

        /// <summary>
        /// Enter: the building labels are hidden, the bar snaps closed, and the slots and reward
        /// frame are hidden.
        /// </summary>
        void SetEnter(PanelData data)
        {
            building_description.gameObject.SetActive(false);
            building_value.gameObject.SetActive(false);

            SetBarPosition(bar_closed_position, false);


            player_slots_root.gameObject.SetActive(false);

            reward_frame.gameObject.SetActive(false);
        }

        void SetWait(PanelData data)
        {
            // Wait: the timer is reseeded. The label reads "N in 5", so three queued players show
            // "3 in 5". The bar eases to half open.
            this.update_time = this.update_frequency;

            building_description.gameObject.SetActive(true);
            building_value.gameObject.SetActive(true);

            building_description.text = string.Format("{0}:", Localization.Get("In_queue"));
            building_value.text = string.Format("{0} {1} 5", data.players.Count, Localization.Get("in"));

            SetBarPosition(bar_half_open_position, true);

            player_slots_root.gameObject.SetActive(true);

            // Indices without a player call Set(null), which shows the empty mark. Players beyond
            // the fifth are not shown.
            for (int i = 0; i < 5; ++i)
            {
                if (i < data.players.Count)
                {
                    player_slots[i].Set(data.players[i]);
                }
                else
                {
                    player_slots[i].Set(null);
                }
            }

            reward_frame.gameObject.SetActive(false);
        }

        void SetCountdown(PanelData data)
        {
            // The timer is seeded to 1 so the first decrement happens one second after the
            // snapshot arrives.
            this.update_time = 1f;

            building_description.gameObject.SetActive(true);
            building_value.gameObject.SetActive(true);

            building_description.text       = string.Format("{0}", Localization.Get("To_fight_start"));
            building_value.text             = string.Format("{0} {1}", data.time_before_fight, Localization.Get("sec"));
            
            SetBarPosition(bar_opened_position, true);

            player_slots_root.gameObject.SetActive(true);

            for (int i = 0; i < 5; ++i)
            {
                if (i < data.players.Count)
                {
                    player_slots[i].Set(data.players[i]);
                }
                else
                {
                    player_slots[i].Set(null);
                }
            }

            reward_frame.gameObject.SetActive(false);
        }

        void SetWaitResult(PanelData data)
        {
            building_description.gameObject.SetActive(false);
            building_value.gameObject.SetActive(false);

            // WaitResult snaps the bar open without animating.
            SetBarPosition(bar_opened_position, false);

            player_slots_root.gameObject.SetActive(true);

            for (int i = 0; i < 5; ++i)
            {
                if (i < data.players.Count)
                {
                    player_slots[i].Set(data.players[i]);
                }
                else
                {
                    player_slots[i].Set(null);
                }
            }

            reward_frame.gameObject.SetActive(false);
        }

        void SetResult(PanelData data)
        {
            building_description.gameObject.SetActive(false);
            building_value.gameObject.SetActive(false);

            // Result eases the bar back to the closed position.
            SetBarPosition(bar_closed_position, true);

            player_slots_root.gameObject.SetActive(true);

            for (int i = 0; i < 5; ++i)
            {
                if (i < data.players.Count)
                {
                    player_slots[i].Set(data.players[i]);
                }
                else
                {
                    player_slots[i].Set(null);
                }
            }

            // The reward frame is filled while still hidden; Update shows it after the five slot
            // ticks.
            reward_frame.gameObject.SetActive(false);

            reward_frame.Set(data);

            // Restarts the Result sequence from slot 0 on the next frame.
            this.last_slot_id = 0;
            this.update_time = 0;
        }

        /// <summary>
        /// With animate true, only the target changes and Update eases the bar toward it. With
        /// animate false, the bar snaps and the target is set to the same value, so Update's
        /// inequality check leaves the bar still.
        /// </summary>
        void SetBarPosition(Vector3 new_pos, bool animate)
        {
            if (animate)
            {
                bar_target_pos = new_pos;
            }
            else
            {
                bar.transform.localPosition = new_pos;
                bar_target_pos = new_pos;
            }
        }
    }
}
