// Stand-in for the Firebase Unity SDK (App, Auth, Firestore, Messaging, Analytics): an in-process sign-in service and document store that never goes out; nothing signs in unless a test sets FirebaseAuth.AcceptedToken.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavailableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        // The stand-in needs no platform services, so its dependencies are always there.
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }

    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message) { }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>Runs the continuation on the thread (synchronization context) that called this, as the engine's main thread.</summary>
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            // Without a synchronization context the continuation runs on the current scheduler,
            // not on the main thread the real extension always uses.
            var scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current;
            return task.ContinueWith(continuation, CancellationToken.None, TaskContinuationOptions.None, scheduler);
        }
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static bool CollectionEnabled { get; private set; }
        public static void SetAnalyticsCollectionEnabled(bool enabled) => CollectionEnabled = enabled;
    }
}

namespace Firebase.Auth
{
    public sealed class FirebaseAuth
    {
        private static readonly Dictionary<FirebaseApp, FirebaseAuth> instances = new Dictionary<FirebaseApp, FirebaseAuth>();

        /// <summary>The one custom token this service accepts; null (the default) refuses every sign-in.</summary>
        public static string AcceptedToken { get; set; }

        public string SignedInToken { get; private set; }

        public static FirebaseAuth GetAuth(FirebaseApp app)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            lock (instances)
            {
                if (!instances.TryGetValue(app, out var auth)) instances[app] = auth = new FirebaseAuth();
                return auth;
            }
        }

        public Task SignInWithCustomTokenAsync(string token)
        {
            if (string.IsNullOrEmpty(token) || token != AcceptedToken)
                return Task.FromException(new FirebaseException("The custom token format is incorrect or the token was refused."));
            SignedInToken = token;
            return Task.CompletedTask;
        }
    }
}

namespace Firebase.Firestore
{
    public enum Source { Default, Server, Cache }

    public sealed class FirebaseFirestore
    {
        private static readonly Dictionary<FirebaseApp, FirebaseFirestore> instances = new Dictionary<FirebaseApp, FirebaseFirestore>();
        internal readonly Dictionary<string, DocumentReference> documents = new Dictionary<string, DocumentReference>();

        public static FirebaseFirestore GetInstance(FirebaseApp app)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            lock (instances)
            {
                if (!instances.TryGetValue(app, out var store)) instances[app] = store = new FirebaseFirestore();
                return store;
            }
        }

        public CollectionReference Collection(string path) => new CollectionReference(this, path);
    }

    public sealed class CollectionReference
    {
        private readonly FirebaseFirestore store;
        public string Path { get; }

        internal CollectionReference(FirebaseFirestore store, string path)
        {
            this.store = store;
            Path = path;
        }

        public DocumentReference Document(string id)
        {
            var path = Path + "/" + id;
            lock (store.documents)
            {
                if (!store.documents.TryGetValue(path, out var doc)) store.documents[path] = doc = new DocumentReference(id);
                return doc;
            }
        }
    }

    public sealed class DocumentReference
    {
        private readonly List<Action<DocumentSnapshot>> listeners = new List<Action<DocumentSnapshot>>();
        private Dictionary<string, object> data;
        public string Id { get; }

        internal DocumentReference(string id) => Id = id;

        private DocumentSnapshot Snapshot() => new DocumentSnapshot(Id, data == null ? null : new Dictionary<string, object>(data));

        /// <summary>
        /// The source is ignored here; the SDK reads only its cache for Cache and only the server
        /// for Server.
        /// </summary>
        public Task<DocumentSnapshot> GetSnapshotAsync(Source source = Source.Default) => Task.FromResult(Snapshot());

        /// <summary>Writes the document and tells every listener, as the service does.</summary>
        public Task SetAsync(Dictionary<string, object> documentData)
        {
            data = new Dictionary<string, object>(documentData);
            // Listeners run synchronously inside this call, before it returns; the SDK calls them
            // later on the main thread.
            foreach (var listener in listeners.ToArray()) listener(Snapshot());
            return Task.CompletedTask;
        }

        /// <summary>The listener gets the current state at once, then every change.</summary>
        public ListenerRegistration Listen(Action<DocumentSnapshot> callback)
        {
            listeners.Add(callback);
            callback(Snapshot());
            return new ListenerRegistration(() => listeners.Remove(callback));
        }
    }

    public sealed class ListenerRegistration
    {
        private readonly Action stop;
        internal ListenerRegistration(Action stop) => this.stop = stop;
        public void Stop() => stop();
    }

    public sealed class DocumentSnapshot
    {
        private readonly Dictionary<string, object> data;
        public string Id { get; }
        public bool Exists => data != null;

        internal DocumentSnapshot(string id, Dictionary<string, object> data)
        {
            Id = id;
            this.data = data;
        }

        public Dictionary<string, object> ToDictionary() => data == null ? null : new Dictionary<string, object>(data);
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public string From { get; set; }
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
        public TokenReceivedEventArgs(string token) => Token = token;
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
        public MessageReceivedEventArgs(FirebaseMessage message) => Message = message;
    }

    /// <summary>No push service reaches this machine: the events fire only when Deliver is called (by a test).</summary>
    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public static void Deliver(string token) => TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token));
        public static void Deliver(FirebaseMessage message) => MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message));
    }
}
