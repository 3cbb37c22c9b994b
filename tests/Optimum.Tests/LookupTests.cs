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
        View v = Host.Top.ContentView.SelfAndDescendants().OfType<TextView>().First(t => t.Text == label && t is not Android.Widget.Button);
        View tap;
        while ((tap = v.SelfAndDescendants().FirstOrDefault(x => x is Android.Widget.Button b && (button == null || b.Text == button))) == null) v = (View)v.Parent;
        Host.Run(() => tap.PerformClick());
    }

    static void Search(string text)
    {
        Host.Input("tap Search");
        Host.Run(() => ((AndroidX.AppCompat.Widget.SearchView)Host.Top.OptionsMenu.All().First(i => i.ActionView is AndroidX.AppCompat.Widget.SearchView).ActionView).SetQuery(text, false));
    }

    [Theory]
    [InlineData("Articles", "Set article location", "", "Prekė", "", "juice", "Apple juice 1 l", "Measure: pcs")]
    [InlineData("Transactions", "Insert new stock receipt voucher", "", "Store", "", "van", "VAN", "Name: Van store")]
    [InlineData("Transactions", "Insert new stock receipt voucher", "", "Stock receipt type", "insert into StcRcpTypes (Id, FllCode, Name) values (1, 'PUR', 'Purchase'), (2, 'PRD', 'Production')", "prod", "Production", "Full code: PRD")]
    [InlineData("Transactions", "Insert new stock expenditure voucher", "", "Stock expenditure type", "insert into StcExpTypes (Id, FllCode, Name) values (1, 'SCR', 'Scrap'), (2, 'SMP', 'Samples')", "sampl", "Samples", "Full code: SMP")]
    [InlineData("Transactions", "Insert new order", "", "Department", "insert into Departments (Id, FllCode, Name) values (2, 'SLS', 'Sales')", "sales", "Sales", "Full code: SLS")]
    [InlineData("Transactions", "Insert new order", "", "Project", "insert into Projects (Id, FllCode, Name) values (1, 'WH', 'Warehouse'), (2, 'SH', 'Shop')", "shop", "Shop", "Full code: SH")]
    [InlineData("Contacts", "Contact persons", "Insert new", "Contact person function", "insert into CntPrsFunctions (Id, Name) values (1, 'Buyer'), (2, 'Director')", "dir", "Director", "Name: Director")]
    [InlineData("Contacts", "Contact persons", "Insert new", "Contact person group", "insert into CntPrsGroups (Id, FllCode, Name) values (1, 'A', 'Key clients'), (2, 'B', 'Others')", "other", "Others", "Full code: B")]
    [InlineData("Contacts", "Trips", "Insert new", "Car", Cars, "xyz", "XYZ789", "Mark: Ford")]
    [InlineData("Contacts", "Trips", "Insert new", "Fuel consumption type", Cars, "high", "Highway", "Name: Highway")]
    [InlineData("Contacts", "Trips", "Insert new", "Fuel type", Cars, "pet", "Petrol", "Name: Petrol")]
    [InlineData("Articles", "Transfer reserved articles to work", "", "Work", Works, "xyz", "Repair of XYZ789", "Customer company: Example Ltd")]
    public void BrowseListsTheServersRowsItsSearchNarrowsThemAndThePickReturnsWithItsDetail(string group, string title, string open, string label, string rows, string search, string picked, string detail)
    {
        SignInWithArticles(rows);
        OpenFromMenu(group, title);
        if (open != "") Host.Input("tap " + open);

        TapBeside(label, "...");
        Search("");
        Assert.Equal(2, Items().Count);
        Search(search);
        Assert.Single(Items());
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First().PerformItemClick(0));
        Assert.Equal(picked, Field(label).Text);
        TapBeside(label, "?");

        Assert.Contains(detail, Fields());
        Assert.Empty(Host.Crashes);
    }

    /// <summary>The screen's fields as "label: text".</summary>
    static List<string> Fields()
    {
        string label = null;
        var fields = new List<string>();
        foreach (var v in Host.Top.ContentView.SelfAndDescendants().OfType<TextView>())
            if (v is EditText e) fields.Add(label + ": " + e.Text);
            else if (v is not Android.Widget.Button) label = v.Text;
        return fields;
    }

    const string Cars = @"
        insert into FlCnsTypes (Id, Name) values (1, 'City'), (2, 'Highway')
        insert into FlTypes (Id, Name) values (1, 'Diesel'), (2, 'Petrol')
        insert into Cars (Id, RegistrationNo, Mark, DflFlCnsTypeId, DflFlTypeId) values (1, 'ABC123', 'Volvo', 1, 1), (2, 'XYZ789', 'Ford', 2, 2)";

    const string Works = @"
        insert into Procedures (Id, Code, Name) values (11, 'RPR', 'Repair')
        insert into Processes (Id, ProcedureId, Description, Status) values (501, 11, 'Repair of ABC123', 0), (502, 11, 'Repair of XYZ789', 0)
        insert into Works (No, ProcessId, CstCompanyId, RegistrationNo) values ('3101', 501, 1, 'ABC123'), ('3102', 502, 1, 'XYZ789')";
}
