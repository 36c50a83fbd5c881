/*
 * Shows the system requirements error on the loading screen, then posts Google Play parameters
 * plus system information to the lowDevice log endpoint through a QueueWWW named system_low,
 * polling each frame until it finishes.
 */
using UnityEngine;
using System.Collections;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI;
using GameCore.Tools;

namespace GameCore.Net
{
	public class SystemHardwareFailRequest : MonoBehaviour
	{
		public void SendAndQuit()
		{
			Log.Write("TEST ASUS LOG: {0}", 5);
			
			UILoading.inst.ShowSystemRequirementsError();
			
			Log.Write("TEST ASUS LOG: {0}", 6);
			
			
			var url = AppplicationData.server_api + "/api/log/lowDevice";
			// The form starts with the Google Play parameters, and the system information is added
			// to that same form.
			var form = StringTools.UrlAddGooglePlayParams();

			form = StringTools.FormAddSystemInfo(form);

			StartCoroutine(ProcessRequest(url, form));
		}

		IEnumerator ProcessRequest(string url, WWWForm form)
		{
			Log.Write("TEST ASUS LOG: {0}", 10);
			

			QueueWWW www = QueueWWW.GetInstance("system_low", url, form);
			while(www.processing) { yield return 0; }

			Log.Write("TEST ASUS LOG: {0}", 11);
		}
	}
}
