/*
 * A fixture seeds two cities, two companies with one contact person each, contact functions and
 * groups, and one extra employee. It signs the phone in, sets the saveContacts preference and
 * opens a drawer item. The tests then filter the list through the search field, open details and
 * flip their pager tabs, insert, edit and delete rows, and press call buttons. Results are checked
 * in several places: rendered screen text, server tables, the intents the app sent and the phone's
 * contacts provider rows.
 */
using Android;
using Android.Content;

namespace Optimum.Tests;

/// <summary>The contact persons, companies and employees lists from the main menu, their details and edits.</summary>
public class PeopleTests : Phone
{
    /// <summary>
    /// Two customer companies, Baltic Parts (Vilnius) and Nordic Tools (Klaipeda), with a contact person each, and a
    /// mechanic; then the phone signs in (saving called contacts to the phone when asked) and opens the menu item.
    /// </summary>
    void Open(string menuItem, bool saveContacts = false, string more = "")
    {
        // Text in more is appended to the same SQL batch, so a test can add its own rows to the
        // seeded ones.
        Basics();
        Sql(@"
            insert into Cities (Id, Name) values (1, 'Vilnius'), (2, 'Klaipeda')
            insert into Companies (Id, Code, Name, Address, CityId, Phone, Mobile, CurrencyId) values
                (201, 'BP', 'Baltic Parts', 'Main St 1', 1, '+37052000201', '+37061000201', 'EUR'),
                (202, 'NT', 'Nordic Tools', 'Harbour Rd 5', 2, null, '+37061000202', 'EUR')
            insert into CntPrsFunctions (Id, Name) values (1, 'Director'), (2, 'Buyer')
            insert into CntPrsGroups (Id, FllCode, Name) values (1, 'CST', 'Customers')
            insert into CntPersons (FrsName, LstName, CompanyId, CntPrsFunctionId, CntPrsGroupId, Phone, Mobile, EMail) values
                ('Jonas', 'Kazlauskas', 202, 1, 1, null, '+37061000301', 'jonas@example.com'),
                ('Ona', 'Petraite', 201, 2, 1, '+37052000302', '+37061000302', 'ona@example.com')
            insert into Functions (Id, Name) values (2, 'Mechanic')
            insert into Employees (Id, Code, FllName, FunctionId, Active, Phone, Mobile) values (12, 'tomas', 'Tomas Wrench', 2, 1, null, '+37061000012')
            " + more);
        SignIn();
        // Commit writes the preference at once, so the call handlers see the chosen value when a
        // call button is pressed.
        Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit().PutBoolean("saveContacts", saveContacts).Commit();
        Host.Input("tap home");
        Host.Input("tap " + menuItem);
    }

    static void Search(string text) => Host.Input("type Search " + text);

    /// <summary>The phone contact's data values (name, numbers, note...) as the contacts provider holds them.</summary>
    static List<string> PhoneContact(string note)
    {
        // A saved contact carries a note such as "CntPersonId=2". The matching data row gives the
        // raw contact id, and every data row of that raw contact is returned as its data1 text.
        // Null values stay null in the list.
        var data = Device.Contacts.Data.Rows;
        var contact = data.First(r => Equals(r["data1"], note))["raw_contact_id"];
        return data.Where(r => Equals(r["raw_contact_id"], contact)).Select(r => r["data1"]?.ToString()).ToList();
    }

    /// <summary>
    /// Tab indexes start at 0. The first PagerTabStrip under the top screen's content view is used,
    /// and the switch runs inside Host.Run.
    /// </summary>
    static void Page(int n) => Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AndroidX.ViewPager.Widget.PagerTabStrip>().First().SelectTab(n));

