// Stand-in for NGUI's Localization (the library is not available): looks a key up in the
// localization data that ships with the game, Resources/Localization (CSV: a header line
// "Key,<language>,...", then one line a key, values quoted as in CSV where needed), in the column of
// the language set through I2 (the first language's column for one the file lacks). A key with no
// text gives the key itself.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static Dictionary<string, List<string>> terms;
    static List<string> header;

    public static string Get(string key)
    {
        if (key == null)
            return null;
        if (terms == null)
            Load();
        if (terms == null || !terms.TryGetValue(key, out List<string> row))
            return key;
        int column = System.Math.Max(1, header.IndexOf(I2.Loc.LocalizationManager.CurrentLanguage));
        return column < row.Count && !string.IsNullOrEmpty(row[column]) ? row[column] : key;
    }

    static void Load()
    {
        var asset = Resources.Load<TextAsset>("Localization");
        if (asset == null)
        {
            Debug.LogWarning("Localization: Resources/Localization was not found");
            return;
        }
        var loaded = new Dictionary<string, List<string>>();
        List<List<string>> rows = ReadCsv(asset.text);
        for (int i = 1; i < rows.Count; i++)
        {
            List<string> row = rows[i];
            if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
                continue;
            loaded[row[0]] = row;
        }
        header = rows.Count > 0 ? rows[0] : null;
        terms = loaded;
    }

    // Rows of fields; a quoted field may hold commas, newlines and doubled quotes.
    static List<List<string>> ReadCsv(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        bool any = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else
                {
                    field.Append(c);
                }
                continue;
            }
            switch (c)
            {
                case '"':
                    quoted = true;
                    any = true;
                    break;
                case ',':
                    row.Add(field.ToString());
                    field.Clear();
                    any = true;
                    break;
                case '\r':
                    break;
                case '\n':
                    if (any || field.Length > 0)
                        row.Add(field.ToString());
                    rows.Add(row);
                    row = new List<string>();
                    field.Clear();
                    any = false;
                    break;
                default:
                    field.Append(c);
                    any = true;
                    break;
            }
        }
        if (any || field.Length > 0)
        {
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
