#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;

namespace Optimum.Tests;

/// <summary>Job 18: the car trips list (Cnt.Trips) from the main menu, its edit screen and its detail.</summary>
public class TripTests : Phone
{
    [Fact]
    public void TripsShowAndOpenTheEditScreenInItsModeAndTheDetail()
    {
        SyncedPhone.Prepare(Home);
        Host.Launch();
        Host.Input("tap home");
        Host.Input("tap Trips");

        Assert.IsType<Cnt.Trips.SqliteBrowse>(Host.Top);
        var list = Host.Screen();
        Assert.Contains("| MBN 456 | 32 km | Delivery to Nordic Tools", list);
        Assert.Contains("| LKA 123 | 84 km | 20 l | Visit to Baltic Parts", list);
        Assert.Contains("| LKA 123 | Trade fair", list);

        Host.Input("tap Insert new");
        var insert = Assert.IsType<Cnt.Trips.Edit>(Host.Top);
        Assert.Equal(Library.EditFormMode.InsertNew, insert.Mode);
        Assert.Contains("\"Insert new\"", Host.Screen());
        Host.Input("tap Save");
        Assert.Equal("Field End has no value.", Host.Toasts.Last());
        ListRows.Enter("End", DateTime.Today.AddHours(18).ToString("g"));
        ListRows.Enter("Done", "No");
        ListRows.Enter("Purpose", "Customer visit");
        Host.Input("tap Save");
        Assert.Contains("SQL Server", Host.Toasts.Last());
        Assert.Same(insert, Host.Top);

        Host.Input("back");
        ListRows.LongPress(1);
        Host.Input("tap Edit");
        var edit = Assert.IsType<Cnt.Trips.Edit>(Host.Top);
        Assert.Equal(Library.EditFormMode.Edit, edit.Mode);
        Assert.Equal(41, edit.Id);
        Assert.Contains("SQL Server", Host.Toasts.Last());

        Host.Input("back");
        Host.Input("tap Visit to Baltic Parts");
        var detail = Assert.IsType<Cnt.Trips.Detail>(Host.Top);
        Assert.Equal(41, detail.Intent.GetIntExtra("Id", 0));
        Assert.Contains("SQL Server", Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }
}
#endif
