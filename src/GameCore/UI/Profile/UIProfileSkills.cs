using UnityEngine;
using I2.Loc;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The abilities page of the profile: five abilities in the order rage, punch, block, protect,
	/// dodge, each with its chance, bonus, level and upgrade price. The label arrays follow the same
	/// order.
	/// </summary>
	public class UIProfileSkills : MonoBehaviour, UIRootNode
	{
		public static readonly string[] skill_names = { "rage", "punch", "block", "protect", "dodge" };

		public UILabel[] L_percent = new UILabel[5];
		public UILabel[] L_bonus = new UILabel[5];
		public UILabel[] L_level = new UILabel[5];
		public UILabel[] L_price = new UILabel[5];

		public void Set(int rage_percent, int rage_bonus, int rage_level, int rage_level_max, int rage_gold, int rage_silver,
		                int punch_percent, int punch_bonus, int punch_level, int punch_level_max, int punch_gold, int punch_silver,
		                int block_percent, int block_bonus, int block_level, int block_level_max, int block_gold, int block_silver,
		                int protect_percent, int protect_bonus, int protect_level, int protect_level_max, int protect_gold, int protect_silver,
		                int dodge_percent, int dodge_bonus, int dodge_level, int dodge_level_max, int dodge_gold, int dodge_silver)
		{
			SetSkill(0, rage_percent, rage_bonus, rage_level, rage_level_max, rage_gold, rage_silver);
			SetSkill(1, punch_percent, punch_bonus, punch_level, punch_level_max, punch_gold, punch_silver);
			SetSkill(2, block_percent, block_bonus, block_level, block_level_max, block_gold, block_silver);
			SetSkill(3, protect_percent, protect_bonus, protect_level, protect_level_max, protect_gold, protect_silver);
			SetSkill(4, dodge_percent, dodge_bonus, dodge_level, dodge_level_max, dodge_gold, dodge_silver);
		}

		void SetSkill(int i, int percent, int bonus, int level, int level_max, int gold, int silver)
		{
			L_percent[i].text = percent + "%";
			L_bonus[i].text = "+" + bonus;
			L_level[i].text = ScriptLocalization.skill_level + " " + level + "/" + level_max;
			// At the top level there is nothing left to buy.
			if (level >= level_max)
			{
				L_price[i].text = ScriptLocalization.main_max;
			}
			else
			{
				L_price[i].text = gold > 0 ? gold + " " + ScriptLocalization.main_res_gold : silver + " " + ScriptLocalization.main_res_silver;
			}
		}

		/// <summary>
		/// Opens the page of one ability, by its name as in skill_names.
		/// </summary>
		public void OnSkillInfo(string skill_name)
		{
			UIProfile.Send(r => r.SendSkillInfo(skill_name));
		}

		public void OnClose()
		{
			UIProfile.Send(r => r.SendView());
		}
	}
}
