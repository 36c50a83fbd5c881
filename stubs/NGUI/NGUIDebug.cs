// Stand-in for NGUI's NGUIDebug (the library is not available): the on-screen debug text. Nothing
// is drawn; the lines are kept (until Clear) and written to the log.
using System.Collections.Generic;
using UnityEngine;

public static class NGUIDebug
{
    static readonly List<string> lines = new List<string>();

    public static void Log(string text)
    {
        lines.Add(text);
        Debug.Log(text);
    }

    public static void Clear()
    {
        lines.Clear();
    }
}
