/*
 * Runs a dialogue overlay for numbered tutorials, each a sequence of stages of localized speech
 * from the tutorial girl. Init_OneTimeTutorial records which tutorials each player has been
 * offered and starts new ones through InitTutorial, which picks the text for the current (number,
 * stage) pair or closes the overlay with SetNull and reports the section as shown. AddSpeach fades
 * the panel in through the Animation coroutine the first time, and that coroutine then calls
 * AddSpeach again to type the text. Taps on the full-screen collider either finish the typing or
 * advance the stage. Scene changes go through CloseOnSwitchScene, which hides the overlay unless
 * the game state still matches the tutorial.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.UI;
using GameCore.Data;
using GameCore.Common;
using GameCore.UI.Reward;
using GameCore.UI.Fight;
using GameState = GameCore.Common.StateMachine.GameState;

public class UITutorial : MonoBehaviour
{
    public static UITutorial instValue;
    /// <summary>
    /// Resolved lazily from ActionManager.Instance.Tutorial the first time instValue is found null,
    /// then cached.
    /// </summary>
    public static UITutorial inst
    {
        get
        {
            if (instValue == null)
            {
                instValue = ActionManager.Instance.Tutorial;
            }

            return instValue;
        }
    }

    /// <summary>
    /// True only from the end of the fade-in in Animation until the next SetNull.
    /// </summary>
    public static bool isTutorialInProcess
    {
        get { return inst.is_active; }
    }

    public string GirlName
    {
        get { return I2.Loc.ScriptLocalization.tutorial_girlName; }
    }

    /// <summary>
    /// Keys have the form "&lt;player_id&gt;_&lt;num&gt;", so player 42 offered tutorial 3 gives
    /// "42_3".
    /// </summary>
    List<string> alreadyShownTutorials = new List<string>();

    private float V_height;
    /// <summary>
    /// Write-only. The object moves vertically only when the value actually changes.
    /// </summary>
    public float V_height_sv
    {
        set
        {
            if(V_height!=value)
            {
                V_height = value;
                transform.localPosition = Vector3.up * V_height;
            }
        }
    }


    /// <summary>
    /// is_corutine lets only one fade-in run at a time. is_active means the panel has finished
    /// appearing and can take text.
    /// </summary>
    bool is_corutine;
    bool is_active;

    /// <summary>
    /// Current tutorial number and step. OnPressCollider advances the step by one.
    /// </summary>
    int Tutor_num;
    int Tutor_stage;    

    public GameObject MainObj;
    public TweenAlpha TA_Girl;
    public TweenPosition TP_Girl;
    public TweenAlpha TA_Gradient;
    public UILabel L_name;
    public UILabel L_speach;
    public GameObject Obj_collider;
    public UIButton Btn_collider;




    /// <summary>
    /// Hooks the collider click and starts hidden, while keeping this object itself active.
    /// </summary>
    void Awake()
    {
        UIEventListener.Get(Btn_collider.gameObject).onClick += OnPressCollider;
        SetNull();
    }
    void SetNull()
    {
        SetNull(false);
    }
    /// <summary>
    /// Releases the slice-trail lock, rewinds the three tweens, stops the typewriter, hides panel
    /// and collider, and clears is_active. Passing true also deactivates the whole object.
    /// Tutor_num is left as it is, so CloseOnSwitchScene still sees the last tutorial.
    /// </summary>
    void SetNull(bool is_deactivate)
    {
        UISliceTrail.is_tutorial_lock = false;

        TweenStop(TA_Girl);
        TweenStop(TP_Girl);
        TweenStop(TA_Gradient);
        L_speach.GetComponent<FENNOVO_TypeWriter>().StopWriting();

        if (Obj_collider.activeSelf) Obj_collider.SetActive(false);
        if (MainObj.activeSelf) MainObj.SetActive(false);

        is_active = false;

        if (is_deactivate) gameObject.SetActive(false);
    }
    /// <summary>
    /// Three cases: if already active, show "name:" and type the text; if idle with no fade
    /// running, activate and start Animation; if a fade is already running, the call is ignored.
    /// </summary>
    void AddSpeach(string str_name, string txt)
    {
        if (is_active)
        {
            if (!MainObj.activeSelf) MainObj.SetActive(true);

            L_name.text = str_name + ":";
            L_speach.GetComponent<FENNOVO_TypeWriter>().SetText(txt);
            return;
        }

        if (!is_corutine)
        {
            if (!gameObject.activeSelf) gameObject.SetActive(true);
            StartCoroutine(Animation(str_name, txt));
            return;
        }
    }
    /// <summary>
    /// Fades in the gradient, waits 0.25 s, fades and slides in the girl, and waits another 0.25 s.
    /// It then marks the panel active and calls AddSpeach again, which now takes the active branch,
    /// so text starts about 0.5 s after the first request.
    /// </summary>
    IEnumerator Animation(string str_name, string txt)
    {
        is_corutine = true;
        if (!MainObj.activeSelf) MainObj.SetActive(true);
        if (!Obj_collider.activeSelf) Obj_collider.SetActive(true);
        ActionManager.Request_number++;
        TweenPlay(TA_Gradient);
        yield return new WaitForSeconds(0.25f);
        TweenPlay(TA_Girl);
        TweenPlay(TP_Girl);
        yield return new WaitForSeconds(0.25f);
        is_active = true;
        AddSpeach(str_name, txt);
        is_corutine = false;
        yield break;
    }
    /// <summary>
    /// Deactivating the GameObject stops its coroutines, so Animation could never reset is_corutine
    /// itself. It is cleared here, which leaves the check depending on is_active alone.
    /// </summary>
    void OnDisable()
    {
        is_corutine = false;
        if (is_active || is_corutine) SetNull();
    }



   /// <summary>
   /// First call for a key: record it and, if tutorials are enabled, start at stage 1. Repeat
   /// calls: for 2–6 only report the section as shown, for 7 run the tutorial again, and for any
   /// other number do nothing.
   /// </summary>
   public void Init_OneTimeTutorial(int num)
    {
 
       string locationInfo = Player.player_id.ToString() + "_" + num.ToString();

        if (alreadyShownTutorials.Contains(locationInfo))
        {
            if (num == 2)
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "main");
            else if (num == 3)
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "arena");
            else if (num == 4)
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "lair");
            else if (num == 5)
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "travel");
            else if (num == 6)
                ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "pvp");
            else if (num == 7)
            {
                InitTutorial(num);
            }
		}
        else
        {
            alreadyShownTutorials.Add(locationInfo);

            // The key was already recorded above, so with tutorials off the number still counts as
            // offered for this player.
            if (!ActionManager.Instance.Show_tutorial) return;

            InitTutorial(num);
        }
        
    }

    void InitTutorial(int num)
    {
        InitTutorial(num, 1);
    }
    /// <summary>
    /// Stores the number and stage, then switches on both. Stage 1 shows text. The last stage of
    /// 2–6 closes and reports its section, and tutorial 2 also tracks "tutorialFinished". Any stage
    /// beyond those, tutorial 1 and unknown numbers simply close.
    /// </summary>
    void InitTutorial(int num, int stage)
    {
        if (!ActionManager.Instance.Show_tutorial) return;

        // Set before the switch; every closing branch goes through SetNull, which clears it again.
        UISliceTrail.is_tutorial_lock = true;

        Tutor_num = num;
        Tutor_stage = stage;
        switch (Tutor_num)
        {
            case 1:
                SetNull();
                break;
            case 2:
                switch (Tutor_stage)
                {
                    case 1:
                        AddSpeach(GirlName, I2.Loc.ScriptLocalization.tutorial_num2_step1);
                        break;
                    case 2:
                        AddSpeach(GirlName, I2.Loc.ScriptLocalization.tutorial_num2_step2);
                        break;
                    case 3:
                        SetNull();
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "main");
                        AppsFlyerTrackerCallbacks.TrackEvent("tutorialFinished");
                        break;
                    default:
                        SetNull();
                        break;
                }
                break;
            case 3:
                switch (Tutor_stage)
                {
                    case 1:
                        AddSpeach(GirlName, I2.Loc.ScriptLocalization.tutorial_num3_step1);
                        break;
                    case 2:
                        SetNull();
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "arena");
                        break;
                    default:
                        SetNull();
                        break;
                }
                break;
            case 4:
                switch (Tutor_stage)
                {
                    case 1:
                        AddSpeach(GirlName, I2.Loc.ScriptLocalization.tutorial_num4_step1);
                        break;
                    case 2:
                        SetNull();
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "lair");
                        break;
                    default:
                        SetNull();
                        break;
                }
                break;
            case 5:
                switch (Tutor_stage)
                {
                    case 1:
                        AddSpeach(GirlName, I2.Loc.ScriptLocalization.tutorial_num5_step1);
                        break;
                    case 2:
                        SetNull();
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "travel");
                        break;
                    default:
                        SetNull();
                        break;
                }
                break;
            case 6:
                switch (Tutor_stage)
                {
                    case 1:
                        AddSpeach(GirlName, I2.Loc.ScriptLocalization.tutorial_num6_step1);
                        break;
                    case 2:
                        SetNull();
                        ActionManager.RequestClass_add(ActionManager.RequestTypes.MainMenu_TutorialShown, "pvp");
                        break;
                    default:
                        SetNull();
                        break;
                }
                break;
            // Tutorial 7 steers the fight intro: stage 2 shows the boss appearing beside the text,
            // and stage 3 starts the fight and closes.
            case 7:
                switch (Tutor_stage)
                {
                    case 1:
                        AddSpeach(GirlName, I2.Loc.ScriptLocalization.tutorial_num7_step1);
                        break;
                    case 2:
                        AddSpeach(GirlName, I2.Loc.ScriptLocalization.tutorial_num7_step2);
                        ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>().SetIntro(UIFight.IntroState.BossAppear);
                        break;
                    case 3:
                        ActionManager.Instance.State.GetScene("UIFight").GetComponent<UIFight>().SetIntro(UIFight.IntroState.StartFight);
                        SetNull();
                        break;
                    default:
                        SetNull();
                        break;
                }
                break;
            // Single line of text; the next tap reaches the default branch and closes without
            // reporting.
            case 8:
                switch (Tutor_stage){
                    case 1:
                        AddSpeach(GirlName, I2.Loc.ScriptLocalization.tutorial_num8_step1);
                        break;
                        default:
                        SetNull();
                        break;
                }
                break;

            default:
                SetNull();
                break;
        }
    }


    /// <summary>
    /// The click sound always plays, but nothing else happens until the fade-in is done. Example:
    /// tutorial 3 at stage 1 while typing: the first tap completes the text, and the second calls
    /// stage 2, which closes and reports "arena".
    /// </summary>
    void OnPressCollider(GameObject GO)
    {
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        if (is_active)
        {
            if (L_speach.GetComponent<FENNOVO_TypeWriter>().isWriting)
            {
                L_speach.GetComponent<FENNOVO_TypeWriter>().FinishWriting();
            }
            else
            {
                InitTutorial(Tutor_num, Tutor_stage + 1);
            }
        }
    }


    /// <summary>
    /// Keeps the overlay only while the state matches the tutorial's scene; tutorial 8 accepts
    /// either MazeMap or Maze. Tutorials 1 and 7 and any other number fall to default and always
    /// close, deactivating the object.
    /// </summary>
    public void CloseOnSwitchScene()
    {
        switch (Tutor_num)
        {
            case 2:
                if (ActionManager.Instance.State.state != GameState.MainMenu)
                    SetNull(true);
                break;
            case 3:
                if (ActionManager.Instance.State.state != GameState.FightArena)
                    SetNull(true);
                break;
            case 4:
                if (ActionManager.Instance.State.state != GameState.Fight)
                    SetNull(true);
                break;
            case 5:
                if (ActionManager.Instance.State.state != GameState.TravelDirection)
                    SetNull(true);
                break;
            case 6:
                if (ActionManager.Instance.State.state != GameState.Pvp_Fight)
                    SetNull(true);
                break;
            case 8:
                if (ActionManager.Instance.State.state != GameState.MazeMap && ActionManager.Instance.State.state != GameState.Maze)
                    SetNull(true);
                break;
            default:
              
                SetNull(true);
                break;
        }
    }









    /// <summary>
    /// Rewinding before playing forward makes a replay show the whole animation instead of resuming
    /// partway.
    /// </summary>
    void TweenPlay(UITweener Tw)
    {
        Tw.ResetToBeginning();
        Tw.tweenFactor = 0.0f;
        Tw.PlayForward();
    }
    /// <summary>
    /// Sample(0, true) snaps the target to its starting value, and disabling stops further updates
    /// until TweenPlay runs again.
    /// </summary>
    void TweenStop(UITweener Tw)
    {
        Tw.ResetToBeginning();
        Tw.tweenFactor = 0.0f;
        Tw.Sample(0.0f, true);
        Tw.enabled = false;
    }
}
