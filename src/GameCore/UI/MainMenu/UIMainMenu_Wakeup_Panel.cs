/*
 * Runs the wake-up panel, which lets the player pay gems to end running location cooldowns, either
 * once or as a multi-time automatic wake-up. Show stores the maximum cost and the auto-wake count
 * from the menu data. UpdateCooldown then reads the Player cooldowns, prices them through
 * CalculateWakeUpCost and fills the timer and message rows. Update repeats UpdateCooldown once a
 * second, and the panel hides itself when every counted cooldown has run out. The table height is
 * recomputed after anything that can show or hide the dragon block or the auto-wake button.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.CommonPanel;
using I2.Loc;
using GameCore.UI.Fight;
using GameCore.Tools.Memory;
using GameCore.Tools;

namespace GameCore.UI.MainMenu
{
	public class UIMainMenu_Wakeup_Panel : MonoBehaviour
	{
		public GameObject DragonBlock;
		public UI2DSprite BlackBack;
		public UILabel[] timer_labels;
		public UILabel[] message_labels;
		
		public UILabel price_label;
		public GameObject button_wakeup;
		public GameObject button_wakeup_disabled;
		
		public GameObject button_autoWakeup;
		public UILabel label_autoWakeupDescription;

		public UILabel reason_label;
		
		/// <summary>
		/// Seconds accumulated since the last once-a-second refresh in Update.
		/// </summary>
		float timer;
		int l_lair_timer;
		int l_arena_timer;
		int l_travel_timer;
		int l_dragon_timer;
		int l_wakeup_cost_max;
		
		int l_last_update;

		int price_value;

        public static UIReward_v4.PanelData autoWakeUpDragonReward = null;

		int autoWakeUp_price;
		
		/// <summary>
		/// Number of automatic wake-ups offered by the menu data. Above zero, prices are multiplied
		/// by it and the auto-wake button replaces the plain one.
		/// </summary>
		int autoWakeUpTimes = -1;
		
		/// <summary>
		/// For each auto-wake: the arena battles, lair hours and underground hours granted, used
		/// only to build the description text.
		/// </summary>
		const int autoWake_ArenaCount = 7;
		const int autoWake_LairCount = 2;
		const int autoWake_UndergroundCount = 2;
		
		Vector2 AutoWakeUpAnchors = new Vector2(8f, 113f);

		public void Show(UIMainMenu.PanelData data)
		{
			Show(data, false);
		}

		public void Show(UIMainMenu.PanelData data, bool isDontShow)
		{
			l_wakeup_cost_max = data.wakeup_cost_max;
			// Both values are stored before CalculateWakeUpCost runs, because it reads them from
			// fields rather than taking them as arguments.
			autoWakeUpTimes = data.autoWakeupTimes;
			
			bool can_wakeup = data.wakeup_cost != 0 && data.wakeup_cost_max != 0;
			Show(CalculateWakeUpCost(), can_wakeup, data.wakeup_cost_max, data.last_update, data.autoWakeupTimes, isDontShow, data.wakeup_message);
		}
		void Show(int price, bool can_wakeup, int wakeup_cost_max, int last_update, int dataAutoWakeUpTimes, bool isDontShow, string message)
		{
			// The passed flag is replaced here: wake-up is offered exactly when the data carries
			// no message. Otherwise the stored maximum cost is zeroed, so later price calculations
			// start from 0 gems before the minimum of 1 applies.
			can_wakeup = message == null;
			
			if (!can_wakeup) {
				price = 0;
				wakeup_cost_max = 0;
			}

			l_wakeup_cost_max = wakeup_cost_max;

			UpdateCooldown();
			
			UIMainMenu ActHome = ActionManager.Instance.State.GetSceneComponent<UIMainMenu>();
			
			GeneralPrefs.SetObjActive(button_wakeup, can_wakeup);
			// Set after UpdateCooldown, so this overrides what SetAutoWakeUpCost decided from the
			// cost alone. When the auto button is shown, the single wake-up button is hidden.
			GeneralPrefs.SetObjActive(button_autoWakeup, can_wakeup && dataAutoWakeUpTimes > 0);
			
			if(button_autoWakeup.activeSelf) GeneralPrefs.SetObjActive(button_wakeup, false);


			GeneralPrefs.SetObjActive(reason_label.gameObject, message != null);
			if(message != null) {
				reason_label.text = message;
			}

			// With isDontShow, the values and buttons are refreshed without activating the panel
			// or fading the resource bar.
			if(!isDontShow) {
				GeneralPrefs.SetObjActive(gameObject, true);

				if(!UIReward_v4.isRewardActive)
					ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetShowResourcesFade(0.5f);
			}


			// Runs last because the height depends on the dragon block and auto button visibility
			// set above.
			UpdateTableHeight();
			
		}
		
		public void RenewWakeUpCost()
		{
			
			// Called for its side effects on the labels and stored prices; the returned value is
			// dropped.
			CalculateWakeUpCost();
			
		}
		int CalculateWakeUpCost()
		{
			int gem_max = l_wakeup_cost_max;
			
			// Two hours in seconds: a cooldown of that length costs the full wakeup_cost_max.
			float total_cooldown = 2 * 3600F;
			
			int cur_cooldown = 0;
			
			// The dragon cooldown counts toward the price only while dragon_OpenCooldown is set;
			// the travel cooldown never does.
			if(ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().dragon_OpenCooldown)
			{
				
				cur_cooldown = Mathf.Max(
					
					new int[]
					{
						Player.cooldownArena, 
						Player.cooldownLair.cooldown,
						Player.cooldownDragon
					}
				
				);
				
			}
			else
			{
			
				cur_cooldown = Mathf.Max(
					
					new int[]
					{
						Player.cooldownArena, 
						Player.cooldownLair.cooldown,
					}
				
				);
				
			}
			
			float timeLeft = cur_cooldown;
			
			// The price scales with the longest cooldown and rounds up. With a maximum of 20 and
			// 1800 s left, 1800 / 7200 * 20 = 5 gems. Cooldowns over two hours cost more than the
			// maximum.
			int gemCount = Mathf.CeilToInt((timeLeft / total_cooldown) * gem_max);
			
			// In auto mode, the price for all wake-ups goes to the auto button and the clock
			// labels, and price_value keeps its previous value.
			if(autoWakeUpTimes > 0) {
				SetAutoWakeUpCost(gemCount * autoWakeUpTimes);
				autoWakeUp_price = gemCount * autoWakeUpTimes;
				
				UIMainMenu.inst.L_clock_price_1.text =
					UIMainMenu.inst.L_clock_price_2.text = (gemCount * autoWakeUpTimes).ToString();
			} else {
				price_value = gemCount;
				
				UIMainMenu.inst.L_clock_price_1.text =
					UIMainMenu.inst.L_clock_price_2.text =  gemCount.ToString();
			}
			
			// The returned price is at least 1 even when nothing is on cooldown, while the clock
			// labels above can show 0.
			return gemCount > 0 ? gemCount : 1;
		}
		private void SetAutoWakeUpCost(int cost)
		{
			GeneralPrefs.SetObjActive(button_autoWakeup, cost > 0);
			
			if (cost > 0)
			{
				// Expects the first child to have a "Value" label and an FENNOVO_WidgetPositioner.
				Transform FirstButton = button_autoWakeup.transform.GetChild(0);
				FirstButton.Find("Value").GetComponent<UILabel>().text = cost.ToString();
				
				FirstButton.GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();
				
				
				// With autoWakeUpTimes 3, this gives 21 battles, 6 lair hours, 6 underground hours
				// and, if the dragon block is visible, 3 dragon hours.
				int countOfBattles = autoWake_ArenaCount * autoWakeUpTimes;
				int countOfLairHours = autoWake_LairCount * autoWakeUpTimes;
				int countOfUndergroundHours = autoWake_UndergroundCount * autoWakeUpTimes;
				// DragonBlock visibility is whatever UpdateDragonCooldown last set, because
				// UpdateCooldown prices before it refreshes the dragon block.
				int countOfDragonHours = DragonBlock.activeSelf ? autoWakeUpTimes : 0;


				// Battles use two plural forms and underground hours three; lair and dragon hours
				// are inserted as bare numbers.
				string countOfBattles_str = string.Format(StringTools.GetCorrectNumberDescription(countOfBattles, ScriptLocalization.numeric_countBattles_1, ScriptLocalization.numeric_countBattles_many), countOfBattles.ToString());
				string countOfLairHours_str = countOfLairHours.ToString();
				string countOfDragonHours_str = countOfDragonHours > 0 ? countOfDragonHours.ToString() : string.Empty;
				string countOfUndergroundHours_str = string.Format(StringTools.GetCorrectNumberDescription(countOfUndergroundHours, ScriptLocalization.numeric_countHours_1, ScriptLocalization.numeric_countHours_2, ScriptLocalization.numeric_countHours_many), countOfUndergroundHours.ToString());

				// The dragon template takes four arguments and the plain one three, so dragon
				// hours are left out entirely when there are none.
				if(countOfDragonHours_str.Length > 0)
				{
					label_autoWakeupDescription.text = string.Format(
						
						ScriptLocalization.mainscreen_wakeup_descrWithDragon, 
						new object[] { countOfBattles_str, countOfDragonHours_str, countOfLairHours_str, countOfUndergroundHours_str });
				}
				else
				{
					label_autoWakeupDescription.text = string.Format (ScriptLocalization.mainscreen_wakeup_descr, countOfBattles_str, countOfLairHours_str, countOfUndergroundHours_str);
				}
			}
			
			UpdateTableHeight();
		}
		
		void UpdateTableHeight()
		{
			// Base height, plus 120 for the dragon block, 50 more when its Bottom part is visible,
			// and 70 for the auto-wake button.
			int defaultHeight = 500;


			Vector2 localAutoWakeUpAnchors = AutoWakeUpAnchors;
			
			if(DragonBlock.activeSelf)
			{
				
				defaultHeight += 120;
				
				if(DragonBlock.transform.Find("Bottom").gameObject.activeSelf)
				{
					
					defaultHeight += 50;
					
				}
				
			}
			
			if(button_autoWakeup.activeSelf)
			{
				
				defaultHeight += 70;
				localAutoWakeUpAnchors += Vector2.one * 70;

			}
			
			
			BlackBack.GetComponent<UI2DSprite>().height = defaultHeight;
			
			// Sets y to -50 plus half the height: with all parts shown, the height is 740 and y is
			// 320.
			BlackBack.transform.localPosition = Vector3.up * (-50f + 0.5f * defaultHeight);
		}
		public void Hide()
		{
			GeneralPrefs.SetObjActive(gameObject, false);
			ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().SetHideResourcesFade(0.5f);
		}
		public void WakeUp()
		{
			// Returns without sending anything when CanPay rejects the single wake-up price.
			if(!PaymentVerificator.CanPay(price_value, 0, 0)) return;
			
			ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_WakeUp);

			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			AudioManager.PlaySound(AudioManager.SoundList.Cooldown);
			Hide();
		}
		
		public void AutoWakeUp()
		{
			if(!PaymentVerificator.CanPay(autoWakeUp_price, 0, 0))
			{
				Debug.Log("ERROR = No Eniugh Money");
				return;
			}
			
			
			if(autoWakeUpTimes == 0)
			{
				Debug.Log("ERROR = No autoWakeUpTimes");
				return;
			}
            // The request flag is true only for more than one wake-up. Unlike WakeUp, the panel
            // stays open after this request.
            ActionManager.RequestAdd(()=>{
                ActionManager.Request<MainMenuRequest>().SendAutoWakeUp(autoWakeUpTimes > 1);
            }, "AutoWakeUp");
			
			
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			

		}
		
		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			Hide();
		}
		
		public static void ForceUpdateValues()
		{
			
			UIMainMenu.inst.ShowWakeUpPanel();
		}
		
		void UpdateCooldown()
		{
			
			
			l_lair_timer = Player.cooldownLair.cooldown;
			l_arena_timer = Player.cooldownArenaAll;
			l_travel_timer = Player.cooldownTravel.cooldown;
			l_dragon_timer = Player.cooldownDragon;

			price_label.text = CalculateWakeUpCost().ToString();
			price_label.transform.parent.GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();

			// Re-hides the single wake-up button whenever the auto-wake button is visible, since
			// CalculateWakeUpCost above may have just changed that button.
			if (button_wakeup.gameObject.activeSelf) {
				GeneralPrefs.SetObjActive(button_wakeup.gameObject, !button_autoWakeup.gameObject.activeSelf);	
			}

			// The second condition is the body of the first. The panel hides when lair, arena and
			// travel are all done and the dragon cooldown is either done or not counted.
			if(l_lair_timer <= 0 && l_arena_timer <= 0 && l_travel_timer <= 0)
			if((ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().dragon_OpenCooldown && l_dragon_timer <= 0) ||
			   !ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().dragon_OpenCooldown)
			{
				
				Hide();
				
			}
			
			timer_labels[0].text = StringTools.SecondsToCooldownExpanded(l_lair_timer);
			// A formatted timer longer than three characters is treated as still running; shorter
			// text selects the location's own opened message.
			if(timer_labels[0].text.Length > 3)
			{
				
				message_labels[0].text = string.Format(ScriptLocalization.mainscreen_wakeup_location_closed, ScriptLocalization.Get("mainscreen.builds.lair.wakeupscreen"));
				
			}
			else
			{
				
				message_labels[0].text = string.Format(ScriptLocalization.mainscreen_wakeup_location_opened_M, ScriptLocalization.Get("mainscreen.builds.lair.wakeupscreen"));
				
			}
			
			
			
			
			timer_labels[1].text = StringTools.SecondsToCooldownExpanded(l_arena_timer);
			if(timer_labels[1].text.Length > 3)
			{
				
				message_labels[1].text = string.Format(ScriptLocalization.mainscreen_wakeup_location_closed, ScriptLocalization.Get("mainscreen.builds.arena.wakeupscreen"));
				
			}
			else
			{
				
				message_labels[1].text = string.Format(ScriptLocalization.mainscreen_wakeup_location_opened_W, ScriptLocalization.Get("mainscreen.builds.arena.wakeupscreen"));
				
			}
			
			
			
			
			timer_labels[2].text = StringTools.SecondsToCooldownExpanded(l_travel_timer);
			if(timer_labels[2].text.Length > 3)
			{
				
				message_labels[2].text = string.Format(ScriptLocalization.mainscreen_wakeup_location_closed, ScriptLocalization.Get("mainscreen.builds.underground.wakeupscreen"));
				
			}
			else
			{
				
				message_labels[2].text = string.Format(ScriptLocalization.mainscreen_wakeup_location_opened_N, ScriptLocalization.Get("mainscreen.builds.underground.wakeupscreen"));
				
			}
			
			UpdateDragonCooldown();
			
		}
		
		void UpdateDragonCooldown()
		{
			
			// The dragon row is shown only when the menu has a dragon name and the last menu data
			// does not mark the dragon dead. Otherwise the rest of this method is skipped.
			GeneralPrefs.SetObjActive(DragonBlock, UIMainMenu.inst.NameDragon.Length > 0 && !UIMainMenu.lastPanelData.isDragonDead);
			
			
			
			if(!DragonBlock.activeSelf) return;
			
			
			
			
			timer_labels[3].text = StringTools.SecondsToCooldownExpanded(l_dragon_timer);
			
			bool has_dragon = Player.dragonId > 0;
			
			// While running, dragon_OpenCooldown picks the closed message; otherwise the opened
			// message gets a time-left suffix. When not running, the clan-dragon closed text is
			// shown.
			if(timer_labels[3].text.Length > 3)
			{
				
				if(ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().dragon_OpenCooldown)
				{	
				
					
					message_labels[3].text = string.Format(
					
						ScriptLocalization.mainscreen_wakeup_location_closed, 
						ScriptLocalization.Get("mainscreen.builds.dragon.wakeupscreen")
					
					);
					
				}
				else
				{
					message_labels[3].text = string.Format(
					
						ScriptLocalization.mainscreen_wakeup_location_opened_W, 
						ScriptLocalization.Get("mainscreen.builds.dragon.wakeupscreen")
					) + ". " + string.Format(ScriptLocalization.main_timeLeft, ":");
					
				
				}
				
			}
			else
			{
				
				message_labels[3].text = ScriptLocalization.clan_dragon_closed;
				
			}
			
			
			// A dragonId above 0 shows the name, the HP bar and the dragon icon, and lengthens the
			// block through its bottom anchor. Without a dragon, the generic icon shows.
			GeneralPrefs.SetObjActive(DragonBlock.transform.Find("Bottom"), has_dragon);
			GeneralPrefs.SetObjActive(DragonBlock.transform.Find("Top/icon_3"), has_dragon);
			GeneralPrefs.SetObjActive(DragonBlock.transform.Find("Top/icon_2"), !has_dragon);
			
			DragonBlock.GetComponent<UIWidget>().bottomAnchor.absolute = has_dragon ? -170 : -127;
			
			float new_anchor = has_dragon ? 2f : -5f;
			
			if(has_dragon)
			{				
				
				// Icons and colors are indexed by dragonId, so the collections need an entry for
				// each id that reaches Player.dragonId.
				DragonBlock.transform.Find("Top/icon_3").GetComponent<UI2DSprite>().sprite2D = IconCollection.inst.clan_dragons_icons[Player.dragonId];



				UILabel dragon_name = DragonBlock.transform.Find("Bottom/Label").GetComponent<UILabel>();
				dragon_name.text = Player.dragonName + ":";
				dragon_name.color = IconCollection.inst.clan_dragons_colors[Player.dragonId];

				dragon_name = dragon_name.transform.Find("Value").GetComponent<UILabel>();
				dragon_name.text = Player.dragonHp.ToString() + " / " + Player.dragonHpMax.ToString();
				dragon_name.color = IconCollection.inst.clan_dragons_colors[Player.dragonId];
				
				// Float division, so the bar fills from 0 to 1 as dragonHp rises to dragonHpMax.
				DragonBlock.transform.Find("Bottom/progress").GetComponent<UIProgressBar>().value = (float)Player.dragonHp / (float)Player.dragonHpMax;
				
			}
			
		}

		void Update()
		{
			
			
			timer += UnityEngine.Time.deltaTime;
			// Subtracting 1 instead of resetting keeps the leftover fraction, so refreshes stay on
			// a one-second rhythm even with uneven frame times.
			if (timer >= 1) {
				timer -= 1;
				
				UpdateCooldown();
			}
			
			
			
			
		}
		
		
		
		
	}
}
