/*
 * Serves localized strings from the embedded "Locale.tsv" table, which is loaded once when the
 * class is first used. Lookups use the current language, which starts from the saved preference; a
 * missing id returns the id itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Locale
{
    private static readonly Dictionary<SystemLanguage, Dictionary<string, string>> strings = Load();

    public static SystemLanguage Language { get; private set; } = LocalPrefs.Default.SelectedLanguage;

    public static void SwitchLanguage(SystemLanguage language)
    {
        // This changes only the lookup language, not the saved preference.
        Language = language;
    }

    public static string GetString(string id)
    {
        string text;
        // A language that is not a column of the table throws here, while an unknown id falls back
        // to the id.
        return strings[Language].TryGetValue(id, out text) ? text : id;
    }

    public static string GetString(string id, params string[] namesAndValues)
    {
        var text = GetString(id);
        // With the text "Score {n}" and the pair "n", "5", the result is "Score 5"; an odd
        // trailing name is ignored.
        for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
        {
            text = text.Replace("{" + namesAndValues[i] + "}", namesAndValues[i + 1]);
        }
        return text;
    }

    private static Dictionary<SystemLanguage, Dictionary<string, string>> Load()
    {
        var table = new Dictionary<SystemLanguage, Dictionary<string, string>>();
        using (var reader = new StreamReader(typeof(Locale).Assembly.GetManifestResourceStream("Locale.tsv")))
        {
            // The header's first cell is skipped; every other cell must be a SystemLanguage name,
            // or Enum.Parse throws.
            var languages = reader.ReadLine().Split('\t');
            for (int i = 1; i < languages.Length; i++)
            {
                table[(SystemLanguage)Enum.Parse(typeof(SystemLanguage), languages[i])] = new Dictionary<string, string>();
            }

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var cells = line.Split('\t');
                for (int i = 1; i < cells.Length; i++)
                {
                    // Column 0 is the key; a row with fewer cells leaves later languages without
                    // that key. A literal backslash-n becomes a newline.
                    table[(SystemLanguage)Enum.Parse(typeof(SystemLanguage), languages[i])][cells[0]] = cells[i].Replace("\\n", "\n");
                }
            }
        }
        return table;
    }
}
