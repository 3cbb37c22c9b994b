#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Android.Content;
using AndroidX.AppCompat.Widget;

namespace Optimum.Tests;

/// <summary>Jobs 21-23: the cached contact persons, companies and employees lists from the main menu.</summary>
public class PeopleTests : Phone
{
    void Open(string menuItem, bool saveContacts = false)
    {
        SyncedPhone.Prepare(Home);
        Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit().PutBoolean("saveContacts", saveContacts).Commit();
        Host.Launch();
        Host.Input("tap home");
        Host.Input("tap " + menuItem);
    }

    static void Search(string text)
    {
        Host.Input("tap Search");
        Host.Run(() => ((SearchView)Host.Top.OptionsMenu.All().First(i => i.ActionView is SearchView).ActionView).SetQuery(text, false));
    }

    /// <summary>The phone contact's data values (name, numbers, note...) as the contacts provider holds them.</summary>
    static List<string> PhoneContact(string note)
    {
        var data = Device.Contacts.Data.Rows;
        var contact = data.First(r => Equals(r["data1"], note))["raw_contact_id"];
        return data.Where(r => Equals(r["raw_contact_id"], contact)).Select(r => r["data1"]?.ToString()).ToList();
    }

    [Fact]
    public void ContactPersonsFilterCallSaveToThePhoneAndOpenEditAndDetail()
    {
        Open("Contact persons", saveContacts: true);

        Assert.IsType<Trd.CntPersons.SqliteBrowse>(Host.Top);
        Assert.Contains("#0 Jonas Kazlauskas | Nordic Tools | Director", Host.Screen());
        Assert.Contains("#1 Ona Petraitė | Baltic Parts | Buyer", Host.Screen());
        Search("baltic");
        Assert.Single(ListRows.List().ItemViews());
        ListRows.Tap(0, Resource.Id.btnCall);
        Assert.Equal(Intent.ActionCall, Host.Intents.Last().Intent.Action);
        Assert.Equal("tel:+37061000301", Host.Intents.Last().Intent.Data.ToString());
        Assert.Contains("Ona Petraitė", PhoneContact("CntPersonId=301"));
        Assert.Contains("+37052000301", PhoneContact("CntPersonId=301"));

        ListRows.LongPress(0);
        Host.Input("tap Edit");
        var edit = Assert.IsType<Trd.CntPersons.Edit>(Host.Top);
        Assert.Equal((Library.EditFormMode.Edit, 301), (edit.Mode, edit.Id));
        Assert.Contains("SQL Server", Host.Toasts.Last());
        Host.Input("back");
        Host.Input("tap Insert new");
        Assert.Equal(Library.EditFormMode.InsertNew, Assert.IsType<Trd.CntPersons.Edit>(Host.Top).Mode);
        Assert.Contains("\"Insert new contact person\"", Host.Screen());
        Host.Input("back");

        Host.Input("tap Ona Petraitė");
        Assert.IsType<Trd.CntPersons.Detail>(Host.Top);
        Assert.Equal(301, Host.Top.Intent.GetIntExtra("Id", 0));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void CompaniesShowFromTheCacheWhenTheServerIsAwayAndCallTheMobile()
    {
        Open("Companies");

        Assert.IsType<Trd.Companies.SqliteBrowse>(Host.Top);
        Assert.Contains("SQL Server", Host.Toasts.Last());
        Assert.Contains("#0 Baltic Parts | Main St 1, Vilnius", Host.Screen());
        Search("klaipeda");
        Assert.Contains("#0 Nordic Tools | Harbour Rd 5, Klaipeda", Host.Screen());
        Search("");
        ListRows.Tap(0, Resource.Id.call);
        Assert.Equal("tel:+37061000201", Host.Intents.Last().Intent.Data.ToString());
        Assert.Empty(Device.Contacts.Data.Rows);

        Host.Input("tap Baltic Parts");
        Assert.IsType<Trd.Companies.Detail>(Host.Top);
        Assert.Equal(201, Host.Top.Intent.GetIntExtra("Id", 0));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void EmployeesFilterCallAndOpenTheDetail()
    {
        Open("Employees", saveContacts: true);

        Assert.IsType<Org.Employees.SqliteBrowse>(Host.Top);
        Assert.Contains("Rasa Vaitkutė | Service advisor", Host.Screen());
        Search("mechanic");
        Assert.Contains("#0 Tomas Field | Mechanic", Host.Screen());
        Assert.Single(ListRows.List().ItemViews());
        ListRows.Tap(0, Resource.Id.call);
        Assert.Equal("tel:+37061000012", Host.Intents.Last().Intent.Data.ToString());
        Assert.Contains("Tomas Field", PhoneContact("EmployeeId=12"));

        Host.Input("tap Tomas Field");
        Assert.IsType<Org.Employees.Detail>(Host.Top);
        Assert.Equal(12, Host.Top.Intent.GetIntExtra("Id", 0));
        Assert.Empty(Host.Crashes);
    }
}
#endif
