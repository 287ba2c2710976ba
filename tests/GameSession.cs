using System;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A fresh run of the game in a new save folder, as the host starts it.
    /// </summary>
    public static class GameSession
    {
        /// <summary>
        /// prepare runs before the first frame, to put saved values on the "device" and set up the
        /// stand-ins.
        /// </summary>
        public static string Start(Action prepare = null, int seed = 1, string data = null)
        {
            data = data ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Session.Start(data, seed);
            // The app has not woken yet: what prepare saves is what a device would hold.
            if (prepare != null)
            {
                prepare();
                PlayerPrefs.Save();
            }
            return data;
        }

        /// <summary>
        /// Starts a player's later run (the intro already played) and waits for the home screen.
        /// </summary>
        public static string StartAtHome(Action prepare = null, string data = null)
        {
            data = Start(() =>
            {
                PlayerPrefs.SetInt("PlayCount", 1);
                if (prepare != null)
                {
                    prepare();
                }
            }, 1, data);
            if (!Session.RunUntil(() => HomeManager.instance != null && SongList.instance != null && SongList.instance.items.Count > 0))
            {
                throw new InvalidOperationException("the home screen did not open, scene " + Scene);
            }
            return data;
        }

        /// <summary>
        /// From home, taps a song row's play button and waits for its theme scene to be ready
        /// for the first tap.
        /// </summary>
        public static void OpenSong(string song)
        {
            Session.Run(1f);
            Assert.True(Screens.Click("Row[" + song + "]/Button"), "no row for " + song);
            WaitForRound();
        }

        public static void WaitForRound()
        {
            if (!Session.RunUntil(() => GameController.controller != null && Ball.b != null && Ball.b.gameObject.activeSelf && SuperpoweredSDK.instance.IsReady()))
            {
                throw new InvalidOperationException("the song did not open, scene " + Scene);
            }
        }

        /// <summary>
        /// Presses at x (0 is the left edge of the screen) and keeps holding.
        /// </summary>
        public static void Hold(float x = 540f)
        {
            Input.mousePosition = new Vector3(x, 960f, 0f);
            Input.SetMouseButton(true);
            Session.Frame();
        }

        /// <summary>
        /// Plays for a while holding the centre, then steers off the tiles until the ball is
        /// lost; the finger stays down at the edge.
        /// </summary>
        public static void PlayAndMiss(float seconds)
        {
            Hold();
            Session.Run(seconds);
            Input.mousePosition = new Vector3(1080f, 960f, 0f);
            Assert.True(Session.RunUntil(() => GameController.controller.game == GameStatus.DIE, 5f), "the ball did not fall");
            Release();
        }

        public static void Release()
        {
            Input.SetMouseButton(false);
            Session.Frame();
        }

        public static string Scene
        {
            get { return SceneManager.GetActiveScene().name; }
        }
    }
}
