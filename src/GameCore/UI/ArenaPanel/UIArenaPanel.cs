/*
 * Drives the arena screen. Set fills the player and enemy panels from PanelData and starts an
 * enemy entrance. If a fight result is present, it also plays a win or defeat effect and drops
 * that fight's experience, silver and item loot. Update advances the animations with per-frame
 * progress counters, and Fight sends a request only while none of them runs. When a total result
 * is present, remaining loot is collected at once and the total reward frame is filled after one
 * second. Awake caches the enemy icon's rest position and two off-screen points, and is called
 * directly if it has not run yet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.UI.Common.Parts;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using GameCore.Tools;

namespace GameCore.UI.ArenaPanel {

	public class UIArenaPanel: MonoBehaviour {

		public GameObject Obj_avatar_img_prefab;
		public GameObject Obj_enemy_img_prefab;
		public UIStatFrame enemy_stats;
		public UIStatFrame player_stats;
		public UITexture player_icon;
		public UITexture enemy_icon;
		public UIArenaLoot arena_loot;
		public UIArenaTotalReward total_reward_frame;

		public ExplosionAnimation explosion_animation;
		public Common.Audio.UINetAudioSource explosion_sound;

		public Color enemy_normal_color;
		public Color enemy_strong_color;

		WWW enemy_avatar_downloader;
		public Common.Audio.UINetAudioSource sound_appear;
		public Common.Audio.UINetAudioSource sound_defeat;

		public UILabel fight_counter;

		public FadingTextAnimation fight_condition;
		public ShakeAnimation panel_shake_animation;
		

		PanelData panel_data;

		bool Is_awaked = false;

		bool isNewEnemyAnimation;
		bool isWinAnimation;
		bool isDefeatAnimation;

		Vector3 defeat_animation_start;
		Vector3[] defeat_animation_end;
		Vector3 defeat_end_point;
		float new_enemy_Animation_progress;
		float win_animation_progress;
		float defeat_animation_progress;

		float defeat_animation_speed = 1.25f;

		public void Set(PanelData data) {
			Debug.Log("Начало формирования сцены");
			// Cancels a TotalRewardScreenAppear still waiting from an earlier Set.
			StopAllCoroutines();

			player_stats.Set(data.player_name, data.player_strength, data.player_defense, data.player_health);

			fight_counter.text = string.Format("{0}: {1}", Localization.Get("Fight_left"), data.fight_left);

			
			Tools.CharacterImgHelp.WearAvatar(data.player_texture_str, Obj_avatar_img_prefab);

			// With no fights left and no result to show, the enemy side is left as it is.
			if(data.fight_left == 0 && data.result == null) {
				return;
			}
			if(data.enemy_texture_str!=null) {
				Tools.CharacterImgHelp.WearAvatar(data.enemy_texture_str, Obj_enemy_img_prefab);
			} else {
				// Without enemy art, the sprite on each child of the enemy image holder is
				// cleared.
				foreach(Transform trans in Obj_enemy_img_prefab.transform) {
					trans.GetComponent<UI2DSprite>().sprite2D = null;
				}
			}
			// Unity runs Awake only once the object is active, and defeat_animation_start must be
			// known before the next line uses it.
			if(!Is_awaked) {
				Awake();
			}
			enemy_icon.transform.localPosition = defeat_animation_start;

			if(data.enemy_texture_str!=null) {
				enemy_stats.Set(data.enemy_name, (data.enemy_force ? enemy_strong_color : enemy_normal_color), data.enemy_strength, data.enemy_defense, data.enemy_health);
				if(!enemy_stats.gameObject.activeSelf) {
					enemy_stats.gameObject.SetActive(true);
				}
			} else {
				if(enemy_stats.gameObject.activeSelf) {
					enemy_stats.gameObject.SetActive(false);
				}
			}

			StartNewEnemyAnimation();

			sound_appear.Play();
			
			if(data.result != null) {
				if(data.result.result_status) {
					StartWinAnimation();
				}
				else {
					StartDefeatAnimation();
				}
				// The isBig flag follows the win flag, so a win drops big experience and silver
				// loot.
				arena_loot.AddExpLoot(data.result.result_exp, data.result.result_status);
				arena_loot.AddSilverLoot(data.result.result_silver, data.result.result_status);

				if(data.result.items!=null) {
					foreach(PanelDataItemInfo id in data.result.items) {
						arena_loot.AddItemLoot(id.icon, id);
					}
				}
			}
			if(data.total_result != null) {
				// Collects any loot still on the field at once, including loot just dropped above.
				arena_loot.GatherAllLoot();

				StartCoroutine(TotalRewardScreenAppear());
			} else {
				if(total_reward_frame.gameObject.activeSelf) {
					total_reward_frame.gameObject.SetActive(false);
				}
			}
			
			// Stored last because Update and the reward coroutine read it afterwards.
			panel_data = data;
		}

		
		public void Fight() {
			if(!isDefeatAnimation && !isWinAnimation && !isNewEnemyAnimation) {
				ActionManager.RequestClass_add(ActionManager.RequestTypes.Arena_Fight);
			}
		}

		IEnumerator TotalRewardScreenAppear() {
			yield return new WaitForSeconds(1);
			total_reward_frame.Set(panel_data.total_result.exp_earned, panel_data.total_result.silver_earned, panel_data.total_result.item_earned);
		}

		void Awake() {
			if(!Is_awaked) {
				defeat_animation_start = enemy_icon.transform.localPosition;

				defeat_animation_end = new Vector3[2];

				// The off-screen distance is the screen width plus the icon width plus 5. For
				// example, 1280 + 200 + 5 = 1485 units to the right or left of rest.
				float prestart_x = Screen.width + enemy_icon.width + 5;
				defeat_animation_end[0] = defeat_animation_start + Vector3.right * prestart_x;
				defeat_animation_end[1] = defeat_animation_start - Vector3.right * prestart_x;

				if(enemy_stats.gameObject.activeSelf) {
					enemy_stats.gameObject.SetActive(false);
				}

				Is_awaked = true;
			}
		}

		void Update() {
			// Once a downloaded avatar is ready and no win or defeat animation is running, it
			// replaces the enemy texture and starts a new entrance.
			if(!isDefeatAnimation && !isWinAnimation && enemy_avatar_downloader != null && enemy_avatar_downloader.isDone) {
				enemy_icon.mainTexture = enemy_avatar_downloader.texture;
				enemy_icon.alpha = 1;
				enemy_avatar_downloader.Dispose();
				enemy_avatar_downloader = null;
				enemy_icon.transform.localPosition = defeat_animation_start;
				if(panel_data.enemy_texture!=null) {
					enemy_stats.Set(panel_data.enemy_name, (panel_data.enemy_force ? enemy_strong_color : enemy_normal_color), panel_data.enemy_strength, panel_data.enemy_defense, panel_data.enemy_health);
					if(!enemy_stats.gameObject.activeSelf) {
						enemy_stats.gameObject.SetActive(true);
					}
				} else {
					if(enemy_stats.gameObject.activeSelf) {
						enemy_stats.gameObject.SetActive(false);
					}
				}

				StartNewEnemyAnimation();

				sound_appear.Play();
			}
			// Once fights run out, the enemy texture is cleared and the stats are hidden whenever
			// a texture is still set.
			if(panel_data != null && panel_data.fight_left == 0 && enemy_icon.mainTexture != null) {
				enemy_icon.mainTexture = null;
				if(enemy_stats.gameObject.activeSelf) {
					enemy_stats.gameObject.SetActive(false);
				}
			}
			if(isWinAnimation) {
				// All three animations use speed 1.25, so each lasts 0.8 s.
				win_animation_progress += Time.deltaTime * defeat_animation_speed;
				if(win_animation_progress >= 1f) {
					isWinAnimation = false;
				}
			}
			if(isDefeatAnimation) {
				defeat_animation_progress += Time.deltaTime * defeat_animation_speed;
				enemy_icon.transform.localPosition = Vector3.Lerp(defeat_animation_start, defeat_end_point, defeat_animation_progress);
				if(defeat_animation_progress >= 1f) {
					isDefeatAnimation = false;
				}
			}
			// The entrance waits while the defeat slide runs, then moves the icon from
			// defeat_end_point back to rest. After a defeat, the icon therefore returns from the
			// side it left by.
			if(isNewEnemyAnimation && !isDefeatAnimation) {
				new_enemy_Animation_progress += Time.deltaTime * defeat_animation_speed;
				enemy_icon.transform.localPosition = Vector3.Lerp(defeat_end_point, defeat_animation_start, new_enemy_Animation_progress);
				if(new_enemy_Animation_progress >= 1f) {
					enemy_icon.transform.localPosition = defeat_animation_start;
					isNewEnemyAnimation = false;
				}
			}
		}

		private void StartNewEnemyAnimation() {
			isNewEnemyAnimation = true;
			new_enemy_Animation_progress = 0;
			defeat_end_point = new Vector3(0, 0, 0);
			Debug.Log(defeat_end_point);
			if(!Is_awaked) {
				Awake();
			}
			Debug.Log(this.defeat_animation_end[Random.Range(0, 2)]);
			// Picks one of the two off-screen points at random as the side the entrance starts
			// from.
			defeat_end_point = this.defeat_animation_end[Random.Range(0, 2)];
		}

		void StartWinAnimation() {
			isWinAnimation = true;
			win_animation_progress = 0;
			// A win removes the enemy texture instead of sliding it away, and shows green text
			// along with the explosion.
			enemy_icon.mainTexture = null;
			explosion_animation.Play();
			explosion_sound.Play();
			fight_condition.Play(string.Format("{0}!", I2.Loc.ScriptLocalization.battle_win), Color.green, 2f);
		}

		void StartDefeatAnimation() {
			isDefeatAnimation = true;
			defeat_animation_progress = 0;
			// Defeat picks its own exit side, replacing the one chosen by StartNewEnemyAnimation,
			// and the entrance then reuses it.
			defeat_end_point = defeat_animation_end[Random.Range(0, 2)];
			sound_defeat.Play();
			fight_condition.Play(string.Format("{0}!", I2.Loc.ScriptLocalization.battle_lose), Color.red, 2f);
			panel_shake_animation.Run();
		}
		
		public class PanelData {
			public string player_name;
			public int player_strength;
			public int player_defense;
			public int player_health;
			public string player_texture_str;

			public string enemy_name;
			public int enemy_strength;
			public int enemy_defense;
			public int enemy_health;
			public WWW enemy_texture;
			/// <summary>
			/// When this is null there is no enemy art: the avatar sprites are cleared and the
			/// stats frame is hidden.
			/// </summary>
			public string enemy_texture_str;
			public bool enemy_force;

			/// <summary>
			/// A non-null result means a fight just ended. A non-null total_result means the reward
			/// summary is due.
			/// </summary>
			public PanelDataResult result;
			public PanelDataTotalResult total_result;
			public int fight_left;
		}

		public class PanelDataResult {
			public bool result_status;

			public int result_exp;
			public int result_silver;
			public List<PanelDataItemInfo> items;
		}

		public class PanelDataTotalResult {
			public int exp_earned;
			public int exp_total;
			public int silver_earned;
			public int silver_total;
			public int item_earned;
			public int item_total;
		}

		public class PanelDataItemInfo {
			public int id;
			public WWW icon;
			public Texture2D texture;
			public string name;
			public int quality;
			public int level;
			public int level_max;

			/// <summary>
			/// A value above zero makes UIArenaLoot open the item popup when this item is
			/// collected.
			/// </summary>
			public int best;
		}
	}

}
