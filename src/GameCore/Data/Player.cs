/*
 * Keeps the signed-in player's state in static fields and properties shared by the client: session
 * values, currencies, stats, UI highlight flags, lair and chapter progress, chests and countdown
 * timers. Each countdown pairs a duration in seconds with the DateTime it was started.
 * GetDeltatTime turns that pair into the seconds still left, so a timer reads 0 until its setter
 * runs. Stat, resource, level and avatar setters raise Is_update_panel. Several values live in
 * PlayerPrefs under keys ending in player_id, so player_id must be set before they are used.
 * ResetPlayer clears part of this state.
 */
using System;
using GameCore.Common;
using GameCore.UI.CommonPanel;
using GameCore.UI;
using I2.Loc;
using MiniJSON;
using System.Text;
using UnityEngine;
using GameCore.Tools;

namespace GameCore.Data
{
    public class Player
    {
        public const float ActionMinDelay = 0.5f;

        public static string player_name;
        public static long gold;        
        public static long silver;
        public static long keys;
        public static int diamond;

		/// <summary>
		/// Suffix of the per-player PlayerPrefs keys used by isInMaze and the social token
		/// properties; while it is 0, all of those read and write the same keys.
		/// </summary>
		public static int player_id            = 0;

        public static int VKontakte_id         = 0;
		public static int clan_id              = 0;
        public static int rights               = 0;
        public static int strength;
        public static int health;
        public static int defense;
        public static string str_avatar_value;

        // Highlights
        public static bool highlight_shop_all     = false;
        public static bool highlight_premium      = false;
        public static bool highlight_train        = false;
        public static bool highlight_blacksmith   = false;
		public static bool highlight_ability      = false;
        public static bool highlight_runes        = false;
        public static bool highlight_cloth_all    = false;
        public static bool highlight_amulet       = false;
        public static bool highlight_profile      = false;
        public static bool highlight_clan         = false;
        public static bool highlight_invation     = false;
        public static bool isCanUpgradeAmuletOnArena = false;
        public static bool highlight_chest        = false;
        public static int  highlight_chest_num    = 0;
        public static bool is_level_up            = false;
        public static int  level_up_gold          = 0;
        public static int  level_up_level         = 0;
        public static bool is_chapter_trophy      = false;

        public static int level;
        public static int exp_progress;
        public static int gender                  = 0;
        /// <summary>
        /// Raised to true by SetPlayerStats, SetPlayerResourses, SetPlayerLevel and
        /// SetPlayerAvatar; this class never sets it back to false.
        /// </summary>
        public static bool Is_update_panel        = false;
        public static string session_id;
        public static string phpsessid;
        public static int user_id;
        public static string user_hash;
        public static string ping;
        /// <summary>
        /// Raw lair progress. It may exceed lair_id_max, so the get_lair_id properties clamp it,
        /// while chapter_id and boss_attack_sound read it directly.
        /// </summary>
        public static int lair_id                 = 0;        
        /// <summary>
        /// Self-contained countdowns started by assigning their cooldown property; cooldownTravel
        /// is also what GetTestCooldaownData prints.
        /// </summary>
        public static CoolDown cooldownLair       = new CoolDown();
        public static CoolDown cooldownTravel     = new CoolDown();        

        /// <summary>
        /// DateTime.MinValue marks a timer that was never started, and GetDeltatTime returns 0 for
        /// it.
        /// </summary>
        private static System.DateTime timeDragon = System.DateTime.MinValue;
        private static int    timerDragon;
        public static int cooldownDragon
        {
            get
            {
                return GetDeltatTime(timerDragon, timeDragon);
            }
        }
        /// <summary>
        /// Starts the dragon countdown from the current moment; cooldownDragon then drops by one
        /// per elapsed second until it reaches 0.
        /// </summary>
        public static void SetTimerDragon(int timeSeconds)
        {
            timerDragon = timeSeconds;
            timeDragon = System.DateTime.Now;
        }

