/*
 * Shows a bar whose fill follows progress, a fraction of Max_width. At zero the bar is hidden;
 * otherwise it is visible and its right anchor is set to progress. Sprite_width is the two sprite
 * borders plus 2, read in Start.
 */
using UnityEngine;

using GameCore.UI.Animations;

public class AdvancedProgressBar : MonoBehaviour
{
    public float progress;
    public float Max_width;
    private float Sprite_width;

    void Start()
    {
        Sprite_width = GetComponent<UI2DSprite>().border.x + GetComponent<UI2DSprite>().border.y + 2f;
    }
    void Update()
    {
        if (progress == 0) GetComponent<UIWidget>().alpha = 0f;
        else
            if (progress < Sprite_width / Max_width)
            {
                GetComponent<UIWidget>().alpha = 1f;
                GetComponent<UIWidget>().rightAnchor.relative = progress;
                // Below the border minimum the bar shrinks instead. Borders 10+10 and Max_width
                // 200 give 22/200 = 0.11, so progress 0.05 scales x to 0.05*200/22 ≈ 0.45.
                transform.localScale = new Vector3(progress * Max_width / Sprite_width, 1, 1);
            }
            else
            {
                GetComponent<UIWidget>().alpha = 1f;
                transform.localScale = new Vector3(1, 1, 1);
                GetComponent<UIWidget>().rightAnchor.relative = progress;
            }
    }
}
