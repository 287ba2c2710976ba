// Stand-in for the Firebase app, Auth, Messaging and InstanceId SDK modules: dependencies are always
// available, Auth signs in the credential it is given, Messaging receives nothing, InstanceId has one local token;
// the task extension runs continuations on the game loop.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode, string message) : base(message) { }
    }

    public sealed class FirebaseApp
    {
        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;
        public static Task FixDependenciesAsync() => Task.CompletedTask;
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        // The continuation runs on the main thread, at the start of the frame after the task ends.
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            var done = new TaskCompletionSource<bool>();
            task.ContinueWith(t => UnityEngine.PlayerLoop.Post(() =>
            {
                try { continuation(t); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }));
            return done.Task;
        }

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation) =>
            ((Task)task).ContinueWithOnMainThread(t => continuation(task));
    }
}

namespace Firebase.Auth
{
    public class Credential
    {
        internal Credential(string token) { Token = token; }
        internal string Token { get; }
    }

    public static class FacebookAuthProvider
    {
        public static Credential GetCredential(string accessToken) => new Credential(accessToken);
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
                if (changed) currentUser = new FirebaseUser(uid, "Player");
                user = currentUser;
            }
            if (changed) StateChanged?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(user);
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string MessageId { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
    }

    public static class FirebaseMessaging
    {
#pragma warning disable CS0067 // no device here receives a token or a message
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
#pragma warning restore CS0067
    }
}

namespace Firebase.InstanceId
{
    public sealed class FirebaseInstanceId
    {
        static readonly FirebaseInstanceId instance = new FirebaseInstanceId();

        public static FirebaseInstanceId DefaultInstance => instance;
        public Task<string> GetTokenAsync() => Task.FromResult("local-instance");
    }
}
