using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Single persistent instance that reports game events to AppsFlyer, with per-level, per-session
/// and per-count event variants.
/// </summary>
public class AppsFlyerInit : MonoBehaviour
{

    /// <summary>
    /// The enum names are sent as event names, so renaming a member renames the reported event.
    /// </summary>
    public enum KEY // define trinh tu xuat hien trong custom event
    {
        new_lvup,
        video_ads,
        interstitial_ads,
        video_ads_click,
        interstitial_ads_click,
        banner_ad_click,
        new_firstopen,
        new_session,
        lv_video
    }

    private static Dictionary<string, string> param = new Dictionary<string, string>();
    public string iosAppId;
    public string appsFlyerKey;
    public static AppsFlyerInit instance;

    private void Awake()
    {
        // The first instance survives scene loads. Any later copy destroys itself, so Start and
        // the SDK init run only once.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            return;
        }
        else if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
    }

    void Start()
    {
        AppsFlyer.setAppsFlyerKey(appsFlyerKey);
        AppsFlyer.setAppID(Application.identifier);
        AppsFlyer.init(appsFlyerKey);
    }

    public static void TrackEvent(KEY k)
    {
        LogEvent(k.ToString());
        // First open also reports the current level, so an install is tied to its starting
        // progress.
        if(k == KEY.new_firstopen)
            TrackLvl();
    }

    public static void TrackLvl()
    {
        // The level is the unlocked song count minus one. Levels 0 to 10 each get their own event,
        // and beyond that only two levels are reported: songList.Count - 2 and songList.Count - 1,
        // every song unlocked. Any other level logs nothing.
        int level = CoreData.SongUnlockCount() - 1;
        if (level <= 10) // event theo tung level
        {
            LogEvent(KEY.new_lvup.ToString() + "_" + level.ToString());
        }
        else if (level == RemoteFilesData.instance.songList.Count - 2) // event theo max-1
        {
            LogEvent(KEY.new_lvup.ToString() + "_maxminus2");
        }
        else if (level == RemoteFilesData.instance.songList.Count - 1) // event theo max
        {
            LogEvent(KEY.new_lvup.ToString() + "_max");
        }
    }

    public static void TrackSong(Item song)
    {
        if (CoreData.isVideoSongOpened(song))
        {
            LogEvent(KEY.lv_video.ToString());
        }
    }

    // Sinh thanh event khi Ads
    public static void TrackAd(KEY k)
    {
        LogEvent(k.ToString());
        // Logs the plain event and also a bucketed one, such as video_ads_5, from a counter kept
        // on the device.
        LogEvent(k.ToString() + "_" + GetCountNumber(k.ToString()));
    }

    // Sinh thanh event khi Banner
    public static void TrackAdBanner(KEY k)
    {
        LogEvent(k.ToString());
        // Same as TrackAd, but with bucket size 5 and a cap of 5. Counts 2 to 4 give "_5", count 5
        // gives "_10", and counts above 5 give "_N".
        LogEvent(k.ToString() + "_" + GetCountNumber(k.ToString(), 5, 5));
    }

    // Sinh thanh event khi Session
    public static void TrackSession(int session)
    {
        // Sessions 1 to 10 are reported one by one, and every later session is reported as
        // new_session_N.
        if (session <= 10)
        {
            LogEvent(KEY.new_session.ToString() + "_" + session.ToString());
        }
        else
        {
            LogEvent(KEY.new_session.ToString() + "_N");
        }
    }

    /// <summary>
    /// The counter lives in PlayerPrefs under "COUNT_" + k, so it persists across launches and
    /// increases on every call. The first call returns "1".
    /// </summary>
    private static string GetCountNumber(string k, int bucketSize = 5, int max = 15)
    {
        int count = PlayerPrefs.GetInt("COUNT_" + k, 0);
        count++;
        PlayerPrefs.SetInt("COUNT_" + k, count);
        if (count > 1)
        {
            // Session counts are returned as they are, up to max.
            if (k == KEY.new_session.ToString())
            {
                if (count > max)
                    return "N";
            }
            else
            {

                if (count > max)
                    return "N";
                else
                    count = (count / bucketSize * bucketSize) + bucketSize;
            }

        }
        return count.ToString();
    }

    // Sinh ra 1 event
    private static void LogEvent(string eventName)
    {
        // Admin builds only print the event, so test sessions do not reach the analytics services.
        if (Configuration.isAdmin())
        {
            Debug.Log("AppflyerEvent: " + eventName);
        }
        else
        {
            AnalyticHelper.FireString(eventName);
            AppsFlyer.trackRichEvent(eventName, param);
        }
    }


}
