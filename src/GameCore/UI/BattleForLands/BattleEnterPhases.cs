namespace GameCore.UI.BattleForLands
{
    /// <summary>
    /// Phases of the battle for lands, as the server sends them in "status": registration and
    /// battle for the castles (1, 2), then registration and battle for the lands (3, 4).
    /// </summary>
    public enum BattleEnterPhases
    {
        REGISTER = 1,
        BATTLE = 2,
        READY = 3,
        END = 4
    }
}
