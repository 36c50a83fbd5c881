// Stand-in for NGUI's SpringPanel (the library is not available): while enabled, eases its
// panel's local position toward target each frame (moving the clip offset back, as a scroll view
// does), then disables itself on arrival.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;

    const float strength = 10f;

    void Update()
    {
        Vector3 before = transform.localPosition;
        float t = 1f - Mathf.Exp(-strength * Time.deltaTime);
        Vector3 after = before + (target - before) * t;
        bool arrived = (target - after).magnitude < 0.5f;
        if (arrived)
            after = target;
        transform.localPosition = after;
        UIPanel p = GetComponent<UIPanel>();
        if (p != null)
            p.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
        if (arrived)
            enabled = false;
    }
}
