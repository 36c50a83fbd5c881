/*
 * Keeps a group of UIWidget children centred on this object's starting position. Each Update first
 * lines up FreeSizeWidgets to the right of their left-anchor targets. It then measures the
 * bounding box of all direct children and shifts this transform so the box's centre lands on the
 * position recorded in Start. Every direct child and every left-anchor target must carry a
 * UIWidget.
 */
using System.Collections.Generic;

using UnityEngine;

public class ComplexWidgetPositioner : MonoBehaviour
{
    private float V_x;
    private float V_y;
    public List<UIWidget> FreeSizeWidgets = new List<UIWidget>();

    void Start()
    {
        V_x = transform.localPosition.x;
        V_y = transform.localPosition.y;
    }

    void Update()
    {
        if (transform.childCount > 0)
        {
            if (FreeSizeWidgets.Count > 0)
            {
                foreach (UIWidget child in FreeSizeWidgets)
                {
                    // Places the widget so its left edge meets the target's right edge, keeping
                    // its y. A target at x 0 with width 100 and a child of width 40 puts the child
                    // at 70.
                    child.transform.localPosition = new Vector3(child.leftAnchor.target.localPosition.x + child.leftAnchor.target.GetComponent<UIWidget>().width / 2f + child.width / 2f, child.transform.localPosition.y, 0);
                }
            }
            // Bounds are seeded from the first child so the loop only widens them. The loop then
            // includes that child again with no effect.
            float MinX = transform.GetChild(0).localPosition.x - transform.GetChild(0).GetComponent<UIWidget>().width / 2f;
            float MaxX = transform.GetChild(0).localPosition.x + transform.GetChild(0).GetComponent<UIWidget>().width / 2f;
            float MinY = transform.GetChild(0).localPosition.y - transform.GetChild(0).GetComponent<UIWidget>().height / 2f;
            float MaxY = transform.GetChild(0).localPosition.y + transform.GetChild(0).GetComponent<UIWidget>().height / 2f;

            foreach (Transform child in transform)
            {
                float Value = child.localPosition.x - child.GetComponent<UIWidget>().width / 2f;
                if (Value < MinX) MinX = Value;

                Value = child.localPosition.x + child.GetComponent<UIWidget>().width / 2f;
                if (Value > MaxX) MaxX = Value;

                Value = child.localPosition.y - child.GetComponent<UIWidget>().height / 2f;
                if (Value < MinY) MinY = Value;

                Value = child.localPosition.y + child.GetComponent<UIWidget>().height / 2f;
                if (Value > MaxY) MaxY = Value;
            }

            // Children spanning x -50 to 150 centre at 50, so x becomes V_x - 50. Child positions
            // are local to this transform, so the shift does not change the next frame's bounds.
            transform.localPosition = new Vector3(V_x - (MaxX + MinX) / 2f, V_y - (MaxY + MinY) / 2f, 0);

        }
    }
}
