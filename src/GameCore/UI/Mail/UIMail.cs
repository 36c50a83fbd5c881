/*
 * Shows one page of mail titles in a scroll view, with a page counter. Set reuses pooled title
 * frames through the scroll view's FormWidgetList and fills one frame per MailInfo. It hides any
 * leftover frames and hands the widget list back to the scroll view. Pagination is shown only when
 * the total exceeds one page. NextPage and PrevPage have empty bodies, so the page stored by Set
 * is not read anywhere in this class.
 */
using GameCore.UI.Common;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Mail
{
    public class UIMail : MonoBehaviour, UIRootNode
    {
        public UIWidgetScrollView scroll_view;
        public GameObject item_prefab;
        public GameObject pagination;

        public GameObject prev_button;
        public GameObject next_button;

        public UILabel page_counter_label;

        private List<UIWidget> widget_list = new List<UIWidget>();
        private List<UIMailTitleFrame> item_list = new List<UIMailTitleFrame>();
        public class MailInfo
        {
            public int id;
            public string name;
            public string text;
            public string date;
            public bool is_system;
            public bool is_friend;
            public bool is_online;
            public bool is_read;
        }

        private int page;

        public void Set(int page, int per_page, int total, List<MailInfo> infos)
        {
            Debug.Log(infos.Count);
            this.page = page;

            // The loop below treats item_list as possibly longer than infos, so frames left from
            // an earlier, longer page are hidden rather than destroyed.
            scroll_view.FormWidgetList<UIMailTitleFrame>(infos.Count, item_list, widget_list, item_prefab, true);

            for (int i = 0; i < item_list.Count; i++)
            {
                if (i < infos.Count)
                {
                    item_list[i].Set(infos[i]);
                    if (!item_list[i].gameObject.activeSelf)
                    {
                        item_list[i].gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (item_list[i].gameObject.activeSelf)
                    {
                        item_list[i].gameObject.SetActive(false);
                    }
                }
            }
            scroll_view.Set(widget_list);
            // When everything fits on one page, including a total of 0, the whole pagination block
            // is hidden and the counter text is left as it was.
            if (total <= per_page)
            {
                if (pagination.activeSelf)
                {
                    pagination.SetActive(false);
                }
            }
            else
            {
                // This is ceiling division, so per_page must be above zero here. For example,
                // total 25 with per_page 10 gives 2 + 1 = 3 pages, and total 20 gives exactly 2.
                int last_page = total / per_page + (total % per_page > 0 ? 1 : 0);

                page_counter_label.text = string.Format("{0} {1} {2} {3}", Localization.Get("Page"), page, Localization.Get("in"), last_page);

                // The previous button is hidden on page 1, and the next button is hidden once page
                // reaches last_page.
                GameCore.Data.GeneralPrefs.SetObjActive(prev_button, page > 1);
                GameCore.Data.GeneralPrefs.SetObjActive(next_button, page < last_page);
                if (!pagination.activeSelf)
                {
                    pagination.SetActive(true);
                }
            }
        }


		public void NextPage()
		{
		}


		public void PrevPage()
        {
		}
	}
}
