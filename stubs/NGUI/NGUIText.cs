// Stand-in for NGUI's NGUIText (the library is not available): only the text alignment that labels take.
public static class NGUIText
{
    public enum Alignment
    {
        Automatic,
        Left,
        Center,
        Right,
    }
}
