/*
 * Lays out a space-separated stat string over at most two label lines, wrapping on measured width.
 * It then splits the last line at its first '+': the left part keeps TextColor and the right part
 * turns white, so the bonus can be animated on its own. The text setter does all the layout and
 * rebinds StatsUpsScale and StatsUpsColor to the label holding the '+' part, and UpStats replays
 * those tweens. SetTextColors must run before text is assigned, because colorText is the empty
 * baseline each first-line label starts from and is compared against when deciding whether a space
 * is needed.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIShopGrindElementTextFormat : MonoBehaviour {
	public string TextColor;
	string textValue;
	string colorFieldName;
	string colorText;
	public List<UILabel> listTwoLineLabels = new List<UILabel>();
	public List<UILabel> listTwoLineSplitedLabels = new List<UILabel>();
	public List<UILabel> listOneLineLabels = new List<UILabel>();
	public int maxWidth = 285;
	public bool OneLine = true;
	public GameObject objChangeAbout;
	public bool showEditButton = false;
	public TweenScale StatsUpsScale;
	public TweenColor StatsUpsColor;
	public Color ColorUp;

	/// <summary>
	/// Null or empty text with showEditButton false only hides the two-line labels and disables the
	/// edit label; the one-line and split labels keep whatever they showed before.
	/// </summary>
	public string text
	{
		get { return textValue; }
		set {
			textValue = value;
			if (textValue == null)
			{
				textValue = string.Empty;
			}
			// Repeated spaces give empty entries, which are skipped below without adding text,
			// though the label is still re-measured.
			string[] words = textValue.Split(' ');
			string buff;
			//скрыть все возможные поля для текста
			foreach(var l in listTwoLineLabels) {
				l.gameObject.SetActive(false);
				l.text = colorText;
			}
			//скрыть кнопку изменения записи в глоссарии
			objChangeAbout.GetComponent<UILabel>().enabled = false;
			OneLine = true;
			if(textValue != string.Empty || showEditButton) {
				listTwoLineLabels[0].gameObject.SetActive(true);
				listTwoLineLabels[0].text = colorText;
				//заполняем текстовые отрезки
				int line_number = 0;
				for (int i = 0; i < words.Length && line_number < listTwoLineLabels.Count; ++i) {
					buff = listTwoLineLabels[line_number].text;
					//пустой пробел
					if(words[i] == string.Empty || words[i] == " ") {}
					//не пустой пробел
					else {
						// A label still equal to colorText holds no word yet, so no leading space
						// is added before the first one.
						if(listTwoLineLabels[line_number].text != colorText) {
							listTwoLineLabels[line_number].text += " ";
						}
						listTwoLineLabels[line_number].text += words[i];
					}
					if(!listTwoLineLabels[line_number].gameObject.activeSelf) {
						listTwoLineLabels[line_number].gameObject.SetActive(true);
					}
					listTwoLineLabels[line_number].UpdateNGUIText();
					// buff holds the label text from before this word, so restoring it undoes the
					// overflowing append.
					if(listTwoLineLabels[line_number].width > maxWidth && line_number < 1) {
						listTwoLineLabels[line_number].text = buff;
						line_number = line_number + 1;
						OneLine = false;
						// The second line starts from TextColor, not colorText, so the space check
						// above adds a separator before its next word.
						listTwoLineLabels[line_number].text = TextColor;
						if(line_number < listTwoLineLabels.Count) {
							listTwoLineLabels[line_number].gameObject.SetActive(true);
							listTwoLineLabels[line_number].text += words[i];
							//редкий случай - последнее слово в строке не помещается в виджет
							string last_text = string.Empty;
							// A single word too wide for the line is cut one character at a time
							// from its end. The cut tail replaces the word and i steps back, so
							// the next pass appends that tail as a new word.
							while(listTwoLineLabels[line_number].width > maxWidth) {
								int temp = listTwoLineLabels[line_number].text.Length;
								last_text = listTwoLineLabels[line_number].text[temp-1] + last_text;
								listTwoLineLabels[line_number].text = listTwoLineLabels[line_number].text.Substring(0, temp-1);
								listTwoLineLabels[line_number].UpdateNGUIText();
							}
							if(last_text != string.Empty) {
								words[i] = last_text;
								i = i - 1;
							}
						}
					}
				}

				// Everything before the first '+' goes to the first label and the rest, '+'
				// included, to the second, so "Strength +5" becomes "Strength " and "+5" after
				// their color prefixes. Text with no '+' leaves the second label holding only the
				// white tag.
				if(OneLine) {
					bool FirstLine = false;
					listOneLineLabels[0].text = TextColor;
					listOneLineLabels[1].text = "[ffffff]";
					foreach(char c in listTwoLineLabels[0].text.ToCharArray()) {
						if(c != '+' && FirstLine == false) {
							listOneLineLabels[0].text += c;
						}
						else {
							FirstLine = true;
							listOneLineLabels[1].text += c;
						}
					}
					listTwoLineSplitedLabels[0].gameObject.SetActive(false);
					listTwoLineSplitedLabels[1].gameObject.SetActive(false);
					listTwoLineLabels[0].gameObject.SetActive(false);
					listTwoLineLabels[1].gameObject.SetActive(false);
					listOneLineLabels[0].gameObject.SetActive(true);
					listOneLineLabels[1].gameObject.SetActive(true);
					StatsUpsScale = listOneLineLabels[1].GetComponent<TweenScale>();
					StatsUpsColor = listOneLineLabels[1].GetComponent<TweenColor>();
				}
				else {
					// With two lines, the first stays in listTwoLineLabels[0] and the wrapped
					// second line is split at '+' the same way into the split labels.
					bool FirstLine = false;
					listTwoLineSplitedLabels[0].text = TextColor;
					listTwoLineSplitedLabels[1].text = "[ffffff]";
					foreach(char c in listTwoLineLabels[1].text.ToCharArray()) {
						if(c != '+' && FirstLine == false) {
							listTwoLineSplitedLabels[0].text += c;
						}
						else {
							FirstLine = true;
							listTwoLineSplitedLabels[1].text += c;
						}
					}
					listTwoLineLabels[0].gameObject.SetActive(true);
					listTwoLineLabels[1].gameObject.SetActive(false);

					listOneLineLabels[0].gameObject.SetActive(false);
					listOneLineLabels[1].gameObject.SetActive(false);

					listTwoLineSplitedLabels[0].gameObject.SetActive(true);
					listTwoLineSplitedLabels[1].gameObject.SetActive(true);
					StatsUpsScale = listTwoLineSplitedLabels[1].GetComponent<TweenScale>();
					StatsUpsColor = listTwoLineSplitedLabels[1].GetComponent<TweenColor>();
				}
				// line_number is the last line written, so the edit button follows the end of the
				// text.
				if(showEditButton) {
					objChangeAbout.SetActive(true);
					objChangeAbout.GetComponent<UILabel>().enabled = true;
					objChangeAbout.transform.parent = listTwoLineLabels[line_number].transform.parent;
					// A line still equal to colorText has no words, so the button goes near the
					// label's origin instead of after its text.
					if(listTwoLineLabels[line_number].text == colorText) {
						objChangeAbout.transform.localPosition = listTwoLineLabels[line_number].transform.localPosition + Vector3.right * -4f + Vector3.up * 4f;
					}
					else {
						// The edit button sits 5 units right of the last line's text, e.g. 125 past
						// the label's x for a 120-wide label.
						objChangeAbout.transform.localPosition = listTwoLineLabels[line_number].transform.localPosition + Vector3.right * (listTwoLineLabels[line_number].width + 5f) + Vector3.up * 4f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Restarts the tweens bound by the last text assignment after a 0.1 second delay, with the
	/// color ending at ColorUp; the tweens must already be set, either in the inspector or by an
	/// earlier text assignment with content.
	/// </summary>
	public void UpStats() {
		StatsUpsScale.ResetToBeginning();
		StatsUpsColor.ResetToBeginning();
		StatsUpsColor.delay = 0.1f;
		StatsUpsScale.delay = 0.1f;
		StatsUpsColor.to = ColorUp;
		GameCore.Data.GeneralPrefs.PlayTweenAnimation(StatsUpsScale);
		GameCore.Data.GeneralPrefs.PlayTweenAnimation(StatsUpsColor);
	}

	/// <summary>
	/// cText becomes the starting content of every first-line label and the marker for an empty
	/// line in the text setter.
	/// </summary>
	public void SetTextColors(string cFieldName, string cText) {
		colorFieldName = cFieldName;
		colorText = cText;
	}
}
