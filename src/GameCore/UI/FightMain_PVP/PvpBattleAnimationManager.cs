/*
 * Plays the visual and audio side of a PvP fight: enemy swaps, hits, heals, evasions and the final
 * win or lose sequence, and keeps the health bars and labels of both sides in step with them. A
 * caller passes one AnimationLog entry at a time to PlayAnimation, which starts the matching
 * coroutine and sets isReady to false until that coroutine finishes. The shown health is tracked
 * in currentPlayerHealth and currentEnemyHealth; a hit that is still playing is held in
 * cashedPlayerDamage or cashedEnemyDamage, so GetPlayerHp and GetEnemyHp can report the health
 * that will remain. Enemy stats come from SetParamsEnemy, and SetNull, also run from OnDisable,
 * returns the tweens, backgrounds and flags to their starting state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Animations;
using GameCore.UI.Maniken;
using GameCore.UI.PVP_ArmyWar;
using FENNOVO;
using static TestUnloadTextures;
using UnityEngine;

namespace GameCore.UI.FightMain_PVP
{
	/// <summary>
	/// Holds the inspector references and the mutable fight display state; the coroutines below
	/// share these fields, so only one main animation is expected to run at a time, signalled
	/// through isReady.
	/// </summary>
	public class PvpBattleAnimationManager : MonoBehaviour
	{
		/// <summary>
		/// Plain enemy stat bundle for the first SetParamsEnemy overload; health over healthMax
		/// gives the bar fill.
		/// </summary>
		public class CharacterParams
		{
			/// <summary>
			/// When true, SetParamsEnemy(CharacterParams) rewrites the display even after an enemy
			/// is already shown; otherwise only the first call after SetNull applies.
			/// </summary>
			public bool isForce;
			public int strength;
			public int health;
			public int healthMax;
			public int defense;

			/// <summary>
			/// Start as empty strings rather than null, so the clan line built for land battles
			/// never concatenates null; avatar is only applied when it is not null.
			/// </summary>
			public string charName = string.Empty;
			public string charClan = string.Empty;
			public string charClanGange = string.Empty;
			public string avatar = string.Empty;
		}

		#region Переменные для лога битвы
		/// <summary>
		/// Receives every message of a played entry and the hit or miss lines of asynchronous
		/// attacks.
		/// </summary>
		public FENNOVO_log_list_2 logListDisplay = null;

		/// <summary>
		/// Avatar of the enemy that was swapped in last; switchAnimation sets it and
		/// attackAnimation uses it to pick the male or female kill sound when that enemy dies.
		/// </summary>
		public static string lastAvatar;

		#endregion
		#region Переменные для отображения параметров игроков
		
		/// <summary>
		/// The labels show plain integers written by ToString, which GetPlayerHp and GetEnemyHp
		/// later read back with int.Parse.
		/// </summary>
		[Header("Переменные для отображения параметров игроков", order = 1)]
		public UILabel labelPlStrength = null;
		public UILabel labelPlHealth = null;
		public UILabel labelPlDefense = null;
		public UIProgressBar progressHpPlayer = null;
		/// <summary>
		/// Second, trailing bar: Update lets it slide down toward progressHpPlayer, so a hit shows
		/// as a shrinking strip behind the real value.
		/// </summary>
		public UIProgressBar progressHpPlayerAnim = null;
		
		public UILabel labelEnemyName = null;
		public UILabel labelEnemyStrength = null;
		public UILabel labelEnemyHealth = null;
		public UILabel labelEnemyDefense = null;
		public UIProgressBar progressHpEnemy = null;
		public UIProgressBar progressHpEnemyAnim = null;

		public TweenScale tsAllBackground = null;
		public TweenPosition tpAllBackground = null;
		public TweenRotation trAllBackground = null;
		public TweenAlpha taRedBloodOverlay = null;
		public TweenAlpha taRedBloodOverlay2 = null;
		public TweenPosition tpBackground1 = null;
		public TweenPosition tpBackground2 = null;
		public TweenPosition tpBackground3 = null;
		public TweenAlpha taStarWind = null;
		/// <summary>
		/// The background currently on screen, one of tpBackground1 to tpBackground3; switch and
		/// evade slide it away and bring in another.
		/// </summary>
		private TweenPosition tpBackgroundCurrent;

		public GameObject objPlayerButtonsAnchor;

		public Color colorTargetNameLight;
		public Color colorTargetNameDark;

		private bool isPlayerParamsNull = true;
		/// <summary>
		/// Cleared by the first SetParamsEnemy(CharacterParams) call and set again by SetNull.
		/// </summary>
		private bool isEnemyParamsNull = true;

		/// <summary>
		/// Last CharacterParams passed in, stored whether or not the display was updated.
		/// </summary>
		private PvpBattleAnimationManager.CharacterParams paramsEnemy;

		/// <summary>
		/// Health values the bars and labels show; they change only as hit and heal animations
		/// reach their impact point, not when a log entry arrives.
		/// </summary>
		int currentPlayerHealth;
		int currentEnemyHealth;

		/// <summary>
		/// Damage of the hit now playing, kept until attackAnimation applies it to the display, so
		/// the HP getters can subtract a hit that is still in flight.
		/// </summary>
		int cashedPlayerDamage = 0;
		int cashedEnemyDamage = 0;

		/// <summary>
		/// Static copies of the current target's identity, rewritten on each accepted
		/// SetParamsEnemy(TargetClass) call, for readers outside this component.
		/// </summary>
		public static string currentTargetName;
		public static string currentTargetClan;
		public static int currentTargetClanGerb;
		public static string currentTargetRange;

		/// <summary>
		/// Target whose stats are shown; while it is null, enemy damage is ignored and asynchronous
		/// attacks do nothing.
		/// </summary>
		FightPVPcomponent.TargetClass oldCharParam;
		/// <summary>
		/// Stays -1 until the first target is accepted.
		/// </summary>
		public static int CurrentTargetid = -1; 

		#endregion
		#region Переменные для анимаций
		[Space(5, order = 0)]
		[Header("Переменные для анимаций", order = 1)]
		[Space(15, order = 2)]
		
		public GameObject prefabHpAnimation;
		public GameObject prefabBloodAnimation;
		public GameObject prefabBigBloodAnimation;
		public GameObject prefabArrowAnimation;
		public GameObject prefabFireball;
		/// <summary>
		/// The protect and block objects are scene objects that AnimateTweenerPrefab activates and
		/// replays in place; they are not instantiated.
		/// </summary>
		public GameObject prefabEnemyProtect;
		public GameObject prefabEnemyBlock;
		public GameObject prefabPlayerProtect;
		public GameObject prefabPlayerBlock;
		/// <summary>
		/// Healing effects on the enemy side and on the player side; both are reset in SetNull.
		/// </summary>
		public FENNOVO_HealAnimator animatorHealingTarget;
		public FENNOVO_HealAnimator animatorHealingSelf;

		/// <summary>
		/// Lunge tweens played when the current target itself strikes the player.
		/// </summary>
		public TweenPosition tweenPosEnemyAttack;
		public TweenScale tweenScaleEnemyAttack;
		public TweenAlpha tweenPlayerPunch;

		/// <summary>
		/// Parents for floating numbers and blood: the player's side for incoming hits, the
		/// target's side for outgoing ones.
		/// </summary>
		public Transform playerHpAnimParent = null;
		public Transform targetHpAnimParent = null;

		public GameObject targetArrowParent;
		/// <summary>
		/// The enemy figure: ShakeEnemyKick moves its parent, its great-grandparent holds the entry
		/// and exit tweens, and thrown weapons stick to it.
		/// </summary>
		public Transform targetManiken;
		public Transform targetPunch;
		public UI2DSprite sprArrowArrow;
		public UI2DSprite sprArrowKnife;

		public EffectInitializer playerBangAnimation;
		public EffectInitializer enemyBangAnimation;
		
		public UIManikenMasterNGUI enemyManikenMaster;
		public UI2DSprite enemySmallAvatarSpr;

		public GameObject playerAvatarAnchor;

		/// <summary>
		/// Kind of log entry; PlayAnimation chooses the coroutine from it, and Message starts none.
		/// </summary>
		public enum AnimationType
		{
			Attack,
			Kill,
			NewEnemy,
			Switch,
			Dodge,
			Win,
			Lose,
			Evade,
			Message,
			Healing
		}

		/// <summary>
		/// Who hits whom: the player, the current target or a third fighter; the first two values
		/// put damage on the player side, the last two on the enemy side.
		/// </summary>
		public enum AnimationAttackType
		{
			Enemy_kick_Player,
			Other_kick_Player,
			Player_kick_Enemy,
			Other_kick_Enemy
		}

		/// <summary>
		/// One step of the fight as the animation queue sees it: what happens, the numbers involved
		/// and the log text to print.
		/// </summary>
		public class AnimationLog
		{
			public AnimationType animType;
			/// <summary>
			/// Defaults to the player hitting the enemy, the same value CheckAttackType falls back
			/// to.
			/// </summary>
			public AnimationAttackType attackType = global::GameCore.UI.FightMain_PVP.PvpBattleAnimationManager.AnimationAttackType.Player_kick_Enemy;

			/// <summary>
			/// messegeList and messegeTypeList are read by the same index in PlayAnimation, so the
			/// type list must have at least as many items as the message list.
			/// </summary>
			public List<string> messegeList = new List<string>();
			public List<int> messegeTypeList = new List<int>();
			public List<string> bigMessegeList = new List<string>();

			public string player_name;
			public string target_name;
			public string aim_name;
			public int damage;
			public int health;
			/// <summary>
			/// Full data of the incoming enemy; switchAnimation reads its avatar and passes it to
			/// SetParamsEnemy.
			/// </summary>
			public FightPVPcomponent.TargetClass targetInfo;
			public bool isRage;
			public bool isPunch;
			public bool isBlock;
			public bool isProtect;
			public bool isHealing;

			/// <summary>
			/// Records which fighter this entry is about; a second, different name wipes the entry
			/// back to a plain zero-damage Attack, which attackAnimation then ends without effects.
			/// </summary>
			public void UpdateAimName(string newName)
			{
				// Null, empty or one-character names stand for the local player, so "" and "x"
				// both become Player.player_name.
				if(newName == null || newName.Length < 2)
				{
					newName = Player.player_name;
				}

				// The first name is kept; repeating the same name later is a no-op.
				if(aim_name == null)
				{
					aim_name = newName;
				}
				else if(aim_name != newName)
				{
					Debug.LogError ("AIM NAME NOT THIS "+aim_name+" ___ "+newName);
					animType = AnimationType.Attack;
					attackType = AnimationAttackType.Player_kick_Enemy;
					player_name = null;
					target_name = null;
					aim_name = null;
					damage = 0;
					health = 0;
					targetInfo = null;
					isRage = false;
					isPunch = false;
					isBlock = false;
					isProtect = false;
					messegeList.Clear ();
					messegeTypeList.Clear ();
					bigMessegeList.Clear ();
				}
			}
		}
		#endregion

		/// <summary>
		/// Lowers the shown enemy health by d and redraws bar and label; a negative d raises it,
		/// which healingAnimation uses for healing the enemy.
		/// </summary>
		void SetCurrentEnemyDamage(int d)
		{
			if(oldCharParam != null)
			{
				currentEnemyHealth -= d;
				
				// Health is floored at zero; reaching zero also makes the arena refresh through
				// ForceUpdating. Example: 40 health and d = 55 leaves 0.
				if(currentEnemyHealth <= 0)
				{
					currentEnemyHealth = 0;
					UIFightPvpArena.ForceUpdating ();
				}

				// Bar fill is health over the target's healthMax, e.g. 30 of 120 gives 0.25.
				progressHpEnemy.value = currentEnemyHealth/(float)oldCharParam.healthMax;
				labelEnemyHealth.text = currentEnemyHealth.ToString();
			}
			else
				Debug.Log ("########## SetCurrentEnemyDamage NULL ENEMY");
		}

		/// <summary>
		/// Expected player health after everything queued: shown value minus the damage the log
		/// manager still holds minus the hit now playing. Example: label 100, log 30, playing 20,
		/// result 50.
		/// </summary>
		public int GetPlayerHp()
		{
			int ret = int.Parse(labelPlHealth.text);
			
			ret -= GetComponent<PvpBattleLogManager>().CalculatePlayerHp();
			ret -= cashedPlayerDamage;
			
			return ret;
		}
		
		/// <summary>
		/// Same estimate for the enemy, with the log manager's pending damage looked up by the
		/// enemy name shown in the label.
		/// </summary>
		public int GetEnemyHp()
		{
			int ret = int.Parse(labelEnemyHealth.text);

			ret -= GetComponent<PvpBattleLogManager>().CalculateEnemyHp(labelEnemyName.text);
			ret -= cashedEnemyDamage;
			
			return ret;
		}
		
		/// <summary>
		/// Copies the local player's strength, health and defense from FightPVPcomponent.player
		/// into the labels and snaps both health bars to the same fill.
		/// </summary>
		public void SetParamsPlayer()
		{
			labelPlStrength.text = FightPVPcomponent.player.str.ToString();
			labelPlHealth.text = FightPVPcomponent.player.healthLeft.ToString();
			labelPlDefense.text = FightPVPcomponent.player.def.ToString();

			// Both bars get the same fill so the trailing bar shows no leftover strip after a
			// reset.
			float playa123 = FightPVPcomponent.player.healthLeft/(float)FightPVPcomponent.player.healthMax;
			progressHpPlayerAnim.value = playa123;
			progressHpPlayer.value = playa123;

			currentPlayerHealth = FightPVPcomponent.player.healthLeft;
		}

		/// <summary>
		/// Shows an enemy from plain parameters and also dresses the enemy figure and small avatar
		/// when an avatar string is given.
		/// </summary>
		public void SetParamsEnemy(CharacterParams charParam)
		{
			Debug.Log ("Обновляем параметры врага 1");
			// Applies only on the first call after SetNull or when the caller forces it.
			if(isEnemyParamsNull || charParam.isForce)
			{
				Debug.Log ("Обновляем параметры врага 2");
				isEnemyParamsNull = false;
				{
					labelEnemyName.text = charParam.charName;
					// In land battles a second line gives the clan and its rank.
					if(UIFightPvpArena.curBattleType == UIFightPvpArena.BattleType.BattleForLands)
					{
						labelEnemyName.text += "\n" + charParam.charClan + ", " + charParam.charClanGange;
					}

					// Army war battles refresh the coats of arms and use the dark name color;
					// every other battle type uses the light one.
					if(UIFightPvpArena.curBattleType == UIFightPvpArena.BattleType.ArmyWar)
					{
						UI_PVP_ArmyWar.Inst.BattleUpdateGerbs ();

						labelEnemyName.color = this.colorTargetNameDark;
					}
					else
					{
						labelEnemyName.color = this.colorTargetNameLight;
					}
				}
				target_name = charParam.charName;
				labelEnemyStrength.text = charParam.strength.ToString();
				labelEnemyHealth.text = charParam.health.ToString();
				labelEnemyDefense.text = charParam.defense.ToString();

				float ahp = charParam.health/(float)charParam.healthMax;
				progressHpEnemyAnim.value = ahp;
				progressHpEnemy.value = ahp;

				currentEnemyHealth = charParam.health;

				// Avatar strings start empty, not null, so this step runs unless a caller sets
				// avatar to null.
				if(charParam.avatar != null)
				{
					ActionManager.Instance.State.TUT_Mnaiken.WearAvatar (this.enemyManikenMaster, null, charParam.avatar, 1);
					ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar (this.enemySmallAvatarSpr, charParam.avatar);
				}
			}

			// Stored even when the display was left unchanged.
			paramsEnemy = charParam;
		}
		
		/// <summary>
		/// Main way a new target is shown: accepted the first time or when forced, as
		/// switchAnimation does, and it also publishes the target id to UIFightPvpArena and
		/// FightPVPcomponent.
		/// </summary>
		public void SetParamsEnemy(FightPVPcomponent.TargetClass charParam, bool isForce)
		{
			// Without force, a later target is ignored while one is already shown.
			if(oldCharParam == null || isForce)
			{
				currentTargetName = charParam.name;
				currentTargetClan = charParam.clan;
				currentTargetClanGerb = charParam.clanGerb;
				currentTargetRange = charParam.clanRange;

				// The id is sent to the arena and copied into FightPVPcomponent.targetId and
				// CurrentTargetid, so all of them agree on the target.
				UIFightPvpArena.UpdateTargetId( charParam.id );

				FightPVPcomponent.targetId = charParam.id;
				CurrentTargetid = charParam.id;

				oldCharParam = charParam;

				labelEnemyName.text = charParam.name;

				if(UIFightPvpArena.curBattleType == UIFightPvpArena.BattleType.BattleForLands)
				{
					labelEnemyName.text += "\n" + charParam.clan + ", " + charParam.clanRange;
				}

				if(UIFightPvpArena.curBattleType == UIFightPvpArena.BattleType.ArmyWar)
				{
					UI_PVP_ArmyWar.Inst.BattleUpdateGerbs ();

					labelEnemyName.color = this.colorTargetNameDark;
				}
				else
				{
					labelEnemyName.color = this.colorTargetNameLight;
				}

				target_name = charParam.name;
				labelEnemyStrength.text = charParam.str.ToString();
				labelEnemyHealth.text = charParam.healthLeft.ToString();
				labelEnemyDefense.text = charParam.def.ToString();
				
				float ahp1 = charParam.healthLeft/(float)charParam.healthMax;
				progressHpEnemyAnim.value = ahp1;
				progressHpEnemy.value = ahp1;

				currentEnemyHealth = charParam.healthLeft;

				if(charParam.avatar != null)
				{
					ActionManager.Instance.State.TUT_Mnaiken.WearAvatar (this.enemyManikenMaster, null, charParam.avatar, 1);
					ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar (this.enemySmallAvatarSpr, charParam.avatar);

					// isTargetMan picks the arrow hit offsets in StartArrowAnimation; an avatar
					// name containing "avatar1" sets it to false, and a missing avatar leaves it
					// true.
					isTargetMan = !charParam.avatar.Contains("avatar1");
				}
				else
				{
					isTargetMan = true;
				}
			}
		}

		/// <summary>
		/// Lets the loaded enemy figure be replaced, marks the component idle and clears the target
		/// name, so a later CheckAttackType cannot match an old enemy, then resets the visuals.
		/// </summary>
		void OnDisable()
		{
			if(manikenClass != null) manikenClass.can_replace = true;

			isReady = true;
			target_name = null;
			SetNull();
		}



		/// <summary>
		/// Direction of the last background slide, +1 or -1; switchAnimation picks it at random and
		/// evadeAnimation reuses the last value.
		/// </summary>
		float backgroundSwitchWay = 1f;
		
		/// <summary>
		/// Returns the screen to its resting state: buttons shown, nails off, background tweens at
		/// their start values, background 1 in place with the other two hidden, healing effects
		/// reset and no damage in flight.
		/// </summary>
		public void SetNull()
		{
			GeneralPrefs.SetObjActive (this.objPlayerButtonsAnchor, true);

			// The nails are turned off before their position tween is reset so they stop following
			// a background.
			this.EnemyNails.Switch (false);
			GeneralPrefs.SetTweensToNull (true, new UITweener[]{this.EnemyNails.gameObject.GetComponent<TweenPosition>()});

			// The from values are set before SetTweensToNull so that the reset puts the objects at
			// these poses: scale 1, offset 133 up, overlays transparent.
			tsAllBackground.@from = Vector3.one;
			
			tpAllBackground.@from = Vector3.up * 133f;
			
			taRedBloodOverlay.@from = 0f;

			taRedBloodOverlay2.@from = 0f;

			GeneralPrefs.SetTweensToNull (true, new UITweener[]{this.tsAllBackground, this.tpAllBackground, this.trAllBackground, this.taRedBloodOverlay, this.taRedBloodOverlay2});

			// Background 1 always becomes current again, centred at zero.
			this.tpBackgroundCurrent = this.tpBackground1;
			this.tpBackgroundCurrent.from = Vector3.zero;
			GeneralPrefs.SetTweensToNull (true, new UITweener[]{this.tpBackgroundCurrent});

			GeneralPrefs.SetObjActive (this.tpBackgroundCurrent.gameObject, true);
			GeneralPrefs.SetObjActive (this.tpBackground2.gameObject, false);
			GeneralPrefs.SetObjActive (this.tpBackground3.gameObject, false);

			// Allows the next SetParamsEnemy(CharacterParams) call to update the display without
			// force.
			isPlayerParamsNull = true;
			isEnemyParamsNull = true;

			GeneralPrefs.SetObjActive (this.playerAvatarAnchor, true);


			this.tpBackgroundNew = null;
			this.enemyManikenMaster.gameObject.GetComponent<TweenPosition>().from = Vector3.zero;
			GeneralPrefs.SetTweensToNull (true, new UITweener[]{this.enemyManikenMaster.gameObject.GetComponent<TweenPosition>()});

			this.animatorHealingTarget.SetNull ();
			this.animatorHealingSelf.SetNull ();

			// Clearing both values keeps GetPlayerHp and GetEnemyHp from subtracting a hit that
			// was cut off.
			cashedPlayerDamage = 0;
			cashedEnemyDamage = 0;
		}

		/// <summary>
		/// Each frame moves the trailing health bars toward the real ones and checks a key
		/// combination for the two healing effects.
		/// </summary>
		void Update()
		{
			// Holding Space and pressing Q plays the target healing effect; W plays the self
			// healing effect.
			if(Input.GetKey(KeyCode.Space))
			{
				if(Input.GetKeyDown(KeyCode.Q))
				{
					animatorHealingTarget.PlayAnim ();
				}
				else if(Input.GetKeyDown(KeyCode.W))
				{
					animatorHealingSelf.PlayAnim ();
				}
			}

			// The trailing bar keeps 94.5% of its gap each frame: real 0.5 and trailing 0.8 give
			// 0.5 + 0.945 * 0.3 = 0.7835 on the next frame; a rise of the real value is copied at
			// once.
			if(this.progressHpPlayerAnim.value > this.progressHpPlayer.value)
			{
				this.progressHpPlayerAnim.value = this.progressHpPlayer.value + 0.945f * (this.progressHpPlayerAnim.value - this.progressHpPlayer.value);
			}
			else
			{
				this.progressHpPlayerAnim.value = this.progressHpPlayer.value;
			}

			if(this.progressHpEnemyAnim.value > this.progressHpEnemy.value)
			{
				this.progressHpEnemyAnim.value = this.progressHpEnemy.value + 0.945f * (this.progressHpEnemyAnim.value - this.progressHpEnemy.value);
			}
			else
			{
				this.progressHpEnemyAnim.value = this.progressHpEnemy.value;
			}
		}

		/// <summary>
		/// player_name is overwritten with the local name on every CheckAttackType call;
		/// target_name follows the shown enemy and is cleared in OnDisable.
		/// </summary>
		string player_name;
		string target_name;

		/// <summary>
		/// Classifies a hit from attacker and target names against the local player and the shown
		/// enemy; the checks run in order, so a hit by the local player is always
		/// Player_kick_Enemy.
		/// </summary>
		AnimationAttackType CheckAttackType(string player, string target)
		{
			Debug.Log ("==== "+player+"  ==  "+Player.player_name);

			player_name = Player.player_name;

			// A missing attacker name counts as the local player.
			if(player == null || player.Length < 1)
			{
				player = Player.player_name;
			}

			// Example: attacker "A", target the local player and target_name "A" gives
			// Enemy_kick_Player; attacker "B" with the same target gives Other_kick_Player.
			if(player == player_name)//Игрок нападает
			{
				return AnimationAttackType.Player_kick_Enemy;
			}
			else if(target == player_name)//Игрока атакуют
			{
				if(player == target_name)//Враг наносит удар
				{
					return AnimationAttackType.Enemy_kick_Player;
				}
				else//Другой игрок атакует
				{
					return AnimationAttackType.Other_kick_Player;
				}
			}
			else if(target == target_name)//Атакуют другого игрока
			{
				return AnimationAttackType.Other_kick_Enemy;
			}

			// Names that match neither side are logged and treated as the player's own hit.
			Debug.Log ("CheckAttackType ERROR ============================================================");
			return AnimationAttackType.Player_kick_Enemy;
		}

		/// <summary>
		/// False while a main animation coroutine runs; each coroutine sets it back to true on
		/// every exit path shown here.
		/// </summary>
		public bool isReady = true;

		/// <summary>
		/// Forces the next outgoing third-party hit: 1 throws a fireball, 2 throws an arrow or
		/// knife; attackAnimation resets it to 0 after one use, and any other value leaves the
		/// choice to chance.
		/// </summary>
		[NonSerialized]
		public int vThrowType;

		/// <summary>
		/// Entry point for one log entry: a null entry is ignored, otherwise the matching coroutine
		/// is started and the entry's messages go to the battle log at once, not when the animation
		/// ends.
		/// </summary>
		public void PlayAnimation(AnimationLog newAnimation)
		{
			if(newAnimation == null) return;

			isReady = false;
			
			if(newAnimation.animType == AnimationType.Attack
			   || newAnimation.animType == AnimationType.Kill)
			{
				StartCoroutine(attackAnimation(newAnimation));
			}
			else if(newAnimation.animType == AnimationType.Win
			        || newAnimation.animType == AnimationType.Lose)
			{
				StartCoroutine(winLoseAnimation(newAnimation));
			}
			else if(newAnimation.animType == AnimationType.NewEnemy
			        || newAnimation.animType == AnimationType.Switch
			        || newAnimation.animType == AnimationType.Dodge)
			{
				StartCoroutine(switchAnimation(newAnimation));
			}
			else if(newAnimation.animType == AnimationType.Evade)
			{
				StartCoroutine(evadeAnimation());
			}
			else if(newAnimation.animType == AnimationType.Healing)
			{
				StartCoroutine(healingAnimation(newAnimation));
			}
			else
			{
				// Message entries and any other unhandled type have no animation, so the component
				// is marked idle again at once.
				isReady = true;
			}

			
			// Each message is written with the type stored at the same index.
			if(newAnimation.messegeList.Count > 0)
			{
				for(int i = 0; i < newAnimation.messegeList.Count; i++)
				{
					logListDisplay.AddMessage(newAnimation.messegeList[i], newAnimation.messegeTypeList[i]);
				}
			}
		}

		ManikenClass manikenClass;//заплатка на удаление аватарок при передаче от объекта класс скрипта

		/// <summary>
		/// avatarCur wraps around the number of items in avatarsList, stepping once per swap; with
		/// an empty list it stays 0.
		/// </summary>
		int avatarCur = 0;
		public List<string> avatarsList = new List<string>();


		/// <summary>
		/// Plays one hit: picks the side and the effect, shows the floating number and blood, then
		/// applies the damage to the shown health and, for Kill, plays the death of the side that
		/// lost.
		/// </summary>
		IEnumerator attackAnimation(AnimationLog currentAnimation)
		{
			// A plain Attack with zero damage has nothing to show and ends at once; a Kill with
			// zero damage still runs.
			if(currentAnimation.animType == AnimationType.Attack && currentAnimation.damage == 0)
			{
				Debug.Log ("УДАР БЕЗ УРОНА???");

				isReady = true;
				yield break;
			}

			// The damage is parked so the HP getters count it until it is applied further down.
			if(currentAnimation.attackType == AnimationAttackType.Enemy_kick_Player
			   || currentAnimation.attackType == AnimationAttackType.Other_kick_Player)
			{
				cashedPlayerDamage = currentAnimation.damage;
			}
			else
			{
				cashedEnemyDamage = currentAnimation.damage;
			}

			bool isBigDamage = false;
			bool isMoreBlood = false;
			bool isHealing = false;
			Vector2 damagePosition = Vector2.zero;
			Transform damageParent = null;

			float additionalWaitTime = 0f;
			bool isAttackSoundPlayed = false;

			// Incoming hits land at a random point within 25 units of the player's damage parent
			// on each axis.
			if(currentAnimation.attackType == AnimationAttackType.Enemy_kick_Player || currentAnimation.attackType == AnimationAttackType.Other_kick_Player)
			{
				damageParent = playerHpAnimParent;
				damagePosition = Vector2.up * (UnityEngine.Random.value - 0.5f)*50f + Vector2.right * (UnityEngine.Random.value - 0.5f)*50f;

				// The lunge plays only when the attacker is the shown enemy, not a third fighter.
				if(currentAnimation.player_name == target_name)
				{
					GeneralPrefs.PlayTweenAnimationFromStart (this.tweenPosEnemyAttack, true);
					GeneralPrefs.PlayTweenAnimationFromStart (this.tweenScaleEnemyAttack, true);
				}
			}
			else
			{
				damageParent = targetHpAnimParent;

				// Outgoing hits start 100 units up; the player's own hit shakes the enemy and adds
				// the same random spread.
				damagePosition = Vector2.up * 100f;

				if(currentAnimation.attackType == AnimationAttackType.Player_kick_Enemy)
				{
					ShakeEnemyKick ();
					damagePosition += Vector2.up * (UnityEngine.Random.value - 0.5f)*50f + Vector2.right * (UnityEngine.Random.value - 0.5f)*50f;
				}
				else if(vThrowType == 1)
				{
					// The forced fireball is used once: it flies for 0.3 s, plays the hit sound
					// and flags it so it is not played again, then waits another 0.25 s before the
					// numbers appear.
					vThrowType = 0;

					AnimateFireball ();

					yield return new WaitForSeconds (0.3f);
					if(!isAttackSoundPlayed) //proverka chtoby zvuk ne nakladivalisj
					{
						isAttackSoundPlayed = true;
						AudioManager.PlaySound (AudioManager.SoundList.BattlePvpAttackEnemy);
					}
					yield return new WaitForSeconds (0.1f);

					additionalWaitTime = 0.25f;
					ShakeEnemyKick ();
				}
				else if(vThrowType == 2)
				{
					// The forced throw uses the point the weapon flies to, shifted into the damage
					// parent's space by subtracting that parent's local position.
					vThrowType = 0;
					
					damagePosition = (StartArrowAnimation ()) - Vector2.right * targetHpAnimParent.localPosition.x - Vector2.up * targetHpAnimParent.localPosition.y;
					
					yield return new WaitForSeconds (0.2f);
				}
				else if(UnityEngine.Random.value < 0.333f)
				{
					// Without a forced type, a third-party hit becomes a fireball about one time
					// in three and a thrown weapon otherwise.
					AnimateFireball ();
					
					yield return new WaitForSeconds (0.3f);
					if(!isAttackSoundPlayed) //proverka chtoby zvuk ne nakladivalisj
					{
						isAttackSoundPlayed = true;
						AudioManager.PlaySound (AudioManager.SoundList.BattlePvpAttackEnemy);
					}

					yield return new WaitForSeconds (0.1f);

					additionalWaitTime = 0.25f;
					ShakeEnemyKick ();
				}
				else
				{
					damagePosition = (StartArrowAnimation ()) - Vector2.right * targetHpAnimParent.localPosition.x - Vector2.up * targetHpAnimParent.localPosition.y;
					
					yield return new WaitForSeconds (0.2f);
				}
			}
			
			isBigDamage = false;
			isMoreBlood = false;
			isHealing = false;

			// A Kill shows no rage, punch, block or protect effects; those only accompany ordinary
			// hits.
			if(currentAnimation.animType != AnimationType.Kill)
			{
				if(currentAnimation.attackType == AnimationAttackType.Player_kick_Enemy || currentAnimation.attackType == AnimationAttackType.Other_kick_Enemy)
				{
					// Rage gives the big popup and the larger blood splash; punch gives the big
					// popup plus the punch animation of the side that was hit.
					if(currentAnimation.isRage)
					{
						isBigDamage = true;
						isMoreBlood = true;
					}
					
					if(currentAnimation.isPunch)
					{
						isBigDamage = true;
						AnimateEnemyPunch ();
					}
					
					if(currentAnimation.isBlock)
					{
						AnimateTweenerPrefab (this.prefabEnemyBlock);
					}
					if(currentAnimation.isProtect)
					{
						AnimateTweenerPrefab (this.prefabEnemyProtect);
					}
				}
				else
				{
					if(currentAnimation.isRage)
					{
						isBigDamage = true;
						isMoreBlood = true;
					}
					
					if(currentAnimation.isPunch)
					{
						isBigDamage = true;
						
						GeneralPrefs.PlayTweenAnimationFromStart( this.tweenPlayerPunch, true );
					}
					
					if(currentAnimation.isBlock)
					{
						AnimateTweenerPrefab (this.prefabPlayerBlock);
					}
					if(currentAnimation.isProtect)
					{
						AnimateTweenerPrefab (this.prefabPlayerProtect);
					}
				}
			}

			// Zero except after a fireball, where 0.25 s more passes before the number and blood
			// appear.
			yield return new WaitForSeconds (additionalWaitTime);

			// Big hits use double scale and the critical text from ShowAnimHP.
			if(isBigDamage)
			{
				ShowAnimHP (currentAnimation.damage, damageParent, damagePosition.x, damagePosition.y, 2f, isBigDamage, isHealing);
			}
			else
			{
				ShowAnimHP (currentAnimation.damage, damageParent, damagePosition.x, damagePosition.y, 1f, isBigDamage, isHealing);
			}

			if(!isHealing)
			{
				ShowAnimBlood (isMoreBlood, damageParent, damagePosition.x, damagePosition.y, 1f);
			}

			// An incoming hit of at least 30% of Player.health also shakes the whole arena, e.g.
			// 60 or more for 200 health.
			if(currentAnimation.attackType == AnimationAttackType.Enemy_kick_Player
			   || currentAnimation.attackType == AnimationAttackType.Other_kick_Player)
			{
				//Если урон сильный - заметные встряски
				if(currentAnimation.damage >= 0.3f * Player.health)
				{
					BigShaking ();
				}
			}

			if(!isAttackSoundPlayed) //proverka chtoby zvuk ne nakladivalisj
			{
				isAttackSoundPlayed = true;
				if(currentAnimation.attackType == AnimationAttackType.Enemy_kick_Player
				   || currentAnimation.attackType == AnimationAttackType.Other_kick_Player)
				{
					AudioManager.PlaySound (AudioManager.SoundList.BattlePvpAttackPlayer);
				}
				else
				{
					AudioManager.PlaySound (AudioManager.SoundList.BattlePvpAttackEnemy);
				}
			}

			// Only a Kill may bring health to zero: a Kill takes all that is left, and an ordinary
			// hit is capped so 1 point stays. Example: 40 health, a hit of 50 is shown as 39 and
			// leaves 1. The popup already showed the uncapped number.
			if(currentAnimation.attackType == AnimationAttackType.Enemy_kick_Player
			   || currentAnimation.attackType == AnimationAttackType.Other_kick_Player)
			{
				if(currentAnimation.animType == AnimationType.Kill)
				{
					currentAnimation.damage = currentPlayerHealth;
				}
				else if(currentAnimation.damage >= currentPlayerHealth)
				{
					currentAnimation.damage = currentPlayerHealth-1;
				}


				currentPlayerHealth -= currentAnimation.damage;
				
				if(currentPlayerHealth < 0)
				{
					currentPlayerHealth = 0;
				}

				progressHpPlayer.value = currentPlayerHealth/(float)FightPVPcomponent.player.healthMax;
				labelPlHealth.text = currentPlayerHealth.ToString();
			}
			else
			{
				// The enemy side uses the same caps and then SetCurrentEnemyDamage, which redraws
				// the bar and, on zero, refreshes the arena.
				string klg = "ЗДОРОВЬЕ ВРАГА ПЕРЕД АТАКОЙ " + (currentEnemyHealth.ToString());
				if(currentAnimation.animType == AnimationType.Kill)
				{
					currentAnimation.damage = currentEnemyHealth;
				}
				else if(currentAnimation.damage >= currentEnemyHealth)
				{
					currentAnimation.damage = currentEnemyHealth-1;
				}
				SetCurrentEnemyDamage(currentAnimation.damage);

				Debug.Log (klg + " //// " + "НАНОСИМ УРОН ВРАГУ В РАЗМЕРЕ " + currentAnimation.damage.ToString() + " И У НЕГО ОСТАЁТСЯ " + (currentEnemyHealth).ToString() + "   ударил: "+currentAnimation.player_name);
			}

			// The hit is now part of the shown health, so it no longer counts as in flight.
			cashedPlayerDamage = 0;
			cashedEnemyDamage = 0;
			
			yield return new WaitForSeconds (0.2f);

			// The death sequence runs only for Kill here, since Win and Lose entries are sent to
			// winLoseAnimation by PlayAnimation.
			if(currentAnimation.animType == AnimationType.Kill || currentAnimation.animType == AnimationType.Win || currentAnimation.animType == AnimationType.Lose)
			{
				// The player falls when they were the target: the lose sound plays, the avatar
				// hides and the counter of FightPVPcomponent is lowered and refreshed.
				if(currentAnimation.attackType == AnimationAttackType.Other_kick_Player 
				   || currentAnimation.attackType == AnimationAttackType.Enemy_kick_Player
				   || currentAnimation.animType == AnimationType.Lose)
				{
					AudioManager.PlaySound(AudioManager.SoundList.BattleLose);
					Debug.Log (" =========================== Игрок убит");
					playerBangAnimation.Play();
					GeneralPrefs.SetObjActive( this.playerAvatarAnchor, false );

					FightPVPcomponent.enemiesToDestroy -= 1;
					FightPVPcomponent.UpdateCounter();
				}
				else
				{
					// The kill sound follows the avatar of the last swapped-in enemy; with no
					// recorded avatar no kill sound plays.
					if(lastAvatar != null)
					{
						bool isMen = GeneralPrefs.IsMenAvatar(lastAvatar);
						if(isMen)
						{
							AudioManager.PlaySound(AudioManager.SoundList.BattlePvpKillMen);
						}
						else
						{
							AudioManager.PlaySound(AudioManager.SoundList.BattlePvpKillWomen);
						}
					}

					enemyBangAnimation.Play();


					// The enemy's entry tweens on its great-grandparent are played again for the
					// exit; the same three tweens bring the next enemy in within switchAnimation.
					Transform enemyHolder = targetManiken.transform.parent.parent.parent;
					GeneralPrefs.PlayTweenAnimationFromStart( enemyHolder.GetComponent<TweenPosition>(), false );
					GeneralPrefs.PlayTweenAnimationFromStart( enemyHolder.GetComponent<TweenScale>(), false );
					GeneralPrefs.PlayTweenAnimationFromStart( enemyHolder.GetComponent<TweenAlpha>(), false );

					FightPVPcomponent.enemiesToDestroy -= 1;
					FightPVPcomponent.UpdateCounter();
				}
			}

			isReady = true;
		}

		/// <summary>
		/// Heals the local player when the entry has no name or the local name, otherwise heals the
		/// shown enemy; shows a green-style "+N" popup and waits 1 s before marking idle.
		/// </summary>
		IEnumerator healingAnimation(AnimationLog currentAnimation)
		{
			bool isOurAnimation = false;
			
			if(string.IsNullOrEmpty(currentAnimation.player_name) || string.Compare(Player.player_name, currentAnimation.player_name) == 0)
			{
				isOurAnimation = true;
			}

			AudioManager.PlaySound(AudioManager.SoundList.BattleHealing);

			Vector2 damagePosition = Vector2.zero;
			if(isOurAnimation)
			{
				animatorHealingSelf.PlayAnim();
				damagePosition += Vector2.up * (UnityEngine.Random.value - 0.5f)*50f + Vector2.right * (UnityEngine.Random.value - 0.5f)*50f;
				ShowAnimHP (currentAnimation.damage, playerHpAnimParent, damagePosition.x, damagePosition.y, 2f, false, true);

				Debug.LogError ("Health before = " + currentPlayerHealth);
				// Player healing is capped at FightPVPcomponent.player.healthMax, e.g. 90 + 30
				// with a maximum of 100 shows 100.
				currentPlayerHealth += currentAnimation.damage;
				
				if(currentPlayerHealth > FightPVPcomponent.player.healthMax)
				{
					currentPlayerHealth = FightPVPcomponent.player.healthMax;
				}

				progressHpPlayer.value = currentPlayerHealth/(float)FightPVPcomponent.player.healthMax;
				labelPlHealth.text = currentPlayerHealth.ToString();
				Debug.LogError ("Health after = " + currentPlayerHealth);
			}
			else
			{
				animatorHealingTarget.PlayAnim();
				damagePosition += Vector2.up * (UnityEngine.Random.value - 0.5f)*50f + Vector2.right * (UnityEngine.Random.value - 0.5f)*50f;
				ShowAnimHP (currentAnimation.damage, targetHpAnimParent, damagePosition.x, damagePosition.y, 2f, false, true);
					
				// Enemy healing goes through SetCurrentEnemyDamage with the negated amount.
				SetCurrentEnemyDamage(-currentAnimation.damage);
			}

			yield return new WaitForSeconds (1.0f);
			isReady = true;
		}



		/// <summary>
		/// Shows the player's own hit straight away, outside the animation queue, so isReady is not
		/// touched.
		/// </summary>
		public void PlayAsyncAnimation(int damage)
		{
			StartCoroutine(AsyncAttackAnimation(damage));
		}

		/// <summary>
		/// Needs a shown target; the hit never kills, since it is capped one point below the
		/// current health.
		/// </summary>
		IEnumerator AsyncAttackAnimation(int damage)
		{
			if(oldCharParam == null) yield break;

			if(damage >= currentEnemyHealth)
			{
				damage = currentEnemyHealth - 1;
			}

			// A capped or zero hit counts as a miss: with 1 health left, a hit of 10 becomes 0 and
			// is reported as a miss with log type 3.
			if(damage <= 0)
			{
				AudioManager.PlaySound(AudioManager.SoundList.BattlePvpMiss);
				logListDisplay.AddMessage (StringTools.GetBattleLogMessage (StringTools.BattleLogType.YouMiss, string.Empty, string.Empty), 3);
			}
			else
			{
				AudioManager.PlaySound(AudioManager.SoundList.BattlePvpAttackEnemy);

				Vector2 damagePosition = Vector2.up * (UnityEngine.Random.value - 0.5f)*50f + Vector2.right * (UnityEngine.Random.value - 0.5f)*50f;
				// The popup and blood appear at the enemy figure's x offset and 100 units up, with
				// the usual random spread of up to 25 units.
				ShowAnimHP (damage, targetHpAnimParent, damagePosition.x + targetManiken.localPosition.x, damagePosition.y + 100f, 1f, false, false);
				ShowAnimBlood (false, targetHpAnimParent, damagePosition.x + targetManiken.localPosition.x, damagePosition.y + 100f, 1f);

				Debug.Log ("# " + "НАНОСИМ УРОН ВРАГУ В РАЗМЕРЕ " + damage.ToString() + " И У НЕГО ОСТАЁТСЯ " + (currentEnemyHealth - damage).ToString());
				SetCurrentEnemyDamage(damage);

				logListDisplay.AddMessage(StringTools.GetBattleLogMessage(StringTools.BattleLogType.YouAttackEnemy, string.Empty, target_name, damage.ToString()), 0);
			}
		}

		/// <summary>
		/// Example: GetEnemyHp gives 50 and the server reports 45, so 5 more damage is taken off
		/// the shown health at once.
		/// </summary>
		public void SetRealEnemyHealth(int health_left)
		{
			// The hits still queued or flying come off after it, so the shown health keeps them on top.
			SetCurrentEnemyDamage(GetEnemyHp() - health_left);
		}



		/// <summary>
		/// Hides the player's buttons, plays the end effects, waits for them and then hands the
		/// result to UIFightPvpArena.FinalizeBattle.
		/// </summary>
		IEnumerator winLoseAnimation(AnimationLog currentAnimation)
		{
			GeneralPrefs.SetObjActive( objPlayerButtonsAnchor, false );
			
			// Only survival and army war battles get the full-screen flash: white for a win, black
			// for a loss.
			if(UIFightPvpArena.curBattleType == UIFightPvpArena.BattleType.Survival
			   || UIFightPvpArena.curBattleType == UIFightPvpArena.BattleType.ArmyWar)
			{
				if(currentAnimation.animType == AnimationType.Win)
				{
					ActionManager.Instance.State.Flash.PlayForward(false, 0.5f, Color.white);
				}
				else
				{
					ActionManager.Instance.State.Flash.PlayForward(false, 0.5f, Color.black);
				}
			}

			// On a loss the kill sound follows the local player's own avatar.
			if(currentAnimation.animType == AnimationType.Lose)
			{
				bool isMen = GeneralPrefs.IsMenAvatar(Player.str_avatar);
				
				if(isMen)
				{
					AudioManager.PlaySound(AudioManager.SoundList.BattlePvpKillMen);
				}
				else
				{
					AudioManager.PlaySound(AudioManager.SoundList.BattlePvpKillWomen);
				}

				// The wait is 0.2 s plus the value AnimateLose returns, 0.37 s in all; a win waits
				// 0.2 + 0.25 = 0.45 s.
				yield return new WaitForSeconds (0.2f + AnimateLose ());
			}
			else
			{
				AudioManager.PlaySound (AudioManager.SoundList.ColiseyWin);

				yield return new WaitForSeconds (0.2f + AnimateWin ());
			}


			UIFightPvpArena.FinalizeBattle (currentAnimation.animType == AnimationType.Win);
			isReady = true;
		}

		/// <summary>
		/// Brings a new enemy on screen in three ways: NewEnemy drops it in, Dodge moves the old
		/// figure out to the right and back, and Switch slides the old figure and the background
		/// away in a random direction before the new ones arrive.
		/// </summary>
		IEnumerator switchAnimation(AnimationLog currentAnimation)
		{
			string newAvatar = null;
			if(currentAnimation.targetInfo != null)
			{
				newAvatar = currentAnimation.targetInfo.avatar;
			}
			
			// Loading of the new figure starts at once, so it can happen while the old one is
			// moving out; the returned object is polled further down.
			this.manikenClass = ActionManager.Instance.State.TUT_Mnaiken.WearAvatar(this.enemyManikenMaster, null, newAvatar, 1);
			this.avatarCur += 1;
			
			if(this.avatarCur >= this.avatarsList.Count)
			{
				this.avatarCur = 0;
			}


			// The same great-grandparent of targetManiken that holds the entry and exit tweens
			// used on a kill.
			Transform enemyTweenTransforms = this.targetManiken.transform.parent.parent.parent;
			
			TweenPosition TP = enemyTweenTransforms.GetComponent<TweenPosition>();
			TweenScale TS = enemyTweenTransforms.GetComponent<TweenScale>();
			TweenAlpha TA = enemyTweenTransforms.GetComponent<TweenAlpha>();
			TweenPosition TPos = NGUITools.AddMissingComponent<TweenPosition>(targetManiken.gameObject);
			
			// NewEnemy starts from the reset state of those tweens so they can play from the
			// beginning once the figure is loaded.
			if(currentAnimation.animType == AnimationType.NewEnemy)
			{
				GeneralPrefs.SetTweensToNull( true, new UITweener[]{ TP, TS, TA } );
			}
			else if(currentAnimation.animType == AnimationType.Dodge)
			{
				// The old figure moves 1000 units right over 0.5 s; after 0.45 s the swap happens
				// while it is almost gone.
				TPos = NGUITools.AddMissingComponent<TweenPosition>(targetManiken.gameObject);
				
				TPos.from = TPos.transform.localPosition;
				TPos.to = TPos.transform.localPosition + Vector3.right * 1000f;
				
				TPos.duration = 0.5f;
				TPos.delay = 0f;
				
				GeneralPrefs.PlayTweenAnimationFromStart(TPos, true);

				AudioManager.PlaySound(AudioManager.SoundList.BattleEnemyEvade);

				yield return new WaitForSeconds (TPos.duration * 0.9f);
			}
			else if(currentAnimation.animType == AnimationType.Switch)
			{
				// Half the time the slide goes right, otherwise left; the value is kept for the
				// way back and for later evasions.
				if(UnityEngine.Random.value < 0.5f)
				{
					this.backgroundSwitchWay = 1f;
				}
				else
				{
					this.backgroundSwitchWay = -1f;
				}

				TPos = NGUITools.AddMissingComponent<TweenPosition>(targetManiken.gameObject);
				
				TPos.from = TPos.transform.localPosition;
				TPos.to = TPos.transform.localPosition + Vector3.right * 750f * this.backgroundSwitchWay;
				
				TPos.duration = 0.4f;
				TPos.delay = 0f;
				
				GeneralPrefs.PlayTweenAnimationFromStart(TPos, true);
				
				AudioManager.PlaySound(AudioManager.SoundList.BattleEnemyEvade);

				//**************************************************
				//Измеение фона
				if(this.tpBackgroundCurrent == null) this.tpBackgroundCurrent = this.tpBackground1;
				
				this.tpBackgroundCurrent.from = Vector3.zero;
				this.tpBackgroundCurrent.to = Vector3.right * 1000f * this.backgroundSwitchWay;
				
				// The background takes twice the figure's time plus 0.5 s, so with 0.4 s for the
				// figure it takes 1.3 s.
				this.tpBackgroundCurrent.duration = TPos.duration * 2f + 0.5f;
				
				GeneralPrefs.PlayTweenAnimationFromStart(this.tpBackgroundCurrent, true);

				//проблема когда tpBackgroundCurrent присваивается tpBackground3 напрямую
				var tpArray = new TweenPosition[] { null, null };
				var arrayNum = 0;
				if (this.tpBackgroundCurrent != tpBackground1) tpArray[arrayNum++] = tpBackground1;
				if (this.tpBackgroundCurrent != tpBackground2) tpArray[arrayNum++] = tpBackground2;
				if (this.tpBackgroundCurrent != tpBackground3) tpArray[arrayNum++] = tpBackground3;

				// tpArray holds the two backgrounds that are not current, and one of them is
				// picked at random.
				this.tpBackgroundNew = tpArray[NGUITools.RandomRange(0, 1)];
				
				// The new background comes in from 1000 units on the opposite side and stops at
				// the centre.
				this.tpBackgroundNew.from = Vector3.right * -1000f * this.backgroundSwitchWay;
				this.tpBackgroundNew.to = Vector3.zero;
				
				this.tpBackgroundNew.duration = this.tpBackgroundCurrent.duration;
				
				GeneralPrefs.PlayTweenAnimationFromStart(this.tpBackgroundNew, true);
				
				GeneralPrefs.SetObjActive(this.tpBackgroundNew.gameObject, true);
				
				// The whole scene zooms to 1.18 and back along the wave curve while the star wind
				// plays for the same time.
				this.tsAllBackground.from = Vector3.one;
				this.tsAllBackground.to = Vector3.one * 1.18f;
				
				this.tsAllBackground.duration = this.tpBackgroundCurrent.duration;
				this.tsAllBackground.delay = 0f;
				
				this.tsAllBackground.animationCurve = ActionManager.Instance.GetComponent<AnimationCurvesCollection>().wave;
				
				GeneralPrefs.PlayTweenAnimationFromStart(this.tsAllBackground, true);
				

				this.taStarWind.duration = this.tpBackgroundCurrent.duration;
				GeneralPrefs.PlayTweenAnimationFromStart(this.taStarWind, true);

				// With the values above this waits 1.3 - 0.4 - 0.5 = 0.4 s before the swap.
				yield return new WaitForSeconds (this.tpBackgroundCurrent.duration - TPos.duration - 0.5f);
			}

			// Thrown weapons still stuck to the old figure are cleared before it is released and
			// the new stats are shown.
			FENNOVO_throwing_weapon.ResetAll();
			manikenClass.can_replace = true;//Удаляем старую аватарку
			ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(this.enemySmallAvatarSpr, newAvatar);

			// Forced, so the new target is accepted even though one is shown; it also sets
			// isTargetMan for later arrows.
			SetParamsEnemy(currentAnimation.targetInfo, true);
			lastAvatar = newAvatar;
			//**************************************************
			//Ожидаем пока прогрузится маникен
			while(!this.manikenClass.is_updated)
			{
				yield return new WaitForSeconds (0.15f);
			}


			// After the figure has loaded, waits until at most 0.5 s of the background slide is
			// left, i.e. the figure's duration plus 0.1 s, so the figure and the background arrive
			// together.
			if(this.tpBackgroundNew != null)
			{
				while(this.tpBackgroundNew.enabled && this.tpBackgroundNew.tweenFactor < 1f && (1f - this.tpBackgroundNew.tweenFactor) * this.tpBackgroundNew.duration > TPos.duration + 0.1f)
				{
					yield return new WaitForSeconds (0.1f);
				}
			}

			// NewEnemy now plays the reset entry tweens and waits the figure's duration before
			// finishing.
			if(currentAnimation.animType == AnimationType.NewEnemy)
			{
				GeneralPrefs.PlayTweenAnimationFromStart(TP, true);
				GeneralPrefs.PlayTweenAnimationFromStart(TS, true);
				GeneralPrefs.PlayTweenAnimationFromStart(TA, true);
				
				AudioManager.PlaySound(AudioManager.SoundList.BattleEnemyEnter);

				yield return new WaitForSeconds (TPos.duration);
			}
			else if(currentAnimation.animType == AnimationType.Dodge)
			{
				TPos.from = TPos.transform.localPosition;
				TPos.to = Vector3.up * 26f;
				
				GeneralPrefs.PlayTweenAnimationFromStart(TPos, true);

				AudioManager.PlaySound(AudioManager.SoundList.BattleEnemyEnter, 0.25f);

				yield return new WaitForSeconds (TPos.duration);
			}
			else if(currentAnimation.animType == AnimationType.Switch)
			{
				// Scale and alpha of the holder are reset, since a kill may have played them, and
				// the figure comes in 700 units from the side opposite to where the old one left,
				// ending 26 units up.
				GeneralPrefs.SetTweensToNull(false, new UITweener[]{ TS, TA });

				TPos.to = Vector3.up * 26f;
				TPos.from = TPos.to - Vector3.right * 700f * this.backgroundSwitchWay;
				TPos.duration = 0.41f;
				
				GeneralPrefs.PlayTweenAnimationFromStart(TPos, true);

				AudioManager.PlaySound(AudioManager.SoundList.BattleEnemyEnter, 0.25f);
				
				yield return new WaitForSeconds (TPos.duration);
				
				// Once the figure is in, the old background is hidden and the new one becomes
				// current.
				GeneralPrefs.SetObjActive(this.tpBackgroundCurrent.gameObject, false);
				this.tpBackgroundCurrent = this.tpBackgroundNew;
				this.tpBackgroundNew = null;
			}
			
			isReady = true;
		}

		/// <summary>
		/// Background that is sliding in; null while no switch is running, so the wait in
		/// switchAnimation is skipped.
		/// </summary>
		TweenPosition tpBackgroundNew;

		/// <summary>
		/// Turned on during an evasion with the current background as its target, off again
		/// afterwards and in SetNull.
		/// </summary>
		public FENNOVO_Nails EnemyNails;

		/// <summary>
		/// Player evasion: the current background moves 500 units in the last switch direction over
		/// 0.45 s, another background moves from 1000 to 500 units on the other side, the scene
		/// zooms, and then everything returns in another 0.45 s.
		/// </summary>
		IEnumerator evadeAnimation()
		{
			if(this.tpBackgroundCurrent == null) this.tpBackgroundCurrent = this.tpBackground1;

			this.EnemyNails.target = this.tpBackgroundCurrent.transform;
			this.EnemyNails.Switch (true);

			this.tpBackgroundCurrent.from = Vector3.zero;
			this.tpBackgroundCurrent.to = Vector3.right * 500f * this.backgroundSwitchWay;
			
			this.tpBackgroundCurrent.duration = 0.45f;
			
			GeneralPrefs.PlayTweenAnimationFromStart(this.tpBackgroundCurrent, true);

			//проблема когда tpBackgroundCurrent присваивается tpBackground3 напрямую
			var tpArray = new TweenPosition[] { null, null };
			var arrayNum = 0;
			if (this.tpBackgroundCurrent != tpBackground1) tpArray[arrayNum++] = tpBackground1;
			if (this.tpBackgroundCurrent != tpBackground2) tpArray[arrayNum++] = tpBackground2;
			if (this.tpBackgroundCurrent != tpBackground3) tpArray[arrayNum++] = tpBackground3;
			// Same choice of one of the two backgrounds that are not current as in
			// switchAnimation.
			this.tpBackgroundNew = tpArray[NGUITools.RandomRange(0, 1)];
			
			this.tpBackgroundNew.from = Vector3.right * -1000f * this.backgroundSwitchWay;
			this.tpBackgroundNew.to = Vector3.right * -500f * this.backgroundSwitchWay;
			
			this.tpBackgroundNew.duration = this.tpBackgroundCurrent.duration;
			
			GeneralPrefs.PlayTweenAnimationFromStart(this.tpBackgroundNew, true);
			
			GeneralPrefs.SetObjActive(this.tpBackgroundNew.gameObject, true);
			
			this.tsAllBackground.from = Vector3.one;
			this.tsAllBackground.to = Vector3.one * 1.18f;
			
			this.tsAllBackground.duration = this.tpBackgroundCurrent.duration;
			this.tsAllBackground.delay = 0f;
			
			this.tsAllBackground.animationCurve = ActionManager.Instance.GetComponent<AnimationCurvesCollection>().standart_wave;

			GeneralPrefs.PlayTweenAnimationFromStart(this.tsAllBackground, true);
			
			this.taStarWind.duration = this.tpBackgroundCurrent.duration;
			GeneralPrefs.PlayTweenAnimationFromStart(this.taStarWind, true);

			AudioManager.PlaySound(AudioManager.SoundList.BattlePlayerEvade);

			// Each half lasts the current background's duration, 0.45 s, so the evasion takes
			// about 0.9 s.
			yield return new WaitForSeconds(this.tpBackgroundCurrent.duration);

			// The return starts from wherever each tween left its object, not from its set end
			// values.
			this.tpBackgroundCurrent.to = Vector3.zero;
			this.tpBackgroundCurrent.from = this.tpBackgroundCurrent.transform.localPosition;
			GeneralPrefs.PlayTweenAnimationFromStart(this.tpBackgroundCurrent, true);
			
			this.tpBackgroundNew.from = this.tpBackgroundNew.transform.localPosition;
			this.tpBackgroundNew.to = Vector3.right * -1000f * this.backgroundSwitchWay;
			GeneralPrefs.PlayTweenAnimationFromStart(this.tpBackgroundNew, true);
			
			this.tsAllBackground.from = Vector3.one * 1.18f;
			this.tsAllBackground.to = Vector3.one;
			GeneralPrefs.PlayTweenAnimationFromStart(this.tsAllBackground, true);
			
			yield return new WaitForSeconds(this.tpBackgroundCurrent.duration);
			
			// The background that came partly in is hidden again and the current one stays
			// current.
			GeneralPrefs.SetObjActive(this.tpBackgroundNew.gameObject, false);

			isReady = true;
			this.EnemyNails.Switch (false);
		}


		/// <summary>
		/// Label gradients for ordinary hits, big hits and healing.
		/// </summary>
		public Color HP_GradTop;
		public Color HP_GradBottom;
		public Color HP_BigGradTop;
		public Color HP_BigGradBottom;
		public Color HP_HealTop;
		public Color HP_HealBottom;

		/// <summary>
		/// Spawns a floating number under parent at (x, y) that rises 250 units and destroys itself
		/// when its fade tween ends; zero and negative amounts show nothing.
		/// </summary>
		public void ShowAnimHP(int num, Transform parent, float x, float y, float scale, bool isBig, bool isHealing)
		{
			if(num <= 0) return;
			
			GameObject New_obj = NGUITools.AddChild (parent.gameObject, prefabHpAnimation);
			
			if(!New_obj.activeSelf)
			{
				New_obj.SetActive (true);
			}
			
			TweenScale TS = New_obj.GetComponent<TweenScale>();
			if(TS != null)
			{
				TS.to = new Vector3(scale,scale,scale);
			}
			
			New_obj.GetComponent<UILabel>().text = num.ToString();

			// Healing is checked first, so a healing popup never gets the critical text even when
			// isBig is set.
			if(isHealing)
			{
				New_obj.GetComponent<UILabel>().gradientTop = this.HP_HealTop;
				New_obj.GetComponent<UILabel>().gradientBottom = this.HP_HealBottom;

				New_obj.GetComponent<UILabel>().text = "+" + num.ToString();
			}
			else if(isBig)
			{
				New_obj.GetComponent<UILabel>().gradientTop = this.HP_BigGradTop;
				New_obj.GetComponent<UILabel>().gradientBottom = this.HP_BigGradBottom;

				New_obj.GetComponent<UILabel>().text = New_obj.GetComponent<UILabel>().text + " " + I2.Loc.ScriptLocalization.Get("arena.criticalHit");
			}
			else
			{
				New_obj.GetComponent<UILabel>().gradientTop = this.HP_GradTop;
				New_obj.GetComponent<UILabel>().gradientBottom = this.HP_GradBottom;
			}
			
			New_obj.transform.localPosition = new Vector3(x, y, 0f);
			New_obj.GetComponent<TweenPosition>().from = New_obj.transform.localPosition;
			New_obj.GetComponent<TweenPosition>().to = New_obj.GetComponent<TweenPosition>().@from + new Vector3(0f, 250f, 0f);
			
			// The popup removes itself when its fade finishes.
			EventDelegate.Add(New_obj.GetComponent<TweenAlpha>().onFinished, () => {Destroy(New_obj);});
		}

		/// <summary>
		/// Flash overlay played at the start of BigShaking.
		/// </summary>
		public TweenAlpha TAFlashOverlay;
		/// <summary>
		/// Shakes the enemy figure's parent sideways with shrinking swings, each 0.1 s, always
		/// starting from the position it had at the first shake.
		/// </summary>
		public void ShakeEnemyKick()
		{
			TweenPosition TP = NGUITools.AddMissingComponent<TweenPosition>(targetManiken.transform.parent.gameObject);
			float div_pos = 30;
			bool is_reverse = false;
			
			// The rest position is saved on the first call; later calls snap back to it first, so
			// overlapping shakes cannot shift the figure.
			if(!is_start_pos_init)
			{
				is_start_pos_init = true;
				Start_pos = TP.transform.localPosition;
			}
			else
			{
				TP.transform.localPosition = Start_pos;
			}
			
			TP.from = TP.transform.localPosition;
			TP.to = TP.from + Vector3.right * div_pos;
			TP.duration = 0.1f;
			
			// Old callbacks are removed so the swing counters of an earlier shake stop driving the
			// tween.
			TP.onFinished.Clear ();
			
			EventDelegate.Add(TP.onFinished, () => 
			{
				// Each finish shrinks and flips the swing by 15%: 30, -25.5, 21.7, and so on; the
				// tween is disabled once a swing is under 0.2, after about thirty finishes.
				div_pos *= -0.85f;
				if(is_reverse){
					TP.to = TP.from + Vector3.right * div_pos;
					
					TP.ResetToBeginning();
					TP.value = TP.from;
					TP.tweenFactor = 0;
					
					TP.PlayForward();
				}
				else
				{
					TP.PlayReverse();
				}
				
				is_reverse = !(is_reverse);
				
				if(Mathf.Abs(div_pos)<0.2f)
					TP.enabled = false;
			});
			
			TP.PlayForward();
		}
		
		/// <summary>
		/// Shakes the whole arena object after a heavy hit, using the same scheme as ShakeEnemyKick
		/// with a 50-unit start, 20% decay per swing and its own saved rest position.
		/// </summary>
		public void BigShaking()
		{	
			GeneralPrefs.PlayTweenAnimationFromStart (TAFlashOverlay, true);
			TweenPosition TP = UIFightPvpArena.Inst.gameObject.GetComponent<TweenPosition>();
			
			float div_pos = 50;
			bool is_reverse = false;
			
			if(!is_big_start_pos_init)
			{
				is_big_start_pos_init = true;
				Big_start_pos = TP.transform.localPosition;
			}
			else
			{
				TP.transform.localPosition = Big_start_pos;
			}
			
			TP.from = TP.transform.localPosition;
			TP.to = TP.from + Vector3.right * div_pos;
			TP.duration = 0.1f;
			
			TP.onFinished.Clear ();
			
			EventDelegate.Add(TP.onFinished, () => 
			{
				div_pos *= -0.8f;
				if(is_reverse){
					TP.to = TP.from + Vector3.right * div_pos;
					
					TP.ResetToBeginning();
					TP.value = TP.from;
					TP.tweenFactor = 0;
					
					TP.PlayForward();
				}
				else
				{
					TP.PlayReverse();
				}
				
				is_reverse = !(is_reverse);
				
				if(Mathf.Abs(div_pos)<0.2f)
					TP.enabled = false;
			});
			
			TP.PlayForward();
		}
		
		/// <summary>
		/// Spawns a blood splash, large or normal, under parent at (x, y) with the given scale.
		/// </summary>
		public void ShowAnimBlood(bool isBig, Transform parent, float x, float y, float scale)
		{
			GameObject New_obj = null;
			
			if(isBig)
			{
				New_obj = NGUITools.AddChild (parent.gameObject, prefabBigBloodAnimation);
			}
			else
			{
				New_obj = NGUITools.AddChild (parent.gameObject, prefabBloodAnimation);
			}
			
			if(!New_obj.activeSelf)
			{
				New_obj.SetActive (true);
			}
			
			New_obj.transform.localScale = Vector3.one * scale;
			New_obj.transform.localPosition = new Vector3(x, y, 0f);
		}

		/// <summary>
		/// Public wrapper that throws one weapon and discards the hit point.
		/// </summary>
		public void StartArrowAnimationTest()
		{
			StartArrowAnimation();
		}

		/// <summary>
		/// Picks the male or female set of arrow hit points in StartArrowAnimation.
		/// </summary>
		bool isTargetMan = true;

		/// <summary>
		/// Picks one of six hit points on the enemy figure, left or right side by three heights,
		/// starts the throw toward it and returns that point.
		/// </summary>
		Vector2 StartArrowAnimation()
		{
			Vector3 pos = Vector3.zero;
			Vector3 scal = Vector3.zero;
			Vector3 rot = Vector3.zero;
			
			// bodyZone is 0 to 2 and rotRand 0 or 1, so the switch key is one of 0, 1, 2, 100, 101
			// or 102.
			int bodyZone =(int)( UnityEngine.Random.value*2.99f);
			int rotRand =( int)( UnityEngine.Random.value*1.99f);

			switch(rotRand * 100 + bodyZone) {
				case 0: {
						if(isTargetMan)
							pos = Vector3.right * 50 + Vector3.up * 630;
						else
							pos = Vector3.right * 25 + Vector3.up * 630;
					break;
				}
				case 1: {
					if(isTargetMan)
						pos = Vector3.right * 55 + Vector3.up * 840;
					else
						pos = Vector3.right * 20 + Vector3.up * 810;
					break;
				}
				case 2: {

					if(isTargetMan)
						pos = Vector3.right * 85 + Vector3.up * 763;
					else
						pos = Vector3.right * 40 + Vector3.up * 763;
					break;
				}
				case 100: {

					if(isTargetMan)
						pos = Vector3.right * -43 + Vector3.up * 630;
					else
						pos = Vector3.right * -35 + Vector3.up * 622;
					break;
				}
				case 101: {

					if(isTargetMan)
						pos = Vector3.right * -35 + Vector3.up * 835;
					else
						pos = Vector3.right * -20 + Vector3.up * 810;
					break;
				}
				case 102: {

					if(isTargetMan)
						pos = Vector3.right * -65 + Vector3.up * 782;
					else
						pos = Vector3.right * -30 + Vector3.up * 767;
					break;
				}
			}
			// Throws on the right side are mirrored on x and tilted about -20 degrees, the others
			// about +20, each with up to 15 degrees of random spread.
			if(rotRand > 0) {
				scal = Vector3.one - Vector3.right * 2;
				rot = Vector3.forward * RandyAngle(-20, 30);
			}
			else {
				scal = Vector3.one;
				rot = Vector3.forward * RandyAngle(20, 30);
			} 

			
			StartCoroutine(Show_arrow_animation(pos, scal, rot));

			// attackAnimation turns this point into the damage position, so the number appears
			// where the weapon lands.
			return new Vector2(pos.x, pos.y);
		}

		/// <summary>
		/// A fixed weapon choice for thrown hits: values below 0.5 give the arrow sprite, others
		/// the knife, and 0 means a random choice on each throw.
		/// </summary>
		public float chooseThrowWeaponType;

		/// <summary>
		/// Flies one thrown weapon, sticks it into the enemy figure with a shake, keeps it for 2 s,
		/// then fades it and resets it.
		/// </summary>
		IEnumerator Show_arrow_animation(Vector3 pos,  Vector3 scal,  Vector3 rot) {
			
			GameObject Obj_pref =  NGUITools.AddChild (targetArrowParent,  prefabArrowAnimation);
			GeneralPrefs.SetObjActive( Obj_pref, true);
			Obj_pref.transform.localPosition = Vector3.up * 640f;
			
			GameObject weapon = Obj_pref.transform.Find("Weapon_anchor").Find("Weapon").gameObject;

			float randomThrowWeaponType = chooseThrowWeaponType;
			
			if(randomThrowWeaponType == 0)
			{
				randomThrowWeaponType = UnityEngine.Random.value;
			}
			
			if(randomThrowWeaponType < 0.5f)
			{
				weapon.GetComponent<UI2DSprite>().sprite2D = sprArrowArrow.sprite2D;
			}
			else
			{
				weapon.GetComponent<UI2DSprite>().sprite2D = sprArrowKnife.sprite2D;
			}
			
			// Sprite bounds are in world units, so they are multiplied by 100 to get the widget
			// size.
			weapon.GetComponent<UI2DSprite>().width = (int)(weapon.GetComponent<UI2DSprite>().sprite2D.bounds.size.x * 100f);
			weapon.GetComponent<UI2DSprite>().height = (int)(weapon.GetComponent<UI2DSprite>().sprite2D.bounds.size.y * 100f);
			
			Obj_pref.transform.localPosition = pos;
			
			Obj_pref.transform.Find("Weapon_anchor").transform.localScale = scal;
			Obj_pref.transform.Find("Weapon_anchor").transform.localEulerAngles = rot;
			
			TweenPosition TP_w = weapon.GetComponent<TweenPosition>();
			TweenColor TC_w = weapon.GetComponent<TweenColor>();
			TweenScale TS_w = weapon.GetComponent<TweenScale>();
			TweenAlpha TA_trace = weapon.transform.Find("trace").GetComponent<TweenAlpha>();
			
			GeneralPrefs.SetTweensToNull(true, new UITweener[]{Obj_pref.GetComponent<TweenAlpha>()});
			
			GeneralPrefs.PlayTweenAnimationFromStart(TP_w, true);
			GeneralPrefs.PlayTweenAnimationFromStart(TC_w, true);
			GeneralPrefs.PlayTweenAnimationFromStart(TS_w, true);
			GeneralPrefs.PlayTweenAnimationFromStart(TA_trace, true);
			
			// Waits for the rest of the flight plus 0.02 s until the position tween has reached
			// 99%.
			while(TP_w.tweenFactor < 0.99f)
			{
				yield return new WaitForSeconds(TP_w.duration*(1-TP_w.tweenFactor)+0.02f);
			}
			
			// Unity's null check is true once the object has been destroyed, so each wait is
			// followed by this check before the object is used again.
			if(Obj_pref == null)
			{
				yield break;
			}
			
			// The weapon is attached to the enemy figure so it moves with it during the shake.
			Obj_pref.GetComponent<FENNOVO_throwing_weapon>().SetWeaponAnchor(targetManiken);
			
			ShakeEnemyKick();
			
			yield return new WaitForSeconds(2); 
			
			if(Obj_pref == null)
			{
				yield break;
			}
			
			Obj_pref.GetComponent<TweenAlpha>().PlayForward();
			
			yield return new WaitForSeconds(Obj_pref.GetComponent<TweenAlpha>().duration);
			
			if(Obj_pref == null)
			{
				yield break;
			}

			Obj_pref.GetComponent<FENNOVO_throwing_weapon>().Reset();
		}
		
		/// <summary>
		/// Returns a value within half of rand around center, e.g. center 20 and rand 30 give 5 to
		/// 35.
		/// </summary>
		float RandyAngle( float center, float rand)
		{
			return center + (-0.5f+UnityEngine.Random.value) * rand;
		}

		/// <summary>
		/// Rest positions saved by the first ShakeEnemyKick and BigShaking calls.
		/// </summary>
		bool is_start_pos_init = false;
		Vector3 Start_pos = Vector3.zero;
		bool is_big_start_pos_init = false;
		Vector3 Big_start_pos = Vector3.zero;

		/// <summary>
		/// Spawns a fireball beside the enemy figure at 0.7 scale, starting left or right at 700
		/// units and 700 to 1500 up, and lands it 120 up in 0.5 s.
		/// </summary>
		void AnimateFireball()
		{
			GameObject fireballObject = (GameObject)(GameObject.Instantiate(prefabFireball));
			fireballObject.SetActive(true);
			fireballObject.transform.parent = targetManiken.parent;
			fireballObject.transform.localScale = Vector3.one * 0.7f;

			Vector3 from = new Vector3(UnityEngine.Random.value < 0.5f ? -700f : 700f, UnityEngine.Random.Range(700f, 1500f), 0f);
			Vector3 to = Vector3.up * 120f;

			fireballObject.GetComponent<FireBall>().Init(from, to, 0.5f);
			fireballObject.GetComponent<FireBall>().Play();
		}

		/// <summary>
		/// Zooms, lifts and turns the scene and fades in both red overlays, then returns 0.17 s as
		/// the pause before the battle is finalized.
		/// </summary>
		float AnimateLose()
		{
			tsAllBackground.from = Vector3.one;
			tsAllBackground.to = Vector3.one * 1.1f;
			
			tsAllBackground.duration = 1f;
			tsAllBackground.delay = 0f;
			
			tsAllBackground.animationCurve = ActionManager.Instance.GetComponent<AnimationCurvesCollection>().standart_wave;
			
			tpAllBackground.from = tpAllBackground.transform.localPosition;
			tpAllBackground.to = Vector3.up * 200f;

			tpAllBackground.duration = 1.5f;
			tpAllBackground.delay = 0f;


			taRedBloodOverlay.from = 0f;
			taRedBloodOverlay.to = 1f;
			taRedBloodOverlay.duration = 1.5f;
			taRedBloodOverlay.delay = 0f;

			taRedBloodOverlay2.from = 0f;
			taRedBloodOverlay2.to = 1f;
			taRedBloodOverlay2.duration = 1.5f;
			taRedBloodOverlay2.delay = 0f;

			trAllBackground.duration = 1f;
			trAllBackground.delay = 0f;

			GeneralPrefs.PlayTweenAnimationFromStart(tsAllBackground, true);
			GeneralPrefs.PlayTweenAnimationFromStart(tpAllBackground, true);
			GeneralPrefs.PlayTweenAnimationFromStart(taRedBloodOverlay, true);
			GeneralPrefs.PlayTweenAnimationFromStart(taRedBloodOverlay2, true);
			GeneralPrefs.PlayTweenAnimationFromStart(trAllBackground, true);

			// The returned pause is shorter than the tweens, so FinalizeBattle is called while
			// they still play.
			return 0.17f;
		}
		
		/// <summary>
		/// Zooms the scene to 1.5 and lowers it over 2 s, after short delays, and returns 0.25 s as
		/// the extra pause.
		/// </summary>
		float AnimateWin()
		{

			tsAllBackground.from = Vector3.one;
			tsAllBackground.to = Vector3.one * 1.5f;
			
			tsAllBackground.duration = 2f;
			tsAllBackground.delay = 0.2f;
			
			tsAllBackground.animationCurve = ActionManager.Instance.GetComponent<AnimationCurvesCollection>().standart_wave;
			
			tpAllBackground.from = tpAllBackground.transform.localPosition;
			tpAllBackground.to = Vector3.up * (-120f);
			
			tpAllBackground.duration = 2f;
			tpAllBackground.delay = 0.3f;

			GeneralPrefs.PlayTweenAnimationFromStart(tsAllBackground, true);
			GeneralPrefs.PlayTweenAnimationFromStart(tpAllBackground, true);

			return 0.25f;
		}

		#region Разное
		
		/// <summary>
		/// Plays the punch effect on the enemy: the position and scale tweens of targetPunch and
		/// the position tween of its first child, each only if present.
		/// </summary>
		void AnimateEnemyPunch()
		{
			tweenerComponent = this.targetPunch.GetComponent<TweenPosition>();
			if(tweenerComponent != null)
			{
				GeneralPrefs.PlayTweenAnimationFromStart (tweenerComponent, true);
			}
			
			tweenerComponent = this.targetPunch.GetComponent<TweenScale>();
			if(tweenerComponent != null)
			{
				GeneralPrefs.PlayTweenAnimationFromStart (tweenerComponent, true);
			}
			
			tweenerComponent = this.targetPunch.transform.GetChild(0).GetComponent<TweenPosition>();
			if(tweenerComponent != null)
			{
				GeneralPrefs.PlayTweenAnimationFromStart (tweenerComponent, true);
			}
		}
		
		/// <summary>
		/// Scratch field reused by the punch and prefab helpers for each tween they look up.
		/// </summary>
		UITweener tweenerComponent = null;
		
		/// <summary>
		/// Plays the object and all of its children.
		/// </summary>
		void AnimateTweenerPrefab(GameObject prefab)
		{
			AnimateTweenerPrefab(prefab, true);
		}
		
		/// <summary>
		/// Activates the given scene object and plays its alpha and scale tweens; with withChilds,
		/// every UITweener below it found by GetComponentsInChildren is replayed too.
		/// </summary>
		void AnimateTweenerPrefab(GameObject prefab, bool withChilds)
		{
			GeneralPrefs.SetObjActive (prefab, true);
			
			tweenerComponent = prefab.GetComponent<TweenAlpha>();
			if(tweenerComponent != null)
			{
				GeneralPrefs.PlayTweenAnimationFromStart (tweenerComponent, true);
			}
			
			tweenerComponent = prefab.GetComponent<TweenScale>();
			if(tweenerComponent != null)
			{
				GeneralPrefs.PlayTweenAnimationFromStart (tweenerComponent, true);
			}
			
			// Objects without children skip the search.
			if(withChilds && prefab.transform.childCount > 0)
			{
				UITweener[] cmpnts = prefab.transform.GetComponentsInChildren<UITweener>();
				
				if(cmpnts.Length > 0)
				{
					for(int i = 0; i < cmpnts.Length; i++)
					{
						GeneralPrefs.PlayTweenAnimationFromStart (cmpnts[i], true);
					}
				}
			}
		}
		#endregion

	}
}
