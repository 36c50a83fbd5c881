/*
 * Turns text marked up with BB-style tags into rows of child objects under an NGUI label, then
 * sizes the label to fit them. GenerateLabelObjects rewrites shorthand tags and scans the text one
 * character at a time. Each tag parser records a pending style in a "_new" field and moves New_pos
 * to the tag's end. The main loop flushes the buffered word with the current style, then adopts
 * the pending one. A newline starts a new row via GenerateNewObject. URL images load through a
 * coroutine on the shared InstSv component into a static sprite cache, which Update polls before
 * refreshing rows and calling SetHeight. Long, tag-heavy texts are cloned into a hidden pool so
 * the same text can later be copied instead of parsed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools.FENNOVO;

public class FENNOVOLabel : MonoBehaviour
{
    #region Members

    /// <summary>
    /// Extra factor for smiley heights in the main loop. For example, a height of 20 with
    /// V_img_scale 1 becomes (int)(20 * 1 * 1.25) = 25.
    /// </summary>
    private const float smilesSacle = 1.25f;

    static FENNOVOLabel Inst;

    /// <summary>
    /// Hidden helper label that bulletSpacingValue measures. It is created on first use.
    /// </summary>
    UILabel labelSpacingVal;

    /// <summary>
    /// Frame countdown read by Update. When it drops from 1 to 0, SetHeight runs again, so a value
    /// of 2 re-lays out the label two frames later.
    /// </summary>
    int SetHeightTimer;

    [HideInInspector]
    public GameObject ObjToSave;
    [HideInInspector]
    public string Text_to_save;

    /// <summary>
    /// Number of tags and smileys found in the last generation. A label is pooled only when this
    /// exceeds 5.
    /// </summary>
    int Tag_number;
    /// <summary>
    /// Time.time when this copy entered the pool. The copy with the smallest value is the one
    /// evicted.
    /// </summary>
    float save_time;
    /// <summary>
    /// Set when the label qualifies for pooling while images are still pending. Update pools it
    /// once every image has arrived.
    /// </summary>
    bool save_after_load_imgs;

    /// <summary>
    /// When true, only color tags and smileys are parsed. Other bracketed tags stay as plain text,
    /// and currency tags are not rewritten.
    /// </summary>
    public bool Is_only_smiles;
    /// <summary>
    /// When true, SetHeight also sets the label width to the rightmost edge of the row contents.
    /// </summary>
    public bool Is_need_width;
    public Sprite Spr_null;
    /// <summary>
    /// Added once to every row's y offset in GenerateNewObject. It is copied over when a pooled
    /// copy is reused.
    /// </summary>
    public int V_spacing;
    /// <summary>
    /// When true, smileys take the label's font size as their base height instead of 20.
    /// </summary>
    public bool isResizeSmilesToText;

    bool isStarted;

    /// <summary>
    /// Each style has a current field, used when flushing text, and a "_new" field that parsers
    /// set. The main loop copies new into current only after flushing the text that came before the
    /// tag, so a tag affects only the text after it.
    /// </summary>
    [NonSerialized]
    public bool V_is_bullet;
    [NonSerialized]
    public bool V_is_bullet_new;

    /// <summary>
    /// Relative size step set by ParseFont: 1 for large, 0 for medium or any other value, -1 for
    /// small.
    /// </summary>
    [HideInInspector]
    public int V_font_size;
    [HideInInspector]
    public int V_font_size_new;
    [HideInInspector]
    public bool Is_b;
    [HideInInspector]
    public bool Is_i;
    [HideInInspector]
    public bool Is_u;
    [HideInInspector]
    public bool Is_b_new;
    [HideInInspector]
    public bool Is_i_new;
    [HideInInspector]
    public bool Is_u_new;

    /// <summary>
    /// Sprite content built by ParseImg or ParseSmiles. The main loop adds it to the current row
    /// and clears it.
    /// </summary>
    FENNOVOLabel_Text.Content Img_content;

    /// <summary>
    /// Factor applied to every image and smiley height before it is added to a row.
    /// </summary>
    public float V_img_scale = 1f;

    /// <summary>
    /// Row objects in creation order; V_Last_object is the index of the newest, -1 meaning none.
    /// GenerateNewObject grows the array to index + 5 when it is full.
    /// </summary>
    [HideInInspector]
    public GameObject[] Label_objects = new GameObject[50];
    [HideInInspector]
    public int V_Last_object = -1;

    /// <summary>
    /// Sprites for URL images, indexed by the Content.spr_num values that ParseImg assigns. Update
    /// fills these slots as downloads finish.
    /// </summary>
    [NonSerialized]
    public Sprite[] Spr_imgs = new Sprite[200];
    /// <summary>
    /// URLs stored in the same slots as Spr_imgs. ParseImg's search stops at the first null slot.
    /// </summary>
    [NonSerialized]
    public string[] Spr_imgs_name = new string[200];

    /// <summary>
    /// Last slot used in Spr_imgs_name; -1 when none are used.
    /// </summary>
    int V_last_img = -1;

    /// <summary>
    /// Images requested during this generation. Update clears the list once every entry's URL is
    /// present in dictSprites.
    /// </summary>
    public List<img_item> imgs = new List<img_item>();
    /// <summary>
    /// Children that existed before regeneration. Destroy only takes effect at the end of the
    /// frame, so SetHeight skips these to avoid measuring rows that are about to vanish.
    /// </summary>
    public List<GameObject> IgnoreObjects = new List<GameObject>();

    /// <summary>
    /// Current text color as six hex digits without '#'. TColor_def holds the label's own color,
    /// which closing tags and unknown color names fall back to.
    /// </summary>
    [HideInInspector]
    public string TColor = string.Empty;
    [HideInInspector]
    public string TColor_new = string.Empty;
    [HideInInspector]
    public string TColor_def = string.Empty;

    /// <summary>
    /// Alignment codes set by ParseAligment: -2 none, -1 left, 0 center, 1 right, -5 inside a [ul]
    /// list.
    /// </summary>
    [NonSerialized]
    public int V_align = -2;
    [NonSerialized]
    public int V_align_new = -2;

    /// <summary>
    /// Target of the enclosing [url=...] tag; empty when no link is open.
    /// </summary>
    [HideInInspector]
    public string link = string.Empty;
    [HideInInspector]
    public string link_new = string.Empty;

    /// <summary>
    /// Index at which the last successful parser stopped. The main loop jumps here, and the for
    /// loop's n++ then moves to the next unread character.
    /// </summary>
    int New_pos = -1;

    /// <summary>
    /// One image requested by URL. url is the full server address, place is its slot, and imgUrl is
    /// the cache key set by ProcessRequest.
    /// </summary>
    public class img_item
    {
        public GameObject Obj;
        string urlVal;
        public int place;
        public float size;
        public WWWWrapped img;
        public bool Is_loaded;
        public string imgUrl;

        public string url
        {
            get { return this.urlVal; }
            // The value must be non-empty, since value[0] is read. For example, "a.png" is stored
            // as AppplicationData.server_images + "/a.png", while "/a.png" gets no second slash.
            set
            {
                if (value[0] != '/')
                {
                    value = '/' + value;
                }
                this.urlVal = AppplicationData.server_images + value;
            }
        }
    }

    /// <summary>
    /// Sprite cache shared by every label and keyed by full URL. urlLoaded lists requested URLs
    /// oldest first, and ProcessRequest evicts the oldest entry and its sprite once the list holds
    /// more than 50.
    /// </summary>
    public static Dictionary<string, Sprite> dictSprites = new Dictionary<string, Sprite>();
    public static List<string> urlLoaded = new List<string>();
    #endregion

    #region Properties

    /// <summary>
    /// FENNOVOLabel on the ActionManager object. Image-loading coroutines run on this component no
    /// matter which label asked for the image.
    /// </summary>
    public static FENNOVOLabel InstSv
    {
        get
        {
            if (Inst == null)
            {
                Inst = ActionManager.Instance.GetComponent<FENNOVOLabel>();
            }
            return Inst;
        }
    }

    /// <summary>
    /// Pixel width of the bullet string, with "~" replaced by two spaces, in this label's font. The
    /// inactive helper label is built once and re-synced whenever the font size differs.
    /// </summary>
    public int bulletSpacingValue
    {
        get
        {
            if (labelSpacingVal == null)
            {
                GameObject go = NGUITools.AddChild(gameObject);
                go.name = "labelSpacingVal";
                labelSpacingVal = go.AddComponent<UILabel>();
                labelSpacingVal.overflowMethod = UILabel.Overflow.ResizeFreely;
                labelSpacingVal.fontSize = 0;
                labelSpacingVal.text = FENNOVO_BBcodes.bullet.Replace("~", "  ");
                go.SetActive(false);
            }
            if (labelSpacingVal.fontSize != GetComponent<UILabel>().fontSize)
            {
                labelSpacingVal.trueTypeFont = GetComponent<UILabel>().trueTypeFont;
                labelSpacingVal.fontSize = GetComponent<UILabel>().fontSize;
                labelSpacingVal.ResetAndUpdateAnchors();
                labelSpacingVal.UpdateNGUIText();
            }
            return labelSpacingVal.width;
        }
    }
    #endregion

	public GameObject Obj_to_save
	{
		// Calls Start when no pool is set yet, so the pool exists even if Unity has not run Start.
		get
		{
			if(ObjToSave==null)
			{
				Start();
			}
			return ObjToSave;
		}

		set 
		{
			ObjToSave = value;        
		}
	}

	void Start()
	{
        // GenerateLabelObjects and Obj_to_save also call Start directly, and this flag keeps the
        // body to a single run.
        if (isStarted)
            return;

        isStarted = true;

		// The pool is a child of ActionManager named "FENNOVO_bb_label_pool", shared by every
		// label. When it is created, it is made inactive so the saved copies under it neither
		// render nor update.
		var tmpTrans = ActionManager.Instance.transform.Find("FENNOVO_bb_label_pool");

		if(tmpTrans == null)
		{
			Obj_to_save = NGUITools.AddChild(ActionManager.Instance.gameObject);
			if(Obj_to_save.activeSelf)
			{
				Obj_to_save.SetActive (false);
			}
			Obj_to_save.name = "FENNOVO_bb_label_pool";
		}
		else
			Obj_to_save = tmpTrans.gameObject;

	}
	
	// Update is called once per frame
	void Update () 
	{
		// Runs the delayed SetHeight requested through SetHeightTimer.
		if(SetHeightTimer>0)
		{
			SetHeightTimer--;
			if(SetHeightTimer==0)
			{
				SetHeight();
			}
		}

		// Marks each pending image whose URL is now cached as loaded and stores its sprite at the
		// item's position in imgs. When none are missing, the rows refresh, the label resizes, and
		// any deferred pooling happens.
		if(imgs.Count>0)
		{
			int n = -1;
			bool IsLoaded = true;

			foreach(var item in imgs)
			{
				n++;

				if(item.Is_loaded)
				{
					continue;
				}

				if (dictSprites.ContainsKey(item.imgUrl))
				{
					item.Is_loaded = true;
					Spr_imgs[n] = dictSprites[item.imgUrl];
				}
				else
				{
					IsLoaded = false;
				}
			}

			if(IsLoaded)
			{
				imgs.Clear();

				foreach(Transform child in transform)
				{
					if(child.GetComponent<FENNOVOLabel_Text>()!=null)
					{
						child.GetComponent<FENNOVOLabel_Text>().RefreshLabel();
					}
				}
				SetHeight();
				if(save_after_load_imgs)
				{
					save_after_load_imgs = false;
					SaveThisTextObject();
				}
			}
		}
	}

	/// <summary>
	/// Drops the row references and destroys every child; the destruction completes at the end of
	/// the frame. The style state is reset only when rows existed, so a label that was never
	/// generated keeps its field values.
	/// </summary>
	public void SetNull()
	{
		for(int i=0;i<Label_objects.Length;i++)
		{
			if(Label_objects[i]!=null)
			{
				Label_objects[i]=null;
				Destroy(Label_objects[i]);
			}
		}

		foreach(Transform child in transform) 
		{
			child.localPosition = Vector3.zero;
			Destroy(child.gameObject);
		}

		if(V_Last_object == -1)
		{
			return;
		}

		V_Last_object = -1;
		SetHeightTimer = 0;
		TColor = string.Empty;
		TColor_new = string.Empty;
		TColor_def = string.Empty;
		V_align_new = -2;
		V_align  = -2;
		V_font_size = 0;
		V_font_size_new = 0;
		Is_b = false;
		Is_i = false; 
		Is_u = false; 
		Is_b_new = false; 
		Is_i_new = false; 
		Is_u_new = false;

		for(int i=0;i<Spr_imgs.Length;i++)
		{
			Spr_imgs[i] = null;
		}

		for(int i=0;i<Spr_imgs_name.Length;i++)
		{
			Spr_imgs_name[i] = null;
		}

		V_last_img = -1;
		Tag_number = 0;
	}

    /// <summary>
    /// Snapshot of the rows and children taken before SetNull removes them. SetHeight uses it to
    /// exclude objects still awaiting destruction.
    /// </summary>
    public void GetIgnoringObjects()
    {
        IgnoreObjects.Clear();
        for (int i = 0; i < Label_objects.Length; i++)
        {
            if (Label_objects[i] != null)
            {
                IgnoreObjects.Add(Label_objects[i]);
            }
        }
        foreach (Transform child in transform)
        {
            IgnoreObjects.Add(child.gameObject);
        }
    }

    public void GenerateLabelObjectsFromText()
    {
        GenerateLabelObjects(GetComponent<UILabel>().text);
    }

    #region Generate

    /// <summary>
    /// Rebuilds all rows from Text: reuse a pooled copy, or else rewrite shorthand tags, parse,
    /// flush, optionally pool, and size the label.
    /// </summary>
    public void GenerateLabelObjects(string Text)
    {
		UnityEngine.Debug.Log (Text);

		float dallT = Time.realtimeSinceStartup;
        // Makes sure the pool exists before it is searched below.
        Start();
        if (GetComponent<UIWidget>() == null)
        {
            UnityEngine.Debug.LogError("FENNOVO_Label: No Widget found");
            return;
        }

        GetComponent<UIWidget>().ResetAndUpdateAnchors();
        GetIgnoringObjects();

        SetNull();

        string SaveText = string.Empty;

        SaveText = Text;
        // ResizeFreely is swapped for ShrinkContent because the label's text is cleared next, and
        // its size then comes from SetHeight rather than from its own text.
        if (GetComponent<UILabel>().overflowMethod == UILabel.Overflow.ResizeFreely)
            GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ShrinkContent;

        GetComponent<UILabel>().text = string.Empty;

		// The pool is consulted only for texts longer than 100 characters. The loop counts pooled
		// copies and tracks the oldest by save_time, with 0 treated as unset. On an exact text
		// match, it copies settings, clones the row children into this label, and returns.
		if(SaveText.Length>100)
		{
			int n = 0;
			GameObject NotNeed = null;
			float lowtime=0;

			foreach(Transform _child in Obj_to_save.transform) 
			{
				n++;
				if(lowtime == 0 || lowtime>_child.GetComponent<FENNOVOLabel>().save_time)
				{
					NotNeed = _child.gameObject;
					lowtime = _child.GetComponent<FENNOVOLabel>().save_time;
				}

				if(SaveText == _child.GetComponent<FENNOVOLabel>().Text_to_save)
				{
					this.V_spacing = _child.GetComponent<FENNOVOLabel>().V_spacing;
					// The arrays are copied, so this label and the pooled copy keep separate
					// sprite arrays.
					this.Spr_imgs = (Sprite[])_child.GetComponent<FENNOVOLabel>().Spr_imgs.Clone();
					this.Spr_imgs_name = (string[])_child.GetComponent<FENNOVOLabel>().Spr_imgs_name.Clone();
					this.Spr_null = _child.GetComponent<FENNOVOLabel>().Spr_null;
					this.V_img_scale = _child.GetComponent<FENNOVOLabel>().V_img_scale;
					foreach(Transform child in _child) 
					{
						// AddChild with a second argument instantiates a copy of that object under
						// this label.
						GameObject It = NGUITools.AddChild(gameObject,child.gameObject);
						It.transform.localScale = new Vector3(1,1,1);
						It.transform.localPosition = child.localPosition;
					}
					this.SetHeight();
					
					SetHeightTimer = 2;
					return;
				}
			}

			// No match was found; with more than 20 copies pooled, the oldest one is destroyed.
			if(n>20)
			{
				Destroy(NotNeed);
			}
		}
            
     

        UnityEngine.Debug.Log("GenerateLabelObjects: !NOT loaded saved objects");

        // Default color as hex, used until a [color] tag changes it.
        TColor_def = ColorToHex(GetComponent<UILabel>().color);
        TColor_new = TColor_def;
        TColor = TColor_def;

        // Shorthand tags are rewritten here, in just these two casings. [li] becomes a newline
        // plus the bullet string, [br] becomes a newline, and [hr] becomes a centered "hr" image
        // tag.
        Text = Text.Replace("[li]", '\n' + FENNOVO_BBcodes.bullet);
        Text = Text.Replace("[Li]", '\n' + FENNOVO_BBcodes.bullet);
		Text = Text.Replace("[/li]",string.Empty);
		Text = Text.Replace("[/Li]",string.Empty);
        Text = Text.Replace("[br]", '\n'.ToString());
        Text = Text.Replace("[Br]", '\n'.ToString());
        Text = Text.Replace("[hr]", "[center][img=20]hr[/img][/center]");
        Text = Text.Replace("[Hr]", "[center][img=20]hr[/img][/center]");

        if (!Is_only_smiles)
        {
            // Currency tags such as [gold] become [img] tags before parsing.
            Text = ReplaceGodlandsTags(Text, GetComponent<UILabel>().fontSize);
        }

        // [u] and [/u] are removed here, so ParseTags never sees them and Is_u stays false.
        Text = Text.Replace("[u]", string.Empty);
        Text = Text.Replace("[/u]",string.Empty);

        // Empty text becomes a single space so the first row still receives content.
        if(Text==string.Empty)
        {
            Text=" ";
        }

        GenerateNewObject();
        string tmpStr = string.Empty;
        bool Is_tag;
        // The parsers are tried in order at each '[', and the first to claim the tag wins.
        // Anything unclaimed falls through to smileys and then to plain characters.
        for(int n=0;n<Text.Length;n++)
        {
            Is_tag = false;

			if(Text[n] == '[')
			{
                if (!Is_only_smiles)
                {
                    if (!Is_tag)
                        Is_tag = ParseImg(Text, n);
                    if (!Is_tag)
                        Is_tag = ParseAligment(Text, n);
                    if (!Is_tag)
                        Is_tag = ParseFont(Text, n);
                    if (!Is_tag)
                        Is_tag = ParseTags(Text, n);
                    if (!Is_tag)
                        Is_tag = ParseURL(Text, n);
                }
                // Color tags are parsed even when Is_only_smiles is set.
                if(!Is_tag)
                    Is_tag = ParseColor(Text, n);
				
				
				
				if(Is_tag)
				{
					if(V_Last_object>-1)
					{
						// The space branch below flushes a word without keeping the space itself.
						// This restores one space on the newest row for each of the two characters
						// before the tag that is a space.
						if(n > 1 && Text[n-1] == ' ')
						{
							Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().AddSpaceToLast();
						}

						if(n > 2 && Text[n-2] == ' ')
						{
							Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().AddSpaceToLast();
						}
					}
					
					Tag_number ++;
					// The buffered word is flushed with the old style before the pending values
					// below replace it.
					if(tmpStr!=string.Empty)
					{
						Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Add_content(tmpStr,TColor,V_font_size,Is_b,Is_i,Is_u,V_is_bullet,link);
						tmpStr = string.Empty;
					}
					
					if(Img_content!=null)
					{
						// The image height is scaled here, after the tag is parsed.
						Img_content.spr_height = (int)(Img_content.spr_height * V_img_scale);
						Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Add_content(Img_content);
						Img_content = null;
					}
					
					if(TColor_new!=TColor)
					{
						TColor = TColor_new;
					}
					
					if(V_font_size_new!=V_font_size)
					{
						V_font_size = V_font_size_new;
					}
					
					if(Is_b != Is_b_new)
					{
						Is_b = Is_b_new;
					}
					
					if(Is_i != Is_i_new)
					{
						Is_i = Is_i_new;
					}
					
					if(Is_u != Is_u_new)
					{
						Is_u = Is_u_new;
					}
					
					if(link != link_new)
					{
						link = link_new;
					}
					
					if(V_align != V_align_new)
					{
						V_align = V_align_new;
					}

                    if (V_is_bullet != V_is_bullet_new)
                    {
                        V_is_bullet = V_is_bullet_new;
                    }
				}
				
				if(Is_tag)
				{
					// Most parsers leave New_pos on the tag's closing ']', so the loop continues
					// right after the tag.
					n=New_pos;
				}
			}	
			
			if(!Is_tag)
			{
				// Any character not consumed as a tag, including a '[' no parser claimed, may
				// start a smiley.
				Is_tag = ParseSmiles(Text,n);
				
				if(Is_tag)
				{
                    Tag_number++;
					if(tmpStr!=string.Empty)
					{
						Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Add_content(tmpStr,TColor,V_font_size,Is_b,Is_i,Is_u,V_is_bullet,link);
						tmpStr = string.Empty;
					}
					
					if(Img_content!=null)
					{
                        // Smileys get the extra smilesSacle factor on top of V_img_scale.
                        Img_content.spr_height = (int)(Img_content.spr_height * V_img_scale * smilesSacle);
						Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Add_content(Img_content);
						Img_content = null;
					}
				}
				
				if(Is_tag)
				{
					n=New_pos;
				}
			}
			
			if(!Is_tag)
			{
				// A space ends the buffered word. With nothing buffered, the run of spaces after
				// it becomes its own content. With "a   b" (three spaces), "a" is flushed at the
				// first space, one space is added at the second, and the scan resumes after the
				// third.
				if(Text[n] == ' ')
				{

					if(tmpStr!=string.Empty)
					{
						Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Add_content(tmpStr,TColor,V_font_size,Is_b,Is_i,Is_u,V_is_bullet,link);
						tmpStr = string.Empty;
					}
					else
					{
						int bsn = n;
						
						while(bsn<Text.Length-1)
						{

							if(Text[bsn+1] == ' ')
							{
								tmpStr = tmpStr + Text[bsn];

								bsn++;
							}
							else
							{
								break;
							}
						}
						
						Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Add_content(tmpStr,TColor,V_font_size,Is_b,Is_i,Is_u,V_is_bullet,link);
						tmpStr = string.Empty;
						n = bsn;
					}
				}
				else if (Text[n] == '\n')
				{
					if(tmpStr!=string.Empty)
					{
						Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Add_content(tmpStr,TColor,V_font_size,Is_b,Is_i,Is_u,V_is_bullet,link);
						tmpStr = string.Empty;
					}
					Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Add_content("\n",TColor,V_font_size,Is_b,Is_i,Is_u,V_is_bullet,link);

                    GenerateNewObject();
				}
				else
				{
					tmpStr = tmpStr + Text[n];
				}
			}
        }

		// Flushes whatever text remains after the last separator.
		if(tmpStr!=string.Empty)
		{
			Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Add_content(tmpStr,TColor,V_font_size,Is_b,Is_i,Is_u,V_is_bullet,link);
			tmpStr = string.Empty;
		}
		
		// Only texts over 100 characters with more than 5 tags are pooled. If images are still
		// loading, Update pools the label after they arrive.
		if(SaveText.Length>100 && Tag_number>5)
		{
			Text_to_save = SaveText;
			
			if(imgs.Count>0)
			{
				save_after_load_imgs = true;
			}
			else
				SaveThisTextObject();
		}
        
        this.SetHeight();
        
        // A second SetHeight two frames later picks up sizes that the rows compute after this
        // frame.
        SetHeightTimer = 2;
    }

    /// <summary>
    /// Replaces the five currency tags with [img] tags pointing at their icons, using the font size
    /// as the default height.
    /// </summary>
    private string ReplaceGodlandsTags(string txt, int size)
    {
        txt = ReplaceGodlandsTagsSize(txt, "gold" , "/view/image/icons/gold.png", size);
        txt = ReplaceGodlandsTagsSize(txt, "silver" , "/view/image/icons/silver.png", size);
        txt = ReplaceGodlandsTagsSize(txt, "exp" , "/view/image/icons/expirience.png", size);
        txt = ReplaceGodlandsTagsSize(txt, "key" , "/view/image/icons/keys.png", size);
        txt = ReplaceGodlandsTagsSize(txt, "diamond" , "/view/image/icons/diamond.png", size);
        return txt;
    }

    /// <summary>
    /// A bare "[gold]" becomes "[img=size]url[/img]". With a value of up to 4 characters, the
    /// height is worked out: at size 20, "[gold=+50]" gives 20 + round(20 * 50 * 0.01) = 30,
    /// "[gold=-50]" gives 10, and "[gold=40]" gives 40. A value that is not a positive number
    /// removes the tag entirely.
    /// </summary>
    private string ReplaceGodlandsTagsSize(string txt, string tag, string imgUrl, int size)
    {
        tag = "[" + tag;
        int index = txt.IndexOf(tag);
        if (index < 0)
        {
            return txt;
        }
        int end = txt.IndexOf("]", index);
        UnityEngine.Debug.LogError(end.ToString() + " <=> " + (index + tag.Length).ToString());
        if (end == index + tag.Length)
        {
            // Every bare occurrence is replaced in one call.
            return txt.Replace(tag + "]", "[img=" + size + "]" + imgUrl + "[/img]");
        }

        while (index >= 0 && end >= 0 && end > index + tag.Length && end - index < tag.Length + 6)
        {
            index += tag.Length + 1;
            string b = string.Empty;
            while (index < end)
            {
                b += txt[index++];
            }
            bool plus = b[0] == '+';
            bool minus = b[0] == '-';
            if (plus || minus)
            {
                b = b.Substring(1);
            }

            int percent = -1;
            int.TryParse(b, out percent);          
            
            // The tag is found again from the start, and its full bracketed text is taken so that
            // identical occurrences are all replaced together.
            index = txt.IndexOf(tag);
            b = txt.Substring(index, end - index + 1);
            string replcmnt = string.Empty;
            if (percent > 0)
            {
                int tagSize;
                if (plus)
                {
                    tagSize = size + Mathf.RoundToInt((float)size * (float)percent * 0.01f);
                }
                else if (minus)
                {
                    tagSize = size - Mathf.RoundToInt((float)size * (float)percent * 0.01f);
                }
                else
                {
                    tagSize = percent;
                }

                replcmnt = "[img=" + tagSize + "]" + imgUrl + "[/img]";
            }
            UnityEngine.Debug.LogError("Before: " + txt + " // " + b + " // " + tag);
            txt = txt.Replace(b, replcmnt);
            UnityEngine.Debug.LogError("After: " + txt + " // " + replcmnt + " // " + tag);
            index = txt.IndexOf(tag);
            if (index < 0)
            {
                return txt;
            }
            end = txt.IndexOf("]", index);
        }

        return txt;
    }

	/// <summary>
	/// Clones this whole label, rows included, under the pool and stamps the clone with the current
	/// time. Later lookups compare against the clone's Text_to_save.
	/// </summary>
	void SaveThisTextObject()
	{
		GameObject objSave = NGUITools.AddChild(Obj_to_save,gameObject);
		objSave.transform.localScale = new Vector3(1,1,1);
		objSave.transform.localPosition = new Vector3(0,0,0);
		objSave.GetComponent<FENNOVOLabel>().save_time = Time.time;
	}

    /// <summary>
    /// Height is the lowest y reached, starting from the newest row's position and then taking the
    /// minimum over children not in IgnoreObjects, with 0 treated as unset. Rows at -14, -34 and
    /// -54 give a height of 54. Width, when needed, is the largest child widget x plus its width.
    /// </summary>
    public void SetHeight()
    {

        float height = 0;
        float width = 0;
        if (V_Last_object >= 0)
        {

            GetComponent<UILabel>().text = string.Empty;
            GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ShrinkContent;
            GetComponent<UILabel>().height = -(int)Label_objects[V_Last_object].transform.localPosition.y;
            height = -GetComponent<UILabel>().height;
        }

        if (transform.childCount > 0)
        {
            foreach (Transform child in transform)
            {
                if (!IgnoreObjects.Contains(child.gameObject))
                {
                    if (height == 0 || height > child.localPosition.y)
                    {
                        height = child.localPosition.y;
                    }
                    if (Is_need_width)
                    {
                        foreach (Transform t in child)
                        {
                            if (width == 0 || width < t.localPosition.x + t.GetComponent<UIWidget>().width)
                            {
                                width = t.localPosition.x + t.GetComponent<UIWidget>().width;
                            }
                        }
                    }
                }
            }

            GetComponent<UILabel>().text = string.Empty;
            GetComponent<UILabel>().overflowMethod = UILabel.Overflow.ShrinkContent;
            GetComponent<UILabel>().height = (-(int)height);

            if (Is_need_width)
            {
                GetComponent<UILabel>().width = (int)width;
            }
        }
    }
	
	/// <summary>
	/// Adds a row at y = -(index + 1) * fontSize + 6 + V_spacing. With font size 20 and spacing 0,
	/// row 0 sits at -14 and row 1 at -34. The row's FENNOVOLabel_Text gets this label, its
	/// UILabel, and its row number.
	/// </summary>
	public void GenerateNewObject()
	{
		V_Last_object++;


		if(V_Last_object>= Label_objects.Length)
		{
			// When the array is full, it grows to the new index plus 5.
			System.Array.Resize(ref Label_objects,V_Last_object+5);
		}
		
		Label_objects[V_Last_object] = new GameObject();
		Label_objects[V_Last_object].transform.parent = transform;

		Label_objects[V_Last_object].transform.localPosition = new Vector3(0,-(V_Last_object+1)*GetComponent<UILabel>().fontSize+6+V_spacing,0);
		Label_objects[V_Last_object].transform.localScale = new Vector3(1,1,1);
		
		Label_objects[V_Last_object].AddComponent<FENNOVOLabel_Text>();
		
		Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().FENNOVO = GetComponent<FENNOVOLabel>();
		Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().FENNOVO_label = GetComponent<UILabel>();
		Label_objects[V_Last_object].GetComponent<FENNOVOLabel_Text>().Number =  V_Last_object;
	}

	#endregion

	#region Parse

	/// <summary>
	/// Case-insensitive match of Tag at Char_from. Returns false instead of reading past the end of
	/// T.
	/// </summary>
	bool IsTag(string T, int Char_from, string Tag)
	{
        if (Char_from + Tag.Length > T.Length)
            return false;
		string tmpStr =  T.Substring(Char_from,Tag.Length);
		return (String.Compare(tmpStr, Tag, true) == 0);
	}
	
	/// <summary>
	/// The color value may be up to 19 characters before ']'. A leading '#' is stripped; any other
	/// value is lowercased and looked up by name, and unknown names fall back to the default color.
	/// Without a ']' in range, the parser returns false and the '[' is treated as text.
	/// </summary>
	bool ParseColor(string Text, int pos_from )
	{
		if(IsTag(Text,pos_from,"[color="))
		{
			New_pos = pos_from+"[color=".Length;
			bool Is_Clossed = false;
			string ColorCode = string.Empty;

			while(New_pos<pos_from+26 && Text.Length>New_pos)
			{
				if(Text[New_pos] == ']')
				{
					Is_Clossed = true;
					break;
				}
				
				ColorCode = ColorCode + Text[New_pos];
				New_pos++;
			}
			
			if(Is_Clossed)
			{
				if(ColorCode[0] == '#')
				{
					ColorCode = ColorCode.Substring(1,ColorCode.Length-1);
				}
				else
				{
					string ColorCodeLower = string.Empty;
					for (int i = 0; i < ColorCode.Length; i++)
					{
						ColorCodeLower += Char.ToLower(ColorCode[i]);
					}

					string colorExisted = FENNOVO_BBcodes.GetHtmlColorByName (ColorCodeLower);
					if(colorExisted!=null)
						ColorCode = colorExisted;
					else
						ColorCode = TColor_def;
				}
				
				TColor_new = ColorCode;

				
				return true;
			}
		}
		else if(IsTag(Text,pos_from,"[/color]"))
		{
			TColor_new = TColor_def;
			
			// Closing tags set New_pos to their last character, ']'.
			New_pos = pos_from+"[/color]".Length-1;
			return true;
		}
		
		return false;
	}
	
	bool ParseAligment(string Text, int pos_from )
	{
		if(IsTag(Text,pos_from,"[center]"))
		{
			New_pos = pos_from+"[center]".Length-1;
			V_align_new = 0;
			
			return true;
		}
		else if(IsTag(Text,pos_from,"[left]"))
		{
			New_pos = pos_from+"[left]".Length-1;
			V_align_new = -1;
			
			return true;
		}
		else if(IsTag(Text,pos_from,"[right]"))
		{
			New_pos = pos_from+"[right]".Length-1;
			V_align_new = 1;

			return true;
		}
		else if(IsTag(Text,pos_from,"[/center]"))
		{
			New_pos = pos_from+"[/center]".Length-1;
			V_align_new = -2;

			return true;
		}
		else if(IsTag(Text,pos_from,"[/left]"))
		{
			New_pos = pos_from+"[/left]".Length-1;
			V_align_new = -2;
			
			return true;
		}
		else if(IsTag(Text,pos_from,"[/right]"))
		{
			New_pos = pos_from+"[/right]".Length-1;
			V_align_new = -2;
			
			return true;
		}
        else if (IsTag(Text, pos_from, "[ul]"))
        {
            // The scan looks ahead up to 20 positions for the bullet string. When it is found,
            // New_pos lands two before it, so after n++ the loop resumes on the newline that the
            // [li] rewrite placed before the bullet.
            New_pos = pos_from + "[ul]".Length - 1;
            int i = 0;
            while (i < 20)
            {
                i++;

                if (IsTag(Text, New_pos, FENNOVO_BBcodes.bullet))
                {
                    New_pos -= 2;

                    break;
                }
                else
                    New_pos += 1;
            }

            V_align_new = -5;
            V_is_bullet_new = true;
            return true;
        }
        else if (IsTag(Text, pos_from, "[/ul]"))
        {
            New_pos = pos_from + "[/ul]".Length - 1;
            V_align_new = -1;
            V_is_bullet_new = false;

            return true;
        }
		
		return false;
	}
	
	/// <summary>
	/// Only the exact lowercase words large, medium and small are recognised; any other value
	/// counts as medium. The value may be up to 19 characters before ']'.
	/// </summary>
	bool ParseFont(string Text, int pos_from )
	{
		if(IsTag(Text,pos_from,"[font="))
		{
			New_pos = pos_from+"[font=".Length;
			bool Is_Clossed = false;
			string Font_size = string.Empty;
			
			while(New_pos<pos_from+26 && Text.Length>New_pos)
			{
				if(Text[New_pos] == ']')
				{
					Is_Clossed = true;
					break;
				}
				
				Font_size = Font_size + Text[New_pos];
				New_pos++;
			}
			
			if(Is_Clossed)
			{
				if(Font_size=="large")
				{
					V_font_size_new = 1;
				}
				else if(Font_size=="medium")
				{
					V_font_size_new = 0;
				}
				else if(Font_size=="small")
				{
					V_font_size_new = -1;
				}
				else
				{
					V_font_size_new = 0;
				}
				return true;
			}
		}
		else if(IsTag(Text,pos_from,"[/font]"))
		{
			New_pos = pos_from+"[/font]".Length-1;
			
			V_font_size_new = 0;
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Each opening or closing tag sets its flag's pending value, and the main loop applies it
	/// after flushing.
	/// </summary>
	bool ParseTags(string Text, int pos_from )
	{
		if(IsTag(Text,pos_from,"[b]"))
		{

			
			New_pos = pos_from+"[b]".Length-1;
			Is_b_new = true;
			
			return true;
		}
		else if(IsTag(Text,pos_from,"[/b]"))
		{
			New_pos = pos_from+"[/b]".Length-1;
			Is_b_new = false;
			
			
			return true;
		}
		else if(IsTag(Text,pos_from,"[i]"))
		{
			New_pos = pos_from+"[i]".Length-1;
			Is_i_new = true;
			
			return true;
		}
		else if(IsTag(Text,pos_from,"[/i]"))
		{
			New_pos = pos_from+"[/i]".Length-1;
			Is_i_new = false;
			

			
			return true;
		}
		else if(IsTag(Text,pos_from,"[u]"))
		{
			New_pos = pos_from+"[u]".Length-1;
			Is_u_new = true;
			
			return true;
		}
		else if(IsTag(Text,pos_from,"[/u]"))
		{
			New_pos = pos_from+"[/u]".Length-1;
			Is_u_new = false;
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The link target is read up to the next ']', with at most 145 characters.
	/// </summary>
	bool ParseURL(string Text, int pos_from )
	{
		if(IsTag(Text,pos_from,"[url="))
		{
			New_pos = pos_from+"[url=".Length;
			bool Is_Clossed = false;
			string url = string.Empty;
			
			while(New_pos<pos_from+150 && Text.Length>New_pos)
			{
				if(Text[New_pos] == ']')
				{
					Is_Clossed = true;
					break;
				}
				
				url = url + Text[New_pos];
				New_pos++;
			}
			
			if(Is_Clossed)
			{
				link_new = url;

				return true;
			}
		}
		else if(IsTag(Text,pos_from,"[/url]"))
		{
			New_pos = pos_from+"[/url]".Length-1;
			link_new = string.Empty;

			return true;
		}
		return false;
	}
	
	bool ParseSmiles(string Text, int pos_from )
	{

		// A quick check on the first character avoids testing every smiley tag.
		if(!FENNOVO_BBcodes.inst.CheckSmileChar(Text[pos_from]))
		{
			return false;
		}

		bool Is_Clossed = false;
		
		int sprite_num = -1;
		
		// The loop does not stop at the first match, so when several smiley tags match, the last
		// one in the list decides. The tag's index becomes the sprite number.
		foreach(string tmpTag in FENNOVO_BBcodes.inst.listSmilesTags)
		{
			if(tmpTag.Length>0 && IsTag(Text,pos_from,tmpTag))
			{
				Is_Clossed = true;
				sprite_num = FENNOVO_BBcodes.inst.listSmilesTags.IndexOf(tmpTag);
				New_pos = pos_from+tmpTag.Length-1;
			}
		}
		
		if(Is_Clossed)
		{
			Img_content = new FENNOVOLabel_Text.Content();
			Img_content.is_spr = true;
			Img_content.is_smile = true;
			Img_content.is_smileIcon = false;
			Img_content.spr_num = sprite_num;
			Img_content.spr_height = 20;
            if (isResizeSmilesToText)
            {
                Img_content.spr_height = GetComponent<UILabel>().fontSize;
            }
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Builds six uppercase hex digits, with no '#' and no alpha. For example, r=1, g=0.5, b=0
	/// gives FF, (int)127.5 = 127 = 7F, and 00, producing "FF7F00".
	/// </summary>
	static string ColorToHex(Color color)
	{
		string hex = string.Empty;
		hex += ToHex(color.r);
		hex += ToHex(color.g);
		hex += ToHex(color.b);
		return hex;
	}
	
	static string ToHex(float f)
	{
		string hex = ((int)(f * 255)).ToString("X");
		if (hex.Length < 2) hex = "0" + hex;
		return hex;
	}
	
	/// <summary>
	/// The size may be up to 5 characters before ']', and the path up to 100 characters before
	/// [/img]. A size that is not numeric leaves the height at 0. Names listed in listIconsTags
	/// become icon content; any other path gets an image slot and a download.
	/// </summary>
	bool ParseImg(string Text, int pos_from )
	{
		if(IsTag(Text,pos_from,"[img="))
		{
			int tmpPos = pos_from;
			
			New_pos = pos_from+"[img=".Length;

			bool Is_Clossed1 = false;
			bool Is_Clossed2 = false;
			string size=string.Empty;
			string tmpStr=string.Empty;
			
			while(New_pos<pos_from+10 && Text.Length>New_pos)
			{
				if(Text[New_pos] == ']')
				{
					New_pos++;
					Is_Clossed1 = true;
					break;
				}
				
				size = size + Text[New_pos];
				New_pos++;
			}

			if(Is_Clossed1)
			{
				tmpStr = string.Empty;
				
				int z_New_pos = New_pos;
				
				while(New_pos<z_New_pos+100 && Text.Length>New_pos)
				{
                    if (Text[New_pos] == '[' && IsTag(Text, New_pos, "[/img]"))
					{
						New_pos = New_pos + "[/img]".Length;
							
						Is_Clossed2 = true;
						break;
					}
					
					tmpStr = tmpStr + Text[New_pos];
					New_pos++;
				}
				
				if(Is_Clossed2)
				{
					int im_size = 0;
					
					try
					{
						im_size = Convert.ToInt32(size);
					}
					catch(FormatException)
					{
						Console.WriteLine("Input string is not a sequence of digits.");
					}

					if(FENNOVO_BBcodes.inst.listIconsTags.Contains(tmpStr))
					{
						Img_content = new FENNOVOLabel_Text.Content();
						
						Img_content.is_spr = true;
						Img_content.is_smile = true;
						Img_content.is_smileIcon = true;
						Img_content.spr_num = FENNOVO_BBcodes.inst.listIconsTags.IndexOf(tmpStr);

						Img_content.spr_height = im_size;
					}
					else
					{
						bool Create_new_img = true;
						// Searches the filled slots, stopping at the first null, for a name equal
						// to the path, and points the content at a matching slot.
						for(int i=0;i<Spr_imgs_name.Length;i++)
						{
							if(Spr_imgs_name[i] == null)
							{
								break;
							}

							if(Spr_imgs_name[i] == tmpStr)
							{
								Create_new_img = false;
								
								Img_content = new FENNOVOLabel_Text.Content();
								Img_content.is_spr = true;
								Img_content.is_smile = false;
								Img_content.spr_num = i;
								Img_content.spr_height = im_size;
							}
						}
							
						if(Create_new_img)
						{
							// Takes the next free slot, registers the pending image, and starts
							// its download. Update later fills Spr_imgs from the cache.
							V_last_img++;
							
							var tmp_img = new img_item();
							tmp_img.url = tmpStr;
							tmp_img.place = V_last_img;
							tmp_img.size = im_size;
							
							imgs.Add(tmp_img);
							Spr_imgs_name[V_last_img] = tmp_img.url;
							LoadImage(tmp_img);
							
							
							Img_content = new FENNOVOLabel_Text.Content();
							Img_content.is_spr = true;
							Img_content.is_smile = false;
							Img_content.spr_num = V_last_img;
							Img_content.spr_height = im_size;
							Img_content.sprUrl = tmp_img.url;
						}
					}
						// Steps back from the end of "[/img]" so New_pos rests on its ']'.
						New_pos-=1;
						
						return true;
					
				}
			}
		}
		
		return false;
	}

	#endregion

	#region Img
	/// <summary>
	/// Always loads through the shared instance, so the coroutine runs on the ActionManager
	/// component.
	/// </summary>
	public static void LoadImage(img_item pic)
	{
		InstSv.LocalLoadImage(pic);
	}

    /// <summary>
    /// Local and only local
    /// </summary>
    /// <param name="pic"></param>
    public void LocalLoadImage(img_item pic)
    {
        StartCoroutine(ProcessRequest(pic));
    }

    /// <summary>
    /// Sets imgUrl, the cache key Update looks for, and returns early if the URL was already
    /// requested, whether loaded or still in flight. When more than 50 URLs are tracked, the oldest
    /// and its sprite are dropped. The download result becomes a full-texture sprite with its pivot
    /// at zero.
    /// </summary>
    IEnumerator ProcessRequest(img_item pic)
    {
        string url = pic.url;
        pic.imgUrl = url;
        if (urlLoaded.Contains(url))
            yield break;

        if (urlLoaded.Count > 50)
        {
            var removeUrl = urlLoaded[0];
            urlLoaded.RemoveAt(0);
            if (dictSprites.ContainsKey(removeUrl))
                dictSprites.Remove(removeUrl);
        }

        urlLoaded.Add(url);
        {
            WWW imgRes = new WWW(url);
            yield return imgRes;
            var mainTexture = imgRes.texture;
            dictSprites.Add(url, Sprite.Create(mainTexture, new Rect(0, 0, mainTexture.width, mainTexture.height), Vector2.zero));
        }
    }

	#endregion
}
