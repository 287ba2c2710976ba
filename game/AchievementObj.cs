using System;
using UnityEngine;

/// <summary>
/// Achievement ids; the name is also the localization key and the PlayerPrefs key suffix. NONE
/// marks an unset object.
/// </summary>
public enum AchievementType
{
    NONE,
    SCORE_100,
    SCORE_250,
    SCORE_500,
    SCORE_1000,
    HIGHEST_SCORE,
    STARS_1,
    STARS_10,
    STARS_ALL,
    RETRY_50,
    RETRY_100,
    REVIVE_20,
    REVIVE_50,
    PERFECT_10,
    UNLOCK_BALL_5,
    UNLOCK_BALL_10,
    UNLOCK_BALL_ALL,
    UNLOCK_SONG_5,
    UNLOCK_SONG_10,
    UNLOCK_SONG_ALL,
    UNLOCK_THEME_2,
    UNLOCK_THEME_ALL,
    LOGIN_1ST,
    FB_SHARE,
    TWITTER_SHARE
}

public enum AchievementStatus
{
    LOCK,
    UNLOCK,
    RECEIVED
}

/// <summary>
/// One achievement: progress computed from what the game keeps, its diamond reward from the
/// Diamond_TYPE setting, and its status saved under PRE_STATUS + type.
/// </summary>
[Serializable]
public class AchievementObj
{
    public const string PRE_STATUS = "achievement_";
    /// <summary>
    /// Unlocking this many songs (Unlock_NewChallenge) opens the new-challenge grid modes.
    /// </summary>
    public const AchievementType NEW_CHALLENGE = AchievementType.UNLOCK_SONG_5;

    public AchievementType type;
    public AchievementStatus status;
    public int current;
    public int value;
    public int diamond;
    public Sprite icon;

    /// <summary>
    /// Re-checks every listed achievement after the play or unlock that can move it.
    /// </summary>
    public static void CheckTypes(params AchievementType[] types)
    {
        foreach (AchievementObj obj in CoreData.instance.achievementList)
        {
            if (Array.IndexOf(types, obj.type) >= 0)
            {
                obj.UpdateStatus(false);
            }
        }
    }

    public bool isNewChallenge()
    {
        return type == NEW_CHALLENGE;
    }

    public void UpdateDiamondFromRemote()
    {
        RemoteCfg.Key key;
        if (Enum.TryParse("Diamond_" + type, out key))
        {
            diamond = RemoteCfg.GetInt(key);
        }
    }

    public void SetStatus(AchievementStatus status)
    {
        this.status = status;
        PlayerPrefs.SetInt(PRE_STATUS + type, (int)status);
    }

    /// <summary>
    /// Reads the saved status and the progress; a locked one that reaches its value unlocks, and
    /// unless silent (as on load) the popup announces it.
    /// </summary>
    public void UpdateStatus(bool silent)
    {
        status = (AchievementStatus)PlayerPrefs.GetInt(PRE_STATUS + type, 0);
        value = GetValue();
        current = Math.Min(GetProgress(), value);
        if (status == AchievementStatus.LOCK && value > 0 && current >= value)
        {
            SetStatus(AchievementStatus.UNLOCK);
            if (!silent && !isNewChallenge())
            {
                GameObject popup = Util.ShowPopUp("AchievementPopUp");
                if (popup != null)
                {
                    popup.GetComponent<AchievementPopUp>().SetObj(this);
                }
            }
        }
    }

    int GetValue()
    {
        switch (type)
        {
            case AchievementType.HIGHEST_SCORE:
                return 1;
            case AchievementType.STARS_ALL:
                return 3 * RemoteFilesData.instance.songList.Count;
            case AchievementType.UNLOCK_BALL_ALL:
                return CoreData.instance.ballGradient.Length;
            case AchievementType.UNLOCK_SONG_ALL:
                return RemoteFilesData.instance.songList.Count;
            case AchievementType.UNLOCK_THEME_ALL:
                return Configuration.instance.totalThemes;
            case AchievementType.LOGIN_1ST:
            case AchievementType.FB_SHARE:
            case AchievementType.TWITTER_SHARE:
                // Tasks rather than counted goals.
                return 0;
        }
        if (isNewChallenge())
        {
            return RemoteCfg.GetInt(RemoteCfg.Key.Unlock_NewChallenge);
        }
        // The goal is the number in the name, e.g. SCORE_250 or RETRY_50.
        string name = type.ToString();
        return int.Parse(name.Substring(name.LastIndexOf('_') + 1));
    }

    int GetProgress()
    {
        string name = type.ToString();
        if (name.StartsWith("SCORE_"))
        {
            int best = 0;
            foreach (string id in RemoteFilesData.instance.songList.Keys)
            {
                best = Math.Max(best, CoreData.GetBestScore(id));
            }
            return best;
        }
        if (name.StartsWith("STARS_"))
        {
            int stars = 0;
            foreach (string id in RemoteFilesData.instance.songList.Keys)
            {
                stars += CoreData.GetBestStars(id);
            }
            return stars;
        }
        if (name.StartsWith("UNLOCK_BALL_"))
        {
            return CountOpen(CoreData.instance.ballGradient.Length, CoreData.IsOpenBall);
        }
        if (name.StartsWith("UNLOCK_SONG_"))
        {
            return CoreData.SongUnlockCount();
        }
        if (name.StartsWith("UNLOCK_THEME_"))
        {
            return CountOpen(Configuration.instance.totalThemes, CoreData.IsOpenTheme);
        }
        switch (type)
        {
            case AchievementType.HIGHEST_SCORE:
                return PlayerPrefs.GetInt("istop1", 0);
            case AchievementType.RETRY_50:
            case AchievementType.RETRY_100:
                return PlayerPrefs.GetInt("retry", 0);
            case AchievementType.REVIVE_20:
            case AchievementType.REVIVE_50:
                return PlayerPrefs.GetInt("revive", 0);
            case AchievementType.PERFECT_10:
                return PlayerPrefs.GetInt("perfect_count", 0);
        }
        return 0;
    }

    static int CountOpen(int total, Func<int, bool> isOpen)
    {
        int count = 0;
        for (int i = 0; i < total; i++)
        {
            if (isOpen(i))
            {
                count++;
            }
        }
        return count;
    }
}
