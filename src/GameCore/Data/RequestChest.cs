namespace GameCore.Data
{
    /// <summary>
    /// The chests that ChestsRequest opens, by the number the server uses (Player.ChestNumber).
    /// </summary>
    public class RequestChest
    {
        public enum Tipe
        {
            DailyGift = 1,
            Underground = 2,
            Newbe = 3
        }
    }
}