        /// <summary>
        /// Reached by number through ChestNumber and filled by UpdateChests: 1 is chestDailyGift, 2
        /// is chestUndeground and 3 is chestNewbe.
        /// </summary>
        public static ChestStatus chestUndeground = new ChestStatus();
        public static ChestStatus chestNewbe      = new ChestStatus();
        public static ChestStatus chestDailyGift  = new ChestStatus();

        /// <summary>
        /// Same countdown scheme as the dragon timer above, with its own pair of fields and setter.
        /// </summary>
        private static System.DateTime timeOpenDragon = System.DateTime.MinValue;
        private static int    timerOpenDragon;
        public static int openDragon
        {
            get
            {
                return GetDeltatTime(timerOpenDragon, timeOpenDragon);
            }
        }
        public static void SetTimerOpenDragon(int timeSeconds)
        {
            timerOpenDragon = timeSeconds;
            timeOpenDragon = System.DateTime.Now;
        }

        public static bool is_clan_members_limit  = false;
        public static int clan_members_limit      = 0;        
        /// <summary>
        /// Серебро клана
        /// </summary>
        public static int clan_silver = 0;
        /// <summary>
        /// Золото клана
        /// </summary>
        public static int clan_gold = 0;
        /// <summary>
        /// Алмазы клана
        /// </summary>        
        public static int clan_diamond = 0;

        public static int dragonId                = 0;
        public static string dragonName           = string.Empty;
        public static int dragonHp                = 0;
        public static int dragonHpMax             = 0;
        public static string str_avatar
        {
            get
            {
                return str_avatar_value;
            }
            set
            {
                // The panel is told to refresh only when the avatar string actually changes. The
                // setter assumes the CommonPanels object of the current ActionManager state
                // carries a UICommonPanel.
                if (str_avatar_value != value)
                {
                    str_avatar_value = value;
                    ActionManager.Instance.State.CommonPanels.GetComponent<UICommonPanel>().UpdatePlayerAvatar();
                }
            }
        }

        private static System.DateTime timeArena = System.DateTime.MinValue;
        private static int timerArena;
        public static int cooldownArena
        {
            get
            {
                return GetDeltatTime(timerArena, timeArena);
            }
        }
        /// <summary>
        /// First restarts the all-arena timer with the same seconds, so both cooldowns begin equal;
        /// calling SetTimerArenaAll alone leaves the arena timer as it was.
        /// </summary>
        public static void SetTimerArena(int timeSeconds)
        {
            SetTimerArenaAll(timeSeconds);

            timerArena = timeSeconds;
            timeArena = System.DateTime.Now;
        }

        private static System.DateTime timeArenaAll = System.DateTime.MinValue;
        private static int timerArenaAll;
        public static int cooldownArenaAll
        {
            get
            {
                return GetDeltatTime(timerArenaAll, timeArenaAll);
            }
        }
        public static void SetTimerArenaAll(int timeSeconds)
        {
            timerArenaAll = timeSeconds;
            timeArenaAll = System.DateTime.Now;
        }

        /// <summary>
        /// -1 means not read yet. The first App_version read copies
        /// ActionManager.Instance.versScenes, and later reads return that cached number even if
        /// versScenes changes.
        /// </summary>
        private static int App_version_num        = -1;
	    public static int App_version 
		{
			get
			{
				if (App_version_num == -1)
				{
					App_version_num = ActionManager.Instance.versScenes;
				}
				return App_version_num;
			}
		}

        /// <summary>
        /// Reads id, hash and sid from the auth object and also writes them to PlayerPrefs. The
        /// stored "phpsessid" key is what GetPlayerLevel checks to decide whether a session was
        /// ever saved.
        /// </summary>
        public static void InitAuthInfo( JSONObject auth_info )
        {
            user_id   = auth_info.GetInt("id");
            user_hash = auth_info.GetString("hash");
            phpsessid = auth_info.GetString("sid");

            PlayerPrefs.SetString("phpsessid", phpsessid);
            PlayerPrefs.SetString("auth_hash", user_hash);
            PlayerPrefs.SetInt("auth_id",user_id);
        }

