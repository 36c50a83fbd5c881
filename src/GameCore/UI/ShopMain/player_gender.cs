namespace GameCore.UI.ShopMain
{
    /// <summary>
    /// Player.gender values; 1 is the male hero, as Player.CheckGenderMen reads the avatar.
    /// </summary>
    public enum player_gender
    {
        Hero = 1
    }
}
