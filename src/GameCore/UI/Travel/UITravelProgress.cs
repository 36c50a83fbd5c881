/*
 * Shows a travel time string and returns to the main menu on close.
 */
using GameCore.Common;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Travel
{
    public class UITravelProgress : MonoBehaviour, UIRootNode
    {
        public UILabel time_label;

        public void Set(string time)
        {
            time_label.text = time;
        }

        public void OnClose()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu);
        }
    }
}
