using UnityEngine;

/// <summary>
/// After its list is rebuilt, the UIScrollView on this object is put back to its start every
/// frame for timeToUpdate seconds, while the new rows settle.
/// </summary>
public class FENNOVO_ScrollViewUpdater : MonoBehaviour
{
	public float timeToUpdate;

	void Update()
	{
		if (timeToUpdate <= 0)
		{
			return;
		}
		timeToUpdate -= Time.deltaTime;
		UIScrollView scroll = GetComponent<UIScrollView>();
		if (scroll != null)
		{
			scroll.ResetPosition();
			scroll.UpdatePosition();
		}
	}
}
