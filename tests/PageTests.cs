/*
 * Checks how the web view routes navigations and how the page's script bridges behave. Portal and
 * sign-in links stay in the web view, while other links become downloads, store pages or intents
 * for other apps. Bridge calls show dialogs, store the login, register it on the hub and clear
 * cookies, and load errors are written to the console log.
 */
using System.IO;
using System.Linq;
using Android.App;
using Android.Webkit;
using BelraLix;
using Stubs;
using Xunit;

public class PageTests : AppTest
{
    [Fact]
    public void PortalAndSignInLinksStayInTheWebView()
    {
        var web = Open().web_view;
        web.Follow("https://login.microsoftonline.com/authorize");
        web.Follow("https://www.hubportal.example/Pages.Home");
        Assert.Equal("https://www.hubportal.example/Pages.Home", web.Url);
        // Exactly two SetVersionApp injections are expected over the initial load and these two
        // follows.
        Assert.Equal(new[] { "SetVersionApp('1.0');", "SetVersionApp('1.0');" }, web.Scripts);
        Assert.Empty(Device.OtherApps);
    }

    [Fact]
    public void OtherLinksDownloadOrOpenInOtherApps()
    {
        var web = Open().web_view;
        // The cookie set for the file host must be copied into the Cookie header of the download
        // request.
        CookieManager.Instance.SetCookie("https://files.example.com/", "session=abc");
        web.Follow("https://files.example.com/docs/a.pdf");
        var download = Device.Downloads.Single();
        Assert.Equal(("https://files.example.com/docs/a.pdf", "session=abc", DownloadVisibility.VisibleNotifyCompleted), (download.Uri.ToString(), download.Headers["Cookie"], download.Visibility));
        // The file name is taken from the last segment of the URL path.
        Assert.Equal("/sdcard/Android/data/com.belralix.portal/files/Download/a.pdf", download.Destination);

        web.Follow("https://deeplink.applinks.example/?scheme=myapp&host=open&id=com.example.app");
        Device.AppSchemes.Add("myapp");
        web.Follow("https://deeplink.applinks.example/?scheme=myapp&host=open&id=com.example.app");
        // A non-portal host opens externally even though its query names the portal host. The web
        // view stays on the root through all three links.
        web.Follow("https://other.example/?from=www.hubportal.example");
        Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.example.app", "myapp://open", "https://other.example/?from=www.hubportal.example" },
            Device.OtherApps.Select(i => i.Data.ToString()));
        Assert.Equal("https://www.hubportal.example/", web.Url);
    }

    [Fact]
    public void BridgesShowErrorsRegisterLoginAndLogOut()
    {
        var web = Open().web_view;
        web.Follow("https://www.hubportal.example/Pages.Home");
        Assert.Equal(true, web.Call("AlertJs", "sendError", "{\"Title\":\"T\",\"Message\":\"M\",\"BackHome\":\"Accueil\"}"));
        Assert.Equal(("T", "M"), (LastDialog.Title, LastDialog.Message));
        // The button is labelled with the BackHome value, and pressing it returns to the portal
        // root.
        LastDialog.Press("Accueil");
        Assert.Equal("https://www.hubportal.example/", web.Url);

        Assert.Equal(true, web.Call("NotifJs", "sendInfo", "{\"login\":\"a@b.example\"}"));
        // An empty login, a missing login and invalid JSON all still return true, yet they leave
        // the stored login and the single hub registration unchanged.
        foreach (var info in new[] { "{\"login\":\"\"}", "{}", "not json" })
        {
            Assert.Equal(true, web.Call("NotifJs", "sendInfo", info));
        }
        Assert.Equal("a@b.example", Device.Preferences["login"]);
        var registration = Assert.Single(Device.Hubs["<notification-hub-name>"]);
        // The registration's only tag is email: followed by the login.
        Assert.Equal((Device.Token, "email:a@b.example"), (registration.Token, registration.Tags.Single()));

        CookieManager.Instance.SetCookie("https://www.hubportal.example/", "session=abc");
        Assert.Equal(true, web.Call("NotifJs", "logout"));
        Assert.Empty(CookieManager.Instance.GetCookie("https://www.hubportal.example/"));
        // After logout, following Pages.Account is expected to end on the root.
        web.Follow("https://www.hubportal.example/Pages.Account");
        Assert.Equal("https://www.hubportal.example/", web.Url);
    }

    [Fact]
    public void PageErrorsAreLogged()
    {
        var web = Open().web_view;
        var log = new StringWriter();
        var stdout = System.Console.Out;
        // Console output is redirected around the call because the error is checked as a log line
        // written there. Stdout is restored before the assert.
        System.Console.SetOut(log);
        web.WebViewClient.OnReceivedError(web, null, new WebResourceError("net::ERR_NAME_NOT_RESOLVED"));
        System.Console.SetOut(stdout);
        Assert.Contains("E/----ERROR WEBVIEW----: net::ERR_NAME_NOT_RESOLVED", log.ToString());
    }
}
