/*
 * Records the screen position of the latest press, readable through LastPosition from anywhere.
 */
using UnityEngine;

namespace GameCore.Tools
{
    public class LastClickPosition : MonoBehaviour
    {
        private static Vector2 last_pos = Vector2.zero;

        public static Vector2 LastPosition
        {
            get { return last_pos; }
        }

        void Update()
        {
            // On mobile it follows the first touch every frame while touching. In the editor it
            // updates only on a left-click press. On other platforms the value stays unchanged.
            if (Application.isMobilePlatform && Input.touchCount > 0)
            {
                last_pos = Input.touches[0].position;
            }
            else if (Application.isEditor && Input.GetMouseButtonDown(0))
            {
                last_pos = Input.mousePosition;
            }
        }
    }

}
