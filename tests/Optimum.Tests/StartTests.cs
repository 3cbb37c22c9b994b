using Android;
using Android.Content;

namespace Optimum.Tests;

public class StartTests : Phone
{
    [Fact]
    public void FirstStartOpensSettingsWithItsPreferences()
    {
        Host.Launch();

        Assert.IsType<Settings>(Host.Top);
        var screen = Host.Screen();
        Assert.Contains("Server name: Not set", screen);
        Assert.Contains("Autorefresh interval: 1 day", screen);
    }

    [Fact]
    public void SyncedStartOpensTheFirstMenuItem()
    {
        SyncedPhone.Prepare(Home);

        Host.Launch();

        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Assert.Single(Host.Activities));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void SyncedStartReopensTheLastMenuScreen()
    {
        SyncedPhone.Prepare(Home);
        Settings.CurrentMenuItem = typeof(Trd.Companies.SqliteBrowse).FullName;

        Host.Launch();

        Assert.IsType<Trd.Companies.SqliteBrowse>(Assert.Single(Host.Activities));
    }

    [Fact]
    public void SyncedStartWithADeniedPermissionShowsTheErrorThenOpensSettings()
    {
        SyncedPhone.Prepare(Home);
        Host.DeniedPermissions.Add(Android.Manifest.Permission.Camera);

        Host.Launch();
        Assert.Equal("Application is missing required permissions.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        Host.Input("dialog OK");

        Assert.IsType<Settings>(Assert.Single(Host.Activities));
        Assert.Contains(Android.Manifest.Permission.Camera, Host.RequestedPermissions);
    }

    [Fact]
    public void DialLinkPlacesTheCallThroughThePhoneAppAndCloses()
    {
        SyncedPhone.Prepare(Home);

        Host.Open(new Intent("android.intent.action.DIAL", Android.Net.Uri.Parse("tel:+370 600 00001")));

        var sent = Assert.Single(Host.Intents).Intent;
        Assert.Equal(Intent.ActionCall, sent.Action);
        Assert.Equal("tel:+37060000001", sent.Data.ToString());
        Assert.Empty(Host.Activities);
    }

    [Fact]
    public void DialWithoutNumberStartsNormally()
    {
        Host.Open(new Intent("android.intent.action.DIAL"));

        Assert.IsType<Settings>(Host.Top);
        Assert.Empty(Host.Intents);
    }
}
