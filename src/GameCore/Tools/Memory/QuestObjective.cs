namespace GameCore.Tools.Memory
{
    /// <summary>
    /// Quest icons that several quest types share (IconCollection.GetQuestTypeSprite maps the
    /// types onto them). The values are icon ids, kept clear of the quest type ids (up to 38)
    /// and of the 1000 and 2000 ranges.
    /// </summary>
    public enum QuestObjective
    {
        loot = 101,
        portal = 102,
        wave = 103,
        boss_5 = 104,
        boss = 105,
        aura = 106
    }
}
