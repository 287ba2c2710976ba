using System;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// A fresh run of the game in a new save folder, as the host starts it.
    /// </summary>
    public static class GameSession
    {
        /// <summary>
        /// prepare runs with the new save folder in place, to put saved values on the "device".
        /// </summary>
        public static string Start(Action prepare = null, int seed = 1, string data = null)
        {
            data = data ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Application.persistentDataPath = data;
            if (prepare != null)
            {
                prepare();
                PlayerPrefs.Save();
            }
            Session.Start(data, seed);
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

        public static string Scene
        {
            get { return SceneManager.GetActiveScene().name; }
        }
    }
}
