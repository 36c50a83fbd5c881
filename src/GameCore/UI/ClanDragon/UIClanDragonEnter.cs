/*
 * Drives the clan dragon entrance screen. Set takes a DragonsList, picks one entry by idDragon (0
 * to 3), and fills the cave name and colour, the chains, the door button (price or enter text) and
 * the history panel of the last fight. A door click goes through OpenDragon. A leader facing a
 * closed door can cycle dragons with the arrows and pay diamonds to break the chain, which
 * animates and sends a ClanDragonOpenDoor request. Once the door is open, a click plays the door
 * tween and switches the game state to ClanDragon. The public flags isLeader, isOpenDoor,
 * not_allow, CanOpenDragonTwiceAtWeek and Cooldown, with the static clan levels, must be set
 * before Set runs, because every branch reads them; Update counts a positive Cooldown down on the
 * button.
 */
using UnityEngine;
using System.Collections;
using GameCore.Common;
using GameCore.UI.Animations;
using GameCore.Data;
using GameCore.Tools;
using System;
using GameCore.UI.Tooltip;
using GameCore.UI.Common;
using GameCore.UI.MainMenu;
using GameCore.UI.Fight;
using System.Collections.Generic;

namespace GameCore.UI.ClanDragon
{
    /// <summary>
    /// Scene-level screen component reached through inst; it implements UIRootNode and keeps the
    /// state of the currently selected dragon between Set calls.
    /// </summary>
    public class UIClanDragonEnter : MonoBehaviour, UIRootNode
    {

        /// <summary>
        /// Cache for inst, filled on the first access.
        /// </summary>
        private static UIClanDragonEnter instValue;

        /// <summary>
        /// NGUI colour markup pieces used only when InitDragonHistory builds the win message:
        /// colorText wraps descriptive text, colorValue wraps values, and colorEnd closes either
        /// one.
        /// </summary>
        private const string colorText = "[color=#876548]";
        private const string colorValue = "[color=#C7B095]";
        private const string colorEnd = "[/color]";

        /// <summary>
        /// Looks the component up through GetSceneComponent only while the cache is null, so a
        /// failed lookup is simply retried on the next access.
        /// </summary>
        public static UIClanDragonEnter inst
        {
            get
            {
                if (instValue == null)
                    instValue = ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>();
                return instValue;
            }
        }

        public class PanelData
        {
            public List<TravelDirectionInfo> directions_info;
            public bool daily_prize;
        }

        public class TravelDirectionInfo
        {
            public int id;
            public String difficulty;
            public int difficult;
            public String time;
            public int strength_required;
        }

        /// <summary>
        /// Input to Set: DragonH feeds the history panel, and DragonLogs holds one entry per
        /// selectable dragon, indexed by idDragon, so it needs at least idDragon+1 entries.
        /// </summary>
        public class DragonsList
        {

            public DragonHistory DragonH;
            public List<DragonLog> DragonLogs = new List<DragonLog>();
        }

        /// <summary>
        /// Result of the clan's last dragon fight, rendered by InitDragonHistory; listMifrilPlayers
        /// is a list of names joined into one sentence.
        /// </summary>
        public class DragonHistory
        {

            public int killer_gold;
            public String killer;
            public String loc;
            public String dragon_name;
            public bool win;
            public bool fast_kill;
            public String date;

            public int budget_silver;
            public int budget_exp;

            /// <summary>
            /// Inserted into the localized members-percent string on the history panel.
            /// </summary>
            public int  percent;

            public int budget_gold;

            /// <summary>
            /// Each entry becomes one row in the history grid; when this list is empty,
            /// InitDragonHistory switches the panel to its no-history layout.
            /// </summary>
            public List<DragonHistoryPlayers> DHP = new List<DragonHistoryPlayers>();

            public List<string> listMifrilPlayers = new List<string>();
        }
        public class DragonHistoryPlayers
        {

            public string name;
            public int damage;
            public string avatar;
        }

        /// <summary>
        /// Per-dragon entry; this class reads diamond as the price to break the chain and name2 as
        /// the cave title.
        /// </summary>
        public class DragonLog
        {

            public int id;
            public string image1;
            public string image2;
            public int straight;
            public int health;
            public int defense;
            public string imageWin;
            public string imageLose;
            public string name1;
            public string name2;
            public string name3;
            public string name4;
            public string description;
            public int diamond;
        }

        public GameObject ArrowL;
        public GameObject ArrowR;

        public UILabel CaveName;
        /// <summary>
        /// Guard that makes arrow clicks ignored until ResetMove clears it.
        /// </summary>
        public bool isMovedDragon = false;

        public GameObject ImageDragonCave;

        public DragonLog CurrentDragon;

        /// <summary>
        /// Selected dragon index, wrapped to 0..3 by the arrows; it indexes DragonLogs and
        /// UIMainMenu.ColorsDragons and is sent to the server as idDragon+1.
        /// </summary>
        public int idDragon = 0;

