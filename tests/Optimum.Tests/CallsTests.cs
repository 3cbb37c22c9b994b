/*
 * Drives the missed calls list and the caller details screen through the simulated device and
 * host. Call log entries and a finished call go in. The app's screens are read back as text, and
 * the intents it fires for calling, texting and opening details are checked. Both tests start from
 * SignedInWithCallers, whose synced employee, contact person and company are what the numbers
 * resolve to on screen.
 */
using Android;
using Android.Content;
using Android.Telecom;
using Android.Widget;
using CallType = Android.Provider.CallType;

namespace Optimum.Tests;

/// <summary>The missed calls list (Mbl.MissedCalls.Browse) and the caller details (Mbl.DetailInfo).</summary>
public class CallsTests : CallerPhone
{
    [Fact]
    public void MissedCallsShowWithSyncedNamesAndCallBackTextOrOpenTheCaller()
    {
        SignedInWithCallers();
        var today = DateTime.Today;
        // Entries are added newest first, from 10:00 down to 6:00 today, all missed with zero
        // duration; only the fourth carries a name of its own from the call log.
        Device.CallLog.Add("+37061000013", today.AddHours(10), 0, CallType.Missed);
        Device.CallLog.Add("+37061000301", today.AddHours(9), 0, CallType.Missed);
        Device.CallLog.Add("+37046000202", today.AddHours(8), 0, CallType.Missed);
        Device.CallLog.Add("+37069999999", today.AddHours(7), 0, CallType.Missed, "Mantas");
        Device.CallLog.Add("+37068888888", today.AddHours(6), 0, CallType.Missed);
        // This number is answered for 60 seconds at 6:30, after its 6:00 miss, so the miss no
        // longer counts: five misses minus one give the count of 4 and no row #4.
        Device.CallLog.Add("+37068888888", today.AddHours(6.5), 60, CallType.Incoming);

        // After a call the phone service rebuilds the list from the call log and notifies; the notification opens it.
        Host.Run(Mbl.MissedCalls.Browse.RefreshMissedCalls);
        // The count is kept in settings as a string.
        Assert.Equal("4", Settings.MissedCallsCount);
        Host.Run(() => Device.Notifications.Tap(Settings.Notification.MissedCallsNotificationId));

        // Tapping the notification leaves the Browse on top.
        Assert.IsType<Mbl.MissedCalls.Browse>(Host.Top);
        var screen = Host.Screen();
        Assert.Contains("#0 Rasa Vaitkute | Service advisor", screen);
        Assert.Contains("#1 Ona Petraite | Baltic Parts | Buyer", screen);
        Assert.Contains("#2 Nordic Tools | Harbour Rd 5, Klaipeda", screen);
        Assert.Contains("#3 Mantas", screen);
        Assert.DoesNotContain("#4", screen);

        // Row 3 is the number known only by its call log name; its long-click menu sends a text as
        // an sms: URI to that number.
        Host.Run(() => ListRows.List().PerformItemLongClick(3));
        Host.Input("tap Send SMS");
        Assert.Equal("sms:+37069999999", Host.Intents.Last().Intent.Data.ToString());

        // Each synced caller opens its own kind of detail: row 0 an employee, row 1 a contact
        // person and row 2 a company, each found by its Id extra.
        foreach (var (row, detail, id, name) in new[] { (0, typeof(Org.Employees.Detail), 13, "Rasa Vaitkute"), (1, typeof(Trd.CntPersons.Detail), OnaId, "Ona Petraite"), (2, typeof(Trd.Companies.Detail), 202, "Nordic Tools") })
        {
            Host.Run(() => ListRows.List().PerformItemClick(row));
            Assert.IsType(detail, Host.Top);
            Assert.Equal(id, Host.Top.Intent.GetIntExtra("Id", 0));
            Assert.Contains(name, Host.Screen());
            // Going back returns to the same Browse, so the next pass clicks the next row of the
            // same list.
            Host.Input("back");
        }
        // The call back goes last: its screen stays on top while the app is the phone app.
        Host.Run(() => ListRows.List().ItemViews()[1].FindViewById(Resource.Id.Call).PerformClick());
        // Row 1's call button fires ACTION_CALL straight away with that row's number.
        Assert.Equal(Intent.ActionCall, Host.Intents.Last().Intent.Action);
        Assert.Equal("tel:+37061000301", Host.Intents.Last().Intent.Data.ToString());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void CallerDetailsShowTheServersLastCallAndOpenTheCallerOrCallBack()
    {
        SignedInWithCallers();
        OpenFromMenu("Contacts", "Detail info");
        // Before any call, the screen shows only the empty message and no menu item is visible.
        Assert.Contains("TextView: No details.", Host.Screen());
        Assert.DoesNotContain(Host.Top.OptionsMenu.Items, x => x.IsVisible);

        // A ringing call from the contact person's number that then ends; ReportedCalls(2) comes
        // between the hang-up and the reopening.
        var call = Ring("+37061000301");
        Host.Run(() => call.SetState(CallState.Disconnected));
        ReportedCalls(2);
        OpenFromMenu("Contacts", "Detail info");

        var screen = Host.Screen();
        Assert.Contains("TextView: Ona Petraite\n", screen);
        Assert.Contains("TextView: Baltic Parts\n", screen);
        Assert.Contains("TextView: Buyer\n", screen);
        Assert.Contains("TextView: +37061000301\n", screen);
        Host.Input("tap Detail");
        Assert.IsType<Trd.CntPersons.Detail>(Host.Top);
        Assert.Equal(OnaId, Host.Top.Intent.GetIntExtra("Id", 0));
        Assert.Contains("EditText: Ona Petraite", Host.Screen());
        Host.Input("back");
        Host.Input("tap Calling");
        // Assert.Single requires exactly one ACTION_CALL among all the intents fired in the test.
        Assert.Equal("tel:+37061000301", Assert.Single(Host.Intents, x => x.Intent.Action == Intent.ActionCall).Intent.Data.ToString());
        Assert.Empty(Host.Crashes);
    }
}
