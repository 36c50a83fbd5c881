/*
 * Fills the chapter-complete trophy panel with the chapter name, trophy name and bonus texts built
 * from localized pieces.
 */
using UnityEngine;

namespace GameCore.UI.QuestLog
{
	public class UIQuestReward : MonoBehaviour
	{
		public UILabel chapter_name;
		public UI2DSprite icon;
		public UILabel name_label;
		public UILabel bonus_param;
		public UILabel bonus_exp;
		public UILabel bonus_silver;
		

		public void Set(UIQuestLog.PanelData data)
		{
			// Without trophy info the labels keep their previous text; the icon is always cleared
			// when they are set.
			if (data.trophy_info != null)
			{
				chapter_name.text = data.name + " " + Localization.Get("complete") + "!";
				name_label.text = data.trophy_info.name;
				bonus_param.text = "+" + data.trophy_info.bonus_param + " " + Localization.Get("to_stats");
				bonus_exp.text = "+" + data.trophy_info.bonus_exp + I2.Loc.ScriptLocalization.Get("%") + " "+ Localization.Get("to")+ " ";
				bonus_silver.text = "+" + data.trophy_info.bonus_silver + I2.Loc.ScriptLocalization.Get("%") + " "+ Localization.Get("to") + " ";
				icon.sprite2D = null;
			}
		}

        public void Update()
        {

        }

	}
}