        public TweenRotation LockR;


		public int OpenTime;
		/// <summary>
		/// SetTimerDragon snapshots Cooldown and the local time here; Update passes both to
		/// Player.GetDeltatTime every frame.
		/// </summary>
		private int timerDragon;
		private DateTime timeDragon;

		public UIButton DoorBtn;
        public UILabel DoorBtnLabel;
        public FENNOVO_WidgetPositioner DoorBtnPositioner;

        public FENNOVO_WidgetPositioner DiamondsLabelPositioner;

        public bool HistoryEmpty;
        public bool WithoutClan;
        /// <summary>
        /// When true, Set only shows the first dragon's price and OpenDragon answers clicks with
        /// the days-limit tooltip.
        /// </summary>
        public bool not_allow = false;
        /// <summary>
        /// Together with isOpenDoor, makes Set enter the fight screen at once through
        /// OpenDoorNormal.
        /// </summary>
        public bool isAttacked = false;


        public bool isOpenDoor = false;
        public bool isLeader = false;
        public bool ChainBroken;

        public  bool isBlockedDoor;

        public EffectInitializer BangEffect;

        /// <summary>
        /// Positive means the door is locked; Update rewrites it each frame from the timer
        /// snapshot, and -1000 marks that the zero-crossing refresh has already been requested.
        /// </summary>
        public int Cooldown;

        public GameObject Chains;
        public GameObject Door;
        public GameObject Panel;

        public TweenAlpha TA_info;
        public TweenScale TS_info;
        public TweenAlpha TA_History;
        public TweenScale TS_History;

        public TweenScale TS_door;
        public TweenAlpha TA_door;

        public static int time_waiting = 0;
        public static float last_time_update = 0;

        private DragonsList panel_dataDragonsList;

        public bool isFirstTimeShown = false;



        /// <summary>
        /// False means the limit is reached: Set shows the price with the chains, and OpenDragon
        /// shows the week-limit tooltip to a leader or the leader-open tooltip to others.
        /// </summary>
        public bool CanOpenDragonTwiceAtWeek = true;

        /// <summary>
        /// Index map as used below: 0 location, 1 dragon name, 2 date, 3 win/lose, 4 percent, 5
        /// grid parent, 6 row template, 7 FENNOVOLabel message (its parent is toggled), 8 second
        /// message label, 9 UIPanel anchor, 10 background sprite, 11 toggled block, 12 no-history
        /// label; at least 13 entries are required.
        /// </summary>
        public GameObject[] HistoryObjs;
        /// <summary>
        /// Static captions of the history panel, shown only while there are player rows.
        /// </summary>
        public GameObject[] HystoryStringsDefault;

        /// <summary>
        /// Overwritten by Set from the selected entry's diamond value; BreakChain compares the
        /// clan's diamonds against it.
        /// </summary>
        public int PriceDragon = 100;
        /// <summary>
        /// Last list passed to Set, replayed by ResetMove after an arrow move so the screen redraws
        /// for the new idDragon.
        /// </summary>
        private DragonsList OldDragonLogs = new DragonsList();

        /// <summary>
        /// When clanLevel is below minClanLevel, Awake hides the diamonds block and clears the
        /// history, OpenDragon shows the level tooltip, and SetDoorButtonValue keeps the price
        /// hidden.
        /// </summary>
        static public int minClanLevel = 10;
        static public int clanLevel = 10;
        /// <summary>
        /// Awake is also called by hand from Set and SetNull; this flag limits the Flash_Reset part
        /// to a single run, while the clan check repeats on every call.
        /// </summary>
        private bool isAwaked;

        /// <summary>
        /// Rows created by InitDragonHistory, destroyed before each rebuild so rows don't pile up.
        /// </summary>
        private List<GameObject> listPlayers = new List<GameObject>();

        /// <summary>
        /// Returns true only when the state is ClanDragonEnter, the screen is active and the
        /// history alpha tween has reached 1; with isClose it also starts hiding the history.
        /// </summary>
        public static bool CheckShownHistory(bool isClose)
        {
            if(StateMachine.inst.state == StateMachine.GameState.ClanDragonEnter && inst.gameObject.activeSelf && inst.TA_History.value >= 1f)
            {
                if (isClose)
                    inst.HideHistory();
                return true;
            }
            return false;
        }

        /// <summary>
        /// True while the TS_door tween component is not enabled.
        /// </summary>
        public static bool isReadyToBattle
        {
            get{
                return !inst.TS_door.enabled;
            }
        }

