// Stand-in for NGUI's UIButton (the library is not available): a button whose click runs onClick.
// There is no device input: OnClick() is the message that a click sends, and tests call it. A
// disabled button (isEnabled false, which also turns its collider off) ignores clicks. The sprite
// set as normalSprite2D is shown by the object's UI2DSprite.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    public Sprite hoverSprite2D;

    Sprite mNormalSprite2D;

    public bool isEnabled
    {
        get
        {
            if (!enabled)
                return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (col != null)
                col.enabled = value;
            else
                enabled = value;
            SetState(value ? State.Normal : State.Disabled);
        }
    }

    public Sprite normalSprite2D
    {
        get
        {
            if (mNormalSprite2D == null)
            {
                UI2DSprite sprite = GetComponent<UI2DSprite>();
                if (sprite != null)
                    mNormalSprite2D = sprite.sprite2D;
            }
            return mNormalSprite2D;
        }
        set
        {
            mNormalSprite2D = value;
            UI2DSprite sprite = GetComponent<UI2DSprite>();
            if (sprite != null)
                sprite.sprite2D = value;
        }
    }

    protected override bool canPress => isEnabled;

    /// <summary>The message that a click sends: runs onClick if the button is enabled.</summary>
    public void OnClick()
    {
        if (isEnabled)
            EventDelegate.Execute(onClick);
    }
}
