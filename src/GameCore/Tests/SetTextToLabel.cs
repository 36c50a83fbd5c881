/*
 * Every five seconds appends "0" to label, until the text reaches ten characters.
 */
namespace GameCore.Tests
{
	using UnityEngine;

	public class SetTextToLabel : MonoBehaviour
	{
		public UILabel label;

		private float timespan;

		private void Update()
		{
			if (timespan > 5f)
			{
				if (label.text.Length < 10)
					label.text += "0";
				timespan -= 5f;
			}
			timespan += Time.deltaTime;
		}
	}
}
