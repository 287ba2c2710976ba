// Stand-in for the Facebook SDK for Unity (Facebook.Unity, .Settings, .MiniJSON): init calls back, login
// makes a local user and access token, /me/friends answers the host-given friends, sharing succeeds,
// and the JSON helpers are real JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }

    sealed class Result : ILoginResult, IGraphResult, IShareResult
    {
        public Result(IDictionary<string, object> dict, string error = null)
        {
            ResultDictionary = dict ?? new Dictionary<string, object>();
            Error = error;
        }
        public string Error { get; }
        public IDictionary<string, object> ResultDictionary { get; }
        /// <summary>
        /// Always false in this stub; in the SDK it is true when the user dismisses a login or
        /// share dialog.
        /// </summary>
        public bool Cancelled => false;
        public AccessToken AccessToken { get; set; }
    }

    public class AccessToken
    {
        internal AccessToken(string userId)
        {
            UserId = userId; TokenString = "token-" + userId;
        }
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
    }

    public static class FB
    {
        // Host/test-settable: the Facebook id of the local user who logs in, and the ids of their friends.
        public static string LocalUserId = "10001";
        public static List<string> Friends = new List<string>();
        // Test-facing: the last link shared.
        public static Uri LastSharedLink { get; private set; }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// onHideUnity is never called here, while the SDK calls it as its own screens cover or
        /// uncover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            PlayerLoop.Post(() => { IsInitialized = true; onInitComplete?.Invoke(); });
        }

        /// <summary>
        /// No dialog appears and every requested permission is reported as granted; in the SDK the
        /// user may decline or cancel.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var perms = (permissions ?? new string[0]).ToList();
            PlayerLoop.Post(() =>
            {
                Result result;
                if (!IsInitialized) result = new Result(null, "FB.Init() has not been called");
                else
                {
                    var token = AccessToken.CurrentAccessToken = new AccessToken(LocalUserId);
                    result = new Result(new Dictionary<string, object>
                    {
                        { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", string.Join(",", perms) },
                    }) { AccessToken = token };
                }
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// Only a GET of me/friends is answered, and formData is ignored; the SDK sends any query
        /// to the Graph API.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            string q = (query ?? "").Split('?')[0].Trim('/');
            PlayerLoop.Post(() =>
            {
                Result result;
                if (!IsLoggedIn) result = new Result(null, "An active access token must be used to query information about the current user.");
                else if (q == "me/friends" && method == HttpMethod.GET)
                {
                    var data = Friends.ToList().Select(id => (object)new Dictionary<string, object> { { "id", id }, { "name", "Friend " + id } }).ToList();
                    result = new Result(new Dictionary<string, object> { { "data", data } });
                }
                else result = new Result(null, "unsupported");
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// Title, description and photo are ignored and no share dialog appears, unlike the SDK.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            PlayerLoop.Post(() =>
            {
                LastSharedLink = contentURL;
                callback?.Invoke(new Result(new Dictionary<string, object> { { "postId", "post-" + DateTime.Now.Ticks } }));
            });
        }
    }

    public static class Utilities
    {
        public static string ToJson(this IDictionary<string, object> dictionary) => MiniJSON.Json.Serialize(dictionary);
    }
}

namespace Facebook.Unity.Settings
{
    public class FacebookSettings
    {
        /// <summary>
        /// Defaults to "0" here; the SDK's AppId comes from the project's Facebook settings.
        /// </summary>
        public static string AppId { get; set; } = "0";
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Serialize(object obj) => JsonSerializer.Serialize<object>(obj, options);

        // As MiniJSON: objects become Dictionary<string, object>, arrays List<object>, integers long,
        // other numbers double; text that is not JSON gives null.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var doc = JsonDocument.Parse(json)) return ToObject(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().Aggregate(new Dictionary<string, object>(), (d, p) => { d[p.Name] = ToObject(p.Value); return d; });
                case JsonValueKind.Array: return e.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
