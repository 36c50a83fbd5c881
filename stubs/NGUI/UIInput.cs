// Stand-in for NGUI's UIInput (the library is not available): an editable text shown by its label
// (the value, or defaultText while the value is empty and the input not selected). Setting value
// runs onChange when it changes; Submit runs onSubmit. There is no keyboard.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public UILabel label;
    public int characterLimit;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    string mValue = "";
    string mDefaultText = "";
    bool mSelected;
    int mCursor;

    public string value
    {
        get { return mValue; }
        set
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit)
                value = value.Substring(0, characterLimit);
            mCursor = value.Length;
            if (value == mValue)
            {
                UpdateLabel();
                return;
            }
            mValue = value;
            UpdateLabel();
            EventDelegate.Execute(onChange);
        }
    }

    /// <summary>The same as value.</summary>
    public string text
    {
        get { return value; }
        set { this.value = value; }
    }

    public string defaultText
    {
        get { return mDefaultText; }
        set
        {
            mDefaultText = value ?? "";
            UpdateLabel();
        }
    }

    /// <summary>Whether the input has the focus (it would take the typing).</summary>
    public bool isSelected
    {
        get { return mSelected; }
        set
        {
            mSelected = value;
            UpdateLabel();
        }
    }

    /// <summary>Where typing goes in: the end of the value, since nothing is typed.</summary>
    public int cursorPosition => mCursor;

    public void RemoveFocus()
    {
        isSelected = false;
    }

    public void UpdateLabel()
    {
        if (label != null)
            label.text = mValue.Length == 0 && !mSelected ? mDefaultText : mValue;
    }

    /// <summary>What pressing Enter does: runs onSubmit.</summary>
    public void Submit()
    {
        EventDelegate.Execute(onSubmit);
    }
}
