/*
 * Holds references to two sprites, three labels and background/foreground objects for one reward
 * entry, and has no methods of its own.
 */
namespace GameCore.UI.Fight {
    using Common;
    using Data;
    using Tools;
    using Tools.Memory;
    using UnityEngine;

    public class UIRewardItem : MonoBehaviour
    {
        public UI2DSprite icon;
        public UI2DSprite quality;
        public UILabel quality_name;
        public UILabel quality_level;
        public UILabel name;
        public UnityEngine.GameObject BG;
        public UnityEngine.GameObject FG;
    }
}
