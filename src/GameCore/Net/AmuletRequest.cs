using GameCore.Data;

using GameCore.UI;
using GameCore.UI.Today;
using GameCore.UI.Amulet;
using GameCore.UI.Common;

using GameCore.Common;
using GameCore.Common.StateMachine;
using MiniJSON;

using Equipment;
using GameCore.UI.Chest;

using UnityEngine;

namespace GameCore.Net
{
	/// <summary>
	/// Has no members, so attaching it adds no behaviour.
	/// </summary>
	public class AmuletRequest : MonoBehaviour
	{

	}
}
