#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Optimum.Library;

namespace Optimum.Tests;

/// <summary>Lookup Browse screens: opened for a pick by their Id editor's "..." button; their Detail by a reader's detail button.</summary>
public class LookupTests : Phone
{
    const string NoServer = "establishing a connection to SQL Server";

    /// <summary>Opens a screen as the screen before it does.</summary>
    static void Open(Type screen, int? id = null)
    {
        var intent = new Intent(Application.Context, screen);
        if (id != null) intent.PutExtra("Id", id.Value);
        Host.Open(intent);
    }

    /// <summary>Taps the entry button (choice "...", detail) beside the field with this label.</summary>
    static void TapBeside(string label, Func<View, bool> button)
    {
        View v = Host.Top.ContentView.SelfAndDescendants().OfType<TextView>().First(t => t.Text == label && t is not Android.Widget.Button);
        View tap;
        while ((tap = v.SelfAndDescendants().FirstOrDefault(button)) == null) v = (View)v.Parent;
        Host.Run(() => tap.PerformClick());
    }

    static bool Choice(View v) => v is Android.Widget.Button { Text: "..." };

    [Theory]
    [InlineData(typeof(Trd.Actions.SetArticleLocation.Execute), "Prekė", typeof(Trd.Articles.Browse))]
    [InlineData(typeof(Trd.Actions.InsertNewStockReceiptVoucher.Execute), "Store", typeof(Trd.Stores.Browse))]
    [InlineData(typeof(Trd.Actions.InsertNewStockReceiptVoucher.Execute), "Stock receipt type", typeof(Trd.StcRcpTypes.Browse))]
    [InlineData(typeof(Trd.Actions.InsertNewStockExpenditureVoucher.Execute), "Stock expenditure type", typeof(Trd.StcExpTypes.Browse))]
    [InlineData(typeof(Trd.CntPersons.Edit), "Contact person function", typeof(Trd.CntPrsFunctions.Browse))]
    [InlineData(typeof(Trd.CntPersons.Edit), "Contact person group", typeof(Trd.CntPrsGroups.Browse))]
    [InlineData(typeof(Trd.Actions.InsertNewOrder.Execute), "Department", typeof(Org.Departments.Browse))]
    [InlineData(typeof(Trd.Actions.InsertNewOrder.Execute), "Project", typeof(Org.Projects.Browse))]
    [InlineData(typeof(Cnt.Trips.Edit), "Car", typeof(Cnt.Cars.Browse))]
    [InlineData(typeof(Cnt.Trips.Edit), "Fuel consumption type", typeof(Cnt.FlCnsTypes.Browse))]
    [InlineData(typeof(Cnt.Trips.Edit), "Fuel type", typeof(Cnt.FlTypes.Browse))]
    [InlineData(typeof(Grg.Actions.TransferWorkReservedArticles.Parameters), "Work", typeof(Grg.Works.Browse))]
    public void ChoiceButtonOpensTheBrowseForAPickUpToTheServer(Type screen, string label, Type browse)
    {
        SyncedPhone.Prepare(Home);
        Settings.Sqlite.Insert(new GrgTrnType { Id = 1, Name = "RD" });
        Open(screen);

        TapBeside(label, Choice);

        Assert.IsType(browse, Host.Top);
        Assert.NotNull(Host.Top.CallingActivity);
        Assert.Contains(NoServer, Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void PickedRowReturnsToTheEditorWhichLooksItUpOnTheServer()
    {
        SyncedPhone.Prepare(Home);
        Open(typeof(Cnt.Trips.Edit));
        TapBeside("Car", Choice);
        var browse = Host.Top;
        int toasts = Host.Toasts.Count;

        Host.Run(() => { browse.SetResult(Result.Ok, new Intent().PutExtra("Id", 3)); browse.Finish(); });

        Assert.IsType<Cnt.Trips.Edit>(Host.Top);
        Assert.Contains(NoServer, Assert.Single(Host.Toasts.Skip(toasts)));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ReaderDetailButtonOpensTheDetailUpToTheServer()
    {
        SyncedPhone.Prepare(Home);
        Open(typeof(Cnt.Cars.Detail), 2);
        var reader = ((FragmentActivity)Host.Top).SupportFragmentManager.Fragments.OfType<Cnt.FlTypeId.Reader>().First();
        // The value the car's detail reads from the server.
        Host.Run(() => reader.Value = IdValue.Create(4, "Diesel"));

        TapBeside("Default fuel type", v => v is ImageButton);

        Assert.IsType<Cnt.FlTypes.Detail>(Host.Top);
        Assert.Equal(4, Host.Top.Intent.GetIntExtra("Id", 0));
        Assert.Contains(NoServer, Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void JobTypeFieldsScreenOpensFromTheTaskListUpToTheServer()
    {
        SyncedPhone.Prepare(Home, "daltanix");
        // The cached task list holds one task, whose step is daltanix's "assign technician".
        Settings.Sqlite.CreateTable<Wrk.Tasks.SqliteBrowse.Wrk_Tasks_Row>();
        Settings.Sqlite.DeleteAll<Wrk.Tasks.SqliteBrowse.Wrk_Tasks_Row>();
        Settings.Sqlite.Insert(new Wrk.Tasks.SqliteBrowse.Wrk_Tasks_Row { Id = 5, Name = "Assign technician", PrcTskName = "Assign technician", PrcDescription = "Service 9", PrcName = "Service", DtTime = "2026-12-13 10:00", EmployeeId = "1", CstNamespace = "daltanix.Trd.Processes.Service.AssignTechnician", ProcedureId = 1, ProcessId = 2, PrcTaskId = 3 });
        Host.Launch();
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().First().PerformItemLongClick(0));
        int toasts = Host.Toasts.Count;

        Host.Input("tap Execute");

        Assert.IsType<daltanix.Trd.Processes.Service.AssignTechnician.Execute>(Host.Top);
        Assert.Contains(NoServer, Host.Toasts[toasts]);
        Assert.Empty(Host.Crashes);
    }
}
#endif
