using System;
using System.IO;
using Host;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// A fresh run of the game in a new save folder, as the host starts it.
    /// </summary>
    public static class GameSession
    {
        public static string Start(Action<string> prepare = null, int seed = 1)
        {
            string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            if (prepare != null)
            {
                prepare(data);
            }
            Session.Start(data, seed);
            return data;
        }

        public static string Scene
        {
            get { return SceneManager.GetActiveScene().name; }
        }
    }
}
