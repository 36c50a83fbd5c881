// Stand-in for NGUI's UITable (the library is not available): Reposition lays the active children
// out, in their order, by the size of their own widgets: rows of `columns` cells (0: all in one
// row) going down, each column as wide as its widest child and each row as high as its highest,
// with padding around each child. repositionNow asks for it on the next frame; it also runs when
// the table starts.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public int columns;
    public Vector2 padding = Vector2.zero;
    public bool repositionNow;

    void Start()
    {
        Reposition();
    }

    void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    public void Reposition()
    {
        List<Transform> children = UIGrid.ActiveChildren(transform);
        var sizes = new Bounds[children.Count];
        int cols = columns > 0 ? columns : Mathf.Max(children.Count, 1);
        int rows = (children.Count + cols - 1) / cols;
        var colWidth = new float[cols];
        var rowHeight = new float[rows];
        for (int i = 0; i < children.Count; i++)
        {
            sizes[i] = NGUIMath.CalculateRelativeWidgetBounds(children[i], children[i]);
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], sizes[i].size.x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], sizes[i].size.y);
        }
        float y = 0f;
        for (int r = 0; r < rows; r++)
        {
            float x = 0f;
            for (int c = 0; c < cols && r * cols + c < children.Count; c++)
            {
                int i = r * cols + c;
                Transform child = children[i];
                Bounds b = sizes[i];
                // The child's box starts padding in from the cell's top-left corner.
                float left = b.center.x - b.size.x * 0.5f;
                float top = b.center.y + b.size.y * 0.5f;
                child.localPosition = new Vector3(x + padding.x - left, y - padding.y - top, child.localPosition.z);
                x += colWidth[c] + padding.x * 2f;
            }
            y -= rowHeight[r] + padding.y * 2f;
        }
    }
}
