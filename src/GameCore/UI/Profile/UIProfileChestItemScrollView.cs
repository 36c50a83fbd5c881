using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using GameCore.Tools;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The chest list: icon, name, grind and level, the rune bonus when the item carries a rune, and
	/// a mark on items better than the worn ones. A tap opens the item's page.
	/// </summary>
	public class UIProfileChestItemScrollView : UIProfileIconGrid
	{
		public class ItemInfo
		{
			public int id;
			public string name = string.Empty;
			public int grind;
			public int quality;
			public int level;
			public int level_max;
			public int best;
			public int rune_bonus;
			public Texture2D rune_texture;
			public Texture2D texture;
		}

		public UITexture item_prefab;
		public UITexture rune_prefab;
		public GameObject best_prefab;

		public void Set(List<ItemInfo> items)
		{
			Clear();
			foreach (ItemInfo info in items)
			{
				string text = StringTools.GetRarityColor_string(info.quality, true) + info.name + "[-]"
					+ (info.grind > 0 ? " +" + info.grind : string.Empty)
					+ "\n" + string.Format(ScriptLocalization.item_level, info.level + "/" + info.level_max)
					+ (info.rune_bonus > 0 ? "\n+" + info.rune_bonus + "%" : string.Empty);
				int id = info.id;
				UITexture icon = AddIcon(item_prefab, info.texture, text, delegate()
				{
					UIProfile.Send(r => r.SendItemView(id));
				});
				if (info.rune_texture != null)
				{
					UITexture rune = NGUITools.AddChild(icon.gameObject, rune_prefab.gameObject).GetComponent<UITexture>();
					rune.mainTexture = info.rune_texture;
					rune.gameObject.SetActive(true);
				}
				if (info.best > 0)
				{
					NGUITools.AddChild(icon.gameObject, best_prefab).SetActive(true);
				}
				icon.gameObject.SetActive(true);
			}
			Reposition();
		}
	}
}
