/*
 * Assembles the theme scene in code. Register ties the scene name "Theme0" to Build and registers
 * asset factories: one tile prefab per PLATFORM_TYPE value, and two continue screen paths. Build
 * then creates, in order, the game controller, the camera with its overlay and colector, the ball,
 * the game items, the background canvas and spawner with their skins and road pieces, and last the
 * UI canvas. Components are linked by assigning each other's fields as the objects are created.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// A theme scene, where a song is played: camera, ball, tiles (from the Platform prefabs),
    /// the shared effects, and the game UI with its continue, results and pause screens. Every
    /// theme the game may pick loads Theme0, its fallback.
    /// </summary>
    public static class ThemeScene
    {
        public static void Register()
        {
            SceneManager.Register("Theme0", Build);
            // Registers one tile prefab per enum value, at "Platform/" plus the value's name;
            // PLATFORM_TYPE.PlatformNew, for example, becomes "Platform/PlatformNew".
            foreach (PLATFORM_TYPE type in System.Enum.GetValues(typeof(PLATFORM_TYPE)))
            {
                // The lambda captures this per-iteration copy, so each registered path builds the
                // tile of its own type.
                PLATFORM_TYPE tile = type;
                Make.Asset("Platform/" + tile, () => Tile(tile));
            }
            // Both continue paths share one factory, so either path yields the same screen layout.
            Make.Asset("ContinueUI/ContinueUI1", ContinueScreen);
            Make.Asset("ContinueUI/ContinueUI2", ContinueScreen);
        }

        static void Build()
        {
            GameObject controller = Make.Go("GameController");
            controller.Add<GameController>();

            GameObject cameraObject = Make.Go("Main Camera");
            // The MainCamera tag is what Unity's Camera.main searches for.
            cameraObject.tag = "MainCamera";
            cameraObject.Add<Camera>();
            // Starts 5 units up and 7 back from the origin, above and behind the ball, which is
            // placed at (0, 0.6, 0).
            cameraObject.transform.position = new Vector3(0, 5, -7);
            Follow follow = cameraObject.Add<Follow>();
            follow.overlay = Make.Go("Overlay", cameraObject.transform);
            // A child of the camera, so it travels with it; its local offset puts it 5 units below
            // the camera, and its box spans 200 by 100 units and is 1 unit deep.
            GameObject colector = Make.Go("Colector", cameraObject.transform);
            colector.transform.localPosition = new Vector3(0, -5, 0);
            colector.Add<BoxCollider>().size = new Vector3(200, 100, 1);
            // Kinematic, so physics does not move it; it goes only where its camera parent takes
            // it.
            colector.Add<Rigidbody>().isKinematic = true;
            colector.Add<Colector>();

            GameObject ballObject = Make.Go("Ball");
            ballObject.transform.position = new Vector3(0, 0.6f, 0);
            Ball ball = ballObject.Add<Ball>();
            // The ball's renderer, body and break effect are assigned straight into its fields as
            // they are created.
            ball.mr = ballObject.Add<MeshRenderer>();
            ball.rb = ballObject.Add<Rigidbody>();
            ballObject.Add<BoxCollider>();
            ball.brokenEffect = Make.Go("Broken", null, false).Add<ParticleSystem>();

            BuildItems();
            GameObject background = Make.Ui("Background");
            background.Add<Canvas>();
            Spawner spawner = Make.Go("Spawner").Add<Spawner>();
            spawner.followCamera = cameraObject;
            // Two skins, each adding its own background image under the same background canvas:
            // "Sky" in blue and "Dusk" in red-orange.
            spawner.skinSet = new[] { Skin(background, "Sky", new Color(0.2f, 0.6f, 1f)), Skin(background, "Dusk", new Color(1f, 0.4f, 0.3f)) };
            GameObject ground = Make.Go("Ground");
            spawner.groundParts = new List<MeshRenderer>();
            // Two road pieces, Road0 and Road1, under one Ground object, each with a separate new
            // Material so they do not share one instance.
            for (int i = 0; i < 2; i++)
            {
                MeshRenderer road = Make.Go("Road" + i, ground.transform).Add<MeshRenderer>();
                road.sharedMaterial = new Material();
                spawner.groundParts.Add(road);
            }
            spawner.roadOverlay = Make.Go("RoadOverlay", null, false).Add<SpriteRenderer>();

            BuildUi();
        }

        /// <summary>
        /// Fills one SkinSet: a background image named after the skin under the given canvas, the
        /// given block color, a white road, and new empty sprites plus 8×8 textures.
        /// </summary>
        static SkinSet Skin(GameObject background, string name, Color color)
        {
            SkinSet skin = new SkinSet();
            skin.bg = Make.Image(name, background, false);
            skin.blockColor = color;
            skin.roadColor = Color.white;
            skin.blockSprite = new Sprite();
            skin.shadowSprite = new Sprite();
            skin.psTexture = new Texture2D(8, 8);
            skin.road = new Texture2D(8, 8);
            return skin;
        }

        /// <summary>
        /// Creates the GameItems holder with its effect particle systems, the diamond and shadow
        /// objects, and a StarManager.
        /// </summary>
        static void BuildItems()
        {
            GameItems items = Make.Go("GameItems").Add<GameItems>();
            items.brustEffect = Make.Go("Burst", null, false).Add<ParticleSystem>();
            items.burnedEffect = Make.Go("Burned", null, false).Add<ParticleSystem>();
            items.trailParticleSystem = Make.Go("Trail", null, false).Add<ParticleSystem>();
            // Smoke is held by no field; it hangs under the trail's transform.
            Make.Go("Smoke", items.trailParticleSystem.transform).Add<ParticleSystem>();
            items.diamond = Make.Go("Diamond", null, false);
            items.shadowBall = Make.Go("Shadow", null, false);
            GameObject starsObject = Make.Go("Stars");
            StarManager stars = starsObject.Add<StarManager>();
            stars.stars = new GameObject[3];
            stars.effects = new ParticleSystem[3];
            // Stars and their effects pair up by index: Star0 with StarEffect0, up to Star2 with
            // StarEffect2.
            for (int i = 0; i < 3; i++)
            {
                stars.stars[i] = Make.Go("Star" + i, starsObject.transform, false);
                stars.effects[i] = Make.Go("StarEffect" + i, starsObject.transform, false).Add<ParticleSystem>();
            }
            items.starManager = stars;
        }

        /// <summary>
        /// One canvas carries the UIController, whose gameui, pauseui and gameover fields get the
        /// game screen, the pause screen and the results root built below; the top bar comes from
        /// HomeScene.
        /// </summary>
        static void BuildUi()
        {
            GameObject canvas = Make.Ui("UICanvas");
            canvas.Add<Canvas>();
            UIController ui = canvas.Add<UIController>();

            HomeScene.BuildTopBar(canvas);

            GameObject gameUi = Make.Ui("GameUI", canvas, false);
            GameUI game = gameUi.Add<GameUI>();
            Make.Ui("bar", gameUi);
            // The visible string starts as "Tap to play"; the LocalizedText on the same object
            // carries the key TAP_TO_PLAY.
            Make.Text("TapToPlay", gameUi, "Tap to play").gameObject.Add<LocalizedText>().key = "TAP_TO_PLAY";
            HandEffect hands = Make.Ui("Hand", gameUi).Add<HandEffect>();
            hands.left = Make.Go("Left", hands.transform).Add<ParticleSystem>();
            hands.right = Make.Go("Right", hands.transform).Add<ParticleSystem>();
            game.handEffect = hands;
            ui.gameui = gameUi;

            GameObject pause = Make.Ui("PauseUI", canvas, false);
            ui.pauseui = pause.Add<PauseUI>();
            ui.pauseui.pauseTitle = Make.Text("Title", pause, "Hold to keep playing").gameObject;
            Make.Text("Resume", pause, "Tap to resume");

            ui.gameover = Results(canvas);
        }

        /// <summary>
        /// Builds the results screen under the canvas and returns its root, which BuildUi stores as
        /// ui.gameover.
        /// </summary>
        static GameObject Results(GameObject canvas)
        {
            GameObject root = Make.Ui("Results", canvas, false);
            GameCompletedUI results = root.Add<GameCompletedUI>();
            results.songName = Make.Text("SongName", root);
            results.scoreText = Make.Text("Score", root);
            results.bestScoreText = Make.Text("BestScore", root);
            results.diamondIcon = Make.Ui("DiamondIcon", root);
            results.diamondText = Make.Text("Diamonds", root);
            results.rankText = Make.Text("Rank", root);
            results.star1 = Make.Image("Star1", root, false).gameObject;
            results.star2 = Make.Image("Star2", root, false).gameObject;
            results.star3 = Make.Image("Star3", root, false).gameObject;
            results.starExplo = Make.Ui("StarExplosion", root, false);
            // Buttons are given a target component and the name of a method to call on it;
            // X2Diamond, for example, calls X2Diamond_Click on the results component.
            results.x2Diamond = Make.Button("X2Diamond", root, results, "X2Diamond_Click", null, false).gameObject;
            results.replayButton = Make.Button("Replay", root, results, "Replay");
            results.shareButton = Make.Button("Share", root, results, "Share");
            // Menu gets no target or method name here, unlike the other result buttons.
            results.menuButton = Make.Button("Menu", root, null, null);
            Make.Button("RankButton", root, results, "Rank_Click");

            // The next-song panel is itself a button. Its name, its description, the price text
            // inside a Price child, and its Play, Video and Purchase children are all kept in
            // results fields.
            results.unlockSong = Make.Button("NextSong", root, results, "NextSong_Click", null, false).gameObject;
            results.unlockSongName = Make.Text("Name", results.unlockSong);
            results.unlockSongDesc = Make.Text("Desc", results.unlockSong);
            results.unlockSongPrice = Make.Text("Text", Make.Ui("Price", results.unlockSong));
            results.unlockSongPlay = Make.Ui("Play", results.unlockSong, false);
            results.unlockVideo = Make.Ui("Video", results.unlockSong, false);
            results.unlockPurchase = Make.Ui("Purchase", results.unlockSong, false);

            results.unlockBall = Make.Button("NextBall", root, results, "NextBall_Click", null, false).gameObject;
            // The next-ball panel's Play, Purchase and Video children sit under Btn and are stored
            // in no field, and neither is the Ball renderer under Container.
            GameObject buttons = Make.Ui("Btn", results.unlockBall);
            Make.Ui("Play", buttons, false);
            Make.Text("Text", Make.Ui("Purchase", buttons, false));
            Make.Ui("Video", buttons, false);
            Make.Go("Ball", Make.Ui("Container", results.unlockBall).transform).Add<MeshRenderer>();
            return root;
        }

        /// <summary>
        /// The continue screen, inactive until a miss.
        /// </summary>
        static GameObject ContinueScreen()
        {
            // The cast selects the Transform-parent form of Make.Ui; with a null parent the screen
            // root sits at the top level.
            GameObject root = Make.Ui("ContinueUI", (Transform)null, false);
            ContinueUI screen = root.Add<ContinueUI>();
            // The Overlay button calls OverlayCancel on the screen, and the Cancel button further
            // down calls Cancel.
            Make.Button("Overlay", root, screen, "OverlayCancel");
            screen.continueText = Make.Text("Text", root);
            screen.countDownText = Make.Text("CountDown", root);
            screen.countDownImg = Make.Image("CountDownRing", root);
            screen.effectRunning = Make.Ui("Effect", root);
            // The video and diamond buttons get no target or method here; the price text is a
            // child of the diamond button.
            screen.continueVideoButton = Make.Button("Button", Make.Ui("Video", root), null, null);
            screen.continueButtonDiamond = Make.Button("Diamond", root, null, null);
            screen.priceText = Make.Text("Price", screen.continueButtonDiamond.gameObject);
            screen.cancelButton = Make.Button("Cancel", root, screen, "Cancel");
            return root;
        }

        /// <summary>
        /// A tile prefab: the square the ball lands on, with the parts Platform.Make looks up.
        /// </summary>
        static GameObject Tile(PLATFORM_TYPE type)
        {
            GameObject root = Make.Go(type.ToString());
            Platform platform = root.Add<Platform>();
            // The landing curve goes from 0 down to -0.5 at the halfway time and back to 0;
            // curve_moving rises in a straight line from -1 to 1 over the same 0 to 1 span.
            platform.curve = new AnimationCurve(new Keyframe { time = 0, value = 0 }, new Keyframe { time = 0.5f, value = -0.5f }, new Keyframe { time = 1, value = 0 });
            platform.curve_moving = AnimationCurve.Linear(0, -1, 1, 1);
            GameObject container = Make.Go("Container", root.transform);
            GameObject square = Make.Go("Square", container.transform);
            // The square carries the Block tag and is a flat 1 by 0.2 by 1 slab with a box
            // collider.
            square.tag = "Block";
            square.transform.localScale = new Vector3(1, 0.2f, 1);
            square.Add<BoxCollider>();
            square.Add<MeshRenderer>().sharedMaterials = new[] { new Material() };
            GameObject ps = Make.Go("PS", square.transform);
            ps.Add<ParticleSystem>();
            ps.Add<ParticleSystemRenderer>().sharedMaterial = new Material();
            // Each type adds different parts: Platform gets a two-material Combo mesh, PlatformNew
            // the TOP1 and TOP2 sprites, and every other type an Obj with Color and Stroke meshes.
            if (type == PLATFORM_TYPE.Platform)
            {
                Make.Go("Combo", square.transform).Add<MeshRenderer>().sharedMaterials = new[] { new Material(), new Material() };
            }
            else if (type == PLATFORM_TYPE.PlatformNew)
            {
                Make.Go("TOP1", square.transform).Add<SpriteRenderer>().sharedMaterial = new Material();
                Make.Go("TOP2", square.transform, false).Add<SpriteRenderer>().sharedMaterial = new Material();
            }
            else
            {
                GameObject obj = Make.Go("Obj", square.transform);
                Make.Go("Color", obj.transform).Add<MeshRenderer>().sharedMaterials = new[] { new Material() };
                Make.Go("Stroke", obj.transform).Add<MeshRenderer>().sharedMaterials = new[] { new Material() };
            }
            Make.Go("TOP-FIRE", square.transform, false).Add<SpriteRenderer>();
            Make.Go("Perfect", square.transform).Add<Animator>();
            GameObject shadow = Make.Go("HitShadow", square.transform, false);
            shadow.Add<SpriteRenderer>();
            shadow.Add<HitShadowAnim>();
            // The text object is a child of Container, beside Square, and its LineBreak points at
            // the TextMesh added to the same object.
            GameObject text = Make.Go("Text", container.transform, false);
            text.Add<MeshRenderer>();
            text.Add<LineBreak>().text = text.Add<TextMesh>();
            return root;
        }
    }
}
