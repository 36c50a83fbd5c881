/*
 * Drives the pre-battle screen that counts down before an army war fight. PanelData parses the
 * player's army, up to four armies with their player and clan counts, the allied clan names, and a
 * wait time. Set slides the panel in once. It shows either all four armies, for a player in no
 * army, or the player's own army plus the three others. Every frame, Update feeds the cooldown
 * into the timer property, which pulses the label. When the timer reaches zero, the panel slides
 * out and then plays the main screen's flash animation.
 */
using UnityEngine;
using I2.Loc;
using MiniJSON;
using GameCore.Data;
using static GameCore.Data.Player;

namespace GameCore.UI.PVP_ArmyWar
{
public class UI_PVP_ArmyWar_preBattle : MonoBehaviour
{
	private PanelData lastData = null;

	public GameObject[] objGerbPrefabs = new GameObject[3];
	public GameObject[] objGerbPrefabsOut = new GameObject[4];
	public GameObject objGerbMy;
	public UILabel labelFriends;
	public UILabel labelTimer;
	public UITweener tweenBlack;
	public GameObject objIn;
	public GameObject objOut;
	/// <summary>
	/// cmdId 0 is treated like a missing army and becomes -1. myId is the slot index of the
	/// player's army among the commands. friendsCount is that army's clan count minus one.
	/// </summary>
	public class PanelData
	{
		public CoolDown timeLeft = new CoolDown();
		public int myCommandId = -1;
		public int myId = -1;
		public int friendsCount = -1;
		public int[] intArmyId = new int[4];
		public int[] intArmyCount = new int[4];
		public int[] intArmyClanCount = new int[4];
		public string[] intArmyName = new string[4];
		public string friends = string.Empty;

