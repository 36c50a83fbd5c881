/*
 * Controls one fight UI element: it swaps the sprite on its first child, scaled to 80% of the
 * texture size, and replays position and scale tweens to show a monster being hit or attacking.
 */
namespace GameCore.UI.Fight
{
	using GameCore.UI.Common;
	using System.Runtime.CompilerServices;
	using UnityEngine;

	public class UICDragonControl : MonoBehaviour, UIRootNode
	{
		private DragonType CurDragon;
		public GameObject GreenDragonHead;
		public GameObject GreenDragonNeck;
		public GameObject GreenDragonTail;
		public GameObject GreenDragonHand0;
		public GameObject GreenDragonHand1;
		public GameObject GreenDragonLeg;
		public GameObject GreenDragonWing0;
		public GameObject GreenDragonWing1;

		public void GreenDragonBaseAnimation()
		{
		}

		public void GreenDragonAttackAnimation()
		{
		}

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void setImage(Sprite newImage)
		{
			// The first child must carry a UI2DSprite, and the element must have at least one
			// child.
			base.gameObject.transform.GetChild(0).gameObject.GetComponent<UI2DSprite>().sprite2D = newImage;
			// The size is scaled to 0.8 and truncated, so a 200x150 texture rect gives width 160
			// and height 120.
			base.gameObject.transform.GetChild(0).gameObject.GetComponent<UI2DSprite>().height = (int) (newImage.textureRect.height * 0.8f);
			base.gameObject.transform.GetChild(0).gameObject.GetComponent<UI2DSprite>().width = (int) (newImage.textureRect.width * 0.8f);
		}

		public void PunchMonster(float duration)
		{
			// Inactive objects and objects with no children skip the punch.
			if (base.gameObject.activeSelf && (base.transform.childCount != 0))
			{
				base.GetComponent<TweenPosition>().duration = duration;
				// Rewinding first makes every call replay the punch from its start.
				base.GetComponent<TweenPosition>().ResetToBeginning();
				base.GetComponent<TweenPosition>().PlayForward();
			}
		}

		public void MonstersAttack()
		{
			base.transform.parent.gameObject.GetComponent<TweenPosition>().duration = 0.4f;
			// The scale tween on the parent is rewound and replayed, so each attack call restarts
			// it.
			base.transform.parent.gameObject.GetComponent<TweenScale>().ResetToBeginning();
			base.transform.parent.gameObject.GetComponent<TweenScale>().PlayForward();
		}

		public enum DragonType
		{
			GreenDragon,
			BlueDragon,
			RedDragon
		}
	}
}
