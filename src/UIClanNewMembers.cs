using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.Common;

/// <summary>
/// The clan's new members: the players who asked to join (Set, a plain grid) or, once that list
/// is empty, the players without a clan (SetWhithoutClan, the unlimited list that
/// ClanNewMembersRequest fills and pages).
/// </summary>
public class UIClanNewMembers : MonoBehaviour, UIRootNode
{
	public class TableElement
	{
		public int id = 0;
		public string playerName = string.Empty;
		public string avatar = string.Empty;
		public long totalStats;
	}

	public class PanelData
	{
		public int clanId = 0;
		public List<TableElement> listElements = new List<TableElement>();
	}

	public UIGrid grid;
	public UIScrollView scrollView;
	public GameObject elementPrefab;
	public FENNOVO_UnlimitedList unlimitedList;
	public GameObject Label_empty;
	public GameObject Button_declineAll;

	PanelData lastPanelData;
	bool isNeedResetPosition;

	public void Set(PanelData data)
	{
		lastPanelData = data;
		unlimitedList.enabled = false;
		GeneralPrefs.SetObjActive(unlimitedList.gameObject, false);
		GeneralPrefs.SetObjActive(grid.gameObject, true);
		ClearGrid();

		int num = 1;
		foreach (TableElement el in data.listElements)
		{
			UIClanNewMembers_Element element = NGUITools.AddChild(grid.gameObject, elementPrefab).GetComponent<UIClanNewMembers_Element>();
			element.id = el.id;
			element.strAvatarImg = el.avatar;
			element.elementName = el.playerName;
			element.totalStats = el.totalStats;
			element.wantToClan = true;
			// Names keep the grid in list order.
			element.name = (num++).ToString("000");
			element.gameObject.SetActive(true);
		}
		grid.Reposition();
		isNeedResetPosition = true;
		GeneralPrefs.SetObjActive(Label_empty, data.listElements.Count == 0);
		GeneralPrefs.SetObjActive(Button_declineAll, data.listElements.Count > 0);
	}

	/// <summary>
	/// Switches to the players without a clan; the request then adds them to unlimitedList.
	/// </summary>
	public void SetWhithoutClan()
	{
		ClearGrid();
		GeneralPrefs.SetObjActive(grid.gameObject, false);
		GeneralPrefs.SetObjActive(Label_empty, false);
		GeneralPrefs.SetObjActive(Button_declineAll, false);
		GeneralPrefs.SetObjActive(unlimitedList.gameObject, true);
		unlimitedList.enabled = true;
		unlimitedList.SetNull();
		isNeedResetPosition = true;
	}

	public void PlayerAdded(int id)
	{
		foreach (Transform child in grid.transform)
		{
			UIClanNewMembers_Element element = child.GetComponent<UIClanNewMembers_Element>();
			if (element != null && element.id == id)
			{
				element.OnSuccessAdd();
			}
		}
	}

	void ClearGrid()
	{
		foreach (Transform child in grid.transform)
		{
			Destroy(child.gameObject);
		}
	}

	void Update()
	{
		if (isNeedResetPosition)
		{
			isNeedResetPosition = false;
			if (grid.gameObject.activeSelf)
			{
				grid.Reposition();
			}
			scrollView.ResetPosition();
		}
	}

	public void OnDeclineAll()
	{
		if (lastPanelData == null)
		{
			return;
		}
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
		ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_DeclineAllRequestsToClan, lastPanelData.clanId.ToString(), new int[] { });
	}

	/// <summary>
	/// Shows the players without a clan even while there are applicants.
	/// </summary>
	public void OnShowWithoutClan()
	{
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
		ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewMembersWithoutClan);
	}

	/// <summary>
	/// Asks for the next page of players without a clan. Their rows sit at 1000 plus the player's
	/// id, so the id to page from is the bottom row's index less 1000.
	/// </summary>
	public void ListGetNext()
	{
		if (unlimitedList.idBottomElement >= 1000)
		{
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewMembersWithoutClan, new int[] { 1, unlimitedList.idBottomElement - 1000 });
		}
	}

	/// <summary>
	/// Back to the clan information when the list was opened from it, otherwise to the clan.
	/// </summary>
	public void OnClose()
	{
		AudioManager.PlaySound(AudioManager.SoundList.Close);
		if (GameCore.UI.Clan.UIClanMain.fromClanInformWindow)
		{
			GameCore.UI.Clan.UIClanMain.fromClanInformWindow = false;
			ActionManager.Instance.State.GetSceneComponent<GameCore.UI.Clan.UIClanMain>().ShowClanInfo();
			gameObject.SetActive(false);
		}
		else
		{
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
		}
	}
}
