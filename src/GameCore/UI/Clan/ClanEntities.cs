/*
 * Lists clan building kinds and level bonus kinds; with no explicit values, members number from
 * zero in declared order, so Academy is 0 and Bank is 5.
 */
namespace GameCore.UI.Clan
{
    public enum BuildingType
    {
        Academy,
        WisdomArchive,
        MagicShop,
        TrophyHall,
        Armory,
        Bank
    }

    public enum LevelBonusType
    {
        ClanPower,
        MilitaryDiscipline,
        SeriousEnemies,
        ExperiencedGunsmith,
        SearchItems,
        SilverBank,
        Faithfully
    }
}
