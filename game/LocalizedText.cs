/*
 * Keeps a UI Text showing the translation for its key. On Start it subscribes to the manager's
 * language-change event and applies the current value, then re-applies on each change, and it
 * unsubscribes on destroy. If there is no manager at Start, it never subscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour
{
    public string key;
    private Text text;
    private LocalizationManager.LanguageChangeHandler handler;

    // Use this for initialization
    void Start()
    {
        text = GetComponent<Text>();
        if (LocalizationManager.instance != null)
        {
            Subscribe(LocalizationManager.instance);
            LanguageHasChanged();
        }
    }

    void LanguageHasChanged()
    {
        text.text = LocalizationManager.instance.GetLocalizedValue(key);
    }

    public void Subscribe(LocalizationManager localizationManager)
    {
        handler = new LocalizationManager.LanguageChangeHandler(LanguageHasChanged);
        localizationManager.OnLanguageChange += handler;
    }

    void OnDestroy()
    {
        if (LocalizationManager.instance != null)
        {
            LocalizationManager.instance.OnLanguageChange -= handler;
        }
    }
}
