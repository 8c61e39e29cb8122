/*
 * Base for the app tests. Each test instance reinstalls the app on the shared static Device, and
 * because every test shares it, tests run one at a time.
 */
using System.Linq;
using Android.App;
using Android.Content;
using BelraLix;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class AppTest
{
    protected AppTest() => Device.Install(typeof(MainActivity).Assembly);

    protected static MainActivity Open(string link = null)
    {
        // A null link opens the launcher entry; any other link arrives as a view intent.
        Application.Context.StartActivity(link == null ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(link)));
        return (MainActivity)Device.Activities.LastOrDefault();
    }

    protected static AlertDialog LastDialog => (AlertDialog)Device.Dialogs.Last();
}
