/*
 * Drives one main-menu location button that counts down its location's cooldown and changes its
 * look when the cooldown ends. Set starts a countdown from a given number of seconds. While the
 * countdown runs, Update rereads the matching Player cooldown once a second and passes it to
 * SetCooldownValue. SetCooldownValue plays a sound once on expiry, resizes the shadow, and
 * switches between the countdown and, for the dragon location, an open-dragon caption.
 * ShowCooldownTooltip reacts to a tap by showing the remaining time or, for travel, queueing a
 * travel request.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Tooltip;
using GameCore.Tools;


using GameCore.UI.Fight;

namespace GameCore.UI.MainMenu
{
	public class UIMainMenu_button : MonoBehaviour
	{
		public enum LocationType{
			Lair=0,
			Arena=1,
			Travel=2,
			Dragon=3,
			Other=4
		}
		public LocationType thisLocationType = LocationType.Lair;
		
		public UILabel name_label;
		public UILabel cooldown;
		public UI2DSprite cooldown_root;
		
		public GameObject OpenDragonText;
		
		public UI2DSprite shadow;

		public Color NameColor;
		public bool is_traveling = false;
		
		int timer = 0;
		float last_update;
		bool cooldown_active;
		
		System.DateTime systemTimer = default(System.DateTime);

		public void Set(int timer)
		{
			LogIt("timer = "+timer);
			// Only a positive timer starts the countdown; Update does nothing while
			// cooldown_active is false.
			cooldown_active = timer > 0;
			last_update = UnityEngine.Time.realtimeSinceStartup;
			this.timer = timer;
			systemTimer = System.DateTime.Now;
			
			SetCooldownValue(timer);
		}
		
		public bool IsCooldown
		{
			get{ return cooldown_active; }
		}
		public void ShowCooldownTooltip()
		{
			
			// Travel queues a travel request instead of showing a tooltip, and Other does nothing.
			if(thisLocationType == LocationType.Travel)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Travel);
			}
			else if(thisLocationType == LocationType.Lair)
			{
				UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.tooltip_wakeUp_descr, name_label.text, StringTools.SecondsToCooldown(Player.cooldownLair.cooldown)));
			}
			else if(thisLocationType == LocationType.Arena)
			{
				UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.tooltip_wakeUp_descr, name_label.text, StringTools.SecondsToCooldown(Player.cooldownArena)));
			}
			else if(thisLocationType == LocationType.Dragon)
			{
				UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.tooltip_wakeUp_descr, name_label.text, StringTools.SecondsToCooldown(Player.cooldownDragon)));
			}
		}
		private void OnEnable()
		{
			// Zeroing the timer makes the immediate Update call refresh at once if a countdown is
			// running, instead of a second after the button reappears.
			timer_1_sec = 0;
			Update();
		}
		
		float timer_1_sec = 1f;
		void Update () {
			
			
			if(cooldown_active)
			{
				
				timer_1_sec -= Time.deltaTime;
				
				if(timer_1_sec <= 0)
				{
					
					// Adding 1 keeps the fractional overshoot so ticks don't drift. Other has no
					// case and is never refreshed here.
					timer_1_sec += 1;
					
					switch (thisLocationType)
					{
					
						case LocationType.Arena:
					
							SetCooldownValue(Player.cooldownArena);
					
							break;
					
						case LocationType.Lair:
					
							SetCooldownValue(Player.cooldownLair.cooldown);
					
							break;
					
						case LocationType.Travel:
					
							SetCooldownValue(Player.cooldownTravel.cooldown);
					
							break;
					
						case LocationType.Dragon:
					
							SetCooldownValue(Player.cooldownDragon);
					
							break;
					
					}
						
				}
				
			}
			
		}
		
		void SetCooldownValue(int value)
		{
			
			// Runs once per countdown: the flag is cleared here, so the sound and the dragon
			// switch happen only on the first call that sees zero or less.
			if(cooldown_active && value <= 0)
			{
				
				cooldown_active = false;
				AudioManager.PlaySound(AudioManager.SoundList.ActionAvailible);
			
				if(thisLocationType == LocationType.Dragon)
				{
					
					
					
					if(Player.openDragon > 0)
					{
						
						cooldown_root.gameObject.SetActive(false);
						OpenDragonText.SetActive(true);
						
						
						
						// Replacing value with the open-dragon time sends a positive openDragon
						// into the else branch below, which shows the open caption instead of
						// hiding everything.
						value = Player.openDragon;
						
						
						ActionManager.Instance.State.GetSceneComponent<UIBackground>().DragonAnimation.transform.Find("Door").gameObject.SetActive(true);
						
						name_label.text = ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().NameDragon;
						name_label.color = NameColor;
						
					}
					else
					{
						OpenDragonText.SetActive(false);
						cooldown_root.gameObject.SetActive(false);
						
						name_label.text = I2.Loc.ScriptLocalization.mainscreen_builds_dragon;
						name_label.color = NameColor;
						
						ActionManager.Instance.State.GetSceneComponent<UIBackground>().DragonAnimation.transform.Find("Door").gameObject.SetActive(false);
					}
					
				}
			
			}
			
			 
			
			if(value <= 0)
			{
				// Arena keeps the large shadow in both states; the other locations shrink theirs
				// when no cooldown is shown.
				if(thisLocationType == LocationType.Arena)
				{
					shadow.GetComponent<UI2DSprite>().bottomAnchor.absolute = -100;
					shadow.GetComponent<UI2DSprite>().leftAnchor.absolute = -100;
					shadow.GetComponent<UI2DSprite>().rightAnchor.absolute = 100;
				}
				else
				{
					shadow.GetComponent<UI2DSprite>().bottomAnchor.absolute = -68;
					shadow.GetComponent<UI2DSprite>().leftAnchor.absolute = -85;
					shadow.GetComponent<UI2DSprite>().rightAnchor.absolute = 85;
				}
				
				if(thisLocationType == LocationType.Dragon && OpenDragonText != null)
				{
					
					OpenDragonText.SetActive(false);
					
				}
				
				cooldown_root.gameObject.SetActive(false);
			}
			else
			{
				
				shadow.GetComponent<UI2DSprite>().bottomAnchor.absolute = -100;
				shadow.GetComponent<UI2DSprite>().leftAnchor.absolute = -100;
				shadow.GetComponent<UI2DSprite>().rightAnchor.absolute = 100;
				
				if(thisLocationType == LocationType.Dragon)
				{
					// The open-dragon caption wins once the dragon cooldown is over or a
					// clan-dragon step is under way. Its time comes from Player.openDragon, not
					// from value.
					if(Player.cooldownDragon <= 0 || UIClanDragonV2.currentStep > 0)
					{
						
						name_label.text = ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().NameDragon;
						name_label.color = NameColor;
						
						cooldown_root.gameObject.SetActive(false);
						OpenDragonText.SetActive(true);
						
						OpenDragonText.GetComponent<UILabel>().text = 
						
							string.Format(
								I2.Loc.ScriptLocalization.main_timeLeft, " " + GameCore.Tools.StringTools.SecondsToCooldown(Player.openDragon)
								);
						
						
					}
					else
					{
						
						if(OpenDragonText != null)
						{
						
							OpenDragonText.SetActive(false);
						
						}
						
						cooldown_root.gameObject.SetActive(true);
						cooldown.text = StringTools.SecondsToTwoCount(Player.cooldownDragon);
						
					}
				}
				else
				{
					
					if(OpenDragonText != null)
					{
						
						OpenDragonText.SetActive(false);
						
					}
					
					cooldown_root.gameObject.SetActive(true);
				cooldown.text = StringTools.SecondsToTwoCount(value);
				}
			}
		}
		void LogIt(string txt) {
		}
	}
}
