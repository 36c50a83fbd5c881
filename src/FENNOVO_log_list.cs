/*
 * Queues log messages and shows them one at a time on a ring of labels: each new line takes the
 * first recorded position and every older line slides one position along. Awake records each
 * label's rest position and adds a disabled TweenPosition that uses duration. Update takes the
 * queue head once duration plus 0.5 s has passed (1 s by default) and writes it into the label at
 * V_current_pose. It then retargets every position tween through StartAnimation and steps
 * V_current_pose backward around the ring.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Data;

public class FENNOVO_log_list : MonoBehaviour {
	private int V_current_pose;
	private float V_move_time;
	
	public class LogMessage {
		public string text;
		public int C_num = -1;
	}
	
	public GameObject[] M_messages = new GameObject[5];
	/// <summary>
	/// Read in Awake for the tween length and in Update for the spacing, so a later change alters
	/// only the spacing.
	/// </summary>
	public float duration = 0.5f;
	
	private Vector3[] V3_poses = new Vector3[1];
	private List<LogMessage> L_str = new List<LogMessage>();
	
	public Color[] C_colors = new Color[3];
	
	private void Awake () {
		System.Array.Resize(ref V3_poses, M_messages.Length);
		
		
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
			V_move_time = Time.time + duration + 0.5f;
			
			M_messages[V_current_pose].GetComponent<UILabel>().text = L_str[0].text;
			// A negative C_num means white; other values index C_colors.
			if (L_str[0].C_num < 0) { M_messages[V_current_pose].GetComponent<UILabel>().color = Color.white; }
			else { M_messages[V_current_pose].GetComponent<UILabel>().color = C_colors[L_str[0].C_num]; }
			
			for (int i = 0; i < M_messages.Length; i ++) {
				StartAnimation(V_current_pose + i, i);
			}
			
			V_current_pose --;
			
			// After the step, V_current_pose + 1 is the label just written, which scales in, while
			// the label written before it scales out; at the end of the array that label is slot
			// 0.
			M_messages[V_current_pose + 1].GetComponent<TweenScale>().PlayForward();
			
			if (V_current_pose + 2 < M_messages.Length) {
				M_messages[V_current_pose + 2].GetComponent<TweenScale>().PlayReverse();
			}
			else {
				M_messages[0].GetComponent<TweenScale>().PlayReverse();
			}
			
			// Wraps -1 to the last slot, so with five labels the write order is 0, 4, 3, 2, 1.
			if (V_current_pose < 0) {
				V_current_pose = M_messages.Length - 1;
			}
			
			
			L_str.RemoveAt(0);
		}
	}
	
	private void StartAnimation (int num, int pos) {
		// num is below twice the length, so one subtraction wraps it. The label at ring offset pos
		// moves from position pos to pos + 1, except the last, which waits at position 0 for the
		// next message.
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
	
	public void AddMessage (string txt, int col_num) {
		LogMessage lm = new LogMessage();
		lm.text = txt;
		lm.C_num = col_num;
		L_str.Add(lm);
	}
	
	/// <summary>
	/// Only blanks the labels; messages still queued keep appearing.
	/// </summary>
	public void ClearMessages () {
		for (int i = 0; i < M_messages.Length; i ++) {
			M_messages[i].GetComponent<UILabel>().text = string.Empty;
		}
	}
}
