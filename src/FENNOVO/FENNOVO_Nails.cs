namespace FENNOVO {
    using UnityEngine;

    /// <summary>
    /// While switched on, the object keeps its distance to target, so it moves along with it.
    /// </summary>
    public class FENNOVO_Nails : MonoBehaviour {
        public Transform target;

        bool isOn;
        Vector3 distance;

        public void Switch(bool on) {
            isOn = on && target != null;
            if (isOn)
                distance = transform.position - target.position;
        }

        void LateUpdate() {
            if (isOn && target != null)
                transform.position = target.position + distance;
        }
    }
}
