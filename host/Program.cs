/*
 * Parses the command line, sets up the remote config and, if needed, a local song server, then
 * starts a session and drives it. Three seconds of frames run first, then one typed command a line
 * from standard input, each followed by frames so the game can react, and a closing stretch before
 * the prefs are saved and the server stopped. Press and X turn typed coordinates into mouse input,
 * defaulting to the screen centre, and Step runs frames and prints what changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Facebook.Unity;
using StandIns;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: runs the game from its Init scene at 60 frames a second, prints what the screens
    /// show, and takes typed lines as a player's touches.
    /// </summary>
    public static class Program
    {
        const string Usage = @"dotnet run --project host [-- options]
  --data DIR            save folder (default: ./save)
  --seconds N           seconds to run after the last command (default 10)
  --song PATH           make PATH the current song (e.g. TrapHipHop.mp3)
  --autoplay            let the game play itself (the dev autoplay switch)
  --remote-config FILE  remote config values (JSON), as GAME_REMOTE_CONFIG; without it the
                        song mirrors point at a song server started on this machine
  --songs DIR           the folder that song server serves (default: the bundled assets)
  --seed N              random seed (default 1)
  --facebook-id ID      the Facebook id that signs in (default 10001)
  --friends ID,ID       that id's Facebook friends
  --database FILE       keep the cloud database in FILE between runs, as GAME_DATABASE
Typed lines, one a line: tap [X [Y]] | hold [X [Y]] | drag X | release | click NAME
                         | pick NAME N | scroll Y | pause | resume | wait SECONDS
                         | buttons | screen | quit";

        public static int Main(string[] args)
        {
            string data = Path.GetFullPath("save");
            float seconds = 10f;
            int seed = 1;
            string song = null;
            bool autoplay = false;
            string songs = Path.Combine(AppContext.BaseDirectory, "assets");
            string facebookId = null;
            string friends = string.Empty;
            // Options with a value read the next argument by advancing i; the first unknown
            // argument prints the usage and ends the program, returning 0 only for --help and 2
            // otherwise.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = Path.GetFullPath(args[++i]); break;
                    case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--seed": seed = int.Parse(args[++i]); break;
                    case "--song": song = args[++i]; break;
                    case "--autoplay": autoplay = true; break;
                    case "--remote-config": Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", Path.GetFullPath(args[++i])); break;
                    case "--songs": songs = Path.GetFullPath(args[++i]); break;
                    case "--facebook-id": facebookId = args[++i]; break;
                    case "--friends": friends = args[++i]; break;
                    case "--database": Environment.SetEnvironmentVariable("GAME_DATABASE", Path.GetFullPath(args[++i])); break;
                    default: Console.WriteLine(Usage); return args[i] == "--help" ? 0 : 2;
                }
            }

            SongServer server = null;
            // A config already set, by --remote-config or the environment, skips the server;
            // otherwise a temp file pointing every song path at the server's URL is named in
            // GAME_REMOTE_CONFIG before Session.Start loads Init.
            if (Environment.GetEnvironmentVariable("GAME_REMOTE_CONFIG") == null)
            {
                server = new SongServer(songs);
                string config = Path.Combine(Path.GetTempPath(), "rhythm-ball-remote-config.json");
                File.WriteAllText(config, SongServerConfig(server.Url));
                Environment.SetEnvironmentVariable("GAME_REMOTE_CONFIG", config);
            }
            Session.Start(data, seed);
            FB.LocalUserId = facebookId ?? FB.LocalUserId;
            // Empty entries are dropped, so a,,b adds two friends and no --friends adds none.
            FB.Friends.AddRange(friends.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            if (song != null)
            {
                PlayerPrefs.SetString("current_song", song);
            }
            if (autoplay)
            {
                PlayerPrefs.SetInt("isAutoPlay", 1);
            }
            // About 180 frames at 60 a second let the Init scene start before the first command.
            Step(3f);
            string line;
            // Reading stops at a quit request from the game, the end of input, or a quit command.
            while (!Application.isQuitRequested && (line = Console.ReadLine()) != null)
            {
                if (!Command(line.Trim()))
                {
                    break;
                }
            }
            Step(seconds);
            PlayerPrefs.Save();
            if (server != null)
            {
                server.Dispose();
            }
            return 0;
        }

        /// <summary>
        /// Remote config values that point the song mirrors and the file root at server.
        /// </summary>
        public static string SongServerConfig(string url)
        {
            // The mirrors map is serialized first and stored as a string value, so the outer JSON
            // holds JSON text; RootPath and all three mirrors get the same url.
            string mirrors = JsonSerializer.Serialize(new Dictionary<string, string> { { "1", url }, { "2", url }, { "3", url } });
            return JsonSerializer.Serialize(new Dictionary<string, string> { { "RootPath", url }, { "Songs_MIDI_Path", mirrors }, { "Songs_BPM_Path", mirrors } });
        }

        static bool Command(string line)
        {
            // At most two pieces, the command word and the rest with its inner spaces kept; a
            // blank line does nothing and keeps reading.
            string[] words = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            string rest = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "tap":
                    // A tap holds the button for one frame only, then releases and lets half a
                    // second run.
                    Press(rest);
                    Step(Session.FrameTime);
                    Input.SetMouseButton(false);
                    Step(0.5f);
                    break;
                case "hold":
                    // The button stays down until release, so drag moves happen while pressed.
                    Press(rest);
                    Step(0.5f);
                    break;
                case "drag":
                    // Only x changes, at half the screen height; the button state is kept.
                    Input.mousePosition = new Vector3(X(rest), Screen.height / 2f, 0);
                    Step(0.25f);
                    break;
                case "release":
                    Input.SetMouseButton(false);
                    Step(0.5f);
                    break;
                case "click":
                    Console.WriteLine(Screens.Click(rest ?? string.Empty) ? "clicked " + rest : "no button " + rest);
                    Step(0.5f);
                    break;
                case "pick":
                    // The option is the number after the last space, so pick Menu/Theme 2 picks
                    // option 2 of Menu/Theme; with no name before the space, or no rest, it
                    // reports no dropdown.
                    int space = (rest ?? string.Empty).LastIndexOf(' ');
                    Console.WriteLine(space > 0 && Screens.Pick(rest.Substring(0, space), int.Parse(rest.Substring(space + 1))) ? "picked " + rest : "no dropdown " + rest);
                    Step(0.5f);
                    break;
                case "scroll":
                    // No value scrolls to 0, the top of the list.
                    Console.WriteLine(Screens.Scroll(float.Parse(rest ?? "0", CultureInfo.InvariantCulture)) ? "scrolled " + rest : "no list");
                    Step(0.5f);
                    break;
                case "pause":
                case "resume":
                    PlayerLoop.SendApplicationPause(words[0] == "pause");
                    Step(0.5f);
                    break;
                case "wait":
                    Step(float.Parse(rest ?? "1", CultureInfo.InvariantCulture));
                    break;
                case "buttons":
                    Screens.Buttons().ForEach(b => Console.WriteLine("button " + b));
                    break;
                case "screen":
                    Screens.Texts().ForEach(t => Console.WriteLine(t.Key + ": " + t.Value.Replace("\n", " | ")));
                    break;
                case "quit":
                    // Main still runs its closing frames after quit.
                    return false;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
            return true;
        }

        static void Press(string at)
        {
            // No coordinates press the centre; tap 100 gives x 100 at half the height; tap 100 200
            // sets both. The button goes down only after the position is set.
            string[] xy = (at ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            float y = xy.Length > 1 ? float.Parse(xy[1], CultureInfo.InvariantCulture) : Screen.height / 2f;
            Input.mousePosition = new Vector3(X(xy.Length > 0 ? xy[0] : null), y, 0);
            Input.SetMouseButton(true);
        }

        static float X(string x)
        {
            // A missing x is the horizontal centre; the invariant culture makes the decimal mark a
            // dot.
            return x == null ? Screen.width / 2f : float.Parse(x, CultureInfo.InvariantCulture);
        }

        static void Step(float seconds)
        {
            // Frames of 1/60 second run while elapsed time is below seconds, so 0.5 gives about 30
            // and FrameTime gives one; changes print once, after them all.
            Session.Run(seconds);
            Screens.PrintChanges(Console.Out);
        }
    }
}
