/*
 * Darkens Target while it is pressed by raising its UIWidget alpha toward V_max_alpha, then fades
 * it back to zero. A call to Pressed holds the current darkness for up to three seconds before the
 * fade resumes.
 */
using UnityEngine;

public class ClickToBlack : MonoBehaviour
{
    public GameObject Target;
    public float V_max_alpha = 0.25f;
    public float V_speed = 0.01f;
    private float V_alpha = 0;
    private bool Is_pressed;
    private bool Is_clicked;
    private float V_clicked;

    public void Pressed()
    {
        Is_clicked = true;
        V_clicked = Time.time;
    }

    void OnDragOut()
    {
        Is_pressed = false;
    }

    void OnPress(bool isPressed)
    {
        Is_pressed = isPressed;
    }

    void Update()
    {
        if (Is_pressed)
        {
            // Alpha rises four times faster than it fades. With the defaults it climbs 0.04 per
            // frame and reaches 0.25 in 7 frames, while fading at 0.01 takes 25.
            V_alpha += V_speed * 4f;
            if (V_alpha > V_max_alpha) V_alpha = V_max_alpha;
            // The press also ends once no mouse button or touch is held, whether or not
            // OnPress(false) arrives.
            if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && (Input.touchCount == 0)) Is_pressed = false;
            Vector4 Value = Target.GetComponent<UIWidget>().color;
            Target.GetComponent<UIWidget>().color = new Vector4(Value.x, Value.y, Value.z, V_alpha);
            return;
        }
        else if (V_alpha > 0)
        {
            if (!Is_clicked)
            {
                V_alpha -= V_speed;
            }
            else
            {
                // Alpha stays put until more than 3 seconds have passed since Pressed.
                if (Time.time - V_clicked > 3) Is_clicked = false;
            }
            if (V_alpha <= 0)
            {
                V_alpha = 0;
            }
            Vector4 Value = Target.GetComponent<UIWidget>().color;
            Target.GetComponent<UIWidget>().color = new Vector4(Value.x, Value.y, Value.z, V_alpha);
        }
    }
}
