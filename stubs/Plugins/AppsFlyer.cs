// Stand-in for the AppsFlyer SDK (v4 static API, global namespace): records every event it is asked to
// send, for tests to read.
using System.Collections.Generic;

public static class AppsFlyer
{
    // Test-facing: the events tracked so far (name, values), oldest first; lock it to read while the game runs.
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static void setAppsFlyerKey(string key) { }
    public static void setAppID(string appleAppId) { }
    public static void init(string devKey) { }
    public static void updateServerUninstallToken(string token) { }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var values = new Dictionary<string, string>(eventValues ?? new Dictionary<string, string>());
        lock (Events) Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, values));
    }
}
