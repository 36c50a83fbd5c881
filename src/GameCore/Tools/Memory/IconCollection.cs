/*
 * Holds inspector-assigned UI sprites, colors and position tables, and static getters that turn
 * numeric ids into entries of those arrays. Most getters clamp an out-of-range id to the first or
 * last entry instead of throwing. The getters read the static instance that Awake assigns, so the
 * component must have woken before they are called. The separate inst property instead looks the
 * component up on ActionManager.Instance. Quest icons are loaded from Resources under
 * "QuestIcons/" paths and cached by path until UnloadQuestTypeSprite clears the cache.
 */
namespace GameCore.Tools.Memory {

    using UnityEngine;
    using System.Collections.Generic;
    using GameCore.Common;
    using GameCore.Data;

    /// <summary>
    /// ExecuteInEditMode makes Awake run in the editor too, so instance is assigned outside play
    /// mode as well.
    /// </summary>
    [ExecuteInEditMode]
    public class IconCollection : MonoBehaviour {

        #region protected variables

        /// <summary>
        /// Assigned by Awake and read by the static getters; only GetCommonSprite,
        /// GetTrophySmallIcon and the last branch of GetQuestTypeSprite check it for null.
        /// </summary>
        static IconCollection instance = null;

        #endregion

        #region public variables

        #region button styles

