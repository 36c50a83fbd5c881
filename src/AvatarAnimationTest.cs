/*
 * Runs an idle animation for a layered avatar. Start finds the body, head and two-segment arms by
 * child name and records rest positions. FixedUpdate places the head and upper arms by the scale
 * of Avatar_top. Update restarts TweenRotation tweens on three separate random timers, one each
 * for the head, right arm and left arm. When a timer expires, each part it drives tweens from its
 * current z angle to a newly drawn one. Every animated part needs a TweenRotation.
 */
using UnityEngine;

public class AvatarAnimationTest : MonoBehaviour
{
    Transform Body;
    Transform Head;
    Transform Left_arm_top;
    Transform Left_arm_bottom;
    Transform Right_arm_top;
    Transform Right_arm_bottom;
    private float V_head_timer;
    private float V_head_time;
    private float V_ra_time;
    private float V_ra_timer;
    private float V_la_time;
    private float V_la_timer;
    private Vector3 V_right_arm_pos = new Vector3(0f, 0f, 0f);
    private Vector3 V_left_arm_pos = new Vector3(0f, 0f, 0f);
    private Vector3 V_head_pos = new Vector3(0f, 0f, 0f);

    void Start()
    {
        // Each lower arm segment is found under its upper segment by the same anchor name, so the
        // hierarchy must nest identically named children.
        Body = transform.Find("Avatar_bottom").Find("Top_anchor");
        Head = Body.Find("Head_anchor");
        Left_arm_top = Body.Find("LeftHand_anchor");
        Left_arm_bottom = Left_arm_top.Find("LeftHand_anchor");
        Right_arm_top = Body.Find("RightHand_anchor");
        Right_arm_bottom = Right_arm_top.Find("RightHand_anchor");

        // Rest positions are captured once. FixedUpdate multiplies these stored values, not the
        // current ones, so scaling never compounds from frame to frame.
        V_right_arm_pos = Right_arm_top.localPosition;
        V_left_arm_pos = Left_arm_top.localPosition;
        V_head_pos = Head.localPosition;

        V_head_time = Time.time;
        // First delays fall between 1.5 and 6.5 seconds, so the parts usually start at different
        // times.
        V_head_timer = 1.5f + 5f * Random.value;

        V_ra_time = Time.time;
        V_ra_timer = 1.5f + 5f * Random.value;
        V_la_time = Time.time;
        V_la_timer = 1.5f + 5f * Random.value;
    }

    void FixedUpdate()
    {
        // Upper arms follow Avatar_top's scale fully: a rest x of 20 at scale 1.5 becomes 30. Z is
        // forced to 0.
        Right_arm_top.localPosition = new Vector3(V_right_arm_pos.x * Body.Find("Avatar_top").localScale.x, V_right_arm_pos.y * Body.Find("Avatar_top").localScale.y, 0f);
        Left_arm_top.localPosition = new Vector3(V_left_arm_pos.x * Body.Find("Avatar_top").localScale.x, V_left_arm_pos.y * Body.Find("Avatar_top").localScale.y, 0f);
        // The head moves half as much, by a factor of 1 + 0.5*(scale - 1). Scale 1.2 gives 1.1, so
        // a rest y of 40 becomes 44.
        Head.localPosition = new Vector3(V_head_pos.x * (1f + 0.5f * (-1f + Body.Find("Avatar_top").localScale.x)), V_head_pos.y * (1f + 0.5f * (-1f + Body.Find("Avatar_top").localScale.y)), 0f);
    }