    [Fact]
    public void ContactPersonsFilterCallSavingTheContactToThePhoneAndOpenTheDetail()
    {
        Open("Contact persons", saveContacts: true);

        Assert.IsType<Trd.CntPersons.SqliteBrowse>(Host.Top);
        Assert.Matches(@"#0 Jonas Kazlauskas \| Nordic Tools \| Director\s+#1 Ona Petraite \| Baltic Parts \| Buyer", Host.Screen());
        // The search text matches the company name in lower case, so only the second person's row
        // stays.
        Search("baltic");
        Assert.Single(ListRows.List().ItemViews());

        Host.Input("tap Ona Petraite");
        Assert.IsType<Trd.CntPersons.Detail>(Host.Top);
        Assert.Matches(@"Full name\s+- EditText: Ona Petraite\s+(- View\s+)?- TextView: Company\s+- EditText: Baltic Parts", Host.Screen());
        Page(1);
        Assert.Contains("EditText: ona@example.com", Host.Screen());

        // The call goes last: its screen stays on top while the app is the phone app.
        Host.Input("back");
        // The row is found by its text, and the tap goes to its btnCall view rather than the row
        // itself.
        ListRows.Tap(ListRows.Row("Ona Petraite"), Resource.Id.btnCall);
        var call = Host.Intents.Last().Intent;
        // The call uses the mobile number, not the landline that is also stored.
        Assert.Equal((Intent.ActionCall, "tel:+37061000302"), (call.Action, call.Data.ToString()));
        // Ordinal sorting puts the '+' numbers first and capitals before lower case, so the
        // expected array does not depend on the provider's row order.
        Assert.Equal(new[] { "+37052000302", "+37061000302", "Baltic Parts", "CntPersonId=2", "Ona Petraite", "ona@example.com" }, PhoneContact("CntPersonId=2").Order(StringComparer.Ordinal));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ContactPersonsInsertedEditedOrDeletedAreSavedAndTheListFollowsWithTheNextSync()
    {
        Open("Contact persons");
        Host.Input("tap Insert new");
        Assert.Contains("\"Insert new contact person\"", Host.Screen());
        Host.Input("tap Save");
        // Saving an empty form reports the first required field that has no value.
        Assert.Equal("Field First name has no value.", Host.Toasts.Last());
        ListRows.Enter("First name", "Rasa");
        ListRows.Enter("Last name", "Vaitkute");
        // The company is picked from its lookup list.
        Host.Run(() =>
        {
            // Only shown views are searched. The first Button after the "Company" label is the
            // lookup that opens the companies browse, and the company picked there is returned to
            // the form.
            var views = Host.Top.ContentView.SelfAndDescendants().Where(v => v.IsShown).ToList();
            views.Skip(views.FindIndex(v => v is Android.Widget.TextView { Text: "Company" })).OfType<Android.Widget.Button>().First().PerformClick();
        });
        Assert.IsType<Trd.Companies.Browse>(Host.Top);
        Host.Input("tap Nordic Tools");
        ListRows.Enter("Contact person group", "Customers");
        Host.Input("tap Save");
        // The new row gets Id 3 after the two seeded persons. Its full name is joined from first
        // and last name, and it is saved as active.
        Assert.Equal(new object[] { "Rasa Vaitkute", 202, 1, true }, Sql("select FllName, CompanyId, CntPrsGroupId, Active from CntPersons where Id = 3").Single());
        Assert.Contains("#2 Rasa Vaitkute | Nordic Tools", Host.Screen());

        // Row 1 is the second seeded person, Id 2; row 0 below is Id 1.
        ListRows.LongPress(1);
        Host.Input("tap ( ) Edit");
        Assert.Contains("\"Edit contact person\"", Host.Screen());
        ListRows.Enter("Last name", "Petraityte");
        Host.Input("tap Save");
        Assert.Contains("#1 Ona Petraityte | Baltic Parts | Buyer", Host.Screen());

        ListRows.LongPress(0);
        Host.Input("tap ( ) Delete");
        Host.Input("dialog Yes");
        // Three rows minus the deleted one leaves two.
        Assert.Equal(2, Cell("select count(*) from CntPersons"));
        Assert.Matches(@"#0 Ona Petraityte \| Baltic Parts \| Buyer\s+#1 Rasa Vaitkute", Host.Screen());
        // ActLog gets one row per change, as (RecordId, Action) pairs in Id order. The insert of 3
        // is action 0, the edit of 2 is action 1 and the delete of 1 is action 2.
        Assert.Equal(new object[] { "3", 0, "2", 1, "1", 2 }, Sql("select RecordId, Action from ActLog where UserId = 'field' order by Id").SelectMany(r => r));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void CompaniesFilterCallAndShowTheirContactPersonsAndDebts()
    {
        // The expected debt sums both invoices, 121.00 + 100.00 = 221.00, and only the 121.00 of
        // the 60-day-old invoice counts as overdue.
        Open("Companies", more: @"
            insert into Invoices (Id, No, Date, CstCompanyId) values (1, 'INV-1', dateadd(day, -60, getdate()), 201), (2, 'INV-2', dateadd(day, -5, getdate()), 201)
            insert into InvArticles (InvoiceId, ArticleId, Quantity, ExtPrice) values (1, 1, 1, 121.00), (2, 1, 1, 100.00)
            insert into InvPayments (InvoiceId, Date, Amount) values (1, dateadd(day, -30, getdate()), 121.00), (2, dateadd(day, 25, getdate()), 100.00)");

        Assert.IsType<Trd.Companies.SqliteBrowse>(Host.Top);
        Assert.Matches(@"#0 Baltic Parts \| Main St 1, Vilnius\s+#1 Nordic Tools \| Harbour Rd 5, Klaipeda", Host.Screen());
        Search("klaipeda");
        Assert.Single(ListRows.List().ItemViews());
        // Clearing the search restores the full list before a row is tapped.
        Search("");

        Host.Input("tap Baltic Parts");
        Assert.IsType<Trd.Companies.Detail>(Host.Top);
        // Detail tab 2 lists the company's contact persons; tab 4 holds the debt fields.
        Page(2);
        Assert.Contains("#0 Ona Petraite | Baltic Parts | Buyer", Host.Screen());
        Page(4);
        var debt = Host.Screen();
        Assert.Matches(@"Debt\s+- EditText: \(D\) 221.00 \(EUR\)\s+(- View\s+)?- TextView: Customer overdue\s+- EditText: \(D\) 121.00 \(EUR\)", debt);
        Assert.Contains("Supplier debt\n        - EditText: 0.00 (EUR)", debt);

        Host.Input("back");
        // saveContacts is false here, so the call leaves the contacts provider empty, as checked
        // next.
        ListRows.Tap(0, Resource.Id.call);
        Assert.Equal("tel:+37061000201", Host.Intents.Last().Intent.Data.ToString());
        Assert.Empty(Device.Contacts.Data.Rows);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void EmployeesFilterCallSavingTheContactToThePhoneAndOpenTheDetail()
    {
        Open("Employees", saveContacts: true);

        Assert.IsType<Org.Employees.SqliteBrowse>(Host.Top);
        // The first row is the employee the Basics rows create; the second is the seeded mechanic,
        // matched by function name in the search.
        Assert.Matches(@"#0 Jonas Field \| Technician\s+#1 Tomas Wrench \| Mechanic", Host.Screen());
        Search("mechanic");
        Assert.Single(ListRows.List().ItemViews());

        Host.Input("tap Tomas Wrench");
        Assert.IsType<Org.Employees.Detail>(Host.Top);
        Assert.Contains("EditText: tomas", Host.Screen());
        Assert.Contains("EditText: Mechanic", Host.Screen());

        Host.Input("back");
        ListRows.Tap(ListRows.Row("Tomas Wrench"), Resource.Id.call);
        Assert.Equal("tel:+37061000012", Host.Intents.Last().Intent.Data.ToString());
        // Employees are saved with an "EmployeeId=" note, the way contact persons get
        // "CntPersonId=".
        Assert.Contains("Tomas Wrench", PhoneContact("EmployeeId=12"));
        Assert.Empty(Host.Crashes);
    }
}
