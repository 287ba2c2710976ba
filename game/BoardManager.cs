/*
 * Leaderboard popup for one board, either the overall "Total" board or a song's board, with a
 * friends tab and a global tab. SetupBoard sets the board and the player's score, and Start reads
 * boardID to set the title. Start then opens the friends tab for a logged-in user and the global
 * tab otherwise. Friends come from CoreUser through the onFriendLoaded event. The global tab
 * queries LeaderBoards/<boardID> in Firebase, then fetches each listed user's record from Users
 * before drawing. InsertEntries rebuilds the rows, and the activedGlobal flag makes it drop
 * results for whichever tab is not showing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Unity;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class BoardManager : PopupUI
{
    public Sprite bgMe;

    public Sprite bgDefault;

    public Sprite avatarDefault;

    public Sprite rankBgDefault;

    public Sprite total_rank1;

    public Sprite total_rank2;

    public Sprite total_rank3;

    public Sprite song_rank1;

    public Sprite song_rank2;

    public Sprite song_rank3;

    public Text titleText;

    public Text tab1Text;

    public Text tab2Text;

    public RectTransform container;

    public GameObject activeTab;

    /// <summary>
    /// Template row: InsertEntry clones it under the same parent and offsets each clone from the
    /// template's own position.
    /// </summary>
    public BoardItem boardItem;

    /// <summary>
    /// Pinned row for the player, shown only when the player has no row in the drawn list.
    /// </summary>
    public BoardItem boardItemMe;

    public GameObject friendButton;

    /// <summary>
    /// "Total" selects the overall board; any other value is mapped to a song by
    /// Util.BoardToSongId, and it also keys each entry's ranks and scores.
    /// </summary>
    private string boardID;

    /// <summary>
    /// Rows of the current list; InsertEntries destroys and clears them before every rebuild.
    /// </summary>
    private List<BoardItem> boardItems = new List<BoardItem>();

    private int myScore;

    /// <summary>
    /// Count of board scores at or above myScore, set by OnGlobalEntriesLoaded; shown on the pinned
    /// row and checked for the top-1 achievement.
    /// </summary>
    private long myRank;

    /// <summary>
    /// Running vertical offset for the next row, in the container's units.
    /// </summary>
    private float positionY;

    private int currentEntry;

    private List<UserEntry> globalList;

    private List<UserEntry> friendList;

    /// <summary>
    /// The global tab loads at most limit * 2 entries, which is 20 with this value.
    /// </summary>
    private int limit = 10;

    /// <summary>
    /// Global rows with a rank of this value or more are set up with isMax false; friend rows
    /// always get true.
    /// </summary>
    public static int maximumRankLoaded = 999;

    public static BoardManager instance;

    public GameObject loading;

    public GameObject facebookLogin;

    public GameObject globalButton;

    private void Awake()
    {
        instance = this;
        SubscribeHandlers();
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.LEADERBOARD);
        Util.UpdateBannerContent(transform);
    }

    private void Start()
    {
        if (boardID == "Total")
        {
            titleText.text = LocalizationManager.instance.GetLocalizedValue("LEADERBOARD");
        }
        else
        {
            titleText.text = RemoteFilesData.instance.songList[Util.BoardToSongId(boardID)].name;
        }
        if (CoreUser.instance.user != null)
        {
            ShowFriendsBoard();
        }
        else
        {
            ShowGlobalBoard();
        }
    }

    CoreUser.FriendLoadedHandler friendloadedHandler;

    CoreUser.LoggedHandler loggedHandler;

    void SubscribeHandlers()
    {
        // The handlers are kept in fields so OnDestroy removes the same delegates that were added
        // here.
        friendloadedHandler = new CoreUser.FriendLoadedHandler(FriendLoaded);
        loggedHandler = new CoreUser.LoggedHandler(UserLogged);
        CoreUser.instance.onFriendLoaded += friendloadedHandler;
        CoreUser.instance.onLogged += loggedHandler;
    }

    private void InsertEntries(List<UserEntry> entries, bool isGlobal = false)
    {
        container.anchoredPosition = Vector2.zero;
        if (isGlobal)
        {
            // A global result that arrives while the friends tab is showing is not drawn; it stays
            // cached in globalList for when that tab is shown.
            if (!activedGlobal)
            {
                return;
            }
            // Sorts in place by the rank for this board, so the cached globalList itself is
            // reordered with rank 1 first.
            entries.Sort((UserEntry x, UserEntry y) => x.ranks[boardID].CompareTo(y.ranks[boardID]));
        }
        else if (activedGlobal)
        {
            // Likewise, a friends result is dropped while the global tab is showing.
            return;
        }
        for (int i = 0; i < boardItems.Count; i++)
        {
            Destroy(boardItems[i].gameObject);
        }
        boardItems.Clear();
        loading.SetActive(false);
        currentEntry = 0;
        positionY = 0f;
        // Rows are laid out only while the popup is active; the old rows are cleared either way.
        if (base.gameObject.activeSelf)
        {
            // showPinnedRow means the player has no row of their own in the list and needs the pinned
            // boardItemMe row.
            bool showPinnedRow = true;
            long rank = myRank;
            if (CoreUser.instance.user != null)
            {
                // Searches for the player's own auId; a match supplies the rank and removes the
                // need for the pinned row.
                for (int j = 0; j < entries.Count; j++)
                {
                    if (entries[j].auId == CoreUser.instance.user.auId)
                    {
                        rank = entries[j].ranks[boardID];
                        showPinnedRow = false;
                    }
                }
            }
            else
            {
                // Without a user, rows start 180 below the top and no pinned row is shown.
                positionY += 180f;
                showPinnedRow = false;
            }
            if (showPinnedRow)
            {
                positionY += 50f;
            }
            for (int k = 0; k < entries.Count; k++)
            {
                InsertEntry(entries[k], !isGlobal || entries[k].ranks[boardID] < maximumRankLoaded);
            }
            // Content height is rows plus top offset plus 150 for the bottom; e.g. 20 rows with
            // showPinnedRow set: 50 + 20*105 + 150 = 2300.
            container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, positionY + 150f);
            if (showPinnedRow)
            {
                boardItemMe.gameObject.SetActive(true);
                // Runs only when a user exists, since showPinnedRow stays true only on the logged-in
                // branch.
                boardItemMe.SetupMe(rank, myScore, CoreUser.instance.user.photoUrl);
                // This is added after the container size was set, so it does not change the
                // content height.
                positionY += 150f;
            }
            else
            {
                boardItemMe.gameObject.SetActive(false);
            }
            // myRank comes from the last OnGlobalEntriesLoaded, not from a drawn entry, so only a
            // player whose score no other stored score matches or beats saves istop1 and triggers
            // the highest-score achievement check.
            if (CoreUser.instance.user != null && isGlobal && myRank == 1)
            {
                PlayerPrefs.SetInt("istop1", 1);
                AchievementObj.CheckTypes(new AchievementType[1] { AchievementType.HIGHEST_SCORE });
            }
        }
    }

    private void InsertEntry(UserEntry entry, bool isMax)
    {
        // boardItems is emptied before each rebuild, so a new row is cloned for every entry.
        if (currentEntry >= boardItems.Count)
        {
            GameObject rowObject = Instantiate(boardItem.gameObject);
            boardItems.Add(rowObject.GetComponent<BoardItem>());
            // worldPositionStays false keeps the template's local layout, so the clone starts at
            // the template's anchored position.
            rowObject.transform.SetParent(boardItem.transform.parent, worldPositionStays: false);
        }
        boardItems[currentEntry].gameObject.SetActive(value: true);
        boardItems[currentEntry].Setup(entry, boardID, isMax);
        // Shifts the clone down by the running offset; with a pinned row, the first row sits 50
        // below the template and the second sits 155 below it.
        boardItems[currentEntry].GetComponent<RectTransform>().anchoredPosition += Vector2.down * positionY;
        positionY += 105f;
        currentEntry++;
    }

    public void ShowFriendsBoard()
    {
        friendButton.SetActive(value: true);
        globalButton.SetActive(value: false);
        ShowLeaderBoard();
    }

    public void ShowGlobalBoard()
    {
        friendButton.SetActive(value: false);
        globalButton.SetActive(value: true);
        ShowLeaderBoard(isGlobal: true);
    }

    public void FacebookLogin_Click()
    {
        SoundManager.instance.PlayGameButton();
        CoreUser.instance.FacebookLogin();
    }

    public void SetupBoard(string boardID, int myScore)
    {
        container.anchoredPosition = Vector2.zero;
        base.gameObject.SetActive(value: true);
        // Cached lists and loading flags are reset only for a new board or when nothing global is
        // cached; otherwise the stored myScore and lists are kept and the myScore argument is
        // ignored.
        if (this.boardID != boardID || globalList == null)
        {
            this.boardID = boardID;
            this.myScore = myScore;
            globalList = null;
            friendList = null;
            isLoadingFriend = false;
            isLoadingGlobal = false;
        }
    }

    /// <summary>
    /// Shows the chosen tab, loading it on first view. Friends come from CoreUser once they have
    /// loaded; the global tab reads the scores at or above the player's (OnGlobalEntriesLoaded),
    /// or the top scores when the player has none (OnRemainingEntriesLoaded).
    /// </summary>
    private void ShowLeaderBoard(bool isGlobal = false)
    {
        // Set before any load so InsertEntries can discard results that belong to the other tab.
        activedGlobal = isGlobal;
        // The Facebook login prompt shows only on the friends tab when no user is logged in.
        facebookLogin.SetActive(!isGlobal && CoreUser.instance.user == null);
        if (isGlobal)
        {
            // A cached list that is not being refilled is redrawn without a new query.
            if (globalList != null && !isLoadingGlobal)
            {
                InsertEntries(globalList, isGlobal: true);
            }
            else if (!isLoadingGlobal)
            {
                // A new load starts only when none is running; a load already in flight draws the
                // list itself when it finishes.
                isLoadingGlobal = true;
                loading.SetActive(true);
                // The query callbacks append to this fresh list.
                globalList = new List<UserEntry>();
                // OrderByValue sorts the children by their stored score, ascending.
                Query board = FirebaseSDK.instance.db.Child("LeaderBoards").Child(boardID).OrderByValue();
                if (myScore > 0)
                {
                    // StartAt(myScore) returns every score at or above the player's, lowest first.
                    board.StartAt(myScore).GetValueAsync().ContinueWithOnMainThread(OnGlobalEntriesLoaded);
                }
                else
                {
                    // With no score, this takes the 20 highest scores.
                    board.LimitToLast(limit * 2).GetValueAsync().ContinueWithOnMainThread(OnRemainingEntriesLoaded);
                }
            }
        }
        else if (CoreUser.instance.user == null)
        {
            // With no user, an empty friends list is drawn so the old rows are cleared.
            InsertEntries(new List<UserEntry>());
        }
        else if (friendList != null)
        {
            InsertEntries(friendList);
        }
        else if (CoreUser.instance.loadedFriend)
        {
            // CoreUser has already finished loading friends, so the list is built now instead of
            // waiting for the event.
            FriendLoaded();
        }
        else
        {
            // Waits for onFriendLoaded, which calls FriendLoaded to fill and show the list.
            isLoadingFriend = true;
            loading.SetActive(true);
        }
    }

    private void HandleError(string error = null)
    {
        // Clearing both flags lets the next ShowLeaderBoard start a new load.
        isLoadingGlobal = false;
        isLoadingFriend = false;
        loading.SetActive(value: false);
        Debug.Log(error);
    }

    private void UpdateEntries()
    {
        // Counts finished user lookups, failures included, so the rows are drawn once every
        // request has answered.
        int itemDone = 0;
        foreach (UserEntry entry in globalList)
        {
            FirebaseSDK.instance.db.Child("Users").Child(entry.auId).GetValueAsync().ContinueWithOnMainThread(delegate (Task<DataSnapshot> task)
            {
                if (task != null && !task.IsFaulted && !task.IsCanceled)
                {
                    if (task.IsCompleted && task.Result != null)
                    {
                        // The board score is saved and written back around Bind, so the row keeps
                        // the value read from LeaderBoards.
                        int boardScore = entry.scores[boardID];
                        entry.Bind(task.Result);
                        entry.scores[boardID] = boardScore;
                    }
                }
                else
                {
                    HandleError((task != null) ? task.Exception?.ToString() : "Task is null");
                }
                itemDone++;
                // Callbacks run one at a time on the main thread, so the count needs no lock.
                if (itemDone == globalList.Count)
                {
                    isLoadingGlobal = false;
                    InsertEntries(globalList, isGlobal: true);
                }
            });
        }
    }

    private void UserLogged()
    {
        // On login while the popup is open, the spinner shows and the prompt hides until
        // FriendLoaded draws the friends list.
        if (base.gameObject.activeSelf)
        {
            loading.SetActive(value: true);
            facebookLogin.SetActive(value: false);
        }
    }

    private void FriendLoaded()
    {
        isLoadingFriend = false;
        // Drops the cached global list, so the global tab reloads using the best score read on the
        // next line.
        friendList = CoreUser.instance.GetFriendList(boardID);
        globalList = null;
        myScore = CoreData.GetBestScore(boardID);
        // The event may arrive while the popup is hidden; the list is then shown on the next
        // ShowFriendsBoard.
        if (base.gameObject != null && base.gameObject.activeSelf)
        {
            ShowFriendsBoard();
        }
    }

    private void OnDestroy()
    {
        CoreUser.instance.onFriendLoaded -= friendloadedHandler;
        CoreUser.instance.onLogged -= loggedHandler;
    }

    bool activedGlobal;

    bool isLoadingFriend;

    bool isLoadingGlobal;

    private void OnGlobalEntriesLoaded(Task<DataSnapshot> task)
    {
        if (task == null || task.IsFaulted || task.IsCanceled || task.Result == null)
        {
            HandleError((task != null) ? task.Exception?.ToString() : "Task is null");
        }
        else if (!task.IsCompleted || task.Result == null || task.Result.ChildrenCount <= 0)
        {
            HandleError("No result");
        }
        else
        {
            // With StartAt(myScore), the child count is the number of scores at or above the
            // player's, and that count is taken as the player's rank.
            myRank = task.Result.ChildrenCount;
            long i = 0L;
            // Keeps only the last limit*2 children; e.g. 25 children and limit 10 gives skipCount 5, so
            // children 6 to 25 are kept.
            long skipCount = task.Result.ChildrenCount - limit * 2;
            foreach (DataSnapshot child in task.Result.Children)
            {
                i++;
                if (i > skipCount)
                {
                    // Children come lowest first, so the i-th child gets rank count + 1 - i; with
                    // 25 children, child 25 is rank 1 and child 6 is rank 20.
                    UserEntry item = new UserEntry(child, boardID, task.Result.ChildrenCount + 1L - i);
                    globalList.Add(item);
                }
            }
            // Fewer than 20 entries means no child was skipped, so the list is topped up with the
            // scores just below the player's.
            if (globalList.Count < limit * 2)
            {
                // rank starts at the number of entries already held and is raised by the new
                // batch's size. It then counts down, since these children also come lowest first;
                // 5 held plus 15 new gives ranks 20 down to 6.
                long rank = globalList.Count;
                FirebaseSDK.instance.db.Child("LeaderBoards").Child(boardID).OrderByValue().EndAt(myScore -1).LimitToLast(limit * 2 - globalList.Count).GetValueAsync()
                    .ContinueWithOnMainThread(delegate (Task<DataSnapshot> task2)
                    {
                        if (task2 == null || task2.IsFaulted || task2.IsCanceled)
                        {
                            HandleError((task2 != null) ? task2.Exception?.ToString() : "Task is null");
                        }
                        else if (!task2.IsCompleted || task2.Result == null || task2.Result.ChildrenCount <= 0)
                        {
                            HandleError("No result");
                        }
                        else
                        {
                            rank += task2.Result.ChildrenCount;
                            foreach (DataSnapshot child in task2.Result.Children)
                            {
                                UserEntry item = new UserEntry(child, boardID, rank);
                                globalList.Add(item);
                                rank--;
                            }
                        }
                        // This runs even when the second query fails, so the entries already
                        // loaded are still drawn.
                        UpdateEntries();
                    });
            }
            else
            {
                UpdateEntries();
            }
        }
    }

    private void OnRemainingEntriesLoaded(Task<DataSnapshot> task)
    {
        if (task == null || task.IsFaulted || task.IsCanceled)
        {
            HandleError((task != null) ? task.Exception?.ToString() : "Task is null");
        }
        else if (!task.IsCompleted || task.Result == null || task.Result.ChildrenCount <= 0)
        {
            HandleError("No result");
        }
        else
        {
            // The top scores come lowest first, so 20 children get ranks 20 down to 1.
            long rank = task.Result.ChildrenCount;
            foreach (DataSnapshot child in task.Result.Children)
            {
                UserEntry item = new UserEntry(child, boardID, rank);
                globalList.Add(item);
                rank--;
            }
        }
        UpdateEntries();
    }
}
