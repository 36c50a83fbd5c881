/*
 * Shows a clan announcement screen with the text, a rank signature, the sender's name and the
 * sender's avatar. The content lives in static panelData, so it can be filled in before the screen
 * is activated. Set fills the labels and switches the game state to ClanAdvert. ShowScene reopens
 * the screen only while data is pending, clearing that data and sending a Clan_read_advert
 * request. On enable, a coroutine waits until MessageImage is active and then puts on the avatar
 * of the stored data. Close unloads that avatar using the same -55 argument and clears the data.
 */
using GameCore.Common;
using GameCore.Tools;
using I2.Loc;
using GameCore.Data;
using GameCore.UI.Maniken;
using GameCore.UI.MainMenu;
using GameCore.UI.Animations;
using GameCore.UI.Common;
using System;
using System.Collections;

namespace GameCore.UI
{
  public class UIClanAdvert : UnityEngine.MonoBehaviour, UIRootNode
  {
    public class PanelData
    {
      public string title = string.Empty;
      public string name = string.Empty;
      public int rangId = 0;
      public string rangString = string.Empty;
      public string avatar = string.Empty;
    }
    private static PanelData panelData;
    private static DateTime lastTimeUpdate = DateTime.MinValue;
    private static UIClanAdvert instElement;
    public static UIClanAdvert Inst
    {
      get
      {
        if(instElement == null)
        {
          instElement = ActionManager.Instance.State.GetSceneComponent<UIClanAdvert>();
        }
        return instElement;
      }
    }
    public UI2DSprite sprBg;
    public UILabel labelMainText;
    public UILabel labelSign;
    public UILabel labelSignName;
    public UnityEngine.Transform MessageImage;
    public static void SetNull()
    {
      panelData = null;
    }
    public static void ShowScene()
    {
      // panelData is cleared right after the state switch, so a second call does nothing until new
      // data arrives.
      if(isHasData)
      {
        ActionManager.Instance.State.state = GameCore.Common.StateMachine.GameState.ClanAdvert;
        panelData = null;
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_read_advert);
      }
    }
    public static void Set(PanelData data)
    {
      Set(data, true);
    }
    public static void Set(PanelData data, bool isNewData)
    {
      Set(data, isNewData, true);
    }
    public static void Set(PanelData data, bool isNewData, bool isShowThisScene, bool ForOtherScenes = false)
    {
      if(isNewData)
      {
        // Labels are rewritten only when the title or the name differs from the stored data, so
        // repeating the same advert leaves the screen as it is. With ForOtherScenes the labels are
        // filled but the data is not stored, so isHasData and ShowScene are unaffected.
        if(panelData == null || (panelData.title != data.title || panelData.name != data.name))
        {
          Inst.labelMainText.text = data.title;
          // rangId is 1-based, so rank 1 is looked up as index 0.
          Inst.labelSign.text = String.Format(ScriptLocalization.clan_playerSignShort, StringTools.GetRangName(data.rangId - 1));
          Inst.labelSignName.text = data.name;
          ActionManager.Instance.State.TUT_Mnaiken.WearAvatar(null, Inst.MessageImage.GetComponent<UIManikenMasterNGUI>(), data.avatar, -55);
          if(!ForOtherScenes)
          {
            panelData = data;
          }
        }
      }
      if(isShowThisScene)
      {
        ActionManager.Instance.State.state = GameCore.Common.StateMachine.GameState.ClanAdvert;
      }
    }
    private void OnEnable()
    {
      StartCoroutine(ShowFaceSender());
    }
    /// <summary>
    /// Waits 0.1 s. If MessageImage is still inactive, it calls OnEnable to start another wait,
    /// repeating every 0.1 s until the image is active. avatar is null when no data is stored.
    /// </summary>
    IEnumerator ShowFaceSender()
    {
      yield return new UnityEngine.WaitForSeconds(0.1f);
      if(Inst.MessageImage.gameObject.activeSelf)
      {
        ActionManager.Instance.State.TUT_Mnaiken.WearAvatar(null, Inst.MessageImage.GetComponent<UIManikenMasterNGUI>(), avatar, -55);
      }
      else
      {
        OnEnable();
      }
    }
    public static bool isHasData
    {
      get
      {
        return panelData != null;
      }
    }
    public static string avatar
    {
      get
      {
        if(isHasData)
        {
          return panelData.avatar;
        }
        return null;
      }
    }
    public void Close()
    {
      ActionManager.Instance.State.TUT_Mnaiken.UnLoadManiken(-55);
      AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
      gameObject.SetActive(false);
      // Clearing the data here makes isHasData false, so ShowScene will not reopen the screen for
      // this advert.
      SetNull();
      UIMainMenu.inst.Common_set();
    }
  }
}
