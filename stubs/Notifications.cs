// Stand-in for Android's notifications (Android.App, AndroidX.Core.App): channels and posted notifications
// are kept on Stubs.Device; sending a notification's PendingIntent is the user's tap. As on a device, a PendingIntent
// asked for again with the same request code and intent (extras aside) is the same one, its extras updated.
using System;
using Android.App;
using Android.Content;
using Stubs;

namespace Android.App
{
    public enum NotificationImportance { Default = 3 }
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string BigText { get; internal set; }
        public string ChannelId { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }

        public class Builder : NotificationBuilder<Builder>
        {
            public Builder(Context context, string channelId) { SetChannelId(channelId); }
            public Builder SetChannelId(string channelId) => Set(n => n.ChannelId = channelId);
        }

        public class BigTextStyle : TextStyle
        {
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public string Id { get; }
        public string Description { get; set; }
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public void SetShowBadge(bool showBadge) { }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Device.Channels[channel.Id] = channel;
        public void Notify(int id, Notification notification) => Device.Notifications[id] = notification;
    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; internal set; }
        public void Send() => Application.Context.StartActivity(Intent);
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        Intent next;
        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();
        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass) => this;
        /// <summary>
        /// Only the last intent is kept and AddParentStack adds nothing, so sending the
        /// PendingIntent starts just that activity, while Android also builds its parent stack.
        /// </summary>
        public TaskStackBuilder AddNextIntent(Intent nextIntent) { next = nextIntent; return this; }
        /// <summary>
        /// The flags are ignored and the intent is always replaced, as UpdateCurrent does on
        /// Android, while Android without that flag keeps the older extras.
        /// </summary>
        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags)
        {
            var pending = Device.Entry(Device.PendingIntents, (requestCode, next.Component, next.Action, next.Data?.ToString()));
            pending.Intent = next;
            return pending;
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder : NotificationBuilder<Builder>
        {
            public Builder(Context context) { }
        }

        public class BigTextStyle : TextStyle
        {
        }
    }
}

namespace Stubs
{
    public class TextStyle : Java.Lang.Object
    {
        internal string Text;
        public TextStyle BigText(string text) { Text = text; return this; }
    }

    public abstract class NotificationBuilder<B> : Java.Lang.Object where B : NotificationBuilder<B>
    {
        readonly Notification notification = new Notification();
        protected B Set(Action<Notification> change) { change(notification); return (B)this; }
        public B SetSmallIcon(int icon) => Set(n => n.SmallIcon = icon);
        public B SetContentTitle(string title) => Set(n => n.Title = title);
        public B SetContentText(string text) => Set(n => n.Text = text);
        public B SetStyle(TextStyle style) => Set(n => n.BigText = style.Text);
        public B SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);
        public B SetAutoCancel(bool autoCancel) => Set(n => n.AutoCancel = autoCancel);
        public Notification Build() => notification;
    }
}
