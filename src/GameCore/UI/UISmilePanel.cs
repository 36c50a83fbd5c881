using System.Collections.Generic;
using GameCore.Common;
using GameCore.Tools.FENNOVO;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI
{
    /// <summary>
    /// Smiley picker for the chat, forum and mail inputs. A picked smiley's tag is appended to the
    /// input that opened the panel, and the panel closes.
    /// </summary>
    public class UISmilePanel : MonoBehaviour, UIRootNode
    {
        public GameObject smile_prefab;
        public UIGrid grid;
        public UIButton button_close;

        static UISmilePanel instValue;

        UIInput target_input;
        List<GameObject> smiles = new List<GameObject>();

        /// <summary>
        /// Looked up from the scene on first use and cached after that.
        /// </summary>
        public static UISmilePanel Inst
        {
            get
            {
                if (instValue == null)
                {
                    instValue = ActionManager.Instance.State.GetSceneComponent<UISmilePanel>();
                }
                return instValue;
            }
        }

        void Awake()
        {
            EventDelegate.Add(button_close.onClick, OnClose);
        }

        public void OnActive(UIInput input)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            target_input = input;
            if (smiles.Count == 0)
            {
                BuildSmiles();
            }
            gameObject.SetActive(true);
        }

        /// <summary>
        /// One button a smiley known to FENNOVO_BBcodes, built once; empty tags are skipped.
        /// </summary>
        void BuildSmiles()
        {
            FENNOVO_BBcodes bb = FENNOVO_BBcodes.inst;
            if (bb == null)
            {
                return;
            }
            for (int i = 0; i < bb.listSmilesTags.Count; i++)
            {
                string smile_tag = bb.listSmilesTags[i];
                if (string.IsNullOrEmpty(smile_tag))
                {
                    continue;
                }
                GameObject smile = NGUITools.AddChild(grid.gameObject, smile_prefab);
                smile.SetActive(true);
                if (i < bb.listSmilesSprites.Count)
                {
                    smile.GetComponent<UI2DSprite>().sprite2D = bb.listSmilesSprites[i];
                }
                EventDelegate.Add(smile.GetComponent<UIButton>().onClick, () => { OnSmile(smile_tag); });
                smiles.Add(smile);
            }
            grid.Reposition();
        }

        void OnSmile(string smile_tag)
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            if (target_input != null)
            {
                target_input.value = target_input.value + smile_tag;
            }
            OnClose();
        }

        public void OnClose()
        {
            target_input = null;
            gameObject.SetActive(false);
        }
    }
}
