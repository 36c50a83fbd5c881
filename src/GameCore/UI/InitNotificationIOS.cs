using UnityEngine;

using GameCore;


namespace GameCore.UI
{
    /// <summary>
    /// instance points to the last object that ran Awake. The two Invoke methods only write the
    /// player id to the screen log.
    /// </summary>
    public class InitNotificationIOS : MonoBehaviour
    {
        /// <summary>
        /// Событие кликов по нотификациям, зова в AppDelegate.mm
        /// </summary>

        public static InitNotificationIOS instance = null;
        void Awake()
        {
            instance = this;
        }

        void AcceptNotifInvoke()
        {
            GameCore.Tools.Log.WriteToScreen("AcceptNotifInvoke =====================================" + Data.Player.player_id);
        }

        void DisclineNotifInvoke()
        {
            GameCore.Tools.Log.WriteToScreen("DisclineNotifInvoke =====================================" + Data.Player.player_id);
        }
        ///<summary>
        /// Заглушка для работоспособности уведомлений о удаленном доставаниии
        ///  в 8 вечера по местному времени
        ///</summary>
        public static void CheckNotification8oclock() { }
    }
}
