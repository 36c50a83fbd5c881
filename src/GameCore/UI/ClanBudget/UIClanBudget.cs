/*
 * Shows a clan's name and its gold, silver and diamond totals with a localized limit label, and
 * sends gold and silver contributions through ClanBudgetRequest. Start wires the send button to
 * Button_Add_Budget, which reads the clan id that Set stored in panel_data, so Set must run before
 * the button is pressed.
 */
namespace GameCore.UI.ClanBudget
{
	using GameCore.UI.Clan;
	using GameCore.UI.Common;
	using I2.Loc;
	using UnityEngine;

	public class UIClanBudget : MonoBehaviour, UIRootNode
	{
		public UILabel Label_name;
		public UILabel Label_gold;
		public UILabel Label_silver;
		public UILabel Label_diamond;
		public UILabel Label_gold_limit;
		public UIButton Button_send_money;
		public UIInput Input_gold;
		public UIInput Input_silver;
		private PanelData panel_data;

		private void Start()
		{
			EventDelegate.Add(Button_send_money.onClick, delegate {
				Button_Add_Budget();
			});
		}

		public void Set(PanelData data)
		{
			if (data.can_add_budget)
			{
				Button_send_money.gameObject.SetActive(true);
			}
			else
			{
				Button_send_money.gameObject.SetActive(false);
			}
			Label_name.text = data.name;
			Label_gold.text = data.gold.ToString();
			Label_silver.text = data.silver.ToString();
			Label_diamond.text = data.diamond.ToString();
			// Both inputs start at "0" on each Set, so an untouched field sends zero.
			Input_gold.value = "0";
			Input_silver.value = "0";
			Label_gold_limit.text = "(" + string.Format(ScriptLocalization.main_notMore, data.gold_limit) + ")";
			this.panel_data = data;
		}

		private void Button_Add_Budget()
		{
			// int.Parse throws a FormatException if either input holds empty or non-numeric text.
			GameCore.Common.ActionManager.Request<GameCore.Net.ClanBudgetRequest>().SendClanBudget_add(panel_data.id, int.Parse(Input_gold.value), int.Parse(Input_silver.value));
		}

		public class PanelData
		{
			public string name;
			public string can_budget_time_left;
			public int id;
			public int gold;
			public int silver;
			public int diamond;
			public int gold_limit;
			public bool can_add_budget;
		}
	}
}
