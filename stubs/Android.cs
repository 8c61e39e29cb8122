// Stand-in for the Android platform that the app calls (Mono.Android): contexts, activities,
// services, intents, dialogs, downloads and the small system services. Stubs.Device is the phone behind them.
using System;
using System.Collections.Generic;
using System.Web;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Stubs;

namespace Android.Content
{
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string DownloadService = "download";
        public const string NotificationService = "notification";
        public Context ApplicationContext => Android.App.Application.Context;
        public string PackageName => Device.Package;
        public PackageManager PackageManager { get; } = new PackageManager();

        /// <summary>
        /// Any name other than the connectivity and download services gives a new
        /// NotificationManager in this stub, while Android returns null for a name it does not
        /// know.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            ConnectivityService => new Android.Net.ConnectivityManager(),
            DownloadService => new Android.App.DownloadManager(),
            _ => new Android.App.NotificationManager(),
        };

        public void StartActivity(Intent intent) => Device.Start(intent, null, 0);
        public void StartService(Intent intent) => Device.StartService(intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public Type Component { get; }
        public Bundle Extras { get; private set; }
        public Intent(string action, Android.Net.Uri data = null) { Action = action; Data = data; }
        public Intent(Context context, Type type) { Component = type; }
        /// <summary>
        /// The flags are ignored here, so ClearTop and NewTask change nothing about which
        /// activities run, while Android applies them when the intent is started.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;
        /// <summary>
        /// This stub replaces the intent's extras with the given bundle, while Android adds the
        /// bundle's values to the extras the intent already holds.
        /// </summary>
        public Intent PutExtras(Bundle extras) { Extras = extras; return this; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; init; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The package name and flags are ignored, and the installed app's version always comes
        /// back, while Android throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = Device.VersionName };
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public string Theme { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public bool AutoVerify { get; set; }
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        readonly Dictionary<int, View> views = new Dictionary<int, View>();
        public Intent Intent { get; internal set; }
        public bool IsFinishing { get; private set; }
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) { if (keyCode == Keycode.Back) Finish(); return keyCode == Keycode.Back; }

        public void SetContentView(int layoutResId)
        {
            foreach (var view in Device.Inflate(layoutResId))
            {
                views[view.Id] = view;
            }
        }

        public T FindViewById<T>(int id) where T : View => views.TryGetValue(id, out var view) ? (T)view : null;
        public void Finish() { IsFinishing = true; Device.Activities.Remove(this); }
        public void RunOnUiThread(Action action) => action();
        public void StartActivityForResult(Intent intent, int requestCode) => Device.Start(intent, this, requestCode);
    }

    public class Service : Context
    {
    }

    public abstract class IntentService : Service
    {
        protected IntentService(string name) { }
        protected internal abstract void OnHandleIntent(Intent intent);
    }

    public class Dialog : Java.Lang.Object
    {
        public void Show() => Device.Dialogs.Add(this);
    }

    public class AlertDialog : Dialog
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public Dictionary<string, EventHandler> Buttons { get; } = new Dictionary<string, EventHandler>();
        public void Press(string label) => Buttons[label](this, EventArgs.Empty);

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetPositiveButton(string text, EventHandler handler) => SetButton(text, handler);
            public Builder SetNegativeButton(string text, EventHandler handler) => SetButton(text, handler);
            public Builder SetNeutralButton(string text, EventHandler handler) => SetButton(text, handler);
            /// <summary>
            /// All three kinds of button share one dictionary keyed by label, so two buttons with
            /// the same text keep only the last handler, while Android keeps the positive, negative
            /// and neutral buttons apart.
            /// </summary>
            Builder SetButton(string text, EventHandler handler) { dialog.Buttons[text] = handler; return this; }
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    public enum DownloadVisibility { VisibleNotifyCompleted = 1 }

    public class DownloadManager : Java.Lang.Object
    {
        public long Enqueue(Request request) { Device.Downloads.Add(request); return Device.Downloads.Count; }

        public class Request : Java.Lang.Object
        {
            public Android.Net.Uri Uri { get; }
            public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
            public string Destination { get; private set; }
            public DownloadVisibility Visibility { get; private set; }
            public Request(Android.Net.Uri uri) { Uri = uri; }
            public Request SetNotificationVisibility(DownloadVisibility visibility) { Visibility = visibility; return this; }
            public Request AddRequestHeader(string header, string value) { Headers[header] = value; return this; }

            public Request SetDestinationInExternalFilesDir(Context context, string dirType, string subPath)
            {
                Destination = $"/sdcard/Android/data/{context.PackageName}/files/{dirType}/{subPath}";
                return this;
            }
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Android's SDK level is fixed by the device, while here it can be set, and
            /// Device.Install resets it to P.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key, string defaultValue) => values.TryGetValue(key, out var value) ? value : defaultValue;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        readonly System.Uri uri;
        Uri(string text) { this.text = text; System.Uri.TryCreate(text, System.UriKind.Absolute, out uri); }
        public static Uri Parse(string uriString) => new Uri(uriString);
        /// <summary>
        /// System.Uri lowers the scheme's case, while Android's Uri keeps the scheme as written.
        /// </summary>
        public string Scheme => uri?.Scheme;
        public string Host => uri?.Host;
        public string GetQueryParameter(string key) => uri == null ? null : HttpUtility.ParseQueryString(uri.Query)[key];
        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsAvailable => true;
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Device.Online ? new NetworkInfo() : null;
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static SharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences();
    }

    public class SharedPreferences : Java.Lang.Object
    {
        public string GetString(string key, string defValue) => Device.Preferences.TryGetValue(key, out var value) ? value : defValue;
        public Editor Edit() => new Editor();

        public class Editor : Java.Lang.Object
        {
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();
            public Editor PutString(string key, string value) { changes[key] = value; return this; }

            public void Apply()
            {
                foreach (var change in changes)
                {
                    Device.Preferences[change.Key] = change.Value;
                }
            }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Error(string tag, string msg) => Write("E", tag, msg);
        public static void Info(string tag, string msg) => Write("I", tag, msg);
        public static void Debug(string tag, string msg) => Write("D", tag, msg);
        static void Write(string level, string tag, string msg) => Console.WriteLine($"{level}/{tag}: {msg}");
    }
}

namespace Android.Views
{
    public enum Keycode { Back = 4 }
    public enum MotionEventActions { Down = 0 }

    public class KeyEvent : Java.Lang.Object
    {
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        public int Id { get; internal set; }
        /// <summary>
        /// The listener is dropped here, so OnTouch is never called, while Android calls it for
        /// touch events on the view.
        /// </summary>
        public void SetOnTouchListener(IOnTouchListener listener) { }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }
}
