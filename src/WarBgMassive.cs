using UnityEngine;

/// <summary>
/// The crowd behind a survival battle: it thins out as fighters fall. percent is the part of
/// the fighters still alive (0 to 1), set from the battle's replies; the crowd widget's alpha
/// follows it.
/// </summary>
public class WarBgMassive : MonoBehaviour
{
    public static float percent = 1f;

    public UIWidget crowd;

    void Update()
    {
        crowd.alpha = Mathf.Clamp01(percent);
    }
}