        static IconCollection instValue;
        /// <summary>
        /// Kept apart from instance: the component is fetched from ActionManager.Instance on first
        /// access and fetched again whenever the cached field compares equal to null.
        /// </summary>
        public static IconCollection inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.GetComponent<IconCollection>();
                }
                return instValue;
            }
        }

        public Sprite buttonMain;
        public Sprite buttonActive;
        public Sprite buttonMainAdditional;
        public Sprite buttonInactive;
        public Sprite buttonWrongDecision;
        public Sprite buttonDisable;

        public Color colorMain;
        public Color colorMainAdditional;
        public Color colorInactive;
        public Color colorWrongDecision;
        public Color colorDisable;
        public Color colorDisableIco;
        public Color[] clan_dragons_colors;

        public Sprite counterBg;
        public Color colorGold;
        public Color colorSilver;

        public Sprite goldIcon;
        public Sprite silverIcon;
        public Sprite expIcon;
        public Sprite heartIcon;
        public Sprite keyIcon;

        public Sprite sprTableBorder;
        public Sprite sprTableTitle;
        public Sprite sprTableClose;
        public Sprite sprTableCloseBg;
        public Color colorTableTitle;

        public Sprite sprGenderMenOnline;
        public Sprite sprGenderMenOffline;
        public Sprite sprGenderWomenOnline;
        public Sprite sprGenderWomenOffline;

        /// <summary>
        /// Indexing differs per array: quality_sprites and boss_sprites are read with id - 1, while
        /// rune_sprites and clan_herb_sprites are read with id as is.
        /// </summary>
        public Sprite[] quality_sprites;
        public Sprite[] rune_sprites;
        public Sprite[] boss_sprites;
        public Sprite[] common_sprites;
        public Sprite[] trophy_small_list;
        public Sprite[] clan_herb_sprites;
        public Sprite[] clan_rang_icons;
        public Sprite[] clan_dragons_icons;

        /// <summary>
        /// Paired by index with v2PromoSalePos, and both are read with the same 1-based id.
        /// </summary>
        public Sprite[] sprPromoSaleIcons;
        public Vector2[] v2PromoSalePos;

        #endregion

        #endregion

        #region protected functions


        #region unity function

        /// <summary>
        /// called in awake timing.
        /// </summary>
        void Awake() {
            instance = this;
        }
        #endregion

        #endregion //protected functions

        #region public functions.

        /// <summary>
        /// Ids are 1-based: id is decremented, then clamped into [0, Length - 1]. For example, with
        /// 3 icons, id 0 reads index 0 and id 5 reads index 2. A warning is logged on every call.
        /// </summary>
        public static Sprite GetPromoSaleIcon(int id)
        {
            Debug.LogWarning("GetPromoSaleIcon = " + id);
            id--;
            if (id < 0) id = 0;
            else
                if (id >= instance.sprPromoSaleIcons.Length) id = instance.sprPromoSaleIcons.Length - 1;
            return instance.sprPromoSaleIcons[id];
        }

        /// <summary>
        /// The clamp is checked against both array lengths, so the index stays valid for the
        /// shorter one. For example, with 3 icons and 2 positions, id 4 becomes 3, then 2, then 1.
        /// The stored x and y become a Vector3 with z left at 0.
        /// </summary>
        public static Vector3 GetPromoSaleIconPos(int id)
        {
            id--;
            if (id < 0) id = 0;
            else
            {
                if (id >= instance.sprPromoSaleIcons.Length) id = instance.sprPromoSaleIcons.Length - 1;
                if (id >= instance.v2PromoSalePos.Length) id = instance.v2PromoSalePos.Length - 1;
            }
            return Vector3.right * instance.v2PromoSalePos[id].x + Vector3.up * instance.v2PromoSalePos[id].y;
        }

        /// <summary>
        /// Goes through the armor icon pool on ActionManager.Instance and does not use instance.
        /// </summary>
        public static Sprite GetItemSprite(int id) {
            return ActionManager.Instance.GetComponent<FENNOVO_Armor_icons_pool>().Get_armor_icon(id);
        }

        /// <summary>
        /// Valid ids are 1 to Length; any other id, such as 0 or Length + 1, falls back to the
        /// first sprite.
        /// </summary>
        public static Sprite GetQualitySprite(int id) {
            if ((id >= 1) && (id < instance.quality_sprites.Length + 1))
                return instance.quality_sprites[id - 1];
            else
                return instance.quality_sprites[0];
        }

        /// <summary>
        /// Ids are 0-based here, and anything out of range falls back to index 0.
        /// </summary>
        public static Sprite GetRuneSprite(int id) {
            if ((id >= 0) && (id < instance.rune_sprites.Length)) {
                return instance.rune_sprites[id];
            }
            else {
                return instance.rune_sprites[0];
            }
        }

        /// <summary>
        /// The id is clamped into [1, Length] before 1 is subtracted. For example, with 8 sprites,
        /// id 12 becomes 8 and reads index 7, and id -3 reads index 0.
        /// </summary>
        public static Sprite GetBossIcon(int id) {
            if (id <= 0) id = 1;
            if (id > instance.boss_sprites.Length) id = instance.boss_sprites.Length;
            return instance.boss_sprites[id - 1];
        }

        /// <summary>
        /// The integer value of each member is its index into common_sprites: exp 0, silver 1, item
        /// 2.
        /// </summary>
        public enum CommonSprite {
            exp,
            silver,
            item,
        }

        /// <summary>
        /// Returns null instead of throwing when there is no instance or the index is outside
        /// common_sprites.
        /// </summary>
        public static Sprite GetCommonSprite(CommonSprite id) {
            if ((instance != null) && (id >= 0) && ((int)id < instance.common_sprites.Length)) {
                return instance.common_sprites[(int)id];
            }

            return null;
        }

        /// <summary>
        /// Ids are 0-based and clamped at both ends.
        /// </summary>
        public static Sprite GetClanHerb(int id) {
            if (id <= 0) return instance.clan_herb_sprites[0];
            if (id >= instance.clan_herb_sprites.Length) return instance.clan_herb_sprites[instance.clan_herb_sprites.Length - 1];
            return instance.clan_herb_sprites[id];
        }

        /// <summary>
        /// Ids are 1-based; only the upper end is clamped, so any id past the list returns the last
        /// entry. Returns null when there is no instance.
        /// </summary>
        public static Sprite GetTrophySmallIcon(int id) {
            id--;
            if (instance != null)
                return ((id < instance.trophy_small_list.Length) ? instance.trophy_small_list[id] : instance.trophy_small_list[instance.trophy_small_list.Length - 1]);
            else
                return null;
        }

        //keep quest icons' cache
        static List<Texture> L_quest_textures = new List<Texture>();
        /// <summary>
        /// Keyed by the full resource path. A null result from Resources.Load is stored as well, so
        /// a missing icon is not looked up again until the cache is cleared. L_quest_textures keeps
        /// the textures of the sprites that did load.
        /// </summary>
        static Dictionary<string, Sprite> D_quest_sprites = new Dictionary<string, Sprite>();

        /// <summary>
        /// Builds a path under "QuestIcons/" in one of three ways. An id from 1000 to 1999 is
        /// appended directly. An id of 2000 or more becomes "boss_" plus id % 1000, so 2003 gives
        /// "QuestIcons/boss_3". Smaller ids are remapped first and then named as described below.
        /// </summary>
        public static Sprite GetQuestTypeSprite(int id, int chapter_id)
        {
            Sprite spr = null;
            string fn = "QuestIcons/";

            if ((id >= 1000) && (id < 2000))
            {
                fn += id.ToString();

                if (D_quest_sprites.ContainsKey(fn))
                {
                    spr = D_quest_sprites[fn];
                }
                else
                {
                    spr = Resources.Load<Sprite>(fn);

                    D_quest_sprites.Add(fn, spr);

                    if (spr != null)
                    {
                        L_quest_textures.Add(spr.texture);
                    }
                }

                return spr;

            }
            else
            if (id >= 2000)
            {
                fn += "boss_" + (id % 1000);

                if (D_quest_sprites.ContainsKey(fn))
                {
                    spr = D_quest_sprites[fn];
                }
                else
                {
                    spr = Resources.Load<Sprite>(fn);

                    D_quest_sprites.Add(fn, spr);

                    if (spr != null)
                    {
                        L_quest_textures.Add(spr.texture);
                    }
                }

                return spr;
            }

            // These checks run in sequence. 26 to 28 collapse onto 7 before 29 to 31 move to 26 to
            // 28, so 29 ends at 26 and is not sent on to 7.
            if (id == 26) id = 7;
            if (id == 27) id = 7;
            if (id == 28) id = 7;

            if (id == 29) id = 26;
            if (id == 30) id = 27;
            if (id == 31) id = 28;

            // Remaps a few ids onto QuestObjective members; the resulting integer becomes the file
            // name or selects the boss branch.
            if (id == 1) id = (int)QuestObjective.loot;
            if (id == 13) id = (int)QuestObjective.portal;
            if (id == 19) id = (int)QuestObjective.portal;
            if (id == 20) id = (int)QuestObjective.wave;
            if (id == 21) id = (int)QuestObjective.portal;
            if (id == 23) id = (int)QuestObjective.portal;
            if (id == 38) id = (int)QuestObjective.boss_5;


            // Without an instance, small ids return null and load nothing.
            if (instance != null)
            {

                // Boss and aura both use the "boss_" prefix. Boss appends chapter_id * 4, so
                // chapter 2 gives "boss_8".
                if (id == (int)QuestObjective.boss || id == (int)QuestObjective.aura)
                {
                    fn += "boss_";
                    if (id == (int)QuestObjective.aura)
                    {
                        // Aura uses the player's lair capped at chapter_id * 4 - 1, and it is
                        // forced to that cap when the player's chapter is below chapter_id. For
                        // chapter 2: lair 9 gives boss_7; lair 5 with the player in chapter 1
                        // gives boss_7; lair 5 with the player in chapter 2 gives boss_5.
                        int bl = Player.lair_id;
                        if (bl >= chapter_id * 4)
                        {
                            bl = chapter_id * 4 - 1;
                        }
                        else
                        {
                            if (Player.chapter_id < chapter_id) bl = chapter_id * 4 - 1;
                        }
                        fn += bl.ToString();
                    }
                    else
                        if (id == (int)QuestObjective.boss) fn += (chapter_id * 4).ToString();
                }
                else
                {
                    fn += id.ToString();
                }

                if (D_quest_sprites.ContainsKey(fn))
                {
                    spr = D_quest_sprites[fn];
                }
                else
                {
                    spr = Resources.Load<Sprite>(fn);

                    D_quest_sprites.Add(fn, spr);

                    if (spr != null)
                    {
                        L_quest_textures.Add(spr.texture);
                    }
                }
            }

            return spr;
        }

        /// <summary>
        /// Filled on the first call to GetClanQuestTypeSprite and kept for the rest of the run.
        /// </summary>
        static Dictionary<int, int> QuestIdConversionTable = null;

        /// <summary>
        /// Maps clan quest ids 1 to 8 onto quest icon numbers; any other id uses 0 and loads
        /// "QuestIcons/0". The number is appended directly, so id 4 loads "QuestIcons/2001", not a
        /// boss_ path. The lookup shares the quest sprite cache.
        /// </summary>
        public static Sprite GetClanQuestTypeSprite(int id)
        {
            if (QuestIdConversionTable == null)
            {
                QuestIdConversionTable = new Dictionary<int, int>();
                QuestIdConversionTable.Add(1, 1002);
                QuestIdConversionTable.Add(2, 1001);
                QuestIdConversionTable.Add(3, 1007);
                QuestIdConversionTable.Add(4, 2001);
                QuestIdConversionTable.Add(5, 9);
                QuestIdConversionTable.Add(6, 17);
                QuestIdConversionTable.Add(7, 1004);
                QuestIdConversionTable.Add(8, 2002);
            }

            Sprite spr = null;
            string fn = "QuestIcons/";
            int realId = 0;
            if (QuestIdConversionTable.ContainsKey(id))
                realId = QuestIdConversionTable[id];

            fn += realId.ToString();
            if (D_quest_sprites.ContainsKey(fn))
            {
                spr = D_quest_sprites[fn];
            }
            else
            {
                spr = Resources.Load<Sprite>(fn);
                D_quest_sprites.Add(fn, spr);
                if (spr != null)
                {
                    L_quest_textures.Add(spr.texture);
                }
            }
            return spr;
        }

        /// <summary>
        /// Drops only the references held in the two caches, so the next quest icon request loads
        /// again through Resources.Load.
        /// </summary>
        static public void UnloadQuestTypeSprite()
        {
            D_quest_sprites.Clear();
            L_quest_textures.Clear();
        }

        #endregion
    }
} // namespace
