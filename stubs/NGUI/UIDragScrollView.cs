// Stand-in for NGUI's UIDragScrollView (the library is not available): makes dragging its object
// drag a scroll view. There is no device input; the scroll view is kept.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}
