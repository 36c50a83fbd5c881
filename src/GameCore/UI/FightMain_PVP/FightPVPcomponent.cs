using System.Collections.Generic;
using GameCore.Data;
using GameCore.Tools;
using I2.Loc;
using UnityEngine;

namespace GameCore.UI.FightMain_PVP
{
	/// <summary>
	/// The fight part of the PvP arena screen (on the UIFightPvpArena object). Set takes each
	/// fight snapshot: it keeps the fighters' numbers, turns the new log entries into entries of
	/// PvpBattleLogManager and queues the change of enemy. AsyncAttack takes the player's attack
	/// taps: each is shown at once with an estimated damage and its time (milliseconds since the
	/// tap before) waits in attacksTime for the next fight request. The statics are shared with
	/// the requests of every PvP mode.
	/// </summary>
	public class FightPVPcomponent : MonoBehaviour
	{
		/// <summary>
		/// A fighter as the fight screen shows it.
		/// </summary>
		public class TargetClass
		{
			public int id;
			public string name = string.Empty;
			public string clan = string.Empty;
			public int clanGerb;
			public string clanRange = string.Empty;
			public int str;
			public int def;
			public int healthLeft;
			public int healthMax;
			public string avatar;
		}

		// Log codes of the fight screens; the requests map each server's codes onto these.
		const int CodeAbility = 4;
		const int CodeKill = 5;
		const int CodeWin = 6;
		const int CodeKillOther = 7;
		const int CodeOwnHit = 8;
		const int CodeHit = 10;

		/// <summary>
		/// This many unsent taps make the next fight request go at once.
		/// </summary>
		const int TapsPerRequest = 5;

		public static TargetClass player = new TargetClass();
		public static List<int> attacksTime = new List<int>();
		public static int currentPunchNum;
		public static int lastMessageId;
		public static int targetId;
		public static int enemiesToDestroy;

		TargetClass enemy;
		bool is_player_set;
		bool is_finished;
		int last_tap_ms;

		/// <summary>
		/// A request that carries taps has to be waited for.
		/// </summary>
		public static bool isWaitRequest()
		{
			return attacksTime.Count > 0;
		}

		public static void DamageSended(int damage, int time, int targetId)
		{
			Log.Write("PvP damage {0} at {1} to {2} has reached the server", damage, time, targetId);
		}

		public static void UpdateCounter()
		{
			UIFightPvpArena.Inst.enemyCounter.text = Mathf.Max(0, enemiesToDestroy).ToString();
		}

		/// <summary>
		/// Forgets the fight, for a new one.
		/// </summary>
		public void SetNull()
		{
			attacksTime.Clear();
			currentPunchNum = 0;
			lastMessageId = 0;
			targetId = 0;
			enemiesToDestroy = 0;
			player = new TargetClass();
			enemy = null;
			is_player_set = false;
			is_finished = false;
			last_tap_ms = (int)(Time.time * 1000f);
		}

		/// <summary>
		/// isFinished: the snapshot ends the fight, and later taps are ignored.
		/// </summary>
		public void Set(UIFightMain_PVP.PanelData_fight data, bool isFinished)
		{
			if (data == null)
				return;

			is_finished = isFinished;

			player.id = Player.player_id;
			player.name = data.player_name;
			player.str = data.player_strength;
			player.def = data.player_defense;
			player.healthMax = data.player_health_max;
			player.healthLeft = data.player_health;
			player.avatar = data.player_texture_str;
			if (!is_player_set)
			{
				is_player_set = true;
				last_tap_ms = (int)(Time.time * 1000f);
				UIFightPvpArena.AnimationManager.SetParamsPlayer();
			}

			TargetClass target = new TargetClass();
			target.id = data.enemy_id;
			target.name = data.enemy_name;
			target.clan = data.enemy_clan;
			target.clanGerb = data.enemy_clan_gerb;
			target.clanRange = data.enemy_clanRange;
			target.str = data.enemy_strength;
			target.def = data.enemy_defense;
			target.healthLeft = data.enemy_health;
			target.healthMax = data.enemy_health_max;
			target.avatar = data.enemy_texture_str;

			// The first enemy is shown at once; later ones come in through the log queue, after
			// the entries that led to the change.
			if (enemy == null)
			{
				enemy = target;
				UIFightPvpArena.AnimationManager.SetParamsEnemy(target, true);
			}

			data.CutAndSortingMessages(lastMessageId);
			if (data.lastId > lastMessageId)
				lastMessageId = data.lastId;
			foreach (UIFightMain_PVP.PanelData_fight_log message in data.L_log)
			{
				// Fights between two other players only reach the text log.
				bool is_ours = message.player_id == Player.player_id || message.target_id == Player.player_id || message.target_id == enemy.id;
				AddMessageToLog(message, true, is_ours);
			}

			if (target.id != enemy.id)
			{
				PvpBattleLogManager.LogElement change = new PvpBattleLogManager.LogElement();
				change.aType = data.enemy_switched ? PvpBattleLogManager.ActionType.Switch
					: data.enemy_dodged ? PvpBattleLogManager.ActionType.Dodge
					: PvpBattleLogManager.ActionType.NewEnemy;
				change.targetInfo = target;
				UIFightPvpArena.LogManager.listLogs.Add(change);
			}
			// A reply on the same enemy brings its real health (in every mode, taps or not).
			else
				UIFightPvpArena.AnimationManager.SetRealEnemyHealth(data.enemy_health);
			enemy = target;

			if (data.isWinLog || data.isLoseLog)
			{
				PvpBattleLogManager.LogElement end = new PvpBattleLogManager.LogElement();
				end.aType = data.isWinLog ? PvpBattleLogManager.ActionType.Win : PvpBattleLogManager.ActionType.Lose;
				end.attackType = data.isWinLog ? PvpBattleAnimationManager.AnimationAttackType.Player_kick_Enemy : PvpBattleAnimationManager.AnimationAttackType.Enemy_kick_Player;
				UIFightPvpArena.LogManager.listLogs.Add(end);
			}

			if (data.wait_dodge >= 0)
				UIFightPvpArena.Inst.waitDodge = data.wait_dodge;

			// The kill animations still queued count the counter down as they play.
			int pending_kills = 0;
			foreach (PvpBattleLogManager.LogElement element in UIFightPvpArena.LogManager.listLogs)
			{
				if (element.aType == PvpBattleLogManager.ActionType.Kill)
					pending_kills++;
			}
			enemiesToDestroy = data.enemies_left + pending_kills;
			UpdateCounter();
		}

