using UnityEngine;

namespace GameCore.UI.Common.Parts
{
    /// <summary>
    /// A fighter's frame: name, strength, defence, health and two health bars. health_bar shows
    /// the health now; health_bar_anim trails behind it and is moved by the fight screens.
    /// </summary>
    public class UIStatFrame : MonoBehaviour
    {
        public UILabel name_label;
        public UILabel strength_label;
        public UILabel defense_label;
        public UILabel health_label;
        public UIProgressBar health_bar;
        public UIProgressBar health_bar_anim;
        public UI2DSprite healthbar_heart;

        /// <summary>
        /// The health that a full bar stands for in SetHealthbar_adv. It stays 1 until a call
        /// gives a maximum, so values are then read as fractions.
        /// </summary>
        float health_max = 1f;

        public void Set(string name, int strength, int defense, int health)
        {
            name_label.text = name;
            strength_label.text = strength.ToString();
            defense_label.text = defense.ToString();
            Set(health);
        }

        public void Set(string name, Color name_color, int strength, int defense, int health)
        {
            Set(name, strength, defense, health);
            name_label.color = name_color;
        }

        public void Set(int health)
        {
            health_label.text = health.ToString();
        }

        /// <summary>
        /// Shows the health left; at zero both bars are emptied.
        /// </summary>
        public void SetHealthbar(int health)
        {
            Set(health);
            if (health <= 0)
            {
                health_bar.value = 0f;
                health_bar_anim.value = 0f;
            }
        }

        public void SetAllMax()
        {
            health_bar.value = 1f;
            health_bar_anim.value = 1f;
        }

        public void SetHealthbar_adv(float value, float anim_value)
        {
            SetHealthbar_adv(value, anim_value, health_max);
        }

        /// <summary>
        /// Both values are read against max, which is kept for later two-argument calls. A
        /// negative anim_value leaves the trailing bar where it is. Example: (300, -1, 1200) sets
        /// the bar to 0.25.
        /// </summary>
        public void SetHealthbar_adv(float value, float anim_value, float max)
        {
            health_max = max > 0f ? max : 1f;
            health_bar.value = Mathf.Clamp01(value / health_max);
            if (anim_value >= 0f)
            {
                health_bar_anim.value = Mathf.Clamp01(anim_value / health_max);
            }
        }
    }
}
