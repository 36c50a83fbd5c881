namespace GameCore.Tools
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Moves a number from one value to another over duration seconds, reporting each step
    /// through OnChange and, when set, showing it on a progress bar (e.g. the trailing health
    /// bar of a fight).
    /// </summary>
    public class TweenValueCommon : MonoBehaviour
    {
        public float duration = 0.5f;
        public UIProgressBar target;

        public event Action<float> OnChange;

        float from;
        float to;
        float time;
        bool playing = false;

        public void Play(float from, float to)
        {
            this.from = from;
            this.to = to;
            time = 0f;
            playing = true;
            enabled = true;
            if (duration <= 0f)
            {
                playing = false;
                Apply(to);
            }
        }

        void Update()
        {
            if (!playing)
            {
                return;
            }
            time += Time.deltaTime;
            if (time >= duration)
            {
                playing = false;
                Apply(to);
                return;
            }
            Apply(Mathf.Lerp(from, to, time / duration));
        }

        void Apply(float value)
        {
            if (target != null)
            {
                target.value = value;
            }
            if (OnChange != null)
            {
                OnChange(value);
            }
        }
    }
}
