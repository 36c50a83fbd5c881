/*
 * Turns armor item ids into a set id and a place inside that set, then loads the matching icon
 * from Resources as a sprite. Icons are kept in a 60-slot ring cache and full-set pictures in a
 * 5-slot one; reusing a slot unloads the old texture. Get_armor_icon and Get_armor_quality decode
 * ids the same way through IDtoItem. Set_ready turns unknown set ids into 1 before any path is
 * built. Get_armor_icon_color puts the icon and a border tinted by quality on a UI2DSprite.
 */
using System;
using UnityEngine;
using GameCore;
using GameCore.Data;
 
namespace GameCore.Tools.Memory
{
    /// <summary>
    /// общий инструмент работы с иконками от брони 
    /// </summary>
    public class FENNOVO_Armor_icons_pool:MonoBehaviour
    {
	    /// <summary>
	    /// Icon cache entry, matched on both set_id and place.
	    /// </summary>
	    public class Icons
	    {
	        public int set_id;
	        public int place;
	        public Sprite Spr;
	    }

        /// <summary>
        /// Full-set picture cache entry, matched on both id and gender.
        /// </summary>
        public class Sets
        {
            public int gender;
            public int id;
            public Sprite Spr;
        }

        /// <summary>
        /// Assigned to the Border child by Get_armor_icon_color.
        /// </summary>
        public Sprite Spr_border;
        /// <summary>
        /// In IDtoItem results, x holds the set id, with 0 meaning no match, and y holds the place
        /// counted from 1.
        /// </summary>
        public class Vector2_int{
            public int x;
            public int y;
            public Vector2_int(int x_new, int y_new)
            {
                x = x_new;
                y = y_new;
            }
        }
	    const int Max_icons = 60;
        const int Max_full_sets = 5;
		int icons_stepper;
        int sets_stepper;
	    Icons[] icons_list = new Icons[Max_icons];
        Sets[] sets_list = new Sets[Max_full_sets];

