// Stand-in for the Firebase Remote Config SDK (legacy static API): a fetch reads a JSON object from the
// file named by the GAME_REMOTE_CONFIG environment variable on a later frame and fails when there is none.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.RemoteConfig;

public enum LastFetchStatus { Success, Failure, Pending }
public enum FetchFailureReason { Invalid, Throttled, Error }

public struct ConfigInfo
{
    public DateTime FetchTime { get; internal set; }
    public DateTime ThrottledEndTime { get; internal set; }
    public LastFetchStatus LastFetchStatus { get; internal set; }
    public FetchFailureReason LastFetchFailureReason { get; internal set; }
}

public struct ConfigValue
{
    readonly string text;
    internal ConfigValue(string text) { this.text = text; }

    public string StringValue => text ?? "";
    // A value that is no number throws a FormatException, as the SDK does.
    public double DoubleValue => double.Parse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture);
    public long LongValue => long.TryParse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : (long)DoubleValue;
}

public static class FirebaseRemoteConfig
{
    static readonly object gate = new object();
    static Dictionary<string, string> fetched;
    static Dictionary<string, string> active = new Dictionary<string, string>();
    static ConfigInfo info = new ConfigInfo { LastFetchStatus = LastFetchStatus.Pending };

    public static ConfigInfo Info { get { lock (gate) return info; } }
    public static IEnumerable<string> Keys { get { lock (gate) return new List<string>(active.Keys); } }

    public static ConfigValue GetValue(string key)
    {
        lock (gate) return new ConfigValue(key != null && active.TryGetValue(key, out string s) ? s : null);
    }

    // Answers on the next frame of the game loop, as a server's reply comes after the request; faults
    // (status Failure, reason Error) when GAME_REMOTE_CONFIG is unset or its file is missing or not a JSON object.
    public static Task FetchAsync(TimeSpan cacheExpiration)
    {
        var answer = new TaskCompletionSource<bool>();
        PlayerLoop.Post(() => Fetch(answer));
        return answer.Task;
    }

    static void Fetch(TaskCompletionSource<bool> answer)
    {
        string path = Environment.GetEnvironmentVariable("GAME_REMOTE_CONFIG");
        Dictionary<string, string> values;
        try
        {
            if (string.IsNullOrEmpty(path)) throw new InvalidOperationException("GAME_REMOTE_CONFIG is not set");
            values = Parse(File.ReadAllText(path));
        }
        catch (Exception e)
        {
            lock (gate)
            {
                info.LastFetchStatus = LastFetchStatus.Failure;
                info.LastFetchFailureReason = FetchFailureReason.Error;
            }
            answer.SetException(new FirebaseException(1, "Remote config fetch failed: " + e.Message));
            return;
        }
        lock (gate)
        {
            fetched = values;
            info.FetchTime = DateTime.Now;
            info.LastFetchStatus = LastFetchStatus.Success;
        }
        answer.SetResult(true);
    }

    public static bool ActivateFetched()
    {
        lock (gate)
        {
            if (fetched == null) return false;
            active = fetched;
            fetched = null;
            return true;
        }
    }

    // Strings stay as they are; numbers, booleans and objects keep their JSON text.
    static Dictionary<string, string> Parse(string json)
    {
        var result = new Dictionary<string, string>();
        using (var doc = JsonDocument.Parse(json))
        {
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new FormatException("remote config must be a JSON object");
            foreach (var p in doc.RootElement.EnumerateObject())
                result[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
                    : p.Value.ValueKind == JsonValueKind.Null ? "" : p.Value.GetRawText();
        }
        return result;
    }
}
