using UnityEngine;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;
using GameCore.UI.Common;
using GameCore.UI.Maniken;
using GameCore.UI;
using GameCore.UI.Forum;

/// <summary>
/// Switches a forum message label to rich-text rendering through FENNOVOLabel and keeps the parent
/// table laid out as the label's height changes.
/// </summary>
public class UIForum_mesage_BBcode : MonoBehaviour 
{
    
    public GameObject Prefab;
    
	GameObject ScrollView;
	GameObject BB_text;
	private bool Is_BBtext=false;
	private GameObject Label;
	private Color C_default=new Vector4(0,0,0,1);
	private Color C_default2=new Vector4(0.01f,0,0,1);
	
	void Start ()
	{
		
	}
	
	void OnDestroy()
	{
		if(Is_BBtext==true)
		{
			if(transform.Find("Label_Message").GetComponent<FENNOVOLabel>()!=null)
			{
				transform.Find("Label_Message").GetComponent<FENNOVOLabel>().SetNull();
				Destroy(transform.Find("Label_Message").GetComponent<FENNOVOLabel>());
				transform.Find("Label_Message").GetComponent<UILabel>().overflowMethod=UILabel.Overflow.ResizeHeight;
				transform.Find("Label_Message").GetComponent<UILabel>().height=0;
			}
		}
		var man = gameObject.transform.Find("Avatar/Panel/ManikenLink");
		if (man != null)
		{
			var l = man.GetComponent<GameCore.UI.Maniken.ManikenDynamicLink>();
			if (l != null)
			{
				l.Unlink();
			}
		}
		
		Is_BBtext=false;
	}


	/// <summary>
	/// Clears the text and child objects so a reused message row shows nothing stale. The FENNOVOLabel
	/// is removed only when Init_BB_code set it up.
	/// </summary>
	void OnDisable()
	{
	
		if(transform.Find("Label_Message").GetComponent<FENNOVOLabel>()!=null)
		{
			transform.Find("Label_Message").GetComponent<FENNOVOLabel>().SetNull();
		}
		transform.Find("Label_Message").GetComponent<UILabel>().text="";
		transform.Find("Label_Message").GetComponent<UILabel>().overflowMethod=UILabel.Overflow.ResizeHeight;
		
		if(Is_BBtext==true)
		{
			if(transform.Find("Label_Message").GetComponent<FENNOVOLabel>()!=null)
			{
				transform.Find("Label_Message").GetComponent<FENNOVOLabel>().SetNull();
				// At once: the list may reuse this row in the same frame, and Init_BB_code would
				// then take over a FENNOVOLabel that is gone at the end of the frame.
				DestroyImmediate(transform.Find("Label_Message").GetComponent<FENNOVOLabel>());
				transform.Find("Label_Message").GetComponent<UILabel>().overflowMethod=UILabel.Overflow.ResizeHeight;
				transform.Find("Label_Message").GetComponent<UILabel>().height=0;
			
			}
		}
		
		Is_BBtext=false;
	
		// Destroy is deferred to the end of the frame, so the children are still there while this
		// loop runs.
		foreach(Transform srchild in this.transform.Find("Label_Message"))
		{
				Destroy(srchild.gameObject);
		}
	}

	int V_repos_nums = 0;
	/// <summary>
	/// Repositions the parent table over the next few fixed steps after init or a height change,
	/// because the rich-text height can settle over several frames.
	/// </summary>
	void FixedUpdate()
	{
		if (V_repos_nums>0)
		{
			V_repos_nums --;
		 	transform.parent.GetComponent<UITable_Galvaro>().LocalReposition();
		}
		
		if (Is_BBtext)
		{
	
			if (V_current_height != Label.GetComponent<UILabel>().height)
			{
				V_current_height = Label.GetComponent<UILabel>().height;
				transform.parent.GetComponent<UITable_Galvaro>().LocalReposition();
				// Queues two more repositions after this one.
				V_repos_nums = 2;
			}
		}
	}

	private int V_current_height = -1;

	public void Init_BB_code()
	{
		Init_BB_code (false);
	}

	public void Init_BB_code(bool isOnlySmiles)
	{
		
		Is_BBtext=true;
		gameObject.SetActive( true);
		
		Label = transform.Find("Label_Message").gameObject;
		
		Label.GetComponent<UILabel>().pivot=UIWidget.Pivot.TopLeft;
		
		// Settings are copied from Prefab's FENNOVOLabel, so Prefab must carry one. Scale and spacing
		// are then overridden below.
		Label.AddMissingComponent<FENNOVOLabel>();
		
		Label.GetComponent<FENNOVOLabel>().Obj_to_save=Prefab.GetComponent<FENNOVOLabel>().Obj_to_save;
		Label.GetComponent<FENNOVOLabel>().V_spacing=Prefab.GetComponent<FENNOVOLabel>().V_spacing;
		Label.GetComponent<FENNOVOLabel>().Spr_null=Prefab.GetComponent<FENNOVOLabel>().Spr_null;
		Label.GetComponent<FENNOVOLabel>().V_img_scale=Prefab.GetComponent<FENNOVOLabel>().V_img_scale;
		
		Label.GetComponent<FENNOVOLabel>().Is_only_smiles = isOnlySmiles;
		Label.GetComponent<FENNOVOLabel>().isResizeSmilesToText = true;

		Label.GetComponent<FENNOVOLabel>().V_img_scale = 1.0f;
		Label.GetComponent<FENNOVOLabel>().V_spacing = 8;
		Label.GetComponent<FENNOVOLabel>().GenerateLabelObjects(Label.GetComponent<UILabel>().text);

		// Baseline height, so FixedUpdate reacts only to later changes.
		V_current_height = Label.GetComponent<UILabel>().height;

		V_repos_nums = 3;
	}

}
