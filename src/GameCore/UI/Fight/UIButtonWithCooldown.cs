/*
 * Disables a set of buttons for cooldown seconds after any of them is clicked and shows the
 * rounded seconds left on every counter label. Update ticks the countdown only while time remains.
 * SetState(false) zeroes it and keeps every button disabled with empty labels until
 * SetState(true).
 */
using UnityEngine;

namespace GameCore.UI.Fight
{
	public class UIButtonWithCooldown : MonoBehaviour 
	{
		public UIButton[] buttons;
		public UILabel[] cooldown_counters;

		public float cooldown = 2.0F;
		private float cooldown_value;
		private bool is_active = true;

		public void SetState(bool value)
		{
			is_active = value;
			UpdateCooldown();
		}

		void Awake()
		{
			if(buttons != null)
			{
				foreach(UIButton b in buttons)
				{
					b.onClick.Add(new EventDelegate(OnButtonClick));
				}
			}
		}

		void Update()
		{
			if(cooldown_value > 0)
			{
				UpdateCooldown();
			}
		}

		void OnEnable()
		{
			// Enabling and disabling drop any pending cooldown, so the buttons become clickable
			// again at once if active.
			cooldown_value = 0;
			UpdateCooldown();
		}

		void OnDisable()
		{
			cooldown_value = 0;
			UpdateCooldown();
		}

		public void OnButtonClick()
		{
			cooldown_value = cooldown;
			UpdateCooldown();
		}

		private void UpdateCooldown()
		{
			if(is_active)
			{
				// Every call subtracts one frame's deltaTime, including the call from
				// OnButtonClick, so the countdown starts slightly below cooldown.
				cooldown_value -= Time.deltaTime;
				if(cooldown_value > 0)
				{
					SetButtonsState(false);
					// Rounded to whole seconds: 1.7 shows "2", and below half a second "0" shows
					// while the buttons are still disabled.
					SetLabelsValue(Mathf.Round(cooldown_value).ToString());
				}
				else
				{
					SetButtonsState(true);
					SetLabelsValue(string.Empty);
				}
			}
			else
			{
				cooldown_value = 0;
				SetButtonsState(false);
				SetLabelsValue(string.Empty);
			}
		}

		private void SetButtonsState(bool state)
		{
			if(buttons != null)
			{
				foreach(UIButton b in buttons)
				{
					b.isEnabled = state;
				}
			}
		}

		private void SetLabelsValue(string value)
		{
			if(cooldown_counters != null)
			{
				foreach(UILabel l in cooldown_counters)
				{
					l.text = value;
				}
			}
		}
	}
}
