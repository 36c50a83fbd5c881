/*
 * Shows a paged list of support tickets and, in a second panel, the paged comments of one opened
 * ticket. Set fills the list from a PanelData page, and Set_ticket fills the comment panel and
 * opens it. Both rebuild three numbered page buttons plus first and last jumps, and each button,
 * row or send action ends in a request queued through ActionManager.RequestAdd instead of a local
 * change. The Is_comments flag decides whether GoToPage asks for ticket pages or comment pages,
 * and panel_data_ticket keeps the opened ticket for comment paging and sending. Each grid is laid
 * out when filled and again on the next Update.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameCore.UI.Ticket
{
	public class UITicket : MonoBehaviour, UI.Common.UIRootNode
	{
		/// <summary>
		/// One page of the ticket list. page is 1-based, and ticket_count counts tickets on all
		/// pages, so with page_size it gives the last page number in Set. A null tickets list
		/// leaves the list empty.
		/// </summary>
		public class PanelData
		{
			public int page;
			public int page_size;
			public int ticket_count;
			public List<PanelData_ticket> tickets;
		}

		public class PanelData_ticket
		{
			public int id;
			public string desc;
			public string date;
		}

		/// <summary>
		/// One page of a ticket's comments. id and creator_id are sent back by SendComment, and
		/// paging works as in PanelData with comment_count in place of ticket_count.
		/// </summary>
		public class PanelData_ticket_comments
		{
			public int id;
			public string creator_id;
			public int page;
			public int page_size;
			public int comment_count;
			public List<PanelData_comments> comments;
		}

		public class PanelData_comments
		{
			public string name;
			public string comment;
			public string date;
		}

		public UIButton Page_ToStart;
		public UIButton Page_ToEnd;
		public UIButton Page_1;
		public UIButton Page_2;
		public UIButton Page_3;
		public GameObject Prefab_element;
		public GameObject Scroll_anchor;
		/// <summary>
		/// Set when the list is filled, so that Update lays the grid out again on the next frame.
		/// </summary>
		private bool IsNeedReposition = false;
		public UIInput Input_obj;
		public UIButton Button_send_ticket;
		public GameObject Obj_ticket_panel;

		public UIButton Page_ToStart_comment;
		public UIButton Page_ToEnd_comment;
		public UIButton Page_1_comment;
		public UIButton Page_2_comment;
		public UIButton Page_3_comment;
		public GameObject Prefab_element_comment;
		public GameObject Scroll_anchor_comment;
		private bool IsNeedReposition_comment = false;
		public UIButton Button_close_ticket;
		public UIInput Input_obj_comment;
		public UIButton Button_send_comment;

		/// <summary>
		/// True while paging targets the comment panel; GoToPage branches on it.
		/// </summary>
		private bool Is_comments = false;
		private PanelData panel_data;
		private PanelData_ticket_comments panel_data_ticket;

		public void Set(PanelData data)
		{
			Is_comments = false;

			// Last page number, rounded up: 45 tickets at 10 per page give 5.
			int Max_page = Mathf.CeilToInt((float)data.ticket_count / (float)data.page_size);
			// The jump handlers are cleared first so that repeated Set calls do not stack them.
			Page_ToStart.onClick.Clear();
			Page_ToEnd.onClick.Clear();
			// The jump to page 1 shows only from page 3 on, because on pages 1 and 2 the numbered
			// buttons already include page 1.
			if (data.page < 3) {
				Page_ToStart.gameObject.SetActive (false);
			} else {
				Page_ToStart.gameObject.SetActive (true);
				EventDelegate.Add (Page_ToStart.onClick, () => {
					GoToPage (1);
				});
			}
			// The jump to the last page hides within one page of it: with Max_page 5, pages 4 and
			// 5 hide it and page 3 shows it.
			if (data.page > Max_page - 2) {
				Page_ToEnd.gameObject.SetActive (false);
			} else {
				Page_ToEnd.gameObject.SetActive (true);
				EventDelegate.Add (Page_ToEnd.onClick, () => {
					GoToPage (Max_page);
				});
			}
			// Numbered buttons by page count: none at 0 pages, the middle one labelled 1 at 1
			// page, and two at 2 pages. Otherwise there is a window of three; with Max_page 5,
			// page 3 gives 2, 3, 4, page 1 gives 1, 2, 3 and page 5 gives 3, 4, 5.
			if (Max_page == 0) {
				SetPageButton (Page_1);
				SetPageButton (Page_2);
				SetPageButton (Page_3);
			} else if (Max_page == 1) {
				SetPageButton (Page_1);
				SetPageButton (Page_2, true);
				SetPageButton (Page_3);
			} else if (Max_page == 2) {
				if (data.page == 1) {
					SetPageButton (Page_1);
					SetPageButton (Page_2, true);
					SetPageButton (Page_3, true, 2, false);
				} else {
					SetPageButton (Page_1, true, 1, false);
					SetPageButton (Page_2, true, 2);
					SetPageButton (Page_3);
				}
			} else if (data.page == 1) {
				SetPageButton (Page_1, true);
				SetPageButton (Page_2, true, 2, false);
				SetPageButton (Page_3, true, 3, false);
			} else if (data.page == Max_page) {
				SetPageButton (Page_1, true, Max_page - 2, false);
				SetPageButton (Page_2, true, Max_page - 1, false);
				SetPageButton (Page_3, true, Max_page);
			} else {
				SetPageButton (Page_1, true, data.page - 1, false);
				SetPageButton (Page_2, true, data.page);
				SetPageButton (Page_3, true, data.page + 1, false);
			}
			// Old rows are removed before new ones are added. Destroy takes effect only at the end
			// of the frame, so the layout pass is repeated in Update once they are gone.
			foreach (Transform child in Scroll_anchor.transform)
				GameObject.Destroy (child.gameObject);
			if (data.tickets != null) {
				foreach (PanelData_ticket tick in data.tickets) {
					GameObject panel = GameObject.Instantiate (Prefab_element) as GameObject;
					panel.transform.parent = Scroll_anchor.transform;
					panel.transform.localScale = new Vector3 (1, 1, 1);
					panel.transform.localPosition = new Vector3 (0, 0, 0);
					// The row prefab needs a UIButton on its root and Name and Date children with
					// UILabel components, or these lookups throw.
					panel.transform.Find ("Name").GetComponent<UILabel> ().text = tick.desc;
					panel.transform.Find ("Date").GetComponent<UILabel> ().text = tick.date;
					// The id is copied into a local so that each row's click handler opens its own
					// ticket.
					int Cur_id = tick.id;
					EventDelegate.Add (panel.GetComponent<UIButton> ().onClick, () => {
						OpenTicket (Cur_id, 0);
					});
				}
				Scroll_anchor.GetComponent<UIGrid> ().Reposition ();
				Scroll_anchor.transform.parent.GetComponent<UIScrollView> ().ResetPosition ();
				IsNeedReposition = true;
			}
			panel_data = data;
		}

		public void Set_ticket(PanelData_ticket_comments data)
		{
			// Switches GoToPage to comment paging until CloseTicket resets it.
			Is_comments = true;

			// The comment-panel buttons are aliased so that the paging steps below mirror Set step
			// for step.
			UIButton Page_ToStart1 = Page_ToStart_comment;
			UIButton Page_ToEnd1 = Page_ToEnd_comment;
			UIButton Page_1_1 = Page_1_comment;
			UIButton Page_2_1 = Page_2_comment;
			UIButton Page_3_1 = Page_3_comment;

			int Max_page = Mathf.CeilToInt((float)data.comment_count / (float)data.page_size);
			Page_ToStart1.onClick.Clear();
			Page_ToEnd1.onClick.Clear();
			if (data.page < 3) {
				Page_ToStart1.gameObject.SetActive (false);
			} else {
				Page_ToStart1.gameObject.SetActive (true);
				EventDelegate.Add (Page_ToStart1.onClick, () => {
					GoToPage (1);
				});
			}
			if (data.page > Max_page - 2) {
				Page_ToEnd1.gameObject.SetActive (false);
			} else {
				Page_ToEnd1.gameObject.SetActive (true);
				EventDelegate.Add (Page_ToEnd1.onClick, () => {
					GoToPage (Max_page);
				});
			}
			if (Max_page == 0) {
				SetPageButton (Page_1_1);
				SetPageButton (Page_2_1);
				SetPageButton (Page_3_1);
			} else if (Max_page == 1) {
				SetPageButton (Page_1_1);
				SetPageButton (Page_2_1, true);
				SetPageButton (Page_3_1);
			} else if (Max_page == 2) {
				if (data.page == 1) {
					SetPageButton (Page_1_1);
					SetPageButton (Page_2_1, true);
					SetPageButton (Page_3_1, true, 2, false);
				} else {
					SetPageButton (Page_1_1, true, 1, false);
					SetPageButton (Page_2_1, true, 2);
					SetPageButton (Page_3_1);
				}
			} else if (data.page == 1) {
				SetPageButton (Page_1_1, true);
				SetPageButton (Page_2_1, true, 2, false);
				SetPageButton (Page_3_1, true, 3, false);
			} else if (data.page == Max_page) {
				SetPageButton (Page_1_1, true, Max_page - 2, false);
				SetPageButton (Page_2_1, true, Max_page - 1, false);
				SetPageButton (Page_3_1, true, Max_page);
			} else {
				SetPageButton (Page_1_1, true, data.page - 1, false);
				SetPageButton (Page_2_1, true, data.page);
				SetPageButton (Page_3_1, true, data.page + 1, false);
			}
			foreach (Transform child in Scroll_anchor_comment.transform)
				GameObject.Destroy (child.gameObject);
			if (data.comments != null) {
				foreach (PanelData_comments tick in data.comments) {
					GameObject panel = GameObject.Instantiate (Prefab_element_comment) as GameObject;
					panel.transform.parent = Scroll_anchor_comment.transform;
					panel.transform.localScale = new Vector3 (1, 1, 1);
					panel.transform.localPosition = new Vector3 (0, 0, 0);
					panel.transform.Find ("Name").GetComponent<UILabel> ().text = tick.name;
					// A comment row shows its text on a UILabel on the row root, with Name and
					// Date children, and a UITable rather than a UIGrid lays the rows out.
					panel.GetComponent<UILabel> ().text = tick.comment;
					panel.transform.Find ("Date").GetComponent<UILabel> ().text = tick.date;
				}
				Scroll_anchor_comment.GetComponent<UITable> ().Reposition ();
				Scroll_anchor_comment.transform.parent.GetComponent<UIScrollView> ().ResetPosition ();
				IsNeedReposition_comment = true;
			}
			// Typed comment text is cleared on every load, including page changes.
			Input_obj_comment.value = string.Empty;
			// Stored for GoToPage and SendComment, which read its id and creator_id only when
			// their queued requests run.
			panel_data_ticket = data;
			Obj_ticket_panel.gameObject.SetActive (true);
			// data.id is inserted into the localized ticket_id format string.
			Obj_ticket_panel.transform.Find ("MainLabel_Ticket_ID").GetComponent<UILabel>().text = string.Format(I2.Loc.ScriptLocalization.ticket_id, data.id.ToString());
		}

		private void SetPageButton(UIButton Button)
		{
			// Shorthand overloads: without a page number the button gets page 1, and without
			// Is_active it is hidden.
			SetPageButton (Button, false, 1, true);
		}

		private void SetPageButton(UIButton Button, bool Is_active)
		{
			SetPageButton (Button, Is_active, 1, true);
		}

		private void SetPageButton(UIButton Button, bool Is_active, int Page)
		{
			SetPageButton (Button, Is_active, Page, true);
		}

		private void SetPageButton(UIButton Button, bool Is_active, int Page, bool Is_current)
		{
			Is_current = false;
			// Handlers are cleared so that each refill leaves one page handler per button.
			Button.onClick.Clear ();
			if (Is_active) {
				Button.gameObject.SetActive (true);
				if (Is_current) {
					Button.enabled = false;
					Button.defaultColor = new Vector4 (0, 1, 0, 1);
				} else {
					Button.enabled = true;
					Button.defaultColor = new Vector4 (1, 1, 1, 1);
				}
				// The button's own UILabel shows the page number that it requests.
				Button.GetComponent<UILabel> ().text = Page.ToString ();
				EventDelegate.Add (Button.onClick, () => {
					GoToPage (Page);
				});
			} else {
				Button.gameObject.SetActive (false);
			}
		}

		/// <summary>
		/// The request depends on Is_comments, set by whichever of Set or Set_ticket ran last and cleared by CloseTicket.
		/// Comment paging needs panel_data_ticket, which only Set_ticket assigns.
		/// </summary>
		public void GoToPage(int page)
		{
			if(!Is_comments)
			{
				// The request is queued as a delegate. page is captured at call time, but
				// panel_data_ticket in the other branch is read only when the delegate runs.
				GameCore.Common.ActionManager.RequestAdd
				(
					delegate()
					{
						GameCore.Common.ActionManager.Request<Net.TicketRequest>().SendTicket(page);
					}
				);
			}
			else
			{
				GameCore.Common.ActionManager.RequestAdd
				(
					delegate()
					{
						GameCore.Common.ActionManager.Request<Net.TicketRequest>().SendTicketGetComments(panel_data_ticket.id, page);
					}
				);
			}
		}

		public void SendTicket()
		{
			UnityEngine.Debug.LogError ("WRONG SEND ?");
			GameCore.Common.ActionManager.RequestAdd
			(
				delegate()
				{
					GameCore.Common.ActionManager.Request<Net.TicketRequest>().SendTicketSend(Input_obj.value);
				}
			);
			Input_obj.value = string.Empty;
		}

		public void SendComment()
		{
			GameCore.Common.ActionManager.RequestAdd
			(
				delegate()
				{
					// Sends the typed text with the id and creator_id of the last comment page
					// loaded.
					GameCore.Common.ActionManager.Request<Net.TicketRequest>().SendTicketSendComment(panel_data_ticket.id, Input_obj_comment.value, panel_data_ticket.creator_id);
				}
			);
			Input_obj_comment.value = string.Empty;
		}

		//----------------------------------------------------------------------
		//OTHER METHODS
		//----------------------------------------------------------------------

		public void OpenTicket(int id, int page)
		{
			// Asks for a ticket's comments, and the list rows call it with page 0. The panel opens
			// only in Set_ticket, not here.
			GameCore.Common.ActionManager.RequestAdd
			(
				delegate()
				{
					GameCore.Common.ActionManager.Request<Net.TicketRequest>().SendTicketGetComments(id, page);
				}
			);
		}

		public void CloseTicket()
		{
			// Resetting the flag sends later GoToPage calls back to ticket-list paging;
			// panel_data_ticket still holds the last ticket.
			Is_comments = false;
			Obj_ticket_panel.gameObject.SetActive (false);
		}

		//----------------------------------------------------------------------
		//TIME PROCESS
		//----------------------------------------------------------------------

		void Start ()
		{
			// The send and close buttons are wired once here. The ticket panel starts hidden until
			// Set_ticket shows it.
			EventDelegate.Add(Button_send_ticket.onClick, ()=>{SendTicket();});
			EventDelegate.Add(Button_close_ticket.onClick, ()=>{CloseTicket();});
			EventDelegate.Add(Button_send_comment.onClick, ()=>{SendComment();});
			Obj_ticket_panel.gameObject.SetActive (false);
		}

		void Update()
		{
			// Second layout pass, one frame after a refill, once the destroyed rows are gone. The
			// flag makes it run once per refill.
			if (IsNeedReposition) {
				Scroll_anchor.GetComponent<UIGrid> ().Reposition ();
				Scroll_anchor.transform.parent.GetComponent<UIScrollView> ().ResetPosition ();
				IsNeedReposition = false;
			}
			if (IsNeedReposition_comment) {
				Scroll_anchor_comment.GetComponent<UITable> ().Reposition ();
				Scroll_anchor_comment.transform.parent.GetComponent<UIScrollView> ().ResetPosition ();
				IsNeedReposition_comment = false;
			}
		}
	}
}
