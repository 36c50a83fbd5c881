/*
 * Scrolls Tr_main_obj vertically by moving a target value, loc_pos_y, that the transform eases
 * toward. OnPress and OnRelease toggle isDrag, and OnDrag feeds scaled finger deltas into Move.
 * Update runs ScrUpdate in fixed ticks of about 0.033 seconds; each tick eases the transform,
 * measures a smoothed velocity while dragging and keeps moving by it after release. Bands of width
 * min_pos_div and max_pos_div inside [min_pos, max_pos] resist drags into them and spring the
 * target back out once released.
 */
using UnityEngine;

public class FENNOVO_Scroller : MonoBehaviour
{
    public float SpringPower = 1.5f;
    public float SpringPower_inerc = 1.5f;
    public float SpringSpeed = 25;
    /// <summary>
    /// ShadowMnog caps ShadowMnog_cur, the fraction of the transform-to-target gap closed per tick;
    /// ShadowMnog_add is how much that fraction changes per tick.
    /// </summary>
    [Space(5, order = 0)]
    [Header("Переменные для настройки реакции", order = 1)]
    [Space(15, order = 2)]
    public float ShadowMnog = 0.5f;
    public float ShadowMnog_add = 0.02f;

    /// <summary>
    /// inercia is the weight of the newest movement when blending the drag velocity. The frictions
    /// damp that velocity after release, and a velocity past inercia_spring_deactivator turns the
    /// spring off for that tick.
    /// </summary>
    [Space(5, order = 0)]
    [Header("Переменные для настройки инерции", order = 1)]
    [Space(15, order = 2)]
    public float inercia = 0.5f;
    public float inercia_friction = 0.9f;
    public float inercia_extra_friction = 0.5f;
    public float inercia_spring_deactivator = 50f;
    public float sensitivity = 1;

    [Space(5, order = 0)]
    [Header("Пространственные переменные", order = 1)]
    [Space(15, order = 2)]
    public float min_pos = -500;
    public float max_pos = 500;
    public float min_pos_div = 200;
    public float max_pos_div = 200;

    public bool isResetOnAwake = false;
    public Transform Tr_main_obj;
    private float DragMnog = 1;
    private float loc_pos_y;
    private float ShadowMnog_cur;
    private float inerc_val = 0;
    private float last_pos;
    void Awake()
    {
        if (isResetOnAwake)
            Tr_main_obj.localPosition = Vector3.up * (min_pos + min_pos_div);
    }

    void OnEnable()
    {
        last_pos = loc_pos_y = Tr_main_obj.localPosition.y;
    }

    bool isDrag = false;

    /// <summary>
    /// Отлавливаем событие нажатия на коллайдер объекта.
    /// </summary>
    public void OnPress(bool isDown)
    {
        if (isDown)
        {
            if (!isDrag)
            {
                // A new press resyncs the target to the transform, which ends leftover easing, and
                // resets last_pos so the first drag tick records no jump.
                if (Tr_main_obj.localPosition.y != loc_pos_y)
                {
                    loc_pos_y = Tr_main_obj.localPosition.y;
                }
                last_pos = loc_pos_y;
            }
            isDrag = true;
        }
        else
        {
            isDrag = false;
        }
    }

    public void OnRelease()
    {
        isDrag = false;
    }

    //Событие DRAG, в качестве параметра выступает вектор смещения касания
    public void OnDrag(Vector2 delta)
    {
        if (isDrag)
        {
            // DragMnog is 1136 divided by the screen height, so a 10-pixel drag on a
            // 568-pixel-high screen moves the target 20 units at sensitivity 1.
            Move(delta.y * DragMnog * sensitivity);
        }
    }

    public void resetPosition()
    {
        Tr_main_obj.localPosition = new Vector3(Tr_main_obj.localPosition.x, min_pos, Tr_main_obj.localPosition.z);
    }

    float V_update_timing = 0;
    void Update()
    {
        // Each pass consumes 0.033 seconds while more than 0.03 remain, with at most 11 passes per
        // frame; a 0.1-second frame gives three passes and leaves 0.001. The remainder can dip
        // below zero and is clamped to zero.
        V_update_timing += Time.deltaTime;
        int i = 10;
        while (V_update_timing > 0.03f)
        {
            V_update_timing -= 0.033f;
            ScrUpdate();
            if (i-- <= 0)
                break;
        }
        if (V_update_timing < 0)
            V_update_timing = 0;
    }

    /// <summary>
    /// This is the spring-back step, and it is zero outside the zones. Inside a zone val is scaled
    /// by 1 - r^SpringPower_inerc, which is strongest at the outer limit. With max_pos 500,
    /// max_pos_div 200, SpringPower_inerc 1.5 and the target at 400, r is 0.5 and a step of -25
    /// becomes about -16.
    /// </summary>
    void Move_spring(float val)
    {
        if (loc_pos_y > max_pos - max_pos_div)
        {
            val *= UpperPower(true);
        }
        else if (loc_pos_y < min_pos + min_pos_div)
        {
            val *= DownerPower(true);
        }
        else
        {
            val = 0;
        }

        if (Mathf.Abs(val) < 0.1f)
            val = 0;
        loc_pos_y += val;

        if (loc_pos_y > max_pos)
        {
            loc_pos_y = max_pos;
        }
        else if (loc_pos_y < min_pos)
        {
            loc_pos_y = min_pos;
        }
    }

