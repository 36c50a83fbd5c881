using UnityEngine;
using GameCore.Common;

/// <summary>
/// A sound that plays each time its object is shown, after its delay, when sounds are switched
/// on. TestAudioAsset hands it the downloaded clip with its delay and volume.
/// </summary>
public class DelayedSound : MonoBehaviour
{
    AudioClip clip;
    float delay;
    float volume = 1f;

    /// <summary>
    /// volume is in percent.
    /// </summary>
    public void Set(AudioClip clip, float delay, int volume)
    {
        this.clip = clip;
        this.delay = delay;
        this.volume = volume / 100f;
    }

    void OnEnable()
    {
        if (clip == null || !AudioManager.isEnabled)
        {
            return;
        }
        AudioSource source = gameObject.AddMissingComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume * AudioManager.GetVolime();
        source.PlayDelayed(delay);
    }
}
