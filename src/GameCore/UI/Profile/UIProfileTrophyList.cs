using System.Collections.Generic;
using UnityEngine;
using GameCore.Data;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The player's trophies, each with its icon, name and bonuses. A tap opens the trophy's page.
	/// </summary>
	public class UIProfileTrophyList : MonoBehaviour, UIRootNode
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

		public UIGrid grid;
		public UIScrollView scrollView;
		public UITexture trophy_prefab;
		public GameObject Label_empty;

		public void Set(List<TrophyInfo> list)
		{
			foreach (Transform child in grid.transform)
			{
				Destroy(child.gameObject);
			}
			int num = 0;
			foreach (TrophyInfo info in list)
			{
				UITexture icon = NGUITools.AddChild(grid.gameObject, trophy_prefab.gameObject).GetComponent<UITexture>();
				icon.mainTexture = info.icon;
				icon.name = (num++).ToString("000");
				UILabel label = NGUITools.AddMissingComponent<UILabel>(NGUITools.AddChild(icon.gameObject));
				label.text = info.name + "\n" + BonusText(info);
				int id = info.id;
				EventDelegate.Add(NGUITools.AddMissingComponent<UIButton>(icon.gameObject).onClick, delegate()
				{
					UIProfile.Send(r => r.SendTrophyView(id));
				});
				icon.gameObject.SetActive(true);
			}
			grid.Reposition();
			scrollView.ResetPosition();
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
