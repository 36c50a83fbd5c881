using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The strip of trophy icons on the profile page. A tap opens the trophy's page.
	/// </summary>
	public class UITrophyScrollView : MonoBehaviour
	{
		public class TrophyInfo
		{
			public int id;
			public Texture2D icon;
		}

		public UIGrid grid;
		public UIScrollView scrollView;
		public UITexture icon_prefab;

		public void Set(List<TrophyInfo> list)
		{
			foreach (Transform child in grid.transform)
			{
				Destroy(child.gameObject);
			}
			if (list != null)
			{
				int num = 0;
				foreach (TrophyInfo info in list)
				{
					UITexture icon = NGUITools.AddChild(grid.gameObject, icon_prefab.gameObject).GetComponent<UITexture>();
					icon.mainTexture = info.icon;
					icon.name = (num++).ToString("000");
					int id = info.id;
					EventDelegate.Add(NGUITools.AddMissingComponent<UIButton>(icon.gameObject).onClick, delegate()
					{
						UIProfile.Send(r => r.SendTrophyView(id));
					});
					icon.gameObject.SetActive(true);
				}
			}
			grid.Reposition();
			scrollView.ResetPosition();
		}
	}
}
