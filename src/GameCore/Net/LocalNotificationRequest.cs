/*
 * Sends the notification setting to the server as the value query parameter of setNotifyEnabled.
 * The coroutine waits for the JSONWWW reply, ignores its content, and clears
 * ActionManager.is_request_wait only if ActionManager.Request_number is unchanged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI;
using GameCore.UI.Login;
using GameCore.Common;
using I2.Loc;

namespace GameCore.Net
{
	public class LocalNotificationRequest : MonoBehaviour 
	{
        public static int num = 0;

        public void SendStateNotification(int ind)
        {
            UnityEngine.Debug.Log("getNotification =============== "+ind);
            StartCoroutine(ProcessRequest(Data.AppplicationData.server_api + "/api/main/setNotifyEnabled?value="+ind));
        }

		IEnumerator ProcessRequest(string url)
		{
            int thisnum=num++;
		
			int Request_number = ActionManager.Request_number;

			JSONWWW www_ = new JSONWWW(url); 
			while (www_.processing)
			{
				yield return 0;
			}
                         
			MiniJSON.JSONObject response = www_.GetResponse();
			www_.Dispose();
			
			
			
			// A stale request exits here, leaving is_request_wait as it is.
			if (Request_number != ActionManager.Request_number)
			{
				yield break;
			} 


			ActionManager.is_request_wait = false;

		}




	}
}
