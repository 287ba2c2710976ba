using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public partial class AdsManager : MonoBehaviour
{
    /// <summary>
    /// Reward kind of the rewarded video in progress; GetPlacement and CheckCompleteAdRewarded
    /// branch on it when the ad's callbacks arrive.
    /// </summary>
    [HideInInspector] public VIDEOREWARD rewardType;
    Transform source;

    //MAIN
    [HideInInspector] public AdNetwork adn;
    public AdNetwork mainAdn;
    public AdNetwork secondaryAdn;
    public List<string> secondaryCountries;

    /// <summary>
    /// Game time (Time.time, seconds) before which RequestInterstitialVideo holds back an
    /// interstitial unless the game-count limit is reached.
    /// </summary>
    float nextAdsTime = 0;
    int nextGameCount = 0;
    public bool isInterstitialAdShow = false;
    /// <summary>
    /// Counts reward callbacks for one video; the reward is granted only when it reaches exactly 2,
    /// so it must be reset before each rewarded video.
    /// </summary>
    public int rewardCompleteStep;
    VIDEOREWARD interstitialType = VIDEOREWARD.SKIPABLE_ENDGAME;
    bool isFirst = true;

    public static AdsManager instance;
    public bool isInited = false;
    public bool isCaching = false;
    public bool allowBanner = true;

    /// <summary>
    /// Keeps the first AdsManager across scene loads and destroys any later copy, so every ad
    /// callback reaches the one instance.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            adn = mainAdn;
            DontDestroyOnLoad(gameObject);
#if !UNITY_EDITOR && UNITY_ANDROID
            // The Android ad shell reports rewards to the AndroidCustomAPI object; it is made once
            // when the app opens.
            Module.InitAndroidCustomAPI();
#endif
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    public void Init()
    {
        adn.init();
        // The first interstitial waits Ad_DelayBeforeFirstFS; the first load also caches a video.
        SetNextAdsTime(0);
        StartCoroutine(LoadAdData(0f, true));
        LoadBanner();
    }

    public void ChangeAdn()
    {
        adn = mainAdn;
        adn.init();
        adn.bannerStatus = AdNetwork.BANNER_STATUS.LOADING;
        StartCoroutine(PrepareShowBanner());
    }

    IEnumerator PrepareShowBanner()
    {
        yield return new WaitForSeconds(1f);
        adn.loadBanner();
    }


    /// <summary>
    /// Returns an analytics placement name for the current reward type, chosen by which screen is
    /// present; returns null when no screen matches.
    /// </summary>
    public string GetPlacement()
    {
        switch (rewardType)
        {
            case VIDEOREWARD.UNLOCKBALL:
                // Checks run in this order, so when several screens exist the first match wins.
                if (BallList.instance != null && BallList.instance.gameObject.activeSelf)
                {
                    return "character_collection";
                }
                if (FreeVideo.instance != null)
                {
                    return "character_freegift";
                }
                if(UIController.ui != null && UIController.ui.gameover.activeSelf)
                {
                    return "character_result";
                }
                break;
            case VIDEOREWARD.UNLOCKSONG:
                if (source != null)
                {
                    SongItem songitem = source.GetComponent<SongItem>();
                    if(songitem != null && RemoteFilesData.instance.songList.ContainsKey(songitem.songID))
                    {
                        if (RemoteFilesData.instance.songList[songitem.songID].type == SONGTYPE.PUSH.ToString()
                            || RemoteFilesData.instance.songList[songitem.songID].type == SONGTYPE.HIDE.ToString())
                            return "trial_home";
                    }
                }
                if (FreeVideo.instance != null)
                {
                    return "stage_freegift";
                }
                if (HomeManager.instance != null)
                {
                    return "stage_home";
                }
                if (UIController.ui != null && UIController.ui.gameover.activeSelf)
                {
                    return "stage_result";
                }
                break;
            case VIDEOREWARD.CONTINUE:
                    // Every continue is reported as the same placement, whatever the screen.
                    return "reborn";
            case VIDEOREWARD.GETDIAMOND:
                if (FreeVideo.instance != null)
                {
                    return "diamond_freegift";
                }
                if (Shop.instance != null)
                {
                    return "diamond_shop";
                }
                break;
            case VIDEOREWARD.X2DIAMOND:
                return "double";
            case VIDEOREWARD.CHALLENGE:
                return "challenge_home";
        }
        return null;
    }

    /// <summary>
    /// After a three-second wait, hides the overlay and retries the rewarded video with the same
    /// reward type and source.
    /// </summary>
    IEnumerator WatingRewardedVideo()
    {
        yield return new WaitForSeconds(3f);
        SceneFader.instance.HideOverlay();
        ShowRewardAds(rewardType, source, false);
    }

    public void InterstitialAdReadyEvent()
    {
        isCaching = false;
        AnalyticHelper.FireString(FIRE_EVENT.fad_game_cached.ToString());
    }

    /// <summary>
    /// Called after each game. An interstitial shows once the delay has passed or the game count
    /// reaches the remote limit; with a limit of 3 it shows on the third game even if the delay is
    /// still running.
    /// </summary>
    public void RequestInterstitialVideo()
    {
        if (!Configuration.instance.isNoAds && !Configuration.instance.isDebug)
        {
            isInterstitialAdShow = false;
            nextGameCount++;
            if (Time.time > nextAdsTime || nextGameCount >= RemoteCfg.GetInt(RemoteCfg.Key.Ad_MaxGamesBetweenFS))
            {
                ShowInterstitialVideo(VIDEOREWARD.SKIPABLE_ENDGAME);
            }
        }
    }

    /// <summary>
    /// Restarts the game count and the delay. opt 0 uses the delay before the first interstitial, 1
    /// the delay between interstitials, and any other value the delay after a rewarded video.
    /// </summary>
    public void SetNextAdsTime(int opt)
    {
        nextGameCount = 0;
        if (opt == 0)
        {
            nextAdsTime = Time.time + RemoteCfg.GetInt(RemoteCfg.Key.Ad_DelayBeforeFirstFS);
        }
        else if (opt == 1)
        {
            nextAdsTime = Time.time + RemoteCfg.GetInt(RemoteCfg.Key.Ad_DelayBetweenFS);
        }
        else
        {
            nextAdsTime = Time.time + RemoteCfg.GetInt(RemoteCfg.Key.Ad_DelayBetweenRVAndFS);
        }
    }

    /// <summary>
    /// isCaching stops a second interstitial request while one is loading; the ready and
    /// load-failed callbacks clear it.
    /// </summary>
    IEnumerator LoadAdData(float delay = 0f, bool isFirstLoad = false)
    {
        if (!Configuration.instance.isNoAds)
        {
            if (delay > 0) yield return new WaitForSeconds(delay);
            if (!adn.isInterstitialVideoAvailable())
            {
                if (!isCaching)
                {
                    isCaching = true;
                    AnalyticHelper.FireString(FIRE_EVENT.fad_game_request.ToString());
                    adn.cacheInterstitialVideo();
                }

            }
            else
            {
                isCaching = false;
            }
        }


        // The rewarded video is cached here only on the first load, even in no-ads mode.
        if (isFirstLoad)
        {
            if (!adn.isAdVideoAvailable())
            {
                adn.cacheAdVideo();
            }
        }
    }

    public void LoadBanner()
    {
        if (!Configuration.instance.isNoAds && allowBanner)
        {
            adn.loadBanner();
        }
    }

    /// <summary>
    /// Shows the banner only while the SceneFader canvas is hidden; otherwise hides it so it cannot
    /// cover the fade.
    /// </summary>
    public void ShowBanner()
    {
        if (IsBannerAvaliable())
        {
            if (!SceneFader.instance.canvas.activeSelf)
            {
                adn.showBanner();
            }
            else
            {
                adn.hideBanner();
            }
        }
    }

    public void HideBanner()
    {
        if (IsBannerAvaliable())
        {
            adn.hideBanner();
        }
    }

    public bool IsBannerAvaliable()
    {
        return true;
    }


    /// <summary>
    /// Without a ready interstitial, nothing shows this time; a load is started for the next
    /// request.
    /// </summary>
    public void ShowInterstitialVideo(VIDEOREWARD type)
    {
        AnalyticHelper.Fad(Click_Impression.request);
        interstitialType = type;
        if (isFirst)
        {
            isFirst = false;
        }
        if (adn.isInterstitialVideoAvailable())
        {
            ToggleGameActivities(true);
            AnalyticHelper.Fad(Click_Impression.impression);
            adn.showInterstitialVideo();
        }
        else
        {
            StartCoroutine(LoadAdData());
        }
    }

    public void InterstitialAdClickedEvent()
    {
        AnalyticHelper.Fad(Click_Impression.click);
    }

    public void RewardedVideoClickedEvent()
    {
        AnalyticHelper.Rad(Click_Impression.click, rewardType);
        AnalyticHelper.FP_Event("ads_" + rewardType + "_rv3", true);
    }

    public void InterstitialAdLoadFailedEvent(string error)
    {
        isCaching = false;
        AnalyticHelper.Fad(Click_Impression.loadfailed);
    }

    public void ToggleGameActivities(bool isPause = true)
    {
        if (isPause)
        {
            isInterstitialAdShow = true;
        }
        else
        {
            isInterstitialAdShow = false;
        }
    }

    /// <summary>
    /// Closing an interstitial restarts the between-ads delay and preloads the next one.
    /// </summary>
    public void InterstitialAdClosedEvent()
    {
        SetNextAdsTime(1);
        ToggleGameActivities(false);
        StartCoroutine(LoadAdData());

    }

    public void RewardedVideoAdRewardedEvent()
    {
        CheckCompleteAdRewarded();
    }

    /// <summary>
    /// The rewarded and closed callbacks can arrive in either order; each one adds a step, and the
    /// reward is granted when the second arrives.
    /// </summary>
    public void RewardedVideoAdClosedEvent()
    {
        ToggleGameActivities(false);
        adn.cacheAdVideo();
        CheckCompleteAdRewarded();
    }

    /// <summary>
    /// On the second step, the reward goes to the first screen in each chain that exists. A third
    /// call, or a step count not reset to 0, never grants it again.
    /// </summary>
    public void CheckCompleteAdRewarded()
    {
        rewardCompleteStep++;
        if (rewardCompleteStep == 2)
        {
            // A finished rewarded video delays the next interstitial by the
            // rewarded-to-interstitial gap.
            SetNextAdsTime(2);
            AnalyticHelper.Rad(Click_Impression.finish, rewardType);
            AnalyticHelper.FP_Event("ads_" + rewardType + "_rv5", true);
            switch (rewardType)
            {
                case VIDEOREWARD.UNLOCKBALL:
                    if (FreeVideo.instance != null)
                    {
                        FreeVideo.instance.CompletedVideoAds();
                    }
                    else if (BallList.instance != null)
                    {
                        BallList.instance.UnlockBall();
                    }
                    else if(UIController.ui != null)
                    {
                        UIController.ui.gameover.GetComponent<GameCompletedUI>().NextBall_VideoCompleted();
                    }
                    else
                    {
                    }
                    break;
                case VIDEOREWARD.UNLOCKSONG:
                    if (FreeVideo.instance != null)
                    {
                        FreeVideo.instance.CompletedVideoAds();
                    }
                    else if (source != null)
                    {
                        SongList.instance.OpenSongAndPlay(source, 0);
                    }
                    else if (UIController.ui != null)
                    {
                        UIController.ui.gameover.GetComponent<GameCompletedUI>().NextSong_VideoCompleted();
                    }
                    else
                    {
                    }
                    break;
                case VIDEOREWARD.CONTINUE:
                    if (GameController.controller != null)
                    {
                        GameController.controller.GameContinue(SONG_PLAY_COST.RewardVideo);
                        UIController.ui.continueui.SetActive(false);
                    }
                    else
                    {
                    }
                    break;
                case VIDEOREWARD.GETDIAMOND:
                    TopBar.instance.UpdateDiamond(Configuration.instance.diamondsVideoBonus, Income_Type.VIDEO);
                    if (VideoDiamondBtn.instance != null)
                    {
                        VideoDiamondBtn.instance.IncreaseDiamondsVideoBonus();
                    }
                    else
                    {

                    }
                    break;
                case VIDEOREWARD.X2DIAMOND:
                    if (X2Diamond.instance != null)
                    {
                        X2Diamond.instance.X2DiamondFinish();
                    }
                    else if (UIController.ui != null)
                    {
                        UIController.ui.gameover.GetComponent<GameCompletedUI>().X2DiamondFinish();
                    }
                    else
                    {
                    }
                    break;
                case VIDEOREWARD.UPLOADSONG:
                    if (SongList.instance != null)
                    {
                        SongList.instance.AskConfirmPermission();
                    }
                    else
                    {
                    }
                    break;
                case VIDEOREWARD.LUCKY_SPIN:
                    if (LuckySpin.instance != null)
                    {
                        LuckySpin.instance.Spin();
                    }
                    break;
                default:
                    break;
            }
            if (NeedDiamonds.instance != null)
            {
                NeedDiamonds.instance.CompleteReward();
            }
        }
    }

    /// <summary>
    /// A skipped video grants nothing; an open continue screen is cancelled so the game does not
    /// wait for a reward.
    /// </summary>
    public void RewardedVideoAdSkipped()
    {
        adn.cacheAdVideo();
        if (UIController.ui != null && UIController.ui.continueui.activeSelf)
        {
            UIController.ui.continueui.GetComponent<ContinueUI>().Cancel();
        }
    }

    /// <summary>
    /// A failed show still adds a step, so a failure together with one other callback grants the
    /// reward.
    /// </summary>
    public void RewardedVideoAdShowFailedEvent(string error)
    {
        CheckCompleteAdRewarded();
        ToggleGameActivities(false);
        AnalyticHelper.Rad(Click_Impression.showfailed, rewardType);
        AnalyticHelper.FP_Event("ads_" + rewardType + "_fb_rv6", true);
    }

    public void RewardedVideoAdEndedEvent()
    {

    }

    public void OnApplicationPause(bool pauseStatus)
    {
        if (adn != null)
        {
            adn.appPause(pauseStatus);
        }
    }

}