        /// <summary>
        /// The parameters health and defense shadow the static fields, so the Player. prefix is
        /// needed for the assignments to reach the fields.
        /// </summary>
        public static void SetPlayerStats( int power, int health, int defense )
        {
            Player.strength = power;
            Player.health = health;
            Player.defense = defense;
            Player.Is_update_panel = true;
        }

        /// <summary>
        /// The int keys argument is widened into the long keys field.
        /// </summary>
        public static void SetPlayerResourses(long gold, long silver, int keys)
        {
            Player.gold = gold;
            Player.silver = silver;
            Player.keys = keys;
            Player.Is_update_panel = true;
        }

        /// <summary>
        /// Stored as 1 or 0 under a key ending in player_id; it reads false when that key is
        /// missing.
        /// </summary>
        public static bool isInMaze
        {
            get
            {
                return PlayerPrefs.GetInt("labirintEntered_" + Player.player_id, 0) == 1;
            }
            set
            {
                if (value)
                {
                    PlayerPrefs.SetInt("labirintEntered_" + Player.player_id, 1);
                }
                else
                {
                    PlayerPrefs.SetInt("labirintEntered_" + Player.player_id, 0);
                }
            }
        }

        /// <summary>
        /// The getter returns an empty string when nothing is stored. Assigning null deletes the
        /// key, while any other value, including an empty string, is written as given; the Facebook
        /// and Odnoklassniki properties below follow the same rule.
        /// </summary>
        public static string social_VkontakteToken
        {
            get
            {
                return PlayerPrefs.GetString("social_VkontakteToken_" + Player.player_id, string.Empty);
            }
            set
            {
                if(value == null)
                {
                    PlayerPrefs.DeleteKey("social_VkontakteToken_" + Player.player_id);
                }
                else
                {
                    PlayerPrefs.SetString("social_VkontakteToken_" + Player.player_id, value);
                }
            }
        }

        public static string social_FacebookToken
        {
            get
            {
                return PlayerPrefs.GetString("social_FacebookToken_" + Player.player_id, string.Empty);
            }
            set
            {
                if (value == null)
                {
                    PlayerPrefs.DeleteKey("social_FacebookToken_" + Player.player_id);
                }
                else
                {
                    PlayerPrefs.SetString("social_FacebookToken_" + Player.player_id, value);
                }
            }
        }

        public static string social_OdnoklassnikiToken
        {
            get
            {
                return PlayerPrefs.GetString("social_OdnoklassnikiToken_" + Player.player_id, string.Empty);
            }
            set
            {
                if (value == null)
                {
                    PlayerPrefs.DeleteKey("social_OdnoklassnikiToken_" + Player.player_id);
                }
                else
                {
                    PlayerPrefs.SetString("social_OdnoklassnikiToken_" + Player.player_id, value);
                }
            }
        }

        /// <summary>
        /// Here both null and an empty string delete the key, and reading returns an empty string
        /// when the key is absent.
        /// </summary>
        public static string AuthMethod
        {
            get
            {
                if (PlayerPrefs.HasKey("pref_auth_method"))
                {
                    return PlayerPrefs.GetString("pref_auth_method");
                }
                return string.Empty;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    PlayerPrefs.DeleteKey("pref_auth_method");
                }
                else
                {
                    PlayerPrefs.SetString("pref_auth_method", value);
                }
            }
        }

