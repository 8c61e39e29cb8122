/*
 * Checks launch behaviour: which URL, host and hub the activity picks for launcher and portal
 * links, and how a later link reuses the running activity. It also covers the offline dialog with
 * its retry and Wi-Fi paths, and the back key. Each test opens the activity through the base
 * helper and reads the results from the shared Device and the activity's web view.
 */
using System.Linq;
using Android.App;
using Android.Views;
using BelraLix;
using Stubs;
using Xunit;

public class LaunchTests : AppTest
{
    [Fact]
    public void LauncherLoadsDefaultPortalWithBridgesAndRegistration()
    {
        var web = Open().web_view;

        Assert.Equal("https://www.hubportal.example/", web.Url);
        Assert.True(web.Settings.JavaScriptEnabled && web.Settings.DomStorageEnabled);
        Assert.Equal(new[] { "AlertJs", "NotifJs" }, web.Interfaces.Keys);
        Assert.Contains(Device.Services, s => s.GetType().Name == "RegistrationIntentService");
    }

    [Fact]
    public void PortalLinksChooseHubAndHostAndReachRunningActivity()
    {
        // The rec host sets the URL, the default host, the hub name and the listen connection
        // string together.
        var activity = Open("https://rec.hubportal.example/Pages.Home");
        Assert.Equal("https://rec.hubportal.example/Pages.Home", activity.web_view.Url);
        Assert.Equal(("https://rec.hubportal.example/", "<notification-hub-name-rec>"), (activity.DefaultHost, activity.NotificationHubName));
        Assert.Contains("<rec-listen-shared-access-key>", activity.ListenConnectionString);

        // A www link sent to the running activity switches everything back, and Single shows that
        // no second activity was created.
        Open("https://www.hubportal.example/Pages.Home");
        Assert.Same(activity, Device.Activities.Single());
        Assert.Equal("https://www.hubportal.example/Pages.Home", activity.web_view.Url);
        Assert.Equal(("https://www.hubportal.example/", "<notification-hub-name>"), (activity.DefaultHost, activity.NotificationHubName));
        Assert.Contains("<listen-shared-access-key>", activity.ListenConnectionString);

        // A url query value is loaded only when it points at a portal host. The other.example
        // target falls back to the root of the default host, while the rec target is loaded.
        Open("https://www.hubportal.example/?url=https%3A%2F%2Fother.example%2FPages.Home");
        Assert.Equal("https://www.hubportal.example/", activity.web_view.Url);
        Open("https://www.hubportal.example/?url=https%3A%2F%2Frec.hubportal.example%2FPages.Home");
        Assert.Equal("https://rec.hubportal.example/Pages.Home", activity.web_view.Url);
    }

    [Fact]
    public void OfflineStartOffersRetryAndWifiSettings()
    {
        Device.Online = false;
        var activity = Open();
        Assert.Null(activity.web_view);
        Assert.Equal("Information", LastDialog.Title);
        Assert.Equal(new[] { "Réessayer", "Paramètres" }, LastDialog.Buttons.Keys);

        LastDialog.Press("Paramètres");
        Assert.Equal(Android.Provider.Settings.ActionWifiSettings, Device.OtherApps.Single().Action);
        Device.Online = true;
        // Returning from the Wi-Fi settings with Canceled still loads the portal once the device
        // is back online.
        Device.ReturnFromApp(Result.Canceled);
        Assert.Equal("https://www.hubportal.example/", activity.web_view.Url);

        // Reinstalling resets the device, so the retry button is tested on a fresh activity.
        Device.Install(typeof(MainActivity).Assembly);
        Device.Online = false;
        activity = Open();
        Device.Online = true;
        LastDialog.Press("Réessayer");
        Assert.Equal("https://www.hubportal.example/", activity.web_view.Url);
    }

    [Fact]
    public void BackKeyAsksToCloseOnHomeAndGoesBackElsewhere()
    {
        var activity = Open();
        activity.web_view.Follow("https://www.hubportal.example/Pages.Home");
        // On the home page the back key is consumed and asks for confirmation. No keeps the page,
        // and Yes finishes the activity.
        Assert.True(activity.OnKeyDown(Keycode.Back, null));
        Assert.Equal("Close application", LastDialog.Title);
        LastDialog.Press("No");
        Assert.False(activity.IsFinishing);
        Assert.Equal("https://www.hubportal.example/Pages.Home", activity.web_view.Url);
        LastDialog.Press("Yes");
        Assert.True(activity.IsFinishing);
        Assert.Empty(Device.Activities);

        activity = Open();
        activity.web_view.Follow("https://www.hubportal.example/Pages.Account");
        // Away from home, back returns to the root without a new dialog, which Single confirms. A
        // second back from the root finishes without asking.
        activity.OnKeyDown(Keycode.Back, null);
        Assert.Equal("https://www.hubportal.example/", activity.web_view.Url);
        Assert.Single(Device.Dialogs);
        activity.OnKeyDown(Keycode.Back, null);
        Assert.True(activity.IsFinishing);
    }
}
