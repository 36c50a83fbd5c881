using UnityEngine;
using I2.Loc;
using GameCore.Data;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// One ability: description, chance, bonus, level and the price of the next level, with the
	/// upgrade button.
	/// </summary>
	public class UIProfileSkillInfo : MonoBehaviour, UIRootNode
	{
		public UILabel L_name;
		public UILabel L_description;
		public UILabel L_percent;
		public UILabel L_bonus;
		public UILabel L_level;
		public UILabel L_price;
		public GameObject Button_upgrade;

		string skill_type;

		public void Set(string type, string desc, int bonus, int percent, int gold, int silver, int level, int level_max)
		{
			skill_type = type;
			L_name.text = type;
			L_description.text = desc;
			L_percent.text = percent + "%";
			L_bonus.text = "+" + bonus;
			L_level.text = ScriptLocalization.skill_level + " " + level + "/" + level_max;
			bool can_upgrade = level < level_max;
			L_price.text = !can_upgrade ? ScriptLocalization.main_max
				: (gold > 0 ? gold + " " + ScriptLocalization.main_res_gold : silver + " " + ScriptLocalization.main_res_silver);
			GeneralPrefs.SetObjActive(Button_upgrade, can_upgrade);
		}

		/// <summary>
		/// Buys the next level; back=1 brings the reply back to this page.
		/// </summary>
		public void OnUpgrade()
		{
			string type = skill_type;
			UIProfile.Send(r => r.SendSkillUpgrade(type, 1));
		}

		public void OnClose()
		{
			UIProfile.Send(r => r.SendSkills());
		}
	}
}
