/*
 * Dresses a layered 2D paper-doll figure with eight equipment slots. Each item id maps through
 * UIArmorData to pieces, and each piece names a body part, an asset bundle and a sprite. Wear
 * records the requested ids in items_set and asks the memory manager to load each needed bundle.
 * WearCallback then applies each slot whose requested id differs from the applied one in
 * items_used, using the bundle that has just arrived, and frees sprites that no instance still
 * needs. Init must run before either method; Awake calls it and sets the first draw order through
 * SetBaseDepth. Sprite usage is shared across instances through a static list, so one doll does
 * not unload another doll's sprites.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace GameCore.UI.Maniken
{
	public class UIManikenNGUI : MonoBehaviour
	{
		public string Gender;

		public UI2DSprite chest_armor;
		public UI2DSprite chest_back_armor;
		public UI2DSprite helm_armor;
		public UI2DSprite helm_bottom_armor;

		public UI2DSprite sholderL_armor;
		public UI2DSprite armL_armor;
		public UI2DSprite elbowL_armor;
		public UI2DSprite handL_armor;

		public UI2DSprite sholderR_armor;
		public UI2DSprite armR_armor;
		public UI2DSprite armR_top_armor;
		public UI2DSprite elbowR_armor;
		public UI2DSprite handR_armor;

		public UI2DSprite hip_armor;
		public UI2DSprite legL_armor;
		public UI2DSprite legR_armor;
		public UI2DSprite kneelL_armor;
		public UI2DSprite kneelR_armor;
		public UI2DSprite footL_armor;
		public UI2DSprite footR_armor;

		public UI2DSprite weapon_top_armor;
		public UI2DSprite weapon_bottom_armor;
		public UI2DSprite weapon_body_armor;

		public UI2DSprite offhand_top;
		public UI2DSprite offhand_bottom;

		public UI2DSprite body_chest;
		public UI2DSprite body_head;
		public UI2DSprite body_baldhead;
		public UI2DSprite body_hair;
		public UI2DSprite body_eye_closed;
		public UI2DSprite body_armL;
		public UI2DSprite body_armR;
		public UI2DSprite body_handL;
		public UI2DSprite body_handR;
		public UI2DSprite body_legL;
		public UI2DSprite body_legR;
		public UI2DSprite body_footL;
		public UI2DSprite body_footR;

		public Animator anim;

		List<string> bundle_loaded = new List<string>();
		/// <summary>
		/// Per bundle, the sprite names this instance has assigned to a renderer; DropUnusedSprites
		/// trims it as sprites are unloaded.
		/// </summary>
		public Dictionary<string, List<string>> sprites_loaded = new Dictionary<string, List<string>>();
		/// <summary>
		/// Per bundle, the sprite names of items being worn or requested; Init registers this
		/// dictionary in sprites_used_shared and PullOffItem removes entries from it.
		/// </summary>
		public Dictionary<string, List<string>> sprites_used = new Dictionary<string, List<string>>();
		static List<Dictionary<string, string>> bundle_usage_shared = new List<Dictionary<string, string>>();
		/// <summary>
		/// Holds the sprites_used of every initialized instance, consulted by isSpriteUsed before
		/// anything is unloaded.
		/// </summary>
		static List<Dictionary<string, List<string>>> sprites_used_shared = new List<Dictionary<string, List<string>>>();
		/// <summary>
		/// Maps slot index 0 to 7 to the item id whose sprites are on screen; 0 means the slot is
		/// empty.
		/// </summary>
		public Dictionary<int, int> items_used = new Dictionary<int, int>();
		/// <summary>
		/// Maps slot index to the item id last requested; a value that differs from items_used
		/// marks a pending change.
		/// </summary>
		public Dictionary<int, int> items_set = new Dictionary<int, int>();

		[HideInInspector]public UIArmorData data;

		private bool is_awaked = false;
		void Awake()
		{
			// The guard lets GetSlotById and UpdateDepth call Awake directly before Unity does,
			// without initializing twice.
			if (is_awaked)
				return;
			is_awaked = true;
			Init();
			SetBaseDepth(10, true, true, true);
		}

		public void Wear(int[] ids,bool full)
		{
			try
			{
				Init();
				// Exactly eight ids are expected, one per slot index, matching the slots 0 to 7 of
				// GetSlotByPartId.
				if (ids == null || ids.Length != 8)
				{
					GameCore.Tools.Log.Write("Wrong ids array");
					return;
				}

				Dictionary<string, Dictionary<string, string>> bundles_used = new Dictionary<string, Dictionary<string, string>>();

				for (int i = 0; i < ids.Length; i++)
				{
					// Without full, only ids whose first piece is in slot 0 or 2 are requested and
					// other slots keep their old request; an id with no data gives slot -1 and is
					// skipped in that case.
					if ( full || GetSlotById(ids[i]) == 0 || GetSlotById(ids[i]) == 2 )
						items_set[i] = ids[i];
					
					if (ids[i] != 0 && data.data.ContainsKey(ids[i]))
					{
						// The item is already applied to this slot, so nothing is reloaded.
						if (items_used[i] == ids[i])
							continue;
						foreach (UIArmorData.ArmorPeaceData piece in data.data[ids[i]])
                        {
							// The small avatar loads only helm and chest pieces.
							if (!full && !IsShowAtSmallAvatar(piece.part_id))
								continue;

							if (!sprites_used.ContainsKey(piece.bundle_url))
								sprites_used[piece.bundle_url] = new List<string>();
							sprites_used[piece.bundle_url].Add(piece.sprite_name);

							if (!bundles_used.ContainsKey(piece.bundle_url))
								bundles_used.Add(piece.bundle_url, new Dictionary<string, string>());
							// The value tells the loader whether the piece is a sub-sprite
							// (non-null marker) or a whole sprite (null).
							if (piece.sprite_subname == null)
								bundles_used[piece.bundle_url][piece.sprite_name] = null;
							else
								bundles_used[piece.bundle_url][piece.sprite_name] = "subs";
						}
					}
				}

				foreach (string bundle_url in bundles_used.Keys)
				{
					// One load runs per distinct bundle, and WearCallback runs as each one
					// finishes.
					GameCore.Tools.Memory.MemoryManager.LoadBundle(bundle_url, bundles_used[bundle_url], typeof(Sprite), WearCallback);
				}
				// With nothing to load no callback comes, so slots requested as empty are cleared
				// here directly.
				if (bundles_used.Count == 0)
				{		//если экипировать нечего, то просто снимаем все что за ненадобностью
					for (int i = 0; i < 8; i++)
						if (items_set.ContainsKey(i) && items_used.ContainsKey(i) && items_set[i] != items_used[i] && items_set[i] == 0)
						{
							PullOffItem(items_used[i]);
							items_used[i] = 0;
						}
				}
			}
			catch (System.Exception e)
			{
				GameCore.Tools.Log.WriteToScreen("Maniken EXCEPTION" + e.Message);
			}
		}

		/// <summary>
		/// Runs once per loaded bundle, and an item is applied only in the callback for the bundle
		/// of its first piece. For example, with slot 2 set to id 7 whose first piece is in bundle
		/// B, callbacks for other bundles skip it; the callback for B pulls off the old item,
		/// re-layers, assigns the sprites and sets items_used[2] to 7.
		/// </summary>
		private void WearCallback(string bundle_name)
		{
			try
			{
				Debug.Log("Wear Callback");

				if (!bundle_loaded.Contains(bundle_name))
				{
					bundle_loaded.Add(bundle_name);
					GameCore.Tools.Log.Write("{0} Loaded: {1}", Time.renderedFrameCount, bundle_name);
				}

				if (!sprites_loaded.ContainsKey(bundle_name))
					sprites_loaded.Add(bundle_name, new List<string>());

				bool item_changed = false;

				for (int i = 0; i < 8; i++)
					if (items_set[i] != items_used[i])
					{
						int id = items_set[i];
						// Unknown ids stay pending, so IsFullyLoaded stays false for that slot.
						if (id != 0 && !data.data.ContainsKey(id)) continue;
						if (id != 0 && data.data[id].Length > 0 && data.data[id][0].bundle_url != bundle_name) continue;

						// The old item comes off first, so its renderers are hidden and its sprite
						// names leave sprites_used before the new ones are shown.
						PullOffItem(items_used[i]);
						if (id != 0)
						{
							// Each applied item resets the layering flags on its own, so the last
							// item applied decides the chest and knee order.
							UpdateDepth(id);

							foreach (UIArmorData.ArmorPeaceData a in data.data[id])
							{
								UI2DSprite spr = FindSpriteByPartId(a.part_id);
								if (spr != null)
								{
									// Recorded so that DropUnusedSprites can unload it later once
									// no instance uses it.
									if (sprites_loaded.ContainsKey(a.bundle_url))
										sprites_loaded[a.bundle_url].Add(a.sprite_name);
									else
									{

										GameCore.Tools.Log.WriteToScreen("Gotch!!! R1");
										Debug.Log("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
									}

									if (a.sprite_subname == null)
									{					//load as texture
										spr.sprite2D = GameCore.Tools.Memory.MemoryManager.LoadAsset<Sprite>(bundle_name, a.sprite_name);
									}
									else
									{					//load as subsprite
										spr.sprite2D = GameCore.Tools.Memory.MemoryManager.LoadSubAsset<Sprite>(bundle_name, a.sprite_name, a.sprite_subname);
									}
									if (spr.sprite2D == null)
									{
										GameCore.Tools.Log.WriteToScreen("cant load {0}", a.sprite_name);
										continue;
									}

									// A zero width or height in the data means the sprite's own
									// size: rect_width 0 with a 64-pixel-wide sprite gives width
									// 64.
									spr.SetRect(0, 0, a.rect_width == 0 ? spr.sprite2D.rect.width : a.rect_width, a.rect_height == 0 ? spr.sprite2D.rect.height : a.rect_height);
									spr.transform.localPosition = a.pos;
									if (!spr.gameObject.activeSelf)
										spr.gameObject.SetActive(true);
								}
								else
									Debug.Log("can't find sprite for "+a.part_id + "--");
							}
						}
						// Also set for empty requests, so a slot cleared to 0 becomes consistent
						// here.
						items_used[i] = id;
						item_changed = true;
					}

				// Unloading waits until all slots are swapped, so sprites that were just pulled
				// off are checked against the final usage.
				if (item_changed)
					DropUnusedSprites();
			}
			catch (System.Exception e)
			{
				GameCore.Tools.Log.WriteToScreen("Maniken Add EXCEPTION" + e.Message);
			}
		}

		/// <summary>
		/// Unloads every sprite this instance loaded that no instance lists in sprites_used.
		/// Removals are collected first because a list cannot change while it is being enumerated,
		/// and the engine-wide unused-asset pass runs only when something was dropped.
		/// </summary>
		private void DropUnusedSprites()
		{
			Dictionary<string, List<string>> dropping = new Dictionary<string, List<string>>();

			foreach (string bundle_name in sprites_loaded.Keys)
				foreach (string sprite_name in sprites_loaded[bundle_name])
				{
					if (!isSpriteUsed(bundle_name, sprite_name))
					{
						GameCore.Tools.Memory.MemoryManager.UnloadAsset(bundle_name, sprite_name);
						if (!dropping.ContainsKey(bundle_name))
							dropping.Add(bundle_name, new List<string>());
						dropping[bundle_name].Add(sprite_name);
					}
				}

			foreach (string bundle_name in dropping.Keys)
				foreach (string sprite_name in dropping[bundle_name])
					sprites_loaded[bundle_name].Remove(sprite_name);
			GameCore.Tools.Memory.MemoryManager.LogLoadedAssets();
			if (dropping.Count > 0)
				GameCore.Tools.Memory.MemoryManager.UnloadUnusedAssets();
		}

		/// <summary>
		/// Returns true if any registered instance's sprites_used holds the sprite under that
		/// bundle.
		/// </summary>
		bool isSpriteUsed(string bundle, string sprite)
		{
			foreach (Dictionary<string, List<string>> d in sprites_used_shared)		//если хоть у одного экземпляра используется, то нельзя дропать
			{
				if (d.ContainsKey(bundle) && d[bundle].Contains(sprite))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Runs only while data is null, and Gender must be set before the first call because the
		/// data loads from it. It registers usage tracking and zeroes all eight slots so the
		/// indexers in Wear and WearCallback find their keys.
		/// </summary>
		public void Init()
		{
			if (data == null)
			{
				data = new UIArmorData();
				data.Init(Gender);
				sprites_used_shared.Add(sprites_used);

				for (int i = 0; i < 8; i++)
				{
					items_set[i] = 0;
					items_used[i] = 0;
				}
			}
		}

		/// <summary>
		/// An item's slot is the slot of its first piece's part; the result is -1 for unknown ids,
		/// empty piece lists or unmapped parts.
		/// </summary>
		public int GetSlotById(int id)
		{
			Awake();
			if (data.data.ContainsKey(id) && data.data[id].Length > 0)
				return GetSlotByPartId(data.data[id][0].part_id);
			return -1;
		}

		/// <summary>
		/// Hides the renderers of the item's parts and drops its sprite names from sprites_used,
		/// while the assets stay loaded until DropUnusedSprites. Id 0 is the empty slot and does
		/// nothing.
		/// </summary>
		public void PullOffItem(int id)
		{
			if (id == 0)
				return;

			if (data.data.ContainsKey(id))
			{
				foreach (UIArmorData.ArmorPeaceData a in data.data[id])
				{
					UI2DSprite spr = FindSpriteByPartId(a.part_id);
					if (spr != null && spr.gameObject.activeSelf)
						spr.gameObject.SetActive(false);

					if (sprites_used.ContainsKey(a.bundle_url)
						&& sprites_used[a.bundle_url].Contains(a.sprite_name))
						sprites_used[a.bundle_url].Remove(a.sprite_name);
				}
			}
		}

		/// <summary>
		/// Maps parts to slots: 0 helm, 1 shoulders, 2 chest, arms and elbows, 3 hands, 4 hip, legs
		/// and knees, 5 feet, 6 offhand, 7 weapon.
		/// </summary>
		private int GetSlotByPartId(string part_id)
		{
			switch (part_id)
			{
				case "chest": return 2;
				case "chest_back": return 2;
				case "helm": return 0;
				case "helm_bottom": return 0;
				case "hip": return 4;
				case "sholderL": return 1;
				case "sholderR": return 1;
				case "armL": return 2;
				case "armR": return 2;
				case "armRTop": return 2;
				case "elbowL": return 2;
				case "elbowR": return 2;
				case "handL": return 3;
				case "handR": return 3;
				case "legL": return 4;
				case "legR": return 4;
				case "kneelL": return 4;
				case "kneelR": return 4;
				case "footL": return 5;
				case "footR": return 5;
				case "weaponTop": return 7;
				case "weaponBottom": return 7;
				case "weaponBody": return 7;
				case "offhandTop": return 6;
				case "offhandBottom": return 6;
				default: return -1;
			}
		}

		/// <summary>
		/// Hides every armor renderer of a slot without touching items_used or sprites_used;
		/// unknown slots do nothing.
		/// </summary>
		public void PullOffSlot(int id)
		{
			switch (id)
			{
				case 0:
					SpriteDisable(helm_armor);
					SpriteDisable(helm_bottom_armor);
					break;

				case 1:
					SpriteDisable(sholderL_armor);
					SpriteDisable(sholderR_armor);
					break;

				case 2:
					SpriteDisable(chest_armor);
					SpriteDisable(chest_back_armor);

					SpriteDisable(armL_armor);
					SpriteDisable(elbowL_armor);
					SpriteDisable(armR_armor);
					SpriteDisable(armR_top_armor);
					SpriteDisable(elbowR_armor);
					break;

				case 3:
					SpriteDisable(handL_armor);
					SpriteDisable(handR_armor);
					break;

				case 4:
					SpriteDisable(hip_armor);

					SpriteDisable(legL_armor);
					SpriteDisable(legR_armor);

					SpriteDisable(kneelL_armor);
					SpriteDisable(kneelR_armor);
					break;

				case 5:
					SpriteDisable(footL_armor);
					SpriteDisable(footR_armor);
					break;
				case 7:
					SpriteDisable(weapon_top_armor);
					SpriteDisable(weapon_bottom_armor);
					SpriteDisable(weapon_body_armor);
					break;

				case 6:
					SpriteDisable(offhand_top);
					SpriteDisable(offhand_bottom);
					break;
			}
		}

		private void SpriteDisable(UI2DSprite s)
		{
			if (s != null && s.gameObject.activeSelf)
				s.gameObject.SetActive(false);
		}

		/// <summary>
		/// Uses the same part names as GetSlotByPartId and returns null for any other, which
		/// callers log or skip.
		/// </summary>
		public UI2DSprite FindSpriteByPartId(string part_id)
		{

			switch (part_id)
			{
				case "chest": return chest_armor;
				case "chest_back": return chest_back_armor;
				case "helm": return helm_armor;
				case "helm_bottom": return helm_bottom_armor;
				case "hip": return hip_armor;
				case "sholderL": return sholderL_armor;
				case "sholderR": return sholderR_armor;
				case "armL": return armL_armor;
				case "armR": return armR_armor;
				case "armRTop": return armR_top_armor;
				case "elbowL": return elbowL_armor;
				case "elbowR": return elbowR_armor;
				case "handL": return handL_armor;
				case "handR": return handR_armor;
				case "legL": return legL_armor;
				case "legR": return legR_armor;
				case "kneelL": return kneelL_armor;
				case "kneelR": return kneelR_armor;
				case "footL": return footL_armor;
				case "footR": return footR_armor;
				case "weaponTop": return weapon_top_armor;
				case "weaponBottom": return weapon_bottom_armor;
				case "weaponBody": return weapon_body_armor;
				case "offhandTop": return offhand_top;
				case "offhandBottom": return offhand_bottom;
				default: return null;
			}

		}

		/// <summary>
		/// Sets the draw order of every renderer upward from depth, where a higher depth is drawn
		/// on top. Right-side and back pieces sit lowest and the left arm and offhand sit highest:
		/// with depth 10, chest_back_armor gets 10 and offhand_top gets 86. Each flag chooses
		/// between two positions for one piece.
		/// </summary>
		public void SetBaseDepth(int depth, bool lower_chest, bool lower_kneel, bool lower_heap)
		{
			if (chest_back_armor != null)
				chest_back_armor.depth = depth;

			if (weapon_bottom_armor != null)
				weapon_bottom_armor.depth = depth;

			if (body_handR != null)
				body_handR.depth = depth + 2;

			if (body_armR != null)
				body_armR.depth = depth + 4;

			if (elbowR_armor != null)
				elbowR_armor.depth = depth + 6;

			if (handR_armor != null)
				handR_armor.depth = depth + 8;

			if (weapon_top_armor != null)
				weapon_top_armor.depth = depth + 10;

			if (armR_armor != null)
				armR_armor.depth = depth + 12;

			if (weapon_body_armor != null)
				weapon_body_armor.depth = depth + 14;

			if (helm_bottom_armor != null)
				helm_bottom_armor.depth = depth + 16;

			if (body_footL != null)
				body_footL.depth = depth + 18;

			if (body_footR != null)
				body_footR.depth = depth + 20;

			if (body_legR != null)
				body_legR.depth = depth + 22;

			if (body_chest != null) body_chest.depth = depth + 24;
			if (body_legL != null) body_legL.depth = depth + 26;

			// lower_chest puts chest armor at +28, under the right arm top and shoulder; otherwise
			// it goes to +58, over the legs, knees and feet.
			if (chest_armor != null && lower_chest)
				chest_armor.depth = depth + 28;

			if (armR_top_armor != null)
				armR_top_armor.depth = depth + 30;

			if (sholderR_armor != null)
				sholderR_armor.depth = depth + 32;

			if (body_baldhead != null)
				body_baldhead.depth = depth + 34;

			if (body_hair != null)
				body_hair.depth = depth + 36;

			if (body_head != null)
				body_head.depth = depth + 38;

			if (body_eye_closed != null)
				body_eye_closed.depth = depth + 40;

			// The closed-eye sprite is hidden on every call.
			if (body_eye_closed != null)	//временно
				body_eye_closed.gameObject.SetActive(false);

			// Lowered knees (+42, +43) sit under both leg armors (+44, +48); otherwise +50 and +52
			// place them between the left leg and the feet.
			if (kneelR_armor != null && lower_kneel)
				kneelR_armor.depth = depth + 42;

			if (kneelL_armor != null && lower_kneel)
				kneelL_armor.depth = depth + 43;

			if (legR_armor != null)
				legR_armor.depth = depth + 44;

			// A lowered hip at +46 sits between the leg armors; otherwise it goes to +53, above
			// the knees.
			if (hip_armor != null && lower_heap)
				hip_armor.depth = depth + 46;

			if (legL_armor != null)
				legL_armor.depth = depth + 48;

			if (kneelR_armor != null && !lower_kneel)
				kneelR_armor.depth = depth + 50;

			if (kneelL_armor != null && !lower_kneel)
				kneelL_armor.depth = depth + 52;

			if (hip_armor != null && !lower_heap)
				hip_armor.depth = depth + 53;

			if (footR_armor != null)
				footR_armor.depth = depth + 54;

			if (footL_armor != null)
				footL_armor.depth = depth + 56;

			if (chest_armor != null && !lower_chest)
				chest_armor.depth = depth + 58;

			if (helm_armor != null)
				helm_armor.depth = depth + 60;

			if (offhand_bottom != null)
				offhand_bottom.depth = depth + 62;

			if (body_handL != null)
				body_handL.depth = depth + 64;

			if (body_armL != null)
				body_armL.depth = depth + 66;

			if (elbowL_armor != null)
				elbowL_armor.depth = depth + 68;

			if (handL_armor != null)
				handL_armor.depth = depth + 70;

			if (armL_armor != null)
				armL_armor.depth = depth + 72;

			if (sholderL_armor != null)
				sholderL_armor.depth = depth + 74;

			if (offhand_top != null)
				offhand_top.depth = depth + 76;
		}

		/// <summary>
		/// Sets layering for a whole set of ids: knees are lowered if any slot-4 id matches the
		/// first case list, and the hip is raised only for id 5 in slot 4. The chest is never
		/// lowered here.
		/// </summary>
		public void UpdateDepth(int[] ids)
		{
			Awake();
			bool lower_chest = false;
			bool lower_kneel = false;
			bool lower_heap = true;
			foreach (int id in ids)
				if (GetSlotById(id) == 4)
				{
					switch (id)
					{
						case 5:
						case 13:
						case 46:
						case 86:
						case 134:
						case 142:
							lower_kneel = true;
							break;
					}
				}
			foreach (int id in ids)
				if (GetSlotById(id) == 4)
				{
					switch (id)
					{
						case 5:
							lower_heap = false;
							break;
					}
				}

			SetBaseDepth(10, lower_chest, lower_kneel, lower_heap);
		}


		/// <summary>
		/// Sets layering for one item: the chest or knees are lowered only when this id matches,
		/// and every other flag falls back to its default with the hip lowered.
		/// </summary>
		public void UpdateDepth(int id)
		{
			GameCore.Tools.Log.Write("UpdateDepth id={0}", id);
			Awake();
			bool lower_chest = false;
			bool lower_kneel = false;

			if (GetSlotById(id) == 2)
			{
				switch (id)
				{
					case 3:
					case 44:
					case 84:
					case 132:
						lower_chest = true;
						break;
				}
			}

			if (GetSlotById(id) == 4)
			{
				switch (id)
				{
					case 5:
					case 46:
					case 86:
					case 134:
						lower_kneel = true;
						break;
				}
			}
			
			SetBaseDepth(10, lower_chest, lower_kneel,true);
		}


		/// <summary>
		/// Plays the named Animator state; nothing happens when no Animator is assigned.
		/// </summary>
		public void SetClip(string name)
		{
			if (anim != null)
				anim.Play(name);
		}
		public void OnSetIdle_1()
		{
			SetClip("idle");
		}

		public void OnSetIdle_2()
		{
			SetClip("idle2");
		}

		/// <summary>
		/// Stays false while any slot's requested id differs from the applied one, for example
		/// during bundle loads or for ids without data.
		/// </summary>
		public bool IsFullyLoaded
		{
			get
			{
				for (int i = 0; i < 8; i++)
					if (items_set[i] != items_used[i])
						return false;
				return true;
			}
		}

		/// <summary>
		/// Only helm and chest parts are drawn when Wear is called without full.
		/// </summary>
		private bool IsShowAtSmallAvatar(string part)
		{
			return part == "helm" || part == "chest";
		}
	}
}//namespace
