/*
 * Draws a two-layer health bar from NGUI sprites: filler_outer jumps straight to the width for the
 * current health, while filler_inner trails behind and is shrunk a little each frame in Update
 * until it is no wider than filler_outer, so damage shows as a fading strip. Every public method
 * first runs Awake if it has not run yet, because maxWidth, the full-bar width read from
 * filler_inner, is the base of every width calculation.
 */
using UnityEngine;
namespace GameCore.UI
{
    public class HitPointIndicator : MonoBehaviour
    {
        public UISprite background;
        public UISprite filler_inner;
        public UISprite filler_outer;
        /// <summary>
        /// Full-bar pixel width, read once from filler_inner on first init and used as the 100%
        /// width afterwards.
        /// </summary>
        int maxWidth;
        int MaxHealth;
        int CurrentHealth;
        private bool isInit;
        private float speed = 1f;
        private float reduction_parts;

        void Awake()
        {
            if (!isInit)
            {
                maxWidth = this.filler_inner.width;
                isInit = true;
            }
        }
        void Update()
        {

            if (filler_outer.width < filler_inner.width)
            {
                // The step is proportional to the inner width, so the strip shrinks faster while
                // it is wide, and fractions carry over between frames: at width 200 and a 0.016 s
                // frame, 3.2 accumulates, 3 pixels are removed and 0.2 is kept for the next frame.
                reduction_parts += Time.deltaTime * speed * filler_inner.width;
                if (reduction_parts >= 1f)
                {
                    filler_inner.width -= (int)reduction_parts;
                    reduction_parts = reduction_parts % 1f;
                }
                if (filler_inner.width <= filler_inner.minWidth)
                {
                    filler_inner.enabled = false;
                }
            }
        }
        public void Reset(int maxHealth)
        {
            if (!isInit)
                Awake();
            filler_inner.width = maxWidth;
            filler_outer.width = maxWidth;
            filler_inner.enabled = true;
            filler_outer.enabled = true;
            this.CurrentHealth = MaxHealth = maxHealth;
        }
        public void Reset()
        {
            // Reuses the stored maximum as both the maximum and the current health, which refills
            // the bar.
            this.Reset(MaxHealth, MaxHealth);
        }
        public void Reset(int maxHealth, int currentHealth)
        {
            if (!isInit)
                Awake();
            MaxHealth = maxHealth;
            if (currentHealth > 0)
            {
                this.CurrentHealth = currentHealth;
                // Width scales linearly with health and is truncated: 37 of 100 health on a
                // 200-pixel bar gives 74.
                filler_outer.width = (int)((double)this.CurrentHealth / this.MaxHealth * maxWidth);
                filler_inner.width = (int)((double)this.CurrentHealth / this.MaxHealth * maxWidth);
                filler_outer.enabled = true;
                filler_inner.enabled = true;
                if (CurrentHealth == 0)
                    filler_outer.enabled = false;
                if (CurrentHealth == 0)
                    filler_inner.enabled = false;
            }
        }
        public void Hit(int damage)
        {
            if (!isInit)
                Awake();
            if (damage > 0)
                if (CurrentHealth > 0)
                {
                    // Health is clamped at 0, and only the outer bar shrinks here; the inner bar
                    // catches up over later frames in Update.
                    this.CurrentHealth = Mathf.Max(0, this.CurrentHealth - damage);
                    filler_outer.width = (int)((double)this.CurrentHealth / this.MaxHealth * maxWidth);
                    if (CurrentHealth == 0)
                        filler_outer.enabled = false;
                }
        }
        public void Heal(int heal)
        {
            if (!isInit)
                Awake();
            if (heal > 0)
                if (CurrentHealth < MaxHealth)
                {
                    this.CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth + heal);
                    filler_outer.width = (int)((double)this.CurrentHealth / this.MaxHealth * maxWidth);
                    // On healing the inner bar is snapped to the outer one, so no trailing strip
                    // is drawn.
                    filler_inner.width = filler_outer.width;
                    filler_outer.enabled = true;
                }
        }
        public void Set(int current)
        {
            if (!isInit)
                Awake();
            if (current > 0)
            {
                CurrentHealth = current;
                filler_outer.width = (int)((double)this.CurrentHealth / this.MaxHealth * maxWidth);
                if (CurrentHealth == 0)
                    filler_outer.enabled = false;
            }
        }

        public int currentHealth { get { return CurrentHealth; } }
        public int maxHealth { get { return MaxHealth; } }
    }
}
