/*
 * The tests check the background services of a signed-in phone. The update check runs from the
 * menu and from the sync adapter, against version and package options that VendorOffers sets on
 * the shared WebHosts. The sync adapter refreshes tasks and logged changes and turns itself off on
 * a refused login. The network receiver turns periodic sync on or off, and the file provider maps
 * the app's files to content URIs. Dispose puts the shared options back before the inherited
 * Dispose runs, so one test's offered version never leaks into the next.
 */
using System.Reflection;
using Android;
using Android.Accounts;
using Android.Content;
using Android.Net;
using AndroidX.Core.Content;
using SqlServer;

namespace Optimum.Tests;

/// <summary>The update check, the account sync, the network receiver and the file provider, as a signed-in phone starts them.</summary>
public class SystemTests : Phone, IDisposable
{
    /// <summary>
    /// Built from the app's account name and type, this is what the sync manager's registrations
    /// are compared with.
    /// </summary>
    static readonly Account account = new(Settings.Account, Settings.AccountType);

    static string Latest => $"You have the latest app version {Settings.InstalledApkVersion}.";
    const string NotSigned = "Downloaded package is not signed by the installed application's publisher.";

    /// <summary>The stand-in vendor service answers this version and serves a package file.</summary>
    void VendorOffers(int version)
    {
        WebHosts.Options.ApkVersion = version;
        WebHosts.Options.ApkFile = System.IO.Path.Combine(Home, "offered.apk");
        // The package written under Home is a few bytes with no publisher signature, so any
        // download of it fails the signature check.
        File.WriteAllBytes(WebHosts.Options.ApkFile, new byte[] { 0x50, 0x4b, 3, 4 });
    }

    void IDisposable.Dispose()
    {
        // Zero version and no file reset the shared options; the Dispose the class inherits then
        // runs.
        WebHosts.Options.ApkVersion = 0;
        WebHosts.Options.ApkFile = null;
        Dispose();
    }

    /// <summary>The phone's sync manager runs the app's sync adapter for its account.</summary>
    static void Sync() => Host.Run(() => Device.Sync.Perform());

    [Fact]
    public void UpdateCheckFromTheMenuComparesTheServersVersionAndDownloadsANewerOne()
    {
        Basics();
        SignIn();
        // The offered version equals the installed one, so the check reports the latest version.
        VendorOffers(Settings.InstalledApkVersion);

        OpenFromMenu("Other", "Check for update");
        Assert.Contains(Latest, Host.Screen());

        // A newer version starts the download. The package fails the signature check, is not left
        // in Downloads, and no ACTION_VIEW install intent is sent.
        VendorOffers(Settings.InstalledApkVersion + 1);
        OpenFromMenu("Other", "Check for update");
        Assert.Contains("App update will start shortly.", Host.Screen());
        Assert.Equal(NotSigned, Host.Toasts.Last());
        Assert.False(File.Exists(System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, Settings.ApkFileName)));
        Assert.DoesNotContain(Host.Intents, x => x.Intent.Action == Intent.ActionView);

        // While a newer version waits, every menu entry leads to the update.
        OpenFromMenu("Contacts", "Employees");
        // CheckForUpdate stays the only activity even after an Employees tap.
        Assert.IsType<CheckForUpdate>(Assert.Single(Host.Activities));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void UpdateCheckWithoutNetworkSaysSo()
    {
        Basics();
        SignIn();
        // A null network type is how no connection is modelled.
        Device.Network.Type = null;

        OpenFromMenu("Other", "Check for update");

        Assert.Contains("No network available.", Host.Screen());
    }

