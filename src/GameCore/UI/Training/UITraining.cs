/*
 * Drives the training screen where strength, health and defense are raised. Set() switches the
 * game state to Training and, until data has arrived, hides the three stat rows. Set(PanelData)
 * fills the rows and keeps the data, so later Set() calls leave them visible. The train buttons
 * wired in Start send a TrainingRequest with the stat's name, and the close button queues the main
 * menu request.
 */
using GameCore.UI.Common.Audio;
using GameCore.UI.Common;
using GameCore.Common;
using GameCore.Net;
using UnityEngine;

namespace GameCore.UI.Training {
	public class UITraining : MonoBehaviour, UIRootNode {

        /// <summary>
        /// Values shown on the screen; each level runs up to its matching _max field, and each stat
        /// has a gold and a silver price, of which a positive gold price is the one displayed.
        /// </summary>
        public class PanelData
        {
            public string player_name;
            public Data.WWWWrapped player_avatar;
            public int strength_level;
            public int defense_level;
            public int health_level;
            public int strength_level_max;
            public int defense_level_max;
            public int health_level_max;
            public int strength;
            public int defense;
            public int health;
            public int strength_training;
            public int defense_training;
            public int health_training;
            public int gold;
            public int silver;
            public int strength_price_gold;
            public int defense_price_gold;
            public int health_price_gold;
            public int strength_price_silver;
            public int defense_price_silver;
            public int health_price_silver;
            /// <summary>
            /// Result of a training attempt: true plays sound_success, false plays sound_fail, and
            /// null plays no sound.
            /// </summary>
            public bool? success;
        }

		public UIButton         Button_close;
		public UILabel          Label_resourses_gold;
		public UILabel          Label_resourses_silver;
		public UIButton         Button_train_strength;
		public UIButton         Button_train_health;
		public UIButton         Button_train_defense;
		public UILabel          strength_training;
		public UILabel          defense_training;
		public UILabel          health_training;
		public UILabel          strength_level;
		public UILabel          defense_level;
		public UILabel          health_level;
		public UILabel          strength_price;
		public UILabel          defense_price;
		public UILabel          health_price;
		public UI2DSprite       strength_price_icon;
		public UI2DSprite       defense_price_icon;
		public UI2DSprite       health_price_icon;
		public UILabel          strength;
		public UILabel          defense;
		public UILabel          health;

		public UI2DSprite       strength_root;
		public UI2DSprite       defense_root;
		public UI2DSprite       health_root;

		public Sprite           gold_icon;
		public Sprite           silver_icon;

        public UINetAudioSource sound_success;
        public UINetAudioSource sound_fail;

        /// <summary>
        /// Last data passed to Set(PanelData); null only until the first call.
        /// </summary>
        PanelData               panel_data;

        public void Set() {
            if (panel_data == null) {
                strength_root.gameObject.SetActive(false);
                defense_root.gameObject.SetActive(false);
                health_root.gameObject.SetActive(false);
            }

			ActionManager.Instance.State.state = StateMachine.GameState.Training;
		}

