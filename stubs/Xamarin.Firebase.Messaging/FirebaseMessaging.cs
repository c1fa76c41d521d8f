// Stand-in for Firebase Cloud Messaging (Xamarin.Firebase.Messaging, Xamarin.Firebase.Common): the app's messaging service, messages and token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase
{
    public sealed class FirebaseOptions : Java.Lang.Object
    {
        private FirebaseOptions()
        {
        }

        public string ApiKey { get; private set; }

        public string ApplicationId { get; private set; }

        public string ProjectId { get; private set; }

        public string GcmSenderId { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly FirebaseOptions options = new FirebaseOptions();

            public Builder SetApiKey(string apiKey)
            {
                this.options.ApiKey = apiKey;
                return this;
            }

            public Builder SetApplicationId(string applicationId)
            {
                this.options.ApplicationId = applicationId;
                return this;
            }

            public Builder SetProjectId(string projectId)
            {
                this.options.ProjectId = projectId;
                return this;
            }

            public Builder SetGcmSenderId(string gcmSenderId)
            {
                this.options.GcmSenderId = gcmSenderId;
                return this;
            }

            public FirebaseOptions Build()
            {
                return new FirebaseOptions
                {
                    ApiKey = this.options.ApiKey,
                    ApplicationId = this.options.ApplicationId,
                    ProjectId = this.options.ProjectId,
                    GcmSenderId = this.options.GcmSenderId
                };
            }
        }
    }

    /// <summary>The default Firebase app of the process.</summary>
    public sealed class FirebaseApp : Java.Lang.Object
    {
        private static readonly object Gate = new object();
        private static FirebaseApp defaultApp;

        private FirebaseApp(FirebaseOptions options)
        {
            this.Options = options;
        }

        public FirebaseOptions Options { get; }

        public static FirebaseApp InitializeApp(Context context)
        {
            // Builds options with every field null. Firebase instead reads the default options
            // from the app's resources, and returns null when they are missing.
            return InitializeApp(context, new FirebaseOptions.Builder().Build());
        }

        /// <summary>Initialises the default app once; a second call gets the same app, as Firebase does.</summary>
        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
        {
            // A second call returns the first app and drops the new options. Firebase itself
            // throws IllegalStateException when initializeApp is given options while the default
            // app already exists.
            lock (Gate)
                return defaultApp ??= new FirebaseApp(options);
        }

        public static FirebaseApp Instance
        {
            get
            {
                lock (Gate)
                    return defaultApp ?? throw new Java.Lang.IllegalStateException("Default FirebaseApp is not initialized in this process. Make sure to call FirebaseApp.initializeApp(Context) first.");
            }
        }
    }
}

namespace Firebase.Messaging
{
    /// <summary>
    /// A push message. Stand-in: the host builds one with the Builder (SetNotification adds the
    /// notification part, which FCM's builder cannot) and hands it to <see cref="FirebaseMessaging.DeliverMessage"/>.
    /// </summary>
    public sealed class RemoteMessage : Java.Lang.Object, IParcelable
    {
        private Notification notification;

        private RemoteMessage()
        {
        }

        public string MessageId { get; private set; }

        public string MessageType { get; private set; }

        public string From { get; private set; }

        public string To { get; private set; }

        public long SentTime { get; private set; }

        public IDictionary<string, string> Data { get; private set; }

        public Notification GetNotification()
        {
            return this.notification;
        }

        public sealed class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                this.Title = title;
                this.Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Dictionary<string, string> data = new Dictionary<string, string>();
            private readonly string to;
            private string messageId;
            private string messageType;
            private string from;
            private Notification notification;

            public Builder(string to)
            {
                this.to = to;
            }

            public Builder AddData(string key, string value)
            {
                this.data[key] = value;
                return this;
            }

            public Builder SetData(IDictionary<string, string> data)
            {
                this.data.Clear();
                foreach (KeyValuePair<string, string> pair in data)
                    this.data[pair.Key] = pair.Value;
                return this;
            }

            public Builder SetMessageId(string messageId)
            {
                this.messageId = messageId;
                return this;
            }

            public Builder SetMessageType(string messageType)
            {
                this.messageType = messageType;
                return this;
            }

            /// <summary>Stand-in: the sender, as FCM fills it in.</summary>
            public Builder SetFrom(string from)
            {
                this.from = from;
                return this;
            }

