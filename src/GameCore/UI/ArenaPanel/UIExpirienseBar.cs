/*
 * Shows a level and a percentage, and sizes a filler sprite to that percentage of the width it had
 * at Awake.
 */
namespace GameCore.UI.ArenaPanel {
    using UnityEngine;

    public class UIExpirienseBar : MonoBehaviour {
        public UILabel level;
        public UILabel progress;
        public UISprite background;
        public UISprite filler;

        int maxWidth;

        void Awake() {
            maxWidth = filler.width;
        }

        public void Set(int level, int progress) {
            this.level.text = level.ToString();
            this.progress.text = string.Format("{0}%", progress);
            // For example, maxWidth 200 and progress 45 give a width of 90.
            filler.width = (int)((float)progress / 100f * maxWidth);
        }
    }
}
