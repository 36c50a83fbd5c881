/*
 * Set writes every label of the page from its arguments, works out the experience bar fraction,
 * builds a multi-line clan text, shows only the rune icons whose slot exists, and hands the
 * trophies to the trophy strip. The On* handlers all go through Send. Send plays a click sound and
 * queues a lambda with ActionManager; when the lambda runs, it fetches a ProfileRequest and calls
 * the chosen send method. The other profile pages call the same Send to move between pages.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// The player's own profile page: avatar, level and experience, stats, clan, resources, runes
	/// and trophies. Its buttons open the other profile pages through ProfileRequest.
	/// </summary>
	public class UIProfile : MonoBehaviour, UIRootNode
	{
		public class RuneInfo
		{
			/// <summary>
			/// 1-based slot.
			/// </summary>
			public int place;
			public Texture2D texture;
		}

		public GameObject Obj_avatar_img_prefab;
		public UITexture avatar_texture;
		public UILabel L_name;
		public UILabel L_level;
		public UILabel L_description;
		public UIProgressBar exp_bar;
		public UILabel L_exp;
		public UILabel L_strength;
		public UILabel L_health;
		public UILabel L_defense;
		public UILabel L_clan;
		public UILabel L_gold;
		public UILabel L_silver;
		public UITexture[] rune_icons = new UITexture[0];
		public UITrophyScrollView trophies;

		public void Set(Texture2D avatar, string name, int level, string description,
		                int exp, int exp_to_level,
		                int strength, int health, int defense,
		                string clan_name, string clan_rank, int days_in_clan, int clan_loyalty,
		                int gold, long silver,
		                List<RuneInfo> runes, List<UITrophyScrollView.TrophyInfo> trophies_list)
		{
			// A null avatar keeps what CharacterImgHelp has put on the avatar prefab.
			if (avatar != null)
			{
				avatar_texture.mainTexture = avatar;
			}
			L_name.text = name;
			L_level.text = ScriptLocalization.stats_level + " " + level;
			L_description.text = description;
			// This is the share of the way to the next level, clamped to 0..1. For example, exp
			// 150 of 600 gives 0.25, and exp above exp_to_level gives 1. An exp_to_level of 0 or
			// less shows a full bar instead of dividing.
			exp_bar.value = exp_to_level > 0 ? Mathf.Clamp01((float)exp / exp_to_level) : 1f;
			L_exp.text = exp + "/" + exp_to_level;
			L_strength.text = strength.ToString();
			L_health.text = health.ToString();
			L_defense.text = defense.ToString();
			// Without a clan name the clan label is emptied, and rank, days and loyalty are not
			// shown at all.
			if (string.IsNullOrEmpty(clan_name))
			{
				L_clan.text = string.Empty;
			}
			else
			{
				L_clan.text = clan_name + "\n" + clan_rank + "\n"
					+ ScriptLocalization.player_stats_daysInClan + " " + days_in_clan + "\n"
					+ ScriptLocalization.player_stats_clanLoylity + " " + clan_loyalty;
			}
			L_gold.text = gold.ToString();
			L_silver.text = silver.ToString();

			// Every rune icon is hidden first, so a slot that an earlier call filled stays hidden
			// unless this call's runes fill it again.
			foreach (UITexture icon in rune_icons)
			{
				GeneralPrefs.SetObjActive(icon.gameObject, false);
			}
			if (runes != null)
			{
				foreach (RuneInfo rune in runes)
				{
					// Slots outside 1..rune_icons.Length are skipped. Place 1 fills rune_icons[0];
					// with four icons, place 5 or place 0 is ignored.
					if (rune.place >= 1 && rune.place <= rune_icons.Length)
					{
						rune_icons[rune.place - 1].mainTexture = rune.texture;
						GeneralPrefs.SetObjActive(rune_icons[rune.place - 1].gameObject, true);
					}
				}
			}
			trophies.Set(trophies_list);
		}

		public void OnAvatar()
		{
			Send(r => r.SendAvatar());
		}

		public void OnOutfit()
		{
			Send(r => r.SendOutfit());
		}

		public void OnChest()
		{
			Send(r => r.SendChest());
		}

		public void OnSkills()
		{
			Send(r => r.SendSkills());
		}

		public void OnTrophies()
		{
			Send(r => r.SendTrophies());
		}

		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
		}

		/// <summary>
		/// Queues a ProfileRequest call; the profile pages share this.
		/// </summary>
		public static void Send(System.Action<ProfileRequest> send)
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			// The ProfileRequest is fetched inside the queued lambda, so it is taken when
			// ActionManager runs the action, not when the button is pressed.
			ActionManager.RequestAdd(() => send(ActionManager.Request<ProfileRequest>()));
		}
	}
}
