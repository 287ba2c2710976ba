/*
 * Drives the player ball. Each trigger contact with a tile calls Jump, which checks the landing
 * against a running schedule of expected landing times. If the landing fits, Jump sets global
 * gravity and upward velocity so the ball lands exactly when the next jump is due. Update moves
 * the ball forward at forwardSpeed, which UpdateTimeScale derives from the current time scale; in
 * auto-play it also steers the ball along an easing curve toward the next queued tile. Per
 * attempt, EnableBall places the ball, RunBall launches it and DeactiveBall hides it. Perfect and
 * miss streaks feed tile scoring and tile-size changes in the spawner.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
    public MeshRenderer mr;
    public Rigidbody rb;
    public ParticleSystem brokenEffect;
    public static Ball b;
    [HideInInspector]
    public int endlessMode = 0;
    [HideInInspector]
    public float vspeed;
    [HideInInspector]
    public float trustTime;
    [HideInInspector]
    public float forwardSpeed;
    [HideInInspector]
    public float timeScale = 1;
    [HideInInspector]
    public float timeScaleRoot = 1;
    //transform cache
    [HideInInspector]
    public Vector3 ballPosition;
    [HideInInspector]
    public Transform transCache;
    Quaternion ballRotation;
    /// <summary>
    /// Music time at which the speed ramp started; 0 means no ramp is running.
    /// </summary>
    private float speedUpTime;
    private float maxRange = 2.2f;
    private float minRange = 1.6f;

    /// <summary>
    /// Streak counter: positive for consecutive perfect landings, negative for consecutive
    /// non-perfect ones.
    /// </summary>
    int perfectCount = 0;
    private Vector3 playerPosition;
    private ParticleSystem.ColorOverLifetimeModule colorModule;
    private ParticleSystem.EmissionModule emiModule;
    private ParticleSystem.ShapeModule shapeModule;
    private ParticleSystem smokeParticleSystem;
    private ParticleSystem.MainModule smokeMainModule;
    private float beginTime;
    private Gradient trailGradient;
    private ParticleSystem.MinMaxGradient mmGradient;
    private GradientColorKey[] colorKeys;
    private GradientAlphaKey[] alphaKeys;
    //AI Play
    Transform destinationObj;
    /// <summary>
    /// Auto-play steering state: the x where the glide starts, the glide's duration and the time
    /// elapsed in it.
    /// </summary>
    float autoCurrentX;
    float autoTime;
    float autoCurTime;
    // Use this for initialization
    void Awake()
    {
        b = this;
        //get selected song
        Item song = CoreData.instance.GetCurrentSong();
        // A specific selected theme for this song overrides the chosen ball with material index
        // -1.
        if (CoreData.GetSelectedTheme(song.path) == 10)
        {
            //rainbow
            mr.material = Util.GetBallMaterial(-1);
        }
        else
        {
            mr.material = Util.GetBallMaterial(CoreData.GetSelectedBall());
        }
        // Caches the start rotation and position so EnableBall can reset the ball to them; the
        // ball stays hidden until EnableBall runs.
        transCache = transform;
        ballRotation = transCache.localRotation;
        ballPosition = transCache.position;
        gameObject.SetActive(false);
    }

    void OnTriggerEnter(Collider col)
    {
        if (GameController.controller.game == GameStatus.LIVE)
        {
            if (col.CompareTag("Block"))
            {
                // Jump rejects landings that fall outside the beat schedule, and such contacts do
                // not score.
                if (Jump())
                { 
                    //position test
                    transCache.position = Util.SetPositionYZ(transCache.position, ballPosition.y - 0.2f, col.gameObject.transform.position.z);

                    // The tile's Platform is found by the name of the collider's grandparent
                    // object.
                    Platform block = Spawner.s.GetBlockByName(col.transform.parent.parent.gameObject.name);
                    bool isPerfect = false;
                    // A landing is perfect when its horizontal offset from the tile centre is
                    // within Tile_PerfectSize.
                    if (Mathf.Abs(transCache.position.x - col.transform.position.x) <= RemoteCfg.GetFloat(RemoteCfg.Key.Tile_PerfectSize))
                    {
                        isPerfect = true;
                    }
                    // Example: perfect, perfect gives 2; a miss then switches to -1 and another
                    // miss gives -2; a perfect after that restarts at 1.
                    if (isPerfect)
                    {
                        if (perfectCount >= 0)
                            perfectCount++;
                        else
                            perfectCount = 1;
                    }
                    else
                    {
                        if (perfectCount <= 0)
                        {
                            perfectCount--;
                        }
                        else
                            perfectCount = -1;
                    }
                    GameController.controller.score++;
                    TopBar.instance.UpdateScore(GameController.controller.score);
                    block.Hit(perfectCount);
                    // Once the perfect streak reaches Tile_PerfectTrigger, every further perfect
                    // calls ChangeBlockSize with the growing count.
                    if (perfectCount >= RemoteCfg.GetInt(RemoteCfg.Key.Tile_PerfectTrigger))
                    {
                        Spawner.s.ChangeBlockSize(perfectCount);
                        if(!Configuration.instance.isAutoPlay){
                            SoundManager.instance.PlayImpactExtend();
                        }
                    }
                    if (GameController.controller.perfectCountMax < perfectCount)
                    {
                        GameController.controller.perfectCountMax = perfectCount;
                    }
                    // Example with Tile_BadTrigger 3: the third miss in a row gives -3, which
                    // changes the tile size and resets the streak to 0, so the next miss starts
                    // again at -1.
                    if (perfectCount * -1 == RemoteCfg.GetInt(RemoteCfg.Key.Tile_BadTrigger))
                    {
                        Spawner.s.ChangeBlockSize(perfectCount);
                        perfectCount = 0;
                    }
                }
            }
            else if (col.CompareTag("BlockClone"))
            {
                //get diamond
                SoundManager.instance.PlayDiamond();
                // Diamond pickup: the break effect plays at the ball and the diamond's grandparent
                // object is hidden.
                brokenEffect.transform.position = transCache.position;
                brokenEffect.gameObject.SetActive(true);
                brokenEffect.Play();
                col.transform.parent.parent.gameObject.SetActive(false);
            }
        }
    }
    void Bind(){
        // Runs once, because a non-null smokeParticleSystem marks the modules as cached;
        // UpTrailerEffect does nothing before this.
        if (smokeParticleSystem == null)
        {
            smokeParticleSystem = GameItems.instance.trailParticleSystem.transform.GetChild(0).GetComponent<ParticleSystem>();
            shapeModule = smokeParticleSystem.shape;
            smokeMainModule = smokeParticleSystem.main;
            // Source gradient for the selected ball; UpTrailerEffect always interpolates from it
            // into the working colorKeys and alphaKeys arrays.
            trailGradient = CoreData.instance.ballGradient[CoreData.GetSelectedBall()];
            colorModule = GameItems.instance.trailParticleSystem.colorOverLifetime;
            emiModule = GameItems.instance.trailParticleSystem.emission;
            mmGradient = colorModule.color;
            colorKeys = trailGradient.colorKeys;
            alphaKeys = trailGradient.alphaKeys;
        }
    }
    public void EnableBall(float z)
    {
        Bind();
        ballPosition.z = z;
        transCache.localRotation = ballRotation;
        transCache.localPosition = ballPosition;
        // Speed, endless state and trail reset only while replayCount is 0; a replay keeps the
        // speed reached before.
        if(GameController.controller.replayCount == 0){
            UpdateTimeScale(1);
            speedUpTime = 0;
            timeScaleRoot = 1;
            endlessMode = 0;
            UpTrailerEffect(0);
            emiModule.rateOverDistance = 0;
        }
        rb.useGravity = false;
        rb.velocity = Vector3.zero;
        gameObject.SetActive(true);
        GameItems.instance.trailParticleSystem.Stop();
        //shadow
        GameItems.instance.shadowBall.SetActive(true);
        GameItems.instance.shadowBall.transform.position = Util.SetPositionZ(GameItems.instance.shadowBall.transform.position, transCache.position.z);
    }
    public void RunBall()
    {

        GameItems.instance.shadowBall.SetActive(false);
        GameItems.instance.trailParticleSystem.gameObject.SetActive(true);
        GameItems.instance.trailParticleSystem.transform.position = transCache.position;
        GameItems.instance.trailParticleSystem.Clear();
        GameItems.instance.trailParticleSystem.Play();
        // Restarting the schedule here makes the first Jump measure landing times from this
        // moment.
        trustTime = 0;
        perfectCount = 0;
        beginTime = Time.time;
        rb.useGravity = true;
        Jump();
    }
    public void DeactiveBall()
    {
        GameItems.instance.trailParticleSystem.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    public void SetEndlessMode()
    {
        Spawner.s.PlayMusic(false);
        trustTime = 0;
        speedUpTime = 0;
        beginTime = Time.time;
        // The current speed becomes the new base, so GetTimeScale's ramp continues from it instead
        // of dropping back.
        timeScaleRoot = timeScale;
        endlessMode++;
        UpTrailerEffect(1);
    }
    /// <summary>
    /// Update trail effect
    /// </summary>
    /// <param name="t">Float time</param>
    public void UpTrailerEffect(float t)
    {
        // t runs from 0 to 1. Example: t 0.5 gives emission 40, radius 0.155, lifetime 0.225 s,
        // colours halfway from white, and alpha at about 53% of the gradient's.
        if (smokeParticleSystem != null)
        {
            emiModule.rateOverTime = Mathf.Lerp(30, 50, t);
            for (int i = 0; i < colorKeys.Length; i++)
            {
                colorKeys[i].color = Color.Lerp(Color.white, trailGradient.colorKeys[i].color, t);
            }
            for (int i = 0; i < alphaKeys.Length; i++)
            {
                alphaKeys[i].alpha = Mathf.Lerp(trailGradient.alphaKeys[i].alpha / 15, trailGradient.alphaKeys[i].alpha, t);
            }
            // The edited keys and the gradient are written back through the module setters so the
            // change reaches the particle system.
            mmGradient.gradient.colorKeys = colorKeys;
            mmGradient.gradient.alphaKeys = alphaKeys;
            colorModule.color = mmGradient;
            shapeModule.radius = Mathf.Lerp(0.01f, 0.3f, t);
            smokeMainModule.startLifetime = Mathf.Lerp(0.15f, 0.3f, t);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Movement stops while the game is dead or whenever Time.timeScale is not 1.
        if (GameController.controller.game != GameStatus.DIE && Mathf.Approximately(Time.timeScale, 1))
        {
            playerPosition = transCache.position;
            playerPosition.z += forwardSpeed * Time.deltaTime;
            if (Configuration.instance.isAutoPlay)
            {
                if (!Input.GetMouseButton(0))
                {
                    if (destinationObj != null)
                    {
                        // Glides x from autoCurrentX to the target tile's x by the curve value at
                        // the elapsed fraction; for example, a curve value of 0.5 from x 0 to x 2
                        // gives x 1.
                        playerPosition.x = Configuration.instance.defaultCurve.Evaluate(autoCurTime / autoTime) * (destinationObj.position.x - autoCurrentX) + autoCurrentX;
                    }
                }
                else
                {
                    // Holding the mouse button suspends auto steering and makes the current x the
                    // start of the glide.
                    autoCurrentX = playerPosition.x;
                }
                autoCurTime += Time.deltaTime;
            }
            transCache.position = playerPosition;
            GameItems.instance.trailParticleSystem.transform.position = transCache.position;
        }
    }
    //time and height using in jumping
    public bool Jump()
    {
        // Without note data, endless mode starts once the music has stopped and the score exceeds
        // Tile_Total.
        if (RemoteFilesData.instance.noteDatas.Count == 0 && !SuperpoweredSDK.instance.IsPlaying())
        {
            if (GameController.controller.score > RemoteCfg.GetInt(RemoteCfg.Key.Tile_Total))
            {
                SetEndlessMode();
            }
        }
        if (endlessMode == 0)
        {
            // Song progress, position over length, grows the trail from 0 at the start to 1 at the
            // end.
            UpTrailerEffect(SuperpoweredSDK.instance.GetPosition() / SuperpoweredSDK.instance.musicLength);
        }
        if (speedUpTime > 0 || timeScale > 1)
        {
            UpdateTimeScale(GetTimeScale());
        }
        Vector3 velocity = rb.velocity;
        float jumpTime = Spawner.s.GetCurrentJumpTime(true) / timeScale;
        trustTime += jumpTime;
        // trustTime is increased first, so t is the time left until this new jump's scheduled
        // landing.
        float t = trustTime - (Time.time - beginTime);
        // A landing is accepted only when t lies within 80% to 120% of jumpTime. Otherwise the
        // jump is removed from the schedule, the spawner's jump note is decreased and false is
        // returned.
        if (t < jumpTime * 0.8f)
        {
            trustTime -= jumpTime;
            Spawner.s.DecreaseJumpNote();
            return false;
        }
        if (t > jumpTime * 1.2f)
        {
            trustTime -= jumpTime;
            t = t / 2;
            Spawner.s.DecreaseJumpNote();
            return false;
        }
        Vector3 gravity = Physics.gravity;
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            // Apex grows with the square root of the unscaled jump time times tempo; for example,
            // 0.5 s at bmp 120 gives 1.4 times the square root of 0.6, about 1.08 times
            // JumpHeight, and the result is capped at 1.3 times.
            float height = 1.4f * RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight) * Mathf.Sqrt(jumpTime * timeScale * Spawner.s.bmp / 100);
            if (height > RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight) * 1.3f)
            {
                height = RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight) * 1.3f;
            }
            // A rise and fall lasting t with apex h needs g = 8h/t²; for example, h 2 and t 0.5
            // gives gravity -64.
            gravity.y = -(8 * height) / (t * t);
        }
        else
        {
            gravity.y = -(8 * RemoteCfg.GetFloat(RemoteCfg.Key.JumpHeight)) / (t * t);
        }
        // Physics.gravity is global, so it applies to every rigidbody in the scene.
        Physics.gravity = gravity;
        // Launch speed g·t/2 reaches the apex at t/2: with g 64 and t 0.5 that is 16, and
        // 16²/(2·64) gives back the apex 2.
        velocity.y = Mathf.Abs(t / 2 * Physics.gravity.y);
        rb.velocity = velocity;
        Spawner.s.savedMusicTime = SuperpoweredSDK.instance.GetPosition();
        //auto play
        if (Configuration.instance.isAutoPlay)
        {
            autoCurrentX = transCache.position.x;
            // Each accepted jump consumes one queued tile as the next auto-play target.
            destinationObj = Spawner.s.blockQueue.Dequeue();
            autoTime = jumpTime;
            autoCurTime = 0;
        }
        return true;
    }

    public float GetJumpTime()
    {
        return Spawner.s.jumpTime / timeScale;
    }
    float GetGravity(float height, float t)
    {
        return -8 * height / (t * t);
    }
    float GetHeight(float g, float t)
    {
        return g * t * t / 2;
    }
    public void UpdateTimeScale(float scale)
    {
        this.timeScale = scale;
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            // With note data, speed follows tempo: BallSpeed·bmp/100, times timeScale.
            forwardSpeed = GetBalLSpeed() * timeScale;
        }
        else
        {
            // Otherwise the ball covers one tile span per jump; for example, Tile_Span 4 with a
            // 0.5 s jump gives 8 units per second.
            forwardSpeed = RemoteCfg.GetFloat(RemoteCfg.Key.Tile_Span) / GetJumpTime();
        }
        //increase music speed
        SuperpoweredSDK.instance.SetSpeed(timeScale);
    }
    public float GetBalLSpeed()
    {
        return RemoteCfg.GetFloat(RemoteCfg.Key.BallSpeed) * Spawner.s.bmp / 100;
    }
    public void UpSpeed()
    {
        // Starts the speed ramp at the current music time; every later Jump call recomputes the
        // scale from it.
        speedUpTime = Spawner.s.GetMusicTime();
    }
    float GetTimeScale()
    {
        // Linear ramp over one music length; for example, root 1, UpSpeedMax 1.5 and half the
        // length elapsed give 1.25. A negative elapsed time yields the full increase at once.
        float t = Spawner.s.GetMusicTime() - speedUpTime;
        if (t >= 0)
        {
            return timeScaleRoot + t / SuperpoweredSDK.instance.musicLength * (RemoteCfg.GetFloat(RemoteCfg.Key.UpSpeedMax) - 1);
        }
        else
        {
            return timeScaleRoot + (RemoteCfg.GetFloat(RemoteCfg.Key.UpSpeedMax) - 1);
        }
    }
}
