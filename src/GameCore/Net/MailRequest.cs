/*
 * Fetches the mail list, a conversation, the gift catalogue or the friend list, and can also send
 * messages, accept or decline gifts, and add or remove friends. Each public method builds a full
 * URL, plus a POST form where needed, and starts its own ProcessRequest coroutine at once, with no
 * queue and no request-number check. ProcessRequest picks its branch by the reply's top-level key,
 * testing poster_list, posts, post_gifts and post_friends in that order. It fills the matching UI
 * component and switches StateMachine to that screen. Gift images are downloaded and turned into
 * textures before the UI is filled.
 */
using UnityEngine;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;

using GameCore;
using GameCore.Data;
using GameCore.Common;
using GameCore.UI;
using GameCore.UI.Mail;
using GameCore.Net;
using System.Linq;

namespace GameCore.Net{
	/// <summary>
	/// Mail request.
	/// </summary>
	public class MailRequest : MonoBehaviour {

		#region Request Init
		///<summary>
		///Отправить запрос письма
		/// </summary>
		/// <param name='page'>
		/// Страница писем
		/// </param>
		public void SendMail (int page)
		{
			StartCoroutine(ProcessRequest(
				string.Concat(AppplicationData.server_api, "/api/post?page=", page.ToString()),
				null
				));
		}

		public void SendMailLetterList(int id, int page, int gift_id)
		{
			string url = AppplicationData.server_api + "/api/post/messages?player_id=" + id.ToString();

			// The page parameter is sent only for pages above 1, and gift_id only when it is
			// nonzero.
			if (page > 1)
				url += "&page=" + page.ToString();

			if (gift_id != 0)
				url += "&gift_id=" + gift_id.ToString();

			StartCoroutine(
				ProcessRequest(url, null)
					);

		}

		public void SendMailGiftAccept(int message_id, int player_id)
		{
			StartCoroutine(ProcessRequest(
				string.Format("{0}/api/post/acceptGift?id={1}&player_id={2}", AppplicationData.server_api, message_id, player_id),
				null
				));
		}

		public void SendMailGiftReject(int message_id, int player_id)
		{
			StartCoroutine(ProcessRequest(
				string.Format("{0}/api/post/declineGift?id={1}&player_id={2}", AppplicationData.server_api, message_id, player_id),
				null
				));
		}

		public void SendMailSendMessage(int player_id, string text, int gift_id, int gift_privacy)
		{
			WWWForm form = new WWWForm();
			form.AddField("player_id", player_id);
			// Null text is sent as an empty field. gift_id and gift_privacy are sent together, and
			// only for a positive gift_id.
			form.AddField("text", string.IsNullOrEmpty(text) ? string.Empty : text);
			if (gift_id > 0)
			{
				form.AddField("gift_id", gift_id);
				form.AddField("gift_privacy", gift_privacy);
			}

			StartCoroutine(ProcessRequest(
				AppplicationData.server_api + "/api/post/sendMessage",
				form));
		}

		public void	SendMailGiftChoice()
		{
			StartCoroutine(ProcessRequest(
				AppplicationData.server_api + "/api/post/gifts",
				null));
		}

		public void SendMailFriendPanel(int page)
		{
			StartCoroutine(ProcessRequest(
				AppplicationData.server_api + "/api/post/friends?page=" + page,
				null));
		}

		public void SendMailFriendAdd(int page, string name)
		{
			WWWForm form = new WWWForm();
			form.AddField("name", name);
			form.AddField("page", page);

			StartCoroutine(ProcessRequest(
				AppplicationData.server_api + "/api/post/AddFriend",
				form));
		}

		public void SendMailFriendRemove(int player_id, int page)
		{
			StartCoroutine(ProcessRequest(
				string.Format("{0}/api/post/removeFriend?player_id={1}&page={2}", AppplicationData.server_api, player_id, page),
				null));
		}

		#endregion
		#region Request

