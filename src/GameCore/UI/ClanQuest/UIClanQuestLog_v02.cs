using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.Common;

namespace GameCore.UI.ClanQuest
{
	/// <summary>
	/// The clan's task list: one UIClanQuest card per task, the player's own task first, tasks on
	/// cooldown last, and the diamonds the clan has collected. Complete shows the reward of a
	/// finished task before the list is rebuilt.
	/// </summary>
	public class UIClanQuestLog_v02 : MonoBehaviour, UIRootNode
	{
		public class Reward
		{
			public int gold;
			public int diamond;
			public int silver;
		}

		public class QuestInfo
		{
			public int type_id;
			/// <summary>
			/// Sort key: 0 for the player's own task, type_id otherwise, plus 1000 on cooldown.
			/// </summary>
			public int sort_id;
			public string description = string.Empty;
			public int count;
			public int finish;
			/// <summary>
			/// The player who took the task and the helper who joined it.
			/// </summary>
			public string name1 = string.Empty;
			public string name2 = string.Empty;
			public bool can_remove;
			public bool can_complete;
			public int timeFinish;
			public bool bonus_x2;
			public int timeCoolDown;
			public int reward_gold;
			public string reward_diamind = string.Empty;
			public int reward_silver;
			public bool userOnline;
			public int userGender;
			public bool helperOnline;
			public int helperGender;
			public int silverPrice;
		}

		public class PanelData
		{
			/// <summary>
			/// type_id of the player's own task, 0 for none; shared by every card.
			/// </summary>
			public static int quest_id_my;
			public static bool quest_id_my_completed;

			public Reward reward;
			public int diamond;
			public bool canOnlyHelpTask;
			public List<QuestInfo> quests = new List<QuestInfo>();
		}

		/// <summary>
		/// The player's rank only allows helping with tasks others took.
		/// </summary>
		public static bool canOnlyHelpTask;

		public UIClanQuest questPrefab;
		public Transform listRoot;
		public UIScrollView scrollView;
		public UILabel L_diamond;
		public GameObject Label_empty;
		public float cardGap = 10f;

		List<UIClanQuest> cards = new List<UIClanQuest>();

		public void Set(PanelData data)
		{
			canOnlyHelpTask = data.canOnlyHelpTask;
			L_diamond.text = data.diamond.ToString();

			foreach (UIClanQuest card in cards)
			{
				Destroy(card.gameObject);
			}
			cards.Clear();

			List<QuestInfo> quests = new List<QuestInfo>(data.quests);
			quests.Sort((a, b) => a.sort_id.CompareTo(b.sort_id));
			float y = 0f;
			foreach (QuestInfo quest in quests)
			{
				UIClanQuest card = NGUITools.AddChild(listRoot.gameObject, questPrefab.gameObject).GetComponent<UIClanQuest>();
				card.gameObject.SetActive(true);
				card.Set(quest);
				card.transform.localPosition = new Vector3(0f, -y, 0f);
				y += card.FrameHeight + cardGap;
				cards.Add(card);
			}
			GeneralPrefs.SetObjActive(Label_empty, quests.Count == 0);
			scrollView.ResetPosition();
		}

		/// <summary>
		/// A task was handed in: its reward is shown, then the list is refreshed.
		/// </summary>
		public void Complete(PanelData data)
		{
			if (data.reward != null)
			{
				if (data.reward.diamond > 0)
				{
					UIReward_v4.AddLines("+" + data.reward.diamond + " " + ScriptLocalization.main_res_diamonds, null, Vector3.one, Vector3.zero);
				}
				UIReward_v4.PanelData reward = new UIReward_v4.PanelData();
				reward.type = UIReward_v4.RewardType.Quest;
				reward.state = true;
				reward.gold = data.reward.gold;
				reward.silver = data.reward.silver;
				UIReward_v4.inst.Set(reward);
			}
			Set(data);
		}

		public void OnClose()
		{
			AudioManager.PlaySound(AudioManager.SoundList.Close);
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
		}
	}
}
