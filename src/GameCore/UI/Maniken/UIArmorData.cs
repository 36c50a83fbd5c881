/*
 * Loads per-gender armor layout data for the mannequin UI from JSON text assets under Resources
 * and keeps it as a map from item id to the sprite pieces that item draws. Init runs Deserialize,
 * which reads twenty config files for "man" or "woman" through DeserializeFile. It folds them
 * together with Merge, so a later file replaces any id an earlier one also defines.
 * SetReplacements then adds extra ids that share the piece arrays of existing ids. DeserializeFile
 * and GetBundleName both resolve a bundle path from a platform-keyed manifest asset, and every
 * piece read from one file gets that path. Serialize writes the map back in the field layout
 * DeserializeFile reads, plus a bundle key the reader ignores.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameCore.UI.Maniken
{
    public class UIArmorData
    {
        /// <summary>
        /// Item id to the pieces drawn for it; null until Init. After SetReplacements several ids
        /// can point at the same array, so writing into an element through one id also changes what
        /// the other ids see.
        /// </summary>
        public Dictionary<int, ArmorPeaceData[]> data;

        /// <summary>
        /// One sprite piece of an item: the body part it goes on (part_id), the bundle path holding
        /// its sprite, the sprite names, a 2D local position and an optional rect size where 0
        /// means unset.
        /// </summary>
        public struct ArmorPeaceData
        {
            public String part_id;
            public Vector3 pos;
            public String bundle_url;
            public String sprite_name;
            public String sprite_subname;
            public int rect_width;
            public int rect_height;
            
            /// <summary>
            /// pos.z is set to 0 whatever z is passed, and both rect sizes start at 0, the value
            /// Serialize treats as absent.
            /// </summary>
            public ArmorPeaceData(String part_id, String armor_bundle, String sprite, String sprite_sub, double x, double y, double z)
            {
                this.part_id = part_id;
                pos = new Vector3((float)x, (float)y, 0);
                bundle_url = armor_bundle;
                sprite_name = sprite;
                sprite_subname = sprite_sub;
                rect_width = 0;
                rect_height = 0;
            }

            /// <summary>
            /// Linear search returning the first sprite whose name equals sprite_name exactly; null
            /// when the array is null or nothing matches, e.g. sprite_name "boot_l" against sprites
            /// named only "boot_L" gives null.
            /// </summary>
            public Sprite FindSprite(Sprite[] arr)
            {
                if (arr == null)
                    return null;
                for (int i = 0; i < arr.Length; i++)
                    if (arr[i].name == sprite_name)
                        return arr[i];

                return null;
            }
        }

        /// <summary>
        /// Order matters: SetReplacements reads and extends data, so it must run after Deserialize.
        /// Deserialize returns null for any gender other than "man" or "woman", and the comparison
        /// is case-sensitive.
        /// </summary>
        public void Init(String gender)
        {
            data = Deserialize(gender);
            SetReplacements();
        }

        /// <summary>
        /// Adds alias ids. Each of the 22 rows of replacements is paired with the origin row at
        /// index, which cycles 0, 1, 2, 3, 0 and so on. Each missing id is added pointing at the
        /// same array as the origin id in the same column.
        /// </summary>
        void SetReplacements()
        {
            int[][] origin = null;
            int[][] replacements = null;

            //ids for the same equipment
            origin = new int[][] {
                                  new int[] { 98 , 99 , 100, 101, 102, 103, 104, 105},
                                  new int[] { 17 , 18 , 19 , 21 , 22 , 23 , 24 , 25 },
                                  new int[] { 58 , 59 , 60 , 61 , 62 , 63 , 64 , 65 },
                                  new int[] { 146, 147, 148, 149, 150, 151, 152, 153} };

            //ids which must be replaced
            replacements = new int[][] {
                                  new int[] { 1  , 2  , 3  , 4  , 5  , 6  , 7  , 8 },
                                  new int[] { 42 , 43 , 44 , 45 , 46 , 47 , 48 , 49 },
                                  new int[] { 82 , 83 , 84 , 85 , 86 , 87 , 88 , 89 },
                                  new int[] { 130, 131, 132, 133, 134, 135, 136, 137 },

                                  new int[] { 9  , 10 , 11 , 12 , 13 , 14 , 15 , 16 },
                                  new int[] { 17 , 18 , 19 , 21 , 22 , 23 , 24 , 25 },
                                  new int[] { 26 , 27 , 28 , 29 , 30 , 31 , 32 , 33 },
                                  new int[] { 34 , 35 , 36 , 37 , 38 , 39 , 40 , 41 },

                                  new int[] { 50 , 51 , 52 , 53 , 54 , 55 , 56 , 57 },
                                  new int[] { 58 , 59 , 60 , 61 , 62 , 63 , 64 , 65 },
                                  new int[] { 66 , 67 , 68 , 69 , 70 , 71 , 72 , 73 },
                                  new int[] { 74 , 75 , 76 , 77 , 78 , 79 , 80 , 81 },

                                  new int[] { 90 , 91 , 92 , 93 , 94 , 95 , 96 , 97 },
                                  new int[] { 98 , 99 , 100, 101, 102, 103, 104, 105},
                                  new int[] { 106, 107, 108, 109, 110, 111, 112, 113},
                                  new int[] { 114, 115, 116, 117, 118, 119, 120, 121},

                                  new int[] { 122, 123, 124, 125, 126, 127, 128, 129},
                                  new int[] { 138, 139, 140, 141, 142, 143, 144, 145},
                                  new int[] { 146, 147, 148, 149, 150, 151, 152, 153},
                                  new int[] { 154, 155, 156, 157, 158, 159, 160, 161},

                                  new int[] { 162, 163, 164, 165, 166, 167, 168, 169},
                                  new int[] { 170, 171, 172, 173, 174, 175, 176, 177}};

            // Worked example: row 0 pairs with origin row 0, so id 1 maps to the array of 98 and
            // id 8 to that of 105; row 4 wraps back to origin row 0, so id 9 also maps to 98's
            // array, while row 9 (58..65) pairs with origin row 1 and maps 58 to 17's array.
            int index = 0;

            for (int i = 0; i < replacements.Length; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // The first id in a row that already has data ends that row, leaving its later
                    // columns untouched even if they are absent; the row 17..25 pairs with itself
                    // at index 1, so it stops here as soon as 17 is loaded.
                    if (data.ContainsKey(replacements[i][j]))
                        break;

                    // The origin id must already be in data or the indexer throws
                    // KeyNotFoundException; the alias gets the same array reference, not a copy.
                    data.Add(replacements[i][j], data[origin[index][j]]);
                }

                // index advances once per row, not per id, so the origin row depends only on the
                // row's position modulo 4.
                if (index == 3)
                    index = 0;
                else
                    index++;
            }
        }

        /// <summary>
        /// Builds a path with the literal placeholder %PLATFORM% left in place, e.g. "armors" gives
        /// "/Maneken/%PLATFORM%/armors.unity"; DeserializeFile and GetBundleName insert the real
        /// platform name instead.
        /// </summary>
        public string GenName(string name)
        {
			return string.Format("/Maneken/{0}/{1}.unity", "%PLATFORM%", name);
        }

        /// <summary>
        /// Produces a JSON object keyed by each id as a decimal string, each value a list of piece
        /// objects.
        /// </summary>
        public string Serialize(Dictionary<int, ArmorPeaceData[]> data)
        {
            Dictionary<string, object> ama = new Dictionary<string, object>();

            foreach (var key in data.Keys)
            {
                var list = new List<object>();
                foreach (var ap in data[key])
                {
                    var ar = new Dictionary<string, object>();
                    // String fields are written only when non-empty and sizes only when non-zero,
                    // so DeserializeFile leaves those fields null or 0 on read-back.
                    if (!String.IsNullOrEmpty(ap.bundle_url))
                        ar.Add("bundle", ap.bundle_url);
                    if (!String.IsNullOrEmpty(ap.sprite_name))
                        ar.Add("sprite", ap.sprite_name);
                    if (!String.IsNullOrEmpty(ap.sprite_subname))
                        ar.Add("sprite_sub", ap.sprite_subname);
                    if (ap.rect_width != 0)
                        ar.Add("width", ap.rect_width);
                    if (ap.rect_height != 0)
                        ar.Add("height", ap.rect_height);
                    // pos keeps only x and y in the x*y form that DeserializeFile splits on '*'.
                    // Invariant culture keeps the decimal point a dot, e.g. (1.5, -2) becomes
                    // "1.5*-2".
                    ar.Add("pos", String.Format(CultureInfo.InvariantCulture, "{0}*{1}", ap.pos.x, ap.pos.y));
                    // part_id is written even when null, unlike the optional fields above.
                    ar.Add("part_id", ap.part_id);

                    list.Add(ar);
                }
                ama.Add(key.ToString(), list);
            }

            var str = Json.Serialize(ama);
            // Output containing {} (which an empty data map produces) is logged as an error,
            // anything else as an ordinary log entry.
            if (str.Contains("{}"))
                Debug.LogError(Json.Serialize(ama));
            else
                Debug.Log(Json.Serialize(ama));


            return Json.Serialize(ama);
        }

        /// <summary>
        /// Merges the gender's files in the listed order. Merge overwrites, so for an id defined in
        /// several files the last file listed wins. A file that fails to load contributes nothing,
        /// and any other gender returns null.
        /// </summary>
        public Dictionary<int, ArmorPeaceData[]> Deserialize(String gender)
        {
            if (gender == "man")
            {
                Dictionary<int, ArmorPeaceData[]> full_data = new Dictionary<int, ArmorPeaceData[]>();

                var data1 = DeserializeFile("maneken/configs/manifest_armor_man_barbarian");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_militiaman");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_hunter");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_pathfinder");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_crossbowman");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_assassin");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_soldier");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_knight");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_legionary");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_inquisitor");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_paladin");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_punisher");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_conqueror");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_commander");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_warmaster");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_triumphant");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_sovereign");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_one");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_breaker");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_man_overlord");
                Merge(full_data, data1);

                return full_data;
            }
            else if (gender == "woman")
            {
                Dictionary<int, ArmorPeaceData[]> full_data = new Dictionary<int, ArmorPeaceData[]>();

                var data1 = DeserializeFile("maneken/configs/manifest_armor_woman_barbarian");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_militiaman");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_hunter");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_pathfinder");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_crossbowman");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_assassin");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_soldier");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_knight");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_legionary");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_inquisitor");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_paladin");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_punisher");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_conqueror");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_commander");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_warmaster");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_triumphant");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_sovereign");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_one");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_breaker");
                Merge(full_data, data1);
                data1 = DeserializeFile("maneken/configs/manifest_armor_woman_overlord");
                Merge(full_data, data1);

                return full_data;
            }
            return null;
        }

        /// <summary>
        /// Returns an empty map rather than null when the asset is missing or its text is not a
        /// JSON object.
        /// </summary>
        public Dictionary<int, ArmorPeaceData[]> DeserializeFile(String filename)
        {
            string putch = null;
            TextAsset ta_f_settings = Resources.Load<TextAsset>("maneken/configs/manifest");
            if (ta_f_settings != null)
            {
                // Scans every manifest line for the lowercase platform name followed by '='. The
                // loop has no break, so the last matching line wins, and only the text between the
                // first and second '=' is kept.
                string[] ff_data = ta_f_settings.text.Split('\n');
                foreach (string line in ff_data)
                {
                    if (line.StartsWith(GameCore.Tools.StringTools.GetPlatformName().ToLower() + "="))
                    {
                        string[] cuted = line.Split('=');
                        if (cuted.Length > 1)
                        {
                            // The path uses the platform name in its original case, although the
                            // match used lowercase.
                            putch = String.Format("/Maneken/{0}/{1}", GameCore.Tools.StringTools.GetPlatformName(), cuted[1]);
                        }
                    }
                }
            }
            Resources.UnloadAsset(ta_f_settings);

            // Without a manifest match, the path falls back to armors.unity under the platform
            // folder.
            if (putch == null)
                putch = String.Format("/Maneken/{0}/armors.unity", GameCore.Tools.StringTools.GetPlatformName());

            string data = null;
            TextAsset ta_data = Resources.Load<TextAsset>(filename);
            if (ta_data == null)
            {
                Debug.Log("configuration file not loaded for " + filename);
                return new Dictionary<int, ArmorPeaceData[]>();
            }
            data = ta_data.text;
            Resources.UnloadAsset(ta_data);

            var obj = Json.Deserialize(data) as Dictionary<string, object>;
            if (obj != null)
            {
                var ret = new Dictionary<int, ArmorPeaceData[]>();
                // Keys that are not integers and values that are not arrays are logged and
                // skipped; array elements that are not objects are skipped silently.
                foreach (var key in obj.Keys)
                {
                    int index = 0;
                    if (!int.TryParse(key, out index))
                    {
                        Debug.Log("key is not int");
                        continue;
                    }

                    var apd = obj[key] as List<object>;
                    if (apd == null)
                    {
                        Debug.Log("apd key is null");
                        continue;
                    }

                    List<ArmorPeaceData> list = new List<ArmorPeaceData>();
                    foreach (var elem in apd)
                    {
                        var item = elem as Dictionary<string, object>;
                        if (item == null)
                            continue;

                        ArmorPeaceData aps;
                        aps = new ArmorPeaceData();
                        // Every piece from this file gets the manifest path; a bundle key in the
                        // JSON is not read.
                        aps.bundle_url = putch;
                        
                        if (item.ContainsKey("sprite"))
                            aps.sprite_name = item["sprite"] as String;
                        else
                            aps.sprite_name = null;
                        if (item.ContainsKey("sprite_sub"))
                            aps.sprite_subname = item["sprite_sub"] as String;
                        else
                            aps.sprite_subname = null;

                        // pos must be a string holding two invariant-culture floats separated by
                        // '*', e.g. "12.5*-3" gives (12.5, -3, 0). Without pos the position stays
                        // at the origin.
                        if (item.ContainsKey("pos"))
                        {
                            string ss = item["pos"] as String;
                            string[] cuted = ss.Split('*');
                            aps.pos = new Vector3(float.Parse(cuted[0], CultureInfo.InvariantCulture),
                                                  float.Parse(cuted[1], CultureInfo.InvariantCulture), 0);
                        }
                        // The unboxing cast through long means width and height must be JSON
                        // integers; a fractional value is parsed as a double and the cast throws
                        // InvalidCastException.
                        if (item.ContainsKey("width"))
                            aps.rect_width = (int)(long)item["width"];
                        if (item.ContainsKey("height"))
                            aps.rect_height = (int)(long)item["height"];
                            
                        if (item.ContainsKey("part_id"))
                            aps.part_id = item["part_id"] as String;

                        list.Add(aps);
                    }
                    // Two keys that parse to the same int, such as "7" and "07", make Add throw
                    // ArgumentException.
                    ret.Add(index, list.ToArray());
                }
                return ret;
            }
            return new Dictionary<int, ArmorPeaceData[]>();
        }

        /// <summary>
        /// Copies each entry of data_new into data_old, replacing existing ids. The arrays are
        /// shared by reference, and data_new itself is not changed.
        /// </summary>
        public void Merge(Dictionary<int, ArmorPeaceData[]> data_old, Dictionary<int, ArmorPeaceData[]> data_new)
        {
            foreach (int key in data_new.Keys)
                data_old[key] = data_new[key];
        }

        /// <summary>
        /// Same manifest lookup as DeserializeFile, but returns null when no line matches instead
        /// of falling back to armors.unity.
        /// </summary>
        public static string GetBundleName()
        {
            string putch = null;
            TextAsset ta_f_settings = Resources.Load<TextAsset>("maneken/configs/manifest");
            if (ta_f_settings != null)
            {
                string[] ff_data = ta_f_settings.text.Split('\n');
                foreach (string line in ff_data)
                {
                    if (line.StartsWith(GameCore.Tools.StringTools.GetPlatformName().ToLower() + "="))
                    {
                        string[] cuted = line.Split('=');
                        if (cuted.Length > 1)
                        {
                            putch = String.Format("/Maneken/{0}/{1}", GameCore.Tools.StringTools.GetPlatformName(), cuted[1]);
                        }
                    }
                }
            }
            Resources.UnloadAsset(ta_f_settings);

            return putch;
        }
    }

}
