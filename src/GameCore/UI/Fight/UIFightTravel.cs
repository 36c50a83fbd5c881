using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.Net;
using GameCore.UI.Common;

namespace GameCore.UI.Fight
{
	/// <summary>
	/// A travel fight, replayed from the server's log one exchange at a time (a tap plays the next
	/// one at once). When the log is over the travel reward is asked for.
	/// </summary>
	public class UIFightTravel : MonoBehaviour, UIRootNode
	{
		public class FighterParam
		{
			public int strength;
			public int defense;
			public int health;
		}

		/// <summary>
		/// One side of an exchange: the damage it took, the health left and the ability it used.
		/// </summary>
		public class FighterStep
		{
			public int last_damage;
			public int health_left;
			public string ability = string.Empty;
		}

		public class FightStep
		{
			public FighterStep target = new FighterStep();
			public FighterStep player = new FighterStep();
		}

		public class PanelData
		{
			public int fightId;
			public FighterParam enemy = new FighterParam();
			public FighterParam player = new FighterParam();
			public List<FightStep> fightSequence = new List<FightStep>();
		}

		/// <summary>
		/// Set by TravelRequest from the log's "win" before Set is called.
		/// </summary>
		public bool isWin;

		public UILabel enemy_stats;
		public UILabel player_stats;
		public HitPointIndicator enemy_health;
		public HitPointIndicator player_health;
		public UILabel enemy_damage;
		public UILabel player_damage;
		public float stepInterval = 0.8f;

		PanelData panel_data;
		int step;
		float timer;
		bool isPlaying;

		public void Set(PanelData data)
		{
			panel_data = data;
			enemy_stats.text = StatsText(data.enemy);
			player_stats.text = StatsText(data.player);
			enemy_health.Reset(data.enemy.health, data.enemy.health);
			player_health.Reset(data.player.health, data.player.health);
			enemy_damage.text = string.Empty;
			player_damage.text = string.Empty;
			step = 0;
			timer = stepInterval;
			isPlaying = true;
		}

		static string StatsText(FighterParam param)
		{
			return param.strength + " / " + param.defense + " / " + param.health;
		}

		void Update()
		{
			if (!isPlaying)
			{
				return;
			}
			timer -= Time.deltaTime;
			if (timer <= 0f)
			{
				NextStep();
			}
		}

		/// <summary>
		/// Tap handler: plays the next exchange without waiting.
		/// </summary>
		public void OnKick()
		{
			if (isPlaying)
			{
				AudioManager.PlaySound(AudioManager.SoundList.ActionClick);
				NextStep();
			}
		}

		void NextStep()
		{
			timer = stepInterval;
			if (step < panel_data.fightSequence.Count)
			{
				FightStep s = panel_data.fightSequence[step++];
				enemy_health.Set(s.target.health_left);
				player_health.Set(s.player.health_left);
				enemy_damage.text = DamageText(s.target);
				player_damage.text = DamageText(s.player);
				return;
			}
			isPlaying = false;
			AudioManager.PlaySound(isWin ? AudioManager.SoundList.BattleWinSimple : AudioManager.SoundList.BattleLose);
			// A reply that carried the reward with the fight has shown it already.
			if (!UIReward_v4.isRewardActive)
			{
				ActionManager.RequestAdd(() => ActionManager.Request<TravelRequest>().SendGetReward());
			}
		}

		static string DamageText(FighterStep side)
		{
			if (side.last_damage <= 0)
			{
				return side.ability;
			}
			return "-" + side.last_damage + (string.IsNullOrEmpty(side.ability) ? string.Empty : " " + side.ability);
		}
	}
}
