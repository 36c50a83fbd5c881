using UnityEngine;

namespace GameCore.UI.Profile
{
	/// <summary>
	/// What the profile's icon lists share: each fill clears the grid, adds a copy of an icon prefab
	/// a row, named by its place in the list ("000", "001", ...), with an optional caption and a tap
	/// action, then lays the grid out and scrolls back to the top.
	/// </summary>
	public abstract class UIProfileIconGrid : MonoBehaviour
	{
		public UIGrid grid;
		public UIScrollView scrollView;

		int count;

		/// <summary>
		/// Destroys the rows of the last fill and starts the names at "000" again.
		/// </summary>
		protected void Clear()
		{
			foreach (Transform child in grid.transform)
			{
				Destroy(child.gameObject);
			}
			count = 0;
		}

		/// <summary>
		/// A copy of prefab in the grid showing texture, with a caption child when text is not null; a
		/// tap runs onClick. It is left as the prefab was (the caller activates it), so that the
		/// caller can add to it first.
		/// </summary>
		protected UITexture AddIcon(UITexture prefab, Texture2D texture, string text, EventDelegate.Callback onClick)
		{
			UITexture icon = NGUITools.AddChild(grid.gameObject, prefab.gameObject).GetComponent<UITexture>();
			icon.mainTexture = texture;
			icon.name = (count++).ToString("000");
			if (text != null)
			{
				UILabel label = NGUITools.AddMissingComponent<UILabel>(NGUITools.AddChild(icon.gameObject));
				label.text = text;
			}
			EventDelegate.Add(NGUITools.AddMissingComponent<UIButton>(icon.gameObject).onClick, onClick);
			return icon;
		}

		protected void Reposition()
		{
			grid.Reposition();
			scrollView.ResetPosition();
		}
	}
}
