/*
 * Shows a clan statistics list of members and their totals for one stat type over one period.
 * StatsPeriod (1 to 3) and TypeStats (1 to 4) are kept in fields and sent together as the
 * arguments of every Clan_Rating request. Set rebuilds the grid from a PanelData, and 0.2 seconds
 * later DelayLoad shows the grid, highlights the type button and updates the period label. The
 * next Update then repositions the grid and resets the scroll view. OnClose goes back to the
 * settings menu, to the clan info window, or to a new Clan request.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Net;
using GameCore.UI;
using GameCore.UI.Tooltip;
using I2.Loc;
using GameCore.UI.Common;
using GameCore.UI.Profile;


public class UIClanStats : MonoBehaviour, UIRootNode
{
	private static UIClanStats instValue;
	private int StatsPeriod 					= 1; //неделя, прошлая недека , за все время
	private int TypeStats 						= 1; //1- gold,2  - silver, 3 exp 
	public Color CC;
	public UI2DSprite[] icons;
	//Сам класс
    public static UIClanStats inst
    {
        // The instance is looked up lazily through the scene state and then cached; a null result
        // means the lookup is tried again on the next access.
        get
        {
            if (instValue == null)
                instValue = ActionManager.Instance.State.GetSceneComponent<UIClanStats>();
			return instValue;
        }
    }

    public UILabel mainLabel;//заголовей блока
    public UILabel BtnLabel; //заголовей кнопки дат
    public UILabel TypeNameLabel; // заголовей снизу

    public GameObject elementPrefab;
    public UIGrid grid;
    public UIScrollView scrollView;

    public FENNOVO_UnlimitedList unlimitedList;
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

	public UI2DSprite sprGold;
	public UI2DSprite sprSilver;
	public UI2DSprite sprExp;
    public UI2DSprite sprDiamond;
	public Color colorGreen;
	public Color colorBlue;

    /// <summary>
    /// Clears the list and resets to period 1 and type 1 for the next time the window is opened.
    /// </summary>
    public void SetNullTypePeriod()
    {
        SetNull();
        StatsPeriod = 1;
        TypeStats = 1;
    }
    public bool fromSettings = false;

    /// <summary>
    /// Hides the grid and destroys its old children, then adds one element per entry. The element
    /// names are zero-padded counters, so sorting them as strings follows list order. The data is
    /// kept in lastPanelData so the clan id is available later.
    /// </summary>
    public void Set(PanelData data)
    {
        SetNull();
        grid.Reposition();
        // With unlimitedList disabled, Update repositions the grid itself before resetting the
        // scroll.
        unlimitedList.enabled = false;
        int num = 1;
        foreach(TableElement el in data.listElements)
        {
            UIClanNewMembers_Element element = NGUITools.AddChild(grid.gameObject, elementPrefab).GetComponent<UIClanNewMembers_Element>();
            element.id = el.id;
            element.strAvatarImg = el.avatar;
            element.elementName = el.playerName;
            element.totalStats = el.totalStats;
            element.name = GetNewName(num++);
            element.gameObject.SetActive(true);
        }
        grid.Reposition();
        // The grid stays hidden until DelayLoad runs 0.2 seconds later.
        Invoke("DelayLoad", 0.2f);
        lastPanelData = data;
    }
    /// <summary>
    /// Pads to three digits: 7 becomes "007", 42 becomes "042" and 123 stays "123". From 1000
    /// upward the names get longer than three characters.
    /// </summary>
    private string GetNewName(int i)
    {
        if (i < 10) return "00" + i;
        else if (i < 100) return "0" + i;
        else return i.ToString();
    }
    private PanelData lastPanelData = null;

    private bool isNeedResetPosition = false;

    bool isAwaked = false;

    /// <summary>
    /// The flag makes sure the grid is hidden only once, on the first Awake.
    /// </summary>
    void Awake()
    {
        if (isAwaked) return;
        isAwaked = true;
        grid.gameObject.SetActive(false);
	}

    /// <summary>
    /// Raising isNeedResetPosition means the following Update repositions the grid and resets the
    /// scroll view.
    /// </summary>
    private void DelayLoad()
    {
        isNeedResetPosition = true;
        grid.Reposition();
        grid.gameObject.SetActive(true);
		SetButtonsStat(TypeStats);
        TextBtn();
    }
	/// <summary>
	/// Resets all four type buttons to the Additional type with their colliders on. It then marks
	/// the chosen one as MainExtra and turns off its collider so it cannot be clicked again. Each
	/// icon gets CC and the chosen one becomes white; icons is indexed by type minus 1, so type 4
	/// needs at least four icons. A value outside 1 to 4 is still stored but highlights nothing.
	/// </summary>
	private void SetButtonsStat(int sprButton)
	{
		//Button off
		sprGold.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Additional);
		sprGold.GetComponent<BoxCollider>().enabled = true;
		sprSilver.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Additional);
		sprSilver.GetComponent<BoxCollider>().enabled = true;
		sprExp.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Additional);
		sprExp.GetComponent<BoxCollider>().enabled = true;
        sprDiamond.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.Additional);
        sprDiamond.GetComponent<BoxCollider>().enabled = true;

		TypeStats = sprButton;

        foreach ( UI2DSprite ic in this.icons ) {
            ic.color = CC;
        }

        switch(sprButton)
		{
		case 1:	
			mainLabel.text = ScriptLocalization.clan_statistic_gold;
            TypeNameLabel.text = ScriptLocalization.main_res_gold;
			sprGold.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.MainExtra);
			sprGold.GetComponent<BoxCollider>().enabled = false;
            icons[0].color = new Color( 1, 1, 1 );
			break;
		case 2:
			mainLabel.text = ScriptLocalization.clan_statistic_silver;
            TypeNameLabel.text = ScriptLocalization.main_res_silver;
			sprSilver.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.MainExtra);
			sprSilver.GetComponent<BoxCollider>().enabled = false;
            icons[1].color = new Color( 1, 1, 1 );
			break;
		case 3:
			mainLabel.text = ScriptLocalization.clan_statistic_exp;
            TypeNameLabel.text = ScriptLocalization.main_res_exp;
			sprExp.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.MainExtra);
			sprExp.GetComponent<BoxCollider>().enabled = false;
            icons[2].color = new Color( 1, 1, 1 );
			break;
        case 4:
            mainLabel.text = ScriptLocalization.clan_statistic_diamonds;
            TypeNameLabel.text = ScriptLocalization.main_res_diamonds;
            sprDiamond.GetComponent<FENNOVO_ExtraButton>().SwitchType(FENNOVO_ExtraButton.ButtonType.MainExtra);
            sprDiamond.GetComponent<BoxCollider>().enabled = false;
            icons[3].color = new Color( 1, 1, 1 );
            break;

		default:		
			break;
		}
		
	}

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the old children are still under
    /// grid.transform for the rest of the current frame.
    /// </summary>
    void SetNull()
    {
        grid.gameObject.SetActive(false);
        foreach (Transform child in grid.transform)
            Destroy(child.gameObject);
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// A one-shot reset that runs once after each DelayLoad.
    /// </summary>
    void Update()
    {
        if (isNeedResetPosition)
        {

            if (!unlimitedList.enabled)
                grid.Reposition();

            scrollView.ResetPosition();
            isNeedResetPosition = false;
        }
    }

    /// <summary>
    /// Calls OnSuccessAdd on every child whose UIClanNewMembers_Element id matches, so duplicate
    /// ids are all updated. Every child is expected to carry that component.
    /// </summary>
    public void PlayerAdded(int id)
    {
        foreach (Transform child in grid.transform)
        {
            if (child.GetComponent<UIClanNewMembers_Element>().id == id)
            {
                child.GetComponent<UIClanNewMembers_Element>().OnSuccessAdd();
            }
        }
    }

    /// <summary>
    /// fromSettings is checked before fromClanInformWindow. Only the clan-info path clears its own
    /// flag, while fromSettings is cleared on every path.
    /// </summary>
    public void OnClose()
    {
		AudioManager.PlaySound(AudioManager.SoundList.Close);

        if (fromSettings)
        {
            this.gameObject.SetActive(false);
            ActionManager.Instance.State.GetSceneComponent<GameCore.UI.Clan.UIClanMain>().ShowSettingsMenu();
        }
        else if (GameCore.UI.Clan.UIClanMain.fromClanInformWindow)
        {
            GameCore.UI.Clan.UIClanMain.fromClanInformWindow = false;
            ActionManager.Instance.State.GetSceneComponent<GameCore.UI.Clan.UIClanMain>().ShowClanInfo();
            gameObject.GetComponent<GameCore.UI.Animations.TweenShowManager>().closeEffectWindow();
        }
        else
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan);
        }
        this.fromSettings = false;
    }

	/// <summary>
	/// TypeStats changes before the request is sent, but the button highlight and the captions
	/// follow only after the next Set and DelayLoad.
	/// </summary>
	public void GetGold()//Когда нажимается эта кнопка, то мы асинхронно делаем запрос на сервер 
	{
		TypeStats = 1;
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Rating, new int[] { StatsPeriod, TypeStats });
	}

	public void GetSilver()
	{
		TypeStats = 2;	
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Rating, new int[] { StatsPeriod, TypeStats });
	}

	public void GetExp()
	{
		TypeStats = 3;
		AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Rating, new int[] { StatsPeriod, TypeStats });
	}

    public void GetDiamonds()
    {
        TypeStats = 4;
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Rating, new int[] { StatsPeriod, TypeStats });
    }

    /// <summary>
    /// Reads the clan id from lastPanelData, so Set must have run first.
    /// </summary>
    public void OnDesclineAllRequestsToClan()
    {
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_DeclineAllRequestsToClan, lastPanelData.clanId.ToString(), new int[] { });
    }

    /// <summary>
    /// Steps the period backwards with wraparound: 3 goes to 2, 2 to 1, and 1 back to 3. It then
    /// asks for the same stat type again.
    /// </summary>
    public void LChangeStatsPeriod()
    {
        if(StatsPeriod > 1)
        {
            StatsPeriod -= 1;
        }
        else
        {
            StatsPeriod = 3;
        }
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Rating, new int[] { StatsPeriod, TypeStats });
    }
    /// <summary>
    /// Steps the period forwards with wraparound: 1 goes to 2, 2 to 3, and 3 back to 1.
    /// </summary>
    public void RChangeStatsPeriod()
    {
        if (StatsPeriod < 3)
        {
            StatsPeriod = StatsPeriod + 1;
        }
        else
        {
            StatsPeriod = 1;
        }
        Debug.Log("StatsPeriod " + StatsPeriod);
        Debug.Log("TypeStats " + TypeStats);
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_Rating, new int[] { StatsPeriod, TypeStats });
    }

    /// <summary>
    /// Periods 1 to 3 get their localized captions; any other value shows "---".
    /// </summary>
    void TextBtn()
    {
        switch (StatsPeriod)
        {
            case 1:
                BtnLabel.text = ScriptLocalization.time_period_thisWeek;
                break;
            case 2:
                BtnLabel.text = ScriptLocalization.time_period_lastWeek;
                break;
            case 3:
                BtnLabel.text = ScriptLocalization.time_period_allTime;
                break;
            default:
                BtnLabel.text = "---";
                break;
        }
    }
    public void ListGetPrev()
    {
        

    }
	/// <summary>
	/// Requests the next page with the arguments 1 and the id of the list's bottom element, but
	/// only when that id is not negative.
	/// </summary>
	public void ListGetNext()
	{
        Debug.Log("Get NEXT");
        if (unlimitedList.idBottomElement >= 0)
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.Clan_NewMembersWithoutClan, new int[] { 1, unlimitedList.idBottomElement });
        }

	}

}
