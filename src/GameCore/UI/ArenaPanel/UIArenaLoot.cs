/*
 * Scatters arena rewards as loot objects and lets the player collect them by touching or clicking
 * near them. Each AddLoot call creates a child from the prefab and drops it on a parabola to a
 * random point inside one of the colliders. It sizes the loot by height, sets its depth just in
 * front of or behind the enemy sprite, and records it in the loot list. Update passes pointer
 * positions to GatherLoot, which removes nearby loot with flying text and a sound. GatherAllLoot
 * collects everything at once.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCore.Tools;
using GameCore.UI.Animations;
using GameCore.UI.Common.Audio;
using GameCore.UI.Common.Parts;

namespace GameCore.UI.ArenaPanel {
	public class UIArenaLoot: MonoBehaviour {

		public GameObject loot_prefab;
		public GameObject loot_root;
		/// <summary>
		/// Drop areas. An empty array makes AddLoot fail, because Random.Range(0, 0) returns 0 and
		/// colliders[0] is then read.
		/// </summary>
		public BoxCollider[] colliders;
		public GameObject flying_text_prefab;
		public UIWidget enemy_sprite;
		public UINetAudioSource sound_gather_loot;
		public UINetAudioSource sound_loot_drop;
		public UITexture silver_texture;
		public UITexture exp_texture;
		public UIItemPopup item_popup;

		List<UILootObject> loot = new List<UILootObject>();

		[System.NonSerialized]
		public float minScale = 0.75f;
		[System.NonSerialized]
		public float maxScale = 1.5f;
		/// <summary>
		/// These start at the extremes so the first collider sets both values, and together they
		/// bound the y range used for scaling.
		/// </summary>
		float minScaleY = float.MaxValue;
		float maxScaleY = float.MinValue;

		/// <summary>
		/// Loot landing above this y is placed one depth below the enemy sprite, and anything lower
		/// is placed one depth above it.
		/// </summary>
		public float leg_level = -230f;

		void Awake() {
			foreach(BoxCollider col in colliders) {
				// Each bound is the box's local centre y plus or minus half its height. For
				// example, a centre of -100 and a height of 80 give -140 to -60.
				float min_y = col.transform.localPosition.y - col.size.y / 2;
				float max_y = col.transform.localPosition.y + col.size.y / 2;
				if(min_y < minScaleY) {
					minScaleY = min_y;
				}
				if(max_y > maxScaleY) {
					maxScaleY = max_y;
				}
			}
		}

		public void AddExpLoot(int amount, bool isBig) {
			AddLoot(string.Empty, (Texture2D)exp_texture.mainTexture, isBig, amount, Localization.Get("exp_1"));
		}

		public void AddSilverLoot(int amount, bool isBig) {
			AddLoot(string.Empty, (Texture2D)silver_texture.mainTexture, isBig, amount, Localization.Get("silver_1"));
		}

		public void AddItemLoot(WWW texture, UIArenaPanel.PanelDataItemInfo item_data) {
			AddLoot(string.Empty, texture, true, 1, Localization.Get("item"), item_data);
		}

		public void GatherLoot(Vector3 point) {
			List<UILootObject> objectsToDelete = new List<UILootObject>();
			foreach(UILootObject l in loot) {
				float distance = (l.transform.localPosition - point).magnitude;
				// Anything within 50 units of the pointer counts as picked up.
				if(distance < 50f) {
					objectsToDelete.Add(l);
					Destroy(l.gameObject);
					// Destroy takes effect at the end of the frame, so the transform can still be
					// read here for the text position.
					CreateFlyingText(l.transform.localPosition, string.Format("+{0} {1}", l.amount, l.currency), l.currency);
					this.sound_gather_loot.Play();

					// Only items with best above zero open the popup. Each such pick calls Set
					// again, so the last one in the loop is shown.
					if(l.item_data!=null && l.item_data.best>0) {
						this.item_popup.Set(l.item_data);
						if(!item_popup.gameObject.activeSelf) {
							item_popup.gameObject.SetActive(true);
						}
					}
				}
			}
			// Removal waits until after the loop because changing a list during its foreach throws
			// an exception.
			foreach(UILootObject obj in objectsToDelete) {
				loot.Remove(obj);
			}
			objectsToDelete.Clear();
		}

		public void GatherAllLoot() {
			foreach(UILootObject l in loot) {
				CreateFlyingText(l.transform.localPosition, string.Format("+{0} {1}", l.amount, l.currency), l.currency);
				this.sound_gather_loot.Play();
				Destroy(l.gameObject);
			}
			loot.Clear();
		}

		void AddLoot(string sprite_name, WWW texture, bool isBig, int amount, string currency, UIArenaPanel.PanelDataItemInfo item_data) {
			GameObject new_loot = NGUITools.AddChild(loot_root, loot_prefab);
			new_loot.transform.localPosition = Vector3.zero;
			int side = Random.Range(0, colliders.Length);
			float x = Random.Range(colliders[side].transform.localPosition.x - colliders[side].size.x / 2, colliders[side].transform.localPosition.x + colliders[side].size.x / 2);
			float y = Random.Range(colliders[side].transform.localPosition.y - colliders[side].size.y / 2, colliders[side].transform.localPosition.y + colliders[side].size.y / 2);

			new_loot.AddComponent<ParabolaMoveAnimation>().Play(new Vector3(x, y, 0), 0.5f, sound_loot_drop);


			UILootObject loot_frame = new_loot.GetComponent<UILootObject>();

			// Lower points get larger scale. For example, with a y range of -200 to 0, y = -200
			// gives t = 0 and scale 1.5, while y = 0 gives 0.75.
			float scale = Mathf.Lerp(maxScale, minScale, (y - minScaleY)/(maxScaleY-minScaleY));
			loot_frame.Set(texture, scale, y > leg_level ? enemy_sprite.depth - 1 : enemy_sprite.depth + 1, amount, currency, item_data);

			loot.Add(loot_frame);
		}

		void AddLoot(string sprite_name, Texture2D texture, bool isBig, int amount, string currency) {
			GameObject new_loot = NGUITools.AddChild(loot_root, loot_prefab);
			new_loot.transform.localPosition = Vector3.zero;
			int side = Random.Range(0, colliders.Length);
			float x = Random.Range(colliders[side].transform.localPosition.x - colliders[side].size.x / 2, colliders[side].transform.localPosition.x + colliders[side].size.x / 2);
			float y = Random.Range(colliders[side].transform.localPosition.y - colliders[side].size.y / 2, colliders[side].transform.localPosition.y + colliders[side].size.y / 2);
			
			new_loot.AddComponent<ParabolaMoveAnimation>().Play(new Vector3(x, y, 0), 0.5f, sound_loot_drop);
			
			UILootObject loot_frame = new_loot.GetComponent<UILootObject>();

			float scale = Mathf.Lerp(maxScale, minScale, (y - minScaleY) / (maxScaleY - minScaleY));
			loot_frame.Set(texture, scale, y > leg_level ? enemy_sprite.depth - 1 : enemy_sprite.depth + 1, amount, currency, null);

			loot.Add(loot_frame);
		}

		void CreateFlyingText(Vector3 pos, string text, string currency) {
			GameObject flying_text = NGUITools.AddChild(loot_root, flying_text_prefab);
			UIFlyingTextAnimation fly_anim = flying_text.GetComponent<UIFlyingTextAnimation>();
			flying_text.transform.localPosition = pos;
			Color txt_color = Color.black;
			// Colour is chosen by matching the currency text against localized names: grey for
			// silver, yellow for experience, and black for anything else, such as items.
			if(currency==Localization.Get("silver_1")) {
				txt_color = new Color32(204, 204, 204, 255);
			}
			if(currency==Localization.Get("exp_1")) {
				txt_color = Color.yellow;
			}
			fly_anim.Set(text, txt_color, pos + Vector3.up * 100f, 1f);
		}

		void Update() {
			if(loot.Count > 0) {
				if(Input.touchCount>0) {
					foreach(Touch touch in Input.touches) {
						// Touch positions are converted from screen pixels into loot_root's local
						// space, where the loot positions live, before distances are measured.
						Vector2 point = NGUIMath.ScreenToPixels(touch.position, loot_root.transform);
						GatherLoot(new Vector3(point.x, point.y, 0));
					}
				}
				if(Input.mousePresent && Input.GetMouseButton(0)) {
					Vector2 point = NGUIMath.ScreenToPixels(Input.mousePosition, loot_root.transform);
					GatherLoot(new Vector3(point.x, point.y, 0));
				}
			}
		}

	}


}
