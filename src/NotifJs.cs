/*
 * Exposes `sendInfo` and `logout` to page JavaScript as NotifJs. `sendInfo` reads a login from a
 * JSON object and asks MainActivity to save it and redo push registration, and `logout` clears the
 * session cookies. Both methods swallow any exception and always return true.
 */
using Android.Content;
using Android.Webkit;
using Java.Interop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BelraLix
{
    public class NotifJs : Java.Lang.Object
    {
        Context _context;
        public NotifJs(Context context)
        {
            this._context = context;
        }

        [JavascriptInterface]
        [Export("sendInfo")]
        public bool sendInfo(Java.Lang.String appInfo)
        {
            try
            {
                var objectToReceive = appInfo.ToString();
                var myObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(objectToReceive);
                var login = myObject["login"];
                // A null or empty login skips registration; a missing "login" key throws and is
                // caught below.
                if (!String.IsNullOrEmpty(login))
                {
                    ((MainActivity)this._context).RegisterWithGCM(login);
                }
            }
            catch (Exception e)
            {
            }
            return true;
        }
        [JavascriptInterface]
        [Export("logout")]
        public bool logout()
        {
            try
            {
                ((MainActivity)this._context).Logout();
            }
            catch (Exception e)
            {
            }
            return true;
        }
    }
}