		/// <summary>
		/// A tap on the attack button or a swipe over the enemy.
		/// </summary>
		public void AsyncAttack()
		{
			if (is_finished || enemy == null || player.healthLeft <= 0)
				return;

			int now = (int)(Time.time * 1000f);
			attacksTime.Add(now - last_tap_ms);
			last_tap_ms = now;

			// The server's reply sets the real health; until then the hit shows this estimate,
			// the strength lessened by the enemy's defence.
			int damage = player.str + enemy.def > 0 ? player.str * player.str / (player.str + enemy.def) : 0;
			UIFightPvpArena.AnimationManager.PlayAsyncAnimation(damage);

			if (attacksTime.Count >= TapsPerRequest)
				UIFightPvpArena.ForceUpdating();
		}

		/// <summary>
		/// addText puts the entry's line into the fight's text log; animate queues the entry for
		/// the animation manager (which then writes the line when it plays). Hits of the local
		/// player that were already shown by AsyncAttack (code 8) and unknown codes add nothing.
		/// </summary>
		public void AddMessageToLog(UIFightMain_PVP.PanelData_fight_log message, bool addText, bool animate)
		{
			PvpBattleLogManager.LogElement element = ToLogElement(message);
			if (element == null)
				return;

			if (!addText)
				element.message = null;

			if (animate)
				UIFightPvpArena.LogManager.listLogs.Add(element);
			else if (element.message != null)
				UIFightPvpArena.AnimationManager.logListDisplay.AddMessage(element.message, element.messageType);
		}

		PvpBattleLogManager.LogElement ToLogElement(UIFightMain_PVP.PanelData_fight_log message)
		{
			bool is_own = message.player_id == Player.player_id;
			bool is_at_player = message.target_id == Player.player_id;

			PvpBattleLogManager.LogElement element = new PvpBattleLogManager.LogElement();
			element.player_name = is_own ? Player.player_name : message.player_name;
			element.target_name = is_at_player ? Player.player_name : message.target_name;
			element.aim_name = element.target_name;
			element.damage = message.damage;
			if (is_own)
				element.attackType = PvpBattleAnimationManager.AnimationAttackType.Player_kick_Enemy;
			else if (is_at_player)
				element.attackType = message.player_id == targetId ? PvpBattleAnimationManager.AnimationAttackType.Enemy_kick_Player : PvpBattleAnimationManager.AnimationAttackType.Other_kick_Player;
			else
				element.attackType = PvpBattleAnimationManager.AnimationAttackType.Other_kick_Enemy;

			switch (message.code)
			{
				case CodeOwnHit:
				case CodeHit:
					if (message.code == CodeOwnHit && is_own)
						return null;
					element.aType = PvpBattleLogManager.ActionType.Attack;
					element.message = string.Format(ScriptLocalization.Get("battle.log.EnemyAttackEnemy"), element.player_name, element.target_name, message.damage);
					element.messageType = is_own ? 0 : 2;
					break;
				case CodeKill:
				case CodeWin:
				case CodeKillOther:
					element.aType = PvpBattleLogManager.ActionType.Kill;
					element.message = string.Format(ScriptLocalization.Get("battle.log.EnemyKillEnemy"), element.player_name, element.target_name);
					element.messageType = 1;
					break;
				case CodeAbility:
					switch (message.ab)
					{
						case "rage": element.aType = PvpBattleLogManager.ActionType.Rage; break;
						case "punch": element.aType = PvpBattleLogManager.ActionType.Punch; break;
						case "block": element.aType = PvpBattleLogManager.ActionType.Block; break;
						case "protect": element.aType = PvpBattleLogManager.ActionType.Protect; break;
						case "dodge": element.aType = PvpBattleLogManager.ActionType.Evade; break;
						default: return null;
					}
					element.damage = 0;
					if (is_own)
					{
						element.message = StringTools.GetBattleLogMessage(StringTools.BattleLogType.YouUseAbility, string.Empty, string.Empty, message.ab);
						element.messageType = 0;
					}
					break;
				default:
					return null;
			}
			return element;
		}
	}
}
