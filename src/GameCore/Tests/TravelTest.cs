/*
 * A component whose only public method, Test1, has an empty body.
 */
using UnityEngine;

namespace GameCore.Tests
{
	public class TravelTest : MonoBehaviour
	{
		public void Test1()
		{

		}
	}
}
