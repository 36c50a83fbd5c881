using GameCore.Common;
using GameCore.Data;
using I2.Loc;
using UnityEngine;

namespace GameCore.UI.Common
{
    /// <summary>
    /// Plain message dialog with a title and a close button; used for "about the game".
    /// </summary>
    public class UICommonDialog : MonoBehaviour, UIRootNode
    {
        public UILabel label_title;
        public UILabel label_text;
        public UIButton button_close;

        static UICommonDialog instValue;

        /// <summary>
        /// Looked up from the scene on first use and cached after that; null when the scene has
        /// no such dialog.
        /// </summary>
        static UICommonDialog Inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UICommonDialog>();
                }
                return instValue;
            }
        }

        void Awake()
        {
            EventDelegate.Add(button_close.onClick, OnClose);
        }

        public static void ShowDialogAbouGame()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            UICommonDialog dialog = Inst;
            dialog.label_title.text = ScriptLocalization.Get("Об игре");
            dialog.label_text.text = ScriptLocalization.Get("Версия") + ": " + Player.App_version.ToString();
            dialog.gameObject.SetActive(true);
        }

        public static void HideDialog()
        {
            UICommonDialog dialog = Inst;
            if (dialog != null && dialog.gameObject.activeSelf)
            {
                dialog.gameObject.SetActive(false);
            }
        }

        public void OnClose()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            gameObject.SetActive(false);
        }
    }
}
