using UnityEngine;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Tools.FENNOVO;

/// <summary>
/// One line of a FENNOVOLabel. The label's parser hands it words with their style and pictures;
/// each becomes a child UILabel or UI2DSprite, laid out left to right. A line wider than the host
/// label wraps onto more rows. The line object then sits on the bottom of its last row, and the
/// extra height moves this line and the lines after it down.
/// </summary>
public class FENNOVOLabel_Text : MonoBehaviour
{
	/// <summary>
	/// A word with its colour (hex without '#'), size step (-1 small, 0 medium, 1 large), style and
	/// link, or a picture: a smiley, an icon, or the label's loaded image number spr_num.
	/// </summary>
	public class Content
	{
		public string text = string.Empty;
		public string color = string.Empty;
		public int font_size;
		public bool is_b;
		public bool is_i;
		public bool is_u;
		public bool is_bullet;
		public string link = string.Empty;

		public bool is_spr;
		public bool is_smile;
		public bool is_smileIcon;
		public int spr_num;
		public int spr_height;
		public string sprUrl;
	}

	public FENNOVOLabel FENNOVO;
	public UILabel FENNOVO_label;
	public int Number;

	List<Content> contents = new List<Content>();
	// Parallel to contents; null for a newline, which takes no room.
	List<UIWidget> pieces = new List<UIWidget>();

	// The label's alignment when the last piece came: 0 centre, 1 right, anything else left.
	int align = -2;
	float extraHeight;
	bool isPlaced;

	public void Add_content(string text, string color, int font_size, bool is_b, bool is_i, bool is_u, bool is_bullet, string link)
	{
		Content c = new Content();
		c.text = text;
		c.color = color;
		c.font_size = font_size;
		c.is_b = is_b;
		c.is_i = is_i;
		c.is_u = is_u;
		c.is_bullet = is_bullet;
		c.link = link;
		Add_content(c);
	}

	public void Add_content(Content content)
	{
		contents.Add(content);
		// The newline ending a line comes after any closing alignment tag, so it does not count.
		if (FENNOVO != null && (content.is_spr || content.text != "\n"))
		{
			align = FENNOVO.V_align;
		}
		RefreshLabel();
	}

	/// <summary>
	/// A space typed just before a tag belongs to the word before it. After a picture it becomes a
	/// piece of its own in the label's current style.
	/// </summary>
	public void AddSpaceToLast()
	{
		if (contents.Count > 0 && !contents[contents.Count - 1].is_spr)
		{
			contents[contents.Count - 1].text += " ";
			RefreshLabel();
			return;
		}
		Add_content(" ", FENNOVO.TColor, FENNOVO.V_font_size, FENNOVO.Is_b, FENNOVO.Is_i, FENNOVO.Is_u, FENNOVO.V_is_bullet, FENNOVO.link);
	}

	/// <summary>
	/// Fills every piece from its content again and lays the line out. FENNOVOLabel calls it when
	/// its images have loaded.
	/// </summary>
	public void RefreshLabel()
	{
		for (int i = 0; i < contents.Count; i++)
		{
			if (i >= pieces.Count)
			{
				pieces.Add(CreatePiece(contents[i]));
			}
			if (pieces[i] != null)
			{
				FillPiece(pieces[i], contents[i]);
			}
		}
		Layout();
	}

	UIWidget CreatePiece(Content c)
	{
		if (!c.is_spr && c.text == "\n")
		{
			return null;
		}
		GameObject go = NGUITools.AddChild(gameObject);
		go.name = c.is_spr ? "img" : "text";
		UIWidget w;
		if (c.is_spr)
		{
			w = go.AddComponent<UI2DSprite>();
		}
		else
		{
			UILabel l = go.AddComponent<UILabel>();
			l.overflowMethod = UILabel.Overflow.ResizeFreely;
			w = l;
		}
		w.pivot = UIWidget.Pivot.BottomLeft;
		if (!string.IsNullOrEmpty(c.link))
		{
			go.AddComponent<BoxCollider>();
			string link = c.link;
			UIEventListener.Get(go).onClick = delegate { OnLink(link); };
		}
		return w;
	}

	void FillPiece(UIWidget w, Content c)
	{
		w.depth = FENNOVO_label.depth + 1;
		if (c.is_spr)
		{
			UI2DSprite spr = (UI2DSprite)w;
			spr.sprite2D = GetSprite(c);
			int h = c.spr_height > 0 ? c.spr_height : FENNOVO_label.fontSize;
			float aspect = 1f;
			if (spr.sprite2D != null && spr.sprite2D.rect.height > 0)
			{
				aspect = spr.sprite2D.rect.width / spr.sprite2D.rect.height;
			}
			spr.height = h;
			spr.width = Mathf.Max(1, Mathf.RoundToInt(h * aspect));
		}
		else
		{
			UILabel l = (UILabel)w;
			l.trueTypeFont = FENNOVO_label.trueTypeFont;
			l.fontSize = PieceFontSize(c);
			l.color = ParseColor(c.color, FENNOVO_label.color);
			string text = c.text;
			if (c.is_b) text = "[b]" + text + "[/b]";
			if (c.is_i) text = "[i]" + text + "[/i]";
			if (c.is_u) text = "[u]" + text + "[/u]";
			l.text = text;
			// ResizeFreely: the widget takes the size of its printed text.
			l.AssumeNaturalSize();
		}
		w.ResizeCollider();
	}

