/*
 * Fills the PvP reward frame with the winner's name, the player's rating and its change, and the
 * total silver. Set records a rating start and target taken from players[0], and Update counts the
 * rating label from start to target over one second. Set also chooses a sound name from the win
 * status.
 */
using GameCore.Common;
using UnityEngine;

namespace GameCore.UI.PvP
{
    public class UIPvPReward : MonoBehaviour
    {
        public UILabel  victor_name;
        public UILabel  rating;
        public UILabel  silver;

        int     rating_current;
        int     rating_target;
        int     rating_diff;
        float   timer = 0;
        float   timer_total = 0;
        bool    animate;
        string  sound;

        public void Set(UIPvPLobby.PanelData data)
        {
            timer = 0;
            timer_total = 1;
            animate = true;

            // players[0]'s rating_diff is treated as this player's change. Example: a rating of
            // 1012 with a diff of +12 counts from 1000 to 1012 and shows "(+12)".
            rating_current = data.rating - data.players[0].rating_diff;
            rating_target = data.rating;
            rating_diff = data.players[0].rating_diff;

            victor_name.text    = string.Format("{0} {1}!", Localization.Get("Winner"), data.victor_name);
            rating.text         = string.Format("{0}: {1} ({2}{3})", Localization.Get("You_rating"), rating_current, (data.players[0].rating_diff > 0 ? "+" : string.Empty), data.players[0].rating_diff);
            // Shows the sum of all three silver rewards.
            silver.text         = string.Format("{0}: {1}", Localization.Get("Silver"), (data.reward.silver_all + data.reward.silver_kill + data.reward.silver_kill_best));

            // A status of true selects "reward_win"; false selects "reward_lose2".
            sound = data.status ? "reward_win" : "reward_lose2";
        }

        void OnEnable()
        {
            Debug.LogError("НЕИСПОЛЬЗУЕМЫЙ МЕТОД?");
        }

        void Update()
        {
            if (animate)
            {
                // The timer advances before the lerp, so the first frame already shows a value
                // past the start. The else branch writes the exact target once and then stops
                // animating.
                if (timer < timer_total)
                {
                    timer += Time.deltaTime;
                    int result = (int)Mathf.Lerp(rating_current, rating_target, timer / timer_total);

                    rating.text = string.Format("{0}: {1} ({2}{3})", Localization.Get("You_rating"), result, (rating_diff > 0 ? "+" : string.Empty), rating_diff);
                }
                else
                {
                    rating.text = string.Format("{0}: {1} ({2}{3})", Localization.Get("You_rating"), rating_target, (rating_diff > 0 ? "+" : string.Empty), rating_diff);
                    animate = false;
                }
            }
        }
    }
}