        /// <summary>
        /// Besides storing level and progress, this clears the panel's IsShownExpBarChange flag and
        /// saves the level under PlayerLevelInt, which GetPlayerLevel reads.
        /// </summary>
        public static void SetPlayerLevel(int level, int exp_progress)
        {
            Player.level = level;
            Player.exp_progress = exp_progress;
            ActionManager.Instance.State.GetSceneComponent<UICommonPanel>().IsShownExpBarChange = false;
            Player.Is_update_panel = true;

			// A missing key counts as level 0, and the key is rewritten only when the stored level
			// differs from the new one.
			int level_old = PlayerPrefs.HasKey("PlayerLevelInt") ? PlayerPrefs.GetInt("PlayerLevelInt") : 0;
			if (level_old != level)
			{
				PlayerPrefs.SetInt("PlayerLevelInt", level);
			}
        }

        /// <summary>
        /// Returns 0 when InitAuthInfo never stored a session id, and the saved level when one
        /// exists. It returns 10 when a session is stored but SetPlayerLevel has not saved a level.
        /// </summary>
        public static int GetPlayerLevel()
        {
            if (!PlayerPrefs.HasKey("phpsessid"))
            {
                return 0;
            }

            return PlayerPrefs.HasKey("PlayerLevelInt") ? PlayerPrefs.GetInt("PlayerLevelInt") : 10;
        }

        public static void SetPlayerAvatar(string avatar)
        {
                    // Gender is the single character just before ".png", so "avatar_2.png" gives
                    // 2. If ".png" is missing, the Substring start goes negative and throws; a
                    // non-digit in that place makes Int32.Parse throw.
                    gender = System.Int32.Parse(avatar.Substring(avatar.IndexOf(".png") - 1, 1));
            
            str_avatar = avatar;

            Player.Is_update_panel = true;
        } 

        public static void SetProfilerStatus(string ping)
        {
            Player.ping = ping;
        }

        /// <summary>
        /// Reads the character right after the word "avatar". A non-digit counts as male, and among
        /// digits only 1 does, so "avatar1" gives true and "avatar2" gives false.
        /// </summary>
        public static bool CheckGenderMen( string ava )
        {
            string tmp;
            tmp = ava.Substring(ava.IndexOf("avatar") + 6, 1);
            if (!Char.IsDigit(tmp[0]))
                return true;
            return System.Int32.Parse(tmp) == 1;
        }

        public static string GetTestCooldaownData()
        {
            return "Travel cooldown\n" + Player.cooldownTravel.cooldown.ToString();
        }

        /// <summary>
        /// Assigning cooldown stores the seconds and the current time. Reading cooldown or
        /// textValue gives the seconds left through GetDeltatTime.
        /// </summary>
        public class CoolDown
        {
            private int timer;
            private System.DateTime timeOfDay = System.DateTime.MinValue;            

            public CoolDown()
            {
            }

            public int cooldown
            {
                get
                {
                    return Player.GetDeltatTime(this.timer, this.timeOfDay);
                }

                set
                {
                    this.timer = value;
                    this.timeOfDay = System.DateTime.Now;
                }
            }

            public string textValue
            {
                get
                {
                    int cooldown = Player.GetDeltatTime(this.timer, this.timeOfDay);
                    return StringTools.SecondsToTwoCount(cooldown);
                }
            }
        }

        /// <summary>
        /// Seconds left of a countdown of timer seconds that was started at timeMemory, or 0 when
        /// it was never started.
        /// </summary>
        public static int GetDeltatTime(int timer, DateTime timeMemory)
        {
            if (timeMemory <= DateTime.MinValue)
                return 0;

            // The cast truncates the elapsed seconds, so a 60 second timer started 15.7 seconds
            // ago gives 60 - 15 = 45.
            int delta = timer - (int)(System.DateTime.Now - timeMemory).TotalSeconds;
            // Expired timers and results above 0x989680 are both reported as 0, so callers never
            // get a negative value.
            if (delta <= 0 || delta > 0x989680)
            {
                delta = 0;
            }
            return delta;
        }

        /// <summary>
        /// Cooldown and reward amounts for one chest. Each UpdateStats call replaces all of them
        /// together.
        /// </summary>
        public class ChestStatus
        {
            public DateTime timeOfUpdate;
            public int timer;
            public int gold;
            public int silver;
            public int exp;
            public int keys;

