/*
 * Sends admin requests that grant gold, skip lair bosses, finish a task or wound the lair boss,
 * all through one shared coroutine. The coroutine records ActionManager.Request_number before the
 * request and drops the result if that number changed during the wait. Otherwise it shows a
 * tooltip or, for a finished task, queues a quest request, then clears
 * ActionManager.is_request_wait. The response body is read but not inspected.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.UI.Tooltip;
using GameCore.UI.CommonPanel;
using GameCore.Common;
using MiniJSON;

using UnityEngine;

namespace GameCore.Net
{
	public class AdminButtonsRequest : MonoBehaviour
	{

		private enum RequestType
		{
			GOLD,
            SkipBoss,
            SkipChapter,
            InjureBoss
		}
		
		/// <summary>
		/// послать запрос на добавление золота
		/// </summary>
		public void SendAdd100Goldmoney(int amount)
		{

			StartCoroutine(RequestProcessAdd100Goldmoney(
				AppplicationData.server_api 
			    + "/api/main/money?gold=" + amount, RequestType.GOLD
			));
		}

        public void SendSkipBoss(int count)
        {

            StartCoroutine(RequestProcessAdd100Goldmoney(
                AppplicationData.server_api
                + "/api/admin/lairlevelup?count=" + count, RequestType.SkipBoss
            ));
        }

        public void SendSkipChapter(int id)
        {

            StartCoroutine(RequestProcessAdd100Goldmoney(
                AppplicationData.server_api
                + "/api/admin/taskFinish?task_id=" + id, RequestType.SkipChapter
            ));
        }

        public void SendLairBossInjure()
        {

            StartCoroutine(RequestProcessAdd100Goldmoney(
                AppplicationData.server_api
                + "/api/admin/lair1hp", RequestType.InjureBoss
            ));
        }
		
		/// <summary>
		/// обработка ответа на админ-запрос
		/// </summary>
		IEnumerator RequestProcessAdd100Goldmoney( string url, RequestType RT)
		{
			// Compared after the wait; a different Request_number means the result is discarded
			// and is_request_wait is left untouched.
			int Request_number = ActionManager.Request_number;


			JSONWWW www = new JSONWWW(url);
		
			// Yields once per frame until JSONWWW stops processing.
			while (www.processing)
				yield return 0;
			
			MiniJSON.JSONObject response = www.GetResponse();
			
			www.Dispose();
			
			if( Request_number != ActionManager.Request_number )
				yield break;

			if(RT == RequestType.GOLD)
			{
				UITooltip.Show("Получено дополнительное золото!");	
			}
            else if(RT == RequestType.SkipBoss)
            {
                UITooltip.Show("Боссы успешно пропущены!");
            }
            else if (RT == RequestType.SkipChapter)
            {
                // Finishing a task shows no tooltip; a quest request is queued instead.
                ActionManager.RequestClass_add(ActionManager.RequestTypes.Quest);
            }
            else if (RT == RequestType.InjureBoss)
            {
                UITooltip.Show("Босс ранен!");
            }

			ActionManager.is_request_wait = false;
			yield break;
		}	
	}
}
