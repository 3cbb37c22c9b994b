using Android;

namespace Optimum.Tests;

/// <summary>The car trips list (Cnt.Trips) from the main menu, its detail and its edit screen.</summary>
public class TripTests : Phone
{
    /// <summary>
    /// Two cars with their default fuel, the driver's trip to Baltic Parts today (car LKA 123, 84 km, 20 l refuelled)
    /// with a visit there at 10:00, a trade fair planned in two days, a done trip of car MBN 456 ending at 20000 km and
    /// Anna's trip; then the phone signs in and opens Trips from the menu.
    /// </summary>
    void OpenTrips()
    {
        Basics();
        Sql(@"
            insert into Employees (Id, Code, FllName, FunctionId, Active) values (8, 'anna', 'Anna Clerk', 1, 1)
            insert into FlCnsTypes (Id, Name) values (1, 'City'), (2, 'Highway')
            insert into FlTypes (Id, Name) values (1, 'Diesel'), (2, 'Petrol')
            insert into Cars (Id, RegistrationNo, Mark, DflFlCnsTypeId, DflFlTypeId) values (1, 'LKA 123', 'VW Golf', 2, 1), (2, 'MBN 456', 'Skoda Octavia', 1, 2)
            insert into Trips (StrDtTime, EndDtTime, Done, Purpose, CarId, StrRun, EndRun, FlCnsTypeId, FlTypeId, RflFlTypeId, RflQuantity, DrvEmployeeId) values
                (dateadd(hour, 8, convert(datetime, convert(date, getdate()))), dateadd(hour, 12, convert(datetime, convert(date, getdate()))), 0, 'Visit to Baltic Parts', 1, 15000, 15084, 2, 1, 1, 20, 7),
                (dateadd(day, 2, convert(datetime, convert(date, getdate()))), null, 0, 'Trade fair', null, null, null, null, null, null, null, 7),
                (dateadd(day, -3, getdate()), dateadd(day, -3, getdate()), 1, 'Delivery', 2, 19900, 20000, 1, 2, null, null, 7),
                (getdate(), null, 0, 'Bank', null, null, null, null, null, null, null, 8)
            insert into Companies (Id, Name) values (201, 'Baltic Parts')
            insert into Contacts (DtTime, CompanyId, RspEmployeeId, CntTypeId) values (dateadd(hour, 10, convert(datetime, convert(date, getdate()))), 201, 7, 1)");
        SignIn();
        Host.Input("tap home");
        Host.Input("tap Trips");
    }

    [Fact]
    public void TripsListTheDriversOpenTripsAndOneOpensWithTheVisitsMadeDuringIt()
    {
        OpenTrips();

        Assert.IsType<Cnt.Trips.SqliteBrowse>(Host.Top);
        var list = Host.Screen();
        Assert.Matches(@"#0 .* \| LKA 123 \| 84 km \| 20.00 l \| Visit to Baltic Parts\s+#1 .* \| Trade fair", list);
        Assert.DoesNotContain("#2", list);

        Host.Input("tap Visit to Baltic Parts");
        Assert.IsType<Cnt.Trips.Detail>(Host.Top);
        var general = Host.Screen();
        Assert.Contains("EditText: LKA 123", general);
        Assert.Contains("EditText: Highway", general);
        Assert.Contains("EditText: 84 (km)", general);
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AndroidX.ViewPager.Widget.PagerTabStrip>().First().SelectTab(1));
        Assert.Matches(@"#0 Baltic Parts \| .*10:00", Host.Screen());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void InsertSavesAPlannedTripAndEditingItAsDoneTakesTheCarsRunAndFuel()
    {
        OpenTrips();
        Host.Input("tap Insert new");
        Assert.Equal(Library.EditFormMode.InsertNew, Assert.IsType<Cnt.Trips.Edit>(Host.Top).Mode);
        Host.Input("tap Save");
        Assert.Equal("Field End has no value.", Host.Toasts.Last());
        // Started yesterday, the new trip comes first, in the row that showed today's trip with its run and fuel.
        ListRows.Enter("Start", Library.Tools.Format<DtTime.Editor>(DateTime.Today.AddDays(-1).AddHours(18)));
        ListRows.Enter("End", Library.Tools.Format<DtTime.Editor>(DateTime.Today.AddDays(1).AddHours(18)));
        ListRows.Enter("Done", "No");
        ListRows.Enter("Purpose", "Customer visit");
        Host.Input("tap Save");

        Assert.Equal(new object[] { false, 7 }, Sql("select Done, DrvEmployeeId from Trips where Purpose = 'Customer visit'").Single());
        var visit = ListRows.Row("Customer visit");
        Assert.Equal(0, visit);
        Assert.Matches(@"#0 [^\n]* \| Customer visit", Host.Screen());
        Assert.DoesNotMatch(@"#0 [^\n]*( km| l) \|", Host.Screen());

        ListRows.LongPress(visit);
        Host.Input("tap ( ) Edit");
        Assert.Equal(Library.EditFormMode.Edit, Assert.IsType<Cnt.Trips.Edit>(Host.Top).Mode);
        ListRows.Enter("Done", "Yes");
        ListRows.Enter("Car", "MBN 456");
        ListRows.Enter("Trip run", "120");
        Host.Input("tap Save");

        Assert.Equal(new object[] { true, 2, 20000, 20120, 1, 2 }, Sql("select Done, CarId, StrRun, EndRun, FlCnsTypeId, FlTypeId from Trips where Purpose = 'Customer visit'").Single());
        Assert.IsType<Cnt.Trips.SqliteBrowse>(Host.Top);
        Assert.DoesNotContain("Customer visit", Host.Screen());
        Assert.Empty(Host.Crashes);
    }
}
