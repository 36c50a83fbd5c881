using UnityEngine;
using I2.Loc;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The avatar page of the profile: the player's current look with name and level.
	/// </summary>
	public class UIProfileAvatar : MonoBehaviour, UIRootNode
	{
		public GameObject Obj_avatar_img_prefab;
		public UILabel L_name;
		public UILabel L_level;

		public void Set()
		{
			CharacterImgHelp.WearAvatar(Player.str_avatar, Obj_avatar_img_prefab);
			L_name.text = Player.player_name;
			L_level.text = ScriptLocalization.stats_level + " " + Player.level;
		}

		public void OnClose()
		{
			UIProfile.Send(r => r.SendView());
		}
	}
}
