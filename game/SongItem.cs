/*
 * Drives one row of a song list. SetSong fills the row from an Item and a SONGTYPE, and ItemClick
 * acts on that type by starting gameplay, showing an ad, or unlocking with diamonds. ItemPlaySong
 * toggles a preview through GroundMusic. The static diskAnimPlaying marks the one row whose disk
 * animation and Pause button are showing, and the static loadingImg is the indicator GroundMusic
 * toggles while a preview downloads. Rows with a rank panel subscribe to CoreUser's friend-loaded
 * event to refresh the player's rank.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.IO;

public class SongItem : MonoBehaviour 
{	
    public string songID = string.Empty;
    public SONGTYPE type = SONGTYPE.LOCK;
    public Text nameText;
    public Text bestScoreText;
    public Text priceText;
    public GameObject rankPanel;
    public GameObject star1;
    public GameObject star2;
    public GameObject star3;
    /// <summary>
    /// Set only by SetSong for LOCK rows, from the Item's diamonds; other rows keep 0.
    /// </summary>
    private int price;
    public Animation diskAnim;
    public static Animation diskAnimPlaying;
    public static GameObject loadingImg;
    /// <summary>
    /// Kept so OnDestroy can detach the same delegate that Subscribe attached.
    /// </summary>
    CoreUser.FriendLoadedHandler handler;

    void Awake()
    {
        // FriendLoaded also runs once here, so the rank shows even when friends finished loading
        // before this row existed.
        if (rankPanel != null && CoreUser.instance != null)
        {
            Subscribe(CoreUser.instance);
            FriendLoaded();
        }           
    }

    private void FriendLoaded()
    {
        if(type == SONGTYPE.OPEN)
        {
			long rank = 0;
			// A rank is fetched only when friends are loaded, a user exists and the song has a
			// best score; otherwise, or for rank 0, the panel shows --.
			if (CoreUser.instance.loadedFriend && CoreUser.instance.user != null && CoreData.GetBestScore(songID) > 0) 
			{
				rank = CoreUser.instance.user.GetMyRank (Util.SongToBoardId (songID));
			}
			rankPanel.transform.Find ("Text").GetComponent<Text> ().text = rank > 0 ? rank.ToString () : "--";
        }
    }

    void OnDestroy()
    {
        if (rankPanel != null && CoreUser.instance != null)
        {
            CoreUser.instance.onFriendLoaded -= handler;
        }
    }

    public void Subscribe(CoreUser coreUser)
    {
        handler = new CoreUser.FriendLoadedHandler(FriendLoaded);
        coreUser.onFriendLoaded += handler;
    }

    public void OnEnable()
    {
        // The row already marked as playing, which may be another row, is played again. Only when
        // no row is marked does the row for the current song take the mark and show its Pause
        // button.
        if(diskAnimPlaying != null)
        {
            diskAnimPlaying.Play();
        }
        else if(songID == CoreData.instance.GetCurrentSong().path)
        {
            diskAnim.Play();
            diskAnimPlaying = diskAnim;
            if (diskAnim != null && diskAnim.transform.parent.Find("Pause") != null)
            {
                diskAnim.transform.parent.Find("Pause").gameObject.SetActive(true);
                diskAnim.transform.parent.Find("Play").gameObject.SetActive(false);
            }
        }

        if(type == SONGTYPE.OPEN)
        {
            int bestScore = CoreData.GetBestScore(songID);
            bestScoreText.text = bestScore > 0 ? bestScore.ToString() : "--";
        }
    }

    public void ItemClick()
    {
        switch(type)
        {
            case SONGTYPE.VIDEO:
                SoundManager.instance.PlayGameButton();
                AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG, transform, true);
                break;
            case SONGTYPE.OPEN:
                // A local song whose file is missing from disk shows its path in a message instead
                // of starting gameplay.
                if(RemoteFilesData.instance.IsLocalSong(songID) && !File.Exists(RemoteFilesData.instance.localSongList[songID].path))
                {
                    Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("MISSING_SONG_FILE") + "\n<color='#00E031'>" + RemoteFilesData.instance.localSongList[songID].path + "</color>", 0);
                }
                else
                {
                    Util.GoToGamePlay(songID);
                    HomeManager.instance.groundMusic.StopMusic();
                }
                break;
            default:
                // Covers LOCK and any other type not listed; with too few diamonds the need-more
                // popup offers the rest.
                int diammond = CoreData.instance.GetDiamonds();
				if (diammond >= price)
				{
                    SongList.instance.OpenSongAndPlay(transform, price);
                }
                else
                {
                    Util.ShowNeedMore(price, VIDEOREWARD.UNLOCKSONG, transform);
                }
                break;
            case SONGTYPE.PUSH:
                SoundManager.instance.PlayGameButton();
                // A PUSH song can be tried for free while it has no best score, recorded in
                // UnlockPushSong; after that it costs a reward ad, matching the buttons SetSong
                // shows.
                if(CoreData.GetBestScore(songID) == 0)
                {
                    AnalyticHelper.FireString("PushNewSong_Try");

                    UnlockPushSong.songid = songID;
                    Util.GoToGamePlay(songID);
                }
                else
                {
                    AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG, transform, true);
                }                
                break;
        }
    }

    public void ShopPaySingle()
    {
        // The song id is stored before BuyProduct, so it is already set while the single-song
        // purchase runs.
        SongList.paySongID = songID;

        InAppPurchaser.instance.BuyProduct((int)SHOPITEM.SONG);
    }

    public void ShopPayPackage()
    {        
        InAppPurchaser.instance.BuyProduct((int)SHOPITEM.PACKAGE);
    }

    public void ItemPlaySong()
    {
        if(loadingImg != null)
        {
            loadingImg.SetActive(false);
        }

        // A visible Play button means this row is not previewing, so the click starts the preview;
        // otherwise the click stops it.
        if(diskAnim.transform.parent.Find("Play").gameObject.activeSelf)
        {
            // Pointed at this row's indicator before PlayMusicOnline, whose download shows and
            // hides loadingImg.
            loadingImg = diskAnim.transform.parent.Find("Loading").gameObject;
            HomeManager.instance.groundMusic.PlayMusicOnline(songID);
            diskAnim.Play();
            diskAnim.transform.parent.Find("Pause").gameObject.SetActive(true);
            diskAnim.transform.parent.Find("Play").gameObject.SetActive(false);

            // The previously playing row is stopped and reset to Play, so only one row shows
            // Pause.
            if(diskAnimPlaying != null)
            {
                diskAnimPlaying.Stop();
                if (diskAnimPlaying.transform.parent.Find("Pause") != null)
                {
                    diskAnimPlaying.transform.parent.Find("Pause").gameObject.SetActive(false);
                    diskAnimPlaying.transform.parent.Find("Play").gameObject.SetActive(true);
                }
            }
            diskAnimPlaying = diskAnim;
        }
        else
        {
            HomeManager.instance.groundMusic.StopMusic();
            diskAnim.Stop();
            diskAnimPlaying = null;
            diskAnim.transform.parent.Find("Pause").gameObject.SetActive(false);
            diskAnim.transform.parent.Find("Play").gameObject.SetActive(true);
        }
    }

	public void SetSong(SONGTYPE songType, Item item)
    {
        type = songType;
        songID = item.path;
        nameText.text = item.name;
        // A remote song with a flag from 1 to stBgs.Length gets background stBgs[flag-1], e.g.
        // flag 2 uses stBgs[1]; other flags and local songs keep the current sprite.
        if(!RemoteFilesData.instance.IsLocalSong(songID) && RemoteFilesData.instance.songList[songID].flag > 0 && RemoteFilesData.instance.songList[songID].flag <= SongList.instance.stBgs.Length)
        {
            GetComponent<Image>().sprite = SongList.instance.stBgs[RemoteFilesData.instance.songList[songID].flag-1];
        }
		if (songType == SONGTYPE.LOCK)
        {
            price = item.diamonds;
            priceText.text = price.ToString();
        }
        else if (songType == SONGTYPE.OPEN)
        {
            // All stars are cleared and then the first N are shown, e.g. 2 turns on star1 and
            // star2 and leaves star3 off; any value above 3 shows all three.
            int stars = CoreData.GetBestStars(songID);
            star1.SetActive(false);
            star2.SetActive(false);
            star3.SetActive(false);
            if (stars >= 1)
            {
                star1.SetActive(true);
            }

            if (stars >= 2)
            {
                star2.SetActive(true);
            }

            if (stars >= 3)
            {
                star3.SetActive(true);
            }
        }
        else if(songType == SONGTYPE.PUSH)
        {
            int hightScore = CoreData.GetBestScore(songID);
            if(hightScore > 0)
            {
                transform.Find("VideoButton").gameObject.SetActive(true);
                transform.Find("TryButton").gameObject.SetActive(false);
            }
            else
            {
                transform.Find("TryButton").gameObject.SetActive(true);
                transform.Find("VideoButton").gameObject.SetActive(false);
            }
        }
        else if(songType == SONGTYPE.PAY)
        {
            Product product = InAppPurchaser.instance.GetProduct((int)SHOPITEM.SONG);
            if(product != null)
            {
                // If no product is found, the price text is left as it was.
                priceText.text = product.metadata.localizedPrice.ToString() + "\n VND";
            }
        }

        // Refreshes the disk animation state and the best score for the newly set song.
        OnEnable();
    }

    public void ShowBoard()
    {
        SoundManager.instance.PlayGameButton();
        Util.ShowLeaderBoard(Util.SongToBoardId(songID), CoreData.GetBestScore(songID));
    }

    public void ShowDetails_Click()
    {
        SoundManager.instance.PlayGameButton();

        GameObject go = Util.ShowPopUp("SongDetails");
        go.GetComponent<SongDetails>().SetSong(RemoteFilesData.instance.localSongList[songID]);
    }
}
