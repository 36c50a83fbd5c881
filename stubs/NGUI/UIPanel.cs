// Stand-in for NGUI's UIPanel (the library is not available): the holder of widgets, with alpha,
// depth and a clip region. Nothing is drawn or clipped; the values are kept. A panel whose
// baseClipRegion has a size shows that region (moved by clipOffset); any other panel shows the
// whole screen.
using UnityEngine;

public class UIPanel : UIRect
{
    float mAlpha = 1f;
    int mDepth;
    Vector4 mClipRange = Vector4.zero;
    Vector2 mClipOffset = Vector2.zero;
    Vector2 mClipSoftness = Vector2.zero;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    /// <summary>The clip region before the offset: centre x, y and size z, w, in the panel's space.</summary>
    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    public Vector2 clipSoftness
    {
        get { return mClipSoftness; }
        set { mClipSoftness = value; }
    }

    internal bool hasClipRegion => mClipRange.z > 0f && mClipRange.w > 0f;

    public float height => GetViewSize().y;

    /// <summary>The size of the clip region, or of the screen (in UIRoot pixels) when there is none.</summary>
    public Vector2 GetViewSize()
    {
        if (hasClipRegion)
            return new Vector2(mClipRange.z, mClipRange.w);
        return NGUIMath.ScreenSizeInPixels(transform);
    }

    internal override Vector4 GetLocalRect()
    {
        Vector2 size = GetViewSize();
        float cx = hasClipRegion ? mClipRange.x + mClipOffset.x : 0f;
        float cy = hasClipRegion ? mClipRange.y + mClipOffset.y : 0f;
        return new Vector4(cx - size.x * 0.5f, cy - size.y * 0.5f, cx + size.x * 0.5f, cy + size.y * 0.5f);
    }

    internal override Vector4 GetSides(Transform relativeTo)
    {
        if (!hasClipRegion)
        {
            UIRoot root = NGUIMath.FindRoot(transform);
            if (root != null)
                return SidesOf(root.transform, relativeTo);
        }
        return base.GetSides(relativeTo);
    }

    // Only a clip region is moved by anchors; it is kept in the panel's space.
    protected override void OnAnchor(float left, float bottom, float right, float top)
    {
        if (!hasClipRegion)
            return;
        Vector3 pos = transform.localPosition;
        mClipRange = new Vector4(
            (left + right) * 0.5f - pos.x - mClipOffset.x,
            (bottom + top) * 0.5f - pos.y - mClipOffset.y,
            right - left,
            top - bottom);
    }
}
