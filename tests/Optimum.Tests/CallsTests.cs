#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Android.Content;
using CallType = Android.Provider.CallType;

namespace Optimum.Tests;

/// <summary>Jobs 19 and 20: the missed calls list (Mbl.MissedCalls.Browse) and the caller details (Mbl.DetailInfo).</summary>
public class CallsTests : Phone
{
    [Fact]
    public void MissedCallsShowWithCachedNamesAndCallBackTextOrOpenTheCaller()
    {
        SyncedPhone.Prepare(Home);
        var today = DateTime.Today;
        Device.CallLog.Add("+37061000013", today.AddHours(10), 0, CallType.Missed);
        Device.CallLog.Add("+37061000301", today.AddHours(9), 0, CallType.Missed);
        Device.CallLog.Add("+37046000202", today.AddHours(8), 0, CallType.Missed);
        Device.CallLog.Add("+37069999999", today.AddHours(7), 0, CallType.Missed, "Mantas");
        Device.CallLog.Add("+37068888888", today.AddHours(6), 0, CallType.Missed);
        Device.CallLog.Add("+37068888888", today.AddHours(6.5), 60, CallType.Incoming);
        Host.Launch();

        // After a call the phone service rebuilds the list from the call log and notifies; the notification opens it.
        Host.Run(Mbl.MissedCalls.Browse.RefreshMissedCalls);
        Assert.Equal("4", Settings.MissedCallsCount);
        Host.Run(() => Device.Notifications.Tap(3));

        Assert.IsType<Mbl.MissedCalls.Browse>(Host.Top);
        var screen = Host.Screen();
        Assert.Contains("#0 Rasa Vaitkutė | Service advisor", screen);
        Assert.Contains("#1 Ona Petraitė | Baltic Parts | Buyer", screen);
        Assert.Contains("#2 Nordic Tools | Harbour Rd 5, Klaipeda", screen);
        Assert.Contains("#3 Mantas", screen);
        Assert.DoesNotContain("#4", screen);

        ListRows.Tap(1, Resource.Id.Call);
        Assert.Equal(Intent.ActionCall, Host.Intents.Last().Intent.Action);
        Assert.Equal("tel:+37061000301", Host.Intents.Last().Intent.Data.ToString());
        ListRows.LongPress(3);
        Host.Input("tap Send SMS");
        Assert.Equal("sms:+37069999999", Host.Intents.Last().Intent.Data.ToString());

        foreach (var (row, detail, id) in new[] { (0, typeof(Org.Employees.Detail), 13), (1, typeof(Trd.CntPersons.Detail), 301), (2, typeof(Trd.Companies.Detail), 202) })
        {
            Host.Run(() => ListRows.List().PerformItemClick(row));
            Assert.IsType(detail, Host.Top);
            Assert.Equal(id, Host.Top.Intent.GetIntExtra("Id", 0));
            Host.Input("back");
        }
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void CallerDetailsAskTheServer()
    {
        SyncedPhone.Prepare(Home);
        Host.Launch();
        Host.Input("tap home");
        Host.Input("tap Detail info");

        Assert.IsType<Mbl.DetailInfo.DetailInfo>(Host.Top);
        Assert.Contains("TextView: No details", Host.Screen());
        Assert.Contains("SQL Server", Host.Toasts.Last());
        Assert.Empty(Host.Crashes);
    }
}
#endif
