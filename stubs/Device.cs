// Stand-in for the phone itself: the installed app (a fresh process: its static fields start anew) and
// what it keeps, shows and hands to other apps.
// The example and the tests drive the device and read it here; it also plays the portal's push back end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Firebase.Messaging;
using WindowsAzure.Messaging;

namespace Stubs
{
    public static class Device
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static Assembly app;
        static Dictionary<FieldInfo, object> appStatics;
        static Activity resultCaller;
        static int resultRequestCode;
        public static string Package { get; private set; }
        public static string VersionName { get; private set; }
        public static bool Online { get; set; }
        public static string Token { get; internal set; }
        public static List<string> AppSchemes { get; } = new List<string>();
        public static Dictionary<string, string> Preferences { get; } = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> Cookies { get; } = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<Registration>> Hubs { get; } = new Dictionary<string, List<Registration>>();
        public static List<Activity> Activities { get; } = new List<Activity>();
        public static List<Service> Services { get; } = new List<Service>();
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();
        public static Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();
        public static List<DownloadManager.Request> Downloads { get; } = new List<DownloadManager.Request>();
        public static List<Intent> OtherApps { get; } = new List<Intent>();
        internal static Dictionary<(int, Type, string, string), PendingIntent> PendingIntents { get; } = new Dictionary<(int, Type, string, string), PendingIntent>();

        public static void Install(Assembly assembly)
        {
            app = assembly;
            appStatics ??= app.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => !f.IsInitOnly && !f.IsLiteral).ToDictionary(f => f, f => f.GetValue(null));
            foreach (var field in appStatics)
            {
                field.Key.SetValue(null, field.Value);
            }
            var manifest = XElement.Load(AppFile("Properties", "AndroidManifest.xml"));
            Package = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(android + "versionName");
            Online = true;
            Token = null;
            Build.VERSION.SdkInt = BuildVersionCodes.P;
            AppSchemes.Clear(); Preferences.Clear(); Cookies.Clear(); Hubs.Clear(); Activities.Clear(); Services.Clear();
            Dialogs.Clear(); Channels.Clear(); Notifications.Clear(); Downloads.Clear(); OtherApps.Clear(); PendingIntents.Clear();
        }

        internal static V Entry<K, V>(Dictionary<K, V> values, K key) where V : new() =>
            values.TryGetValue(key, out var value) ? value : values[key] = new V();

        public static void ReturnFromApp(Result result) => resultCaller.OnActivityResult(resultRequestCode, result, null);

        public static void Push(string hub, string tag, RemoteMessage message)
        {
            foreach (var registration in Hubs[hub].Where(r => r.Token == Token && r.Tags.Contains(tag)))
            {
                Service<FirebaseMessagingService>("com.google.firebase.MESSAGING_EVENT").OnMessageReceived(message);
            }
        }

        internal static void Start(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.Component ?? app.GetTypes().FirstOrDefault(t => Handles(t, intent));
            if (type == null)
            {
                var scheme = intent.Data?.Scheme;
                if (intent.Action != Android.Provider.Settings.ActionWifiSettings && scheme != "http" && scheme != "https" && !AppSchemes.Contains(scheme))
                {
                    throw new ActivityNotFoundException("No Activity found to handle " + intent.Data);
                }
                OtherApps.Add(intent);
                (resultCaller, resultRequestCode) = (caller, requestCode);
                return;
            }
            var running = Activities.FirstOrDefault(a => a.GetType() == type);
            // Only SingleInstance reuses a running activity here, while on Android an existing
            // SingleTask activity, or a SingleTop one at the top of its task, also gets
            // OnNewIntent instead of a new instance.
            if (running != null && type.GetCustomAttribute<ActivityAttribute>().LaunchMode == LaunchMode.SingleInstance)
            {
                running.OnNewIntent(intent);
                return;
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Activities.Add(activity);
            // Only OnCreate runs here, while Android goes on to call OnStart and OnResume on the
            // new activity.
            activity.OnCreate(null);
        }

        static bool Handles(Type type, Intent intent)
        {
            var activity = type.GetCustomAttribute<ActivityAttribute>();
            if (activity == null || intent.Action == Intent.ActionMain)
            {
                return activity?.MainLauncher == true;
            }
            return type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)
                && f.DataScheme == intent.Data?.Scheme && f.DataHost == intent.Data?.Host);
        }

        internal static void StartService(Intent intent)
        {
            if (intent.Component.GetCustomAttribute<ServiceAttribute>() != null)
            {
                var service = (Service)Activator.CreateInstance(intent.Component);
                Services.Add(service);
                (service as IntentService)?.OnHandleIntent(intent);
            }
        }

        internal static T Service<T>(string action) where T : Service
        {
            var type = app.GetTypes().First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            return (T)Activator.CreateInstance(type);
        }

        internal static IEnumerable<View> Inflate(int layoutResId)
        {
            var name = Resources("Layout").GetFields().First(f => (int)f.GetValue(null) == layoutResId).Name;
            var layout = XElement.Load(AppFile("Resources", "layout", name + ".xml"));
            foreach (var element in layout.DescendantsAndSelf().Where(e => e.Attribute(android + "id") != null))
            {
                var viewType = typeof(View).Assembly.GetTypes().First(t => t.Name == element.Name.LocalName.Split('.').Last());
                var view = (View)Activator.CreateInstance(viewType);
                view.Id = (int)Resources("Id").GetField(((string)element.Attribute(android + "id")).Split('/')[1]).GetValue(null);
                yield return view;
            }
        }

        static Type Resources(string kind) => app.GetTypes().First(t => t.Name == kind && t.DeclaringType?.Name == "Resource");

        static string AppFile(params string[] parts) => Path.Combine(new[] { Path.GetDirectoryName(app.Location) }.Concat(parts).ToArray());
    }
}
