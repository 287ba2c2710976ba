using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The translation table. localization.csv holds a key column and one column per language, named
/// as Application.systemLanguage names it; the chosen column becomes a LocalizationData table.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    public delegate void LanguageChangeHandler();

    public static LocalizationManager instance;
    public const string DEFAULT_LANGUAGE = "English";

    /// <summary>
    /// The header of the language file: the key column first, then each language.
    /// </summary>
    public List<string> supportedList = new List<string>();
    public event LanguageChangeHandler OnLanguageChange;

    private Dictionary<string, string> localizedText = new Dictionary<string, string>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            GetDictionary(RemoteFilesData.GetLanguageData(), null);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Reads the file into the table for lang; with no lang, the saved language, else the system
    /// language, else English. Returns false, leaving the table as it was, when the text holds no
    /// key column and English column.
    /// </summary>
    public bool GetDictionary(string csv, string lang)
    {
        if (string.IsNullOrEmpty(csv))
        {
            return false;
        }
        string[,] grid = CSVReader.SplitCsvGrid(csv, true);
        List<string> header = new List<string>();
        for (int col = 0; col < grid.GetUpperBound(0) && grid[col, 0] != null; col++)
        {
            header.Add(grid[col, 0].Trim());
        }
        if (header.Count < 2 || !header.Contains(DEFAULT_LANGUAGE))
        {
            return false;
        }

        if (string.IsNullOrEmpty(lang))
        {
            lang = Configuration.GetLanguageID();
        }
        if (string.IsNullOrEmpty(lang) || header.IndexOf(lang) < 1)
        {
            lang = Application.systemLanguage.ToString();
        }
        if (header.IndexOf(lang) < 1)
        {
            lang = DEFAULT_LANGUAGE;
        }
        int column = header.IndexOf(lang);

        List<LocalizationItem> items = new List<LocalizationItem>();
        for (int row = 1; row < grid.GetUpperBound(1); row++)
        {
            string key = grid[0, row];
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(key.Trim()))
            {
                LocalizationItem item = new LocalizationItem();
                item.key = key.Trim();
                item.value = grid[column, row] ?? string.Empty;
                items.Add(item);
            }
        }
        LocalizationData data = new LocalizationData();
        data.items = items.ToArray();

        supportedList = header;
        localizedText = new Dictionary<string, string>();
        foreach (LocalizationItem item in data.items)
        {
            // A literal "\n" in the file stands for a line break.
            localizedText[item.key] = item.value.Replace("\\n", "\n");
        }
        if (OnLanguageChange != null)
        {
            OnLanguageChange();
        }
        return true;
    }

    /// <summary>
    /// A key missing from the table reads as the key itself.
    /// </summary>
    public string GetLocalizedValue(string key)
    {
        string value;
        if (key != null && localizedText.TryGetValue(key, out value))
        {
            return value;
        }
        return key;
    }
}
