using System.Collections.Generic;
using I2.Loc;

namespace GameCore.UI.Clan
{
    /// <summary>
    /// A clan as ClanRequest reads it from the server's "clan" object, for the clan screens.
    /// </summary>
    public class ClanInfo
    {
        public int id;
        public string name;
        public string about;
        public FENNOVO_Localization.Langs lang;
        public int level;
        public string dateAdded;
        public long exp;
        public long needExp;
        public int page;
        public int pageSize;
        public int membersCount;
        public int clanTaskLevel;
        public int buildPercent;
        public string gerb;
        public int gerb_id;
        public int diamond;
        public int clanGold;
        public long clanSilver;
        public int price_gerb;
        public int price_change_name;
        /// <summary>
        /// The player's rank in this clan, from 1 (highest); 999 when the player is not in it.
        /// </summary>
        public int clan_rank_id;
        public bool probation;
        public bool member;
        public bool sentInvite;
        public bool canOnlyHelpTask;
        /// <summary>
        /// Shows the header even for the player's own clan (when opened from the land battle).
        /// </summary>
        public bool forceShowHeader;
        public bool bonusLink;
        public bool buildsLink;
        public bool budgetLink;
        public bool historyLink;
        public bool tournamentLink;
        public bool settingsLink;
        public bool portalLink;
        public bool chatLink;
        public bool chatnewmessage;
        public bool clanquestreward;
        public bool invitesLink;
        public bool hintLink;
        public bool forumLink;
        public List<BuildingInfoBase> builds;
    }

    /// <summary>
    /// Short state of one clan building, as listed with the clan.
    /// </summary>
    public class BuildingInfoBase
    {
        public int level;
        public int levelMax;
        public int buffBonus;
        public bool inProgress;
        public int timeToBuild;
    }

    /// <summary>
    /// The buildings of a clan with their bonuses, for the bonus screen.
    /// </summary>
    public class ClanBuildingsInfo
    {
        public int clanId;
        public List<BuildBonus> builds;
    }

    /// <summary>
    /// One clan building with its bonus, its upgrade prices and its timers (in seconds). Values
    /// the server left out read -1.
    /// </summary>
    public class BuildBonus
    {
        /// <summary>
        /// From 1; build_id - 1 is the building's BuildingType.
        /// </summary>
        public int build_id;
        public int level;
        public int level_max;
        public float bonus;
        public int next_bonus;
        /// <summary>
        /// "gold" or "silver" while an extra bonus is bought, else empty.
        /// </summary>
        public string bonus_type;
        public int upgrade_gold;
        public int upgrade_silver;
        public int gold_build;
        public int gold_speed;
        public int buff_gold;
        public int buff_silver;
        public int buff_gold_time;
        public int buff_silver_time;
        public int time_to_buff;
        public int time_to_build;
        public int build_length;
        public bool in_progress;
        /// <summary>
        /// The clan: only id, gold and silver are filled.
        /// </summary>
        public ClanInfo clan_info;
    }

    /// <summary>
    /// The level bonuses of a clan and its bank, for the bonus screen.
    /// </summary>
    public class ClanBonusesInfo
    {
        public int clanId;
        public int level;
        public int clanGold;
        public int clanSilver;
        public List<BonusInfo> bonuses;
    }

    /// <summary>
    /// One level bonus: the clan level it opens at, its type (e.g. "cb_exp", "cb_silver"),
    /// value and whether it is active.
    /// </summary>
    public class BonusInfo
    {
        public int level;
        public string name;
        public string type;
        public int value;
        public bool active;
    }
}
