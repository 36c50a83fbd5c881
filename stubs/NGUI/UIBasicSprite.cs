// Stand-in for NGUI's UIBasicSprite (the library is not available): the sprite kinds' shared
// settings (type, flip, fill amount). Nothing is drawn; the values are kept.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type
    {
        Simple,
        Sliced,
    }

    public enum Flip
    {
        Nothing,
        Horizontally,
        Both,
    }

    Type mType = Type.Simple;
    Flip mFlip = Flip.Nothing;
    float mFillAmount = 1f;

    public Type type
    {
        get { return mType; }
        set { mType = value; }
    }

    public Flip flip
    {
        get { return mFlip; }
        set { mFlip = value; }
    }

    /// <summary>The filled part, 0 to 1.</summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}
