/*
 * Registers the device with the notification hub, using the hub name and connection string
 * currently in MainActivity's statics, so registrations follow the host chosen by `InitWebView`.
 * It reads the login from preferences and the token from Firebase. It then removes every
 * registration for the token and registers again, tagged "email:" plus the trimmed login.
 */
using Android.App;
using Android.Content;
using Firebase.Iid;
using WindowsAzure.Messaging;
using System.Collections.Generic;
using System;
using Android.Preferences;

namespace BelraLix
{
    [Service(Exported = false)]
    class RegistrationIntentService : IntentService
    {
        NotificationHub Hub { get; set; }

        public RegistrationIntentService() : base("RegistrationIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            var login = PreferenceManager.GetDefaultSharedPreferences(this).GetString("login", "");
            var fcmtoken = FirebaseInstanceId.Instance.Token;
            // Runs when either the login or the token is non-empty; with no stored login the tag
            // is just "email:".
            if (login != "" || fcmtoken != "")
            {
                Hub = new NotificationHub(MainActivity.notificationHubName, MainActivity.listenConnectionString, this);
                try
                {
                    // A failed unregister is ignored so that registration is still attempted.
                    Hub.UnregisterAll(fcmtoken);
                }
                catch (Exception e)
                {
                }
                try
                {
                    var tags = new List<string>() { "email:" + login.Trim() };
                    Hub.Register(fcmtoken, tags.ToArray());
                }
                catch (Exception e)
                {
                    Android.Util.Log.Error("RegistrationIntentService", e.ToString());
                }
            }
        }

    }
}
