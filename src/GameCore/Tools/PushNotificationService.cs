// Stand-in for the device's push and local notification service (the iOS/Android notification
// plugin is not part of the project): it keeps the scheduled local notifications in a list and
// answers the settings, but no notification is ever shown, since there is no device behind it.
namespace GameCore.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;
    using I2.Loc;

    public static class PushNotificationService
    {
        public enum pushType
        {
            MassBAttle,
            Arena,
            Tournament
        }

        /// <summary>
        /// Mass battle reminders come this long before the start; their texts name two minutes.
        /// </summary>
        const int WarningSeconds = 120;

        const string TournamentId = "tournament";
        const string EightOClockId = "8oclock";

        class LocalNotification
        {
            public string id;
            public string text;
            public DateTime fireTime;
            public int repeatSeconds;
            public pushType type;
        }

        static readonly List<LocalNotification> notifications = new List<LocalNotification>();

        static bool isRegistredValue = false;

        /// <summary>
        /// True once the player has been asked to allow notifications (RegisterForNotif).
        /// </summary>
        public static bool isRegistred
        {
            get { return isRegistredValue; }
        }

        /// <summary>
        /// Whether the device lets the game show notifications: allowed once registered.
        /// </summary>
        public static bool isPushDeviceSettingsActive
        {
            get { return isRegistredValue; }
        }

        /// <summary>
        /// The game's own switches, kept in PlayerPrefs and on by default.
        /// </summary>
        public static bool isTournamentPushGameSettingsActive
        {
            get { return PlayerPrefs.GetInt("PushTournament", 1) == 1; }
            set { PlayerPrefs.SetInt("PushTournament", value ? 1 : 0); }
        }

        public static bool isArenaPushGameSettingsActive
        {
            get { return PlayerPrefs.GetInt("PushArena", 1) == 1; }
            set { PlayerPrefs.SetInt("PushArena", value ? 1 : 0); }
        }

        /// <summary>
        /// Asks for permission to show notifications; the answer here is yes.
        /// </summary>
        public static void RegisterForNotif(bool force)
        {
            isRegistredValue = true;
        }

        /// <summary>
        /// Schedules a local notification delaySeconds from now, replacing one with the same id.
        /// repeatSeconds above 0 repeats it.
        /// </summary>
        public static void InitLocalNotification(string text, float delaySeconds, int repeatSeconds, string id, pushType type)
        {
            Remove(id);
            LocalNotification n = new LocalNotification();
            n.id = id;
            n.text = text;
            n.fireTime = DateTime.Now.AddSeconds(delaySeconds);
            n.repeatSeconds = repeatSeconds;
            n.type = type;
            notifications.Add(n);
        }

        /// <summary>
        /// Reminds of the hero tournament when it starts, if the player allows tournament pushes.
        /// </summary>
        public static void RegistrateTournamentPush(int secondsToStart)
        {
            if (secondsToStart <= 0 || !isTournamentPushGameSettingsActive)
            {
                CancelTournamentPush();
                return;
            }
            InitLocalNotification(ScriptLocalization.Get("push.tournament"), secondsToStart, 0, TournamentId, pushType.Tournament);
        }

        public static void CancelTournamentPush()
        {
            Remove(TournamentId);
        }

        public static void CancelArenaPush()
        {
            notifications.RemoveAll(n => n.type == pushType.Arena);
        }

        /// <summary>
        /// Schedules the reminder under its key. With warnAhead it comes two minutes before the
        /// start, otherwise at it. A start already too close, or a switched-off setting, cancels
        /// the reminder instead.
        /// </summary>
        public static void RegistrateMassBattlePush(string id, string text, int secondsToStart, bool warnAhead, pushType type)
        {
            int delay = warnAhead ? secondsToStart - WarningSeconds : secondsToStart;
            bool allowed = type == pushType.Arena ? isArenaPushGameSettingsActive : isTournamentPushGameSettingsActive;
            if (delay <= 0 || !allowed)
            {
                Remove(id);
                return;
            }
            InitLocalNotification(text, delay, 0, id, type);
        }

        /// <summary>
        /// Seconds from now until the moment secondsFromNow ahead, moved into the daytime hours
        /// [fromHour, toHour) of local time: a moment outside them goes to the next fromHour.
        /// Without moveIntoRange such a moment gives -1, i.e. no notification.
        /// </summary>
        public static float GetSecondsToDiapazone(float fromHour, float toHour, int secondsFromNow, bool moveIntoRange)
        {
            DateTime now = DateTime.Now;
            DateTime moment = now.AddSeconds(secondsFromNow);
            double hour = moment.TimeOfDay.TotalHours;
            if (hour >= fromHour && hour < toHour)
            {
                return secondsFromNow;
            }
            if (!moveIntoRange)
            {
                return -1f;
            }
            DateTime start = moment.Date.AddHours(fromHour);
            if (hour >= toHour)
            {
                start = start.AddDays(1);
            }
            return (float)(start - now).TotalSeconds;
        }

        /// <summary>
        /// Drops the daily evening reminder of the daily prize.
        /// </summary>
        public static void RemoveLN8oclock()
        {
            Remove(EightOClockId);
        }

        /// <summary>
        /// Drops every scheduled notification, as on logout.
        /// </summary>
        public static void ClearLocalNotificationsWithList()
        {
            notifications.Clear();
        }

        /// <summary>
        /// Writes the scheduled notifications to the log.
        /// </summary>
        public static void DisplayLocalNotificationsData()
        {
            Log.Write(DebugLocalNotifications());
        }

        /// <summary>
        /// The scheduled notifications, one a line: id, type, fire time and text.
        /// </summary>
        public static string DebugLocalNotifications()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Local notifications: ").Append(notifications.Count);
            foreach (LocalNotification n in notifications)
            {
                sb.Append('\n').Append(n.id).Append(" [").Append(n.type).Append("] ")
                  .Append(n.fireTime.ToString("dd.MM HH:mm:ss"));
                if (n.repeatSeconds > 0)
                {
                    sb.Append(" every ").Append(n.repeatSeconds).Append(" s");
                }
                sb.Append(": ").Append(n.text);
            }
            return sb.ToString();
        }

        static void Remove(string id)
        {
            notifications.RemoveAll(n => n.id == id);
        }
    }
}
