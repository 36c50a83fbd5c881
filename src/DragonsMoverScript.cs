/*
 * Shows one of several sprites on a single UI2DSprite, either at once or swapped in the middle of
 * a colour tween.
 */
using UnityEngine;

public class DragonsMoverScript : MonoBehaviour
{
    public UI2DSprite[] DragonsSprites;
    public int Left;
    public int Center;
    public int Right;
    public UI2DSprite DragonsObj;

    public void HardPos(int index)
    {
        DragonsObj.sprite2D = DragonsSprites[index].sprite2D;
    }

    public void HideImage(int index)
    {
        // The handler list is cleared first so repeated calls don't stack up. The sprite changes
        // when the forward tween finishes, and then the tween plays back.
        DragonsObj.GetComponent<TweenColor>().onFinished.Clear();
        DragonsObj.GetComponent<TweenColor>().onFinished.Add(new EventDelegate(() =>
        {
            DragonsObj.sprite2D = DragonsSprites[index].sprite2D;
            DragonsObj.GetComponent<TweenColor>().PlayReverse();
        }));
        DragonsObj.GetComponent<TweenColor>().PlayForward();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
