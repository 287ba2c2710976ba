/*
 * Keeps one persistent player account that links a Facebook login to Firebase Auth, restores or
 * creates the player's cloud profile, and builds a friends leaderboard. Start initialises
 * Facebook; if a token already exists, WaitAuthInit then AuthStateChanged build the UserEntry,
 * sync scores or restore saved data, and ask the Graph API for friends. HandleLoadFriends maps
 * each Facebook id to a Firebase id, ReloadFriends then fetches each friend's profile, and
 * CompletedLoadFriend ends the chain by hiding the overlay and raising onFriendLoaded. The user
 * and friendList fields are shared by all of these steps, and GetFriendList ranks them per board.
 */
using UnityEngine;
using Firebase;
using Facebook.Unity;
using Firebase.Auth;
using System.Collections;
using System.Collections.Generic;
using Firebase.Database;
using Firebase.Extensions;

public class CoreUser : MonoBehaviour
{
    public delegate void FriendLoadedHandler();
    public delegate void LoggedHandler();

    public static CoreUser instance;
    public event FriendLoadedHandler onFriendLoaded;
    public event LoggedHandler onLogged;

    List<UserEntry> friendList = new List<UserEntry>();
    public UserEntry user;
    [HideInInspector]
    public bool loadedFriend = false;

