/*
 * Shows a busy indicator that moves one step every V_delta_time seconds. With a label it appends 1
 * to V_pos_nums dots to the label's starting text; without one it turns the object by one
 * clockwise step.
 */
using UnityEngine;

public class FENNOVO_updating_circle : MonoBehaviour {

    public UILabel L_text;
    public int V_pos_nums = 12;
    public float V_delta_time = 1f / 10;
    // private
    private float V_last_pos_time;
    private bool is_play_anim;
    private int V_dot_nums;
    private string text;



    void Awake()
    {
        if (L_text != null)
        {
            // Read once, so each tick rebuilds the dots from the starting text instead of piling
            // them up.
            text = L_text.text;
        }
    }

    void OnEnable()
    {
        V_last_pos_time = Time.time;
        is_play_anim = true;
    }

    void OnDisable()
    {
        is_play_anim = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time - V_last_pos_time > V_delta_time)
        {
            // Advances by one step instead of jumping to Time.time, so the cadence holds. After a
            // stall, one missed step is caught up per frame.
            V_last_pos_time += V_delta_time;

            if (L_text!=null)
            {
                V_dot_nums += 1;
                if (V_dot_nums > V_pos_nums)
                {
                    V_dot_nums = 1;
                }
                L_text.text = text;
                for (int i = 0; i < V_dot_nums; i++)
                {
                    L_text.text += ".";
                }
            }
            else
            {
                // Integer division: 12 positions give -30 degrees per step and 7 give -51.
                transform.localEulerAngles += Vector3.forward * (-360 / V_pos_nums);
            }
        }
    }
}
