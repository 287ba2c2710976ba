/*
 * Runs a round's state and input: Update dispatches each frame on the game status, with LIVE going
 * to OnGame and any other status, PAUSE included, going to OffGame. OnGame sends onGame to
 * subscribers while the time scale is 1 and then reads touch input to steer the ball sideways.
 * OffGame sends offGame and, once the audio SDK reports ready, starts play on a tap. GamePrepare,
 * GameStop and GameContinue reset, end and revive a round, notifying every subscriber in the order
 * they were added. Awake must run before any of this, since it creates the subscriber list and
 * sets the static controller.
 */
using UnityEngine;
using System.Collections;
using System;

public enum GameStatus
{
    LIVE,
    DIE,
    PAUSE
}

public partial class GameController : MonoBehaviour
{

    [HideInInspector]
    public GameStatus game ;

    [HideInInspector]
    public int score;

	[HideInInspector]
	public int diamond;

    [HideInInspector]
    public int perfectCountMax;

    [HideInInspector]
	public int replayCount;

    [HideInInspector]
    public int stars;

    [HideInInspector]
    public float pauseTime;

    /// <summary>
    /// Set in Awake to the instance being woken, so if several instances exist the last one to wake
    /// holds it.
    /// </summary>
    public static GameController controller;

    public ParticleSystem streakPs;

    public ArrayList gameSubcribers;

    /// <summary>
    /// The target x for the ball; it keeps its value between frames, so the ball keeps easing
    /// toward it after the finger lifts.
    /// </summary>
    float destination ;

    DateTime playTime;

    /// <summary>
    /// Screen position where the current touch began; centerX holds the ball's x at that moment.
    /// </summary>
    Vector2 pos;
    float centerX;


    // Use this for initialization
    void Awake()
    {
        gameSubcribers = new ArrayList();
        controller = this;
        Input.multiTouchEnabled = false;
    }


    public delegate void EventCall(GameSubscriber s);


    /// <summary>
    /// Visits subscribers in insertion order; adding to the list from inside a callback makes the
    /// ArrayList enumerator throw.
    /// </summary>
    public void callEvent(EventCall call)
	{
		foreach (var s in gameSubcribers) {
			call.Invoke ((GameSubscriber)s);
		}
	}

	public void addSubcriber(GameSubscriber s)
	{
		// There is no duplicate check, so a subscriber added twice is called twice per event.
		gameSubcribers.Add (s);
	}

    // Update is called once per frame
    void Update()
    {
        if (game == GameStatus.LIVE)
            OnGame();
        else
            OffGame();
    }
        

	public void GamePrepare()
	{
        score = 0;
		diamond = 0;
        stars = 0;
        // A fresh round: music from the start, first speed, first revive price.
        replayCount = 0;
		game = GameStatus.DIE;
        ToggleOverlay(true);

        UIController.ui.gameui.SetActive(true);
        if(TopBar.instance != null)
            TopBar.instance.GamePrepare();
        Spawner.s.gamePrepare();

        if (streakPs != null)
        {
            streakPs.Clear();
            streakPs.Stop();
            // Only a system named Snow is restarted after the clear; any other stays stopped.
            if(streakPs.name == "Snow")
            {
                streakPs.Play();
            }
        }
    }

    public void ToggleOverlay(bool enable)
    {
        // Each overlay piece is toggled only if it exists; for the ground, the parent of the first
        // part is switched, taking all its siblings with it.
        if (Spawner.s.followCamera.GetComponent<Follow>().overlay != null)
            Spawner.s.followCamera.GetComponent<Follow>().overlay.SetActive(enable);
        if (Spawner.s.roadOverlay != null)
            Spawner.s.roadOverlay.gameObject.SetActive(enable);
        if (Spawner.s.groundParts.Count > 0)
            Spawner.s.groundParts[0].transform.parent.gameObject.SetActive(enable);
    }

