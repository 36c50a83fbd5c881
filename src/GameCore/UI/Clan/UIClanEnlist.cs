/*
 * Defines the data for a clan enlist list, a list of players each with a name, rating and id, and
 * the Set method that takes it.
 */
using System.Collections.Generic;
using GameCore.Common;
using UnityEngine;

using GameCore.Tools;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.Data;

namespace GameCore.UI.Clan
{
	public class UIClanEnlist : MonoBehaviour,UIRootNode
	{
		public GameObject prefab;
		
		public class PlayerData
		{
			public string name;
			public int rating;
			public int id;
		}
		
		public class PanelData
		{
			public List<PlayerData> players;
		}

		public void Set(PanelData data)
		{

		}
	}
}
