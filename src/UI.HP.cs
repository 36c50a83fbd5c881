/*
 * Trailing HP bar: it drops toward mainBar at 0.001 per second but jumps straight up whenever
 * mainBar is higher.
 */
using UnityEngine;

public class UI_HP_Animator : MonoBehaviour
{
    private const float animSpeedVal = 0.001f;
    public UIProgressBar mainBar;
    private UIProgressBar thisBar;

    void Awake()
    {
        if (thisBar == null) { thisBar = GetComponent<UIProgressBar>(); }
    }

    void Update()
    {
        if (mainBar.value < thisBar.value)
            thisBar.value -= animSpeedVal * Time.deltaTime;

        if (mainBar.value > thisBar.value)
            thisBar.value = mainBar.value;
    }
}