    /// <summary>
    /// Keeps the first instance alive across scene loads and destroys any later copy, so the static
    /// instance always refers to the survivor.
    /// </summary>
    private void Awake()
    {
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

    // Use this for initialization
    void Start()
    {
        InitializeFacebook();
    }

    private void GetStats()
    {
        FirebaseSDK.instance.db.Child("Users").GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (task != null && !task.IsCanceled && !task.IsFaulted && task.Result != null && task.IsCompleted)
            {
                StartCoroutine(ParseStatsData(task.Result));
            }
        });
    }

    /// <summary>
    /// All the parsing runs before the single yield, so every matching best score is written in the
    /// first frame the coroutine runs; int.Parse throws if a stored score is not numeric.
    /// </summary>
    private IEnumerator ParseStatsData(DataSnapshot data)
    {
        string songPath;

        foreach (Item song in RemoteFilesData.instance.songList.Values)
        {
            songPath = song.path;
            if (data.Child("scores").Child(songPath).Value != null) // score is not null
            {
                CoreData.SetBestScore(int.Parse(data.Child("scores").Child(songPath).Value.ToString()), songPath); // update local Data from FireBase
            }
        }

        yield return new WaitForEndOfFrame();
    }

    public void InitializeFacebook()
    {
        FB.Init(OnInitFacebookComplete, OnFacebookHideUnity);
    }

    /// <summary>
    /// Only starts a login when Firebase Auth exists and nobody is signed in yet. The overlay shown
    /// here is hidden by a failed result, a failed Firebase sign-in, a profile load error, or the
    /// end of the friend loading.
    /// </summary>
    public void FacebookLogin()
    {
        if (FirebaseSDK.instance.auth != null && FirebaseSDK.instance.auth.CurrentUser == null)
        {
            List<string> permissions = new List<string>();
            permissions.Add("public_profile");
            permissions.Add("email");
            permissions.Add("user_friends");
            FB.LogInWithReadPermissions(permissions, FacebookLoginHandleResult);
            SceneFader.instance.ShowOverlay();
        }
    }

    protected void FacebookLoginHandleResult(IResult result)
    {
        if (FB.IsLoggedIn)
        {
            FacebookLoginFireBase(AccessToken.CurrentAccessToken.TokenString);
        }
        else
        {
            SceneFader.instance.HideOverlay();
        }
    }

    private void OnInitFacebookComplete()
    {
        // With no saved Facebook token nothing happens here, and the player has to log in through
        // FacebookLogin.
        if (AccessToken.CurrentAccessToken != null)
        {
            StartCoroutine(WaitAuthInit());
        }
    }

    IEnumerator WaitAuthInit()
    {
        // Polls every 0.2 seconds only while Firebase reports READY and Auth is still null; under
        // any other status the loop ends at once and AuthStateChanged runs, where its own null
        // checks block it.
        while (FirebaseSDK.firebaseStatus == FirebaseSDK.FirebaseStatus.READY && FirebaseSDK.instance.auth == null)
        {
            yield return new WaitForSeconds(0.2f);
        }
        AuthStateChanged();
    }

    private void OnFacebookHideUnity(bool isGameShown)
    {
    }

    private void FacebookLoginFireBase(string accessToken)
    {
        Credential credential = FacebookAuthProvider.GetCredential(accessToken);
        // Only failures are handled in this callback; a successful sign-in does nothing here.
        FirebaseSDK.instance.auth.SignInWithCredentialAsync(credential).ContinueWithOnMainThread(task =>
        {
            if (task.IsCanceled || task.IsFaulted)
            {
                SceneFader.instance.HideOverlay();
                return;
            }
        });
    }

    public void AuthStateChanged()
    {
        // The user == null guard makes the body run once until user is cleared again, for example
        // by a failed profile load.
        if (user == null && FirebaseSDK.instance.auth != null && FirebaseSDK.instance.auth.CurrentUser != null && AccessToken.CurrentAccessToken != null)
        {
            Debug.Log("AuthStateChanged");
            // The flag is stored per device. It is set to 1 before the profile read returns, so a
            // later session takes the else branch even if this read fails.
            bool isNew = PlayerPrefs.GetInt("bonus_fb_login", 0) == 0;
            Debug.Log("new UserEntry");
            user = new UserEntry(FirebaseSDK.instance.auth.CurrentUser, AccessToken.CurrentAccessToken.UserId);
            if (isNew) // mo app tu dau
            {
                Debug.Log("isNew");
                PlayerPrefs.SetInt("bonus_fb_login", 1);
                // get profile from db
                FirebaseSDK.instance.db.Child("Users").Child(user.auId).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    if (task != null && !task.IsCanceled && !task.IsFaulted && task.Result != null)
                    {
                        if (task.IsCompleted)
                        {
                            DataSnapshot data = task.Result;
                            if (data != null && data.Value != null)
                            {
                                // An existing cloud profile replaces the entry built from the auth
                                // user, and its saved game data is written back into local storage
                                // before the UI is refreshed.
                                AnalyticHelper.FacebookLogin(LOGIN_TYPE.Existing_User);
                                Debug.Log("new UserEntry");
                                user = new UserEntry(data);
                                Debug.Log("RestoreGameData");
                                user.RestoreGameData(); // luu player prefs
                                                        // user đã tồn tại trên Data
                                ReloadUI();
                            }
                            else
                            {
                                // No cloud profile yet: local scores are uploaded, a creation time
                                // is stamped, the entry is backed up, and the first-login diamond
                                // reward is granted.
                                AnalyticHelper.FacebookLogin(LOGIN_TYPE.New_User);
                                // neu chua ton tai data nguoi dung -> tao du lieu moi
                                StartCoroutine(UpdateMyScores());
                                user.createdDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                Debug.Log("user.Backup");
                                user.Backup();
                                // cho thuong point
                                TopBar.instance.UpdateDiamond(RemoteCfg.GetInt(RemoteCfg.Key.Diamond_LOGIN_1ST), Income_Type.ACHIEVEMENT);

                            }
                            Debug.Log("FB.API friends");
                            FB.API("/me/friends", HttpMethod.GET, HandleLoadFriends);
                        }
                    }
                    else
                    {
                        user = null;
                        SceneFader.instance.HideOverlay();
                        Util.ShowMessage("Can't load the user. Please restart the game!");
                    }
                });
            }
            else
            {
                Debug.Log("UpdateMyScores");
                StartCoroutine(UpdateMyScores());
                Debug.Log("FB.API friends 2");
                FB.API("/me/friends", HttpMethod.GET, HandleLoadFriends);
            }
            // onLogged fires right after the profile read is started, so on the first-login path
            // subscribers run before that read has returned.
            if (onLogged != null)
            {
                onLogged();
            }
        }
    }

    void ReloadUI()
    {
        if (SongList.instance != null)
        {
            SongList.instance.ReloadSongs();
        }
        TopBar.instance.diamiondText.text = CoreData.instance.GetDiamonds().ToString();
    }

    /// <summary>
    /// Uploads only OPEN songs with a best score above zero, keyed by board id, and adds a Total
    /// entry that sums them. Example: best scores 100, 250 and 0 give two board entries and Total
    /// 350. Nothing is saved while the song list is empty.
    /// </summary>
    IEnumerator UpdateMyScores()
    {
        if (RemoteFilesData.instance.songList.Count > 0)
        {
            user.scores = new Dictionary<string, int>();
            int total = 0;
            foreach (Item song in RemoteFilesData.instance.songList.Values)
            {
                SONGTYPE type = CoreData.GetSongType(song.path, song.type);
                if (type == SONGTYPE.OPEN) // Voi cac bai OPEN moi up diem
                {
                    int score = CoreData.GetBestScore(song.path);
                    if (score > 0)
                    {
                        user.scores[Util.SongToBoardId(song.path)] = score;
                        total += score;
                    }
                }
            }
            user.scores["Total"] = total;
            user.SaveProfiles();
        }
        yield return 0;
    }

    private void HandleLoadFriends(IGraphResult result)
    {
        Debug.Log("HandleLoadFriends");
        if (string.IsNullOrEmpty(result.Error))
        {
            friendList = new List<UserEntry>();
            // Throws if the Graph result has no data list; an empty list finishes the loading at
            // once so the overlay does not stay up.
            IDictionary<string, object> resultDict = result.ResultDictionary;
            List<object> friends = (List<object>)resultDict["data"];
            if (friends.Count == 0)
            {
                CompletedLoadFriend();
                return;
            }
            int count = 0;
            foreach (object obj in friends)
            {
                Dictionary<string, object> map = (Dictionary<string, object>)obj;
                // Each friend's Facebook id is looked up under Links to find their Firebase id.
                // Friends with no entry there are left out of friendList.
                FirebaseSDK.instance.db.Child("Links").Child(map["id"].ToString()).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    // The callbacks run on the main thread, so the shared counter needs no
                    // locking; the last reply, whether it succeeded or failed, starts
                    // ReloadFriends.
                    count++;
                    Debug.Log("HandleLoadFriends FirebaseSDK.instance.db.Child");
                    if (task != null && !task.IsCanceled && !task.IsFaulted && task.Result != null)
                    {
                        if (task.IsCompleted)
                        {
                            DataSnapshot data = task.Result;
                            if (data != null && data.Value != null)
                            {
                                UserEntry friend = new UserEntry()
                                {
                                    fbId = data.Key,
                                    auId = data.Value.ToString()
                                };
                                friendList.Add(friend);
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("HandleLoadFriends Error");
                    }
                    if (count == friends.Count)
                    {
                        Debug.Log("HandleLoadFriends ReloadFriends");
                        ReloadFriends(true);
                    }
                });
            }
        }
        else
        {
            Debug.Log("HandleLoadFriends Error:" + result.Error);
            CompletedLoadFriend();
        }
    }

    /// <summary>
    /// Without force this does nothing until a first load has completed. The counter is checked
    /// against friendList.Count, so every profile fetch has to return before CompletedLoadFriend
    /// runs.
    /// </summary>
    public void ReloadFriends(bool force = false)
    {
        if (loadedFriend || force)
        {
            int count = 0;
            if (friendList.Count > 0)
            {
                foreach (UserEntry friend in friendList)
                {
                    FirebaseSDK.instance.db.Child("Users").Child(friend.auId).GetValueAsync().ContinueWithOnMainThread(task =>
                    {
                        count++;
                        if (task != null && !task.IsCanceled && !task.IsFaulted && task.Result != null && task.IsCompleted)
                        {
                            DataSnapshot data = task.Result;
                            if (data.Value != null)
                            {
                                friend.Bind(data);
                            }
                        }
                        if (count == friendList.Count)
                        {
                            CompletedLoadFriend();
                        }
                    });
                }
            }
            else
            {
                CompletedLoadFriend();
            }
        }
    }

    /// <summary>
    /// Ends every friend-loading path, including errors and empty lists, so the overlay is always
    /// hidden and listeners are told even when there are no friends.
    /// </summary>
    public void CompletedLoadFriend()
    {
        SceneFader.instance.HideOverlay();
        loadedFriend = true;
        if (onFriendLoaded != null)
        {
            onFriendLoaded();
        }
        if (LeaderBoardUI.instance != null)
        {
            LeaderBoardUI.instance.FriendLoadedTrigger();
        }
    }

    /// <summary>
    /// The best score is always stored locally; it is sent to the cloud only for a logged-in player
    /// and a song that is not local, together with the locally stored Total.
    /// </summary>
    public void ReportScore(int score, string songID)
    {
        CoreData.SetBestScore(score, songID);
        if (user != null && !RemoteFilesData.instance.IsLocalSong(songID))
        {
            user.SaveScores(Util.SongToBoardId(songID), score, CoreData.GetBestScore("Total"));
        }
    }


    /// <summary>
    /// Only entries holding a score for this board are ranked, sorted highest first and given
    /// 1-based ranks that are written into each entry. Example: scores 500, 800 and 300 get ranks
    /// 2, 1 and 3. List.Sort is not stable, so the order of equal scores is not fixed.
    /// </summary>
    public List<UserEntry> GetFriendList(string boardId)
    {
        List<UserEntry> rankedEntries = new List<UserEntry>();
        if (user != null && user.scores != null && user.scores.ContainsKey(boardId))
        {
            rankedEntries.Add(user);
        }
        for (int i = 0; i < friendList.Count; i++)
        {
            if (friendList[i].scores != null && friendList[i].scores.ContainsKey(boardId))
            {
                rankedEntries.Add(friendList[i]);
            }
        }
        rankedEntries.Sort((x, y) => -1 * x.scores[boardId].CompareTo(y.scores[boardId]));
        for (int i = 0; i < rankedEntries.Count; i++)
        {
            rankedEntries[i].ranks[boardId] = i + 1;
        }
        return rankedEntries;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Pausing is the point where both local prefs and the cloud backup are written; quitting
        // below only saves the prefs.
        if (pauseStatus)
        {
            PlayerPrefs.Save();
            if (user != null)
            {
                user.Backup();
            }
        }
    }

    void OnApplicationQuit()
    {
        PlayerPrefs.Save();
    }
}
