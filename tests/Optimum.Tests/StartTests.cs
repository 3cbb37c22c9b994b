/*
 * The tests cover how the app starts. The first start opens Settings. Sign-in syncs and opens the
 * tasks screen, and a restart goes straight back to it. Wrong passwords stay in Settings, and a
 * password with a semicolon still signs in. A synced start reopens the last menu screen, and a
 * missing permission sends it to Settings. A dial intent makes the app place the call itself.
 * Restart drops the activities between launches so that only saved state carries over.
 */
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
        // Without saved settings the server shows "Not set", and the refresh interval defaults to
        // one day.
        Assert.Contains("Server name: Not set", screen);
        Assert.Contains("Autorefresh interval: 1 day", screen);
    }

    [Fact]
    public void SignInConnectsSyncsAndOpensTheFirstScreenWithTheServersRowsAndTheMenuByPermissions()
    {
        Basics();
        // Companies are hidden from this user, and one open task for employee 7 is seeded for the
        // first screen to show.
        Sql(@"
            update UsrObjects set VwData = 0 where ObjectId = 'Mbl.Companies'
            insert into Procedures (Id, Code, Name, Active) values (11, 'INV', 'Invoice approval', 1)
            insert into PrcTasks (Id, Code, Name, ProcedureId, Priority) values (21, 'APR', 'Approve invoice', 11, 1)
            insert into Processes (Id, ProcedureId, Description, Status, Priority, EmployeeId) values (501, 11, 'Invoice INV-42 from Example Ltd', 0, 1, 7)
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Executed, Scheduled, Assigned, InsDtTime) values (1001, 501, 21, 7, 0, 0, 1, getdate())");

        SignIn();

        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Assert.Single(Host.Activities));
        // The tab label carries the task counts, 0 of 1.
        Host.Input("tap Today (0/1)");
        Assert.Contains("Invoice INV-42 from Example Ltd", Host.Screen());
        Host.Input("tap home");
        var drawer = Host.Screen();
        Assert.Contains("Employees", drawer);
        Assert.DoesNotContain("Companies", drawer);
        Assert.Empty(Host.Crashes);

        // After a restart the synced app skips Settings and opens the tasks screen directly.
        Restart();
        Host.Launch();
        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Assert.Single(Host.Activities));
    }

    [Fact]
    public void SignInWithAWrongPasswordShowsTheLoginErrorAndStaysInSettings()
    {
        Basics();

        SignIn("wrong");

        Assert.StartsWith("Login failed. Check the username and password.", Host.Toasts.Last());
        Assert.IsType<Settings>(Assert.Single(Host.Activities));
    }

    [Fact]
    public void SignInTakesAPasswordWithASemicolon()
    {
        Basics();
        // A semicolon separates keywords in a SQL Server connection string, so this password
        // checks that it reaches the server whole.
        Sql("update Logins set Password = 'se;cret' where Name = 'field'");

        SignIn("se;cret");

        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Assert.Single(Host.Activities));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void SyncedStartReopensTheLastMenuScreen()
    {
        Basics();
        SignIn();
        Host.Input("tap home");
        Host.Input("tap Companies");
        // The tapped menu screen is saved as the current item, and the next launch reopens it
        // alone.
        Restart();

        Host.Launch();

        Assert.IsType<Trd.Companies.SqliteBrowse>(Assert.Single(Host.Activities));
    }

    [Fact]
    public void SyncedStartWithADeniedPermissionShowsTheErrorThenOpensSettings()
    {
        Basics();
        SignIn();
        Restart();
        // The denial comes after the restart, so the already synced start is the one that finds
        // the permission missing.
        Host.DeniedPermissions.Add(Android.Manifest.Permission.Camera);

        Host.Launch();
        Assert.Equal("Application is missing required permissions.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        Host.Input("dialog OK");

        Assert.IsType<Settings>(Assert.Single(Host.Activities));
        // Settings asks again for the denied permission.
        Assert.Contains(Android.Manifest.Permission.Camera, Host.RequestedPermissions);
    }

    [Fact]
    public void DialLinkPlacesTheCallThroughThePhoneAppAndCloses()
    {
        Basics();
        SignIn();
        Restart();

        // The dialed number contains spaces; the app sends ACTION_CALL with them removed and keeps
        // only CallInfo open.
        Host.Open(new Intent("android.intent.action.DIAL", Android.Net.Uri.Parse("tel:+370 600 00001")));

        var sent = Assert.Single(Host.Intents).Intent;
        Assert.Equal(Intent.ActionCall, sent.Action);
        Assert.Equal("tel:+37060000001", sent.Data.ToString());
        Assert.IsType<Mbl.CallInfo>(Assert.Single(Host.Activities));
    }

    [Fact]
    public void DialWithoutNumberStartsNormally()
    {
        // No Basics or sign-in here: an intent without a number starts like a normal first launch
        // and sends nothing.
        Host.Open(new Intent("android.intent.action.DIAL"));

        Assert.IsType<Settings>(Host.Top);
        Assert.Empty(Host.Intents);
    }
}
