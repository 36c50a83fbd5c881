/*
 * A monster view on the travel screen. Its sprite sits on the first child and is drawn at 80% of
 * the texture size. Punches replay this object's position tween, and attacks replay the parent's
 * scale tween.
 */
using UnityEngine;

public class UITravelMonster : MonoBehaviour
{

    public float Health = 1;

    public int idEnemy = -1;
	public void setImage(Sprite newImage)
	{
		gameObject.transform.GetChild(0).gameObject.GetComponent<UI2DSprite>().sprite2D = newImage;
		// For example, a 200x150 texture rect gives a 160x120 sprite, with the fraction truncated
		// by the int cast.
		gameObject.transform.GetChild(0).gameObject.GetComponent<UI2DSprite>().height = (int)((float)newImage.textureRect.height * 0.8f);
		gameObject.transform.GetChild(0).gameObject.GetComponent<UI2DSprite>().width = (int)((float)newImage.textureRect.width * 0.8f);
	}

    public void ShowDamage()
    {

    }

    public void DestroyMe()
    {

    }

    public void PunchMonster(float duration)
    {
        // Skipped when the object is inactive or has no child, since the sprite lives on child 0.
        if (this.gameObject.activeSelf && transform.childCount != 0)
        {
            GetComponent<TweenPosition>().duration = duration;
            GetComponent<TweenPosition>().ResetToBeginning();
            GetComponent<TweenPosition>().PlayForward();
        }
    }

    public void MonstersAttack()
    {
        // Only the parent's scale tween is played here; its position tween just has its duration
        // set to 0.4.
        this.transform.parent.gameObject.GetComponent<TweenPosition>().duration = 0.4f;
        transform.parent.gameObject.GetComponent<TweenScale>().ResetToBeginning();
        transform.parent.gameObject.GetComponent<TweenScale>().PlayForward();
    }
}
