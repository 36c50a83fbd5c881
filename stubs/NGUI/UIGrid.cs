// Stand-in for NGUI's UIGrid (the library is not available): Reposition places the active children,
// in their order, on cells of cellWidth x cellHeight from the grid's origin: along a row
// (Horizontal) or down a column (Vertical), a new line after maxPerLine cells (0: one line).
// repositionNow asks for it on the next frame; it also runs when the grid starts.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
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
        int index = 0;
        foreach (Transform child in ActiveChildren(transform))
        {
            int line = maxPerLine > 0 ? index / maxPerLine : 0;
            int cell = maxPerLine > 0 ? index % maxPerLine : index;
            float x = arrangement == Arrangement.Horizontal ? cell * cellWidth : line * cellWidth;
            float y = arrangement == Arrangement.Horizontal ? -line * cellHeight : -cell * cellHeight;
            child.localPosition = new Vector3(x, y, child.localPosition.z);
            index++;
        }
    }

    internal static List<Transform> ActiveChildren(Transform parent)
    {
        var list = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.gameObject.activeSelf)
                list.Add(child);
        }
        return list;
    }
}
