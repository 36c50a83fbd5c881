namespace FENNOVO {
    using UnityEngine;

    /// <summary>
    /// Stacks the active child buttons from the top down, each below the one before it by its
    /// widget's height and spacing, so hidden buttons leave no gap.
    /// </summary>
    public class FENNOVO_BtnsPositioner : MonoBehaviour {
        public float spacing = 10f;

        public void UpdatePositions() {
            float y = 0;
            foreach (Transform child in transform) {
                if (!child.gameObject.activeSelf)
                    continue;
                child.localPosition = new Vector3(child.localPosition.x, y, child.localPosition.z);
                UIWidget w = child.GetComponent<UIWidget>();
                y -= (w != null ? w.height : 0) + spacing;
            }
        }
    }
}
