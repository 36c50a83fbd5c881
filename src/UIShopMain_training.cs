/*
 * Drives the shop's training panel: three tabs for strength, health and defense, stacked
 * vertically, each showing level, bonus value, sale badge and an upgrade price button. Awake wires
 * each button to a payment check and an upgrade request for its stat. Init fills all three tabs
 * from a training data object, stores the prices those handlers read, and plays level-up
 * animations when a stat's level rose since the previous Init. Par[0], Par[1] and Par[2] are
 * always read as strength, health and defense. The previous data lives in training_data_last,
 * which OnDisable clears, so the first Init after the panel is shown never animates.
 */
using UnityEngine;

public class UIShopMain_training : MonoBehaviour {
	//cached components -----
	public GameObject Tab_str;
	public GameObject Tab_health;
	public GameObject Tab_def;

	/// <summary>
	/// Local y of the top tab; each following tab sits below the previous one by that tab's height
	/// plus V_padding.
	/// </summary>
	public float V_y_start;
	public float V_padding = 5.0f;
	public UILabel Description;
	/// <summary>
	/// Data from the last Init while the panel stayed enabled; null means there is no baseline for
	/// the level comparison.
	/// </summary>
	GameCore.UI.ShopMain.UIShopMain.SetTriningData training_data_last;

	/// <summary>
	/// Written by Init and read by the click handlers from Awake, so a click before the first Init
	/// sees zero prices.
	/// </summary>
	private int gold_need_strength;
	private int gold_need_health;
	private int gold_need_defense;

	private int silver_need_strength;
	private int silver_need_health;
	private int silver_need_defense;

	/// <summary>
	/// Dropping the previous data makes the next Init treat its data as fresh, with no level-up
	/// animation.
	/// </summary>
	void OnDisable() {
		training_data_last = null;
	}

