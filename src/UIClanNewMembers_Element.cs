using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;

/// <summary>
/// One row of the clan's new-members lists: a player who asked to join (accept or decline), a
/// player without a clan (invite), or a separator line between the two groups. Filled either from
/// its fields, set before it is shown (a row with neither mode shows no buttons), or by the
/// unlimited list through SetData.
/// </summary>
public class UIClanNewMembers_Element : FENNOVO_UnlimitedList_Element
{
	public int id;
	public string strAvatarImg = string.Empty;
	public string elementName = string.Empty;
	public long totalStats;
	/// <summary>
	/// A player who asked to join this clan: the row offers accept and decline.
	/// </summary>
	public bool wantToClan;

	public UILabel nameLabel;
	public UILabel statsLabel;
	public UILabel separatorLabel;
	public UITexture avatar;
	public GameObject onlineMark;
	public GameObject buttonAccept;
	public GameObject buttonDecline;
	public GameObject buttonInvite;
	public GameObject addedMark;

	bool isSeparator;
	bool isOnline;
	/// <summary>
	/// A player without a clan from the unlimited list: the row offers an invite.
	/// </summary>
	bool canInvite;
	WWWWrapped avatarImage;

	void Start()
	{
		Refresh();
	}

	public override void SetData(Dictionary<string, string> data)
	{
		isSeparator = data.ContainsKey("separator");
		separatorLabel.text = isSeparator ? data["separator"] : string.Empty;
		elementName = data.ContainsKey("name") ? data["name"] : string.Empty;
		strAvatarImg = data.ContainsKey("img") ? data["img"] : string.Empty;
		string strId = data.ContainsKey("player_id") ? data["player_id"] : (data.ContainsKey("id") ? data["id"] : "0");
		int.TryParse(strId, out id);
		long.TryParse(data.ContainsKey("rating") ? data["rating"] : "0", out totalStats);
		isOnline = data.ContainsKey("online");
		wantToClan = data.ContainsKey("wantToClan");
		canInvite = !isSeparator && !wantToClan;
		Refresh();
	}

	void Refresh()
	{
		GeneralPrefs.SetObjActive(separatorLabel.gameObject, isSeparator);
		GeneralPrefs.SetObjActive(nameLabel.gameObject, !isSeparator);
		GeneralPrefs.SetObjActive(statsLabel.gameObject, !isSeparator);
		GeneralPrefs.SetObjActive(avatar.gameObject, !isSeparator);
		GeneralPrefs.SetObjActive(onlineMark, !isSeparator && isOnline);
		GeneralPrefs.SetObjActive(buttonAccept, !isSeparator && wantToClan);
		GeneralPrefs.SetObjActive(buttonDecline, !isSeparator && wantToClan);
		GeneralPrefs.SetObjActive(buttonInvite, canInvite);
		GeneralPrefs.SetObjActive(addedMark, false);
		if (isSeparator)
		{
			return;
		}
		nameLabel.text = elementName;
		statsLabel.text = totalStats.ToString();
		avatarImage = string.IsNullOrEmpty(strAvatarImg) ? null : new WWWWrapped(NetHelper.FormStaticDataURL(strAvatarImg));
	}

	void Update()
	{
		if (avatarImage != null && avatarImage.isDone)
		{
			avatar.mainTexture = avatarImage.texture;
			avatarImage = null;
		}
	}

	/// <summary>
	/// The player was taken into the clan (or invited): the buttons give way to the mark.
	/// </summary>
	public void OnSuccessAdd()
	{
		GeneralPrefs.SetObjActive(buttonAccept, false);
		GeneralPrefs.SetObjActive(buttonDecline, false);
		GeneralPrefs.SetObjActive(buttonInvite, false);
		GeneralPrefs.SetObjActive(addedMark, true);
	}

	public void OnAccept()
	{
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
		int player = id;
		ActionManager.RequestAdd(() => ActionManager.Request<ClanNewMembersRequest>().SendAddToClan(player));
	}

	public void OnDecline()
	{
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
		int player = id;
		ActionManager.RequestAdd(() => ActionManager.Request<ClanNewMembersRequest>().SendDeclineRequestToClan(player));
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The invite's reply changes nothing on screen, so the row is marked at once.
	/// </summary>
	public void OnInvite()
	{
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
		ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewMembersWithoutClanInvite, id.ToString());
		OnSuccessAdd();
	}

	public void OnProfile()
	{
		AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
		ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, id);
	}
}
