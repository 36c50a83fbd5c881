/*
 * Runs the arena fight screen. Set(ArenaFights) caches the server's batch of fights and reads the
 * current fight index, which PlayerPrefs stores per player id. It turns that enemy and the
 * player's stats into a PanelData and passes it to Set(PanelData), which lays out the panels,
 * podium and attack button and starts the enemy-appearance coroutine. A swipe on slice_tool calls
 * Punch and then OnNextEnemy, which advances and saves the index, plays the win or loss effects,
 * and runs AttackAnimationNew for the next enemy. After maxFightsCount fights it requests the
 * reward and blocks leaving for two seconds. The methods share panel_data, old_data, is_enable,
 * is_renew, needUpdateAmulet and Is_ready_to_fight, and several PlayerPrefs flags switch visual
 * parts on or off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.UI.Common.Parts;
using GameCore.UI.Fight;
using GameCore.UI.Maniken;
using UnityEngine;

namespace GameCore.UI.Fight
{
	public class UIArena : MonoBehaviour, UIRootNode
	{
		#region Data classes
		/// <summary>
		/// Snapshot of one screen state read by Set(PanelData): both fighters' stats and avatar
		/// strings, the remaining enemy count, and an optional fight result and reward. It is built
		/// in Set(ArenaFights) or replayed from old_data.
		/// </summary>
		public class PanelData
		{
			public string player_name;
			public int player_strength;
			public int player_defense;
			public int player_health;
			public string player_texture_str;

			public string enemy_name;
			public int enemy_strength;
			public int enemy_defense;
			public int enemy_health;
			public string enemy_texture_str;
			/// <summary>
			/// True for an elite enemy: the header switches to the difficult sprites, the
			/// C_difficult name colour and the fire animation, and a win plays the elite sound.
			/// </summary>
			public bool enemy_force;
			/// <summary>
			/// maxFightsCount minus the current fight index, so 15 at the start of a run and 1
			/// before the last fight. 15 can trigger the podium animation, and 0 blanks the counter
			/// text.
			/// </summary>
			public int enemies_left;

			/// <summary>
			/// When set, Set adds its items to the loot animation and plays the end-of-fight sound,
			/// and AttackAnimation_new plays its hit phase. When null, that phase is skipped and
			/// the amulet status is refreshed instead.
			/// </summary>
			public ArenaFightResult arena_fight_result;
			/// <summary>
			/// When set, Set disables the go-home button and UpdateUpperPanel opens the reward
			/// window instead of drawing the enemy header.
			/// </summary>
			public UIReward_v4.PanelData result_data;
			public bool is_amulet_upgrade;
			public bool needShowTutorial;

			/// <summary>
			/// Defaults to true. SetOldData clears it so that a replayed snapshot snaps the maniken
			/// tweens to their end values instead of animating.
			/// </summary>
			public bool is_play_anim = true;
		}

		public class ArenaFightResult
		{
			/// <summary>
			/// True means the player won; it chooses the win or loss sound and bang effect.
			/// </summary>
			public bool result_status;
			public int result_exp;
			public int result_silver;
			public List<int> items;
		}

		/// <summary>
		/// Item dropped by one fight; in this class only itemId is read, by AttackAnimationNew for
		/// the loot animation and the item request.
		/// </summary>
		public class DropItem
		{
			public int id;
			public int typeId;
			public int itemId;
			public int strength;
			public int health;
			public int defense;
			public int slotId;
			public int level;
			public int points;
			public int runeId;
			public int orePoint;
			public string name;
			public int quality;
			public int levelMax;
			public string img;
			public int totalBonus;
			public int sumStats;
			public int pointsNext;
			public bool canReforge;
			public bool canEquip;
			public bool canUse;
		}

		/// <summary>
		/// One enemy in the server batch with its outcome already decided: lose == 1 marks a player
		/// loss, force marks an elite enemy, avatar is the string used to dress the maniken, and
		/// item is an optional drop.
		/// </summary>
		public class ArenaFight
		{
			public string name;
			public int health;
			public int strength;
			public int defense;
			public string avatar;
			public string bigAvatar;
			public int exp;
			public int sil;
			public bool force;
			public int lose;
			public DropItem item;
		}

		/// <summary>
		/// Whole batch for a run; upgradeLink drives the amulet indicator, tutorial starts the
		/// one-time tutorial, and fights is indexed by the saved fight index.
		/// </summary>
		public class ArenaFights
		{
			public bool upgradeLink;
			public bool tutorial;
			public List<ArenaFight> fights;
		}

        /// <summary>
        /// Totals shown by ShowRewardPanel; chestCount is not copied into the reward data.
        /// </summary>
        public class ArenaReward
        {
            public int silver;
            public int exp;
            public int itemCount;
            public int chestCount;
            public int winCount;
        }
		#endregion
		

		#region Constants
		/// <summary>
		/// Fights in one run. The saved index goes back to 0 once it reaches this value, and
		/// enemies_left is this minus the index, e.g. 15 - 3 = 12.
		/// </summary>
		private const int maxFightsCount = 15;
		#endregion
		

		#region Data
		/// <summary>
		/// Last batch passed to Set(ArenaFights); OnNextEnemy reads enemies from it and
		/// SetCashedData replays it.
		/// </summary>
		private ArenaFights arenaFights = null;

		public GameObject prefabWin;
		public GameObject prefabLose;
		public GameObject Obj_test_button;
		public FENNOVO_parallax_object Maniken_parallax;
		public GameObject Test_header;
        public GameObject Test_footer;
        private List<GameObject> objListWinLoseStrings = new List<GameObject>();
        /// <summary>
        /// Parallax background layers, switched on or off together by the "a_Parallax" preference
        /// in OnEnable.
        /// </summary>
        public GameObject[] Obj_bgs = new GameObject[3];
        public UI2DSprite Spr_simple_round;
        public UI2DSprite Spr_simple_line;
        public UI2DSprite Spr_difficult_round;
        public UI2DSprite Spr_difficult_line;
		public UI2DSpriteAnimation Difficult_FireAnim;
        public GameObject Difficult_FireAnim2;
        public TweenColor Dificult_name_tween;
        public Color C_simple;
        public Color C_difficult;
		public TweenAlpha TA_Amulet;
        public GameObject BlackPanel;

		#region Player panel
		public GameCore.UI.Common.Parts.UIStatFrame player_stats;
		#endregion
		
		#region Enemy panel
		public GameCore.UI.Common.Parts.UIStatFrame enemy_stats;
		public Transform Obj_player_anchor;

		public UI2DSprite counter_enemy;
		public UILabel counter_value_enemy;
		#endregion

		#region Enemy animation
		public TweenPosition animate_maniken_position;
		public TweenAlpha animate_maniken_alpha;
		public TweenScale animate_maniken_scale;
		#endregion

		#region Reward animation
		public UILoot loot_animation;
		#endregion

        #region Fight condition text animation
        public FadingTextAnimation fight_condition;
        #endregion

        #region AnimList
        public List<UI2DSpriteAnimation> Anim_list = new List<UI2DSpriteAnimation>();
        /// <summary>
        /// Bang effects chosen by index: AttackAnimation_new and AttackAnimationNew play 0 on a
        /// loss and 1 on a win.
        /// </summary>
        public List<EffectInitializer> Anim_list_2 = new List<EffectInitializer>();
        #endregion

        #region AnimData

        /// <summary>
        /// Flipped by OnToggleAnimation; when false, StartDefeatAnimation and StartWinAnimation
        /// skip their bang effect.
        /// </summary>
        private bool show_animation = true;
        private int V_anim_num = 0;

        //Блокировка выхода из сражения после окончания боя блокируется время анимации сундуков и начала игры заново. 
        private float timerBlockExit = 0f;

        #endregion

		/// <summary>
		/// Data currently on screen. OnDisable sets it to null, which is how Set recognises the
		/// first call after enabling for the podium branch. Inside Set it still holds the previous
		/// data until the assignment near the end.
		/// </summary>
		private PanelData panel_data;

		//Кнопки действия
        public UIButton Button_attack;
		public UIButton Button_go_home;
		//Тестовый класс
		private TestUnloadTextures TUT;

		public UIManikenMasterNGUI ManikenMaster;
		public UIManikenMasterNGUI ManikenMaster_mini;
		public UI2DSprite Spr_enemy_avatar;

        public ShakeAnimation player_shake;
        public TweenAlpha red_flash;
        public UISliceTrail slice_tool;

        public string lastAvatar;
        /// <summary>
        /// Previous PanelData: SetOldData replays it, and Set compares it with the new data to
        /// decide whether to hide the enemy avatar.
        /// </summary>
        public PanelData old_data;
        /// <summary>
        /// Cleared by OnDisable. The first Set afterwards refreshes the header with the new data
        /// and sets it again; the enemy-animation methods refresh the header only while it is true.
        /// </summary>
        private bool is_enable;
        /// <summary>
        /// Set to true when the header has just been refreshed, so that the next Set skips
        /// refreshing it from the older panel_data; Set clears it after that check.
        /// </summary>
        private bool is_renew;
        public Animator PuppetAnim;

        private GameObject tempObj;

        /// <summary>
        /// Set by NeedUpdateAmulet. The next Set(ArenaFights) then only updates the amulet and
        /// re-arms the attack, and Set(PanelData) skips the enemy animation while it is true.
        /// </summary>
        private bool needUpdateAmulet;

        /// <summary>
        /// Set calls Awake directly, so this guard keeps the body to one run; a second run would
        /// subscribe Punch to the swipe event twice.
        /// </summary>
        private bool is_awake = false;

        /// <summary>
        /// Handle returned by TUT.WearAvatar; the coroutines poll its is_updated flag and toggle
        /// can_replace around the hide tweens.
        /// </summary>
        private TestUnloadTextures.ManikenClass Maniken_class;

        private bool is_defeat_animation;

		/// <summary>
		/// Punch ignores swipes until this is true; it is set whenever the attack button is shown
		/// and slice_tool starts.
		/// </summary>
		private bool Is_ready_to_fight = false;

        #region New win animation data
        /// <summary>
        /// TPosition_podium raises the podium; TPosition, TScale and TAlpha move, scale and fade
        /// the enemy figure; FG_widget's depth is raised while the podium rises.
        /// </summary>
        public TweenPosition TPosition_podium;
        public UIWidget FG_widget;
        public UI2DSpriteAnimation BangAnim;
        public TweenPosition TPosition;
        public TweenScale TScale;
        public TweenAlpha TAlpha;
        #endregion
		#endregion
		

		#region Methods
		/// <summary>
		/// Shows the overlay and hides the attack button; DeActivateBlackPanel does the reverse,
		/// and Set calls it first on every update.
		/// </summary>
		public void ActivateBlackPanel()
        {
            if (!BlackPanel.activeSelf)
                BlackPanel.SetActive(true);
            if (Button_attack.gameObject.activeSelf)
                Button_attack.gameObject.SetActive(false);
        }

        public void DeActivateBlackPanel()
        {
            if (BlackPanel.activeSelf)
                BlackPanel.SetActive(false);

			if (!Button_attack.gameObject.activeSelf)
                Button_attack.gameObject.SetActive(true);
        }
        /// <summary>
        /// With no snapshot it queues a request for the full fights list; otherwise it replays the
        /// snapshot without animation.
        /// </summary>
        public void SetOldData()
        {
			Tools.Log.WriteToScreen("SetOldData P1");
            if (old_data == null) {
				ActionManager.RequestClass_add(ActionManager.RequestTypes.ArenaAllFights);
			} else {
				// With is_play_anim false, Set snaps the maniken tweens to their end values
				// instead of starting the enemy animation.
				old_data.is_play_anim = false;
                Set(old_data);
				///Костыль // Исключаем ужасный баг возврата в главное меню. С этой командой Арена работает так, как будто еще в себя не входила. Не обновляет список врагов и т.д.
				ActionManager.Instance.State.state = StateMachine.GameState.FightArena;
			}
        }

        /// <summary>
        /// Resets the screen so the next enable starts clean: no exit block, panel_data null so the
        /// podium check can fire, buttons enabled, swiping stopped, and the enemy and podium tweens
        /// reset with their callbacks and durations.
        /// </summary>
        void OnDisable()
        {
			timerBlockExit = 0f;
            is_enable = false;
            panel_data = null;
            Button_attack.isEnabled = Button_go_home.isEnabled = true;
            slice_tool.Stop();
            SetPodiumToNull();
        }

        /// <summary>
        /// Applies the display preferences each time the screen opens; a missing key reads as 1,
        /// meaning on. It also hides the attack button and stops swiping until Set or the
        /// appearance coroutine re-arms them.
        /// </summary>
        void OnEnable()
        {
            Boolean Is_active = true;

            //Parallax
            for (int i = 0; i < Obj_bgs.Length; i++)
            {
                // The same preference is read on every pass, so all layers end up in the same
                // state.
                Is_active = PlayerPrefs.GetInt("a_Parallax", 1) == 1;
                if (Obj_bgs[i].activeSelf != Is_active)
                {
                    Obj_bgs[i].SetActive(Is_active);
                }
            }
            Maniken_parallax.enabled = PlayerPrefs.GetInt("a_Parallax", 1) == 1;

            //Header
            Is_active = PlayerPrefs.GetInt("a_Header", 1) == 1;
            if (Test_header.activeSelf != Is_active)
            {
                Test_header.SetActive(Is_active);
            }
            //Footer
            Is_active = PlayerPrefs.GetInt("a_Footer", 1) == 1;
            if (Test_footer.activeSelf != Is_active)
            {
                Test_footer.SetActive(Is_active);
            }

            //MovingAnim
            PuppetAnim.enabled = PlayerPrefs.GetInt("MovingAnim", 1) == 1;

            if (Button_attack.gameObject.activeSelf)
            {
                Button_attack.gameObject.SetActive(false);
            }

            slice_tool.Stop();
			Is_ready_to_fight = false;
        }

        public void HideFooter()
        {
            Test_footer.SetActive(false);
        }

        public void ShowFooter()
        {
            Test_footer.SetActive(true);
        }

        /// <summary>
        /// Counts the exit-block timer down by frame time. It also ties the parallax depth of the
        /// maniken's parent to the position tween: factor 0 gives -25, 0.5 gives 0 and 1 gives 25.
        /// </summary>
        public void Update()
        {
          	if (timerBlockExit>0)
            {
            	timerBlockExit -= Time.deltaTime; 
				Debug.Log(timerBlockExit);
            }
			animate_maniken_position.transform.parent.GetComponent<FENNOVO_parallax_object>().parallax_depth = -25 + 50*animate_maniken_position.tweenFactor;
        }

		/// <summary>
		/// Set панели состояния врагов
		/// </summary>
        public void Set(PanelData data)
        {
			Tools.Log.Write("Set(PanelData) P2");
            // Makes sure TUT and the swipe hook exist even when Set runs before Unity has called
            // Awake.
            Awake();
			DeActivateBlackPanel();

            // Podium branch: first Set since enabling, a fresh run (enemies_left 15, i.e. index 0)
            // and the podium preference on. The attack stays hidden and the podium at the bottom
            // until AttackAnimation_new raises it. Any other call snaps the podium up and arms the
            // attack at once.
            if (panel_data == null && data.enemies_left == maxFightsCount && PlayerPrefs.GetInt("ArenaPodiumAnimation", 1) == 1)
            {
                if (Button_attack.gameObject.activeSelf)
                {
                    Button_attack.gameObject.SetActive(false);
                }

                slice_tool.Stop();
				Is_ready_to_fight = false;

                // Sample at 0 puts the podium at its lowered start position.
                TPosition_podium.Sample(0f, true);
            }
            else
            {
                if (!Button_attack.gameObject.activeSelf)
                {
                    Button_attack.gameObject.SetActive(true);
                }

                slice_tool.Run();
				Is_ready_to_fight = true;

                // Sampling, setting the factor and setting the value together leave the tween
                // fully at its raised end, so a later PlayForward has nothing left to play.
                TPosition_podium.Sample(1f, true);
                TPosition_podium.tweenFactor = 1f;
                TPosition_podium.value = TPosition_podium.to;
            }

            /// Сброс анимации врагов
            StopAllAnimations();

            // A pending reward disables going home; Punch also refuses swipes while this button is
            // disabled.
            if (data.result_data != null)
                Button_go_home.isEnabled = false;

            /// Сброс аватара витрины
            if (Spr_enemy_avatar.gameObject.activeSelf &&
                old_data != data)
            {
                Spr_enemy_avatar.gameObject.SetActive(false);
            }

            #region Player panel
            player_stats.Set(data.player_name, data.player_strength, data.player_defense, data.player_health);

            if (PlayerPrefs.GetInt("a_Footer", 1) == 1){
                // The player's avatar is loaded only while the footer preference is on.
                TUT.SetPlayerAvatar(null, 0, Obj_player_anchor, 25, data.player_texture_str);
            }

            #endregion
			
			#region Header
            // Refreshes the header from the previous data unless it was refreshed just before; if
            // that data carried a reward, this opens the reward window.
            if (panel_data != null && !is_renew)
            {
                Debug.Log("UpdateUpperPanel 1");
                UpdateUpperPanel(panel_data);
            }

            is_renew = false;

            if (PlayerPrefs.GetInt("a_Header", 1) == 1){
                //#Enemy panel
                //##Counter
                if (data.enemies_left == 0){
                    counter_value_enemy.text = string.Empty;
                } else {
                    counter_value_enemy.text = data.enemies_left.ToString();
                }
            }

            // On the first Set after enabling, the header is drawn straight from the new data, and
            // is_renew makes the next Set skip the stale refresh.
            if (!is_enable)
            {
				is_enable = true;
				is_renew = true;

                Debug.Log("UpdateUpperPanel 2");
				UpdateUpperPanel(data);
			}
            #endregion

            ///Анимация лута
            if (data.arena_fight_result != null && data.arena_fight_result.items != null)
            {
                // Each item id in the fight result adds one entry to the loot animation.
                foreach(Int32 item_id in data.arena_fight_result.items) {
                    loot_animation.AddItemLoot(item_id);
                }
            }

			///Звук окончания боя
			if (data.arena_fight_result != null) {
				if (old_data.is_play_anim) {
					if (data.arena_fight_result.result_status == true) {
						if (panel_data.enemy_force) {
							AudioManager.PlaySound(AudioManager.SoundList.BattleWinElite);
						} else {
							AudioManager.PlaySound(AudioManager.SoundList.BattleWinSimple);
						}
					} else {
						AudioManager.PlaySound(AudioManager.SoundList.BattleLose);
					}					
				}
			}

            // Assigned only here, after the steps above have read the previous data.
            old_data = panel_data = data;

			// While an amulet update is pending the enemy is neither animated nor snapped.
			if (!needUpdateAmulet) {
				// Normal updates start the appearance coroutine; replays snap the three maniken
				// tweens to their end values.
				if (data.is_play_anim && data.enemies_left >= 0) {
					Tools.Log.Write("StartNewEnemyAnim");
					StartNewEnemyAnimation();
				} else {
					Tools.Log.Write("data.is_play_anim == false");
					animate_maniken_position.tweenFactor = animate_maniken_alpha.tweenFactor = animate_maniken_scale.tweenFactor = 1.0f;
					animate_maniken_position.value = animate_maniken_position.to;
					animate_maniken_alpha.value = animate_maniken_alpha.to;
					animate_maniken_scale.value = animate_maniken_scale.to;
				}
			}

            // The amulet indicator is refreshed only on updates that carry no fight result.
            if (data.arena_fight_result == null){
                UpdateAmuletStatus(data.is_amulet_upgrade);
            }

            // With the position or scale animation turned off in preferences, that tween is forced
            // to its end value so the figure still ends in place.
            if (PlayerPrefs.GetInt("PositionAnim", 1) == 0)
            {
                animate_maniken_position.value = animate_maniken_position.to;
                animate_maniken_position.tweenFactor = 1f;
            }
            if (PlayerPrefs.GetInt("ScaleAnim", 1) == 0)
            {
                animate_maniken_scale.value = animate_maniken_scale.to;
            }
						
            // Tutorial module
            if (data.needShowTutorial){
                // Sets the tutorial's height value and starts one-time tutorial 3.
                ActionManager.Instance.Tutorial.V_height_sv = 50f;
                ActionManager.Instance.Tutorial.Init_OneTimeTutorial(3);
            }

			// At the end of a run with a reward, pending loot is collected at once.
			if (data.enemies_left == 0 && data.result_data != null) {
				loot_animation.ForceCollect();
			}
        }

        /// <summary>
        /// Replays the cached batch if there is one, then hands the enemy and podium tweens to
        /// GeneralPrefs.SetTweensToNull.
        /// </summary>
        public void SetCashedData()
		{
			if (arenaFights != null)
            {
				Set(arenaFights);
				GeneralPrefs.SetTweensToNull(false, TScale, TPosition, TAlpha, TPosition_podium);
			}
        }

		/// <summary>
		/// Метод вызывается при нажатии на атаку в Арене (и установке всех врагов)
		/// </summary>
        public void Set(ArenaFights fights)
        {
            Tools.Log.Write("Set(ArenaFights) P3");
			if (needUpdateAmulet) {
				needUpdateAmulet = false;

				UpdateAmuletStatus(fights.upgradeLink);

                Button_attack.gameObject.SetActive(true);
                slice_tool.Run();
				Is_ready_to_fight = true;

				is_enable = true;
				return;
			}

            arenaFights = fights;

			///Отображаем предыдущего врага
			///Выбирают из всей пачки врагов, данной сервером, текущего врага
			int currFightIndex = PlayerPrefs.GetInt("currentArenaFight" + Data.Player.player_id, 0);
            Tools.Log.Write("currFightIndex = {0}", new object[]{currFightIndex});

            // The saved index must be a valid position in fights.
            ArenaFight fight = arenaFights.fights[currFightIndex];

            //Это новый бой
            if (currFightIndex == 0){
                PlayerPrefs.SetInt("ArenaPodiumAnimation", 1);
            }

			PanelData d = new PanelData();

			d.enemy_defense = fight.defense;
			d.enemy_health = fight.health;
			d.enemy_force = fight.force;
			d.enemy_name = fight.name;
			d.enemy_strength = fight.strength;

			d.enemy_texture_str = fight.avatar;
			d.needShowTutorial = arenaFights.tutorial;
			d.is_amulet_upgrade = arenaFights.upgradeLink;
			d.is_play_anim = true;

			d.player_name = Data.Player.player_name;
			d.player_defense = Data.Player.defense;
			d.player_health = Data.Player.health;
			d.player_strength = Data.Player.strength;
			d.player_texture_str = Data.Player.str_avatar;

			// E.g. saved index 3 gives 15 - 3 = 12 enemies left.
			d.enemies_left = maxFightsCount - currFightIndex;
			Set(d);
        }

        /// <summary>
        /// Метод вызывается по кнопке "Атака"
        /// </summary>
		public void OnNextEnemy()
		{
			if (arenaFights == null || arenaFights.fights == null) {
				Debug.LogError("Wrong fights list!");
				return;
			}
			
			///Выбирают из всей пачки врагов, данной сервером, текущего врага
			int currFightIndex = PlayerPrefs.GetInt("currentArenaFight" + Data.Player.player_id, 0);

			currFightIndex++;
			Tools.Log.Write("currFightIndex = {0}", new object[]{currFightIndex});

			ArenaFight fight = arenaFights.fights[currFightIndex - 1];
			ArenaFight nextFight = currFightIndex < arenaFights.fights.Count ? arenaFights.fights[currFightIndex] : null;

            /// Сброс анимации
            StopAllAnimations();

            // The sound follows the outcome: lose == 1 is a loss, otherwise an elite or simple
            // win.
            if (fight.lose == 1)
            {
                AudioManager.PlaySound(AudioManager.SoundList.BattleLose);
            }
            else if (fight.force)
            {
                AudioManager.PlaySound(AudioManager.SoundList.BattleWinElite);
            }
            else
            {
                AudioManager.PlaySound(AudioManager.SoundList.BattleWinSimple);
            }

            ///Анимация выигранного раунда текстом "Победа" и "Поражение" + анимация главного пациента
            PlayWinLoseStringAnimation(fight.lose == 1 ? false : true);
            ///Анимация нового врага
            StartNewEnemyAnimation(fight, nextFight);

			// After the last fight the saved index goes back to 0, the attack is hidden, going
			// home is disabled, loot is collected and the reward is requested. timerBlockExit then
			// blocks Leave and OnAmulet for 2 seconds.
			if (currFightIndex >= maxFightsCount) {
				PlayerPrefs.SetInt("currentArenaFight" + Data.Player.player_id, 0);

                if (Button_attack.gameObject.activeSelf)
                {
                    Button_attack.gameObject.SetActive(false);
                }

                slice_tool.Stop();
				Button_go_home.isEnabled = false;

				loot_animation.ForceCollect();
				ActionManager.RequestClass_add(ActionManager.RequestTypes.ArenaReward);
                // Здесь блокируется выход из сражения после окончания боя блокируется время анимации сундуков и начала игры заново. 
                timerBlockExit = 2.0f;
			} else {
                Tools.Log.Write("save currFightIndex = {0}", currFightIndex);
                string str1 = "currentArenaFight" + Data.Player.player_id.ToString();
                // Save writes the incremented index to disk right away, so progress in the run
                // survives a restart.
                PlayerPrefs.SetInt(str1, currFightIndex);
                PlayerPrefs.Save();
                Debug.Log(str1);
                Debug.Log(PlayerPrefs.GetInt(str1).ToString());

                Tools.Log.Write("load currFightIndex = {0}, player = {1}", PlayerPrefs.GetInt("currentArenaFight" + Data.Player.player_id, 0), Data.Player.player_id);
			}
		}

        /// <summary>
        /// Adds the win or lose prefab under FG_widget's "Overlay" child, 150 units above its
        /// centre, and activates it; tempObj keeps only the latest one.
        /// </summary>
        private void PlayWinLoseStringAnimation(Boolean isWin) 
        {
            if (isWin) {
                tempObj = NGUITools.AddChild(FG_widget.transform.Find("Overlay").gameObject, prefabWin);
            } else {
                tempObj = NGUITools.AddChild(FG_widget.transform.Find("Overlay").gameObject, prefabLose);
            }
            tempObj.transform.localPosition = Vector3.up * 150f;
            GeneralPrefs.SetObjActive(tempObj, true);
        }

		/// <summary>
		/// Marks the amulet update and requests the fights list again; the next Set(ArenaFights)
		/// then takes its amulet-only branch.
		/// </summary>
		public void NeedUpdateAmulet()
		{
			needUpdateAmulet = true;
			ActionManager.Instance.State.state = StateMachine.GameState.FightArena;
			ActionManager.RequestClass_add(ActionManager.RequestTypes.ArenaAllFights);
		}

		/// <summary>
		/// Показываем панель с сундуками и количеством побед
		/// </summary>
		public void ShowRewardPanel(ArenaReward reward)
		{
            AudioManager.SwitchBackgroundBattleMusic("arena");

            UIReward_v4.PanelData datanew = new UIReward_v4.PanelData();
            datanew.exp = reward.exp;
            datanew.silver = reward.silver;
            datanew.items_trash = reward.itemCount;
            datanew.state = true;
            datanew.type = UIReward_v4.RewardType.Arena;
            datanew.winCount = reward.winCount;
            UIReward_v4.inst.Set(datanew);
        }
		#endregion
		


        #region Awake
        /// <summary>
        /// Runs its body once: it takes the maniken helper TUT from the game state and routes
        /// swipes to Punch.
        /// </summary>
        void Awake()
        {
            if (is_awake) return;
            is_awake = true;

			TUT = TUT = ActionManager.Instance.State.TUT_Mnaiken;

            //Панель удара
            slice_tool.OnSwipeEvent += this.Punch;
        }
        #endregion

		#region NGUI animation

		/// <summary>
		/// Slides and fades the amulet in when status is true and out when false. The tweenFactor
		/// checks skip the play when it is already fully in or out.
		/// </summary>
		public void UpdateAmuletStatus(bool status)
		{
			if (status)
			{
				if (TA_Amulet.tweenFactor < 1.0f) 
				{
					TA_Amulet.PlayForward();
					TA_Amulet.GetComponent<TweenPosition>().PlayForward();
				}
			}
			else
			{ 
                // Clearing the flag on the snapshot stops a later SetOldData replay from showing
                // the amulet again.
                if (old_data != null)
                    old_data.is_amulet_upgrade = false;
				if (TA_Amulet.tweenFactor > 0.0f) 
				{
					TA_Amulet.PlayReverse();
					TA_Amulet.GetComponent<TweenPosition>().PlayReverse();
				}
			}
		}
        #endregion

        #region Kosil

        /// <summary>
        /// Swipe handler. Swipes are ignored until the attack is armed and while go-home is
        /// disabled, which covers a pending reward and the end of a run, so the index cannot move
        /// past the last fight while the reward is coming.
        /// </summary>
        public void Punch()
        {
			if (!Is_ready_to_fight)
				return;
			if (!Button_go_home.isEnabled)
				return;
			OnNextEnemy();
            AudioManager.PlaySound(AudioManager.SoundList.BattleAttack);
        }

        #endregion

        #region Leave Dungeon

		/// <summary>
		/// Поинимаем выход из данжа и возвращаемся в главное меню
		/// </summary>
        public void Leave()
        {
			// Ignored while timerBlockExit is still counting down after the last fight.
			if (timerBlockExit<=0){
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			}
        }

        #endregion

        #region Update

		/// <summary>
        /// Обновление верхней панели, если перед этим был бой
        /// </summary>
		private void UpdateUpperPanel(PanelData data)
		{
			if (panel_data != null && panel_data.result_data != null)
			{
                AudioManager.SwitchBackgroundBattleMusic("arena");

                UIReward_v4.inst.Set(panel_data.result_data);

                if (!ActionManager.Instance.State.Reward.activeSelf)
                    ActionManager.Instance.State.Reward.SetActive(true);
            }
            //Обновляем аватарку
            else if (PlayerPrefs.GetInt("a_Header", 1) == 1)
            {
				/// На время анимации обновление UpperPanel блокируется, поэтому такой костыль
				is_renew = true;

                // Exactly one of the two sprite pairs is shown: difficult for elite enemies,
                // simple for others.
                Spr_difficult_line.enabled = data.enemy_force;
                Spr_difficult_round.enabled = data.enemy_force;
                Spr_simple_line.enabled = !data.enemy_force;
                Spr_simple_round.enabled = !data.enemy_force;

				Difficult_FireAnim2.gameObject.SetActive(data.enemy_force);

                
                if (data.enemy_force){
                    Dificult_name_tween.Play();
					enemy_stats.Set(data.enemy_name, C_difficult, data.enemy_strength, data.enemy_defense, data.enemy_health);
                }
                else
                {
                    Dificult_name_tween.enabled = false;
                    enemy_stats.Set(data.enemy_name, C_simple, data.enemy_strength, data.enemy_defense, data.enemy_health);
                }

                // The stats frame is hidden only for a negative count.
                GeneralPrefs.SetObjActive(enemy_stats.gameObject, data.enemies_left >= 0);
                GeneralPrefs.SetObjActive(counter_enemy.gameObject, true);
                counter_value_enemy.text = data.enemies_left.ToString();
                Debug.Log("ЗАГРУЗКА АВАТАРКИ: " + data.enemy_texture_str);
                TUT.GetSmallAvatar(Spr_enemy_avatar, data.enemy_texture_str);

                // At 0 enemies the avatar is hidden; with a fight result it is shown; otherwise
                // its state is left as it is.
                if (PlayerPrefs.GetInt("a_Header", 1) == 1){
                if (data.enemies_left == 0)
                {
					GeneralPrefs.SetObjActive(Spr_enemy_avatar.gameObject, false);
                }
                else if (data.arena_fight_result != null){
					GeneralPrefs.SetObjActive(Spr_enemy_avatar.gameObject, true);
                }
                }
			}

        }

        /// <summary>
        /// Header update after a swipe, using the next fight directly; a null fight means the run
        /// is over, so the stats, avatar and counter are cleared.
        /// </summary>
        private void UpdateUpperPanel(ArenaFight data, int enemiesLeft)
        {
            if (data == null)
            {
                enemy_stats.Set(string.Empty, C_simple, 0, 0, 0);
                GeneralPrefs.SetObjActive(enemy_stats.gameObject, false);
                GeneralPrefs.SetObjActive(Spr_enemy_avatar.gameObject, false);
				counter_value_enemy.text = string.Empty;
            }
            //Обновляем аватарку
            else if (PlayerPrefs.GetInt("a_Header", 1) == 1)
            {
				/// На время анимации обновление UpperPanel блокируется, поэтому такой костыль
                is_renew = true;

                Spr_difficult_line.enabled = data.force;
                Spr_difficult_round.enabled = data.force;
                Spr_simple_line.enabled = !data.force;
                Spr_simple_round.enabled = !data.force;

                Difficult_FireAnim2.gameObject.SetActive(data.force);
                
                if (data.force)
                {
                    Dificult_name_tween.Play();
                    enemy_stats.Set(data.name, C_difficult, data.strength, data.defense, data.health);
                }

                else
                {
                    Dificult_name_tween.enabled = false;
                    enemy_stats.Set(data.name, C_simple, data.strength, data.defense, data.health);
                }
                Debug.Log("КОЛИЧЕСТВО ВРАГОВ: " + enemiesLeft);

                GeneralPrefs.SetObjActive(enemy_stats.gameObject, enemiesLeft >= 0);
                GeneralPrefs.SetObjActive(counter_enemy.gameObject, true);
                // A count of 0 or less blanks the counter instead of showing a number.
                counter_value_enemy.text = enemiesLeft > 0 ? enemiesLeft.ToString() : string.Empty;
                Debug.Log("ЗАГРУЗКА АВАТАРКИ2: " + data.avatar);
                TUT.GetSmallAvatar(Spr_enemy_avatar, data.avatar);


                if (PlayerPrefs.GetInt("a_Header", 1) == 1)
                {
                    // Unlike the PanelData overload, any non-zero count shows the avatar.
                    if (enemiesLeft == 0)
                    {
                        GeneralPrefs.SetObjActive(Spr_enemy_avatar.gameObject, false);
                    }
                    else 
                    {
                        GeneralPrefs.SetObjActive(Spr_enemy_avatar.gameObject, true);
                    }
                }
            }

        }
		
		/// <summary>
		// Устанавливаем новую анимацию врага поверх старого + анимация главного пациента
		// Метод был переделан под метод со сдвигом 1-го и 2-го манекенов, но нужен был только 1 манекен, поэтому и была создана альтернативная версия
		/// </summary>
		private void StartNewEnemyAnimation()
		{
			Tools.Log.Write("StartNewEnemyAnimation P6");
            // StartCoroutine needs an active GameObject, so the object is switched on first.
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

			// The coroutine starts first; the header refresh below runs in the same frame, before
			// the coroutine's first wait.
			StartCoroutine(AttackAnimation_new());

            if (is_enable && panel_data != null && PlayerPrefs.GetInt("a_Header", 1) == 1)
            {
                Debug.Log("UpdateUpperPanel 3");
				UpdateUpperPanel(panel_data);
			}
		}
        #endregion

		#region Зона полного разрушения кода
		
		/// <summary>
		/// Called from OnNextEnemy before the new index is saved, so the saved index is still the
		/// old one. E.g. old index 4 gives 15 - 4 - 1 = 10, the count after this fight; old index
		/// 14 gives 0, so the counter is blank and the avatar hidden.
		/// </summary>
		private void StartNewEnemyAnimation(ArenaFight fight, ArenaFight next_fight)
		{
			StartCoroutine(AttackAnimationNew(fight, next_fight));

			if (is_enable && arenaFights != null && arenaFights.fights != null && arenaFights.fights.Count > 0 && PlayerPrefs.GetInt("a_Header", 1) == 1) {
                Debug.Log("UpdateUpperPanel new + " + maxFightsCount.ToString() + " __ " + PlayerPrefs.GetInt("currentArenaFight" + Data.Player.player_id, 0));
				UpdateUpperPanel(next_fight, maxFightsCount - PlayerPrefs.GetInt("currentArenaFight" + Data.Player.player_id, 0) - 1);
			}
		}

        #region Version 3
        /// <summary>
        /// Polls TUT.LoadingsFinished every 0.1 s and then runs StartNewEnemyAppear.
        /// </summary>
        private IEnumerator WaitUntilDressed(ManikenLink maniken)
        {
            while (!TUT.LoadingsFinished)
            {
                yield return new WaitForSeconds(0.1f);
            }
            
			StartNewEnemyAppear();

            yield break;
        }
		#endregion

        #region New battle anim

        /// <summary>
        /// Enemy change after Set. With a fight result, it first plays the bang and reverses the
        /// enemy tweens to hide the old figure. It then dresses the maniken, before or after a 0.35
        /// s wait depending on "Is_Preload", and waits until it is updated. Next it either raises
        /// the podium for a fresh run or brings the enemy back in, and finally re-arms the attack
        /// if it is hidden.
        /// </summary>
        private IEnumerator AttackAnimation_new()
        {

            // With no fight result there is nothing to hide, so the figure is reset to its start
            // values instead.
            Boolean SkipFirstPart = (panel_data.arena_fight_result == null);
            Boolean Is_BangAnim = (PlayerPrefs.GetInt("BangAnim", 1) == 1);
            Boolean Is_PositionAnim = (PlayerPrefs.GetInt("PositionAnim", 1) == 1);
            Boolean Is_ScaleAnim = (PlayerPrefs.GetInt("ScaleAnim", 1) == 1);
            Boolean Is_AlphaAnim = (PlayerPrefs.GetInt("AlphaAnim", 1) == 1);

            if (!SkipFirstPart)
            {
                if (Is_BangAnim)
                {
                    if (panel_data.arena_fight_result.result_status == true)
                    {
                        Anim_list_2[1].Play();
                    }
                    else
                    {
                        Anim_list_2[0].Play();
                        player_shake.Run();
                        red_flash.ResetToBeginning();
                        red_flash.PlayForward();
                    }
                }

                if (Is_PositionAnim)
                {
                    TPosition.tweenFactor = 1f;
                    TPosition.value = TPosition.to;
                    TPosition.PlayReverse();
                }

                if (Is_ScaleAnim)
                {
                    TScale.tweenFactor = 1.0f;
                    TScale.value = TScale.to;
                    TScale.PlayReverse();
                }

                if (Is_AlphaAnim)
                {
					Tools.Log.Write("Is_AlphaAnim");
                    if (panel_data.enemy_texture_str != null){
                        TAlpha.tweenFactor = 1.0f;
                        TAlpha.value = TAlpha.to;
                        TAlpha.PlayReverse();
                    }
                    else
                    {
                        TAlpha.tweenFactor = 0.0f;
                        TAlpha.value = TAlpha.to;
                        TAlpha.PlayReverse();
                    }
                }
            }
            else
            {
                if (Spr_enemy_avatar.gameObject.activeSelf)
                    Spr_enemy_avatar.gameObject.SetActive(false);

                TPosition.tweenFactor = 0.0f;
                TPosition.value = TPosition.from;

                TScale.tweenFactor = 0.0f;
                TScale.value = TScale.from;

                TAlpha.tweenFactor = 0.0f;
                TAlpha.value = TAlpha.from;
            }

            Single time_anim_start = Time.time;



            // With preload on, the maniken is dressed before the wait. can_replace stays false
            // while the hide tweens play and is set back to true afterwards.
            if (PlayerPrefs.GetInt("Is_Preload", 1) == 1)
            {
                Debug.Log("// 1 // ============== "+ panel_data.enemy_texture_str);
                
				if (panel_data.enemy_texture_str == null)
                {
                    // With no enemy avatar, maniken slot 1 is unloaded and the avatar sprite
                    // hidden.
                    TUT.UnLoadManiken(1);
                    if (Spr_enemy_avatar.gameObject.activeSelf)
                        Spr_enemy_avatar.gameObject.SetActive(false);
                }
                else
                {
                    if (!Spr_enemy_avatar.gameObject.activeSelf)
                        Spr_enemy_avatar.gameObject.SetActive(true);

					Tools.Log.Write("panel_data.enemy_texture_str = {0}", new object[]{panel_data.enemy_texture_str});

                    Maniken_class = TUT.WearAvatar(ManikenMaster, null, panel_data.enemy_texture_str, 1);
                    Debug.Log("Нарядить " + panel_data.enemy_texture_str);
                    Maniken_class.can_replace = false;
                }
            }

            if (Is_BangAnim || Is_PositionAnim || Is_ScaleAnim || Is_AlphaAnim)
            {
                if (!SkipFirstPart)
                {
                    // Time.time does not change within a frame, so when everything above ran in
                    // the same frame the elapsed part is 0 and the wait is exactly 0.35 s.
                    Single Time_wait = Time.time - time_anim_start + 0.35f;
                    if (Time_wait > 0)
                    {
                        yield return new WaitForSeconds(Time_wait);
                    }
                }
            }

            ///Здесь была загрузка 3 варианта - она регулировалась булевой настройкой.
            ///В новой версии такой функции нет, так как грамотно на лету поменять слои нельзя.
            if (Maniken_class != null) Maniken_class.can_replace = true;
            // Without preload, dressing happens only after the hide phase, so the old figure is
            // not swapped while it is still fading out.
            if (PlayerPrefs.GetInt("Is_Preload", 1) == 0){
                Debug.Log("// 2 // ============== " + panel_data.enemy_texture_str);
                if (panel_data.enemy_texture_str == null)
                {
                    TUT.UnLoadManiken(1);
                }
                else
                {
					Tools.Log.Write("panel_data.enemy_texture_str 2 = {0}", new object[]{panel_data.enemy_texture_str});

                    Maniken_class = TUT.WearAvatar(ManikenMaster, null, panel_data.enemy_texture_str, 1);
                    Debug.Log("Нарядить 2 " + panel_data.enemy_texture_str);
                }
            }

            //////////ЗАГРУЗКА ИЗОБРАЖЕНИЯ ВРАГА
            while (Maniken_class != null && !Maniken_class.is_updated)
            {
                yield return new WaitForSeconds(0.05f);
            }
			
			if (panel_data.enemy_texture_str == null)
                enemy_stats.Set(string.Empty, C_simple, 0, 0, 0);
            else if (!Spr_enemy_avatar.gameObject.activeSelf){
                Spr_enemy_avatar.gameObject.SetActive(true);
            }
			
			//Враг кончился или начинается новый манчкин
            if (SkipFirstPart && panel_data.enemies_left == maxFightsCount && PlayerPrefs.GetInt("ArenaPodiumAnimation", 1) == 1)
            {
                PlayerPrefs.SetInt("ArenaPodiumAnimation", 0);
                
				FG_widget.depth = 100;

                if (!Spr_enemy_avatar.gameObject.activeSelf){
                    Spr_enemy_avatar.gameObject.SetActive(true);
                }

                TPosition.tweenFactor = TScale.tweenFactor = 0.7f;
                TPosition.Sample(0.7f, true);
                TScale.Sample(0.7f, true);

				TAlpha.tweenFactor = 1.0f;
              	TAlpha.value = TAlpha.to;

                TPosition_podium.tweenFactor = 0.0f;
                TPosition_podium.value = TPosition_podium.from;
                TPosition_podium.PlayForward();

                AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.24f);


                /// Анимация подъема пьедестала
                Vector3 Original_pos = TPosition.transform.localPosition;
                while (TPosition_podium.tweenFactor < 1f)
                {
                    // p = (value.y - from.y) / (to.y - from.y) is the podium's progress, and the
                    // enemy is pushed down by the podium's full travel times (1 - p). E.g. from.y
                    // 0, to.y 100 and value.y 25 give an offset of -75, so the figure rises with
                    // the podium and reaches its original spot at p = 1.
                    TPosition.transform.localPosition = Original_pos - Vector3.up * (TPosition_podium.to.y - TPosition_podium.from.y) * (1.0f - (TPosition_podium.value.y - TPosition_podium.from.y) / (TPosition_podium.to.y - TPosition_podium.from.y));
                    yield return null;
                }

                FG_widget.depth = -1;

                // Анимация врага
				
				Single pos_duration = TPosition.duration;
				// The entrance plays at three times the normal duration; the onFinished delegate
				// restores the stored duration and removes itself.
				TPosition.duration *= 3;
				
                TPosition.PlayForward();
				EventDelegate.Add(TPosition.onFinished, delegate{ TPosition.duration = pos_duration; TPosition.onFinished.Clear(); });
                TPosition.PlayForward();
				



				// Same triple-length entrance for the scale tween, with the same restoring
				// delegate.
				Single scale_duration = TScale.duration;
				TScale.duration *= 3;
				
				TScale.PlayForward();
				EventDelegate.Add(TScale.onFinished, delegate{ TScale.duration = scale_duration; TScale.onFinished.Clear(); });
                TScale.PlayForward();

				

                TAlpha.PlayForward();
            }
            else if (panel_data.enemies_left > 0)
            {
                //Включаем ожидание версии
                if (panel_data.enemies_left < maxFightsCount){
                    // Past the first enemy of a run, the podium flag is re-armed so the next fresh
                    // run raises it again.
                    PlayerPrefs.SetInt("ArenaPodiumAnimation", 1);
                }

                if (Is_PositionAnim)
                    TPosition.PlayForward();
                if (Is_ScaleAnim)
                    TScale.PlayForward();
                if (Is_AlphaAnim)
                    TAlpha.PlayForward();
            }

            if (Is_PositionAnim || Is_ScaleAnim || Is_AlphaAnim)
            {
                AudioManager.PlaySound(AudioManager.SoundList.BattleEnemyEnter);
                yield return new WaitForSeconds(0.35f);
            }

            // Attack and swiping are re-armed only when the button is hidden, which happens in the
            // podium branch or after OnEnable.
            if (!Button_attack.gameObject.activeSelf){
                Button_attack.gameObject.SetActive(true);
                slice_tool.Run();
				Is_ready_to_fight = true;

				FG_widget.depth = -1;
			}
        }

        /// <summary>
        /// Resets the podium and enemy tweens through GeneralPrefs and removes their callbacks,
        /// including the duration-restoring delegates. All enemy tween durations go back to 0.35 s.
        /// </summary>
        private void SetPodiumToNull()
        {
            GeneralPrefs.SetTweensToNull(true, TPosition_podium, TAlpha, TScale, TPosition);

            TPosition_podium.onFinished.Clear();
            TAlpha.onFinished.Clear();
            TScale.onFinished.Clear();
            TPosition.onFinished.Clear();

            TAlpha.duration = TScale.duration = TPosition.duration = 0.35f;
        }
        #endregion

        #region  Версия 2 для смены

        /// <summary>
        /// Swipe animation. The saved index read here is still the old one. The fight's item is
        /// added to the loot and requested, the bang matching the outcome plays, and the enemy
        /// tweens are reversed from their end to hide the figure. The next enemy is dressed and
        /// awaited, and the figure reappears unless this was the last fight.
        /// </summary>
        private IEnumerator AttackAnimationNew(ArenaFight fight, ArenaFight nextFight)
		{
			Int32 currFightIndex = PlayerPrefs.GetInt("currentArenaFight" + Data.Player.player_id, 0);
			if (fight.item != null) {
                loot_animation.AddItemLoot(fight.item.itemId);
				ActionManager.RequestClass_add(ActionManager.RequestTypes.ArenaItem, fight.item.itemId);
            }

            if (fight.lose != 1)
            {
                ///Bang анимация для анимации корректного удара
                Anim_list_2[1].Play();
            }
            else
            {
                ///Bang анимация для анимации корректного удара
                Anim_list_2[0].Play();
                player_shake.Run();
                red_flash.ResetToBeginning();
                red_flash.PlayForward();
            }
            ///Анимация исчезновения старого врага + сундук
            TPosition.tweenFactor = 0f;
            TPosition.value = TPosition.from;

            TScale.tweenFactor = 0f;
            TScale.value = TScale.from;

            TAlpha.tweenFactor = 0f;
            TAlpha.value = TAlpha.from;
            Single time_anim_start = Time.time;

            TPosition.tweenFactor = 1.0f;
            TPosition.value = TPosition.to;
            TPosition.PlayReverse();

            TScale.tweenFactor = 1.0f;
            TScale.value = TScale.to;
            TScale.PlayReverse();

            TAlpha.tweenFactor = 1.0f;
            TAlpha.value = TAlpha.to;
            TAlpha.PlayReverse();
			
			//////////ЗАГРУЗКА ИЗОБРАЖЕНИЯ ВРАГА

			if (nextFight != null && nextFight.avatar != null){
                // Only dressed when a next enemy with an avatar exists; the loop polls every 0.05
                // s until the maniken is updated.
                Maniken_class = TUT.WearAvatar(ManikenMaster, null, nextFight.avatar, 1);
                while (Maniken_class != null && !Maniken_class.is_updated)
                {
                    yield return new WaitForSeconds(0.05f);
                }
            }

			///Finish waiting
            Single Time_wait = Time.time - time_anim_start + 0.35f;
            if (Time_wait > 0)
            {
                yield return new WaitForSeconds(Time_wait);
            }

            // Old index 14 is the 15th and last fight: the stats frame is cleared and the figure
            // stays hidden.
            if (currFightIndex >= maxFightsCount-1)
            {
                enemy_stats.Set(string.Empty, C_simple,0,0,0);
            }
            
			if (currFightIndex < maxFightsCount-1)
			{
				TPosition.PlayForward();
				TScale.PlayForward();
				TAlpha.PlayForward();
        	}
            AudioManager.PlaySound(AudioManager.SoundList.BattleEnemyEnter);
            yield return new WaitForSeconds(0.35f);
        }
		#endregion

		/// <summary>
		/// Анимация появления нового врага + обновление инфы об обоих участниках боя
		/// </summary>
        private void StartNewEnemyAppear()
        {
            AudioManager.PlaySound(AudioManager.SoundList.BattleEnemyEnter);

            animate_maniken_position.tweenFactor = animate_maniken_scale.tweenFactor =
            animate_maniken_alpha.tweenFactor = 0.0f;

            if (PlayerPrefs.GetInt("PositionAnim", 1) == 1)
                animate_maniken_position.PlayForward();
            animate_maniken_alpha.PlayForward();
            if (PlayerPrefs.GetInt("ScaleAnim", 1) == 1)
                animate_maniken_scale.PlayForward();
			
			if (is_enable && panel_data != null)
            {
                Debug.Log("UpdateUpperPanel 4");
				UpdateUpperPanel(panel_data);
			}
        }

        /// <summary>
        /// Анимация исчезновения врага + сундук
        /// </summary>
		private void StartHideEnemyAnimation()
        {
            animate_maniken_position.tweenFactor = animate_maniken_scale.tweenFactor =
            animate_maniken_alpha.tweenFactor = 1.0f;

            if (PlayerPrefs.GetInt("PositionAnim", 1) == 1)
                animate_maniken_position.PlayReverse();
            animate_maniken_alpha.PlayReverse();
            if (PlayerPrefs.GetInt("ScaleAnim", 1) == 1)
                animate_maniken_scale.PlayReverse();
        }
		#region Animations
		
		/// <summary>
		/// Анимация проигрыша
		/// </summary>
		private void StartDefeatAnimation()
        {
            Debug.Log("StartLoseAnimation");
            is_defeat_animation = true;
			EventDelegate.Add(animate_maniken_alpha.onFinished, delegate() {
                if (animate_maniken_alpha.tweenFactor == 0.0f) {
                    OnMoveAnimationEnd();
                }
            });

            StartHideEnemyAnimation();
            if (show_animation && PlayerPrefs.GetInt("BangAnim", 1) == 1){
				Anim_list_2[0].Play();
            }
			
			Tools.Log.Write("Player Arena Shake");
            player_shake.Run();
        }

        /// <summary>
        /// Анимация победы
        /// </summary>
        private void StartWinAnimation()
        {
            Debug.Log("StartWinAnimation");

			loot_animation.ForceCollect();

			EventDelegate.Add(animate_maniken_alpha.onFinished, delegate() {
                if (animate_maniken_alpha.tweenFactor == 0.0f) {
                    OnMoveAnimationEnd();
                }
            });
			
            StartHideEnemyAnimation();
            if (show_animation && PlayerPrefs.GetInt("BangAnim", 1) == 1){
				Anim_list_2[1].Play();
            }
        }
		
		/// <summary>
		/// Анимация расчета урона
		/// </summary>
		private void OnMoveAnimationEnd()
        {
            // Clear callbacks
            animate_maniken_alpha.onFinished.Clear();

			animate_maniken_position.enabled = false;
			
			if (panel_data != null && panel_data.result_data != null)
			{
                AudioManager.SwitchBackgroundBattleMusic("arena");

                UIReward_v4.inst.Set(panel_data.result_data);
				
				if (!ActionManager.Instance.State.Reward.activeSelf)
                    ActionManager.Instance.State.Reward.SetActive(true);
                
            }
            else if (is_defeat_animation)
            {
				//таким образом мы временно масштабируем таблицу, запускаем анимацию (она сработает с учетом новго масштаба) и возвращаем исходный масштаб
				float tmp = animate_maniken_scale.tweenFactor;
				animate_maniken_scale.tweenFactor = 1.0f;
				animate_maniken_scale.value = animate_maniken_scale.to;
                animate_maniken_scale.tweenFactor = tmp;
                is_defeat_animation = false;
            }

            Button_attack.isEnabled = true;
        }
		#endregion

		/// <summary>
		/// Rewinds the three maniken tweens and disables them. StopAllCoroutines halts any running
		/// attack or dressing coroutine so it cannot act on data that Set is about to replace.
		/// </summary>
		private void StopAllAnimations()
		{
			animate_maniken_position.ResetToBeginning();
			animate_maniken_alpha.ResetToBeginning();
			animate_maniken_scale.ResetToBeginning();

			animate_maniken_alpha.enabled = animate_maniken_scale.enabled = animate_maniken_position.enabled = false;
			StopAllCoroutines();
		}

		public void OnAmulet()
		{
			// The amulet shop is blocked during the same post-run window as Leave.
			if (timerBlockExit<=0){
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Amulet_Arena);
            	AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            	AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.1f);
			}
		}

        /// <summary>
        /// Flips show_animation, which only gates the bang effects in StartDefeatAnimation and
        /// StartWinAnimation.
        /// </summary>
        public void OnToggleAnimation()
        {
            show_animation = !show_animation;
        }

		#endregion
	}
}
