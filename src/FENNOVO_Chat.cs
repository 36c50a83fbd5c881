/*
 * Declares the storage and settings for a chat message list: a fixed array of Elements records
 * linked to each other through previous and next IDs, the refresh periods, and NGUI delegate lists
 * for first-message, top and bottom updates. Start and Update have empty bodies.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FENNOVO_Chat : MonoBehaviour {

    /// <summary>
    /// One message slot: its own ID, the IDs of its neighbours in the list, a validity time and
    /// string parameters.
    /// </summary>
    public class Elements
    {
        public Dictionary<string, string> dictParams = new Dictionary<string, string>();

        public int ID;
        public int ID_prev;
        public int ID_next;

        public float V_time_valid;
    }


    /// <summary>
    /// Sized by the constant arrayMax (100). Each slot stays null until an Elements instance is
    /// assigned to it.
    /// </summary>
    Elements[] elementsArray = new Elements[arrayMax];

    const int arrayMax = 100;
    public int minID;

    // поиск сообщений
    public float updateTimeout = 1;                 // период обновления сообщений
    public float renewTimeout = 2;                  // чащиваем обновлением

    [NonSerialized]
    public List<EventDelegate> onWaitFirstMessages = new List<EventDelegate>();
    [NonSerialized]
    public List<EventDelegate> onTopUpdate = new List<EventDelegate>();
    [NonSerialized]
    public List<EventDelegate> onBottomUpdate = new List<EventDelegate>();


    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