		public PanelData (JSONObject response)
		{
			if (response.ContainsKey("user"))
			{
				JSONObject user = response.GetObject("user");
                this.myCommandId = user.DefGetInt("cmdId", -1);
				if (myCommandId == 0)
					myCommandId = -1;
			}
			if (response.ContainsKey("commands"))
			{
				MiniJSON.JSONArray listCommands = response.GetArray("commands");
				int counter = 0;
				if (listCommands.Length > 0)
				{
					foreach (var com in listCommands)
					{
                        MiniJSON.JSONObject commandObj = new MiniJSON.JSONObject(com);
                        intArmyId[counter] = commandObj.DefGetInt("id", -1);
                        intArmyCount[counter] = commandObj.DefGetInt("aliveUserCount", -1);
                        intArmyClanCount[counter] = commandObj.DefGetInt("aliveClanCount", -1);
                        // Armies fill slots in response order, and the slot whose id equals
                        // myCommandId becomes myId.
                        intArmyName[counter] = commandObj.DefGetString("id", "Команда");
						if (intArmyId[counter] == myCommandId)
						{
							myId = counter;
							friendsCount = intArmyClanCount[counter]-1;
						}
						counter++;
					}
				}
				if (response.ContainsKey("topCmdClans"))
				{
					MiniJSON.JSONArray listOfClans = response.GetArray("topCmdClans");
					// Clan names are joined only when there are at least two, with line breaks
					// removed.
					if (listOfClans.Length > 1)
					{
						foreach (var clanName in listOfClans)
						{
							if (!string.IsNullOrEmpty(friends))
								friends += ", ";
							friends += clanName.ToString().Replace("\n", string.Empty);
						}

						if (friendsCount > 5)
						{
							friends += " " + I2.Loc.ScriptLocalization.Get("и другие");
						}
					}
				}
			}
			// Two seconds are added to the wait time, so a missing value of 5 gives a 7 second
			// countdown.
			timeLeft.cooldown = response.DefGetInt("timeWaitLeft", 5) + 2;
		}
	}
	private int timerValue = -1;
	/// <summary>
	/// Setting a new value plays the scale tween and schedules the label update at half the tween's
	/// delay. Repeated equal values do nothing, so this runs once per second change.
	/// </summary>
	private int timer
	{
		get
		{
			return timerValue;
		}
		set
		{
			if (timerValue != value)
			{
				timerValue = value;
				Invoke("UpdTimerValue", (labelTimer.GetComponent<TweenScale>().delay*0.5f));
				GeneralPrefs.PlayTweenAnimations(labelTimer.GetComponent<TweenScale>());
			}
		}
	}
	/// <summary>
	/// Returns at once if already shown, so later responses do not re-lay out the panel. The
	/// slide-in plays only when the tween sits at its start.
	/// </summary>
	public void Set (PanelData data)
	{
		if (gameObject.activeSelf)
			return;
		this.lastData = data;
		GeneralPrefs.SetObjActive(gameObject);
		GeneralPrefs.SetObjActive(UI.PVP_ArmyWar.UI_PVP_ArmyWar.Inst.historyPanel.gameObject, false);

		if (GetComponent<TweenPosition>().tweenFactor <= 0)
		{
			GetComponent<TweenPosition>().onFinished.Clear();
			GeneralPrefs.PlayTweenAnimation_show(GeneralPrefs.AnimationSpeed.medium, GetComponent<TweenPosition>());
		}

		if (data.myCommandId < 0 || data.myId < 0)
		{
			GeneralPrefs.SetObjActive(objIn, false);
			GeneralPrefs.SetObjActive(objOut);
			for (int i = 0; i < 4; i ++)
			{
				this.UpdGerbOut(objGerbPrefabsOut[i], data.intArmyId[i], data.intArmyCount[i]);
			}
		}
		else
		{
			GeneralPrefs.SetObjActive(objIn);
			GeneralPrefs.SetObjActive(objOut, false);
            // Fills the three "other army" slots in order, skipping the player's own slot.
            for (int i = 0, intCounter = 0; i < 4 && intCounter < 3; i ++)
			{
				if (i != data.myId)
				{
					this.UpdGerb(objGerbPrefabs[intCounter], data.intArmyId[i], data.intArmyCount[i], null);
					intCounter++;

				}
			}
            Debug.LogError ("My ID = " + data.myId.ToString ());
            this.UpdGerb (objGerbMy, data.intArmyId[data.myId], data.intArmyCount[data.myId], data.friends);
		}
	}
	/// <summary>
	/// id is 1-based and turned into a crest index. A null friendsLine formats an enemy slot. Any
	/// other value, including the empty default, formats the player's own slot with count minus one
	/// allies, and the count is hidden when count is 1 or less.
	/// </summary>
	void UpdGerb (GameObject gerb, int id, int count, string friendsLine)
	{
		id --;
		gerb.transform.Find("Ico").GetComponent<UI2DSprite> ().sprite2D = UI_PVP_ArmyWar.Inst.Gerbs[id].sprite2D;
		if (friendsLine == null)
		{
			gerb.transform.Find("Name").GetComponent<UILabel>().text = UI.PVP_ArmyWar.UI_PVP_ArmyWar.GetArmyName(id, false, true);
			gerb.transform.Find("Count").GetComponent<UILabel>().text = ScriptLocalization.Get("Врагов") + ": " + count.ToString();
		}
		else
		{
			gerb.transform.Find("Name").GetComponent<UILabel>().text = ScriptLocalization.Get("Ваш клан вступил в") + "\n" +
			UI.PVP_ArmyWar.UI_PVP_ArmyWar.GetArmyName(id, true, false);

			GeneralPrefs.SetObjActive(gerb.transform.Find("Count"), count > 1);
			gerb.transform.Find("Count").GetComponent<UILabel>().text = ScriptLocalization.Get("Союзников") + ": " + (count-1).ToString();
			if (!string.IsNullOrEmpty(friendsLine))
			{
				gerb.transform.Find("Count").GetComponent<UILabel>().text += "\n(" + 
					ScriptLocalization.Get("Кланы").ToLower() + " " + friendsLine + ")";
			}
		}
	}
	void UpdGerbOut (GameObject gerb, int id, int count)
	{
		id --;
		gerb.transform.Find("Ico").GetComponent<UI2DSprite> ().sprite2D = UI_PVP_ArmyWar.Inst.Gerbs[id].sprite2D;
		gerb.transform.Find("Name").GetComponent<UILabel>().text = UI.PVP_ArmyWar.UI_PVP_ArmyWar.GetArmyName(id, false, true);
		gerb.transform.Find("Count").GetComponent<UILabel>().text = ScriptLocalization.Get("Игроков") + ": " + count.ToString();
	}

	/// <summary>
	/// At zero, the panel slides out, and the flash animation is attached to that slide's finish.
	/// </summary>
	void UpdTimerValue()
	{
		labelTimer.text = timer.ToString();
		if (timer == 0)
		{
			GetComponent<TweenPosition>().onFinished.Clear();
			GeneralPrefs.PlayTweenAnimation_hide(GeneralPrefs.AnimationSpeed.medium, GetComponent<TweenPosition>());
			EventDelegate.Add(GetComponent<TweenPosition>().onFinished, () => {UI_PVP_ArmyWar.Inst.PlayFlashAnim();});
			
		}
	}

	void Update ()
	{
		// The black backdrop follows the slide tween's progress every frame.
		tweenBlack.tweenFactor = GetComponent<TweenPosition>().tweenFactor;
		if (lastData == null)
			return;
		this.timer = lastData.timeLeft.cooldown;
	}

	void OnEnable()
	{
		GeneralPrefs.SetObjActive(tweenBlack.gameObject);
		Update();
	}
	void OnDisable()
	{
		GeneralPrefs.SetObjActive(tweenBlack.gameObject, false);
	}
}

}
