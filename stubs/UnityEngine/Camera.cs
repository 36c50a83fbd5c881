// Stand-in for Unity's Camera (engine not rebuilt): nothing is rendered; a camera is an orthographic
// view, looking down +z from its position, of orthographicSize world units (half the height) over the
// Screen, which is what the point conversions map through.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The enabled cameras on active objects of the scene.</summary>
        public static Camera[] allCameras
        {
            get
            {
                var found = new List<Camera>();
                foreach (Camera c in FindObjectsOfType(typeof(Camera)))
                {
                    if (c.enabled)
                        found.Add(c);
                }
                return found.ToArray();
            }
        }

        public float orthographicSize { get; set; } = 5f;

        /// <summary>The layers it draws, one bit a layer: all of them unless changed.</summary>
        public int cullingMask { get; set; } = -1;

        float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        Vector3 origin => transform != null ? transform.position : Vector3.zero;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 o = origin;
            return new Vector3(
                (position.x - o.x) / (2f * orthographicSize * aspect) + 0.5f,
                (position.y - o.y) / (2f * orthographicSize) + 0.5f,
                position.z - o.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 o = origin;
            return new Vector3(
                o.x + (position.x - 0.5f) * 2f * orthographicSize * aspect,
                o.y + (position.y - 0.5f) * 2f * orthographicSize,
                o.z + position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
    }
}
