/*
 * Fills another player's profile from OtherProfileRequest's data. Set writes the labels, rebuilds
 * the trophy icons, shows the rune slots named by each rune's place, and passes a copy of the data
 * to the profile screen through UIProfileMain.inst. Trophy and rune images arrive as downloads.
 * Set puts each one with its icon in pending_images, and Update applies each texture once its
 * download is done. The buttons queue requests keyed by the profile_id kept from the last Set.
 * Closing hands back to the state machine.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Common;
using GameCore.UI.ProfileMain;

namespace GameCore.UI.OtherProfile
{
	/// <summary>
	/// Another player's profile: stats, clan, trophies and runes as OtherProfileRequest reads them.
	/// Its Prefab_error is also the pop-up that the gold requests and the profile settings clone for
	/// their error messages.
	/// </summary>
	public class UIOtherProfile : MonoBehaviour, UIRootNode
	{
		public class Trophy_item
		{
			public WWWWrapped img;
		}

		public class Rune_item
		{
			public int place;
			public WWWWrapped img;
		}

		public class PanelData
		{
			public int profile_id;
			public string name = string.Empty;
			public string avatar_str = string.Empty;
			public int level;
			public int exp;
			public int exp_to_level;
			public int strength;
			public int health;
			public int defense;
			public int gifts_count;
			public int items_wearing;
			public int items_wearing_max;
			public int items_chest;
			public int items_chest_max;
			public bool is_friend;
			public int amulet_level;
			public int amulet_level_max;
			public int training_times;
			public int skillup_times;
			public int trophies_count;
			public List<Trophy_item> trophies = new List<Trophy_item>();
			public int clan_id;
			public string clan_name = string.Empty;
			public int clan_rank_id;
			public int days_in_clan;
			public int clan_loyalty;
			public bool can_change_clan_rank;
			public bool isWarningLowLoaylity;
			public bool isWarningNotActive;
			public bool isWarningTestPeriod;
			public List<Rune_item> runes = new List<Rune_item>();
			public string premium_time = string.Empty;
			public string about = string.Empty;
			public string last_get = string.Empty;
		}

		public GameObject Prefab_error;

		public UILabel L_name;
		public UILabel L_level;
		public UIProgressBar exp_bar;
		public UILabel L_strength;
		public UILabel L_health;
		public UILabel L_defense;
		public UILabel L_items;
		public UILabel L_gifts;
		public UILabel L_amulet;
		public UILabel L_trophies;
		public UILabel L_clan;
		public UILabel L_about;
		public UILabel L_last_get;
		public UILabel L_premium;
		public GameObject Obj_warning;
		public GameObject Obj_friend;
		public UIGrid trophies_grid;
		public UITexture trophy_prefab;
		public UITexture[] rune_icons = new UITexture[0];

		PanelData panel_data;
		/// <summary>
		/// Each pair is an icon and the download whose texture it is still waiting for.
		/// </summary>
		List<KeyValuePair<UITexture, WWWWrapped>> pending_images = new List<KeyValuePair<UITexture, WWWWrapped>>();

		public void Set(PanelData data)
		{
			panel_data = data;

			L_name.text = data.name;
			L_level.text = ScriptLocalization.stats_level + " " + data.level;
			// The bar fills as exp over exp_to_level, kept within 0..1. For example, 30 of 120
			// gives 0.25. If exp_to_level is zero or below, the bar is shown full.
			exp_bar.value = data.exp_to_level > 0 ? Mathf.Clamp01((float)data.exp / data.exp_to_level) : 1f;
			L_strength.text = data.strength.ToString();
			L_health.text = data.health.ToString();
			L_defense.text = data.defense.ToString();
			L_items.text = data.items_wearing + "/" + data.items_wearing_max + "  " + data.items_chest + "/" + data.items_chest_max;
			L_gifts.text = data.gifts_count.ToString();
			L_amulet.text = data.amulet_level + "/" + data.amulet_level_max;
			L_trophies.text = data.trophies_count.ToString();
			L_about.text = data.about;
			L_last_get.text = data.last_get;
			L_premium.text = data.premium_time;

			// The clan block is filled only when clan_id is above zero. It has four lines: the
			// clan name, the rank name, the days in the clan and the loyalty. Otherwise the label
			// is emptied so an earlier profile's clan does not remain.
			if (data.clan_id > 0)
			{
				L_clan.text = data.clan_name + "\n" + StringTools.GetRangName(data.clan_rank_id - 1) + "\n"
					+ ScriptLocalization.player_stats_daysInClan + " " + data.days_in_clan + "\n"
					+ ScriptLocalization.player_stats_clanLoylity + " " + data.clan_loyalty;
			}
			else
			{
				L_clan.text = string.Empty;
			}
			// The warning mark shows if any one of the three warning flags is set.
			GeneralPrefs.SetObjActive(Obj_warning, data.isWarningLowLoaylity || data.isWarningNotActive || data.isWarningTestPeriod);
			GeneralPrefs.SetObjActive(Obj_friend, data.is_friend);

			// Pending downloads from an earlier Set are dropped first. Otherwise they could later
			// write an old player's image into rune icons that are reused for this player.
			pending_images.Clear();
			foreach (Transform child in trophies_grid.transform)
			{
				Destroy(child.gameObject);
			}
			if (data.trophies != null)
			{
				foreach (Trophy_item trophy in data.trophies)
				{
					// Each trophy gets a clone of trophy_prefab. The clone is set active so it
					// shows even if the prefab object is kept inactive.
					UITexture icon = NGUITools.AddChild(trophies_grid.gameObject, trophy_prefab.gameObject).GetComponent<UITexture>();
					icon.gameObject.SetActive(true);
					pending_images.Add(new KeyValuePair<UITexture, WWWWrapped>(icon, trophy.img));
				}
			}
			trophies_grid.Reposition();

			// All rune icons are hidden first and only matching places are shown again. For
			// example, runes at places 1 and 3 with four icons show the first and third icons. A
			// rune at place 0 or 5 shows nothing.
			foreach (UITexture rune_icon in rune_icons)
			{
				GeneralPrefs.SetObjActive(rune_icon.gameObject, false);
			}
			if (data.runes != null)
			{
				foreach (Rune_item rune in data.runes)
				{
					// place is 1-based.
					if (rune.place >= 1 && rune.place <= rune_icons.Length)
					{
						// The icon is shown at once, while its image comes later through Update.
						GeneralPrefs.SetObjActive(rune_icons[rune.place - 1].gameObject, true);
						pending_images.Add(new KeyValuePair<UITexture, WWWWrapped>(rune_icons[rune.place - 1], rune.img));
					}
				}
			}

			// The OtherProfile state shows the profile screen: it shows this player. The chest
			// badge stays the player's own; no clan or premium is a null text, as the screen expects.
			UIProfileMain.PanelData profile = new UIProfileMain.PanelData();
			profile.me = false;
			profile.profile_id = data.profile_id;
			profile.Str_avatar = data.avatar_str;
			profile.Str_name = data.name;
			profile.level = data.level;
			profile.exp = data.exp;
			profile.exp_to_level = data.exp_to_level;
			profile.strength = data.strength;
			profile.health = data.health;
			profile.defense = data.defense;
			profile.trophies_count = data.trophies_count;
			// An empty clan name or premium time is turned into null for the profile screen.
			profile.clan_name = data.clan_name.Length > 0 ? data.clan_name : null;
			profile.clan_id = data.clan_id;
			profile.clan_rank_id = data.clan_rank_id;
			profile.days_in_clan = data.days_in_clan;
			profile.clan_loyalty = data.clan_loyalty;
			profile.can_change_clan_rank = data.can_change_clan_rank;
			profile.isWarningLowLoaylity = data.isWarningLowLoaylity;
			profile.isWarningNotActive = data.isWarningNotActive;
			profile.isWarningTestPeriod = data.isWarningTestPeriod;
			profile.training_times = data.training_times;
			profile.skillup_times = data.skillup_times;
			profile.gift_times = data.gifts_count;
			profile.Str_premium = data.premium_time.Length > 0 ? data.premium_time : null;
			profile.about = data.about;
			profile.last_get = data.last_get;
			profile.chest_items = Player.highlight_chest_num;
			UIProfileMain.inst.Set(profile);
		}

		/// <summary>
		/// Icons are put on as their downloads finish.
		/// </summary>
		void Update()
		{
			// The loop runs backwards so that RemoveAt does not skip the entry after the one
			// removed. Entries with no download are dropped. All others stay until isDone.
			for (int i = pending_images.Count - 1; i >= 0; i--)
			{
				if (pending_images[i].Value == null)
				{
					pending_images.RemoveAt(i);
				}
				else if (pending_images[i].Value.isDone)
				{
					pending_images[i].Key.mainTexture = pending_images[i].Value.texture;
					pending_images.RemoveAt(i);
				}
			}
		}

		public void OnAnketa()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			// The id is copied when tapped, so the queued request still asks for this player even
			// if a later Set changes panel_data.
			int id = panel_data.profile_id;
			ActionManager.RequestAdd(() => ActionManager.Request<OtherProfileAnketaRequest>().SendOtherProfileAnketa(id));
		}

		public void OnAmuletComparison()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			int id = panel_data.profile_id;
			ActionManager.RequestAdd(() => ActionManager.Request<AmuletComparisonRequest>().SendAmuletComparison(id));
		}

		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			// Closing does not queue a request. The state machine's OtheProfileGoBack decides
			// which screen comes back.
			ActionManager.Instance.State.OtheProfileGoBack();
		}
	}
}
