/*
 * Lays out a song's platform tiles ahead of the ball, recycles each tile further ahead once it is
 * collected, and drives music playback, tile resizing and background/skin cross-fades. Awake
 * reshapes the shared RemoteFilesData note list (shifting times, dropping notes too close
 * together, adding a lead-in and a trailing note) and builds two pools: the main blocks and the
 * clone tiles used in the GRID modes. After Start registers the object with GameController,
 * gamePrepare and gameContinue reset the trigger counters and run ResetBlock and then ResetGame,
 * which calls generate, which calls Spawn once per block. During play, HitByColector sends a
 * collected block back through Spawn, and onGame switches the layout mode and starts background
 * transitions. spawnCount, currentJumpNote, currentBg and gamePlay are shared by all these paths,
 * so the order in which they run changes the result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Evvezo.Data;

public class Spawner : MonoBehaviour, GameSubscriber
{
    public GameObject trees;
    public GameObject followCamera;
    /// <summary>
    /// Set to the most recently awoken instance in Awake; SwitchPosition reads the block list
    /// through it rather than through this.
    /// </summary>
    public static Spawner s;
    [HideInInspector]
    public float bmp;
    [HideInInspector]
    public float jumpTime;
    /// <summary>
    /// Starts as the song's start time; when notes exist, Awake replaces it with the first note's
    /// time, and Spawn subtracts it so tile positions count from that note.
    /// </summary>
    private float delayTime;

    /// <summary>
    /// Awake sets this to twice the tile total plus two (10 tiles give 22 clones) and drops it to
    /// zero when there is no new challenge.
    /// </summary>
    private int cloneTotal;
    public List<Platform> blockList;
    private List<Platform> cloneList;

    /// <summary>
    /// Distance along z between consecutive ground segments when ResetGame lays them out.
    /// </summary>
    public static float groundPathLength = 40;

    /// <summary>
    /// Begins at -1 so that the first Spawn call, which increments before using it, places tile
    /// index 0.
    /// </summary>
    [HideInInspector]
    public int spawnCount = -1;
    /// <summary>
    /// Lateral x of the last tile that got a random offset; Spawn mirrors the next offset to the
    /// other side when both have the same sign.
    /// </summary>
    private float prevPosX = 0;
    [HideInInspector]
    public float fullTime;

    [HideInInspector]
    public Vector3 blockPosition;
    private Vector3 blockScale;
    [HideInInspector]
    public Vector3 blockScaleCurrent;
    private GameObject cloneTrees;
    /// <summary>
    /// Awake replaces x with the widest lateral distance plus the tile width; UpdateBlockSize
    /// resizes only blocks narrower than that x.
    /// </summary>
    private Vector3 scaleTextSize = new Vector3(16, 0.6f, 4);

    [HideInInspector]
    public float savedMusicTime;
    public SkinSet[] skinSet;
    private bool onTransition = false;
    [HideInInspector]
    public int themeId;
    private int currentBg;

    [HideInInspector]
    public float burnPosition;
    [HideInInspector]
    public Item song;
    public Color[] colorSub;
    public Image coloryImage;
    /// <summary>
    /// Tree sprites collected in gamePrepare; background changes recolor them or swap their sprite.
    /// </summary>
    private List<SpriteRenderer> colorySprites = new List<SpriteRenderer>();
    private Coroutine bgCoroutine;
    private bool isNewChallenge;
    private GAME_PLAY gamePlay = GAME_PLAY.NORMAL;
    private List<int> parts = new List<int>();
    private Vector3 textPosition = new Vector3(0, 2.0f, 0.5f);
    private int blockTotal;
    /// <summary>
    /// Indexed in parallel with percentTrigger, so the n-th percent trigger shows the n-th label.
    /// </summary>
    private string[] percentStrings = { "20%", "40%", "60%", "80%" };

    /// <summary>
    /// Filled by Spawn only in auto play; gameStart drops the first entry and ResetGame empties the
    /// queue before regenerating.
    /// </summary>
    public Queue<Transform> blockQueue = new Queue<Transform>();
    public List<MeshRenderer> groundParts;

    [HideInInspector]
    public int currentJumpNote;
    private float firstJumpTime;
    /// <summary>
    /// Spawn index that gets the new-highscore label; moved forward by one when that tile already
    /// carries another label.
    /// </summary>
    private int highScoreTrigger;
    /// <summary>
    /// Spawn index period of the endless-mode label; set from the jump count in gamePrepare.
    /// </summary>
    private int endlessTrigger;
    private List<int> percentTrigger;
    private List<int> starsTrigger;
    /// <summary>
    /// Each distance array holds a [min, max] pair of lateral offsets. GetMapPositions picks one
    /// array by difficulty step.
    /// </summary>
    private float[] distance_MinMax1;
    private float[] distance_MinMax2;
    private float[] distance_MinMax3;
    [HideInInspector]
    public float[] distance_MinMax4;

    public SpriteRenderer roadOverlay;
    private bool isLocalSong;

    /// <summary>
    /// movingNumber and movingNumberSwap are the extra tiles after movingTrigger that still move,
    /// and movingTrigger is the spawn index where the next run of moving tiles starts.
    /// </summary>
    private int movingNumber;
    private int movingNumberSwap;
    private int movingTrigger;
    private int movingType = 1;
    [HideInInspector]
    public Platform lastMovingObject = null;

    private void Awake()
    {
        s = this;

        // Each range is read from remote config as ':'-separated floats, with the shown pair used
        // as the fallback.
        distance_MinMax1 = RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax1, ':', new float[] { 1, 2 });
        distance_MinMax2 = RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax2, ':', new float[] { 1, 3 });
        distance_MinMax3 = RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax3, ':', new float[] { 1, 4 });
        distance_MinMax4 = RemoteCfg.GetFloatArray(RemoteCfg.Key.Distance_MinMax4, ':', new float[] { 1, 5 });

        song = CoreData.instance.GetCurrentSong();
        themeId = CoreData.GetSelectedTheme(song.path);
        isLocalSong = RemoteFilesData.instance.IsLocalSong(song.path);

        blockTotal = RemoteCfg.GetInt(RemoteCfg.Key.Tile_Total);
        // In GRID3 each block can take a clone on each of the two lanes it does not occupy, which
        // is where the factor of two comes from.
        cloneTotal = blockTotal * 2 + 2;

        bmp = song.bmp;
        delayTime = song.startTime;
        isNewChallenge = CoreData.CheckNewChallenge();

        // Without a new challenge, onGame never picks a GRID mode, so no clones are created and
        // the clone loops in the rest of the class do nothing.
        if (!isNewChallenge) { cloneTotal = 0; }
        // cloneTotal was fixed on the line above, so a non-local open song keeps its clone pool
        // even though its challenge flag is cleared here.
        if (song.type == SONGTYPE.OPEN.ToString() && !isLocalSong) { isNewChallenge = false; }

        // calculate keysp in a beat
        jumpTime = 60f / bmp;
        // Only notes later than |offset| are shifted, so a negative offset cannot push a note
        // below zero: with offset -0.1 a note at 0.05 stays put and a note at 2.0 becomes 1.9.
        float offset = RemoteCfg.GetFloat(RemoteCfg.Key.Modify_MidiTime);
        float delayTimeAbs = Mathf.Abs(offset);
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            for (int i = 0; i < RemoteFilesData.instance.noteDatas.Count; i++)
            {
                if (RemoteFilesData.instance.noteDatas[i].timeAppear > delayTimeAbs)
                {
                    RemoteFilesData.instance.noteDatas[i].timeAppear += offset;
                }
            }
            // Drops any note closer than 0.6 of a beat to the last kept note. At 120 bpm the
            // threshold is 0.3 s, so notes 1.0, 1.2, 1.5 keep 1.0 and 1.5. Nothing is dropped
            // while preTime is still 0.
            float preTime = 0;
            for (int i = 0; i < RemoteFilesData.instance.noteDatas.Count; i++)
            {
                if (preTime > 0 && RemoteFilesData.instance.noteDatas[i].timeAppear - preTime < jumpTime * 0.6f)
                {
                    RemoteFilesData.instance.noteDatas.RemoveAt(i);
                    i--;
                }
                else
                {
                    preTime = RemoteFilesData.instance.noteDatas[i].timeAppear;
                }
            }
            // Gap between the first two remaining notes. It is reused as the lead-in and trailing
            // gap and as the jump time of note 0, and it needs at least two notes left after
            // filtering.
            firstJumpTime = RemoteFilesData.instance.noteDatas[1].timeAppear - RemoteFilesData.instance.noteDatas[0].timeAppear;
            // Adds a lead-in note one gap before the first note when that time is positive: notes
            // at 2.0 and 2.5 give 1.5. A nodeID of -1 makes Spawn centre the tile.
            float preFirstNoteTime = RemoteFilesData.instance.noteDatas[0].timeAppear - firstJumpTime;
            if (preFirstNoteTime > 0)
            {
                NoteData noteStart = new NoteData();
                noteStart.timeAppear = preFirstNoteTime;
                noteStart.nodeID = -1;
                RemoteFilesData.instance.noteDatas.Insert(0, noteStart);
            }
            // After this assignment, Spawn's z for index 0 reduces to ball speed times
            // firstJumpTime.
            delayTime = RemoteFilesData.instance.noteDatas[0].timeAppear;
            // The loop body runs exactly once and appends a single trailing note one firstJumpTime
            // after the last note.
            for (int i = 1; i > 0; i--)
            {
                NoteData noteEnd = new NoteData();
                noteEnd.timeAppear = RemoteFilesData.instance.noteDatas[RemoteFilesData.instance.noteDatas.Count - 1].timeAppear + firstJumpTime;
                noteEnd.nodeID = -1;
                RemoteFilesData.instance.noteDatas.Add(noteEnd);
            }
        }
        else if (delayTime > jumpTime)
        {
            delayTime -= jumpTime;
        }

        GameObject platformPrefab = Platform.GetDefault();

        blockList = new List<Platform>();
        cloneList = new List<Platform>();

        for (int i = 0; i < blockTotal; ++i)
        {
            Platform bl = Instantiate<GameObject>(platformPrefab).transform.GetComponent<Platform>();

            bl.Make();

            blockList.Add(bl);
        }

        for (int i = 0; i < cloneTotal; ++i)
        {
            Platform bl = Instantiate<GameObject>(platformPrefab).transform.GetComponent<Platform>();

            // Clone tiles are built with the true flag for both Make and SetOrdering, unlike the
            // main blocks.
            bl.Make(true);
            bl.SetOrdering(true);
            cloneList.Add(bl);
        }

        blockScale = blockList[0].sq.transform.localScale;

        float blockDefSize = RemoteCfg.GetFloat(RemoteCfg.Key.Tile_Size);
        // Scales z so the prefab's z:x ratio survives setting x to Tile_Size: a scale of (2, y, 4)
        // with a size of 3 gives 6.
        float deltaSize = blockScale.z * blockDefSize / blockScale.x;
        blockScale = Util.SetPositionXZ(blockScale, blockDefSize, deltaSize);

        blockPosition = platformPrefab.transform.position;

        // The widest tile offset plus the tile width. UpdateBlockSize leaves blocks at or above
        // this width untouched.
        scaleTextSize.x = distance_MinMax4[1] + blockList[0].sq.transform.localScale.x;
        scaleTextSize.y = blockList[0].sq.transform.localScale.y;

        float endTime = jumpTime * (blockTotal - 2);
        // Playable length after the start delay. gamePrepare divides it by jumpTime to estimate
        // the jump count when there are no notes.
        fullTime = SuperpoweredSDK.instance.musicLength - delayTime;

        parts.Add((int)(SuperpoweredSDK.instance.musicLength / 3 - endTime));
        parts.Add((int)(SuperpoweredSDK.instance.musicLength / 3));
        parts.Add((int)(SuperpoweredSDK.instance.musicLength * 2 / 3 - endTime));
        parts.Add((int)(SuperpoweredSDK.instance.musicLength * 2 / 3));
        parts.Add((int)(SuperpoweredSDK.instance.musicLength - endTime));
        parts.Add((int)SuperpoweredSDK.instance.musicLength);
    }

    private void Start()
    {
        // Subscribes to GameController so that the lifecycle methods below get called.
        GameController.controller.addSubcriber(this);
    }

    /// <summary>
    /// Returns the time until the next jump. With count true it first advances the note cursor,
    /// wrapping to 0 at the end of the list; index 0 returns firstJumpTime, any other index returns
    /// the gap to the previous note. For example, with notes 1.5, 2.0, 2.6 and the cursor moving
    /// from 1 to 2, it returns 0.6. With count false it only reads the value. Without notes it
    /// returns one beat.
    /// </summary>
    public float GetCurrentJumpTime(bool count = true)
    {
        float timeResult = 0;

        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            if (count)
            {
                currentJumpNote++;
                if (currentJumpNote >= RemoteFilesData.instance.noteDatas.Count)
                {
                    currentJumpNote = 0;
                }
            }
            if (currentJumpNote == 0)
            {
                timeResult = firstJumpTime;
            }
            else
            {
                timeResult = RemoteFilesData.instance.noteDatas[currentJumpNote].timeAppear - RemoteFilesData.instance.noteDatas[currentJumpNote - 1].timeAppear;
            }
            // The cursor lands on 1 only just after wrapping, so once more than Tile_Total tiles
            // have been spawned, each wrap switches the ball into endless mode.
            if (count && spawnCount > RemoteCfg.GetInt(RemoteCfg.Key.Tile_Total) && currentJumpNote == 1)
            {
                Ball.b.SetEndlessMode();
            }
        }
        else
        {
            timeResult = jumpTime;
        }

        // Only counted jumps trigger the poster and wave effects, so a peek with count false shows
        // no effect.
        if (count && PosterManager.instance != null)
        {
            PosterManager.instance.StartEffect();
            WaveEffect.Hit();
        }

        return timeResult;
    }

    public void DecreaseJumpNote()
    {
        // Never moves below index 0.
        if (currentJumpNote > 0)
        {
            currentJumpNote--;
        }
    }

    /// <summary>
    /// Builds the lateral offsets Spawn picks from. The difficulty step is spawnCount /
    /// Distance_Interval: steps 0, 1 and 2 use ranges 1 to 3 outside endless mode, and everything
    /// else uses range 4.
    /// </summary>
    private float[] GetMapPositions()
    {
        int step = spawnCount / RemoteCfg.GetInt(RemoteCfg.Key.Distance_Interval);
        float max = 0;
        float min = 0;
        if (step < 3 && Ball.b.endlessMode <= 0)
        {
            if (step == 0)
            {
                max = distance_MinMax1[1];
                min = distance_MinMax1[0];
            }
            else if (step == 1)
            {
                max = distance_MinMax2[1];
                min = distance_MinMax2[0];
            }
            else if (step == 2)
            {
                max = distance_MinMax3[1];
                min = distance_MinMax3[0];
            }
        }
        else
        {
            max = distance_MinMax4[1];
            min = distance_MinMax4[0];
        }
        if (gamePlay == GAME_PLAY.NORMAL)
        {
            // Fourteen entries: 0, then min, then four points 20% apart, then eight copies of max,
            // so a uniform pick lands on max 8 times in 14. With min 1 and max 5 the list is 0, 1,
            // 1.8, 2.6, 3.4, 4.2, then 5 eight times.
            return new float[] { 0, min, min + (max - min) * (0.2f), min + (max - min) * (0.4f), min + (max - min) * (0.6f), min + (max - min) * (0.8f), max, max, max, max, max, max, max, max };
        }
        else
        {
            // Grid modes use three lanes. max is raised above Tile_MaxSize when it is not already
            // larger, so Tile_MaxSize 3 with max 2 gives lanes -3.1, 0, 3.1.
            if (max <= RemoteCfg.GetFloat(RemoteCfg.Key.Tile_MaxSize))
            {
                max = RemoteCfg.GetFloat(RemoteCfg.Key.Tile_MaxSize) + 0.1f;
            }
            return new float[] { -max, 0, max };
        }
    }

    /// <summary>
    /// Moves one tile to its next place ahead. z comes from note times or a fixed span, x from a
    /// random lane, and then the method sets the moving state, labels, stars, diamond, skin and, in
    /// GRID modes, clone tiles beside it.
    /// </summary>
    public void Spawn(Platform bl)
    {
        float[] mapPosXs = GetMapPositions();
        int unluckyIndex = 0;
        Vector3 position = bl.transform.position;
        spawnCount++;

        // Keeps the index at 0 or above if gameContinue has rewound it below -1.
        if (spawnCount < 0) { spawnCount = 0; }
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            // Past the end of the note list the pattern repeats: one full loop length is added per
            // pass. With 100 notes, index 105 gives speed*(t[5]+gap-delay) +
            // 1*speed*(t[99]+gap-delay).
            if (spawnCount >= RemoteFilesData.instance.noteDatas.Count)
            {
                position.z = Ball.b.GetBalLSpeed() * (RemoteFilesData.instance.noteDatas[spawnCount % RemoteFilesData.instance.noteDatas.Count].timeAppear + firstJumpTime - delayTime);
                position.z += (spawnCount / RemoteFilesData.instance.noteDatas.Count) * Ball.b.GetBalLSpeed() * (RemoteFilesData.instance.noteDatas[RemoteFilesData.instance.noteDatas.Count - 1].timeAppear + firstJumpTime - delayTime);
            }
            else
            {
                position.z = Ball.b.GetBalLSpeed() * (RemoteFilesData.instance.noteDatas[spawnCount].timeAppear + firstJumpTime - delayTime);
            }
        }
        else
        {
            position.z = RemoteCfg.GetFloat(RemoteCfg.Key.Tile_Span) * spawnCount;
        }

        // The first three tiles always sit in the centre.
        if (spawnCount <= 2)
        {
            position.x = 0;
        }
        else
        {
            if (spawnCount == 3)
            {
                // Range's upper bound is exclusive, so tile 3 picks from the last two entries: max
                // in NORMAL mode, or 0 and max in grid mode.
                unluckyIndex = Random.Range(mapPosXs.Length - 2, mapPosXs.Length);
            }
            else
            {
                unluckyIndex = Random.Range(0, mapPosXs.Length);
            }
            // Three times in four the side-alternation rule applies; otherwise the raw pick is
            // used, even when it lands on the same side as the previous tile.
            if (Random.Range(0, 4) != 0)
            {
                if (prevPosX * mapPosXs[unluckyIndex] > 0)
                {
                    position.x = -mapPosXs[unluckyIndex];
                }
                else
                {
                    // Two centred tiles in a row are avoided by moving to the neighbouring entry.
                    // In NORMAL mode this goes from index 0 to min; in grid mode it goes from the
                    // centre lane to a random side lane.
                    if (Mathf.Approximately(prevPosX, 0) && Mathf.Approximately(mapPosXs[unluckyIndex], 0))
                    {
                        if (gamePlay != GAME_PLAY.NORMAL && Random.Range(0, 2) != 0)
                            unluckyIndex--;
                        else
                            unluckyIndex++;
                    }
                    position.x = mapPosXs[unluckyIndex];
                }
            }
            else
            {
                position.x = mapPosXs[unluckyIndex];
            }
            // Stored before the nodeID check below, so a lead-in or trailing tile that is centred
            // there still leaves its random offset here.
            prevPosX = position.x;
        }

        // Lead-in and trailing notes, marked with nodeID -1, always put their tile in the centre.
        if (RemoteFilesData.instance.noteDatas.Count > 0 && RemoteFilesData.instance.noteDatas[spawnCount % RemoteFilesData.instance.noteDatas.Count].nodeID == -1)
        {
            position.x = 0;
        }

        //------------------------------------------------
        bool isMoving = false;
        // The direction and the moving type are captured before the trigger logic, because
        // SetMovingTrigger can change movingType and the new value should apply only to later
        // tiles.
        bool randomDirect = (Random.Range(0, 2) == 0);
        int tempType = movingType;
        // Moving tiles are off only for a non-local open song when the moving tutorial is also
        // disabled.
        if (song.type != SONGTYPE.OPEN.ToString() || isLocalSong || RemoteCfg.GetBool(RemoteCfg.Key.Tile_Enable_MovingTutorial))
        {
            if (RemoteCfg.GetBool(RemoteCfg.Key.Tile_Enable_MovingNewRule))
            {
                // Moving is allowed in endless mode, or when endlessMode is exactly 0 and moving
                // is not restricted to endless mode.
                if (Ball.b.endlessMode > 0 || (Ball.b.endlessMode == 0 && !RemoteCfg.GetBool(RemoteCfg.Key.Tile_EndlessMovingOnly)))
                {
                    if (gamePlay != GAME_PLAY.NORMAL && RemoteCfg.GetBool(RemoteCfg.Key.Tile_Enable_SwapFakeTiles))
                    {
                        // Tiles from movingTrigger through movingTrigger+movingNumberSwap move.
                        // The last tile of that run draws the next trigger.
                        isMoving = (spawnCount >= movingTrigger) && !(spawnCount > (movingTrigger + movingNumberSwap));
                        if (spawnCount == movingTrigger + movingNumberSwap)
                        {
                            SetMovingTrigger(true);
                        }
                    }
                    else
                    {
                        // Example: trigger 40 with movingNumber 2 makes tiles 40, 41 and 42 move,
                        // and tile 42 draws a new trigger. gamePrepare starts the count at -1 and
                        // ResetGame's SetMovingTrigger raises it to 0, so the first run is a
                        // single tile.
                        isMoving = (spawnCount >= movingTrigger) && !(spawnCount > (movingTrigger + movingNumber));
                        if (spawnCount == movingTrigger + movingNumber)
                        {
                            SetMovingTrigger();
                        }
                    }
                }
            }
            else
            {
                if (gamePlay == GAME_PLAY.NORMAL)
                {
                    if (Ball.b.endlessMode > 0 || (Ball.b.endlessMode == 0 && !RemoteCfg.GetBool(RemoteCfg.Key.Tile_EndlessMovingOnly)))
                    {
                        // Under the older rule, a tile moves one time in ten, and only after
                        // UpSpeedScore tiles.
                        isMoving = (Random.Range(0, 10) == 0) && spawnCount > RemoteCfg.GetInt(RemoteCfg.Key.UpSpeedScore);
                    }
                }
            }
        }

        //* TEXT + STARS ---------------------------
        bool isBlockFull = false;
        bool isDeactiveText = false;
        // Labels appear only after the pool has been laid out once, so the initial generate pass
        // never gets one.
        if (spawnCount > blockList.Count)
        {
            // Every endlessTrigger tiles the tile shows the endless label. The first time it has
            // no number; later times add the pass number, as in "… 2".
            if (spawnCount % endlessTrigger == 0)
            {
                if (spawnCount / endlessTrigger == 1)
                {
                    bl.text.SetText(LocalizationManager.instance.GetLocalizedValue("ENDLESS_MODE"));
                }
                else
                {
                    bl.text.SetText(LocalizationManager.instance.GetLocalizedValue("ENDLESS_MODE") + " " + (spawnCount / endlessTrigger));
                }

                bl.text.text.fontSize = 40;
                isBlockFull = true;
                isDeactiveText = true;
            }
            // Only one label fits on a tile. If this one is already labelled, the trigger moves to
            // the next spawn index, and the percent and star triggers below do the same.
            if (spawnCount == highScoreTrigger)
            {
                if (!isBlockFull)
                {
                    bl.text.SetText(LocalizationManager.instance.GetLocalizedValue("NEW_HIGHSCORE"));
                    bl.text.text.fontSize = 40;
                    isBlockFull = true;
                    isDeactiveText = true;
                }
                else
                {
                    highScoreTrigger++;
                }
            }
            // Percent labels stop once endless mode begins.
            if (percentTrigger.Contains(spawnCount) && spawnCount < endlessTrigger)
            {
                if (!isBlockFull)
                {
                    bl.text.SetText(percentStrings[percentTrigger.IndexOf(spawnCount)]);
                    bl.text.text.fontSize = 48;
                    isBlockFull = true;
                    isDeactiveText = true;
                }
                else
                {
                    percentTrigger[percentTrigger.IndexOf(spawnCount)]++;
                }
            }
        }
        // Stars are checked during the initial layout too. The trigger's position plus one gives
        // the star count, 1 to 3.
        if (starsTrigger.Contains(spawnCount) && spawnCount < endlessTrigger)
        {
            if (!isBlockFull)
            {
                GameItems.instance.starManager.SetStars(starsTrigger.IndexOf(spawnCount) + 1, bl.sq.transform.parent);
                isBlockFull = true;
            }
            else
            {
                starsTrigger[starsTrigger.IndexOf(spawnCount)]++;
            }
        }
        //* -------------------------------------------

        if (isBlockFull)
        {
            // Star tiles set isBlockFull without isDeactiveText, so they do not switch the text
            // object on.
            if (isDeactiveText)
            {
                bl.text.gameObject.SetActive(true);
            }
            // A labelled or starred tile is forced to the centre lane.
            position.x = 0;
            bl.text.transform.localPosition = textPosition;
            bl.transform.position = position;
        }
        else
        {
            bl.ClearText();
            bl.transform.position = position;
        }

        // The diamond is hidden when its tile is being recycled and during the initial layout.
        if (GameItems.instance.diamond.transform.parent == bl.sq.transform.parent || spawnCount <= blockList.Count)
        {
            GameItems.instance.diamond.SetActive(false);
        }
        // Random.Range(0, n) == 1 gives a 1 in n chance, with n equal to the spawn rate times
        // timeScale, truncated. A rate of 20 at timeScale 1.5 gives 1 in 30, and n ≤ 1 never
        // spawns a diamond.
        if ((spawnCount > blockList.Count) && !isBlockFull && !GameItems.instance.diamond.activeSelf && Random.Range(0, (int)(RemoteCfg.GetInt(RemoteCfg.Key.Diamond_SpawnRate) * Ball.b.timeScale)) == 1)
        {
            GameItems.instance.diamond.SetActive(true);
            GameItems.instance.diamond.transform.SetParent(bl.sq.transform.parent, false);
        }

        bl.SetSkin(skinSet[currentBg]);
        bl.SetEffectTexture(skinSet[currentBg]);
        // Drops this tile's fake tiles from its previous placement before the grid steps can
        // attach new ones.
        bl.ClearFakeTiles();

        if (gamePlay == GAME_PLAY.GRID3)
        {
            // Puts a clone on each lane the tile does not occupy, using the first inactive clone.
            // When the pool runs out, that lane is skipped.
            for (int i = 0; i < mapPosXs.Length; i++)
            {
                if (!Mathf.Approximately(position.x, mapPosXs[i]))
                {
                    int freeIndex;
                    for (freeIndex = 0; freeIndex < cloneList.Count; freeIndex++)
                    {
                        if (!cloneList[freeIndex].gameObject.activeSelf) break;
                    }
                    if (freeIndex >= cloneList.Count) continue;
                    Vector3 newPosition = position;
                    newPosition.x = mapPosXs[i];
                    cloneList[freeIndex].transform.position = newPosition;
                    cloneList[freeIndex].gameObject.SetActive(true);
                    cloneList[freeIndex].Moving(isMoving, tempType, randomDirect, (gamePlay != GAME_PLAY.NORMAL));
                    cloneList[freeIndex].FlyEffect();

                    if (isMoving)
                    {
                        bl.AddFakeTiles(cloneList[freeIndex].gameObject);
                    }
                }
            }
        }
        else if (gamePlay == GAME_PLAY.GRID2)
        {
            // Stays 0 when no lane matches, and in that case the clone goes to the middle lane.
            int currentIndex = 0;
            for (int i = 0; i < mapPosXs.Length; i++)
            {
                if (Mathf.Approximately(position.x, mapPosXs[i]))
                {
                    currentIndex = i;
                    break;
                }
            }
            int freeIndex;
            for (freeIndex = 0; freeIndex < cloneList.Count; freeIndex++)
            {
                if (!cloneList[freeIndex].gameObject.activeSelf) break;
            }
            if (freeIndex < cloneList.Count)
            {
                Vector3 newPositionReplace = position;
                // A side-lane tile gets its clone in the middle lane; a middle-lane tile gets one
                // on a random side.
                if (currentIndex == 0)
                {
                    newPositionReplace.x = mapPosXs[1];
                }
                else if (currentIndex == 2)
                {
                    newPositionReplace.x = mapPosXs[1];
                }
                else
                {
                    if (Random.Range(0, 2) == 0)
                    {
                        newPositionReplace.x = mapPosXs[0];
                    }
                    else
                    {
                        newPositionReplace.x = mapPosXs[2];
                    }
                }
                cloneList[freeIndex].transform.position = newPositionReplace;
                cloneList[freeIndex].gameObject.SetActive(true);
                cloneList[freeIndex].Moving(isMoving, tempType, randomDirect, (gamePlay != GAME_PLAY.NORMAL));
                cloneList[freeIndex].FlyEffect();

                if (isMoving)
                {
                    bl.AddFakeTiles(cloneList[freeIndex].gameObject);
                }
            }
        }

        // In grid modes the real tile is passed false for moving, while its clones received
        // isMoving above.
        bl.Moving(isMoving && (gamePlay == GAME_PLAY.NORMAL), tempType, randomDirect, (gamePlay != GAME_PLAY.NORMAL));
        if (isMoving && gamePlay == GAME_PLAY.NORMAL)
        {
            lastMovingObject = bl;
        }
        bl.FlyEffect();
        if (bl.topFire != null)
        {
            bl.topFire.gameObject.SetActive(false);
        }

        bl.hitShadow.gameObject.SetActive(false);
        bl.SetOrdering();

        // Queued in spawn order for auto play.
        if (Configuration.instance.isAutoPlay)
        {
            blockQueue.Enqueue(bl.transform);
        }

        // Clears the combo state carried over from the tile's previous placement.
        bl.ResetCombo();
    }

    /// <summary>
    /// Lays out every block from the current spawnCount. Each block gets the base scale and then a
    /// Spawn call, so the blocks take consecutive indices in list order. The clones' scale is reset
    /// after the loop.
    /// </summary>
    public void generate()
    {
        for (int i = 0; i < blockList.Count; ++i)
        {
            Platform bl = blockList[i];

            bl.sq.transform.localScale = blockScale;

            Spawn(bl);
        }

        // for safe
        if (blockList[0].combo != null) { blockList[0].combo.SetActive(false); }

        for (int i = 0; i < cloneList.Count; ++i)
        {
            cloneList[i].sq.transform.localScale = blockScale; ;
        }
    }

    public void gameStart()
    {
        // On a replay the music resumes from savedMusicTime instead of the start delay.
        if (GameController.controller.replayCount > 0)
        {
            PlayMusic(true);
        }
        else
        {
            PlayMusic();
        }

        // In auto play the first queued tile is discarded when the game starts.
        if (Configuration.instance.isAutoPlay && blockQueue.Count > 0)
        {
            blockQueue.Dequeue();
        }
    }
    public void PlayMusic(bool isContinue = false)
    {
        // Volume is either fully on or silent, depending on the music setting.
        if (Configuration.instance.MusicIsOn())
        {
            SuperpoweredSDK.instance.SetVolume(1);
        }
        else
        {
            SuperpoweredSDK.instance.SetVolume(0);
        }
        float delay = 0;
        if (isContinue)
        {
            delay = savedMusicTime;
        }
        else
        {
            // A fresh start seeks to the first note time plus FixLatency; GetMusicTime subtracts
            // the same latency.
            delay = delayTime + RemoteCfg.GetFloat(RemoteCfg.Key.FixLatency);
        }
        SuperpoweredSDK.instance.SetPosition(delay);
        // A negative position starts playback through PlayMusicDelay instead of immediately.
        if (delay < 0)
        {
            StartCoroutine(PlayMusicDelay(delay));
        }
        else
        {
            SuperpoweredSDK.instance.SmoothPlay(1);
        }
    }

    public IEnumerator PlayMusicDelay(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);

        SuperpoweredSDK.instance.SmoothPlay(1);
    }

    public float GetMusicTime()
    {
        // Removes the latency that PlayMusic added to the start position.
        return SuperpoweredSDK.instance.GetPosition() - RemoteCfg.GetFloat(RemoteCfg.Key.FixLatency);
    }

    /// <summary>
    /// Resets all run state for a new attempt. ResetBlock has to run before the trees are coloured,
    /// because on a fresh start it chooses the random currentBg that the tree colours use.
    /// ResetGame runs last and regenerates the tiles.
    /// </summary>
    public void gamePrepare()
    {
        gamePlay = GAME_PLAY.NORMAL;
        movingNumber = -1;
        movingNumberSwap = -1;
        StopAllCoroutines();

        // calculate from song
        highScoreTrigger = CoreData.GetBestScore(song.path);
        // Without notes, the jump count is estimated from the playable time: 120 s at 0.5 s per
        // beat gives 240, so endlessTrigger is 241, the percents are 48, 96, 144 and 192, and the
        // stars are 79, 158 and 239. With 200 notes, endlessTrigger is 200.
        float jumpCount = fullTime / jumpTime;
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            jumpCount = RemoteFilesData.instance.noteDatas.Count;
        }
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            endlessTrigger = (int)jumpCount;
        }
        else
        {
            endlessTrigger = (int)jumpCount + 1;
        }
        percentTrigger = new List<int> { (int)(jumpCount * 0.2f), (int)(jumpCount * 0.4f), (int)(jumpCount * 0.6f), (int)(jumpCount * 0.8f) };
        starsTrigger = new List<int> { (int)(jumpCount * 0.33f), (int)(jumpCount * 0.66f), endlessTrigger - 2 };

        GameItems.instance.starManager.Deactive();
        currentJumpNote = 0;

        spawnCount = -1;
        ResetBlock(false);
        if (this.trees != null)
        {
            if (cloneTrees != null)
            {
                Destroy(cloneTrees);
            }
            // The tree object is destroyed and re-instantiated on every prepare. Themes 1 and 2
            // keep its default colours.
            cloneTrees = Instantiate(this.trees);
            if (themeId != 1 && themeId != 2)
            {
                // Child 0's child count is used for both rows, so rows 0 and 1 are paired index by
                // index.
                int treeCount = cloneTrees.transform.GetChild(0).childCount;
                colorySprites = new List<SpriteRenderer>();
                for (int i = 0; i < treeCount; i++)
                {
                    colorySprites.Add(cloneTrees.transform.GetChild(0).GetChild(i).GetComponent<SpriteRenderer>());
                    colorySprites.Add(cloneTrees.transform.GetChild(1).GetChild(i).GetComponent<SpriteRenderer>());
                }
                foreach (SpriteRenderer sprite in colorySprites)
                {
                    // A knob sprite from the skin takes priority; otherwise the matching colorSub
                    // colour is applied.
                    if (skinSet.Length > currentBg && skinSet[currentBg].knob != null)
                    {
                        sprite.sprite = skinSet[currentBg].knob;
                    }
                    else if (colorSub != null && colorSub.Length > currentBg)
                    {
                        sprite.color = colorSub[currentBg];
                    }
                }
            }
        }
        if (coloryImage != null && colorSub != null && colorSub.Length > currentBg)
        {
            coloryImage.color = colorSub[currentBg];
        }
        ResetGame();
    }

    /// <summary>
    /// Rewinds one note and rebuilds spawnCount so the next Spawn repeats the current note:
    /// endlessMode 1, 100 notes and a cursor of 11 give 109, so the next tile is index 110, note 10
    /// of the second loop. Without notes it steps back Tile_Total tiles.
    /// </summary>
    public void gameContinue()
    {
        if (RemoteFilesData.instance.noteDatas.Count > 0)
        {
            currentJumpNote--;
            spawnCount = Ball.b.endlessMode * RemoteFilesData.instance.noteDatas.Count + currentJumpNote - 1;
        }
        else
        {
            spawnCount -= RemoteCfg.GetInt(RemoteCfg.Key.Tile_Total);
        }

        // true keeps the current background instead of choosing a new random one.
        ResetBlock(true);
        ResetGame();

        // After the layout, every block is centred and stopped and all clones are hidden, so the
        // continued run restarts on a straight row with no grid clones.
        foreach (Platform bl in blockList)
        {
            bl.gameObject.SetActive(true);

            bl.transform.position = Util.SetPositionX(bl.transform.position, 0);
            bl.Moving(false, 0, false, false);
            bl.ClearFakeTiles();
        }

        foreach (Platform bl in cloneList)
        {
            bl.gameObject.SetActive(false);
        }

        blockList[0].sq.transform.localScale = blockScale;
        blockList[0].ClearText();

        // Compares the name of the star manager parent's parent with the first block's name, and
        // hides the stars when they sit on that block.
        if (GameItems.instance.starManager.IsActive() && GameItems.instance.starManager.transform.parent != null && GameItems.instance.starManager.transform.parent.parent.gameObject.name == blockList[0].gameObject.name)
        {
            GameItems.instance.starManager.Deactive();
        }
    }

    private void ResetGame()
    {
        // Runs before generate so the moving trigger counts from the spawnCount the layout starts
        // from.
        SetMovingTrigger();

        blockScaleCurrent = blockScale;

        // for auto destroy
        blockQueue.Clear();

        generate();

        if (roadOverlay != null)
        {
            roadOverlay.gameObject.SetActive(false);
        }

        Vector3 position = blockList[0].transform.position;
        Ball.b.EnableBall(position.z);

        // Position Camera
        position = followCamera.transform.position;
        position.z = Ball.b.transCache.position.z - 7.0f;
        position.x = 0;

        followCamera.transform.position = position;

        GameItems.instance.diamond.SetActive(false);

        // Ground segments are laid from 5 units ahead of the camera, one every groundPathLength:
        // with 40 that is z+5, z+45, z+85, and so on.
        float zPos = followCamera.transform.position.z + 5;
        foreach(var road in groundParts)
        {
            road.transform.localPosition = Util.SetPositionZ(road.transform.localPosition, zPos);
            zPos += groundPathLength;
        }
    }

    /// <summary>
    /// Reactivates the blocks, chooses a background on a fresh start, and applies the current skin
    /// to the backgrounds, clones, road and posters.
    /// </summary>
    private void ResetBlock(bool isContinue)
    {
        if (blockList.Count > 0)
        {
            foreach (Platform bl in blockList)
            {
                bl.gameObject.SetActive(true);
                bl.anim.StopPlayback();
            }

            if (!isContinue) 
            {
                currentBg = UnityEngine.Random.Range(0, skinSet.Length);
            }

            // Stopping a running transition leaves onTransition true unless it is cleared here,
            // and onGame starts no new switch while it is true.
            if (bgCoroutine != null)
            {
                StopCoroutine(bgCoroutine);
                onTransition = false;
            }
            for (int i = 0; i < skinSet.Length; i++)
            {
                skinSet[i].bg.transform.gameObject.SetActive(false);
            }
            skinSet[currentBg].bg.transform.gameObject.SetActive(true);
            // An earlier transition may have faded this background out.
            skinSet[currentBg].bg.canvasRenderer.SetAlpha(1);
        }

        if (cloneList.Count > 0)
        {
            // Without neon tiles, clones use the block colour 30% of the way toward black.
            Color defaultSubColor = Color.Lerp(skinSet[currentBg].blockColor, Color.black, 0.3f);
            for (int i = 0; i < cloneList.Count; i++)
            {
                if(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
                {
                    cloneList[i].SetSkin(skinSet[currentBg]);
                }
                else
                {
                    cloneList[i].SetColor(defaultSubColor);
                }
            }
        }
        
        for (int i = 0; i < groundParts.Count; i++)
        {
            if (skinSet[currentBg].road != null)
            {
                groundParts[i].material.SetTexture("_MainTex", skinSet[currentBg].road);
            }
        }

        if (PosterManager.instance != null)
        {
            PosterManager.instance.Reset(currentBg);
        }
    }

    /// <summary>
    /// The next trigger is spawnCount plus a random value from frequency-5 up to, but not
    /// including, frequency+5: frequency 30 at spawn 42 gives 67 to 76. A swap run grows only the
    /// swap count. A normal run chooses a moving type (0 to 3, or always 0) and grows movingNumber,
    /// capped at Tile_MovingMaxNumber.
    /// </summary>
    private void SetMovingTrigger(bool isSwap = false)
    {
        movingTrigger = spawnCount + Random.Range(RemoteCfg.GetInt(RemoteCfg.Key.Tile_MovingFrequency) - 5, RemoteCfg.GetInt(RemoteCfg.Key.Tile_MovingFrequency) + 5);
        if (isSwap)
        {
            if (movingNumberSwap < RemoteCfg.GetInt(RemoteCfg.Key.Tile_MovingMaxNumber))
            {
                movingNumberSwap++;
            }
        }
        else
        {
            if (RemoteCfg.GetBool(RemoteCfg.Key.Tile_Enable_MovingNewType))
            {
                movingType = Random.Range(0, 4);
            }
            else
            {
                movingType = 0;
            }
            if (movingNumber < RemoteCfg.GetInt(RemoteCfg.Key.Tile_MovingMaxNumber))
            {
                movingNumber++;
            }
        }
    }

    public void gameOver()
    {
        foreach (Platform bl in blockList)
        {
            bl.gameObject.SetActive(false);
        }
        foreach (Platform bl in cloneList)
        {
            bl.gameObject.SetActive(false);
        }

        Ball.b.DeactiveBall();

        // Fades the music to a pause over 0.1 s.
        SuperpoweredSDK.instance.SmoothPause(0.1f);
    }

    public void onGame()
    {
        // The mode cycles every Distance_Interval tiles. With an interval of 25, tiles 25 to 49
        // are step 1 and use GRID3 when there is a new challenge; step 3 uses GRID2, and steps 0
        // and 2 are NORMAL.
        int step = spawnCount / RemoteCfg.GetInt(RemoteCfg.Key.Distance_Interval);
        switch (step % 4)
        {
            case 0:
                gamePlay = GAME_PLAY.NORMAL;
                break;
            case 1:
                gamePlay = (isNewChallenge ? GAME_PLAY.GRID3 : GAME_PLAY.NORMAL);
                break;
            case 2:
                gamePlay = GAME_PLAY.NORMAL;
                break;
            case 3:
                gamePlay = (isNewChallenge ? GAME_PLAY.GRID2 : GAME_PLAY.NORMAL);
                break;
        }
        // A background switch starts each time spawnCount passes blockTotal by a whole multiple of
        // the interval, but only when no transition is running and there is more than one skin.
        if (!onTransition && spawnCount > blockTotal && (spawnCount - blockTotal) % RemoteCfg.GetInt(RemoteCfg.Key.Distance_Interval) == 0 && skinSet.Length > 1)
        {
            SwitchBackGround(); 
        }
    }
    public void offGame() { }

    /// <summary>
    /// Looks up the collected block, falling back to the first block, and respawns it further ahead
    /// before stopping its particles.
    /// </summary>
    public void HitByColector(string name)
    {
        Platform bl = GetBlockByName(name);
        Spawn(bl);
        bl.ps.Stop();
        bl.ps.gameObject.SetActive(false);
    }

    public void ChangeBlockSize(int perfectCount)
    {
        StartCoroutine(UpdateBlockSize(perfectCount));
    }

    private IEnumerator UpdateBlockSize(int perfectCount)
    {
        // Per-frame step sized so the whole Tile_DeltaSize is applied over about 0.2 s at the
        // starting frame rate: 0.3 at 60 fps gives about 0.025 over 12 frames. z changes in the
        // current z:x ratio.
        float delta = RemoteCfg.GetFloat(RemoteCfg.Key.Tile_DeltaSize) * Time.deltaTime / 0.2f;
        Vector3 scaleStep = new Vector3(1f, 0f, blockScaleCurrent.z / blockScaleCurrent.x) * delta;

        float remainingDelta = RemoteCfg.GetFloat(RemoteCfg.Key.Tile_DeltaSize);

        // The resize happens only if it keeps the first block within the min and max sizes. A
        // perfectCount of 0 matches neither condition, so it exits.
        if (((perfectCount < 0 && blockList[0].sq.transform.localScale.x - RemoteCfg.GetFloat(RemoteCfg.Key.Tile_DeltaSize) > RemoteCfg.GetFloat(RemoteCfg.Key.Tile_MinSize)))
            || (perfectCount > 0 && blockList[0].sq.transform.localScale.x + RemoteCfg.GetFloat(RemoteCfg.Key.Tile_DeltaSize) < RemoteCfg.GetFloat(RemoteCfg.Key.Tile_MaxSize)))
        {
            if (perfectCount > 0)
            {
                // Multiplying by 0.2 / deltaTime undoes the per-frame factor, so the target scale
                // moves by the full Tile_DeltaSize at once while the tiles animate toward it.
                blockScaleCurrent += scaleStep * 0.2f / Time.deltaTime;
            }
            else
            {
                blockScaleCurrent -= scaleStep * 0.2f / Time.deltaTime;
            }
        }
        else
        {
            yield break;
        }

        while (remainingDelta > 0)
        {
            remainingDelta -= delta;
            foreach (Platform bl in blockList)
            {
                if (bl.sq.transform.localScale.x < scaleTextSize.x)
                {
                    if (perfectCount > 0)
                    {
                        bl.sq.transform.localScale += scaleStep;
                    }
                    else
                    {
                        bl.sq.transform.localScale -= scaleStep;
                    }
                }
            }

            foreach (Platform bl in cloneList)
            {
                if (perfectCount > 0)
                {
                    bl.sq.transform.localScale += scaleStep;
                }
                else
                {
                    bl.sq.transform.localScale -= scaleStep;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Finds the first active background, which shadows the field of the same name, and fades to
    /// the next one, wrapping to index 0 after the last.
    /// </summary>
    public void SwitchBackGround()
    {
        onTransition = true;
        int currentBg = 0;
        for (; currentBg < skinSet.Length; currentBg++)
        {
            if (skinSet[currentBg].bg.transform.gameObject.activeSelf)
            {
                break;
            }
        }
        if (currentBg >= skinSet.Length)
        {
            return;
        }
        int nextBg = currentBg + 1;
        if (nextBg == skinSet.Length)
        {
            nextBg = 0;
        }
        // Kept so that ResetBlock can stop this transition.
        bgCoroutine = StartCoroutine(BackgroundTransition(currentBg, nextBg));
    }
    /// <summary>
    /// Cross-fades over 4 s (2 s for theme 9). The currentBg field changes at the start, so tiles
    /// spawned during the fade already use the new skin. Each frame, tile colours are blended by
    /// duration/time; past the halfway point the road, effect textures and knob sprites switch
    /// once.
    /// </summary>
    private IEnumerator BackgroundTransition(int current, int next)
    {
        skinSet[next].bg.transform.gameObject.SetActive(true);
        float time = 4;
        if (themeId == 9)
        {
            time = 2;
        }
        if (PosterManager.instance != null){
            PosterManager.instance.SwitchBackGround(current, next, time);
        }
        currentBg = next;
        skinSet[current].bg.CrossFadeAlpha(0, time, false);
        skinSet[next].bg.canvasRenderer.SetAlpha(0);
        skinSet[next].bg.CrossFadeAlpha(1, time, false);

        if(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            for (int i = 0; i < blockList.Count; i++)
            {
                blockList[i].SetSkin(skinSet[next], 1);
            }
            for (int i = 0; i < cloneList.Count; i++)
            {
                cloneList[i].SetSkin(skinSet[next], 1);
            }
        }

        float duration = 0;
        bool haveChangedFlyingObj = false;
        bool haveChangedRoad = false;
        Color targetColor;
        while (duration < time)
        {
            duration += Time.deltaTime;
            targetColor = Color.Lerp(skinSet[current].blockColor, skinSet[next].blockColor, duration/time);
            if(duration > time/2)
            {
                // RoadTransition turns the overlay on as its first step, so this check starts it
                // only once; the overlay is hidden again when the fade ends.
                if (roadOverlay != null && !roadOverlay.gameObject.activeSelf)
                {
                    StartCoroutine(RoadTransition());
                }
                
                if(!haveChangedFlyingObj)
                {
                    haveChangedFlyingObj = true;
                    for (int i = 0; i < blockList.Count; i++)
                    {
                        blockList[i].SetEffectTexture(skinSet[next]);
                    }
                }
            }
            if(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
            {
                for (int i = 0; i < blockList.Count; i++)
                {
                    blockList[i].SwitchColor(duration/time);
                }
                for (int i = 0; i < cloneList.Count; i++)
                {
                    cloneList[i].SwitchColor(duration/time);
                }
            }
            else
            {
                for (int i = 0; i < blockList.Count; i++)
                {
                    Vector3 position = blockList[i].transform.position;
                    // Without neon tiles, only blocks with z beyond burnPosition are recoloured.
                    if (position.z > burnPosition)
                    {
                        blockList[i].SetColor(targetColor);
                    }
                }
                // Clones keep the 30%-toward-black offset that ResetBlock uses.
                Color targetColorClone = Color.Lerp(targetColor, Color.black, 0.3f);
                for (int i = 0; i < cloneList.Count; i++)
                {
                    cloneList[i].SetColor(targetColorClone);
                }
            }
            
            if (skinSet[next].knob != null)
            {
                if (!haveChangedRoad && duration > time/2)
                {
                    haveChangedRoad = true;
                    foreach (SpriteRenderer sprite in colorySprites)
                    {
                        sprite.sprite = skinSet[next].knob;
                    }
                }
            }
            else if (colorSub != null && colorSub.Length > 0)
            {
                targetColor = Color.Lerp(colorSub[current], colorSub[next], duration/time);
                if (coloryImage != null)
                {
                    coloryImage.color = targetColor;
                }
                foreach (SpriteRenderer sprite in colorySprites)
                {
                    sprite.color = targetColor;
                }
            }
            yield return null;
        }
        if (roadOverlay != null)
        {
            roadOverlay.gameObject.SetActive(false);
        }
        if(RemoteCfg.GetBool(RemoteCfg.Key.Enable_NeonTiles))
        {
            for (int i = 0; i < blockList.Count; i++)
            {
                blockList[i].Reset();
            }
            for (int i = 0; i < cloneList.Count; i++)
            {
                cloneList[i].Reset();
            }
        }
        // The old background is hidden only after its fade finishes, and clearing onTransition
        // then allows the next switch.
        skinSet[current].bg.transform.gameObject.SetActive(false);
        onTransition = false;
    }
    /// <summary>
    /// Fades the overlay in over 0.15 s, swaps the road texture while the overlay fully covers it,
    /// then fades out over the same time. It reads currentBg, which BackgroundTransition has
    /// already set to the new skin.
    /// </summary>
    private IEnumerator RoadTransition()
    {
        roadOverlay.gameObject.SetActive(true);
        float time = 0.15f;
        float duration = 0;
        while (duration < time)
        {
            duration += Time.deltaTime;
            Color roadColor = skinSet[currentBg].roadColor;
            roadColor.a = duration / time;
            roadOverlay.color = roadColor;
            yield return null;
        }
        for (int i = 0; i < groundParts.Count; i++)
        {
            if (skinSet[currentBg].road != null)
            {
                groundParts[i].material.SetTexture("_MainTex", skinSet[currentBg].road);
            }
        }
        while (duration > 0)
        {
            duration -= Time.deltaTime;
            Color roadColor = skinSet[currentBg].roadColor;
            roadColor.a = duration / time;
            roadOverlay.color = roadColor;
            yield return null;
        }
    }

    /// <summary>
    /// Returns the first block when name is null or matches no block.
    /// </summary>
    public Platform GetBlockByName(string name)
    {
        Platform result = blockList[0];
        if (name != null)
        {
            for (int i = 0; i < blockList.Count; i++)
            {
                if (name == blockList[i].gameObject.name)
                {
                    result = blockList[i];
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Runs the Hide coroutine on every clone in the row at this z.
    /// </summary>
    public void ClearClone(float z)
    {
        foreach (Platform clone in cloneList)
        {
            if (Mathf.Approximately(clone.transform.position.z, z))
            {
                StartCoroutine(clone.Hide());
            }
        }
    }

    /// <summary>
    /// Calls SwitchPosition on every block except those in the row at this z.
    /// </summary>
    public void SwitchPosition(float z)
    {
        foreach (Platform block in s.blockList)
        {
            if (!Mathf.Approximately(block.transform.position.z, z))
            {
                block.SwitchPosition();
            }
        }
    }

    public void CenterPerfectEffect()
    {
        foreach (Platform block in blockList)
        {
            if (block.anim.gameObject.activeSelf)
            {
                // Normalized time 0 restarts the FadeInOut state even when it is already playing.
                block.anim.Play("FadeInOut", -1, 0f);
            }
        }
    }
}
