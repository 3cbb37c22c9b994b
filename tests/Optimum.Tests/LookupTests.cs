/*
 * Tests the lookup path from an Id editor to its Browse and back, and from the editor to the
 * chosen row's Detail. TapBeside and Search drive the screen, while Items, Field and SelectTab
 * come from the ArticlePhone base. Fields turns a detail screen into "label: text" strings for
 * comparison. The theory runs one flow over many editors. Each case leaves exactly two rows: an
 * empty search lists both, the search text leaves one, and the picked row's detail must show the
 * expected field.
 */
using Android;
using Android.Views;
using Android.Widget;

namespace Optimum.Tests;

/// <summary>
/// Lookups: an Id editor's "..." opens its Browse of the server's rows, the search narrows them, a tapped row returns to
/// the editor; the editor's "?" opens the chosen row's Detail with its pages.
/// </summary>
public class LookupTests : ArticlePhone
{
    /// <summary>Taps the button beside the field with this label: "...", "?" or the reader's detail button.</summary>
    static void TapBeside(string label, string button = null)
    {
        // The label must be a TextView but not a Button, since Button is itself a TextView.
        View v = Host.Top.ContentView.SelfAndDescendants().OfType<TextView>().First(t => t.Text == label && t is not Android.Widget.Button);
        View tap;
        while ((tap = v.SelfAndDescendants().FirstOrDefault(x => button == null ? x is ImageButton : x is Android.Widget.Button b && b.Text == button)) == null) v = (View)v.Parent;
        Host.Run(() => tap.PerformClick());
    }

    static void Search(string text)
    {
        Host.Input("tap Search");
        // SetQuery with submit false: the typed query alone narrows the list.
        Host.Run(() => ((AndroidX.AppCompat.Widget.SearchView)Host.Top.OptionsMenu.All().First(i => i.ActionView is AndroidX.AppCompat.Widget.SearchView).ActionView).SetQuery(text, false));
    }

    /// <summary>
    /// Each case gives the menu group and job, an optional button that opens the editing screen,
    /// the field label, extra seed rows, the search text, the text the pick leaves in the field,
    /// and one expected detail field. The second case searches for brackets, an asterisk and a
    /// percent sign, which must match as plain text.
    /// </summary>
    [Theory]
    [InlineData("Articles", "Set article location", "", "Prekė", "", "juice", "Apple juice 1 l", "Measure: pcs")]
    [InlineData("Articles", "Set article location", "", "Prekė", "update Articles set FllName = 'Water [1*6] 50%' where Id = 101", "[1*6] 50%", "Water [1*6] 50%", "Measure: pcs")]
    [InlineData("Transactions", "Insert new stock receipt voucher", "", "Store", "", "van", "VAN", "Name: Van store")]
    [InlineData("Transactions", "Insert new stock receipt voucher", "", "Stock receipt type", "insert into StcRcpTypes (Id, FllCode, Name) values (1, 'PUR', 'Purchase'), (2, 'PRD', 'Production')", "prod", "Production", "Full code: PRD")]
    [InlineData("Transactions", "Insert new stock expenditure voucher", "", "Stock expenditure type", "insert into StcExpTypes (Id, FllCode, Name) values (1, 'SCR', 'Scrap'), (2, 'SMP', 'Samples')", "sampl", "Samples", "Full code: SMP")]
    [InlineData("Transactions", "Insert new order", "", "Department", "insert into Departments (Id, FllCode, Name) values (2, 'SLS', 'Sales')", "sales", "Sales", "Full code: SLS")]
    [InlineData("Transactions", "Insert new order", "", "Project", "insert into Projects (Id, FllCode, Name) values (1, 'WH', 'Warehouse'), (2, 'SH', 'Shop')", "shop", "Shop", "Full code: SH")]
    [InlineData("Contacts", "Contact persons", "Insert new", "Contact person function", "insert into CntPrsFunctions (Id, Name) values (1, 'Buyer'), (2, 'Director')", "dir", "Director", "Name: Director")]
    [InlineData("Contacts", "Contact persons", "Insert new", "Contact person group", "insert into CntPrsGroups (Id, FllCode, Name) values (1, 'A', 'Key clients'), (2, 'B', 'Others')", "other", "Others", "Name: Others")]
    [InlineData("Contacts", "Trips", "Insert new", "Car", Cars, "xyz", "XYZ789", "Mark: Ford")]
    [InlineData("Contacts", "Trips", "Insert new", "Fuel consumption type", Cars, "high", "Highway", "Name: Highway")]
    [InlineData("Contacts", "Trips", "Insert new", "Fuel type", Cars, "pet", "Petrol", "Name: Petrol")]
    [InlineData("Articles", "Transfer reserved articles to work", "", "Work", Works, "xyz", "Repair of XYZ789", "Customer company: Example Ltd")]
    public void BrowseListsTheServersRowsItsSearchNarrowsThemAndThePickReturnsWithItsDetail(string group, string title, string open, string label, string rows, string search, string picked, string detail)
    {
        SignInWithArticles(rows);
        OpenFromMenu(group, title);
        // Some jobs open on a list, and Insert new brings up the editor.
        if (open != "") Host.Input("tap " + open);

        TapBeside(label, "...");
        // An empty query lists every row, two in each case.
        Search("");
        Assert.Equal(2, Items().Count);
        Search(search);
        Assert.Single(Items());
        // The one remaining row is picked, which closes the Browse back to the editor.
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First().PerformItemClick(0));
        Assert.Equal(picked, Field(label).Text);
        // The "?" beside the field opens the Detail of the row just picked.
        TapBeside(label, "?");

