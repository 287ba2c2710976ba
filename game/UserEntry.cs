/*
 * Holds one player's profile and scores and mirrors them to the Firebase Realtime Database. The
 * profile lives under /Users/{auId}, each board's score under /LeaderBoards/{board}/{auId}, and a
 * Facebook id maps to the user under /Links. Constructors build an entry from a leaderboard row, a
 * signed-in auth user, or a profile snapshot via Bind. SaveProfiles, SaveScores and Backup each
 * write several paths in one UpdateChildrenAsync call without awaiting it. RestoreGameData writes
 * the stored JSON and the scores back into PlayerPrefs.
 */
using UnityEngine;
using Firebase.Database;
using Facebook.Unity;
using System;
using Facebook.MiniJSON;
using System.Collections.Generic;

public class UserEntry
{
    //profiles
    public string auId;
    public string fbId;
    public string name;
    public string photoUrl;
    public string gameData;
    public string createdDate;
    public string lastDate;
    public string lang;
    public string version;
    //scores
    public Dictionary<string,int> scores = new Dictionary<string, int>();
    public Dictionary<string, long> ranks = new Dictionary<string,long>();
    /// <summary>
    /// Profile path used as the prefix of every profile write, so it must be set before saving.
    /// </summary>
    public string profileKey;
    public UserEntry()
    {
    }
    /// <summary>
    /// Leaderboard row: the snapshot key is the user id and its value is the score on boardid.
    /// </summary>
    public UserEntry(DataSnapshot snapshot,string boardid,long rank)
    {
        auId = snapshot.Key;
        ranks[boardid] = rank;
        // int.Parse throws on a non-numeric value, and the exception reaches the caller.
        scores[boardid] = int.Parse(snapshot.Value.ToString());
    }
    /// <summary>
    /// The photo URL is built from the Facebook id, and an open leaderboard screen shows it at
    /// once.
    /// </summary>
    public UserEntry(Firebase.Auth.FirebaseUser user,string fbId)
    {
        auId = user.UserId;
        this.fbId = fbId;
        name = user.DisplayName;
        profileKey = "/Users/" + auId;
        photoUrl = "https://graph.facebook.com/" + fbId + "/picture?type=large";
        Debug.Log("LeaderBoardUI.instance");
        if (LeaderBoardUI.instance != null)
        {
            LeaderBoardUI.instance.SetProfilePhoto(photoUrl);
        }
    }
    public UserEntry(DataSnapshot snapshot)
    {
        Bind(snapshot);
    }
    public void Bind(DataSnapshot snapshot)
    {
        // A snapshot without a value leaves every field unchanged; each child is copied only when
        // present.
        if (snapshot.Value != null)
        {
            auId = snapshot.Key;
            profileKey = "/Users/" + auId;
            if (snapshot.Child("fbId").Value != null)
            {
                fbId = snapshot.Child("fbId").Value.ToString();
                photoUrl = "https://graph.facebook.com/" + fbId + "/picture?type=normal";
            }
            if (snapshot.Child("name").Value != null)
                name = snapshot.Child("name").Value.ToString();
            if (snapshot.Child("score").Value != null)
            {
                // Entries that fail to parse are skipped one at a time, so one bad board value
                // does not drop the rest.
                Dictionary<string, System.Object> scoreData = (Dictionary<string, System.Object>)snapshot.Child("score").Value;
                foreach (KeyValuePair<string, System.Object> pair in scoreData)
                {
                    try { scores[pair.Key] = int.Parse(pair.Value.ToString()); }
                    catch { }
                }
            }
            if (snapshot.Child("gameData").Value != null)
            {
                gameData = snapshot.Child("gameData").Value.ToString();
            }
            if (snapshot.Child("lastDate").Value != null)
            {
                lastDate = snapshot.Child("lastDate").Value.ToString();
            }
            if (snapshot.Child("createdDate").Value != null)
            {
                createdDate = snapshot.Child("createdDate").Value.ToString();
            }
            if (snapshot.Child("lang").Value != null)
            {
                lang = snapshot.Child("lang").Value.ToString();
            }
            if (snapshot.Child("version").Value != null)
            {
                version = snapshot.Child("version").Value.ToString();
            }
        }
    }
    //save profiles
    public void SaveProfiles()
    {
        try
        {
            if (auId != null)
            {
                Dictionary<string, System.Object> childUpdates = new Dictionary<string, System.Object>();
                // Keys are absolute paths from the root, so one update writes the profile, the
                // Facebook link and the leaderboard rows together.
                childUpdates[profileKey + "/name"] = name;
                if (fbId != null)
                {
                    childUpdates[profileKey + "/fbId"] = fbId;
                    childUpdates["/Links/" + fbId] = auId;
                }
                if (scores != null)
                {
                    Dictionary<string, System.Object> score = new Dictionary<string, System.Object>();
                    foreach (KeyValuePair<string, int> item in scores)
                    {
                        score[item.Key] = item.Value;
                        // Each score is written twice: inside the profile's score map and as the
                        // user's row on that board.
                        childUpdates["/LeaderBoards/" + item.Key + "/" + auId] = item.Value;
                    }
                    childUpdates[profileKey + "/score"] = score;
                }
                FirebaseSDK.instance.db.UpdateChildrenAsync(childUpdates);
            }
        }catch(Exception e)
        {
            Debug.Log("SaveProfiles Error: "+e.ToString());
        }
    }
    public void Delete()
    {
        if (auId != null)
        {
            FirebaseSDK.instance.db.Child(profileKey).RemoveValueAsync();
            // Removes the profile, the Total row and the row on each song board in the current
            // song list.
            FirebaseSDK.instance.db.Child("/LeaderBoards/Total/" + auId).RemoveValueAsync();
            foreach (Item item in RemoteFilesData.instance.songList.Values)
            {
                FirebaseSDK.instance.db.Child("/LeaderBoards/" + Util.SongToBoardId(item.path) + "/" + auId).RemoveValueAsync();
            }
        }
    }
    public void SaveScores(string boardId, int score,int total)
    {
        try
        {
            // The local map is updated first so later saves and ranks see the new values; ranks
            // are then refreshed for the song board and for Total.
            scores[boardId] = score;
            scores["Total"] = total;
            Dictionary<string, System.Object> childUpdates = new Dictionary<string, System.Object>();
            childUpdates["/LeaderBoards/" + boardId + "/" + auId] = score;
            childUpdates["/LeaderBoards/Total/" + auId] = total;
            childUpdates[profileKey + "/score/" + boardId] = score;
            childUpdates[profileKey + "/score/Total"] = total;
            FirebaseSDK.instance.db.UpdateChildrenAsync(childUpdates);
            SetMyRank(boardId);
            SetMyRank("Total");
        }
        catch (Exception e)
        {
            Debug.Log("SaveScores Error: " + e.ToString());
        }
    }
    //save game data
    public void Backup()
    {
        Dictionary<string, System.Object> childUpdates = new Dictionary<string, System.Object>();
        childUpdates[profileKey + "/gameData"] = GetGameData();
        childUpdates[profileKey + "/lang"] = Configuration.GetLanguageID();
        // lastDate uses the device's local time.
        childUpdates[profileKey + "/lastDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        childUpdates[profileKey + "/version"] = Application.version;
        // createdDate is sent once and then cleared, so later backups leave the stored value
        // alone.
        if (createdDate!=null)
        {
            childUpdates[profileKey + "/createdDate"] = createdDate;
            createdDate = null;
        }
        FirebaseSDK.instance.db.UpdateChildrenAsync(childUpdates);
    }
    public long GetMyRank(string boardID)
    {
        // A missing or zero rank triggers a friend-list load through CoreUser; the method returns
        // whatever is cached at that moment, or 0 when nothing is.
        if (!ranks.ContainsKey(boardID) || ranks[boardID] == 0)
        {
            SetMyRank(boardID);
        }
        if (ranks.ContainsKey(boardID))
        {
            return ranks[boardID];
        }
        return 0;
    }
    public void SetMyRank(string boardID)
    {
        CoreUser.instance.GetFriendList(boardID);
    }
    private string GetGameData()
    {
        Dictionary<string,System.Object> gameDataNew = new Dictionary<string,System.Object>();
        // Collects progress keys from PlayerPrefs into one map, which is serialized to JSON for
        // the gameData child.
        gameDataNew["noads"] = PlayerPrefs.GetInt("noads");
        gameDataNew["bonus_fb_login"] = PlayerPrefs.GetInt("bonus_fb_login");
        gameDataNew["bonus_sharing"] = PlayerPrefs.GetInt("bonus_sharing");
        gameDataNew["diamonds"] = PlayerPrefs.GetInt("diamonds");
        gameDataNew["themes"] = PlayerPrefs.GetString("themes");
        gameDataNew["selected_theme"] = PlayerPrefs.GetInt("selected_theme");
        gameDataNew["balls"] = PlayerPrefs.GetString("balls");
        gameDataNew["selected_ball"] = PlayerPrefs.GetInt("selected_ball");
        gameDataNew["RateLater"] = PlayerPrefs.GetInt("RateLater", 0);
        gameDataNew["dailygift_number"] = PlayerPrefs.GetInt("dailygift_number");
        gameDataNew["dailygift_date"] = PlayerPrefs.GetString("dailygift_date");

        gameDataNew["retry"] = PlayerPrefs.GetInt("retry");
        gameDataNew["revive"] = PlayerPrefs.GetInt("revive");
        gameDataNew["istop1"] = PlayerPrefs.GetInt("istop1");
        gameDataNew["perfect_count"] = PlayerPrefs.GetInt("perfect_count");
        foreach (Item item in RemoteFilesData.instance.songList.Values)
        {
            // For each open song, stores its theme and stars, and stores its unlock string only
            // when no score exists for its board, because restore reopens scored songs from the
            // scores.
            if(CoreData.GetSongType(item.path, item.type) == SONGTYPE.OPEN){
                gameDataNew["selected_theme" + item.path] = CoreData.GetSelectedTheme(item.path);
                gameDataNew["beststars" + item.path] = PlayerPrefs.GetInt("beststars" + item.path);
                if (!this.scores.ContainsKey(Util.SongToBoardId(item.path)))
                {
                    gameDataNew[item.path] = PlayerPrefs.GetString(item.path);
                }
            }
        }
        foreach (AchievementObj achivementObj in CoreData.instance.achievementList)
        {
            // Only received achievements are stored; restore clears every achievement key first,
            // so the others come back unset.
            if (achivementObj.status == AchievementStatus.RECEIVED)
            {
                gameDataNew[AchievementObj.PRE_STATUS + achivementObj.type.ToString()] = PlayerPrefs.GetInt(AchievementObj.PRE_STATUS + achivementObj.type.ToString(), 0);
            }
        }
        return Facebook.Unity.Utilities.ToJson(gameDataNew);
    }
    //restore data
    public void RestoreGameData()
    {
        try {
            if (gameData != null)
            {
                Debug.Log("RestoreGameData decodeData");
                var gameDataNew = Json.Deserialize(this.gameData);
                if(gameDataNew!=null)
                {

                    //restore scores
                    Debug.Log("RestoreGameData Scores");
                    // Local per-song progress is wiped and rebuilt from the server scores: each
                    // board with a score becomes an open song with that best score.
                    PlayerPrefs.SetInt("opened_song_total", 0);
                    if (scores!=null)
                    {
                        foreach (Item song in RemoteFilesData.instance.songList.Values)
                        {
                            PlayerPrefs.DeleteKey("bestscore" + song.path);
                            PlayerPrefs.DeleteKey("beststars" + song.path);
                            PlayerPrefs.DeleteKey(song.path);
                        }
                        foreach (KeyValuePair<string,int> pair in scores)
                        {
                            PlayerPrefs.SetInt("bestscore" + Util.BoardToSongId(pair.Key), pair.Value);
                            PlayerPrefs.SetString(Util.BoardToSongId(pair.Key), SONGTYPE.OPEN.ToString());
                        }
                    }
                    Debug.Log("RestoreGameData AchievementObj");
                    //clear achievement data for update
                    foreach (AchievementObj achivementObj in CoreData.instance.achievementList)
                    {
                        PlayerPrefs.DeleteKey(AchievementObj.PRE_STATUS + achivementObj.type.ToString());
                    }

                    Debug.Log("RestoreGameData gameDataNew");
                    
                    // Values are routed by key. Diamonds go through SetDiamonds and the listed
                    // counters are stored as ints. Keys containing beststars, bestscore, the
                    // achievement prefix or selected_theme are also ints; everything else is
                    // stored as a string.
                    foreach (KeyValuePair<string,object> pair in (Dictionary<string, System.Object>)gameDataNew)
                    {
                        switch (pair.Key)
                        {
                            case "diamonds":
                                int diamonds = 0;
                                if (int.TryParse(pair.Value.ToString(), out diamonds))
                                {
                                    CoreData.instance.SetDiamonds(diamonds);
                                }
                                break;
                            case "noads":
                            case "bonus_fb_login":
                            case "bonus_sharing":
                            case "selected_theme":
                            case "selected_ball":
                            case "dailygift_number":
                            case "RateLater":
                            case "retry":
                            case "revive":
                            case "istop1":
                            case "perfect_count":
                                DataUpdate_Int(pair);
                                break;
                            default:
                                if(!pair.Key.Contains("beststars") && !pair.Key.Contains("bestscore") && !pair.Key.Contains(AchievementObj.PRE_STATUS) && !pair.Key.Contains("selected_theme"))
                                {
                                    PlayerPrefs.SetString(pair.Key, pair.Value.ToString());
                                }else
                                {
                                    DataUpdate_Int(pair);
                                }
                                break;
                        }
                    }

                }
                Debug.Log("RestoreGameData UpdateAchievement");
                CoreData.instance.UpdateAchievement();
                //set has backup
                PlayerPrefs.SetInt("bonus_fb_login", 1);
                PlayerPrefs.Save();
                Debug.Log("RestoreGameData End");
            }
        }catch(Exception e)
        {
            Debug.Log("RestoreGameData Error: " + e.ToString());
        }
    }
    private void DataUpdate_Int(KeyValuePair<string, object> pair)
    {
        int value = 0;
        // Values that are not integers are skipped, leaving the existing key untouched.
        if (int.TryParse(pair.Value.ToString(),out value))
        {
            PlayerPrefs.SetInt(pair.Key, value);
        }
    }
}
