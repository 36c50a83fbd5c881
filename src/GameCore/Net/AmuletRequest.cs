/*
 * Declares an empty AmuletRequest component with no fields or methods.
 */
using GameCore.Data;

using GameCore.UI;
using GameCore.UI.Common;

using GameCore.Common;
using MiniJSON;


using UnityEngine;

namespace GameCore.Net
{
	public class AmuletRequest : MonoBehaviour
	{

	}
}
