/*
 * Bakes armor layouts: it takes the sprite children of a source object named like
 * "armor_<gender>_<armor>", moves each onto the matching slot of a target manikin, and writes
 * their positions, sizes and texture paths to a manifest file. Init must run after target is set,
 * because it fills lookup tables keyed by child name from target's slot sprites. Update runs
 * Process once when is_update is set. Process groups the collected pieces by slot group, maps each
 * group to an item id for the source's armor set, serializes the result and writes it under
 * Assets/Resources. GetArmorName and GetArmorGender supply the texture path folders, both taken
 * from source.name.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;


using ArmorPeaceData = GameCore.UI.Maniken.UIArmorData.ArmorPeaceData;

namespace GameCore.UI.Maniken
{
	public class UIManikenHelper : MonoBehaviour
	{
		public GameObject source;
		public UIManikenNGUI target;
		/// <summary>
		/// Maps a child name to the target slot sprite. The moved piece is placed under that
		/// sprite's parent, and the slot sprite is then hidden.
		/// </summary>
		Dictionary<string, UI2DSprite> maniken_sprites;
		/// <summary>
		/// Maps a child name to a slot group from 0 to 7. Parts that share a group, such as helm
		/// and helm_bottom (both 0), end up in one manifest entry.
		/// </summary>
		Dictionary<string, int> maniken_ids;
		/// <summary>
		/// Maps source.name to eight item ids, one per slot group, indexed by the group number from
		/// maniken_ids.
		/// </summary>
		Dictionary<string, int[]> maniken_real_ids;
		/// <summary>
		/// Maps a child name to the part_id written into the manifest. Most names are unchanged,
		/// but body becomes chest and the split parts become camelCase.
		/// </summary>
		Dictionary<string, string> maniken_part_ids;
		
		/// <summary>
		/// Set by hand or by UIManikenHelperMass; Update clears it and runs Process once.
		/// </summary>
		public bool is_update = false;
		
		private void Awake()
		{
			Init();
		}
		
		private void Update()
		{
			if(is_update)
			{
				is_update = false;
				Process();
			}
		}
		
		/// <summary>
		/// Rebuilds all four tables as new dictionaries, so a second call after changing target
		/// does not fail on duplicate keys. It must run after target is assigned, because the
		/// sprite table reads target's fields.
		/// </summary>
		public void Init()
		{
			maniken_sprites = new Dictionary<string, UI2DSprite>();
			maniken_sprites.Add("armL", target.armL_armor);
			maniken_sprites.Add("armR", target.armR_armor);
			maniken_sprites.Add("armR_top", target.armR_top_armor);
			maniken_sprites.Add("body", target.chest_armor);
			maniken_sprites.Add("elbowL", target.elbowL_armor);
			maniken_sprites.Add("elbowR", target.elbowR_armor);
			maniken_sprites.Add("footL", target.footL_armor);
			maniken_sprites.Add("footR", target.footR_armor);
			maniken_sprites.Add("handL", target.handL_armor);
			maniken_sprites.Add("handR", target.handR_armor);
			maniken_sprites.Add("helm", target.helm_armor);
			maniken_sprites.Add("helm_bottom", target.helm_bottom_armor);
			maniken_sprites.Add("hip", target.hip_armor);
			maniken_sprites.Add("kneelL", target.kneelL_armor);
			maniken_sprites.Add("kneelR", target.kneelR_armor);
			maniken_sprites.Add("legL", target.legL_armor);
			maniken_sprites.Add("legR", target.legR_armor);
			maniken_sprites.Add("offhand_top", target.offhand_top);
			maniken_sprites.Add("offhand_bottom", target.offhand_bottom);
			maniken_sprites.Add("sholderL", target.sholderL_armor);
			maniken_sprites.Add("sholderR", target.sholderR_armor);
			maniken_sprites.Add("weapon_top", target.weapon_top_armor);
			maniken_sprites.Add("weapon_bottom", target.weapon_bottom_armor);
			maniken_sprites.Add("weapon_body", target.weapon_body_armor);
			
			maniken_ids = new Dictionary<string, int>();
			maniken_ids.Add("armL", 2);
			maniken_ids.Add("armR", 2);
			maniken_ids.Add("armR_top", 2);
			maniken_ids.Add("body", 2);
			maniken_ids.Add("elbowL", 2);
			maniken_ids.Add("elbowR", 2);
			maniken_ids.Add("footL", 5);
			maniken_ids.Add("footR", 5);
			maniken_ids.Add("handL", 3);
			maniken_ids.Add("handR", 3);
			maniken_ids.Add("helm", 0);
			maniken_ids.Add("helm_bottom", 0);
			maniken_ids.Add("hip", 4);
			maniken_ids.Add("kneelL", 4);
			maniken_ids.Add("kneelR", 4);
			maniken_ids.Add("legL", 4);
			maniken_ids.Add("legR", 4);
			maniken_ids.Add("offhand_top", 7);
			maniken_ids.Add("offhand_bottom", 7);
			maniken_ids.Add("sholderL", 1);
			maniken_ids.Add("sholderR", 1);
			maniken_ids.Add("weapon_top", 6);
			maniken_ids.Add("weapon_bottom", 6);
			maniken_ids.Add("weapon_body", 6);
			
			maniken_part_ids = new Dictionary<string, string>();
			maniken_part_ids.Add("armL", "armL");
			maniken_part_ids.Add("armR", "armR");
			maniken_part_ids.Add("armR_top", "armRTop");
			maniken_part_ids.Add("body", "chest");
			maniken_part_ids.Add("elbowL", "elbowL");
			maniken_part_ids.Add("elbowR", "elbowR");
			maniken_part_ids.Add("footL", "footL");
			maniken_part_ids.Add("footR", "footR");
			maniken_part_ids.Add("handL", "handL");
			maniken_part_ids.Add("handR", "handR");
			maniken_part_ids.Add("helm", "helm");
			maniken_part_ids.Add("helm_bottom", "helm_bottom");
			maniken_part_ids.Add("hip", "hip");
			maniken_part_ids.Add("kneelL", "kneelL");
			maniken_part_ids.Add("kneelR", "kneelR");
			maniken_part_ids.Add("legL", "legL");
			maniken_part_ids.Add("legR", "legR");
			maniken_part_ids.Add("offhand_top", "offhandTop");
			maniken_part_ids.Add("offhand_bottom", "offhandBottom");
			maniken_part_ids.Add("sholderL", "sholderL");
			maniken_part_ids.Add("sholderR", "sholderR");
			maniken_part_ids.Add("weapon_top", "weaponTop");
			maniken_part_ids.Add("weapon_bottom", "weaponBottom");
			maniken_part_ids.Add("weapon_body", "weaponBody");
			
			// Each list holds eight ids, one per slot group 0–7; the man and woman variants of a
			// set share the same ids.
			maniken_real_ids = new Dictionary<string, int[]>();
			maniken_real_ids.Add("armor_man_hunter", new int[]{1,2,3,4,5,6,7,8});
			maniken_real_ids.Add("armor_woman_hunter", new int[]{1,2,3,4,5,6,7,8});
			
			maniken_real_ids.Add("armor_man_knight", new int[]{9,10,11,12,13,14,15,16});
			maniken_real_ids.Add("armor_woman_knight", new int[]{9,10,11,12,13,14,15,16});
			
			maniken_real_ids.Add("armor_man_barbarian", new int[]{42,43,44,45,46,47,48,49});
			maniken_real_ids.Add("armor_woman_barbarian", new int[]{42,43,44,45,46,47,48,49});
			
			maniken_real_ids.Add("armor_man_assassin", new int[]{50,51,52,53,54,55,56,57});
			maniken_real_ids.Add("armor_woman_assassin", new int[]{50,51,52,53,54,55,56,57});
			
			maniken_real_ids.Add("armor_man_pathfinder", new int[]{82,83,84,85,86,87,88,89});
			maniken_real_ids.Add("armor_woman_pathfinder", new int[]{82,83,84,85,86,87,88,89});
			
			maniken_real_ids.Add("armor_man_crossbowman", new int[]{90,91,92,93,94,95,96,97});
			maniken_real_ids.Add("armor_woman_crossbowman", new int[]{90,91,92,93,94,95,96,97});
			
			maniken_real_ids.Add("armor_man_militiaman", new int[]{130,131,132,133,134,135,136,137});
			maniken_real_ids.Add("armor_woman_militiaman", new int[]{130,131,132,133,134,135,136,137});
			
			maniken_real_ids.Add("armor_man_soldier", new int[]{138,139,140,141,142,143,144,145});
			maniken_real_ids.Add("armor_woman_soldier", new int[]{138,139,140,141,142,143,144,145});
			
			maniken_real_ids.Add("armor_man_legionary", new int[]{146,147,148,149,150,151,152,153});
			maniken_real_ids.Add("armor_woman_legionary", new int[]{146,147,148,149,150,151,152,153});
			
			maniken_real_ids.Add("armor_man_conqueror", new int[]{154,155,156,157,158,159,160,161});
			maniken_real_ids.Add("armor_woman_conqueror", new int[]{154,155,156,157,158,159,160,161});
		}
		
		public void Process()
		{
			// Drops by one only for processed children, so at most 101 are handled per call. It
			// also ends the loop if a child stays in source after a failed reparent and is read
			// again at the same index.
			int safe_counter = 100;
			// Counts the children left in source; they stay at the front, so this is also the
			// index of the next unvisited child.
			int skipped = 0;
			UIArmorData data = new UIArmorData();
			data.data = new Dictionary<int, ArmorPeaceData[]>();
			Dictionary<int, List<ArmorPeaceData>> ldata = new Dictionary<int, List<ArmorPeaceData>>();
			
			
			// Each pass takes the first child not yet skipped. Reparenting moves that child out of
			// source, so the next child moves up to that index.
			while(source.transform.childCount > skipped)
			{
				GameObject child = source.transform.GetChild(skipped).gameObject;
				UI2DSprite sprite = child.GetComponent<UI2DSprite>();
				if(sprite == null)
				{
					Debug.Log("sprite is null");
					++skipped;
					continue;
				}
				
				if(!maniken_sprites.ContainsKey(child.name))
				{
					Debug.Log("no such sprite = " + child.name);
					++skipped;
					continue;
				}
				
				if(!maniken_ids.ContainsKey(child.name))
				{
					Debug.Log("no id for name = " + child.name);
					++skipped;
					continue;
				}
				// Reparenting removes the child from source. If it throws, only the name is logged
				// and the piece is still recorded below.
				try
				{
					sprite.transform.parent = maniken_sprites[child.name].transform.parent;
				}
				catch(Exception e)
				{
					Debug.Log(child.name);
				}
				
				// fill data[] structure
				ArmorPeaceData adata;
				{
					adata = new ArmorPeaceData();
					adata.part_id = maniken_part_ids[child.name];
					adata.pos = sprite.transform.localPosition;
					// The size is stored only when the sprite was resized away from its texture
					// rect width; otherwise rect_width and rect_height keep their defaults.
					if(sprite.width != sprite.sprite2D.rect.width)
					{
						adata.rect_width = sprite.width;
						adata.rect_height = sprite.height;
					}
					
					// For source "armor_man_knight" and child "armL", this gives
					// "assets/textures/maneken/armors/knight/man/arml.png".
					adata.sprite_name = string.Format("assets/textures/maneken/armors/{0}/{1}/{2}.png",
						GetArmorName(),
						GetArmorGender(),
						child.name.ToLower());
					adata.bundle_url = null;
					
					// Collects every piece of one slot group into a single list, which becomes one
					// array in the manifest.
					if(!ldata.ContainsKey(maniken_ids[child.name])) // first
					{
						ldata[maniken_ids[child.name]] = new List<ArmorPeaceData>();
					}
					ldata[maniken_ids[child.name]].Add(adata);
					
				}
				
				sprite.depth += 10;
				
				
				// hide empty element
				if(maniken_sprites[child.name].gameObject.activeSelf)
				{
					maniken_sprites[child.name].gameObject.SetActive(false);
				}
				
				
				--safe_counter;
				if(safe_counter < 0)
				{
					break;
				}
			}
			
			// Each group key indexes the armor set's id list; for "armor_man_knight", footL (group
			// 5) is stored under id 14. source.name must be a key of maniken_real_ids.
			foreach(int key in ldata.Keys)
			{
				data.data[maniken_real_ids[source.name][key]] = ldata[key].ToArray();
			}
			
			string json = data.Serialize(data.data);
			Debug.Log(json);
			// Any existing manifest for this source is replaced.
			string path = "Assets/Resources/manifest_" + source.name + ".txt";
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			File.WriteAllText(path, json);
		}

		
		/// <summary>
		/// Builds a per-part path such as "/Maneken/%PLATFORM%/armor_man_knight_arml.unity";
		/// %PLATFORM% stays in the string as literal text.
		/// </summary>
		public string GenName(string part_id)
		{
			return string.Format("/Maneken/{0}/{1}_{2}.unity", 
				"%PLATFORM%",
				source.name,
				part_id.ToLower()
				);
		}
		
		/// <summary>
		/// Splits source.name on '_' and needs exactly three tokens: "armor_man_knight" gives
		/// "knight", and any other token count gives "no_armor".
		/// </summary>
		public string GetArmorName()
		{
			string[] name_toks = source.name.Split(new char[]{'_'});
			if(name_toks.Length == 3)
			{
				return name_toks[2];				
			}
			else
			{
				return "no_armor";				
			}
		}
		
		/// <summary>
		/// Uses the same split and returns the middle token ("man" for "armor_man_knight"), or
		/// "no_gender".
		/// </summary>
		public string GetArmorGender()
		{
			string[] name_toks = source.name.Split(new char[]{'_'});
			if(name_toks.Length == 3)
			{
				return name_toks[1];				
			}
			else
			{
				return "no_gender";				
			}
		}
		
	}
}
