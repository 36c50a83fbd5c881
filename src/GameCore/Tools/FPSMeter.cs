namespace GameCore.Tools
{
    using UnityEngine;

    /// <summary>
    /// Frame-rate readout for testers: once a second the NGUI debug text is cleared and the
    /// frames per second are written to it.
    /// </summary>
    public class FPSMeter : MonoBehaviour
    {
        const float Interval = 1f;

        static FPSMeter instance;
        static float dontClearUntil = 0f;

        int frames;
        float intervalStart;

        /// <summary>
        /// Starts or stops the readout.
        /// </summary>
        public static void Show(bool show)
        {
            if (show)
            {
                if (instance == null)
                {
                    instance = new GameObject("FPSMeter").AddComponent<FPSMeter>();
                }
            }
            else if (instance != null)
            {
                Destroy(instance.gameObject);
                instance = null;
            }
        }

        /// <summary>
        /// Keeps the debug text (e.g. loading messages) for this many seconds: the readout adds
        /// its lines without clearing the text first.
        /// </summary>
        public static void DontClear(float seconds)
        {
            dontClearUntil = Time.realtimeSinceStartup + seconds;
        }

        void Start()
        {
            intervalStart = Time.realtimeSinceStartup;
        }

        void Update()
        {
            frames++;
            float elapsed = Time.realtimeSinceStartup - intervalStart;
            if (elapsed < Interval)
            {
                return;
            }
            if (Time.realtimeSinceStartup >= dontClearUntil)
            {
                NGUIDebug.Clear();
            }
            NGUIDebug.Log("FPS: " + Mathf.RoundToInt(frames / elapsed));
            frames = 0;
            intervalStart = Time.realtimeSinceStartup;
        }
    }
}
