// Stand-in for NGUI's UIToggle (the library is not available): an on/off value that starts as
// startsActive. There is no device input: OnClick() is the message that a click sends.
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public bool startsActive;

    bool mValue;
    bool mStarted;

    /// <summary>On or off; before the toggle has started, startsActive.</summary>
    public bool value
    {
        get { return mStarted ? mValue : startsActive; }
        set
        {
            if (!mStarted)
                startsActive = value;
            mValue = value;
        }
    }

    void Start()
    {
        mValue = startsActive;
        mStarted = true;
    }

    /// <summary>The message that a click sends: flips the value.</summary>
    public void OnClick()
    {
        if (enabled)
            value = !value;
    }
}
