/*
 * Set fills the item page from its arguments: the name in the rarity colour tag for quality,
 * closed by "[-]", the level as level/level_max in the localized format, and a bar of points
 * toward points_next. The grind and rune bonus are shown only when they are above zero. Closing
 * queues the outfit page through UIProfile.Send.
 */
using UnityEngine;
using I2.Loc;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Common;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// One of the player's items: icon, name, slot, level with its progress, stats, grind and the
	/// rune set into it.
	/// </summary>
	public class UIProfileItem : MonoBehaviour, UIRootNode
	{
		public UITexture item_texture;
		public UILabel L_name;
		public UILabel L_place;
		public UILabel L_level;
		public UIProgressBar points_bar;
		public UILabel L_points;
		public UILabel L_strength;
		public UILabel L_health;
		public UILabel L_defense;
		public UILabel L_grind;
		public UITexture rune_texture;
		public UILabel L_rune_bonus;

		public void Set(int id, string name, Texture2D texture, int quality, string place_holder,
		                int level, int level_max, int points, int points_next,
		                int strength, int health, int defense, int grind,
		                int rune_bonus, Texture2D rune)
		{
			item_texture.mainTexture = texture;
			L_name.text = StringTools.GetRarityColor_string(quality, true) + name + "[-]";
			L_place.text = place_holder;
			L_level.text = string.Format(ScriptLocalization.item_level, level + "/" + level_max);
			// For example, 30 points of 120 gives 0.25. A points_next of 0 or less shows a full
			// bar instead of dividing.
			points_bar.value = points_next > 0 ? Mathf.Clamp01((float)points / points_next) : 1f;
			L_points.text = points + "/" + points_next;
			L_strength.text = strength.ToString();
			L_health.text = health.ToString();
			L_defense.text = defense.ToString();
			L_grind.text = grind > 0 ? "+" + grind : string.Empty;
			// The rune icon is visible only when a rune texture is given; its texture is set to
			// the argument either way, so it becomes null when there is no rune.
			GeneralPrefs.SetObjActive(rune_texture.gameObject, rune != null);
			rune_texture.mainTexture = rune;
			L_rune_bonus.text = rune_bonus > 0 ? "+" + rune_bonus + "%" : string.Empty;
		}

		public void OnClose()
		{
			UIProfile.Send(r => r.SendOutfit());
		}
	}
}
