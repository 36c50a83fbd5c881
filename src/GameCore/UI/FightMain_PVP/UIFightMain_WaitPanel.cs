/*
 * Shows the PVP waiting screen: it lays out one healthbar per fighter, turns incoming fight-log
 * entries into a queue of attack animations and plays them one at a time. PreparePanel (while the
 * panel is inactive) or the first branch of Set fills players_map, which ties each player id to a
 * healthbar slot; every later lookup by player or target id goes through that map. Later Set calls
 * drop entries at or below log_last_id, merge repeated hits into queued ones and keep the queue in
 * id order. Update starts the front entry whenever no animation is running, and the coroutine
 * clears anim_at_play when it is done. Once the queue is empty and idle, Update raises the static
 * isReadyToFin flag and asks the arena to check for the reward.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Animations;
using I2.Loc;
using System;
using GameCore.Common;

namespace GameCore.UI.FightMain_PVP
{
	public class UIFightMain_WaitPanel : MonoBehaviour
	{
		/// <summary>
		/// Healthbar slots: slot 0 holds the local player (PreparePanel can also put a fifth
		/// opponent there), and slots from 1 upward take the other players in the order they appear
		/// in the data.
		/// </summary>
		public UIFightMain_PVP_healthbar_round[]					players;
		public GameObject											objPlayersRoot;
		public GameObject 											objTitle;
		TweenPosition[]												players_tween;
		TweenScale[]												players_tween_scale;
        /// <summary>
        /// Maps player id to healthbar slot and is rebuilt whenever players are laid out; a
        /// duplicate id in the player data makes Add throw.
        /// </summary>
        Dictionary<int, UIFightMain_PVP_healthbar_round>			players_map;
		/// <summary>
		/// When set, the next Set call lays out the healthbars and only records the log position
		/// instead of queueing animations.
		/// </summary>
		bool                                                        is_just_enabled = false;

		[NonSerialized]
		public int													log_last_id = 1;
		float														time_next_update;
		public float												update_interval = 2.0f;
		List<UIFightMain_PVP.PanelData_fight_log>					message_query = new List<UIFightMain_PVP.PanelData_fight_log>();
		
		public AnimationCurve										tween_pos_curve;
		public AnimationCurve										tween_pos_curve_scale;

		public GameObject											anim_root;
		public GameObject											AnimSimpleDamage;
		
		public GameObject											AnimAmmoDamage_knife;
		
		public GameObject											AnimAmmoDamage_arrow;
		
		public Animations.BloodSpliterAnim							BloodAnim;

		/// <summary>
		/// True while an attack coroutine runs; it holds back the next dequeue so animations never
		/// overlap.
		/// </summary>
		bool														anim_at_play = false;

		public class PanelData
		{
			public List<UIFightMain_PVP.players>					players;
			public List<UIFightMain_PVP.PanelData_fight_log>		messages;
		}

		int testCounter = 0;

		/// <summary>
		/// Plays at most one queued entry per frame. If PlayAnim skips the entry (codes 6, 8, 9 or
		/// a zero id), anim_at_play stays false and the next entry starts on the following frame.
		/// </summary>
		void Update()
		{
			if(message_query.Count > 0 && !anim_at_play)
			{
				PlayAnim(message_query[0]);
				message_query.RemoveAt(0);
			}

			// Runs on every idle frame, so the reward check repeats until the queue is refilled or
			// the panel is hidden.
			if(!anim_at_play && message_query.Count < 1)
			{
				isReadyToFin = true;
				UIFightPvpArena.Inst.CheckShowReward();
			}
		}
		/// <summary>
		/// Static, so all instances share it; Set and PreparePanel clear it, and Update sets it
		/// again once everything has played.
		/// </summary>
		public static bool isReadyToFin = false;

		/// <summary>
		/// Takes a fresh snapshot of players and log entries. It either lays out the healthbars
		/// (first branch) or feeds only the unseen log entries into the animation queue, and in
		/// both cases it shows the players root at the end.
		/// </summary>
		public void Set(List<UIFightMain_PVP.players> players_data, List<UIFightMain_PVP.PanelData_fight_log> L_log)
		{
			isReadyToFin = false;
			Debug.Log("### SET DATA WAIT ###");
			UIFightMain_WaitPanel.PanelData pdata = new UIFightMain_WaitPanel.PanelData();
			pdata.players = players_data;
			pdata.messages = L_log;
			
			if(is_just_enabled)
			{
				Debug.Log("WAIT PANEL JUST ENABLED " + pdata.players.Count.ToString());
				is_just_enabled = false;
				
				//FIRST TIME SET UP PLAYERS HEALTHBARS
				if(pdata.players.Count == 0)
				{
					Debug.LogError("Пустой массив игроков");
					return;
				}
                players_map = new Dictionary<int, UIFightMain_PVP_healthbar_round>();
				int cproc = 1;
				// Data index i is read for every slot index, so the player list needs at least
				// players.Length entries.
				for(int i = 0; i < players.Length; i++)
				{
					if(pdata.players[i].myself)
					{
						if(players[0] != null)
						{
							players[0].Reset(pdata.players[i].id, ScriptLocalization.Get("Вы"), pdata.players[i].img,  pdata.players[i].rating, (int)pdata.players[i].health_left, (int)pdata.players[i].health_max);
							players[0].player_data = pdata.players[i];
							players_map.Add(pdata.players[i].id, players[0]);
							players[0].SetPlayerStars(true);
						
						}
					}
					else
					{
						players[cproc].Reset(pdata.players[i].id, pdata.players[i].name, pdata.players[i].img,  pdata.players[i].rating, (int)pdata.players[i].health_left, (int)pdata.players[i].health_max);
						players[cproc].player_data = pdata.players[i];
						players_map.Add(pdata.players[i].id, players[cproc]);
						cproc++;
					}
				}
				
				// Existing history is only marked as seen, so entries in this first snapshot are
				// never animated.
				for(int i = 0; i < pdata.messages.Count; i++)
				{
					if(pdata.messages[i].id > log_last_id)
						log_last_id = pdata.messages[i].id;
				}
				Log.Write("JUST ENABLED = log_last_id = {0}", log_last_id);
			}
			else
			{
				Debug.Log("WAIT PANEL JUST ENABLED - NOT !");
				// TrimLog removes already-handled entries from this list in place and advances
				// log_last_id.
				TrimLog(pdata.messages);
				if(pdata.messages != null && pdata.messages.Count > 0)
				{
					List<UIFightMain_PVP.PanelData_fight_log> new_messages = new List<UIFightMain_PVP.PanelData_fight_log>();
					foreach(UIFightMain_PVP.PanelData_fight_log fl in pdata.messages)
					{
						bool do_insert = true;
						for(int k = 0; k < message_query.Count; k++)
						{
							// A new hit merges into a queued one with the same attacker, target
							// and code when the queued damage is positive. Example: queued A to B,
							// code 10, damage 5, and a new entry with damage 3: the queued entry
							// becomes 8 and keeps its own id, and the new entry is not queued.
							if(message_query[k].player_id == fl.player_id && message_query[k].target_id == fl.target_id && message_query[k].code == fl.code && message_query[k].damage > 0)
							{
								do_insert = false;
								Debug.Log("[" + (testCounter++).ToString() + "]СЛОЖЕН УРОН: " + message_query[k].player_name + " -> " + message_query[k].target_name + "   " + message_query[k].damage.ToString() + " + " + fl.damage.ToString());
								message_query[k].damage += fl.damage;
								break;
							}
						}
						if(do_insert)
							new_messages.Add(fl);

					}
					
					// Sorting after appending keeps the queue in id order, so hits play in log
					// order.
					message_query.AddRange(new_messages);
					message_query.Sort(this.SortById);
				}
			}
			GeneralPrefs.SetObjActive(objPlayersRoot);
		}
		
		/// <summary>
		/// Walks backward so RemoveAt does not shift entries it has not visited yet. Example:
		/// log_last_id 4 and ids 3, 5, 7: 3 is removed, 5 and 7 stay, and log_last_id becomes 7.
		/// </summary>
		void TrimLog(List<UIFightMain_PVP.PanelData_fight_log> log)
		{
			int new_last_id = log_last_id;
			for(int i = log.Count - 1; i >= 0; i--)
			{
				if(log[i].id <= log_last_id)
				{
					log.RemoveAt(i);
				}
				else if(new_last_id < log[i].id)
				{
					new_last_id = log[i].id;
				}
			}
			log_last_id = new_last_id;
		}
		
		void PlayAnim(UIFightMain_PVP.PanelData_fight_log message)
		{
			// Codes 6, 8 and 9, and entries without an attacker or target, are dropped with no
			// animation and without setting anim_at_play.
			if(message.code == 8 || message.code == 9 || message.code == 6 || message.player_id == 0 || message.target_id == 0)
				return;


			string str = string.Empty;
			int ktagging = 2;//battle.log.Miss = 1, battle.log.Hit = 2
			// Positive damage is logged as an attack that shows the damage value; zero or less is
			// logged as a kill.
			if(message.damage > 0)
				str = string.Format(ScriptLocalization.Get("battle.log.EnemyAttackEnemy"), message.player_name, message.target_name, message.damage.ToString());
			else
			{
				str = string.Format(ScriptLocalization.Get("battle.log.EnemyKillEnemy"), message.player_name, message.target_name);
				ktagging = 1;
			}
			Debug.Log(str);
			UIFightPvpArena.Inst.GetComponent<FENNOVO_log_list_2>().AddMessage(str, ktagging);

			// Set before the coroutine starts; MoveAndHitAnim clears it once the attacker is back
			// in place.
			anim_at_play = true;

			AudioManager.PlaySound(AudioManager.SoundList.BattlePvpAttackEnemy, 0.05f);

			StartCoroutine(MoveAndHitAnim(message));
		}

		/// <summary>
		/// The attacker's healthbar lunges toward the target, the hit is applied on arrival, and
		/// then the bar returns. Both ids must be keys of players_map, or the dictionary lookup
		/// throws.
		/// </summary>
		IEnumerator MoveAndHitAnim(UIFightMain_PVP.PanelData_fight_log message)
		{

			TweenPosition tp = players_map[message.player_id].healthbar_root.GetComponent<TweenPosition>();
			// The target point is the offset between the two bars, blended 99 percent from the
			// rest position. Example: from (0,0), attacker at (100,0) and target at (-200,0) give
			// an offset of (-300,0), so to becomes (-297,0).
			tp.to = Vector3.Lerp(tp.from, players_map[message.target_id].transform.localPosition - players_map[message.player_id].transform.localPosition, 0.99f);
			tp.duration = 0.3f;

			TweenScale ts = players_map[message.player_id].healthbar_root.GetComponent<TweenScale>();

			GeneralPrefs.PlayTweenAnimations(new UITweener[] {tp, ts});
			// The raised depth keeps the moving bar drawn above the others; it goes back to 0
			// after the return.
			players_map[message.player_id].healthbar_root.GetComponent<FENNOVO_DepthSetter>().SetDepth(100);

			yield return new WaitForSeconds(tp.duration);

			// Code 10 is a damage hit; codes 5, 6 and 7 drop the target's health to zero.
			if(message.code == 10)
				ApplyDamage(message);

			if(message.code == 5 || message.code == 6 || message.code == 7)
			{
				AudioManager.PlaySound(AudioManager.SoundList.BattleAttack);
				players_map[message.target_id].SetHealth(0.0f, true);
			}

			GeneralPrefs.SetTweensToNull(false, new UITweener[] {tp, ts});
			tp.PlayReverse();
			ts.PlayReverse();
			// Waits for the reverse tween plus 0.1 seconds before releasing the queue.
			yield return new WaitForSeconds(tp.duration + 0.1f);
			players_map[message.player_id].healthbar_root.GetComponent<FENNOVO_DepthSetter>().SetDepth(0);

			anim_at_play = false;
			yield break;
		}

		/// <summary>
		/// Projectile form of the attack: spawns ammo_type under anim_root, flies it from the
		/// attacker to the target and destroys it on arrival. It then applies the same damage or
		/// kill rules and releases anim_at_play.
		/// </summary>
		IEnumerator AmmoHitAnim(UIFightMain_PVP.PanelData_fight_log message, GameObject ammo_type)
		{
			GameObject go1 = NGUITools.AddChild(anim_root, ammo_type);
			TweenPosition tp = NGUITools.AddMissingComponent<TweenPosition>(go1);
			tp.from = players_map[message.player_id].transform.localPosition;
			tp.to = players_map[message.target_id].transform.localPosition;
			tp.duration = 0.2f;
			
			Vector3 dir = tp.to - tp.from;
			// Turns the sprite from pointing right to the flight direction; for leftward flight
			// the sprite is also flipped on both axes.
			go1.transform.localRotation = Quaternion.FromToRotation(Vector3.right, dir.normalized);
			if(dir.x < 0)
				go1.GetComponent<UI2DSprite>().flip = UIBasicSprite.Flip.Both;
			
			go1.SetActive(true);
			
			tp.ResetToBeginning();
			tp.tweenFactor = 0;
			tp.Play();
			UnityEngine.Object.Destroy(go1, tp.duration);
			
			yield return new WaitForSeconds(tp.duration);
			
			if(message.code == 10)
				ApplyDamage(message);
			
			if(message.code == 5 || message.code == 6 || message.code == 7)
				players_map[message.target_id].SetHealth(0.0f, true);
			
			// Extra wait after impact: 0.2 × 0.5 + 0.2 = 0.3 seconds.
			yield return new WaitForSeconds(tp.duration * 0.5f + 0.2f);
			
			anim_at_play = false;
			yield break;
		}


		/// <summary>
		/// Spawns a '-damage' label over the target that rises 100 units, fades and is destroyed
		/// when its move ends. It also plays the blood effect there and passes the damage to the
		/// target's healthbar.
		/// </summary>
		private void ApplyDamage(UIFightMain_PVP.PanelData_fight_log message)
		{
			GameObject go = NGUITools.AddChild(anim_root, AnimSimpleDamage);
			UILabel lb = go.GetComponent<UILabel>();
			TweenPosition tp = go.GetComponent<TweenPosition>();
			TweenAlpha ta = go.GetComponent<TweenAlpha>();
			
			go.transform.localPosition = players_map[message.target_id].transform.localPosition;
			tp.from = go.transform.localPosition;
			tp.to = go.transform.localPosition + Vector3.up * 100;
			
			lb.text = string.Format("-{0}", message.damage);
			
			go.SetActive(true);
			tp.Play();
			ta.Play();
			UnityEngine.Object.Destroy(go, tp.duration);

			BloodAnim.transform.localPosition = players_map[message.target_id].transform.localPosition;
			BloodAnim.Play();
			
			players_map[message.target_id].SetDamage(message.damage);
		}
		
		/// <summary>
		/// Puts every healthbar back at its rest position and stops its tweens, so the next showing
		/// starts from the layout, then hides the players root.
		/// </summary>
		void OnDisable()
		{
			for(int i = 0; i < players.Length; i++)
			{
				if(players_tween[i] != null)
				{
					GeneralPrefs.SetTweensToNull(true, new UITweener[] {players_tween[i], players_tween_scale[i]});
					players_tween[i].value = players_tween[i].from;
					players_tween[i].transform.localPosition = players_tween[i].from;
				}
			}
			
			GeneralPrefs.SetObjActive(objPlayersRoot, false);
		}
		
		/// <summary>
		/// Starts each showing with an empty queue and no animation running; stopping coroutines
		/// keeps an old one from clearing anim_at_play or moving bars later.
		/// </summary>
		void OnEnable()
		{
			time_next_update = Time.realtimeSinceStartup + update_interval;
			
			message_query.Clear();

			anim_at_play = false;
			StopAllCoroutines();
		}
		
		bool isAwaked = false;
        /// <summary>
        /// Guarded by isAwaked because PreparePanel calls it directly, possibly before Unity has
        /// woken the inactive object.
        /// </summary>
        void Awake()
        {
			if(isAwaked)
				return;

			isAwaked = true;
            players_tween = new TweenPosition[players.Length];
			players_tween_scale = new TweenScale[players.Length];
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null)
                {
                    players_tween[i] = NGUITools.AddMissingComponent<TweenPosition>(players[i].healthbar_root);
					// The position tween starts with from and to both at the rest position;
					// MoveAndHitAnim sets to and the duration for each attack.
					players_tween[i].from = players_tween[i].to = players[i].healthbar_root.transform.localPosition;
                    players_tween[i].duration = 0.35f;
                    players_tween[i].animationCurve = tween_pos_curve;

					players_tween_scale[i] = NGUITools.AddMissingComponent<TweenScale>(players[i].healthbar_root);
					players_tween_scale[i].from = Vector3.one;
					players_tween_scale[i].to = Vector3.one * 1.5f;

					players_tween_scale[i].duration = players_tween[i].duration;
					players_tween_scale[i].animationCurve = tween_pos_curve_scale;
					// Scale grows to 1.5 over the same time and is disabled, so it waits until it
					// is started.
					players_tween_scale[i].enabled = false;
                }
            }
        }

		public int SortById(UIFightMain_PVP.PanelData_fight_log a, UIFightMain_PVP.PanelData_fight_log b)
		{
			return a.id.CompareTo(b.id);
		}
		
		/// <summary>
		/// Lays out the healthbars before the panel is shown and seeds log_last_id, so Set later
		/// queues only entries newer than last_id. While the panel is active it changes nothing but
		/// the ready flag.
		/// </summary>
		public void PreparePanel(List<UIFightMain_PVP.players> players_data, int last_id, bool isColisey)
		{
			Awake();
			isReadyToFin = false;
			if(!base.gameObject.activeSelf)
			{
				log_last_id = last_id;
				
				Debug.Log("PREPARE WAIT PANEL 2");
				UIFightMain_WaitPanel.PanelData pdata = new UIFightMain_WaitPanel.PanelData();
				pdata.players = players_data;
				
				int cproc = 1;
				players_map = new Dictionary<int, UIFightMain_PVP_healthbar_round>();
				for(int i = 0; i < players.Length; i++)
				{
					Debug.Log("PREPARE WAIT PANEL data " + i.ToString() + "   " + pdata.players.Count.ToString());
					// The local player is matched by the myself flag in the coliseum case and by
					// id equal to Player.player_id in any case.
					if((isColisey && pdata.players[i].myself) || pdata.players[i].id == Player.player_id)
					{
						if(players[0] != null)
						{
							players[0].Reset(pdata.players[i].id, ScriptLocalization.Get("Вы"), pdata.players[i].img,  pdata.players[i].rating, (int)pdata.players[i].health_left, (int)pdata.players[i].health_max);
							players[0].player_data = pdata.players[i];
							players_map.Add(pdata.players[i].id, players[0]);
							players[0].SetPlayerStars(true);
							
						}
					}
					else if(cproc == 5)
					{
						if(players[0] != null)
						{
							players[0].Reset(pdata.players[i].id, pdata.players[i].name, pdata.players[i].img,  pdata.players[i].rating, (int)pdata.players[i].health_left, (int)pdata.players[i].health_max);
							players[0].player_data = pdata.players[i];
							players_map.Add(pdata.players[i].id, players[0]);
							players[0].SetPlayerStars(false);
						}
					}
					else
					{
						players[cproc].Reset(pdata.players[i].id, pdata.players[i].name, pdata.players[i].img,  pdata.players[i].rating, (int)pdata.players[i].health_left, (int)pdata.players[i].health_max);
						players[cproc].player_data = pdata.players[i];
						Debug.Log("players_map =================================== ADD === " + pdata.players[i].id.ToString());
						players_map.Add(pdata.players[i].id, players[cproc]);
						cproc++;
					}
				}
			}
		}
	}
}
