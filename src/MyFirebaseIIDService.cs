/*
 * When Firebase issues a new instance ID token, this stores the token under "fcmtoken" in the
 * default shared preferences. It then starts RegistrationIntentService so the notification hub
 * registration is redone. That service reads the token from FirebaseInstanceId directly, not from
 * the stored preference.
 */
using Android.App;
using Android.Content;
using Firebase.Iid;
using Android.Preferences;
using Android.Util;

namespace BelraLix
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "MyFirebaseIIDService";
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token received");
            // Save the token in local settings
            var editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutString("fcmtoken", refreshedToken);
            editor.Apply();
            SendRegistrationToServer();
        }
        void SendRegistrationToServer()
        {
            var intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }
    }
}
