/*
 * Exposes `sendError` to page JavaScript under the name AlertJs. It parses a JSON object of string
 * fields and has the hosting MainActivity show its error dialog, whose retry reloads the current
 * default host.
 */
using Android.Content;
using Android.Webkit;
using Java.Interop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BelraLix
{
    public class AlertJs : Java.Lang.Object
    {
        Context _context;
        public AlertJs(Context context)
        {
            this._context = context;
        }

        [JavascriptInterface]
        [Export("sendError")]
        public bool sendError(Java.Lang.String appInfo)
        {
            var objectToReceive = appInfo.ToString();
            var myObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(objectToReceive);
            // Title, Message and BackHome must all be present, because the dictionary indexer
            // throws on a missing key; the cast below also requires the context to be a
            // MainActivity.
            var title = myObject["Title"];
            var message = myObject["Message"];
            var button = myObject["BackHome"];

            var main = (MainActivity)this._context;
            main.ShowError(main.web_view, main.DefaultHost, title, message, button);
            return true;
        }
    }
}