    void Update()
    {
        if (Time.time > V_head_time + V_head_timer)
        {
            V_head_time = Time.time;
            // Later head intervals range from 1.5 to 7.5 seconds.
            V_head_timer = 1.5f + 6f * Random.value;
            
            float head_vec = 0f;
            // Two separate draws pick the target. The first gives -5 for 45%. For the rest, a
            // fresh draw below 0.9 gives 5, so about 49.5% give 5 and about 5.5% return the head
            // to 0.
            if (Random.value < 0.45f) head_vec = -5f;
                else if (Random.value < 0.9f) head_vec = 5f;

            float Head_cur_rotation = Head.localEulerAngles.z;
            // localEulerAngles reports 0 to 360, so 350 becomes -10. This keeps the from value in
            // the same signed range as the targets.
            if (Head_cur_rotation > 180f) Head_cur_rotation -= 360f;

            Head.GetComponent<TweenRotation>().from = new Vector3(0f, 0f, Head_cur_rotation);
            Head.GetComponent<TweenRotation>().to = new Vector3(0f, 0f, head_vec);
            // Resetting before PlayForward restarts the tween at its new from value.
            Head.GetComponent<TweenRotation>().ResetToBeginning();
            Head.GetComponent<TweenRotation>().PlayForward();
        }

        if (Time.time > V_ra_time + V_ra_timer)
        {
            V_ra_time = Time.time;
            // Arm intervals are (1.5 to 3.5) times 6, so 9 to 21 seconds.
            V_ra_timer = (1.5f + 2f * Random.value) * 6f;

            float Right_hand_cur_rotation = Right_arm_top.localEulerAngles.z;
            if (Right_hand_cur_rotation > 180f) Right_hand_cur_rotation -= 360f;

            float left_hand_vec = 0f;

            float rd = Random.value;
            // One draw in five equal bands sets the upper right arm to -15, -10 or -5 degrees, to
            // its current angle (no movement), or to 0 when rd is 0.8 or more.
            if (rd < 0.2f) left_hand_vec = -15f;
            else if (rd < 0.4f) left_hand_vec = -10f;
            else if (rd < 0.6f) left_hand_vec = -5f;
            else if (rd < 0.8f) left_hand_vec = Right_hand_cur_rotation;

            Right_arm_top.GetComponent<TweenRotation>().from = new Vector3(0f, 0f, Right_hand_cur_rotation);
            Right_arm_top.GetComponent<TweenRotation>().to = new Vector3(0f, 0f, left_hand_vec);
            Right_arm_top.GetComponent<TweenRotation>().ResetToBeginning();
            Right_arm_top.GetComponent<TweenRotation>().PlayForward();


            Right_hand_cur_rotation = Right_arm_bottom.localEulerAngles.z;
            if (Right_hand_cur_rotation > 180f) Right_hand_cur_rotation -= 360f;

            left_hand_vec = 0f;

            rd = Random.value;
            // The lower segment uses a fresh draw over the same bands: its current angle, 3, 6,
            // 10, or 0.
            if (rd < 0.2f) left_hand_vec = Right_hand_cur_rotation;
            else if (rd < 0.4f) left_hand_vec = 3f;
            else if (rd < 0.6f) left_hand_vec = 6f;
            else if (rd < 0.8f) left_hand_vec = 10f;

            Right_arm_bottom.GetComponent<TweenRotation>().from = new Vector3(0f, 0f, Right_hand_cur_rotation);
            Right_arm_bottom.GetComponent<TweenRotation>().to = new Vector3(0f, 0f, left_hand_vec);
            Right_arm_bottom.GetComponent<TweenRotation>().ResetToBeginning();
            Right_arm_bottom.GetComponent<TweenRotation>().PlayForward();
        }

        if (Time.time > V_la_time + V_la_timer)
        {
            V_la_time = Time.time;
            V_la_timer = (1.5f + 2f * Random.value) * 6f;

            float Left_hand_cur_rotation = Left_arm_top.localEulerAngles.z;
            if (Left_hand_cur_rotation > 180f) Left_hand_cur_rotation -= 360f;

            float left_hand_vec = 0f;

            float rd = Random.value;
            // The upper left arm uses the bands current angle, 5, 10, 15, or 0. The lower segment
            // below uses the same table with its own draw.
            if (rd < 0.2f) left_hand_vec = Left_hand_cur_rotation;
            else if (rd < 0.4f) left_hand_vec = 5f;
            else if (rd < 0.6f) left_hand_vec = 10f;
            else if (rd < 0.8f) left_hand_vec = 15f;

            Left_arm_top.GetComponent<TweenRotation>().from = new Vector3(0f, 0f, Left_hand_cur_rotation);
            Left_arm_top.GetComponent<TweenRotation>().to = new Vector3(0f, 0f, left_hand_vec);
            Left_arm_top.GetComponent<TweenRotation>().ResetToBeginning();
            Left_arm_top.GetComponent<TweenRotation>().PlayForward();


            Left_hand_cur_rotation = Left_arm_bottom.localEulerAngles.z;
            if (Left_hand_cur_rotation > 180f) Left_hand_cur_rotation -= 360f;

            left_hand_vec = 0f;

            rd = Random.value;
            if (rd < 0.2f) left_hand_vec = Left_hand_cur_rotation;
            else if (rd < 0.4f) left_hand_vec = 5f;
            else if (rd < 0.6f) left_hand_vec = 10f;
            else if (rd < 0.8f) left_hand_vec = 15f;

            Left_arm_bottom.GetComponent<TweenRotation>().from = new Vector3(0f, 0f, Left_hand_cur_rotation);
            Left_arm_bottom.GetComponent<TweenRotation>().to = new Vector3(0f, 0f, left_hand_vec);
            Left_arm_bottom.GetComponent<TweenRotation>().ResetToBeginning();
            Left_arm_bottom.GetComponent<TweenRotation>().PlayForward();
        }
    }
}
