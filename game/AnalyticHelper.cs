/*
 * Turns game happenings into named analytics events: each reporter builds a name from a fixed
 * prefix plus an enum or string, adds optional key and value pairs, and passes both to the private
 * Log, which writes one line to the Unity console. A single instance is kept across scene loads,
 * and its Start counts launches in PlayerPrefs under session_count. The static reporters need no
 * instance; only SetCurrentLocation records state on it, the current screen and whether it is a
 * popup.
 */
using System.Collections.Generic;
using UnityEngine;

public enum Income_Type
{
    NONE,
    VIDEO,
    VIDEO_X2,
    DAILY_GIFT,
    HOURLY_GIFT,
    ACHIEVEMENT,
    COLLECT_STARS,
    IAP
}

public enum LOCATION_NAME
{
    LOADING_GAME,
    PREPARE_GAME,
    PLAY_GAME,
    DOWNLOAD_SONG,
    CONTINUE_GAME,
    SHOP,
    ADS_PURCHASE,
    NEED_DIAMONDS,
    DAILY_GIFT,
    FREE_GIFT,
    ACHIEVEMENT_POPUP,
    LEADERBOARD,
    LANGUAGE_SELECTION,
    RATE_US,
    EXIT_POPUP,
    CREDIT,
    TIPS,
    SONG_DETAILS,
    UNLOCK_PUSH_SONG,
    X2Diamond,
    POPUP_CLOSE
}

public enum FIRE_EVENT
{
    Button_FreeVideo,
    Button_PlayMySong,
    Button_Rate_Us,
    Button_Replay,
    Change_Language,
    Facebook_Share,
    Twitter_Share,
    LocalSong_Remove,
    Video_Continue,
    REWARD_ADS_SHOW_CLICK,
    REWARD_ADS_REWARD_TO_USER,
    fad_game_request,
    fad_game_cached
}

/// <summary>
/// Step of the ad funnel reported by Fad (full screen), Rad (rewarded) and Bad (banner).
/// </summary>
public enum Click_Impression
{
    request,
    impression,
    click,
    finish,
    loadfailed,
    showfailed
}

public enum SONG_STATUS
{
    song_start,
    song_revival
}

public enum SONG_PLAY_COST
{
    Free,
    Diamonds,
    RewardVideo
}

public enum Buy_Type
{
    BALL,
    SONG
}

public enum LOGIN_TYPE
{
    New_User,
    Existing_User
}

/// <summary>
/// The analytics facade: screens, buttons and custom events, the ad funnel, songs, currency and
/// purchases. Ad, song and session events also reach AppsFlyer under its KEY names.
/// </summary>
public class AnalyticHelper : MonoBehaviour
{
    public enum EVENT_PARAM
    {
        Type
    }

    public static AnalyticHelper instance;
    public LOCATION_NAME currentLocation;
    public bool isPopupLocation;
    /// <summary>
    /// Seconds played since launch; GameController adds each round's time.
    /// </summary>
    public float playDuration;

