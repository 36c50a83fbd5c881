// Stand-in for Unity's AudioSource and AudioListener (engine not rebuilt): nothing is heard, but a
// source keeps its clip, volume and play position, which runs with game time (Time.time) from Play
// until Stop or the end of the clip, as in Unity.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        bool playing;
        float startAt;       // game time at which the sound starts (later than Play when delayed)
        float startPosition; // clip position at startAt
        float position;      // clip position while not playing

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            get
            {
                CheckEnd();
                return playing;
            }
        }

        public float time
        {
            get
            {
                CheckEnd();
                if (!playing) return position;
                return Time.time < startAt ? startPosition : startPosition + (Time.time - startAt);
            }
            set
            {
                if (playing)
                {
                    startPosition = value;
                    startAt = Time.time;
                }
                else
                {
                    position = value;
                }
            }
        }

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            if (playing)
            {
                position = 0f;
            }
            startPosition = position;
            startAt = Time.time + delay;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
        }

        /// <summary>A sound that has reached the end of its clip stops and rewinds.</summary>
        void CheckEnd()
        {
            if (!playing) return;
            if (clip == null || (Time.time >= startAt && startPosition + (Time.time - startAt) >= clip.length))
            {
                Stop();
            }
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
