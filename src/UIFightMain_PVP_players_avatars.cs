/*
 * One avatar row in the fight list. SetValue stores the server id and rating, switches between the
 * own-line and other-line look, and loads the avatar sprite only when the image changes.
 * SetHealthBar sets the progress fraction and, through SetDeath, the dead look. Switching hides
 * the avatar's parent until the next Update shows it again. OnEnable copies the pool's template
 * row onto this object whenever a clone is enabled.
 */
using UnityEngine;
using GameCore.UI.FightMain_PVP;
using GameCore.Common;

public class UIFightMain_PVP_players_avatars : MonoBehaviour
{
    public UI2DSprite AvatarSpr;
    public GameObject Spr_dead;

    public GameObject Obj_my_line;
    public GameObject Obj_other_line;

    public UILabel L_rating;

    public GameObject Obj_healthbar;

    public bool is_me;

    string avatar_img;

    public int Avatar_img_id;
    /// <summary>
    /// The pin component matches rows to players by this id in UpdateHealthBars.
    /// </summary>
    public int id_sv { get { return id; } }
    public int rating_sv { get { return rating; } }

    TestUnloadTextures.ManikenClass MClass;

    bool is_off;

    string str_name = string.Empty;
    /// <summary>
    /// -1 marks an id, rating or points that has not been set; Clear restores these values.
    /// </summary>
    int id = -1;


    int rating = -1;
    public int points = -1;

    public void SetValue(int new_id, string new_name, string img, bool is_me, int new_rating)
    {
        id = new_id;

        // Checking activeSelf first avoids calling SetActive when nothing would change; the same
        // pattern repeats below.
        if (Obj_my_line.activeSelf != is_me)
        {
            Obj_my_line.SetActive(is_me);
        }

        if (Obj_other_line.activeSelf != !is_me)
        {
            Obj_other_line.SetActive(!is_me);
        }

        if (is_me == false)
        {
            // Only the other-player line shows a name label; the own line is left as it is.
            Obj_other_line.transform.Find("Label_name").GetComponent<UILabel>().text = new_name;
        }

        rating = new_rating;
        L_rating.text = rating.ToString();

        // Caches the image key so repeated SetValue calls do not request the same sprite again;
        // Clear resets this cache.
        if (avatar_img != img)
        {
            avatar_img = img;
            ActionManager.Instance.State.TUT_Mnaiken.GetSmallAvatar(AvatarSpr, img);
        }
    }

    public void Clear()
    {
        avatar_img = string.Empty;
        points = rating = id = -1;
        L_rating.text = str_name = string.Empty;
        // Unloads by Avatar_img_id, which the pin offsets per row so that rows do not unload each
        // other's avatars.
        ActionManager.Instance.State.TUT_Mnaiken.UnLoadManiken(Avatar_img_id);
    }

    public void HideCounter()
    {
    }

    public void SetCounter(int val)
    {
    }

    public void HideHealthBar()
    {
        if (Obj_healthbar.activeSelf == true)
            Obj_healthbar.SetActive(false);
        // Hiding the bar also clears the dead look, because a row without a bar should show its
        // avatar.
        SetDeath(false);
    }

    public void SetHealthBar(float health, float health_max)
    {
        if (Obj_healthbar.activeSelf == false)
            Obj_healthbar.SetActive(true);

        // E.g. 30 of 120 health sets the bar to 0.25.
        Obj_healthbar.transform.Find("healthbar").GetComponent<UIProgressBar>().value = health / health_max;

        bool is_dead = health == 0;

        SetDeath(is_dead);

        // When dead, the normal end cap is swapped for end_2 and the animated bar is hidden; a
        // living row gets the reverse.
        if (is_dead == true)
        {
            Obj_healthbar.transform.Find("healthbar").Find("end").GetComponent<UIWidget>().alpha = 0;
            Obj_healthbar.transform.Find("healthbar").Find("end_2").GetComponent<UIWidget>().alpha = 1;
            Obj_healthbar.transform.Find("healthbar_anim").GetComponent<UIProgressBar>().alpha = 0;
        }
        else
        {
            Obj_healthbar.transform.Find("healthbar").Find("end").GetComponent<UIWidget>().alpha = 1;
            Obj_healthbar.transform.Find("healthbar").Find("end_2").GetComponent<UIWidget>().alpha = 0;
            Obj_healthbar.transform.Find("healthbar_anim").GetComponent<UIProgressBar>().alpha = 1;
        }
    }

    void SetDeath(bool is_dead)
    {
        // The dead sprite replaces the avatar, and the round sprite is hidden on both the own line
        // and the other line.
        if (Spr_dead.activeSelf != is_dead)
        {
            Spr_dead.SetActive(is_dead);
        }

        if (AvatarSpr.gameObject.activeSelf != !is_dead)
        {
            AvatarSpr.gameObject.SetActive(!is_dead);
        }

        if (Obj_my_line.transform.Find("Round_spr").gameObject.activeSelf != !is_dead)
        {
            Obj_my_line.transform.Find("Round_spr").gameObject.SetActive(!is_dead);
        }

        if (Obj_other_line.transform.Find("Round_spr").gameObject.activeSelf != !is_dead)
        {
            Obj_other_line.transform.Find("Round_spr").gameObject.SetActive(!is_dead);
        }
    }

    public void Switching()
    {
        is_off = true;
        // Turns off the avatar's parent; the flag makes the next Update turn it back on, so it
        // disappears for one frame.
        AvatarSpr.transform.parent.gameObject.SetActive(false);
    }

    void Update()
    {
        if (is_off == true)
        {
            is_off = !is_off;
            AvatarSpr.transform.parent.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// Cached template item from the avatar anchor's pool, looked up once on the first enable.
    /// </summary>
    UIFightMain_PVP_players_avatars prefab_orig;

    #region OnEnable

    private void OnEnable()
    {
        if (prefab_orig == null)
        {
            prefab_orig = ActionManager.Instance.State.GetSceneComponent<UIFightMain_PVP>().Tr_avatar_anchor.GetComponent<FENNOVO_pool_manager>().Tr_item.GetComponent<UIFightMain_PVP_players_avatars>();
        }

        // The template is never restored onto itself; each clone is reset from the template every
        // time it is enabled.
        if (prefab_orig != null && prefab_orig != this)
        {
            GameCore.Tools.Log.Write("Restore prefab name = {0}", this.name);
            GameCore.Tools.PrefabRestorator.RestoreClone(prefab_orig.transform, this.transform);
        }
    }
        #endregion
}