        /// <summary>
        /// Example: with 150 clan diamonds and PriceDragon 100 it plays the break animation,
        /// disables the button collider so the click can't repeat, and returns true. With 80 it
        /// shows the no-diamonds tooltip, shakes the lock and chains, plays the error sound and
        /// returns false. No diamonds are deducted here.
        /// </summary>
        public bool BreakChain()
        {
            Debug.Log(Player.clan_diamond + "   " + PriceDragon);
            if (  Player.clan_diamond >=PriceDragon ) { 
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            StartCoroutine(AnimationChainBreak());
            DoorBtn.GetComponent<BoxCollider>().enabled = false;
                return true;
            }
            else
            {
               
                UITooltip.Show(I2.Loc.ScriptLocalization.tooltip_noDiamonds, DoorBtn.transform, 0f, 220f);
                // The lock rotation and chain position tweens go through SetTweensToNull and are
                // then played forward again on every failed attempt.
                GeneralPrefs.SetTweensToNull(true, LockR, Chains.GetComponent<TweenPosition>());
              
            LockR.PlayForward();
            Chains.GetComponent<TweenPosition>().PlayForward();
               AudioManager.PlaySound(AudioManager.SoundList.LoginError);
                return false;

            }
            

            

        }


        /// <summary>
        /// Timeline: blast at the origin and the panel slide at 0s, chains hidden at 0.2s, door
        /// scale and alpha tweens started at 0.7s, and the open-door request sent in the same frame
        /// rather than after the door tween ends.
        /// </summary>
        private IEnumerator AnimationChainBreak()
        {
            BoomEffect(new Vector3(0f, 0f, 0f));
            GeneralPrefs.SetTweensToNull(true, Panel.GetComponent<TweenPosition>(), Door.GetComponent<TweenScale>());
   
            Panel.GetComponent<TweenPosition>().PlayForward();
            

            
            yield return new WaitForSeconds(0.2f);
            Chains.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            TS_door.PlayForward();
            TA_door.PlayForward();
            OpenDoorLeader();
            
        }

    /// <summary>
    /// Moves the shared bang effect to pos before playing it, together with the boss-kill sound.
    /// </summary>
    public void BoomEffect(Vector3 pos)
    {
        BangEffect.transform.position = pos;
        BangEffect.Play();
        AudioManager.PlaySound(AudioManager.SoundList.BattleKillBoss);
    }




