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
	public class UIProfileChestItemScrollView : MonoBehaviour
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

		public UIGrid grid;
		public UIScrollView scrollView;
		public UITexture item_prefab;
		public UITexture rune_prefab;
		public GameObject best_prefab;

		public void Set(List<ItemInfo> items)
		{
			foreach (Transform child in grid.transform)
			{
				Destroy(child.gameObject);
			}
			int num = 0;
			foreach (ItemInfo info in items)
			{
				UITexture icon = NGUITools.AddChild(grid.gameObject, item_prefab.gameObject).GetComponent<UITexture>();
				icon.mainTexture = info.texture;
				icon.name = (num++).ToString("000");
				UILabel label = NGUITools.AddMissingComponent<UILabel>(NGUITools.AddChild(icon.gameObject));
				label.text = StringTools.GetRarityColor_string(info.quality, true) + info.name + "[-]"
					+ (info.grind > 0 ? " +" + info.grind : string.Empty)
					+ "\n" + ScriptLocalization.item_level + " " + info.level + "/" + info.level_max
					+ (info.rune_bonus > 0 ? "\n+" + info.rune_bonus + "%" : string.Empty);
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
				int id = info.id;
				EventDelegate.Add(NGUITools.AddMissingComponent<UIButton>(icon.gameObject).onClick, delegate()
				{
					UIProfile.Send(r => r.SendItemView(id));
				});
				icon.gameObject.SetActive(true);
			}
			grid.Reposition();
			scrollView.ResetPosition();
		}
	}
}
