namespace GameCore.Tools
{
    using UnityEngine;

    /// <summary>
    /// Counts the number on the UILabel of its object up or down to a new value over duration
    /// seconds, e.g. the player's gold after a purchase. When it ends the label reads the value
    /// exactly.
    /// </summary>
    public class TweenValue : MonoBehaviour
    {
        public float duration = 0.5f;

        UILabel label;
        double from;
        long to;
        long shown;
        bool hasValue = false;
        bool playing = false;
        float time;

        UILabel Label
        {
            get
            {
                if (label == null)
                {
                    label = GetComponent<UILabel>();
                }
                return label;
            }
        }

        /// <summary>
        /// Counts from the value shown now (the label's number the first time) to value.
        /// </summary>
        public void Play(long value)
        {
            if (!hasValue)
            {
                long parsed;
                shown = Label != null && long.TryParse(Label.text, out parsed) ? parsed : 0;
                hasValue = true;
            }
            from = shown;
            to = value;
            time = 0f;
            playing = true;
            enabled = true;
            if (duration <= 0f)
            {
                Finish();
            }
        }

        /// <summary>
        /// Shows the value at once, stopping a count under way.
        /// </summary>
        public void SetValue(long value)
        {
            to = value;
            hasValue = true;
            Finish();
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
                Finish();
                return;
            }
            double t = time / duration;
            Show((long)System.Math.Round(from + (to - from) * t));
        }

        void Finish()
        {
            playing = false;
            Show(to);
        }

        void Show(long value)
        {
            shown = value;
            if (Label != null)
            {
                Label.text = value.ToString();
            }
        }
    }
}