    /// <summary>
    /// Fills the history panel from DH. Default captions are re-enabled first, then the text fields
    /// are filled. A lost fight collapses the message block (anchor 0), while a win shows it and
    /// sets the bottom anchor to 183 to make room. Finally, the player rows decide between the full
    /// layout and the no-history layout.
    /// </summary>
    public void InitDragonHistory(DragonHistory DH)
        {
            foreach (GameObject go in HystoryStringsDefault)
            {
                go.SetActive(true);
            }

            // Leaves label 12 holding only the colour tag, so the no-history text from an earlier
            // call disappears.
            HistoryObjs[12].GetComponent<UILabel>().text = "[C7B095]";

            HistoryObjs[0].GetComponent<UILabel>().text = "[C7B095]" + DH.loc;
                HistoryObjs[1].GetComponent<UILabel>().text = "[C7B095]" + DH.dragon_name;
                HistoryObjs[2].GetComponent<UILabel>().text = "[C7B095]" + DH.date;

                HistoryObjs[3].GetComponent<UILabel>().text = DH.win ? "[28B846] " + I2.Loc.ScriptLocalization.battle_win : "[b82727] " + I2.Loc.ScriptLocalization.battle_lose;
                HistoryObjs[4].GetComponent<UILabel>().text = "[C7B095]" + string.Format(I2.Loc.ScriptLocalization.clan_dragon_history_membersPercent, DH.percent);

                if (!DH.win)
                {
                    HistoryObjs[7].GetComponent<UILabel>().text = string.Empty;
                    HistoryObjs[8].GetComponent<UILabel>().text = string.Empty;
                    HistoryObjs[7].transform.parent.gameObject.SetActive(false);
                    HistoryObjs[9].GetComponent<UIPanel>().bottomAnchor.absolute = 0;
                }
                else
                {
                    HistoryObjs[7].transform.parent.gameObject.SetActive(true);
                    HistoryObjs[9].GetComponent<UIPanel>().bottomAnchor.absolute = 183;

                    // The localized win message takes two arguments: {0} is the killer's name, and
                    // {1} closes the description colour, opens the value colour and adds the gold
                    // icon with the amount. Example: killer_gold 500 gives the gold text formatted
                    // with "500" followed by the text colour tag.
                    string killer_string = string.Format(colorText + "• " + I2.Loc.ScriptLocalization.Get("clan.dragon.winMessage") + colorEnd, DH.killer, colorEnd + colorValue + " [img=18]/view/image/icons/gold.png[/img]" + string.Format(I2.Loc.ScriptLocalization.Get("main.res.ofGold"), DH.killer_gold.ToString() + colorText) + colorEnd);

                    // Mithril names are joined as "first, second" plus a last name. For
                    // ["A","B","C"], etcPlayerString is "A, B", lastPlayerName is "C" and the Some
                    // message is used; for ["A"] only the One message with "A" is used.
                    if (DH.listMifrilPlayers.Count > 0)
                    {
                        killer_string += "[br]" + colorText + "• ";
                        string lastPlayerName = DH.listMifrilPlayers[DH.listMifrilPlayers.Count - 1];
                        string etcPlayerString = string.Empty;
                        if (DH.listMifrilPlayers.Count > 1)
                        {
                            for (int i = 0; i < DH.listMifrilPlayers.Count - 1; i++)
                            {
                                if (i != 0)
                                {
                                    etcPlayerString += ", ";
                                }
                                etcPlayerString += DH.listMifrilPlayers[i];
                            }
                            killer_string += string.Format(I2.Loc.ScriptLocalization.Get("clan.dragon.mifrilMessageSome"), etcPlayerString, lastPlayerName);

                        }
                        else
                        {
                            killer_string += string.Format(I2.Loc.ScriptLocalization.Get("clan.dragon.mifrilMessageOne"), lastPlayerName);
                        }


                        killer_string += colorEnd;
                    }

                    // Clan budget line with gold, silver and experience icons, in that order, each
                    // followed by its amount.
                    string clanBudgedt = string.Format(colorValue + " [img=18]/view/image/icons/gold.png[/img] {0}, [img=18]/view/image/icons/silver.png[/img] {1}, [img=18]/view/image/icons/expirience.png[/img] {2} [/color]", DH.budget_gold, DH.budget_silver, DH.budget_exp);



                    killer_string = killer_string + "[br]" + string.Format(colorText + "• " + I2.Loc.ScriptLocalization.Get("clan.dragon.winMessageClan") + colorEnd, clanBudgedt);

                    // The whole markup string is handed to FENNOVOLabel.GenerateLabelObjects
                    // instead of a plain UILabel text.
                    HistoryObjs[7].GetComponent<FENNOVOLabel>().GenerateLabelObjects(killer_string);

                }


                // Old rows go first so that repeated Set calls (for example from arrow moves)
                // don't duplicate players.
                foreach (GameObject go in listPlayers)
                {
                    NGUITools.Destroy(go);

                }
                listPlayers.Clear();

                foreach (DragonHistoryPlayers DHP in DH.DHP)
                {
                    // Clones template 6 under grid 5; child 0 of the clone must contain
                    // name_label, rating_label and Avatar_panel, or the Find calls return null.
                    GameObject tmp = NGUITools.AddChild(HistoryObjs[5], HistoryObjs[6]);
                    tmp.SetActive(true);
                    tmp.transform.localPosition = Vector3.zero;

                    tmp.transform.GetChild(0).Find("name_label").GetComponent<UILabel>().text = DHP.name;
                    tmp.transform.GetChild(0).Find("rating_label").GetComponent<UILabel>().text = DHP.damage.ToString();
                    ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(tmp.transform.GetChild(0).Find("Avatar_panel").GetChild(0).GetComponent<UI2DSprite>(), DHP.avatar);

                    listPlayers.Add(tmp);


                }
                // The grid lays out the newly added rows.
                HistoryObjs[5].GetComponent<UIGrid>().Reposition();

            // Empty player list: this applies the same layout as CleanHistory and blanks the
            // fields just filled, even for a won fight.
            if (listPlayers.Count == 0)
            {
                HistoryObjs[10].GetComponent<UI2DSprite>().height = 260;


                HistoryObjs[0].GetComponent<UILabel>().text = string.Empty;
                HistoryObjs[1].GetComponent<UILabel>().text = string.Empty;
                HistoryObjs[12].GetComponent<UILabel>().text = "[C7B095]" + I2.Loc.ScriptLocalization.clan_dragon_noHistory;
                HistoryObjs[2].GetComponent<UILabel>().text = string.Empty;

                HistoryObjs[3].GetComponent<UILabel>().text = string.Empty;
                HistoryObjs[4].GetComponent<UILabel>().text = string.Empty;





                HistoryObjs[11].gameObject.SetActive(false);
                foreach (GameObject go in HystoryStringsDefault)
                {
                    go.SetActive(false);
                }

            }
            else
            {
                HistoryObjs[10].GetComponent<UI2DSprite>().height = 716;
                HistoryObjs[11].gameObject.SetActive(true);
            }


        }


        /// <summary>
        /// Advances idDragon with wraparound (3 goes to 0), slides the cave image and schedules
        /// ResetMove, which redraws through Set(OldDragonLogs); Set must already have received a
        /// real list, because the initial OldDragonLogs has no entries.
        /// </summary>
        public void MoveDragonsRight()
        {
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			if (isMovedDragon == false)
            {
                isMovedDragon = true;
                Invoke("ResetMove", 1f);
                idDragon++;
                if (idDragon > 3)
                    idDragon = 0;

                Invoke("ResetMove", 0.1f);

                ImageDragonCave.GetComponent<DragonsMoverScript>().HideImage(idDragon);
            }
        }

