/*
 * Keeps the game's tunable settings in one dictionary keyed by the Key enum. It starts from
 * built-in defaults, lays values saved in PlayerPrefs on an earlier run over them, and then takes
 * updates from Firebase Remote Config. Awake keeps one persistent instance and fills the
 * dictionary, which has to happen before any static getter is called. LoadRemoteConfig starts a
 * fetch, and FetchComplete merges and saves the values only when the fetch succeeds. Every outcome
 * then reaches EndLoad, which hands the song list to RemoteFilesData and starts ads once. The
 * runtime type of each default value (string, float or int) decides how stored and fetched values
 * for that key are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;
using Firebase;
using Firebase.RemoteConfig;
using Firebase.Extensions;
using System.Threading.Tasks;

public class RemoteCfg : MonoBehaviour {

    /// <summary>
    /// Each enum name is also the PlayerPrefs suffix after "rc_" and the remote parameter name it
    /// is merged from, so renaming a member cuts it off from values saved earlier and from the
    /// server.
    /// </summary>
    public enum Key {
        RootPath,
        // Player
        BallSpeed,
        FingerSensitivity,
        FingerSpeed,
        CammeraFollowSpeed,
        JumpHeight,
        FixLatency,
        UpSpeedMax,
        PushNewSongDate,
        UpSpeedScore,
        Video_LocalSong,
        RateAtPlayCount,
        RateAtScore,
        Unlock_NewChallenge,
        Tutorial_AdsStar,
        Distance_Interval,
        Distance_MinMax1,
        Distance_MinMax2,
        Distance_MinMax3,
        Distance_MinMax4,
        DataVersion,
        LanguageVersion,
        Price_Ball,
        Price_Upload_Song,
        Diamond_Init,
        Diamond_StarBonus,
        Diamond_Video_1st,
        Diamond_Video_Step,
        Diamond_Video_Max,
        Diamond_SpawnRate,
        Diamond_LOGIN_1ST,
        Diamond_SCORE_100,
        Diamond_SCORE_250,
        Diamond_SCORE_500,
        Diamond_SCORE_1000,
        Diamond_STARS_1,
        Diamond_STARS_10,
        Diamond_STARS_ALL,
        Diamond_UNLOCK_SONG_5,
        Diamond_UNLOCK_SONG_10,
        Diamond_UNLOCK_SONG_ALL,
        Diamond_PERFECT_10,
        Diamond_UNLOCK_BALL_5,
        Diamond_UNLOCK_BALL_10,
        Diamond_UNLOCK_BALL_ALL,
        Diamond_RETRY_50,
        Diamond_RETRY_100,
        Diamond_REVIVE_20,
        Diamond_REVIVE_50,
        Diamond_HIGHEST_SCORE,
        Diamond_FB_SHARE,
        Diamond_TWITTER_SHARE,
        DailyGift_Day1,
        DailyGift_Day2,
        DailyGift_Day3,
        DailyGift_Day4,
        DailyGift_Day5,
        Enable_NeonTiles,
        Enable_Superpowered,
        Enable_MIDI,
        Enable_NoelEvent,
        Noel_Songs,
        Songs_MIDI,
        Songs_BPM,
        Songs_MIDI_Path,
        Songs_BPM_Path,
        Ad_DelayBeforeFirstFS,
        Ad_DelayBetweenFS,
        Ad_MaxGamesBetweenFS,
        Ad_DelayBetweenRVAndFS,
        Ad_Enable_TutorialAd,
        Default_BallID,
        Modify_MidiTime,
        // Tile_xxx
        Tile_DeltaSize,
        Tile_Span,
        Tile_PerfectSize,
        Tile_Size,
        Tile_MaxSize,
        Tile_MinSize,        
        Tile_Sag,
        Tile_MovingTime,
        Tile_MovingFrequency,
        Tile_MovingMaxNumber,       
        Tile_Total,
        Tile_PerfectTrigger,
        Tile_BadTrigger,
        Tile_Enable_MovingNewRule,
        Tile_Enable_SwapFakeTiles,
        Tile_Enable_MovingNewType,
        Tile_Enable_MovingTutorial,
        Tile_EndlessMovingOnly,
        Tile_Segment,
        VideoDiamondAtHome_Enable,
        VideoDiamondAtHome_Segment,
        X2Diamond_Popup,
        X2Diamond_Condition,
        X2Diamond_Segment,
        LuckySpin_Enable,
        LuckySpin_Alway3Stars,
        LuckySpin_MaxSpin,
        LuckySpin_DecreaseProbability, 
        LuckySpin_Item1,
        LuckySpin_Item2,
        LuckySpin_Item3,
        LuckySpin_Item4,
        LuckySpin_Segment,
        Reborn_Options,
        Reborn_Price,
        Reborn_MaxReborn,
        Reborn_MinScore,
        Reborn_Segment,
        BannerAd_Enable,
        BannerAd_ExcludeScreen,
        BannerAd_Segment,
        IronSourceSegment,
        NewUserParams,
        RebornUIStyle,
        Enable_SaleOffIAP,
        Enable_Carnaval,
    }

    public static string DataVersion_Local = "4.0";
    public static string LanguageVersion_Local = "2.0";
    public static int ThemePrice = 100;
    /// <summary>
    /// Set at the end of EndLoad, so a later fetch completion doesn't reload songs or start ads
    /// again.
    /// </summary>
    public static bool loaded = false;
    public static RemoteCfg instance;
    public Dictionary<Key, object> RemoteDict;
    /// <summary>
    /// Set by MergeAllKeys when the fetched MIDI path differs from the current one; EndLoad reads
    /// it to decide whether to clear song data.
    /// </summary>
    bool songPathDataChange;
    private string prefix = "rc_"; // For loading from PlayerPrefs.

    /// <summary>
    /// The first instance survives scene loads and any later copy is destroyed, so the static
    /// getters always read one dictionary.
    /// </summary>
    void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad (gameObject);
            InitRemoteConfig ();
        } else if (instance != null) {
            Destroy (gameObject);
        }
    }

    public void InitRemoteConfig() {
        // The type of each value here fixes how the key is read from then on. For example,
        // Tile_Total holds the int 6, so GetFloat(Key.Tile_Total) throws an InvalidCastException
        // when unboxing, and the DailyGift values are strings that GetInt can't read.
        RemoteDict = new Dictionary<Key, object> { 
            { Key.RootPath, "http://cdn1.example/" },
            { Key.BallSpeed, 15.0f }, 
            { Key.FingerSensitivity, 4.1f },
            { Key.FingerSpeed, 28.5f }, 
            { Key.CammeraFollowSpeed, 0.05f },
            { Key.JumpHeight, 5.3f }, 
            { Key.UpSpeedMax, 1.3f },
            { Key.PushNewSongDate, 2.0f },
            { Key.FixLatency, 0f },
            { Key.Tile_Span, 9.0f },
            { Key.Tile_Segment, string.Empty },
            { Key.Tile_Size, 4.3f },
            { Key.Tile_MaxSize, 5.0f },
            { Key.Tile_MinSize, 2.0f },
            { Key.Tile_Sag, 1.0f },
            { Key.Tile_MovingTime, 1.2f },
            { Key.Tile_Total, 6 },
            { Key.Tile_EndlessMovingOnly, 0 },
            { Key.Tile_DeltaSize, 0.2f },
            { Key.Tile_PerfectSize, 0.45f },
            { Key.Tile_PerfectTrigger, 6 },
            { Key.Tile_BadTrigger, 6 },
            { Key.Tile_Enable_MovingNewRule, 0 },
            { Key.Tile_Enable_MovingNewType, 0 },            
            { Key.Tile_Enable_MovingTutorial, 0 },
            { Key.Tile_Enable_SwapFakeTiles, 0 },                        
            { Key.Tile_MovingMaxNumber , 10 },
            { Key.Tile_MovingFrequency , 15 },            
            { Key.UpSpeedScore, 30 },
            { Key.Video_LocalSong, 1 },
            { Key.Price_Ball, 50 },
            { Key.Price_Upload_Song, 50 },
            { Key.Diamond_StarBonus, 1 },
            { Key.RateAtPlayCount, 5 },
            { Key.RateAtScore, 200 },
            { Key.Unlock_NewChallenge, 5 },
            { Key.Tutorial_AdsStar, 3 },
            { Key.Distance_Interval, 30 },
            { Key.Distance_MinMax1, "1:2" },
            { Key.Distance_MinMax2, "1:3" },
            { Key.Distance_MinMax3, "1:4" },
            { Key.Distance_MinMax4, "1:5" },
            { Key.DataVersion, "4.0" },
            { Key.LanguageVersion, "2.0" },
            { Key.Diamond_SpawnRate, 20 },
            { Key.Diamond_Init, 15 },
            { Key.Diamond_Video_1st, 20 },
            { Key.Diamond_Video_Step, 5 },
            { Key.Diamond_Video_Max, 40 },
            { Key.Diamond_LOGIN_1ST, 20 },
            { Key.Diamond_SCORE_100, 20 },
            { Key.Diamond_SCORE_250, 30 },
            { Key.Diamond_SCORE_500, 40 },
            { Key.Diamond_SCORE_1000, 50 },
            { Key.Diamond_STARS_1, 10 },
            { Key.Diamond_STARS_10, 20 },
            { Key.Diamond_STARS_ALL, 50 },
            { Key.Diamond_UNLOCK_SONG_5, 10 },
            { Key.Diamond_UNLOCK_SONG_10, 20 },
            { Key.Diamond_UNLOCK_SONG_ALL, 50 },
            { Key.Diamond_PERFECT_10, 50 },
            { Key.Diamond_UNLOCK_BALL_5, 10 },
            { Key.Diamond_UNLOCK_BALL_10, 20 },
            { Key.Diamond_UNLOCK_BALL_ALL, 50 },
            { Key.Diamond_RETRY_50, 20 },
            { Key.Diamond_RETRY_100, 50 },
            { Key.Diamond_REVIVE_20, 20 },
            { Key.Diamond_REVIVE_50, 50 },
            { Key.Diamond_HIGHEST_SCORE, 100 },
            { Key.Diamond_FB_SHARE, 20 },
            { Key.Diamond_TWITTER_SHARE, 20 },
            { Key.DailyGift_Day1, "20" },
            { Key.DailyGift_Day2, "40" },
            { Key.DailyGift_Day3, "60" },
            { Key.DailyGift_Day4, "100" },
            { Key.DailyGift_Day5, "S" },
            { Key.Ad_Enable_TutorialAd, 1 },
            { Key.Enable_NeonTiles, 1 },            
            { Key.Enable_Superpowered, 1 },
            { Key.Enable_MIDI, 1 },
            // Noel event
            { Key.Enable_NoelEvent, 1 },
            { Key.Noel_Songs, "TrapHipHop.mp3,ChristmasAdventure_Artist.mp3" },
            // Ad settings
            { Key.Ad_DelayBeforeFirstFS, 30 },
            { Key.Ad_DelayBetweenFS, 30 },
            { Key.Ad_MaxGamesBetweenFS, 3 },
            { Key.Ad_DelayBetweenRVAndFS, 15 },   
            { Key.BannerAd_Enable, 0 },
            { Key.BannerAd_ExcludeScreen, "LOADING_GAME" },
            { Key.BannerAd_Segment, string.Empty },
            { Key.Modify_MidiTime, -0.03f },
            { Key.Reborn_Options, string.Empty },
            { Key.Reborn_Segment, string.Empty },
            { Key.Reborn_Price, "50,50,50,50,50" },
            { Key.Reborn_MaxReborn, 5 },
            { Key.Reborn_MinScore, 10 },
            { Key.X2Diamond_Popup, 0 },
            { Key.X2Diamond_Condition, 10 },
            { Key.X2Diamond_Segment, string.Empty },
            { Key.VideoDiamondAtHome_Enable, 0 },
            { Key.VideoDiamondAtHome_Segment, string.Empty },
            { Key.LuckySpin_Enable, 0 },
            { Key.LuckySpin_Segment, string.Empty },
            { Key.LuckySpin_Alway3Stars, 1 },
            { Key.LuckySpin_DecreaseProbability, 1 },
            { Key.LuckySpin_MaxSpin, 4 },            
            { Key.LuckySpin_Item1 , 5 },
            { Key.LuckySpin_Item2 , 10 },
            { Key.LuckySpin_Item3 , 15 },
            { Key.LuckySpin_Item4 , string.Empty },
            { Key.Default_BallID, 2 },            
            { Key.IronSourceSegment, string.Empty },
            { Key.NewUserParams, string.Empty },
            { Key.RebornUIStyle, 1 },
            { Key.Enable_SaleOffIAP, 0 },
            { Key.Enable_Carnaval, 1 },
            // Remote song list 
            { Key.Songs_MIDI, string.Empty },
            { Key.Songs_BPM, string.Empty },
            { Key.Songs_MIDI_Path,"{\"1\":\"http://cdn1.example/Songs/MIDI/\"," +
			                      "\"2\":\"http://storage.example/publisher/prototype0000/Songs/MIDI/\"," +
			                      "\"3\":\"https://storage.example/publisher/prototype0000/Songs/MIDI/\"}" },
            { Key.Songs_BPM_Path,"{\"1\":\"http://cdn2.example/Musicjump/Song/\"," +
			                     "\"2\":\"http://storage.example/dancingball/Musicjump/Song/\"," +
			                     "\"3\":\"https://storage.example/dancingball/Musicjump/Song/\"}" }
        };
        // Saved values override the defaults before any fetch, so the last successful fetch still
        // applies when offline.
        LoadFromPrefs();
    }

    /// <summary>
    /// This only starts the fetch; EndLoad runs later, from FetchComplete.
    /// </summary>
    public void LoadRemoteConfig() {
        // Firebase Config.            
        FetchDataAsync();
    }

    public void EndLoad()
    {
        if (loaded) return;
        // When Superpowered is off, FixLatency is forced to 0.125 in memory, replacing any remote
        // or saved value. FetchComplete has already called SaveToPrefs by this point, so this pass
        // doesn't store the forced value.
        if (!GetBool(Key.Enable_Superpowered))
        {
            RemoteDict[Key.FixLatency] = (0.125f);
        }
        if (!Configuration.instance.isContentTool)
        {
            // Enable_MIDI chooses which JSON song list to decode. A decode that throws is only
            // logged and leaves this dictionary empty, so it ends in the LoadSongConfig fallback,
            // just as an empty list does.
            Dictionary<string, Item> songs = new Dictionary<string, Item>();
            try
            {
                if (GetBool(Key.Enable_MIDI))
                {
                    songs = ItemContainer.JsonDecode(GetString(Key.Songs_MIDI));
                }
                else
                {
                    songs = ItemContainer.JsonDecode(GetString(Key.Songs_BPM));
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
            if (songs.Count > 0)
            {
                RemoteFilesData.instance.songList = songs;
            }
            else
            {
                RemoteFilesData.instance.LoadSongConfig();
            }
        }else
        {
            RemoteFilesData.instance.LoadSongWithContentTool();
        }
        // Cached song data is cleared only if MIDI is on, this merge changed the MIDI path, and
        // the intro is not on.
        if (GetBool(Key.Enable_MIDI) && songPathDataChange && !Configuration.IntroIsOn()) {
            RemoteFilesData.instance.ClearSongData ();
        }        
        RemoteFilesData.instance.TriggerEvent();
        // Only the exact value 1 turns on the banner, and it is set before Init is called.
        AdsManager.instance.allowBanner = GetInt(Key.BannerAd_Enable)==1;
        AdsManager.instance.Init();
        loaded = true;
    }

    // =============== Remote config ======================
    Task FetchDataAsync() {
        Debug.Log("Fetching data...");
        // A cache expiration of zero asks the server for values on every fetch instead of reusing
        // cached ones.
        Task fetchTask = FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero);
        // The continuation runs on the main thread, as EndLoad and the Unity calls it makes need.
        return fetchTask.ContinueWithOnMainThread(FetchComplete);
    }

    // Complete processing data from server.
    void FetchComplete(Task fetchTask) {
        if (fetchTask.IsCanceled) {
            Debug.Log("Fetch canceled.");
        } else if (fetchTask.IsFaulted) {
            Debug.Log("Fetch encountered an error.");
        } else if (fetchTask.IsCompleted) {
            Debug.Log("Fetch completed successfully!");
        }
        var info = FirebaseRemoteConfig.Info;
        switch (info.LastFetchStatus) {
            case LastFetchStatus.Success:
                // Activation must come before MergeAllKeys, because GetValue returns the activated
                // values.
                FirebaseRemoteConfig.ActivateFetched();
                MergeAllKeys ();
                // Saved right after the merge, so the next launch's LoadFromPrefs starts from
                // these values.
                SaveToPrefs ();
                Debug.Log(String.Format("Remote data loaded and ready (last fetch time {0}).", info.FetchTime));
                break;
            case LastFetchStatus.Failure:
                switch (info.LastFetchFailureReason) {
                    case FetchFailureReason.Error:
                        Debug.Log("Fetch failed for unknown reason");
                        break;
                    case FetchFailureReason.Throttled:
                        Debug.Log("Fetch throttled until " + info.ThrottledEndTime);
                        break;
                }
                break;
            case LastFetchStatus.Pending:
                Debug.Log("Latest Fetch call still pending.");
                break;
        }
        EndLoad();
    }

    void SaveToPrefs() {
        // Values of any type other than string, float or int are not saved.
        foreach (KeyValuePair<Key, object> item in RemoteDict) {
            if (item.Value is string) {
                PlayerPrefs.SetString (prefix + item.Key.ToString (), item.Value.ToString());
            } else if (item.Value is float) {
                PlayerPrefs.SetFloat (prefix + item.Key.ToString (), (float)item.Value);
            } else if (item.Value is int) {
                PlayerPrefs.SetInt (prefix + item.Key.ToString (), (int)item.Value);
            }
        }
        PlayerPrefs.Save();
    }

    private void LoadFromPrefs() {
        // Looping over a copy of the keys lets each value be replaced without enumerating the
        // dictionary that is being written to.
        List<Key> keys = new List<Key> (RemoteDict.Keys);
        foreach (Key itemKey in keys) {
            if (RemoteDict [itemKey] is string) {
                // The current value is the fallback, so keys that were never saved keep their
                // defaults and every key keeps its type.
                RemoteDict [itemKey] = PlayerPrefs.GetString (prefix + itemKey.ToString (), RemoteDict [itemKey] as string);
            } else if (RemoteDict [itemKey] is float) {
                RemoteDict [itemKey] = PlayerPrefs.GetFloat (prefix + itemKey.ToString (), (float)RemoteDict[itemKey]);
            } else if (RemoteDict [itemKey] is int) {
                RemoteDict [itemKey] = PlayerPrefs.GetInt (prefix + itemKey.ToString (), (int)RemoteDict[itemKey]);
            }
        }
    }

    /// <summary>
    /// Merges the activated remote values into RemoteDict. NewUserParams is copied in a first pass
    /// so that the skip checks in the second pass use the fetched list, whatever order the keys
    /// come in.
    /// </summary>
    public void MergeAllKeys() {
        IEnumerable<string> keys = FirebaseRemoteConfig.Keys;
        foreach (string key in keys) {
            if (key == Key.NewUserParams.ToString()) {
                RemoteDict [Key.NewUserParams] = FirebaseRemoteConfig.GetValue (key).StringValue;
            }
        }
        foreach (string key in keys) {
            if (IsSkipUpdate (key))
                continue;
            // The MIDI path is only replaced, and the change only flagged, when the fetched text
            // differs from the current one.
            if (key == Key.Songs_MIDI_Path.ToString ()) {
                string newPath = FirebaseRemoteConfig.GetValue (key).StringValue;
                if (!string.Equals (GetString (Key.Songs_MIDI_Path), newPath)) {
                    songPathDataChange = true;
                    RemoteDict [Key.Songs_MIDI_Path] = newPath;
                }
            } else if (key.Contains ("Settings")) {
                // Any key containing "Settings" is a JSON object of several values. The key minus
                // "Settings" is prefixed to each field name, so "Tile_Settings" holding
                // {"Span":9.5} updates Tile_Span.
                Dictionary<string, object> jsonDict = Json.Deserialize (FirebaseRemoteConfig.GetValue (key).StringValue) as Dictionary<string, object>;
                MergePreKeys (jsonDict, key.Replace ("Settings", string.Empty));
            } else {
                try {
                    // Enum.Parse throws for an unknown name, and a key with no entry in the
                    // dictionary also throws. Both cases are logged and skipped. Known keys are
                    // converted to the type of their current value, with doubles narrowed to float
                    // and longs to int.
                    Key itemKey = (Key)Enum.Parse (typeof(Key), key);
                    if (RemoteDict [itemKey] is string) {
                        RemoteDict [itemKey] = FirebaseRemoteConfig.GetValue (key).StringValue;
                    } else if (RemoteDict [itemKey] is float) {
                        RemoteDict [itemKey] = (float)FirebaseRemoteConfig.GetValue (key).DoubleValue;
                    } else if (RemoteDict [itemKey] is int) {
                        RemoteDict [itemKey] = (int)FirebaseRemoteConfig.GetValue (key).LongValue;
                    }
                } catch (Exception) {
                    Debug.Log ("Invalid key: " + key);
                }
            }
        }
    }

    /// <summary>
    /// Outside the tutorial, a key named in the comma-separated NewUserParams list is not
    /// overwritten.
    /// </summary>
    bool IsSkipUpdate(string key) {
        // For example, if NewUserParams is "BallSpeed, Tile_Span", both names are skipped because
        // the entries are trimmed before comparing. The check is only made outside the tutorial,
        // so during the tutorial every key is updated.
        return (!Configuration.instance.isTutorial) && GetString (Key.NewUserParams) != null
            && Array.Exists (GetString (Key.NewUserParams).Split (','), name => name.Trim () == key);
    }

    /// <summary>
    /// MergePreKeys reads each JSON value through its string form and parses it into the type of
    /// the current entry. The skip check uses the full combined name, and a failure on one field is
    /// logged without stopping the others.
    /// </summary>
    public void MergePreKeys(Dictionary<string, object> jsonDict, string pre) {
        foreach (var item in jsonDict) {
            if (IsSkipUpdate (pre + item.Key))
                continue;
            try {   
                Key itemKey = (Key)Enum.Parse (typeof(Key), pre + item.Key);
                if (RemoteDict [itemKey] is string) {
                    RemoteDict [itemKey] = item.Value.ToString ();
                } else if (RemoteDict [itemKey] is float) {
                    RemoteDict [itemKey] = float.Parse (item.Value.ToString ()); // no get double.
                } else if (RemoteDict [itemKey] is int) {
                    RemoteDict [itemKey] = int.Parse (item.Value.ToString ()); // no get long.
                }
            } catch (Exception ex) {
                Debug.Log ("Invalid key: " + pre + item.Key);
                Debug.Log ("ex: " + ex.ToString ());
            }
        }
    }

    // =============== Getter ======================
    public static string GetString(Key key) {
        // A value that isn't a string gives null here rather than throwing; a key missing from the
        // dictionary throws.
        return instance.RemoteDict [key] as string;
    }

    public static float GetFloat(Key key) {
        // Unboxing needs the exact stored type, so an int-valued key throws here.
        return (float)instance.RemoteDict [key];
    }

    public static int GetInt(Key key) {
        return (int)instance.RemoteDict [key];
    }

    public static bool GetBool(Key key) {
        // Only 1 counts as true; 0, 2 or any other value is false.
        return GetInt (key) == 1;
    }

    /// <summary>
    /// For example, Reborn_Price "50,50,50,50,50" gives five 50s. Any element that won't parse
    /// fails the whole array and returns def, which is null by default. An empty value such as the
    /// default Reborn_Options splits into one empty element and so also returns def.
    /// </summary>
    public static int[] GetIntArray(Key key, char separator = ',', int[] def = null) {
        try {
            string[] arr = GetString (key).Split (separator);
            int[] nums = new int[arr.Length];
            for (int i = 0; i < arr.Length; i++) {
                nums [i] = int.Parse (arr [i]);
            }
            return nums;
        } catch (Exception ex) {
            Debug.Log ("ex: " + ex.ToString ());
            return def;
        }
    }

    public static float[] GetFloatArray(Key key, char separator = ',', float[] def = null) {
        try {
            string[] arr = GetString (key).Split (separator);
            float[] nums = new float[arr.Length];
            for (int i = 0; i < arr.Length; i++) {
                // Parsed with the invariant culture, so "1.5" reads the same on every device.
                nums [i] = float.Parse (arr [i], System.Globalization.CultureInfo.InvariantCulture);
            }
            return nums;
        } catch (Exception ex) {
            Debug.Log ("ex: " + ex.ToString ());
            return def;
        }
    }

    /// <summary>
    /// The key's value must be a JSON object. Its keys are dropped and its values are returned in
    /// the dictionary's enumeration order, so Songs_MIDI_Path gives its three base paths.
    /// </summary>
    public static string[] GetStringArray(Key key) {
        string jsons = GetString(key);
        Dictionary<string, object> jsonDict = Json.Deserialize(jsons) as Dictionary<string, object>;
        string[] strs = new string[jsonDict.Count];
        int i = 0;
        foreach (var item in jsonDict) {
            strs [i] = item.Value.ToString ();
            i++;
        }
        return strs;
    }
}
