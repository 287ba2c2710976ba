/*
 * Builds a vertical scrolling song list and keeps it up to date. BuidListNew lays out rows in this
 * order: an optional album-purchase row, the upload button row, local songs, then remote songs.
 * Each row is placed at startY minus a running positionY that grows by itemHeight per row. Remote
 * rows are cached in items by song path and reused while their SongItem type still matches.
 * Purchase callbacks and OpenSong mark songs open in CoreData and swap a row for an opened-item
 * clone in place. Scroll coroutines move the content, and the upload flow checks Android storage
 * permission before showing the file selector popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class SongList : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static purchase callbacks check it for null, because they may run when no
    /// list exists.
    /// </summary>
    public static SongList instance;
    public RectTransform container;
    public GameObject openedItem;
    public GameObject upButton;
    public GameObject lockedItem;
    public GameObject videoItem;
    public GameObject pushItem;
    public GameObject payItem;
    public GameObject stAlbumItem;

    [HideInInspector]
    public Transform currentTransform;
    public GameObject localItem; //song do khach tu tai tu dien thoai hoac tu link
    /// <summary>
    /// Running vertical offset of the next row; BuidListNew resets it to 0 and each placed row adds
    /// itemHeight.
    /// </summary>
    float positionY;
    /// <summary>
    /// Anchored y of the openedItem template; every row is positioned relative to it, and
    /// ScrollToSong subtracts it back out.
    /// </summary>
    float startY;
    Item importingSong;
    [HideInInspector]
    public int buttonType;
    public Sprite[] stBgs;
    GameObject button1, button2, button3;
    /// <summary>
    /// Number of local songs that can be added for free before the upload row switches to the video
    /// or diamond button.
    /// </summary>
    public static int freeAdding = 1;
    const string STORAGE_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";

    public static float itemHeight = 101f;

    public Dictionary<string, GameObject> items = new Dictionary<string, GameObject>();//not include local songs
    /// <summary>
    /// Rebuilt from scratch on every BuidListNew, unlike items, whose rows can be reused.
    /// </summary>
    public Dictionary<string, GameObject> localItems = new Dictionary<string, GameObject>();


    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Must be read before BuidListNew, since DelayUpdate uses it to place rows.
        startY = openedItem.GetComponent<RectTransform>().anchoredPosition.y;
        // The three upload buttons are siblings of the localItem template under the same parent.
        button1 = localItem.transform.parent.Find("Button1").gameObject;
        button2 = localItem.transform.parent.Find("Button2").gameObject;
        button3 = localItem.transform.parent.Find("Button3").gameObject;

        Util.UpdateBannerContent(transform);
        BuidListNew();
    }
    /// <summary>
    /// Holds the song id of a pending single-song purchase; ShopPaySingleCompleted reads it when
    /// the purchase completes.
    /// </summary>
    public static string paySongID = string.Empty;
    public static void ShopPaySingleCompleted()
    {
        // Does nothing unless an id is pending and that id is still in the remote song list.
        if (!string.IsNullOrEmpty(paySongID) &&
            RemoteFilesData.instance.songList.ContainsKey(paySongID))
        {
            CoreData.instance.SetOpenSong(paySongID, 0, true);// khoi tao trang thai open cua bai 
            if (instance != null && instance.items.ContainsKey(paySongID)
                && instance.items[paySongID] != null)// chuyen trang thai ui sang opened 
            {
                // Replaces the existing row in place at price 0, without rebuilding the whole
                // list.
                instance.OpenSong(instance.items[paySongID].transform, 0);
            }
        }
    }
    public static void ShopPayPackageCompleted()
    {
        // Opens every song whose raw type is PAY and whose stored state is still PAY, then
        // rebuilds the list if it is on screen.
        foreach (var song in RemoteFilesData.instance.songList.Values)// them cac item album vao list khong quang cao
        {
            if (song.type == SONGTYPE.PAY.ToString())
            {
                var songType = CoreData.GetSongType(song.path, song.type);
                if (songType == SONGTYPE.PAY)// khi la album khong quang cao 
                {
                    CoreData.instance.SetOpenSong(song.path, 0, true);
                }
            }
        }

        if (instance != null)
            instance.BuidListNew();
    }
    public void ClearAllItems()
    {
        // Destroyed rows then compare equal to null in Unity, which BuidListNew and ScrollToSong
        // test before reusing an items entry.
        foreach (var item in localItems.Values) Destroy(item);
        foreach (var item in items.Values) Destroy(item);

        RemoteFilesData.instance.songList.Clear();
        RemoteFilesData.instance.localSongList.Clear();
    }

    public void BuidListNew()
    {
        // Resets scroll to the top and the layout cursor, so rows are placed from startY downward.
        container.anchoredPosition = Vector2.zero;
        positionY = 0;

        //show track album/////////////////////////
        bool isPackageIap = false;
        // isPackageIap ends true only if at least one PAY song exists and none of them is already
        // OPEN. For example, three unopened PAY songs give count 3 and show the album row; one
        // opened PAY song breaks with false and hides the row.
        int count = 0;
        foreach (var song in RemoteFilesData.instance.songList.Values)
        {
            if (song.type == SONGTYPE.PAY.ToString())
            {
                var songType = CoreData.GetSongType(song.path, song.type);
                if (songType == SONGTYPE.OPEN)// khi la album khong quang cao 
                {
                    isPackageIap = false;
                    break;
                }
                else
                {
                    isPackageIap = true;
                    count ++;
                }
            }
        }

        if (isPackageIap)
        {
            DelayUpdate(stAlbumItem, positionY, true);
            var songItem = stAlbumItem.GetComponent<SongItem>();
            songItem.bestScoreText.text = count + " Bài hát";
            // Price comes from the store product; if the product is null, the price text keeps
            // whatever it showed before.
            var product = InAppPurchaser.instance.GetProduct((int)SHOPITEM.PACKAGE);//lay gia tu google store
            if (product != null)
            {
                songItem.priceText.text = product.metadata.localizedPrice + "\n VND";
            }

            positionY += itemHeight;
        }
        else
        {
            stAlbumItem.SetActive(false);
        }

        //show local song/////////////////////////
        var localsongs = RemoteFilesData.instance.localSongList;
        // Local rows are always destroyed and recreated rather than reused.
        foreach (var song in localItems.Values)
        {
            Destroy(song);
        }
        localItems.Clear();
        // The upload row sits between the album row and the local songs and advances positionY
        // itself.
        ShowUploadButton(); //button upload 
        foreach (var song in localsongs.Values)
        {
            var songType = CoreData.GetSongType(song.path, song.type);
            GameObject itemObject = null;
            itemObject = Instantiate(localItem);
            itemObject.GetComponent<SongItem>().SetSong(songType, song);
            itemObject.transform.SetParent(openedItem.transform.parent, false);
            DelayUpdate(itemObject, positionY);
            localItems[song.path] = itemObject;
            positionY += itemHeight;
        }

        //show list song/////////////////////////
        var listsongs = RemoteFilesData.instance.songList;
        bool isFirstPush = false;
        // This key stores the last time the new-song reveal timer was reset, written with
        // DateTime.Now.ToString and read back with DateTime.Parse.
        var lastPushingTimeStr = PlayerPrefs.GetString("first_open_time");

        string gameName = Application.productName;
        string gameDescription = LocalizationManager.instance.GetLocalizedValue("PUSH_5");

        bool pushHidden = false;
        // First run: store now and schedule notification 5 to fire after PushNewSongDate days at
        // 86400 seconds each. For example, a value of 2 gives 172800 seconds.
        if (string.IsNullOrEmpty(lastPushingTimeStr))
        {
            PlayerPrefs.SetString("first_open_time", System.DateTime.Now.ToString());
            int notificationId = 5;
            UTNotifications.Manager.Instance.ScheduleNotification((int)(86400 * RemoteCfg.GetFloat(RemoteCfg.Key.PushNewSongDate)), gameName, gameDescription, notificationId);
        }
        else if (DateTime.Parse(lastPushingTimeStr) < DateTime.Now.AddHours(-24 * RemoteCfg.GetFloat(RemoteCfg.Key.PushNewSongDate)))
        {
            // When more than PushNewSongDate days have passed since the stored time, the first
            // hidden song met below is revealed as a push song.
            isFirstPush = true;
            pushHidden = true;
        }

        foreach (var song in listsongs.Values)
        {
            var songType = CoreData.GetSongType(song.path, song.type);// lay trang thai hien tai cua bai hat

            if (songType == SONGTYPE.HIDE)
            {
                if (isFirstPush)// lan dau vao s2 
                {
                    // Only the first hidden song is converted. After 0.7 seconds the list scrolls
                    // to its row; its new type is saved under its path key and the timer restarts.
                    StartCoroutine(ScrollToAnchoredPosition(0.7f, Vector2.up * positionY)); //fly to item position
                    songType = SONGTYPE.PUSH;
                    PlayerPrefs.SetString(song.path, songType.ToString());

                    PlayerPrefs.SetString("first_open_time", System.DateTime.Now.ToString());
                    isFirstPush = false;
                }
                else
                {
                    // The first later hidden song reschedules notification 5 and restarts the
                    // timer again; if no such song follows, nothing is rescheduled in this build.
                    if (pushHidden)//lan dau vs push song
                    {
                        UTNotifications.Manager.Instance.CancelNotification(5);
                        int notificationId = 5;
                        UTNotifications.Manager.Instance.ScheduleNotification((int)(86400 * RemoteCfg.GetFloat(RemoteCfg.Key.PushNewSongDate)), gameName, gameDescription, notificationId);
                        PlayerPrefs.SetString("first_open_time", System.DateTime.Now.ToString());
                        pushHidden = false;
                    }
                    // Hidden rows get no item and take no vertical space.
                    continue;
                }
            }

            // When this song matches UnlockPushSong.songid, shows the unlock popup and scrolls
            // straight to this row.
            if (UnlockPushSong.songid == song.path)
            {
                Util.ShowPopUp("UnlockPushSong");
                StartCoroutine(ScrollToAnchoredPosition(0, Vector2.up * (positionY)));
                AnalyticHelper.FireString("PushNewSong");
            }

            GameObject itemObject = null;
            // An existing row is reused only when its SongItem type equals the current state;
            // otherwise it is destroyed and a new row is built from the template for that state.
            if (items.ContainsKey(song.path) && items[song.path] != null)
            {
                if (items[song.path].GetComponent<SongItem>().type == songType)
                {
                    itemObject = items[song.path];
                }
                else
                {
                    Destroy(items[song.path]);
                }

            }
            if (itemObject == null)
            {
                switch (songType)
                {
                    case SONGTYPE.VIDEO:
                        itemObject = Instantiate(videoItem);
                        break;

                    case SONGTYPE.OPEN:
                        itemObject = Instantiate(openedItem);
                        break;
                    case SONGTYPE.PUSH:
                        itemObject = Instantiate(pushItem);
                        break;
                    // Case order does not affect matching, so PAY still gets payItem and any other
                    // type gets lockedItem.
                    default:
                        itemObject = Instantiate(lockedItem);
                        break;
                    case SONGTYPE.PAY:
                        itemObject = Instantiate(payItem);
                        break;
                }
            }
            // SetSong runs on reused rows too, so their shown data follows the current song entry.
            itemObject.GetComponent<SongItem>().SetSong(songType, song);
            itemObject.transform.SetParent(openedItem.transform.parent, false);
            DelayUpdate(itemObject, positionY);
            items[song.path] = itemObject;
            positionY += itemHeight;
        }


        // Content height is all rows plus 450 of padding. For example, 10 rows of 101 give 1010 +
        // 450 = 1460.
        container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, positionY + 450); //change scroll rect range
        // Refreshes the up button and video diamond button for the scroll position reset above.
        ScrollChange();
    }

    /// <summary>
    /// update position and enable item, no scroll
    /// </summary>
    /// <param name="item"></param>
    /// <param name="y"></param>
    /// <param name="active"></param>
    void DelayUpdate(GameObject item, float y, bool active = true)
    {
        // active false only skips activation; this method never deactivates an item.
        if (item != null)
        {
            if (active)
            {
                item.SetActive(true);
            }
            var itemRect = item.GetComponent<RectTransform>();
            // Converts a list offset to an anchored y below the template. For example, with startY
            // 0, a third row at offset 202 lands at -202.
            itemRect.anchoredPosition = Vector2.up * (startY - y);
        }
    }

    void ShowUploadButton() // cac buttons trong list 
    {
        // The buttons share one row; only one of the three ends up active.
        DelayUpdate(button1, positionY, false);
        DelayUpdate(button2, positionY, false);
        // Button1 (free add) shows while local songs are below freeAdding and free adding is
        // enabled. Button3 (diamonds) shows once the count reaches freeAdding plus Video_LocalSong
        // and the player has enough diamonds; otherwise button2 (video) shows. For example, with 1
        // and 2: 0 songs gives button1, 1 or 2 songs give button2, and 3 or more give button3 if
        // diamonds suffice.
        if (RemoteFilesData.instance.localSongList.Count < freeAdding && Configuration.FreeAddSongIsOn()) //dieu kien 1 them bai dep
        {
            button1.SetActive(true);
            button2.SetActive(false);
            button3.SetActive(false);
        }
        else if (RemoteFilesData.instance.localSongList.Count >= (freeAdding + RemoteCfg.GetInt(RemoteCfg.Key.Video_LocalSong))// dieu kien 2 xem id them bai hat
            && CoreData.instance.GetDiamonds() >= RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song))
        {
            // Button3 is positioned only in this branch, the only one that shows it.
            DelayUpdate(button3, positionY, false);
            button1.SetActive(false);
            button2.SetActive(false);
            button3.SetActive(true);
            button3.transform.Find("Icon/Text").GetComponent<Text>().text = RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song).ToString();

        }
        else//hien dieu kien dieu kien 3
        {
            button1.SetActive(false);
            button2.SetActive(true);
            button3.SetActive(false);
        }
        positionY += itemHeight;
    }

    /// <summary>
    /// shows the up button and moves the video diamond button with the scroll position
    /// </summary>
    public void ScrollChange()
    {
        // Above 350 the up button appears. It slides from local y 100 to 0, started only when it
        // was inactive, so repeated scroll events don't restart the slide.
        if (container.anchoredPosition.y > 350)
        {
            if (!upButton.activeSelf)
            {
                var pos = upButton.transform.localPosition;
                pos.y = 100f;
                upButton.transform.localPosition = pos;
                iTween.MoveTo(upButton, iTween.Hash("y", 0, "time", 0.3f, "delay", 0.0f, "easetype", "easeOutExpo", "islocal", true));
                upButton.SetActive(true);
            }
        }
        else
        {
            upButton.SetActive(false);
        }
        // Above 250 the video diamond button is brought to the front and follows the scroll at -50
        // minus the content y, so y 400 gives -450; otherwise it is parked at -300.
        if (container.anchoredPosition.y > 250) //show video diamond
        {
            HomeManager.instance.videoDiamondButton.transform.SetAsLastSibling();
            HomeManager.instance.videoDiamondButton.transform.localPosition = Util.SetPositionY(HomeManager.instance.videoDiamondButton.transform.localPosition, -50 - container.anchoredPosition.y);
        }
        else
        {
            HomeManager.instance.videoDiamondButton.transform.localPosition = Util.SetPositionY(HomeManager.instance.videoDiamondButton.transform.localPosition, -300);
        }
    }

    /// <summary>
    /// Scroll to the top of the list without delay
    /// </summary>
    public void ScrollToTop()
    {
        StartCoroutine(ScrollToAnchoredPosition(0, Vector2.zero));
    }

    private IEnumerator ScrollToAnchoredPosition(float delay, Vector2 des)
    {
        // Stops ScrollRect inertia first so it does not fight the lerp below.
        transform.Find("ScrollView").GetComponent<ScrollRect>().StopMovement();
        yield return new WaitForSeconds(delay);

        float t = 0;
        float time = 0.3f;
        var start = container.anchoredPosition;
        // Lerps for 0.3 seconds; the final assignment after the loop puts the content exactly on
        // des, since the last lerp step stays below 1.
        while (t < time)
        {
            container.anchoredPosition = Vector2.Lerp(start, des, t / time);
            yield return null;
            t += Time.deltaTime;
        }
        container.anchoredPosition = des;
    }

    /// <summary>
    /// Scroll List and focus track by id
    /// </summary>
    /// <param name="id"></param>
    public void ScrollToSong(string id)
    {
        if (items.ContainsKey(id) && items[id] != null)
        {
            // For rows below the template this is negative, so Vector2.down times it is a positive
            // content y. For example, a row at startY - 303 gives a target of (0, 303).
            float anchoreY = items[id].transform.localPosition.y - startY;
            StartCoroutine(ScrollToAnchoredPosition(0.7f, Vector2.down * anchoreY));

            // Opens and plays at once; the scroll itself starts only after its 0.7-second delay.
            OpenSongAndPlay(items[id].transform, 0);
        }
    }

    /// <summary>
    /// refresh all track 
    /// </summary>
    public void ReloadSongs()
    {
        //rebuild list
        BuidListNew();
    }
    public void DisableFacebookButton()
    {
        Configuration.instance.showFacebookLogin = false;
        BuidListNew();
    }

    /// <summary>
    /// open song and play
    /// </summary>
    /// <param name="source"></param>
    /// <param name="price"></param>
    public void OpenSongAndPlay(Transform source, int price)
    {
        // The id is read first, because OpenSong destroys the source row.
        string id = source.GetComponent<SongItem>().songID;
        OpenSong(source, price);
        Util.GoToGamePlay(id);
    }

    /// <summary>
    /// unlock a track
    /// </summary>
    /// <param name="source"></param>
    /// <param name="price"></param>
    public void OpenSong(Transform source, int price)
    {
        string id = source.GetComponent<SongItem>().songID;
        // Marks the song open at the given price, then puts an opened-item clone at the old row's
        // local position and stores it in items.
        CoreData.instance.SetOpenSong(id, price, true);
        GameObject itemObject = Instantiate(openedItem);
        items[id] = itemObject;
        // The indexer requires the id to exist in the remote song list.
        itemObject.GetComponent<SongItem>().SetSong(SONGTYPE.OPEN, RemoteFilesData.instance.songList[id]);
        itemObject.SetActive(true);
        itemObject.transform.SetParent(openedItem.transform.parent, false);
        itemObject.transform.localPosition = source.localPosition;

        // The old row is removed only after its replacement is placed.
        Destroy(source.gameObject);
    }

    /// <summary>
    /// open song and play
    /// </summary>
    /// <param name="songId"></param>
    public void OpenSongByID(string songId)
    {
        if (items.ContainsKey(songId) && items[songId] != null)
        {
            OpenSongAndPlay(items[songId].transform, 0);
        }
    }

    public void UploadButton_Click(int type)//start import
    {
        // buttonType keeps which upload path was chosen: 1 is the free add, 2 is the rewarded
        // video, and any other value is the diamond purchase. The diamond path opens the import
        // only when the player has enough diamonds; otherwise it shows the need-more popup.
        buttonType = type;
        SoundManager.instance.PlayGameButton();
        if (type == 1)
        {
            AskConfirmPermission();
        }
        else if (type == 2)
        {
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UPLOADSONG,null, true);
        }
        else if (CoreData.instance.GetDiamonds() >= RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song))
        {
            AskConfirmPermission();
        }
        else
        {
            Util.ShowNeedMore(RemoteCfg.GetInt(RemoteCfg.Key.Price_Upload_Song), VIDEOREWARD.UPLOADSONG, null);
        }

        // The click is logged for every button type, including the case with too few diamonds.
        AnalyticHelper.ButtonClick(FIRE_EVENT.Button_PlayMySong);
    }
    public void AskConfirmPermission(float waitTime = 0f) //hien thi view import
    {
        // On Android without storage permission, shows the PermissionNeeded popup instead of the
        // file selector.
        if (Application.platform == RuntimePlatform.Android
            && !AndroidPermissionsManager.IsPermissionGranted(STORAGE_PERMISSION))
        {
            Util.ShowPopUp("PermissionNeeded");
        }
        else
        {
            PrepareShowFileSelector(waitTime);
        }
    }
    public void PrepareShowFileSelector(float waitTime = 0f)
    {
        StartCoroutine(ShowFileSelector(waitTime));
    }
    private IEnumerator ShowFileSelector(float waitTime)
    {
        // Runs only when no FileSelector is registered, so repeated taps don't open a second
        // selector.
        if (FileSelector.instance == null)
        {
            var popup = Util.ShowPopUp("FileSelector");//tao khung thao tac choi nhac cua nguoi dung
            if (popup != null )
            {
                FileSelector.instance = popup.GetComponent<FileSelector>();
                // The popup is registered as FileSelector.instance before the optional wait.
                yield return new WaitForSeconds(waitTime);

                if (Application.platform == RuntimePlatform.Android)
                {
                    //show permission popup if permission noty accept
                    if (!AndroidPermissionsManager.IsPermissionGranted(STORAGE_PERMISSION))
                    {
                        AndroidPermissionsManager.RequestPermission(new[] { STORAGE_PERMISSION },
                        new AndroidPermissionCallback((results) =>
                        {
                            // The stored flag lets the first never-ask-again denial only set the
                            // flag; a later one opens the app settings instead.
                            bool neverAskAgain = PlayerPrefs.GetInt("permission_neverAskAgain", 0) == 1;
                            if (results.Length > 0)
                            {
                                PermissionResult result = results[0];

                                if (result.neverAskAgain == true && result.permissionGranted == false)
                                {
                                    //show store setting
                                    if (neverAskAgain)
                                    {
                                        AndroidPermissionsManager.OpenAppSetting();
                                    }
                                    else
                                    {
                                        PlayerPrefs.SetInt("permission_neverAskAgain", 1);
                                    }
                                }

                                if (popup != null)
                                {
                                    // A granted permission shows the selector; a denied one
                                    // destroys the popup.
                                    if (result.permissionGranted)
                                    {
                                        popup.SetActive(true);
                                    }
                                    else
                                    {
                                        Destroy(popup);
                                    }
                                }
                                // Closes any PermissionNeeded popup whenever the request returns a
                                // result.
                                if (PermissionNeeded.instance != null)
                                {
                                    PermissionNeeded.instance.Close();
                                }
                            }
                        }));
                    }
                    else
                    {
                        if (popup != null)
                        {
                            popup.SetActive(true);
                        }
                        // With permission already granted, shows the selector and closes any
                        // PermissionNeeded popup still open.
                        if (PermissionNeeded.instance != null)
                        {
                            PermissionNeeded.instance.Close();
                        }
                    }
                }
                else
                {
                    // On other platforms no permission check is needed, so the selector is shown
                    // directly.
                    if (popup != null)
                    {
                        popup.SetActive(true);
                    }
                }
            }
        }
    }


}
