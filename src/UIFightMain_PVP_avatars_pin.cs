/*
 * Holds five pooled avatar rows that follow a pin transform. Awake takes the rows from the pool.
 * Each Update places the group at the pin's position plus an offset, stacks the rows pin_div
 * apart, and moves the group 1200 units up when no pin is set. InitAvatars fills the rows in list
 * order, while UpdateHealthBars finds rows by server id.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCore.UI.FightMain_PVP;
using GameCore.Common;

public class UIFightMain_PVP_avatars_pin : MonoBehaviour
{
    public GameObject Obj_best;
    public bool show_best;
    Transform Tr_pin;
    Vector3 Pin_pos;
    float pin_div;
    /// <summary>
    /// Rows are fixed at five, and InitAvatars indexes them by list position, so it expects at most
    /// five players.
    /// </summary>
    Transform[] Tr_lines = new Transform[5];
    UIFightMain_PVP_players_avatars[] Avatars_lines = new UIFightMain_PVP_players_avatars[5];

    List<UIFightMain_PVP.players> L_players = new List<UIFightMain_PVP.players>();

    void Awake()
    {
        for (int i = 0; i < Tr_lines.Length; i++)
        {
            Tr_lines[i] = GetComponent<FENNOVO_pool_manager>().Get_Item();
            Avatars_lines[i] = Tr_lines[i].GetComponent<UIFightMain_PVP_players_avatars>();
            // Adds the row index to each row's image id so that every row unloads its own avatar
            // in Clear.
            Avatars_lines[i].Avatar_img_id += i;
        }
    }

    void Update()
    {
        if (Obj_best.activeSelf != show_best)
        {
            Obj_best.SetActive(show_best);
        }

        if (Tr_pin != null)
        {
            // E.g. a pin at (100, 0) with offset (10, 20) puts the group at (110, 20), and with
            // pin_div 40 the third row sits at y = -80.
            transform.localPosition = Tr_pin.transform.localPosition + Pin_pos;

            for (int i = 0; i < Tr_lines.Length; i++)
            {
                Tr_lines[i].localPosition = Vector3.down * (pin_div * i);
            }
        }
        else
        {
            transform.localPosition = Vector3.up * 1200;
        }
    }

    public void UpdateHealthBars(List<UIFightMain_PVP.players> L_pl, int type)
    {
        for (int i = 0; i < L_pl.Count; i++)
        {
            for (int j = 0; j < Avatars_lines.Length; j++)
            {
                // Each player updates every row with a matching id; rows with no match keep their
                // last bar.
                if (Avatars_lines[j].id_sv == L_pl[i].id)
                {
                    Avatars_lines[j].SetHealthBar(L_pl[i].health_left, L_pl[i].health_max);
                }
            }
        }
    }

    public void InitAvatars(List<UIFightMain_PVP.players> L_pl, int type)
    {
        L_players.Clear();

        for (int i = 0; i < L_pl.Count; i++)
        {
            L_players.Add(L_pl[i]);

            // Type 0 only records the players; 1 fills rows without a health bar; 2 fills them
            // with a health bar.
            if (type > 0)
            {
                Avatars_lines[i].gameObject.SetActive(true);
                Avatars_lines[i].SetValue(L_pl[i].id, L_pl[i].name, L_pl[i].img, L_pl[i].myself, L_pl[i].rating);

                if (type == 1)
                {
                    Avatars_lines[i].HideCounter();
                    Avatars_lines[i].HideHealthBar();
                }
                else if (type == 2)
                {
                    Avatars_lines[i].HideCounter();
                    Avatars_lines[i].SetHealthBar(L_pl[i].health_left, L_pl[i].health_max);
                }
            }
        }
    }

    public void Switching()
    {
        for (int i = 0; i < Tr_lines.Length; i++)
        {
            Avatars_lines[i].Switching();
        }
    }

    public void SetPin(Transform pin, float pos_x, float pos_y, float pos_div)
    {
        Tr_pin = pin;
        Pin_pos = Vector3.right * pos_x + Vector3.up * pos_y;
        pin_div = pos_div;
        // Applies the position now instead of waiting for the next frame.
        Update();
    }

    public void HidePin()
    {
        Tr_pin = null;
    }

    }
