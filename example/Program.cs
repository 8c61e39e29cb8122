/*
 * Installs the app on the stub device and launches it, with a main intent or, given a URL
 * argument, a view intent for that URL. It then prints the first activity's page, each shown
 * dialog and each hub registration.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using BelraLix;
using Stubs;

Device.Install(typeof(MainActivity).Assembly);
Application.Context.StartActivity(args.Length == 0 ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(args[0])));
Console.WriteLine("WebView: " + ((MainActivity)Device.Activities.First()).web_view?.Url);
foreach (AlertDialog dialog in Device.Dialogs)
{
    Console.WriteLine($"Dialog: {dialog.Title}: {dialog.Message} [{string.Join(", ", dialog.Buttons.Keys)}]");
}
foreach (var hub in Device.Hubs)
{
    foreach (var registration in hub.Value)
    {
        Console.WriteLine($"Hub {hub.Key}: {registration.Token} {string.Join(", ", registration.Tags)}");
    }
}