		/// <summary>
		/// Request mail.
		/// </summary>
		/// <returns>
		/// Список писем
		/// </returns>
		private IEnumerator ProcessRequest(string url, WWWForm form)
		{
			JSONWWW www = new JSONWWW(
				url,
				form);
			while(www.processing)
				yield return 0;
			JSONObject response = www.GetResponse();
			www.Dispose();
			// The wait flag is cleared before parsing, so it is released even for a null reply or
			// one that matches no branch.
			ActionManager.is_request_wait = false;

			if (response == null)
				yield break;

			// Each branch ends with yield break, so a reply that holds several of these keys is
			// handled only by the first one checked.
			if(response.ContainsKey("poster_list"))
			{
				JSONObject poster_list = response.GetObject("poster_list");
				JSONArray posts = poster_list.GetArray("posts");
				List<UIMail.MailInfo> infos = new List<UIMail.MailInfo>();

				// A missing posts array yields an empty list rather than an error.
				if (posts != null)
				foreach(object post_obj in posts)
				{
					JSONObject post = new JSONObject(post_obj);
					UIMail.MailInfo info			= new UIMail.MailInfo();
					info.id							= post.GetInt("id");
					info.name						= post.GetString("name");
					info.text						= post.GetString("text");
					info.date						= post.GetString("date");
					info.is_system					= post.GetBoolean("is_system");
					info.is_friend					= post.GetBoolean("is_friend");
					info.is_online					= post.GetBoolean("is_online");
					info.is_read					= post.GetBoolean("is_read");
					infos.Add(info);
				}

				ActionManager.Instance.State.GetSceneComponent<UIMail>().Set(
					poster_list.GetInt("page"),
					poster_list.GetInt("page_size"),
					poster_list.GetInt("poster_count"),
					infos);

				ActionManager.Instance.State.state = StateMachine.GameState.Mail;
				yield break;
			}

			if(response.ContainsKey("posts"))
			{
				JSONObject posts = response.GetObject("posts");
				JSONObject gift = posts.GetObject("gift");
				JSONArray posts_list = posts.GetArray("posts");

				// icons collects every download to wait on, and gift_icons records which post each
				// download belongs to.
				List<WWW> icons = new List<WWW>();
				Dictionary<UIMailLetterList.PostInfo, WWW> gift_icons = new Dictionary<UIMailLetterList.PostInfo, WWW>();

				List<UIMailLetterList.PostInfo> infos = new List<UIMailLetterList.PostInfo>();


				if (posts_list != null)
				foreach(object post_obj in posts_list)
				{
					JSONObject post_js = new JSONObject(post_obj);
					JSONObject gift_js = post_js.GetObject("gift");

					UIMailLetterList.PostInfo post	= new UIMailLetterList.PostInfo();
					post.id				= post_js.GetInt("id");
					post.author_id		= post_js.GetInt("author_id");
					post.author_name	= post_js.GetString("author_name");
					post.text			= post_js.GetString("text");
					post.date			= post_js.GetString("date");

					// A post without a gift gets a null icon and keeps the default gift_controls.
					if(gift_js == null)
					{
						post.gift_icon	= null;
					}
					else
					{
						WWW icon = new WWW(NetHelper.FormStaticDataURL(gift_js.GetString("img")));
						gift_icons.Add(post, icon);
						icons.Add(icon);
						post.gift_controls = gift_js.GetBoolean("controls");
					}

					infos.Add(post);
				}

				WWW gift_www = null;
				Texture2D gift_texture = null;

				// The conversation-level gift image is downloaded alongside the per-post icons and
				// is included in the same wait.
				if(gift != null)
				{
					gift_www = new WWW(NetHelper.FormStaticDataURL(gift.GetString("img")));
					icons.Add(gift_www);
				}

				// The downloads run at the same time, and the UI is filled only after every one
				// has finished.
				while(!NetHelper.isAllWWWDone(icons))
					yield return 0;

				// Textures are read and the WWW objects disposed only after all downloads are
				// done.
				foreach (UIMailLetterList.PostInfo info in gift_icons.Keys)
				{
					info.gift_icon = gift_icons[info].texture;
					gift_icons[info].Dispose();
				}

 				if(gift != null)
				{
					gift_texture = gift_www.texture;
					gift_www.Dispose();
				}

				// When there is no conversation-level gift, id 0, gold 0 and a null texture are
				// passed.
				ActionManager.Instance.State.GetSceneComponent<UIMailLetterList>().Set(
					posts.GetInt("page"),
					posts.GetInt("page_size"),
					posts.GetInt("post_count"),
					posts.GetBoolean("show_form"),
					posts.GetInt("receiver_id"),
					posts.GetString("receiver_name"),

					gift == null ? 0 : gift.GetInt("id"),
					gift == null ? 0 : gift.GetInt("gold"),
					gift_texture,
					infos);

				ActionManager.Instance.State.state = StateMachine.GameState.MailLetterList;

				yield break;
			}

			if(response.ContainsKey("post_gifts"))
			{
				JSONObject post_gifts = response.GetObject("post_gifts");
				JSONArray gifts = post_gifts.GetArray("gifts");
				List<UIMailGiftChoice.GiftInfo> infos = new List<UIMailGiftChoice.GiftInfo>();

 				List<WWW> icons = new List<WWW>();

				if (gifts != null)
				foreach(object o in gifts)
				{
					UIMailGiftChoice.GiftInfo info = new UIMailGiftChoice.GiftInfo();
					JSONObject gift = new JSONObject(o);
					info.id		= gift.GetInt("id");
					icons.Add(new WWW(NetHelper.FormStaticDataURL(gift.GetString("img"))));
					infos.Add(info);
				}

				while(!NetHelper.isAllWWWDone(icons))
					yield return 0;

				// icons[i] belongs to infos[i] because both lists get exactly one entry per gift
				// in the same loop iteration.
				for(int i = 0; i < infos.Count; i++)
				{
					infos[i].icon = icons[i].texture;
					icons[i].Dispose();
				}

				ActionManager.Instance.State.GetSceneComponent<UIMailGiftChoice>().Set(
					post_gifts.GetInt("gold"),
					infos);
				ActionManager.Instance.State.state = StateMachine.GameState.MailGiftChoice;

				yield break;
			}

			if(response.ContainsKey("post_friends"))
			{
				JSONObject post_friends = response.GetObject("post_friends");
				JSONArray friends_arr = post_friends.GetArray("friends");
				UIMailFriendPanel.PanelData data	= new UIMailFriendPanel.PanelData();
				data.friends						= new List<UIMailFriendPanel.FriendData>();
				data.post_count						= post_friends.GetInt("post_count");
				data.page_size						= post_friends.GetInt("page_size");
				data.page							= post_friends.GetInt("page");

				if (friends_arr != null)
				foreach(object obj in friends_arr)
				{
					JSONObject friend_js			= new JSONObject(obj);
					UIMailFriendPanel.FriendData friend = new UIMailFriendPanel.FriendData();
					friend.id						= friend_js.GetInt("id");
					friend.name						= friend_js.GetString("name");
					friend.online					= friend_js.GetBoolean("online");
					friend.birthday					= friend_js.GetBoolean("birthday");
					data.friends.Add(friend);
				}

				ActionManager.Instance.State.GetSceneComponent<UIMailFriendPanel>().Set(data);
				
				ActionManager.Instance.State.state = StateMachine.GameState.MailFriendPanel;

				yield break;
			}
		}

		#endregion
	}
}
