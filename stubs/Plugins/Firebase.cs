// Stand-in for the Firebase app, Auth, Messaging and InstanceId SDK modules: dependencies are always
// available, Auth signs in the credential it is given, Messaging and InstanceId pass on what the host gives.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public int ErrorCode { get; }
    }

    public sealed class FirebaseApp
    {
        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;
        public static Task FixDependenciesAsync() => Task.CompletedTask;
    }
}

namespace Firebase.Auth
{
    public class Credential
    {
        internal Credential(string provider, string token) { Provider = provider; Token = token; }
        public string Provider { get; }
        internal string Token { get; }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken) => new Credential("facebook.com", accessToken);
    }

    public class FirebaseUser
    {
        internal FirebaseUser(string userId, string displayName) { UserId = userId; DisplayName = displayName; }
        public string UserId { get; }
        public string DisplayName { get; }
    }

    public sealed class FirebaseAuth
    {
        static readonly FirebaseAuth instance = new FirebaseAuth();
        readonly object gate = new object();
        FirebaseUser currentUser;

        // Host-settable: the display name a newly signed-in user gets.
        public static string LocalDisplayName = "Player";

        public static FirebaseAuth DefaultInstance => instance;
        public event EventHandler StateChanged;

        // Host-facing: as a new process starts, nobody is signed in and nothing listens yet.
        public void Reset() { lock (gate) { currentUser = null; StateChanged = null; } }
        public FirebaseUser CurrentUser { get { lock (gate) return currentUser; } }

        // The same token always gives the same user id ("uid-" + token, with characters a database key cannot hold replaced).
        public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
        {
            if (credential == null || string.IsNullOrEmpty(credential.Token))
                return Task.FromException<FirebaseUser>(new FirebaseException(1, "The supplied auth credential is malformed or has expired."));
            var chars = credential.Token.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if (".#$[]/".IndexOf(chars[i]) >= 0 || char.IsControl(chars[i])) chars[i] = '_';
            string uid = "uid-" + new string(chars);
            FirebaseUser user;
            bool changed;
            lock (gate)
            {
                changed = currentUser == null || currentUser.UserId != uid;
                if (changed) currentUser = new FirebaseUser(uid, LocalDisplayName);
                user = currentUser;
            }
            if (changed) StateChanged?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(user);
        }

        public void SignOut()
        {
            bool changed;
            lock (gate) { changed = currentUser != null; currentUser = null; }
            if (changed) StateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public FirebaseMessage(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        // Host-facing: deliver a registration token / an incoming message to the subscribers.
        public static void RaiseToken(string token) => TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token));
        public static void RaiseMessage(string messageId) => MessageReceived?.Invoke(null, new MessageReceivedEventArgs(new FirebaseMessage(messageId)));
    }
}

namespace Firebase.InstanceId
{
    public sealed class FirebaseInstanceId
    {
        static readonly FirebaseInstanceId instance = new FirebaseInstanceId();

        // Host-settable: the token GetTokenAsync answers.
        public static string LocalToken = "local-instance";

        public static FirebaseInstanceId DefaultInstance => instance;
        public Task<string> GetTokenAsync() => Task.FromResult(LocalToken);
    }
}
