/*
 * Shows a boss screen with the common panel and the boss icon for id 1, and queues the TravelEnter
 * request when OnFight is called.
 */
using GameCore.Common;
using GameCore.Tools;
using GameCore.UI.Common;
using GameCore.Tools.Memory;
using UnityEngine;
using GameCore.Data;

namespace GameCore.UI.Travel {
    public class UITravelComplete : MonoBehaviour, UIRootNode {
        public UI2DSprite boss_image_common;
        public UI2DSprite boss_image_rare;
        public GameObject panel_common;
        public GameObject panel_rare;
            
        /// <summary>
        /// Always uses boss icon 1 and the common panel and hides the rare panel; the activeSelf
        /// checks skip SetActive calls that would change nothing.
        /// </summary>
        public void Set() {
            Log.Write("boss_image set = 1");
            boss_image_common.sprite2D = IconCollection.GetBossIcon(1);
            if (!panel_common.gameObject.activeSelf) {
                panel_common.gameObject.SetActive(true);
            };
            if (panel_rare.gameObject.activeSelf) {
                panel_rare.gameObject.SetActive(false);
            };
        }

        public void OnFight() {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.TravelEnter);
        }
    }
}
