using UnityEngine;

/// <summary>
/// A template object that makes copies of itself beside itself.
/// </summary>
public class FENNOVO_ObjectCore : MonoBehaviour
{
	/// <summary>
	/// The copy gets the same parent, position, rotation and scale; it is as active as this one.
	/// </summary>
	public GameObject CloneThis()
	{
		GameObject parent = transform.parent != null ? transform.parent.gameObject : null;
		GameObject copy = parent != null ? NGUITools.AddChild(parent, gameObject) : (GameObject)Instantiate(gameObject);
		copy.transform.localPosition = transform.localPosition;
		copy.transform.localRotation = transform.localRotation;
		copy.transform.localScale = transform.localScale;
		return copy;
	}
}
