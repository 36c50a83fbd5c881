// Stand-in for NGUI's UIRect (the library is not available): the base of widgets and panels, with
// alpha and the four anchors. An anchored side follows its target: a point between the target's
// edges (relative, 0 = left/bottom, 1 = right/top) plus a pixel offset (absolute). A target with
// a widget or panel gives its rectangle, one with a UIRoot gives the screen, any other its position.
// Anchors are applied each frame in Update, and when UpdateAnchors is called.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        internal UIRect owner;

        internal AnchorPoint()
        {
        }

        internal AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        internal AnchorPoint CopyFor(UIRect rect) =>
            new AnchorPoint { target = target, relative = relative, absolute = absolute, owner = rect };
    }

    AnchorPoint mLeft = new AnchorPoint(0f);
    AnchorPoint mRight = new AnchorPoint(1f);
    AnchorPoint mBottom = new AnchorPoint(0f);
    AnchorPoint mTop = new AnchorPoint(1f);

    // A copied component (Instantiate) gets anchor points of its own on first use.
    AnchorPoint Own(ref AnchorPoint point)
    {
        if (point.owner != this)
            point = point.CopyFor(this);
        return point;
    }

    public AnchorPoint leftAnchor => Own(ref mLeft);
    public AnchorPoint rightAnchor => Own(ref mRight);
    public AnchorPoint bottomAnchor => Own(ref mBottom);
    public AnchorPoint topAnchor => Own(ref mTop);

    public abstract float alpha { get; set; }

    internal bool isAnchored =>
        leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null;

    /// <summary>Anchors every side to t: left and bottom to its left and bottom edge, right and top
    /// to its right and top edge, with the offsets that keep this rectangle where it is now.</summary>
    public void SetAnchor(Transform t)
    {
        Vector4 mine = GetSides(transform.parent);
        leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
        leftAnchor.relative = bottomAnchor.relative = 0f;
        rightAnchor.relative = topAnchor.relative = 1f;
        if (t == null)
            return;
        Vector4 other = SidesOf(t, transform.parent);
        leftAnchor.absolute = Mathf.RoundToInt(mine.x - other.x);
        bottomAnchor.absolute = Mathf.RoundToInt(mine.y - other.y);
        rightAnchor.absolute = Mathf.RoundToInt(mine.z - other.z);
        topAnchor.absolute = Mathf.RoundToInt(mine.w - other.w);
    }

    /// <summary>Nothing is cached about the targets, so there is nothing to reset.</summary>
    public void ResetAnchors()
    {
    }

    public void ResetAndUpdateAnchors()
    {
        ResetAnchors();
        UpdateAnchors();
    }

    /// <summary>Moves and sizes this rectangle to its anchored sides (the others stay).</summary>
    public void UpdateAnchors()
    {
        if (!isAnchored)
            return;
        Transform parent = transform.parent;
        Vector4 sides = GetSides(parent);
        float left = sides.x, bottom = sides.y, right = sides.z, top = sides.w;
        if (leftAnchor.target != null)
            left = AnchorValue(leftAnchor, parent, true);
        if (rightAnchor.target != null)
            right = AnchorValue(rightAnchor, parent, true);
        if (bottomAnchor.target != null)
            bottom = AnchorValue(bottomAnchor, parent, false);
        if (topAnchor.target != null)
            top = AnchorValue(topAnchor, parent, false);
        OnAnchor(left, bottom, right, top);
    }

    public void Update()
    {
        if (isAnchored)
            UpdateAnchors();
        OnUpdate();
    }

    protected virtual void OnUpdate()
    {
    }

    float AnchorValue(AnchorPoint point, Transform relativeTo, bool horizontal)
    {
        Vector4 s = SidesOf(point.target, relativeTo);
        return horizontal
            ? Mathf.LerpUnclamped(s.x, s.z, point.relative) + point.absolute
            : Mathf.LerpUnclamped(s.y, s.w, point.relative) + point.absolute;
    }

    /// <summary>Left, bottom, right, top of this rectangle in relativeTo's space (world space if null).</summary>
    internal virtual Vector4 GetSides(Transform relativeTo)
    {
        Vector4 local = GetLocalRect();
        return NGUIMath.ConvertSides(transform, local, relativeTo);
    }

    /// <summary>Left, bottom, right, top of this rectangle in its own space.</summary>
    internal abstract Vector4 GetLocalRect();

    /// <summary>Places this rectangle at the given sides, given in its parent's space.</summary>
    protected abstract void OnAnchor(float left, float bottom, float right, float top);

    // The sides of an anchor target.
    internal static Vector4 SidesOf(Transform target, Transform relativeTo)
    {
        UIRect rect = target.GetComponent<UIRect>();
        if (rect != null)
            return rect.GetSides(relativeTo);
        UIRoot root = target.GetComponent<UIRoot>();
        if (root != null)
        {
            Vector2 size = root.screenSize;
            return NGUIMath.ConvertSides(target, new Vector4(-size.x * 0.5f, -size.y * 0.5f, size.x * 0.5f, size.y * 0.5f), relativeTo);
        }
        return NGUIMath.ConvertSides(target, Vector4.zero, relativeTo);
    }
}
