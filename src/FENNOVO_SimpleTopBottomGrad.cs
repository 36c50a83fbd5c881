/*
 * Fades two gradient widgets at the top and bottom of an NGUI scroll view, recomputed every frame,
 * according to how much content lies beyond each edge of the panel's clip region.
 */
using UnityEngine;

public class FENNOVO_SimpleTopBottomGrad : MonoBehaviour
{
    const float gradientField = 200f;

    public GameObject topGradient;
    public GameObject bottomGradient;

    UIScrollView scrollViewValue;
    /// <summary>
    /// Looks for the scroll view on this object, then on its parent, and caches the first one
    /// found.
    /// </summary>
    public UIScrollView scrollView
    {
        get
        {
            if (scrollViewValue == null)
            {
                scrollViewValue = GetComponent<UIScrollView>();
            }
            if (scrollViewValue == null)
            {
                scrollViewValue = transform.parent.GetComponent<UIScrollView>();
            }

            return scrollViewValue;
        }
    }

    float topDiv, bottomDiv;
    float maxDiv;

    void Update()
    {
        #region Увеличиваем ScrollView, если появилась возможность
        bool isScrollResetted = false;
        scrollView.InvalidateBounds();
        #endregion
        // maxDiv is half the overflow, so content 1000 high in a 600 clip gives 200. div is the
        // content centre's offset from the clip centre less softness, so at div 100 the sides get
        // 300 and 100.
        maxDiv = (scrollView.bounds.size.y - scrollView.GetComponent<UIPanel>().baseClipRegion.w) * 0.5f;

        float div = -scrollView.GetComponent<UIPanel>().clipOffset.y + scrollView.bounds.center.y - scrollView.GetComponent<UIPanel>().baseClipRegion.y;
        div -= scrollView.GetComponent<UIPanel>().clipSoftness.y;

        topDiv = maxDiv + div;
        UpdateGradient(topGradient, topDiv);

        bottomDiv = maxDiv - div;
        UpdateGradient(bottomGradient, bottomDiv);
    }

    void UpdateGradient(GameObject grad, float div)
    {
        if (grad == null)
            return;

        UIWidget widget = grad.GetComponent<UIWidget>();

        // Alpha rises linearly over the first 200 units, so 100 units of overflow gives 0.5.
        if (div < gradientField)
        {
            if(div <= 0)
            {
                widget.alpha = 0;
            }
            else
            {
                widget.alpha = div / gradientField;
            }
        }
        else
        {
            widget.alpha = 1;
        }
    }
}
