namespace GameCore.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;
    using I2.Loc;
    using GameCore.Data;

    /// <summary>
    /// Text helpers shared by the screens: times and cooldowns, short numbers, rarity colours and
    /// names, NGUI colour tags, battle-log lines, rank and league names, and the extra fields of
    /// the login forms. Several of them are also called as extension methods.
    /// </summary>
    public static class StringTools
    {
        #region Time

        /// <summary>
        /// "H:MM:SS" from one hour on, "MM:SS" below it; 3903 gives "1:05:03", 65 gives "01:05".
        /// Zero or less gives "00:00".
        /// </summary>
        public static string SecondsToCooldown(this int seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }
            int hours = seconds / 3600;
            int minutes = seconds / 60 % 60;
            int secs = seconds % 60;
            if (hours > 0)
            {
                return string.Format("{0}:{1:00}:{2:00}", hours, minutes, secs);
            }
            return string.Format("{0:00}:{1:00}", minutes, secs);
        }

        /// <summary>
        /// The two largest units with their short names: "2d 05h", "1h 05m", "5m 03s", or only
        /// "42s" under a minute. Zero or less gives "0s". From one hour on it is
        /// SecondsToLongCooldown.
        /// </summary>
        public static string SecondsToTwoCount(int seconds)
        {
            if (seconds >= 3600)
            {
                return SecondsToLongCooldown(seconds);
            }
            if (seconds < 0)
            {
                seconds = 0;
            }
            int minutes = seconds / 60;
            int secs = seconds % 60;
            if (minutes > 0)
            {
                return string.Format("{0}{1} {2:00}{3}", minutes, UnitMinutes, secs, UnitSeconds);
            }
            return secs + UnitSeconds;
        }

        /// <summary>
        /// The two largest units as digits with a colon: "HH:MM" from one hour on, "MM:SS"
        /// below it.
        /// </summary>
        public static string SecondsToTwoCountWithDots(int seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }
            int hours = seconds / 3600;
            int minutes = seconds / 60 % 60;
            int secs = seconds % 60;
            if (hours > 0)
            {
                return string.Format("{0:00}:{1:00}", hours, minutes);
            }
            return string.Format("{0:00}:{1:00}", minutes, secs);
        }

        /// <summary>
        /// Every field, hours included: "1:05:03", "0:04:10". Zero or less gives an empty
        /// string, which callers read as "the timer has run out".
        /// </summary>
        public static string SecondsToCooldownExpanded(int seconds)
        {
            if (seconds <= 0)
            {
                return string.Empty;
            }
            return string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }

        /// <summary>
        /// For long periods such as premium time: "3d 05h" from one day on, "5h 20m" below it,
        /// "20m" under an hour.
        /// </summary>
        public static string SecondsToLongCooldown(int seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }
            int days = seconds / 86400;
            int hours = seconds / 3600 % 24;
            int minutes = seconds / 60 % 60;
            if (days > 0)
            {
                return string.Format("{0}{1} {2:00}{3}", days, UnitDays, hours, UnitHours);
            }
            if (hours > 0)
            {
                return string.Format("{0}{1} {2:00}{3}", hours, UnitHours, minutes, UnitMinutes);
            }
            return minutes + UnitMinutes;
        }

        /// <summary>
        /// The whole period: "2d 03:04:05" with days, "03:04:05" without.
        /// </summary>
        public static string SecondsToGlobalTime(int seconds)
        {
            if (seconds < 0)
            {
                seconds = 0;
            }
            int days = seconds / 86400;
            string time = string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600 % 24, seconds / 60 % 60, seconds % 60);
            if (days > 0)
            {
                return days + UnitDays + " " + time;
            }
            return time;
        }

        /// <summary>
        /// A Unix time (seconds, UTC) as a local date, e.g. "21.03.2017".
        /// </summary>
        public static string ReturnDate(this int unixTime)
        {
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime).ToLocalTime();
            return date.ToString("dd.MM.yyyy");
        }

        /// <summary>
        /// Remaining time of the travel under way. The length of each direction is known only to
        /// the server, so the running travel cooldown is what the client can show.
        /// </summary>
        public static string GetTravelDirectionTime(int dir_id)
        {
            return SecondsToCooldown(Player.cooldownTravel.cooldown);
        }

        /// <summary>
        /// Notice for a blocked character with the time left, e.g. "... Time left: 01:20:00".
        /// </summary>
        public static string GetBlockbanString(int seconds)
        {
            return ScriptLocalization.Get("login.blocked") + ". " + string.Format(ScriptLocalization.main_timeLeft, ": " + SecondsToGlobalTime(seconds));
        }

        /// <summary>
        /// Name of the premium package with this id (ids start at 1), for the purchase message.
        /// </summary>
        public static string GetPremiumTimeString(int id)
        {
            return string.Format(ScriptLocalization.Get("shop.premium.period"), id);
        }

        static string UnitDays
        {
            get { return ScriptLocalization.Get("time.short.days"); }
        }

        static string UnitHours
        {
            get { return ScriptLocalization.Get("time.short.hours"); }
        }

        static string UnitMinutes
        {
            get { return ScriptLocalization.Get("time.short.minutes"); }
        }

        static string UnitSeconds
        {
            get { return ScriptLocalization.Get("time.short.seconds"); }
        }

        #endregion

        #region Numbers

        /// <summary>
        /// Short form for big numbers: up to 9999 as is, then whole thousands ("25K"), then whole
        /// millions ("3M").
        /// </summary>
        public static string CookNumStringShort(this long value)
        {
            long abs = Math.Abs(value);
            if (abs < 10000)
            {
                return value.ToString();
            }
            if (abs < 1000000)
            {
                return (value / 1000) + "K";
            }
            return (value / 1000000) + "M";
        }

        public static string CookNumStringShort(this int value)
        {
            return CookNumStringShort((long)value);
        }

        /// <summary>
        /// Tighter short form: up to 999 as is, then thousands and millions with one decimal
        /// ("1.5K", "2M").
        /// </summary>
        public static string CookNumStringShortNew(long value)
        {
            long abs = Math.Abs(value);
            if (abs < 1000)
            {
                return value.ToString();
            }
            if (abs < 1000000)
            {
                return OneDecimal(value / 1000.0) + "K";
            }
            return OneDecimal(value / 1000000.0) + "M";
        }

        static string OneDecimal(double value)
        {
            double rounded = Math.Floor(value * 10.0) / 10.0;
            return rounded.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Picks the Russian plural form for the count: with (one, many) the first form is for
        /// 1, 21, 31 and so on, and with (one, few, many) the second is for 2-4, 22-24 and so on.
        /// The forms keep their {0} slot for the caller's string.Format.
        /// </summary>
        public static string GetCorrectNumberDescription(this int count, params string[] forms)
        {
            if (forms == null || forms.Length == 0)
            {
                return string.Empty;
            }
            int n = Math.Abs(count);
            int last = n % 10;
            int lastTwo = n % 100;
            if (last == 1 && lastTwo != 11)
            {
                return forms[0];
            }
            if (forms.Length >= 3 && last >= 2 && last <= 4 && (lastTwo < 12 || lastTwo > 14))
            {
                return forms[1];
            }
            return forms[forms.Length - 1];
        }

        #endregion

        #region Colours and tags

        /// <summary>
        /// NGUI colour tag of the colour, "[RRGGBB]", or "[RRGGBBAA]" with alpha.
        /// </summary>
        public static string GetColorHash(this Color color, bool withAlpha = false)
        {
            Color32 c = color;
            if (withAlpha)
            {
                return string.Format("[{0:X2}{1:X2}{2:X2}{3:X2}]", c.r, c.g, c.b, c.a);
            }
            return string.Format("[{0:X2}{1:X2}{2:X2}]", c.r, c.g, c.b);
        }

        /// <summary>
        /// Colour of an item quality: 0 (no item) grey, then 1 common white, 2 green, 3 blue,
        /// 4 purple and 5 orange. Rune ids use the same scale.
        /// </summary>
        public static Color GetRarityColor(int quality)
        {
            switch (quality)
            {
                case 1: return new Color(1f, 1f, 1f);
                case 2: return new Color(0.35f, 0.85f, 0.3f);
                case 3: return new Color(0.3f, 0.6f, 1f);
                case 4: return new Color(0.75f, 0.4f, 1f);
                case 5: return new Color(1f, 0.6f, 0.15f);
                default: return new Color(0.6f, 0.6f, 0.6f);
            }
        }

        /// <summary>
        /// The quality colour as hex, as an NGUI tag "[RRGGBB]" when asTag is true.
        /// </summary>
        public static string GetRarityColor_string(int quality, bool asTag)
        {
            string tag = GetColorHash(GetRarityColor(quality));
            return asTag ? tag : tag.Substring(1, tag.Length - 2);
        }

        static readonly string[] rarityTerms = new string[]
        {
            "item.quality.0", "item.quality.1", "item.quality.2", "item.quality.3", "item.quality.4", "item.quality.5"
        };

        /// <summary>
        /// Localized name of an item quality (0 to 5).
        /// </summary>
        public static string GetRarityString(int quality)
        {
            if (quality < 0 || quality >= rarityTerms.Length)
            {
                quality = 0;
            }
            return ScriptLocalization.Get(rarityTerms[quality]);
        }

        /// <summary>
        /// Quality with level, e.g. "Rare [3/10]", and " +2" for a grind above zero.
        /// </summary>
        public static string GetQualityString(int quality, int level, int level_max, int grind)
        {
            string text = string.Format("{0} [{1}/{2}]", GetRarityString(quality), level, level_max);
            if (grind > 0)
            {
                text += " +" + grind;
            }
            return text;
        }

        /// <summary>
        /// Turns BB colour tags into NGUI ones: "[color=#f0c9a1]" becomes "[f0c9a1]" and
        /// "[/color]" becomes "[-]".
        /// </summary>
        public static string CookColorTags(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            StringBuilder sb = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                if (string.CompareOrdinal(text, i, "[color=", 0, 7) == 0)
                {
                    int end = text.IndexOf(']', i);
                    if (end > 0)
                    {
                        string value = text.Substring(i + 7, end - i - 7).TrimStart('#');
                        sb.Append('[').Append(value).Append(']');
                        i = end + 1;
                        continue;
                    }
                }
                if (string.CompareOrdinal(text, i, "[/color]", 0, 8) == 0)
                {
                    sb.Append("[-]");
                    i += 8;
                    continue;
                }
                sb.Append(text[i]);
                i++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Strips NGUI tags such as "[-]" or "[FF0000]" from the end of the text, with any
        /// spaces after them.
        /// </summary>
        public static string RemoveTagsOnEnd(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            text = text.TrimEnd();
            while (text.EndsWith("]"))
            {
                int start = text.LastIndexOf('[');
                if (start < 0)
                {
                    break;
                }
                text = text.Substring(0, start).TrimEnd();
            }
            return text;
        }

        /// <summary>
        /// Makes the first character upper case.
        /// </summary>
        public static string FirstCharToUp(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        #endregion

        #region Names

        static readonly string[] slotTerms = new string[]
        {
            "item.slot.helm", "item.slot.scapular", "item.slot.armor", "item.slot.gloves",
            "item.slot.pants", "item.slot.boots", "item.slot.righthand", "item.slot.lefthand"
        };

        /// <summary>
        /// Name of an equipment slot 1 to 8 (helm, shoulders, armour, gloves, trousers, boots,
        /// right hand, left hand). Other ids give an empty string.
        /// </summary>
        public static string GetItemSlotString(int slot_id)
        {
            if (slot_id < 1 || slot_id > slotTerms.Length)
            {
                return string.Empty;
            }
            return ScriptLocalization.Get(slotTerms[slot_id - 1]);
        }

        static readonly string[] runeTerms = new string[]
        {
            "runes.name.0", "runes.name.1", "runes.name.2", "runes.name.3", "runes.name.4"
        };

        /// <summary>
        /// Name of a rune by index (rune id - 1). Rune ids follow the item qualities 1 to 5.
        /// </summary>
        public static string GetRuneName(int index)
        {
            if (index < 0 || index >= runeTerms.Length)
            {
                return string.Empty;
            }
            return ScriptLocalization.Get(runeTerms[index]);
        }

        /// <summary>
        /// Name of a clan rank by index (rank id - 1), e.g. "Rank 3" for index 2.
        /// </summary>
        public static string GetRangName(this int index)
        {
            return string.Format(ScriptLocalization.Get("clan.rank"), index + 1);
        }

        /// <summary>
        /// Name of a PvP league by index (league id - 1).
        /// </summary>
        public static string GetLeagueString(int index)
        {
            return string.Format(ScriptLocalization.Get("pvp.league"), index + 1);
        }

        public static string ItemsLevelUppedString(int count)
        {
            return string.Format(ScriptLocalization.Get("item.levelUpped"), count);
        }

        public static string ItemsUpgradedString(int count)
        {
            return string.Format(ScriptLocalization.Get("item.upgraded"), count);
        }

        #endregion

        #region Battle log

        /// <summary>
        /// Kinds of battle-log lines. Each has a term "battle.log.[kind]" whose text may use {0}
        /// (the acting player), {1} (the target) and {2} (the value: damage or ability).
        /// </summary>
        public enum BattleLogType
        {
            YouMiss,
            YouAttackEnemy,
            YouAttackDragon,
            OtherAttackDragon,
            YouUseAbility,
            DragonRage,
            DragonAttackYou
        }

        public static string GetBattleLogMessage(BattleLogType type, string player, string target, string value = "")
        {
            string term;
            switch (type)
            {
                case BattleLogType.YouMiss: term = "battle.log.YouMiss"; break;
                case BattleLogType.YouAttackEnemy: term = "battle.log.YouAttackEnemy"; break;
                case BattleLogType.YouAttackDragon: term = "battle.log.YouAttackDragon"; break;
                case BattleLogType.OtherAttackDragon: term = "battle.log.OtherAttackDragon"; break;
                case BattleLogType.YouUseAbility: term = "battle.log.YouUseAbility"; break;
                case BattleLogType.DragonRage: term = "battle.log.DragonRage"; break;
                default: term = "battle.log.DragonAttackYou"; break;
            }
            return string.Format(ScriptLocalization.Get(term), player, target, value);
        }

        #endregion

        #region Platform and forms

        /// <summary>
        /// Folder name of the platform's bundles: "iOS" on iPhone, "Android" everywhere else.
        /// </summary>
        public static string GetPlatformName()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return "iOS";
            }
            return "Android";
        }

        /// <summary>
        /// Splits an install referrer such as "utm_source=google&amp;utm_campaign=abc" into
        /// pairs. The "utm_" prefix is dropped from the keys and the values are URL-decoded.
        /// </summary>
        public static Dictionary<string, string> ParseReferrerString(string referrer)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(referrer))
            {
                return result;
            }
            foreach (string pair in Uri.UnescapeDataString(referrer).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string key = pair.Substring(0, eq).Trim();
                if (key.StartsWith("utm_"))
                {
                    key = key.Substring(4);
                }
                result[key] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        /// <summary>
        /// Starts the form that carries the Google Play install data. The client keeps none of
        /// its own (the referrer goes through CheckRefferalRequest), so the form starts empty and
        /// FormAddSystemInfo fills it.
        /// </summary>
        public static WWWForm UrlAddGooglePlayParams()
        {
            return new WWWForm();
        }

        /// <summary>
        /// Adds the device description to the form (a new one when none is given).
        /// </summary>
        public static WWWForm FormAddSystemInfo(WWWForm form = null)
        {
            if (form == null)
            {
                form = new WWWForm();
            }
            form.AddField("platform", GetPlatformName());
            form.AddField("device_model", SystemInfo.deviceModel);
            form.AddField("device_type", SystemInfo.deviceType.ToString());
            form.AddField("os", SystemInfo.operatingSystem);
            form.AddField("cpu", SystemInfo.processorType);
            form.AddField("cpu_count", SystemInfo.processorCount);
            form.AddField("ram", SystemInfo.systemMemorySize);
            return form;
        }

        #endregion
    }
}
