// Stand-in for NGUI's UI2DSprite (the library is not available): a widget showing a Unity Sprite.
// Nothing is drawn; the sprite, border and shader are kept.
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
    [SerializeField] Sprite mSprite;
    Vector4 mBorder = Vector4.zero;
    Shader mShader;

    public Sprite sprite2D
    {
        get { return mSprite; }
        set { mSprite = value; }
    }

    /// <summary>The slice borders in pixels: left, bottom, right, top.</summary>
    public Vector4 border
    {
        get { return mBorder; }
        set { mBorder = value; }
    }

    public Shader shader
    {
        get { return mShader; }
        set { mShader = value; }
    }

    // A sliced sprite is never narrower or lower than its borders.
    public override int minWidth =>
        type == Type.Sliced ? Mathf.Max(2, Mathf.RoundToInt(mBorder.x + mBorder.z)) : 2;

    internal override int minHeight =>
        type == Type.Sliced ? Mathf.Max(2, Mathf.RoundToInt(mBorder.y + mBorder.w)) : 2;
}
