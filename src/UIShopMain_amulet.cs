/*
 * Drives the shop panel for an amulet. Init_amulet fills the quality and bonus labels from a
 * SetAmuletData, aligns the four parameter lines and sets up the buy button. The button's click
 * handler blocks common-panel stat updates and queues a Shop_Amulet_Upgrade request through
 * ActionManager. UpgradeAmulet, given the new data, runs a coroutine that collapses the flare
 * points into the amulet, restores them, plays highlight and value tweens, and then calls
 * Init_amulet again with tweened values. Awake caches each flare point's TweenPosition settings so
 * DefaultMovesFlares can rebuild the idle motion. IsBtnDisabled links the animation to the click
 * handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCore.UI.ShopMain;
using GameCore.Data;
using GameCore.Common;
using GameCore.Tools;
using GameCore.UI.Animations;
using I2.Loc;

/// <summary>
/// Unity component for the amulet page; its public fields are wired in the inspector and its
/// methods are driven from outside through Init_amulet and UpgradeAmulet.
/// </summary>
public class UIShopMain_amulet : MonoBehaviour {
	
	public TweenAlpha TA_top_description;
	public TweenPosition TP_main_widget;
	
#region fire
	public ParticleSystem BlueFire;
#endregion
	
	bool switched_position = false;
	
	public static string player_name;
	
	public UILabel L_quality;
	public UILabel L_stat;
	public UILabel L_exp;
	public UILabel L_silver;
	public UILabel L_best;
	public UILabel L_quality_next;
	public UILabel L_stat_next;
	public UILabel L_exp_next;
	public UILabel L_silver_next;
	public UILabel L_buy;
	public TweenScale[] TextsScale;
	/// <summary>
	/// Four objects indexed by meaning: 0 holds a UILabel for quality, and 1 to 3 hold TweenValues
	/// for stat, exp and silver; UpgradeAmulet_ also expects a TweenColor and a TweenScale on each.
	/// </summary>
	public GameObject[] Dubles;
	public FENNOVO_ExtraButton Btn_buy;
	public UI2DSprite Spr_amulet;
	public UI2DSprite GemAmulet;
	/// <summary>
	/// Captured from Spr_amulet on the first Init_amulet call; later calls use it to put the sprite
	/// back if it was swapped.
	/// </summary>
	Sprite Spr_cool_amulet;
	public GameObject Obj_panel_light;
	public Color C_normal;
	public Color C_better;
	
	public TweenAlpha TA_right_info;
	public TweenScale TS_left_info;
	
	[SerializeField]
	UILabel upgradeDescrLabel;
	
	#region lines
	
	public FENNOVO.FENNOVO_LineLabelPositioner labelParamQuality;
    public FENNOVO.FENNOVO_LineLabelPositioner labelParamParams;
    public FENNOVO.FENNOVO_LineLabelPositioner labelParamExp;
    public FENNOVO.FENNOVO_LineLabelPositioner labelParamSilver;
	
	#endregion
	
	#region animation
	
	List<GameObject> FlarePoints = new List<GameObject>();//все точки, которые будут вращаться у амулета
	
	/// <summary>
	/// These four lists run parallel to FlarePoints, one entry per point, and keep each point's
	/// TweenPosition settings from before any animation, because the upgrade animation overwrites
	/// those tween fields.
	/// </summary>
	List<Vector3> TPFlareFrom = new List<Vector3>();
	List<Vector3> TPFlareTo = new List<Vector3>();
	List<float> TPFlareDuration = new List<float>();
	List<float> TPFlareDelay = new List<float>();
	
	public List<GameObject> FlareDots = new List<GameObject>();
	
	public List<TweenColor> L_TC_labels = new List<TweenColor>();
	public List<TweenScale> L_TS_labels = new List<TweenScale>();
	
	public float Time_anim = 1f;
	public float Time_wait = 1f;
	
	#endregion
	/// <summary>
	/// Lets Awake run its body once, whether Unity calls it or Init_amulet calls it directly.
	/// </summary>
	bool is_awaked = false;
	int V_reset_times;
	
	/// <summary>
	/// True from the start of UpgradeAmulet_ until DefaultMovesFlares ends; the buy handler ignores
	/// clicks while it is set.
	/// </summary>
	bool IsBtnDisabled = false;
	
	const string strColorGray = "[BFBFBF]";// цвет для основной информации по амулету (т.е. как в ТЗ - серый)
	/// <summary>
	/// Blue color tag that DivValue puts in front of the "+N" increase suffix.
	/// </summary>
	const string strColorBlue = "[7DD6F0]";
	
	/// <summary>
	/// Collects every child of each FlareDots entry as a flare point and snapshots its
	/// TweenPosition from, to, duration and delay; each such child is expected to carry a
	/// TweenPosition.
	/// </summary>
	void Awake()
	{
		if (is_awaked)
			return;
		else
			is_awaked = true;
		
		foreach (GameObject D in FlareDots)
		{
			for (int i = 0; i < D.transform.childCount; i ++)
			{
				FlarePoints.Add(D.transform.GetChild(i).gameObject);
				
				TPFlareFrom.Add(D.transform.GetChild(i).GetComponent <TweenPosition>().from);
				TPFlareTo.Add(D.transform.GetChild(i).GetComponent <TweenPosition>().to);
				TPFlareDuration.Add(D.transform.GetChild(i).GetComponent <TweenPosition>().duration);
				TPFlareDelay.Add(D.transform.GetChild(i).GetComponent <TweenPosition>().delay);
			}
		}
	}
	
	/// <summary>
	/// Fills the panel without value tweens; this is the form used for a plain refresh.
	/// </summary>
	public void Init_amulet (UIShopMain.SetAmuletData amulet_data)
	{
		Init_amulet(amulet_data, false);
	}
	
	/// <summary>
	/// Refreshes every label and the buy button from amulet_data; isPlayTweenValues makes the
	/// parameter numbers count up with tweens instead of being set at once.
	/// </summary>
	public void Init_amulet (UIShopMain.SetAmuletData amulet_data, bool isPlayTweenValues)
	{
        // Called by hand so the flare lists exist even if the object was inactive and Unity has
        // not yet run Awake; the is_awaked guard stops a second fill.
        Awake();

        Btn_buy.labelTop.GetComponent <FENNOVO_WidgetPositioner>().UpdatePositions();
        this.gameObject.SetActive (true);
        // The first call records the current sprite. On later calls, if another sprite is showing,
        // the recorded one is put back, the widget is sized to its texture, and x is shifted by
        // -(x + 5), so it always ends at -5 (x = 12 gives 12 - 17 = -5).
        if (Spr_cool_amulet == null)
			Spr_cool_amulet = Spr_amulet.sprite2D;
		else
			if (Spr_amulet.sprite2D != Spr_cool_amulet)
			{
				Spr_amulet.sprite2D = Spr_cool_amulet;
				Spr_amulet.width = Spr_amulet.sprite2D.texture.width;
                Spr_amulet.height = Spr_amulet.sprite2D.texture.height;
				
				Spr_amulet.transform.localPosition -= Vector3.right * (Spr_amulet.transform.localPosition.x + 5f);
			}

		L_quality.text = (amulet_data.quality_current).ToString();

        Debug.Log("max " + amulet_data.quality_max.ToString());

        // The line style with increase suffixes is used only when quality_current differs from
        // quality_max + 1 and id is 0 or less; for example current 10, max 11, id 0 gives true.
        InitAmuletStats(amulet_data, amulet_data.quality_current != amulet_data.quality_max + 1 && amulet_data.id <= 0, isPlayTweenValues);

        // Перестановка для выравнивания
        float offSet = Mathf.Max(new float[]{labelParamQuality.width, labelParamParams.width, 
            labelParamExp.width, labelParamSilver.width}) * -0.5f;
        labelParamQuality.SetLinePosition(offSet);
        labelParamParams.SetLinePosition(offSet);
        labelParamExp.SetLinePosition(offSet);
        labelParamSilver.SetLinePosition(offSet);

        L_stat.text = amulet_data.stat_bonus.ToString ();
		L_exp.text = amulet_data.exp_bonus.ToString ();
		L_silver.text = amulet_data.silver_bonus.ToString ();
		
		// The Dubles labels get the same numbers, and the three bonus ones animate toward them.
		Dubles [0].GetComponent <UILabel>().text = amulet_data.quality_current.ToString ();
		Dubles [1].GetComponent <TweenValue>().Play (amulet_data.stat_bonus);
		Dubles [2].GetComponent <TweenValue>().Play (amulet_data.exp_bonus);
		Dubles [3].GetComponent <TweenValue>().Play (amulet_data.silver_bonus);

        Debug.Log("amulet_data " + amulet_data.id);

        // Cleared before any new handler is added so that repeated Init_amulet calls never stack
        // click handlers.
        Btn_buy.onClick.Clear();

        Debug.Log("amulet_data.quality_current " + amulet_data.quality_current);

        // Entered unless the quality equals quality_max + 1 with id 0 or less; an id above 0
        // always comes here.
        if (amulet_data.quality_current != amulet_data.quality_max + 1 || amulet_data.id > 0)
		{
            if (!L_quality_next.transform.parent.gameObject.activeSelf)
                L_quality_next.transform.parent.gameObject.SetActive(true);

            L_quality_next.text = amulet_data.quality_max.ToString ();
            // Each next label shows the upgraded value minus the current one; stat 40 with
            // upgraded_stat 55 gives "+15".
            L_stat_next.text = "+" + (amulet_data.upgraded_stat - amulet_data.stat_bonus).ToString ();
			L_exp_next.text = "+" + (amulet_data.upgraded_exp - amulet_data.exp_bonus).ToString ();
			L_silver_next.text = "+" + (amulet_data.upgraded_silver - amulet_data.silver_bonus).ToString ();
			
			if (!L_buy.transform.parent.gameObject.activeSelf)
                L_buy.transform.parent.gameObject.SetActive(true);

            // gold_try is an int copy taken now, so the click handler checks the price from this
            // Init call, not whatever amulet_data holds later.
            int gold_try = amulet_data.price.gold;//захватить ссылку

            L_exp_next.color = C_better;
            L_silver_next.color = C_better;
            L_best.gameObject.SetActive (false);

            // With a positive id the upgraded values are shown as the current ones, the literal
            // "45" goes to the next-quality label, the next deltas are cleared, and both the buy
            // button and its disabled twin are hidden.
            if (amulet_data.id > 0)
            {
                L_quality_next.text = "45";
                L_stat_next.text = string.Empty;
                L_exp_next.text = string.Empty;
                L_silver_next.text = string.Empty;

                L_quality.text = amulet_data.quality_player.ToString();
                Debug.Log("УРАААА ");
                L_stat.text = amulet_data.upgraded_stat.ToString();
                L_exp.text = amulet_data.upgraded_exp.ToString();
                L_silver.text = amulet_data.upgraded_silver.ToString();

                Dubles[0].GetComponent<UILabel>().text = amulet_data.quality_player.ToString();
                Dubles[1].GetComponent<TweenValue>().Play(amulet_data.upgraded_stat);
                Dubles[2].GetComponent<TweenValue>().Play(amulet_data.upgraded_exp);
                Dubles[3].GetComponent<TweenValue>().Play(amulet_data.upgraded_silver);

                L_best.gameObject.SetActive(true);

                if (Btn_buy.gameObject.activeSelf)
                    Btn_buy.gameObject.SetActive(false);
                if (L_buy.transform.parent.parent.parent.Find("Button_disabled").gameObject.activeSelf)
                    L_buy.transform.parent.parent.parent.Find("Button_disabled").gameObject.SetActive(false);

                // A positive best shows the localized shop_better text with ": +best" appended,
                // for example ": +7".
                if (amulet_data.best > 0)
                {
                    L_quality_next.text = "45";
                    L_best.gameObject.SetActive(true);
                    L_best.text = string.Format(I2.Loc.ScriptLocalization.shop_better, ": +" + amulet_data.best.ToString());
                }
                else
                {
                    // With no best value the line is hidden, the same upgraded values are written
                    // again, the sprite widget is resized to its texture if it has one, and its
                    // local x is set to 0.
                    L_best.gameObject.SetActive(false);
                    L_quality_next.text = "45";
                    L_stat_next.text = string.Empty;
                    L_exp_next.text = string.Empty;
                    L_silver_next.text = string.Empty;

                    L_quality.text = amulet_data.quality_player.ToString();
                    Debug.Log("УРАААА ");
                    L_stat.text = amulet_data.upgraded_stat.ToString();
                    L_exp.text = amulet_data.upgraded_exp.ToString();
                    L_silver.text = amulet_data.upgraded_silver.ToString();

                    Dubles[0].GetComponent<UILabel>().text = amulet_data.quality_player.ToString();
                    Dubles[1].GetComponent<TweenValue>().Play(amulet_data.upgraded_stat);
                    Dubles[2].GetComponent<TweenValue>().Play(amulet_data.upgraded_exp);
                    Dubles[3].GetComponent<TweenValue>().Play(amulet_data.upgraded_silver);

                    if (Spr_amulet.sprite2D != null)
                    {
                        Spr_amulet.width = Spr_amulet.sprite2D.texture.width;
                        Spr_amulet.height = Spr_amulet.sprite2D.texture.height;
                    }

                    Spr_amulet.transform.localPosition -= Vector3.right * Spr_amulet.transform.localPosition.x;
                }
            }
            else
            {
                // The buy row is L_buy's grandparent, and the disabled button is the child named
                // "Button_disabled" one level above; SetButtonBuy chooses which of them to show
                // and with what price.
                SetButtonBuy(amulet_data.price, L_buy.transform.parent.parent, L_buy.transform.parent.parent.parent.Find("Button_disabled"), amulet_data.require_level);

                // The click handler only queues the upgrade request; the labels change later, when
                // UpgradeAmulet is called with new data.
                Btn_buy.onClick.Add(new EventDelegate(
                    delegate()
                    {
                        // Clicks during the upgrade animation are dropped here.
                        if (IsBtnDisabled)
                            return;

                        // PaymentVerificator.CanPay gets the captured gold price with zeros for
                        // the other two arguments, and the request is not sent when it returns
                        // false.
                        if (GameCore.Tools.PaymentVerificator.CanPay(gold_try, 0, 0) == false)
                            return;

                        Debug.Log("setbuttonbuy");
                        Debug.Log(Player.gold + "    " + gold_try);

                        // Both branches play the same MenuClick sound, so the gold comparison only
                        // decides which branch runs.
                        if (Player.gold >= gold_try)
                        {
                            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        }
                        else
                        {
                            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
                        }

                        Debug.Log("SHOP BEFORE bloack_update_stats:" + GameCore.UI.CommonPanel.UICommonPanel.bloack_update_stats);
                        // Blocks common-panel stat updates; UpgradeAmulet_ clears this flag after
                        // the first half-second of its animation.
                        GameCore.UI.CommonPanel.UICommonPanel.bloack_update_stats = true;
                        Debug.Log("SHOP AFTER bloack_update_stats:" + GameCore.UI.CommonPanel.UICommonPanel.bloack_update_stats);

                        GameCore.Common.ActionManager.RequestClass_add(
                            GameCore.Common.ActionManager.RequestTypes.Shop_Amulet_Upgrade);
                    }));
            }
        }
        else
        {
            // The quality equals quality_max + 1 and id is 0 or less: the buy row is hidden,
            // SetButtonBuy still runs so a level requirement can be shown, and then Btn_buy is
            // hidden.
            Debug.Log("L_quality_next");
            if (L_buy.transform.parent.gameObject.activeSelf)
                L_buy.transform.parent.parent.gameObject.SetActive(false);

            SetButtonBuy(amulet_data.price, L_buy.transform.parent.parent, L_buy.transform.parent.parent.parent.Find("Button_disabled"), amulet_data.require_level);
            if (Btn_buy.gameObject.activeSelf)
                Btn_buy.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds each parameter line from three parts: a prefix, the number, and a suffix. When
    /// isPlayerAmulet is set the suffix adds the blue DivValue increase. With isPlayTweenValues the
    /// number slot gets "&amp;&amp;" and the middle label's TweenValue is enabled and played to the
    /// real value.
    /// </summary>
    private void InitAmuletStats(UIShopMain.SetAmuletData amulet_data, bool isPlayerAmulet, bool isPlayTweenValues)
    {
        if (isPlayerAmulet)
        {
            if (isPlayTweenValues)
            {
                labelParamQuality.Init(new string[]{strColorGray + ScriptLocalization.Get("Качество") + " ", "&&", strColorGray + " " + ScriptLocalization.Get("из") + " " + amulet_data.quality_max.ToString()});
                labelParamParams.Init(new string[]{"+ ", "&&", strColorGray + " " + ScriptLocalization.Get("к параметрам") + DivValue(amulet_data.upgraded_stat, amulet_data.stat_bonus)});
                labelParamExp.Init(new string[]{"+ ", "&&", strColorGray + " " + ScriptLocalization.Get("к опыту") + DivValue(amulet_data.upgraded_exp, amulet_data.exp_bonus)});
                labelParamSilver.Init(new string[]{"+ ", "&&", strColorGray + " " + ScriptLocalization.Get("к серебру") + DivValue(amulet_data.upgraded_silver, amulet_data.silver_bonus)});

                labelParamQuality.listOfLabels[1].GetComponent<TweenValue>().enabled = true;
                labelParamQuality.listOfLabels[1].GetComponent<TweenValue>().Play(amulet_data.quality_current);
                labelParamParams.listOfLabels[1].GetComponent<TweenValue>().enabled = true;
                labelParamParams.listOfLabels[1].GetComponent<TweenValue>().Play(amulet_data.stat_bonus);
                labelParamExp.listOfLabels[1].GetComponent<TweenValue>().enabled = true;
                labelParamExp.listOfLabels[1].GetComponent<TweenValue>().Play(amulet_data.exp_bonus);
                labelParamSilver.listOfLabels[1].GetComponent<TweenValue>().enabled = true;
                labelParamSilver.listOfLabels[1].GetComponent<TweenValue>().Play(amulet_data.silver_bonus);
            }
            else
            {
                labelParamQuality.Init(new string[]{strColorGray + ScriptLocalization.Get("Качество") + " ", amulet_data.quality_current.ToString(), strColorGray + " " + ScriptLocalization.Get("из") + " " + amulet_data.quality_max.ToString()});
                labelParamParams.Init(new string[]{"+ ", amulet_data.stat_bonus.ToString(), strColorGray + " " + ScriptLocalization.Get("к параметрам") + DivValue(amulet_data.upgraded_stat, amulet_data.stat_bonus)});
                labelParamExp.Init(new string[]{"+ ", amulet_data.exp_bonus.ToString(), strColorGray + " " + ScriptLocalization.Get("к опыту") + DivValue(amulet_data.upgraded_exp, amulet_data.exp_bonus)});
                labelParamSilver.Init(new string[]{"+ ", amulet_data.silver_bonus.ToString(), strColorGray + " " + ScriptLocalization.Get("к серебру") + DivValue(amulet_data.upgraded_silver, amulet_data.silver_bonus)});
            }
        }
        else
        {
            // Without the player flag the lines show the plain values with no increase suffix and
            // no tween.
            labelParamQuality.Init(new string[]{strColorGray + ScriptLocalization.Get("Качество") + " ", amulet_data.quality_current.ToString(), strColorGray + " " + ScriptLocalization.Get("из") + " " + amulet_data.quality_max.ToString()});
            labelParamParams.Init(new string[]{"+ ", amulet_data.stat_bonus.ToString(), strColorGray + " " + ScriptLocalization.Get("к параметрам")});
            labelParamExp.Init(new string[]{"+ ", amulet_data.exp_bonus.ToString(), strColorGray + " " + ScriptLocalization.Get("к опыту")});
            labelParamSilver.Init(new string[]{"+ ", amulet_data.silver_bonus.ToString(), strColorGray + " " + ScriptLocalization.Get("к серебру")});
        }
    }

    /// <summary>
    /// Returns a blue suffix with two spaces and the gain when next exceeds cur, and an empty
    /// string otherwise; next 55 with cur 40 gives "  +15", while next 40 with cur 40 gives "".
    /// </summary>
    private string DivValue(int next, int cur)
    {
        if (next <= cur)
        {
            return string.Empty;
        }
        else
        {
            return strColorBlue + "  +" + (next - cur).ToString();
        }
    }

	/// <summary>
	/// StartCoroutine needs an active GameObject, so the panel is activated first; passing null
	/// data plays the animation without refreshing the labels.
	/// </summary>
	public void UpgradeAmulet (UIShopMain.SetAmuletData amulet_data)
	{
		if (!this.gameObject.activeSelf)
			this.gameObject.SetActive (true);
		
		StartCoroutine (UpgradeAmulet_ (amulet_data));
	}

	//Стрелки с двух сторон бегут на середину амулета, амулет меняется -> вызов второй функции
	void Anima_Telvatia_Play ()
	{
		// Each point fades from its current alpha to full alpha and moves from its local position
		// to its parent's position, both over 0.5 s, once.
		foreach (GameObject P in FlarePoints)
		{
			P.GetComponent <TweenAlpha>().from = P.GetComponent <UI2DSprite>().color.a;
			P.GetComponent <TweenAlpha>().to = 1f;
			P.GetComponent <TweenAlpha>().duration = 0.5f;
			P.GetComponent <TweenAlpha>().delay = 0f;
			P.GetComponent <TweenAlpha>().style = UITweener.Style.Once;
			GeneralPrefs.PlayTweenAnimationFromStart (P.GetComponent <TweenAlpha>(), true);
			
			P.GetComponent <TweenPosition>().from = P.transform.localPosition;
			P.GetComponent <TweenPosition>().to = P.transform.parent.position;
			P.GetComponent <TweenPosition>().duration = 0.5f;
			P.GetComponent <TweenPosition>().delay = 0f;
			P.GetComponent <TweenPosition>().style = UITweener.Style.Once;
			GeneralPrefs.PlayTweenAnimationFromStart (P.GetComponent <TweenPosition>(), true);
		}

		// The gem highlight plays at the same time as the collapse, together with the upgrade
		// sound.
		GeneralPrefs.PlayTweenAnimationFromStart (GemAmulet.GetComponent <TweenHighlight>(), true);
		
		AudioManager.PlaySound(AudioManager.SoundList.AmuletUpgrade);
	}

	//возврат амулета - вызов третьей функции
	void ReturnFlares ()
	{
		BlueFire.Play ();

		GeneralPrefs.PlayTweenAnimationFromStart (Spr_amulet.gameObject.GetComponent <TweenHighlight>(), true);

		for (int i = 0; i < FlarePoints.Count; i ++)
		{
			// The position tween is passed to SetTweensToNull before it is set up again for the
			// return move.
			GeneralPrefs.SetTweensToNull (true, FlarePoints[i].GetComponent <TweenPosition>());
			
			// Each point moves from where it is now back to its cached start, over 0.3 s.
			FlarePoints[i].GetComponent <TweenPosition>().from = FlarePoints[i].transform.position;
			FlarePoints[i].GetComponent <TweenPosition>().to = TPFlareFrom[i];
			FlarePoints[i].GetComponent <TweenPosition>().duration = 0.3f;
			FlarePoints[i].GetComponent <TweenPosition>().delay = 0f;
			FlarePoints[i].GetComponent <TweenPosition>().style = UITweener.Style.Once;
			GeneralPrefs.PlayTweenAnimationFromStart (FlarePoints[i].GetComponent <TweenPosition>(), true);
		}
		
		// The amulet and the gem grow from scale 1 to 1.2 over 0.3 s; DefaultMovesFlares shrinks
		// them back.
		Spr_amulet.gameObject.GetComponent <TweenScale>().from = new Vector3 (1f, 1f, 1f);
		Spr_amulet.gameObject.GetComponent <TweenScale>().to = new Vector3 (1.2f, 1.2f, 1f);
		Spr_amulet.gameObject.GetComponent <TweenScale>().duration = 0.3f;
		GeneralPrefs.PlayTweenAnimationFromStart (Spr_amulet.gameObject.GetComponent <TweenScale>(), true);

		GemAmulet.gameObject.GetComponent <TweenScale>().from = new Vector3 (1f, 1f, 1f);
		GemAmulet.gameObject.GetComponent <TweenScale>().to = new Vector3 (1.2f, 1.2f, 1f);
		GemAmulet.gameObject.GetComponent <TweenScale>().duration = 0.3f;
		GeneralPrefs.PlayTweenAnimationFromStart (GemAmulet.gameObject.GetComponent <TweenScale>(), true);

		GeneralPrefs.PlayTweenAnimationFromStart (GemAmulet.transform.parent.gameObject.GetComponent <TweenPosition>(), true);

		// The 0.3 s delay matches the return and scale tweens above; Invoke calls the method by
		// its string name, so renaming DefaultMovesFlares breaks this call without a compile
		// error.
		Invoke ("DefaultMovesFlares", 0.3f);
	}

	//Обычное движение точек в воронке амулета
	void DefaultMovesFlares ()
	{
        // Both highlights fade from 0.8 to 0, ending the flash started in ReturnFlares.
        GemAmulet.GetComponent<TweenHighlight>().from = 0.8f;
        GemAmulet.GetComponent<TweenHighlight>().to = 0f;
		GeneralPrefs.PlayTweenAnimationFromStart (GemAmulet.GetComponent <TweenHighlight>(), true);

        Spr_amulet.GetComponent<TweenHighlight>().from = 0.8f;
        Spr_amulet.GetComponent<TweenHighlight>().to = 0f;
        GeneralPrefs.PlayTweenAnimationFromStart (Spr_amulet.GetComponent <TweenHighlight>(), true);

		// The amulet and the gem shrink from 1.2 back to 1 over 0.5 s.
		Spr_amulet.gameObject.GetComponent <TweenScale>().from = new Vector3 (1.2f, 1.2f, 1f);
		Spr_amulet.gameObject.GetComponent <TweenScale>().to = new Vector3 (1f, 1f, 1f);
		Spr_amulet.gameObject.GetComponent <TweenScale>().duration = 0.5f;
		GeneralPrefs.PlayTweenAnimationFromStart (Spr_amulet.gameObject.GetComponent <TweenScale>(), true);
		
		GemAmulet.gameObject.GetComponent <TweenScale>().from = new Vector3 (1.2f, 1.2f, 1f);
		GemAmulet.gameObject.GetComponent <TweenScale>().to = new Vector3 (1f, 1f, 1f);
		GemAmulet.gameObject.GetComponent <TweenScale>().duration = 0.5f;
		GeneralPrefs.PlayTweenAnimationFromStart (GemAmulet.gameObject.GetComponent <TweenScale>(), true);

		for (int i = 0; i < FlarePoints.Count; i ++)
		{
			GeneralPrefs.SetTweensToNull (true, FlarePoints[i].GetComponent <TweenPosition>());
            // The idle flicker is randomized per point: start alpha from 0 up to 0.8, and duration
            // and delay from the int overload of Random.Range, so 6 to 9 s and 0 to 3 s (the
            // maximum is excluded).
            FlarePoints[i].GetComponent<TweenAlpha>().from = Random.Range(0f, 0.8f);
			FlarePoints[i].GetComponent <TweenAlpha>().to = 1f;
			FlarePoints[i].GetComponent <TweenAlpha>().duration = Random.Range (6, 10);
			FlarePoints[i].GetComponent <TweenAlpha>().delay = Random.Range (0, 4);
			FlarePoints[i].GetComponent <TweenAlpha>().style = UITweener.Style.PingPong;
			GeneralPrefs.PlayTweenAnimationFromStart (FlarePoints[i].GetComponent <TweenAlpha>(), true);
			
			// The cached designer values come back, and PingPong makes the idle drift repeat.
			FlarePoints[i].GetComponent <TweenPosition>().from = TPFlareFrom[i];
			FlarePoints[i].GetComponent <TweenPosition>().to = TPFlareTo[i];
			FlarePoints[i].GetComponent <TweenPosition>().duration = TPFlareDuration[i];
			FlarePoints[i].GetComponent <TweenPosition>().delay = TPFlareDelay[i];
			FlarePoints[i].GetComponent <TweenPosition>().style = UITweener.Style.PingPong;
			GeneralPrefs.PlayTweenAnimationFromStart (FlarePoints[i].GetComponent <TweenPosition>(), true);
		}

		// Clicks are accepted again here, about 0.8 s after the upgrade began (0.5 s wait plus 0.3
		// s Invoke).
		IsBtnDisabled = false;
	}

	/// <summary>
	/// Runs the upgrade visuals in a fixed order: lock the button, collapse the flares, wait 0.5 s,
	/// unblock the stat updates, return the flares, flash the Dubles and parameter numbers, then
	/// reload the labels.
	/// </summary>
	IEnumerator UpgradeAmulet_ (UIShopMain.SetAmuletData amulet_data)
	{
		IsBtnDisabled = true;

		Anima_Telvatia_Play();
		yield return new WaitForSeconds(0.5f);

        Debug.Log("1SHOP BEFORE bloack_update_stats:" + GameCore.UI.CommonPanel.UICommonPanel.bloack_update_stats);
        // Clears the block set by the buy handler, so common-panel stats can update again once the
        // collapse is done.
        GameCore.UI.CommonPanel.UICommonPanel.bloack_update_stats = false;
        Debug.Log("1SHOP BEFORE bloack_update_stats:" + GameCore.UI.CommonPanel.UICommonPanel.bloack_update_stats);
		
		ReturnFlares();
        
        foreach (GameObject D in Dubles)
        {
            // Each Dubles entry tints toward GreenLabelUp, which is read from the UIShopMain found
            // through ActionManager's current state.
            D.GetComponent<TweenColor>().to = ActionManager.Instance.State.GetSceneComponent<UIShopMain>().GreenLabelUp;
            GeneralPrefs.PlayTweenAnimation(D.GetComponent<TweenColor>());
        }

        foreach (GameObject D in Dubles)
        {
            GeneralPrefs.PlayTweenAnimation(D.GetComponent<TweenScale>());
        }
        
        // The middle (number) label of each parameter line flashes with its own color and scale
        // tweens.
        PlayValueUpgradeAnim(labelParamExp.listOfLabels[1].gameObject);
        PlayValueUpgradeAnim(labelParamParams.listOfLabels[1].gameObject);
        PlayValueUpgradeAnim(labelParamQuality.listOfLabels[1].gameObject);
        PlayValueUpgradeAnim(labelParamSilver.listOfLabels[1].gameObject);

		if (amulet_data != null)
        {
            // Reloads with isPlayTweenValues true, so the parameter numbers count up to the new
            // values.
            Init_amulet(amulet_data, true);
		}

		yield return null;
	}
    
    private void PlayValueUpgradeAnim(GameObject obj)
    {
        GeneralPrefs.PlayTweenAnimation(obj.GetComponent<TweenColor>());
        GeneralPrefs.PlayTweenAnimation(obj.GetComponent<TweenScale>());
    }
	
	/// <summary>
	/// Sets the buy button from the level requirement and the price. The checks run in order and
	/// the first match wins: level too low shows the disabled button, a positive gold price shows
	/// the gold button, a zero gold price or the quality label "45" hides both, and any other case
	/// shows a silver price.
	/// </summary>
	public void SetButtonBuy (UIShopMain.PriceClass price, Transform Button, Transform Button_dis, int require_level)
	{
        Debug.Log("price.gold " + price.gold);
        Debug.Log("require_level " + require_level + " Player.level " + Player.level);

        if (require_level > Player.level)//Player.level не всегда достоверный - в эндгеймс или старом модуле
        {
            if (Button.gameObject.activeSelf)
                Button.gameObject.SetActive(false);
            if (!Button_dis.gameObject.activeSelf)                  
                Button_dis.gameObject.SetActive(true);

            // The disabled button's label and upgradeDescrLabel both get the localized needLevel
            // text with the required level filled in.
            Button_dis.Find("Positioner").Find("Label").GetComponent<UILabel>().text
                = string.Format(I2.Loc.ScriptLocalization.shop_amulet_needLevel, require_level.ToString());

            upgradeDescrLabel.gameObject.transform.parent.gameObject.SetActive(true);
            upgradeDescrLabel.text = string.Format(I2.Loc.ScriptLocalization.shop_amulet_needLevel, require_level.ToString());

            // Player.isCanUpgradeAmuletOnArena is set to false when the level is too low; no other
            // branch here sets it.
            Player.isCanUpgradeAmuletOnArena = false;

            L_stat_next.text = string.Empty;
            L_exp_next.text = string.Empty;
            L_silver_next.text = string.Empty;
        }
        else if (price.gold > 0)
        {
            if (!Button.gameObject.activeSelf)
                Button.gameObject.SetActive(true);
            if (Button_dis.gameObject.activeSelf)
                Button_dis.gameObject.SetActive(false);

            if (!Button.Find("Positioner").gameObject.activeSelf)
                Button.Find("Positioner").gameObject.SetActive (true);

            // The currency sprite comes from the UIShopMain on this object's parent, so that
            // parent must carry one.
            Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = this.transform.parent.GetComponent<UIShopMain>().Spr_gold;
			Button.Find("Positioner").Find("Label 2").GetComponent<UILabel>().text = price.gold.ToString ();

            // When there is an old price, "Label" is hidden and "Positioner 2" and "Spr_line" are
            // shown with the old price; otherwise the reverse, which keeps state from an earlier
            // call from showing.
            if (price.old_gold > 0)
            {
                if (Button.Find("Positioner").Find("Label").gameObject.activeSelf)
                    Button.Find("Positioner").Find("Label").gameObject.SetActive(false);
                if (!Button.Find("Positioner 2").gameObject.activeSelf)
                    Button.Find("Positioner 2").gameObject.SetActive(true);
                if (!Button.Find("Spr_line").gameObject.activeSelf)
                    Button.Find("Spr_line").gameObject.SetActive(true);
                
				Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = this.transform.parent.GetComponent<UIShopMain>().Spr_gold;
				Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_gold.ToString ();
            }
            else
            {
                if (!Button.Find("Positioner").Find("Label").gameObject.activeSelf)
                    Button.Find("Positioner").Find("Label").gameObject.SetActive(true);
                if (Button.Find("Positioner 2").gameObject.activeSelf)
                    Button.Find("Positioner 2").gameObject.SetActive(false);
                if (Button.Find("Spr_line").gameObject.activeSelf)
                    Button.Find("Spr_line").gameObject.SetActive(false);
            }
        }
        else if (price.gold == 0 || L_quality.text == "45")
        {
            Button.gameObject.SetActive(false);
            Button_dis.gameObject.SetActive(false);

            L_stat_next.text = string.Empty;
            L_exp_next.text = string.Empty;
            L_silver_next.text = string.Empty;
        }        
        else
        {
            if (!Button.gameObject.activeSelf)
                Button.gameObject.SetActive(true);

            if (!Button.Find("Positioner").gameObject.activeSelf)
                Button.Find("Positioner").gameObject.SetActive (true);

			// The positioner is laid out again here, before its sprite and text are replaced in
			// the silver branch.
			Button.Find("Positioner").GetComponent <FENNOVO_WidgetPositioner>().UpdatePositions ();

			Button.Find("Positioner").Find("Spr").GetComponent<UI2DSprite>().sprite2D = this.transform.parent.GetComponent<UIShopMain>().Spr_silver;
			Button.Find("Positioner").Find("Label 2").GetComponent<UILabel>().text = price.silver.ToString ();
			
			if (price.old_silver > 0)
			{
				if (Button.Find("Positioner").Find("Label").gameObject.activeSelf)
					Button.Find("Positioner").Find("Label").gameObject.SetActive (false);
				if (!Button.Find("Positioner 2").gameObject.activeSelf)
					Button.Find("Positioner 2").gameObject.SetActive (true);
				if (!Button.Find("Spr_line").gameObject.activeSelf)
					Button.Find("Spr_line").gameObject.SetActive (true);

                Button.Find("Positioner 2").Find("Spr").GetComponent<UI2DSprite>().sprite2D = this.transform.parent.GetComponent<UIShopMain>().Spr_silver;
				Button.Find("Positioner 2").Find("Label").GetComponent<UILabel>().text = price.old_silver.ToString ();
			}
			else
			{
				if (!Button.Find("Positioner").Find("Label").gameObject.activeSelf)
					Button.Find("Positioner").Find("Label").gameObject.SetActive (true);
				if (Button.Find("Positioner 2").gameObject.activeSelf)
					Button.Find("Positioner 2").gameObject.SetActive (false);
				if (Button.Find("Spr_line").gameObject.activeSelf)
					Button.Find("Spr_line").gameObject.SetActive (false);
			}
        }

		// After the sprites and texts have changed, the positioner is laid out once more so the
		// icon and labels fit the new content.
		if (Button != null)
        	Button.Find("Positioner").GetComponent <FENNOVO_WidgetPositioner>().UpdatePositions ();
    }
}
