using UnityEngine;

namespace GameCore.UI.MainMenu {
    /// <summary>
    /// Forwards drag and press to Scroller, or, if unset, to the FENNOVO_Scroller on the scene named by
    /// sceneName; events arriving before that scene is ready are dropped.
    /// </summary>
    public class UIBackgroundDragLink : MonoBehaviour {
        public FENNOVO_Scroller Scroller;
        [System.NonSerialized] 
        public UIBackground background;
        [SerializeField] private string sceneName = "UIBackground";

        public void OnDrag(Vector2 delta) {
            if (Scroller != null) {
                Scroller.OnDrag(delta);
            } else if (GameCore.Common.ActionManager.Instance.State.SceneReady(sceneName)) {
                GameCore.Common.ActionManager.Instance.State.GetScene(sceneName).GetComponent<FENNOVO_Scroller>().OnDrag(delta);
            }
        }

        public void OnPress(bool isDown) {
            if (Scroller != null) {
                Scroller.OnPress(isDown);
            } else if(GameCore.Common.ActionManager.Instance.State.SceneReady(sceneName)) {
                GameCore.Common.ActionManager.Instance.State.GetScene(sceneName).GetComponent<FENNOVO_Scroller>().OnPress(isDown);
            }
        }
    }
}