        Assert.Contains(detail, Fields());
        Assert.Empty(Host.Crashes);
    }

    /// <summary>The screen's fields as "label: text".</summary>
    static List<string> Fields()
    {
        // Walks every TextView in tree order without checking visibility. A plain TextView sets
        // the current label, each EditText adds "label: text", and buttons are skipped. An
        // EditText before any label gets a null label and comes out as ": text".
        string label = null;
        var fields = new List<string>();
        foreach (var v in Host.Top.ContentView.SelfAndDescendants().OfType<TextView>())
            if (v is EditText e) fields.Add(label + ": " + e.Text);
            else if (v is not Android.Widget.Button) label = v.Text;
        return fields;
    }

    [Fact]
    public void ReaderDetailButtonOpensTheDetailOfTheRowItShows()
    {
        // Department 1 gets an address in Vilnius, and store 1 is tied to it.
        SignInWithArticles(@"
            insert into Countries (Id, Name) values (1, 'Lithuania')
            insert into Cities (Id, Name, CountryId) values (1, 'Vilnius', 1)
            update Departments set Address = 'Main st 1', PstCode = 'LT-01100', CityId = 1 where Id = 1
            update Stores set DepartmentId = 1 where Id = 1");
        OpenFromMenu("Transactions", "Insert new stock receipt voucher");
        // Opens the store's Detail; its third tab holds the department reader.
        TapBeside("Store", "?");

        SelectTab(2);
        // With no button text, the ImageButton beside Department is tapped: the reader's detail
        // button.
        TapBeside("Department");

        Assert.IsType<Org.Departments.Detail>(Host.Top);
        Assert.Equal(new[] { "Full code: SRV", "Name: Service", "Active: Yes" }, Fields().Take(3));
        SelectTab(1);
        // Fields also covers views not shown, so the first page's three fields come first and the
        // address page's follow them.
        Assert.Equal(new[] { "Address: Main st 1", "Postal code: LT-01100", "City: Vilnius" }, Fields().Skip(3).Take(3));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void JobTypeOfAServiceTaskIsPickedFromTheServersJobTypes()
    {
        Basics();
        // The customer key and the task type's CstNamespace send the task to a custom screen that
        // has the job category field.
        Sql(@"
            update DbaSettings set CustomContentKey = 'daltanix'
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Example Ltd')
            insert into Projects (Id, FllCode, Name, Address) values (1, 'P1', 'Office', 'Main st 1')
            insert into JobTypes (Id, Name) values (1, 'Installation'), (2, 'Repair')
            insert into Procedures (Id, Code, Name) values (11, 'SRV', 'Service')
            insert into PrcTasks (Id, Code, Name, ProcedureId, CstNamespace) values (21, 'ASG', 'Assign technician', 11, 'daltanix.Trd.Processes.Service.AssignTechnician')
            insert into Processes (Id, ProcedureId, Description, Status, EmployeeId, ProjectId) values (501, 11, 'Service 9', 0, 7, 1)
            insert into Services (ProcessId, CompanyId, PrbDescription) values (501, 1, 'Heating is down')
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Assigned, InsDtTime) values (1001, 501, 21, 7, 1, getdate())");
        SignIn();
        // The Today tab holds this one task, none done yet.
        Host.Input("tap Today (0/1)");
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First().PerformItemLongClick(0));
        Host.Input("tap Execute");

        TapBeside("Darbų kategorija", "...");
        // The Browse lists both job types from the server, in this order.
        Assert.Equal(new[] { "Installation", "Repair" }, Items());
        Host.Input("tap Repair");

        Assert.Equal("Repair", Field("Darbų kategorija").Text);
        TapBeside("Darbų kategorija", "?");
        Assert.Equal(new[] { "Name: Repair", "Active: Yes" }, Fields());
        Assert.Empty(Host.Crashes);
    }

    /// <summary>
    /// Two of each kind, so the Browse shows two before the search. Car 2 defaults to consumption
    /// type 2 and fuel type 2.
    /// </summary>
    const string Cars = @"
        insert into FlCnsTypes (Id, Name) values (1, 'City'), (2, 'Highway')
        insert into FlTypes (Id, Name) values (1, 'Diesel'), (2, 'Petrol')
        insert into Cars (Id, RegistrationNo, Mark, DflFlCnsTypeId, DflFlTypeId) values (1, 'ABC123', 'Volvo', 1, 1), (2, 'XYZ789', 'Ford', 2, 2)";

    /// <summary>
    /// Two works on two processes for company 1. The search for xyz leaves the second, shown by its
    /// process description.
    /// </summary>
    const string Works = @"
        insert into Procedures (Id, Code, Name) values (11, 'RPR', 'Repair')
        insert into Processes (Id, ProcedureId, Description, Status) values (501, 11, 'Repair of ABC123', 0), (502, 11, 'Repair of XYZ789', 0)
        insert into Works (No, ProcessId, CstCompanyId, RegistrationNo) values ('3101', 501, 1, 'ABC123'), ('3102', 502, 1, 'XYZ789')";
}
