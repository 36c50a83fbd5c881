using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The strip of trophy icons on the profile page. A tap opens the trophy's page.
	/// </summary>
	public class UITrophyScrollView : UIProfileIconGrid
	{
		public class TrophyInfo
		{
			public int id;
			public Texture2D icon;
		}

		public UITexture icon_prefab;

		public void Set(List<TrophyInfo> list)
		{
			Clear();
			if (list != null)
			{
				foreach (TrophyInfo info in list)
				{
					int id = info.id;
					AddIcon(icon_prefab, info.icon, null, delegate()
					{
						UIProfile.Send(r => r.SendTrophyView(id));
					}).gameObject.SetActive(true);
				}
			}
			Reposition();
		}
	}
}
