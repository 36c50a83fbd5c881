/*
 * Fills two mirrored stat columns, one for the fight target and one for the player, from plain
 * values. Each health bar is rebuilt only when its maximum changes, so repeated Set calls during
 * one fight just move the remaining-health value.
 */
using UnityEngine;

namespace GameCore.UI.Travel
{
	public class UITravelFight : MonoBehaviour
	{
		public UITexture target_texture;
		public UILabel target_name_label;
		public UILabel target_attack_label;
		public UILabel target_health_label;
		public UILabel target_defense_label;
		public HitPointIndicator target_healthbar;

		public UITexture player_texture;
		public UILabel player_name_label;
		public UILabel player_attack_label;
		public UILabel player_health_label;
		public UILabel player_defense_label;
		public HitPointIndicator player_healthbar;

		public void Set(
			string target_name,
			Texture2D target_icon,
			int target_attack,
			int target_health,
			int target_health_left,
			int target_defense,
			string player_name,
			Texture2D player_icon,
			int player_attack,
			int player_health,
			int player_health_left,
			int player_defense)
		{
			this.target_name_label.text = target_name;
			this.target_texture.mainTexture = target_icon;
			this.target_attack_label.text = target_attack.ToString();
			this.target_health_label.text = target_health.ToString();
			this.target_defense_label.text = target_defense.ToString();
			// The bar is reset only when the maximum differs. For example, calling Set with health
			// 100 and then 80 and 60 left resets once, then moves the bar to 80 and 60.
			if (this.target_healthbar.maxHealth != target_health)
			{
				this.target_healthbar.Reset(target_health);
			}
			this.target_healthbar.Set(target_health_left);

			this.player_name_label.text = player_name;
			this.player_texture.mainTexture = player_icon;
			this.player_attack_label.text = player_attack.ToString();
			this.player_health_label.text = player_health.ToString();
			this.player_defense_label.text = player_defense.ToString();
			if (this.player_healthbar.maxHealth != player_health)
			{
				this.player_healthbar.Reset(player_health);
			}
			this.player_healthbar.Set(player_health_left);
		}
	}
}
