namespace GameCore.Tools
{
    using GameCore.Common;
    using GameCore.Data;

    /// <summary>
    /// Checks a price against the player's purse before a paid request is sent.
    /// </summary>
    public static class PaymentVerificator
    {
        /// <summary>
        /// False when the player has less gold or fewer diamonds than the price; a gold
        /// shortfall opens the gold shop so that gold can be bought. Silver is not checked here:
        /// a silver shortfall is answered by the server, which offers to pay the rest in gold.
        /// </summary>
        public static bool CanPay(long gold, long silver, int diamond = 0)
        {
            if (gold > 0 && Player.gold < gold)
            {
                AudioManager.PlaySound(AudioManager.SoundList.LoginError);
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Shop_Gold);
                return false;
            }
            if (diamond > 0 && Player.diamond < diamond)
            {
                AudioManager.PlaySound(AudioManager.SoundList.LoginError);
                return false;
            }
            return true;
        }
    }
}
