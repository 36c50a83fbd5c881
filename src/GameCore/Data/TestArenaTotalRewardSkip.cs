/*
 * Downloads arena_total_reward_skip.cfg from the data server on Awake and copies its K1 and K2
 * numbers into the referenced UIArenaTotalReward. If the download reports an error, the coroutine
 * stops and nothing is changed.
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
	public class TestArenaTotalRewardSkip : MonoBehaviour
	{
        public UIArenaTotalReward arena_loot;

        void Awake()
	    {         
			StartCoroutine(ProcessRequest());
	    }

        IEnumerator ProcessRequest()
        {
            WWW www = new WWW(AppplicationData.server_data + "/assets/arena_total_reward_skip.cfg");

            yield return www;

            if(!string.IsNullOrEmpty(www.error))
            yield break;

            JSONObject responce = JSONObject.Parse(www.text);
            www.Dispose();

            arena_loot.K1 = (float) responce.GetNumber("K1");
            arena_loot.K2 = (float) responce.GetNumber("K2");
        }
	}
}
