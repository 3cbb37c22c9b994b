using Android;
using Android.Telecom;
using Android.Widget;
using Optimum.Mbl;

namespace Optimum.Tests;

/// <summary>A signed-in phone that acts as the phone app, with callers on the server.</summary>
public abstract class CallerPhone : Phone
{
    /// <summary>A signed-in phone whose lists were synced with an employee, a company and its contact person.</summary>
    protected void SignedInWithCallers()
    {
        Basics();
        Sql(@"
            insert into Functions (Id, Name) values (2, 'Service advisor')
            insert into Employees (Id, Code, FllName, FunctionId, Active, Mobile) values (13, 'rasa', 'Rasa Vaitkute', 2, 1, '+37061000013')
            insert into Cities (Id, Name) values (1, 'Klaipeda')
            insert into Companies (Id, Name, Address, CityId, Phone) values (201, 'Baltic Parts', 'Port St 1', 1, '+37046000201'), (202, 'Nordic Tools', 'Harbour Rd 5', 1, '+37046000202')
            insert into CntPrsFunctions (Id, Name) values (1, 'Buyer')
            insert into CntPersons (FrsName, LstName, CompanyId, CntPrsFunctionId, Mobile) values ('Ona', 'Petraite', 201, 1, '+37061000301')");
        SignIn();
    }

    protected int OnaId => Convert.ToInt32(Cell("select Id from CntPersons where LstName = 'Petraite'"));

    protected static Call Ring(string number)
    {
        Call call = null;
        Host.Run(() => call = Device.Phone.Ring(number));
        return call;
    }

    /// <summary>The calls the phone reported to the server (spSetCallInfo runs in the background) as "user phone company person employee", once there are count of them.</summary>
    protected List<string> ReportedCalls(int count)
    {
        List<string> rows = null;
        Assert.True(SpinWait.SpinUntil(() => (rows = Sql("select UserId, Phone, CompanyId, CntPersonId, EmployeeId from CallInfo order by Id")
            .Select(x => string.Join(" ", x.Select(v => v ?? "-"))).ToList()).Count >= count, 5000));
        return rows;
    }
}

/// <summary>The app as the phone's default phone app, calls handed to its in-call service by the phone.</summary>
public class PhoneTests : CallerPhone
{
    [Fact]
    public void IncomingCallShowsTheSyncedCallerReportsItAndAnswerAndHangUpActOnIt()
    {
        SignedInWithCallers();

        var call = Ring("+37061000301");

        Assert.IsType<CallInfo>(Host.Top);
        var screen = Host.Screen();
        Assert.Contains("Ona Petraite", screen);
        Assert.Contains("Baltic Parts", screen);
        Assert.Contains("Buyer", screen);
        Assert.Equal((OnaId, 201), (PhoneService.OngoingCall.CntPersonId.Value, PhoneService.OngoingCall.CompanyId.Value));
        Assert.Equal($"field +37061000301 201 {OnaId} -", ReportedCalls(1)[0]);
        Assert.Contains(Device.Notifications.Shown, x => x.Id == Settings.Notification.CallNotificationId);
        var buttons = Host.Top.ContentView.SelfAndDescendants().OfType<ImageView>().ToList();

        Host.Run(() => buttons[0].PerformClick());
        Assert.Equal(CallState.Active, call.State);
        Assert.False(buttons[0].IsShown);

        Host.Run(() => buttons[1].PerformClick());
        Assert.Equal(new[] { "answer", "disconnect" }, call.Requests);
        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Assert.Single(Host.Activities));
        Assert.DoesNotContain(Device.Notifications.Shown, x => x.Id == Settings.Notification.CallNotificationId);
        // With no call left the phone tells the server it is free.
        Assert.Equal("field - - - -", ReportedCalls(2)[1]);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void CallPlacedFromTheCompaniesListEndsBackOnTheList()
    {
        SignedInWithCallers();
        Host.Input("tap home");
        Host.Input("tap Companies");

        ListRows.Tap(ListRows.Row("Baltic Parts"), Resource.Id.call);
        Assert.IsType<CallInfo>(Host.Top);
        Host.Input("hangup");

        // The list resumes while the call is saved in the background.
        Assert.IsType<Trd.Companies.SqliteBrowse>(Host.Top);
        Assert.Contains("Baltic Parts", Host.Screen());
        // Each save has a connection of its own, so the two may land in either order.
        var calls = ReportedCalls(2);
        Assert.Contains("field +37046000201 201 - -", calls);
        Assert.Contains("field - - - -", calls);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void SecondCallWhileTalkingShowsOnTheCallScreenAndItsHangUpRejectsIt()
    {
        SignedInWithCallers();
        var first = Ring("+37061000301");
        Host.Input("tap ImageView#0");

        var second = Ring("+37061000013");
        Assert.Contains("Rasa Vaitkute", Host.Screen());
        Host.Input("tap ImageView#1");

        Assert.Equal(new[] { "reject" }, second.Requests);
        Assert.Equal(CallState.Active, first.State);
        Assert.Contains("Ona Petraite", Host.Screen());
        Host.Input("tap ImageView#0");
        Assert.Equal(new[] { "answer", "disconnect" }, first.Requests);
    }

    [Fact]
    public void MissedCallsRaiseTheCountAndTheirNotification()
    {
        SignedInWithCallers();

        var count = 0;
        foreach (var number in new[] { "+37061000013", "+37046000202" })
        {
            var call = Ring(number);
            Host.Run(() => call.SetState(CallState.Disconnected));
            count++;
            Assert.True(SpinWait.SpinUntil(() => Settings.MissedCallsCount == count.ToString(), 5000));
        }

        var missed = Settings.Sqlite.Table<Mbl.MissedCalls.Browse.Mbl_MissedCalls_Row>().ToList();
        Assert.Equal(13, missed.Single(x => x.FllName == "Rasa Vaitkute").EmployeeId);
        Assert.Equal(202, missed.Single(x => x.FllName == "Nordic Tools").CompanyId);
        Assert.True(SpinWait.SpinUntil(() => Device.Notifications.Shown.ToList().Any(x => x.Id == Settings.Notification.MissedCallsNotificationId), 5000));
        Assert.Contains("field +37046000202 202 - -", ReportedCalls(4));
    }
}
