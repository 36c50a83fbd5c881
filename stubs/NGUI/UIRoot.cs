// Stand-in for NGUI's UIRoot (the library is not available): the top of the UI. Its space is the
// screen in virtual pixels: manualHeight high, as wide as the screen's aspect gives, centred on it.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    /// <summary>The enabled roots.</summary>
    public static List<UIRoot> list = new List<UIRoot>();

    public int manualHeight = 720;

    public int activeHeight => manualHeight;

    internal Vector2 screenSize =>
        new Vector2(Screen.height > 0 ? (float)activeHeight * Screen.width / Screen.height : activeHeight, activeHeight);

    void OnEnable()
    {
        if (!list.Contains(this))
            list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }

    void OnDestroy()
    {
        list.Remove(this);
    }
}
