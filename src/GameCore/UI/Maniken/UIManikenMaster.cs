/*
 * Dresses one of two UIManiken figures from an avatar URL whose last segment holds eight item ids
 * and a gender token, then shows that figure and hides the other. Awake initializes both assigned
 * figures before Start applies a fixed URL.
 */
using UnityEngine;

namespace GameCore.UI.Maniken
{
	public class UIManikenMaster : MonoBehaviour
	{
		public UIManikenMaster()
		{
			
		}
		
		public UIManiken maniken_man;
		public UIManiken maniken_woman;
		
		
		/// <summary>
		/// After removing "h_wb_", the last segment must split on '_' into exactly ten tokens.
		/// Tokens 0–7 are item ids, token 8 is not read, and token 9 must be avatar0 (man) or
		/// avatar1 (woman) with ".png?1.2" or ".jpg?1.2"; anything else logs and returns. For the
		/// URL in Start, token 9 selects the woman.
		/// </summary>
		public void WearAvatar(string url)
		{
			Debug.Log("url = " + url);
			
			
			string[] toks = url.Split(new char[]{'/'});
			string last_part = toks[toks.Length - 1];
			Debug.Log(last_part);
			last_part = last_part.Replace("h_wb_", string.Empty);
			Debug.Log(last_part);
			
			toks = last_part.Split(new char[]{'_'});
			if(toks.Length != 10)
			{
				Debug.Log("unsupported maniken string type, lenght = " + toks.Length);
				return;
			}
			
			UIManiken maniken_current = null;
			UIManiken maniken_current_down = null;

			if(toks[9] == "avatar0.png?1.2" || toks[9] == "avatar0.jpg?1.2")
			{
				maniken_current = maniken_man;
				maniken_current_down = maniken_woman;
			}
			
			if(toks[9] == "avatar1.png?1.2" || toks[9] == "avatar1.jpg?1.2")
			{
				maniken_current = maniken_woman;
				maniken_current_down = maniken_man;
			}
			
			if(maniken_current == null)
			{
				Debug.Log("can't find UIManiken");
				return;
			}

			for(int i = 0;i<8;i++)
			{
				// Convert.ToInt32 throws on a non-numeric token, which ends the call before the
				// figures' visibility changes.
				int id = System.Convert.ToInt32(toks[i]);
				if(id == 0)
				{
					maniken_current.PullOffSlot(i);
				}
				maniken_current.Wear(id);
			}

			if(!maniken_current.gameObject.activeSelf)
			{
				maniken_current.gameObject.SetActive(true);
			}
			
			if(maniken_current_down.gameObject.activeSelf)
			{
				maniken_current_down.gameObject.SetActive(false);
			}
		}

		private void Awake()
		{
			if(maniken_man != null)
			{
				maniken_man.Init();
			}
			if(maniken_woman != null)
			{
				maniken_woman.Init();
			}
		}
		
		
		private void Start()
		{
			WearAvatar("http://203.0.113.10/maneken/1_10_3_12_5_14_7_16_411842498_avatar1.png?1.2");
		}
	}
}
