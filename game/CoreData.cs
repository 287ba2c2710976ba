/*
 * Keeps the player's progress in PlayerPrefs: diamonds, unlocked balls, themes and songs, best
 * scores and stars, the selected ball and the per-song themes. One instance survives scene loads,
 * and most helpers are static, reaching the catalog through RemoteFilesData.instance. Start loads
 * the diamond balance and subscribes achievement refreshes to song-list loads. Unlock methods
 * write the new state, run achievement checks and then pick a ball or theme. Theme choices all
 * index into the shuffled order from GetThemeArray.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CoreData : MonoBehaviour
{
    public static CoreData instance = null;
    public Gradient[] ballGradient;
    /// <summary>
    /// Copied from PlayerPrefs in Start and written back on every change, so GetDiamonds returns 0
    /// until Start has run.
    /// </summary>
    int diamonds;
    public List<AchievementObj> achievementList;

    /// <summary>
    /// Cache for GetThemeArray; null makes the next call reload the saved order or build a new one.
    /// </summary>
    int[] themeArray = null;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            themeArray = null;
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }
    // Use this for initialization
    void Start()
    {
        diamonds = PlayerPrefs.GetInt("diamonds", 0);
        // RemoteFilesData.instance must already exist when Start runs; every later song-list load
        // then refreshes each achievement's status.
        RemoteFilesData.instance.onSongListLoaded += UpdateAchievement;
    }

    public void UpdateAchievement()
    {
        for (int i = 0; i < instance.achievementList.Count; i++)
        {
            instance.achievementList[i].UpdateStatus(true);
        }
    }

    /// <summary>
    /// Lookup order is the local list first, then the remote list. An id in neither returns the
    /// first remote song whose catalog type is OPEN, or else the first local song.
    /// </summary>
    public Item GetCurrentSong()
    {
        string songid = PlayerPrefs.GetString("current_song", null);
        if (RemoteFilesData.instance.localSongList.ContainsKey(songid))
        {
            return RemoteFilesData.instance.localSongList[songid];
        }
        if (!RemoteFilesData.instance.songList.ContainsKey(songid))
        {
            foreach (Item song in RemoteFilesData.instance.songList.Values)
            {
                if (song.type == SONGTYPE.OPEN.ToString())
                {
                    return song;
                }
            }
            foreach (Item song in RemoteFilesData.instance.localSongList.Values)
            {
                return song;
            }
        }
        return RemoteFilesData.instance.songList[songid];
    }

    public Item GetRandomSong()
    {
        int lockedCount = 0;
        // Random.Range with ints excludes the upper bound, so the target is 2, 3, 4 or 5.
        int rand = Random.Range(2, 6);

        // Returns the rand-th song whose stored type is LOCK, in dictionary order. With rand 3 and
        // only two locked songs, it returns null.
        foreach (Item item in RemoteFilesData.instance.songList.Values)
        {
            if (GetSongType(item.path, item.type) == SONGTYPE.LOCK)
            {
                lockedCount++;
                if (lockedCount == rand)
                {
                    return item;
                }
            }
        }
        return null;
    }

    public static void SetCurrentSong(string id)
    {
        PlayerPrefs.SetString("current_song", id);
    }

    public static int GetBestScore(string id)
    {
        return PlayerPrefs.GetInt("bestscore" + id, 0);
    }

    public static int GetSongVersion(string id)
    {
        return PlayerPrefs.GetInt("v" + id, 0);
    }

    public static void SetSongVersion(string id, int version)
    {
        PlayerPrefs.SetInt("v" + id, version);
    }

    public static void SetBestStars(int stars, string id)
    {
        PlayerPrefs.SetInt("beststars" + id, stars);
    }

    public static int GetBestStars(string id)
    {
        return PlayerPrefs.GetInt("beststars" + id, 0);
    }

    public static void SetBestScore(int score, string songid)
    {
        int best = GetBestScore(songid);
        // An equal score carries on and rewrites the same values; only a lower score leaves
        // everything unchanged.
        if (best > score) return;

        if (!RemoteFilesData.instance.IsLocalSong(songid))
        {
            // The total is read through GetBestScore, so it is stored under the key
            // "bestscorebestscoreTotal", while the SetInt below writes "bestscoreTotal".
            int scoreTotal = GetBestScore("bestscoreTotal");
            // A zero total is rebuilt from every remote song's best, taken before this song's new
            // score is stored.
            if (scoreTotal == 0)
            {
                foreach (string id in RemoteFilesData.instance.songList.Keys)
                {
                    scoreTotal += GetBestScore(id);
                }
            }
            // Only the improvement is added: an old best of 120 and a new score of 150 add 30.
            scoreTotal += score - GetBestScore(songid);
            PlayerPrefs.SetInt("bestscoreTotal", scoreTotal);
        }
        PlayerPrefs.SetInt("bestscore" + songid, score);
    }

    public int GetDiamonds()
    {
        return diamonds;
    }

    public void IncreaseDiamonds(int change)
    {
        diamonds += change;
        PlayerPrefs.SetInt("diamonds", diamonds);
    }

    public void SetDiamonds(int amount)
    {
        diamonds = amount;
        PlayerPrefs.SetInt("diamonds", amount);
    }

    /// <summary>
    /// Opened balls are saved as ",id," pieces, for example ",3,,7,". Searching for ",3," therefore
    /// never matches 13, and ball 0 counts as open without any entry.
    /// </summary>
    public static bool IsOpenBall(int id)
    {
        return id == 0 || (PlayerPrefs.GetString("balls", string.Empty).Contains("," + id.ToString() + ","));
    }

    /// <summary>
    /// A positive price deducts the remote Price_Ball amount through TopBar, not the price passed
    /// in. A price of zero or more logs a purchase, and a negative price unlocks without either.
    /// The new ball is then selected.
    /// </summary>
    public static void SetOpenBall(int id, int price, bool achievement = true)
    {
        if (!IsOpenBall(id))
        {
            if (price > 0)
            {
                TopBar.instance.UpdateDiamond(-RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball), Income_Type.NONE);
            }

            if (price >= 0)
            {
                AnalyticHelper.Item_Buy(Buy_Type.BALL, id.ToString(), price, id.ToString());
            }

            PlayerPrefs.SetString("balls", PlayerPrefs.GetString("balls", string.Empty) + "," + id.ToString() + ",");
            if (achievement)
            {
                AchievementObj.CheckTypes(AchievementType.UNLOCK_BALL_5, AchievementType.UNLOCK_BALL_10, AchievementType.UNLOCK_BALL_ALL);
            }
            SetSelectedBall(id);
        }
    }

    public static int GetSelectedBall()
    {
        return PlayerPrefs.GetInt("selected_ball", 0);
    }

    public static void SetSelectedBall(int id)
    {
        // Usage is logged and saved only when the selection actually changes.
        if (GetSelectedBall() != id)
        {
            AnalyticHelper.Item_Usage(Buy_Type.BALL, id.ToString());
            PlayerPrefs.SetInt("selected_ball", id);
        }
    }

    public static bool IsOpenTheme(int id)
    {
        // Uses the same ",id," format as the ball list, and theme 0 is always open.
        return id == 0 || (PlayerPrefs.GetString("themes", string.Empty).Contains("," + id.ToString() + ","));
    }

    public static void SetOpenTheme(int id, bool achievement = true)
    {
        if (!IsOpenTheme(id))
        {
            PlayerPrefs.SetString("themes", PlayerPrefs.GetString("themes", string.Empty) + "," + id.ToString() + ",");
            if (achievement)
            {
                AchievementObj.CheckTypes(AchievementType.UNLOCK_THEME_2, AchievementType.UNLOCK_THEME_ALL);
            }
        }
    }

    /// <summary>
    /// Priority order: the configured forced theme, then the song's remote theme if it is 0 or
    /// more, then the theme saved for that song. On first use a random entry of GetThemeArray is
    /// saved. A saved id that is no longer in the array gives the array's first entry.
    /// </summary>
    public static int GetSelectedTheme(string songID)
    {
        int themeid;
        if (Configuration.instance.forceTheme >= 0)
        {
            return Configuration.instance.forceTheme;
        }
        else
        {
            if (!RemoteFilesData.instance.IsLocalSong(songID) && RemoteFilesData.instance.songList[songID].theme >= 0)
            {
                return RemoteFilesData.instance.songList[songID].theme;
            }
            else
            {
                if (!PlayerPrefs.HasKey(songID + "selected_theme"))
                {
                    int rand = Random.Range(0, instance.GetThemeArray().Length);
                    PlayerPrefs.SetInt(songID + "selected_theme", instance.GetThemeArray()[rand]);
                    return instance.GetThemeArray()[rand];
                }
                else
                {
                    themeid = PlayerPrefs.GetInt(songID + "selected_theme", PlayerPrefs.GetInt("selected_theme", 0));
                    if (instance.GetThemeArray().Contains(themeid))
                    {
                        return themeid;
                    }
                    else
                    {
                        return instance.GetThemeArray()[0];
                    }
                }
            }

        }
    }

    public void SetSelectedThemeBySong(string songID, bool isLocal = false)
    {
        int index = 0;
        int openedSong = SongUnlockCount();
        // Cycles through the shuffled order by unlock count: with 5 themes and 7 opened songs,
        // (7-1)%5 gives index 1.
        index = (openedSong - 1) % GetThemeArray().Length;

        // A local song, while no more songs are open than there are themes, takes a random index
        // from 0 up to that index.
        if (isLocal && openedSong <= GetThemeArray().Length)
        {
            index = Random.Range(0, index + 1);
        }

        PlayerPrefs.SetInt(songID + "selected_theme", GetThemeArray()[index]);
    }

    public void SetSelectedTheme(int id)
    {
        if (GetSelectedTheme(null) != id)
        {
            AnalyticHelper.ChangeTheme(id + 1);
        }
        PlayerPrefs.SetInt("selected_theme", id);
    }

    public void SetOpenSong(string id, int price, bool achievement = true)
    {
        // A song's open state is saved as the string "OPEN" under its id, the same key that
        // GetSongType reads.
        if (PlayerPrefs.GetString(id) != SONGTYPE.OPEN.ToString())
        {
            Item info = RemoteFilesData.instance.songList[id];
            if (price > 0)
            {
                TopBar.instance.UpdateDiamond(-price, Income_Type.NONE);
            }
            if (price >= 0)
            {
                AnalyticHelper.Item_Buy(Buy_Type.SONG, info.name, price, id);
            }

            PlayerPrefs.SetString(id, SONGTYPE.OPEN.ToString());
            // Raised before SetSelectedThemeBySong so the theme index uses the new count.
            PlayerPrefs.SetInt("SongUnlockCount", SongUnlockCount() + 1);

            if (achievement)
            {
                AchievementObj.CheckTypes(AchievementType.UNLOCK_SONG_5, AchievementType.UNLOCK_SONG_10, AchievementType.UNLOCK_SONG_ALL);
            }

            AppsFlyerInit.TrackLvl();
            SetSelectedThemeBySong(id, false);
        }
    }

    /// <summary>
    /// Only the first achievement flagged as a new challenge is checked. The result is true when
    /// its status is RECEIVED or UNLOCK, and false when no achievement is flagged.
    /// </summary>
    public static bool CheckNewChallenge()
    {
        int i;
        for (i = 0; i < instance.achievementList.Count; i++)
        {
            if (instance.achievementList[i].isNewChallenge())
                break;
        }
        if (i == instance.achievementList.Count) return false;
        return instance.achievementList[i].status == AchievementStatus.RECEIVED || instance.achievementList[i].status == AchievementStatus.UNLOCK;
    }

    public static SONGTYPE GetSongType(string id, string def)
    {
        string type = PlayerPrefs.GetString(id, def);
        if (type == string.Empty) type = def;
        // An empty saved string falls back to def. Enum.Parse needs an exact member name and
        // throws on anything else.
        return (SONGTYPE)System.Enum.Parse(typeof(SONGTYPE), type);
    }

    /// <summary>
    /// Forces GetThemeArray to rebuild or reload the order on its next call.
    /// </summary>
    public void ClearThemeArray()
    {
        themeArray = null;
    }

    /// <summary>
    /// Shuffles theme ids 0..totalThemes-1 once (Fisher–Yates), saves them comma-separated, and
    /// reloads them on later runs. The cache is checked against totalThemes, less the theme 4 that
    /// the event removes.
    /// </summary>
    public int[] GetThemeArray()
    {
        if (themeArray == null || themeArray.Length != Configuration.instance.totalThemes - (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NoelEvent) ? 1 : 0))
        {
            string themelist = PlayerPrefs.GetString("ThemeArray");
            // When a cached array exists but its length no longer fits, the saved list is ignored
            // and a new shuffle replaces it. The saved list is read only while the cache is null.
            if (themeArray != null)
            {
                themelist = null;
            }
            if (string.IsNullOrEmpty(themelist))
            {
                themeArray = new int[Configuration.instance.totalThemes];
                for (int i = 0; i < Configuration.instance.totalThemes; i++)
                {
                    themeArray[i] = i;
                }
                if (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NoelEvent))
                {
                    themeArray = themeArray.Except(new int[] { 4 }).ToArray();
                }
                for (int i = 0; i < themeArray.Length; i++)
                {
                    int temp = themeArray[i];
                    // The upper bound is exclusive, so each slot swaps with itself or a later one.
                    int randomIndex = Random.Range(i, themeArray.Length);
                    themeArray[i] = themeArray[randomIndex];
                    themeArray[randomIndex] = temp;
                }

                string str = string.Empty;
                for (int i = 0; i < themeArray.Length; i++)
                {
                    str += themeArray[i].ToString();
                    if (i != themeArray.Length - 1)
                    {
                        str += ",";
                    }
                }
                PlayerPrefs.SetString("ThemeArray", str);
            }
            else
            {
                // Parses the comma-separated ids written above back into the cache.
                string[] ids = (themelist).Split(',');
                themeArray = new int[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    themeArray[i] = int.Parse(ids[i]);
                }
            }
        }
        return themeArray;
    }

    public static int SongUnlockCount()
    {
        int count = PlayerPrefs.GetInt("SongUnlockCount", 0);
        // A stored 0 counts as not yet computed: open remote songs are counted and saved. When
        // none are open, the count runs again on every call.
        if (count == 0)
        {
            foreach (Item item in RemoteFilesData.instance.songList.Values)
            {
                if (GetSongType(item.path, item.type) == SONGTYPE.OPEN)
                {
                    count++;
                }
            }

            PlayerPrefs.SetInt("SongUnlockCount", count);
        }
        return count;
    }

    public static bool isVideoSongOpened(Item song)
    {
        // Only VIDEO, PUSH and HIDE songs qualify; one counts as opened once its stored type is
        // OPEN, with its catalog type as the default.
        if (song.type == SONGTYPE.VIDEO.ToString() || song.type == SONGTYPE.PUSH.ToString()|| song.type == SONGTYPE.HIDE.ToString())
            return GetSongType(song.path, song.type) == SONGTYPE.OPEN;
        return false;
    }
}
