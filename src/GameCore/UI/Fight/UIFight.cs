/*
 * Drives the fight screen. Set takes one PanelData snapshot and refreshes the stat frames, health
 * bars, boss HUD, background, attack buttons and fight log, and loads the boss prefab from the
 * boss pool; if the boss is not pooled yet, Update keeps polling for it. Lair and maze fights
 * arrive as a precomputed LairFight through Init. Each punch then replays one log entry in
 * OnNextPunch, and the punch index is saved in PlayerPrefs, keyed by mode and player, so a
 * reopened screen resumes where it stopped. When the log runs out, ShowVictory or
 * MazeLoseAnimation leads to a reward request. SetIntro runs a separate scripted intro fight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using GameCore.UI.Common.Parts;

namespace GameCore.UI.Fight
{
	/// <summary>
	/// Much of the state is shared between methods. panel_data holds the previous snapshot, the
	/// static mode steers the reward, boss id and save-key logic, and isIntro and action_stopper
	/// gate every punch entry point.
	/// </summary>
	public class UIFight : MonoBehaviour, Common.UIRootNode
	{
		public GameObject Boss_poll;
		/// <summary>
		/// Last snapshot applied by Set, stored at the end of Set so the next call can compare
		/// against it. OnDisable nulls it, so the next Set resets the HUD alpha and the log
		/// receives every message.
		/// </summary>
		private PanelData panel_data;
		/// <summary>
		/// Same object as currentFight once Init runs; its log is indexed by the saved punch
		/// counter.
		/// </summary>
		private LairFight lairFight;
		public GameObject prefabBigBloodAnimation;
		public GameObject prefabPlayerProtect;
		public GameObject prefabPlayerBlock;
		public TweenPosition tweenPosEnemyAttack;
		public TweenScale tweenScaleEnemyAttack;
		public FENNOVO_epic_decoration_manager epic_decoration;

		/// <summary>
		/// IsBossBattle treats Boss, Travel and Maze as boss battles; PvP and Arena take the other
		/// branches.
		/// </summary>
		public enum FightMode
		{
			PvP = 0,
			Arena = 1,
			Boss = 2,
			Travel = 3,
			Maze = 4,
		}
		/// <summary>
		/// SetIntro moves through these states; Punch only acts in StartFight, where it moves to
		/// End.
		/// </summary>
		public enum IntroState
		{
			Begin,
			BossAppear,
			StartFight,
			End
		}
		/// <summary>
		/// One moment of a fight. The *_health_left values may be negative, and Set clamps them to
		/// 0 for the labels. messages is keyed by int, so UpdateLog can append only the keys the
		/// previous snapshot lacked.
		/// </summary>
		public class PanelData
		{
			public FightMode fight_mode;
			#region player
			public string player_name;
			public int player_strength;
			public int player_defense;
			public int player_health;
			public int player_health_left;
			public int player_damage;
			public string player_texture_str;
			#endregion
			#region enemy
			public string enemy_name;
			public int enemy_strength;
			public int enemy_defense;
			public int enemy_health;
			public int enemy_health_left;
			public int enemy_damage;
			public string enemy_texture_str;
			public int enemies_left;
			#endregion
			public bool skill_hasDodge;
			public int skill_dodge_cooldown;
			public SortedDictionary<int, string> messages;
			public UIReward_v4.PanelData reward;
			public bool isFirstTimeShown;
			public PanelData(FightMode mode)
			{
				this.fight_mode = mode;
			}
		}
		/// <summary>
		/// Fixed stats of a lair or maze opponent. health is the maximum used to scale the enemy
		/// bar, and maze_monstr_id picks the pooled boss in Maze mode.
		/// </summary>
		public class LairTarget
		{
			public string name;
			public int strength;
			public int health;
			public int defense;
			public string description;
			public string lairTitle;
			public int maze_monstr_id;
		}
		/// <summary>
		/// One side's state after a punch. ability is matched in OnNextPunch against "rage" and
		/// "punch" for the target and "protect" and "block" for the player.
		/// </summary>
		public class LairLogInfo
		{
			public int lastDamage;
			public int healthLeft;
			public string ability;
		}
		/// <summary>
		/// Only the last entry's win flag is read, to choose the victory or the defeat path and the
		/// reward state.
		/// </summary>
		public class LairLogItem
		{
			public LairLogInfo target;
			public LairLogInfo player;
			public bool lose;
			public bool win;
		}
		/// <summary>
		/// A whole fight resolved ahead of time. lairLeft feeds the enemy counter and tutorial
		/// feeds isFirstTimeShown.
		/// </summary>
		public class LairFight
		{
			public int lairLeft;
			public bool tutorial;
			public bool firstFight;
			public LairTarget info;
			public List<LairLogItem> log;
		}
		/// <summary>
		/// Copied by GetCurrentData into a UIReward_v4.PanelData; trophy_data is held back for
		/// ShowTrophy.
		/// </summary>
		public class LairReward
		{
			public int gold;
			public int silver;
			public int diamond;
			public int expirience;
			public List<UIArena.DropItem> dropItems;
			public UIReward_v4.PanelData trophy_data;
		}

		/// <summary>
		/// Static, so it is shared by every instance. getBossId, the save key, GetReward,
		/// RewardLair and ShowVictory read it rather than panel_data.fight_mode; lair and maze
		/// snapshots both carry FightMode.Boss and are told apart only by this field.
		/// </summary>
		public static FightMode mode = FightMode.Boss;

		#region references

		public UIStatFrame player_stats;
		public UIStatFrame enemy_stats;

		private float anim_time_start;
		#region maniken
		public Maniken.ManikenLink player_maniken;
		public Maniken.ManikenLink enemy_maniken;
		public UI2DSprite boss_icon;
		public Maniken.ManikenLink boss_icon_maniken;
		#endregion

		public UI2DSprite counter_enemy;
		public UI2DSprite counter_alies;
		public UILabel counter_value_enemy;
		public UILabel counter_value_alies;

		public UIButton skill_attack;
		public UIButton skill_switch;
		public UIButton skill_dodge;
		public UIButton skill_attack_screen;
		public UIButtonWithCooldown skill_switch_cooldown;
		public UILabel skill_dodge_cooldown;

		public UILabel skill_attack_cooldown;
		/// <summary>
		/// Seconds left on the PvP attack cooldown, shown rounded by SkillUpdatePunch; OnDisable
		/// sets it back to 0.
		/// </summary>
		private float skill_attack_cooldown_value;

		public Animations.FadingTextAnimation fight_condition;

		public UI2DSpriteAnimation win_animation;
		public Animations.EffectInitializer win_animation_2;
		public UISliceTrail slice_trail;

		public UI2DSprite background_arena;

		public UIFightLog log;

		public TweenAlpha TA_hud;

		public UI2DSpriteAnimation Anim_bad_blood;
		public Animations.BloodSpliterAnim Anim_bad_blood_soft;
		public UI2DSpriteAnimation Anim_red_lines;
		public Animations.BloodRipAnim Anim_red_lines_soft;
		public GameObject Prefab_HP_anim;
		public Animations.ShakeAnimation Anim_player_shake;

		#endregion references

		/// <summary>
		/// Taken from the snapshot only while anim_stage is above 0; otherwise Set zeroes them.
		/// </summary>
		int damage_to_player;
		int damage_to_enemy;

		/// <summary>
		/// 0 means idle, and Set performs the full stat refresh only then. Punch sets 1 in Boss and
		/// Travel fights, and OnDisable returns it to 0.
		/// </summary>
		int anim_stage = 0;
		float anim_stepper = 0.0f;
		float anim_last_request = 0.0f;
		float anim_speed = 0.1f;

		public TweenPosition TP_left_side;
		public TweenPosition TP_right_side;

		/// <summary>
		/// Non-zero while the boss prefab was missing from the pool at Set time; Update polls the
		/// pool each frame until it appears, then clears this.
		/// </summary>
		int int_waiting_boss = 0;

		/// <summary>
		/// The "boss" child of the pooled prefab under BossAnchor, or null. OnDisable clears it, so
		/// the next Set fetches a boss again.
		/// </summary>
		GameObject Boss;
		public Transform BossAnchor;
		public UI2DSprite enemy_hud_avatar_background;
		public UI2DSprite enemy_hud_avatar_background_red;
		public UI2DSprite enemy_hud_background;
		public UI2DSprite enemy_hud_background_red;
		public GameObject enemy_hud_fire_anim;        //Ссылка на анимацию огня

		public TweenColor enemy_name_anim;						//Ссылка на анимацию подсвечивания имени босса

		public UIBossInfo boss_info;
		public GameObject boss_info_button;

		public GameObject HP_damage_anchor;

		/// <summary>
		/// Gold chest that flies about in lair fights; lair_gold_left_sv shows it only when gold
		/// remains, and Set hides it when the static mode is not Boss.
		/// </summary>
		[SerializeField]
		private TweenPosition flyingChest;
		/// <summary>
		/// Flipped by each OnFlyComplete call, so the chest alternates between its outward and
		/// return flights.
		/// </summary>
		private bool flyReverse;
		/// <summary>
		/// Set by SetIntro and cleared by OnEnable. While true, Punch runs the intro branch, Update
		/// stops polling for a waiting boss, and action_stopper no longer blocks PunchCenter or
		/// PunchButton.
		/// </summary>
		bool isIntro;

		private float timer_one_second = 1.0f;

		[Header("Лабиринт и прочее", order = 1)]
		public static int playerMazeHp;
		public GameObject objMazeBg;
		public GameObject objMazeMg;

		bool is_awake = false;
		/// <summary>
		/// Set once the last log entry is played, so later punches are ignored; OnEnable and Init
		/// clear it.
		/// </summary>
		bool action_stopper = false;

		/// <summary>
		/// Seconds during which Leave ignores the exit request. ShowVictory sets it to 2, Update
		/// counts it down, and OnDisable zeroes it.
		/// </summary>
		float timerBlockExit = 0f;

		bool Is_anim_stat = false;

		#region Intro
		private IntroState currentState;
		#endregion

		#region Boss animations
		[SerializeField]
		private AnimationCurve bossAnimationCurve;
		[SerializeField]
		private AnimationCurve bossScaleCurve;
		[SerializeField]
		private AnimationCurve bossPositionCurve;
		/// <summary>
		/// Boss transform captured on the first punch of each fight; AnimateBoss tweens relative to
		/// these values so repeated hits do not drift.
		/// </summary>
		private Vector3 initBossPosition = Vector3.zero;
		private Vector3 initBossScale = Vector3.one;
		/// <summary>
		/// Init sets it back to true, so every fight captures the boss transform again and
		/// subscribes the health tween handlers.
		/// </summary>
		private bool isFirstPunch = true;
		[SerializeField]
		private Tools.TweenValueCommon playerHealthTween;
		[SerializeField]
		private Tools.TweenValueCommon enemyHealthTween;
		#endregion

		#region Lair
		/// <summary>
		/// Replaced by Init. getBossId reads info from it in Maze mode, so Init must run before a
		/// maze boss is looked up.
		/// </summary>
		private LairFight currentFight = new LairFight();
		/// <summary>
		/// Gold shown in the chest tooltip; at 0, OnChestClick only plays the click sound.
		/// </summary>
		private int lair_gold_left = 0;
		#endregion

		/// <summary>
		/// Pool id of the current boss: the player's lair id in Boss mode, the monster id in Maze
		/// mode, and 0 otherwise, Travel included.
		/// </summary>
		private int getBossId
		{
			get
			{
				if (mode == FightMode.Boss)
				{
					return Data.Player.get_lair_id;
				}
				else
					if (mode == FightMode.Maze)
					{
						return currentFight.info.maze_monstr_id;
					}
				return 0;
			}
		}

		/// <summary>
		/// Saved index of the next log entry to replay. The key joins the mode name and the player
		/// id; mode Boss and player 42 give "currentLairPunch_Boss_42". A missing key reads as 0,
		/// which Init treats as a fresh fight.
		/// </summary>
		private int currentLairPunchSv
		{
			get
			{
				int value = PlayerPrefs.GetInt("currentLairPunch_" + mode.ToString() + "_" + Data.Player.player_id, 0);

				return value;
			}
			set
			{
				PlayerPrefs.SetInt("currentLairPunch_" + mode.ToString() + "_" + Data.Player.player_id, value);
			}
		}

		public PanelData get_panel_data { get { return this.panel_data; } }

		private UIReward_v4 reward { get { return UIReward_v4.inst; } }

		/// <summary>
		/// Write-only: stores the remaining gold and shows the chest only for a positive amount.
		/// </summary>
		public int lair_gold_left_sv
		{
			set
			{
				Data.GeneralPrefs.SetObjActive(this.flyingChest.gameObject, value > 0);
				this.lair_gold_left = value;
			}
		}

		/// <summary>
		/// The parameter hides the static mode, so the result depends only on the argument.
		/// </summary>
		bool IsBossBattle(FightMode mode)
		{
			if (mode == FightMode.Boss || mode == FightMode.Travel || mode == FightMode.Maze)
			{
				return true;
			}
			return false;
		}

		//-----------------------------------------------------------




		void OnEnable()
		{
			// Re-enables punching and undoes what a previous defeat and a previous boss load left
			// on screen.
			action_stopper = false;

			#region Maze Boss
			// AnimateLose hides the player maniken and sets the static flag; here the animation
			// stops and the background and overlay tweeners are reset once.
			AnimLose.Play = false;
			Data.GeneralPrefs.SetObjActive(this.player_maniken.transform, true);
			if(isNeedResetLoseAnimation)
			{
				Data.GeneralPrefs.SetTweensToNull(true, new UITweener[] { tsAllBackground, tpAllBackground, trAllBackground, taRedBloodOverlay , taRedBloodOverlay2 });
				isNeedResetLoseAnimation = false;
			}
			#endregion

			#region Lair Boss
			// Shows the side panels again and resets their tweens; Set then hides them until a
			// waiting boss arrives.
			Data.GeneralPrefs.SetObjActive(TP_left_side.gameObject);
			Data.GeneralPrefs.SetObjActive(TP_right_side.gameObject);
			Data.GeneralPrefs.SetTweensToNull(true, new UITweener[] { TP_left_side, TP_right_side });
			#endregion
			// Starts swipe tracking, which Awake routes to PunchButton.
			slice_trail.Run();
			isIntro = false;
			player_stats.gameObject.SetActive(true);
			enemy_stats.gameObject.SetActive(true);

			action_stopper = false;
		}

		void OnDisable()
		{
			// Clears per-fight state so the next Set behaves like a first call.
			panel_data = null;
			timerBlockExit = 0f;
			if (!skill_attack.gameObject.activeSelf)
			{
				skill_attack.gameObject.SetActive(true);
			}
			skill_attack_cooldown_value = 0f;
			anim_stage = 0;
			if (Boss != null)
			{
				// If the victory overlay was shown, it is hidden and its tweens reset, and IMG,
				// which the win tween hid, is shown again before the pooled prefab is deactivated.
				if (Boss.transform.Find("victory") != null && Boss.transform.Find("victory").gameObject.activeSelf)
				{
					Boss.transform.Find("victory").gameObject.SetActive(false);
					Data.GeneralPrefs.SetTweensToNull(true, new UITweener[] { Boss.transform.Find("victory/Tween").GetComponent<TweenPosition>(), Boss.transform.Find("victory/Tween").GetComponent<TweenRotation>() });
					Boss.transform.Find("IMG").gameObject.SetActive(true);
				}
				Data.GeneralPrefs.SetObjActive(Boss.transform.parent.gameObject, false);
			}
			Boss = null;

			slice_trail.Stop();

			boss_info.is_ready = false;

			// The boss TweenPosition used by ShowVictory is destroyed, so AnimateBoss adds a fresh
			// one next time.
			if (tpToDelete != null) Destroy(tpToDelete);
			tpToDelete = null;
		}

		public void Set(PanelData data)
		{
			Debug.Log("Player Health = " + data.player_health_left);
			// The chest belongs to lair fights only.
			if (mode != FightMode.Boss)
			{
				Data.GeneralPrefs.SetObjActive(flyingChest.gameObject, false);
			}

			// First snapshot since enabling: the HUD fade is rewound to its start and left
			// disabled until something plays it, as the intro End state does.
			if (panel_data == null)
			{
				TA_hud.enabled = true;
				TA_hud.ResetToBeginning();
				TA_hud.tweenFactor = 0;
				TA_hud.enabled = false;
			}

			// Any earlier wait for a boss is dropped, and the side panels stay hidden until Update
			// finds the boss.
			int_waiting_boss = 0;
			Data.GeneralPrefs.SetObjActive(TP_left_side.gameObject, false);
			Data.GeneralPrefs.SetObjActive(TP_right_side.gameObject, false);
			anim_last_request = Time.time;

			// Stops every coroutine on this component, including pending ShowDamage,
			// BossAppearAnimation and MazeLoseAnimation runs.
			StopAllAnimations();

			// A reward snapshot for a boss fight keeps the enemy identity of the previous
			// snapshot, so an earlier Set must already have stored panel_data.
			if (data.reward != null && data.fight_mode == FightMode.Boss)
			{
				data.enemy_defense = panel_data.enemy_defense;
				data.enemy_health = panel_data.enemy_health;
				data.enemy_name = panel_data.enemy_name;
				data.enemy_strength = panel_data.enemy_strength;
				data.enemy_texture_str = panel_data.enemy_texture_str;
			}

			GameCore.Common.ActionManager.Instance.State.TUT_Mnaiken.SetPlayerAvatar(null, 0, this.player_maniken.transform, 25, data.player_texture_str);

			if (IsBossBattle(data.fight_mode))
			{
				// The bar fraction is health left over maximum; 300 of 1200 gives 0.25.
				HealthbarsShow(true);
				if (anim_stage == 0)
				{
					Debug.Log(data.player_name + "  ====/===/====  " + data.player_health_left);
					player_stats.Set(data.player_name, data.player_strength, data.player_defense, data.player_health_left);

					enemy_stats.Set(data.enemy_name, data.enemy_strength, data.enemy_defense, data.enemy_health_left);
					enemy_stats.health_bar.value = (float)data.enemy_health_left / (float)data.enemy_health;

					player_stats.health_bar.value = (float)data.player_health_left / (float)data.player_health;

					// A snapshot in which either side is already at or below 0, as when a finished
					// fight is reopened, goes straight to the reward after 0.4 s.
					if (data.player_health_left <= 0 || data.enemy_health_left <= 0)
					{
						Debug.Log("REWARD 3");
						Invoke(nameof(GetReward), 0.4f);
					}
				}
			}
			else HealthbarsShow(false);
			if (IsBossBattle(data.fight_mode))
			{
				if (data.fight_mode == FightMode.Boss || data.fight_mode == FightMode.Maze)
				{
					// Every fourth lair (4, 8, 12 …) gets the epic decoration, indexed by lair id
					// divided by 4 (lair 8 gives 2), plus the fire ring and the name glow. Other
					// lairs switch the shader to 1 and stop the glow.
					if (Data.Player.get_lair_id % 4 == 0 && mode == FightMode.Boss)
					{
						enemy_hud_avatar_background_red.GetComponent<FENNOVO_ShaderSwitcher>().SwitchShader(0);
						#region Ёпические анимации истребителей
						epic_decoration.Set(Data.Player.get_lair_id / 4);
						Data.GeneralPrefs.SetObjActive(enemy_hud_fire_anim.gameObject, true);  // Анимация огня на экране гуманоида (кольцо)
						enemy_name_anim.Play();     //Анимация высветления текста с именем босса на экране гуманоида
						#endregion
					}
					else
					{
						enemy_hud_avatar_background_red.GetComponent<FENNOVO_ShaderSwitcher>().SwitchShader(1);
						Data.GeneralPrefs.SetObjActive(enemy_hud_fire_anim.gameObject, false);
						Data.GeneralPrefs.SetTweensToNull(false, new UITweener[] { enemy_name_anim });
					}
					// The remaining-enemies counter shows only for positive counts.
					Data.GeneralPrefs.SetObjActive(counter_enemy.gameObject, data.enemies_left > 0);
					if (data.enemies_left > 0)
					{
						counter_value_enemy.text = data.enemies_left.ToString();
					}
					
				}

				// Boss battles hide the switch and dodge skills and the enemy maniken, because the
				// boss prefab stands in for the enemy.
				if (skill_switch.gameObject.activeSelf)
				{
					skill_switch.gameObject.SetActive(false);
				}

				if (skill_dodge.gameObject.activeSelf)
				{
					skill_dodge.gameObject.SetActive(false);
				}

				if (enemy_maniken.gameObject.activeSelf)
				{
					enemy_maniken.gameObject.SetActive(false);
				}

				if (!enemy_stats.gameObject.activeSelf)
				{
					enemy_stats.gameObject.SetActive(true);
				}

				if (data.fight_mode == FightMode.Boss)
				{
					boss_icon.sprite2D = Tools.Memory.IconCollection.GetBossIcon(Data.Player.get_lair_id);
					GameCore.Common.AudioManager.PlayBackgroundBattleMusic("lair");
				}
				else if (data.fight_mode == FightMode.Travel)
				{
					boss_icon.sprite2D = Tools.Memory.IconCollection.GetBossIcon(1);//Первый босс
				}
				
				
				// Damage is taken from the snapshot only while a punch animation stage is running.
				if (anim_stage > 0)
				{
					damage_to_player = data.player_damage;
					damage_to_enemy = data.enemy_damage;
				}
				else
				{
					damage_to_player = 0;
					damage_to_enemy = 0;
				}
				// Labels get health clamped at 0. The bar and its lag bar receive the same
				// fraction, so no catch-up animation plays on a fresh snapshot.
				if (anim_stage == 0)
				{
					player_stats.Set(data.player_name
						, data.player_strength
						, data.player_defense
						, data.player_health_left < 0 ? 0 : data.player_health_left);
					player_stats.SetHealthbar(data.player_health_left < 0 ? 0 : data.player_health_left);

					enemy_stats.Set(data.enemy_name
						, data.enemy_strength
						, data.enemy_defense
						, data.enemy_health_left < 0 ? 0 : data.enemy_health_left);
					Debug.Log("HEALTH BAR 15");
					enemy_stats.health_bar_anim.value = enemy_stats.health_bar.value = (float)data.enemy_health_left / (float)data.enemy_health;


					player_stats.health_bar_anim.value = player_stats.health_bar.value = (float)data.player_health_left / (float)data.player_health;

					if (damage_to_enemy > 0)
					{
						ShowAnimHP(damage_to_enemy, Anim_bad_blood_soft.transform);
					}
					if (damage_to_player > 0)
					{
						ShowAnimHP(damage_to_player, HP_damage_anchor.transform, -260, 230);
					}
				}
				// ReturnBosses runs first, so only the boss fetched next stays out of the pool.
				if (Boss == null)
				{
					int BossID = Data.Player.get_lair_id;
					if (data.fight_mode == FightMode.Travel)
					{
						BossID = 1;
					}
					Debug.Log("ЗАГРУЗКА босса lair_id " + BossID);
					Tools.Memory.FENNOVO_boss_pool.ReturnBosses();
					Transform New_Boss = Tools.Memory.FENNOVO_boss_pool.GetBossByID(getBossId);
					if (New_Boss != null)
					{
						var name = New_Boss.gameObject.name;
						// The name is saved before reparenting and written back after it.
						New_Boss.parent = BossAnchor;
						New_Boss.gameObject.name = name;
						New_Boss.localScale = Vector3.one;
						New_Boss.localPosition = Vector3.zero;
						Boss = New_Boss.Find("boss").gameObject;
						Data.GeneralPrefs.SetObjActive(Boss.transform.parent.gameObject, true);
						if(!Boss.activeSelf)
							Boss.SetActive(true);
						Debug.Log("SET LOCALSCALE BOSS 2 " + Boss.name);

						// The object is activated before StartCoroutine, which cannot start a
						// coroutine on an inactive GameObject.
						if (!this.gameObject.activeSelf)
						{
							this.gameObject.SetActive(true);
						}
						StartCoroutine(BossAppearAnimation(2.5f));
						SetTweenBossIMG(1);

						CheckMazeBg(New_Boss);
					}
					else
					{
						// Boss not pooled yet: the side panels are rewound and held, the pool
						// starts loading the set, and Update polls with int_waiting_boss until the
						// prefab is ready.
						if (!TP_left_side.gameObject.activeSelf)
							TP_left_side.gameObject.SetActive(true);
						TP_left_side.ResetToBeginning();
						TP_left_side.enabled = false;
						if (!TP_right_side.gameObject.activeSelf)
							TP_right_side.gameObject.SetActive(true);
						TP_right_side.ResetToBeginning();
						TP_right_side.enabled = false;
						Boss = null;
						Tools.Memory.FENNOVO_boss_pool.Init_BossSet(getBossId, BossAnchor.gameObject);
						int_waiting_boss = BossID;
					}
				}

				// Shows the one-time boss tutorial and clears lairFight.tutorial, so later
				// snapshots built by GetCurrentData do not repeat it.
				if(data.isFirstTimeShown)
				{
					GameCore.Common.ActionManager.Instance.Tutorial.V_height_sv = 50f;
					GameCore.Common.ActionManager.Instance.Tutorial.Init_OneTimeTutorial(Tutorial.TutorialCommon.KindTutorial.Boss);
					if(lairFight != null)
						lairFight.tutorial = false;
				}
			}
			// The red avatar and background frames show only in Boss fights; other modes use the
			// plain background.
			enemy_hud_avatar_background_red.enabled = data.fight_mode == FightMode.Boss;

			enemy_hud_background.enabled = (!(data.fight_mode == FightMode.Boss));

			enemy_hud_background_red.enabled = data.fight_mode == FightMode.Boss;


			SetBackground(data);

			SkillUpdatePunch(data);

			UpdateLog(data);

			timer_one_second = 1;
			// Stored last, so UpdateLog and the reward branch above compare against the previous
			// snapshot.
			panel_data = data;
		}
		public void Awake()
		{
			// The guard keeps PunchButton subscribed once even if Awake is called again by hand.
			if (!is_awake)
			{
				slice_trail.OnSwipeEvent += PunchButton;
				is_awake = true;
			}
		}

		public void Update()
		{
			UpdateTest();
			if (timerBlockExit > 0)
			{
				timerBlockExit -= Time.deltaTime;
			}



			// Polls for a boss that Set could not get; skipped during the intro, which places its
			// own boss.
			if (int_waiting_boss > 0 && !isIntro)
			{
				Transform New_Boss = Tools.Memory.FENNOVO_boss_pool.GetBossByID(getBossId);
				if (New_Boss != null)
				{
					Debug.Log("Проверяем БОССА В ОЖИДАНИИ ПОЛУЧЕН " + int_waiting_boss);
					New_Boss.parent = BossAnchor;
					New_Boss.localScale = Vector3.one;
					New_Boss.localPosition = Vector3.zero;
					Boss = New_Boss.Find("boss").gameObject;
					Data.GeneralPrefs.SetObjActive(Boss.transform.parent.gameObject, true);
					if (!Boss.activeSelf)
						Boss.SetActive(true);
					StartCoroutine(BossAppearAnimation(2.5f));
					// Below lair 9, lairs that are multiples of 4 (4 and 8) get a 1.2 anchor scale
					// and the rest 1; lair 9 and above keep the anchor scale as it is.
					if (Data.Player.lair_id < 9)
					{
						if (Data.Player.lair_id % 4 == 0)
						{
							BossAnchor.transform.localScale = Vector3.one * 1.2f;
						}
						else
						{
							BossAnchor.transform.localScale = Vector3.one * 1f;
						}
					}
					int_waiting_boss = 0;
					// The side panels held back in Set now slide in together with the boss.
					TP_left_side.enabled = true;
					TP_left_side.PlayForward();
					TP_right_side.enabled = true;
					TP_right_side.PlayForward();
					SetTweenBossIMG(1);

					CheckMazeBg(New_Boss);
				}
			}
		}

		/// <summary>
		/// In Maze mode the maze backdrop is shown and every prefab child except the boss is
		/// hidden; in other modes the prefab keeps its own scenery. The maze middle layer copies
		/// the boss image's parallax depth.
		/// </summary>
		private void CheckMazeBg(Transform prefab)
		{
			Data.GeneralPrefs.SetObjActive(objMazeMg.transform.parent.gameObject, mode == FightMode.Maze);
			foreach (Transform child in prefab)
            {
                if (!child.gameObject.name.Contains("boss"))
                {
					Data.GeneralPrefs.SetObjActive(child.gameObject, !(mode == FightMode.Maze));
				}
            }

            if (mode == FightMode.Maze)
            {
				objMazeMg.GetComponent<FENNOVO_parallax_object>().parallax_depth = prefab.Find("boss").Find("IMG").GetComponent<FENNOVO_parallax_object>().parallax_depth;
			}
        }

		/// <summary>
		/// Marks the punch as click-placed so the blood lands where the player clicked, and draws a
		/// slice there; the punch itself is not run here.
		/// </summary>
		public void PunchCenter()
		{
			Debug.Log("PUNCH CENTER");
			if (action_stopper && !isIntro) return;

			is_random_blood_anim = false;
			is_skip_blood_anim = false;

			slice_trail.ShowSliceInLastClickPoint(slice_trail.transform);
		}

		bool is_random_blood_anim = true;
		bool is_skip_blood_anim = true;
		/// <summary>
		/// Swipe handler. It closes the boss info panel, marks the blood to land at the slice's
		/// middle point, and runs Punch.
		/// </summary>
		public void PunchButton()
		{
			Debug.Log("PUNCH BUTTON");
			if (action_stopper && !isIntro) return;

			if (boss_info.gameObject.activeSelf)
			{
				boss_info.Close();
			}

			is_random_blood_anim = true;
			is_skip_blood_anim = false;

			Punch();
		}
		/// <summary>
		/// HUD attack button. It draws a random slice and marks the blood animation to be skipped;
		/// unlike the other entry points, it stays blocked by action_stopper during the intro too.
		/// </summary>
		public void PunchButtonHUD()
		{
			Debug.Log("PUNCH BUTTON HUDDD");
			if (action_stopper) return;

			slice_trail.RandomSlice();
			is_skip_blood_anim = true;
		}

		public void Punch()
		{
			Tools.Log.Write("is_random_blood_anim = {0}, is_skip_blood_anim = {1}", is_random_blood_anim, is_skip_blood_anim);
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.BattleAttack);
			#region intro
			// In the intro, only the StartFight state reacts, with blood at the click point, and
			// it moves to End; the other states only play the attack sound.
			if (isIntro)
			{
				if (currentState == IntroState.StartFight)
				{
					GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.BattlePvpAttackPlayer);
					Anim_bad_blood_soft.transform.localPosition =
							NGUIMath.ScreenToParentPixels(Tools.LastClickPosition.LastPosition,
							Anim_bad_blood_soft.gameObject.transform.parent);
					Anim_bad_blood_soft.Play();

					SetIntro(IntroState.End);
				}
				return;
			}
			#endregion intro
			// Lair and maze replays both come through here, because GetCurrentData always builds
			// FightMode.Boss snapshots. OnNextPunch plays the next log entry, and the blood is
			// placed by the flags: skipped, at the slice middle, or at the last click converted to
			// the parent's pixels.
			if (panel_data.fight_mode == FightMode.Boss)
			{
				#region Lair
				anim_stage = 1;
				anim_time_start = Time.time;
				anim_stepper = 0;
				OnNextPunch();
				if (!is_skip_blood_anim)
				{
					if (is_random_blood_anim)
					{
						Anim_bad_blood_soft.transform.localPosition = UISliceTrail.middle_point;
					}
					else
					{
						Anim_bad_blood_soft.transform.localPosition =
						NGUIMath.ScreenToParentPixels(Tools.LastClickPosition.LastPosition,
						Anim_bad_blood_soft.gameObject.transform.parent);
						Vector2 last_c = Tools.LastClickPosition.LastPosition;
						slice_trail.ShowSliceInPoint(last_c.x, last_c.y, true);
					}
					Anim_bad_blood_soft.Play();
				}

				Is_anim_stat = !Is_anim_stat;
				#endregion
			}
			// Travel fights ask for the TravelFight request instead of replaying a log. The blood
			// lands within ±100 of (0, 652); random values 0.75 and 0.25 give (50, 602).
			if (panel_data.fight_mode == FightMode.Travel)
			{
				#region travel
				anim_stage = 1;
				anim_time_start = Time.time;
				anim_stepper = 0;

				GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.TravelFight);

				Anim_bad_blood_soft.transform.localPosition = new Vector3(
						(-1 + 2*UnityEngine.Random.value) * 100,
						652
						+ (-1 + 2 * UnityEngine.Random.value) * 100, 0);
				Anim_bad_blood_soft.Play();
				Anim_red_lines_soft.Play();
				Is_anim_stat = !Is_anim_stat;

				#endregion
			}
		}

		public void Leave()
		{
			// Ignored during the 2 s exit block that ShowVictory sets.
			if (timerBlockExit <= 0f)
			{
				GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.MainMenu);
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
			}
		}

		private void SkillDodgeUpdate(PanelData data)
		{
			// Dodge needs more than two enemies left (3 or more). It is enabled only when the
			// skill is owned and its cooldown is 0; otherwise the label shows a positive cooldown.
			if (data.enemies_left > 2)
			{
				if (data.skill_hasDodge && data.skill_dodge_cooldown == 0)
				{
					skill_dodge.isEnabled = true;
					if (skill_dodge_cooldown.gameObject.activeSelf)
						skill_dodge_cooldown.gameObject.SetActive(false);
				}
				else
				{
					skill_dodge.isEnabled = false;
					if (data.skill_dodge_cooldown > 0)
					{
						if (!skill_dodge_cooldown.gameObject.activeSelf)
							skill_dodge_cooldown.gameObject.SetActive(true);
						skill_dodge_cooldown.text = data.skill_dodge_cooldown.ToString();
					}
					else if (skill_dodge_cooldown.gameObject.activeSelf)
					{
						skill_dodge_cooldown.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				skill_dodge.isEnabled = false;
				skill_dodge_cooldown.text = string.Empty;
				if (skill_dodge_cooldown.gameObject.activeSelf)
					skill_dodge_cooldown.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// PvP only: while cooldown remains, both attack buttons are disabled and the seconds are
		/// shown. Mathf.Round rounds halves to even, so 2.6 shows 3 and 2.5 shows 2. Other modes
		/// always enable the buttons.
		/// </summary>
		private void SkillUpdatePunch(PanelData data)
		{
			if (data.fight_mode == FightMode.PvP)
			{
				if (skill_attack_cooldown_value > 0)
				{
					if (!skill_attack_cooldown.gameObject.activeSelf)
						skill_attack_cooldown.gameObject.SetActive(true);
					skill_attack_cooldown.text = Mathf.Round(skill_attack_cooldown_value).ToString();
					skill_attack.isEnabled = false;
					skill_attack_screen.isEnabled = false;
				}
				else
				{
					if (skill_attack_cooldown.gameObject.activeSelf)
						skill_attack_cooldown.gameObject.SetActive(false);
					skill_attack.isEnabled = true;
					skill_attack_screen.isEnabled = true;
				}
			}
			else
			{
				if (!skill_attack_cooldown.gameObject.activeSelf)
					skill_attack_cooldown.gameObject.SetActive(false);
				skill_attack.isEnabled = true;
				skill_attack_screen.isEnabled = true;
			}
		}

		bool is_defeat_animation;

		private void StartNewEnemyAnimation()
		{
		}

		private void StartDefeatAnimation()
		{
			// The flag tells OnMoveAnimationEnd to bring in the next enemy avatar once the move
			// ends.
			is_defeat_animation = true;

			fight_condition.Play(string.Format("{0}!", I2.Loc.ScriptLocalization.battle_lose)
				, Color.red, 2f);
		}

		private void StartWinAnimation()
		{
			fight_condition.Play(string.Format("{0}!", I2.Loc.ScriptLocalization.battle_win)
				, Color.green, 2f);
		}

		private void OnMoveAnimationEnd()
		{
			// Runs only after a defeat: it dresses the enemy maniken with the snapshot's avatar
			// and clears the flag.
			if (is_defeat_animation)
			{
				StartNewEnemyAnimation();

				if (!enemy_maniken.gameObject.activeSelf)
					enemy_maniken.gameObject.SetActive(true);
				enemy_maniken.WearAvatar(panel_data.enemy_texture_str);
				is_defeat_animation = false;
			}
		}

		private void OnWinAnimationEnd()
		{
			// Skips only a null texture; GetCurrentData sets an empty string, so lair snapshots
			// still pass.
			if (panel_data.enemy_texture_str != null)
			{
				if (!enemy_maniken.gameObject.activeSelf)
					enemy_maniken.gameObject.SetActive(true);
				enemy_maniken.WearAvatar(panel_data.enemy_texture_str);
				StartNewEnemyAnimation();
			}
		}

		private void StopAllAnimations()
		{
			StopAllCoroutines();
		}

		/// <summary>
		/// Toggles both the value bars and the lagging animation bars.
		/// </summary>
		private void HealthbarsShow(bool value)
		{
			Data.GeneralPrefs.SetObjActive(enemy_stats.health_bar.gameObject, value);
			Data.GeneralPrefs.SetObjActive(player_stats.health_bar.gameObject, value);
			Data.GeneralPrefs.SetObjActive(enemy_stats.health_bar_anim.gameObject, value);
			Data.GeneralPrefs.SetObjActive(player_stats.health_bar_anim.gameObject, value);
		}

		public void OnIndicatorEnemyTooltip()
		{
			string message = string.Empty;

			if (panel_data.fight_mode == UIFight.FightMode.Arena)
				message = Localization.Get("enemies_in_arena");
			if (panel_data.fight_mode == UIFight.FightMode.PvP)
				message = Localization.Get("heroes_at_fight");

			if (message == string.Empty) return;
		}

		private void SetBackground(PanelData data)
		{
			if (data.fight_mode == FightMode.Boss || data.fight_mode == FightMode.Travel)
			{
				background_arena.enabled = false;
			}
			else
			{
				background_arena.enabled = true;
			}

		}

		public void UpdateLog(PanelData data)
		{
			// Only messages whose keys are new since the previous snapshot are appended. Previous
			// keys {1,2} and new keys {1,2,3} append only message 3; a null messages field adds
			// nothing.
			if (data.messages != null)
			{
				List<string> messages_log = new List<string>();
				if ((panel_data == null) || (panel_data.messages == null))
				{
					messages_log.AddRange(data.messages.Values);
				}
				else
					foreach (int key in data.messages.Keys)
					{
						if (!panel_data.messages.ContainsKey(key))
						{
							messages_log.Add(data.messages[key]);
						}
					}
				log.AddMessages(messages_log);
			}
		}

		#region animations

		public void ShowAnimHP(int num, Transform parent)
		{
			ShowAnimHP(num, parent, 0, 0);
		}

		/// <summary>
		/// The number is added under the parent's parent, the space where parent.localPosition is
		/// measured, so the offset is applied correctly. A parent at (100,40) with offset
		/// (-260,230) starts at (-160,270) and rises 250 to (-160,520). It is destroyed when its
		/// alpha tween finishes.
		/// </summary>
		public void ShowAnimHP(int num, Transform parent, float x, float y)
		{
			var New_obj = NGUITools.AddChild(parent.parent.gameObject, Prefab_HP_anim);
			if(!New_obj.activeSelf)
				New_obj.SetActive(true);
			New_obj.GetComponent<UILabel>().text = num.ToString();
			New_obj.transform.localPosition = new Vector3(parent.localPosition.x + x, parent.localPosition.y + y, 0);
			New_obj.GetComponent<TweenPosition>().from = New_obj.transform.localPosition;
			New_obj.GetComponent<TweenPosition>().to = New_obj.GetComponent<TweenPosition>().from + new Vector3(0, 250, 0);
			EventDelegate.Add(New_obj.GetComponent<TweenAlpha>().onFinished, () => { Destroy(New_obj); });
		}

		/// <summary>
		/// Grows the boss from 0.05 to full scale, advancing once per frame; speed 2.5 takes about
		/// 0.4 s. Lerp clamps the last step, so overshooting 1 still ends at scale 1.
		/// </summary>
		IEnumerator BossAppearAnimation(float speed)
		{
			float real_time = Time.realtimeSinceStartup;
			if (Boss != null)
			{
				float timer = 0f;
				Boss.transform.localScale = Vector3.one * 0.05f;
				while (timer < 1f) {
					
					timer += Time.deltaTime * speed;
					Boss.transform.localScale = Vector3.one * Mathf.Lerp(0.05f, 1f, timer);
					yield return 0;
				}
			}
			yield break;
		}

		public void OnBossInfo()
		{
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.WindowOpens, 0.05f);
			Tools.Log.Write("BossInfo id = {0}", Data.Player.lair_id);
			// is_ready stays true until OnDisable clears it.
			boss_info.is_ready = true;
			boss_info.Set();
			Debug.Log("SET 3");
		}

		/// <summary>
		/// A value of 1 pops IMG in from 0 to 1 and 0 shrinks it from 1 to 0, over 0.35 s. Sample
		/// snaps it to the start scale before playing. onFinished is cleared so a hide callback
		/// added after an earlier shrink cannot hide the image after it pops in.
		/// </summary>
		public void SetTweenBossIMG(float value)
		{
			if (Boss != null)
			{
				var IMG = Boss.transform.Find("IMG");
				TweenScale TS = NGUITools.AddMissingComponent<TweenScale>(IMG.gameObject);
				TS.duration = 0.35f;
				TS.from = Vector3.one * (1 - value);
				TS.to = Vector3.one * (value);
				TS.value = TS.from;
				TS.ResetToBeginning();
				TS.tweenFactor = 0f;
				TS.Sample(0, true);
				TS.onFinished.Clear();
				TS.PlayForward();
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.BattleEnemyEnter);
			}
		}

		#endregion

		#region Intro

		public void SetIntro(IntroState state = IntroState.Begin)
		{
			// Every intro state hides the side panels and the chest and marks the screen as being
			// in the intro.
			Data.GeneralPrefs.SetObjActive(TP_left_side.gameObject, false);
			Data.GeneralPrefs.SetObjActive(TP_right_side.gameObject, false);
			Data.GeneralPrefs.SetObjActive(flyingChest.gameObject, false);
			currentState = state;
			GameCore.Common.AudioManager.PlayBackgroundBattleMusic("lair");
			isIntro = true;
			if (state == IntroState.Begin)
			{
				Data.GeneralPrefs.SetObjActive(flyingChest.gameObject, false);

				// Begin deactivates every boss under the anchor, hides the stat frames, places the
				// intro boss but keeps its "boss" child hidden until BossAppear, starts the intro
				// tutorial, and rewinds the HUD fade with the skill buttons hidden.
				for (int i = 0; i < BossAnchor.childCount; i++)
				{
					BossAnchor.GetChild(i).gameObject.SetActive(false);
				}
				player_stats.gameObject.SetActive(false);
				enemy_stats.gameObject.SetActive(false);
				var New_Boss = Tools.Memory.FENNOVO_boss_pool.GetIntroBoss();
				if (New_Boss != null)
				{
					New_Boss.parent = BossAnchor;
					New_Boss.localScale = Vector3.one;
					New_Boss.localPosition = Vector3.zero;
					Boss = New_Boss.Find("boss").gameObject;
					Data.GeneralPrefs.SetObjActive(Boss.transform.parent.gameObject, true);
					Boss.SetActive(false);

					GameCore.Common.ActionManager.Instance.Tutorial.V_height_sv = -140f;
					GameCore.Common.ActionManager.Instance.Tutorial.Init_OneTimeTutorial(Tutorial.TutorialCommon.KindTutorial.Intro);



					if (!this.gameObject.activeSelf)
					{
						this.gameObject.SetActive(true);
					}
					TA_hud.enabled = true;
					TA_hud.ResetToBeginning();
					TA_hud.tweenFactor = 0f;
					TA_hud.enabled = false;
					skill_attack.gameObject.SetActive(false);
					skill_dodge.gameObject.SetActive(false);
					skill_switch.gameObject.SetActive(false);
				}
			}
			else
			if (state == IntroState.BossAppear)
			{
				Data.GeneralPrefs.SetObjActive(Boss, true);
				StartCoroutine(BossAppearAnimation(2.5f));
				SetTweenBossIMG(1);
			}
			else
			if (state == IntroState.StartFight)
			{
				// The attack button appears, and the next Punch moves to End.
				skill_attack.gameObject.SetActive(true);
			}
			else
			if (state == IntroState.End)
			{
				// End fades the HUD in, plays the win effect, shrinks IMG and hides it when the
				// shrink finishes, then hands over to OnFinishIntro after 1 s.
				TA_hud.enabled = true;
				TA_hud.Play();
				win_animation_2.Play();
				SetTweenBossIMG(0);
				TweenScale TS = NGUITools.AddMissingComponent<TweenScale>(Boss.transform.Find("IMG").gameObject);
				EventDelegate.Add(TS.onFinished, () =>
				{
					if (Boss.transform.Find("IMG").gameObject.activeSelf)
						Boss.transform.Find("IMG").gameObject.SetActive(false);
				});

				if (boss_info.gameObject.activeSelf)
				{
					boss_info.Close();
				}
				Invoke(nameof(OnFinishIntro), 1f);
			}
		}

		private void OnFinishIntro()
		{
			if (boss_info.gameObject.activeSelf)
			{
				boss_info.gameObject.SetActive(false);
			}
			reward.SetIntroReward();
		}

		/// <summary>
		/// Destroys the intro prefab, the boss's parent, instead of returning it to the pool; it
		/// acts only while the intro is active.
		/// </summary>
		public void DestroyIntro()
		{
			if (isIntro && Boss != null)
			{
				Destroy(Boss.transform.parent.gameObject);
			}
		}

		#endregion

		#region lair

		/// <summary>
		/// Each call alternates the chest's flight. After an outward flight it returns over 12 s
		/// with the child rotations and bob turned off; after a return it flies out over 3 s with
		/// them turned on.
		/// </summary>
		public void OnFlyComplete()
		{
			if (!flyReverse)
			{
				flyingChest.duration = 12f;
				flyingChest.PlayReverse();
				Array.ForEach(flyingChest.gameObject.GetComponentsInChildren<TweenRotation>()
					, x => x.enabled = false);
				flyingChest.gameObject.transform.GetChild(0).GetComponent<TweenPosition>().enabled = false;
			}
			else
			{
				flyingChest.duration = 3f;
				flyingChest.PlayForward();
				Array.ForEach(flyingChest.gameObject.GetComponentsInChildren<TweenRotation>()
					, x => x.enabled = true);
				flyingChest.gameObject.transform.GetChild(0).GetComponent<TweenPosition>().enabled = true;
			}
			flyReverse = !flyReverse;
		}

		public void OnChestClick()
		{
			GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.MenuClick);
			if (lair_gold_left == 0) return;
			UI.Tooltip.UITooltip.ShowBBCode("[center]" + string.Format(I2.Loc.ScriptLocalization.tooltip_lair_goldLimit, "[img=20]/view/image/icons/gold.png[/img]" + lair_gold_left) + "[/center]");
		}

		/// <summary>
		/// Activates the screen first so the coroutine can start. A saved index of 0 starts from
		/// the target alone; otherwise the index is clamped to the log length and the state after
		/// entry index-1 is shown. With 5 entries, a saved 3 shows log[2] and a saved 7 shows
		/// log[4]. A positive saved index therefore needs a non-empty log.
		/// </summary>
		public void Init(LairFight fight)
		{
			currentFight = fight;
			action_stopper = false;
			isFirstPunch = true;
			lairFight = fight;
			Data.GeneralPrefs.SetObjActive(this.gameObject, true);
			int currentLairPunch = currentLairPunchSv;
			Debug.Log("currentLairPunch  =  " + currentLairPunch);
			if (currentLairPunch == 0)
			{
				Debug.Log("## currPunchIndex == 0 __ " + lairFight.info.health);
				StartCoroutine(SetCurrentData(null, lairFight.info));
			}
			else
			{
				Debug.Log("-- currPunchIndex != 0 __ " + lairFight.info.health);
				if (currentLairPunch > lairFight.log.Count)
				{
					currentLairPunch = lairFight.log.Count;
				}
				StartCoroutine(SetCurrentData(lairFight.log[currentLairPunch - 1], lairFight.info));
			}
		}

		private void OnNextPunch()
		{
			Tools.Log.Write("OnNextPunch");
			// On the first punch of a fight, the health tween handlers are subscribed and the boss
			// transform is captured for AnimateBoss.
			if (isFirstPunch)
			{
				playerHealthTween.OnChange += OnPlayerHealthChanges;
				enemyHealthTween.OnChange += OnEnemyHealthChanges;
				initBossPosition = Boss.transform.position;
				initBossScale = Boss.transform.localScale;
				isFirstPunch = false;
			}
			int currentLairPunch = currentLairPunchSv;
			Tools.Log.Write("currPunchIndex = {0}", currentLairPunch);
			// A saved index already at the log length means the fight is over; the punch does
			// nothing.
			if (currentLairPunch >= lairFight.log.Count)
			{
				Tools.Log.Write("LastPunch!!!!");
				return;
			}

			LairLogItem tmpLogItem = lairFight.log[currentLairPunch];

			switch (tmpLogItem.target.ability)
			{
				case "rage":
					ShowAnimBlood(true, Boss.transform, UnityEngine.Random.Range(-100, 100), UnityEngine.Random.Range(-100, 100), 1);
					Debug.Log("HAHA RAGE");
					break;
				case "punch":
					Data.GeneralPrefs.PlayTweenAnimationFromStart(this.tweenPosEnemyAttack, true);
					Data.GeneralPrefs.PlayTweenAnimationFromStart(this.tweenScaleEnemyAttack, true);
					Debug.Log("HAHA punch");
					break;
				default:
					break;
			}

			switch (tmpLogItem.player.ability)
			{
				case "protect":
					AnimateTweenerPrefab(prefabPlayerProtect);
					Debug.Log("HAHA protect");
					break;
				case "block":
					AnimateTweenerPrefab(prefabPlayerBlock);
					Debug.Log("HAHA block");
					break;
				default:
					break;
			}
			// With 3 entries and a saved 1, this punch plays log[1] and saves 2. The next plays
			// log[2], reaches 3, and takes the final branch, which saves 2 (count - 1).
			currentLairPunch++;
			if (currentLairPunch >= lairFight.log.Count)
			{
				// Final entry: punching is blocked, the attack button is hidden, and the saved
				// index stays on the last entry.
				action_stopper = true;
				AnimateBoss();
				skill_attack.gameObject.SetActive(false);
				skill_attack_screen.isEnabled = false;
				currentLairPunchSv = lairFight.log.Count - 1;
				// On a win, the enemy damage shows after 0.1 s, the boss image shrinks and hides,
				// and ShowVictory follows 0.2 s later.
				if (tmpLogItem.win)
				{
					if (tmpLogItem.target.lastDamage > 0)
					{
						StartCoroutine(ShowDamage(0.1f, tmpLogItem.target.healthLeft, lairFight.info.health, tmpLogItem.target.lastDamage, false));
					}
					win_animation_2.Play();
					SetTweenBossIMG(0);
					TweenScale TS = NGUITools.AddMissingComponent<TweenScale>(Boss.transform.Find("IMG").gameObject);
					EventDelegate.Add(TS.onFinished, () =>
					{
						if (Boss.transform.Find("IMG").gameObject.activeSelf)
							Boss.transform.Find("IMG").gameObject.SetActive(false);
					});
					
					Invoke(nameof(ShowVictory), 0.2f);
				}
				else
				{
					// On a loss, both damages show, the player's at 0.4 s so the hits are
					// staggered, and MazeLoseAnimation requests the reward 0.9 s later, in lair
					// fights as well as maze fights.
					if (tmpLogItem.target.lastDamage > 0)
					{
						StartCoroutine(ShowDamage(0.1f, tmpLogItem.target.healthLeft, lairFight.info.health, tmpLogItem.target.lastDamage, false));
					}
					if (tmpLogItem.player.lastDamage > 0)
					{
						StartCoroutine(ShowDamage(0.4f, tmpLogItem.player.healthLeft, Data.Player.health, tmpLogItem.player.lastDamage, true));
					}

					Debug.Log("REWARD 1");
					StartCoroutine(MazeLoseAnimation());
				}
			}
			else
			{
				// Mid-fight the boss recoils, both damages show, and the advanced index is saved
				// so a reopened screen resumes at the next entry.
				AnimateBoss();

				if (tmpLogItem.target.lastDamage > 0)
				{
					StartCoroutine(ShowDamage(0.1f, tmpLogItem.target.healthLeft, lairFight.info.health, tmpLogItem.target.lastDamage, false));
				}
				if (tmpLogItem.player.lastDamage > 0)
				{
					StartCoroutine(ShowDamage(0.4f, tmpLogItem.player.healthLeft, Data.Player.health, tmpLogItem.player.lastDamage, true));
				}

				currentLairPunchSv = currentLairPunch;
			}
		}

		/// <summary>
		/// Resets the saved index so the next fight starts from the first entry; only Boss and Maze
		/// modes send a reward request.
		/// </summary>
		private void GetReward()
		{
			currentLairPunchSv = 0;
			if (mode == FightMode.Boss)
			{
				GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.LairReward);
			}
			else
			if (mode == FightMode.Maze)
			{
				GameCore.Common.ActionManager.RequestAdd(() =>
				{
					GameCore.Common.ActionManager.Request<Net.MazeRequest>().SendBattleReward();
				});
			}
		}

		private void AnimateBoss()
		{
			AnimateBoss(0.8f);
		}

		/// <summary>
		/// Pushes the boss to 1.3 times its captured scale and 50 units right, shaped by the
		/// serialized curves over the duration (0.8 s by default). The hit sound plays at half the
		/// duration, 0.4 s, and the red lines play when the scale tween finishes.
		/// </summary>
		private void AnimateBoss(float duration)
		{
			TweenScale TS = NGUITools.AddMissingComponent<TweenScale>(this.Boss);
			TS.duration = duration;
			TS.from = initBossScale;
			TS.to = initBossScale * 1.3f;
			TS.animationCurve = bossScaleCurve;
			TS.method = UITweener.Method.Linear;
			TS.ResetToBeginning();
			EventDelegate.Add(TS.onFinished, () =>
			{
				Anim_red_lines_soft.Play();
			});
			TS.Play();
			TweenPosition TP = NGUITools.AddMissingComponent<TweenPosition>(this.Boss);
			TP.duration = duration;
			TP.from = initBossPosition;
			TP.to = initBossPosition + new Vector3(50, 0, 0);
			TP.animationCurve = bossPositionCurve;
			TP.method = UITweener.Method.Linear;
			TP.ResetToBeginning();
			TP.Play();
			Boss.transform.parent.GetComponent<UIFight_BossSounds>().PlayHit(duration*0.5f);
		}

		/// <summary>
		/// After the delay, the main bar jumps to the new fraction while the lag bar tweens from
		/// its current value; 450 of 600 gives 0.75. Player hits also show the number at x between
		/// -270 and -250 and shake the player.
		/// </summary>
		private IEnumerator ShowDamage(float delay, int health, int maxHealth, int damage, bool isPlayer)
		{
			yield return new WaitForSeconds(delay);
			if (isPlayer)
			{
				player_stats.health_bar.value = (float)health / (float)maxHealth;
				playerHealthTween.Play(player_stats.health_bar_anim.value, (float)health / (float)maxHealth);
				player_stats.Set(health);
				ShowAnimHP(damage, HP_damage_anchor.transform, UnityEngine.Random.Range(-270f, -250), 230);
				Anim_player_shake.Run();
			}
			else
			{
				enemy_stats.health_bar.value = (float)health / (float)maxHealth;
				enemyHealthTween.Play(enemy_stats.health_bar_anim.value, (float)health / (float)maxHealth);
				enemy_stats.Set(health);
				ShowAnimHP(damage, Anim_bad_blood_soft.transform);
			}
		}

		private void OnPlayerHealthChanges(float value)
		{
			
		}
		private void OnEnemyHealthChanges(float value)
		{
			
		}

		public void ShowReward(LairReward lairReward)
		{
			GameCore.Common.AudioManager.SwitchBackgroundBattleMusic("lair");
			// The reward is built from the last log entry, whose win flag becomes the reward
			// state; the trophy waits for ShowTrophy.
			currentLairPunchSv = 0;
			UIReward_v4.inst.Set(GetCurrentData(lairFight.log[lairFight.log.Count - 1], lairFight.info, lairReward).reward);
			trophy_info = lairReward.trophy_data;
			// A won or lost boss fight, as its last log entry tells.
			GameCore.UI.MarketRating.UIMarketRating.CheckRewardBoss(lairFight.log[lairFight.log.Count - 1].win, Data.Player.lair_id);
		}

		[NonSerialized]
		public UIReward_v4.PanelData trophy_info = null;

		/// <summary>
		/// One-shot: the trophy is cleared after showing, so a second call does nothing.
		/// </summary>
		public void ShowTrophy()
		{
			Debug.Log("InitTrophy (Lair) ============================");
			if (trophy_info != null)
			{
				UIReward_v4.inst.Set(trophy_info);
				trophy_info = null;
			}
		}

		private void ShowVictory()
		{
			if (mode == FightMode.Boss)
			{
				// Boss mode: exit is blocked for 2 s and the boss's tweens are reset. The victory
				// overlay scales from 0.5 to 1 and fades in over 0.35 s, and its "Tween" child
				// moves and rotates after 0.15 s over 0.9 s.
				timerBlockExit = 2f;
				var Boss = this.Boss;
				TweenPosition tp_boss = Boss.GetComponent<TweenPosition>();
				TweenScale TS = Boss.GetComponent<TweenScale>();
				Data.GeneralPrefs.SetTweensToNull(true, new UITweener[] { tp_boss, TS });
				Transform victory = Boss.transform.Find("victory");
				if (!victory.gameObject.activeSelf)
					victory.gameObject.SetActive(true);
				TweenScale TS1 = NGUITools.AddMissingComponent<TweenScale>(victory.gameObject);
				TS1.animationCurve = GameCore.Common.ActionManager.Instance.GetComponent<Animations.AnimationCurvesCollection>().normal;
				TS1.duration = 0.35f;
				TS1.from = Vector3.one * 0.5f;
				TS1.to = Vector3.one;
				TS1.tweenFactor = 0f;
				TS1.value = TS1.from;
				TS1.PlayForward();
				TweenAlpha TA1 = NGUITools.AddMissingComponent<TweenAlpha>(victory.gameObject);
				TA1.duration = 0.35f;
				TA1.from = 0f;
				TA1.to = 1f;
				Data.GeneralPrefs.PlayTweenAnimations(new UITweener[]{ TA1 });

				Transform Anim_winner = victory.Find("Tween");
				Anim_winner.gameObject.GetComponent<TweenPosition>().delay
					= Anim_winner.gameObject.GetComponent<TweenRotation>().delay = 0.15f;
				Anim_winner.gameObject.GetComponent<TweenPosition>().duration
					= Anim_winner.gameObject.GetComponent<TweenRotation>().duration = 0.9f;
				Anim_winner.gameObject.GetComponent<TweenPosition>().Sample(0, true);
				Anim_winner.gameObject.GetComponent<TweenPosition>().PlayForward();
				Anim_winner.gameObject.GetComponent<TweenRotation>().Sample(0, true);
				Anim_winner.gameObject.GetComponent<TweenRotation>().PlayForward();
				EventDelegate.Add(Anim_winner.gameObject.GetComponent<TweenPosition>().onFinished, () =>
				{
				});
				Boss.transform.parent.GetComponent<UIFight_BossSounds>().PlayDeath();
				// The boss position tween waits 0.15 + 0.9 = 1.05 s, until the overlay motion
				// ends; the head-drop sound plays 0.05 s earlier, at 1.0 s. The boss then kicks 35
				// units right in 0.1 s on the wave curve.
				tp_boss.delay = Anim_winner.gameObject.GetComponent<TweenPosition>().delay + Anim_winner.gameObject.GetComponent<TweenPosition>().duration;
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.HeadDrop, tp_boss.delay - 0.05f);
				tp_boss.duration = 0.1f;
				tp_boss.from = Vector3.zero;
				tp_boss.to = Vector3.right * 35;
				tp_boss.animationCurve = GameCore.Common.ActionManager.Instance.GetComponent<Animations.AnimationCurvesCollection>().wave;
				// The rebound moves by -0.75 times the first offset, to -26.25 on x. By the time
				// this runs, delay has been reset to 0, so GetReward is invoked 0.3 + 0 + 0.1 =
				// 0.4 s later. The callback is one-shot, so the rebound's own end does not replay it.
				EventDelegate.Add(tp_boss.onFinished, () =>
				{
					tp_boss.to = -0.75f * tp_boss.to;
					Data.GeneralPrefs.PlayTweenAnimationFromStart(tp_boss, true);
					Invoke(nameof(GetReward), 0.3f + tp_boss.delay + tp_boss.duration);
				}, true);
				Data.GeneralPrefs.PlayTweenAnimations(new UITweener[] { tp_boss });
				tp_boss.delay = 0;
				// Kept so OnDisable can destroy this tween.
				tpToDelete = tp_boss;
			}
			else if (mode == FightMode.Maze)
            {
				// In Maze mode there is no overlay, only the kill sound, and the reward request
				// follows 0.3 s later.
				timerBlockExit = 2f;
				var Boss = this.Boss;
				TweenPosition tp_boss = Boss.GetComponent<TweenPosition>();
				TweenScale TS = Boss.GetComponent<TweenScale>();
				Data.GeneralPrefs.SetTweensToNull(true, new UITweener[] { tp_boss, TS });
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.BattleKillBoss);
				Invoke(nameof(RewardLair), 0.3f);
			}
		}

		/// <summary>
		/// Same reward routing as GetReward, but it also closes the boss info panel first.
		/// </summary>
		private void RewardLair()
        {
			Debug.Log("RewardLair = " + mode);
			currentLairPunchSv = 0;

			if (boss_info.gameObject.activeSelf)
			{
				boss_info.Close();
			}

			if (mode == FightMode.Boss)
			{
				GameCore.Common.ActionManager.RequestClass_add(GameCore.Common.ActionManager.RequestTypes.LairReward);
			}
			else
			if (mode == FightMode.Maze)
			{
				GameCore.Common.ActionManager.RequestAdd(() =>
				{
					GameCore.Common.ActionManager.Request<Net.MazeRequest>().SendBattleReward();
				});
			}
		}

		TweenPosition tpToDelete = null;

		/// <summary>
		/// Always builds a FightMode.Boss snapshot. Without a log entry, the enemy is at full
		/// health, both damages are 0, and player health comes from playerMazeHp in Maze mode or
		/// from the player's maximum otherwise. The reward state is a win only when an entry exists
		/// and is flagged win, and null drop items leave an empty item list.
		/// </summary>
		private PanelData GetCurrentData(LairLogItem logItem, LairTarget target, LairReward reward = null)
		{
			PanelData temp = new PanelData(FightMode.Boss);
			temp.enemies_left = lairFight.lairLeft;
			temp.enemy_damage = logItem != null ? logItem.target.lastDamage : 0;
			temp.enemy_defense = target.defense;
			temp.enemy_health = target.health;
			temp.enemy_health_left = logItem != null ? logItem.target.healthLeft : target.health;
			temp.enemy_name = target.name;
			temp.enemy_strength = target.strength;
			temp.enemy_texture_str = string.Empty;
			temp.isFirstTimeShown = lairFight.tutorial;
			temp.player_damage = logItem != null ? logItem.player.lastDamage : 0;
			temp.player_name = Data.Player.player_name;
			temp.player_defense = Data.Player.defense;
			temp.player_strength = Data.Player.strength;
			temp.player_health = Data.Player.health;
			if (logItem != null)
			{
				temp.player_health_left = logItem.player.healthLeft;
			}
			else if (mode == FightMode.Maze)
			{
				temp.player_health_left = playerMazeHp;
			}
			else
			{
				temp.player_health_left = Data.Player.health;
			}
			
			temp.player_texture_str = Data.Player.str_avatar;
			if (reward != null)
			{
				temp.reward = new UIReward_v4.PanelData();
				temp.reward.gold = reward.gold;
				temp.reward.silver = reward.silver;
				temp.reward.exp = reward.expirience;
				temp.reward.state = logItem != null ? logItem.win : false;
				temp.reward.type = UIReward_v4.RewardType.Lair;
				temp.reward.items = new List<UIReward_v4.ItemData>();
				if (reward.dropItems != null)
				{
					foreach (UIArena.DropItem item in reward.dropItems)
					{
						UIReward_v4.ItemData inf = new UIReward_v4.ItemData();
						inf.item_id = item.itemId;
						inf.slot_id = item.slotId;
						inf.type_id = item.typeId;
						inf.quality = item.quality;
						inf.name = item.name;
						inf.level = item.level;
						inf.level_max = item.levelMax;
						inf.best = item.canEquip;
						temp.reward.items.Add(inf);
					}
				}
			}
			return temp;
		}

		/// <summary>
		/// Waits 0.05 s before applying the snapshot.
		/// </summary>
		private IEnumerator SetCurrentData(LairLogItem logItem, LairTarget target, LairReward reward = null)
		{
			yield return new WaitForSeconds(0.05f);
			this.Set(GetCurrentData(logItem, target, reward));
		}

		#endregion lair

		#region Тестовая функция
		void UpdateTest()
		{
			if (Input.GetKey(KeyCode.RightShift))
			{
			}
		}
		#endregion

		#region Maze Boss

		/// <summary>
		/// Gives the last hits 0.9 s to play before the reward request.
		/// </summary>
		private IEnumerator MazeLoseAnimation()
		{
			yield return new WaitForSeconds(0.9f);
			GetReward();
		}
		#region Lose animations
		[Header("Анимация поражения", order = 1)]
		public static bool isNeedResetLoseAnimation = false;
		public TweenScale tsAllBackground;
		public TweenPosition tpAllBackground;
		public TweenRotation trAllBackground;
		public TweenAlpha taRedBloodOverlay;
		public TweenAlpha taRedBloodOverlay2;
		public TweenAlpha taBlackTotalOverlay;
		public TestAnimation AnimLose;
		private UITweener tweenerComponent;
		/// <summary>
		/// Plays the lose animation, hides the player maniken, picks the kill sound by avatar
		/// gender, and sets the static flag so OnEnable resets the tweens next time. It returns
		/// 0.17 + 0.1 = 0.27 s.
		/// </summary>
		private float AnimateLose()
		{
			AnimLose.Play = true;
			Data.GeneralPrefs.SetObjActive(this.player_maniken.transform, false);

			bool isManAvatar = Data.GeneralPrefs.IsMenAvatar(Data.Player.str_avatar);
			if (isManAvatar)
			{
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.BattlePvpKillMen);
			}
			else
			{
				GameCore.Common.AudioManager.PlaySound(GameCore.Common.AudioManager.SoundList.BattlePvpKillWomen);
			}
			float delay = 0.1f;
			Debug.Log("AnimateLose");
			trAllBackground.duration = 1f;
			trAllBackground.delay = delay;
			isNeedResetLoseAnimation = true;
			return 0.17f + delay;
		}

		private void AnimateTweenerPrefab(GameObject prefab)
		{
			AnimateTweenerPrefab(prefab, true);
		}

		/// <summary>
		/// Activates the object and restarts its alpha and scale tweens, then every UITweener found
		/// by GetComponentsInChildren, which also returns the object's own tweeners.
		/// </summary>
		private void AnimateTweenerPrefab(GameObject prefab, bool withChilds)
		{
			Data.GeneralPrefs.SetObjActive(prefab, true);

			tweenerComponent = prefab.GetComponent<TweenAlpha>();
			if (tweenerComponent != null)
			{
				Data.GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent, true);
			}
			tweenerComponent = prefab.GetComponent<TweenScale>();
			if (tweenerComponent != null)
			{
				Data.GeneralPrefs.PlayTweenAnimationFromStart(tweenerComponent, true);
			}
			if (withChilds && prefab.transform.childCount > 0)
			{
				UITweener[] tmp = prefab.transform.GetComponentsInChildren<UITweener>();
				if (tmp.Length > 0)
				{
					for (int i = 0; i < tmp.Length; i++)
					{
						Data.GeneralPrefs.PlayTweenAnimationFromStart(tmp[i], true);
					}
				}
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Spawns a blood splash under the parent at (x, y) with a uniform scale. The "rage"
		/// ability passes int Random.Range(-100, 100), whose upper bound is exclusive, so offsets
		/// run from -100 to 99.
		/// </summary>
		public void ShowAnimBlood(bool isBig, Transform parent, float x, float y, float scale)
		{
			GameObject tmpGo = null;
			tmpGo = NGUITools.AddChild(parent.gameObject, prefabBigBloodAnimation);
			if(!tmpGo.activeSelf)
				tmpGo.SetActive(true);
			tmpGo.transform.localScale = Vector3.one * scale;
			tmpGo.transform.localPosition = new Vector3(x, y, 0);
		}
	}
}
