/*
 * Shows an invitation to join a clan. Set copies the clan's name, level, building levels and coat
 * of arms into the widgets. Each button handler plays a sound and queues an ActionManager request.
 * Player.highlight_invation is cleared when the panel is enabled or the invite is declined, and
 * set again when the panel is closed or the clan details are opened.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Tools;
using GameCore.Data;

using GameCore.UI.Animations;
using GameCore.UI.Common;

using GameCore.Tools.Memory;

namespace GameCore.UI.Clan
{
	public class UIClanInvation : MonoBehaviour,UIRootNode
	{
		public PanelData panel_data;

		public class PanelData
		{
			public string name;
			public int level;
			public int id;
			public string icon;
			public int gerbId;

			public int[] builds = new int[5];
		}

		public UILabel ClanNameLabel;
		public UILabel ClanLevel;
		public UIClanBuildIcon[] builds;
		public TweenShowEffect tweenShowEffect;
		private ActionManager.RequestTypes lastScreen;
        public UI2DSprite clanGerbIMG;
		public int invitonFromClan = -1;// ID клана в котором игрок посетил и отказался от вступления
		void OnEnable()
		{
			Player.highlight_invation = false;
		}
		public void Set(PanelData data)
		{
			panel_data = data;
			ClanNameLabel.text = data.name;
			ClanLevel.text = data.level.ToString();
			// Requires data.builds to have at least as many entries as the builds icon array;
			// PanelData allocates five.
			for(int i = 0; i < builds.Length;i++)
			{
				builds[i].set(data.builds[i]); 
			}
			clanGerbIMG.sprite2D = IconCollection.GetClanHerb(panel_data.gerbId); //ставит герб клана
		}

		public void CloseClanInvation()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			//возврат в главное меню
			ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
			Player.highlight_invation = true;
			// Remembers which clan was turned away; OnClanMore resets it to -1.
			invitonFromClan = panel_data.id;
		}

		public void OnAcceptInvation()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_AcceptInvation);
		}
		public void OnClanMore()
		{
			AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanShow, panel_data.id);
			Player.highlight_invation = true; 
			invitonFromClan = -1;
		}
		public void OnDeclineInvation()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_DeclineInvation);
			Player.highlight_invation = false;
		}
		
		void Start ()
		{
		}

		void Update ()
		{
		}
	}
}
