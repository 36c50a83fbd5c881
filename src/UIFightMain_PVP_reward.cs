/*
 * Shows up to three reward amounts (coin, star, leader) as a centred vertical stack. Set hides the
 * whole panel when all three are zero. It shows only the rows with non-zero amounts and writes
 * each number into the row's child label. It then lines those child labels up just right of the
 * widest row, spaces the rows 35 units apart around the centre, and sizes the background sprite to
 * fit.
 */
using UnityEngine;

public class UIFightMain_PVP_reward : MonoBehaviour
{
    public UILabel L_rew;
    public UILabel L_rew_bonus;
    public UILabel L_rew_b_leader;

    UILabel L_rew_;
    UILabel L_rew_bonus_;
    UILabel L_rew_b_leader_;

    /// <summary>
    /// Lets Set run the Awake lookups itself, so it works even if Unity has not yet awoken this
    /// object, and keeps them from running twice.
    /// </summary>
    bool is_awaked;

    #region Awake

    void Awake()
    {
        if (is_awaked == true)
            return;

        is_awaked = true;

        L_rew_ = L_rew.transform.Find("Label").GetComponent<UILabel>();
        L_rew_bonus_ = L_rew_bonus.transform.Find("Label").GetComponent<UILabel>();
        L_rew_b_leader_ = L_rew_b_leader.transform.Find("Label").GetComponent<UILabel>();
    }

    #endregion

    public void Set(int V_rew, int V_rew_bonus, int V_rew_b_leader)
    {
        Awake();

        // The panel is deactivated when all amounts are zero, but the layout code below still
        // runs.
        if (V_rew == 0 && V_rew_bonus == 0 && V_rew_b_leader == 0)
        {
            if (this.gameObject.activeSelf == true)
                this.gameObject.SetActive(false);
        }
        else
        {
            if (this.gameObject.activeSelf == false)
                this.gameObject.SetActive(true);
        }

        int count = 0;
        float max_w = 0;

        #region Coin

        if (V_rew != 0)
        {
            L_rew_.text = V_rew.ToString();

            // The widest row is measured from the parent label's width, not from its child number
            // label.
            if (max_w < L_rew.width)
                max_w = L_rew.width;

            count++;

            if (L_rew.gameObject.activeSelf == false)
                L_rew.gameObject.SetActive(true);
        }
        else
        {
            if (L_rew.gameObject.activeSelf == true)
                L_rew.gameObject.SetActive(false);
        }

        #endregion

        #region Star

        if (V_rew_bonus != 0)
        {
            L_rew_bonus_.text = V_rew_bonus.ToString();

            if (max_w < L_rew_bonus.width)
                max_w = L_rew_bonus.width;

            count++;

            if (L_rew_bonus.gameObject.activeSelf == false)
                L_rew_bonus.gameObject.SetActive(true);
        }
        else
        {
            if (L_rew_bonus.gameObject.activeSelf == true)
                L_rew_bonus.gameObject.SetActive(false);
        }

        #endregion

        #region Leader

        if (V_rew_b_leader != 0)
        {
            L_rew_b_leader_.text = V_rew_b_leader.ToString();

            if (max_w < L_rew_b_leader.width)
                max_w = L_rew_b_leader.width;

            count++;

            if (L_rew_b_leader.gameObject.activeSelf == false)
                L_rew_b_leader.gameObject.SetActive(true);
        }
        else
        {
            if (L_rew_b_leader.gameObject.activeSelf == true)
                L_rew_b_leader.gameObject.SetActive(false);
        }

        #endregion

        // Places the number labels 40 units right of the widest row.
        max_w += 40;

        int cur_i = 0;
        int max_i = count - 1;

        #region rew/bonus/leader

        if (V_rew != 0)
        {
            // Adding the negative of the current coordinate sets it outright: x becomes max_w, and
            // y becomes 35 × (max_i / 2 − cur_i). E.g. with three rows the y values are 35, 0 and
            // -35; with two rows they are 17.5 and -17.5; a single row sits at 0.
            L_rew_.transform.localPosition += Vector3.right * (-L_rew_.transform.localPosition.x + max_w);
            L_rew.transform.localPosition += Vector3.up * (-L_rew.transform.localPosition.y + 35 * ((float)max_i * 0.5f - (float)cur_i));
            cur_i++;
        }

        if (V_rew_bonus != 0)
        {
            L_rew_bonus_.transform.localPosition += Vector3.right * (-L_rew_bonus_.transform.localPosition.x + max_w);
            L_rew_bonus.transform.localPosition += Vector3.up * (-L_rew_bonus.transform.localPosition.y + 35 * ((float)max_i * 0.5f - (float)cur_i));
            cur_i++;
        }

        if (V_rew_b_leader != 0)
        {
            L_rew_b_leader_.transform.localPosition += Vector3.right * (-L_rew_b_leader_.transform.localPosition.x + max_w);
            L_rew_b_leader.transform.localPosition += Vector3.up * (-L_rew_b_leader.transform.localPosition.y + 35 * ((float)max_i * 0.5f - (float)cur_i));
            cur_i++;
        }

        #endregion

        // 35 units per shown row plus 50, with a floor of 120: one row gives 120 instead of 85,
        // and three rows give 155.
        GetComponent<UI2DSprite>().height = 35 * cur_i + 50;

        if (GetComponent<UI2DSprite>().height < 120)
            GetComponent<UI2DSprite>().height = 120;
    }

    #region Update

    void Update()
    {

    }

    #endregion
}
