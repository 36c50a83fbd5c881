using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Common;

namespace GameCore.UI.Clan
{
	/// <summary>
	/// The clan screen of a player without a clan: create a clan for its gold price, look through
	/// the clans to ask to join one, or mark oneself as looking for a clan.
	/// </summary>
	public class UIClanSignIn : MonoBehaviour, UIRootNode
	{
		public class PanelData
		{
			/// <summary>
			/// The player is marked as looking for a clan.
			/// </summary>
			public bool isSignInProcess;
			public int createClanPrice;
		}

		/// <summary>
		/// The gold price of a new clan, from the last clan reply that carried it.
		/// </summary>
		public static int price;
		/// <summary>
		/// Set while the player browses clans from this screen to join one; cleared once the player
		/// is in a clan.
		/// </summary>
		public static bool isSignInNow;

		public UIInput Input_clanName;
		public UILabel L_price;
		public GameObject Obj_want_on;
		public GameObject Obj_want_off;

		PanelData panel_data;

		public void Set(PanelData data)
		{
			panel_data = data;
			L_price.text = data.createClanPrice.ToString();
			GeneralPrefs.SetObjActive(Obj_want_on, data.isSignInProcess);
			GeneralPrefs.SetObjActive(Obj_want_off, !data.isSignInProcess);
		}

		/// <summary>
		/// The name is checked by the server first; the clan is created from its reply.
		/// </summary>
		public void OnCreateClan()
		{
			string name = Input_clanName.value.Trim();
			if (name.Length == 0)
			{
				return;
			}
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestAdd(() => ActionManager.Request<ClanRequest>().SendValidateMyClan(name));
		}

		public void OnBestClans()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			isSignInNow = true;
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Best_Clans);
		}

		/// <summary>
		/// Switches the "looking for a clan" mark; the reply shows this screen again.
		/// </summary>
		public void OnWantToClan()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			bool want = panel_data == null || !panel_data.isSignInProcess;
			ActionManager.RequestAdd(() => ActionManager.Request<ClanRequest>().SendClanWantToClan(want));
		}

		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			isSignInNow = false;
			ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
		}
	}
}