    /// <summary>
    /// The first instance claims the static slot and survives scene changes; any later copy, such
    /// as one in a reloaded scene, destroys its own object, so Start's session count runs once per
    /// launch.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Sessions are counted on the device; the first one is also the first open, sent once the
        // song catalogue is loaded, since it reports the unlocked songs.
        int session = PlayerPrefs.GetInt("session_count", 0) + 1;
        PlayerPrefs.SetInt("session_count", session);
        if (session == 1)
        {
            RemoteFilesData.instance.onSongListLoaded += () => AppsFlyerInit.TrackEvent(AppsFlyerInit.KEY.new_firstopen);
        }
        // The count is already incremented, so the first launch reports session 1.
        AppsFlyerInit.TrackSession(session);
    }

    /// <summary>
    /// Other code can read the stored location and popup flag later; the event itself is logged as,
    /// for example, location_SHOP.
    /// </summary>
    public void SetCurrentLocation(LOCATION_NAME location, bool isPopup = false)
    {
        currentLocation = location;
        isPopupLocation = isPopup;
        Log("location_" + location, null);
    }

    /// <summary>
    /// The event name is the enum name as written, with no prefix, unlike ButtonClick, which logs
    /// the same enum as button_Button_Replay.
    /// </summary>
    public static void FireEvent(FIRE_EVENT e, Dictionary<string, object> values = null)
    {
        Log(e.ToString(), values);
    }

    public static void FireString(string e)
    {
        Log(e, null);
    }

    public static void ButtonClick(FIRE_EVENT e)
    {
        Log("button_" + e, null);
    }

    /// <summary>
    /// Only impression and click reach AppsFlyer; request, finish, loadfailed and showfailed are
    /// only logged.
    /// </summary>
    public static void Fad(Click_Impression step)
    {
        Log("fad_" + step, null);
        if (step == Click_Impression.impression)
        {
            AppsFlyerInit.TrackAd(AppsFlyerInit.KEY.interstitial_ads);
        }
        else if (step == Click_Impression.click)
        {
            AppsFlyerInit.TrackAd(AppsFlyerInit.KEY.interstitial_ads_click);
        }
    }

    /// <summary>
    /// Every step carries the reward as Type, so Rad(request, UNLOCKBALL) logs "rad_request
    /// Type=UNLOCKBALL". Unlike Fad, the completed video (finish) is what counts as the AppsFlyer
    /// ad view, not the impression.
    /// </summary>
    public static void Rad(Click_Impression step, VIDEOREWARD reward)
    {
        Log("rad_" + step, new Dictionary<string, object> { { EVENT_PARAM.Type.ToString(), reward.ToString() } });
        if (step == Click_Impression.finish)
        {
            AppsFlyerInit.TrackAd(AppsFlyerInit.KEY.video_ads);
        }
        else if (step == Click_Impression.click)
        {
            AppsFlyerInit.TrackAd(AppsFlyerInit.KEY.video_ads_click);
        }
    }

    /// <summary>
    /// Only banner clicks are forwarded, through the separate banner tracker.
    /// </summary>
    public static void Bad(Click_Impression step)
    {
        Log("bad_" + step, null);
        if (step == Click_Impression.click)
        {
            AppsFlyerInit.TrackAdBanner(AppsFlyerInit.KEY.banner_ad_click);
        }
    }

    /// <summary>
    /// The bool is logged as value=True or value=False.
    /// </summary>
    public static void FP_Event(string name, bool value)
    {
        Log(name, new Dictionary<string, object> { { "value", value } });
    }

    /// <summary>
    /// song must not be null, since its path is read for the log. Only song_start goes to
    /// AppsFlyer, so a revival is logged locally only.
    /// </summary>
    public static void Song(SONG_STATUS status, Item song, float time, int count, SONG_PLAY_COST cost)
    {
        Log(status.ToString(), new Dictionary<string, object> {
            { "song", song.path }, { "time", time }, { "count", count }, { "cost", cost.ToString() } });
        if (status == SONG_STATUS.song_start)
        {
            AppsFlyerInit.TrackSong(song);
        }
    }

    public static void Currency_Income(Income_Type type, int amount)
    {
        Log("income_" + type, new Dictionary<string, object> { { "amount", amount } });
    }

    public static void Item_Buy(Buy_Type type, string name, int price, string id)
    {
        Log("buy_" + type, new Dictionary<string, object> { { "name", name }, { "price", price }, { "id", id } });
    }

    public static void Item_Usage(Buy_Type type, string id)
    {
        Log("use_" + type, new Dictionary<string, object> { { "id", id } });
    }

    public static void IAP_Impression()
    {
        Log("iap_impression", null);
    }

    public static void IAP_Click(string productId, string title, string price)
    {
        Log("iap_click", new Dictionary<string, object> { { "product", productId }, { "title", title }, { "price", price } });
    }

    public static void NeedMore(string from)
    {
        Log("need_more_" + from, null);
    }

    public static void ScreenResult(string action)
    {
        Log("result_" + action, null);
    }

    public static void ChangeTheme(int theme)
    {
        Log("change_theme_" + theme, null);
    }

    /// <summary>
    /// retry is logged as given, so a caller can report each attempt of the same url separately.
    /// </summary>
    public static void DownloadFailed(string url, string error, int retry)
    {
        Log("download_failed", new Dictionary<string, object> { { "url", url }, { "error", error }, { "retry", retry } });
    }

    public static void PreviewSong_Click(string song)
    {
        Log("preview_song", new Dictionary<string, object> { { "song", song } });
    }

    public static void FacebookLogin(LOGIN_TYPE type)
    {
        Log("facebook_login_" + type, null);
    }

    public static void FireNotifications(string messageId)
    {
        Log("notification", new Dictionary<string, object> { { "id", messageId } });
    }

    /// <summary>
    /// Builds a single line: the name, then " key=value" for each pair, so Currency_Income(VIDEO,
    /// 20) prints "Analytics: income_VIDEO amount=20". With null values only the name is printed.
    /// </summary>
    static void Log(string name, Dictionary<string, object> values)
    {
        string text = "Analytics: " + name;
        if (values != null)
        {
            foreach (var pair in values)
            {
                text += " " + pair.Key + "=" + pair.Value;
            }
        }
        Debug.Log(text);
    }
}
