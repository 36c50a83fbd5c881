// Stand-in for NGUI's UIScrollView (the library is not available): scrolls the widgets under its
// UIPanel by moving the panel and shifting the panel's clipOffset back, so that the clip region
// stays in place while the content moves. There is no device input, so nothing is ever dragged.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
    }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public bool disableDragIfFits;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public OnDragNotification onMomentumMove;

    public UIPanel panel => GetComponent<UIPanel>();

    public bool isDragging => false;

    public Vector3 currentMomentum => Vector3.zero;

    /// <summary>The box around the widgets under the scroll view, in its space.</summary>
    public Bounds bounds => NGUIMath.CalculateRelativeWidgetBounds(transform, transform);

    /// <summary>The bounds are measured on every read, so there is nothing to invalidate.</summary>
    public void InvalidateBounds()
    {
    }

    /// <summary>Moves the content by relative (in the scroll view's parent space); the clip region stays.</summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null)
            p.clipOffset -= new Vector2(relative.x, relative.y);
    }

    /// <summary>Lines the content up with the view at contentPivot (on the axis that it moves along),
    /// e.g. the top of the content at the top of the view. Only while active and enabled.</summary>
    public void ResetPosition()
    {
        if (!isActiveAndEnabled)
            return;
        SpringPanel spring = GetComponent<SpringPanel>();
        if (spring != null)
            spring.enabled = false;
        UIPanel p = panel;
        if (p == null)
            return;
        Bounds b = bounds;
        Vector4 view = p.GetLocalRect();
        Vector2 po = NGUIMath.GetPivotOffset(contentPivot);
        Vector3 d = Vector3.zero;
        if (movement == Movement.Horizontal)
            d.x = Mathf.Lerp(view.x, view.z, po.x) - (b.center.x + (po.x - 0.5f) * b.size.x);
        else
            d.y = Mathf.Lerp(view.y, view.w, po.y) - (b.center.y + (po.y - 0.5f) * b.size.y);
        MoveRelative(d);
    }

    /// <summary>A scroll wheel turn: delta is a part of the view's size; a positive delta shows what
    /// lies above (or left), moving the content down (or right).</summary>
    public void Scroll(float delta)
    {
        if (!isActiveAndEnabled || delta == 0f)
            return;
        UIPanel p = panel;
        if (p == null)
            return;
        Vector2 view = p.GetViewSize();
        if (movement == Movement.Horizontal)
            MoveRelative(new Vector3(delta * view.x, 0f, 0f));
        else
            MoveRelative(new Vector3(0f, -delta * view.y, 0f));
    }

    /// <summary>There are no scroll bars to follow, so the position stays.</summary>
    public void UpdatePosition()
    {
    }
}
