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
	public class UIProfileItemScrollView : UIProfileIconGrid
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

		public UITexture item_prefab;

		public void Set(List<ItemInfo> items)
		{
			Clear();
			foreach (ItemInfo info in items)
			{
				string text = StringTools.GetRarityColor_string(info.quality, true) + info.name + "[-]"
					+ (info.upgrade > 0 ? " +" + info.upgrade : string.Empty)
					+ "\n" + string.Format(ScriptLocalization.item_level, info.level + "/" + info.level_max);
				int id = info.id;
				AddIcon(item_prefab, info.texture, text, delegate()
				{
					UIProfile.Send(r => r.SendItemView(id));
				}).gameObject.SetActive(true);
			}
			Reposition();
		}
	}
}
