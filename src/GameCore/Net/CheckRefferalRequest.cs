/*
 * Reports an install referrer campaign to the server once, keyed by the Google login. On success
 * it stores a PlayerPrefs mark; on a network error it sets the resend flags.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using MiniJSON;
using GameCore.Common;
using GameCore.Tools;


namespace GameCore.Net
{
	public class CheckRefferalRequest : MonoBehaviour
	{
		/// <summary>
		/// Only stage 1 does anything, and only when the parsed referrer string has a "source"
		/// entry. A missing "campaign" leaves campaign null, so ref= is sent empty.
		/// </summary>
		public void Send(string login, string refferal, int stage)
		{
			if(stage == 1)
			{
				Dictionary<string, string> dict = StringTools.ParseReferrerString(refferal);
				if(dict.ContainsKey("source"))
				{
					string campaign;
					dict.TryGetValue("campaign", out campaign);
					StartCoroutine(ProcessRequest(GameCore.Data.AppplicationData.server_api+"/api/auth/setRefGP?google_id=" + login + "&ref=" + campaign, null, stage));
				}
			}
		}//\\
		
		private IEnumerator ProcessRequest(string url, WWWForm form, int stage)
		{
			url = JSONWWW.UrlFinalizer( url );

			ManagedWWW www_ = (form == null) ? new ManagedWWW (url) : new ManagedWWW (url, form);


			Debug.Log("CheckRefferalRequest "+url);

			
			while(www_.processing)
			{
				yield return 0;
			}//\\

			Debug.Log(www_.text);
			// A transport error sets the resend flag and clears the wait flag.
			if (!string.IsNullOrEmpty (www_.error)) {
				Debug.Log (www_.error);
				ActionManager.is_need_resend = true;
				ActionManager.is_request_wait = false;
				yield break;
			}//\\

			JSONObject json = JSONObject.Parse(www_.text);
			www_.Dispose();
			
			JSONObject response = json.GetObject("response");
			
			if( response.ContainsKey("error") )
			{
				JSONObject error = response.GetObject("error");
				
				Debug.Log(error.GetString("description"));
			}
			else if(stage == 1)
			{
				if( response.ContainsKey("success") )
				{
					Debug.Log("success");
					
					// Success is remembered under CheckRefferalFirst.
					PlayerPrefs.SetInt("CheckRefferalFirst", 1);
				}
			}
		}
	}
}
