/*
 * Sends moderator actions to the moderator API and applies the JSON replies: ban, unban, message
 * ban, ban history and deleting single chat or forum messages. Player-level actions post a WWWForm
 * through ProcessRequest, which, on a reply with "success", shows a tooltip, reloads the target's
 * profile or fills the history table. Message deletion sends a GET URL through
 * ProcessRequestDeleteMessage, which, when "success" is true, rewrites the message on screen and
 * marks its panel data deleted. Both coroutines end by clearing ActionManager.is_request_wait.
 * Inst asks ActionManager.Request for the instance the first time and caches it.
 */
using UnityEngine;
using System.Collections;
using GameCore.Common;
using MiniJSON;
using GameCore.UI;
using GameCore.UI.Forum;
using GameCore.UI.Chat;
using GameCore.Data;
using GameCore.UI.Tooltip;

namespace GameCore.Net {
    public class ModerationRequest : MonoBehaviour
    {
        enum RequestType
        {
            Main,
            Ban,
            DeBan,
            DeleteMessages,
            History,
            DeleteChatMes,
            DeleteForumMes
        }
        
        private static ModerationRequest InstVal = null;
        public static ModerationRequest Inst {
            get {
                // Resolved on first use and cached; later calls reuse the stored instance.
                if (InstVal == null) InstVal = ActionManager.Request<ModerationRequest>();
                return InstVal;
            }
        }
        public static string strDeletedMessage {
            get {
                // The leading bracketed hex is an NGUI colour tag for the localized notice;
                // DeleteChatMessage and the panel data both use this text.
                return "[143D57]" + I2.Loc.ScriptLocalization.Get("Сообщение удалено модератором");
            }
        }
        
        
        public void SendBanPlayer(int id, int hours, string reason) {
            WWWForm form = new WWWForm();
            form.AddField("player_id", id);
            form.AddField("hours", hours);
            form.AddField("reason", reason);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/moder/banPlayer", form, id, RequestType.Ban));
        }
        
        public void SendDeBanPlayer(int id, string reason) {
            Debug.LogError("ModerationRequest = SendDeBanPlayer = "+id+" / "+reason);
            WWWForm form = new WWWForm();
            form.AddField("player_id", id);
            form.AddField("reason", reason);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/moder/banPlayerUnset", form, id, RequestType.DeBan));
        }
        
        public void SendDeleteMessagesPlayer(int id, string reason) {
            Debug.LogError("ModerationRequest = SendBanPlayer = "+id+" / "+reason);
            WWWForm form = new WWWForm();
            form.AddField("player_id", id);
            form.AddField("reason", reason);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/moder/banMessagePlayer", form, id, RequestType.DeleteMessages));
        }
        
        public void SendHistory(int id) {
            WWWForm form = new WWWForm();
            form.AddField("player_id", id);
            StartCoroutine(ProcessRequest(AppplicationData.server_api + "/api/moder/banHistory", form, id, RequestType.History));
        }
        
        public void DeleteChatMes(GameObject mes, string mesPrefix, int id, int clanId, UIChat.PanelData_Element PDE) {
            string url = AppplicationData.server_api + "/api/moder/chatDelete?id="+id;
            // A negative clanId leaves out clan_id, so -1 sends no clan parameter while 0 sends
            // clan_id=0.
            if (clanId>=0) url = url + "&clan_id=" + clanId;
            // Passes the chat panel element and null for the forum one; the request type tells the
            // coroutine which one to update.
            StartCoroutine(ProcessRequestDeleteMessage(url, mes, mesPrefix, PDE, null, RequestType.DeleteChatMes));
        }
        
        public void DeleteForumMes(GameObject mes, string mesPrefix, int id, int clanId, UIForum.PanelData_Element_messages PDE) {
            string url = AppplicationData.server_api + "/api/moder/messageDelete?id="+id;
            if (clanId>=0) url = url + "&clan_id=" + clanId;
            StartCoroutine(ProcessRequestDeleteMessage(url, mes, mesPrefix, null, PDE, RequestType.DeleteForumMes));
        }
        
        
        
        
        IEnumerator ProcessRequest(string url, WWWForm form, int id, RequestType RT)
        {
            JSONWWW www = new JSONWWW(url, form);
            while (www.processing)
                yield return 0;
            JSONObject response = www.GetResponse();
            www.Dispose();
            
            if (response != null)
            {
                // Only the presence of "success" is checked here, not its value, unlike the delete
                // coroutine.
                if (response.ContainsKey("success"))
                {
                    if ((RT == RequestType.Ban)||(RT == RequestType.DeBan)) {
                        UITooltip.Show(I2.Loc.ScriptLocalization.Get("main.successfully"));
                        // After a ban or unban, the target's profile reload is queued through
                        // ActionManager.RequestAdd, using the id captured from the call.
                        ActionManager.RequestAdd(delegate {
                            ProfileMainRequest.Inst.SendProfileOther(id);
                        });
                    } else if (RT == RequestType.DeleteMessages) {
                        UITooltip.Show(I2.Loc.ScriptLocalization.Get("main.successfully"));
                    } else if (RT == RequestType.History) {
                        UIModeration.Inst.InitTable(UIModeration.TableType.history, response);
                    }
                }
                // A "warning" in the reply is only logged; it does not stop the success handling
                // above.
                if (response.ContainsKey("warning"))
                {
                    Debug.LogError("Ban WARNING = "+response.GetBoolean("warning"));
                }
            }
            
            ActionManager.is_request_wait = false;
        }
        
        IEnumerator ProcessRequestDeleteMessage(string url, GameObject message, string messagePrefix, UIChat.PanelData_Element PDE_chat, UIForum.PanelData_Element_messages PDE_forum, RequestType RT)
        {
            JSONWWW www = new JSONWWW(url, null);
            while (www.processing)
                yield return 0;
            JSONObject response = www.GetResponse();
            www.Dispose();
            
            if (response != null) {
                // The message changes only when "success" is present and true; otherwise the view
                // and panel data are left as they were.
                if (response.ContainsKey("success")&&(response.GetBoolean("success"))) {
                    if (RT == RequestType.DeleteChatMes) {
                        DeleteChatMessage(message, messagePrefix);
                        // The panel data gets the same deleted text and flag as the visible
                        // object, so both record the deletion.
                        PDE_chat.text = strDeletedMessage;
                        PDE_chat.Is_deleted = true;
                    } else if (RT == RequestType.DeleteForumMes) {
                        DeleteChatMessage(message, messagePrefix);
                        PDE_forum.text = strDeletedMessage;
                        PDE_forum.Is_deleted = true;
                    }
                }
            }
            
            ActionManager.is_request_wait = false;
        }
        
        /// <summary>
        /// Removes every child under Label_Message, lets the label grow in height for the new text,
        /// writes the prefix plus the deleted notice in white and hides the delete icon.
        /// </summary>
        public void DeleteChatMessage(GameObject message, string messagePrefix) {
            foreach (Transform child in message.transform.Find("Label_Message")) {
                Destroy(child.gameObject);
            }
            message.transform.Find("Label_Message").GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeHeight;
            message.transform.Find("Label_Message").GetComponent<UILabel>().text = messagePrefix + strDeletedMessage;
            message.transform.Find("Label_Message").GetComponent<UILabel>().color = Color.white;
            
            GeneralPrefs.SetObjActive(message.transform.Find("DeleteIco"), false);
        }
    }
}
