using System;
using UnityEngine;

/// <summary>
/// Persistent player and app settings: music and sound switches, no-ads, tutorial state, the
/// developer toggles DevInfo saves, gift timestamps, and the language id and data versions.
/// </summary>
public class Configuration : MonoBehaviour
{
    public enum FreeGifts
    {
        CLOSE,
        SHOW
    }

    public static Configuration instance;

    public bool isTutorial;
    public bool isDebug;
    public bool isAutoPlay;
    public bool isContentTool;
    public bool isNoAds;
    public bool isSuperpowered;
    public bool gameloaded;
    public bool showFacebookLogin = true;
    public bool freeAddSong = true;
    /// <summary>
    /// -1 lets each song pick its theme; any other value forces that theme.
    /// </summary>
    public int forceTheme = -1;
    public int totalThemes = 11;
    public int diamondsVideoBonus = 20;
    public AnimationCurve defaultCurve;
    public FreeGifts showFreeGifts = FreeGifts.SHOW;

    const string DAILYGIFT_NUMBER = "dailygift_number";
    const string DAILYGIFT_DATE = "dailygift_date";
    const string LANGUAGE_ID = "language_id";
    const string LANGUAGE_VERSION = "language_version";
    const string DATA_VERSION = "data_version";
    const string TUTORIAL_AD = "tutorial_ad";

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            InitSettings();
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Reads the switches back from the keys DevInfo, Shop and Credit write.
    /// </summary>
    public void InitSettings()
    {
        isDebug = PlayerPrefs.GetInt("IsDebug", 0) == 1;
        isAutoPlay = PlayerPrefs.GetInt("isAutoPlay", 0) == 1;
        isContentTool = PlayerPrefs.GetInt("IsContentTool", 0) == 1;
        isSuperpowered = PlayerPrefs.GetInt("IsSuperpowered", 1) == 1;
        forceTheme = PlayerPrefs.GetInt("ForceTheme", -1);
        isNoAds = PlayerPrefs.GetInt("noads", 0) == 1;
    }

    /// <summary>
    /// Loading is over: intro is true when the intro goes straight to gameplay.
    /// </summary>
    public void GameLoaded(bool intro)
    {
        gameloaded = true;
        isTutorial = intro;
        diamondsVideoBonus = RemoteCfg.GetInt(RemoteCfg.Key.Diamond_Video_1st);
    }

    public bool MusicIsOn()
    {
        return PlayerPrefs.GetInt("music", 1) == 1;
    }

    public bool SoundIsOn()
    {
        return PlayerPrefs.GetInt("sound", 1) == 1;
    }

    public void AddNoAds()
    {
        isNoAds = true;
        PlayerPrefs.SetInt("noads", 1);
        AdsManager.instance.HideBanner();
    }

    /// <summary>
    /// The intro runs until the first round has been played.
    /// </summary>
    public static bool IntroIsOn()
    {
        return PlayerPrefs.GetInt("PlayCount", 0) == 0;
    }

    public static bool isAdmin()
    {
        return PlayerPrefs.GetInt("IsAdmin", 0) == 1;
    }

    public static bool FreeAddSongIsOn()
    {
        return instance.freeAddSong;
    }

    /// <summary>
    /// The tutorial ad is offered once, to players who see ads.
    /// </summary>
    public static bool isAdAvailable()
    {
        return !instance.isNoAds && RemoteCfg.GetBool(RemoteCfg.Key.Ad_Enable_TutorialAd) && PlayerPrefs.GetInt(TUTORIAL_AD, 0) == 0;
    }

    public static void SetTutorialAdOn()
    {
        PlayerPrefs.SetInt(TUTORIAL_AD, 1);
    }

    public static int GetDailyGiftNumber()
    {
        return PlayerPrefs.GetInt(DAILYGIFT_NUMBER, -1);
    }

    /// <summary>
    /// Never claimed reads as yesterday, so the first day is claimable at once.
    /// </summary>
    public static string GetDailyGiftDate()
    {
        return PlayerPrefs.GetString(DAILYGIFT_DATE, DateTime.Now.AddDays(-1.0).ToString());
    }

    /// <summary>
    /// number is the claimed day index, or -2 when the run starts over.
    /// </summary>
    public static void SetDailyGift(int number, string date)
    {
        PlayerPrefs.SetInt(DAILYGIFT_NUMBER, number);
        PlayerPrefs.SetString(DAILYGIFT_DATE, date);
    }

    /// <summary>
    /// A gift never taken reads as a day old, so it is ready.
    /// </summary>
    public static string GetGiftTime(string key)
    {
        return PlayerPrefs.GetString(key, DateTime.Now.AddDays(-1.0).ToString());
    }

    public static void SetGiftTime(string key, string time)
    {
        PlayerPrefs.SetString(key, time);
    }

    public static string GetDataVersion()
    {
        return PlayerPrefs.GetString(DATA_VERSION, RemoteCfg.DataVersion_Local);
    }

    public static string GetLanguageVersion()
    {
        return PlayerPrefs.GetString(LANGUAGE_VERSION, RemoteCfg.LanguageVersion_Local);
    }

    public static void SetLanguageVersion(string version)
    {
        PlayerPrefs.SetString(LANGUAGE_VERSION, version);
    }

    public static string GetLanguageID()
    {
        return PlayerPrefs.GetString(LANGUAGE_ID, string.Empty);
    }

    public static void SetLanguageID(string id)
    {
        PlayerPrefs.SetString(LANGUAGE_ID, id);
    }
}
