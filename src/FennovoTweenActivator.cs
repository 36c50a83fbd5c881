/*
 * Plays one tweener forward or back to follow isActive, switching objToActivation on as the
 * forward play starts and off when a finish leaves the tween at its start. Update starts a play
 * only from a resting end, so changing isActive mid-play takes effect after that play ends.
 */
using UnityEngine;
using GameCore.Data;

public class FennovoTweenActivator : MonoBehaviour {

	public GameObject objToActivation;
	public UITweener  tweener;
	
	public bool isActive = false;
	
	/// <summary>
	/// Holds isActive as it was at Awake; ResetToNull picks its SetTweensToNull argument from it.
	/// </summary>
	bool nullActive = false;
	
	void Awake()
	{		
		nullActive = isActive;
		
		// Requires tweener to be assigned before Awake.
		EventDelegate.Add(tweener.onFinished, delegate() {
			OnTweenFinished();
		});
	}

	void Update ()
	{
		if (isActive)
		{
			if (tweener.tweenFactor == 0)
			{
				GeneralPrefs.PlayTweenAnimations(0.3f, new UITweener [] {tweener});
				GeneralPrefs.SetObjActive(objToActivation, true);
			}
		}
		else
		{
			if (tweener.tweenFactor == 1)
			{
				GeneralPrefs.PlayTweenAnimationsReverse(0.3f, new UITweener [] {tweener});
			}
		}
	}
	
	public void OnTweenFinished()
	{
		if (tweener.tweenFactor == 0)
		{
			GeneralPrefs.SetObjActive(objToActivation, false);
		}
	}
	
	public void ResetToNull()
	{
		if (nullActive)
		{
			GeneralPrefs.SetTweensToNull(false, new UITweener [] {tweener});
		}
		else
		{
			GeneralPrefs.SetTweensToNull(true, new UITweener [] {tweener});
		}
	}
}
