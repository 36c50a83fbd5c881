using System.Collections.Generic;
using UnityEngine;
using GameCore.Data;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The player's trophies, each with its icon, name and bonuses. A tap opens the trophy's page.
	/// </summary>
	public class UIProfileTrophyList : UIProfileIconGrid, UIRootNode
	{
		public class TrophyInfo
		{
			public int id;
			public string name = string.Empty;
			public int bonus_stat;
			public int bonus_exp;
			public int bonus_silver;
			public int bonus_diamond;
			public Texture2D icon;
		}

		public UITexture trophy_prefab;
		public GameObject Label_empty;

		public void Set(List<TrophyInfo> list)
		{
			Clear();
			foreach (TrophyInfo info in list)
			{
				int id = info.id;
				AddIcon(trophy_prefab, info.icon, info.name + "\n" + BonusText(info), delegate()
				{
					UIProfile.Send(r => r.SendTrophyView(id));
				}).gameObject.SetActive(true);
			}
			Reposition();
			GeneralPrefs.SetObjActive(Label_empty, list.Count == 0);
		}

		/// <summary>
		/// The bonuses above zero, comma separated: stats first, then exp, silver and diamonds.
		/// </summary>
		static string BonusText(TrophyInfo info)
		{
			List<string> parts = new List<string>();
			if (info.bonus_stat > 0) parts.Add("+" + info.bonus_stat);
			if (info.bonus_exp > 0) parts.Add("+" + info.bonus_exp + "% " + I2.Loc.ScriptLocalization.main_res_exp);
			if (info.bonus_silver > 0) parts.Add("+" + info.bonus_silver + "% " + I2.Loc.ScriptLocalization.main_res_silver);
			if (info.bonus_diamond > 0) parts.Add("+" + info.bonus_diamond + " " + I2.Loc.ScriptLocalization.main_res_diamonds);
			return string.Join(", ", parts.ToArray());
		}

		public void OnClose()
		{
			UIProfile.Send(r => r.SendView());
		}
	}
}
