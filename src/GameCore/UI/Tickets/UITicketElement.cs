/*
 * Fills one row of the ticket list from a UITickets.TicketData and keeps that data for GetData.
 * The sender shows either a support name and badge or the player's label and avatar.
 */
using UnityEngine;

namespace GameCore.UI.Tickets
{
	// Элемент списка тикетов
	public class UITicketElement : MonoBehaviour
	{
		[SerializeField] private UILabel name;
		[SerializeField] private UILabel desc;
		[SerializeField] private UILabel date;
		[SerializeField] private UI2DSprite icon;

		[SerializeField] private GameObject objSupport;

		private UITickets.TicketData data;

		//----------------------------------------------------------------------
		public void Init(UITickets.TicketData data)
		{
			this.data = data;

			// date is read as seconds after 1970-01-01. ToLocalTime treats this unspecified-kind
			// value as UTC, so 86400 becomes one day past the epoch at midnight UTC before the
			// shift to local time.
			System.DateTime time = new System.DateTime(1970, 1, 1).Add(System.TimeSpan.FromSeconds(data.date)).ToLocalTime();
			this.desc.text = UITickets.CutInfoTag(data.desc);
			this.date.text = time.ToString("dd MMM HH:mm");

			// support
			if(data.isSupport)
			{
				name.text = I2.Loc.ScriptLocalization.ticket_halper;
				// For support rows, the icon's parent object is hidden, not just the icon.
				GameCore.Data.GeneralPrefs.SetObjActive(this.icon.transform.parent.gameObject, false);
				GameCore.Data.GeneralPrefs.SetObjActive(objSupport, true);
			}
			else
			{
				name.text = I2.Loc.ScriptLocalization.ticket_me;
				GameCore.Data.GeneralPrefs.SetObjActive(this.icon.transform.parent.gameObject, true);
				GameCore.Common.ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(this.icon, Data.Player.str_avatar);
				GameCore.Data.GeneralPrefs.SetObjActive(objSupport, false);
			}
		}

		//----------------------------------------------------------------------
		public UITickets.TicketData GetData()
		{
			return this.data;
		}
	}
}
