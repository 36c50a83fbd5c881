/*
 * Converts screen touch points into UI coordinates centred on the screen and scaled to the first
 * UI root's active height. It also sums local positions up a hierarchy, so a touch and an object
 * can be compared in one space.
 */
using UnityEngine;

namespace EvnoNor
{
	public class GalvaroComonTool : MonoBehaviour {
		public static float screenHeight { get { return UIRoot.list[0].activeHeight; } }
		public static float screenWidth { get { return screenHeight * ((float)Screen.width / (float)Screen.height); } }
		public static float screenProportion { get { return screenWidth / screenHeight; } }

		public static Vector3 GetTouchPosition(Vector2 localPos){ return GetTouchPosition(Vector3.right*localPos.x + Vector3.up*localPos.y);}

		public static Vector3 GetTouchPosition(Vector3 localPos)
		{
			// Viewport coordinates run from 0 to 1, so subtracting 0.5 centres them; a touch at
			// the right edge gives 0.5 times screenWidth.
			return Vector3.right*(Camera.allCameras[0].ScreenToViewportPoint(localPos).x-0.5f)*screenWidth + Vector3.up*(Camera.allCameras[0].ScreenToViewportPoint(localPos).y-0.5f)*screenHeight;
		}

		public static Vector3 GetRelativeLocalPosition(Transform item, Transform relativeAnchor)
		{
			string itemName = item.gameObject.name;
			Vector3 localPosition = item.localPosition;
			
			// Adds each ancestor's localPosition, the anchor's included, ignoring rotation and
			// scale; the walk ends at the root if the anchor is never met.
			while(item!=null && item!=relativeAnchor)
			{
				if(item.parent == null)
				{
					return localPosition;
				}
				item = item.parent;
				localPosition+=item.localPosition;
			}
			return localPosition;
		}
	}
}
