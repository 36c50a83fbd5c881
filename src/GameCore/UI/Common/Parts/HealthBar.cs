using UnityEngine;

namespace GameCore.UI.Common.Parts
{
    /// <summary>
    /// A fighter's health bar: the bar is filled by the health left out of maxHealth and the
    /// label reads "left/max". Reset() empties it, so that the next fighter's maximum rebuilds it.
    /// </summary>
    public class HealthBar : MonoBehaviour
    {
        public UIProgressBar bar;
        public UILabel label;

        public int maxHealth;

        public void Reset()
        {
            Reset(0, 0);
        }

        public void Reset(int max_health, int health_left)
        {
            maxHealth = max_health;
            Set(health_left);
        }

        public void Set(int health_left)
        {
            health_left = Mathf.Clamp(health_left, 0, maxHealth);
            bar.value = maxHealth > 0 ? (float)health_left / maxHealth : 0f;
            label.text = health_left + "/" + maxHealth;
        }
    }
}
