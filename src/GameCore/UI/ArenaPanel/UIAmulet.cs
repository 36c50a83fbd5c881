/*
 * Shows an amulet's current quality and bonuses. Depending on the upgrade cost, it also shows
 * either the stats after the next upgrade with its price, or the level that upgrade needs. A
 * positive cost shows the next-level block, while a cost of zero with a positive required level
 * shows the requirement label instead.
 */
using UnityEngine;
using GameCore.UI.Animations;
using GameCore.UI.Common;

namespace GameCore.UI.ArenaPanel {
	public class UIAmulet: MonoBehaviour, UIRootNode {

		public UILabel quality;
		public UILabel bonus_params_label;
		public UILabel bonus_exp_label;
		public UILabel bonus_silver_label;

		public UILabel upgrade_cost_label;
		public UIButton upgrade_button;
		public GameObject next_root;
		public UILabel next_params_label;
		public UILabel next_exp_label;
		public UILabel next_silver_label;

		public UILabel required_level_label;

		public void Set(int quality_current, int quality_total, int bonus_params, int bonus_exp, int bonus_silver, int cost, int next_params, int next_exp, int next_silver, int required_level) {
			quality.text = string.Format("{0}: {1} {2} {3}", Localization.Get("Quality"), quality_current, Localization.Get("in"), quality_total);
			bonus_params_label.text = string.Format("+{0} {1}", bonus_params, Localization.Get("to_all_stats"));
			bonus_exp_label.text = string.Format("+{0} {1} ", bonus_exp, Localization.Get("to"));
			bonus_silver_label.text = string.Format("+{0} {1} ", bonus_silver, Localization.Get("to"));

			// SetActive is called only when the state actually differs, so repeated Set calls
			// leave unchanged objects alone.
			if(next_root.activeSelf != cost > 0) {
				next_root.SetActive(cost > 0);
			}

			bool show_required = cost == 0 && required_level > 0;
			if(required_level_label.gameObject.activeSelf != show_required) {
				required_level_label.gameObject.SetActive(show_required);
			}

			if(cost > 0) {
				if(!next_root.activeSelf) {
					next_root.SetActive(true);
				}

				// The three next-stat labels read as one line, which is why the first two end with
				// ", +" to join the following value.
				next_params_label.text = string.Format("{0} +{1} {2}, +", Localization.Get("become"), next_params, Localization.Get("to_stats"));
				next_exp_label.text = string.Format("{0}, +", next_exp);
				next_silver_label.text = next_silver.ToString();

				upgrade_cost_label.text = cost.ToString();
			} else if(cost == 0 || required_level == 0 || quality_current == quality_total) {
				// The required level text is filled here but is only visible when show_required
				// made the label active above.
				required_level_label.text = string.Format("{0} {1} {2}", Localization.Get("Required"), required_level, Localization.Get("level"));
			}
		}
		public void OnBackToShop() {

		}
	}

}
