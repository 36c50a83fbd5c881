/*
 * Downloads arena_loot.cfg from the data server when the object wakes, parses it as JSON and
 * copies its minScale and maxScale into the referenced UIArenaLoot, logging both. A download error
 * ends the coroutine quietly and leaves the panel's values unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.UI;
using GameCore.UI.Common;
using GameCore.UI.ArenaPanel;
using MiniJSON;
using UnityEngine;

namespace GameCore.Data
{
	public class TestArenaLootScale : MonoBehaviour
	{
        public UIArenaLoot arena_loot;

        void Awake()
	    {         
			StartCoroutine(ProcessRequest());
	    }

        IEnumerator ProcessRequest()
        {
            WWW www = new WWW(AppplicationData.server_data + "/assets/arena_loot.cfg");

            yield return www;

            if(!string.IsNullOrEmpty(www.error))
            yield break;

            JSONObject responce = JSONObject.Parse(www.text);
            www.Dispose();

            arena_loot.minScale = (float) responce.GetNumber("minScale");
            arena_loot.maxScale = (float) responce.GetNumber("maxScale");

            UnityEngine.Debug.Log("min = " + arena_loot.minScale);
            UnityEngine.Debug.Log("max = " + arena_loot.maxScale);
        }
	}
}
