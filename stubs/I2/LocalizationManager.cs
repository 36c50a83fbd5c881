// Stand-in for I2 Localization's I2.Loc.LocalizationManager (the I2 asset is not shipped with the
// project): it holds the current language and gives each term's text from the localization data file
// that ships with the main code, Resources/Localization (CSV: a header "Key,<language>,..." and one line
// a term, with CSV quoting). ParseCsv is public so that other stand-ins (NGUI's Localization) read the
// same file the same way.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static string currentLanguage;
        static List<string> languages;
        static Dictionary<string, string[]> terms;

        /// <summary>
        /// The language set last (by SetLanguage.ApplyLanguage); until then the first language of
        /// the data file.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                if (currentLanguage == null)
                {
                    Load();
                    return languages.Count > 0 ? languages[0] : string.Empty;
                }
                return currentLanguage;
            }
            set { currentLanguage = value; }
        }

        /// <summary>
        /// The term's text in the current language. A language that the data file has no column for
        /// reads the first language's column. A term that is missing or has no text gives the term.
        /// </summary>
        public static string GetTermTranslation(string term)
        {
            if (term == null)
                return null;
            Load();
            string[] texts;
            if (!terms.TryGetValue(term, out texts))
                return term;
            int column = languages.IndexOf(CurrentLanguage);
            if (column < 0)
                column = 0;
            string text = column < texts.Length ? texts[column] : null;
            return string.IsNullOrEmpty(text) ? term : text;
        }

        /// <summary>
        /// Splits CSV text into rows of fields ("" quoting, commas, quotes and line breaks inside
        /// quoted fields). Blank lines are skipped.
        /// </summary>
        public static List<string[]> ParseCsv(string text)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            text = text ?? string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                        field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        field.Append(text[++i]);
                    else
                        quoted = false;
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    EndRow(rows, row, field);
                }
                else
                    field.Append(c);
            }
            EndRow(rows, row, field);
            return rows;
        }

        static void EndRow(List<string[]> rows, List<string> row, StringBuilder field)
        {
            if (row.Count > 0 || field.Length > 0)
            {
                row.Add(field.ToString());
                rows.Add(row.ToArray());
            }
            row.Clear();
            field.Clear();
        }

        static void Load()
        {
            if (terms != null)
                return;
            languages = new List<string>();
            terms = new Dictionary<string, string[]>();
            TextAsset asset = Resources.Load<TextAsset>("Localization");
            if (asset == null)
            {
                Debug.LogWarning("LocalizationManager: Resources/Localization not found, terms show their keys");
                return;
            }
            List<string[]> rows = ParseCsv(asset.text);
            if (rows.Count == 0)
                return;
            for (int i = 1; i < rows[0].Length; i++)
                languages.Add(rows[0][i]);
            for (int r = 1; r < rows.Count; r++)
            {
                string[] row = rows[r];
                if (row.Length == 0 || row[0].Length == 0)
                    continue;
                string[] texts = new string[row.Length - 1];
                Array.Copy(row, 1, texts, 0, texts.Length);
                terms[row[0]] = texts;
            }
        }
    }
}
