/*
 * A clan settings panel. Set(PanelData) fills the labels, the gerb sprite, the rank-gated edit
 * buttons and the layout, and keeps the data for later use. Each edit flow (name, about, gerb)
 * opens its own dialog, prefilled from that data. Its confirm handler queues a request through
 * ActionManager.RequestClass_add and raises a pending flag. The parameterless Set() then copies
 * the flagged input values onto the visible widgets and resets every dialog. CheckShown lets
 * outside code test whether the panel is open and close it one layer at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using GameCore.Common;
using GameCore.Data;
using GameCore.UI;
using GameCore.UI.Common;
using GameCore.UI.Animations;
using GameCore.UI.Clan;


public class UIClanSettings : MonoBehaviour, UIRootNode {

	private static UIClanSettings instValue;
	/// <summary>
	/// Looked up from the scene and cached. It is looked up again whenever the cached reference
	/// compares equal to null, for example after the object is destroyed.
	/// </summary>
	public static UIClanSettings inst {
		get {
			if (instValue == null)
				instValue = ActionManager.Instance.State.GetSceneComponent<UIClanSettings> ();
			return instValue;
		}
    }

	
	/// <summary>
	/// Returns true only while the state machine is in ClanSettings and the panel is active. With
	/// isClose, one call closes a single layer: the about dialog first, then the gerb dialog, then
	/// the name dialog, and only when none is open the whole panel. Dialogs are hidden with
	/// SetObjActive rather than resetDialogs, so pending flags survive.
	/// </summary>
	public static bool CheckShown(bool isClose){
		if (StateMachine.inst.state == StateMachine.GameState.ClanSettings && inst.gameObject.activeSelf) {
			if (isClose){
                if (inst.aboutClanDialog.activeSelf) {
                    GeneralPrefs.SetObjActive(inst.aboutClanDialog, false);
                } else if (inst.changeGerbDialog.activeSelf) {
                    GeneralPrefs.SetObjActive(inst.changeGerbDialog, false);
                } else if (inst.changeNameDialog.activeSelf) {
                    GeneralPrefs.SetObjActive(inst.changeNameDialog, false);
                } else {
                    inst.OnClose();
                }
			}
			return true;
		} else {
			return false;
		}
    }

    public class PanelData
    {   
        public int clanId;
        public int clan_rank_id;
        public string clanName;
        public string clanAbout;
        public int clanGerb;
        public string gerbStr;
        public int price_gerb;
        public int price_change_name;

    }
    public PanelData panel_data;
    public UILabel clanName;
    public UILabel clanLang;
    public UILabel clanAbout;
    public UI2DSprite clanGerb;
    public GameObject addLine;
    public UI2DSprite board;
    public UI2DSprite gerbPanel;

    public GameObject changeNameButton;
    public GameObject changeLangButton;
    public GameObject changeAboutButton;
    public GameObject changeGerbButton;
    public FENNOVO_ExtraButton leaveButton;

    public UIInput clanNameInput;

    public UIInput clanAboutInput;
    public UILabel clanAboutInputVisible;

    public UILabel symCount;
    public void SetAboutClan(string aboutText) {
        // The localized template is tinted with one color and the inserted text with another. A
        // null aboutText throws at ToString().
        clanAbout.text = string.Format("[C79E48]"+I2.Loc.ScriptLocalization.clan_stats_about, "[969696]"+ aboutText.ToString());
    }


    public void Set(PanelData panelData) {
        
        // Kept so the dialogs can prefill their inputs, compare the chosen gerb and read prices.
        panel_data = panelData;
        this.clanName.text = panelData.clanName;
        ForceUpdateLang();

        SetAboutClan(panel_data.clanAbout);

        var clanGerbID = panelData.clanGerb;
        // An index past the end of the sprite array falls back to sprite 0. With 12 sprites, an id
        // of 15 shows sprite 0.
        if (clanGerbID >= ActionManager.Icons.clan_herb_sprites.Length) {
            clanGerbID = 0;
        }
        this.clanGerb.sprite2D = ActionManager.Icons.clan_herb_sprites[clanGerbID];

        resetDialogs();

        // Only rank ids 0–2 see the edit buttons.
        changeNameButton.SetActive(panelData.clan_rank_id < 3);
        changeLangButton.SetActive(panelData.clan_rank_id < 3);
        changeAboutButton.SetActive(panelData.clan_rank_id < 3);
        changeGerbButton.SetActive(panelData.clan_rank_id < 3);

        Debug.Log("Мое звание в этом клане номер: " + panelData.clan_rank_id);

        // Ranks above 7 lose the leave button. The board's bottom anchor rises from -312 to -214,
        // and both gerb panel anchors move by 95 (285→190, 291→196) to close the gap.
        if (panelData.clan_rank_id > 7) {
            leaveButton.gameObject.SetActive(false);
            board.bottomAnchor.absolute = -214;
            gerbPanel.bottomAnchor.absolute = 190;
            gerbPanel.topAnchor.absolute = 196;
        } else {
            leaveButton.gameObject.SetActive(true);
            board.bottomAnchor.absolute = -312;
            gerbPanel.bottomAnchor.absolute = 285;
            gerbPanel.topAnchor.absolute = 291;
        }

    }

    /// <summary>
    /// HideReset puts each dialog's tween back to hidden so the next open animates from the start.
    /// Clearing the flags stops a later Set() from reapplying old edits.
    /// </summary>
    public void resetDialogs() {
        changeNameDialog.SetActive(false);
        aboutClanDialog.SetActive(false);
        changeGerbDialog.SetActive(false);

        changeNameDialog.GetComponent<TweenShowManager>().HideReset();
        aboutClanDialog.GetComponent<TweenShowManager>().HideReset();
        changeGerbDialog.GetComponent<TweenShowManager>().HideReset();

        isNameChange = false;
        isAboutChange = false;
        isGerbChange = false;
    }

    /// <summary>
    /// Applies edits from the current input values and chosenGerb, not from any response. The
    /// inputs must therefore still hold the submitted values when this runs.
    /// </summary>
    public void Set(){
        if (isNameChange)
            clanName.text = clanNameInput.value;
        if (isAboutChange)
            SetAboutClan(clanAboutInput.value);
        if (isGerbChange)
            clanGerb.sprite2D = ActionManager.Icons.clan_herb_sprites[this.chosenGerb];
        resetDialogs();

    }
	public void OnClickSound(){
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
	}
	public void OnCloseSound(){
		AudioManager.PlaySound(AudioManager.SoundList.Close);
	}


    #region Change Name

    public GameObject changeNameDialog;
    public UILabel changeGerbCoast;
    public UILabel changeNameCoast;

    public void OnChangeName(){
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        Debug.Log("OnChangeName()");
        this.clanNameInput.value = panel_data.clanName;
        this.changeNameDialog.SetActive(true);
        // The prefix label changes width, so UpdatePositions must run afterwards to lay the
        // widgets out again.
        this.changeNameCoast.transform.parent.GetComponent<FENNOVO_WidgetPositioner>().labelPrev.text =  I2.Loc.ScriptLocalization.Get("clan.settings.newName.Button") + " ";
        this.changeNameCoast.transform.parent.GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();
    }
    /// <summary>
    /// Changes only the stored data, not the visible label, and does nothing before the first
    /// Set(PanelData).
    /// </summary>
    public static void UpdateClanName(string newName) {
        Debug.Log("UpdateClanName = " + newName);
        if (ActionManager.Instance.State.GetSceneComponent<UIClanSettings>().panel_data != null) {
            ActionManager.Instance.State.GetSceneComponent<UIClanSettings>().panel_data.clanName = newName;
        }
    }
    public void OnChangeNameButton() {
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        // The gold check only decides whether the upgrade sound plays; the request below is queued
        // either way.
        if (GameCore.Data.Player.clan_gold >= panel_data.price_change_name) {
            AudioManager.PlaySound(AudioManager.SoundList.ClanUpgrades);
        }
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_rename, clanNameInput.value);
        // Marks the name as pending, so the next Set() copies the input into the label.
        this.isNameChange = true;
    }

    #endregion Change Name
    #region Change lang

    public void OnChangeLang(){
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        // Uses the same language source that ForceUpdateLang displays.
        UISwitchLang.ActivateClan(UIClanMain.inst.clanInfo.lang);
    }

    #endregion Change lang
    #region Change About

    public GameObject aboutClanDialog;

    public void OnChangeAbout(){
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        Debug.Log("OnChangeAbout()");
        this.clanAboutInput.value = panel_data.clanAbout;
        // Syncs the visible label at once; Update keeps it in step after that.
        clanAboutInputVisible.text = this.clanAboutInput.value;
        this.aboutClanDialog.SetActive(true);
    }
    public void OnChangeAboutButton() {
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_about, clanAboutInput.value);
        this.isAboutChange = true;
    }


    #endregion Change info
    #region Change Gerb

    public GameObject gerbTable;
    public GameObject changeGerbDialog;

    public UI2DSprite gerbBoard;

    public void createGerbList(){
        // Buttons are built only once, so reopening the dialog neither duplicates them nor grows
        // the board again. The loop starts at 1, so sprite 0 gets no button: 12 sprites give 11
        // buttons with ids 1–11. The board then grows by the grid's height.
        if (gerbList.Count < 1) {

            for (int i = 1; i < ActionManager.Icons.clan_herb_sprites.Length; i++) {

                GameObject childGameobject = NGUITools.AddChild(gerbTable, this.gerbPrefub);
                childGameobject.GetComponent<UIClanGerbButton>().Set(this.gameObject.GetComponent<UIClanSettings>(), i);
                gerbList.Add(childGameobject);
            }
            gerbTable.GetComponent<UIGridBrisavik>().resetPosition();
            gerbBoard.height += Mathf.RoundToInt(gerbTable.GetComponent<UIGridBrisavik>().height);
        }

    }
	
    public GameObject gerbPrefub;
    public void OnChangeGerb() {
        Debug.Log("OnChangeGer()");
        changeGerbDialog.SetActive(true);
        // Shows fixed text rather than a value taken from panel_data.
        changeGerbCoast.text = "10K";
        changeGerbCoast.transform.parent.GetComponent<FENNOVO_WidgetPositioner>().labelPrev.text = I2.Loc.ScriptLocalization.Get("clan.build.buy") + " ";
        changeGerbCoast.transform.parent.GetComponent<FENNOVO_WidgetPositioner>().UpdatePositions();
        // The list must exist before choseGerb, or there is nothing to highlight.
        createGerbList();

        choseGerb(panel_data.clanGerb);
    }

    public int chosenGerb = 1;
    public List<GameObject> gerbList = new List<GameObject>();
    public void choseGerb(int num) {
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        chosenGerb = num;
        // chosenGerb is stored even when out of range; only the highlighting is skipped. The upper
        // bound is inclusive because ids run from 1 to Count.
        if(chosenGerb < 0 || chosenGerb > gerbList.Count)
            return;

        Debug.Log(chosenGerb + " выбран герб");
        for (int i = 0; i<gerbList.Count; i++){

            // Marks the one button whose gerbId matches and clears every other. An id with no
            // button, such as 0, clears them all.
            gerbList[i].GetComponent<UIClanGerbButton>().chosen = gerbList[i].GetComponent<UIClanGerbButton>().gerbId == chosenGerb;
        }

        Debug.Log("choseGerb(" + num.ToString() + ")");
    }

    public void OnChangeGerbButton() {
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        // No request is sent when the selection equals the current gerb.
        if (chosenGerb != panel_data.clanGerb) {
            if (GameCore.Data.Player.clan_gold >= panel_data.price_gerb) {
                AudioManager.PlaySound(AudioManager.SoundList.ClanUpgrades);
            }
            else {
                Debug.Log(GameCore.Data.Player.clan_gold);
            }
            ActionManager.RequestClass_add(ActionManager.RequestTypes.CLan_changeGerb, chosenGerb);
            this.isGerbChange = true;
        }
    }

    #endregion Change Gerb

    public void OnClanLeave(){
        ActionManager.Instance.State.GetSceneComponent<UIClanMain>().OnClanLeave();
    }


    public void OnClose() {
		AudioManager.PlaySound(AudioManager.SoundList.Close);
		ActionManager.Instance.State.GetSceneComponent<UIClanMain>().ShowMainPanelCash();

    }

    /// <summary>
    /// Raised by the confirm handlers, read by Set(), and cleared by resetDialogs.
    /// </summary>
    private bool isNameChange;
    private bool isAboutChange;
    private bool isGerbChange;

    /// <summary>
    /// Mirrors the about input into its visible label every frame, writing only when the two
    /// differ.
    /// </summary>
    private void Update() {
        if (clanAboutInputVisible.text != clanAboutInput.value) {
            clanAboutInputVisible.text = clanAboutInput.value;
        }
    }

	/// <summary>
	/// Static and routed through inst, so other panels can refresh the language label after a
	/// change.
	/// </summary>
	public static void ForceUpdateLang(){
		inst.clanLang.text = I2.Loc.FENNOVO_Localization.LangsToStringValue (
			GameCore.UI.Clan.UIClanMain.inst.clanInfo.lang
		);
	}
}
