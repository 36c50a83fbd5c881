/*
 * Shows one mail entry as "name: text" with its date and stores the mail id; the click handler has
 * an empty body.
 */
using UnityEngine;

namespace GameCore.UI.Mail
{
    public class UIMailTitleFrame : MonoBehaviour
    {
        public UILabel title_label;
        public UILabel time_label;

        private int id;

        public void Set(UIMail.MailInfo info)
        {
            this.id = info.id;
            title_label.text = string.Format("{0}: {1}", info.name, info.text);
            time_label.text = info.date;
        }

        private void OnClick()
        {
        }
    }
}
