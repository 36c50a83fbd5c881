/*
 * Shows the letters exchanged with one receiver, along with page controls and a create-letter
 * button. Set remembers the receiver and the current gift, fills pooled UIMailLetterFrame items,
 * and writes the title and the pagination. CreateNewMail copies the stored values into the scene's
 * UIMailNewLetter and switches the state to MailNewLetter. SetGift, called from a gift frame,
 * replaces the stored gift and then calls CreateNewMail.
 */
using GameCore.Common;
using GameCore.UI.Common;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Mail
{
    public class UIMailLetterList : MonoBehaviour, UIRootNode
    {
        public UIWidgetScrollView scroll_view;
        public GameObject letter_prefab;
        public UILabel title_label;

        public GameObject pagination_root;
        public UILabel pagination_counter;
        public GameObject next_button;
        public GameObject prev_button;

        /// <summary>
        /// This is the page count computed in Set; it is not read elsewhere in this class.
        /// </summary>
        private int last_page;

        public GameObject button_create_post;

        public class PostInfo
        {
            public int id;
            public int author_id;
            public string text;
            public string author_name;
            public string date;
            public Texture2D gift_icon;
            public bool gift_controls;
        }

        /// <summary>
        /// The receiver and gift fields are written by Set and SetGift and read only by
        /// CreateNewMail, so Set must run before the create button is used.
        /// </summary>
        private int receiver_id;
        private string receiver_name;
        private int gold;
        private Texture2D gift_texture;
        private int gift_id;

        private List<UIWidget> widget_list = new List<UIWidget>();
        private List<UIMailLetterFrame> item_list = new List<UIMailLetterFrame>();

        public void Set(int page, int page_size, int post_count, bool show_form, int receiver_id, string receiver_name, int gift_id, int gold, Texture2D gift_texture, List<PostInfo> infos)
        {
			this.receiver_id = receiver_id;
			this.receiver_name = receiver_name;

			this.gift_id = gift_id;
			this.gold = gold;
			this.gift_texture = gift_texture;

            // Frames are pooled as in the other mail lists; the loop below hides those beyond the
            // letter count.
            scroll_view.FormWidgetList<UIMailLetterFrame>(infos.Count, item_list, widget_list, letter_prefab, true);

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


			title_label.text = string.Format("{0} {1}", Localization.Get("Posts_for"), receiver_name);

			// This is ceiling division, so page_size must be above zero. For example, post_count
			// 45 with page_size 20 gives 2 + 1 = 3 pages.
			last_page = post_count / page_size + (post_count % page_size > 0 ? 1 : 0);
			// With at most one page the pagination root is switched off directly; the other branch
			// checks activeSelf before switching it on.
			if (post_count <= page_size)
			{
				pagination_root.SetActive(false);
			}
			else
			{
				pagination_counter.text = string.Format("{0} {1} {2} {3}", Localization.Get("Page"), page, Localization.Get("in"), last_page);

                GameCore.Data.GeneralPrefs.SetObjActive(prev_button, page > 1);
                GameCore.Data.GeneralPrefs.SetObjActive(next_button, page < last_page);
				if (!pagination_root.activeSelf)
				{
					pagination_root.SetActive(true);
				}
			}

            last_page = post_count / page_size + (post_count % page_size > 0 ? 1 : 0);

			// The create button is toggled only when its current state differs from show_form.
			if (button_create_post.activeSelf != show_form)
			{
				button_create_post.SetActive(show_form);
			}
        }

		public void CreateNewMail()
		{
            // Silver is always 5 here. Gold and the gift come from the stored fields, and the
            // final true clears the letter text.
            ActionManager.Instance.State.GetSceneComponent<UIMailNewLetter>().Set(receiver_id, receiver_name, gold, 5, gift_id, gift_texture, true);
            ActionManager.Instance.State.state = StateMachine.GameState.MailNewLetter;
		}

		/// <summary>
		/// Overwrites the gift that Set stored and immediately opens the new-letter screen with it.
		/// </summary>
		public void SetGift(int gift_id, Texture2D texture, int gold)
		{
			this.gift_id = gift_id;
			this.gold = gold;
			this.gift_texture = texture;

			CreateNewMail();
		}
	}
}
