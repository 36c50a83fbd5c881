/*
 * Drives one fighter's round health bar: Reset fills in name, rating, health and avatar, and
 * SetDamage lowers the stored health and passes the new fraction to SetHealth. SetHealth either
 * shows the death mark and hides the bar, or shows the bar and sets the green fill. A second red
 * fill trails behind the green one: SetRedBar(-1) snaps it to the green level, and Update drains
 * it toward the green level every frame.
 */
using System;
using UnityEngine;
using GameCore.Common;
using GameCore.Tests;

namespace GameCore.UI.FightMain_PVP
{
    public class UIFightMain_PVP_healthbar_round : MonoBehaviour
    {
        public UI2DSprite filler_left;
        public UI2DSprite filler_right;
        public UI2DSprite filler_left_red;
        public UI2DSprite filler_right_red;

        public UI2DSprite avatar;
        public UI2DSprite mark_death;
        public GameObject healthbar_root;

        public UILabel rating;
        public UILabel nameLabel;
        public TestAnimation bangAnimation;

        [System.NonSerialized]
        public UIFightMain_PVP.players player_data;

        int health_current;
        int health_max;
        /// <summary>
        /// Red fill drained per second while it is above green; the green fill spans 0.42 (from
        /// 0.08 to 0.5), so draining that whole span takes about 8.4 seconds.
        /// </summary>
        static float redSpeed = 0.05f;

        public Color colorNormal;
        public Color colorLose;

        public void Reset(int id, string nameText, string img, int rating_val, int cur_health, int max_health)
        {
            nameLabel.text = nameText;

            // The name colour is set from the raw health here, and SetHealth below sets it again
            // from the computed fraction.
            if (cur_health > 0)
            {
                nameLabel.color = colorNormal;
            }
            else
            {
                nameLabel.color = colorLose;
            }

            rating.text = rating_val.ToString();
            health_current = cur_health;
            health_max = max_health;

            SetHealth((float)(health_current) / (float)(health_max));
            // Snaps the red fill to the new green fill, so a reset never shows a draining red
            // trail.
            SetRedBar(-1);

            ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(avatar, img);
        }

        public void SetPlayerStars(bool isActive)
        {
            // Every direct child of the name label is toggled together.
            foreach (Transform child in nameLabel.transform)
            {
                child.gameObject.SetActive(isActive);
            }
        }

        public void SetDamage(int damage)
        {
            // Clamped at 0 so the fraction can reach exactly 0 and take the death branch in
            // SetHealth.
            health_current = Mathf.Max(0, health_current - damage);
            SetHealth((float)(health_current) / (float)(health_max), true);
        }

        public void SetHealth(float value)
        {
            SetHealth(value, false);
        }

        public void SetHealth(float value, bool withBangAnimation)
        {
            // Only an exact 0 counts as dead; with integer health this happens once health_current
            // is 0.
            if (value == 0)
            {
                // The bang animation and sound play only when the death mark first appears and the
                // caller asked for them, so later zero updates stay silent.
                if (mark_death.gameObject.activeSelf == false)
                {
                    if(withBangAnimation)
                    {
                        bangAnimation.Play = true;
                        AudioManager.PlaySound(AudioManager.SoundList.BattleWinSimple);
                    }
                        mark_death.gameObject.SetActive(true);
                        nameLabel.color = colorLose;
                    
                }

                healthbar_root.SetActive(false);
            }
            else
            {
                mark_death.gameObject.SetActive(false);
                nameLabel.color = colorNormal;
                healthbar_root.SetActive(true);

                SetGreenBar(value);
            }
        }

        void SetRedBar(float time)
        { 
            // Any negative time means snap; Update always passes a non-negative deltaTime.
            if (time < 0)
            {
                float value = filler_left.fillAmount;

                filler_left_red.fillAmount = value;
                filler_right_red.fillAmount = value;
            }
            else
            {
                float value = filler_left_red.fillAmount;

                // Drains by redSpeed times the elapsed time, e.g. red 0.29 and green 0.20 with
                // deltaTime 0.02 gives 0.289; once red is at or below green it is set equal to
                // green.
                if (filler_left_red.fillAmount > filler_left.fillAmount)
                {
                    value -= redSpeed * time;
                }

                if (filler_left_red.fillAmount <= filler_left.fillAmount)
                {
                    value = filler_left.fillAmount;
                }

                if (filler_left_red.fillAmount != redSpeed)
                {
                    filler_left_red.fillAmount = value;
                    filler_right_red.fillAmount = value;
                }
            }
        }

        void SetGreenBar(float value)
        {
            // Mathf.Lerp clamps value to 0..1, so full health fills 0.5, half health fills 0.29,
            // and any living fighter shows at least 0.08.
            filler_left.fillAmount = Mathf.Lerp(0.08f, 0.5f, value);
            filler_right.fillAmount = Mathf.Lerp(0.08f, 0.5f, value);
        }

        void Update()
        {
            SetRedBar(Time.deltaTime);
        }
    }
}
