using System;
using UnityEngine;
using GameCore.Common;
using GameCore.Tools;

/// <summary>
/// Helpers of _TEMP_BundleSpriteLoader: the device check, the scene kinds and the timing logs.
/// </summary>
public static class _TEMP_BundleSpriteLoaderTools
{
    /// <summary>
    /// Least memory, in MB, that the game runs with.
    /// </summary>
    public const int MinSystemMemory = 512;

    /// <summary>
    /// True when the device has at least MinSystemMemory MB of memory.
    /// </summary>
    public static bool CheckSystemRequirements()
    {
        int memory = SystemInfo.systemMemorySize;
        Log.Write("System memory = {0} MB", memory);
        return memory >= MinSystemMemory;
    }

    /// <summary>
    /// True for a scene that is loaded from a downloaded bundle (its ltype has "B" and no "R"),
    /// as opposed to one built into the application.
    /// </summary>
    public static bool IsBundleScene(string scene_name)
    {
        _TEMP_BundleSpriteLoader loader = StateMachine.TBSL;
        if (loader == null || scene_name == null)
        {
            return false;
        }
        int index = loader.L_different_scenes.IndexOf(scene_name.ToLower());
        if (index < 0 || index >= loader.L_different_ltype.Count)
        {
            return false;
        }
        string ltype = loader.L_different_ltype[index];
        return ltype.IndexOf("B") >= 0 && ltype.IndexOf("R") < 0;
    }

    /// <summary>
    /// Milliseconds in a span of DateTime ticks.
    /// </summary>
    public static float TicksToMilesecondsFloat(long ticks)
    {
        return (float)(ticks / (double)TimeSpan.TicksPerMillisecond);
    }

    /// <summary>
    /// Logs the span in milliseconds under the label; on screen as well when toScreen is true.
    /// </summary>
    public static void TicksToMileseconds(long ticks, bool toScreen, string label)
    {
        string text = string.Format("{0}: {1:0} ms", label, TicksToMilesecondsFloat(ticks));
        if (toScreen)
        {
            Log.WriteToScreen(text);
        }
        else
        {
            Log.Write(text);
        }
    }
}
