/*
 * Moves a sprite right at speed units per second and pulls it back by length once it is more than
 * length from where it started, so the sprite loops without end.
 */
namespace GameCore.UI.MainMenu
{
    using System.Runtime.CompilerServices;

    using UnityEngine;

    public class UISkyAnimation : MonoBehaviour
    {
        public float length = 1500f;
        public float speed = 1f;
        public float shift = 0;

        public Transform sprite;
        private Vector3 start_pos = Vector3.zero;

        private void Start()
        {
            if (this.sprite == null)
            {
                this.sprite = this.transform;
            }

            // The start is recorded before shift is applied, so shift counts toward the wrap. With
            // shift 300 and length 1500, the first jump comes after 1200 more units.
            start_pos = this.sprite.localPosition;
            this.sprite.localPosition += Vector3.right * shift;
        }


        void Update()
        {
            this.sprite.localPosition += Vector3.right * Time.deltaTime * this.speed;
            if (this.sprite.localPosition.x - start_pos.x > length)
            {
                this.sprite.localPosition -= Vector3.right * length;
            }
        }
    }
}
