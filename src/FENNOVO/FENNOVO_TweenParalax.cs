/*
 * Each frame, sets a sibling parallax object's depth from the anchor tween's progress.
 */
namespace FENNOVO {
    using UnityEngine;

    public class FENNOVO_TweenParalax : MonoBehaviour {
        public UITweener anchor;
        public Vector2 values;

        FENNOVO_parallax_object pralax;
        
        void Update() {
            if(pralax == null)
                pralax = GetComponent<FENNOVO_parallax_object>();
            
            // For example, values (2, 6) at tween factor 0.5 give depth 4.
            pralax.parallax_depth = values.x + (values.y - values.x) * anchor.tweenFactor;
        }
    }
}
