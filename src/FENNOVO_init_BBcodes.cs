/*
 * Checks whether a label's text holds bracket markup or a smile tag, and if it does, attaches a
 * FENNOVOLabel that builds child objects from the text, using settings copied from the
 * FENNOVOLabel on the ActionManager object. While such text is active, Update watches the label
 * height and repositions the UList table whenever it changes. FreeSizeText fixes the label's width
 * limit first, then either runs Init_BB_code with spacing 8 or sizes the plain label itself.
 * Disabling removes the FENNOVOLabel and fires OnDisableEvent, and enabling destroys the label's
 * children.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turns a UILabel's text into generated child elements through an FENNOVOLabel when it contains markup
/// or smile tags. Otherwise the label stays a plain NGUI label.
/// </summary>
public class FENNOVO_init_BBcodes : MonoBehaviour {
	
	/// <summary>
	/// Expected to carry a UILabel, which every method reads; Init_BB_code and OnEnable return
	/// early when it is null.
	/// </summary>
	public GameObject Label;
	[HideInInspector]
	public List<EventDelegate> OnDisableEvent = new List<EventDelegate>();

	/// <summary>
	/// Optional; when set, its UITable_Galvaro is repositioned after generation and on each height
	/// change.
	/// </summary>
	public UIUnlimitedList_Galvaro UList;

	/// <summary>
	/// When true, a "[" in the text is ignored and only smile tags can turn generation on.
	/// </summary>
	public bool is_only_smiles = false;
	/// <summary>
	/// Handed to the new FENNOVOLabel as Is_need_width; FreeSizeText sets it when it finds markup.
	/// </summary>
	public bool is_need_width = false;

	private bool Is_BBtext = false;
	/// <summary>
	/// Starts at -1, so the first Update after markup is found always sees a new height and
	/// repositions.
	/// </summary>
	private int V_current_height = -1;
	private int V_current_height_old = -1;

	/// <summary>
	/// Width cap applied at the end of Init_BB_code; it stays 9999 until FreeSizeText stores its
	/// argument.
	/// </summary>
	private int max_size_remember = 9999;

	/// <summary>
	/// Its FENNOVOLabel is the source of the settings copied in Init_BB_code, so that object must
	/// carry one.
	/// </summary>
	public GameObject Prefab
	{
		get {
			return GameCore.Common.ActionManager.Instance.gameObject;
		}
	}

	void Start () {
		
	}
	
	void Update () {
		if (Is_BBtext) {
			if (V_current_height != Label.GetComponent<UILabel>().height) {
				V_current_height = Label.GetComponent<UILabel>().height;
				if (UList != null) {
					UList.GetComponent<UITable_Galvaro>().LocalReposition();
				}
			}

		}
	}
	
	/// <summary>
	/// Removes the FENNOVOLabel and collapses the height so the next init starts from an empty label.
	/// OnDisableEvent fires even when no markup was active.
	/// </summary>
	private void SetNull(){
		if (Is_BBtext) {
			if (Label.GetComponent<FENNOVOLabel>() != null) {
				Label.GetComponent<FENNOVOLabel>().SetNull();
				DestroyObject(Label.GetComponent<FENNOVOLabel>());
				Label.GetComponent<UILabel> ().overflowMethod = UILabel.Overflow.ResizeHeight;
				Label.GetComponent<UILabel> ().height = 0;
			}
		}
		Is_BBtext = false;
		EventDelegate.Execute(OnDisableEvent);
	}
	
	void OnDisable(){
		SetNull();
	}
	
	void OnEnable(){
		if (Label == null) {
			return;
		}
		foreach(Transform TTT in Label.transform){
			DestroyObject(TTT.gameObject);
		}
	}

	public void Init_BB_code() {
		Init_BB_code (0);
	}

	public void Init_BB_code (int V_spacing) {
		if (Label == null) {
			return;
		}
		// Removes objects generated by the previous run; DestroyObject is deferred to the end of
		// the frame.
		foreach(Transform TTT in Label.transform){
			DestroyObject(TTT.gameObject);
		}
		// The smiles-only setting (SwitchOnlySmiles) is kept for the label's new FENNOVOLabel.
		bool only_smiles = Label.GetComponent<FENNOVOLabel>() != null && Label.GetComponent<FENNOVOLabel>().Is_only_smiles;
		if (Is_BBtext) {
			if (Label.GetComponent<FENNOVOLabel>() != null) {
				// Destroy would be deferred, so AddMissingComponent below would find the old
				// component; DestroyImmediate makes it create a fresh one.
				DestroyImmediate(Label.GetComponent<FENNOVOLabel>());
			}
		}
		// Collapsing to zero height and refreshing NGUI text lets the label measure from empty
		// before generation.
		Label.GetComponent<UILabel> ().overflowMethod = UILabel.Overflow.ResizeHeight;
		Label.GetComponent<UILabel> ().height = 0;
		Label.GetComponent<UILabel>().Update();
		Label.GetComponent<UILabel>().UpdateNGUIText();	
		Is_BBtext = false;

		// For example "Hi [b]x" counts as markup unless is_only_smiles is set; empty tags are
		// skipped because IndexOf("") returns 0 for any text.
		if (!is_only_smiles && Label.GetComponent<UILabel>().text.IndexOf("[") >= 0) {
			Is_BBtext = true;
		}else{
			foreach(string item in GameCore.Tools.FENNOVO.FENNOVO_BBcodes.inst.listSmilesTags){
				if (item.Length>=1) {
					if (Label.GetComponent<UILabel>().text.IndexOf(item) >= 0){
						Is_BBtext = true;
					}
				}			
			}
		}
		

		if (Is_BBtext) {
			gameObject.SetActive(true);
			Label.GetComponent<UILabel> ().pivot = UIWidget.Pivot.TopLeft;
			FENNOVOLabel rl = NGUITools.AddMissingComponent<FENNOVOLabel> (Label);
			rl.Is_only_smiles = only_smiles;
			if (is_need_width) {
				Label.GetComponent<FENNOVOLabel>().Is_need_width = true;
			}

			// Settings are copied from the FENNOVOLabel on the ActionManager object. The argument then
			// replaces the copied spacing.
			rl.Obj_to_save = Prefab.GetComponent<FENNOVOLabel>().Obj_to_save;
			rl.V_spacing = Prefab.GetComponent<FENNOVOLabel>().V_spacing;
			rl.Spr_null = Prefab.GetComponent<FENNOVOLabel>().Spr_null;
			rl.V_img_scale = Prefab.GetComponent<FENNOVOLabel>().V_img_scale;
			rl.V_spacing = V_spacing;
			rl.isResizeSmilesToText = true;

			Label.GetComponent<UILabel>().UpdateNGUIText();
			rl.GenerateLabelObjects(Label.GetComponent<UILabel>().text);
			// Gives widgets two levels below the label the label's own depth so generated pieces
			// draw at its level.
			foreach(Transform TTT1 in Label.transform){
				foreach(Transform TTT2 in TTT1){
					if(TTT2.GetComponent<UIWidget>() != null){
						TTT2.GetComponent<UIWidget>().depth = Label.GetComponent<UIWidget>().depth;
					}
				}	
			}
			if (UList != null) {
				UList.GetComponent<UITable_Galvaro>().LocalReposition();			
			}
			if (Label.GetComponent<UILabel>().width > max_size_remember) {
				Label.GetComponent<UILabel>().width = max_size_remember;			
			}
		}
	}
	
	/// <summary>
	/// Adds the component if absent; Init_BB_code reads this flag before replacing the component,
	/// so it carries over.
	/// </summary>
	public void SwitchOnlySmiles(bool isTrue)
	{
		FENNOVOLabel rl = NGUITools.AddMissingComponent<FENNOVOLabel> (Label);
		rl.Is_only_smiles = isTrue;
	}

	/// <summary>
	/// Same test as Init_BB_code without generating; setting Is_BBtext true also turns on height
	/// tracking in Update.
	/// </summary>
	public bool NeedInit()
	{
		Is_BBtext = false;
		if (!is_only_smiles && Label.GetComponent<UILabel>().text.IndexOf("[") >= 0) {
			Is_BBtext = true;
		}else{
			foreach(string item in GameCore.Tools.FENNOVO.FENNOVO_BBcodes.inst.listSmilesTags){
				if (item.Length>=1) {
					if (Label.GetComponent<UILabel>().text.IndexOf(item) >= 0){
						Is_BBtext = true;
					}
				}			
			}
		}
		return Is_BBtext;
	}
	
	public void FreeSizeText(int max_size){		
		max_size_remember = max_size;
		
		Label.GetComponent<UILabel>().AssumeNaturalSize();
		
		Label.GetComponent<UILabel>().UpdateAnchors();
		Label.GetComponent<UILabel>().ResetAnchors();
		
		UIRect.AnchorPoint LANC = Label.GetComponent<UILabel>().leftAnchor;
		UIRect.AnchorPoint RANC = Label.GetComponent<UILabel>().rightAnchor;
		UIRect.AnchorPoint TANC = Label.GetComponent<UILabel>().topAnchor;
		Transform target = null;

		UIRect.AnchorPoint BANC = Label.GetComponent<UILabel>().bottomAnchor;
		
		// Clears the targets of all four anchors read from the label so they no longer stretch it.
		BANC.target = null;
		
		LANC.target = RANC.target = TANC.target = target;
		
		Label.GetComponent<UILabel>().AssumeNaturalSize();
		// Markup path: width fixed at max_size, then generation with spacing 8. Plain path:
		// natural width, and if 600 exceeds a max_size of 400 the label switches to ResizeHeight
		// at 400 so the text wraps.
		if (NeedInit()) {
			is_need_width = true;
			Label.GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ShrinkContent;		
			Label.GetComponent<UILabel>().width = max_size;
			Label.GetComponent<UILabel>().UpdateNGUIText();
			Init_BB_code(8);
		}else{
			Label.GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeFreely;
			Label.GetComponent<UILabel>().UpdateNGUIText();
			Label.GetComponent<UILabel>().AssumeNaturalSize();
			if (Label.GetComponent<UILabel>().width > max_size) {
				Label.GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ResizeHeight;		
				Label.GetComponent<UILabel>().width = max_size;
				Label.GetComponent<UILabel>().UpdateNGUIText();
			}
		}		
		
	}
}
