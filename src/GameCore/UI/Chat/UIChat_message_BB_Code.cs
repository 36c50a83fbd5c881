using UnityEngine;

namespace GameCore.UI.Chat
{
    /// <summary>
    /// Switches a chat post's "Label_Message" to rich-text rendering (smiles and BB codes) through
    /// FENNOVOLabel, with the image settings of Prefab's FENNOVOLabel, and switches it back when the
    /// post is disabled so that a reused post starts as plain text.
    /// </summary>
    public class UIChat_message_BB_Code : MonoBehaviour
    {
        public GameObject Prefab;

        /// <summary>
        /// With isOnlySmiles only the smile tags are turned into images.
        /// </summary>
        public void Init_BB_code(bool isOnlySmiles)
        {
            UILabel label = transform.Find("Label_Message").GetComponent<UILabel>();
            label.pivot = UIWidget.Pivot.TopLeft;

            FENNOVOLabel bb_label = label.gameObject.AddMissingComponent<FENNOVOLabel>();
            FENNOVOLabel settings = Prefab.GetComponent<FENNOVOLabel>();
            bb_label.Obj_to_save = settings.Obj_to_save;
            bb_label.Spr_null = settings.Spr_null;
            bb_label.Is_only_smiles = isOnlySmiles;
            bb_label.isResizeSmilesToText = true;
            bb_label.V_img_scale = 1f;
            bb_label.V_spacing = 8;
            bb_label.GenerateLabelObjects(label.text);
        }

        void OnDisable()
        {
            Transform label = transform.Find("Label_Message");
            if (label == null)
            {
                return;
            }
            FENNOVOLabel bb_label = label.GetComponent<FENNOVOLabel>();
            if (bb_label != null)
            {
                bb_label.SetNull();
                Destroy(bb_label);
                label.GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeHeight;
            }
        }
    }
}
