using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using StandIns;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The song download mirrors, served from a folder on this machine: songs/ holds a copy of the
    /// bundled song (mp3 and note file) under each name asked for.
    /// </summary>
    public sealed class SongMirror : IDisposable
    {
        public readonly SongServer Server;
        public readonly string Songs;

        public SongMirror(params string[] songs)
        {
            string root = Path.Combine(Path.GetTempPath(), "game-tests", "mirror-" + Guid.NewGuid().ToString("N"));
            Songs = Path.Combine(root, "songs");
            Directory.CreateDirectory(Songs);
            string bundled = Path.Combine(AppContext.BaseDirectory, "assets", "TrapHipHop");
            foreach (string song in songs)
            {
                File.Copy(bundled + ".mp3", Path.Combine(Songs, song));
                File.Copy(bundled + ".bin", Path.Combine(Songs, song.Replace(".mp3", ".bin")));
            }
            Server = new SongServer(root);
        }

        /// <summary>
        /// Saves, as fetched values would be, the three mirror folders and the preview root.
        /// </summary>
        public void Point(string first = "songs", string second = "songs", string third = "songs")
        {
            var mirrors = new Dictionary<string, string> { { "1", Server.Url + first + "/" }, { "2", Server.Url + second + "/" }, { "3", Server.Url + third + "/" } };
            PlayerPrefs.SetString("rc_Songs_MIDI_Path", JsonSerializer.Serialize(mirrors));
            PlayerPrefs.SetString("rc_RootPath", Server.Url + "songs/");
        }

        public string[] Requests
        {
            get { lock (Server.Requests) return Server.Requests.ToArray(); }
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
