/*
 * Hands the worn items to the scroll view and shows how many there are. Its buttons queue the
 * chest page or the main profile page through UIProfile.Send.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The outfit page of the profile: the worn items.
	/// </summary>
	public class UIProfileOutfit : MonoBehaviour, UIRootNode
	{
		public UIProfileItemScrollView items;
		public UILabel L_count;

		public void Set(List<UIProfileItemScrollView.ItemInfo> items_list)
		{
			items.Set(items_list);
			L_count.text = items_list.Count.ToString();
		}

		public void OnChest()
		{
			UIProfile.Send(r => r.SendChest());
		}

		public void OnClose()
		{
			UIProfile.Send(r => r.SendView());
		}
	}
}
