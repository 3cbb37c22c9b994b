using Android;
using Android.Views;
using Android.Widget;

namespace Optimum.Tests;

/// <summary>The garage-job clocking list (Grg.Clocking) from the main menu.</summary>
public class ClockingTests : Phone
{
    /// <summary>
    /// Job W-1 of process 601 with three operations for employee 7: oil change scheduled today at 9:00, brake pads
    /// scheduled today at 8:00 and clocked since then, tyre change scheduled in four days; Anna (8) has a task in the
    /// job's process; the car's owner is Lina Motors. Then the phone signs in and opens Clocking from the menu.
    /// </summary>
    void OpenClocking(string more = "")
    {
        Basics();
        Sql(@"
            insert into Employees (Id, Code, FllName, FunctionId, Active) values (8, 'anna', 'Anna Advisor', 1, 1)
            insert into Procedures (Id, Code, Name) values (13, 'SRV', 'Car service'), (12, 'CALL', 'Call advisor')
            insert into PrcTasks (Id, Code, Name, ProcedureId) values (41, 'RCV', 'Receive car', 13), (31, 'CALL', 'Answer the call', 12)
            insert into PrcTskParameters (PrcTaskId, Name, Value) values (31, 'Reasons', 'Parts missing,Customer consent')
            update GrgSettings set ClnProcedureId = 12
            insert into Processes (Id, ProcedureId, Description, Status, Priority) values (601, 13, 'VW Golf LKA 123 service', 0, 1)
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Assigned, InsDtTime) values (1101, 601, 41, 8, 1, getdate())
            insert into Companies (Id, Name) values (1, 'Lina Motors')
            insert into Works (Id, No, ProcessId, CstCompanyId, RegistrationNo) values (1, 'W-1', 601, 1, 'LKA 123')
            insert into Operations (Id, Name, ColorId) values (1, 'Oil change', -1), (2, 'Brake pads', -1), (3, 'Tyre change', -1)
            insert into WrkOperations (WorkId, SequenceNo, OperationId, Duration) values (1, 10, 1, 90), (1, 20, 2, 60), (1, 30, 3, 120)
            insert into WrkOprSchedules (WorkId, SequenceNo, EmployeeId, StrDtTime) values
                (1, 10, 7, dateadd(hour, 9, convert(datetime, convert(date, getdate())))),
                (1, 20, 7, dateadd(hour, 8, convert(datetime, convert(date, getdate())))),
                (1, 30, 7, dateadd(hour, 9, dateadd(day, 4, convert(datetime, convert(date, getdate())))))
            insert into WrkOprClockings (WorkId, SequenceNo, EmployeeId, StrDtTime) values (1, 20, 7, dateadd(hour, 8, convert(datetime, convert(date, getdate()))))
            " + more);
        SignIn();
        Host.Input("tap home");
        Host.Input("tap Clocking");
    }

    static bool Enabled(int row, int button) => ListRows.Button(row, button).Enabled;

