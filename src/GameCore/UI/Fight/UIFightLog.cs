/*
 * A floating combat log that queues text lines and releases them one at a time at a fixed spacing.
 * AddMessages appends to a shared wait queue, Update pops its head whenever the countdown has run
 * out, and ShowMessage spawns a label from the prefab that animates and removes itself after the
 * float time.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Tools;

namespace GameCore.UI.Fight
{
    public class UIFightLog : MonoBehaviour
    {
        public GameObject message_prefab;

        private float timer;
        public float time_beetween_messages = 0.3f;
        public float time_floating_up = 1.5f;
        /// <summary>
        /// First-in, first-out queue; Update removes only index 0.
        /// </summary>
        private List<string> messages_at_wait = new List<string>();

        public void AddMessages(List<string> data)
        {
            messages_at_wait.AddRange(data);
        }

        void Update()
        {
            // The timer keeps falling while the queue is empty, so the first message after a pause
            // shows at once. Three messages added together with the default 0.3 s spacing appear
            // at 0, 0.3 and 0.6 s.
            timer -= Time.deltaTime;
            if(messages_at_wait.Count > 0 && timer < 0 )
            {
                timer = time_beetween_messages;
                ShowMessage(messages_at_wait[0]);
                messages_at_wait.RemoveAt(0);
            }
        }

        void ShowMessage(string message)
        {
            GameObject obj = NGUITools.AddChild(this.gameObject,message_prefab);

            UILabel label = obj.GetComponent<UILabel>();

            // A prefab without a UILabel cannot show text, so the spawned copy is removed right
            // away.
            if(label == null)
            {
                Destroy(obj);
                return;
            }

            label.text = StringTools.CookColorTags(message);

            TweenPosition TP = obj.GetComponent<TweenPosition>();
            TweenAlpha TA = obj.GetComponent<TweenAlpha>();

            if(TP != null)
            {
                TP.duration = time_floating_up;
            }
            if (TA != null)
            {
                TA.duration = time_floating_up;
            }
            // The lifetime matches the tween duration, so each label is destroyed just as its
            // float and fade end.
            Destroy(obj,time_floating_up);
        }

        void OnEnable()
        {
            // Destroy is deferred to the end of the frame, so childCount and the child indices
            // stay stable while this loop runs.
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                Destroy(gameObject.transform.GetChild(i).gameObject);
            }
        }
    }
}