        /// <summary>
        /// On a cache miss, loads Armors_icons/Set_&lt;id&gt;/Full, adding the _2 suffix when
        /// gender is 1, and that gender also flips the sprite horizontally.
        /// </summary>
        public void Get_full_set(UI2DSprite spr, int id, int gender)
        {
            Sprite _spr = null;
            id = Set_ready(id);
            for (int i =0; i< Max_full_sets; i++)
            {
                if (sets_list[i] == null) continue;
                if (sets_list[i].Spr == null) continue;
                if (sets_list[i].id == id && sets_list[i].gender == gender)
                    _spr = sets_list[i].Spr;
            }
            if (_spr == null)
            {
                // The stepper moves on before the sprite is read back, so the slot being filled is
                // remembered here.
                int tmp_stepper = sets_stepper;
                string name = "Armors_icons/Set_" + id.ToString() + "/Full" + ((gender == 1) ? "_2" : "");
                if (sets_list[sets_stepper] == null) sets_list[sets_stepper] = new Sets();
                Texture2D myTexture =(Texture2D)Resources.Load(name);
                if (sets_list[sets_stepper].Spr != null) Resources.UnloadAsset(sets_list[sets_stepper].Spr.texture);
                sets_list[sets_stepper].Spr = null;
                sets_list[sets_stepper].Spr = Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), Vector2.zero);
                sets_list[sets_stepper].id = id;
                sets_list[sets_stepper].gender = gender;
                sets_stepper++;
                if (sets_stepper == Max_full_sets) sets_stepper = 0;
                _spr = sets_list[tmp_stepper].Spr;
            }
            spr.sprite2D = _spr;
            spr.flip = (gender == 1) ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;

        }

        /// <summary>
        /// Default fallback is -1, which means none, and return_null is false.
        /// </summary>
        public Sprite Get_armor_icon(int id) { return Get_armor_icon(id, -1, false); }  
        public Sprite Get_armor_icon(int id, int default_place) { return Get_armor_icon(id, default_place, false); }
        public Sprite Get_armor_icon(int id, bool return_null) { return Get_armor_icon(id, -1, return_null); }
        /// <summary>
        /// Tries each set's block of 8 ids in turn. For example, id 35 misses sets 1 to 3, and in
        /// set 5 (ids 34 to 41) gives set 5, place 2. Set 4 is not tried, so ids 26 to 33 and ids
        /// above 169 match nothing.
        /// </summary>
        public Sprite Get_armor_icon(int id, int default_place, bool return_null)
        {
            int set_id = 1;
            int place = 1;
            Vector2_int tmp = new Vector2_int(0, 0);
            tmp = IDtoItem(id, 1, 1);
            if (tmp.x == 0) tmp = IDtoItem(id, 2, 9);
            if (tmp.x == 0) tmp = IDtoItem(id, 3, 17);
            if (tmp.x == 0) tmp = IDtoItem(id, 5, 34);
            if (tmp.x == 0) tmp = IDtoItem(id, 6, 42);
            if (tmp.x == 0) tmp = IDtoItem(id, 7, 50);
            if (tmp.x == 0) tmp = IDtoItem(id, 8, 58);
            if (tmp.x == 0) tmp = IDtoItem(id, 9, 66);
            if (tmp.x == 0) tmp = IDtoItem(id, 10, 74);
            if (tmp.x == 0) tmp = IDtoItem(id, 11, 82);
            if (tmp.x == 0) tmp = IDtoItem(id, 12, 90);
			if (tmp.x == 0) tmp = IDtoItem(id, 13, 98);
			if (tmp.x == 0) tmp = IDtoItem(id, 14, 106);
			if (tmp.x == 0) tmp = IDtoItem(id, 15, 114);
			if (tmp.x == 0) tmp = IDtoItem(id, 16, 122);
			if (tmp.x == 0) tmp = IDtoItem(id, 17, 130);
			if (tmp.x == 0) tmp = IDtoItem(id, 18, 138);
			if (tmp.x == 0) tmp = IDtoItem(id, 19, 146);
			if (tmp.x == 0) tmp = IDtoItem(id, 20, 154);
			if (tmp.x == 0) tmp = IDtoItem(id, 21, 162);
			// default_place is decoded as an id in set 1, so only values 1 to 8 give a match.
			if ((tmp.x == 0)&&(default_place>0))
            {
                id =default_place;
                tmp = IDtoItem(id, 1, 1);
            }
            // Without return_null, an unmatched id loads set 1, place 1.
            if ((tmp.x == 0)&& return_null) return null;
            if (tmp.x != 0)
            {
                set_id = tmp.x;
                place = tmp.y;
            }
            return Load_armor_icon(set_id, place);
        }

		/// <summary>
		/// set_id -1 loads from the OtherItems folder by place; any other unknown set is turned
		/// into 1 first.
		/// </summary>
		public Sprite Load_armor_icon(int set_id, int place)
		{
			set_id = Set_ready(set_id);
			for (int i =0; i< Max_icons; i++) {
				if (icons_list[i] == null) continue;
				if (icons_list[i].Spr == null) continue;
				if (icons_list[i].set_id == set_id && icons_list[i].place == place) {
					return icons_list[i].Spr;
				}
			}
		        int tmp_stepper = icons_stepper;
		        string name = null;
		        if (set_id == -1)
		        {
		            name = "Armors_icons/OtherItems/Item_" + place.ToString();
		        }
		        else
		        {
		            name = "Armors_icons/Set_" + set_id.ToString() + "/Item_" + place.ToString();
		        }

		        if (icons_list[icons_stepper] == null) icons_list[icons_stepper] = new Icons();
                Texture2D myTexture = (Texture2D)Resources.Load(name);
                // The evicted sprite's texture is unloaded before the slot gets the new sprite.
                if (icons_list[icons_stepper].Spr != null) Resources.UnloadAsset(icons_list[icons_stepper].Spr.texture);
                icons_list[icons_stepper].Spr = Sprite.Create(myTexture, new Rect(0, 0, myTexture.width, myTexture.height), Vector2.zero);
				icons_list[icons_stepper].set_id = set_id;
				icons_list[icons_stepper].place = place;
				icons_stepper++;
				if (icons_stepper == Max_icons) icons_stepper = 0;
				return icons_list[tmp_stepper].Spr;
		}

        /// <summary>
        /// Decodes the id like Get_armor_icon but with no fallback, then groups set ids into
        /// qualities 1 to 5. For example, id 35 decodes to set 5, which gives quality 4; an
        /// unmatched id gives 0.
        /// </summary>
        public int Get_armor_quality(int id, int default_place)
        {
            Vector2_int tmp = new Vector2_int(0, 0);
            tmp = IDtoItem(id, 1, 1);
            if (tmp.x == 0) tmp = IDtoItem(id, 2, 9);
            if (tmp.x == 0) tmp = IDtoItem(id, 3, 17);
            if (tmp.x == 0) tmp = IDtoItem(id, 5, 34);
            if (tmp.x == 0) tmp = IDtoItem(id, 6, 42);
            if (tmp.x == 0) tmp = IDtoItem(id, 7, 50);
            if (tmp.x == 0) tmp = IDtoItem(id, 8, 58);
            if (tmp.x == 0) tmp = IDtoItem(id, 9, 66);
            if (tmp.x == 0) tmp = IDtoItem(id, 10, 74);
            if (tmp.x == 0) tmp = IDtoItem(id, 11, 82);
            if (tmp.x == 0) tmp = IDtoItem(id, 12, 90);
            if (tmp.x == 0) tmp = IDtoItem(id, 13, 98);
            if (tmp.x == 0) tmp = IDtoItem(id, 14, 106);
            if (tmp.x == 0) tmp = IDtoItem(id, 15, 114);
            if (tmp.x == 0) tmp = IDtoItem(id, 16, 122);
            if (tmp.x == 0) tmp = IDtoItem(id, 17, 130);
            if (tmp.x == 0) tmp = IDtoItem(id, 18, 138);
            if (tmp.x == 0) tmp = IDtoItem(id, 19, 146);
            if (tmp.x == 0) tmp = IDtoItem(id, 20, 154);
            if (tmp.x == 0) tmp = IDtoItem(id, 21, 162);

            switch (tmp.x)
            {
                case 1:
                case 6:
                case 11:
                case 17:
                    return 1; 
                case 2:
                case 7:
                case 12:
                case 18:
                    return 2; 
                case 3:
                case 8:
                case 13:
                case 19:
                    return 3; 
                case 5:
                case 14:
                case 15:
                case 20:
                    return 4; 
                case 9:
                case 10:
                case 16:
                case 21:
                    return 5;
                default: return 0;
            }
        }

        public void Get_armor_icon_color(UI2DSprite Spr2D, int id, int default_place, bool is_return_null)
        {
            Spr2D.sprite2D = Get_armor_icon(id, default_place, is_return_null);
            int quality = Get_armor_quality(id, default_place);
            // An unmatched id is coloured like quality 1.
            if (quality == 0) quality = 1;
            // The border is found by the child name Border; without that child only the icon is
            // set.
            if (Spr2D.transform.Find("Border") != null)
            {
                if (quality>0)
                {
                    Spr2D.transform.Find("Border").GetComponent<UI2DSprite>().sprite2D = Spr_border;
                    Spr2D.transform.Find("Border").GetComponent<UI2DSprite>().color = StringTools.GetRarityColor(quality);
                }
                else { Spr2D.transform.Find("Border").GetComponent<UI2DSprite>().sprite2D = null; }
            }
        }

        Vector2_int IDtoItem(int id, int set_id, int item_id_min)
        {
            // For set 3, ids above 19 are moved down by one, so ids 19 and 20 both give place 3
            // and the block runs from 17 to 25.
            if (set_id == 3 && id > 19) id--;        
                    Vector2_int tmp = new Vector2_int(0, 0);
                    // Each set covers 8 ids in a row starting at item_id_min; place is the offset
                    // plus 1, so id 9 in set 2 gives place 1.
                    if (id >= item_id_min && id < item_id_min + 8)
                    {
                        tmp.x = set_id;
                        tmp.y = id - item_id_min + 1;
                    }
                    return tmp;
        }
    

       /// <summary>
       /// Keeps only the listed set ids, and -1 for OtherItems; anything else, 0 and 4 included,
       /// becomes set 1.
       /// </summary>
       private int Set_ready(int set_id){
		if( set_id != 1 
			&& set_id != 6 
			&& set_id != 11 
			&& set_id != 17
			
			&& set_id != 2
			&& set_id != 7
			&& set_id != 12
			&& set_id != 18
			
			&& set_id != 3
			&& set_id != 8
			&& set_id != 13
			&& set_id != 14
			&& set_id != 19
			
			&& set_id != -1
            
            && set_id != 9
            && set_id != 5
			&& set_id != 10
			
			&& set_id != 15
			&& set_id != 16
			&& set_id != 20
			&& set_id != 21
			) return 1;
		    return set_id;
        }
    }
}
