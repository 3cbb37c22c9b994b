/*
 * Each test seeds server rows, signs the phone in, opens the drawer with the home button and reads
 * the rendered screen text. The first test checks which items the user's object permissions leave,
 * how they sit under collapsible headings, what count the Tasks item shows, and that tapping an
 * item opens its screen alone. The second test sets the server's customer content key and checks
 * three things: the app builds its menu with a builder from that customer's namespace, the menu
 * holds the customer's item, and the customer's item takes the place of a general one.
 */
using Android;
using Optimum.Library;

namespace Optimum.Tests;

/// <summary>The main menu in the drawer of every screen, as the user's permissions and the customer namespaces on the server make it.</summary>
public class MenuTests : Phone
{
    [Fact]
    public void DrawerListsWhatTheUserMaySeeUnderItsHeadingsWithCountsAndOpensTheTappedScreen()
    {
        Basics();
        // Clearing view rights on Mbl.Companies hides that item. The two open tasks assigned to
        // employee 7, one of them with a notification row, are what the Tasks item's "1/2" count
        // below is checked against.
        Sql(@"
            update UsrObjects set VwData = 0 where ObjectId = 'Mbl.Companies'
            insert into Companies (Id, Name) values (201, 'Baltic Parts')
            insert into CntPersons (FrsName, LstName, CompanyId, Mobile) values ('Ona', 'Petraite', 201, '+37061000301')
            insert into Procedures (Id, Code, Name, Active) values (11, 'INV', 'Invoice approval', 1)
            insert into PrcTasks (Id, Code, Name, ProcedureId, Priority) values (21, 'APR', 'Approve invoice', 11, 1)
            insert into Processes (Id, ProcedureId, Description, Status, Priority, EmployeeId) values (501, 11, 'Invoice 42', 0, 1, 7), (502, 11, 'Invoice 43', 0, 1, 7)
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Executed, Scheduled, Assigned, InsDtTime) values (1001, 501, 21, 7, 0, 0, 1, getdate()), (1002, 502, 21, 7, 0, 0, 1, getdate())
            insert into TskNotifications (TaskId) values (1002)");
        SignIn();
        Host.Screen();

        Host.Input("tap home");
        // Tapping a heading expands it, so its items appear in the numbered list right after it,
        // as the Transactions regex checks.
        Host.Input("tap Transactions");
        var drawer = Host.Screen();
        Assert.Contains("#0 Contacts", drawer);
        Assert.Contains("#1 Tasks | 1/2", drawer);
        Assert.Contains("Employees", drawer);
        Assert.DoesNotContain("Companies", drawer);
        Assert.Matches(@"#\d+ Transactions\s+#\d+ Insert new order", drawer);
        // The negative lookahead asserts that no numbered row follows the Other heading, so
        // headings the test did not tap stay collapsed.
        Assert.Matches(@"#\d+ Other(\n|$)(?!\s+#\d)", drawer);

        Host.Input("tap Contact persons");
        // Single activity means opening a menu screen leaves nothing beneath it. The screen's full
        // type name is stored as the current menu item for a later start to reopen.
        Assert.IsType<Trd.CntPersons.SqliteBrowse>(Assert.Single(Host.Activities));
        Assert.Equal(typeof(Trd.CntPersons.SqliteBrowse).FullName, Settings.CurrentMenuItem);
        Assert.Contains("Ona Petraite", Host.Screen());
        Assert.Empty(Host.Crashes);
    }

    [Theory]
    [InlineData("brirorix", typeof(brirorix.Trd.Actions.InsertNewOrder.Execute), typeof(Trd.Actions.InsertNewOrder.Execute))]
    [InlineData("dorvenia", typeof(dorvenia.Trd.Actions.TakeArticles.Execute), null)]
    [InlineData("fenvarex", typeof(fenvarex.Trd.Actions.SetArticleLocation.Execute), typeof(Trd.Actions.SetArticleLocation.Execute))]
    [InlineData("zenrania", typeof(zenrania.Trd.Actions.InsertNewOrder.Execute), typeof(Trd.Actions.InsertNewOrder.Execute))]
    [InlineData("zentevan", typeof(zentevan.Trd.Actions.CollectDocumentArticles.Parameters), typeof(Trd.Actions.CollectDocumentArticles.Parameters))]
    [InlineData("brirorix+dalnedex", typeof(dalnedex.Trd.Actions.LoadingByOrders.Parameters), typeof(brirorix.Trd.Actions.InsertNewOrder.Execute))]
    public void CustomerMenuAddsReplacesOrRemovesItsItems(string customContentKey, Type added, Type removed)
    {
        Basics();
        Sql($"update DbaSettings set CustomContentKey = '{customContentKey}'");
        SignIn();
        Host.Input("tap home");

        // A combined key such as "brirorix+dalnedex" is split on '+'. Its last part must prefix
        // the builder's type name, so the later key's builder is the one used.
        Assert.StartsWith(customContentKey.Split('+').Last(), Create.MenuBuilder().GetType().FullName);
        var items = Settings.MenuItems.Select(x => x.ActivityType).ToList();
        Assert.Contains(added, items);
        // A null removed type marks a customer that only adds an item and replaces nothing.
        if (removed != null) Assert.DoesNotContain(removed, items);
        var item = Settings.MenuItems.First(x => x.ActivityType == added);
        // The item's category heading is tapped first because collapsed headings keep their items
        // off the screen.
        Host.Input("tap " + item.Category);
        Assert.Contains(item.Title, Host.Screen());
        Assert.Empty(Host.Crashes);
    }
}
