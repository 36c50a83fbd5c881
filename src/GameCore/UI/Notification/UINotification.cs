using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace GameCore.UI.Notification
{
    /// <summary>
    /// The notice strip over the screens. Notices wait in a queue and are shown one at a time,
    /// show_time seconds each, on label; a notice may ask to wait some seconds before it shows.
    /// When the last notice has gone, the onClose handlers run once and leave the list. Quest
    /// notices can be hidden or dropped by the quest screens. The strip is made on first use when
    /// the scene has none.
    /// </summary>
    public class UINotification : MonoBehaviour
    {
        public enum NotificationType
        {
            SavePlayer,
            LevelUp,
            Quest,
        }

        class Notice
        {
            public NotificationType type;
            public string text;
        }

        const string MarketUrl = "https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE";

        public static List<EventDelegate> onClose = new List<EventDelegate>();

        static readonly List<Notice> queue = new List<Notice>();
        // No queued notice shows before this Time.time.
        static float show_after;
        static UINotification inst;

        public UILabel label;
        public float show_time = 3f;

        Notice current;
        float time_left;

        public static void ShowNotification(NotificationType type, string text)
        {
            ShowNotification(type, text, 0f);
        }

        /// <summary>
        /// The notice waits at least delay seconds before it shows.
        /// </summary>
        public static void ShowNotification(NotificationType type, string text, float delay)
        {
            queue.Add(new Notice { type = type, text = text });
            show_after = Mathf.Max(show_after, Time.time + delay);
            MakeSure();
        }

        public static void ShowLevelUp(int level, int gold, int diamonds)
        {
            string text = string.Format(ScriptLocalization.Get("item.level"), level) + "  +" + string.Format(ScriptLocalization.Get("main.res.ofGold"), gold);
            if (diamonds > 0)
            {
                text += "  +" + diamonds + " " + ScriptLocalization.Get("main.res.diamonds");
            }
            ShowNotification(NotificationType.LevelUp, text);
        }

        /// <summary>
        /// The queued notices start showing after delay seconds.
        /// </summary>
        public static void ShowQueuedNotifications(float delay)
        {
            show_after = Time.time + delay;
            MakeSure();
        }

        /// <summary>
        /// Closes the quest notice on show; queued ones still come.
        /// </summary>
        public static void HideQuestNotification()
        {
            if (inst != null && inst.current != null && inst.current.type == NotificationType.Quest)
            {
                inst.Close();
            }
        }

        /// <summary>
        /// Drops every quest notice, queued or on show.
        /// </summary>
        public static void ClearQuestNotifications()
        {
            queue.RemoveAll(n => n.type == NotificationType.Quest);
            HideQuestNotification();
        }

        public static void GoToMarketStatic()
        {
            Application.OpenURL(MarketUrl);
        }

        static void MakeSure()
        {
            if (inst == null)
            {
                inst = FindObjectOfType<UINotification>();
            }
            if (inst == null)
            {
                GameObject strip = new GameObject("UINotification");
                GameObject text = new GameObject("Label");
                text.transform.parent = strip.transform;
                inst = strip.AddComponent<UINotification>();
                inst.label = text.AddComponent<UILabel>();
                text.SetActive(false);
            }
        }

        void Awake()
        {
            if (inst == null)
            {
                inst = this;
            }
        }

        void Update()
        {
            if (current != null)
            {
                time_left -= Time.deltaTime;
                if (time_left <= 0f)
                {
                    Close();
                }
            }
            else if (queue.Count > 0 && Time.time >= show_after)
            {
                current = queue[0];
                queue.RemoveAt(0);
                time_left = show_time;
                label.text = current.text;
                label.gameObject.SetActive(true);
            }
        }

        void Close()
        {
            current = null;
            label.gameObject.SetActive(false);
            if (queue.Count == 0)
            {
                List<EventDelegate> handlers = new List<EventDelegate>(onClose);
                onClose.Clear();
                EventDelegate.Execute(handlers);
            }
        }
    }
}