            /// <summary>Stand-in: the notification part of the message.</summary>
            public Builder SetNotification(string title, string body)
            {
                this.notification = new Notification(title, body);
                return this;
            }

            public RemoteMessage Build()
            {
                return new RemoteMessage
                {
                    MessageId = this.messageId ?? Guid.NewGuid().ToString("N"),
                    MessageType = this.messageType,
                    From = this.from,
                    To = this.to,
                    SentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    Data = new Dictionary<string, string>(this.data),
                    notification = this.notification
                };
            }
        }
    }

    /// <summary>
    /// Base of the app's messaging service. Started with a message or a new token, it hands it to
    /// OnMessageReceived or OnNewToken on a worker thread, as FCM does.
    /// </summary>
    public class FirebaseMessagingService : Service
    {
        internal const string ActionMessagingEvent = "com.google.firebase.MESSAGING_EVENT";
        internal const string ActionNewToken = "com.google.firebase.messaging.NEW_TOKEN";
        internal const string ExtraMessage = "message";
        internal const string ExtraToken = "token";

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent?.Action == ActionMessagingEvent && intent.GetParcelableExtra(ExtraMessage) is RemoteMessage message)
                System.Threading.Tasks.Task.Run(() => this.OnMessageReceived(message));
            else if (intent?.Action == ActionNewToken && intent.GetStringExtra(ExtraToken) is string token)
                System.Threading.Tasks.Task.Run(() => this.OnNewToken(token));
            return StartCommandResult.NotSticky;
        }
    }

    /// <summary>
    /// The app's FCM registration. The token stays the same for this device and app; the first time
    /// it is asked for, the app's messaging service hears it through OnNewToken.
    /// </summary>
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        private readonly object gate = new object();
        private string token;

        private FirebaseMessaging()
        {
        }

        /// <summary>
        /// Unlike FCM, this instance exists even if FirebaseApp.InitializeApp was never called.
        /// FCM's getInstance needs the default FirebaseApp and throws IllegalStateException without
        /// it.
        /// </summary>
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public bool AutoInitEnabled { get; set; } = true;

        public Android.Gms.Tasks.Task GetToken()
        {
            bool created = false;
            string current;
            lock (this.gate)
            {
                // The token is a SHA-256 of the Android ID and package name, base64url without
                // padding, and is held only in memory. It is the same in every process, but
                // OnNewToken fires on the first GetToken of each process. FCM issues tokens from
                // its servers and calls onNewToken only when a new token is issued.
                if (this.token == null)
                {
                    string seed = Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId) + "/" + Application.Context.PackageName;
                    this.token = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(seed))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                    created = true;
                }
                current = this.token;
            }
            if (created)
                StartMessagingService(new Intent().SetAction(FirebaseMessagingService.ActionNewToken).PutExtra(FirebaseMessagingService.ExtraToken, current));
            return Android.Gms.Tasks.Task.FromResult(new TokenString(current));
        }

        /// <summary>
        /// Stand-in: FCM delivers a push message. It starts the app's messaging service (the
        /// FirebaseMessagingService subclass whose intent filter takes MESSAGING_EVENT, as the manifest
        /// names it); false when the app has none.
        /// </summary>
        public static bool DeliverMessage(RemoteMessage message)
        {
            return StartMessagingService(new Intent().SetAction(FirebaseMessagingService.ActionMessagingEvent).PutExtra(FirebaseMessagingService.ExtraMessage, message));
        }

        private static bool StartMessagingService(Intent intent)
        {
            Type service = FindMessagingService();
            if (service == null)
                return false;
            intent.ComponentType = service;
            intent.Component = new ComponentName(Application.Context.PackageName, service.FullName);
            Application.Context.StartService(intent);
            return true;
        }

        private static Type FindMessagingService()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type type in types)
                {
                    if (type.IsAbstract || !typeof(FirebaseMessagingService).IsAssignableFrom(type))
                        continue;
                    if (type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions != null && f.Actions.Contains(FirebaseMessagingService.ActionMessagingEvent)))
                        return type;
                }
            }
            return null;
        }

        private sealed class TokenString : Java.Lang.Object
        {
            private readonly string value;

            public TokenString(string value)
            {
                this.value = value;
            }

            public override string ToString()
            {
                return this.value;
            }
        }
    }
}
