using System.Collections.Generic;
using UnityEngine;

public class FENNOVO_star_bang_animation : MonoBehaviour {

    private List<GameObject> L_go_elements = new List<GameObject>(); // создание объектов

    public GameObject Obj_prefab;              // префаб элемента взрыва
    public int element_nums = 5;               // кол-во элементов
    public float angle_min = 0;                // какой минимальный угол
    public float angle_max = 360;              // какой максимальный угол
    public float dist_min;                     // минимально отстоит от краёв префаба от центра
    public float dist_max = 360;               // максимально отстоит от краёв префаба от центра
    public float scale_min;                    // минимальный скейл элемента
    public float scale_max = 2;                // максимальный скейл элемента
    public float alpha_min;                    // минимальная прозрачность
    public float alpha_max = 2;                // максимальная прозрачность
    public float depth_min;                    // минимальный depth
    public float depth_max = 150;              // максимальный depth
    public float paralax_min;                  // минимальный параллакс
    public float paralax_max = 150;            // максимальный параллака

    void OnEnable()
    {
        // Elements are created only on the first enable; later enables reuse them and only
        // re-randomise. The prefab itself goes in last, so element_nums - 1 clones plus the prefab
        // make element_nums in total. With element_nums of 0 or 1, only the prefab is moved.
        if (L_go_elements.Count < 1)
        {
            // создадим первый объект
            for (int i = 1; i < element_nums; i++)
            {
                L_go_elements.Add(NGUITools.AddChild(gameObject, Obj_prefab));
            }
            L_go_elements.Add(Obj_prefab);
        }

        foreach (GameObject go in L_go_elements)
        {
            // задаим случайный угол разброса
            float temp_angle = angle_min + Random.value * (angle_max - angle_min);
            float temp_angle_rad = temp_angle * Mathf.PI / 180.0f;

            // задаим случайную дистанцию
            float temp_random_dist = Random.value;
            float temp_distance = V_ran(dist_min, dist_max, temp_random_dist);
            Vector3 mypos = Vector3.right * temp_distance * Mathf.Cos(temp_angle_rad) + Vector3.up * temp_distance * Mathf.Sin(temp_angle_rad);

            // задаим позицию, угол, скейл
            go.transform.localPosition = mypos;
            // Rotating by the spread angle turns each element to face along its own ray from the
            // centre.
            go.transform.localEulerAngles = Vector3.forward * temp_angle;
            go.transform.localScale = Vector3.one * V_ran(scale_min, scale_max, temp_random_dist);

            // задаим прозрачность
            if (go.GetComponent<UI2DSprite>() != null)
            {
                go.GetComponent<UI2DSprite>().depth = (int)V_ran(depth_min, depth_max, temp_random_dist);
                go.GetComponent<UI2DSprite>().alpha = V_ran(alpha_min, alpha_max, temp_random_dist);
            }

            // задаим параллакс
            if (go.GetComponent<FENNOVO_parallax_object>() != null)
            {
                go.GetComponent<FENNOVO_parallax_object>().parallax_depth = V_ran(paralax_min, paralax_max, temp_random_dist);
                go.GetComponent<FENNOVO_parallax_object>().SetStartPos(mypos);
                go.GetComponent<FENNOVO_parallax_object>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Linear blend between min and max. For example, min 0, max 150 and ran 0.25 give 37.5.
    /// </summary>
    private float V_ran(float min, float max, float ran)
    {
        return min + ran * (max - min);
    }


    // Update is called once per frame
    void Update()
    {

    }
}
