/*
 * Shows one page of the players list. Set clears the grid, adds a row for each "want" entry and
 * then for each player, and works out the page count from online_count and page_size. That count
 * is kept in max_page, and GoToPage later uses it to limit the page arrows. Each row, when tapped,
 * queues a profile request for that player's id. A page change queues an OnlineRequest that keeps
 * the Is_clan flag of the page being shown. The close button goes back to the main menu.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.UI.Common;

namespace GameCore.UI.Online
{
	/// <summary>
	/// One page of the players online, with the players who want to join (the "want" list) above
	/// them. A name opens that player's profile; the arrows page through the list.
	/// </summary>
	public class UIOnline : MonoBehaviour, UIRootNode
	{
		public class PanelData_Element
		{
			public int id;
			public string name = string.Empty;
			public int rating;
			public bool Is_online;
		}

		public class PanelData
		{
			public int page;
			public int page_size;
			public int online_count;
			public bool Is_clan;
			public List<PanelData_Element> players;
			public List<PanelData_Element> want;
		}

		public UIGrid grid;
		public UIScrollView scrollView;
		public UILabel element_prefab;
		public UILabel L_page;
		public UILabel L_online_count;
		public GameObject Button_prev;
		public GameObject Button_next;
		public Color color_online = Color.green;
		public Color color_offline = Color.white;
		public Color color_want = Color.yellow;

		PanelData panel_data;
		int max_page = 1;

		public void Set(PanelData data)
		{
			panel_data = data;

			foreach (Transform child in grid.transform)
			{
				Destroy(child.gameObject);
			}
			// num counts rows across both lists, so the want rows come first and the player rows
			// follow.
			int num = 0;
			if (data.want != null)
			{
				foreach (PanelData_Element el in data.want)
				{
					AddElement(el, color_want, num++);
				}
			}
			if (data.players != null)
			{
				foreach (PanelData_Element el in data.players)
				{
					AddElement(el, el.Is_online ? color_online : color_offline, num++);
				}
			}
			grid.Reposition();
			scrollView.ResetPosition();

			// The page count is online_count divided by page_size, rounded up and never below 1.
			// For example, 45 players at 20 a page gives 2.25, which rounds up to 3. Zero players
			// gives 0, which is raised to 1. A page_size of 0 or less also gives 1.
			max_page = data.page_size > 0 ? Mathf.Max(1, Mathf.CeilToInt((float)data.online_count / data.page_size)) : 1;
			L_page.text = data.page + "/" + max_page;
			L_online_count.text = data.online_count.ToString();
			// An arrow is shown only if a page exists on that side: on page 1 of 3, only the next
			// arrow shows.
			GeneralPrefs.SetObjActive(Button_prev, data.page > 1);
			GeneralPrefs.SetObjActive(Button_next, data.page < max_page);
		}

		void AddElement(PanelData_Element el, Color color, int num)
		{
			GameObject row = NGUITools.AddChild(grid.gameObject, element_prefab.gameObject);
			UILabel label = row.GetComponent<UILabel>();
			label.text = el.name + "  " + el.rating;
			label.color = color;
			// Names sort the grid in list order.
			row.name = num.ToString("000");
			// The click delegate captures this id, not the element.
			int id = el.id;
			UIButton button = NGUITools.AddMissingComponent<UIButton>(row);
			EventDelegate.Add(button.onClick, delegate()
			{
				AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
				ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, id);
			});
			row.SetActive(true);
		}

		public void OnPrevPage()
		{
			GoToPage(panel_data.page - 1);
		}

		public void OnNextPage()
		{
			GoToPage(panel_data.page + 1);
		}

		void GoToPage(int page)
		{
			// Pages outside 1..max_page are ignored, so a stray tap past either end sends nothing.
			if (panel_data == null || page < 1 || page > max_page)
			{
				return;
			}
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			// The flag is copied now, so the queued request asks for the same kind of list as the
			// one on screen.
			bool is_clan = panel_data.Is_clan;
			ActionManager.RequestAdd(() => ActionManager.Request<OnlineRequest>().SendOnline_page(page, is_clan));
		}

		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
		}
	}
}
