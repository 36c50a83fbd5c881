// Stand-in for NGUI's UIEventListener (the library is not available): delegates called by the
// input messages of its object. There is no device input: OnClick() is the message that a click
// sends, and tests call it.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    /// <summary>The object's listener, added if it has none.</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
            listener = go.AddComponent<UIEventListener>();
        return listener;
    }

    public void OnClick()
    {
        onClick?.Invoke(gameObject);
    }
}