	Sprite GetSprite(Content c)
	{
		Sprite s = null;
		if (c.is_smile)
		{
			List<Sprite> list = c.is_smileIcon ? FENNOVO_BBcodes.inst.listIconsSprites : FENNOVO_BBcodes.inst.listSmilesSprites;
			if (c.spr_num >= 0 && c.spr_num < list.Count)
			{
				s = list[c.spr_num];
			}
		}
		else if (c.spr_num >= 0 && c.spr_num < FENNOVO.Spr_imgs.Length)
		{
			s = FENNOVO.Spr_imgs[c.spr_num];
		}
		// An image still loading shows the label's empty sprite until RefreshLabel.
		return s != null ? s : FENNOVO.Spr_null;
	}

	/// <summary>
	/// Large is a quarter bigger than the host label's font, small a quarter smaller.
	/// </summary>
	int PieceFontSize(Content c)
	{
		int size = FENNOVO_label.fontSize;
		return size + c.font_size * size / 4;
	}

	/// <summary>
	/// Rows are filled left to right up to the host label's width. Text rows are as high as their
	/// font, pictures as high as themselves. The first row keeps its top where FENNOVOLabel put the
	/// line; each row below it adds its height to extraHeight.
	/// </summary>
	void Layout()
	{
		float maxWidth = FENNOVO_label.width;
		List<List<int>> rows = new List<List<int>>();
		List<float> rowWidths = new List<float>();
		List<float> rowHeights = new List<float>();
		List<int> row = new List<int>();
		float x = 0;
		float rowHeight = FENNOVO_label.fontSize;
		for (int i = 0; i < pieces.Count; i++)
		{
			UIWidget w = pieces[i];
			if (w == null)
			{
				continue;
			}
			float h = contents[i].is_spr ? w.height : PieceFontSize(contents[i]);
			if (row.Count > 0 && x + w.width > maxWidth)
			{
				rows.Add(row);
				rowWidths.Add(x);
				rowHeights.Add(rowHeight);
				row = new List<int>();
				// Wrapped rows of a list item start under its text, past the bullet.
				x = contents[i].is_bullet ? FENNOVO.bulletSpacingValue : 0;
				rowHeight = FENNOVO_label.fontSize;
			}
			row.Add(i);
			w.transform.localPosition = new Vector3(x, 0, 0);
			x += w.width;
			rowHeight = Mathf.Max(rowHeight, h);
		}
		rows.Add(row);
		rowWidths.Add(x);
		rowHeights.Add(rowHeight);

		float total = 0;
		for (int r = 0; r < rowHeights.Count; r++)
		{
			total += rowHeights[r];
		}
		// Rows above the last one sit higher than the line object by the rows below them.
		float below = total;
		for (int r = 0; r < rows.Count; r++)
		{
			below -= rowHeights[r];
			float shift = 0;
			if (align == 0)
			{
				shift = (maxWidth - rowWidths[r]) / 2f;
			}
			else if (align == 1)
			{
				shift = maxWidth - rowWidths[r];
			}
			foreach (int i in rows[r])
			{
				Vector3 p = pieces[i].transform.localPosition;
				pieces[i].transform.localPosition = new Vector3(p.x + shift, below, 0);
			}
		}

		float newExtra = total - FENNOVO_label.fontSize;
		float delta = newExtra - extraHeight;
		extraHeight = newExtra;
		if (!isPlaced)
		{
			// FENNOVOLabel places each line as if the lines before it had one row each.
			isPlaced = true;
			for (int j = 0; j < Number; j++)
			{
				GameObject prev = FENNOVO.Label_objects[j];
				if (prev != null && prev.GetComponent<FENNOVOLabel_Text>() != null)
				{
					delta += prev.GetComponent<FENNOVOLabel_Text>().extraHeight;
				}
			}
			transform.localPosition -= Vector3.up * delta;
			return;
		}
		if (delta == 0)
		{
			return;
		}
		for (int j = Number; j <= FENNOVO.V_Last_object && j < FENNOVO.Label_objects.Length; j++)
		{
			if (FENNOVO.Label_objects[j] != null)
			{
				FENNOVO.Label_objects[j].transform.localPosition -= Vector3.up * delta;
			}
		}
	}

	/// <summary>
	/// A web address opens in the browser; "player=N" opens that player's profile.
	/// </summary>
	void OnLink(string link)
	{
		AudioManager.PlaySound(AudioManager.SoundList.LinkClick);
		if (link.StartsWith("player="))
		{
			int id;
			if (int.TryParse(link.Substring("player=".Length), out id) && id > 0)
			{
				ActionManager.RequestClass_add(ActionManager.RequestTypes.OtherProfile, id);
			}
		}
		else if (link.Contains("://") || link.StartsWith("www."))
		{
			Application.OpenURL(link);
		}
	}

	/// <summary>
	/// "RRGGBB" or "RRGGBBAA"; anything else gives the fallback.
	/// </summary>
	static Color ParseColor(string hex, Color fallback)
	{
		if (hex == null || (hex.Length != 6 && hex.Length != 8))
		{
			return fallback;
		}
		int[] v = new int[4] { 0, 0, 0, 255 };
		for (int i = 0; i < hex.Length / 2; i++)
		{
			if (!int.TryParse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out v[i]))
			{
				return fallback;
			}
		}
		return new Color(v[0] / 255f, v[1] / 255f, v[2] / 255f, v[3] / 255f);
	}
}
