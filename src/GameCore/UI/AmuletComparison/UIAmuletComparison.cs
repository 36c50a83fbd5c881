using UnityEngine;
using I2.Loc;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.Common;

namespace GameCore.UI.AmuletComparison
{
	/// <summary>
	/// Another player's amulet beside the player's own: quality and the stat, silver and exp
	/// bonuses. A side with no data is hidden.
	/// </summary>
	public class UIAmuletComparison : MonoBehaviour, UIRootNode
	{
		public class AmuletComparisonStats
		{
			public int quality_current;
			public int stat_bonus;
			public int silver_bonus;
			public int exp_bonus;
			/// <summary>
			/// Only on the other player's amulet.
			/// </summary>
			public int best;
			/// <summary>
			/// Only on the player's own amulet.
			/// </summary>
			public int require_level;
		}

		public class PanelData
		{
			public int player_id;
			public int quality_max;
			public AmuletComparisonStats amulet_compare;
			public AmuletComparisonStats my_amulet;
		}

		public GameObject Obj_other;
		public UILabel L_other_quality;
		public UILabel L_other_stats;
		public GameObject Obj_other_best;
		public GameObject Obj_my;
		public UILabel L_my_quality;
		public UILabel L_my_stats;
		public UILabel L_my_require_level;

		PanelData panel_data;

		public void Set(PanelData data)
		{
			panel_data = data;

			GeneralPrefs.SetObjActive(Obj_other, data.amulet_compare != null);
			if (data.amulet_compare != null)
			{
				L_other_quality.text = data.amulet_compare.quality_current + "/" + data.quality_max;
				L_other_stats.text = StatsText(data.amulet_compare);
				GeneralPrefs.SetObjActive(Obj_other_best, data.amulet_compare.best > 0);
			}

			GeneralPrefs.SetObjActive(Obj_my, data.my_amulet != null);
			if (data.my_amulet != null)
			{
				L_my_quality.text = data.my_amulet.quality_current + "/" + data.quality_max;
				L_my_stats.text = StatsText(data.my_amulet);
				L_my_require_level.text = data.my_amulet.require_level > 0
					? string.Format(ScriptLocalization.shop_amulet_needLevel, data.my_amulet.require_level) : string.Empty;
			}
		}

		static string StatsText(AmuletComparisonStats stats)
		{
			return "+" + stats.stat_bonus + "\n"
				+ "+" + stats.silver_bonus + "% " + ScriptLocalization.main_res_silver + "\n"
				+ "+" + stats.exp_bonus + "% " + ScriptLocalization.main_res_exp;
		}

		/// <summary>
		/// Back to the profile of the player compared with.
		/// </summary>
		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			if (panel_data != null && panel_data.player_id > 0)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, panel_data.player_id);
			}
			else
			{
				ActionManager.Instance.State.OtheProfileGoBack();
			}
		}
	}
}
