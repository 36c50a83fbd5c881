/*
 * Calls the server's arena reset endpoint with a time value and, once the call finishes, hands
 * control back to the main menu unless a newer request has started in the meantime.
 */
using UnityEngine;
using System.Collections;
using GameCore.Common;
using GameCore.Tools;
using GameCore.Data;
using GameCore.UI;
using MiniJSON;

namespace GameCore.Net
{
    
    public class Sleep2HRequest : MonoBehaviour
    {
        public void Send(int val)
        {
            StartCoroutine(RequestProcess(GameCore.Data.AppplicationData.server_api + "/api/arena/reset?time=" + val.ToString()));
        }

        private System.Collections.IEnumerator RequestProcess(string url)
        {
            // Snapshot of the global request counter, compared after the wait so that a result
            // arriving after another request began is dropped.
            int Request_number = ActionManager.Request_number;
            JSONWWW www = new JSONWWW(url);

            while (www.processing) { yield return 0; }
            JSONObject response = www.GetResponse(); www.Dispose();
            
            if (Request_number != ActionManager.Request_number) { yield break; }

            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
            GameCore.Common.ActionManager.is_request_wait = false;
        }
    }
}
