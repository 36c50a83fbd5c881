/*
 * Hosts entry points for a background sound switch test; each method returns at once without doing
 * any work.
 */
using System.Collections;
using UnityEngine;
using GameCore.UI.Common;

namespace GameCore.Tests
{
    public class MainPanelTest : MonoBehaviour
    {
        public void RunBackgroundSoundSwitchTest()
        {
        }


        private IEnumerator BackgroundSoundSwitchTestProcess()
        {
            yield break;
        }


        public void JumpToBackgroundEnd()
        {
        }
    }
}
