/*
 * Fills one comment row in a ticket thread with one of two layouts. With support false, Init shows
 * the player's own panel, text, date and small avatar loaded through TUT_Mnaiken. With support
 * true it shows the other panel with the default avatar, writing only the visible panel's labels.
 */
using UnityEngine;

namespace GameCore.UI.Tickets
{
	public class UITicketComment : MonoBehaviour
	{
		[SerializeField] private UILabel commentMy;
		[SerializeField] private UILabel dateMy;

		[SerializeField] private UILabel commentOpponent;
		[SerializeField] private UILabel dateOpponent;

		[SerializeField] private GameObject panelMy;
		[SerializeField] private GameObject panelOpponent;

		[SerializeField] private UI2DSprite spriteMy;
		[SerializeField] private UI2DSprite spriteOpponent;

		//----------------------------------------------------------------------
		public void Init(string commentVal, string dateVal, bool support)
		{
			panelMy.SetActive(!support);
			panelOpponent.SetActive(support);

			if(!support)
			{
				commentMy.text = commentVal;
				dateMy.text = dateVal;

				GameCore.Common.ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(spriteMy, Data.Player.str_avatar);
			}
			else
			{
				commentOpponent.text = commentVal;
				dateOpponent.text = dateVal;
				spriteOpponent.sprite2D = GameCore.Common.ActionManager.Instance.State.TUT_Mnaiken.GetDefaultAvatar();
			}
		}
	}
}
