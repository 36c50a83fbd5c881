/*
 * Drives the clan bonus screen, which has two tabs. One is a fixed array of building rows; the
 * other is a level-bonus table filled from a prefab. Set(ClanBuildingsInfo) fills the building
 * rows and stores the data so the parameterless Set can reapply it. Set(ClanBonusesInfo) rebuilds
 * the level table and the bank amounts. Each frame, Update stacks the building rows edge to edge
 * because their heights vary, and for a set number of frames after a tab switch it resets the
 * scroll view. The static inst and clanBuildingData accessors look up scene components lazily and
 * cache them.
 */
using GameCore.Common;
using GameCore.UI.Animations;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.UI.Common;
using I2.Loc;
using GameCore.Tools;
using FENNOVO;
using GameCore.UI.MainMenu;
using GameCore.UI;

namespace GameCore.UI.Clan
{
  public class UIClanBonusPanel : UIClanChildPanel, UIRootNode
  {
    private static UIClanBonusPanel instValue;
    public static Dictionary<LevelBonusType, int> bonusByLevel = new Dictionary<LevelBonusType, int>
    {
      {LevelBonusType.ClanPower, 1},
      {LevelBonusType.MilitaryDiscipline, 5},
      {LevelBonusType.SeriousEnemies, 10},
      {LevelBonusType.ExperiencedGunsmith, 15},
      {LevelBonusType.SearchItems, 20},
      {LevelBonusType.SilverBank, 25},
      {LevelBonusType.Faithfully, 30}
    };
    public static System.Action<bool> OnSwitchPanel;
    public static System.Action<BuildingType> OnBuildClick;
    /// <summary>
    /// OnBuildingBuildClick and OnBuildingBuffClick invoke these delegates directly, so a handler
    /// must be subscribed before those clicks.
    /// </summary>
    public static System.Action<BuildingType, bool> OnBonusClick;
    public UnityEngine.GameObject levelPanelPrefub;
    public UnityEngine.GameObject listPanel;
    public UnityEngine.GameObject listBoard;
    public UIGrid levelTable;
    public UnityEngine.GameObject buildTable;
    public FENNOVO_ExtraButton btnBuilds;
    public FENNOVO_ExtraButton btnLevels;
    public TweenValue bankGold;
    public TweenValue bankSilver;
    public UnityEngine.GameObject helpFooter;
    public bool showHelpFooterInBuilds = false;
    /// <summary>
    /// Cached after the first lookup. A destroyed component compares equal to null in Unity, so a
    /// later access looks it up again from the scene state.
    /// </summary>
    public static UIClanBonusPanel inst
    {
      get
      {
        if(instValue == null)
        {
          instValue = ActionManager.Instance.State.GetSceneComponent<UIClanBonusPanel>();
        }
        return instValue;
      }
    }

    /// <summary>
    /// Returns true only while the game state is ClanBonuses and this panel is active; with isClose
    /// set it also runs the close sequence.
    /// </summary>
    public static bool CheckShown(bool isClose)
    {
      if(GameCore.Common.StateMachine.inst.state == GameCore.Common.StateMachine.GameState.ClanBonuses && inst.gameObject.activeSelf)
      {
        if(isClose)
        {
          inst.OnClose();
        }
        return true;
      }
      return false;
    }

