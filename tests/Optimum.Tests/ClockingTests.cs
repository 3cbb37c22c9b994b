#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Android.Views;
using Android.Widget;

namespace Optimum.Tests;

/// <summary>Job 17: the garage-job clocking list (Grg.Clocking) from the main menu.</summary>
public class ClockingTests : Phone
{
    [Fact]
    public void SchedulesShowForTodayOrAllDaysAndTheRowButtonsReachTheServer()
    {
        SyncedPhone.Prepare(Home);
        Host.Launch();
        Host.Input("tap home");
        Host.Input("tap Clocking");

        Assert.IsType<Grg.Clocking>(Host.Top);
        var today = Host.Screen();
        Assert.Matches(@"#0 Today \| 9:00\WAM \| 1.50 h \| VW Golf LKA 123 service \| Oil change", today);
        Assert.Contains("Brake pads", today);
        Assert.DoesNotContain("Tyre change", today);
        Host.Input("tap All days schedules");
        Assert.Contains("Tyre change", Host.Screen());
        Assert.Equal(3, ListRows.List().ItemViews().Count);

        // The planned operation can start only; the running clocking can pause, stop and call.
        Assert.False(ListRows.Button(0, Resource.Id.stop).Enabled);
        Assert.False(ListRows.Button(1, Resource.Id.start).Enabled);
        foreach (var (row, button) in new[] { (0, Resource.Id.start), (1, Resource.Id.pause), (1, Resource.Id.stop), (1, Resource.Id.call) })
        {
            int toasts = Host.Toasts.Count;
            ListRows.Tap(row, button);
            Assert.Contains("SQL Server", Host.Toasts.Skip(toasts).First());
        }
        Assert.IsType<Grg.Clocking>(Host.Top);
        Assert.Empty(Host.Dialogs);
        Assert.Empty(Host.Crashes);
    }
}

/// <summary>The rows of the list on the screen, and the buttons in them.</summary>
static class ListRows
{
    public static ListView List() => Host.Top.ContentView.SelfAndDescendants().OfType<ListView>().First(v => v is not ExpandableListView);
    public static View Button(int row, int id) => List().ItemViews()[row].FindViewById(id);
    public static void Tap(int row, int id) => Host.Run(() => Button(row, id).PerformClick());
    public static void LongPress(int row) => Host.Run(() => List().PerformItemLongClick(row));

    /// <summary>Types into the editor that follows the label, as the user does; the next field's focus commits it.</summary>
    public static void Enter(string label, string text) => Host.Run(() =>
    {
        var views = (Host.TopDialog?.ContentView ?? Host.Top.ContentView).SelfAndDescendants().Where(v => v.IsShown).ToList();
        var box = (EditText)views.Skip(views.FindIndex(v => v is TextView t && t is not EditText && t.Text == label)).First(v => v is EditText);
        box.RequestFocus();
        box.Text = text;
    });
}
#endif
