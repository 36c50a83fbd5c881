/*
 * Makes a widget flicker by drawing a new random scale and a new random alpha every frame.
 */
using UnityEngine;

public class FENNOVO_star_blinking : MonoBehaviour {

    private UIWidget UIW;

    public float Scale_random = 0.05f;          // разброс размера звезды
    public float Alpha_random_max = 1;          // альфа
    public float Alpha_random = 0.05f;          // разброс альфы звезды



    // Use this for initialization
    void Start () {
	
	}

    // Update is called once per frame
    void Update () {
        float sc_ran = 1;
        if (Scale_random > 0)
        {
            // Scale is uniform in 1 ± Scale_random, so 0.05 gives 0.95 to 1.05, and z stays at 1.
            sc_ran = 1+(Random.value-0.5f)*2*Scale_random;
            transform.localScale = new Vector3(sc_ran,sc_ran,1);
        }

        if (Alpha_random > 0 || Alpha_random_max < 1)
        {
            // Alpha drops below Alpha_random_max by up to Alpha_random, so 1 and 0.05 give 0.95 to
            // 1. It is clamped at 0.
            sc_ran = Alpha_random_max - Random.value * Alpha_random;
            if (sc_ran < 0)
            {
                sc_ran = 0;
            }

            if (UIW == null)
            {
                // Fetched and cached on first use, so a UIWidget must be on this object.
                UIW = GetComponent<UIWidget>();
            }
            UIW.alpha = sc_ran;
        }
    }
}
