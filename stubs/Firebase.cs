// Stand-in for Firebase Cloud Messaging (Xamarin.Firebase.*) and the Azure Notification Hubs client
// (WindowsAzure.Messaging): the token and the hubs' registrations live on Stubs.Device.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Firebase.Iid;
using Stubs;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static void InitializeApp(Context context)
        {
            if (Device.Token == null)
            {
                // The token is made, and OnTokenRefresh is called, right away on the first call,
                // while Firebase fetches the token in the background and it arrives later.
                Device.Token = Guid.NewGuid().ToString("N");
                Device.Service<FirebaseInstanceIdService>("com.google.firebase.INSTANCE_ID_EVENT").OnTokenRefresh();
            }
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        public string Token => Device.Token;
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;
        public IDictionary<string, string> Data { get; }
        public RemoteMessage(IDictionary<string, string> data, Notification notification = null) { Data = data; this.notification = notification; }
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public string Title { get; }
            public string Body { get; }
            public Notification(string title, string body) { Title = title; Body = body; }
        }
    }
}

namespace WindowsAzure.Messaging
{
    public record Registration(string Token, string[] Tags);

    public class NotificationHub : Java.Lang.Object
    {
        readonly List<Registration> registrations;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            registrations = Device.Entry(Device.Hubs, notificationHubPath);
        }

        public void UnregisterAll(string pnsHandle) => registrations.RemoveAll(r => r.Token == pnsHandle);

        public void Register(string pnsHandle, params string[] tags)
        {
            if (string.IsNullOrEmpty(pnsHandle))
            {
                throw new ArgumentException("pnsHandle cannot be empty");
            }
            registrations.Add(new Registration(pnsHandle, tags));
        }
    }
}
