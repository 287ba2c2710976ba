/*
 * Fades the screen to black between scenes and, when a song is given, downloads it if needed and
 * loads its audio before the next scene loads. One instance persists across scenes; FadeTo starts
 * FadeOut, the sceneLoaded callback starts FadeIn, and isAnimated keeps a second FadeTo from
 * starting while one runs. FadeOut ends by letting the scene activate, which fires the callback,
 * and an error stored with SetError is shown after the fade-in. Failures hide the canvas, show a
 * message and clear isAnimated so a new attempt can start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class SceneFader : MonoBehaviour {
    public static SceneFader instance;
    public Image img;
    public Text text;
    public AnimationCurve curve;
    public GameObject canvas;
    AsyncOperation async;
    [HideInInspector]
    public bool isAnimated = false;
    float tSpeed;
    public GameObject loadingBar;
    public GameObject overlay;
    public Image loadingProgress;
    public Text percent;
    string messageError;
    /// <summary>
    /// Black fade colour whose alpha is set from the curve on each frame of either fade.
    /// </summary>
    Color tColor = new Color(0, 0, 0 ,0);
    float startLoadTime;
    /// <summary>
    /// Seconds allowed for each wait on song data and on audio readiness before the load counts as
    /// failed.
    /// </summary>
    float loadSongTime = 5f;
    public bool allowFadeIn = true;

    void Awake () {
        if (instance == null)
        {
            instance = this;
            // Kept across scene loads so the fade overlay and a running coroutine survive the
            // scene change.
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
        {
            Destroy(gameObject);
        }
    }

    void Start () {
        SceneManager.sceneLoaded += OnSceneLoaded;
        // The step is fixed from one frame's time at Start, so fade length counts in frames: a
        // 0.02 s frame gives 0.06 per frame, about 17 frames per fade.
        tSpeed = Time.deltaTime * 3;
    }

    public void ShowOverlay()
    {
        canvas.SetActive(true);
        overlay.SetActive(true);
    }

    public void HideOverlay()
    {
        canvas.SetActive(false);
        overlay.SetActive(false);
    }

    public void SetError(string error)
    {
        messageError = error;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        isAnimated = false;

        // Clearing allowFadeIn skips exactly one fade-in; the flag is restored here so the next
        // load fades again.
        if (allowFadeIn)
        {
            StartCoroutine(FadeIn());
        }
        else
        {
            allowFadeIn = true;
        }
    }

    public void FadeTo(string scene, string song = null) {
        AdsManager.instance.HideBanner();
        if (!isAnimated)
        {
            isAnimated = true;
            StartCoroutine(FadeOut(scene, song));
        }
    }

    IEnumerator FadeIn()
    {
        img.canvasRenderer.SetAlpha(1.0f);
        text.gameObject.SetActive(false);
        loadingBar.SetActive(false);
        float t = 1;

        while (t > 0) {
            t -= tSpeed;
            tColor.a = curve.Evaluate(t);
            img.color = tColor;
            yield return null;
        }

        canvas.SetActive(false);
        if (messageError != null)
        {
            Util.ShowMessage(messageError, 1);
            messageError = null;
        }
        AdsManager.instance.ShowBanner();
    }

    IEnumerator FadeOut(string scene, string song = null) {
        if (song != null)
        {
            CoreData.SetCurrentSong(song);
        }
        canvas.SetActive(true);
        loadingBar.SetActive(false);
        float t = 0;
        bool isNewData = false;

        // A remote song must be listed in songList, otherwise loading fails before any fade;
        // isNewData means its data has to be downloaded first.
        if (song != null && ! RemoteFilesData.instance.IsLocalSong(song))
        {
            if (! RemoteFilesData.instance.songList.ContainsKey(song))
            {
                DownloadFailed(scene);
                yield break;
            }
            isNewData = RemoteFilesData.instance.IsNewData(song);
        }

        if (!isNewData)
        {
            img.canvasRenderer.SetAlpha(1.0f);
            while (t < 1)
            {
                t += tSpeed;
                tColor.a = curve.Evaluate(t);
                img.color = tColor;
                yield return null;
            }
        }

        // Downloads skip the fade: the home screen shows tips, or in gameplay the game-over panel
        // hides and the overlay goes 70% opaque.
        if (isNewData)
        {
            AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.DOWNLOAD_SONG, false);
            if (HomeManager.instance != null)
            {
                HomeManager.instance.ShowTips(2);
            }
            else if (UIController.ui != null)
            {
                UIController.ui.gameover.SetActive(false);
                tColor.a = 1;
                img.color = tColor;
                img.canvasRenderer.SetAlpha(0.7f);
            }
        }
        else
        {
            // Without a song, loading starts during the fade. A song's scene loads only once its
            // audio is ready, since a held load that is never let through blocks later loads.
            if (song == null)
            {
                async = SceneManager.LoadSceneAsync(scene);
                async.allowSceneActivation = false;
            }
            text.gameObject.SetActive(true);
        }

        if (song != null)
        {
            if (isNewData)
            {
                RemoteFilesData.instance.PrepareRemoteData(song);
                percent.text = string.Empty;
                loadingProgress.fillAmount = 0;
                loadingBar.SetActive(true);
                // Polls download status each frame while moving the progress bar; an error while
                // the status is NEED_UPDATE is treated as ready, and any other error fails the
                // load.
                while (RemoteFilesData.instance.currentFileStatus != FILE_DATA_STATUS.READY)
                {
                    if (RemoteFilesData.instance.GetError() != null)
                    {
                        if (RemoteFilesData.instance.currentFileStatus == FILE_DATA_STATUS.NEED_UPDATE)
                        {
                            RemoteFilesData.instance.currentFileStatus = FILE_DATA_STATUS.READY;
                            break;
                        }
                        DownloadFailed(scene);
                        yield break;
                    }
                    UpdateProgress();
                    yield return null;
                }
            }
            else
            {
                startLoadTime = Time.time;
            }

            // Waits for the song data to be ready, unless the song is local, failing after
            // loadSongTime seconds from startLoadTime.
            while (RemoteFilesData.instance.currentFileStatus != FILE_DATA_STATUS.READY && ! RemoteFilesData.instance.IsLocalSong(song))
            {
                if (Time.time - startLoadTime > loadSongTime)
                {
                    DownloadFailed(scene);
                    yield break;
                }
                yield return null;
            }

            if (Configuration.instance.isContentTool)
            {
                yield return new WaitForSeconds(3);
            }

            if (!RemoteFilesData.instance.IsLocalSong(song))
            {
                // Remote songs play from their downloaded local path; local songs pass the song
                // string straight to the audio SDK.
                SuperpoweredSDK.instance.LoadMusic(RemoteFilesData.LocalPath(song), false, false);
            }
            else
            {
                SuperpoweredSDK.instance.LoadMusic(song, false, false);
            }

            startLoadTime = Time.time;
            while (! SuperpoweredSDK.instance.IsReady())
            {
                if (Time.time - startLoadTime > loadSongTime)
                {
                    DownloadFailed(scene);
                    yield break;
                }
                yield return null;
            }

            SuperpoweredSDK.instance.UpdateMusicLength();
            RemoteFilesData.instance.LoadCurrentNoteData();

            // The scene load starts only now, after download and audio load.
            async = SceneManager.LoadSceneAsync(scene);
        }

        // For a song, async was just created and activates as soon as it finishes; without a song
        // this releases the load held since the fade began.
        async.allowSceneActivation = true;
    }

    public void AbortDownload()
    {
        // Stops FadeOut mid-wait as well as any fade-in running on this object.
        StopAllCoroutines();
        canvas.SetActive(false);
        isAnimated = false;

        if (HomeManager.instance == null)
        {
            Util.GoToHome();
        }
        else
        {
            HomeManager.instance.ShowHome();
        }
    }

    void DownloadFailed(string scene)
    {
        canvas.SetActive(false);
        // The message depends on the current song, which FadeOut set at its start when a song was
        // given.
        if (! RemoteFilesData.instance.IsLocalSong(CoreData.instance.GetCurrentSong().path))
        {
            Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("DOWNLOAD_FAILED"), 1);
        }
        else
        {
            Util.ShowMessage(LocalizationManager.instance.GetLocalizedValue("CANT_LOAD_SONG") + ": "
                + CoreData.instance.GetCurrentSong().path, 1);
        }
        isAnimated = false;
    }

    void UpdateProgress()
    {
        float tProgress = RemoteFilesData.instance.GetProgress();
        // The bar only moves forward, so a lower progress reading is ignored; a reading of 0.456
        // shows as 46%.
        if (tProgress > loadingProgress.fillAmount)
        {
            loadingProgress.fillAmount = RemoteFilesData.instance.GetProgress();
            percent.text = Math.Round((100 * loadingProgress.fillAmount)) + "%";
        }
    }
}
