/*
 * Draws a level-bonus row as a pair of values, "+x" and "и +y", and hides both the lock and unlock
 * panels so that only the values show.
 */
using UnityEngine;
using GameCore.Common;
using I2.Loc;
using GameCore.UI.Tooltip;

namespace GameCore.UI.Clan
{
    public class UILevelBonusExtPanel : UILevelBonusPanel
    {
        [SerializeField]
        private UILabel value0;

        [SerializeField]
        private UILabel value1;

        /// <summary>
        /// base.Init does nothing in UILevelBonusPanel, so only the two value labels and the panel
        /// hiding take effect.
        /// </summary>
        public void Init(BonusInfo info, BonusInfo infoAdditional)
        {
            base.Init(info);
            value0.text = "+" + info.value.ToString();
            value1.text = "и +" + infoAdditional.value.ToString();

            this.lockPanel.SetActive(false);
            this.unlockPanel.SetActive(false);
        }
    }
}
