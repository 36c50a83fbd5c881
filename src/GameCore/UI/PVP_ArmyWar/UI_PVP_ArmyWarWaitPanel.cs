/*
 * Shows the live fight log and per-army alive/dead counters while an army war fight runs. A server
 * response is parsed into PanelData, which keeps only log entries of types 11 and 28 newer than
 * lastElement. Set queues those entries in listElements. Update then shows one queued entry every
 * 0.8 seconds through AddOneElement, which takes a pooled label, stacks it above the previous one,
 * and recomputes the counters. Every second, labels scrolled far enough down are deactivated so
 * they can be reused. Hiding the panel through SetActive(false) clears the queue, the timer and
 * the visible labels.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using MiniJSON;
using GameCore.Data;
using static GameCore.Data.Player;
using GameCore.Tools;

namespace GameCore.UI.PVP_ArmyWar
{
public class UI_PVP_ArmyWarWaitPanel : MonoBehaviour
{
	/// <summary>
	/// Cached instance that the inst getter fills lazily from the main army war UI's waitPanel
	/// field.
	/// </summary>
	public static UI_PVP_ArmyWarWaitPanel instValue;
	public static UI_PVP_ArmyWarWaitPanel inst
	{
		get
		{
			if (instValue == null)
			{ 
				instValue = UI.PVP_ArmyWar.UI_PVP_ArmyWar.Inst.waitPanel;
			}
			return instValue;
		}
	}

	public UILabel labelTimer;

	public GameObject anchor;
	public GameObject prefab;
	public GameObject[] objStatLines = new GameObject[4];
	[System.NonSerialized]
	public List <GameObject> listOfElements = new List<GameObject>();
	/// <summary>
	/// Countdown to the next off-screen cleanup pass; Update reloads it to 1 second each time it
	/// runs out.
	/// </summary>
	private float timerDeactivation = 1;
	/// <summary>
	/// While positive, Update resets the scroll view every frame; OnEnable sets it back to 0.5
	/// seconds.
	/// </summary>
	private float timerSpring = 0.5f;
	/// <summary>
	/// Countdown to the next queued entry being shown; the first runs out after 0.5 seconds and
	/// later ones after 0.8.
	/// </summary>
	private float tAddElement = 0.5f;
	
	public Color colorName;
	public Color colorKill;
	public Color colorLose;

	[HideInInspector]
	public List <ListElement> listElements = new List <ListElement>();
	/// <summary>
	/// Highest log id already queued. -1 means nothing has been queued since the last reset, and
	/// PanelData compares against it to skip old entries.
	/// </summary>
	private int lastElement = -1;
	/// <summary>
	/// Most recently placed label; the next label is positioned above it.
	/// </summary>
	private GameObject lastActiveElement = null;

	private CoolDown cooldawn = new CoolDown();

	#region main

	/// <summary>
	/// Stores the data for the counters, restarts the countdown, and appends only entries newer
	/// than lastElement, in reverse of their parsed order.
	/// </summary>
	public void Set (PanelData data)
	{
		lastPanelData = data;
		cooldawn.cooldown = data.timer;

		int lastLogId = -1;
		for (int i = data.newListElements.Count - 1; i >= 0; i --)
		{
			ListElement le = data.newListElements[i];
			if (le.logId > lastElement)
			{
				if (le.logId > lastLogId)
					lastLogId = le.logId;

				listElements.Add(le);
			}
		}
		// On first show or after a reset, five entries are placed at once instead of waiting for
		// the 0.8 second drip in Update.
		if (!gameObject.activeSelf || lastElement == -1)
		{
			AddOneElement();
			AddOneElement();
			AddOneElement();
			AddOneElement();
			AddOneElement();
		}
		SetActive(true);

		// lastElement only moves forward when a positive id was found, so a response with no new
		// entries keeps the previous value.
		if (lastLogId > 0)
			lastElement = lastLogId;
	}
	/// <summary>
	/// Hidden labels count as free in GetFreeElement, so clearing here returns the whole pool for
	/// reuse.
	/// </summary>
	public void SetNull()
	{
		lastElement = -1;
		cooldawn.cooldown = 0;
		listElements.Clear();
		foreach (GameObject obj in listOfElements)
		{
			GeneralPrefs.SetObjActive(obj, false);
		}
	}
	/// <summary>
	/// Showing the panel hides the history panel; hiding it resets all log state through SetNull.
	/// </summary>
	public void SetActive(bool isActive)
	{
		GeneralPrefs.SetObjActive(gameObject, isActive);
		if (!isActive)
		{
			SetNull();
		}
		else
		{
			GeneralPrefs.SetObjActive(UI.PVP_ArmyWar.UI_PVP_ArmyWar.Inst.historyPanel.gameObject, false);
		}
	}

	#endregion

	/// <summary>
	/// Parses one server response. Army ids are 1-based in the data and stored 0-based, so "id": 3
	/// fills index 2 of the four-slot arrays.
	/// </summary>
	public class PanelData
	{
		public int timer;
		public List <ListElement> newListElements = new List<ListElement>();
		public int[] aliveCount = new int[4];
		public int[] deadCount = new int[4];

		public PanelData (JSONObject response)
		{
			timer = response.DefGetInt("timeFightLeft", 0);

			if (response.ContainsKey("commands"))
			{
				MiniJSON.JSONArray listCommands = response.GetArray("commands");
				if (listCommands.Length > 0)
				{
					foreach (object com in listCommands)
					{
						JSONObject commandObj = new JSONObject(com);
						int id = commandObj.DefGetInt("id", 1) - 1;
						aliveCount[id] = commandObj.DefGetInt("aliveUserCount", 0);
						deadCount[id] = commandObj.DefGetInt("deadUserCount", 0);
					}
				}
			}

			if (response.ContainsKey("log"))
			{
				MiniJSON.JSONArray list = response.GetArray("log");
				if (list.Length > 0)
				{
                    foreach (object o in list)
					{
						ListElement le = new ListElement(new JSONObject(o));
						// This reads lastElement through the panel singleton, so building
						// PanelData requires the panel to be reachable. Only event types 11 and 28
						// are kept.
						if (le.logId > UI_PVP_ArmyWarWaitPanel.inst.lastElement)
						{
							switch (le.type)
							{
							case 11:
							case 28:
								newListElements.Add(le);
								break;
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// One log entry. armyId is 0-based and comes from "from", except for type 11, where it comes
	/// from "val". Line breaks are stripped from both names.
	/// </summary>
	public class ListElement
	{
		public int logId = 0;
		public int type = 0;
		public string Name_1 = string.Empty;
		public string Name_2 = string.Empty;
		public int armyId = 0;

		public ListElement (JSONObject response)
		{
			logId = response.DefGetInt("id", 0);
			type = response.DefGetInt("event", 0);
			armyId = response.DefGetInt("from", 1) - 1;
			if (type == 11)
				armyId = response.DefGetInt ("val", 1) - 1;
			Name_1 = response.DefGetString("from_name", string.Empty).Replace("\n", string.Empty);
			Name_2 = response.DefGetString("to_name", string.Empty).Replace("\n", string.Empty); 
		}
	}
	#region AWSM
	private bool isAwaked = false;
	/// <summary>
	/// The isAwaked guard makes repeated calls do nothing. Stat line i gets the crest and name of
	/// army index i, which matches armyId.
	/// </summary>
	void Awake ()
	{
		if (isAwaked)
			return;
		isAwaked = true;

		for (int i = 0; i < 4; i ++)
		{
			objStatLines[i].transform.Find("Gerb").GetComponent<UI2DSprite>().sprite2D = UI.PVP_ArmyWar.UI_PVP_ArmyWar.Inst.SprSmallGerbs[i];
			objStatLines[i].transform.Find("Name").GetComponent<UILabel>().text = UI.PVP_ArmyWar.UI_PVP_ArmyWar.GetArmyName(i, false, false);
		}
	}
	void OnEnable()
	{
		timerSpring = .5f;
	}
	void OnDisable()
	{
		GeneralPrefs.SetObjActive(gameObject, false);
	}
	#endregion

	#region update
	void Update ()
	{

		// The timer label is rebuilt every frame from the cooldown's current text.
		UpdateTimer();

		// tAddElement is reloaded to 0.8 each time it runs out, so it stays positive and one entry
		// is shown every 0.8 seconds for as long as the panel updates.
		if (tAddElement > 0)
		{
			tAddElement -= Time.deltaTime;
			if(tAddElement <= 0)
			{
				tAddElement = 0.8f;
				AddOneElement();
			}
		}
		if (timerSpring > 0)
		{
			timerSpring -= Time.deltaTime;
			anchor.transform.parent.GetComponent<UIScrollView>().ResetPosition();
		}
		if (timerDeactivation > 0)
		{
			timerDeactivation -= Time.deltaTime;
			if (timerDeactivation <= 0)
			{
				timerDeactivation = 1;
				foreach (GameObject element in listOfElements)
				{
					// A label counts as off-screen when its y plus the scroll content's y is below
					// -1100; hiding it returns it to the pool.
					if (element.transform.localPosition.y+anchor.transform.parent.localPosition.y < -1100)
					{
						GeneralPrefs.SetObjActive(element, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the oldest queued entry and trims the backlog. Above 30 entries the queue is cut to
	/// 30, then one more is dropped above 20 and another above 10. For example, 25 queued becomes
	/// 24, then 23, then 22 once the shown entry is removed. With 5 queued it simply drops to 4.
	/// The counters are refreshed even when nothing is queued.
	/// </summary>
	void AddOneElement ()
	{
		if (listElements.Count > 0)
		{

			if (listElements.Count > 30)
			{
				while (listElements.Count > 30)
					listElements.RemoveAt(0);
			}
			if (listElements.Count > 20)
			{
				listElements.RemoveAt(0);
			}
			if (listElements.Count > 10)
			{
				listElements.RemoveAt(0);
			}


			GameObject newObj = InitElementObject(GetFreeElement(), listElements[0]);
			newObj.transform.localScale = Vector3.one;
			// The label's text layout is refreshed before its height and width are read for
			// placement.
			newObj.GetComponent<UILabel>().UpdateNGUIText();
			// Labels stack upward with a gap of 10. If the previous label sits at y 50 and the new
			// one is 30 high, the new one goes to y 90, then shifts left by half its width.
			if (lastActiveElement == null)
				newObj.transform.localPosition = Vector3.up*(10+newObj.GetComponent<UILabel>().height);
			else
				newObj.transform.localPosition = Vector3.up*(lastActiveElement.transform.localPosition.y+10+newObj.GetComponent<UILabel>().height);
			newObj.transform.localPosition -= Vector3.right*(newObj.GetComponent<UILabel>().width*0.5f);
			lastActiveElement = newObj;

			listElements.RemoveAt(0);
		}
		UpdateAliveCount();
	}

	/// <summary>
	/// Returns the first inactive pooled label, or creates one under the anchor when all of them
	/// are in use.
	/// </summary>
	GameObject GetFreeElement()
	{
		foreach (GameObject element in listOfElements)
		{
			if (!element.activeSelf)
			{
				return element;
			}
		}
		listOfElements.Add(NGUITools.AddChild(anchor, prefab));
		return listOfElements[listOfElements.Count-1];
	}

	private PanelData lastPanelData = null;
	/// <summary>
	/// Type 11 shows a kill line and type 28 shows an army-out line with that army's crest. Any
	/// other type falls back to plain names and the type number. Child 0, the crest, is visible
	/// only for type 28.
	/// </summary>
	GameObject InitElementObject(GameObject obj, ListElement le)
	{
		if (le.type == 11)
		{
			obj.GetComponent<UILabel>().text = string.Format(ScriptLocalization.Get("fight.tornament.log.kill"),
			                                                 StringTools.GetColorHash(colorName) + le.Name_1 + StringTools.GetColorHash(colorKill),
			                                                 StringTools.GetColorHash(colorName) + le.Name_2);
		}
		else if (le.type == 28)
		{
			obj.transform.GetChild (0).GetComponent<UI2DSprite> ().sprite2D = 
				UI.PVP_ArmyWar.UI_PVP_ArmyWar.Inst.SprSmallGerbs[le.armyId];
			obj.GetComponent<UILabel>().text = StringTools.GetColorHash(colorLose) + "     " + string.Format(ScriptLocalization.Get("Выбыл клан"),
			                                                                                                 StringTools.GetColorHash(colorName) + le.Name_2 + StringTools.GetColorHash(colorLose));
		}
		else
			obj.GetComponent<UILabel>().text = le.Name_1 +" ___ "+ le.Name_2 +" = "+
				le.type.ToString();

		GeneralPrefs.SetObjActive(obj.transform.GetChild(0), le.type == 28);
		obj.SetActive(true);

		return obj;
	}

	void UpdateTimer ()
	{
		labelTimer.text = string.Format(ScriptLocalization.Get("fight.tornament.timeLeft"), cooldawn.textValue);
	}
	/// <summary>
	/// Starts from the server counts, then undoes each type 11 entry still waiting in the queue. If
	/// the server reports 10 alive and 5 dead for an army with two queued kills, the panel shows 12
	/// and 3, so the counters match only what has been displayed.
	/// </summary>
	void UpdateAliveCount()
	{
		if (lastPanelData == null)
			return;

		int[] intAlive = new int[4];
		int[] intDead = new int[4];
		for (int i = 0; i < 4; i ++)
		{
			intAlive[i] = lastPanelData.aliveCount[i];
			intDead[i] = lastPanelData.deadCount[i];
		}

		foreach (ListElement le in listElements)
		{
			if (le.type == 11)
			{
				intAlive[le.armyId] ++;
				intDead[le.armyId] --;
			}
		}
		for (int i = 0; i < 4; i ++)
		{
			objStatLines[i].transform.Find("Helmet/L").GetComponent<UILabel>().text = intAlive[i].ToString();
			objStatLines[i].transform.Find("Skull/L").GetComponent<UILabel>().text = intDead[i].ToString();
		}
	}
	#endregion
}


}
