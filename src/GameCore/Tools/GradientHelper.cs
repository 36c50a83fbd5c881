/*
 * When calculate is ticked, logs steps values evenly spaced from min to max once, then clears the
 * flag.
 */
namespace GameCore.Tools
{
	using UnityEngine;

	public class GradientHelper : MonoBehaviour 
	{
		public bool calculate;
		public float min;
		public float max;
		public int steps;

		// Update is called once per frame
		void Update()
		{
			if (calculate)
			{
				calculate = false;
				// For example, min 0, max 10 and steps 3 log 0, 5 and 10.
				for (var i = 0; i <= steps - 1; i++)
				{
					Log.Write(Mathf.Lerp(min, max, (float)i / (steps - 1)).ToString());
				}
			}
		}
	}
}
