/*
 * Draws one clan level-bonus row. Set shows the lock or unlock panel according to info.active,
 * writes the level into both captions, and builds a colour-tagged name with a description. It then
 * fetches the icon from UIClanBonusPanel and keeps info for the lock tooltip. expValue and
 * silValue are static and shared by every row. A cb_exp or cb_silver row therefore shows both
 * descriptions, using whatever value the most recent Set of the other type stored.
 */
using UnityEngine;
using GameCore.Common;
using I2.Loc;
using GameCore.UI.Tooltip;

namespace GameCore.UI.Clan
{
	public class UILevelBonusPanel : MonoBehaviour
	{
        /// <summary>
        /// Both values start at 0. Whichever of cb_exp and cb_silver is set first shows 0 for the
        /// other description until that bonus is set.
        /// </summary>
        public static int expValue = 0;
        public static int silValue = 0;
        public LevelBonusType type;

        [SerializeField]
        private GameObject background;

        [SerializeField]
		protected GameObject lockPanel;

        [SerializeField]
		private UILabel lockText;

        [SerializeField]
		protected GameObject unlockPanel;

        [SerializeField]
		private UILabel unlockText;

		public UI2DSprite bonusIcon;
		public UILabel allText;

        /// <summary>
        /// NGUI colour tags that are put in front of the label text.
        /// </summary>
        public string activeColor = "[C6C6C6]";
        public string inactiveColor = "[575757]";
        public string descriptionColor = "[969696]";

		private BonusInfo bonus_info;

		public void Set(BonusInfo info)
		{
			background.SetActive(info.active);
			if(!info.active)
			{
				// This overwrites the colour fields themselves. After an inactive Set, later Set
				// calls on this instance keep the inactive colour even if the bonus is active.
				activeColor = inactiveColor;
				descriptionColor = inactiveColor;
				bonusIcon.color = new Color32(255,255,255,100);
			}

			unlockPanel.SetActive(info.active);
			lockPanel.SetActive(!info.active);
		
			// The level is written to both captions because only one of the two panels is visible
			// at a time.
			lockText.text = string.Format(ScriptLocalization.Get("clan.bonuses.lvl"),info.level.ToString());
			unlockText.text = string.Format(ScriptLocalization.Get("clan.bonuses.lvl"),info.level.ToString());
            
			allText.text = activeColor + info.name;
            // An active cb_exp row adds its own description and then the silver description.
            // Example: with silValue at 0 so far, the silver line shows 0.
            if (info.type == "cb_exp")
            {
                expValue = info.value;
                allText.text = activeColor + info.name;
                if (info.active)
                    //добавил  descriptionColor потому что нижние строчки были серыми
                    allText.text = allText.text + "\n" + descriptionColor +
                                   string.Format(ScriptLocalization.Get("clan.bonus." + info.type), expValue) +
                                   "\n" + descriptionColor + string.Format(ScriptLocalization.Get("clan.bonus.cb_silver"), silValue);
            }

            else if (info.type == "cb_silver")
            {
                silValue = info.value;
                allText.text = activeColor + info.name;
                // An active cb_silver row keeps the same line order as cb_exp: experience first,
                // then silver.
                if (info.active)
                    allText.text = allText.text + "\n" + descriptionColor +
                                   string.Format(ScriptLocalization.Get("clan.bonus.cb_exp"), expValue) +
                                   "\n" + descriptionColor + string.Format(ScriptLocalization.Get("clan.bonus." + info.type), silValue);
            }

            else
            {
                // Any other type gets a single description keyed by "clan.bonus." plus its type
                // and filled with its own value.
                allText.text = activeColor + info.name;
                if (info.active)
                    allText.text = allText.text + "\n" + descriptionColor + string.Format(ScriptLocalization.Get("clan.bonus." + info.type), info.value);
            }

            bonusIcon.sprite2D = ActionManager.Instance.State.GetSceneComponent<UIClanBonusPanel>().getBonusLevelIcon(info.type);
			bonus_info = info;
		}

		/// <summary>
		/// Reads bonus_info, which is assigned only at the end of Set, so Set must have run before
		/// the lock can be clicked.
		/// </summary>
		public void OnLockClick()
		{
			UITooltip.Show(string.Format(ScriptLocalization.tooltip_clan_level_bonus,bonus_info.level.ToString()));
		}

        /// <summary>
        /// An empty virtual hook; UILevelBonusExtPanel overrides it.
        /// </summary>
        public virtual void Init(BonusInfo info)
        {
        }
    }
}
