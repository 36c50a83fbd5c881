/*
 * Queues log messages and shows them one at a time on a fixed ring of label objects: each new line
 * enters at the first recorded position while the older lines slide one position along. Update
 * takes one queued message every 0.1 s and hands it to AddMessageObject. AddMessageObject writes
 * the message into the label at V_current_pose, retargets every label's position tween and steps
 * V_current_pose backward around the ring. Force drains the whole queue at once, and Save and Load
 * keep one snapshot of every label's text and color.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

using GameCore.Tools;
using GameCore.Common;

using GameCore.Data;

namespace FENNOVO {
public class FENNOVO_log_list_3 : MonoBehaviour {
	/// <summary>
	/// Ring index of the label that receives the next message; it moves down by one per message and
	/// wraps from 0 to the last index.
	/// </summary>
	private int V_current_pose;
	/// <summary>
	/// Time.time after which Update may show the next queued message.
	/// </summary>
	private float V_move_time;
	
	public class LogMessage {
		public string text;
		/// <summary>
		/// Negative means white; otherwise it is an index into C_colors, so it must be below
		/// C_colors.Length.
		/// </summary>
		public int C_num = -1;
	}
	
	public GameObject[] M_messages = new GameObject[5];
	
	/// <summary>
	/// Rest position of each label, captured once in Awake; index 0 is where a new line starts.
	/// </summary>
	private Vector3[] V3_poses = new Vector3[1];
	private List<LogMessage> L_str = new List<LogMessage>();
	
	public Color[] C_colors = new Color[3];
	
	private string[] strSaved = new string[1];
	private Color[] colorSaved = new Color[1];
	
	private const float duration = 0.1f;

	private void Awake () {
		// The position and snapshot arrays must match the label count before ResetMessageObject
		// and StartAnimation index them.
		System.Array.Resize(ref V3_poses, M_messages.Length);
		System.Array.Resize(ref strSaved, M_messages.Length);
		System.Array.Resize(ref colorSaved, M_messages.Length);

		for (int i = 0; i < M_messages.Length; i ++) {
			ResetMessageObject(i, true);
		}
	}
	
	private void Update () {
		if (L_str.Count > 0 && Time.time > V_move_time) {
			V_move_time = Time.time + duration;
			AddMessageObject();
		}
	}
	
	private void AddMessageObject () {
		M_messages[V_current_pose].GetComponent<UILabel>().text = L_str[0].text;
		if (L_str[0].C_num < 0) { 
			M_messages[V_current_pose].GetComponent<UILabel>().color = Color.white; 
		}
		else {
			M_messages[V_current_pose].GetComponent<UILabel>().color = C_colors[L_str[0].C_num];
		}
		
		// The label at ring slot V_current_pose + i moves from position i to i + 1. With five
		// labels and V_current_pose 0, slot 0 goes 0→1 and slot 3 goes 3→4, while slot 4 is parked
		// at position 0 to take the next message.
		for (int i = 0; i < M_messages.Length; i ++) {
			StartAnimation(V_current_pose + i, i);
		}
		
		// After this step, V_current_pose + 1 is the label just written, which scales in, and the
		// label after it scales back out; when that would run past the end, slot 0 is used.
		V_current_pose --;
		
		M_messages[V_current_pose + 1].GetComponent<TweenScale>().PlayForward();

		if (V_current_pose + 2 < M_messages.Length) {
			M_messages[V_current_pose + 2].GetComponent<TweenScale>().PlayReverse();
		}
		else {
			M_messages[0].GetComponent<TweenScale>().PlayReverse();
		}

		// Wraps -1 to the last slot, so with five labels the write order is 0, 4, 3, 2, 1, 0.
		if (V_current_pose < 0) {
			V_current_pose = M_messages.Length - 1;
		}

		L_str.RemoveAt(0);
	}

	public void AddMessage (string txt, int col_num) {
		Debug.LogError("Add message: " + txt);
		LogMessage lm = new LogMessage();
		lm.text = txt;
		lm.C_num = col_num;
		L_str.Add(lm);
	}
	public void ClearMessages () {
		ClearMessagesList(0);

		for (int i = 0; i < M_messages.Length; i ++) {
			ResetMessageObject(i);
		}
	}
	/// <summary>
	/// A countLeft of zero or less empties the queue. Otherwise, with entries a, b, c, d, e and
	/// countLeft 3, RemoveRange(2, 2) drops c and d and leaves a, b, e; a queue already at or below
	/// countLeft is left alone.
	/// </summary>
	public void ClearMessagesList (int countLeft) {
		if (countLeft <= 0) {
			L_str.Clear();
		} else if (L_str.Count > countLeft) {
			L_str.RemoveRange(countLeft - 1, L_str.Count - countLeft);
		}
	}
	
	public void Save () {
		for (int i = 0; i < M_messages.Length; i ++) {
			strSaved[i] = M_messages[i].GetComponent<UILabel>().text;
			colorSaved[i] = M_messages[i].GetComponent<UILabel>().color;
		}
	}
	public void Load () {
		for (int i = 0; i < M_messages.Length; i ++) {
			M_messages[i].GetComponent<UILabel>().text = strSaved[i];
			M_messages[i].GetComponent<UILabel>().color = colorSaved[i];
		}
	}

	public void Force () {
		// count is taken once because each AddMessageObject removes the queue head; testing
		// L_str.Count on each pass would stop after about half.
		for (int i = 0, count = L_str.Count; i < count; i ++) {
			AddMessageObject();
		}

		for (int i = 0; i < M_messages.Length; i ++) {
			FinishAnimation(i);
		}
	}
	
	private void ResetMessageObject (int pos) {
		ResetMessageObject(pos, false);
	}
	/// <summary>
	/// firstTime is set only from Awake, where it records the label's rest position and the tween
	/// duration; later resets skip this so the stored positions are not replaced by wherever a
	/// label currently sits.
	/// </summary>
	private void ResetMessageObject (int pos, bool firstTime) {
		var temp = NGUITools.AddMissingComponent<TweenPosition>(M_messages[pos]);
		temp.enabled = false;
		M_messages[pos].GetComponent<UILabel>().text = string.Empty;

		if (firstTime) {
			V3_poses[pos] = M_messages[pos].transform.localPosition;
			temp.duration = duration;
		}
	}
	
	private void StartAnimation (int num, int pos) {
		// num is at most V_current_pose + Length - 1, which is below twice the length, so one
		// subtraction wraps it.
		if (num >= M_messages.Length) {
			num -= M_messages.Length;
		}

		var tween = M_messages[num].GetComponent<TweenPosition>();

		if (pos < M_messages.Length - 1) {
			tween.from = V3_poses[pos];
			tween.to = V3_poses[pos + 1];
			GeneralPrefs.SetTweensToNull(true, tween);
			tween.PlayForward();
		}
		else {
			// The last ring slot is not played; its tween is set to start and end at position 0.
			tween.from = V3_poses[0];
			tween.to = V3_poses[0];
			GeneralPrefs.SetTweensToNull(true, tween);
		}
	}

	private void FinishAnimation (int num) {
		if (num >= M_messages.Length) {
			num -= M_messages.Length;
		}

		var tween = M_messages[num].GetComponent<TweenPosition>();
		GeneralPrefs.SetTweensToNull(false, tween);
	}
	
	/// <summary>
	/// Counts only messages still queued, not those already shown.
	/// </summary>
	public int NumberOfSameLogs (string txt) {
		int n = 0;
		foreach (var l in L_str) {
			if (l.text == txt) {
				n ++;
			}
		}
		return n;
	}
}
}
