/*
 * Plays a randomly chosen hit or death clip from the inspector lists through AudioManager, with an
 * optional delay in seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common;

public class UIFight_BossSounds : MonoBehaviour
{

    public List<AudioClip> listHit = new List<AudioClip>();
    public List<AudioClip> listDeath = new List<AudioClip>();

    public void PlayHit()
    {
        PlayHit(0);
    }

    public void PlayHit(float delay)
    {
        // The upper bound is passed as Count − 1 to NGUITools.RandomRange, so any entry of a
        // non-empty list can be picked.
        AudioClip AC = listHit[NGUITools.RandomRange(0, listHit.Count - 1)];
        PlayClip(AC, delay);
    }

    public void PlayDeath()
    {
        PlayDeath(0);
    }

    public void PlayDeath(float delay)
    {
        AudioClip AC = listDeath[NGUITools.RandomRange(0, listDeath.Count - 1)];
        PlayClip(AC, delay);
    }

    void PlayClip(AudioClip ac,float delay)
    {
        Debug.Log("# # # Sound = " + ac.name);
        AudioManager.PlayCostumSound(ac, delay);
    }
}
