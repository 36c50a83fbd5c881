/*
 * Types a string into an NGUI label one character at a time. SetText resets the label and starts
 * writing, and Update appends the next character whenever 1 / charsPerSecond seconds have passed.
 * StopWriting and OnDisable end the typing early by blanking the label, while FinishWriting shows
 * the full text.
 */
using UnityEngine;

public class FENNOVO_TypeWriter : MonoBehaviour {
	public UILabel label;
	
	int curPos;
	string txt = string.Empty;
	public bool isWriting; 	float lastTimeWrite;
	public float charsPerSecond = 30f;
	
	public bool isClearOnDisable = true;
	
	public void SetText (string newText) {
		if (label == null) {
			label = GetComponent<UILabel>();
		}
		if (label == null) {
			return;
		}
		
		txt = newText;
		curPos = 0;
		isWriting = true;
		label.text = string.Empty;
	}
	
	public void StopWriting () {
		if (label == null) {
			return;
		}
		isWriting = false;
		label.text = string.Empty;
	}
	
	public void FinishWriting () {
		if (label == null) {
			return;
		}
		isWriting = false;
		label.text = txt;
	}
	
	void OnDisable () {
		if (label == null) {
			return;
		}
		if (isClearOnDisable || isWriting) {
			isWriting = false;
			label.text = string.Empty;
		}
	}
	
	void Update () {
		if (isWriting) {
			// At most one character is added per frame, so at 30 per second each step waits about
			// 0.033 s, and a slow frame rate types slower.
			if (Time.time - lastTimeWrite >= 1f / charsPerSecond) {
				if (curPos >= txt.Length) {
					isWriting = false;
				}
				else {
					lastTimeWrite = Time.time;
					label.text += txt[curPos];
					curPos ++;
				}
			}
		}
	}
}