		public void Set(PanelData data) {
            strength_root.gameObject.SetActive(true);
            defense_root.gameObject.SetActive(true);
            health_root.gameObject.SetActive(true);

			strength.text = data.strength.ToString();
			defense.text = data.defense.ToString();
			health.text = data.health.ToString();

			// The comma after the gold amount separates it from the silver amount in the resource
			// line.
			Label_resourses_gold.text = data.gold.ToString()+", ";
			Label_resourses_silver.text = data.silver.ToString();

			strength_training.text = string.Format("{0} +{1}", Localization.Get("Strength"), data.strength_training);
			defense_training.text = string.Format("{0} +{1}", Localization.Get("Defense"), data.defense_training);
			health_training.text = string.Format("{0} +{1}", Localization.Get("Health"), data.health_training);

			// Each maxed stat hides its train button and shifts the rows after it by +50 in y, in
			// the order strength, health, defense; the strength row itself never moves. E.g. with
			// only strength maxed, the health and defense rows both go to y = 50, and with both
			// maxed, defense goes to 100.
			float y_offset = 0.0f;

			if (data.strength_level == data.strength_level_max) {
				y_offset += 50.0f;
				Button_train_strength.gameObject.SetActive(false);

			} else {
				Button_train_strength.gameObject.SetActive(true);
			}
			// The level text is set whether or not the button is hidden, placing the current level
			// and the maximum around the localized "Level" and "in".
			strength_level.text = string.Format("{0}: {1} {2} {3}", Localization.Get("Level"), data.strength_level, Localization.Get("in"), data.strength_level_max);

			Button_train_health.transform.parent.localPosition = new Vector3(0.0f, y_offset, 0.0f);
			if (data.health_level == data.health_level_max) {
				y_offset += 50.0f;
				Button_train_health.gameObject.SetActive(false);

			} else {
				Button_train_health.gameObject.SetActive(true);
			}
			health_level.text = string.Format("{0}: {1} {2} {3}", Localization.Get("Level"), data.health_level, Localization.Get("in"), data.health_level_max);

			Button_train_defense.transform.parent.localPosition = new Vector3(0.0f, y_offset, 0.0f);
			if (data.defense_level == data.defense_level_max) {
				y_offset += 50.0f;
				Button_train_defense.gameObject.SetActive(false);

			} else {
				Button_train_defense.gameObject.SetActive(true);
			}
			defense_level.text = string.Format("{0}: {1} {2} {3}", Localization.Get("Level"), data.defense_level, Localization.Get("in"), data.defense_level_max);

			// Gold is shown whenever its price is above 0; otherwise the silver price is shown,
			// even when it is also 0.
			strength_price_icon.sprite2D = data.strength_price_gold > 0 ? gold_icon : silver_icon;
			defense_price_icon.sprite2D = data.defense_price_gold > 0 ? gold_icon : silver_icon;
			health_price_icon.sprite2D = data.health_price_gold > 0 ? gold_icon : silver_icon;

			strength_price.text = data.strength_price_gold > 0 ? data.strength_price_gold.ToString() : data.strength_price_silver.ToString();
			defense_price.text = data.defense_price_gold > 0 ? data.defense_price_gold.ToString() : data.defense_price_silver.ToString();
			health_price.text = data.health_price_gold > 0 ? data.health_price_gold.ToString() : data.health_price_silver.ToString(); 

			SetNumPosition(strength_price, strength_price_icon);
			SetNumPosition(defense_price, defense_price_icon);
			SetNumPosition(health_price, health_price_icon);

            // Null leaves the screen silent, so refreshes that carry no training result play no
            // sound.
            if (data.success != null) {
                if (data.success == true) {
                    sound_success.Play();
                } else {
                    sound_fail.Play();
                }
            }

            // Storing the data keeps Set() from hiding the rows on later calls.
            panel_data = data;
		}

		void Start () {
			EventDelegate.Add(Button_close.onClick, delegate() {
				ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
			});

			EventDelegate.Add(Button_train_strength.onClick, delegate() {
				UpgradeStrength();
			});

			EventDelegate.Add(Button_train_health.onClick, delegate() {
				UpgradeHealth();
			});

			EventDelegate.Add(Button_train_defense.onClick, delegate() {
				UpgradeDefense();
			});
		}

		void Update () {
			
		}

		/// <summary>
		/// Pins both edges of the price label to the icon's right edge, the left edge at offset 0
		/// and the right at the label's current width, so the number sits just right of the icon at
		/// its present width. ResetAnchors and UpdateAnchors apply the new anchor settings now.
		/// </summary>
		void SetNumPosition(UILabel Label_num, UI2DSprite Spr_ico) {
			Label_num.leftAnchor.target = Label_num.rightAnchor.target = Spr_ico.transform;
			Label_num.leftAnchor.relative = Label_num.rightAnchor.relative = 1.0f; 
			Label_num.leftAnchor.absolute = 0;
			Label_num.rightAnchor.absolute = Label_num.width;
			Label_num.ResetAnchors();
			Label_num.UpdateAnchors();

		}


		/// <summary>
		/// Each train button sends SendTrain with a lowercase stat name; labels on this screen
		/// change only when Set(PanelData) is called again.
		/// </summary>
		public void UpgradeStrength() {
			ActionManager.Request<TrainingRequest>().SendTrain("strength");
		}

		public void UpgradeHealth() {
			ActionManager.Request<TrainingRequest>().SendTrain("health");
		}

		public void UpgradeDefense() {
			ActionManager.Request<TrainingRequest>().SendTrain("defense");
		}


	}
}