	/// <summary>
	/// Clearing each onClick first leaves the delegate added here as the button's only handler.
	/// </summary>
	void Awake() {
		//strength button pressed
		Tab_str.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick.Clear();
		// If CanPay fails the click does nothing more. Otherwise a success sound plays when gold
		// and silver both cover the price, or error sounds when they don't, and the "strength"
		// upgrade request is queued either way; the health and defense handlers below follow the
		// same pattern.
		EventDelegate.Add(Tab_str.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick, delegate() {
			if(!GameCore.Tools.PaymentVerificator.CanPay(gold_need_strength, silver_need_strength, 0)) return;
			if (GameCore.Data.Player.gold >= gold_need_strength  && GameCore.Data.Player.silver >= silver_need_strength) {
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.TrainParams);
			} else {
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.LoginError);
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick, 0.1f);
			}
			GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.Shop_Training_Upgrade, "strength");
		});

		//health button pressed
		Tab_health.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick.Clear();
		EventDelegate.Add(Tab_health.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick, delegate() {
			if(!GameCore.Tools.PaymentVerificator.CanPay(gold_need_health, silver_need_health, 0)) return;
			if (GameCore.Data.Player.gold >= gold_need_health  && GameCore.Data.Player.silver >= silver_need_health) {
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.TrainParams);
			} else {
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.LoginError);
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick, 0.1f);
			}
			GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.Shop_Training_Upgrade, "health");
		});

		//defense button pressed
		Tab_def.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick.Clear();
		EventDelegate.Add(Tab_def.transform.Find("Button").GetComponent<FENNOVO_ExtraButton>().onClick, delegate() {
			if(!GameCore.Tools.PaymentVerificator.CanPay(gold_need_defense, silver_need_defense, 0)) return; 
			if (GameCore.Data.Player.gold >= gold_need_defense  && GameCore.Data.Player.silver >= silver_need_defense) {
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.TrainParams);
			} else {
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.LoginError);
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick, 0.1f);
			}
			GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.Shop_Training_Upgrade, "defense");
		});
	}
	void Update () {
	}


	public void Init(GameCore.UI.ShopMain.UIShopMain.SetTriningData training_data) {
		if(!gameObject.activeSelf) { 
			gameObject.SetActive(true);
		}
		//start values
		var v_y = V_y_start;
		// This first pass sets button visibility from id alone and picks the description text; the
		// per-tab checks further down have the final say on the buttons.
		if(training_data.id > -1) {
			GameCore.Data.GeneralPrefs.SetObjActive(Tab_str.transform.Find("Button").gameObject, false);
			GameCore.Data.GeneralPrefs.SetObjActive(Tab_health.transform.Find("Button").gameObject, false);
			GameCore.Data.GeneralPrefs.SetObjActive(Tab_def.transform.Find("Button").gameObject, false);
			Description.text = I2.Loc.ScriptLocalization.shop_training_descr;
		}	
		else {
			GameCore.Data.GeneralPrefs.SetObjActive(Tab_str.transform.Find("Button").gameObject, true);
			GameCore.Data.GeneralPrefs.SetObjActive(Tab_health.transform.Find("Button").gameObject, true);
			GameCore.Data.GeneralPrefs.SetObjActive(Tab_def.transform.Find("Button").gameObject, true);
			Description.text = I2.Loc.ScriptLocalization.shop_training_descrYour;
		}

		//--- Tab_str
		InitTab(Tab_str, training_data.Par[0], v_y);
		// InitTab has already moved the tab to v_y and shown or hidden its button from the price.
		gold_need_strength = training_data.Par[0].price.gold;
		silver_need_strength = training_data.Par[0].price.silver;
		// In NGUI markup "[-]" closes the most recent color tag, placed here before the "+value"
		// part.
		Tab_str.transform.Find("Label_1").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.main_stats_strength + " [-]+" + training_data.Par[0].value.ToString();
		GameCore.Data.GeneralPrefs.SetObjActive((Tab_str.transform.Find("SaleBadge")), training_data.Par[0].isPromoSale);
		// With V_y_start 0, tab heights of 100 and V_padding 5, the tabs land at y 0, -105 and
		// -210.
		v_y = v_y - Tab_str.GetComponent<UIWidget>().height - V_padding;
		// Animates only when a previous Init exists and this stat's level is higher than before;
		// the color tweens are first retargeted to GreenLabelUp from the scene's UIShopMain.
		if(training_data_last != null && training_data.Par[0].level > training_data_last.Par[0].level) {
			Tab_str.transform.Find("progress_bg").Find("Label").GetComponent<TweenColor>().to = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<GameCore.UI.ShopMain.UIShopMain>().GreenLabelUp;
			Tab_str.transform.Find("Label_1").GetComponent<TweenColor>().to = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<GameCore.UI.ShopMain.UIShopMain>().GreenLabelUp; 
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_str.transform.Find("Label_1").GetComponent<TweenColor>());
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_str.transform.Find("Label_1").GetComponent<TweenScale>());
			Tab_str.transform.Find("Animation2_panel/Animation2").GetComponent<GameCore.UI.Animations.UpgradeAnima>().Play(); 
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_str.transform.Find("progress_bg").GetComponent<TweenScale>());
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_str.transform.Find("progress_bg").Find("Label").GetComponent<TweenColor>()); 
		}
		// Final say on the button: it is shown only when id is negative and the stat is below
		// level_max, even if the id pass or SetButtonBuy hid it. Otherwise it is hidden, and the
		// inner check passes because InitTab already made the tab active.
		if(training_data.id < 0 && training_data.Par[0].level != training_data.Par[0].level_max) { 
			GameCore.Data.GeneralPrefs.SetObjActive(Tab_str.transform.Find("Button").gameObject, true);
		}
		else {
			if(Tab_str.activeSelf) {
				GameCore.Data.GeneralPrefs.SetObjActive(Tab_str.transform.Find("Button").gameObject, false);
			}
		}


		//--- Tab_health
		InitTab(Tab_health, training_data.Par[1], v_y);
		// Health repeats the strength steps with Par[1], starting at the y left below the strength
		// tab.
		gold_need_health = training_data.Par[1].price.gold;
        silver_need_health = training_data.Par[1].price.silver;
		Tab_health.transform.Find("Label_1").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.main_stats_health + " [-]+" + training_data.Par[1].value.ToString();
		GameCore.Data.GeneralPrefs.SetObjActive((Tab_health.transform.Find("SaleBadge")), training_data.Par[1].isPromoSale);
		v_y = v_y - Tab_health.GetComponent<UIWidget>().height - V_padding;
		if(training_data_last != null && training_data.Par[1].level > training_data_last.Par[1].level) {
			Tab_health.transform.Find("progress_bg").Find("Label").GetComponent<TweenColor>().to = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<GameCore.UI.ShopMain.UIShopMain>().GreenLabelUp;
			Tab_health.transform.Find("Label_1").GetComponent<TweenColor>().to = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<GameCore.UI.ShopMain.UIShopMain>().GreenLabelUp;
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_health.transform.Find("Label_1").GetComponent<TweenColor>());
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_health.transform.Find("Label_1").GetComponent<TweenScale>());
			Tab_health.transform.Find("Animation2_panel/Animation2").GetComponent<GameCore.UI.Animations.UpgradeAnima>().Play();
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_health.transform.Find("progress_bg").GetComponent<TweenScale>());
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_health.transform.Find("progress_bg").Find("Label").GetComponent<TweenColor>());
		}
		if(training_data.id < 0 && training_data.Par[1].level != training_data.Par[1].level_max) {  
			GameCore.Data.GeneralPrefs.SetObjActive(Tab_health.transform.Find("Button").gameObject, true);
		}
		else {
			if(Tab_health.activeSelf) {
				GameCore.Data.GeneralPrefs.SetObjActive(Tab_health.transform.Find("Button").gameObject, false);
			}
		}


		//--- Tab_def
		InitTab(Tab_def, training_data.Par[2], v_y);
		// Defense repeats the same steps with Par[2].
		gold_need_defense = training_data.Par[2].price.gold;
        silver_need_defense = training_data.Par[2].price.silver;
		Tab_def.transform.Find("Label_1").GetComponent<UILabel>().text = I2.Loc.ScriptLocalization.main_stats_defense + " [-]+" + training_data.Par[2].value.ToString();
		GameCore.Data.GeneralPrefs.SetObjActive((Tab_def.transform.Find("SaleBadge")), training_data.Par[2].isPromoSale);
		v_y = v_y - Tab_def.GetComponent<UIWidget>().height - V_padding;
		if(training_data_last != null && training_data.Par[2].level > training_data_last.Par[2].level) {
			Tab_def.transform.Find("progress_bg").Find("Label").GetComponent<TweenColor>().to = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<GameCore.UI.ShopMain.UIShopMain>().GreenLabelUp;
			Tab_def.transform.Find("Label_1").GetComponent<TweenColor>().to = GameCore.Common.ActionManager.Instance.State.GetSceneComponent<GameCore.UI.ShopMain.UIShopMain>().GreenLabelUp;
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_def.transform.Find("Label_1").GetComponent<TweenColor>());
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_def.transform.Find("Label_1").GetComponent<TweenScale>());
			Tab_def.transform.Find("Animation2_panel/Animation2").GetComponent<GameCore.UI.Animations.UpgradeAnima>().Play();
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_def.transform.Find("progress_bg").GetComponent<TweenScale>());
			GameCore.Data.GeneralPrefs.PlayTweenAnimation(Tab_def.transform.Find("progress_bg").Find("Label").GetComponent<TweenColor>());
		}
		if(training_data.id < 0 && training_data.Par[2].level != training_data.Par[2].level_max) {  
			GameCore.Data.GeneralPrefs.SetObjActive(Tab_def.transform.Find("Button").gameObject, true);
		}
		else {
			if(Tab_def.activeSelf) {
				GameCore.Data.GeneralPrefs.SetObjActive(Tab_def.transform.Find("Button").gameObject, false);
			}
		}
		// Keeps a reference, not a copy, so the next level comparison only sees a rise when Init
		// gets a separate data object.
		training_data_last = training_data;
	}

	//функция инициализации отдельного расходника
	public void InitTab(GameObject Tab, GameCore.UI.ShopMain.UIShopMain.TrainingPar param, float V_y) {
		// Activates the tab and sets only its y, keeping x and z from the scene. It then
		// configures the price button and writes progress as level over maximum, such as "3/10".
		if(!Tab.activeSelf) {
			Tab.SetActive(true);
		}
		Tab.transform.localPosition = new Vector3(Tab.transform.localPosition.x, V_y, Tab.transform.localPosition.z);
		SetButtonBuy(param.price, Tab.transform.Find("Button"));
		Tab.transform.Find("progress_bg").Find("Label").GetComponent<UILabel>().text = param.level.ToString() + "/" + param.level_max.ToString();
	}
	/// <summary>
	/// Hides the button when both prices are zero. Otherwise gold is used whenever it is above
	/// zero, and silver only when gold is zero; the currency sprite comes from the UIShopMain on
	/// this object's parent.
	/// </summary>
	public void SetButtonBuy(GameCore.UI.ShopMain.UIShopMain.PriceClass price, Transform Button) {
		//check if button object was configured for consubable
		//null? hide
		if(price.gold == 0 && price.silver == 0) {
			if(Button.gameObject.activeSelf) Button.gameObject.SetActive(false);
			return;
		}  
		//present? show
		if(!Button.gameObject.activeSelf) Button.gameObject.SetActive(true);
		if(price.gold > 0) {	
			//по золоту
			Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = 
				transform.parent.GetComponent<GameCore.UI.ShopMain.UIShopMain>().Spr_gold;
			Button.Find("Positioner").Find("Label").GetComponent<UILabel>().text = price.gold.ToString();
			// A positive old price is shown struck through, using "Positioner 2" and "Spr_line",
			// and the plain "Label" is hidden; without an old price, those two are hidden and the
			// plain label is shown.
			if(price.old_gold > 0) {
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, true);
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, true);
				Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = 
					transform.parent.GetComponent<GameCore.UI.ShopMain.UIShopMain>().Spr_gold;
				Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_gold.ToString();
			}
			else {
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, true);
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, false);
			}
		}
		else {
			//по серебру
			Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = 
				transform.parent.GetComponent<GameCore.UI.ShopMain.UIShopMain>().Spr_silver;
			Button.Find("Positioner").Find("Label").GetComponent<UILabel>().text = price.silver.ToString();
			if(price.old_silver > 0) {
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, true);
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, true);
				Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = 
					transform.parent.GetComponent<GameCore.UI.ShopMain.UIShopMain>().Spr_silver;
				Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_silver.ToString();
			}
			else {
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Label").gameObject, true);
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Positioner 2").gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(Button.Find("Spr_line").gameObject, false);
			}
		}
		// Both positioners are refreshed after the sprite and text changes so their layout fits
		// the new widths; "Positioner 2" is refreshed even while hidden.
		Button.Find("Positioner").GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();
		Button.Find("Positioner 2").GetComponent<RIU_widget_positioner>().UpdatePos();
	}
}	
