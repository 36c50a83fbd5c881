/*
 * Runs a preview popup for an equipment set: a dark overlay, a mannequin wearing the set and an
 * optional copy of a buy button. InitShow fades the overlay in and loads the avatar.
 * StartAnimation acts when the overlay tween factor is 1. After a show, it reverses the overlay
 * and flags Update to wait for the mannequin's is_updated before playing the panel tweens forward.
 * InitHide plays those tweens back and fades the overlay again. On that pass, StartAnimation
 * unloads the mannequin, destroys the copied button and calls BuyAllSet if the copy was pressed.
 */
using System.Collections.Generic;
using UnityEngine;
using GameCore.Common;
using GameCore.UI.Maniken;
using GameCore.Data;
using GameCore.UI.Animations;
using static TestUnloadTextures;
using System;

public class UIShopMain_ShowSets : MonoBehaviour
{
    public TweenAlpha darkOverlayTA;
    public GameObject hideObject;
    public UIManikenMasterNGUI maniken;
    public UIShopMain_sets shopMainSets;

    bool isBuy = false;

    [NonSerialized]
    public bool isActive = false;
    bool isShowAnimation = false;
    bool isShowAnimationWaitManiken = false;

    GameObject button;

    public UILabel labelName;

    ManikenClass mainManiken;

    public FENNOVO_anchor_root anchorRoot;

    public List<UITweener> tweenerListStartAnimation = new List<UITweener>();

    void Awake()
    {
        // Anchors are set up by hand here, then the content starts hidden until a show finishes
        // its overlay fade.
        anchorRoot.Awake();

        GeneralPrefs.SetObjActive(hideObject, false);
    }

    public void InitShow(string avatar, GameObject buttonObj, string setname)
    {
        AudioManager.PlaySound(AudioManager.SoundList.WindowOpens, 0.5f);
        
        // Anchors are refreshed before the start tweens are reset, so they begin from current
        // layout positions.
        foreach (var tweener in tweenerListStartAnimation)
        {
            UIWidget widget = tweener.GetComponent<UIWidget>();

            if (widget != null)
            {
                widget.ResetAndUpdateAnchors();
            }
        }
        
        labelName.text = setname;
        
        isShowAnimation = true;
        
        // Tweens are reset before playing forward, so each show and each hide starts the overlay
        // from its beginning.
        GeneralPrefs.SetTweensToNull(true, darkOverlayTA);
        darkOverlayTA.PlayForward();
        
        if (buttonObj != null)
        {
            // The copy sits under hideObject, 310 units below centre. Its click handlers are
            // replaced so that a press marks a purchase and starts hiding.
            button = NGUITools.AddChild(hideObject, buttonObj);
            button.transform.localScale = Vector3.one;
            button.transform.localPosition = Vector3.up * (-310);
            button.GetComponent<FENNOVO_ExtraButton>().onClick.Clear();
            button.GetComponent<FENNOVO_ExtraButton>().onClick.Add(new EventDelegate(delegate()
            {
                isBuy = true;
                InitHide();
            }));
        }
        
        foreach (var tweener in tweenerListStartAnimation)
        {
            GeneralPrefs.SetTweensToNull(true, tweener);
        }

        // The same slot number, 21, is passed to UnLoadManiken after a hide.
        mainManiken = ActionManager.Instance.State.TUT_Mnaiken.WearAvatar(maniken, null, avatar, 21, true);
    }

    public void InitHide()
    {
        AudioManager.PlaySound(AudioManager.SoundList.MenuClick);
        
        isShowAnimation = false;
        isShowAnimationWaitManiken = false;
        
        GeneralPrefs.SetTweensToNull(true, darkOverlayTA);
        darkOverlayTA.PlayForward();

        foreach (var tweener in tweenerListStartAnimation)
        {
            tweener.PlayReverse();
        }
    }

    void OnDisable()
    {
        if (isBuy)
        {
            Debug.Log("==================== BBUY");
        }
        // Hidden content is switched off whenever this object is disabled.
        GeneralPrefs.SetObjActive(hideObject, false);
    }
    
    void Update()
    {
        // Runs once per show, because the wait flag clears on the first frame the mannequin
        // reports it is updated.
        if (isShowAnimation && isShowAnimationWaitManiken && mainManiken != null && mainManiken.is_updated)
        {
            isShowAnimationWaitManiken = false;
            
            isActive = true;
            foreach (var tweener in tweenerListStartAnimation)
            {
                GeneralPrefs.SetTweensToNull(true, tweener);
                tweener.PlayForward();
            }
        }
    }

    public void StartAnimation()
    {
        // Acts only when the overlay has fully played forward; both show and hide reach this
        // point.
        if (darkOverlayTA.tweenFactor == 1)
        {
            darkOverlayTA.PlayReverse();
            
            // Content stays visible after a show and is hidden after a hide.
            GeneralPrefs.SetObjActive(hideObject, isShowAnimation);
            
            // The purchase runs only after a hide started by the copied button. isBuy is cleared
            // first so it runs once.
            if (!isShowAnimation && isBuy)
            {
                isBuy = false;

                Debug.Log("asd============================================");

                shopMainSets.BuyAllSet();
            }

            if (isShowAnimation)
            {
                isShowAnimationWaitManiken = true;
            }
            else
            {
                // After a hide, the popup is marked inactive, the mannequin slot is unloaded and
                // the copied button is destroyed.
                isShowAnimationWaitManiken = false;
                isActive = false;
                ActionManager.Instance.State.TUT_Mnaiken.UnLoadManiken(21);

                Destroy(button);
            }
        }
    }
}
