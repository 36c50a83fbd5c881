/*
 * Lets a view receive drag deltas as a Vector2 and press-state changes.
 */
using UnityEngine;

namespace GameCore.UI.Common.Interfaces
{
	public interface IScrollableView
	{
		void ProcessOnDrag(Vector2 delta);
		void ProcessOnPress(bool isDown);
	}
}
