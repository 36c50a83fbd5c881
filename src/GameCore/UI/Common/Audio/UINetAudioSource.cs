using UnityEngine;
using GameCore.Common;

namespace GameCore.UI.Common.Audio
{
    /// <summary>
    /// A sound of a screen: its clip is played through an AudioSource on the same object, when
    /// sounds are switched on, at the game's sound volume times the volume set here.
    /// </summary>
    public class UINetAudioSource : MonoBehaviour
    {
        public AudioClip clip;

        float volume = 1f;
        AudioSource source;

        public void Play()
        {
            if (clip == null || !AudioManager.isEnabled)
            {
                return;
            }
            if (source == null)
            {
                source = gameObject.AddMissingComponent<AudioSource>();
            }
            source.clip = clip;
            source.volume = volume * AudioManager.GetVolime();
            source.Play();
        }

        /// <summary>
        /// value runs from 0 to 1 and also changes a sound already playing.
        /// </summary>
        public void SetVolume(float value)
        {
            volume = Mathf.Clamp01(value);
            if (source != null)
            {
                source.volume = volume * AudioManager.GetVolime();
            }
        }
    }
}
