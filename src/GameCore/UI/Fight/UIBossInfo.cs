/*
 * Shows a boss information popup with name, description, three stats, and a boss image and
 * background copied from a prefab in FENNOVO_boss_pool. Set(PanelData) stores the text on the
 * layout entry for the current Player.get_lair_id, then calls Set(), so what is shown belongs to
 * the lair current at display time. Set() does nothing until is_ready is true, plays the show
 * tweens, and, if the prefab is not loaded yet, defers itself to a coroutine that retries once the
 * prefab exists and the UIFight scene is active. Set hides fight.skill_attack while the popup is
 * up; Close plays the hide tweens and DisableAftarTime shows the button again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.Tools;
using GameCore.Data;
using GameCore.Common;
using System;
using GameCore.Tools.Memory;

namespace GameCore.UI.Fight
{
	public class UIBossInfo : MonoBehaviour 
	{
		public class PanelData
		{
			public string name;
			public string description;
			public int stat_strength;
			public int stat_health;
			public int stat_defense;
		}

		public UI2DSprite boss;
		public UI2DSprite boss_background;
		public UILabel stat_strength;
		public UILabel stat_health;
		public UILabel stat_defense;
		public UILabel description;
		public UILabel title;

		public UIFight fight;

		public TweenAlpha anim_shadow_alfa;
		public TweenPosition anim_frame_pos;
		public TweenScale anim_frame_scale;
		public TweenAlpha anim_frame_alfa;

		/// <summary>
		/// Set() returns at once while this is false; NonSerialized keeps it out of Unity's
		/// serialized data, so it starts from its false initializer.
		/// </summary>
		[NonSerialized]
		public bool is_ready = false;

		#region Custom position for boss

		//------------------------------------------------
		private class BossData
		{
			/// <summary>
			/// Layout for one lair: where the boss image and background go, their shared scale,
			/// whether the boss image is mirrored, and the PanelData last stored for that lair.
			/// </summary>
			public Vector3 boss_pos;
			public Vector3 background_pos;
			public Vector3 scale;
			public bool flip;
			public PanelData data;

			public BossData(Vector3 boss_pos, Vector3 background_pos, Vector3 scale, bool flip)
			{
				this.boss_pos = boss_pos; 
				this.background_pos = background_pos;
				this.flip = flip;
				this.scale = scale;
				// Data stays null until Set(PanelData) fills it, and Set() stops early while it is
				// null.
				this.data = null;
			}
		}
		
		/// <summary>
		/// Each panel instance builds its own table when constructed, keyed by lair ids 1 to 99.
		/// </summary>
		private Dictionary<int, BossData> boss_data = InitBossData_Info2();
		//------------------------------------------------
		public void Set(PanelData data)
		{
			// A lair id outside the table drops the data, and Set() then stops after the show
			// tweens because no data is found.
			if(boss_data.ContainsKey(Player.get_lair_id)) boss_data[Player.get_lair_id].data = data;
			Set();
		}
		//------------------------------------------------
		private void OnDisable()
		{
			// Runs whenever the object is disabled, including from DisableAftarTime, handing the
			// four tweens to GeneralPrefs.SetTweensToNull.
			GeneralPrefs.SetTweensToNull(anim_shadow_alfa, anim_frame_pos, anim_frame_scale, anim_frame_alfa);
			gameObject.SetActive(false);
		}
		//------------------------------------------------
		public void Set()
		{
			if(!is_ready) 
			{
				return;
			}

			// The show tweens start before any check for data or prefab, so they run even when the
			// method then returns early.
			List<UITweener> ulist = new List<UITweener>();
				ulist.Add(anim_shadow_alfa);
				ulist.Add(anim_frame_pos);
				ulist.Add(anim_frame_scale);
				ulist.Add(anim_frame_alfa);
				GeneralPrefs.PlayTweenAnimation_show(ulist.ToArray());

			PanelData key = null;
			if(boss_data.ContainsKey(Player.get_lair_id) && boss_data[Player.get_lair_id].data != null) key = boss_data[Player.get_lair_id].data;
			if(key == null) return;

			Debug.Log("Запрашиваем инфу о боссе для главы: " + Player.get_lair_id.ToString() + " А там у нас: " + key.name);

			Transform boss_prefab = FENNOVO_boss_pool.GetBossByID(Player.get_lair_id); // Получение префаба с боссом
			// When the prefab is missing and no ActionManager exists, the method goes on: the text
			// is filled and the panel shown, but the images keep whatever they showed before.
			if(boss_prefab == null && ActionManager.Instance != null) // Если префаб не загружен - ждем его загрузку и потом снова пытаемся поставить босса
			{
				// The wait runs on ActionManager.Instance, so it can proceed even while this
				// panel's object is inactive; Unity cannot start a coroutine on an inactive
				// object. It waits for the lair id taken now, while the later Set() reads the lair
				// id again.
				ActionManager.Instance.StartCoroutine(ProcessWaitBossPrefab(Player.get_lair_id));
				return;
			}


			title.text = key.name;

			description.text = key.description;

			stat_strength.text = key.stat_strength.ToString();
			stat_health.text = key.stat_health.ToString();
			stat_defense.text = key.stat_defense.ToString();

			BossData boss_cur = null;
			if(boss_data.ContainsKey(Player.get_lair_id)) boss_cur = boss_data[Player.get_lair_id];

			if(boss_prefab != null)
			{
				// The prefab must contain a child "boss" holding a child "IMG", and a child "BG";
				// Transform.Find returns null otherwise and the gameObject access throws.
				GameObject boss_src = boss_prefab.Find("boss").Find("IMG").gameObject;
				UI2DSprite boss_sprite = boss_src.GetComponent<UI2DSprite>();
				if(boss_sprite != null)
				{
					boss.sprite2D = boss_sprite.sprite2D;
					// Width and height are copied so the image keeps the prefab's size, and the
					// table's scale then multiplies it; e.g. a 400-wide sprite at lair 5's scale
					// 1.5 appears 600 wide.
					boss.width = boss_sprite.width;
					boss.height = boss_sprite.height;

					if(boss_cur != null)
					{
						boss.transform.localPosition = boss_cur.boss_pos;
						boss.transform.localScale = boss_cur.scale;
						// Only the boss image is mirrored; the background never is.
						boss.flip = boss_cur.flip ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
					}
				}

				GameObject boss_bg_src = boss_prefab.Find("BG").gameObject;
				UI2DSprite boss_bg_sprite = boss_bg_src.GetComponent<UI2DSprite>();
				if(boss_bg_sprite != null)
				{
					boss_background.sprite2D = boss_bg_sprite.sprite2D;
					boss_background.width = boss_bg_sprite.width;
					boss_background.height = boss_bg_sprite.height;

					if(boss_cur != null)
					{
						boss_background.transform.localPosition = boss_cur.background_pos;
						// The background shares the boss image's scale, and in every table entry
						// its position too.
						boss_background.transform.localScale = boss_cur.scale;
					}
				}
			}
				
			if(!gameObject.activeSelf) gameObject.SetActive(true);

			// The fight's skill attack button is hidden while the popup is open; DisableAftarTime
			// shows it again after Close.
			if(fight.skill_attack.gameObject.activeSelf) fight.skill_attack.gameObject.SetActive(false);
		}
		//------------------------------------------------
		public void Close()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);

			List<UITweener> ulist = new List<UITweener>();
				ulist.Add(anim_shadow_alfa);
				ulist.Add(anim_frame_pos);
				ulist.Add(anim_frame_scale);
				ulist.Add(anim_frame_alfa);
				GeneralPrefs.PlayTweenAnimation_hide(ulist.ToArray());

			// The object is disabled after the frame position tween's duration, cutting off any
			// hide tween that runs longer.
			StartCoroutine(DisableAftarTime(anim_frame_pos.duration));
		}
		//------------------------------------------------
		private static Dictionary<int, BossData> InitBossData_Info2()
		{
			// Keys are lair ids; entries 1 to 73 are written out, and 74 to 99 reuse entries 1 to
			// 12 in turn.
			Dictionary<int, BossData> ret = new Dictionary<int, BossData>();
											// Смещение боссов -----------------------------------------------------------------------------------------------------------------------
											// Положение лица босса                               // Положение фона босса                                // Масштабирование соответственно разрешению
											// flip
			ret.Add(1, new BossData(new Vector3(40f, 55f, 0f), new Vector3(40f, 55f, 0f), Vector3.one * 1.35f, true)); // Для начального босса (зеленый колобок)

			ret.Add(2, new BossData(new Vector3(110f, -70f, 0f), new Vector3(110f, -70f, 0f), Vector3.one * 1.30f, false));
			ret.Add(3, new BossData(new Vector3(-60f, 10f, 0f), new Vector3(-60f, 10f, 0f), Vector3.one * 1.35f, false));
			ret.Add(4, new BossData(new Vector3(-110f, 65f, 0f), new Vector3(-110f, 65f, 0f), Vector3.one * 1.35f, true));
			ret.Add(5, new BossData(new Vector3(-65f, -55f, 0f), new Vector3(-65f, -55f, 0f), Vector3.one * 1.50f, false));
			ret.Add(6, new BossData(new Vector3(75f, -170f, 0f), new Vector3(75f, -170f, 0f), Vector3.one * 1.50f, false));
			ret.Add(7, new BossData(new Vector3(-60f, -205f, 0f), new Vector3(-60f, -205f, 0f), Vector3.one * 1.50f, false));
			ret.Add(8, new BossData(new Vector3(55f, -145f, 0f), new Vector3(55f, -145f, 0f), Vector3.one * 1.50f, false));

			ret.Add(9, new BossData(new Vector3(-45f, -40f, 0f), new Vector3(-45f, -40f, 0f), Vector3.one * 1.35f, false));

			ret.Add(10, new BossData(new Vector3(-45f, -40f, 0f), new Vector3(-45f, -40f, 0f), Vector3.one * 1.35f, false));
			ret.Add(11, new BossData(new Vector3(80f, -175f, 0f), new Vector3(80f, -175f, 0f), Vector3.one * 1.35f, false));
			ret.Add(12, new BossData(new Vector3(60f, -100f, 0f), new Vector3(60f, -100f, 0f), Vector3.one * 1.35f, false));
			ret.Add(13, new BossData(new Vector3(15f, -150f, 0f), new Vector3(15f, -150f, 0f), Vector3.one * 1.35f, true));
			ret.Add(14, new BossData(new Vector3(-65f, -250f, 0f), new Vector3(-65f, -250f, 0f), Vector3.one * 1.35f, true));
			ret.Add(15, new BossData(new Vector3(30f, -350f, 0f), new Vector3(30f, -350f, 0f), Vector3.one * 1.35f, true));
			ret.Add(16, new BossData(new Vector3(-100f, -370f, 0f), new Vector3(-100f, -370f, 0f), Vector3.one * 1.50f, true));
			ret.Add(17, new BossData(new Vector3(50f, -300f, 0f), new Vector3(50f, -300f, 0f), Vector3.one * 1.50f, true));
			ret.Add(18, new BossData(new Vector3(50f, -300f, 0f), new Vector3(50f, -300f, 0f), Vector3.one * 1.50f, true));
			ret.Add(19, new BossData(new Vector3(50f, -300f, 0f), new Vector3(50f, -300f, 0f), Vector3.one * 1.50f, true));

			// Lair 20 alone uses a non-uniform scale, stretching the images more vertically than
			// horizontally.
			ret.Add(20, new BossData(new Vector3(0, -210, 0f), new Vector3(0, -210f, 0f), new Vector3(1.4f, 1.6f, 1f), true));
			ret.Add(21, new BossData(new Vector3(-25f, -125f, 0f), new Vector3(-25f, -125f, 0f), Vector3.one, true));
			ret.Add(22, new BossData(new Vector3(-25f, -125f, 0f), new Vector3(-25f, -125f, 0f), Vector3.one, true));
			ret.Add(23, new BossData(new Vector3(-25f, -125f, 0f), new Vector3(-25f, -125f, 0f), Vector3.one, true));
			ret.Add(24, new BossData(new Vector3(-25f, -125f, 0f), new Vector3(-25f, -125f, 0f), Vector3.one, true));
			ret.Add(25, new BossData(new Vector3(40f, -25f, 0f), new Vector3(40f, -25f, 0f), Vector3.one, false));
			ret.Add(26, new BossData(new Vector3(40f, -25f, 0f), new Vector3(40f, -25f, 0f), Vector3.one, false));
			ret.Add(27, new BossData(new Vector3(40f, -25f, 0f), new Vector3(40f, -25f, 0f), Vector3.one, false));
			ret.Add(28, new BossData(new Vector3(40f, 129f, 0f), new Vector3(40f, 129f, 0f), new Vector3(0.7f, 0.7f, 0.7f), true));
			ret.Add(29, new BossData(new Vector3(40f, 55f, 0f), new Vector3(40f, 55f, 0f), Vector3.one, true));
			ret.Add(30, new BossData(new Vector3(40f, 55f, 0f), new Vector3(40f, 55f, 0f), Vector3.one, true));
			ret.Add(31, new BossData(new Vector3(40f, 55f, 0f), new Vector3(40f, 55f, 0f), Vector3.one, true));
			ret.Add(32, new BossData(new Vector3(40f, 190f, 0f), new Vector3(40f, 190f, 0f), Vector3.one, false));
			ret.Add(33, new BossData(new Vector3(-24f, -122f, 0f), new Vector3(-24f, -122f, 0f), Vector3.one, false));
			ret.Add(34, new BossData(new Vector3(-24f, -122f, 0f), new Vector3(-24f, -122f, 0f), Vector3.one, false));
			ret.Add(35, new BossData(new Vector3(-24f, -122f, 0f), new Vector3(-24f, -122f, 0f), Vector3.one, false));
			ret.Add(36, new BossData(new Vector3(11f, -119f, 0f), new Vector3(11f, -119f, 0f), Vector3.one, true));
			ret.Add(37, new BossData(new Vector3(-7f, -179f, 0f), new Vector3(-7f, -179f, 0f), Vector3.one, false));
			ret.Add(38, new BossData(new Vector3(-7f, -179f, 0f), new Vector3(-7f, -179f, 0f), Vector3.one, false));
			ret.Add(39, new BossData(new Vector3(-7f, -179f, 0f), new Vector3(-7f, -179f, 0f), Vector3.one, false));
			ret.Add(40, new BossData(new Vector3(33f, -282f, 0f), new Vector3(33f, -282f, 0f), Vector3.one, true));
			ret.Add(41, new BossData(new Vector3(42f, -147f, 0f), new Vector3(42f, -147f, 0f), Vector3.one, true));
			ret.Add(42, new BossData(new Vector3(42f, -147f, 0f), new Vector3(42f, -147f, 0f), Vector3.one, true));
			ret.Add(43, new BossData(new Vector3(42f, -147f, 0f), new Vector3(42f, -147f, 0f), Vector3.one, true));
			ret.Add(44, new BossData(new Vector3(-103f, -154f, 0f), new Vector3(-103f, -154f, 0f), Vector3.one, true));
			ret.Add(45, new BossData(new Vector3(45f, -132f, 0f), new Vector3(45f, -132f, 0f), Vector3.one, false));
			ret.Add(46, new BossData(new Vector3(45f, -132f, 0f), new Vector3(45f, -132f, 0f), Vector3.one, false));
			ret.Add(47, new BossData(new Vector3(45f, -132f, 0f), new Vector3(45f, -132f, 0f), Vector3.one, false));
			ret.Add(48, new BossData(new Vector3(36f, -162f, 0f), new Vector3(36f, -162f, 0f), Vector3.one, false));
			ret.Add(49, new BossData(new Vector3(36f, -162f, 0f), new Vector3(36f, -162f, 0f), Vector3.one, false));
			ret.Add(50, new BossData(new Vector3(36f, -162f, 0f), new Vector3(36f, -162f, 0f), Vector3.one, false));
			ret.Add(51, new BossData(new Vector3(36f, -162f, 0f), new Vector3(36f, -162f, 0f), Vector3.one, false));
			ret.Add(52, new BossData(new Vector3(36f, -162f, 0f), new Vector3(36f, -162f, 0f), Vector3.one, true));
			ret.Add(53, new BossData(new Vector3(-163f, -14f, 0f), new Vector3(-163f, -14f, 0f), Vector3.one, false));
			ret.Add(54, new BossData(new Vector3(-163f, -14f, 0f), new Vector3(-163f, -14f, 0f), Vector3.one, false));
			ret.Add(55, new BossData(new Vector3(-163f, -14f, 0f), new Vector3(-163f, -14f, 0f), Vector3.one, false));
			ret.Add(56, new BossData(new Vector3(101f, 182f, 0f), new Vector3(101f, 182f, 0f), Vector3.one, false));
			ret.Add(57, new BossData(new Vector3(-112f, -182f, 0f), new Vector3(-112f, -182f, 0f), Vector3.one, false));
			ret.Add(58, new BossData(new Vector3(-112f, -182f, 0f), new Vector3(-112f, -182f, 0f), Vector3.one, false));
			ret.Add(59, new BossData(new Vector3(-112f, -182f, 0f), new Vector3(-112f, -182f, 0f), Vector3.one, false));
			ret.Add(60, new BossData(new Vector3(-43f, 12f, 0f), new Vector3(-43f, 12f, 0f), Vector3.one, false));
			ret.Add(61, new BossData(new Vector3(-81f, -255f, 0f), new Vector3(-81f, -255f, 0f), Vector3.one, false));
			ret.Add(62, new BossData(new Vector3(-81f, -255f, 0f), new Vector3(-81f, -255f, 0f), Vector3.one, false));
			ret.Add(63, new BossData(new Vector3(-81f, -255f, 0f), new Vector3(-81f, -255f, 0f), Vector3.one, false));
			ret.Add(64, new BossData(new Vector3(-52f, -62f, 0f), new Vector3(-52f, -62f, 0f), Vector3.one, true));
			ret.Add(65, new BossData(new Vector3(40f, -219f, 0f), new Vector3(40f, -219f, 0f), Vector3.one, true));
			ret.Add(66, new BossData(new Vector3(40f, -219f, 0f), new Vector3(40f, -219f, 0f), Vector3.one, true));
			ret.Add(67, new BossData(new Vector3(40f, -219f, 0f), new Vector3(40f, -219f, 0f), Vector3.one, true));
			ret.Add(68, new BossData(new Vector3(-51f, 60f, 0f), new Vector3(-51f, 60f, 0f), Vector3.one * 0.7f, true));
			ret.Add(69, new BossData(new Vector3(164f, -141f, 0f), new Vector3(164f, -141f, 0f), Vector3.one, true));
			ret.Add(70, new BossData(new Vector3(164f, -141f, 0f), new Vector3(164f, -141f, 0f), Vector3.one, true));
			ret.Add(71, new BossData(new Vector3(164f, -141f, 0f), new Vector3(164f, -141f, 0f), Vector3.one, true));
			ret.Add(72, new BossData(new Vector3(40f, -216f, 0f), new Vector3(40f, -216f, 0f), Vector3.one, true));
			ret.Add(73, new BossData(new Vector3(40f, -216f, 0f), new Vector3(40f, -216f, 0f), Vector3.one, true));


			// k cycles 1 to 12: lairs 74..85 map to 1..12, 86..97 to 1..12 again, 98 to 1 and 99
			// to 2, and ids from 100 up have no entry. The same BossData object sits under both
			// keys, so data stored for lair 74 also appears under lairs 1 and 86, and the reverse.
			int k = 0;
			for(int ll = 74; ll < 100; ll ++)
			{
				k ++;
				if(k > 12) k = 1;
				ret.Add(ll, ret[k]);
			}

			return ret;
		}
		#endregion

		//------------------------------------------------
		private IEnumerator ProcessWaitBossPrefab(int id)
		{
			while(FENNOVO_boss_pool.GetBossByID(id) == null) yield return 0;
			while(!ActionManager.Instance.State.GetScene("UIFight").activeSelf) yield return 0;
			// Retries the whole display once the prefab for the captured id exists and the UIFight
			// scene object is active. Set() reads the lair id anew and may start another wait if
			// that lair's prefab is still missing.
			Set();
		}
		//------------------------------------------------
		private IEnumerator DisableAftarTime(float time)
		{
			yield return new WaitForSeconds(time);
			// If the object was already disabled elsewhere, the skill attack button is not
			// restored here.
			if(gameObject.activeSelf)
			{
				gameObject.SetActive(false);
				if(!fight.skill_attack.gameObject.activeSelf) fight.skill_attack.gameObject.SetActive(true);
			}
		}
		//------------------------------------------------
	}
}
