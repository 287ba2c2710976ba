using System;
using UnityEngine;

public partial class GameController
{
    /// <summary>
    /// A theme scene opens with the tiles laid out and the ball waiting for the first tap. Its
    /// first round starts the song here; a replay reports its own start (GameCompletedUI.Replay).
    /// </summary>
    void Start()
    {
        GamePrepare();
        AnalyticHelper.Song(SONG_STATUS.song_start, Spawner.s.song, 0, 0, SONG_PLAY_COST.Free);
    }

    /// <summary>
    /// A tap in OffGame starts the round, or resumes it after a revive.
    /// </summary>
    public void GameStart()
    {
        game = GameStatus.LIVE;
        playTime = DateTime.Now;
        // Subscribers go first: the music seeks to where the ball stands and autoplay drops the
        // starting tile, so the ball's first hop aims at the next one.
        callEvent(delegate (GameSubscriber s)
        {
            s.gameStart();
        });
        Ball.b.RunBall();
        if (replayCount == 0)
        {
            PlayerPrefs.SetInt("PlayCount", PlayerPrefs.GetInt("PlayCount", 0) + 1);
        }
    }
}
