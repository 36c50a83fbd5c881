using UnityEngine;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// One trophy: its icon, the picture of the lair where it was won, name, place and description.
	/// </summary>
	public class UIProfileTrophyView : MonoBehaviour, UIRootNode
	{
		public UILabel L_name;
		public UITexture small_texture;
		public UITexture big_texture;
		public UILabel L_location;
		public UILabel L_description;

		public void Set(string name, Texture2D small, Texture2D big, int id, string location, string description)
		{
			L_name.text = name;
			small_texture.mainTexture = small;
			big_texture.mainTexture = big;
			L_location.text = location;
			L_description.text = description;
		}

		public void OnClose()
		{
			UIProfile.Send(r => r.SendTrophies());
		}
	}
}
