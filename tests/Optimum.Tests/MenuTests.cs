#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Optimum.Library;

namespace Optimum.Tests;

/// <summary>The main menu in the drawer of every screen, as a synced phone's cache and the customer namespaces make it.</summary>
public class MenuTests : Phone
{
    [Fact]
    public void DrawerListsWhatTheUserMaySeeUnderItsHeadingsAndOpensTheTappedScreen()
    {
        SyncedPhone.Prepare(Home);
        Settings.Sqlite.Execute("update UsrObject set VwData = 0 where ObjectId = ?", "Mbl.Companies");
        Settings.TasksCounts = "2/5";
        Settings.ClockingsCount = "3";
        Settings.MissedCallsCount = "1";
        Settings.CurrentMenuItem = typeof(Org.Employees.SqliteBrowse).FullName;
        Host.Launch();

        Host.Input("tap home");
        Host.Input("tap Transactions");
        var drawer = Host.Screen();
        Assert.Contains("#0 Contacts", drawer);
        Assert.Contains("#1 Tasks | 2/5", drawer);
        Assert.Contains("#2 Clocking | 3", drawer);
        Assert.Contains("Missed calls | 1", drawer);
        Assert.Contains("Employees", drawer);
        Assert.DoesNotContain("Companies", drawer);
        Assert.Contains("Insert new stock transfer voucher", drawer);
        Assert.Matches(@"#\d+ Other\s*$", drawer);

        Host.Input("tap Contact persons");
        Assert.IsType<Trd.CntPersons.SqliteBrowse>(Assert.Single(Host.Activities));
        Assert.Equal(typeof(Trd.CntPersons.SqliteBrowse).FullName, Settings.CurrentMenuItem);
        Assert.Contains("Ona Petraitė", Host.Screen());
        Assert.Empty(Host.Crashes);
    }

    [Theory]
    [InlineData("brirorix", typeof(brirorix.Trd.Actions.InsertNewOrder.Execute), typeof(Trd.Actions.InsertNewOrder.Execute))]
    [InlineData("dorvenia", typeof(dorvenia.Trd.Actions.TakeArticles.Execute), null)]
    [InlineData("fenvarex", typeof(fenvarex.Trd.Actions.SetArticleLocation.Execute), typeof(Trd.Actions.SetArticleLocation.Execute))]
    [InlineData("zenrania", typeof(zenrania.Trd.Actions.InsertNewOrder.Execute), typeof(Trd.Actions.InsertNewOrder.Execute))]
    [InlineData("zentevan", typeof(zentevan.Trd.Actions.CollectDocumentArticles.Parameters), typeof(Trd.Actions.CollectDocumentArticles.Parameters))]
    [InlineData("dalnedex", typeof(dalnedex.Trd.Actions.LoadingByOrders.Parameters), null)]
    public void CustomerMenuAddsReplacesOrRemovesItsItems(string customNamespace, Type added, Type removed)
    {
        SyncedPhone.Prepare(Home, customNamespace);
        Settings.CurrentMenuItem = typeof(Org.Employees.SqliteBrowse).FullName;
        Host.Launch();
        Host.Input("tap home");

        Assert.StartsWith(customNamespace, Create.MenuBuilder().GetType().FullName);
        var items = Settings.MenuItems.Select(x => x.ActivityType).ToList();
        Assert.Contains(added, items);
        if (removed != null) Assert.DoesNotContain(removed, items);
        var item = Settings.MenuItems.First(x => x.ActivityType == added);
        Host.Input("tap " + item.Category);
        Assert.Contains(item.Title, Host.Screen());
        Assert.Empty(Host.Crashes);
    }
}
#endif
