using UnityEngine;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.UI.ProfileMain
{
	/// <summary>
	/// The block and ban part of the profile: time left of a block or ban, counted down each
	/// frame, and the moderators' buttons. Sits on the UIProfileMain object.
	/// </summary>
	public class UIProfileMain_Ban : MonoBehaviour
	{
		static UIProfileMain_Ban instValue;
		public static UIProfileMain_Ban inst
		{
			get
			{
				if (instValue == null) instValue = UIProfileMain.inst.GetComponent<UIProfileMain_Ban>();
				return instValue;
			}
		}

		public GameObject Obj_block;
		public UILabel L_block;
		public GameObject Obj_ban;
		public UILabel L_ban;
		public GameObject Obj_moder_edit;
		public GameObject Obj_moder_view;

		Player.CoolDown block = new Player.CoolDown();
		Player.CoolDown ban = new Player.CoolDown();

		public void SwitchModerationButtons(bool isModerEdit, bool isModerView)
		{
			GeneralPrefs.SetObjActive(Obj_moder_edit, isModerEdit);
			GeneralPrefs.SetObjActive(Obj_moder_view, isModerView);
		}

		/// <summary>
		/// Seconds left of each; 0 or less (the ban's default is -1) means none.
		/// </summary>
		public void SetBlockBan(int blockTime, int banTime)
		{
			block.cooldown = blockTime > 0 ? blockTime : 0;
			ban.cooldown = banTime > 0 ? banTime : 0;
			UpdateBlockBan();
		}

		public void UpdateBlockBan()
		{
			UpdateOne(block, Obj_block, L_block);
			UpdateOne(ban, Obj_ban, L_ban);
		}

		static void UpdateOne(Player.CoolDown time, GameObject obj, UILabel label)
		{
			int left = time.cooldown;
			GeneralPrefs.SetObjActive(obj, left > 0);
			if (left > 0)
			{
				label.text = StringTools.GetBlockbanString(left);
			}
		}
	}
}