        /// <summary>
        /// Redraws for the current idDragon before releasing the arrow guard.
        /// </summary>
        private void ResetMove()
        {
            Set(OldDragonLogs);
            isMovedDragon = false;

        }

        /// <summary>
        /// Same as the right arrow, but stepping backwards with wraparound (0 goes to 3).
        /// </summary>
        public void MoveDragonsLeft()
        {
			AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
			if (isMovedDragon == false)
            {
                isMovedDragon = true;

                idDragon--;
                if (idDragon < 0)
                    idDragon = 3;

                Invoke("ResetMove", 0.1f);

                ImageDragonCave.GetComponent<DragonsMoverScript>().HideImage(idDragon);

            }
        }
        /// <summary>
        /// Non-null text, so SetDoorButtonValue shows the plain label and hides the price
        /// positioner.
        /// </summary>
        public void SetNotInClan()
        {
            SetDoorButtonValue("[E7BB3D]"+I2.Loc.ScriptLocalization.Get("clan.dragon.openDoor"),0);
         
        }


        /// <summary>
        /// Selects a dragon index before the regular redraw.
        /// </summary>
        public void Set(DragonsList dragonLogs, int idD)
        {
            idDragon = idD;
            Set(dragonLogs);
        }

        /// <summary>
        /// Fills a placeholder screen without a DragonsList: it reruns the clan checks through
        /// Awake and shows the open-door caption with the price positioner hidden.
        /// </summary>
        public void SetNull()
        {


            Awake();
            CaveName.text = I2.Loc.ScriptLocalization.Get("Логово дракона");
            DoorBtnLabel.text = "[e7bb3d]"+I2.Loc.ScriptLocalization.Get("clan.dragon.openDoor");
            GeneralPrefs.SetObjActive(DoorBtnLabel.gameObject, true);
            GeneralPrefs.SetObjActive(DoorBtnPositioner.gameObject, false);
        }
        /// <summary>
        /// Main redraw. Awake runs first so the clan-level and WithoutClan checks use current
        /// values. The selected entry sets price, title and colour, and the history is rebuilt. The
        /// door button and chains are then set from not_allow, the weekly limit, leadership, door
        /// state and Cooldown.
        /// </summary>
        public void Set(DragonsList dragonLogs)
        {
            Awake();
            OldDragonLogs = dragonLogs;


            // Reading entry 0 here and idDragon below requires a non-empty DragonLogs that
            // contains the selected index.
            PriceDragon = dragonLogs.DragonLogs[0].diamond;

            // Arrows are offered only to a leader whose door is still closed; in every other case
            // the cave image is snapped to the chosen dragon.
            if(isLeader && !isOpenDoor)
            {
                ArrowL.gameObject.SetActive(true);
                ArrowR.gameObject.SetActive(true);
            }
            else
            {
                ArrowL.gameObject.SetActive(false);
                ArrowR.gameObject.SetActive(false);
                ImageDragonCave.GetComponent<DragonsMoverScript>().HardPos(idDragon);
            }

            CurrentDragon = dragonLogs.DragonLogs[idDragon];
            PriceDragon = CurrentDragon.diamond;
            CaveName.text = CurrentDragon.name2;
            // The colour list on UIMainMenu is indexed by the same idDragon, so it needs as many
            // entries as DragonLogs.
            CaveName.color = ActionManager.Instance.State.GetSceneComponent<UIMainMenu>().ColorsDragons[idDragon];
            if (!isLeader)
            {
                ImageDragonCave.GetComponent<DragonsMoverScript>().HardPos(idDragon);
            }

            Debug.Log("ИСТОРИЯ НАЧАЛО");
            InitDragonHistory(dragonLogs.DragonH);
            // Default chain state; the branches below set it again except when not_allow is true.
            GeneralPrefs.SetObjActive(Chains, !isOpenDoor);
            if (!not_allow)
            {
                if (CanOpenDragonTwiceAtWeek)
                {
                    if (isLeader)
                    {
                        DoorBtn.gameObject.SetActive(true);
                        if (!isOpenDoor)
                            SetDoorButtonValue(null, dragonLogs.DragonLogs[idDragon].diamond);


                        else
                            SetDoorButtonValue("[E7BB3D]" + I2.Loc.ScriptLocalization.main_enter, 0);
                        // The list is kept, and the screen activated, only in the leader branch.
                        panel_dataDragonsList = dragonLogs;
                        if (!gameObject.activeSelf)
                            gameObject.SetActive(true);

                    }
                    else
                    {
                        if (!isOpenDoor)
                        {
                            SetDoorButtonValue(null, dragonLogs.DragonLogs[idDragon].diamond);

                        }
                        else
                            SetDoorButtonValue("[E7BB3D]" + I2.Loc.ScriptLocalization.main_enter, 0);

                    }


                    if (isOpenDoor)
                    {



                        // A running cooldown greys the button to half tint and disables its
                        // collider, while Update keeps rewriting its label with the remaining
                        // time.
                        if (Cooldown > 0) {
                            DoorBtn.GetComponent<BoxCollider>().enabled = false;
                            DoorBtn.GetComponent<UI2DSprite>().color = new Color(0.5f, 0.5f, 0.5f, 1f);
                            Chains.SetActive(false);
                                  }
                        else
                        {
                            Chains.SetActive(false);
                            DoorBtn.GetComponent<BoxCollider>().enabled = true;
                            DoorBtn.GetComponent<UI2DSprite>().color = new Color(1f, 1f, 1f, 1f);
                        }

                    }
                    else
                    {
                        Chains.SetActive(true);
                        DoorBtn.GetComponent<BoxCollider>().enabled = true;
                        DoorBtn.GetComponent<UI2DSprite>().color = new Color(1f, 1f, 1f, 1f);
                    }

                 
                }
                else
                {
                    DoorBtn.GetComponent<BoxCollider>().enabled = true;
                    DoorBtn.GetComponent<UI2DSprite>().color = new Color(1f, 1f, 1f, 1f);
                    SetDoorButtonValue(null, dragonLogs.DragonLogs[idDragon].diamond);
                    Chains.SetActive(true);
                }
            }
            else
            {
                // With not_allow set, the price of entry 0 is shown whatever idDragon is.
                SetDoorButtonValue(null, dragonLogs.DragonLogs[0].diamond);
      
            }



            if (isAttacked && isOpenDoor)
                OpenDoorNormal();


        }
        /// <summary>
        /// A non-null text goes to the plain label. A null text fills the positioner with the open
        /// caption and the price. The positioner is shown only for null text when clanLevel &gt;=
        /// minClanLevel, so with clanLevel 5 and minClanLevel 10 the plain label stays visible with
        /// whatever text it held before.
        /// </summary>
        private void SetDoorButtonValue(string text, int price)
        {
            if (text != null)
                DoorBtnLabel.text = text;
            else
            {
                DoorBtnPositioner.labelPrev.text = string.Format("[E7BB3D]" + I2.Loc.ScriptLocalization.clan_dragon_open, " ");
                DoorBtnPositioner.labelPost.text = "[FFFFFF]" + price.ToString();
            }


            bool isLabelShown = !(text == null && clanLevel >= minClanLevel);
            GeneralPrefs.SetObjActive(DoorBtnLabel.gameObject, isLabelShown);
            GeneralPrefs.SetObjActive(DoorBtnPositioner.gameObject, !isLabelShown);

        }

