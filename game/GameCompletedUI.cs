/*
 * Fills the results screen after a song round. OnEnable reads the score and stars from
 * GameController and the song from Spawner, records new bests, then offers either a locked ball
 * through ShowNextBall or else a song through ShowNextSong. The offer is kept in selectedBallID or
 * nextSong for the click and video-completed handlers. Update counts the score and diamond labels
 * up, while the MakeStarEffect coroutine reveals the stars and adds bonus diamonds to
 * GameController.controller.diamond, the same total the x2 handler doubles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameCompletedUI : MonoBehaviour
{
    public Button menuButton;
    public Text scoreText, bestScoreText, diamondText, rankText, songName;
    public Button replayButton, shareButton;
    public GameObject x2Diamond;
    public GameObject diamondIcon;
    //Unlock
    public GameObject unlockSong, unlockBall, unlockSongPlay, unlockVideo, unlockPurchase;
    public Text unlockSongName, unlockSongPrice, unlockSongDesc;    
    public GameObject star1, star2, star3, starExplo;
    bool effect = true;
    /// <summary>
    /// Set in OnEnable; when true, an offer that would need a video is hidden so it does not
    /// compete with the x2 video.
    /// </summary>
    bool x2DiamondAvailable;
    Item nextSong;    
    int score, highestScore;
    /// <summary>
    /// Displayed values that Update grows toward the score and the round's diamond total.
    /// </summary>
    float scoreUpdate, diamondUpdate;
    /// <summary>
    /// oldStars is the best star count before this round; it is read before SetBestStars so bonuses
    /// pay only for newly reached stars.
    /// </summary>
    int retry, stars, oldStars;
    Item current;
    /// <summary>
    /// -1 means no ball was picked this opening; NextBall_VideoCompleted checks for it.
    /// </summary>
    int selectedBallID = -1;

    /// <summary>
    /// Registered once per component, not in OnEnable, so reopening the screen does not stack
    /// listeners.
    /// </summary>
    void Awake()
    {
        menuButton.onClick.AddListener(Util.GoToHome);
    }

    public IEnumerator ShowAd()
    {
        // Waiting one frame lets OnEnable finish before the interstitial is requested.
        yield return null;
        AdsManager.instance.RequestInterstitialVideo();
    }

    public void CheckAchievements()
    {
        AchievementObj.CheckTypes(AchievementType.SCORE_100, AchievementType.SCORE_250, AchievementType.SCORE_500, AchievementType.SCORE_1000);
        AchievementObj.CheckTypes(AchievementType.STARS_1, AchievementType.STARS_10, AchievementType.STARS_ALL);
        AchievementObj.CheckTypes(AchievementType.RETRY_50, AchievementType.RETRY_100);
        AchievementObj.CheckTypes(AchievementType.REVIVE_20, AchievementType.REVIVE_50);
        AchievementObj.CheckTypes(AchievementType.PERFECT_10);
    }

    public bool ShowNextBall()
    {
        // Theme 10 gets no ball offer, so OnEnable falls through to ShowNextSong.
        if (Spawner.s.themeId == 10)
        {
            return false;
        }
        unlockBall.SetActive(true);
        unlockSong.SetActive(false);
        int diamond = CoreData.instance.GetDiamonds();
        List<int> ballList = new List<int>();
        bool needWatchVideo = false;
        // If the player can afford Price_Ball, the candidates are locked balls that are not
        // video-only; otherwise only locked video balls qualify and a video is needed. E.g. 300
        // diamonds against a price of 500 leaves only video balls.
        if (diamond >= RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball))
        {
            for (int i = 0; i < CoreData.instance.ballGradient.Length; i++)
            {
                if (!CoreData.IsOpenBall(i))
                {
                    if (!BallList.videoItems.Contains(i))
                    {
                        ballList.Add(i);
                    }
                }
            }
        }
        else
        {
            foreach (int ballID in BallList.videoItems)
            {
                if (!CoreData.IsOpenBall(ballID))
                {
                    ballList.Add(ballID);
                    needWatchVideo = true;
                }
            }
        }

        if (ballList.Count > 0)
        {                                                        
            // Play stays hidden until the ball is owned; NextBall_Click picks its action from
            // whichever button is visible.
            unlockBall.transform.Find("Btn/Play").gameObject.SetActive(false);
            if (!needWatchVideo)
            {
                unlockBall.transform.Find("Btn/Purchase/Text").GetComponent<Text>().text = RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball).ToString();
                unlockBall.transform.Find("Btn/Purchase").gameObject.SetActive(true);
                unlockBall.transform.Find("Btn/Video").gameObject.SetActive(false);
            }
            else
            {
                unlockBall.transform.Find("Btn/Purchase").gameObject.SetActive(false);
                unlockBall.transform.Find("Btn/Video").gameObject.SetActive(true);
                // The method still returns true here, so the song panel is not shown in place of
                // the hidden ball panel.
                if (x2DiamondAvailable)
                {
                    unlockBall.SetActive(false);
                }
            }
            // Random.Range with int bounds excludes the maximum, so the index is 0 to Count - 1.
            selectedBallID = ballList[UnityEngine.Random.Range(0, ballList.Count)];
            unlockBall.transform.Find("Container/Ball").GetComponent<MeshRenderer>().material = Util.GetBallMaterial(selectedBallID);
            return true;
        }
        else
        {
            return false;
        }
    }

    public void ShowNextSong()
    {
        unlockBall.SetActive(false);
        unlockSong.SetActive(true);
        unlockSongDesc.text = LocalizationManager.instance.GetLocalizedValue("NEW_SONG_CAN_UNLOCK");        
        int diamond = CoreData.instance.GetDiamonds();
        // Takes the first song in dictionary order that is locked but affordable, or opens with a
        // video.
        foreach (var song in RemoteFilesData.instance.songList.Values)
        {
            SONGTYPE songType = CoreData.GetSongType(song.path, song.type);
            if ((songType == SONGTYPE.LOCK && song.diamonds <= diamond) || songType == SONGTYPE.OPEN_WITH_VIDEO)
            {
                nextSong = song;
                break;
            }
        }

        // Fallback: the song other than the current one with the fewest best stars. fewestStars
        // starts at 4 so any 0 to 3 star song qualifies, and ties keep the first found; e.g. stars
        // 3, 1, 1 picks the first 1-star song.
        if (nextSong == null)
        {
            string weakestSong = null;
            int fewestStars = 4;
            foreach (var pair in RemoteFilesData.instance.songList)
            {
                if (pair.Key != current.path)
                {
                    int songStars = CoreData.GetBestStars(pair.Key);
                    if (songStars < fewestStars)
                    {
                        fewestStars = songStars;
                        weakestSong = pair.Key;
                    }
                }
            }
            if (weakestSong != null)
            {
                nextSong = RemoteFilesData.instance.songList[weakestSong];
            }
        }

        if (nextSong != null)
        {
            unlockSong.SetActive(true);
            unlockSongName.text = nextSong.name;
            SONGTYPE songType = CoreData.GetSongType(nextSong.path, nextSong.type);
            // The final else covers songs that are neither video nor locked, which only the
            // fallback can pick; they get Play and an improve message.
            if (songType == SONGTYPE.OPEN_WITH_VIDEO)
            {
                unlockSongPlay.SetActive(false);
                unlockSongPrice.transform.parent.gameObject.SetActive(false);
                unlockVideo.SetActive(true);
                unlockPurchase.SetActive(false);
                if (x2DiamondAvailable)
                {
                    unlockSong.SetActive(false);
                }
            }
            else if (songType == SONGTYPE.LOCK)
            {
                unlockSongPrice.text = nextSong.diamonds.ToString();
                unlockSongPlay.SetActive(false);
                unlockSongPrice.transform.parent.gameObject.SetActive(true);
                unlockVideo.SetActive(false);
            }
            else
            {
                unlockSongPlay.SetActive(true);
                unlockSongPrice.transform.parent.gameObject.SetActive(false);
                unlockVideo.SetActive(false);
                unlockSongDesc.text = LocalizationManager.instance.GetLocalizedValue("SONG_NEED_IMPROVE");
            }
        }
        else
        {
            unlockSong.SetActive(false);
        }
    }    

    /// <summary>
    /// Fills the screen for the round that just ended: saves the best score and stars, offers the
    /// x2 video, then the next ball or else the next song, and starts the star effect and the ad.
    /// </summary>
    void OnEnable()
    {
        current = Spawner.s.song;
        score = GameController.controller.score;
        stars = GameController.controller.stars;
        // Read before SetBestStars below, so it still holds the previous best.
        oldStars = CoreData.GetBestStars(current.path);
        scoreUpdate = 0;
        diamondUpdate = 0;
        songName.text = current.name;
        // Only a new best is reported, so a worse round never lowers the cloud board.
        if (score > CoreData.GetBestScore(current.path))
        {
            CoreUser.instance.ReportScore(score, current.path);
        }
        // Read after ReportScore so it reflects whatever that call stores.
        highestScore = CoreData.GetBestScore(current.path);
        bestScoreText.text = highestScore.ToString();
        if (stars > oldStars)
        {
            CoreData.SetBestStars(stars, current.path);
        }
        // Keeps the largest perfectCountMax ever reached.
        if (GameController.controller.perfectCountMax > PlayerPrefs.GetInt("perfect_count", 0))
        {
            PlayerPrefs.SetInt("perfect_count", GameController.controller.perfectCountMax);
        }

        // The x2 video is for players who see ads and reached X2Diamond_Condition points; the
        // X2Diamond_Popup setting shows it as its own popup instead of the button here.
        x2DiamondAvailable = !Configuration.instance.isNoAds && score >= RemoteCfg.GetInt(RemoteCfg.Key.X2Diamond_Condition);
        x2Diamond.SetActive(x2DiamondAvailable && !RemoteCfg.GetBool(RemoteCfg.Key.X2Diamond_Popup));
        if (x2DiamondAvailable && RemoteCfg.GetBool(RemoteCfg.Key.X2Diamond_Popup))
        {
            Util.ShowPopUp("X2Diamond");
        }

        // Reset first because ShowNextSong assigns nextSong only when it finds a song, and the
        // handlers must not act on a previous round's offer.
        nextSong = null;
        selectedBallID = -1;
        if (!ShowNextBall())
        {
            ShowNextSong();
        }
        // Unity stops both coroutines if the object is deactivated before they finish.
        StartCoroutine(MakeStarEffect());
        StartCoroutine(ShowAd());
    }

    void OnDisable()
    {
        // Hides the stars so the next opening starts with them hidden until MakeStarEffect turns
        // them on.
        if (effect)
        {
            star1.SetActive(false);
            star2.SetActive(false);
            star3.SetActive(false);
        }
    }

    public void X2Diamond_Click()
    {
        // Acts only while the x2 button is shown.
        if (x2Diamond.activeSelf)
        {
            SoundManager.instance.PlayGameButton();
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.X2DIAMOND, null, true);
        }
    }

    public void X2DiamondFinish()
    {
        diamondIcon.transform.localPosition = Util.SetPositionX(diamondIcon.transform.localPosition, 15);
        x2Diamond.SetActive(false);
        // With diamonds earned, TopBar gets the same amount again and the round total doubles,
        // e.g. 30 credits 30 more and shows 60; with none, Diamond_Video_1st is granted instead.
        if (GameController.controller.diamond > 0)
        {
            TopBar.instance.UpdateDiamond(GameController.controller.diamond, Income_Type.VIDEO_X2);
            GameController.controller.diamond *= 2;
        }
        else
        {
            TopBar.instance.UpdateDiamond(RemoteCfg.GetInt(RemoteCfg.Key.Diamond_Video_1st), Income_Type.VIDEO_X2);
            GameController.controller.diamond += RemoteCfg.GetInt(RemoteCfg.Key.Diamond_Video_1st);
        }
    }

    public void Rank_Click()
    {
        string path = CoreData.instance.GetCurrentSong().path;
        // Local songs have no leaderboard.
        if (!RemoteFilesData.instance.IsLocalSong(path))
        {
            SoundManager.instance.PlayGameButton();
            // Opens the board only if none exists yet, so repeated taps do not stack popups.
            if (BoardManager.instance == null)
            {
                GameObject boardObj = Util.ShowPopUp("LeaderBoard");
                boardObj.GetComponent<BoardManager>().SetupBoard(Util.SongToBoardId(path), CoreData.GetBestScore(path));
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Each step is score times deltaTime, so the count takes about one second whatever the
        // score; score 200 at 60 fps adds about 3.3 per frame. Once reached or passed, the exact
        // value is shown.
        if (scoreUpdate < score)
        {
            scoreUpdate += Time.deltaTime * score;
            scoreText.text = Mathf.Round(scoreUpdate).ToString();
        }
        else
        {
            scoreText.text = score.ToString();
        }

        // The target is read every frame, so the counter keeps climbing as star bonuses raise the
        // total.
        if (diamondUpdate < GameController.controller.diamond)
        {
            diamondUpdate += Time.deltaTime * GameController.controller.diamond;
            diamondText.text =  "+" + Mathf.Round(diamondUpdate).ToString();
        }
        else
        {
            diamondText.text = "+" + GameController.controller.diamond.ToString();
        }
    }

    /// <summary>
    /// Each earned star starts at 13 times defaultCurve(1) and shrinks as starEffect drops by 3 per
    /// second, about a third of a second per star, then snaps to unit size.
    /// </summary>
    IEnumerator MakeStarEffect()
    {
        yield return new WaitForSeconds(0.5f);
        Vector3 starSize = new Vector3(1, 1, 0);
        float starEffect;
        if (stars >= 1)
        {
            star1.SetActive(true);
            starEffect = 1;
            while (starEffect > 0)
            {
                star1.transform.localScale = Configuration.instance.defaultCurve.Evaluate(starEffect) * 13 * starSize;
                starEffect = starEffect - Time.deltaTime * 3;
                yield return null;
            }
            star1.transform.localScale = starSize;
            MakeCameraEffect();
            SoundManager.instance.PlayStar();
            // Bonus only for stars above the old best; with oldStars 1 and stars 3, stars 2 and 3
            // pay.
            if (oldStars < 1)
            {
                UpdateDiamondStarBonus();
            }
        }
        if (stars >= 2)
        {
            star2.SetActive(true);
            starEffect = 1;
            while (starEffect > 0)
            {
                star2.transform.localScale = Configuration.instance.defaultCurve.Evaluate(starEffect) * 13 * starSize;
                starEffect = starEffect - Time.deltaTime * 3;
                yield return null;
            }
            star2.transform.localScale = starSize;
            MakeCameraEffect();
            SoundManager.instance.PlayStar();
            if (oldStars < 2)
            {
                UpdateDiamondStarBonus();
            }
        }
        if (stars >= 3)
        {
            star3.SetActive(true);
            starEffect = 1;
            while (starEffect > 0)
            {
                star3.transform.localScale = Configuration.instance.defaultCurve.Evaluate(starEffect) * 13 * starSize;
                starEffect = starEffect - Time.deltaTime * 3;
                yield return null;
            }
            star3.transform.localScale = starSize;
            MakeCameraEffect();
            SoundManager.instance.PlayStar();
            if (oldStars < 3)
            {
                UpdateDiamondStarBonus();
            }
        }

        // Players without ads never see the x2 video, so their total is doubled here: TopBar is
        // credited the current total and the round total becomes twice it.
        if (Configuration.instance.isNoAds)
        {
            TopBar.instance.UpdateDiamond(GameController.controller.diamond, Income_Type.NONE);
            GameController.controller.diamond += GameController.controller.diamond;
            diamondText.text = "+" + GameController.controller.diamond.ToString();
        }
        yield return new WaitForSeconds(0.5f);
        // Runs after the stars, bonuses and doubling, half a second after the last star.
        CheckAchievements();
    }

    void UpdateDiamondStarBonus()
    {
        // Credits the bonus both to the top bar and to the round total shown in diamondText.
        int bonus = RemoteCfg.GetInt(RemoteCfg.Key.Diamond_StarBonus);
        TopBar.instance.UpdateDiamond(bonus, Income_Type.COLLECT_STARS);
        GameController.controller.diamond += bonus;
        diamondText.text = "+" + GameController.controller.diamond.ToString();
    }

    void MakeCameraEffect()
    {
        Vector3 shakeTranslation = new Vector3(0.1f, 0.1f, 0f);
        // Shakes this screen's own object by 0.1 units for 0.1 seconds.
        iTween.ShakePosition(gameObject, shakeTranslation, 0.1f);
    }

    public void NextSong_Click()
    {
        // A visible Play button means the song is already open.
        if (unlockSongPlay.activeSelf)
        {
            NextSongPlay();
        }
        else
        {
            NextSongUnlock();
        }
    }

    public void NextBall_Click()
    {
        SoundManager.instance.PlayGameButton();
        if (unlockBall.transform.Find("Btn/Play").gameObject.activeSelf)
        {
            // Play branch: equips the ball on the live Ball and replays the same song.
            CoreData.SetSelectedBall(selectedBallID);
            Ball.b.mr.material = Util.GetBallMaterial(CoreData.GetSelectedBall());
            Replay();
        }
        else if (unlockBall.transform.Find("Btn/Purchase").gameObject.activeSelf)
        {
            // Balance is checked again because it may have changed since the offer was built.
            if (CoreData.instance.GetDiamonds() >= RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball))
            {
                // A negative amount deducts the price.
                TopBar.instance.UpdateDiamond(-RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball), Income_Type.NONE);
                CoreData.SetOpenBall(selectedBallID, 0, true);
                unlockBall.transform.Find("Btn/Play").gameObject.SetActive(true);
                unlockBall.transform.Find("Btn/Purchase").gameObject.SetActive(false);
                AnalyticHelper.ScreenResult("BallUnlock_Diamond");
                Util.GoToGamePlay(null);
            }
            else
            {
                // Not enough diamonds: asks for Price_Ball through the need-more prompt.
                Util.ShowNeedMore(RemoteCfg.GetInt(RemoteCfg.Key.Price_Ball), VIDEOREWARD.UNLOCKBALL, null);
            }
        }
        else
        {
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKBALL, null, true);
            AnalyticHelper.ScreenResult("BallUnlock_Video");
        }
    }

    public void NextSongUnlock()
    {
        if (nextSong != null)
        {
            SONGTYPE songType = CoreData.GetSongType(nextSong.path, nextSong.type);
            if (songType == SONGTYPE.OPEN_WITH_VIDEO)
            {
                SoundManager.instance.PlayGameButton();
                AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCKSONG, null, true);
                AnalyticHelper.ScreenResult("SongUnlock_Video");
            }
            else if (CoreData.instance.GetDiamonds() >= nextSong.diamonds)
            {
                CoreData.instance.SetOpenSong(nextSong.path, nextSong.diamonds, true);
                unlockSongPlay.SetActive(true);
                unlockSongPrice.transform.parent.gameObject.SetActive(false);
                unlockSongDesc.text = LocalizationManager.instance.GetLocalizedValue("SONG_UNLOCKED");
                AnalyticHelper.ScreenResult("SongUnlock_Diamond");
                Util.GoToGamePlay(nextSong.path);
            }
            else
            {
                Util.ShowNeedMore(nextSong.diamonds, VIDEOREWARD.UNLOCKSONG, null);
            }
        }
    }

    public void NextBall_VideoCompleted()
    {
        // Skips when no ball was picked this opening.
        if (selectedBallID >= 0)
        {
            CoreData.SetOpenBall(selectedBallID, 0, true);
            unlockBall.transform.Find("Btn/Play").gameObject.SetActive(true);
            unlockBall.transform.Find("Btn/Video").gameObject.SetActive(false);
            Util.GoToGamePlay(null);
        }
    }

    public void NextSong_VideoCompleted()
    {
        if (nextSong != null)
        {
            string path = nextSong.path;
            // Passes 0 where the diamond unlock passes nextSong.diamonds.
            CoreData.instance.SetOpenSong(path, 0, true);
            unlockVideo.SetActive(false);
            unlockSongPlay.SetActive(true);
            unlockSongDesc.text = LocalizationManager.instance.GetLocalizedValue("SONG_UNLOCKED");
            Util.GoToGamePlay(path);
        }
    }

    public void NextSongPlay()
    {
        SoundManager.instance.PlayGameButton();
        Util.GoToGamePlay(nextSong.path);
    }

    public void Replay()
    {
        // retry counts replays for this component's lifetime and goes to analytics; the
        // PlayerPrefs value is the stored total across sessions.
        retry++;
        PlayerPrefs.SetInt("retry", PlayerPrefs.GetInt("retry", 0) + 1);
        SoundManager.instance.PlayGameButton();
        GameController.controller.GamePrepare();
        AnalyticHelper.Song(SONG_STATUS.song_start, Spawner.s.song, 0, retry, SONG_PLAY_COST.Free);
        // Deactivating runs OnDisable and stops this screen's coroutines.
        gameObject.SetActive(false);
        AnalyticHelper.ButtonClick(FIRE_EVENT.Button_Replay);
    }

    public void Share()
    {
        SoundManager.instance.PlayGameButton();
        StartCoroutine(TakeSSAndShare());
    }

    IEnumerator TakeSSAndShare()
    {
        // Waiting for the end of the frame makes ReadPixels capture the fully rendered screen.
        yield return new WaitForEndOfFrame();

        string fileName = "screenshot.png";
        try
        {
            Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            screenshot.Apply();
            // The same file name is reused, so each share overwrites the previous screenshot in
            // the temporary cache.
            string filePath = Path.Combine(Application.temporaryCachePath, fileName);
            File.WriteAllBytes(filePath, screenshot.EncodeToPNG());

            // To avoid memory leaks
            Destroy(screenshot);
            string shareText = "What an awesome trending music game! \nVery funny, exicting, and challenge!\nCheck it Out! 👉" + Application.productName + "👈 \n#" + Application.productName.Replace(" ", string.Empty);
            shareText = shareText + " \n" + Util.GetAppUrl();
            new NativeShare().AddFile(filePath, null)
                .SetSubject(Application.productName).SetText(shareText)
                .Share();

        }
        catch (Exception e)
        {
            // Errors become an on-screen message instead of escaping the coroutine.
            Util.ShowMessage("Error: " + e, 0);
        }
    }
}
