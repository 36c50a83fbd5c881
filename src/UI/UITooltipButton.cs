using GameCore.Common;
using GameCore.Tools.Memory;
using GameCore.UI.Common;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// "Copy" button that a long press on a chat, forum or mail message brings up at the finger.
    /// Its tap puts the message text on the clipboard; a tap anywhere else hides it.
    /// </summary>
    public class UITooltipButton : MonoBehaviour, UIRootNode
    {
        public GameObject button_root;
        public UIButton button_copy;
        public UIButton back_collider;

        static UITooltipButton instValue;

        string text_to_copy = string.Empty;

        /// <summary>
        /// Looked up from the scene on first use and cached after that.
        /// </summary>
        static UITooltipButton Inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UITooltipButton>();
                }
                return instValue;
            }
        }

        void Awake()
        {
            EventDelegate.Add(button_copy.onClick, OnCopy);
            EventDelegate.Add(back_collider.onClick, OnHide);
        }

        /// <summary>
        /// position is in UI units from the screen centre. The long press calls this on every
        /// frame it is held, so only the first call for a text moves the button.
        /// </summary>
        public static void Init(string text, Vector3 position)
        {
            UITooltipButton tooltip = Inst;
            if (tooltip.gameObject.activeSelf && tooltip.text_to_copy == text)
            {
                return;
            }
            tooltip.text_to_copy = text;
            tooltip.button_root.transform.localPosition = position;
            tooltip.gameObject.SetActive(true);
        }

        public void OnCopy()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            MemoryManager.Clipboard = text_to_copy;
            OnHide();
        }

        public void OnHide()
        {
            text_to_copy = string.Empty;
            gameObject.SetActive(false);
        }
    }
}
