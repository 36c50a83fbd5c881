using UnityEngine;

namespace GameCore.UI.SpeakBubble
{
    /// <summary>
    /// A speech bubble with one text. InitText shows a text for the given seconds (0 keeps it until
    /// closed); an empty text closes the bubble. notInitedThisTime is true while no text is shown.
    /// </summary>
    public class FENNOVO_SpeakBubbleField : MonoBehaviour
    {
        public UILabel label;
        public GameObject objBubble;

        public bool notInitedThisTime = true;

        float timeLeft;

        public void InitText(string text)
        {
            InitText(text, 0f);
        }

        public void InitText(string text, float time)
        {
            if (string.IsNullOrEmpty(text))
            {
                CloseText();
                return;
            }
            label.text = text;
            if (!objBubble.activeSelf)
            {
                objBubble.SetActive(true);
            }
            notInitedThisTime = false;
            timeLeft = time;
        }

        public void CloseText()
        {
            label.text = string.Empty;
            if (objBubble.activeSelf)
            {
                objBubble.SetActive(false);
            }
            notInitedThisTime = true;
            timeLeft = 0;
        }

        void Update()
        {
            if (timeLeft <= 0)
            {
                return;
            }
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0)
            {
                CloseText();
            }
        }
    }
}
