/*
 * Puts one fixed avatar image URL on the assigned master model, and does nothing if no master is
 * set.
 */
namespace GameCore.UI.Maniken
{
    using System.Runtime.CompilerServices;

    using UnityEngine;

    public class ManikenWearTest : MonoBehaviour
    {
        public UIManikenMasterNGUI master;

        public void WearBarbarian()
        {
            if (this.master != null)
            {
                this.master.WearAvatar(
                    "http://203.0.113.10/maneken/h_wb_42_43_44_45_46_47_49_48_411842498_avatar0.png?1.2");
            }
        }
    }
}
