using UnityEngine;

/// <summary>
/// Keeps a row drawn outside a scrolled table on its stand-in in the table: every frame the row
/// takes the target's world position, moved by positionCorrection in its own space.
/// </summary>
public class FENNOVO_Scroll_ClonMover : MonoBehaviour
{
	public Vector3 positionCorrection = Vector3.zero;

	Transform target;

	public void SetTarget(Transform newTarget)
	{
		target = newTarget;
		LateUpdate();
	}

	void LateUpdate()
	{
		if (target == null)
		{
			return;
		}
		transform.position = target.position;
		transform.localPosition += positionCorrection;
	}
}
