/*
 * Runs the in-game support-ticket dialog: it shows the player's ticket list or a forum prompt,
 * opens one ticket's comment thread, and sends new tickets and comments as queued server requests.
 * Init(list) and Init(detail) receive data and rebuild child elements under NGUI grids. Scroll
 * repositioning is deferred to Update through flags. Panel changes are done by sliding the dialog
 * out with one tween, and OnTweenComplete then picks the next view from the showNewTicket and
 * showTicketList flags, or leaves to the forum or main menu. Every handler catches its exceptions
 * and writes them to the screen log.
 */
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Forum;
using GameCore.UI.MainMenu;
using GameCore.UI.Tooltip;
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Tickets
{
    /// <summary>
    /// Root dialog component. The public methods are driven by UI buttons, the tween finish
    /// callback and the ticket data passed to the two Init overloads.
    /// </summary>
    public class UITickets : MonoBehaviour, Common.UIRootNode
    {
        /// <summary>
        /// One row of the ticket list, passed to each UITicketElement. Its id is what a click uses
        /// to request the thread.
        /// </summary>
        public class TicketData
        {
            public int id;
            public string desc;
            public int date;
            public bool isSupport;
        }

        /// <summary>
        /// A ticket with its full comment thread. id and creatorId are both sent back when the
        /// player posts a comment.
        /// </summary>
        public class DetailedTicketData
        {
            public int id;
            public string creatorId;
            public List<CommentData> comments = new List<CommentData>();
        }

        /// <summary>
        /// One message in a thread. date is read as seconds since 1970 UTC, and support is passed
        /// to the comment element.
        /// </summary>
        public class CommentData
        {
            public string name;
            public string comment;
            public int date;
            public bool support;
        }

        /// <summary>
        /// Marker placed between the player's text and the appended device details. CutInfoTag
        /// searches for its first four characters to strip everything after it.
        /// </summary>
        public const string infoTag = " /*Device information*/ ";

        /// <summary>
        /// Builds the device-information suffix added to every new ticket. It starts with infoTag,
        /// then joins version, device, platform, OS, RAM and CPU fields with " // " separators.
        /// </summary>
        public static string strDeviceInformation
        {
            get
            {
                string res = infoTag;

                res += "v." + ActionManager.Instance.versScenes;
                res += " // Device = " + SystemInfo.deviceModel;
                res += " // Type = " + SystemInfo.deviceType;
                res += " // Platform = " + Application.platform;
                res += " // OS = " + SystemInfo.operatingSystem;
                res += " // RAM = " + SystemInfo.systemMemorySize;
               
                res += " // CPU = " + SystemInfo.processorType + " [" + SystemInfo.processorCount + " x " + AndroidNativeFunctions.CpuFrequencyGHz() + "]";
                if (Application.platform != RuntimePlatform.Android)
                    res += " // CPU = " + SystemInfo.processorType + " [" + SystemInfo.processorCount + "]";

                return res;
            }
        }

        /// <summary>
        /// Forum id opened by ActionManager.ForumShow when the dialog closes after OnForum.
        /// </summary>
        public static int forumHelpId = 2;

        [SerializeField]
        private TweenPosition tweener;
        [SerializeField]
        private GameObject ticketsPanel;
        [SerializeField]
        private GameObject newTicketPanel;
        [SerializeField]
        private GameObject ticketListPanel;
        [SerializeField]
        private GameObject forumPanel;
        [SerializeField]
        private GameObject commentPanel;

        [SerializeField]
        private GameObject baseTicketsPanel;
        [SerializeField]
        private Transform ticketsParent;
        [SerializeField]
        private GameObject ticketPrefab;

        [SerializeField]
        private Transform commentParent;
        [SerializeField]
        private GameObject commentPrefab;
        [SerializeField]
        private UIInput input;
        [SerializeField]
        private UIInput inputComment;
        [SerializeField]
        private UILabel pagingLabel;
        public UILabel HelpInputLabel;

        private UIScrollView scrollView;

        /// <summary>
        /// Start positions for the slide tween. The comment view starts 100 units further left than
        /// the list and new-ticket view; the two Init overloads switch between them.
        /// </summary>
        private Vector3 fromBase = new Vector3(-300, 43, 0);
        private Vector3 fromComment = new Vector3(-400, 43, 0);

        /// <summary>
        /// Set by OnForum and cleared in OnEnable. OnTweenComplete reads it to choose between the
        /// forum and the main menu after the slide-out.
        /// </summary>
        private bool onForum;
        /// <summary>
        /// Set after elements are rebuilt so Update repositions the grid a frame later. By then the
        /// objects passed to Destroy are gone, because Destroy only takes effect at the end of the
        /// frame.
        /// </summary>
        private bool needRefreshTicketScroll;
        private bool needRefreshCommentScroll;

        private DetailedTicketData currentTicket;

        private List<TicketData> tickets = new List<TicketData>();

        /// <summary>
        /// Pending actions for OnTweenComplete: swap to the new-ticket panel, or rebuild and show
        /// the ticket list, once the slide-out finishes.
        /// </summary>
        private bool showNewTicket;
        private bool showTicketList;
        private bool isShown;

        /// <summary>
        /// Tickets per page for the paging label; elementHeight is one grid cell, read in Awake.
        /// </summary>
        private const int elementsOnPage = 4;
        private float elementHeight;

        /// <summary>
        /// Local y of the ticket scroll content right after its last reset. OnScroll measures
        /// scroll distance from it.
        /// </summary>
        private float initScrollY;

        /// <summary>
        /// Stays true for 0.2 s after the ticket input loses focus, so that OnClose ignores a tap
        /// that only closed the keyboard or deselected the field.
        /// </summary>
        private bool is_input_selected;
        private float input_timer;

        private bool isAwaked;

        /// <summary>
        /// Set by Init(list). Update waits for the main menu's left panel to slide nearly closed
        /// before playing the open animation.
        /// </summary>
        private bool WaitToShow;

        void Awake()
        {
            // Guarded so that Init can call Awake directly. Unity runs Awake only when the object
            // is first activated, which may come after Init.
            if (isAwaked) return;
            isAwaked = true;

            try
            {
                Log.WriteToScreen("Tickets dialog awake");
                scrollView = ticketsParent.parent.GetComponent<UIScrollView>();
                // Paging label updates are driven by the scroll view's momentum move callback.
                scrollView.onMomentumMove = OnScroll;

                var grid = ticketsParent.GetComponent<UIGrid>();
                elementHeight = grid.cellHeight;
                Log.WriteToScreen("Tickets dialog complete");
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("1. Ticket exception: " + ex.Message);
            }
            
        }

        void OnDisable()
        {
            // Resets to the default layout for the next time the dialog opens.
            forumPanel.SetActive(true);
            newTicketPanel.SetActive(false);
        }


        public void Init(List<TicketData> tickets)
        {
            Awake();

            try
            {
                Log.WriteToScreen("Tickets dialog inited: " + tickets.Count);
                currentTicket = null;

                // The list is kept, not copied. OnScroll uses its count, and OnTweenComplete
                // rebuilds rows from it.
                this.tickets = tickets;

                foreach (Transform obj in ticketsParent)
                    Destroy(obj.gameObject);
                tweener.from = fromBase;

                // When the new-ticket panel is already on screen and tickets exist, the dialog
                // does not reset in place. It plays the tween and lets OnTweenComplete build the
                // list through showTicketList.
                if (isShown && newTicketPanel.activeSelf && tickets.Count > 0)
                {
                    GeneralPrefs.PlayTweenAnimationFromStart(tweener, false);
                    Log.WriteToScreen("tweener PlayReverse()");

                    showTicketList = true;

                    AudioManager.PlaySound(AudioManager.SoundList.WindowOpens);
                    return;
                }

                WaitToShow = true;

                baseTicketsPanel.SetActive(true);
                ticketsPanel.SetActive(true);
                newTicketPanel.SetActive(false);
                commentPanel.SetActive(false);
                // With no tickets, the forum prompt replaces the empty list.
                if (tickets.Count > 0)
                {
                    ticketListPanel.SetActive(true);
                    forumPanel.SetActive(false);
                    CreateTickets(tickets);
                }
                else
                {
                    ticketListPanel.SetActive(false);
                    forumPanel.SetActive(true);
                }
                isShown = true;

                Log.WriteToScreen("Tickets dialog init complete");
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("2. Ticket exception: " + ex.Message);
            }
        }

        private void CreateTickets(List<TicketData> tickets)
        {
            try
            {
                // The template is activated only while cloning, so the copies start active while
                // the template itself stays hidden.
                ticketPrefab.SetActive(true);
                foreach (TicketData data in tickets)
                {
                    GameObject obj = CreateElement(ticketPrefab, ticketsParent);
                    // The click handler is attached after creation because the closure needs obj.
                    // obj is declared inside the loop, so each closure captures its own element.
                    AddEvent(obj, new EventDelegate(() => OnElementClick(obj)));
                    obj.GetComponent<UITicketElement>().Init(data);
                }
                ticketPrefab.SetActive(false);

                needRefreshTicketScroll = true;
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("3. Ticket exception: " + ex.Message);
            }
        }

        public void Init(DetailedTicketData data)
        {
            Awake();

            try
            {
                Log.WriteToScreen("Tickets dialog inited 2: " + tickets.Count);

                // Kept for SendComment, which needs the ticket id and creator id.
                currentTicket = data;

                commentPanel.SetActive(true);
                baseTicketsPanel.SetActive(false);
                tweener.from = fromComment;

                foreach (Transform obj in commentParent)
                    Destroy(obj.gameObject);

                // Sorts the caller's list in place, oldest first, so the thread reads top to
                // bottom.
                data.comments.Sort((x, y) => x.date.CompareTo(y.date));
                commentPrefab.SetActive(true);
                foreach (CommentData comment in data.comments)
                {
                    GameObject obj = CreateElement(commentPrefab, commentParent);

                    // Unix seconds are added to 1970-01-01 and converted to local time; the format
                    // gives values like "05 Mar 14:07".
                    DateTime sent = new DateTime(1970, 1, 1).Add(TimeSpan.FromSeconds((float)comment.date)).ToLocalTime();

                    // CutInfoTag hides the device details that SendTicket appended to the first
                    // message.
                    obj.GetComponent<UITicketComment>().Init(CutInfoTag(comment.comment), sent.ToString("dd MMM HH:mm"), comment.support);
                }
                commentPrefab.SetActive(false);
                // Picks the content pivot before the deferred RefreshScroll in Update resets the
                // scroll.
                AlignScrollElements(commentParent.parent.GetComponent<UIScrollView>());

                needRefreshCommentScroll = true;

                Log.WriteToScreen("Tickets dialog init complete 2");
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("4. Ticket exception: " + ex.Message);
            }
        }

        private void OnScroll()
        {
            try
            {
                // Example: 10 tickets gives 3 pages, and 0 to 4 tickets give a single
                // page.
                int maxPage = Mathf.Max(1, (tickets.Count + elementsOnPage - 1) / elementsOnPage);
                if (maxPage == 1)
                {
                    pagingLabel.text = string.Format("{0} / {1}", 1, 1);
                    return;
                }

                int from = maxPage;
                int to = 1;

                // Offset of the list content from where RefreshScroll left it, which grows as the
                // list is scrolled down.
                float y = ticketsParent.parent.localPosition.y - initScrollY;

                // Scroll distance at which the last page is reached: all rows beyond the first
                // page times the row height.
                float max = (tickets.Count - elementsOnPage) * elementHeight;

                // Mathf.Lerp clamps its factor to 0..1 and the cast truncates. For example, 10
                // tickets with 100-unit rows give max 600, so y 300 gives Lerp(1, 3, 0.5) = 2,
                // shown as "2 / 3".
                int result = (int)Mathf.Lerp(to, from, y / max);
                pagingLabel.text = string.Format("{0} / {1}", result, maxPage);
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("5. Ticket exception: " + ex.Message);
            }
        }

        private void OnElementClick(GameObject obj)
        {
            try
            {
                // Only queues a request for the thread of the clicked ticket, with 0 as the second
                // argument; the panel itself is not changed here.
                GetComments(obj.GetComponent<UITicketElement>().GetData().id);

                AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("6. Ticket exception: " + ex.Message);
            }
        }

        private GameObject CreateElement(GameObject prefab, Transform parent, EventDelegate pressEvent = null)
        {
            try
            {
                GameObject obj = Instantiate(prefab) as GameObject;
                // Setting transform.parent keeps world scale and position, so both are reset to
                // fit the new parent's grid layout. Returns null if instantiation fails.
                obj.transform.parent = parent;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
                if (pressEvent != null)
                    AddEvent(obj, pressEvent);

                return obj;
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("7. Ticket exception: " + ex.Message);
                return null;
            }
        }

        private void AddEvent(GameObject go, EventDelegate pressEvent)
        {
            try
            {
                var button = go.GetComponent<UIButton>();
                // Elements without a UIButton get no handler, and nothing is reported.
                if (button != null)
                    EventDelegate.Add(button.onClick, pressEvent);
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("8. Ticket exception: " + ex.Message);
            }
        }

        private void RefreshScroll(Transform scroll)
        {
            try
            {
                // Handles either layout component; the comment list may use a UITable and the
                // ticket list a UIGrid.
                UIGrid grid = scroll.GetComponent<UIGrid>();
                if (grid != null)
                    grid.Reposition();

                UITable table = scroll.GetComponent<UITable>();
                if (table != null)
                    table.Reposition();

                UIScrollView uiScroll = scroll.parent.GetComponent<UIScrollView>();
                uiScroll.disableDragIfFits = true;
                uiScroll.ResetPosition();

                // Always records the ticket list's position, even when the comment scroll is
                // refreshed, because only the ticket list uses paging.
                initScrollY = ticketsParent.parent.localPosition.y;

                // Refreshes the label at once, since the momentum callback only fires on movement.
                OnScroll();
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("9. Ticket exception: " + ex.Message);
            }
        }

        private void AlignScrollElements(UIScrollView scroll)
        {
            try
            {
                // When content is taller than the clip area, it is pinned to the top and the drag
                // catcher is enabled. Shorter threads are pinned to the bottom with dragging off.
                if (scroll.bounds.size.y >= scroll.panel.baseClipRegion.w)
                {
                    scroll.contentPivot = UIWidget.Pivot.Top;
                    var dragScroll = scroll.transform.Find("DragScrollView");
                    if (dragScroll != null)
                        dragScroll.gameObject.SetActive(true);
                }
                else
                {
                    scroll.contentPivot = UIWidget.Pivot.Bottom;
                    var dragScroll = scroll.transform.Find("DragScrollView");
                    if (dragScroll != null)
                        dragScroll.gameObject.SetActive(false);
                }

                scroll.ResetPosition();
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("10. Ticket exception: " + ex.Message);
            }
        }

        void Update()
        {
            try
            {
                // On focus loss, the flag is held for 0.2 s counted down by frame time before it
                // clears.
                if (input.isSelected && is_input_selected == false)
                {
                    is_input_selected = true;
                    input_timer = 0.2f;
                }
                else if (input.isSelected == false && is_input_selected == true)
                {
                    if (input_timer > 0f)
                        input_timer -= Time.deltaTime;
                    else
                        is_input_selected = false;
                }

                if (needRefreshTicketScroll)
                {
                    RefreshScroll(ticketsParent);
                    needRefreshTicketScroll = false;
                }

                if (needRefreshCommentScroll)
                {
                    RefreshScroll(commentParent);
                    needRefreshCommentScroll = false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("11. Ticket exception: " + ex.Message);
            }

            // Outside the try, so an exception here is not caught by the handler above.
            if (WaitToShow)
            {
                // Opens only once the main menu's left panel tween is below 0.1, so the two
                // animations don't overlap.
                if (ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().TP_left_panel.tweenFactor < 0.1f)
                {
                    WaitToShow = false;

                    GeneralPrefs.PlayTweenAnimationFromStart(tweener, true);

                    AudioManager.PlaySound(AudioManager.SoundList.WindowOpens);
                }
            }

            // Mirrors the typed text into a separate label, written only when it changes.
            if (HelpInputLabel.text != input.value)
                HelpInputLabel.text = input.value;
        }

        public void SendTicket()
        {
            try
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                // The text is copied before the field is cleared, so the queued action still sends
                // what the player typed.
                string ticketContent = input.value;

                if (string.IsNullOrEmpty(ticketContent))
                {
                    UITooltip.Show(ScriptLocalization.tooltip_message_null);
                    return;
                }
                ActionManager.RequestAdd(new Action(() =>
                {
                    // Device details are appended to the ticket body; CutInfoTag removes them
                    // again when comments are displayed.
                    ActionManager.Request<TicketRequest>().SendTicketSend(ticketContent + strDeviceInformation);
                }));

                input.value = string.Empty;
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("12. Ticket exception: " + ex.Message);
            }
        }

        public void SendComment()
        {
            try
            {
                // Only valid after Init(DetailedTicketData) has opened a thread.
                if (currentTicket == null)
                {
                    Debug.LogError("Invalid ticket");
                    return;
                }

                if (string.IsNullOrEmpty(inputComment.value))
                {
                    UITooltip.Show(ScriptLocalization.Get("tooltip.message.null"));
                    return;
                }

                string commentContent = inputComment.value;

                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                ActionManager.RequestAdd(new Action(() =>
                {
                    ActionManager.Request<TicketRequest>().SendTicketSendComment(currentTicket.id, commentContent, currentTicket.creatorId);
                }));

                inputComment.value = string.Empty;
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("13. Ticket exception: " + ex.Message);
            }
        }

        private static bool CheckShortMessage(string val)
        {
            if (string.IsNullOrEmpty(val) || val.Length < 10)
                return true;

            return false;
        }

        private void GetComments(int ticketId)
        {
            try
            {
                ActionManager.RequestAdd(new Action(() =>
                {
                    ActionManager.Request<TicketRequest>().SendTicketGetComments(ticketId, 0);
                }));
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("14. Ticket exception: " + ex.Message);
            }
        }

        void OnEnable()
        {
            try
            {
                Log.WriteToScreen("Tickets dialog OnEnable");

                onForum = false;

                Log.WriteToScreen("Try to add main memu event");
                // Subscribed on every enable and removed in OnClose, so OnShow reacts to the main
                // menu panel finishing its move.
                UIMainMenu.OnLeftPanelMoveComplete += OnShow;
                Log.WriteToScreen("Added main memu event");

                // Templates are hidden so that only clones show; CreateTickets and Init(detail)
                // toggle them briefly.
                ticketPrefab.SetActive(false);

                baseTicketsPanel.SetActive(true);
                commentPanel.SetActive(false);
                commentPrefab.SetActive(false);

                Log.WriteToScreen("Tickets dialog OnEnable complete");
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("15. Ticket exception: " + ex.Message);
            }
        }

        private void OnShow(bool isClosed)
        {
            try
            {
                // Plays the slide-in only when the main menu reports that its left panel has
                // closed.
                if (!isClosed)
                    return;

                GeneralPrefs.SetTweensToNull(true, tweener);

                Log.WriteToScreen("OnShow tweener.PlayForward()");
                tweener.PlayForward();
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("16. Ticket exception: " + ex.Message);
            }
        }

        public void OnForum()
        {
            try
            {
                AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                // Must be set before OnClose, because OnTweenComplete reads it after the
                // slide-out. If OnClose returns early on the input guard, the flag stays set.
                onForum = true;
                OnClose();
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("17. Ticket exception: " + ex.Message);
            }
        }

        public void OnClose()
        { 
            try
            {
                // Ignores close requests during the 0.2 s input guard kept by Update.
                if (is_input_selected) return;
                GeneralPrefs.SetTweensToNull(false, tweener);
                Log.WriteToScreen("OnClose tweener.PlayReverse()");
                tweener.PlayReverse();
                AudioManager.PlaySound(AudioManager.SoundList.Close);

                UIMainMenu.OnLeftPanelMoveComplete -= OnShow;
            }
            catch (Exception ex)
            {
                Log.WriteToScreen("18. Ticket exception: " + ex.Message);
            }
        }

        public void OnBack()
        {
            ActionManager.RequestAdd(new Action(() =>
            {
                // Requests the ticket list again with 0 as the argument; any reply reaches this
                // class through Init(list).
                ActionManager.Request<TicketRequest>().SendTicket(0);
            }));
        }

        public void OnQuestion()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            // With the forum prompt showing there is no list to slide away, so the panels are
            // swapped in place. Otherwise the dialog slides out and OnTweenComplete swaps them.
            if (forumPanel.activeSelf)
            {
                forumPanel.SetActive(false);
                newTicketPanel.SetActive(true);
            }
            else
            {
                GeneralPrefs.SetTweensToNull(false, tweener);
                Log.WriteToScreen("OnQuestion tweener.PlayReverse()");
                tweener.PlayReverse();

                showNewTicket = true;
            }
        }

        public void OnTweenComplete()
        {
            Log.WriteToScreen("Tweener starts " + tweener.tweenFactor);
            // Acts only when a reverse play has ended near 0; a forward play ending at 1 falls
            // through.
            if (tweener.tweenFactor <= 0.001f)
            {
                Log.WriteToScreen("Tweener?");
                // Pending swaps take priority. Each plays the tween forward again and clears its
                // flag, so the next slide-out closes the dialog.
                if (showNewTicket)
                {
                    Log.WriteToScreen("Tweener open");
                    ticketsPanel.SetActive(false);
                    newTicketPanel.SetActive(true);

                    GeneralPrefs.SetTweensToNull(true, tweener);
                    tweener.PlayForward();

                    showNewTicket = false;
                }
                else if (showTicketList)
                {
                    Log.WriteToScreen("Tweener open 1");
                    ticketsPanel.SetActive(true);
                    newTicketPanel.SetActive(false);
                    ticketListPanel.SetActive(true);
                    forumPanel.SetActive(false);
                    CreateTickets(tickets);

                    GeneralPrefs.SetTweensToNull(true, tweener);
                    tweener.PlayForward();

                    showTicketList = false;
                }
                else
                {
                    Log.WriteToScreen("Tweener open onForum: " + onForum);
                    // Close path: the forum is opened as the non-clan help forum, otherwise the
                    // game state returns to the main menu.
                    if (onForum)
                    {
                        ActionManager.Instance.State.GetSceneComponent<UIForum>().IsClanForum = false;
                        ActionManager.Instance.ForumShow(forumHelpId);
                    }
                    else
                    {
                        ActionManager.Instance.State.state = StateMachine.GameState.MainMenu;
                    }
                }
            }
            Log.WriteToScreen("Tweener starts complete");
        }

        public static string CutInfoTag(string val)
        {
            int index = val.IndexOf(infoTag.Substring(0, 4));
            if (index >= 0)
                val = val.Substring(0, index);

            return val;
        }
    }
}
