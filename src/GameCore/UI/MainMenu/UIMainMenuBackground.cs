/*
 * Rotates a background object about its X axis in response to vertical drags, with a soft limit
 * and momentum. OnPress and OnDrag track the press and record the strongest drag step as momentum.
 * Update decays that momentum, keeps applying it after release and springs the angle back inside
 * [minAngle, maxAngle]. Every change goes through SetRotation, which takes a step rather than an
 * absolute angle, damps movement past the range and writes currentAngle to the rotator.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.UI;
using GameCore.Tools;
using GameCore.Net;
using I2.Loc;
using GameCore.UI.CommonPanel;

namespace GameCore.UI.MainMenu
{
	public class UIMainMenuBackground : MonoBehaviour {


		public GameObject BackgroundRotator;
		public GameObject RootObject;
		public float minAngle;
		public float maxAngle;
		public float startAngle;
		public float speed = 1f;
		private float currentAngle;
		
		
		private bool isDrag;
		private float DragSpeed;
		public float DragSpeed_stopper = 0.96f;
		public float DragSpeed_min_limit = 1f;
		public float Drag_overDrag = 30f;
		
		private void OnEnable()
		{
			isDrag = false;
			
			if(!RootObject.activeSelf) RootObject.SetActive(true);

			SetRotation(startAngle);

		}

		void OnDisable ()
		{
			if(RootObject != null && RootObject.activeSelf) RootObject.SetActive(false);
		}
		
		private void OnPress(bool isDown)
		{
			
			if(isDown)
			{
				isDrag = true;
				
				DragSpeed = 0;
				
			}
			else
			{
				isDrag = false;
				
				if(Mathf.Abs(DragSpeed) < DragSpeed_min_limit)
				{
					
					DragSpeed = 0;
					
				}
				else
				{
					
					// A release above the threshold becomes a fling: the strongest recorded step
					// is quadrupled and then decays in Update.
					DragSpeed *= 4f;
					
				}
				
			}
		}
		
		private void OnDrag(Vector2 delta)
		{
			
			float prevAngle = currentAngle;
			
			if(isDrag) SetRotation(delta.y);
			
			
			
			float dragSpeed = prevAngle-currentAngle;


			
			// A step against the stored direction replaces the momentum at once. A step in the
			// same direction replaces it only if it is larger, so the momentum holds the strongest
			// recent step.
			if(dragSpeed*DragSpeed < 0)
			{
				
				DragSpeed = dragSpeed;
				
			}
			else if(Mathf.Abs(dragSpeed) > Mathf.Abs(DragSpeed))
			{
				
				DragSpeed = dragSpeed;
				
			}
			
			
		}
		
		void Update () {
			
			// Applied every frame, so with 0.96 the momentum falls to about 0.96^60 ≈ 0.09 of its
			// value after 60 frames.
			DragSpeed *= DragSpeed_stopper;
			
			
			if(DragSpeed != 0 && !isDrag) SetRotation(DragSpeed);
			if(!isDrag)
			{
				
				if(currentAngle < minAngle)
				{
					// A negative step raises the angle by (minAngle - currentAngle) * speed, which
					// with speed 1 lands exactly on minAngle.
					SetRotation(currentAngle-minAngle);
				}
				if(currentAngle > maxAngle)
				{
					SetRotation(currentAngle-maxAngle);
				}
				
			}
			
		}
		
		void SetRotation (float drag_speed) {
			
			float prevAngle = currentAngle;
			if(drag_speed > 0)
			{
				currentAngle -= drag_speed * speed;
				if(currentAngle < minAngle) 
				{
					if(prevAngle > minAngle) prevAngle = minAngle;
					
					// Rubber-band damping: with minAngle 0, Drag_overDrag 30, prevAngle 0 and a
					// step of 6, stap is 0.8 and koef is 3.24, so the angle reaches only about
					// -1.85 instead of -6.
					float stap = 4*(minAngle-currentAngle)/Drag_overDrag;
					float koef = Mathf.Pow(1+stap, 2);
					
					
					currentAngle = prevAngle + (currentAngle - prevAngle) * (1/koef);
					
					if(currentAngle < minAngle-Drag_overDrag)
					{
						
						currentAngle = minAngle-Drag_overDrag;
						
					}
					
				}
			}
			else if(drag_speed < 0)
			{
				currentAngle -= drag_speed * speed;
				if(currentAngle > maxAngle) 
				{
					if(prevAngle < maxAngle) prevAngle = maxAngle;
					
					float stap = 4*(currentAngle-maxAngle)/Drag_overDrag;
					float koef = Mathf.Pow(1+stap, 2);
					
					currentAngle = prevAngle + (currentAngle - prevAngle) * (1/koef);
					
					if(currentAngle > maxAngle+Drag_overDrag)
					{
						
						currentAngle = (maxAngle+Drag_overDrag);
						
					}
					
				}
			}
			
			Quaternion CurrentRotation = BackgroundRotator.transform.localRotation;
			CurrentRotation.eulerAngles = new Vector3(currentAngle,0,0);
			BackgroundRotator.transform.localRotation = CurrentRotation;
		}
	}
}
