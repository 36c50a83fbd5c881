/*
 * Shows one lobby slot. The slot either shows an empty marker or a player with a leader mark,
 * avatar, rating, and either a health bar or a defeated mark. Set repaints the slot from
 * PlayerData. If the avatar download has not finished, the slot keeps the WWWWrapped, and Update
 * applies the texture once isDone. AnimateRatingCounter starts a timed count from the pre-change
 * rating stored by Set to a target value, and Update advances it every frame.
 */
using GameCore.Data;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.PvP
{
    public class UIPvPLobbyPlayerSlot : MonoBehaviour
    {
        public UI2DSprite leader_mark;
        public UI2DSprite no_player_mark;
        public UI2DSprite defeated_mark;

        public UI2DSprite rating_background;
        public UILabel rating_label;

        public UI2DSprite avatar;

        public UIProgress progress;

        /// <summary>
        /// The pending avatar download. It is cleared at the start of each Set, so a download
        /// started for a previous player is never applied.
        /// </summary>
        WWWWrapped avatar_downloader = null;

        bool rating_animation = false;
        float timer = 0;
        float timer_total = 0;
        int rating_current;
        int rating_target;

        public void Set(UIPvPLobby.PlayerData data)
        {
            avatar_downloader = null;

            if (data == null)
            {
                leader_mark.gameObject.SetActive(false);
                defeated_mark.gameObject.SetActive(false);
                rating_background.gameObject.SetActive(false);
                rating_label.gameObject.SetActive(false);
                avatar.gameObject.SetActive(false);
                progress.gameObject.SetActive(false);

                no_player_mark.gameObject.SetActive(true);
            }
            else
            {
                // The counter starts from the rating before the change. Example: a rating of 1012
                // with a diff of 12 starts at 1000, the same value the label shows below.
                rating_current = data.rating - data.rating_diff;

                no_player_mark.gameObject.SetActive(false);

                leader_mark.gameObject.SetActive(data.is_leader);

                if (data.avatar != null)
                {
                    if (data.avatar.isDone)
                    {
                        avatar.gameObject.SetActive(true);

                        var texture = data.avatar.texture;

                        // The texture is read before Dispose. The sprite covers the whole texture
                        // and uses a bottom-left pivot (Vector2.zero).
                        data.avatar.Dispose();

                        avatar.sprite2D = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    }
                    else
                    {
                        // While the download is pending, the sprite is cleared and the avatar's
                        // active state is not touched here; Update activates it when the download
                        // is done.
                        avatar_downloader = data.avatar;
                        avatar.sprite2D = null;
                    }
                }
                else
                {
                    avatar.gameObject.SetActive(false);
                }

                // A rating of 0 or less hides the rating background and label.
                if (data.rating > 0)
                {
                    rating_background.gameObject.SetActive(true);
                    rating_label.gameObject.SetActive(true);
                    rating_label.text = (data.rating - data.rating_diff).ToString();
                }
                else
                {
                    rating_background.gameObject.SetActive(false);
                    rating_label.gameObject.SetActive(false);
                }

                // A health_max of 0 hides both the bar and the defeated mark. With a positive max,
                // health of 0 or less shows the defeated mark instead of the bar.
                if (data.health_max > 0)
                {
                    if (data.health > 0)
                    {
                        progress.gameObject.SetActive(true);
                        progress.Set((float)data.health / (float)data.health_max);

                        defeated_mark.gameObject.SetActive(false);
                    }
                    else
                    {
                        progress.gameObject.SetActive(false);

                        defeated_mark.gameObject.SetActive(true);
                    }
                }
                else
                {
                    progress.gameObject.SetActive(false);
                    defeated_mark.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// time is in seconds. Update interpolates from rating_current, which is set by the last
        /// non-null Set, to to_value.
        /// </summary>
        public void AnimateRatingCounter(int to_value, float time)
        {
            rating_animation = true;
            rating_target = to_value;
            timer = 0;
            timer_total = time;
        }

        void Update()
        {
            if(avatar_downloader != null && avatar_downloader.isDone)
            {
                Debug.Log(string.Format("{0} : avatar downloaded", this.gameObject.name));

                avatar.gameObject.SetActive(true);

                var texture = avatar_downloader.texture;

                avatar_downloader.Dispose();
                avatar_downloader = null;

                avatar.sprite2D = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            }

            if (rating_animation)
            {
                timer += Time.deltaTime;

                if (timer < timer_total)
                {
                    // The cast truncates toward zero. From 1000 to 1012 at the halfway point this
                    // shows 1006, and from 1000 to 988 it shows 994.
                    int result = (int)Mathf.Lerp(rating_current, rating_target, timer / timer_total);
                    rating_label.text = result.ToString();
                }
                else
                {
                    // Once the timer reaches the total, the exact target is written and the
                    // animation stops.
                    rating_label.text = rating_target.ToString();
                    rating_animation = false;
                }
            }
        }

        /// <summary>
        /// Hides the marks, rating, avatar and progress bar. The defeated mark is left unchanged.
        /// </summary>
        void HideAll()
        {
            leader_mark.gameObject.SetActive(false);
            no_player_mark.gameObject.SetActive(false);
            rating_background.gameObject.SetActive(false);
            rating_label.gameObject.SetActive(false);
            avatar.gameObject.SetActive(false);
            progress.gameObject.SetActive(false);
        }
    }
}
