/*
 * Each queued message is written into the label at V_current_pose, every position tween is
 * retargeted, and the index steps backward around the ring once per duration (0.5 s by default).
 * The instance with isInst set becomes Inst in Awake, so the last one to wake wins, and the static
 * Colisey methods act only while Inst is set. memoryData is static, so it outlives any one
 * instance. It keeps one snapshot of all label texts per bType string: Save writes the snapshot
 * and blanks the labels, Load restores them, and Clear empties both.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Data;

/// <summary>
/// Same ring log as FENNOVO_log_list, with a static instance and per-key saved text.
/// </summary>
public class FENNOVO_log_list_2 : MonoBehaviour {
	public static FENNOVO_log_list_2 Inst;
	public bool isInst;
	
	/// <summary>
	/// Ring index of the label that receives the next message; it counts down and wraps to the last
	/// slot.
	/// </summary>
	private int V_current_pose;
	private float V_move_time;
	
	public class LogMessage {
		public string text;
		public int C_num = -1;
	}
	
	public GameObject[] M_messages = new GameObject[5];
	public float duration = 0.5f;
	
	/// <summary>
	/// Rest positions captured in Awake; index 0 is where a new line appears.
	/// </summary>
	private Vector3[] V3_poses = new Vector3[1];
	private List<LogMessage> L_str = new List<LogMessage>();
	
	public Color[] C_colors = new Color[3];
	
	private void Awake () {
		if (isInst) {
			Inst = this;
		}
		
		System.Array.Resize(ref V3_poses, M_messages.Length);
		
		
		Debug.Log("CLEAR ON AWAKE");
		
		for (int i = 0; i < M_messages.Length; i ++) {
			V3_poses[i] = M_messages[i].transform.localPosition;
			
			var temp = NGUITools.AddMissingComponent<TweenPosition>(M_messages[i]);
			temp.enabled = false;
			temp.duration = duration;
			
			M_messages[i].GetComponent<UILabel>().text = string.Empty;
		}
	}
	
	private void Update () {
		if (L_str.Count > 0 && Time.time > V_move_time) {
			// Spacing is duration alone, which matches the tween length as long as duration is not
			// changed after Awake.
			V_move_time = Time.time + duration;
			
			M_messages[V_current_pose].GetComponent<UILabel>().text = L_str[0].text;
			if (L_str[0].C_num < 0) { M_messages[V_current_pose].GetComponent<UILabel>().color = Color.white; }
			else { M_messages[V_current_pose].GetComponent<UILabel>().color = C_colors[L_str[0].C_num]; }
			
			for (int i = 0; i < M_messages.Length; i ++) {
				StartAnimation(V_current_pose + i, i);
			}
			
			V_current_pose --;
			
			// The label just written scales in and the one written before it scales out; slot 0 is
			// used when that label would be past the end.
			M_messages[V_current_pose + 1].GetComponent<TweenScale>().PlayForward();
			
			if (V_current_pose + 2 < M_messages.Length) {
				M_messages[V_current_pose + 2].GetComponent<TweenScale>().PlayReverse();
			}
			else {
				M_messages[0].GetComponent<TweenScale>().PlayReverse();
			}
			
			if (V_current_pose < 0) {
				V_current_pose = M_messages.Length - 1;
			}
			
			
			L_str.RemoveAt(0);
		}
	}
	
	private void StartAnimation (int num, int pos) {
		// num stays below twice the length, so one subtraction wraps it; the last ring offset is
		// parked at position 0 without playing.
		if (num >= M_messages.Length) {
			num -= M_messages.Length;
		}
		if (pos < M_messages.Length - 1) {
			M_messages[num].GetComponent<TweenPosition>().from = V3_poses[pos];
			M_messages[num].GetComponent<TweenPosition>().to = V3_poses[pos + 1];
			GeneralPrefs.SetTweensToNull(true, M_messages[num].GetComponent<TweenPosition>());
			M_messages[num].GetComponent<TweenPosition>().PlayForward();
			
		}
		else {
			M_messages[num].GetComponent<TweenPosition>().from = V3_poses[0];
			M_messages[num].GetComponent<TweenPosition>().to = V3_poses[0];
			GeneralPrefs.SetTweensToNull(true, M_messages[num].GetComponent<TweenPosition>());
		}
	}
	
	/// <summary>
	/// Counts only queued messages, not those on screen.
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
	
	public void AddMessage (string txt, int col_num) {
		LogMessage lm = new LogMessage();
		lm.text = txt;
		lm.C_num = col_num;
		L_str.Add(lm);
	}
	
	public void ClearMessages () {
		Debug.Log("CLEAR ALL MESSAGES");
		for (int i = 0; i < M_messages.Length; i ++) {
			M_messages[i].GetComponent<UILabel>().text = string.Empty;
		}
	}
	
	
	/// <summary>
	/// Keyed by bType; each value holds the label texts joined with '#', one part per label.
	/// </summary>
	static Dictionary<string, string> memoryData = new Dictionary<string, string>();
	/// <summary>
	/// The key is created even when Inst is null, but the stored text and the labels are cleared
	/// only through Inst.
	/// </summary>
	public static void ClearMemoryColisey (string bType) {
		CheckMemoryKey(bType);
		
		Debug.Log("ОЧИСТКА ПАМЯТИ");
		
		if (Inst != null) {
			Debug.Log("CLEAR ALL WITH MEMORY " + bType);
			memoryData[bType] = string.Empty;
			for (int i = 0; i < Inst.M_messages.Length; i ++) {
				Inst.M_messages[i].GetComponent<UILabel>().text = string.Empty;
			}
		}
	}
	
	public static void SaveMemoryColisey (string bType) {
		CheckMemoryKey(bType);
		
		if (Inst != null) {
			memoryData[bType] = string.Empty;
			
			for (int i = 0; i < Inst.M_messages.Length; i ++) {
				// Separators go only between texts, so five labels 'a', '', 'b', '', '' are stored
				// as 'a##b##', which splits back into five parts.
				if (i > 0) {
					memoryData[bType] += "#";
				}
				memoryData[bType] += Inst.M_messages[i].GetComponent<UILabel>().text;
				Inst.M_messages[i].GetComponent<UILabel>().text = string.Empty;
			}
		}
	}
	
	public static void LoadMemoryColisey (string bType) {
		CheckMemoryKey(bType);
		
		if (Inst != null) {
			string[] temp = memoryData[bType].Split('#');
			// If the part count differs from the label count, every label is blanked. An unused
			// key holds the empty string, which splits into one part, and a text containing '#'
			// adds extra parts.
			if (temp.Length == Inst.M_messages.Length) {
			for (int i = 0; i < Inst.M_messages.Length; i ++) {
					Inst.M_messages[i].GetComponent<UILabel>().text = temp[i];
				}
			}
			else {
				for (int i = 0; i < Inst.M_messages.Length; i ++) {
					Inst.M_messages[i].GetComponent<UILabel>().text = string.Empty;
				}
			}
		}
	}
	
	/// <summary>
	/// Lets the Save, Load and Clear methods index memoryData without a missing-key check.
	/// </summary>
	private static void CheckMemoryKey (string key) {
		if (!memoryData.ContainsKey(key)) {
			memoryData.Add(key, string.Empty);
		}
	}
}
