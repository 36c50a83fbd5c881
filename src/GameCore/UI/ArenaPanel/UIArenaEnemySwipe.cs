/*
 * A component whose OnSwipe handler performs no action.
 */
using UnityEngine;

namespace GameCore.UI.ArenaPanel {
	public class UIArenaEnemySwipe: MonoBehaviour {

		void OnSwipe() {

		}

	}

}