        /// <summary>
        /// Must run whenever Cooldown is given a new value, otherwise Update computes from a stale
        /// or default snapshot.
        /// </summary>
        public void SetTimerDragon()
        {
            timerDragon = Cooldown;
            timeDragon = DateTime.Now;
            

        }



        /// <summary>
        /// While Cooldown &gt; 0, the label shows the time from GetDeltatTime each frame and
        /// Cooldown follows it. When it equals 0 with the flag set, one ClanDragonEnter request is
        /// queued and Cooldown becomes -1000, so neither branch fires again until a new positive
        /// cooldown arrives. Because the flag starts true, a Cooldown already at 0 on the first
        /// frame also queues a request.
        /// </summary>
        void Update()
        {

            if (Cooldown>0)
            {
                if (!sendCheckCoolDown)
                {
                    sendCheckCoolDown = true;
                }
                SetDoorButtonValue(string.Format(I2.Loc.ScriptLocalization.clan_dragon_openAfter, "[E7BB3D]" + StringTools.SecondsToCooldown(Player.GetDeltatTime(timerDragon, timeDragon))), 0);
                Cooldown = Player.GetDeltatTime(timerDragon, timeDragon);
            }
            if(Cooldown==0 && sendCheckCoolDown)
            {
                sendCheckCoolDown = false;
                Cooldown = -1000;
                ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonEnter);
            }


        }

        /// <summary>
        /// Allows exactly one refresh request per zero crossing; reset to true by the countdown
        /// branch.
        /// </summary>
        bool sendCheckCoolDown = true;

        /// <summary>
        /// Marks the chain broken and turns the button into a plain enter label.
        /// </summary>
        public void DeleteChain()
        {
            ChainBroken = true;
            Chains.SetActive(false);
            SetDoorButtonValue("[E7BB3D]" + I2.Loc.ScriptLocalization.main_enter, 0) ;
        }

        /// <summary>
        /// Restores the chain and shows the closed-enter label.
        /// </summary>
        public void CreateChain()
        {
            ChainBroken = false;
            Chains.SetActive(true);
            SetDoorButtonValue("[E7BB3D]" + I2.Loc.ScriptLocalization.main_enterClosed, 0);
            
        }
        /// <summary>
        /// Re-enables the collider that BreakChain may have disabled, resets the tweens, snaps the
        /// cave image and applies the same arrow rule as Set.
        /// </summary>
        void OnEnable()
        {
            DoorBtn.GetComponent<BoxCollider>().enabled = true;
            Flash_Reset();
            ImageDragonCave.GetComponent<DragonsMoverScript>().HardPos(idDragon);

            if (isLeader && !isOpenDoor)
            {
                ArrowL.gameObject.SetActive(true);
                ArrowR.gameObject.SetActive(true);
            }
            else
            {
                ArrowL.gameObject.SetActive(false);
                ArrowR.gameObject.SetActive(false);
            }

        }