    private static UIClanBuildingPanel _clanBuildingData;
    /// <summary>
    /// Looks first in the current scene state, then falls back to a GameObject named
    /// "ClanBuildingPanel". GameObject.Find only finds active objects, so this can still yield
    /// nothing, or throw when no such object exists.
    /// </summary>
    public static UIClanBuildingPanel clanBuildingData
    {
      get
      {
        if(_clanBuildingData == null)
        {
          _clanBuildingData = ActionManager.Instance.State.GetSceneComponent<UIClanBuildingPanel>();
        }
        if(_clanBuildingData == null)
        {
          _clanBuildingData = UnityEngine.GameObject.Find("ClanBuildingPanel").GetComponent<UIClanBuildingPanel>();
        }
        return _clanBuildingData;
      }
    }
    public UnityEngine.Sprite[] bonusIcons;
    public UnityEngine.GameObject gradientPanel;
    public void Start()
    {
    }
    /// <summary>
    /// cb_exp and cb_silver share icon 0, and any unlisted type also falls back to icon 0.
    /// bonusIcons needs at least seven entries.
    /// </summary>
    public UnityEngine.Sprite getBonusLevelIcon(string bonusType)
    {
      int index = 0;
      switch(bonusType)
      {
        case "cb_exp":
          index = 0;
          break;
        case "cb_silver":
          index = 0;
          break;
        case "cb_arena_win":
          index = 1;
          break;
        case "cb_arena_force":
          index = 2;
          break;
        case "cb_join_item":
          index = 3;
          break;
        case "cb_drop_item":
          index = 4;
          break;
        case "cb_silver_budget":
          index = 5;
          break;
        case "cb_exp_adv":
          index = 6;
          break;
      }
      return bonusIcons[index];
    }
    public void ActivateLevelsList()
    {
      // Makes Update re-enable and reset the scroll view for the next 15 frames, giving the newly
      // shown table time to lay out.
      UpdateTimes = 15;
      levelTable.gameObject.SetActive(true);
      buildTable.gameObject.SetActive(false);
      levelTable.Reposition();
      listPanel.GetComponent<UIScrollView>().ResetPosition();
      UnityEngine.Debug.Log("обновление списка бонусов");

      btnBuilds.SwitchType(FENNOVO_ExtraButton.ButtonType.Additional);
      btnLevels.SwitchType(FENNOVO_ExtraButton.ButtonType.MainExtra);
      gradientPanel.SetActive(true);
      // Raises the list's bottom edge to leave room for the help footer shown below.
      listPanel.GetComponent<UIPanel>().bottomAnchor.absolute = 112;
      helpFooter.SetActive(true);
    }
    private int UpdateTimes = 0;
    public void ActivateBuildingList()
    {
      UpdateTimes = 15;
      levelTable.gameObject.SetActive(false);
      buildTable.gameObject.SetActive(true);
      listPanel.GetComponent<UIScrollView>().ResetPosition();
      UnityEngine.Debug.Log("обновление списка зданий");

      btnBuilds.SwitchType(FENNOVO_ExtraButton.ButtonType.MainExtra);
      btnLevels.SwitchType(FENNOVO_ExtraButton.ButtonType.Additional);
      gradientPanel.SetActive(showHelpFooterInBuilds);
      helpFooter.SetActive(showHelpFooterInBuilds);
      // The bottom anchor is set to 15 only when the footer is hidden; when it is shown, the
      // earlier anchor value stays.
      if(!showHelpFooterInBuilds)
      {
        listPanel.GetComponent<UIPanel>().bottomAnchor.absolute = 15;
      }
    }
    /// <summary>
    /// Destroy takes effect at the end of the frame, so childCount stays constant during the loop
    /// and every child is visited.
    /// </summary>
    public void ClearLevelList()
    {
      for(int i = 0; i < levelTable.gameObject.transform.childCount; i++)
      {
        UnityEngine.Object.Destroy(levelTable.gameObject.transform.GetChild(i).gameObject);
      }
    }
    public void ClearBuildList()
    {
      for(int i = 0; i < buildTable.gameObject.transform.childCount; i++)
      {
        UnityEngine.Object.Destroy(buildTable.gameObject.transform.GetChild(i).gameObject);
      }
    }
    /// <summary>
    /// Reapplies the last building data, and does nothing before Set(ClanBuildingsInfo) has been
    /// called once.
    /// </summary>
    public void Set()
    {
      UnityEngine.Debug.Log("Set 1");
      if(panelData != null)
      {
        UnityEngine.Debug.Log("Set 2");
        Set(panelData);
      }
    }
    /// <summary>
    /// Two passes put built or in-progress buildings first and unbuilt ones after, each group in
    /// its original order. For builds [unbuilt A, built B, in-progress C], row 0 gets B, row 1 gets
    /// C and row 2 gets A. The builds array must have at least as many rows as there are entries.
    /// </summary>
    public void Set(ClanBuildingsInfo buildingsInfo)
    {
      UIBuildingBonusPanel.canGoToBuild = (buildingsInfo.clanId == Player.clan_id);
      int indexNext = 0;
      for(int i = 0; i < buildingsInfo.builds.Count; i++)
      {
        BuildBonus build = buildingsInfo.builds[i];
        if(build.level > 0 || build.in_progress)
        {
          builds[indexNext].GetComponent<UIBuildingBonusPanel>().Set(build);
          indexNext++;
        }
      }
      for(int i = 0; i < buildingsInfo.builds.Count; i++)
      {
        BuildBonus build = buildingsInfo.builds[i];
        if(build.level == 0 && !build.in_progress)
        {
          builds[indexNext].GetComponent<UIBuildingBonusPanel>().Set(build);
          indexNext++;
        }
      }
      ActivateBuildingList();
      // The bank title is shown only when the clan rank id of the clan held by UIClanMain is 7 or
      // lower.
      bankTitle.SetActive(ActionManager.Instance.State.GetSceneComponent<UIClanMain>().clanInfo.clan_rank_id <= 7);
      panelData = buildingsInfo;
    }
    public UIBuildingBonusPanel[] builds;
    public UnityEngine.GameObject bankTitle;
    private ClanBuildingsInfo panelData;
    public void Set(ClanBonusesInfo bonusesInfo)
    {
      // The old rows are destroyed only at frame end, and the new rows are added to the same
      // parent in the meantime.
      ClearLevelList();
      UnityEngine.GameObject lastObj = null;
      for(int i = 0; i < bonusesInfo.bonuses.Count; i++)
      {
        BonusInfo bonus = bonusesInfo.bonuses[i];
        UnityEngine.GameObject obj;
        // A cb_silver bonus does not get a row of its own: its data is written onto the row
        // added for the previous bonus.
        if(bonus.type == "cb_silver" && lastObj != null)
        {
          obj = lastObj;
        }
        else
        {
          obj = NGUITools.AddChild(levelTable.gameObject, levelPanelPrefub);
          obj.SetActive(true);
          lastObj = obj;
        }
        obj.GetComponent<UILevelBonusPanel>().Set(bonus);
      }
      UnityEngine.Debug.Log("gold = " + bonusesInfo.clanGold.ToString() + " silver = " + bonusesInfo.clanSilver.ToString());
      bankGold.SetValue(bonusesInfo.clanGold);
      bankSilver.SetValue(bonusesInfo.clanSilver);
      // Although this fills the level table, the panel still ends on the building tab.
      ActivateBuildingList();
      ActivateBuildingList();
    }
    public void clickSound()
    {
      AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
    }
    public void OnBuildingBuildClick(BuildingType type)
    {
      OnBuildClick(type);
    }
    public void OnBuildingBuffClick(BuildingType type)
    {
      OnBonusClick(type, false);
    }
    public void OnClose()
    {
      AudioManager.PlaySound(AudioManager.SoundList.Close);
      gameObject.GetComponent<TweenShowManager>().closeEffect();
      ActionManager.Instance.State.GetSceneComponent<UIClanMain>().ShowMainPanelCash();
    }
    /// <summary>
    /// Each row after the first is moved so its centre sits half the summed heights below the
    /// previous one, making the rows touch. With row 0 at y 0 and height 125, and row 1 at height
    /// 165, row 1 ends up at 0 - 0.5 × (125 + 165) = -145. height collects the total of all row
    /// heights; builds must not be empty.
    /// </summary>
    private void Update()
    {
      float height = builds[0].background.GetComponent<UIWidget>().height;
      for(int i = 1; i < builds.Length; i++)
      {
        builds[i].transform.localPosition += UnityEngine.Vector3.up * (builds[i - 1].transform.localPosition.y - builds[i].transform.localPosition.y - 0.5f * (builds[i - 1].background.GetComponent<UIWidget>().height + builds[i].background.GetComponent<UIWidget>().height));
        height += builds[i].background.GetComponent<UIWidget>().height;
      }
      if(UpdateTimes > 0)
      {
        UpdateTimes--;
        listPanel.GetComponent<UIScrollView>().enabled = true;
        listPanel.GetComponent<UIScrollView>().ResetPosition();
      }
      // On the building tab, scrolling is allowed only when the stacked rows are taller than the
      // panel; the level tab always scrolls.
      if(buildTable.gameObject.activeSelf)
      {
        listPanel.GetComponent<UIScrollView>().enabled = height > listPanel.GetComponent<UIPanel>().height;
      }
      else
      {
        listPanel.GetComponent<UIScrollView>().enabled = true;
      }
    }
  }
}
