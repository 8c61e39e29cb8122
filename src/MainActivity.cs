/*
 * Hosts the portal in a WebView inside a single-instance launcher activity. Each incoming intent,
 * whether a launch, a notification tap or an app link, goes through `LoadUrlFromNotifOrLink` to
 * become a portal URL. `InitWebView` then picks the notification hub settings and default host
 * from that URL, wires the JavaScript bridges, client and touch listener, and loads the page; when
 * offline it shows a retry dialog instead. The view client keeps portal and sign-in navigation
 * inside the WebView and hands other links to the download manager or external apps. The static
 * hub fields are shared with RegistrationIntentService, which is started on create and after
 * login.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Newtonsoft.Json;
using Firebase;
using WindowsAzure.Messaging;
using Android.Preferences;
using Android.Views;
using Android.Net;
using Android.Util;
using System.IO;

namespace BelraLix
{
    /// <summary>
    /// SingleInstance makes later launches arrive in `OnNewIntent` on this same activity.
    /// Orientation and screen-size changes are declared as handled here, so the activity is not
    /// recreated and the WebView keeps its page. The two filters claim https links on the www and
    /// rec portal hosts, with verification requested.
    /// </summary>
    [Activity(MainLauncher = true, LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, Theme = "@android:style/Theme.NoTitleBar", AlwaysRetainTaskState = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataPathPrefix = "", DataHost = "www.hubportal.example", AutoVerify = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "https", DataPathPrefix = "", DataHost = "rec.hubportal.example", AutoVerify = true)]
    public class MainActivity : Activity
    {
        // Channel ID that MyFirebaseMessagingService uses to create its channel and post
        // notifications on Android O and later.
        internal static readonly string CHANNEL_ID = "Max_Channel";
        internal static readonly int NOTIFICATION_ID = 100;
        public WebView web_view;
        // Set by `Logout`; the next `ShouldOverrideUrlLoading` call reads it, loads the host
        // instead of the requested URL and clears it.
        public static bool ModeLogout = false;
        // Static so RegistrationIntentService can read it; `InitWebView` overwrites this and the
        // hub name for whichever portal host is being loaded.
        public static string listenConnectionString = "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<listen-shared-access-key>";
        public static string notificationHubName = "<notification-hub-name>";
        public static string defaultHost = "https://www.hubportal.example/";

        // These properties read and write the static fields, so a value set through any instance
        // is what the statics and other services see.
        public string DefaultHost
        {
            get { return defaultHost; }
            set { defaultHost = value; }
        }
        public string ListenConnectionString
        {
            get { return listenConnectionString; }
            set { listenConnectionString = value; }
        }

        public string NotificationHubName
        {
            get { return notificationHubName; }
            set { notificationHubName = value; }
        }

        public static MainActivity instance;

        // Always returns true. The passed view is ignored when online, because it is replaced by
        // the layout's web_view, so callers may pass null. The host choice is a substring test on
        // the lowercased URL: a URL under the rec portal selects the rec hub and host, and
        // anything else selects the www ones.
        bool InitWebView(WebView view, string url)
        {
            if (DetectConnection.checkInternetConnection(this))
            {
                if (url.ToLower().Contains("https://rec.hubportal.example/"))
                {
                    ListenConnectionString = "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<rec-listen-shared-access-key>";
                    NotificationHubName = "<notification-hub-name-rec>";
                    DefaultHost = "https://rec.hubportal.example/";
                }
                else
                {
                    ListenConnectionString = "Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<listen-shared-access-key>";
                    NotificationHubName = "<notification-hub-name>";
                    DefaultHost = "https://www.hubportal.example/";
                }

                view = FindViewById<WebView>(Resource.Id.web_view);
                view.Settings.JavaScriptEnabled = true;
                view.Settings.DomStorageEnabled = true;
                // The bridges are added before `LoadUrl`, because Android exposes injected objects
                // only to pages loaded after the call.
                view.AddJavascriptInterface(new AlertJs(this), "AlertJs");
                view.AddJavascriptInterface(new NotifJs(this), "NotifJs");
                view.LoadUrl(url);
                // The client receives the DefaultHost just chosen above; it loads that host on the
                // first navigation after a logout.
                BelraLixViewClient webViewClient = new BelraLixViewClient(DefaultHost, this);
                view.SetWebViewClient(webViewClient);
                view.SetOnTouchListener(new BelraLixTouchListener(this));
                web_view = view;
            }
            else
            {
                // Offline, web_view is left unchanged (null on a first launch), and the dialog's
                // retry calls `InitWebView` again with the same URL.
                ShowError(view, url, "Information", "Oops !\n Il semblerait que la connexion ait un petit problème.", "Réessayer", "Paramètres");
            }

            return true;
        }

        // Precedence runs from the default host, to the "url" extra set by notifications, to the
        // intent data from an opened link, which wins when present. Any result that fails
        // `IsPortalUrl` falls back to DefaultHost, so only portal pages are ever loaded from an
        // intent.
        public string LoadUrlFromNotifOrLink(Intent intent)
        {
            var url = this.DefaultHost;
            if (intent.Extras != null)
            {
                url = intent.Extras.GetString("url", this.DefaultHost);
            }
            // Requete venant de l'ouverture d'un lien web
            var data = intent.Data;
            if (data != null)
            {
                if (data.ToString().Contains("url="))
                {
                    var params_ = data.ToString().Split(new[] { "url=" }, StringSplitOptions.RemoveEmptyEntries);
                    url = Java.Net.URLDecoder.Decode(params_.Length == 1 ? params_[0] : params_[1], Java.Nio.Charset.StandardCharsets.Utf8.ToString());
                }
                else
                {
                    url = data.ToString();
                }
            }
            if (!IsPortalUrl(url))
            {
                url = this.DefaultHost;
            }
            return url;
        }

        // Accepts only the https scheme, compared case-insensitively, with a host exactly equal to
        // one of the two portal hosts. An http URL or a host such as "a.<portal host>" returns
        // false, as do null and empty input.
        private static bool IsPortalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            var uri = Android.Net.Uri.Parse(url);
            var host = uri.Host;
            return "https".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase) && host != null &&
                (host.Equals("www.hubportal.example", StringComparison.OrdinalIgnoreCase) ||
                 host.Equals("rec.hubportal.example", StringComparison.OrdinalIgnoreCase));
        }


        // Clears every cookie and flushes the store so the session is gone from disk too.
        // ModeLogout then makes the next intercepted navigation reload the host.
        public void Logout()
        {
            ModeLogout = true;
            CookieManager.Instance.RemoveAllCookies(null);
            CookieManager.Instance.Flush();
        }

        public class CallbackCookie : Java.Lang.Object, IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object value)
            {
            }
        }

        // The only activity started for a result here is the Wi-Fi settings screen opened from
        // `ShowError`. When the result is Canceled, the web view is rebuilt at DefaultHost
        // whatever the request code.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == Result.Canceled)
            {
                InitWebView(web_view, DefaultHost);
            }
        }

        // `SetContentView` must precede `InitWebView`, whose `FindViewById` looks up web_view in
        // this layout. The registration service starts last, so the static hub name and connection
        // string already match the chosen host.
        protected override void OnCreate(Bundle bundle)
        {
            instance = this;

            FirebaseApp.InitializeApp(ApplicationContext);

            base.OnCreate(bundle);
            SetContentView(Resource.Layout.main);

            InitWebView(web_view, LoadUrlFromNotifOrLink(this.Intent));

            //Enregistrement pour recevoir les pushs
            var intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }

        // With SingleInstance, links and notification taps opened while the activity exists arrive
        // here. If the first launch was offline, web_view is still null and the new intent is
        // ignored.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Arrêt du chargement s'il y en avait un
            if (web_view != null)
            {
                web_view.StopLoading();
                InitWebView(web_view, LoadUrlFromNotifOrLink(intent));
            }
        }

        protected override void OnRestart()
        {
            base.OnRestart();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        // On a page whose URL contains "Pages.Home" and that has history, Back asks before
        // finishing instead of navigating back. On other pages it steps back through history. With
        // no history, the default handling applies.
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back && web_view != null)
            {
                // Interception du bouton retour
                if (web_view.Url.Contains("Pages.Home") && this.web_view.CanGoBack())
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Close application");
                    builder.SetMessage("Do you want to close the application ?");
                    builder.SetPositiveButton("Yes", (senderAlert, args) =>
                    {
                        web_view.StopLoading();
                        this.Finish();
                    });
                    builder.SetNegativeButton("No", (senderAlert, args) =>
                    {
                    });
                    Dialog dialog = builder.Create();
                    dialog.Show();
                    return true;
                }
                if (this.web_view.CanGoBack())
                {
                    this.web_view.GoBack();
                    return true;
                }
            }
            return base.OnKeyDown(keyCode, e);
        }

        // The touch listener sets changedUrl and `OnPageFinished` clears it and records
        // currentUrl; `OnPageStarted` compares against both.
        bool changedUrl = false;
        string currentUrl;

        public class BelraLixTouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            MainActivity activity;
            public BelraLixTouchListener(MainActivity activity)
            {
                this.activity = activity;
            }

            /// <summary>
            /// Returning false leaves the touch unconsumed, so the WebView still scrolls and clicks
            /// normally.
            /// </summary>
            public bool OnTouch(View v, MotionEvent e)
            {
                if (v.Id == activity.web_view.Id && e.Action == MotionEventActions.Down)
                {
                    activity.changedUrl = true;
                }
                return false;
            }
        }

        public class BelraLixViewClient : WebViewClient
        {
            MainActivity activity;
            private string _host;
            public BelraLixViewClient(string host, MainActivity activity)
            {
                this._host = host;
                this.activity = activity;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                activity.changedUrl = false;
                activity.currentUrl = activity.web_view.Url;
            }

            public override void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                if (activity.changedUrl)
                {
                    // Nouvelle saisie de l'URL par l'utilisateur
                    if (url.Equals(activity.currentUrl))
                    {
                        // On ne la charge pas puisqu'il veut afficher la règle métier existante
                    }
                }
            }

            public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
            {
                base.OnReceivedError(view, request, error);
                Log.Error("----ERROR WEBVIEW----", error.Description);
            }

            /// <summary>
            /// Returning false lets the WebView load the URL; returning true means the app handled
            /// it and the current page stays. Portal URLs, the listed sign-in providers, and
            /// navigations from a page whose original URL is on a sign-in provider stay in the
            /// WebView. Every other URL is routed out below.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                Log.Info("-- URL --", url);
                // Interception des demandes de connexions
                if (ModeLogout)
                {
                    view.LoadUrl(this._host);
                    MainActivity.ModeLogout = false;
                    return true;
                }
                if (IsPortalUrl(url) ||
                        url.Contains("login.live.com") || url.Contains("login.microsoftonline.com") || url.Contains("myinwebo") ||
                        url.Contains("sts.identity.example") ||
                        view.OriginalUrl.Contains("login.microsoftonline.com") || view.OriginalUrl.Contains("sts.identity.example") || view.OriginalUrl.Contains("myinwebo"))
                {
                    // The app's version name is passed to the page's `SetVersionApp` function; the
                    // script runs in the page currently shown, before the new URL loads.
                    var versionName = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionName;
                    view.EvaluateJavascript("SetVersionApp('" + versionName + "');", null);
                    return false;
                }
                else
                {
                    if (url.ToLower().Contains(".pdf"))
                    {
                        var cookieManager = CookieManager.Instance;
                        var cookies = cookieManager.GetCookie(url);

                        var downloadManager = (DownloadManager)Application.Context.GetSystemService(Context.DownloadService);
                        var request = new DownloadManager.Request(Android.Net.Uri.Parse(url));
                        request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
                        var fileName = System.IO.Path.GetFileName(url);
                        request.SetDestinationInExternalFilesDir(Application.Context, Android.OS.Environment.DirectoryDownloads, fileName);
                        // The download runs in the system download manager, outside the WebView,
                        // so the WebView's cookies for this URL are sent explicitly to keep the
                        // session.
                        request.AddRequestHeader("Cookie", cookies);
                        downloadManager.Enqueue(request);
                    }
                    else if (url.ToLower().Contains("deeplink.applinks.example".ToLower()))
                    {
                        var uriParsed = Android.Net.Uri.Parse(url);
                        var scheme = uriParsed.GetQueryParameter("scheme");
                        var host = uriParsed.GetQueryParameter("host");
                        var id = uriParsed.GetQueryParameter("id");
                        try
                        {
                            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(string.Format("{0}://{1}", scheme, host)));
                            intent.AddFlags(ActivityFlags.NewTask);
                            Application.Context.StartActivity(intent);

                        }
                        catch (System.Exception e)
                        {
                            Android.Util.Log.Debug("Exception", e.ToString());
                            uriParsed = Android.Net.Uri.Parse(string.Format("https://play.google.com/store/apps/details?id={0}", id));
                            var intent = new Intent(Intent.ActionView, uriParsed);
                            intent.AddFlags(ActivityFlags.NewTask);
                            Application.Context.StartActivity(intent);
                        }
                    }
                    else
                    {
                        // NewTask is required because the activity is started from the application
                        // context rather than from an activity.
                        Android.Net.Uri uriParsed = Android.Net.Uri.Parse(url);
                        var intent = new Intent(Intent.ActionView, uriParsed);
                        intent.AddFlags(ActivityFlags.NewTask);
                        Application.Context.StartActivity(intent);
                    }
                    return true;
                }
            }
        }

        public class DetectConnection
        {
            /// <summary>
            /// Returns true only when there is an active network that is both available and
            /// connected.
            /// </summary>
            public static bool checkInternetConnection(Context context)
            {
                var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);

                if (connectivityManager.ActiveNetworkInfo != null
                    && connectivityManager.ActiveNetworkInfo.IsAvailable
                    && connectivityManager.ActiveNetworkInfo.IsConnected)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        // The dialog cannot be dismissed without a choice. Retry re-runs `InitWebView` with the
        // same view and URL, while the neutral button opens Wi-Fi settings, whose return triggers
        // `OnActivityResult`. `Show` is posted to the UI thread because callers include the
        // JavaScript bridge, whose methods run on a background thread.
        public void ShowError(WebView view, string url, string title = "Partners", string message = "Oops, an error occured", string button = "Refresh", string parameters = "Parameters")
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetCancelable(false);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton(button, (senderAlert, args) =>
            {

                InitWebView(view, url);
            });
            alert.SetNeutralButton(parameters, (senderAlert, args) =>
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionWifiSettings);
                intent.AddFlags(ActivityFlags.NewTask);
                this.StartActivityForResult(intent, 0);
            });
            this.RunOnUiThread(() =>
            {
                alert.Show();
            });
        }

        // `Apply` updates the in-memory preferences at once, so the service started next reads the
        // new login and tags the hub registration with it.
        public void RegisterWithGCM(string login)
        {
            var editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutString("login", login);
            editor.Apply();
            //Enregistrement pour recevoir les pushs
            var intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }
    }
}
