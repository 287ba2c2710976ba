/*
 * Creates each run-long manager as its own GameObject and then the loading canvas. LoadingScript
 * is created last, with its loadingTime set to 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The first scene: the managers that live for the whole run, and the loading screen.
    /// </summary>
    public static class InitScene
    {
        /// <summary>
        /// BallCount sizes both the gradient array here and HomeScene's ball buttons, keeping the
        /// two counts equal.
        /// </summary>
        public const int BallCount = 12;

        public static void Build()
        {
            Make.Go("RemoteCfg").Add<RemoteCfg>();
            // The default curve is linear, mapping 0 to 0 and 1 to 1.
            Make.Go("Configuration").Add<Configuration>().defaultCurve = AnimationCurve.Linear(0, 0, 1, 1);
            Make.Go("RemoteFilesData").Add<RemoteFilesData>();
            CoreData core = Make.Go("CoreData").Add<CoreData>();
            core.ballGradient = BallGradients();
            core.achievementList = AchievementList();
            Make.Go("FirebaseSDK").Add<FirebaseSDK>();
            Make.Go("CoreUser").Add<CoreUser>();
            Make.Go("InAppPurchaser").Add<InAppPurchaser>();

            // One object carries the IronSource adapter, AdsManager and AppsFlyerInit. Both the
            // main and secondary ad references point at the same adapter, and the list of
            // secondary countries is empty.
            GameObject ads = Make.Go("AdsManager");
            AdIronSource ironSource = ads.Add<AdIronSource>();
            ironSource.androidAppKey = "local-app-key";
            AdsManager adsManager = ads.Add<AdsManager>();
            adsManager.mainAdn = ironSource;
            adsManager.secondaryAdn = ironSource;
            adsManager.secondaryCountries = new List<string>();
            ads.Add<AppsFlyerInit>().appsFlyerKey = "local-dev-key";

            Make.Go("AnalyticHelper").Add<AnalyticHelper>();
            // AudioPlayer shares SoundManager's object. SoundManager's Awake marks that object
            // DontDestroyOnLoad, so AudioPlayer persists with it.
            GameObject sound = Make.Go("SoundManager");
            sound.Add<AudioPlayer>();
            sound.Add<SoundManager>();
            Make.Go("LocalizationManager").Add<LocalizationManager>();
            // SuperpoweredSDK's Awake keeps this object across scene loads, so the music player
            // outlives the first scene.
            Make.Go("SuperpoweredSDK").Add<SuperpoweredSDK>();
            BuildFader();

            Make.Ui("UICanvas").Add<Canvas>();
            Make.Go("LoadingScript").Add<LoadingScript>().loadingTime = 1f;
        }

        static void BuildFader()
        {
            GameObject root = Make.Go("SceneFader");
            SceneFader fader = root.Add<SceneFader>();
            // The fader canvas is a child of SceneFader. Its Loading text, Overlay and LoadingBar
            // start inactive.
            GameObject canvas = Make.Ui("Canvas", root.transform, false);
            canvas.Add<Canvas>();
            fader.canvas = canvas;
            fader.curve = AnimationCurve.Linear(0, 0, 1, 1);
            fader.img = Make.Image("Fade", canvas);
            fader.text = Make.Text("Loading", canvas, "Loading...", false);
            fader.overlay = Make.Ui("Overlay", canvas, false);
            fader.loadingBar = Make.Ui("LoadingBar", canvas, false);
            fader.loadingProgress = Make.Image("Progress", fader.loadingBar);
            fader.percent = Make.Text("Percent", fader.loadingBar);
            // Cancel calls the fader's AbortDownload.
            Make.Button("Cancel", fader.loadingBar, fader, "AbortDownload");
        }

        /// <summary>
        /// One trail gradient per ball, which also sets how many balls there are.
        /// </summary>
        static Gradient[] BallGradients()
        {
            Gradient[] gradients = new Gradient[BallCount];
            for (int i = 0; i < BallCount; i++)
            {
                gradients[i] = new Gradient();
                // The tip colour moves from white toward orange-red by i/12. Ball 6 gets (1, 0.65,
                // 0.55), and ball 11 stops at t≈0.917, never reaching the end colour. Alpha runs
                // from 1 at the head to 0 at the tail.
                Color color = Color.Lerp(Color.white, new Color(1f, 0.3f, 0.1f), i / (float)BallCount);
                gradients[i].colorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(color, 1f) };
                gradients[i].alphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) };
            }
            return gradients;
        }

        static List<AchievementObj> AchievementList()
        {
            List<AchievementObj> list = new List<AchievementObj>();
            foreach (AchievementType type in Enum.GetValues(typeof(AchievementType)))
            {
                // The sign-in and share tasks are rows of their own on the achievements panel.
                if (type != AchievementType.NONE && type != AchievementType.LOGIN_1ST && type != AchievementType.FB_SHARE && type != AchievementType.TWITTER_SHARE)
                {
                    // Each remaining enum value gets one AchievementObj, in the order
                    // Enum.GetValues returns them, ascending by value.
                    list.Add(new AchievementObj { type = type });
                }
            }
            return list;
        }
    }
}
