/*
 * Requests the main info endpoint and waits for the reply. It then releases
 * ActionManager.is_request_wait, unless ActionManager.Request_number changed meanwhile, in which
 * case it returns without touching the flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using GameCore;
using GameCore.Data;
using GameCore.Common;
using GameCore.UI;

using MiniJSON;

namespace GameCore.Net{
	public class MainInfo : MonoBehaviour {
		
		#region Request Init
		public void Send()
		{
			StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/main/info"));
		}
		#endregion
		#region Request
		private IEnumerator ProcessRequest(string url){
			int Request_number = ActionManager.Request_number;

			JSONWWW www_ = new JSONWWW(url);
			while(www_.processing)
				yield return 0;
			JSONObject response = www_.GetResponse();
			www_.Dispose();

			if (Request_number != ActionManager.Request_number)
				yield break;

			ActionManager.is_request_wait = false;
		}
		#endregion
	
	
	}
}
