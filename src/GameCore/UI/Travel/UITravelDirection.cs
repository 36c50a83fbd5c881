/*
 * Drives the travel-direction panel. Set takes a PanelData and calls SetDirectionStat for each of
 * four slots in order. Each slot gets one of three looks (blocked, strength-locked, or open with a
 * difficulty variant), and the slot's button is given a click handler. Open slots send a
 * TravelGoto request with the slot index plus one, and ShowFlash takes that same 1-based id. A
 * reward passed to SetReward waits half a second in Update before going to the reward panel, and
 * while it waits, Set only shows the wait panel. Update also refreshes the cooldown label once a
 * second.
 */
using GameCore.Common;
using static GameCore.Common.StateMachine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.UI.Tooltip;
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore.UI.Travel
{
	public class UITravelDirection : MonoBehaviour, UIRootNode
	{
		public class PanelData
		{
			public List<TravelDirectionInfo> directions_info;
		}

		public class TravelDirectionInfo
		{
			public int id;
			public string difficulty;
			public int difficult;
			public string time;

			public int strength_required;
		}

		public GameObject[] Obj_directions = new GameObject[4];
		public UIButton[] Btn_directions = new UIButton[4];
		public FENNOVO_anim_particles[] Anim_particles = new FENNOVO_anim_particles[4];
		public Color[] C_particle_color = new Color[3];

		public GameObject WaitPanel;
		public UILabel L_wait;

		public Transform T_left_goblin;
		public Transform T_right_goblin;

		public TweenAlpha TA_flash;
		public TweenScale TS_flash;
		public TweenScale TS_background;
		public TweenPosition TP_background;

		public TweenAlpha TA_info;
		public TweenScale TS_info;

		private List<TweenAlpha> TA_list = new List<TweenAlpha>();
		/// <summary>
		/// While true, SetDirectionStat collects each slot's visible light tween into TA_list. Set
		/// replays the list and then clears this flag, so the lights replay once per enable cycle.
		/// OnDisable sets the flag back.
		/// </summary>
		private bool Is_need_update_lights = true;

		private float timer_1_sec = 1;

		public static float last_time_update;
		public static int time_waiting = 0;

		public bool IsChest;

		/// <summary>
		/// Holds the strength_required of the most recent strength-locked slot. Set resets it to 0
		/// before the slot loop.
		/// </summary>
		private int strength_req;

		[SerializeField]
		private GameObject tutorContour;
		public GameCore.UI.Animations.ChestAnim chest_animation;

		private PanelData panel_data;
		private PanelData panel_data_for_set;
		public bool isFirstTimeShown;

		public float V_last_time_click;

		private void Update()
		{
			if (this.reward_data != null)
			{
				// The reward is handed over once, on the first frame the timeout reaches zero.
				// Clearing reward_data afterwards stops it from firing again.
				this.reward_timeout -= Time.deltaTime;
				if (this.reward_timeout <= 0)
				{
					AudioManager.SwitchBackgroundBattleMusic("travel");
					ActionManager.Instance.State.Reward.GetComponent<UIReward_v4>().Set(this.reward_data);
					this.reward_data = null;
				}
			}

			this.timer_1_sec -= Time.deltaTime;
			// The timer is reset to exactly 1 rather than carrying the overshoot, so the label
			// refreshes roughly once per second of frame time.
			if (this.timer_1_sec < 0)
			{
				this.UpdateWaitLabels();
				this.timer_1_sec = 1;
			}
		}
		public void RewardWasGotten()
		{
			this.WaitPanel.SetActive(false);
		}

		public void Set(PanelData data)
		{
			// While a reward is pending, the panel only shows the wait view. Running one Update
			// step right away lets the reward go through if its timeout has already run down.
			// panel_data is left unchanged on this path.
			if (reward_data != null)
			{
				SetTime(0);
				this.WaitPanel.SetActive(true);
				UITravelDirection.time_waiting = 0;
				Update();
				return;
			}
			this.WaitPanel.SetActive(false);

			UITravelDirection.time_waiting = 0;

			this.strength_req = 0;
			this.panel_data = data;
			for (int i = 0; i < 4; i++)
			{
				this.SetDirectionStat(i);
			}

			// GetDailyPrize clears IsChest after a claim, and this line re-enables it from player
			// data on every full Set.
			this.IsChest = GameCore.Data.Player.chestUndeground.isEnabled;
			// The tweens were gathered by the SetDirectionStat calls just above, so this replay
			// runs only after all four slots have been set.
			if (this.Is_need_update_lights)
			{
                foreach (var item in TA_list)
                {
                    item.ResetToBeginning();
                    item.tweenFactor = 0f;
                    item.value = item.from;
                    item.PlayForward();
                }
				this.Is_need_update_lights = false;
			}
			if (isFirstTimeShown)
			{
				tutorContour.SetActive(true);
				ActionManager.Instance.Tutorial.V_height_sv = 0;
				ActionManager.Instance.Tutorial.Init_OneTimeTutorial(5);
			}
			// TryFastSet checks this flag, so the state switch only happens after Set has
			// completed at least once.
			Player.isTravelInited = true;

			this.panel_data_for_set = data;

		}

		public void TryFastSet()
		{
			if (Player.isTravelInited)
				ActionManager.Instance.State.state = GameState.TravelDirection;
		}

		public void SetReward(UIReward_v4.PanelData data)
		{
			this.WaitPanel.SetActive(true);
			UITravelDirection.time_waiting = 0;
			this.reward_data = data;
			this.reward_timeout = 0.5f;
		}

		private UIReward_v4.PanelData reward_data;
		private float reward_timeout;
		private void SetDirectionStat(int n)
		{
			// Slot 0 always takes the difficulty-0 look, whatever value it was sent with.
			if (n == 0 && this.panel_data.directions_info[n] != null)
				this.panel_data.directions_info[n].difficult = 0;
			// Set can run many times on the same buttons. Clearing first stops click handlers from
			// stacking up.
			this.Btn_directions[n].onClick.Clear();
			// A slot is blocked if it has no info, or if an earlier slot was strength-locked at a
			// lower requirement. For example, slot 1 needs 50 and the player has 30, so it is
			// locked and strength_req becomes 50. Slot 2 then needs 80, and since 50 < 80 it is
			// blocked, with no lock icon and no click handler.
			if (this.panel_data.directions_info[n] == null || (this.strength_req != 0 && this.strength_req < this.panel_data.directions_info[n].strength_required))
			{
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n], true);
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("0").gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("1").gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("2").gameObject, true);
				if (this.Is_need_update_lights)
				{
					this.TA_list.Add(this.Obj_directions[n].transform.Find("2").GetComponent<TweenAlpha>());
				}
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("lock").gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("block").gameObject, true);
				this.Anim_particles[n].Stop();
			}
			else if (this.panel_data.directions_info[n].strength_required > Player.strength)
			{
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n], true);
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("0").gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("1").gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("2").gameObject, true);
				if (this.Is_need_update_lights)
				{
					this.TA_list.Add(this.Obj_directions[n].transform.Find("2").GetComponent<TweenAlpha>());
				}
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("lock").gameObject, true);
				GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("block").gameObject, false);
				this.Anim_particles[n].Stop();
				this.strength_req = this.panel_data.directions_info[n].strength_required;
				EventDelegate.Add(this.Btn_directions[n].onClick, delegate
				{
					AudioManager.PlaySound(AudioManager.SoundList.LoginError);
					// The handler reads the strength_req field when clicked, not when wired, so it
					// shows whatever value the field holds at that moment.
					UITooltip.Show(string.Format(ScriptLocalization.tooltip_underground_requirements, strength_req.ToString()));
				});
			}
			else
			{
				// A difficult value of 2 selects child "2" and colour 2, and 1 selects child "1"
				// and colour 1. Any other value, including negatives, falls to child "0" and
				// colour 0.
				if (this.panel_data.directions_info[n].difficult == 2)
				{
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n], true);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("0").gameObject, false);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("1").gameObject, false);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("2").gameObject, true);
					if (this.Is_need_update_lights)
					{
						this.TA_list.Add(this.Obj_directions[n].transform.Find("2").GetComponent<TweenAlpha>());
					}
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("lock").gameObject, false);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("block").gameObject, false);
					this.Anim_particles[n].C_particles = this.C_particle_color[2];
				}
				else if (this.panel_data.directions_info[n].difficult == 1)
				{
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n], true);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("0").gameObject, false);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("1").gameObject, true);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("2").gameObject, false);
					if (this.Is_need_update_lights)
					{
						this.TA_list.Add(this.Obj_directions[n].transform.Find("1").GetComponent<TweenAlpha>());
					}
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("lock").gameObject, false);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("block").gameObject, false);
					this.Anim_particles[n].C_particles = this.C_particle_color[1];
				}
				else
				{
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n], true);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("0").gameObject, true);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("1").gameObject, false);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("2").gameObject, false);
					if (this.Is_need_update_lights)
					{
						this.TA_list.Add(this.Obj_directions[n].transform.Find("0").GetComponent<TweenAlpha>());
					}
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("lock").gameObject, false);
					GameCore.Data.GeneralPrefs.SetObjActive(this.Obj_directions[n].transform.Find("block").gameObject, false);
					this.Anim_particles[n].C_particles = this.C_particle_color[0];
				}
				if (gameObject.activeSelf)
					this.Anim_particles[n].Play();
				EventDelegate.Add(this.Btn_directions[n].onClick, delegate
				{
					// A click goes through only if three things hold: the wait panel is hidden,
					// the background scale tween is at its start, and more than 2 seconds have
					// passed since the last accepted click. Because V_last_time_click starts at 0,
					// no click is accepted in the first 2 seconds of game time.
					if (!WaitPanel.activeSelf && TS_background.tweenFactor == 0 && Time.time - V_last_time_click > 2.0f)
					{
						if (tutorContour.activeSelf)
						{
							tutorContour.GetComponent<TweenAlpha>().enabled = true;
						}
						V_last_time_click = Time.time;
						AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
						// n is this call's own parameter, so each handler keeps its own slot. The
						// request is 1-based, which matches ShowFlash's dir_id.
						int direction_index = n;
						ActionManager.RequestClass_add(ActionManager.RequestTypes.TravelGoto,
																		 direction_index + 1);
					}
				});
			}
		}
		private void OnEnable()
		{
			// contour is hidden on every enable; Set turns it back on only when isFirstTimeShown
			// is set.
			this.UpdateWaitLabels();
			this.tutorContour.SetActive(false);

			// Anchors are refreshed first so that width is current. For example, with a width of
			// 1280, goblin_x = 640 - 100 = 540, which puts the goblins at x = -540 and x = 540,
			// both at y = 300.
			this.W_root.ResetAndUpdateAnchors();
			float goblin_x = (float)this.W_root.width * 0.5f - 100f;
			this.T_left_goblin.localPosition = new Vector3((0f - goblin_x), 300f, 0f);
			this.T_right_goblin.localPosition = new Vector3(goblin_x, 300f, 0f);
		}

		private void OnDisable()
		{
			this.Is_need_update_lights = true;
			this.TA_list.Clear();
			this.Flash_Reset();
		}

		private void Awake()
		{
			this.Flash_Reset();
		}

		public UIWidget W_root;

		/// <summary>
		/// The click handler in SetDirectionStat requires TS_background.tweenFactor to be 0. So the
		/// state these tweens are left in decides whether directions can be clicked again.
		/// </summary>
		private void Flash_Reset()
		{
			GeneralPrefs.SetTweensToNull(true, this.TA_flash, this.TS_flash, this.TS_background, this.TP_background);
		}

		public void ShowFlash(int dir_id)
		{
			Debug.Log("ShowFlash   dir_id   " + dir_id);
			this.Flash_Reset();
			// dir_id is 1-based, so id 1 moves the flash under button 0. The flash is then centred
			// on that button.
			this.TA_flash.transform.parent = this.Btn_directions[dir_id - 1].transform;
			this.TA_flash.transform.localPosition = Vector3.zero;
			this.TA_flash.PlayForward();
			this.TS_flash.PlayForward();

			this.TS_background.PlayForward();
			// Each of the four ids pans the background toward its own fixed target.
			if (dir_id == 1)
			{
				this.TP_background.to = new Vector3(300, -1620, 0);

			}
			else if (dir_id == 2)
			{
				this.TP_background.to = new Vector3(-100, -1460, 0);
			}
			else if (dir_id == 3)
			{
				this.TP_background.to = new Vector3(200, -1000, 0);

			}
			else if (dir_id == 4)
			{
				this.TP_background.to = new Vector3(-240, -900, 0);
			}
			this.TP_background.PlayForward();
		}

		public void SetTime(int time)
		{
			// These statics are shared by every instance. UpdateWaitLabels does not read them; it
			// reads the player's travel cooldown instead.
			UITravelDirection.last_time_update = Time.realtimeSinceStartup;
			UITravelDirection.time_waiting = time;
			this.UpdateWaitLabels();

		}

		private void UpdateWaitLabels()
		{
			int time_to_Travel_s = Player.cooldownTravel.cooldown;
			string text = ScriptLocalization.Get("осталось");
			this.L_wait.text = "[47351A]" + text + " ";
			this.L_wait.transform.parent.GetComponent<FENNOVO_WidgetPositioner>().labelPost.text =
				"[8B2B1F]" + StringTools.SecondsToCooldown(Player.cooldownTravel.cooldown);
			this.L_wait.transform.parent.GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();

			// The check runs before the label is hidden. For example, with a cooldown of 1 the
			// label shows; when it reaches 0, the next tick sends the Travel request and then
			// hides the label, so later ticks do not repeat the request.
			if (this.L_wait.transform.parent.gameObject.activeSelf && (time_to_Travel_s <= 0))
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Travel);
			}
			GeneralPrefs.SetObjActive(this.L_wait.transform.parent.gameObject, (time_to_Travel_s > 0));
		}

		public void ShowWaitPanel()
		{
			UpdateWaitLabels();
			WaitPanel.SetActive(true);
		}

		public void ShowInfo()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "underground");
		}

		public void HideInfo()
		{
		}

		public void OnMainMenu()
		{
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
		}

		public void GetDailyPrize()
		{
			if (IsChest)
			{
				// IsChest is cleared before the delayed call, so extra taps within the 0.45 s
				// delay do not queue more chest requests.
				IsChest = false;
				AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
				// Invoke finds the method by its name string, so renaming GetChestReward would
				// silently stop the request.
				Invoke("GetChestReward", 0.45f);
			}
		}

		private void GetChestReward()
		{
			ActionManager.RequestClass_add(
					ActionManager.RequestTypes.ChestsRequest,
					(int)RequestChest.Tipe.Underground);
		}
	}
}
