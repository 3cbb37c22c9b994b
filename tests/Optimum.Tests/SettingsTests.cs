/*
 * Most tests launch the app without signing in, so Settings is the first screen. Its preferences
 * are driven through Host.Input by key, and the checks read the summaries on screen and the
 * default shared preferences. The Save tests check the order of the empty-field messages, and that
 * a filled form first asks to become the default phone app and then tries the server. The last
 * test signs in and checks that Save syncs the lists again only when the user changes.
 */
using Android;
using Android.Preferences;

namespace Optimum.Tests;

/// <summary>The Settings screen: its preferences, and Save checking the form and trying the connection.</summary>
public class SettingsTests : Phone
{
    [Fact]
    public void EveryPreferenceIsShownAndItsChangePersists()
    {
        Host.Launch();
        var keys = new[] { "serverName", "databaseName", "userName", "userPassword", "language", "useWiFiNetwork", "useMobileNetwork", "autorefreshInterval", "saveContacts", "scanSuffix", "qntBarCodes" };
        var screen = Host.Screen();
        // Each preference row renders as its key followed by "PreferenceView".
        Assert.All(keys, key => Assert.Contains(key + " PreferenceView", screen));

        Host.Input("type databaseName ERP");
        Host.Input("type userName field");
        Host.Input("type userPassword secret");
        Host.Input("tap useMobileNetwork");
        // The interval list shows a label but stores seconds, so "1 hour" is read back as "3600".
        Host.Input("type autorefreshInterval 1 hour");
        Host.Input("tap saveContacts");
        Host.Input("type scanSuffix #");
        Host.Input("type qntBarCodes 20bbbbbqqq");

        screen = Host.Screen();
        // The password summary is masked; only the stored preference keeps the typed text.
        Assert.Contains("Password: ******", screen);
        Assert.Contains("Autorefresh interval: 1 hour", screen);
        var prefs = PreferenceManager.GetDefaultSharedPreferences(Host.Top);
        Assert.Equal("ERP", prefs.GetString("databaseName", null));
        Assert.Equal("field", prefs.GetString("userName", null));
        Assert.Equal("secret", prefs.GetString("userPassword", null));
        // The default passed is true, so false can only come from the tap having turned the option
        // off.
        Assert.False(prefs.GetBoolean("useMobileNetwork", true));
        Assert.Equal("3600", prefs.GetString("autorefreshInterval", null));
        Assert.True(prefs.GetBoolean("saveContacts", false));
        Assert.Equal("#", prefs.GetString("scanSuffix", null));
        Assert.Equal("20bbbbbqqq", prefs.GetString("qntBarCodes", null));

        Host.Input("type language lt");
        // The language is stored at once. The dialog that follows ends the app, and accepting it
        // gives exit code 0.
        Assert.Equal("lt", prefs.GetString("language", null));
        Host.Input("dialog OK");
        Assert.Equal(0, Host.ExitCode);
    }

    [Fact]
    public void SaveNamesTheFirstEmptyConnectionField()
    {
        Host.Launch();
        // Taps Save and returns the newest toast, which is where the validation messages appear.
        string SaveMessage() { Host.Input("tap Save"); return Host.Toasts.Last(); }

        // The fields are checked in a fixed order: server, database, username, password. Filling
        // one moves the message on to the next.
        Assert.Equal("Server is not specified.", SaveMessage());
        Host.Input("type serverName localhost");
        Assert.Equal("Database is not specified.", SaveMessage());
        Host.Input("type databaseName ERP");
        Assert.Equal("Username is not specified.", SaveMessage());
        Host.Input("type userName field");
        Assert.Equal("Password is not specified.", SaveMessage());
    }

    [Fact]
    public void SaveOfAFilledFormAsksForThePhoneAppThenTriesTheConnection()
    {
        Host.Launch();
        Host.Input("type serverName localhost");
        Host.Input("type databaseName ERP");
        Host.Input("type userName field");
        Host.Input("type userPassword secret");

        Host.Input("tap Save");
        // The first Save stops at the default phone app prompt and toasts the missing permissions.
        // Only the second Save, after accepting, goes on to connect.
        Assert.Equal("Set as your default phone app?", Host.TopDialog.Title);
        Assert.Equal("Application is missing required permissions.", Host.Toasts.Last());
        Host.Input("dialog Set as default");
        Host.Input("tap Save");

        // A toast with SQL Server's text shows that the connection was tried, while Settings stays
        // on top with no dialog left open.
        Assert.Contains("SQL Server", Host.Toasts.Last());
        Assert.IsType<Settings>(Host.Top);
        Assert.Empty(Host.Dialogs);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void SaveSyncsTheListsAgainOnlyWhenTheServerOrUserChanged()
    {
        Basics();
        // The second login gets copies of the first user's object permissions, so both users see
        // the same menu.
        Sql(@"
            insert into Logins (Name, Password) values ('second', 'other')
            insert into Employees (Id, Code, FllName, FunctionId, Active) values (8, 'second', 'Rasa Second', 1, 1)
            insert into UsrObjects (UserId, ObjectId, VwData, InsData, UpdData, DltData, VwAttachments, InsAttachments, DltAttachments)
                select 'second', ObjectId, VwData, InsData, UpdData, DltData, VwAttachments, InsAttachments, DltAttachments from UsrObjects where UserId = 'field'");
        SignIn();
        // Employee 9 is added after sign-in has synced, so only a later sync can bring it to the
        // phone.
        Sql("insert into Employees (Id, Code, FllName, FunctionId, Active) values (9, 'third', 'Mantas Third', 1, 1)");

        OpenFromMenu("Other", "Settings");
        // Saving with an unchanged server and user does not sync, so the new employee is still
        // missing.
        Host.Input("tap Save");
        OpenFromMenu("Contacts", "Employees");
        Assert.DoesNotContain("Mantas Third", Host.Screen());

        OpenFromMenu("Other", "Settings");
        Host.Input("type userName second");
        Host.Input("type userPassword other");
        // Changing the user syncs again and restarts at the tasks screen alone; the new employee
        // then appears as the second row.
        Host.Input("tap Save");
        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Assert.Single(Host.Activities));
        OpenFromMenu("Contacts", "Employees");
        Assert.Contains("#1 Mantas Third", Host.Screen());
        Assert.Empty(Host.Crashes);
    }
}