    /// <summary>
    /// Only a step pointing further outward inside a zone is reduced, by r^SpringPower, and the
    /// factor reaches zero at the limit. With the same numbers a +10 drag at 400 becomes about
    /// +3.5. The result is clamped to [min_pos, max_pos].
    /// </summary>
    void Move(float val)
    {
        if (val == 0)
            return;

        if (val > 0 && loc_pos_y > max_pos - max_pos_div)
        {
            val *= UpperPower(false);
        }
        else if (val < 0 && loc_pos_y < min_pos + min_pos_div)
        {
            val *= DownerPower(false);
        }
        loc_pos_y += val;

        if (loc_pos_y > max_pos)
        {
            loc_pos_y = max_pos;
        }
        else if (loc_pos_y < min_pos)
        {
            loc_pos_y = min_pos;
        }
    }

    void ScrUpdate()
    {
        DragMnog = 1136 / (float)Screen.height;
        if (isDrag)
        {
            ShadowMnog_cur += ShadowMnog_add;
        }
        else if (Tr_main_obj.localPosition.y == loc_pos_y)
        {
            ShadowMnog_cur -= ShadowMnog_add;
        }

        if (ShadowMnog_cur > ShadowMnog)
        {
            ShadowMnog_cur = ShadowMnog;
        }
        else if (ShadowMnog_cur < 0.05f)
        {
            ShadowMnog_cur = 0.05f;
        }

        // Each tick the transform moves by the gap z times ShadowMnog_cur; a gap of 10 at 0.5
        // moves it 5 units.
        float z = Tr_main_obj.localPosition.y - loc_pos_y;
        if (Mathf.Abs(z) < 0.5f)
            Tr_main_obj.localPosition -= Vector3.up * z;
        Tr_main_obj.localPosition -= Vector3.up * (z * ShadowMnog_cur);

        // After release, a target inside a zone is pulled back. Outward velocity weakens the pull:
        // with SpringSpeed 25 and inercia_spring_deactivator 50, a velocity of 25 halves the step
        // to 12.5 and one above 50 cancels it, while inward velocity strengthens it.
        if (!isDrag)
        {
            if (loc_pos_y > max_pos - max_pos_div)
            {
                if (inerc_val > 0)
                {
                    inerc_val *= inercia_extra_friction;
                }

                float val = -SpringSpeed;
                if (inerc_val > inercia_spring_deactivator)
                {
                    val = 0;
                }
                else
                {
                    val *= 1 - inerc_val / inercia_spring_deactivator;
                }

                Move_spring(val * DragMnog);
            }
            else if (loc_pos_y < min_pos + min_pos_div)
            {
                if (inerc_val < 0)
                {
                    inerc_val *= inercia_extra_friction;
                }

                float val = SpringSpeed;
                if (inerc_val < -inercia_spring_deactivator)
                {
                    val = 0;
                }
                else
                {
                    val *= 1 + inerc_val / inercia_spring_deactivator;
                }
                Move_spring(val * DragMnog);
            }
        }

        // INERCIA BRO
        if (isDrag)
        {
            // Changes under 0.1 count as none. A still finger decays the velocity by (1 - inercia)
            // cubed, which is 0.125 at 0.5. A moving tick is blended in twice, so from rest a
            // change of 10 gives 7.5.
            float val = loc_pos_y - last_pos;
            if (Mathf.Abs(val) < 0.1f)
                val = 0;
            last_pos = loc_pos_y;
            inerc_val = inerc_val * (1 - inercia) + val * inercia;
            if (val == 0)
            {
                inerc_val = inerc_val * (1 - inercia) * (1 - inercia);
            }
            else
            {
                inerc_val = inerc_val * (1 - inercia) + val * inercia;
            }
        }
        else
        {
            Move(inerc_val);
            inerc_val *= inercia_friction;
            if (Mathf.Abs(inerc_val) < 0.1f)
                inerc_val = 0;
        }
    }

    /// <summary>
    /// r = (max_pos - loc_pos_y) / max_pos_div runs from 1 at the zone's inner edge to 0 at
    /// max_pos. Drags use r^SpringPower and spring-back uses 1 - r^SpringPower_inerc.
    /// </summary>
    float UpperPower(bool is_to_max)
    {
        if (is_to_max)
            return 1 - Mathf.Pow((max_pos - loc_pos_y) / max_pos_div, SpringPower_inerc);

        return Mathf.Pow((max_pos - loc_pos_y) / max_pos_div, SpringPower);
    }

    float DownerPower(bool is_to_max)
    {
        if (is_to_max)
            return 1 - Mathf.Pow((loc_pos_y - min_pos) / min_pos_div, SpringPower_inerc);

        return Mathf.Pow((loc_pos_y - min_pos) / min_pos_div, SpringPower);
    }
}
