/*
 * Builds request URLs and copies the data that comes with a reply of the game's server into the
 * static Player state. JSONWWW.GetResponse passes each parsed "response" object to
 * Net_player_update, and to Net_server_update when isCheckPing is set. UrlFinalizer uses
 * AddGetParam to append the session id. FormStaticDataURL turns the image paths the server sends
 * into full URLs under AppplicationData.server_images, and the isAllWWWDone overloads let a caller
 * poll a batch of downloads until all have ended.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using GameCore.Data;

namespace GameCore.Net
{
    /// <summary>
    /// Helpers shared by the requests: URL building and the player and server data that come with
    /// every reply of the game's server.
    /// </summary>
    public static class NetHelper
    {
        /// <summary>
        /// Adds name=value to the query, starting it with "?" or going on with "&amp;". The value
        /// is URL-escaped.
        /// </summary>
        public static string AddGetParam(string url, string name, string value)
        {
            // Any '?' already in the string switches to "&". For example, "a/b.php" with x and "1
            // 2" gives "a/b.php?x=1%202", and "a/b.php?y=3" gives "a/b.php?y=3&x=1%202". A null
            // value becomes an empty one, as in "x=".
            string separator = url.IndexOf('?') >= 0 ? "&" : "?";
            return url + separator + name + "=" + Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// Images are given by the server as paths on its image host; a full URL is kept as it is.
        /// </summary>
        public static string FormStaticDataURL(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // A null or empty path yields the bare image host base.
                return AppplicationData.server_images;
            }
            if (path.StartsWith("http://") || path.StartsWith("https://"))
            {
                return path;
            }
            // A relative path gets a leading slash, so "img/a.png" becomes server_images +
            // "/img/a.png", and "/img/a.png" is joined unchanged.
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            return AppplicationData.server_images + path;
        }

        /// <summary>
        /// Null entries count as done, and an empty list returns true, so a caller polling an empty
        /// batch moves on at once.
        /// </summary>
        public static bool isAllWWWDone(List<WWW> list)
        {
            foreach (WWW www in list)
            {
                if (www != null && !www.isDone)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule for WWWWrapped entries: null entries are skipped, and the list is done when
        /// every remaining entry reports isDone.
        /// </summary>
        public static bool isAllWWWDone(List<WWWWrapped> list)
        {
            foreach (WWWWrapped www in list)
            {
                if (www != null && !www.isDone)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the player's data from the reply's "player" object into Player. Only the keys
        /// present are applied.
        /// </summary>
        public static void Net_player_update(JSONObject response)
        {
            // A reply without "player" leaves Player untouched.
            if (response == null || !response.ContainsKey("player"))
            {
                return;
            }
            JSONObject player = response.GetObject("player");

            if (player.ContainsKey("id"))
            {
                Player.player_id = player.GetInt("id");
            }
            if (player.ContainsKey("name"))
            {
                Player.player_name = player.GetString("name");
            }
            // SetPlayerResourses takes all three values at once, so each missing key falls back to
            // the current Player value. For example, a reply holding only "gold":500 sets gold to
            // 500 and keeps silver and keys as they were; Player.keys is cast to int for the call.
            if (player.ContainsKey("gold") || player.ContainsKey("silver") || player.ContainsKey("keys"))
            {
                Player.SetPlayerResourses(
                    player.ContainsKey("gold") ? player.GetLong("gold") : Player.gold,
                    player.ContainsKey("silver") ? player.GetLong("silver") : Player.silver,
                    player.ContainsKey("keys") ? player.GetInt("keys") : (int)Player.keys);
            }
            if (player.ContainsKey("diamond"))
            {
                Player.diamond = player.GetInt("diamond");
            }
            // Same fallback for the stats: DefGetInt returns the current Player value for any key
            // that is absent.
            if (player.ContainsKey("strength") || player.ContainsKey("health") || player.ContainsKey("defense"))
            {
                Player.SetPlayerStats(
                    player.DefGetInt("strength", Player.strength),
                    player.DefGetInt("health", Player.health),
                    player.DefGetInt("defense", Player.defense));
            }
            if (player.ContainsKey("level"))
            {
                // Without "exp_progress", the level changes and the current progress is kept.
                Player.SetPlayerLevel(player.GetInt("level"), player.DefGetInt("exp_progress", Player.exp_progress));
            }
            // The gender is taken from the digit before ".png", so only such names are applied.
            string avatar = player.GetString("avatar");
            int png = avatar.IndexOf(".png");
            // png > 0 requires at least one character before ".png". "avatar1.png" gives png = 7
            // and avatar[6] = '1', a digit, so it is applied; "face.png" is skipped and the stored
            // avatar stays.
            if (png > 0 && char.IsDigit(avatar[png - 1]))
            {
                Player.SetPlayerAvatar(avatar);
            }
            if (player.ContainsKey("clan_id"))
            {
                Player.clan_id = player.GetInt("clan_id");
            }
            if (player.ContainsKey("rights"))
            {
                Player.rights = player.GetInt("rights");
            }
            if (player.ContainsKey("lair_id"))
            {
                Player.lair_id = player.GetInt("lair_id");
            }
            if (player.ContainsKey("premium_time"))
            {
                Player.PremiumTime = player.GetInt("premium_time");
            }
            if (player.ContainsKey("ban_time"))
            {
                Player.SetTimerBan(player.GetInt("ban_time"));
            }
            if (player.ContainsKey("chapter_trophy"))
            {
                Player.is_chapter_trophy = player.GetBoolean("chapter_trophy");
            }
            if (player.ContainsKey("level_up"))
            {
                JSONObject level_up = player.GetObject("level_up");
                // is_level_up is only ever set to true here; a reply without "level_up" leaves it
                // as it was. CheckRewardLevel runs after level_up_level has been stored.
                Player.is_level_up = true;
                Player.level_up_level = level_up.GetInt("level");
                Player.level_up_gold = level_up.GetInt("gold");
                GameCore.UI.MarketRating.UIMarketRating.CheckRewardLevel(Player.level_up_level);
            }
            if (player.ContainsKey("highlight"))
            {
                JSONObject highlight = player.GetObject("highlight");
                // Each flag missing from a partial "highlight" object keeps its current value, so
                // only the flags the server names change.
                Player.highlight_shop_all = highlight.DefGetBool("shop_all", Player.highlight_shop_all);
                Player.highlight_premium = highlight.DefGetBool("premium", Player.highlight_premium);
                Player.highlight_train = highlight.DefGetBool("train", Player.highlight_train);
                Player.highlight_blacksmith = highlight.DefGetBool("blacksmith", Player.highlight_blacksmith);
                Player.highlight_ability = highlight.DefGetBool("ability", Player.highlight_ability);
                Player.highlight_runes = highlight.DefGetBool("runes", Player.highlight_runes);
                Player.highlight_cloth_all = highlight.DefGetBool("cloth_all", Player.highlight_cloth_all);
                Player.highlight_amulet = highlight.DefGetBool("amulet", Player.highlight_amulet);
                Player.highlight_profile = highlight.DefGetBool("profile", Player.highlight_profile);
                Player.highlight_clan = highlight.DefGetBool("clan", Player.highlight_clan);
                Player.highlight_chest = highlight.DefGetBool("chest", Player.highlight_chest);
                Player.highlight_chest_num = highlight.DefGetInt("chest_num", Player.highlight_chest_num);
            }
        }

        /// <summary>
        /// Takes the server's status from the reply's "server" object: its "ping" is what the info
        /// button shows after "SERVER:".
        /// </summary>
        public static void Net_server_update(JSONObject response)
        {
            // A reply without "server", or a server object without "ping", leaves the shown status
            // unchanged.
            if (response == null || !response.ContainsKey("server"))
            {
                return;
            }
            JSONObject server = response.GetObject("server");
            if (server.ContainsKey("ping"))
            {
                Player.SetProfilerStatus(server.GetString("ping"));
            }
        }
    }
}
