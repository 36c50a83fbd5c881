/*
 * Holds one icon sprite reference and has no behaviour.
 */
namespace GameCore.UI.Fight {
    using UnityEngine;

    public class UIReward_v2_resource : MonoBehaviour
    {
        public UI2DSprite icon;
    }
}
