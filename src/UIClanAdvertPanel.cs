/*
 * Shows a clan advert whose mood is stored as a two-character prefix on the text. getAdvertText
 * strips the prefix and returns the mood index through smileState, and setAdvertText prepends it.
 * Set decodes the hint, shows the text and picks the matching sprite from smileIcons. OnOkButton
 * closes the panel, sends Clan_read_advert and clears the player's invitation highlight.
 */
using GameCore.Common;
using GameCore.UI.Animations;
using GameCore.Tools;
using I2.Loc;
using GameCore.Data;
using GameCore.UI.Common;
using GameCore.UI.MainMenu;
using System;

public class UIClanAdvertPanel : UnityEngine.MonoBehaviour, GameCore.UI.Common.UIRootNode
{
	public bool isAdvert = false;
	public class ClanAdvert
	{
		public int gerbId;
		public string hint;
		public string hintDate;
		public string hintId;
		public string hintName;
		public int hintRankId;
		public string clanName;
	}

  public string clanName;

  public ClanAdvert clan_advert = new ClanAdvert();
  public UILabel advertText;
  public UILabel clanLeaderText;
  public int smileState = 2;
  public UI2DSprite smileIcon;
  public UnityEngine.Sprite[] smileIcons;
  private void Start()
  {
  }
  private void Update()
  {
  }
  public void OnClose()
  {
    OnOkButton();
  }
  public void OnOkButton()
  {
    AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
    gameObject.GetComponent<TweenShowManager>().closeEffect();
    isAdvert = false;
    ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_read_advert);
    Player.highlight_invation = false;
  }
  /// <summary>
  /// Any text of two or more characters loses its first two characters, even when they are not a
  /// known prefix, in which case smileState stays 2. ":pHello" gives "Hello" and 3; "Hi" gives ""
  /// and 2. Shorter text comes back unchanged with state 2.
  /// </summary>
  public static string getAdvertText(string srcText, ref int smileState)
  {
    string tempdstText = srcText;
    smileState = 2;
    if(srcText.Length >= 2)
    {
      string firstTwoChar = tempdstText.Substring(0, 2);
      tempdstText = tempdstText.Substring(2);
      if(firstTwoChar == ">(")
      {
        smileState = 0;
      }
      else if(firstTwoChar == ":(")
      {
        smileState = 1;
      }
      else if(firstTwoChar == ":)")
      {
        smileState = 2;
      }
      else if(firstTwoChar == ":p")
      {
        smileState = 3;
      }
    }
    return tempdstText;
  }
  /// <summary>
  /// An out-of-range state is written with the ":(" prefix, so a state of 7 reads back as 1.
  /// </summary>
  public static string setAdvertText(string srcText, int smileState)
  {
    string dstText = srcText;
    switch(smileState)
    {
      case 0:
        dstText = ">(" + srcText;
        break;
      case 1:
        dstText = ":(" + srcText;
        break;
      case 2:
        dstText = ":)" + srcText;
        break;
      case 3:
        dstText = ":p" + srcText;
        break;
      default:
        dstText = ":(" + srcText;
        break;
    }
    return dstText;
  }
	public void SetLeaderText()
	{
		// hintRankId is 1-based, so it is passed to GetRangName minus one, and the rank name is
		// lowercased.
		clanLeaderText.text = String.Format(I2.Loc.ScriptLocalization.clan_playerSign, clan_advert.hintName, StringTools.GetRangName(clan_advert.hintRankId - 1).ToLower(), clanName);
	}
  public void Set(ClanAdvert clanAdvert)
  {
    clan_advert = clanAdvert;
    isAdvert = true;
    advertText.text = getAdvertText(clanAdvert.hint, ref smileState);
    // smileState is always 0 to 3 here, so smileIcons needs at least four sprites.
    smileIcon.sprite2D = smileIcons[smileState];
  }
}
