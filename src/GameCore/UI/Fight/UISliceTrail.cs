/*
 * Draws swipe trails on a LineRenderer from touch or mouse input, and plays scripted auto-slices
 * on short-lived clones of that renderer. Run starts one per-frame input coroutine, which fills a
 * SliceData and hands it to ProcessSlice every frame. ProcessSlice grows the line, tracks its
 * length and idle time, and starts a fade when the stroke ends. When a stroke counts as a swipe,
 * it stores a centre point in the static middle_point and raises OnSwipeEvent unless blocking is
 * on. The static point list, middle point and clone pool are shared by every instance, and each
 * new stroke resets the list.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using GameCore.Tools;

namespace GameCore.UI.Fight
{
    public class UISliceTrail : MonoBehaviour
    {
        /// <summary>
        /// Global block shared by every instance; together with the local flag it forms is_blocked,
        /// which stops new strokes from starting and suppresses OnSwipeEvent.
        /// </summary>
        public static bool is_blocked_global = false;

        /// <summary>
        /// Флаг глобальной занятости трейла отрисовкой случайного слэша
        /// </summary>
        public static bool is_random_slice_in_progress = false;

        /// <summary>
        /// Centre of the last finished slice, written just before OnSwipeEvent can fire so that
        /// handlers can read it.
        /// </summary>
        public static Vector3 middle_point = Vector3.zero;
        /// <summary>
        /// Points of the current stroke in the renderer parent's pixel space; cleared on every
        /// Began, including those from auto-slices.
        /// </summary>
        public static List<Vector3> slice_point_list = new List<Vector3>();

        #region SliceData class
        /// <summary>
        /// Per-stroke state that the input coroutines and ProcessSlice share, one mutable instance
        /// per coroutine.
        /// </summary>
        private class SliceData
        {
            public Vector3 position;
            public TouchPhase phase;
            /// <summary>
            /// Seconds of fade left; once it drops below zero the line is emptied.
            /// </summary>
            public float fade_timer;
            /// <summary>
            /// Number of points already on the LineRenderer; it is also the index for the next
            /// SetPosition.
            /// </summary>
            public int vertex_count;
            /// <summary>
            /// While true, Moved and Ended frames only advance the fade; only a Began clears it.
            /// </summary>
            public bool is_fading;

            // для счета длины слэша ( ProcessSlice )
            public Vector3 point_start;
            /// <summary>
            /// Last accepted point; a stroke where it still equals point_start never moved past the
            /// 10-pixel step.
            /// </summary>
            public Vector3 point_prev;
            public float length;

            /// <summary>
            /// Real time of the last accepted point, used for the 0.2-second idle cut-off.
            /// </summary>
            public float time_start;
            public bool move_start;
        }
        #endregion

        /// <summary>
        /// Raised only through OnAction, and only while neither block flag is set.
        /// </summary>
        public event Action OnSwipeEvent;
        public LineRenderer slice;
        public float fade_speed = 1f;

        /// <summary>
        /// Screen coordinates passed to the last ShowSliceInPoint call, with z set to 0.
        /// </summary>
        public Vector3 lastSlicePosition = Vector3.zero;

        /// <summary>
        /// Guards Run so that a second call cannot start a second input coroutine while one is
        /// active.
        /// </summary>
        private bool is_running = false;

        /// <summary>
        /// Локальная блокировка отрисовки слэша от текстового ввода Арбитра и пр.
        /// </summary>
        private bool is_blocked_local = false;

        //Глобальная блокировка слэша, для остановки слэша при запуске трейлера
        public static bool is_tutorial_lock = false;
        /// <summary>
        /// Общий флаг блокировки слэша из модулей ( % is_blocked_local % is_blocked_global )
        /// </summary>
        private bool is_blocked
        {
            get
            {
                // The local flag is set through SetBlock; the global one is static and set from
                // outside.
                return is_blocked_local || is_blocked_global;
            }
        }

        /// <summary>
        /// Запуск процесса слэша ( рисуем линию )
        /// </summary>
        public void Run()
        {
            // A repeated Run is ignored until Stop resets the flag.
            if (is_running) return;
            is_running = true;
            is_blocked_local = false;
            is_random_slice_in_progress = false;

            // Touch polling is chosen when the platform reports touch support; otherwise mouse
            // button 0 drives the trail.
            if (Input.touchSupported) StartCoroutine(ProcessTouchDevice());
            else StartCoroutine(ProcessMouseDevice());
        }

        /// <summary>
        /// Завершение процесса слэша
        /// </summary>
        public void Stop()
        {
            is_running = false;
            // Stops the input loop and any auto-slice coroutines that this component started, then
            // empties the main line.
            StopAllCoroutines();
            slice.SetVertexCount(0);
        }

        /// <summary>
        /// Локальная блокировка отрисовки слэша от текстового ввода Арбитра и пр.
        /// </summary>
        /// <param name="value"></param>
        public void SetBlock(bool value)
        {
            is_blocked_local = value;
        }

        /// <summary>
        /// Заглушка внепрямоугольном экране
        /// </summary>
        public void RandomSlice()
        {
            StartCoroutine(ProcessRandomSlice());
        }

        /// <summary>
        /// Static, so the cap of five live clones holds across all instances; entries turn null
        /// once Unity destroys a clone.
        /// </summary>
        static List<GameObject> SlicesPool = new List<GameObject>();//  Лист слэшей (для ручного уничтожения)

        /// <summary>
        /// Отрисовка слэша в точке клика rtape
        /// </summary>
        public void ShowSliceInLastClickPoint(Transform relativeTransform)
        {
            // relativeTransform is not read; the slice is drawn at the stored click position and
            // always raises the action.
            ShowSliceInPoint(LastClickPosition.LastPosition.x, LastClickPosition.LastPosition.y, true);
        }

        public void ShowSliceInPoint(float x, float y, bool invoke_action)
        {
            // Defaults: the slice lasts 0.1 seconds and each half extends 180 units from the
            // point.
            ShowSliceInPoint(x, y, 0.1f, 180f, invoke_action);
        }

        public void ShowSliceInPoint(float x, float y, float speed)
        {
            // Here length is 100 and the action is always raised.
            ShowSliceInPoint(x, y, speed, 100f, true);
        }

        public void ShowSliceInPoint(float x, float y, float speed, float length, bool invoke_action)
        {
            StartCoroutine(ProcessRandomSliceToPoint(x, y, speed, length, invoke_action));
            // Runs after StartCoroutine, which has already executed the coroutine up to its first
            // wait.
            lastSlicePosition = Vector3.right * x + Vector3.up * y;
        }

        private IEnumerator ProcessRandomSliceToPoint(float x, float y, float speed, float length, bool invoke_action)
        {
            #region Очищаем список виджетов слэшей
            // Drops destroyed clones first, then, if five or more remain, destroys the oldest.
            // After the new clone is added, at most five are tracked.
            for (int i = SlicesPool.Count - 1; i >= 0; i--)
            {
                if (SlicesPool[i] == null) SlicesPool.RemoveAt(i);
            }
            if (SlicesPool.Count >= 5)
            {
                if (SlicesPool[0] != null) Destroy(SlicesPool[0]);
                SlicesPool.RemoveAt(0);
            }
            #endregion

            is_random_slice_in_progress = true;
            SliceData data = new SliceData();

            // The random angle feeds Sin and Cos, which give the offset of each end from the
            // centre (x, y), so the two ends sit opposite each other.
            float angle = UnityEngine.Random.Range(0, 180f);

            float el_x = length * Mathf.Sin(angle);
            float el_y = length * Mathf.Cos(angle);

            Vector2 point_start = new Vector2(x - el_x, y - el_y);
            Vector2 point_end = new Vector2(x + el_x, y + el_y);

            int point_max = 9;
            // speed is the total duration: for example, 0.1 spread over 9 steps gives a wait of
            // about 0.011 s per step.
            float time_length = speed;

            GameObject sliceClone = GameObject.Instantiate(slice.gameObject) as GameObject;
            sliceClone.transform.SetParent(this.gameObject.transform);
            sliceClone.transform.localScale = Vector3.one;
            sliceClone.transform.localPosition = new Vector3(0, 0, 10);
            // The clone removes itself one second after the slice has finished playing.
            GameObject.Destroy(sliceClone, time_length + 1);

            SlicesPool.Add(sliceClone);
            LineRenderer sliceRenderer = sliceClone.GetComponent<LineRenderer>();
            sliceRenderer.SetVertexCount(0);

            for (int i = 0; i < point_max; i++)
            {
                if (i == 0) data.phase = TouchPhase.Began;
                else if (i == point_max - 1) data.phase = TouchPhase.Ended;
                else data.phase = TouchPhase.Moved;

                // The divisor is 7, so t reaches 1 at i = 7 and is 8/7 at i = 8. Vector2.Lerp
                // clamps t, so both of the last steps sit on point_end.
                data.position = Vector2.Lerp(point_start, point_end, (float)i / (float)(point_max - 2));
                // The clone's renderer is passed in, so ProcessSlice treats this as an auto-slice
                // and does not raise OnAction itself.
                ProcessSlice(data, sliceRenderer, false);
                yield return new WaitForSeconds(time_length / point_max);
            }

            // окончание шаблонного слэша
            is_random_slice_in_progress = false;
            // The local block is cleared before OnAction, so only the global flag can still
            // suppress the event.
            SetBlock(false);

            if (invoke_action)
            {
                //считаем центр слэша
                Vector2 middle_point_pos = Vector2.Lerp(point_start, point_end, 0.5f);


                // The centre of start and end is shifted by fixed offsets before it is published.
                middle_point = Vector3.right * (middle_point_pos.x - 170) + Vector3.up * (middle_point_pos.y - 250);

                OnAction();
            }
        }

        /// <summary>
        /// Обработка входных данных для рисования линии -  прорисовок, проверок и пр.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="slice"></param>
        /// <param name="isSwipeEvent"></param>
        private void ProcessSlice(SliceData data, LineRenderer slice = null, bool isSwipeEvent = true)
        {
            // если передан рендерер - значит это авто-слэш и рисовать будем по нему - иначе по своему
            bool is_auto_cit = false;
            // A renderer that is passed in marks an auto-slice: it draws on that clone and never
            // raises OnAction from inside this method.
            if (slice != null) is_auto_cit = true;

            if (slice == null)
            {
                slice = this.slice;
            }

            // The tutorial lock forces this fade-only branch, so no new points are added while it
            // is set.
            if ((data.is_fading && data.phase != TouchPhase.Began) || is_tutorial_lock)
            {
                if (data.fade_timer > 0f)
                {
                    data.fade_timer -= Time.deltaTime;
                    // The alpha is always written to the main renderer. With fade_speed 1, a
                    // fade_timer of 0.5 gives half opacity.
                    SetLineRendererAlpha(data.fade_timer / fade_speed);
                    if (data.fade_timer < 0f)
                    {
                        slice.SetVertexCount(0);
                        data.vertex_count = 0;
                    }
                }
            }
            else
            {
                if (data.phase == TouchPhase.Ended || data.phase == TouchPhase.Canceled)
                {
                    data.fade_timer = 1f;
                    data.is_fading = true;
                    // The action fires on release only if at least one point was accepted after
                    // Began.
                    if (data.point_start != data.point_prev)
                    {
                        middle_point = GetMiddlePoint();

                        if (!is_auto_cit) OnAction();
                    }


                }
                else if (data.phase == TouchPhase.Began || data.phase == TouchPhase.Moved)
                {
                    if (data.phase == TouchPhase.Began)
                    {
                        slice.SetVertexCount(1);
                        data.vertex_count = 1;
                        // Positions arrive in screen pixels and are turned into the line parent's
                        // local pixel space before they are stored or drawn.
                        slice.SetPosition(0, NGUIMath.ScreenToParentPixels(data.position, slice.gameObject.transform.parent));
                        slice.SetColors(Color.white, Color.white);
                        data.fade_timer = 0f;
                        data.is_fading = false;

                        // счет длины слэша
                        data.point_start = NGUIMath.ScreenToParentPixels(data.position, slice.gameObject.transform.parent);
                        data.point_prev = NGUIMath.ScreenToParentPixels(data.position, slice.gameObject.transform.parent);
                        data.length = 0f;
                        slice_point_list.Clear();
                        slice_point_list.Add(data.point_start);

                        // счет длины слэша
                        data.move_start = false;
                    }
                    if (data.phase == TouchPhase.Moved)
                    {

                        Vector3 point = NGUIMath.ScreenToParentPixels(data.position, slice.gameObject.transform.parent);
                        // Moves of 10 units or less are ignored, which limits the point count and
                        // keeps jitter out of the length.
                        if ((point - data.point_prev).magnitude > 10f)
                        {
                            data.length += (point - data.point_prev).magnitude;
                            data.point_prev = point;
                            data.vertex_count++;
                            slice.SetVertexCount(data.vertex_count);
                            slice.SetPosition(data.vertex_count - 1, NGUIMath.ScreenToParentPixels(data.position, slice.gameObject.transform.parent));
                            slice_point_list.Add(NGUIMath.ScreenToParentPixels(data.position, slice.gameObject.transform.parent));
                            data.time_start = Time.realtimeSinceStartup;
                            data.move_start = true;
                        }

                        // счет длины слэша
                        if (data.length > 600f)
                        {
                            data.is_fading = true;
                            middle_point = GetMiddlePoint();
                            data.fade_timer = 1f;
                            if (!is_auto_cit) OnAction();
                            // Past 600 units the stroke ends at once; because is_fading is now
                            // set, later Moved and Ended frames only fade until the next Began.
                            return;
                        }


                        // If no point is accepted for 0.2 s of real time, the stroke fades. It
                        // counts as a swipe only when it is longer than 150 units, e.g. a stroke
                        // 120 units long fades silently.
                        if (data.move_start && Time.realtimeSinceStartup - data.time_start > 0.2f)
                        {
                            data.is_fading = true;
                            middle_point = GetMiddlePoint();
                            data.fade_timer = 1f;
                            if (data.length > 150f && !is_auto_cit) OnAction();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Поиск мидл-пойнта у слэша
        /// </summary>
        /// <returns></returns>
        public Vector3 GetMiddlePoint()
        {
            // An empty list gives zero and a single point returns itself.
            if (slice_point_list.Count == 0) return Vector3.zero;
            if (slice_point_list.Count == 1) return slice_point_list[0];

            float total_length = 0f;

            // The first pass sums the polyline length and the second stops at the segment that
            // crosses half of it.
            for (int i = 1; i < slice_point_list.Count; i++)
            {
                total_length += (slice_point_list[i] - slice_point_list[i - 1]).magnitude;
            }

            float length = 0f;

            for (int i = 1; i < slice_point_list.Count; i++)
            {
                length += (slice_point_list[i] - slice_point_list[i - 1]).magnitude;
                // For example, with points (0,0), (10,0), (30,0): the total is 30 and half is 15.
                // The first segment reaches 10, the second reaches 30 ≥ 15, so (20,0) is returned.
                if (length >= total_length / 2f) return (slice_point_list[i] + slice_point_list[i - 1]) / 2f;
            }
            // Reached only if rounding keeps the running sum below half the total.
            return slice_point_list[0];
        }

        #region ProcessTouchDevice
        /// <summary>
        /// Итератор для устройств с тачскрином (на телефоне, для теста)
        /// </summary>
        private IEnumerator ProcessTouchDevice()
        {
            // Holds at most one finger id, because an id is added only while the list is empty;
            // other fingers are ignored.
            List<int> touch_list = new List<int>();
            SliceData data = new SliceData();
            // Starting in the faded state with a zero timer means nothing is drawn until the first
            // Began.
            data.is_fading = true;
            data.fade_timer = 0f;

            while (is_running)
            {
                try
                {
                    // A blocked trail does not pick up a new finger, but a finger already being
                    // tracked is still followed.
                    if (Input.touchCount > 0 && touch_list.Count == 0 && !is_blocked)
                    {
                        touch_list.Add(Input.touches[0].fingerId);
                    }
                    if (touch_list.Count > 0)
                    {
                        foreach (int index in touch_list)
                        {
                            // If the tracked finger is no longer among the touches, the lookup
                            // fails; the catch below logs it and empties the list so a new finger
                            // can be picked up.
                            Touch touch = Input.GetTouch(Array.FindIndex(Input.touches, t => t.fingerId == index));
                            data.position = touch.position;
                            data.phase = touch.phase;

                            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                            {
                                touch_list.Remove(index);
                                break;
                            }
                        }
                    }
                    // Called every frame, even with no touch, so that an active fade keeps
                    // counting down.
                    ProcessSlice(data);
                }
                catch (Exception ex)
                {
                    Log.WriteToScreen("SliceTrail EXCEPTION" + ex.Message);
                    touch_list.Clear();
                }
                yield return 0;
            }
        }
        #endregion

        #region ProcessMouseDevice
        /// <summary>
        /// Итератор для устройств с мышью
        /// </summary>
        private IEnumerator ProcessMouseDevice()
        {
            bool is_pressed = false;
            SliceData data = new SliceData();

            while (is_running)
            {
                try
                {
                    // Pressing the button gives Began on the first frame and Moved while it is
                    // held; nothing new starts while blocked.
                    if (Input.GetMouseButton(0) && !is_blocked)
                    {
                        if (!is_pressed)
                        {
                            is_pressed = true;
                            data.position = Input.mousePosition;
                            data.phase = TouchPhase.Began;
                        }
                        else
                        {

                            data.position = Input.mousePosition;
                            data.phase = TouchPhase.Moved;
                        }
                    }
                    // A release ends the stroke even when blocking began mid-drag.
                    if (is_pressed && !Input.GetMouseButton(0))
                    {
                        is_pressed = false;
                        data.phase = TouchPhase.Ended;
                    }
                    // After Ended, phase stays Ended and is_fading stays set, so idle frames only
                    // advance the fade.
                    ProcessSlice(data);
                }
                catch (Exception ex)
                {
                    Log.WriteToScreen("SliceTrail EXCEPTION Ad" + ex.Message);
                }
                yield return 0;
            }
        }
        #endregion

        #region ProcessRandomSlice
        /// <summary>
        /// Итератор для отрисовки случайного слэша, нужный для когда слэшим по области вне прямоугольника
        /// </summary>
        private IEnumerator ProcessRandomSlice()
        {
            #region Очищаем список виджетов слэшей
            for (int i = SlicesPool.Count - 1; i >= 0; i--)
            {
                if (SlicesPool[i] == null) SlicesPool.RemoveAt(i);
            }
            if (SlicesPool.Count >= 5)
            {
                if (SlicesPool[0] != null) Destroy(SlicesPool[0]);
                SlicesPool.RemoveAt(0);
            }
            #endregion

            is_random_slice_in_progress = true;
            SliceData data = new SliceData();

            // The start sits at 10% of the screen width and the end at 90%, each at a random
            // height between 30% and 70%.
            Vector2 point_start = new Vector2(Screen.width * 0.1f, UnityEngine.Random.Range(Screen.height * 0.3f, Screen.height * 0.7f));
            Vector2 point_end = new Vector2(Screen.width * 0.9f, UnityEngine.Random.Range(Screen.height * 0.3f, Screen.height * 0.7f));

            // Quaternion.Euler takes degrees, so both ends are turned by 0–180° around the screen
            // centre.
            float angle = UnityEngine.Random.Range(0, 180f);

            Vector2 pivot = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Vector2 dir = point_start - pivot;
            dir = Quaternion.Euler(0, 0, angle) * dir;
            point_start = dir + pivot;
            dir = point_end - pivot;
            dir = Quaternion.Euler(0, 0, angle) * dir;
            point_end = dir + pivot;

            int point_max = 9;
            // The whole random slice plays in 0.22 s, about 0.024 s for each of the 9 steps.
            float time_length = 0.22f;

            GameObject sliceClone = GameObject.Instantiate(slice.gameObject) as GameObject;
            sliceClone.transform.SetParent(this.gameObject.transform);
            sliceClone.transform.localScale = Vector3.one;
            sliceClone.transform.localPosition = new Vector3(0, 0, 10);

            SlicesPool.Add(sliceClone);
            GameObject.Destroy(sliceClone, time_length + 1);
            LineRenderer sliceRenderer = sliceClone.GetComponent<LineRenderer>();
            sliceRenderer.SetVertexCount(0);

            for (int i = 0; i < point_max; i++)
            {
                if (i == 0) data.phase = TouchPhase.Began;
                else if (i == point_max - 1) data.phase = TouchPhase.Ended;
                else data.phase = TouchPhase.Moved;

                data.position = Vector2.Lerp(point_start, point_end, (float)i / (float)(point_max - 2));
                ProcessSlice(data, sliceRenderer);
                yield return new WaitForSeconds(time_length / point_max);
            }

            // окончание шаблонного слэша
            is_random_slice_in_progress = false;
            SetBlock(false);
            // Always attempted once the slice finishes; OnAction still checks the block flags.
            OnAction();
        }
        #endregion

        private void SetLineRendererAlpha(float value)
        {
            // Color32.Lerp clamps its factor, so values outside 0–1 give fully transparent or
            // fully opaque white at both ends.
            slice.SetColors(Color32.Lerp(new Color32(255, 255, 255, 0), new Color32(255, 255, 255, 255), value), Color32.Lerp(new Color32(255, 255, 255, 0), new Color32(255, 255, 255, 255), value));
        }
        private void OnAction()
        {
            // Both the local and the global block suppress the event, whether it comes from a user
            // stroke or an auto-slice.
            if (OnSwipeEvent != null && !is_blocked)
            {
                OnSwipeEvent();
            }
        }
    }
}
