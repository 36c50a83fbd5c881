using System.Collections.Generic;
using UnityEngine;

namespace GameCore.UI.Common.Parts
{
    /// <summary>
    /// Fight log of the PvP screen: the messages of the last snapshot, one a line.
    /// </summary>
    public class UIBattleLog : MonoBehaviour
    {
        public UILabel label;

        public void Set(List<string> messages)
        {
            label.text = messages == null ? string.Empty : string.Join("\n", messages.ToArray());
        }
    }
}
