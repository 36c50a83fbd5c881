using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using GameCore.Tools;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The list of worn items on the outfit page: icon, name, upgrade and level. A tap opens the
	/// item's page.
	/// </summary>
	public class UIProfileItemScrollView : MonoBehaviour
	{
		public class ItemInfo
		{
			public int id;
			public string name = string.Empty;
			public int upgrade;
			public int quality;
			public int level;
			public int level_max;
			public Texture2D texture;
		}

		public UIGrid grid;
		public UIScrollView scrollView;
		public UITexture item_prefab;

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
					+ (info.upgrade > 0 ? " +" + info.upgrade : string.Empty)
					+ "\n" + ScriptLocalization.item_level + " " + info.level + "/" + info.level_max;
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
