/*
 * Plays slide tweens on a list of character objects according to a progress value, bringing in
 * more characters as progress falls. With four characters, each step is 0.25. Progress 0.6 stops
 * the loop at i=2, so characters 0 and 1 are enabled. Progress 1 enables only character 0, and
 * progress 0 enables all four. isForced snaps the tweens straight to their states. Otherwise a
 * tween plays forward only when idle at its start, and backward only when idle at its end.
 */
using UnityEngine;
using System.Collections.Generic;
using GameCore.Data;

namespace GameCore.UI
{
public class UI_PVP_StartCharsAnimator : MonoBehaviour
{
	public List <GameObject> listAnimPlayers = new List<GameObject>();
	
	public void UpdateCharsAnimator(float progress, bool isForced)
	{
		int countToAnimate = -1;
		float each = 1f/listAnimPlayers.Count;
		for (int i = 0; i < listAnimPlayers.Count; i ++)
		{
			if (progress > 1-(each*i))
				break;
			countToAnimate = i;
		}
		for (int i = 0; i < listAnimPlayers.Count; i ++)
		{
			bool isEnabled = i <= countToAnimate;
			if (isForced)
			{
				GeneralPrefs.SetTweensToNull(!isEnabled, listAnimPlayers[i].GetComponent<TweenPosition>());
			}
			else
			{
				if (isEnabled && !listAnimPlayers[i].GetComponent<TweenPosition>().enabled && (listAnimPlayers[i].GetComponent<TweenPosition>().tweenFactor == .0f))
				{
					GeneralPrefs.PlayTweenAnimationFromStart(listAnimPlayers[i].GetComponent<TweenPosition>(), true);
				}
				if (!isEnabled && !listAnimPlayers[i].GetComponent<TweenPosition>().enabled && (listAnimPlayers[i].GetComponent<TweenPosition>().tweenFactor == 1f))
				{
					GeneralPrefs.PlayTweenAnimationFromStart(listAnimPlayers[i].GetComponent<TweenPosition>(), false);
				}
			}
		}
	}
}

}
