#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Android.Telecom;
using Android.Widget;
using Optimum.Mbl;

namespace Optimum.Tests;

/// <summary>The app as the phone's default phone app: calls handed to its in-call service by the phone.</summary>
public class PhoneTests : Phone
{
    // Calls go over the phone network; with no data network the app's report of the caller to the server waits.
    void SyncedPhoneWithoutData()
    {
        SyncedPhone.Prepare(Home);
        Device.Network.Type = null;
    }

    static Call Ring(string number)
    {
        Call call = null;
        Host.Run(() => call = Device.Phone.Ring(number));
        return call;
    }

    [Fact]
    public void IncomingCallShowsTheCachedCallerAndAnswerAndHangUpActOnIt()
    {
        SyncedPhoneWithoutData();

        var call = Ring("+37061000301");

        Assert.IsType<CallInfo>(Host.Top);
        var screen = Host.Screen();
        Assert.Contains("Ona Petraitė", screen);
        Assert.Contains("Baltic Parts", screen);
        Assert.Equal((301, 201), (PhoneService.OngoingCall.CntPersonId, PhoneService.OngoingCall.CompanyId));
        Assert.Contains(Device.Notifications.Shown, x => x.Id == Settings.Notification.CallNotificationId);
        var buttons = Host.Top.ContentView.SelfAndDescendants().OfType<ImageView>().ToList();

        Host.Run(() => buttons[0].PerformClick());
        Assert.Equal(CallState.Active, call.State);
        Assert.False(buttons[0].IsShown);

        Host.Run(() => buttons[1].PerformClick());
        Assert.Equal(new[] { "answer", "disconnect" }, call.Requests);
        Assert.Empty(Host.Activities);
        Assert.DoesNotContain(Device.Notifications.Shown, x => x.Id == Settings.Notification.CallNotificationId);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void MissedCallsRaiseTheCountAndTheirNotification()
    {
        SyncedPhoneWithoutData();

        var count = 0;
        foreach (var number in new[] { "+37061000013", "+37046000202" })
        {
            var call = Ring(number);
            Host.Run(() => call.SetState(CallState.Disconnected));
            count++;
            Assert.True(SpinWait.SpinUntil(() => Settings.MissedCallsCount == count.ToString(), 5000));
        }

        var missed = Settings.Sqlite.Table<Mbl.MissedCalls.Browse.Mbl_MissedCalls_Row>().ToList();
        Assert.Equal(13, missed.Single(x => x.FllName == "Rasa Vaitkutė").EmployeeId);
        Assert.Equal(202, missed.Single(x => x.FllName == "Nordic Tools").CompanyId);
        Assert.True(SpinWait.SpinUntil(() => Device.Notifications.Shown.ToList().Any(x => x.Id == Settings.Notification.MissedCallsNotificationId), 5000));
    }
}
#endif