    public void GameContinue(SONG_PLAY_COST cost)
    {
        replayCount++;
        // Unlike replayCount, this stored counter is never reset here, so it counts revives across
        // all rounds.
        PlayerPrefs.SetInt("revive", PlayerPrefs.GetInt("revive", 0) + 1);

		AnalyticHelper.Song (SONG_STATUS.song_revival, Spawner.s.song, Spawner.s.savedMusicTime, replayCount, cost);

        UIController.ui.gameui.SetActive(true);
        TopBar.instance.ToggleScore(true);

        // Subscribers hear gameContinue while the round waits in DIE, until a tap resumes it.
            callEvent(delegate (GameSubscriber s)
            {
                s.gameContinue();
            });
			
    }

  
	public void GameStop()
	{
		game = GameStatus.DIE;

        // With a max of 2 and a min score of 10, replayCount 1 and score 12 show the continue
        // screen; replayCount 2 goes to game over.
        if (replayCount < RemoteCfg.GetInt(RemoteCfg.Key.Reborn_MaxReborn) && score >= RemoteCfg.GetInt(RemoteCfg.Key.Reborn_MinScore))
        {
            UIController.ui.continueui.SetActive(true);
        }
        else
        {
            if (Configuration.isAdAvailable())
            {
                Configuration.SetTutorialAdOn();
            }
            UIController.ui.gameover.SetActive(true);
        }
        callEvent(delegate (GameSubscriber s)
        {
            s.gameOver();
        });
		// Adds the seconds since playTime, then restarts playTime so the next stop counts only the
		// new span.
		AnalyticHelper.instance.playDuration += (float)((DateTime.Now - playTime).TotalSeconds);
		playTime = DateTime.Now;
	}

    void OnGame()
    {
         // controll by game time scale
        if (Mathf.Approximately(Time.timeScale,1f))
        {
            callEvent(delegate (GameSubscriber s)
            {
                s.onGame();
            }
            );
        }   
        GameInput();
    }



    

    void OffGame()
    {
        if(SuperpoweredSDK.instance.IsReady()){
            pos = Input.mousePosition;

            centerX = 0 ;

            callEvent(delegate (GameSubscriber s)
               {
                   s.offGame();
               }
            );



            // A tap starts play only while the game UI is shown.
            if (Input.GetMouseButtonDown(0) && UIController.ui.gameui.activeSelf)
                GameStart();
        }
        
    }

    void GameInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            pos = Input.mousePosition;
            centerX = Ball.b.transCache.position.x;
            Resume();
        }
		else if (Configuration.instance.isTutorial && Input.GetMouseButtonUp (0)) {
			Pause ();
		}

        if (Mathf.Approximately(Time.timeScale, 1f))
        {
            if (Input.GetMouseButton(0))
            {
                // Example: centerX 0, a 540 px drag, FingerSpeed 4 and a screen width of 1080 give
                // a destination of 2.
                destination = centerX + (Input.mousePosition.x - pos.x) * RemoteCfg.GetFloat(RemoteCfg.Key.FingerSpeed) / Screen.width;
            }
            // Moves a fraction of the remaining gap each frame: timeScale 1, gap 2 and sensitivity
            // 10 give 0.2, and a bmp of 120 scales that to 0.24.
            float step = Ball.b.timeScale * (destination - Ball.b.transCache.position.x) / RemoteCfg.GetFloat(RemoteCfg.Key.FingerSensitivity);
            step *= Spawner.s.bmp / 100f;
            Ball.b.transCache.position += Vector3.right * step;
            // Rolls the ball forward, scaled by jump progress, and yaws it in proportion to the
            // sideways step.
            Ball.b.transCache.Rotate(Vector3.right * Ball.b.forwardSpeed * (Spawner.s.GetCurrentJumpTime(false) / Spawner.s.jumpTime) + Vector3.up * step * 2, Space.World);
        }
    }

	public void Resume()
	{
		if (UIController.ui.pauseui.gameObject.activeSelf) {
			UIController.ui.pauseui.Resume ();
		}
	}


	public void Pause()
	{
		if (Mathf.Approximately (Time.timeScale, 1f) ) 
        {
            // Pauses only while the ball is above the block height.
            if (Ball.b.transCache.position.y > Spawner.s.blockPosition.y)
            {
                SuperpoweredSDK.instance.SmoothPause(0.5f,true);
                // Stores the audio position at the pause.
                pauseTime = SuperpoweredSDK.instance.GetPosition();
                Time.timeScale = 0f;
                UIController.ui.pauseui.gameObject.SetActive(true);
                if (!Configuration.instance.isTutorial)
                {
                    UIController.ui.pauseui.pauseTitle.SetActive(false);
                }
            }
		}
	}

    void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background during a live round pauses it.
        if (pauseStatus && game == GameStatus.LIVE)
        {
            Pause();
        }
    }
 }
