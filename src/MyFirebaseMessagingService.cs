/*
 * Turns incoming FCM messages into system notifications that open MainActivity. Messages with a
 * notification payload use its title and body plus an optional "url" data entry. Data-only
 * messages take title, message and url entries. `SendNotification` unwraps the url into an extra
 * that `LoadUrlFromNotifOrLink` reads, then wraps a MainActivity intent in a pending intent and
 * posts the notification under a running counter.
 */
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Android.Util;
using Android.OS;
using Java.Net;
using Android.Preferences;
using System;
using AndroidX.Core.App;

namespace BelraLix
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        // Used both as the pending-intent request code and as the notification ID, then
        // incremented. Each notification therefore stays separate, and UpdateCurrent does not
        // overwrite the url extra of earlier ones. Being static, it restarts at 0 with the
        // process.
        public static int numberUniqueNotif = 0;

        public override void OnMessageReceived(RemoteMessage messageRemote)
        {
            Log.Debug(TAG, messageRemote.ToString());

            // A message with a notification payload is always shown. A data-only message is shown
            // only when it carries a "message" entry.
            if (messageRemote.GetNotification() != null)
            {
                Log.Debug(TAG, "Notification Message Body: " + messageRemote.GetNotification().Body);
                string url = null;
                if (messageRemote.Data.Count > 0)
                {
                    messageRemote.Data.TryGetValue("url", out url);
                }
                SendNotification(messageRemote.GetNotification().Title, messageRemote.GetNotification().Body, url);
            }
            else
            {
                var title = "Max";
                string messageBody = null;
                string url = null;

                if (messageRemote.Data.Count > 0)
                {
                    // The title falls back to "Max" when the data has no "title" entry.
                    title = messageRemote.Data.TryGetValue("title", out var dataTitle) ? dataTitle : title;
                    messageRemote.Data.TryGetValue("message", out messageBody);
                    messageRemote.Data.TryGetValue("url", out url);
                }

                if (messageBody != null)
                {
                    SendNotification(title, messageBody, url);
                }
            }
        }

        void SendNotification(string title, string messageBody, string url)
        {
            var bundle = new Bundle();
            if (url != null)
            {
                if (url.Contains("url="))
                {
                    var params_ = url.Split(new[] { "url=" }, StringSplitOptions.RemoveEmptyEntries);
                    var urlDecoded = params_.Length == 1 ? params_[0] : params_[1];
                    bundle.PutString("url", URLDecoder.Decode(urlDecoded, Java.Nio.Charset.StandardCharsets.Utf8.ToString()));
                }
                else
                {
                    bundle.PutString("url", url);
                }
            }
            var intent = new Intent(this, typeof(MainActivity));
            // Because MainActivity is single-instance, an existing instance receives these extras
            // through `OnNewIntent` rather than a new activity being created.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtras(bundle);

            var stackBuilder = Android.App.TaskStackBuilder.Create(ApplicationContext);
            stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(MainActivity)));
            stackBuilder.AddNextIntent(intent);
            var pendingIntent = stackBuilder.GetPendingIntent(numberUniqueNotif, PendingIntentFlags.UpdateCurrent);

            NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);

            // Android O and later require a channel. Creating it on every message is harmless,
            // since an existing channel with the same ID is kept.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(MainActivity.CHANNEL_ID, "Max", NotificationImportance.Default)
                {
                    Description = "Notification"
                };
                channel.SetShowBadge(false);
                notificationManager.CreateNotificationChannel(channel);

                Notification.Builder notificationBuilder = new Notification.Builder(ApplicationContext, MainActivity.CHANNEL_ID)
                    .SetChannelId(MainActivity.CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.ic_stat_ic_notification)
                    .SetContentTitle(title)
                    .SetStyle(new Notification.BigTextStyle().BigText(messageBody))
                    .SetContentIntent(pendingIntent)
                    .SetContentText(messageBody)
                    .SetAutoCancel(true);

                notificationManager.Notify(numberUniqueNotif, notificationBuilder.Build());
            }
            else
            {
                // Before Android O, notifications have no channel, so the compat builder is used
                // without a channel ID.
                NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder(ApplicationContext)
                            .SetSmallIcon(Resource.Drawable.ic_stat_ic_notification)
                            .SetContentTitle(title)
                            .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageBody))
                            .SetContentIntent(pendingIntent)
                            .SetContentText(messageBody)
                            .SetAutoCancel(true);

                notificationManager.Notify(numberUniqueNotif, notificationBuilder.Build());
            }
            numberUniqueNotif++;
        }
    }
}
