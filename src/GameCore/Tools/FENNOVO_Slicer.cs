using System;
using System.Collections;
using UnityEngine;

namespace GameCore.Tools
{
    /// <summary>
    /// Swipe-to-hit input for the fight screens. While isActive, a press dragged further than
    /// minSwipeLength and released is a swipe: midPoint (in this object's space) becomes the middle
    /// of the stroke and OnSwipeEvent fires. RandomSlice and TapSlice make a swipe from code,
    /// through a random point or through the last click; the event then fires once the stroke's
    /// time has passed, if asked.
    /// </summary>
    public class FENNOVO_Slicer : MonoBehaviour
    {
        public event Action OnSwipeEvent;

        public bool isActive;

        /// <summary>Middle of the last swipe; zero until one is made.</summary>
        public Vector3 midPoint = Vector3.zero;

        /// <summary>Middle of the last slice made by RandomSlice or TapSlice.</summary>
        public Vector3 randomSlicePoint = Vector3.zero;

        public float minSwipeLength = 150f;

        /// <summary>Half the size of the area around the centre where random slices fall.</summary>
        public Vector2 randomArea = new Vector2(150f, 100f);

        bool isPressed;
        Vector3 pressStart;

        void Update()
        {
            if (!isActive)
            {
                isPressed = false;
                return;
            }
            bool down;
            Vector2 screenPos;
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                down = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
                screenPos = touch.position;
            }
            else
            {
                down = Input.GetMouseButton(0);
                screenPos = Input.mousePosition;
            }
            Vector3 pos = NGUIMath.ScreenToPixels(screenPos, transform);
            if (down && !isPressed)
            {
                isPressed = true;
                pressStart = pos;
            }
            else if (!down && isPressed)
            {
                isPressed = false;
                if ((pos - pressStart).magnitude >= minSwipeLength)
                {
                    midPoint = (pressStart + pos) / 2f;
                    Fire();
                }
            }
        }

        /// <summary>
        /// A slice through a random point near the centre, taking time seconds. The length only
        /// shapes the stroke drawn in the game, and nothing is drawn here.
        /// </summary>
        public void RandomSlice(float time, float length, bool isInvokeEvent)
        {
            Vector3 point = new Vector3(UnityEngine.Random.Range(-randomArea.x, randomArea.x), UnityEngine.Random.Range(-randomArea.y, randomArea.y), 0f);
            Slice(point, time, isInvokeEvent);
        }

        /// <summary>
        /// A slice through the last click or touch. The length only shapes the stroke drawn in
        /// the game, and nothing is drawn here.
        /// </summary>
        public void TapSlice(float time, float length, bool isInvokeEvent)
        {
            Vector3 point = NGUIMath.ScreenToPixels(LastClickPosition.LastPosition, transform);
            Slice(point, time, isInvokeEvent);
        }

        void Slice(Vector3 point, float time, bool isInvokeEvent)
        {
            randomSlicePoint = point;
            midPoint = point;
            if (isInvokeEvent)
            {
                StartCoroutine(FireAfter(time));
            }
        }

        IEnumerator FireAfter(float time)
        {
            yield return new WaitForSeconds(time);
            Fire();
        }

        void Fire()
        {
            if (OnSwipeEvent != null)
            {
                OnSwipeEvent();
            }
        }
    }
}
