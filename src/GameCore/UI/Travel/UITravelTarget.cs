/*
 * One selectable travel target. Set fills its labels and stores the id, and OnClick sends that id
 * as a TravelGoto request.
 */
using GameCore.Common;
using UnityEngine;

namespace GameCore.UI.Travel
{
    public class UITravelTarget : MonoBehaviour
    {
        public UILabel name_label;
        public UILabel description_label;

        public UIButton target_button;

        public UI2DSprite icon_lock;
        public UI2DSprite icon_glass;

        /// <summary>
        /// Not serialized, so the id is only ever set by Set at runtime and stays 0 until then.
        /// </summary>
        [System.NonSerialized]
        public int id;

        public void Set(int id, string name, string description, bool active)
        {
            name_label.text = name;
            description_label.text = description;

            target_button.isEnabled = active;

            // The lock icon is shown when the target is inactive and the glass icon when it is
            // active. Each is toggled only when its state differs.
            if (icon_lock.gameObject.activeSelf == active)
            {
                icon_lock.gameObject.SetActive(!active);
            }
            if (icon_glass.gameObject.activeSelf != active)
            {
                icon_glass.gameObject.SetActive(active);
            }

            this.id = id;
        }

        public void OnClick()
        {
            ActionManager.RequestClass_add(ActionManager.RequestTypes.TravelGoto, id);
        }
    }
}
