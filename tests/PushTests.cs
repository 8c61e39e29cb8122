/*
 * Checks push handling: the device token registered once on the hub chosen by the launch link,
 * pushed messages turned into notifications, the pre-API 26 fallback, and what tapping a
 * notification opens. Push delivers a RemoteMessage through the Device for the hub named by
 * MainActivity.notificationHubName with the tag email:. Posted reads the most recently added
 * notification.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using BelraLix;
using Firebase.Messaging;
using Stubs;
using Xunit;

public class PushTests : AppTest
{
    static void Push(Dictionary<string, string> data, RemoteMessage.Notification notification = null) =>
        Device.Push(MainActivity.notificationHubName, "email:", new RemoteMessage(data, notification));

    static Notification Posted => Device.Notifications.Values.Last();

    [Fact]
    public void LaunchRegistersTheTokenOnceOnThePortalsHub()
    {
        var activity = Open();
        Assert.Equal(Device.Token, Device.Preferences["fcmtoken"]);
        var registration = Assert.Single(Device.Hubs["<notification-hub-name>"]);
        Assert.Equal(Device.Token, registration.Token);
        Assert.Equal("email:", Assert.Single(registration.Tags));

        // After the first activity finishes, a rec link registers the same token on the rec hub.
        activity.Finish();
        Open("https://rec.hubportal.example/");
        Assert.Equal(Device.Token, Assert.Single(Device.Hubs["<notification-hub-name-rec>"]).Token);
    }

    [Fact]
    public void PushesBecomeNotificationsOnTheirChannel()
    {
        Open();
        // The title and body come from the notification payload, and BigText repeats the body. The
        // url extra is the decoded rec URL unwrapped from the url query value, not the wrapper
        // link.
        Push(new() { ["url"] = "https://www.hubportal.example/?url=https%3A%2F%2Frec.hubportal.example%2FPages.Home" }, new("T", "B"));
        Assert.Equal(("T", "B", "B", Resource.Drawable.ic_stat_ic_notification, true), (Posted.Title, Posted.Text, Posted.BigText, Posted.SmallIcon, Posted.AutoCancel));
        Assert.Equal("Max_Channel", Posted.ChannelId);
        Assert.Contains("Max_Channel", Device.Channels.Keys);
        Assert.Equal("https://rec.hubportal.example/Pages.Home", Posted.ContentIntent.Intent.Extras.GetString("url", null));

        // A data-only message takes its title and text from the title and message keys.
        Push(new() { ["title"] = "D", ["message"] = "M", ["url"] = "https://www.hubportal.example/Pages.Mail" });
        // Each push gets the next id, starting at 0, so earlier notifications are kept.
        Assert.Equal(new[] { 0, 1 }, Device.Notifications.Keys);
        Assert.Equal(("D", "M"), (Posted.Title, Posted.Text));
        Assert.Equal("https://www.hubportal.example/Pages.Mail", Posted.ContentIntent.Intent.Extras.GetString("url", null));
    }

    [Fact]
    public void DataMessagesBelowApi26UseCompatAndDefaults()
    {
        Open();
        // On SDK 25 a data message without message is dropped. With only message, the title
        // defaults to Max and no channel is created or set.
        Build.VERSION.SdkInt = (BuildVersionCodes)25;
        Push(new() { ["title"] = "T" });
        Assert.Empty(Device.Notifications);

        Push(new() { ["message"] = "M" });
        Assert.Equal(("Max", "M", null), (Posted.Title, Posted.BigText, Posted.ChannelId));
        Assert.Empty(Device.Channels);
    }

    [Fact]
    public void TappingANotificationOpensItsUrl()
    {
        var activity = Open();
        Push(new() { ["message"] = "M", ["url"] = "https://www.hubportal.example/Pages.Mail" });
        Push(new() { ["message"] = "N", ["url"] = "https://www.hubportal.example/Pages.Bill" });
        // Tapping the first notification loads its own URL, so each id keeps its own intent. After
        // Finish, the last notification starts a new activity on its URL.
        Device.Notifications[0].ContentIntent.Send();
        Assert.Equal("https://www.hubportal.example/Pages.Mail", activity.web_view.Url);

        activity.Finish();
        Posted.ContentIntent.Send();
        Assert.Equal("https://www.hubportal.example/Pages.Bill", ((MainActivity)Device.Activities.Single()).web_view.Url);
    }
}
