/*
 * Writes three integers as text into three labels, in the same order as the arguments.
 */
using UnityEngine;

namespace GameCore.UI
{
    public class UIResourceIndicator : MonoBehaviour
    {
        
        public UILabel item_1_label;
        public UILabel item_2_label;
        public UILabel item_3_label;

        public void Set(int value_1, int value_2, int value_3)
        {
            item_1_label.text = value_1.ToString();
            item_2_label.text = value_2.ToString();
            item_3_label.text = value_3.ToString();
        }
    }
}