    [Fact]
    public void SchedulesShowForTodayOrAllDaysAndStartPauseAndStopClockTheOperations()
    {
        // Brake pads have a second schedule tomorrow, so stopping them asks whether they are completely done.
        OpenClocking("insert into WrkOprSchedules (WorkId, SequenceNo, EmployeeId, StrDtTime) values (1, 20, 7, dateadd(hour, 33, convert(datetime, convert(date, getdate()))))");

        Assert.IsType<Grg.Clocking>(Host.Top);
        var today = Host.Screen();
        Assert.Matches(@"#0 Today \| 8:00\WAM \| 1.00 h \| VW Golf LKA 123 service \| Brake pads", today);
        Assert.Matches(@"#1 Today \| 9:00\WAM \| 1.50 h \| VW Golf LKA 123 service \| Oil change", today);
        Assert.DoesNotContain("Tyre change", today);
        Host.Input("tap All days schedules");
        Assert.Contains("#2 ", Host.Screen());
        Assert.Contains("Tyre change", Host.Screen());
        // The running clocking can pause, stop and call; the planned operation can start only.
        Assert.Equal((false, true, true, true), (Enabled(0, Resource.Id.start), Enabled(0, Resource.Id.pause), Enabled(0, Resource.Id.stop), Enabled(0, Resource.Id.call)));
        Assert.Equal((true, false, false), (Enabled(1, Resource.Id.start), Enabled(1, Resource.Id.stop), Enabled(1, Resource.Id.call)));

        // A started operation stands by its clocking's start (now), so its row is found by its text.
        ListRows.Tap(1, Resource.Id.start);
        Assert.Equal(new object[] { 7, false }, Sql("select EmployeeId, Done from WrkOprClockings where SequenceNo = 10").Single());
        var oil = ListRows.Row("Oil change");
        Assert.Equal((false, true), (Enabled(oil, Resource.Id.start), Enabled(oil, Resource.Id.pause)));
        ListRows.Tap(oil, Resource.Id.pause);
        Assert.Equal(new object[] { true, false }, Sql("select T1.Done, T2.Done from WrkOprClockings T1 join WrkOprSchedules T2 on T2.SequenceNo = T1.SequenceNo where T1.SequenceNo = 10").Single());
        oil = ListRows.Row("Oil change");
        Assert.Equal((true, false), (Enabled(oil, Resource.Id.start), Enabled(oil, Resource.Id.pause)));

        ListRows.Tap(0, Resource.Id.stop);
        Assert.Equal("Is job VW Golf LKA 123 service operation Brake pads completely done?", ((Android.App.AlertDialog)Host.TopDialog).Message);
        // No closes the clocking and leaves both schedules open; started again (the running row), Yes closes them.
        Host.Input("dialog No");
        Assert.Equal(new object[] { true }, Sql("select Done from WrkOprClockings where SequenceNo = 20").Single());
        Assert.Equal(0, Cell("select count(*) from WrkOprSchedules where SequenceNo = 20 and Done = 1"));
        ListRows.Tap(0, Resource.Id.start);
        ListRows.Tap(ListRows.Row("Brake pads"), Resource.Id.stop);
        Host.Input("dialog Yes");
        Assert.Equal(0, Cell("select count(*) from WrkOprClockings where SequenceNo = 20 and Done = 0"));
        Assert.Equal(2, Cell("select count(*) from WrkOprSchedules where SequenceNo = 20 and Done = 1"));
        Assert.DoesNotContain("Brake pads", Host.Screen());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ARowOpensItsJobsDetail()
    {
        OpenClocking(@"
            insert into UsrObjects (UserId, ObjectId, VwData, VwAttachments) values ('field', 'Works', 1, 1)
            insert into Attachments (ModuleId, ObjectId, RecordId, Name, Size) values ('Grg', 'Works', '1', 'Estimate.pdf', 2048)
            insert into ActLog (DtTime, ObjectId, RecordId, Action, UserId) values (getdate(), 'Works', '1', 1, 'anna')");
        var toasts = Host.Toasts.Count;
        Host.Input("tap Oil change");

        Assert.IsType<Grg.Detail>(Host.Top);
        var general = Host.Screen();
        Assert.Contains("== Optimum.Grg.Detail \"Detail\"", general);
        Assert.Contains("EditText: VW Golf LKA 123 service", general);
        Assert.Contains("EditText: Lina Motors", general);
        // The work's own attachments and history, as its detail lists them.
        Host.Input("tab ATTACHMENTS");
        Assert.Contains("#0 Estimate.pdf", Host.Screen());
        Host.Input("tab HISTORY");
        Assert.Matches(@"#0 .* \| anna", Host.Screen());
        Assert.Equal(toasts, Host.Toasts.Count);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void CallStartsTheAdvisorsProcessUnderTheJobsProcess()
    {
        OpenClocking();
        ListRows.Tap(0, Resource.Id.call);

        ListRows.Enter("Reason", "Parts missing");
        ListRows.Enter("Employee", "anna");
        Host.Input("tap Save");

        Assert.Equal(new object[] { 601, 12, "Parts missing", 8, 31, 7 },
            Sql("select T1.SourceId, T1.ProcedureId, T1.Description, T1.EmployeeId, T2.PrcTaskId, T2.EmployeeId from Processes T1 join Tasks T2 on T2.ProcessId = T1.Id where T1.Id <> 601").Single());
        Assert.IsType<Grg.Clocking>(Host.Top);
        Assert.False(Enabled(0, Resource.Id.call));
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
    /// <summary>The first row (from 0) that shows the text.</summary>
    public static int Row(string text) => List().ItemViews().ToList().FindIndex(v => v.SelfAndDescendants().OfType<TextView>().Any(t => t.Text?.Contains(text) == true));

    /// <summary>Types into the editor that follows the label (its nth, from 0), as the user does; the next field's focus commits it.</summary>
    public static void Enter(string label, string text, int nth = 0) => Host.Run(() =>
    {
        var views = (Host.TopDialog?.ContentView ?? Host.Top.ContentView).SelfAndDescendants().Where(v => v.IsShown).ToList();
        var at = views.Select((v, i) => (v, i)).Where(x => x.v is TextView t && t is not EditText && t.Text == label).ElementAt(nth).i;
        var box = (EditText)views.Skip(at).First(v => v is EditText);
        box.RequestFocus();
        box.Text = text;
    });
}
