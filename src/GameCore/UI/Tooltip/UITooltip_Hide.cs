/*
 * Hides the shared tooltip when this object is clicked, if it is showing.
 */
using UnityEngine;

namespace GameCore.UI.Tooltip {
    public class UITooltip_Hide : MonoBehaviour {

        void OnClick() {
            if (UITooltip.IsShown()) {
                UITooltip.Hide();
                return;
            }
        }
    }
}
