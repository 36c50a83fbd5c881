/*
 * Drives the main menu background, routing menu-button clicks to game requests and sounds, and
 * tracking press state and a scroll position. Each click handler first checks for an open tooltip;
 * if one is shown it only hides it and returns, so the first tap just closes the tooltip. Most
 * handlers then queue a request through ActionManager. For buttons on cooldown, they show the
 * wake-up panel or a cooldown tooltip instead. OnDrag, Update and SetPosition_new have empty
 * bodies, so the position and speed fields are only written here.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using Odnoklassniki;
using GameCore.Net;
using GameCore.UI.Common;
using GameCore.UI.Tooltip;
using GameCore.UI.Fight;
using I2.Loc;


namespace GameCore.UI.MainMenu
{
    public class UIBackground : MonoBehaviour, UIRootNode
    {
        /// <summary>
        /// This is the cached instance behind inst, filled on first access.
        /// </summary>
        private static UIBackground instValue;

        /// <summary>
        /// The lookup goes through the current scene state. If the cached component has been
        /// destroyed, Unity's null comparison treats it as null and the lookup runs again.
        /// </summary>
        public static UIBackground inst
        {
            get
            {
                if (instValue == null)
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIBackground>();
                return instValue;
            }
        }


        public UIWidget root;
        public float minPos;
        public float maxPos;
        public float startPos;

        public GameObject[] DragonsTypes = new GameObject[] { };

        public float DragMnog = 1.9f;

        public UnityEngine.GameObject middle_buttons_root;


        public UIMainMenu_button lair_button;
		public UIMainMenu_button arena_button;
		public UIMainMenu_button travel_button;
		public UIMainMenu_button pvp_button;
		public UIMainMenu_button fight_for_throne_button;
		public UIMainMenu_button dragon_treasure_button;
		public UIMainMenu_button invasion_button;
        public UIMainMenu_button heroes_tournament_button;
        public GameObject DragonAnimation;
        public UIMainMenu_button maze_button;

        private float currentPos;
		private bool isDrag;
		private List<Collider> controls;
		
		
		private float Prev_mouse_pos;
		private float SlowStart = 0f;
		public float SlowStart_speed = 0.1f;
		
		public float Inerc = 0.95f;
		public float FinalInerc = 0.75f;

		private float DragSpeed;
		private float DragSpeed_last;

        void Awake()
        {
        }

        /// <summary>
        /// Switches this object's own Collider on or off. The object must have a Collider, since
        /// the result of GetComponent is used without a check.
        /// </summary>
        public void SetControlsState(bool state)
        {
            var oo = gameObject.GetComponent<Collider>();
            oo.enabled = state;
        }

		/// <summary>
		/// The drag state is reset on both enable and disable, so no press or speed from an earlier
		/// showing carries over.
		/// </summary>
		void OnEnable()
		{
			SetNull();
		}

		void OnDisable()
		{
			SetNull();
		}
		
		void SetNull()
		{
			isDrag = false;
			DragSpeed = 0f;
			DragSpeed_last = 0f;
		}

		/// <summary>
		/// isDrag simply mirrors whether the background is currently pressed.
		/// </summary>
		public void OnPress(bool isDown)
		{
            if (isDown)
            {
                isDrag = true;
            }
            else
            {
                isDrag = false;
            }
		}
		
		public void OnDrag(Vector2 delta)
		{
		}

        /// <summary>
        /// These are the spring margins at the ends of the scroll range; Set_bg_min_max overwrites
        /// both.
        /// </summary>
        public float springPos_Min = 125f;
        public float springPos_Max = 125f;

		void Update()
		{
		}

		/// <summary>
		/// A click on the background itself closes any open tooltip and does nothing else.
		/// </summary>
		void OnClick()
		{
			if (GameCore.UI.Tooltip.UITooltip.IsShown())
			{
				GameCore.UI.Tooltip.UITooltip.Hide();
			}
		}


        private void SetPosition_new(float drag_speed)
		{
        }

		
		/// <summary>
		/// Sets the position directly and marks the start position as set; nothing in this class
		/// reads that flag.
		/// </summary>
		public void SetAbsolutePosition(float pos)
		{
            is_start_pos_seted = true;
            currentPos = pos;
		}

        private bool is_start_pos_seted;

        public void Set_bg_min_max(Vector2 min_max)
        {
            springPos_Min = min_max.x;
            springPos_Max = min_max.y;
        }

        /// <summary>
        /// Apart from closing a tooltip, this handler only plays the click sound.
        /// </summary>
        public void OnFightForThrone()
        {
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }

        /// <summary>
        /// The checks run in order: tooltip, then clan membership, then reward, cooldown and enter.
        /// A clan_id of 0 shows a localized tooltip and returns before any request or sound.
        /// </summary>
        public void OnDragonTreasure()
        {
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

            if (Player.clan_id == 0)
            {
                Debug.Log("игрок не в клане");

                GameCore.UI.Tooltip.UITooltip.Show(
                    string.Format(
                        ScriptLocalization.Get("clan.dragon.tooltip.daysLimitEnter")
                    )
                );
                return;
            }

            // The reward request is chosen whenever the main menu's btnDragon is active, ahead of
            // the cooldown check. Otherwise a positive cooldown with currentStep 0 opens the
            // wake-up panel, and every other case sends the enter request.
            if  (ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().btnDragon.gameObject.activeSelf)
            {
                Debug.Log("ClanDragonReward!!!!!!!!!!!!!!!!!!");
                ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonReward);
            }
            else if (GameCore.Data.Player.cooldownDragon > 0 && UIClanDragonV2.currentStep == 0)
            {                               
                ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().ShowWakeUpPanel();
            }
            else
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonEnter);
            }
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }

        public void OnInvasion()
        {
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        }

        public void OnHeroesTournament()
        {
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            // The send is wrapped in a delegate and handed to ActionManager.RequestAdd rather than
            // called here.
            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<HeroTournament_Request>().Send();
            });
        }

        /// <summary>
        /// There are three outcomes. Off cooldown with Is_can_press true, it queues LairFightsAll
        /// with the action sound. On cooldown, it shows the wake-up panel. Off cooldown with
        /// Is_can_press false, it does nothing and plays no sound.
        /// </summary>
        public void OnLair()
        {
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }
            if (!lair_button.IsCooldown && UIMainMenu.Is_can_press)
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.LairFightsAll);

                AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
            }
            else if (lair_button.IsCooldown)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().ShowWakeUpPanel();
            }
        }

		/// <summary>
		/// This follows the same three outcomes as OnLair, but queues Arena2Request through a
		/// delegate instead of a request type.
		/// </summary>
		public void OnArena()
		{
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                Debug.Log("TOOLTIP HIDE");
                return;
            }
            if (!arena_button.IsCooldown && UIMainMenu.Is_can_press)
            {
                AudioManager.PlaySound(AudioManager.SoundList.ActionClick);

                ActionManager.RequestAdd(delegate { Arena2Request.inst.Send(); });
            }
            else if (arena_button.IsCooldown)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().ShowWakeUpPanel();
            }
		}


		/// <summary>
		/// Unlike Lair and Arena, a cooldown here shows the button's own cooldown tooltip with an
		/// extra window sound at volume 0.1, not the wake-up panel.
		/// </summary>
		public void OnTravel()
		{
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

            if (!travel_button.IsCooldown && UIMainMenu.Is_can_press)
            {
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Travel);
                AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
            }
            else if (travel_button.IsCooldown)
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
				travel_button.ShowCooldownTooltip();
            }
        }


        /// <summary>
        /// Maze has no cooldown or Is_can_press check, so every click past the tooltip check queues
        /// the request.
        /// </summary>
        public void OnMaze()
        {
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

            AudioManager.PlaySound(AudioManager.SoundList.ActionClick);

            ActionManager.RequestAdd(delegate
            {
                 ActionManager.Request<MazeRequest>().SendMain();
            });
        }


        /// <summary>
        /// Like Maze, this has no cooldown or Is_can_press check.
        /// </summary>
        public void OnSurvival()
        {
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

            AudioManager.PlaySound(AudioManager.SoundList.ActionClick);

            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<SurvivalRequest>().SendMain();
            });
        }

		/// <summary>
		/// ArmyWarRequest.Inst.Send is passed to the configurator as a callback, not called here.
		/// </summary>
		public void OnArmyWar()
		{
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

			AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
            ActionManager.RequestAdd(delegate
            {
                PvpRequestConfigurator.Inst.Send(PvpRequestConfigurator.PvpTypeEnum.ArmyWar, PvpRequestConfigurator.RequstTypeEnum.Main, ArmyWarRequest.Inst.Send);
            });
		}

        /// <summary>
        /// This is the only handler here that passes a second argument, "Throne", to RequestAdd.
        /// </summary>
        public void OnBattleForLands()
        {
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

            AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
            ActionManager.RequestAdd(delegate
            {
                ActionManager.Request<BattleForLandsRequest>().SendMain();
            }, "Throne");
        }

		/// <summary>
		/// The Coliseum request is queued before the sound, with no cooldown check.
		/// </summary>
		public void OnPvP()
		{
            if (GameCore.UI.Tooltip.UITooltip.IsShown())
            {
                GameCore.UI.Tooltip.UITooltip.Hide();
                return;
            }

			ActionManager.RequestClass_add(ActionManager.RequestTypes.Coliseum);
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
		}



	}
}
