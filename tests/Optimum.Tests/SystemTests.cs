#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using System.Reflection;
using Android;
using Android.Accounts;
using Android.Net;
using AndroidX.Core.Content;

namespace Optimum.Tests;

/// <summary>The parts the phone itself starts: the update check, account sync, the network receiver and the file provider.</summary>
public class SystemTests : Phone
{
    static readonly Account account = new(Settings.Account, Settings.AccountType);

    /// <summary>The account and its daily sync as a successful Save left them on the phone, in this run of the app.</summary>
    void SyncedPhoneWithItsAccount()
    {
        SyncedPhone.Prepare(Home);
        Device.Accounts.Add(account);
        Settings.account = account;
        Settings.EnableSync();
    }

    [Fact]
    public void UpdateCheckFromTheMenuAsksTheServerForTheLatestVersion()
    {
        SyncedPhone.Prepare(Home);
        Settings.CurrentMenuItem = typeof(Org.Employees.SqliteBrowse).FullName;
        Host.Launch();
        Host.Input("tap home");
        Host.Input("tap Other");

        Host.Input("tap Check for update");

        Assert.IsType<CheckForUpdate>(Assert.Single(Host.Activities));
        Assert.Contains("SQL Server", Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void UpdateCheckWithoutNetworkSaysSo()
    {
        SyncedPhone.Prepare(Home);
        Device.Network.Type = null;
        Settings.CurrentMenuItem = typeof(CheckForUpdate).FullName;

        Host.Launch();

        Assert.Contains("No network available.", Host.Screen());
    }

    [Fact]
    public void SyncOfTheAccountRunsTheAdapterUpToTheServer()
    {
        SyncedPhoneWithItsAccount();

        Device.Sync.Perform();

        Assert.Contains(Host.Toasts, x => x.Contains("SQL Server"));
        Assert.Equal(DateTime.Today, Settings.CheckedForUpdateDateTime);
        Assert.Contains(Device.Sync.Periodic, x => x.Account.Equals(account) && x.Authority == Settings.Authority && x.PeriodSeconds == 86400);
        Assert.Null(Android.App.Application.Context.ContentResolver.Query(Android.Net.Uri.Parse("content://" + Settings.Authority), null, null, null, null));
        Settings.account = null;
    }

    [Fact]
    public void SyncTurnsItselfOffWhenTheServerRefusedTheLogin()
    {
        SyncedPhoneWithItsAccount();
        Settings.ServerCorrect = false;

        Device.Sync.Perform();

        Assert.Empty(Device.Sync.Periodic);
        Assert.False(Android.Content.ContentResolver.GetSyncAutomatically(account, Settings.Authority));
        Settings.account = null;
    }

    [Fact]
    public void NetworkChangeTurnsTheSyncOnOrOffByTheRefreshInterval()
    {
        SyncedPhone.Prepare(Home);
        Device.Accounts.Add(account);
        Settings.account = account;
        // A new run of the app: Settings' static constructor registers its network receiver (the test process ran it once).
        var receiver = (Android.Content.BroadcastReceiver)typeof(Settings).GetField("networkChangesReceiver", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Android.App.Application.Context.RegisterReceiver(receiver, new Android.Content.IntentFilter(ConnectivityManager.ConnectivityAction));

        Device.Network.Change(ConnectivityType.Mobile);
        Assert.Contains(Device.Sync.Periodic, x => x.Account.Equals(account) && x.PeriodSeconds == 86400);
        Assert.True(Android.Content.ContentResolver.GetSyncAutomatically(account, Settings.Authority));

        Settings.CurrentMenuItem = typeof(Settings).FullName;
        Host.Launch();
        Host.Input("type autorefreshInterval Not set");
        Device.Network.Change(ConnectivityType.Wifi);
        Assert.Empty(Device.Sync.Periodic);
        Assert.False(Android.Content.ContentResolver.GetSyncAutomatically(account, Settings.Authority));
        Settings.account = null;
    }

    [Fact]
    public void FileProviderGivesContentUrisForTheAppsFiles()
    {
        var context = Android.App.Application.Context;
        var photo = new Java.IO.File(Settings.TemporaryFolder, "IMG_20261213_101500.jpg");
        var attachment = Settings.GetNewTemporaryFile("offer.pdf");
        var apk = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads), Settings.ApkFileName);
        foreach (var file in new[] { photo, attachment, apk }) File.WriteAllText(file.AbsolutePath, "x");

        var uris = new[] { photo, attachment, apk }.Select(x => FileProvider.GetUriForFile(context, Settings.FileProviderAuthority, x)).ToList();

        Assert.Equal("content://lt.optimum.fileprovider/external/Documents/Optimum/IMG_20261213_101500.jpg", uris[0].ToString());
        Assert.Equal("content://lt.optimum.fileprovider/external/Download/lt.optimum.apk", uris[2].ToString());
        var cursor = context.ContentResolver.Query(uris[1], null, null, null, null);
        Assert.True(cursor.MoveToFirst());
        Assert.Equal("offer.pdf", cursor.GetString(cursor.GetColumnIndex("_display_name")));
    }
}
#endif
