using GameCore.Common;
using GameCore.Tools;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.PanelInfo
{
    /// <summary>
    /// Help panel: the server's help text for one topic (BB codes), with the helper girl beside
    /// it. A screen may pass its own helper sprite and place; otherwise the panel's own is used.
    /// </summary>
    public class UIPanelInfo : MonoBehaviour, UIRootNode
    {
        public FENNOVOLabel label_text;
        public UI2DSprite spr_helper;
        public UIButton button_close;

        static UIPanelInfo instValue;

        /// <summary>
        /// The help topic that was asked for last, e.g. "maze".
        /// </summary>
        string link_button_tag = string.Empty;

        bool is_helper_saved;
        Sprite default_helper_sprite;
        Vector3 default_helper_pos;

        /// <summary>
        /// Looked up from the scene on first use and cached after that.
        /// </summary>
        public static UIPanelInfo instance
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIPanelInfo>();
                }
                return instValue;
            }
        }

        void Awake()
        {
            EventDelegate.Add(button_close.onClick, OnClose);
        }

        public void SetLinkButtonTag(string topic)
        {
            link_button_tag = topic;
        }

        public static void ShowInfo(string text, string topic)
        {
            instance.Show(text, topic, null, Vector3.zero);
        }

        public static void ShowInfo(string text, string topic, Sprite helper, Vector3 helper_pos)
        {
            instance.Show(text, topic, helper, helper_pos);
        }

        /// <summary>
        /// The panel's own helper sprite and place are remembered on the first show, so a later
        /// show without a helper puts them back.
        /// </summary>
        void Show(string text, string topic, Sprite helper, Vector3 helper_pos)
        {
            Log.Write("UIPanelInfo.Show topic={0}, asked={1}", topic, link_button_tag);
            if (!is_helper_saved)
            {
                is_helper_saved = true;
                default_helper_sprite = spr_helper.sprite2D;
                default_helper_pos = spr_helper.transform.localPosition;
            }
            if (helper != null)
            {
                spr_helper.sprite2D = helper;
                spr_helper.transform.localPosition = helper_pos;
            }
            else
            {
                spr_helper.sprite2D = default_helper_sprite;
                spr_helper.transform.localPosition = default_helper_pos;
            }
            gameObject.SetActive(true);
            label_text.SetNull();
            label_text.GenerateLabelObjects(text);
        }

        public void OnClose()
        {
            AudioManager.PlaySound(AudioManager.SoundList.Close);
            label_text.SetNull();
            gameObject.SetActive(false);
        }
    }
}
