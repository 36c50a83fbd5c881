/*
 * Opens the settings panel without any network call: ProcessRequest loads UISettingsPanel, waits
 * until it is ready, pauses 0.4 s, shows it and clears ActionManager.is_request_wait.
 */
using UnityEngine;
using System.Collections;

using GameCore.UI.MainMenu;
using GameCore.Common;
using MiniJSON;

namespace GameCore.Net
{
	public class UIMainSettingsRequest : MonoBehaviour
	{
		public void Send() { StartCoroutine (ProcessRequest()); }

        IEnumerator ProcessRequest() {
            StateMachine.LoadScene("UISettingsPanel");
            // The request number is read on every check rather than captured once, so readiness is
            // always tested against the current request.
            while (!ActionManager.Instance.State.SceneReady("UISettingsPanel", ActionManager.Request_number)) { yield return new WaitForSeconds(StateMachine.V_waitfor_scene); }

            yield return new WaitForSeconds(0.4f);

            ActionManager.Instance.State.GetScene("UISettingsPanel").GetComponent<UISettingsPanel>().Show();
            ActionManager.is_request_wait = false;
            yield break;
        }
    }
}
