/*
 * Each frame, unless isActive is off or the spring is already running, measures the content's top
 * edge against the panel's clip region. If that offset is positive, it aims a SpringPanel at a
 * clip offset shifted by the offset plus additionalVal and enables it.
 */
using UnityEngine;

public class FENNOVO_Spring : MonoBehaviour
{
    public float additionalVal;
    UIScrollView scrollView;
    UIPanel scrollPanel;
    SpringPanel spring;
    float maxDiv;

    bool isAwaked = false;
    public bool isActive = true;
    void Awake()
    {
        // isAwaked lets Update call Awake every frame while the setup runs only once.
        if (isAwaked)
            return;
        isAwaked = true;
        scrollView = GetComponent<UIScrollView>();
        scrollPanel = GetComponent<UIPanel>();
        spring = NGUITools.AddMissingComponent<SpringPanel>(gameObject);
    }

    void Update()
    {
        if (!isActive)
            return;
        Awake();

        if (spring.enabled)
        {
            return;
        }

        float div = -scrollPanel.clipOffset.y + scrollView.bounds.center.y + scrollView.bounds.size.y * 0.5f - scrollPanel.baseClipRegion.y;
        div -= scrollPanel.clipSoftness.y;

        float tmp = maxDiv + div;
        if(tmp > 0)
        {
            spring.target = -Vector3.up * (scrollPanel.clipOffset.y + tmp + additionalVal);
            spring.enabled = true;
        }
    }
}
