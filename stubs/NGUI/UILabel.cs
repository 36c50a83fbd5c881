// Stand-in for NGUI's UILabel (the library is not available): a widget holding a text and its print
// settings. Nothing is printed or measured: BBCode stays in the text, and the size is the widget's
// width and height as set.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ResizeFreely,
        ResizeHeight,
    }

    string mText = "";
    int mFontSize = 16;
    Font mTrueTypeFont;
    Overflow mOverflow = Overflow.ShrinkContent;
    NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    Color mGradientTop = Color.white;
    Color mGradientBottom = Color.white;
    int mMaxLineCount;
    int mSpacingX;
    int mSpacingY;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { mFontSize = value; }
    }

    public Font trueTypeFont
    {
        get { return mTrueTypeFont; }
        set { mTrueTypeFont = value; }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set { mOverflow = value; }
    }

    public NGUIText.Alignment alignment
    {
        get { return mAlignment; }
        set { mAlignment = value; }
    }

    public Color gradientTop
    {
        get { return mGradientTop; }
        set { mGradientTop = value; }
    }

    public Color gradientBottom
    {
        get { return mGradientBottom; }
        set { mGradientBottom = value; }
    }

    /// <summary>The most lines printed; 0 for no limit.</summary>
    public int maxLineCount
    {
        get { return mMaxLineCount; }
        set { mMaxLineCount = Mathf.Max(value, 0); }
    }

    public int spacingX
    {
        get { return mSpacingX; }
        set { mSpacingX = value; }
    }

    public int spacingY
    {
        get { return mSpacingY; }
        set { mSpacingY = value; }
    }

    /// <summary>Text is not measured: the widget keeps the size that it has.</summary>
    public void AssumeNaturalSize()
    {
    }

    /// <summary>Text is not measured or printed: there are no print settings to prepare.</summary>
    public void UpdateNGUIText()
    {
    }
}
