using System.Collections.Generic;
using UnityEngine;
using GameCore.Data;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The chest page of the profile: the items not worn. An empty chest shows its empty label.
	/// </summary>
	public class UIProfileChest : MonoBehaviour, UIRootNode
	{
		public UIProfileChestItemScrollView items;
		public UILabel L_count;
		public GameObject Label_empty;

		public void Set(List<UIProfileChestItemScrollView.ItemInfo> items_list)
		{
			items.Set(items_list);
			L_count.text = items_list.Count.ToString();
			GeneralPrefs.SetObjActive(Label_empty, items_list.Count == 0);
		}

		public void OnOutfit()
		{
			UIProfile.Send(r => r.SendOutfit());
		}

		public void OnClose()
		{
			UIProfile.Send(r => r.SendView());
		}
	}
}
