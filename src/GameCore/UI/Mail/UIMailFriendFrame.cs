using UnityEngine;
using GameCore.Common;
using GameCore.Net;

namespace GameCore.UI.Mail
{
    public class UIMailFriendFrame : MonoBehaviour
    {
        public UILabel name_label;

        private int id;

        /// <summary>
        /// The id is kept for the button handlers. The name colour marks online (green) or offline
        /// (red).
        /// </summary>
        public void Set(int id, string name, bool online)
        {
            this.id = id;
            name_label.text = name;
            name_label.color = online ? Color.green : Color.red;
        }

		//Тык на кнопку
		public void Post()
		{
		}

		//Удалить друга
		public void RemoveFriend()
		{
			// The friends panel has no paging: it shows the first page.
			ActionManager.RequestAdd(delegate() { ActionManager.Request<MailRequest>().SendMailFriendRemove(id, 1); });
		}
	}
}
