/*
 * Drives the profile settings screen: a label with the player's ID and three sub-panels for
 * renaming, changing gender and changing the password, with at most one sub-panel active at a
 * time. Callers push data through Set, Set_name, Set_gender and Set_pass. Each of these fills its
 * panel's labels by finding children under a "BackGround" node by name, shows a success popup if
 * that panel was already open, and then calls DeactivateAll so that only that panel stays active.
 * Start wires each Cancel button to hide its own panel and wires the password button to open the
 * password panel. Popups are spawned from the error prefab held by the scene's UIOtherProfile
 * component, and each one destroys itself when its alpha tween finishes.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using GameCore.UI.Common;
using GameCore.Common;
using GameCore.UI.OtherProfile;

namespace GameCore.UI.ProfileSettings
{
public class UIProfileSettings : MonoBehaviour, UIRootNode
{
    public UILabel Label_id;
    public UIButton Button_name;  
    public UIButton Button_gender;
    public UIButton Button_pass;
    public UIButton Button_exit;

    public GameObject Obj_panel_name;
    public GameObject Obj_panel_gender;
    public GameObject Obj_panel_pass;

    /// <summary>
    /// Holds the most recent data given to each Set method, stored only after that panel's UI has
    /// been refreshed.
    /// </summary>
    PanelData panel_data;
    PanelData_name panel_data_name;
    PanelData_gender panel_data_gender;
    PanelData_pass panel_data_pass;

    public class PanelData
    {
        public int player_id;
    }

    public class PanelData_name
    {
        public string    name;
        public int change_count;
        public int   gold;
    }

    public class PanelData_gender
    {
        public int gender;
        public int change_count;
        public int gold;
    }

    public class PanelData_pass
    {
        public bool success;
    }

    public void Set(PanelData data)
    {
        // A base refresh shows the ID and hides all three sub-panels, so no sub-panel stays open
        // after Set.
        Label_id.text = string.Format(I2.Loc.ScriptLocalization.settings_yourID, data.player_id.ToString());
        DeactivateAll();
        panel_data = data;
    }

    public void Set_name(PanelData_name data)
    {
        // Labels are located by child name under "BackGround". If a child is renamed in the
        // prefab, Find returns null and the chained call throws.
        Obj_panel_name.transform.Find("BackGround").Find("description_label2").GetComponent<UILabel>().text = string.Format(I2.Loc.ScriptLocalization.settings_rename_cost, data.gold.ToString());
        Obj_panel_name.transform.Find("BackGround").Find("description_label3").GetComponent<UILabel>().text = string.Format(I2.Loc.ScriptLocalization.settings_rename_times, data.change_count.ToString());

        Obj_panel_name.transform.Find("BackGround").Find("Field_label").GetComponent<UIInput>().value = data.name;

        // activeSelf is read before DeactivateAll opens the panel. So the popup shows only when
        // the panel was already open, and filling a hidden panel for the first time stays silent.
        if (Obj_panel_name.activeSelf)
        {
            ShowError(I2.Loc.ScriptLocalization.settings_rename_success);
        }

        // The name is written to PlayerPrefs under the "Login" key on every call, whether or not
        // the panel was open.
        PlayerPrefs.SetString("Login", data.name);

        DeactivateAll(Obj_panel_name);
        panel_data_name = data;
    } 

    public void Set_gender(PanelData_gender data)
    {
        Obj_panel_gender.transform.Find("BackGround").Find("description_label2").GetComponent<UILabel>().text = string.Format(I2.Loc.ScriptLocalization.settings_trans_cost, data.gold.ToString());

        string sex_str = string.Empty;
        // Only gender 1 picks settings_sex_w. Every other value, including 0 or any unknown code,
        // falls through to settings_sex_m.
        if (data.gender == 1)
        {
            sex_str = I2.Loc.ScriptLocalization.settings_sex_w;
        }
        else
        {
            sex_str = I2.Loc.ScriptLocalization.settings_sex_m;
        }

        Obj_panel_gender.transform.Find("BackGround").Find("description_label3").GetComponent<UILabel>().text = string.Format(I2.Loc.ScriptLocalization.settings_sex_current, sex_str);
        Obj_panel_gender.transform.Find("BackGround").Find("description_label4").GetComponent<UILabel>().text = string.Format(I2.Loc.ScriptLocalization.settings_sex_times, data.change_count.ToString());

        if (Obj_panel_gender.activeSelf)
        {
            ShowError(I2.Loc.ScriptLocalization.settings_sex_success);
        }

        DeactivateAll(Obj_panel_gender);
        panel_data_gender = data;
    }

    public void Set_pass(PanelData_pass data)
    {
        // The password panel has no labels to fill. A popup appears only if the panel was open and
        // success is true; a false result still leaves the panel shown through DeactivateAll.
        if (Obj_panel_pass.activeSelf && data.success)
        {
            ShowError("Смена пароля прошла успешно");
        }
        DeactivateAll(Obj_panel_pass);
        panel_data_pass = data;
    }

    void Start()
    {
        // The password button opens its panel and closes the other two. The name and gender panels
        // are opened when Set_name or Set_gender runs.
        EventDelegate.Add(Button_pass.onClick, delegate() { DeactivateAll(Obj_panel_pass); });

        UIButton temp = null;

        // Each Cancel button only hides its own panel; the stored panel data is left as it was.
        temp = Obj_panel_name.transform.Find("BackGround").Find("Cancel").GetComponent<UIButton>();
        EventDelegate.Add(temp.onClick, delegate() { Obj_panel_name.SetActive(false); });
        temp = Obj_panel_name.transform.Find("BackGround").Find("Button_label").GetComponent<UIButton>();

        temp = Obj_panel_gender.transform.Find("BackGround").Find("Cancel").GetComponent<UIButton>();
        EventDelegate.Add(temp.onClick, delegate() { Obj_panel_gender.SetActive(false); });
        temp = Obj_panel_gender.transform.Find("BackGround").Find("Button_label").GetComponent<UIButton>();

        temp = Obj_panel_pass.transform.Find("BackGround").Find("Cancel").GetComponent<UIButton>();
        EventDelegate.Add(temp.onClick, delegate() { Obj_panel_pass.SetActive(false); });
        temp = Obj_panel_pass.transform.Find("BackGround").Find("Button_label").GetComponent<UIButton>();
    }

    void ShowError(string Str_error)
    {
        if (Str_error != null)
        {
            // The popup is built from UIOtherProfile's Prefab_error and placed under that
            // component's parent. That component therefore has to be reachable through
            // ActionManager's current state.
            var Pop_up = Object.Instantiate(ActionManager.Instance.State.GetSceneComponent<UIOtherProfile>().Prefab_error) as GameObject;
            Pop_up.transform.parent = ActionManager.Instance.State.GetSceneComponent<UIOtherProfile>().transform.parent;
            // Scale and position are reset after reparenting so the popup sits centred at unit
            // scale inside its new parent.
            Pop_up.transform.localScale = new Vector3(1, 1, 1);
            Pop_up.transform.localPosition = new Vector3(0, 0, 0);

            Pop_up.transform.GetComponentInChildren<UILabel>().text = Str_error;

            // The popup's lifetime is tied to the TweenAlpha on the prefab: it is destroyed when
            // the fade finishes, so the prefab must carry that component.
            EventDelegate.Add(Pop_up.GetComponent<TweenAlpha>().onFinished, delegate()
            {
                Destroy(Pop_up);
            });
        }
    }

    private void DeactivateAll()
    {
        DeactivateAll(null);
    }

    /// <summary>
    /// Hides every sub-panel except NotDeactivate, then activates that one. Passing null hides all
    /// three. For example, DeactivateAll(Obj_panel_gender) hides the name and password panels and
    /// shows the gender panel.
    /// </summary>
    private void DeactivateAll(GameObject NotDeactivate)
    {
        if (NotDeactivate != Obj_panel_name)
        {
            Obj_panel_name.SetActive(false);
        }
        if (NotDeactivate != Obj_panel_gender)
        {
            Obj_panel_gender.SetActive(false);
        }
        if (NotDeactivate != Obj_panel_pass)
        {
            Obj_panel_pass.SetActive(false);
        }
        if(NotDeactivate != null)
        {
            NotDeactivate.SetActive(true);
        }
    }

    void GoToGender()
    {

    }

}
}
