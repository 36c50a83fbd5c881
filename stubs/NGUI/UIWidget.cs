// Stand-in for NGUI's UIWidget (the library is not available): a rectangle of width x height
// around its pivot, with colour (whose a is the alpha) and depth. Nothing is drawn; the values are
// kept, and anchors, SetRect and ResizeCollider place and size the rectangle.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    public enum AspectRatioSource
    {
        Free,
        BasedOnHeight,
    }

    public delegate void OnRenderCallback(Material mat);

    /// <summary>Called with the material when the widget is drawn; nothing is drawn here.</summary>
    public OnRenderCallback mOnRender;

    /// <summary>Nothing is drawn, so it makes no difference here.</summary>
    public bool hideIfOffScreen;

    AspectRatioSource mKeepAspectRatio = AspectRatioSource.Free;
    float mAspectRatio = 1f;
    Color mColor = Color.white;
    Pivot mPivot = Pivot.Center;
    int mWidth = 100;
    int mHeight = 100;
    int mDepth;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set { mPivot = value; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public virtual int minWidth => 2;
    internal virtual int minHeight => 2;

    public int width
    {
        get { return mWidth; }
        set { SetSize(value, mHeight); }
    }

    public int height
    {
        get { return mHeight; }
        set { SetSize(mWidth, value); }
    }

    /// <summary>With BasedOnHeight, the width is always height x aspectRatio.</summary>
    public AspectRatioSource keepAspectRatio
    {
        get { return mKeepAspectRatio; }
        set
        {
            mKeepAspectRatio = value;
            SetSize(mWidth, mHeight);
        }
    }

    /// <summary>Width over height.</summary>
    public float aspectRatio
    {
        get { return mAspectRatio; }
        set
        {
            mAspectRatio = value;
            SetSize(mWidth, mHeight);
        }
    }

    // The size, kept to the minimum and the aspect ratio.
    void SetSize(int w, int h)
    {
        mHeight = Mathf.Max(h, minHeight);
        mWidth = mKeepAspectRatio == AspectRatioSource.BasedOnHeight
            ? Mathf.RoundToInt(mHeight * mAspectRatio)
            : w;
        mWidth = Mathf.Max(mWidth, minWidth);
    }

    public Vector2 localSize => new Vector2(mWidth, mHeight);

    /// <summary>Where the pivot sits in the rectangle: (0, 0) bottom-left to (1, 1) top-right.</summary>
    internal Vector2 pivotOffset => NGUIMath.GetPivotOffset(mPivot);

    /// <summary>Nothing is built or drawn, so there is nothing to rebuild.</summary>
    public void MarkAsChanged()
    {
    }

    /// <summary>Nothing is built or drawn: no geometry is updated.</summary>
    public bool UpdateGeometry(int frame) => false;

    /// <summary>Sets the rectangle in the parent's space: (x, y) is its bottom-left corner.</summary>
    public void SetRect(float x, float y, float width, float height)
    {
        Vector2 po = pivotOffset;
        SetSize(Mathf.RoundToInt(width), Mathf.RoundToInt(height));
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(x + po.x * mWidth, y + po.y * mHeight, pos.z);
    }

    /// <summary>Fits the BoxCollider on this object, if any, to the rectangle.</summary>
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
            return;
        Vector4 r = GetLocalRect();
        box.center = new Vector3((r.x + r.z) * 0.5f, (r.y + r.w) * 0.5f, box.center.z);
        box.size = new Vector3(r.z - r.x, r.w - r.y, box.size.z);
    }

    internal override Vector4 GetLocalRect()
    {
        Vector2 po = pivotOffset;
        float left = -po.x * mWidth;
        float bottom = -po.y * mHeight;
        return new Vector4(left, bottom, left + mWidth, bottom + mHeight);
    }

    protected override void OnAnchor(float left, float bottom, float right, float top)
    {
        Vector2 po = pivotOffset;
        SetSize(Mathf.RoundToInt(right - left), Mathf.RoundToInt(top - bottom));
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Lerp(left, right, po.x), Mathf.Lerp(bottom, top, po.y), pos.z);
    }
}
