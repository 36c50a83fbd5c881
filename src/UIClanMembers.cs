/*
 * Fills a clan's member list in an NGUI grid, one row per member with an avatar, an optional
 * warning mark and a tap that requests that member's profile. Set rebuilds every row and leaves
 * two jobs to Update: a second layout pass with a scroll reset on the next frame, and setting each
 * avatar once its download is done. Set clears pending_avatars, the list both methods share.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI.Clan;
using GameCore.UI.Common;

/// <summary>
/// The members of a clan: avatar, name, rank, clan experience, online state and the warning mark
/// of members at risk of being removed. A tap opens the member's profile.
/// </summary>
public class UIClanMembers : MonoBehaviour, UIRootNode
{
	public class ClanMember
	{
		public int id;
		public string name = string.Empty;
		public string status = string.Empty;
		public long rating;
		public int rank_id;
		public bool online;
		public bool warning;
		public WWWWrapped avatar_str;
		public string img = string.Empty;
	}

	public class PanelData
	{
		public int members;
		public int membersMax;
		public List<ClanMember> listMembers = new List<ClanMember>();
	}

	public UIGrid grid;
	public UIScrollView scrollView;
	public UILabel element_prefab;
	public UITexture avatar_prefab;
	public GameObject warning_prefab;
	public UILabel L_count;
	public Color color_online = Color.green;
	public Color color_offline = Color.white;

	List<KeyValuePair<UITexture, WWWWrapped>> pending_avatars = new List<KeyValuePair<UITexture, WWWWrapped>>();
	bool isNeedResetPosition;

	public void Set(PanelData data)
	{
		foreach (Transform child in grid.transform)
		{
			Destroy(child.gameObject);
		}
		// Downloads queued for the rows just destroyed are dropped here, so their textures are
		// never applied.
		pending_avatars.Clear();

		int num = 1;
		foreach (ClanMember member in data.listMembers)
		{
			GameObject row = NGUITools.AddChild(grid.gameObject, element_prefab.gameObject);
			UILabel label = row.GetComponent<UILabel>();
			label.text = member.name + "\n" + member.status + "  " + member.rating;
			label.color = member.online ? color_online : color_offline;
			// Rows are named "001", "002" and so on in list order.
			row.name = (num++).ToString("000");

			UITexture avatar = NGUITools.AddChild(row, avatar_prefab.gameObject).GetComponent<UITexture>();
			avatar.gameObject.SetActive(true);
			if (member.avatar_str != null)
			{
				pending_avatars.Add(new KeyValuePair<UITexture, WWWWrapped>(avatar, member.avatar_str));
			}
			if (member.warning)
			{
				NGUITools.AddChild(row, warning_prefab).SetActive(true);
			}

			// The local copy keeps this row's id for its click delegate.
			int id = member.id;
			EventDelegate.Add(NGUITools.AddMissingComponent<UIButton>(row).onClick, delegate()
			{
				AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
				ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, id);
			});
			row.SetActive(true);
		}
		grid.Reposition();
		// Destroy is deferred to the end of the frame, so the Reposition above still counts the
		// old rows; Update lays the grid out again once they are gone.
		isNeedResetPosition = true;
		L_count.text = data.members + "/" + data.membersMax;
	}

	void Update()
	{
		if (isNeedResetPosition)
		{
			isNeedResetPosition = false;
			grid.Reposition();
			scrollView.ResetPosition();
		}
		// The loop runs backwards so that RemoveAt does not skip the entry after a removed one.
		for (int i = pending_avatars.Count - 1; i >= 0; i--)
		{
			if (pending_avatars[i].Value.isDone)
			{
				pending_avatars[i].Key.mainTexture = pending_avatars[i].Value.texture;
				pending_avatars.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Back to the clan information when the list was opened from it, otherwise to the clan.
	/// </summary>
	public void OnClose()
	{
		AudioManager.PlaySound(AudioManager.SoundList.Close);
		if (UIClanMain.fromClanInformWindow)
		{
			// The flag is cleared, so the next close goes to the clan instead.
			UIClanMain.fromClanInformWindow = false;
			ActionManager.Instance.State.GetSceneComponent<UIClanMain>().ShowClanInfo();
			gameObject.SetActive(false);
		}
		else
		{
			ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
		}
	}
}
