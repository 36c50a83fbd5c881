/*
 * Tells a short tap from a long press on an NGUI object. OnPress starts a 0.25 second timer and
 * has CheckPressAction record which touch lies over the object. Update then follows that finger
 * and cancels tracking if it lifts, drifts more than 20 units or itemTag is empty. While tracked,
 * the timer counts down, and after it expires the tooltip for itemTag is shown. Releasing before
 * expiry fires onClick.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;

namespace EvnoNor
{
	public class GalvaroLongPress : MonoBehaviour {
		private const float longPressTimerValue = 0.25f;
		private const float maxDivPressPosition = 20f;
		private float timer;
		private int fingerId=-1;
		private Vector3 pressFingerPosition = Vector3.zero;
		/// <summary>
		/// 75% of the larger collider side; a 100 by 40 collider gives 75. A BoxCollider must be
		/// attached.
		/// </summary>
		private float pressDistance { get { return Mathf.Max(this.GetComponent<BoxCollider>().size.x, this.GetComponent<BoxCollider>().size.y)*0.75f; } }
		private bool isPressedStatus;
		public string itemTag = string.Empty;
		
		public List<EventDelegate> onClick = new List<EventDelegate>();
		
		void OnPress(bool isPressed)
		{
			if(isPressed){
				isPressedStatus=true;
				timer = longPressTimerValue;
				CheckPressAction();
			}
			else{
				// The timer only counts down while a finger is tracked, so a press that matched no
				// touch always fires onClick on release.
				if(timer>0) EventDelegate.Execute(onClick);
				isPressedStatus=false;
			}
		}

		private void CheckPressAction()
		{
			if (string.IsNullOrEmpty(itemTag))
				return;
			
			if (Input.touchCount <= 0)
				return;

			for (int id = 0; id < Input.touchCount; id++)
			{
				Touch item = Input.GetTouch(id);
				// The object's position is summed up to the first camera's transform to match the
				// UI space of the touch; when several touches are close enough, the last one
				// checked wins.
				if (Vector3.Distance(GalvaroComonTool.GetTouchPosition(item.position), GalvaroComonTool.GetRelativeLocalPosition(this.transform, Camera.allCameras[0].transform)) <= pressDistance)
				{
					fingerId = item.fingerId;
					pressFingerPosition = GalvaroComonTool.GetTouchPosition(item.position);
				}
			}
		}
		
		void Update()
		{
			Vector3 fingerPos = Vector3.zero;
			
			// -2 follows mouse button 0 instead of a touch; -1 means no finger is tracked.
			if (fingerId == -2)
			{
				if (Input.GetMouseButton(0)){
					fingerPos = GalvaroComonTool.GetTouchPosition(Input.mousePosition);
				}
				else fingerId = -1;
			}
			else if (fingerId >= 0)
			{
				bool itemCheck = false;
				if (Input.touchCount > 0){
					for (int id = 0; id < Input.touchCount; id++)
					{
						Touch item = Input.GetTouch(id);
						if (item.fingerId == fingerId)
						{
							itemCheck = true;
							fingerPos = GalvaroComonTool.GetTouchPosition(item.position);
							break;
						}
					}
				}
				if (!itemCheck)
					fingerId = -1;
			}
			
			if (fingerId != -1) {
				// Drift is measured from where the press was recorded, not from the previous
				// frame.
				if(Vector3.Distance(fingerPos, pressFingerPosition) > maxDivPressPosition) fingerId = -1;

				if (string.IsNullOrEmpty(itemTag))
					fingerId = -1;
			}
			
			if(fingerId!=-1 && isPressedStatus){
				if(timer>0) timer-=Time.deltaTime;
				else
				{
					// The timer is not reset here, so Init is called again every frame until the
					// finger lifts or drifts away.
					UITooltipButton.Init(itemTag, pressFingerPosition);
				}
			}
		}
		
		void OnDisable()
		{
		}
	}
}
