/*
 * Shows a popup of language buttons, one child of langContainer per supported language name, and
 * highlights the active one. Start resolves the saved language, falling back to the system
 * language, and wires each button to LanguageClick. A click saves the new language ID, reloads the
 * localization dictionary, and moves the highlight by recolouring the old item's text and
 * reparenting the shared langActive marker onto the new item. selectedId holds the index of the
 * highlighted entry between these calls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LanguageSelection : PopupUI {
    public static LanguageSelection instance;
    public GameObject langContainer;
    public GameObject langActive;
    int selectedId;

    void Start() {
        instance = this;
        string langId = Configuration.GetLanguageID();
        if (string.IsNullOrEmpty(langId))
        {
            // With no saved choice, the system language's enum name is compared by exact string
            // against the supportedList entries.
            langId = Application.systemLanguage.ToString();
        }
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.LANGUAGE_SELECTION, true);

        // Index 0 of supportedList is skipped, so its item is never wired or highlighted here; if
        // no entry matches, selectedId stays 0.
        for (int i=1; i<LocalizationManager.instance.supportedList.Count; i++)
        {
            Transform tLang = langContainer.transform.Find(LocalizationManager.instance.supportedList[i]);
            if (tLang != null)
            {
                if (LocalizationManager.instance.supportedList[i] == langId)
                {
                    ActiveItem(tLang.gameObject);
                    selectedId = i;
                }

                // Copies the loop index so each listener keeps its own value; capturing i directly
                // would give every button the final loop value.
                int id = i;
                tLang.GetComponent<Button>().onClick.AddListener(() => LanguageClick(id));
            }
        }
    }

    void LanguageClick(int i)
    {
        SoundManager.instance.PlayGameButton();
        if (selectedId != i)
        {
            string lang = LocalizationManager.instance.supportedList[i];
            Configuration.SetLanguageID(lang);
            LocalizationManager.instance.GetDictionary(RemoteFilesData.GetLanguageData(), lang);
            Transform tOldItem = langContainer.transform.Find(LocalizationManager.instance.supportedList[selectedId]);
            if (tOldItem != null)
            {
                DeactiveItem(tOldItem.gameObject);
            }

            Transform tNewItem = langContainer.transform.Find(LocalizationManager.instance.supportedList[i]);
            if (tNewItem != null)
            {
                ActiveItem(tNewItem.gameObject);
            }
            selectedId = i;
            AnalyticHelper.ButtonClick(FIRE_EVENT.Change_Language);
        }
    }

    void ActiveItem(GameObject item)
    {
        item.transform.Find("LangText").GetComponent<Text>().color = Color.white;
        langActive.transform.SetParent(item.transform, false);
        langActive.transform.SetAsFirstSibling();
    }

    void DeactiveItem(GameObject item)
    {
        item.transform.Find("LangText").GetComponent<Text>().color = new Color(0.2f, 0.2f, 0.2f);
    }
}
