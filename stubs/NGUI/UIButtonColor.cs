// Stand-in for NGUI's UIButtonColor (the library is not available): tints the widget on its object
// by state: defaultColor when normal, pressed while pressed, grey when disabled. There is no device
// input; OnPress(bool) is the message that pressing would send.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Pressed,
        Disabled,
    }

    public Color pressed = new Color(0.7f, 0.7f, 0.7f, 1f);

    Color mDefaultColor = Color.white;
    bool mColorKnown;
    State mState = State.Normal;

    /// <summary>The normal tint; at first, the colour that the widget had.</summary>
    public Color defaultColor
    {
        get
        {
            CacheDefaultColor();
            return mDefaultColor;
        }
        set
        {
            mColorKnown = true;
            mDefaultColor = value;
            if (mState == State.Normal)
                Tint();
        }
    }

    public State state => mState;

    protected void SetState(State s)
    {
        CacheDefaultColor();
        mState = s;
        Tint();
    }

    void CacheDefaultColor()
    {
        if (mColorKnown)
            return;
        mColorKnown = true;
        UIWidget w = GetComponent<UIWidget>();
        if (w != null)
            mDefaultColor = w.color;
    }

    void Tint()
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w == null)
            return;
        w.color = mState == State.Pressed ? pressed : mState == State.Disabled ? Color.grey : mDefaultColor;
    }

    protected virtual bool canPress => enabled;

    /// <summary>The message that a press (true) or release (false) sends.</summary>
    public void OnPress(bool isPressed)
    {
        if (canPress)
            SetState(isPressed ? State.Pressed : State.Normal);
    }
}