        void OnDisable()
        {
        }


        /// <summary>
        /// The clan check runs on every call; with no clan or too low a level, the history is
        /// cleared and the diamonds block hidden.
        /// </summary>
        void Awake()
        {
            if (WithoutClan||clanLevel<minClanLevel)
            {
                CleanHistory();
                DiamondsLabelPositioner.transform.parent.gameObject.SetActive(false);
            }
            else
                DiamondsLabelPositioner.transform.parent.gameObject.SetActive(true);

            if (isAwaked)
                return;
            isAwaked = true;

            Flash_Reset();


        }

        /// <summary>
        /// Resets the door, info and panel tweens, shows the chains unless the door is open, and
        /// plays the panel slide in reverse so it returns from its broken-chain position.
        /// </summary>
        public void Flash_Reset()
        {
            GeneralPrefs.SetTweensToNull(true, TS_door, TA_door, TA_info, TS_info, Panel.GetComponent<TweenPosition>());
            if(!isOpenDoor)
            Chains.SetActive(true);

            if (HistoryEmpty)
                CleanHistory();
            Panel.GetComponent<TweenPosition>().PlayReverse();
        }

        /// <summary>
        /// No-history layout: the win block is collapsed with anchor 0, the background is set to
        /// height 260, the text fields are emptied, the no-history text is put in label 12, and
        /// block 11 and the default captions are hidden.
        /// </summary>
        public void CleanHistory()
        {
            HistoryObjs[7].GetComponent<UILabel>().text = string.Empty;
            HistoryObjs[8].GetComponent<UILabel>().text = string.Empty;
            HistoryObjs[7].transform.parent.gameObject.SetActive(false);
            HistoryObjs[9].GetComponent<UIPanel>().bottomAnchor.absolute = 0;
            HistoryObjs[10].GetComponent<UI2DSprite>().height = 260;


            HistoryObjs[0].GetComponent<UILabel>().text = string.Empty;
            HistoryObjs[1].GetComponent<UILabel>().text = string.Empty;
            HistoryObjs[12].GetComponent<UILabel>().text ="[C7B095]"+ I2.Loc.ScriptLocalization.clan_dragon_noHistory;
            HistoryObjs[2].GetComponent<UILabel>().text = string.Empty;

            HistoryObjs[3].GetComponent<UILabel>().text = string.Empty;
            HistoryObjs[4].GetComponent<UILabel>().text = string.Empty;





            HistoryObjs[11].gameObject.SetActive(false);
            foreach (GameObject go in HystoryStringsDefault)
            {
                go.SetActive(false);
            }

        }





        /// <summary>
        /// Door click handler. Checks run in order: clan level, WithoutClan, not_allow, weekly
        /// limit and cooldown; the first refusal shows a tooltip and, except for the cooldown case,
        /// shakes the lock. Otherwise a leader with a closed door tries BreakChain, a non-leader
        /// with a closed door gets the leader-open tooltip, and an open door plays the door tween
        /// and then enters.
        /// </summary>
        public void OpenDragon()
        {
            if (clanLevel < minClanLevel)
            {
                UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.Get("Сокровища драконов доступны для кланов уровня"), minClanLevel), DoorBtn.transform, 0f, 220f);
                GeneralPrefs.SetTweensToNull(true, LockR, Chains.GetComponent<TweenPosition>());

