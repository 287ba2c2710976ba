/*
 * Developer popup that switches the debug, superpowered, autoplay and content-tool flags in
 * Configuration and saves each to PlayerPrefs. It shows SDK identifiers, each with a copy button,
 * and a dropdown that forces a visual theme. It can reset all saved game state or list the loaded
 * remote-config values. Start finds the "Window" child, refreshes each toggle's buttons, fills the
 * identifier rows by their object names and builds the theme list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase.InstanceId;
using Facebook.Unity;
using UnityEngine.UI;
using Facebook.Unity.Settings;
using System.Threading.Tasks;

public class DevInfo : PopupUI
{
    private Transform container;
    public static DevInfo instance;

    void Start()
    {
        instance = this;
        container = transform.Find("Window");


        //DebugMode
        UpdateDebugState();
        //superpowered
        UpdateSuperpoweredState();
        //AutoPlay
        UpdateAutoPlayState();
        //ContentTool
        UpdateContentTool();

        // Each child of Window may have a Value text and a Button; the switch fills Value
        // according to the child's name.
        for (int i = 0; i < container.childCount; i++)
        {
            GameObject child = container.GetChild(i).gameObject;
            Text value = child.transform.Find("Value") != null ? child.transform.Find("Value").GetComponent<Text>() : null;
            if(child.transform.Find("Button") != null)
            {
                CopyButton(child.transform.Find("Button").GetComponent<Button>(), value);
            }

            switch (child.name)
            {
                case "Firebase":
                    // The Firebase token is requested asynchronously and written into the row only
                    // if the request succeeds.
                    FirebaseInstanceId.DefaultInstance.GetTokenAsync().ContinueWith(delegate (Task<string> task)
                    {
                        if (!task.IsCanceled && !task.IsFaulted && task.IsCompleted)
                        {
                            value.text = task.Result;
                        }
                    });
                    break;
                case "Facebook":
                    value.text = FacebookSettings.AppId;
                    break;
                case "Ironsource":
                    value.text = (AdsManager.instance.adn as AdIronSource).androidAppKey;
                    break;
                case "Appsflyer":
                    value.text = AdsManager.instance.GetComponent<AppsFlyerInit>().appsFlyerKey;
                    break;
            }
        }

        List<string> listThemeName = new List<string>();

        List<string> listTheme = new List<string>
        {
	        "--- Auto --",
            "Theme0 - Empty",
            "Theme1 - Mountain",
            "Theme2 - Forest",
            "Theme3 - Sea",
            "Theme4 - Noel",
            "Theme5 - Easter",
            "Theme6 - Neon 1 ",
            "Theme7 - Neon 2",
            "Theme8 - Xmas new",
            "Theme9 - Son Tung",
            "Theme10 - Carnaval"
        };

        listThemeName = listTheme;

        themeSelection.ClearOptions();
        themeSelection.AddOptions(listThemeName);
        // Dropdown index is forceTheme + 1, so "Auto" at index 0 maps to forceTheme -1 and
        // "Theme0" at index 1 maps to 0.
        themeSelection.value = Configuration.instance.forceTheme + 1;
    }

    public Dropdown themeSelection;

    public void ThemeSelection_Change(int index)
    {
        // Inverse of the mapping in Start: index 0 stores -1, and index n stores theme n - 1.
        Configuration.instance.forceTheme = index - 1;
        PlayerPrefs.SetInt("ForceTheme", Configuration.instance.forceTheme);
    }

    public void ShowThemeSelection()
    {
        themeSelection.Show();
    }
    private void CopyButton(Button button, Text value)
    {
        // The text is read when the button is clicked, so a value filled in later, such as the
        // token, is copied too.
        button.onClick.AddListener(() =>
        {
            SoundManager.instance.PlayGameButton();
            GUIUtility.systemCopyBuffer = value.text;
        });
    }

    public void ResetGame()
    {
        SoundManager.instance.PlayGameButton();

        // Wipes every saved preference before the Init scene reloads and the in-memory state below
        // is reset.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();

        // LoadScene finishes on a later frame, so the resets after it still run in this call.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Init");
        Configuration.instance.gameloaded = false;
        RemoteCfg.loaded = false;
        RemoteFilesData.DeleteLocalFile("songlocal.csv");
        RemoteFilesData.instance.localSongList = new Dictionary<string, Item>();
        CoreData.instance.UpdateAchievement();
        Configuration.instance.InitSettings();
        // A reset player starts with 15 diamonds.
        CoreData.instance.SetDiamonds(15);
        // The Firebase auth and user are cleared only when Facebook reports a login.
        if(FB.IsLoggedIn)
        {
            FirebaseSDK.instance.auth = null;
            CoreUser.instance.user = null;
        }
        CoreData.instance.ClearThemeArray();
    }

    public void DebugMode_Click()
    {
        Configuration.instance.isDebug = !Configuration.instance.isDebug;
        SoundManager.instance.PlayGameButton();
        UpdateDebugState();

        if(Configuration.instance.isDebug)
        {
            // Adds the difference to reach exactly 1000 diamonds: with 240, it adds 760.
            TopBar.instance.UpdateDiamond(1000 - CoreData.instance.GetDiamonds(), Income_Type.NONE);
        }
    }

    public void Superpowered_Click()
    {
        // Music is stopped on both players before the audio engine flag is switched.
        HomeManager.instance.groundMusic.StopMusic(false);
        SuperpoweredSDK.instance.PauseMusic();
        Configuration.instance.isSuperpowered = !Configuration.instance.isSuperpowered;
        SoundManager.instance.PlayGameButton();
        UpdateSuperpoweredState();
    }

    public void AutoPlay_Click()
    {
        Configuration.instance.isAutoPlay = !Configuration.instance.isAutoPlay;
        SoundManager.instance.PlayGameButton();
        UpdateAutoPlayState();
    }

    public void ContentTool_Click()
    {
        Configuration.instance.isContentTool = !Configuration.instance.isContentTool;
        SoundManager.instance.PlayGameButton();
        UpdateContentTool();

        // Turning the tool on loads songs through it; turning it off resets the whole game.
        if (Configuration.instance.isContentTool)
        {
            RemoteFilesData.instance.LoadSongWithContentTool();
        }
        else
        {
            ResetGame();
            // Written after the reset's DeleteAll, so these two values survive it.
            PlayerPrefs.SetInt("IsContentTool", Configuration.instance.isContentTool? 1 : 0);
            PlayerPrefs.SetInt("IsAdmin", 1);
        }
    }

    private void UpdateDebugState()
    {
        // The Disable button shows while the flag is on and Enable while it is off; the flag is
        // saved as 1 or 0.
        container.Find("Menu/DebugMode/Disable").gameObject.SetActive(Configuration.instance.isDebug);
        container.Find("Menu/DebugMode/Enable").gameObject.SetActive(!Configuration.instance.isDebug);

        PlayerPrefs.SetInt("IsDebug", Configuration.instance.isDebug? 1 : 0);
    }
    private void UpdateContentTool()
    {
        container.Find("Menu/ContentTool/Disable").gameObject.SetActive(Configuration.instance.isContentTool);
        container.Find("Menu/ContentTool/Enable").gameObject.SetActive(!Configuration.instance.isContentTool);

        PlayerPrefs.SetInt("IsContentTool", Configuration.instance.isContentTool? 1: 0);
    }

    private void UpdateSuperpoweredState()
    {
        container.Find("Menu/Superpowered/Disable").gameObject.SetActive(Configuration.instance.isSuperpowered);
        container.Find("Menu/Superpowered/Enable").gameObject.SetActive(!Configuration.instance.isSuperpowered);

        PlayerPrefs.SetInt("IsSuperpowered", Configuration.instance.isSuperpowered? 1 : 0);
    }

    private void UpdateAutoPlayState()
    {
        container.Find("Menu/AutoPlay/Disable").gameObject.SetActive(Configuration.instance.isAutoPlay);
        container.Find("Menu/AutoPlay/Enable").gameObject.SetActive(!Configuration.instance.isAutoPlay);

        // This flag is saved under the key "isAutoPlay", spelled with a lowercase first letter
        // unlike the others.
        PlayerPrefs.SetInt("isAutoPlay", Configuration.instance.isAutoPlay? 1 : 0);
    }

    

    public void ShowSetting_Click()
    {
        SoundManager.instance.PlayGameButton();
        transform.Find("Details").gameObject.SetActive(true);
        string details = string.Empty;
        Array values = Enum.GetValues(typeof(RemoteCfg.Key));
        {
            foreach (RemoteCfg.Key item in values)
            {
                // Lists only keys present in RemoteDict, each value in red; values longer than 300
                // characters are cut to 300 and followed by "...".
                if (RemoteCfg.instance.RemoteDict.ContainsKey(item))
                {
                    string settingValue = RemoteCfg.instance.RemoteDict[item].ToString();
                    if (settingValue.Length > 300)
                    {
                        details = details + item.ToString() + ": <color='#FF0000'>" + settingValue.Substring(0, 300) + "...</color>\n";
                    }
                    else
                    {
                        details = details + item.ToString() + ": <color='#FF0000'>" + settingValue + "</color>\n";
                    }
                }
            }
        }
        transform.Find("Details/Scroll View/Viewport/Content/Text").GetComponent<Text>().text = details;
    }

    public void CloseDetails()
    {
        SoundManager.instance.PlayGameButton();
        transform.Find("Details").gameObject.SetActive(false);
    }

    /// <summary>
    /// Declared with new, so this hides PopupUI.Close and first returns to the home screen.
    /// </summary>
    public new void Close()
    {
        HomeManager.instance.ShowHome();
        base.Close();
    }
}
