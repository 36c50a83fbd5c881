/*
 * Scrolls a vertical position with inertia and springy ends. OnPress sets isDrag, and OnDrag turns
 * the vertical delta into DragSpeed. Each frame, Update ramps SlowStart while pressed, decays the
 * speed after release, smooths it and moves currentPos through SetPosition_new, which clamps it to
 * minPos..maxPos. While no mouse button or touch is down, Update also pulls the position back from
 * inside the spring margins. currentPos is only stored, since nothing shown applies it to a
 * transform.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using Odnoklassniki;
using GameCore.Net;
using GameCore.UI.Common;

namespace GameCore.UI.MainMenu
{
	public class UIBackground3D : MonoBehaviour, UIRootNode
	{
        public float minPos;
        public float maxPos;
        public float startPos;
	
		private float currentPos;
		private bool isDrag;
		private List<Collider> controls;
		
		
		private float Prev_mouse_pos;
		private float SlowStart = 0f;
		public float SlowStart_speed = 0.1f;
		
		public float Inerc = 0.95f;
		public float FinalInerc = 0.75f;
		
		public float DragMnog = 1.9f;

		public float springPos_Min = 125f;
		public float springPos_Max = 125f;

		private float DragSpeed;
		private float DragSpeed_last;

        void Start()
        {
        }

		public void SetControlsState(bool state)
		{

		}
		
		void SetNull()
		{
			isDrag = false;
			DragSpeed = 0f;
			DragSpeed_last = 0f;
		}

		public void OnPress(bool isDown)
		{
            if (isDown)
            {
                isDrag = true;
            }
            else
            {
                isDrag = false;
            }
		}
		
		public void OnDrag(Vector2 delta)
		{
            if (isDrag)
            {
                // The delta is scaled by DragMnog, with an extra factor on Android. For example, a
                // delta of 10 gives 19, or 6.65 on Android.
                DragSpeed = delta.y * DragMnog;
                if (Application.platform == RuntimePlatform.Android)
                {
                    DragSpeed *= 0.35f;
                }
            }
		}

		void Update()
		{
            if (isDrag)
            {
                // SlowStart eases a drag in. At 0.1 per frame it reaches 1 after about ten pressed
                // frames and scales each step in SetPosition_new.
                if (SlowStart < 1)
                {
                    SlowStart += SlowStart_speed;
                }
                else
                {
                    SlowStart = 1f;
                }
            }
            else
            {
                // After release the ramp resets and the speed shrinks by FinalInerc each frame. At
                // 0.75, a speed of 8 becomes 6, then 4.5.
                SlowStart = 0f;
                DragSpeed *= FinalInerc;
            }

            if ((isDrag && DragSpeed != 0))
            {
                // If the pointer's y is unchanged since the last frame while pressed, the speed is
                // zeroed so a still finger stops the scroll instead of coasting.
                if (Prev_mouse_pos == Input.mousePosition.y)
                {
                    DragSpeed = 0f;
                }
                Prev_mouse_pos = Input.mousePosition.y;
            }
            
            if(DragSpeed != 0)
            {
                // The new speed is blended with the last one. With Inerc 0.95, a speed of 10 and a
                // last speed of 20, the result is 9.5 + 1 = 10.5.
                DragSpeed = (DragSpeed * Inerc) + (DragSpeed_last * (1f - Inerc));
				DragSpeed_last = DragSpeed;
				float k = 1f;
				// Inside the max-end margin, a negative speed (which raises currentPos) is damped
				// by k to the power 1.5. For example, with maxPos 1000, springPos_Max 125 and
				// currentPos 950, k = 0.4, so the step shrinks to about 0.25 of its size.
				if(currentPos < minPos - springPos_Min)
				{
					if (DragSpeed < 0f)
						k = (currentPos - minPos) / springPos_Min;
				}
				else if(currentPos > maxPos - springPos_Max)
				{
					if (DragSpeed < 0f)
						k = (maxPos - currentPos) / springPos_Max;
				}
				if(k != 1f)
					k = Mathf.Pow(k, 1.5f);
				 SetPosition_new(DragSpeed * k);
            }
            
            //бег назад если выходим на конец
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2) &&
               Input.touchCount == 0)
            {
                // With nothing pressed, a position inside a spring margin is pushed back toward
                // the middle. For example, with minPos 0, springPos_Min 125 and currentPos 25, k =
                // 0.2, and SetPosition_new(-0.894) raises currentPos by about 0.9. At the max end,
                // bla = -1 flips the direction.
                float bla = 1f;
				float k = 1f;
				
				if(currentPos < minPos + springPos_Min)
				{
					k = (currentPos - minPos) / springPos_Min;
				}
				else if(currentPos > maxPos - springPos_Max)
				{
					bla = -1f;
					k = (maxPos - currentPos) / springPos_Max;
				}
				
				if(k != 1f)
				{
					k = Mathf.Pow(1f - k, 0.5f) * bla;
                    SetPosition_new(-k);
				}
            }
		}

        /// <summary>
        /// While dragging, the step is scaled by SlowStart. Otherwise the step is recorded as
        /// DragSpeed_last so the next smoothing pass starts from it. After the move, currentPos is
        /// clamped to minPos..maxPos, and DragSpeed_last is set to the adjusted DragSpeed.
        /// </summary>
        private void SetPosition_new(float drag_speed)
        {
            if (isDrag)
            {
                drag_speed = drag_speed * SlowStart;
            }
            else
            {
                DragSpeed_last = drag_speed;
            }

            currentPos -= drag_speed;

            if (currentPos > maxPos)
            {
                currentPos = maxPos;
                DragSpeed = DragSpeed > 0f ? 0f : DragSpeed;
                DragSpeed_last = DragSpeed;
            }
            if (currentPos < minPos)
            {
                currentPos = minPos;
                DragSpeed = DragSpeed < 0f ? 0f : DragSpeed;
                DragSpeed_last = DragSpeed;
            }
        }
		
		/// <summary>
		/// Sets the position directly and marks the start position as set; nothing in this class
		/// reads that flag.
		/// </summary>
		public void SetAbsolutePosition(float pos)
		{
            is_start_pos_seted = true;
            currentPos = pos;
		}

        private bool is_start_pos_seted;

        /// <summary>
        /// Sets the spring margins, with x used at the min end and y at the max end.
        /// </summary>
        public void Set_bg_min_max(Vector2 min_max)
        {
            springPos_Min = min_max.x;
            springPos_Max = min_max.y;
        }
	}
}