    [Fact]
    public void SyncRefreshesTasksAndTheCompaniesAndPersonsLoggedAsChangedChecksTheVersionAndLogsTheSession()
    {
        Basics();
        // Moving the seeded log rows back a day leaves only the row logged after sign-in newer
        // than that sync.
        Sql(@"
            insert into Companies (Id, Name) values (201, 'Baltic Parts'), (202, 'Nordic Tools')
            insert into CntPersons (FrsName, LstName, CompanyId) values ('Ona', 'Petraite', 201), ('Jurgis', 'Lapas', 202)
            update ActLog set DtTime = dateadd(day, -1, DtTime) -- entered the day before
            insert into Procedures (Id, Code, Name, Active) values (11, 'INV', 'Invoice approval', 1)
            insert into PrcTasks (Id, Code, Name, ProcedureId, Priority) values (21, 'APR', 'Approve invoice', 11, 1)");
        SignIn();
        // Sign-in registers a periodic sync every 86400 seconds, the one-day default interval.
        Assert.Contains(Device.Sync.Periodic, x => x.Account.Equals(account) && x.Authority == Settings.Authority && x.PeriodSeconds == 86400);
        VendorOffers(Settings.InstalledApkVersion);
        // The office changes rows; its writers log the change of company 201 in ActLog, that of 202 goes unlogged.
        Sql(@"
            insert into Processes (Id, ProcedureId, Description, Status, Priority, EmployeeId) values (501, 11, 'Invoice 42', 0, 1, 7)
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Executed, Scheduled, Assigned, InsDtTime) values (1001, 501, 21, 7, 0, 0, 1, getdate())
            update Companies set Name = Name + ' Group'
            insert into ActLog (DtTime, ObjectId, RecordId, Action, UserId) values (getdate(), 'Companies', '201', 1, 'office')");

        Sync();

        Assert.Contains("Today (0/1)", Host.Screen());
        Assert.Equal("0/1", Settings.TasksCounts);
        OpenFromMenu("Contacts", "Companies");
        var companies = Host.Screen();
        // Company 201 gets its new name because its change is logged. Company 202 keeps the old
        // name although its server row changed too. A newline is appended so the last row on
        // screen still ends in one.
        Assert.Contains("#0 Baltic Parts Group", companies);
        Assert.Contains("#1 Nordic Tools\n", companies + "\n");
        OpenFromMenu("Contacts", "Contact persons");
        var persons = Host.Screen();
        // Contact persons show the company name the phone now holds, so only the logged company's
        // persons change.
        Assert.Contains("Ona Petraite | Baltic Parts Group", persons);
        Assert.Contains("Jurgis Lapas | Nordic Tools\n", persons + "\n");
        // The sync also stores today as the check date and the offered version as the latest, and
        // it writes a SessionLog row with OS, API level and APK version.
        Assert.Equal(DateTime.Today, Settings.CheckedForUpdateDateTime);
        Assert.Equal(Settings.InstalledApkVersion, Settings.LatestApkVersion);
        Assert.Matches($@"^Android \d+, API \d+, APK {Settings.InstalledApkVersion}, ", (string)Cell("select Info from SessionLog where UserId = 'field'"));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void SyncThatFindsANewerVersionOpensTheUpdate()
    {
        Basics();
        SignIn();
        VendorOffers(Settings.InstalledApkVersion + 1);

        Sync();

        // When a sync finds a newer version, CheckForUpdate opens on top by itself.
        Assert.IsType<CheckForUpdate>(Host.Top);
        Assert.Contains("App update will start shortly.", Host.Screen());
        Assert.Equal(NotSigned, Host.Toasts.Last());
    }

    [Fact]
    public void SyncWithoutNetworkShowsTheProgramsMessage()
    {
        Basics();
        SignIn();
        Restart();
        Device.Network.Type = null;

        Sync();

        // After Restart no screen is open; the sync only toasts and opens none.
        Assert.Equal("No network available.", Host.Toasts.Single());
        Assert.Empty(Host.Activities);
    }

    [Fact]
    public void SyncTurnsItselfOffWhenTheServerRefusesTheLogin()
    {
        Basics();
        SignIn();
        // The password changes and the server restarts: the app must sign in again.
        Sql("update Logins set Password = 'changed' where Name = 'field'");
        Erp.Dispose();
        // A new server on the same port and folder plays the restart, and using stops it at the
        // end of the test.
        using var restarted = StandIn.Start(System.IO.Path.Combine(Home, "erp"), Erp.Port);

        Sync();

        Assert.StartsWith("Login failed.", Host.Toasts.Last());
        // A refused login removes the periodic sync and turns off automatic sync for the account.
        Assert.Empty(Device.Sync.Periodic);
        Assert.False(ContentResolver.GetSyncAutomatically(account, Settings.Authority));
    }

    [Fact]
    public void NetworkChangeTurnsTheSyncOnOrOffByTheRefreshInterval()
    {
        Basics();
        SignIn();
        // Cleared so that the assertions see only what the receiver registers.
        Device.Sync.Periodic.Clear();
        // A new run of the app: Settings' static constructor registers its network receiver (the test process ran it once).
        var receiver = (BroadcastReceiver)typeof(Settings).GetField("networkChangesReceiver", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        // Registering for ConnectivityAction lets the broadcasts from Device.Network.Change reach
        // the receiver.
        Android.App.Application.Context.RegisterReceiver(receiver, new IntentFilter(ConnectivityManager.ConnectivityAction));

        // With the one-day interval, a change to mobile network registers the daily sync and turns
        // automatic sync on.
        Device.Network.Change(ConnectivityType.Mobile);
        Assert.Contains(Device.Sync.Periodic, x => x.Account.Equals(account) && x.PeriodSeconds == 86400);
        Assert.True(ContentResolver.GetSyncAutomatically(account, Settings.Authority));

        OpenFromMenu("Other", "Settings");
        // With the interval "Not set", the next network change removes the periodic sync and turns
        // automatic sync off.
        Host.Input("type autorefreshInterval Not set");
        Device.Network.Change(ConnectivityType.Wifi);
        Assert.Empty(Device.Sync.Periodic);
        Assert.False(ContentResolver.GetSyncAutomatically(account, Settings.Authority));
    }

    [Fact]
    public void FileProviderGivesContentUrisForTheAppsFiles()
    {
        var context = Android.App.Application.Context;
        // A camera-style file in the temporary folder, a file from GetNewTemporaryFile and the
        // update package in Downloads are created, so every provider path has a real file.
        var photo = new Java.IO.File(Settings.TemporaryFolder, "IMG_20261213_101500.jpg");
        var attachment = Settings.GetNewTemporaryFile("offer.pdf");
        var apk = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads), Settings.ApkFileName);
        foreach (var file in new[] { photo, attachment, apk }) File.WriteAllText(file.AbsolutePath, "x");

        var uris = new[] { photo, attachment, apk }.Select(x => FileProvider.GetUriForFile(context, Settings.FileProviderAuthority, x)).ToList();

        // The temporary folder maps under the "external" root as Documents/Optimum, and Downloads
        // as Download.
        Assert.Equal("content://lt.optimum.fileprovider/external/Documents/Optimum/IMG_20261213_101500.jpg", uris[0].ToString());
        Assert.Equal("content://lt.optimum.fileprovider/external/Download/lt.optimum.apk", uris[2].ToString());
        // Querying the attachment's URI gives back the name passed to GetNewTemporaryFile as the
        // display name.
        var cursor = context.ContentResolver.Query(uris[1], null, null, null, null);
        Assert.True(cursor.MoveToFirst());
        Assert.Equal("offer.pdf", cursor.GetString(cursor.GetColumnIndex("_display_name")));
    }
}
