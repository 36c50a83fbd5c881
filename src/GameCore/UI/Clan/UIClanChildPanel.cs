/*
 * Base for clan sub-panels: OnTryClose passes itself to the shared static OnClose callback, and
 * Close deactivates the GameObject.
 */
using UnityEngine;

namespace GameCore.UI.Clan
{
	public class UIClanChildPanel : MonoBehaviour
	{
        public static System.Action<UIClanChildPanel> OnClose;
        
		public virtual void OnTryClose()
		{
			OnClose(this);
		}

		public virtual void Close()
		{
			gameObject.SetActive(false);
		}
	}
}