            public ChestStatus()
            {
            }

            public int cooldown
            {
                get
                {
                    return Player.GetDeltatTime(this.timer, this.timeOfUpdate);
                }
            }

            public bool isEnabled
            {
                get
                {
                    // Checks the stored timer, not the time left. It is true before any update and
                    // after an update whose response had no coolDown key. It is false after any
                    // update that carried a zero or positive coolDown.
                    return this.timer == 0;
                }
            }

            public void UpdateStats(JSONObject response)
            {
                this.timeOfUpdate = System.DateTime.Now;
                // A coolDown key present with value 0 is stored as 1, so isEnabled turns false. A
                // positive value gets one extra second, so coolDown 30 is stored as 31. A missing
                // key leaves the timer at 0.
                this.timer = response.DefGetInt("coolDown", 0);
                if (this.timer == 0 && response.ContainsKey("coolDown"))
                {
                    this.timer = 1;
                }
                else if (this.timer > 0)
                {
                    this.timer++;
                }
                // Reward fields missing from the response are set to 0 rather than kept.
                this.gold = response.DefGetInt("gold", 0);
                this.silver = response.DefGetInt("silver", 0);
                this.exp = response.DefGetInt("exp", 0);
                this.keys = response.DefGetInt("keys", 0);
            }
        }

        /// <summary>
        /// The response holds chest objects under the keys "1" to "3". Only chests whose key is
        /// present are updated; the others keep their previous status.
        /// </summary>
        public static void UpdateChests(JSONObject response)
        {   
            for (int i = 1; i <= 3; i++)
            {
                if (response.ContainsKey(i.ToString()))
                {
                    Player.ChestNumber(i).UpdateStats(response.GetObject(i.ToString()));
                }
            }
        }

        /// <summary>
        /// Numbers outside 1 to 3 log an error and return null.
        /// </summary>
        public static ChestStatus ChestNumber(int num)
        {
            switch(num)
            {
                case 1: return chestDailyGift;
                case 2: return chestUndeground;
                case 3: return chestNewbe;
            }

            Debug.LogError("WRONG CHEST NUMBER " + num);
            return null;
        }

        /// <summary>
        /// Highest lair number the clamping getters will return. get_lair_id_next never goes past
        /// it, so at lair_id 73 both the current and the next lair give 73.
        /// </summary>
        private static int lair_id_max = 73;
        public static int get_lair_id
        {
            get
            {
                if (Player.lair_id > Player.lair_id_max)
                {
                    return Player.lair_id_max;
                }
                return Player.lair_id;
            }
        }

        public static int get_lair_id_next
        {
            get
            {
                if ((Player.lair_id + 1) > Player.lair_id_max)
                {
                    return Player.lair_id_max;
                }
                return Player.lair_id + 1;
            }
        }

        public static int get_lair_id_max
        {
            get
            {
                return Player.lair_id_max;
            }
        }

        private static int chapter_id_max = 18;

        public static int chapter_id
        {
            get
            {                
                // Four lairs make one chapter: lair_id 1 to 4 gives chapter 1 and 5 gives 2.
                // lair_id 73 would give 19 and is clamped to 18. Integer division truncates toward
                // zero, so lair_id 0 also gives chapter 1.
                int temp_chapter_id = (Player.lair_id - 1) / 4 + 1;
                if (temp_chapter_id > Player.chapter_id_max)
                    temp_chapter_id = Player.chapter_id_max;
                return temp_chapter_id;
            }
        }

        public static int get_chapter_id_max
        {
            get
            {
                return Player.chapter_id_max;
            }
        }

        public static bool is_saved_player        = true;

        public static string background_sound
        {
            get
            {
                return "background_new_1";
            }
        }

        /// <summary>
        /// Last track number chosen by NextBackgroundSound.
        /// </summary>
        private static int Snd_num = 0;       

