// Stand-in for Android's WebView, its client and its cookies (Android.Webkit). Follow and Call are the
// page's side: a link that the page follows, and a call that the page's script makes to a bridge.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Stubs;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
    }

    public class WebResourceError : Java.Lang.Object
    {
        public string Description { get; }
        public WebResourceError(string description) { Description = description; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebView : Android.Views.View
    {
        readonly Stack<string> history = new Stack<string>();
        public WebSettings Settings { get; } = new WebSettings();
        public Dictionary<string, Java.Lang.Object> Interfaces { get; } = new Dictionary<string, Java.Lang.Object>();
        public List<string> Scripts { get; } = new List<string>();
        public WebViewClient WebViewClient { get; private set; }
        public string Url => history.Count > 0 ? history.Peek() : null;
        public string OriginalUrl => Url;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => Interfaces[name] = obj;
        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public void StopLoading() { }
        public bool CanGoBack() => history.Count > 1;
        public void GoBack() { if (CanGoBack()) history.Pop(); }
        /// <summary>
        /// The script is only recorded and never run, and the callback is never called, while
        /// Android runs the script in the page and passes its result to the callback.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => Scripts.Add(script);

        public void LoadUrl(string url)
        {
            history.Push(url);
            WebViewClient?.OnPageStarted(this, url, null);
            WebViewClient?.OnPageFinished(this, url);
        }

        public void Follow(string url)
        {
            if (WebViewClient?.ShouldOverrideUrlLoading(this, url) != true)
            {
                LoadUrl(url);
            }
        }

        public object Call(string name, string method, string argument = null)
        {
            var bridge = Interfaces[name];
            var target = bridge.GetType().GetMethods().First(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null
                && m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method);
            return target.Invoke(bridge, argument == null ? null : new object[] { new Java.Lang.String(argument) });
        }
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();
        /// <summary>
        /// Each call appends, so setting a cookie of the same name again keeps both, and cookies
        /// are kept by host alone, while Android replaces a same-named cookie and honours its
        /// domain and path.
        /// </summary>
        public void SetCookie(string url, string value) => Cookies(url).Add(value);
        public string GetCookie(string url) => string.Join("; ", Cookies(url));
        public void RemoveAllCookies(IValueCallback callback) => Device.Cookies.Clear();
        public void Flush() { }

        static List<string> Cookies(string url) => Device.Entry(Device.Cookies, new Uri(url).Host);
    }
}