                LockR.PlayForward();
                Chains.GetComponent<TweenPosition>().PlayForward();
            }
            else
                if (WithoutClan)
            {
                // WithoutClan uses the same days-limit tooltip as not_allow.
                UITooltip.Show(I2.Loc.ScriptLocalization.clan_dragon_tooltip_daysLimitEnter, DoorBtn.transform, 0f, 220f);
                GeneralPrefs.SetTweensToNull(true, LockR, Chains.GetComponent<TweenPosition>());

                LockR.PlayForward();
                Chains.GetComponent<TweenPosition>().PlayForward();
            }
            else
            {
                

                Debug.Log("not_allow: " + not_allow);
                if (not_allow)
                {
                    UITooltip.Show(I2.Loc.ScriptLocalization.clan_dragon_tooltip_daysLimitEnter, DoorBtn.transform, 0f, 220f);
                    GeneralPrefs.SetTweensToNull(true, LockR, Chains.GetComponent<TweenPosition>());

                    LockR.PlayForward();
                    Chains.GetComponent<TweenPosition>().PlayForward();
                }
                else
                {

                    
                Debug.Log("Cooldown:" + Cooldown);
                if (!CanOpenDragonTwiceAtWeek)
                {
                    if (isLeader)
                    {

                        UITooltip.Show(I2.Loc.ScriptLocalization.clan_dragon_tooltip_weekLimit, DoorBtn.transform, 0f, 220f);
                    }
                    else
                    {
                        UITooltip.Show(I2.Loc.ScriptLocalization.clan_dragon_tooltip_leadOpen, DoorBtn.transform, 0f, 220f);

                    }
                    GeneralPrefs.SetTweensToNull(true, LockR, Chains.GetComponent<TweenPosition>());

                    LockR.PlayForward();
                    Chains.GetComponent<TweenPosition>().PlayForward();
                }
                else
                {



                    if (Cooldown > 0)
                    {


                        UITooltip.Show(string.Format(I2.Loc.ScriptLocalization.clan_dragon_openAfter, StringTools.SecondsToCooldown(Cooldown)), DoorBtn.transform, 0f, 220f);

                        }
                    else

                    {

                        if (isLeader && !isOpenDoor)
                        {
                                // ChainBroken is set before BreakChain runs, so it stays true even
                                // when diamonds are short. Clearing onFinished stops an earlier
                                // OpenDoorNormal callback from firing when AnimationChainBreak
                                // plays TS_door; the callback added here only logs.
                                ChainBroken = true;
                                TS_door.onFinished.Clear();
                                if (BreakChain())
                                {

                                    EventDelegate.Add(TS_door.GetComponent<TweenScale>().onFinished, delegate ()
                                    {
                                        Debug.Log("OpenDoorLeader");
                                    });

                                }
                        }

                        if (!isLeader&&!isOpenDoor)
                        {

                            UITooltip.Show(I2.Loc.ScriptLocalization.clan_dragon_tooltip_leadOpen, DoorBtn.transform, 0f, 220f);
                            GeneralPrefs.SetTweensToNull(true, LockR, Chains.GetComponent<TweenPosition>());

                            LockR.PlayForward();
                            Chains.GetComponent<TweenPosition>().PlayForward();
                            AudioManager.PlaySound(AudioManager.SoundList.LoginError);




                        }

                        // A successful break leaves isOpenDoor false, so this branch never runs on
                        // the same click as the leader branch; OpenDoorNormal waits for the door
                        // scale tween to finish.
                        if (isOpenDoor)
                        {
                                TS_door.onFinished.Clear();

                                EventDelegate.Add(TS_door.GetComponent<TweenScale>().onFinished, delegate ()
                                {
                                    Debug.Log("OpenDoorNormal");
                                    OpenDoorNormal();
                                });
                                TS_door.PlayForward();
                                TA_door.PlayForward();
                            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

                        }
                        }
                }

            }
        }
        }



        /// <summary>
        /// Sets the enter-animation flag, writes 108000 into OpenTime on the scene instance, and
        /// sends the 1-based dragon id, so idDragon 2 is sent as 3.
        /// </summary>
        private void OpenDoorLeader()
        {

            UIClanDragonV2.isEnterAnim = true;
            ActionManager.Instance.State.GetSceneComponent<UIClanDragonEnter>().OpenTime = 108000;
            ActionManager.RequestClass_add(ActionManager.RequestTypes.ClanDragonOpenDoor, idDragon+1);
        }

        /// <summary>
        /// Sets the enter-animation flag, then changes the game state to ClanDragon to leave this
        /// screen.
        /// </summary>
        private void OpenDoorNormal()
        {
            UIClanDragonV2.isEnterAnim = true;
            ActionManager.Instance.State.state = StateMachine.GameState.ClanDragon;

        }



        /// <summary>
        /// The info text is requested with the "dragon_treasure" key instead of being tweened in
        /// here; HideInfo tweens TA_info and TS_info directly.
        /// </summary>
        public void ShowInfo()
        {
            Log.WriteToScreen("dragon info panel");
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
            ActionManager.RequestClass_add(ActionManager.RequestTypes.PanelInfoText, "dragon_treasure");
        }


        public void HideInfo()
        {

            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);
            GeneralPrefs.PlayTweenAnimation_hide(TA_info, TS_info);
        }


        /// <summary>
        /// CheckShownHistory treats the history as shown once TA_History reaches 1.
        /// </summary>
        public void ShowHistory()
        {
            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);

            GeneralPrefs.PlayTweenAnimation_show(TA_History, TS_History);
            
        }

        public void HideHistory()
        {
            AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.05f);
            GeneralPrefs.PlayTweenAnimation_hide(TA_History, TS_History);
        }




        /// <summary>
        /// Leaving is queued as a MainMenu request rather than changing the state directly.
        /// </summary>
        public void OnMainMenu()
        {
            AudioManager.PlaySound(AudioManager.SoundList.MenuClick);

            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
        }
    }
}
