// Stand-in for NGUI's NGUIMath (the library is not available): screen-to-UI conversions, plus the
// rectangle helpers that the other NGUI stand-ins share. Under a UIRoot, a screen point maps to the
// root's virtual pixels (see UIRoot); elsewhere it goes through the camera that draws the layer.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>A screen point in relativeTo's space.</summary>
    public static Vector3 ScreenToPixels(Vector2 pos, Transform relativeTo)
    {
        UIRoot root = FindRoot(relativeTo);
        if (root != null)
        {
            Vector2 size = root.screenSize;
            float scale = Screen.height > 0 ? (float)root.activeHeight / Screen.height : 1f;
            var inRoot = new Vector3(pos.x * scale - size.x * 0.5f, pos.y * scale - size.y * 0.5f, 0f);
            return relativeTo.InverseTransformPoint(root.transform.TransformPoint(inRoot));
        }
        Camera cam = NGUITools.FindCameraForLayer(relativeTo.gameObject.layer);
        if (cam == null)
            return pos;
        Vector3 world = cam.ViewportToWorldPoint(cam.ScreenToViewportPoint(pos));
        return relativeTo.InverseTransformPoint(world);
    }

    /// <summary>A screen point in the space of relativeTo's parent (where its localPosition lives).</summary>
    public static Vector3 ScreenToParentPixels(Vector2 pos, Transform relativeTo)
    {
        Transform parent = relativeTo.parent;
        if (parent == null)
        {
            Vector3 p = ScreenToPixels(pos, relativeTo);
            return relativeTo.TransformPoint(p);
        }
        return ScreenToPixels(pos, parent);
    }

    internal static Vector2 GetPivotOffset(UIWidget.Pivot pivot)
    {
        float x = pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.Left || pivot == UIWidget.Pivot.BottomLeft ? 0f
            : pivot == UIWidget.Pivot.TopRight || pivot == UIWidget.Pivot.Right || pivot == UIWidget.Pivot.BottomRight ? 1f : 0.5f;
        float y = pivot == UIWidget.Pivot.BottomLeft || pivot == UIWidget.Pivot.Bottom || pivot == UIWidget.Pivot.BottomRight ? 0f
            : pivot == UIWidget.Pivot.TopLeft || pivot == UIWidget.Pivot.Top || pivot == UIWidget.Pivot.TopRight ? 1f : 0.5f;
        return new Vector2(x, y);
    }

    /// <summary>A rectangle (left, bottom, right, top) of from's space as seen in to's space
    /// (world space if to is null): the box around its converted corners.</summary>
    internal static Vector4 ConvertSides(Transform from, Vector4 rect, Transform to)
    {
        Vector3 a = from.TransformPoint(new Vector3(rect.x, rect.y, 0f));
        Vector3 b = from.TransformPoint(new Vector3(rect.z, rect.w, 0f));
        if (to != null)
        {
            a = to.InverseTransformPoint(a);
            b = to.InverseTransformPoint(b);
        }
        return new Vector4(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
    }

    internal static UIRoot FindRoot(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            UIRoot root = t.GetComponent<UIRoot>();
            if (root != null)
                return root;
        }
        return null;
    }

    /// <summary>The screen's size in the pixels of t's UIRoot (screen pixels when there is none).</summary>
    internal static Vector2 ScreenSizeInPixels(Transform t)
    {
        UIRoot root = FindRoot(t);
        return root != null ? root.screenSize : new Vector2(Screen.width, Screen.height);
    }

    /// <summary>The box around the active enabled widgets under content (content included), in
    /// relativeTo's space. Zero size at relativeTo's origin when there are none.</summary>
    internal static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        bool any = false;
        Vector4 box = Vector4.zero;
        foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled)
                continue;
            Vector4 s = w.GetSides(relativeTo);
            box = any ? new Vector4(Mathf.Min(box.x, s.x), Mathf.Min(box.y, s.y), Mathf.Max(box.z, s.z), Mathf.Max(box.w, s.w)) : s;
            any = true;
        }
        if (!any)
            return new Bounds(Vector3.zero, Vector3.zero);
        return new Bounds(new Vector3((box.x + box.z) * 0.5f, (box.y + box.w) * 0.5f, 0f), new Vector3(box.z - box.x, box.w - box.y, 0f));
    }
}