        /// <summary>
        /// Does nothing until "BG_music_num" exists. Once it does, it advances the stored number
        /// and wraps it into 1 to 4, so a stored 4 becomes 1.
        /// </summary>
        public static void NextBackgroundSound()
        {
            if(PlayerPrefs.HasKey("BG_music_num"))
            {
                Snd_num = PlayerPrefs.GetInt("BG_music_num") + 1;

                if(Snd_num < 1 || Snd_num > 4)
                    Snd_num = 1;

                PlayerPrefs.SetInt("BG_music_num", Snd_num);
                Log.Write("NextBackgroundSound, Snd_num = {0}", Snd_num);
            }            
        }

        public static string boss_attack_sound
        {
            get
            {
                // Lairs up to 4 use the first boss attack sound, and every later lair uses the
                // second.
                if (lair_id <= 4)
                    return "boss_attack_part1";
                else
                    return "boss_attack_part2";
            }
        }

        /// <summary>
        /// Premium time is measured with Time.realtimeSinceStartup instead of DateTime, so it
        /// counts from the moment PremiumTime was last assigned during this run.
        /// </summary>
        private static float premium_last_update = 0f;
        private static int premium_time = 0;

        public static int PremiumTime
        {
            get
            {
                return premium_time;
            }
            set
            {
                premium_time = value;
                premium_last_update = Time.realtimeSinceStartup;
            }
        }

        public static bool isPremiumActive
        {
            get
            {
                // True while fewer than premium_time seconds have passed since the last
                // assignment. Setting 3600 at realtime 100 keeps it active until realtime 3700.
                return premium_time > Time.realtimeSinceStartup - premium_last_update;
            }
        }

        /// <summary>
        /// Block and ban countdowns use the same scheme: SetTimerBlock and SetTimerBan start them,
        /// and these getters return the seconds left.
        /// </summary>
        public static int cooldownBlock
        {
            get
            {
                return GetDeltatTime(timerBlock, timeBlock);
            }
        }

        private static System.DateTime timeBlock = System.DateTime.MinValue;
        private static int timerBlock;
        public static void SetTimerBlock(int timeSeconds)
        {
            timerBlock = timeSeconds;
            timeBlock = System.DateTime.Now;
        }

        public static int cooldownBan
        {
            get
            {
                return GetDeltatTime(timerBan, timeBan);
            }
        }

        private static System.DateTime timeBan = System.DateTime.MinValue;
        private static int timerBan;
        public static void SetTimerBan(int timeSeconds)
        {
            timerBan = timeSeconds;
            timeBan = System.DateTime.Now;
        }

        public static string banMessage
        {
            get
            {
                // Joins the localized ban text with the time left. That time is formatted by
                // StringTools.SecondsToGlobalTime and inserted into main_timeLeft.
                return ScriptLocalization.ban_youBanned + ". " + string.Format(ScriptLocalization.main_timeLeft, ": " + StringTools.SecondsToGlobalTime(cooldownBan));
            }
        }

        public static string blockReasonText = string.Empty;
        public static bool isTravelInited    = false;

        /// <summary>
        /// Clears travel initialization, the static promotion and clan advert panels, the block
        /// timer, the clan member limit, local notifications and two social tokens. Currencies, ids
        /// and the other timers stay as they are.
        /// </summary>
        public static void ResetPlayer()
        {
            isTravelInited = false;

            UI_SalePromotion.SetNull();
            UIClanAdvert.SetNull();

            // Zeroing only the duration is enough: with timeBlock still set, GetDeltatTime
            // computes 0 minus the elapsed seconds and returns 0.
            timerBlock              = 0;
            clan_members_limit      = 0;

            // clear notifications
            PushNotificationService.ClearLocalNotificationsWithList();
            
            // Assigning string.Empty goes through the setters' non-null branch. Empty strings are
            // therefore stored under the current player's keys instead of the keys being deleted.
            social_VkontakteToken = string.Empty;
            social_OdnoklassnikiToken = string.Empty;
        }
    }
}
