/*
 * Spawns falling sprites at randomized intervals and moves each one across and down with NGUI
 * tweens. Each spawn creates a tween-driven parent with a sprite child. One random value ties
 * together that element's size, depth, parallax and wind drift, and the parent is destroyed when
 * its fall finishes. OnEnable seeds elements that are already partway along their paths, Update
 * adds new ones whenever the randomized wait runs out, and OnDisable destroys every child.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FENNOVO_wind_animation : MonoBehaviour
{
    // удаление\добавление птичек
    public float V_delta_time = 1.0f;                       // кадые через сколько секунд добавлять системой
    /// <summary>
    /// Relative jitter for the spawn interval: 1 s with 0.2 gives waits between 0.8 and 1.2 s.
    /// </summary>
    public float V_delta_time_percent = 0.2f;               // кадые через сколько секунд добавлять системой плюс рандом
    private float V_time_last;
    private float V_time_wait;

    // изображения в анимации
    public List<Sprite> Spr_list = new List<Sprite>();     // список спрайтов
    public float Spr_size = 128;                           // размер элемента
    public float Spr_size_random = 0.15f;                  // рандом размер элемента в процетах

    // направление (анимация)
    public float V_wind_speed = -100;                       // скорость ветра в горизонтали
    public float V_wind_speed_percent = 0.25f;              // рандом скорость ветра в %
    /// <summary>
    /// Absolute jitter added to the wind drift, in the same units as V_wind_speed.
    /// </summary>
    public float V_wind_speed_random = 0;                   // рандом скорость ветра
    /// <summary>
    /// Used as the tween duration in seconds, so a larger value gives a slower fall.
    /// </summary>
    public float V_fall_speed = 5.0f;                       // скорость падения в вертикали
    public float V_fall_speed_random = 0.15f;               // рандом скорость падения в %
    public bool is_rotation_to_direction = false;           // поворачивает вдоль направления падения

    // вращение объектов (анимации)
    public bool is_rotation_ping_pong = false;              // круговое вращение или вправо-влево
    public float V_rotation_speed = 5.0f;                   // скорость вращения
    public float V_rotation_speed_random = 0.15f;           // рандом скорость вращения в %
    public float V_rotation_ping_pong_max = 180;            // угол ping-ponga

    // 3D объект
    public float V_parallax_min = -150;                     // мин. параллакс
    public float V_parallax_max = 150;                      // макс. параллакс
    public int V_depth_min = -150;                          // min
    public int V_depth_max = 150;                           // max

    // Use this for initialization
    void Awake()
    {
        V_time_last = Time.time;
        V_time_wait = GetRandomPercent(V_delta_time, V_delta_time_percent);     // рандомное время
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time - V_time_last > V_time_wait)
        {
            // The timer restarts from now instead of accumulating, so a late frame pushes back
            // later spawns rather than causing a burst.
            V_time_last = Time.time;
            V_time_wait = GetRandomPercent(V_delta_time, V_delta_time_percent);     // рандомное время

            if (gameObject.activeSelf)
            {
                InitPrefabObject();
            }
        }
    }

    // удалить элементы при закрытии панели
    void OnDisable()
    {
        // Destroy takes effect at the end of the frame, so in-flight elements are removed while
        // the loop walks the children.
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    void OnEnable()
    {
        float IniTime;
        // Steps back from one full fall time in random interval steps. Each element's tweenFactor
        // is IniTime divided by V_fall_speed, so 5 s with 1 s steps gives about 1, 0.8, 0.6, 0.4
        // and 0.2, spreading the elements along their paths. The loop ends only while the
        // subtracted intervals stay positive.
        for (IniTime = V_fall_speed; IniTime > 0; IniTime -= GetRandomPercent(V_delta_time, V_delta_time_percent))
        {
            GameObject go = InitPrefabObject();
            go.GetComponent<TweenPosition>().tweenFactor = IniTime / V_fall_speed;
        }
    }

    private float GetRandom(float V_var, float V_var_ran)
    {
        // Uniform in V_var ± V_var_ran.
        return V_var + 2 * (Random.value - 0.5f) * V_var_ran;
    }

    private float GetRandomPercent(float V_var, float V_var_percent)
    {
        return GetRandomPercent(V_var, V_var_percent, 0, -1);
    }

    private float GetRandomPercent(float V_var, float V_var_percent, float V_var_delta)
    {
        return GetRandomPercent(V_var, V_var_percent, V_var_delta, -1);
    }

    /// <summary>
    /// Returns V_var scaled by 1 ± V_var_percent, plus up to ± V_var_delta. A V_ran of -1 draws a
    /// separate fresh random value for each of the two terms; any other V_ran drives both. Example:
    /// 128, 0.15, 0 with V_ran 1 gives 147.2.
    /// </summary>
    private float GetRandomPercent(float V_var, float V_var_percent, float V_var_delta, float V_ran)
    {
        if (V_ran == -1)
        {
            return V_var * (1 + (2 * UnityEngine.Random.value - 1) * V_var_percent) + 2 * (Random.value - 0.5f) * V_var_delta;
        }
        else
        {
            return V_var * (1 + (2 * V_ran - 1) * V_var_percent) + 2 * (V_ran - 0.5f) * V_var_delta;
        }
    }


    private GameObject InitPrefabObject()
    {
        // load
        GameObject New_element = NGUITools.AddChild(gameObject);        // TWEEN
        GameObject New_element_child = NGUITools.AddChild(New_element);
        UI2DSprite Spr = New_element_child.AddComponent<UI2DSprite>();
        // The 0.99 factor keeps the index below Count even when Random.value is 1, so 3 sprites
        // give at most (int)2.97 = 2. An empty list makes this lookup throw.
        Spr.sprite2D = Spr_list[(int)(0.99f * Spr_list.Count * Random.value)];
        // Size, depth, parallax and wind drift all use this one value, so with the default ranges
        // larger sprites also get higher depth and parallax.
        float my_random = Random.value;            // общий рандом для всех PARAMs
        Spr.width = Spr.height = (int)GetRandomPercent(Spr_size, Spr_size_random, 0, my_random);
        Spr.depth = V_depth_min + (int)(my_random * (V_depth_max - V_depth_min));

        // позиция
        Vector3 my_pos = new Vector3((Random.value * 2 - 1) * (400 + Spr.width) - V_wind_speed / 3, 600 + Spr.height, 0);
        // The start x is spread over ±(400 + width) and shifted by -V_wind_speed/3 to offset the
        // drift, which is +33.3 for the default -100. The start y is 600 plus the height.
        New_element.transform.localPosition = my_pos;

        // 3D
        FENNOVO_parallax_object PO_script = New_element_child.AddComponent<FENNOVO_parallax_object>();
        PO_script.parallax_depth = V_parallax_min + my_random * (V_parallax_max-V_parallax_min);

        // tween-анимация ветра
        TweenPosition TP_anim = New_element.AddComponent<TweenPosition>();
        TP_anim.from = my_pos;
        // V_wind_speed is the total horizontal shift over the whole fall, not a rate per second.
        // The end y mirrors the start height.
        TP_anim.to = new Vector3(my_pos.x + GetRandomPercent(V_wind_speed, V_wind_speed_percent, V_wind_speed_random, my_random), -my_pos.y, 0);
        // 5 s with 0.15 gives a duration between 4.25 and 5.75 s, drawn independently of
        // my_random.
        TP_anim.duration = GetRandomPercent(V_fall_speed, V_fall_speed_random);

        TP_anim.Play();
        TP_anim.onFinished.Add(new EventDelegate(delegate
        {
            // Destroying the parent also removes its sprite child.
            Destroy(New_element);
        }));

        // tween-анимация вращения
        if (is_rotation_to_direction)
        {
            // Tilts the child to the direction of travel. With dx -100 and dy -1200, atan(0.083)
            // is 4.76 degrees, which gives -4.76. This branch adds no spin tween.
            float direction_angle = Mathf.Atan((TP_anim.to.x - TP_anim.from.x) / (TP_anim.to.y - TP_anim.from.y)) * -180 / Mathf.PI;
            New_element_child.transform.localEulerAngles = new Vector3(0, 0, direction_angle);
        }
        else if (V_rotation_speed != 0)
        {
            TweenRotation TP_anim_rotation = New_element_child.AddComponent<TweenRotation>();
            TP_anim_rotation.from = new Vector3(0, 0, 0);
            TP_anim_rotation.to = new Vector3(0, 0, 360);
            // Seconds per full turn, jittered the same way as the fall duration.
            TP_anim_rotation.duration = GetRandomPercent(V_rotation_speed, V_rotation_speed_random);
            TP_anim_rotation.style = UITweener.Style.Loop;
            TP_anim_rotation.Play();

            // A random starting phase keeps spinning elements out of step with each other.
            TP_anim_rotation.tweenFactor = Random.value;
        }
        return New_element;
    }
}
