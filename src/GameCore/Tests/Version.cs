/*
 * On Awake, shows the text of the Resources asset "version" in label, prefixed with "v.".
 */
namespace GameCore.Tests
{
	using UnityEngine;

	public class Version : MonoBehaviour
	{
		public UILabel label;
		
		void Awake()
		{
			var ta = Resources.Load<TextAsset>("version");
			label.text = string.Format("v.{0}", ta.text);
		}
	}
}
