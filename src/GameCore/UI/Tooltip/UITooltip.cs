/*
 * Displays one shared tooltip bubble, either near the last recorded click or at a given object's
 * position, with plain text, two labels beside an icon, or BBCode text. Awake stores the component
 * in a static instance that the static entry points use, so only one bubble exists at a time. Each
 * core Show overload clears the BBCode labels and stops the running timer coroutine. Unless it
 * toggles an open bubble shut, it then sizes the background from the text, positions the bubble
 * and starts Process. Process reveals the bubble once loading screens are gone and calls Close
 * after the display duration. Hide, the close-on-click check in Update and UITooltip_Hide also
 * lead to Close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.Common;
using UnityEngine;

namespace GameCore.UI.Tooltip {
  public class UITooltip : MonoBehaviour {

  //===================PUBLIC=====================
    public UILabel          label;
    /// <summary>
    /// Root of the visible bubble; its active state is what IsShown reports and what the
    /// click-anchored Show treats as already open.
    /// </summary>
    public GameObject       scroll_root;
    public UI2DSprite       sprite;
    public UI2DSprite       sprite_2;
    /// <summary>
    /// Collider widget switched on and off with the bubble; the depth of its parent panel is set on
    /// each click-anchored Show.
    /// </summary>
    public UIWidget         back_collider;

    /// <summary>
    /// Seconds the bubble stays up once loading has finished, to which Process adds 0.25 s; Close
    /// restores currentDuration to this value.
    /// </summary>
    public float            defaultDuration = 2.0F;
    [NonSerialized] public float			currentDuration = 0f;

    /// <summary>
    /// When true, Update closes the bubble on a mouse press or a new touch. Only the four-argument
    /// Transform overload sets it, and Close does not reset it, so it carries over to later Show
    /// calls.
    /// </summary>
    public bool             closeOnClick = false;

  //===================PRIVATE====================

    static int              x_min = 512;
    static int              y_min = 128;
    /// <summary>
    /// Added to the label height to get the background height, which is then raised to at least
    /// 128; e.g. a 20-pixel label gives 128 and a 60-pixel label gives 160.
    /// </summary>
    static int				y_padding = 100;

    TweenScale              scroll_tween_scale;

    Camera                  				cam;
    static UITooltip                        instance;
    UIPanel                                 main_panel;
    /// <summary>
    /// Parent panel of back_collider; its depth decides whether the collider sits just under the
    /// tooltip panel or behind other panels.
    /// </summary>
    UIPanel                                 back_collider_panel;

    [SerializeField] GameObject             iconPanel;
    [SerializeField] UILabel                label1;
    [SerializeField] UILabel                label2;
    [SerializeField] FENNOVOLabel                bbCodeLabel;   //нужна одновременно обратная совместимость
    [SerializeField] FENNOVOLabel                bbCodeLabel_2; //  и два фона
    /// <summary>
    /// Background whose height follows the text; both core Show overloads point it at sprite, so it
    /// is still sprite when the flagged ShowBBCode resizes it.
    /// </summary>
    UI2DSprite                              background_cur;

    /// <summary>
    /// Starts hidden and caches the scale tween that Process plays, the camera rendering this layer
    /// for the Transform overloads, and the collider's parent panel.
    /// </summary>
    void Awake() {
      instance = this;

      GeneralPrefs.SetObjActive(scroll_root, false);
      GeneralPrefs.SetObjActive(back_collider.gameObject, false);

      scroll_tween_scale = scroll_root.GetComponent<TweenScale>();
      cam = NGUITools.FindCameraForLayer(this.gameObject.layer);
      main_panel = gameObject.GetComponent<UIPanel>();

      back_collider_panel = back_collider.transform.parent.GetComponent<UIPanel>();

      currentDuration = defaultDuration;
    }

    /// <summary>
    /// Opens the bubble through Show(string.Empty), which closes it instead if it is already open,
    /// then shows the icon panel with the two texts; Close hides the icon panel again.
    /// </summary>
    public static void Show(string text1, string text2) {
      Show(string.Empty);
      AudioManager.PlaySound(AudioManager.SoundList.Tooltip);
      instance.iconPanel.SetActive(true);
      instance.label1.text = text1;
      instance.label2.text = text2;
    }

    /// <summary>
    /// Places the bubble with empty text, so placement uses the minimum 128 height, then fills the
    /// first BBCode label and resizes sprite to fit. The label is shifted left by half its width
    /// and up by half its height plus 6; e.g. a 400×100 label lands at (-200, 56) with a 170-high
    /// sprite.
    /// </summary>
    public static void ShowBBCode(string text) {
      Show(string.Empty);
      AudioManager.PlaySound(AudioManager.SoundList.Tooltip);
      instance.bbCodeLabel.SetNull();
      instance.bbCodeLabel_2.SetNull();
      instance.bbCodeLabel.GenerateLabelObjects(text);
      instance.sprite.height = instance.bbCodeLabel.GetComponent<UILabel>().height+70; //old behaviour
      instance.bbCodeLabel.transform.localPosition = Vector3.left * (instance.bbCodeLabel.GetComponent<UILabel>().width * 0.5f) + Vector3.up * (instance.bbCodeLabel.GetComponent<UILabel>().height * 0.5f + 6);
    }

    /// <summary>
    /// Uses the second BBCode label and switches the visible background to sprite_2, with placement
    /// and collider depth taken from Show with empty text. The label then sits at x = -200 and y =
    /// half its height, rounded down by integer division, and both backgrounds become the label
    /// height plus 70, e.g. 150 for an 80-high label.
    /// </summary>
    public static void ShowBBCode(string text, bool collider_at_front, bool centered) {
      Show(string.Empty, collider_at_front, centered);
      instance.bbCodeLabel.SetNull();
      instance.bbCodeLabel_2.SetNull();
      instance.bbCodeLabel_2.GenerateLabelObjects(text);
      int height = instance.bbCodeLabel_2.GetComponent<UILabel>().height;
      instance.bbCodeLabel_2.transform.localPosition = new Vector3(-200, height/2, 0);
      instance.background_cur.height = height+70;
      GeneralPrefs.SetObjActive(instance.sprite.gameObject, false);
      GeneralPrefs.SetObjActive(instance.sprite_2.gameObject, true); 
      instance.sprite_2.height = instance.bbCodeLabel_2.GetComponent<UILabel>().height+70;
    }
    
    public static void Show(string text) {
      Show(text, false, false);
    }
    
    /// <summary>
    /// Core click-anchored path; calling it while the bubble is open closes it and returns, so a
    /// second call on the same trigger hides the bubble.
    /// </summary>
    public static void Show(string text, bool collider_at_front, bool centred) {
      if (instance != null) {
        AudioManager.PlaySound(AudioManager.SoundList.Tooltip);
        instance.bbCodeLabel.SetNull(); //old behaviour
        instance.bbCodeLabel_2.SetNull();
        // Cancels a pending Process so an earlier timer cannot close the bubble shown by this
        // call.
        instance.StopAllCoroutines();

        if (instance.scroll_root.activeSelf) {
          instance.Close();
          return;
        }

        instance.background_cur = instance.sprite;
        GeneralPrefs.SetObjActive(instance.sprite.gameObject, true);
        GeneralPrefs.SetObjActive(instance.sprite_2.gameObject, false);

        instance.label.text    = text;
        int temp = instance.label.height + y_padding;
        instance.background_cur.height = ((temp > 128) ? temp : 128);

        // Starts from the last click converted into pixel coordinates of this object's parent; the
        // horizontal and vertical offsets below are added to that.
        instance.scroll_root.transform.localPosition =
          NGUIMath.ScreenToParentPixels(LastClickPosition.LastPosition, instance.transform.parent);

        float   x_add = 40;
        float   y_add = 20;
        UIRoot  root  = UIRoot.list[0];
        // Converts screen pixels to UIRoot virtual pixels; e.g. manualHeight 720 on a
        // 1080-pixel-high screen gives 0.667, so a 1920-wide screen is 1280 virtual pixels wide.
        float   scale = (float)root.manualHeight / Screen.height;
        float   scr_x = Screen.width * scale;
        float   scr_y = root.manualHeight;
        
        //check left
        if (LastClickPosition.LastPosition.x * scale + (instance.background_cur.width - x_add*2) < scr_x) {
          // Opens to the right of the click, shifted by half the width less 40, when it fits
          // there. E.g. with width 512 at scale 0.667, a click at 1800 px is 1200 virtual; 1200 +
          // 432 exceeds 1280 and the click is not in the left half, so the bubble shifts left by
          // 216.
          instance.scroll_root.transform.localPosition += Vector3.right * (instance.background_cur.width / 2 - x_add);
        } else if (LastClickPosition.LastPosition.x * scale < scr_x - LastClickPosition.LastPosition.x * scale) {
          // The click is in the left half of the screen, so the bubble still opens to the right
          // even though it does not fully fit.
          instance.scroll_root.transform.localPosition += Vector3.right * (instance.background_cur.width / 2 - x_add);
        } else {
          instance.scroll_root.transform.localPosition += Vector3.left * (instance.background_cur.width / 2 - x_add);
        }

        // Centred discards the horizontal choice above and puts the bubble at x = 0 without
        // clamping.
        if (centred) {
            Vector3 Position = instance.scroll_root.transform.localPosition;
            Position.x = 0;
            instance.scroll_root.transform.localPosition = Position;
        } else {
            //check right
            if (instance.scroll_root.transform.localPosition.x < (instance.background_cur.width-scr_x)/2) {
              // Clamps x so the bubble stays inside the virtual width, with x = 0 taken as screen
              // centre; for width 512 and 1280 virtual pixels x is held between -384 and 384.
              Vector3 Position = instance.scroll_root.transform.localPosition;
              Position.x = (instance.background_cur.width-scr_x)/2;
              instance.scroll_root.transform.localPosition = Position;
            }
          
            if (instance.scroll_root.transform.localPosition.x > (scr_x-instance.background_cur.width)/2) {
              Vector3 Position = instance.scroll_root.transform.localPosition;
              Position.x = (scr_x-instance.background_cur.width)/2;
              instance.scroll_root.transform.localPosition = Position;
            }
        } 

        //check top
        int y_add_bl = 60;
        // Opens above the click when its height plus 40 still fits under scr_y, otherwise below;
        // the shift is half the height plus 40, e.g. 104 for the 128 minimum.
        if (LastClickPosition.LastPosition.y * scale + instance.background_cur.height + y_add_bl - y_add < scr_y) {
          instance.scroll_root.transform.localPosition +=
            Vector3.up * (instance.background_cur.height / 2 - y_add + y_add_bl);
        } else {
          instance.scroll_root.transform.localPosition +=
            Vector3.down * (instance.background_cur.height / 2 - y_add + y_add_bl);
        }

        // NGUI draws higher-depth panels on top; at the front the collider panel sits one below
        // the tooltip panel, otherwise it goes to -1.
        instance.back_collider_panel.depth = collider_at_front ? instance.main_panel.depth - 1 : -1;
         

        // Process runs synchronously up to its first yield, so with no black screen up the bubble
        // is already active when this call returns.
        instance.StartCoroutine(instance.Process());
      }
    }

    public static void Show(string text, Transform obj) {
      // Both float literals select the offset overload, because a float does not convert to the
      // bool parameter; its zero duration then falls back to defaultDuration.
      Show(text, obj, 0.0F, 0.0F);
    }

	/// <summary>
	/// The overload called here sets currentDuration again and replaces values of 0 or less with
	/// defaultDuration. Process runs synchronously up to its first yield, so with no black screen
	/// up the bubble and collider are already active when the last line sets the collider to the
	/// opposite of closeOnClick.
	/// </summary>
	public static void Show(string text, Transform obj, float duration, bool closeOnClick = false) {
		AudioManager.PlaySound(AudioManager.SoundList.Tooltip);
		instance.currentDuration = duration;
        instance.closeOnClick = closeOnClick;
		Show (text, obj, 0.0F, 0.0F, duration);
        instance.back_collider.gameObject.SetActive(!closeOnClick);
	}

    public static void Show(string text, Transform obj, float V_x_add, float V_y_add) {
     Show(text, obj, V_x_add, V_y_add, 0f);
    }

	/// <summary>
	/// Object-anchored path: an open bubble is hidden and reshown at the new spot rather than
	/// toggled shut, and only the given offsets are applied, with no left/right, top/bottom or
	/// clamp adjustment.
	/// </summary>
	public static void Show(string text, Transform obj, float V_x_add, float V_y_add, float duration) {
		if (instance != null) {
			AudioManager.PlaySound(AudioManager.SoundList.Tooltip);
			instance.bbCodeLabel.SetNull(); //old behaviour
            instance.bbCodeLabel_2.SetNull();
			instance.StopAllCoroutines();

            if (instance.scroll_root.activeSelf) {
                instance.scroll_root.gameObject.SetActive(false);
                instance.back_collider.gameObject.SetActive(false);
            }

            instance.background_cur = instance.sprite;
            GeneralPrefs.SetObjActive(instance.sprite.gameObject, true);
            GeneralPrefs.SetObjActive(instance.sprite_2.gameObject, false);

			instance.label.text = text;
			int temp = instance.label.height + y_padding;
			instance.background_cur.height = ((temp > 128) ? temp : 128);

			// Maps the object's world position to viewport space and back through the UI camera to
			// place the bubble there; the offsets are then added in local space with z flattened
			// to 0.
			var screenPos = instance.cam.WorldToViewportPoint(obj.position);
			instance.scroll_root.transform.position = instance.cam.ViewportToWorldPoint (screenPos);

			Vector3 pos = instance.scroll_root.transform.localPosition + new Vector3(V_x_add, V_y_add);
			pos.z = 0;
			instance.scroll_root.transform.localPosition = pos;

			float   x_add = 40;
			float   y_add = 20;
			// Starts the bubble at zero scale before Process plays the scale tween.
			instance.scroll_root.transform.localScale = Vector3.zero;

            if (duration <= 0)
            {
                instance.currentDuration = instance.defaultDuration;
            }
            else
            {
                instance.currentDuration = duration;
            }

			instance.StartCoroutine(instance.Process());
            

		}
	}

    /// <summary>
    /// Restores the default duration and hides the bubble, collider, icon panel and BBCode labels;
    /// Process calls it when its timer ends.
    /// </summary>
    public void Close() { //hide next transitions
      iconPanel.SetActive(false);
      instance.back_collider.gameObject.SetActive(true);
      currentDuration = defaultDuration;
      GeneralPrefs.SetObjActive(scroll_root, false);
      GeneralPrefs.SetObjActive(back_collider.gameObject, false);
      instance.bbCodeLabel.SetNull(); //old behaviour
      instance.bbCodeLabel_2.SetNull();
    }

    public static void Hide()
    {
        if (instance != null)
        {
            instance.Close();
        }
    } 
    
    /// <summary>
    /// Returns whether the bubble root is active, and false while no instance has woken.
    /// </summary>
    public static bool IsShown () {
      if (instance != null)
        return instance.scroll_root.activeSelf;
      else
        return false;
    }

    /// <summary>
    /// Timer behind each display: waits in 0.15 s steps while the loading black screen is up,
    /// reveals the bubble with its scale tween, then waits while any scene is still loading. It
    /// then waits currentDuration plus 0.25 s; e.g. the default 2 keeps the bubble open 2.25 s
    /// after loading ends. If a black screen appeared in the meantime, it waits for it to go plus 2
    /// more seconds before Close.
    /// </summary>
    IEnumerator Process() {
      for (; UILoading.inst.objBlackScreen.activeSelf;) {
        yield return new WaitForSeconds(.15F);
      }
      GeneralPrefs.SetObjActive(back_collider.gameObject, true);
      GeneralPrefs.SetObjActive(scroll_root, true);
      GeneralPrefs.PlayTweenAnimation_show(new UITweener[]{scroll_tween_scale});

      for (;StateMachine.TBSL != null && StateMachine.TBSL.L_loading_scenes.Count > 0;) {
        yield return new WaitForSeconds(.15F);
      }
			// currentDuration is read only at this point, so changes made while the loading waits
			// run still take effect.
			yield return new WaitForSeconds(currentDuration + .25F);
      if (UILoading.inst.objBlackScreen.activeSelf) {
        for (; UILoading.inst.objBlackScreen.activeSelf;) {
          yield return new WaitForSeconds(.15F);
        }
        yield return new WaitForSeconds(2F);
      }

          Close();
    }

    /// <summary>
    /// Close-on-click check, active only while the bubble is shown and closeOnClick is set.
    /// GetMouseButton(0) is true on every frame the left button is held, while touches count only
    /// in their Began phase.
    /// </summary>
    void Update() {
        if (!IsShown())
            return;
        if (!closeOnClick)
            return;
      
        if (Input.GetMouseButton(0)) {
          Close();
          return;
        }

        for (int i = 0; i < Input.touchCount; i++) {
          if (Input.GetTouch(i).phase == TouchPhase.Began) {
            Close();
            return;
          }
        }
    }
  }
}
