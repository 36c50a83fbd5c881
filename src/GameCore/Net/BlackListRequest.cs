using System.Collections;

using UnityEngine;
using MiniJSON;
using GameCore.UI.BlackList;
using GameCore.Common;

namespace GameCore.Net
{
	//Данный класс отвечает за отправку запроса на сервер для получения детального списка черного спика
	//А также приводит полученные данные к нормальному виду и отправляет их в UIBlackList
	public class BlackListRequest : MonoBehaviour 
	{
		// Функция для отправки запроса когда пользователь зашел в черный список

		public void SendBlackList(int page)
		{
			// The page number goes into the query unchanged.
			StartCoroutine(ProcessRequest(GameCore.Data.AppplicationData.server_api+"/api/post/blackList?page=" + page, null));
		}//\\

		// Функция для отправки запроса когда пользователь нажал кнопку добавления в черный список

		public void SendBlackList_add(string name)
		{
			WWWForm form = new WWWForm ();
			form.AddField ("name", name);
			StartCoroutine (ProcessRequest (GameCore.Data.AppplicationData.server_api + "/api/post/addBlack", form));
		}//\\

		// Функция для отправки запроса когда пользователь нажал кнопку удаления кого-то из черного списка

		public void SendBlackList_del(int id)
		{
			StartCoroutine(ProcessRequest(GameCore.Data.AppplicationData.server_api+"/api/post/removeBlack?player_id="+id, null));
		}//\\

		// Функция отправки запроса

		private IEnumerator ProcessRequest(string url, WWWForm form)
		{
			JSONWWW www = new JSONWWW(url, form);
			while(www.processing)
			{
				yield return 0;
			}//\\
			JSONObject response = www.GetResponse();
			www.Dispose();

			// A null reply does nothing: no resend flag and no state change.
			if(response != null)
			{
				UIBlackList.PanelData data = new UIBlackList.PanelData();

				// Without post_black_list an empty PanelData is still passed to Set.
				if(response.ContainsKey("post_black_list"))
				{
					JSONObject post_black_list = response.GetObject("post_black_list");
					data.black_count = post_black_list.GetInt("black_count");
					data.page = post_black_list.GetInt("page");
					data.page_size = post_black_list.GetInt("page_size");

					// A missing "players" array leaves data.line null rather than an empty list.
					if(post_black_list.ContainsKey("players"))
					{
						data.line = new System.Collections.Generic.List<UIBlackList.BlackListLine>();
						JSONArray lines = post_black_list.GetArray("players");

						foreach(object value in lines)
						{
							JSONObject val = new JSONObject(value);

							UIBlackList.BlackListLine line = new UIBlackList.BlackListLine();
							line.id = val.GetInt("id");
							line.name = val.GetString("name");
							line.online = val.GetBoolean("online");

							data.line.Add(line);
						}//\\
					}//\\
					else
					{
						Debug.Log("Черный список пуст");
					}//\\
				}//\\

				// No scene-ready wait or request-number check is done here, unlike the chat and
				// leaderboard requests.
				ActionManager.Instance.State.GetSceneComponent<UIBlackList>().Set(data);
				ActionManager.Instance.State.state = StateMachine.GameState.BlackList;
			}//\\
			ActionManager.is_request_wait = false;
		}//\\
	}//\\
}//\\
