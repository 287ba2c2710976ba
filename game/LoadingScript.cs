/*
 * Holds the loading screen for at least loadingTime and until remote files are ready, then moves
 * on once. With the intro on, it marks the game loaded as a tutorial, picks a theme for the
 * current song and goes straight to gameplay. Otherwise it activates a Home scene that Start
 * already began loading in the background. If the ready check still fails after 7 s, it calls
 * RemoteCfg's EndLoad on every following frame.
 */
using UnityEngine;

public class LoadingScript : MonoBehaviour {
    private bool moved;
    public float loadingTime;
    private float startWaitTime;
    private AsyncOperation async;

    void Start()
    {
        AnalyticHelper.instance.SetCurrentLocation(LOCATION_NAME.LOADING_GAME, false);
        startWaitTime = Time.time;
        if (!Configuration.IntroIsOn())
        {
            // The scene name is "Home2" when the Noel event flag is on and "Home" otherwise.
            async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Home" + (RemoteCfg.GetBool(RemoteCfg.Key.Enable_NoelEvent) ? "2" : string.Empty));
            // Holding activation lets the scene finish loading behind the loading screen until
            // ShowHome releases it.
            async.allowSceneActivation = false;
        }
        else
        {
            Configuration.instance.showFacebookLogin = false;
            Configuration.instance.isTutorial = true;
        }
    }
    void Update() {
        if (!Configuration.instance.gameloaded) {
            // moved keeps the intro branch from running again on later frames.
            if (Time.time - startWaitTime > loadingTime && RemoteFilesData.instance.IsReady() && !moved)
            {
                if (Configuration.IntroIsOn())
                {
                    Configuration.instance.GameLoaded(true);
                    moved = true;
                    string songId = CoreData.instance.GetCurrentSong().path;
                    CoreData.instance.SetSelectedThemeBySong(songId, false);
                    Debug.Log("StartTheme_" + CoreData.GetSelectedTheme(songId));
                    AnalyticHelper.FireString("StartTheme_" + CoreData.GetSelectedTheme(songId));
                    Util.GoToGamePlay(songId);
                }
                else
                {
					Configuration.instance.GameLoaded(false);
                    ShowHome();
                }
            } else if(Time.time - startWaitTime > 7f)
            {
                RemoteCfg.instance.EndLoad();
            }
        }
    }

    private void ShowHome()
    {
        SceneFader.instance.allowFadeIn = false;
        // async is set only when the intro is off, and this is the only path that reaches
        // ShowHome.
        async.allowSceneActivation = true;
    }
}
