using UnityEngine;
using GameCore.Tools;

namespace GameCore.UI.Chat
{
    /// <summary>
    /// The age of a chat post, written on the label of the same object ("5m", "1h 05m") and kept
    /// up to date once a second.
    /// </summary>
    public class UIChatTimer : MonoBehaviour
    {
        int age;
        float received_at;
        float next_refresh;

        /// <summary>
        /// age is the post's age in seconds when the server sent it, received_at the
        /// Time.realtimeSinceStartup of that moment.
        /// </summary>
        public void Init(int age, float received_at)
        {
            this.age = age;
            this.received_at = received_at;
            Refresh();
        }

        void Update()
        {
            if (Time.realtimeSinceStartup >= next_refresh)
            {
                Refresh();
            }
        }

        void Refresh()
        {
            int seconds = age + (int)(Time.realtimeSinceStartup - received_at);
            GetComponent<UILabel>().text = StringTools.SecondsToLongCooldown(seconds);
            next_refresh = Time.realtimeSinceStartup + 1f;
        }
    }
}
