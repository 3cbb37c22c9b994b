/*
 * Drives the task screens end to end through Host: each test seeds the server database with Sql,
 * then signs in so the phone syncs that data. It then taps and types through the task list, the
 * actions of its long-press menu, the task detail and the process detail. It checks screen text,
 * toasts, dialogs, intents and rows read back from the server. SignInWithATask must run first,
 * because Tasks, Act and Page all read whichever activity Host.Top holds at the time. Most tests
 * end by checking that Host.Crashes is empty, so an exception thrown in a UI handler fails the
 * test even when the screen looks right.
 */
using Android;
using Android.App;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Optimum.Tests;

/// <summary>The task list, the actions its long-press menu opens, and the process view.</summary>
public class TaskTests : Phone
{
    /// <summary>
    /// An invoice approval procedure (approve, then pay) open to employee 7 and Anna (8), and task 1001 of its process
    /// 501 waiting for employee 7, with Anna's note; then the phone signs in and syncs.
    /// </summary>
    void SignInWithATask(string more = "")
    {
        // Runs before the inserts below, which refer to employee 7 and function 1 without creating
        // them.
        Basics();
        // Explicit Ids let the tests name process 501 and task 1001 directly. Both employees are
        // linked to both steps, and that linking is what limits the transfer lookup later. Step 21
        // has a single route out, so executing it needs no route choice. The text in more runs
        // last, so a test can update these rows as well as add its own.
        Sql(@"
            insert into Employees (Id, Code, FllName, FunctionId, Active) values (8, 'anna', 'Anna Clerk', 1, 1)
            insert into Procedures (Id, Code, Name, Active, MnlPrcStart) values (11, 'INV', 'Invoice approval', 1, 1)
            insert into PrcTasks (Id, Code, Name, ProcedureId, DflExcDuration) values (21, 'APR', 'Approve invoice', 11, null), (22, 'PAY', 'Pay invoice', 11, 48)
            insert into PrcTskRoutes (SrcPrcTaskId, DstPrcTaskId, Name) values (21, 22, 'Approved')
            insert into PrcTskEmployees (PrcTaskId, EmployeeId) values (21, 7), (21, 8), (22, 7), (22, 8)
            insert into Processes (Id, ProcedureId, Description, Status, Priority, EmployeeId) values (501, 11, 'Invoice INV-42 from Example Ltd', 0, 1, 7)
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Assigned, InsDtTime) values (1001, 501, 21, 7, 1, getdate())
            insert into TskNotes (TaskId, EmployeeId, Notes, DtTime) values (1001, 8, 'Check the amount', getdate())
            " + more);
        // Signing in comes after all seeding, so the first sync already carries every row above,
        // including those from more.
        SignIn();
    }

    /// <summary>
    /// Takes the first ListView in the top activity's view tree, so it only gives the task list
    /// while the task list is the top screen.
    /// </summary>
    static ListView Tasks => Host.Top.ContentView.SelfAndDescendants().OfType<ListView>().First();

    /// <summary>Long-presses the task at position n and picks the action from the program's menu.</summary>
    static void Act(int n, string action)
    {
        // The long press runs inside Host.Run like other UI work. The menu it opens shows each
        // action with a '( ) ' prefix in the screen text, and the tap must match that prefix.
        Host.Run(() => Tasks.PerformItemLongClick(n));
        Host.Input("tap ( ) " + action);
    }

    /// <summary>
    /// Selects tab n, counted from zero, of the first tab strip on the top screen: on the task
    /// detail, notes are on tab 1 and attachments on tab 2.
    /// </summary>
    static void Page(int n) => Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<PagerTabStrip>().First().SelectTab(n));

    [Fact]
    public void TaskListShowsTheEmployeesOpenTasksByScheduleAndOpensOneWithItsNotes()
    {
        // Adds three tasks that employee 7 must not see among its own open ones: 1002 is
        // unassigned and scheduled thirty days out, 1003 belongs to employee 8 and 1004 is already
        // executed. The notification row on 1001 turns the Today header into (1/1), where the
        // other tests read (0/1).
        SignInWithATask(@"
            insert into Processes (Id, ProcedureId, Description, Status, Priority) values (502, 11, 'Invoice INV-43 from Acme', 0, 2), (503, 11, 'Invoice INV-44 from Acme', 0, 1)
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Assigned, Scheduled, InsDtTime, SchDtTime) values
                (1002, 502, 21, null, 0, 1, getdate(), dateadd(day, 30, getdate())),
                (1003, 503, 21, 8, 1, 0, getdate(), null)
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Assigned, Executed, InsDtTime) values (1004, 503, 22, 7, 1, 1, getdate())
            insert into TskNotifications (TaskId) values (1001)");

        // Both group headers are tapped so that the rows of both groups appear in the screen text.
        Host.Input("tap Today (1/1)");
        Host.Input("tap Later (0/1)");
        var list = Host.Screen();
        // A row joins the task number padded to eight digits, its day group, its latest note, the
        // process description, the step name and the procedure name.
        Assert.Contains("#0 Today (1/1) | 00001001 | Today | Check the amount | Invoice INV-42 from Example Ltd | Approve invoice | Invoice approval", list);
        Assert.Contains("#1 Later (0/1) | 00001002 |", list);
        // Only 1001 and 1002 reach the list, so tasks of another employee and executed tasks are
        // left out.
        Assert.Equal(2, Tasks.ItemViews().Count);
        // Process 502 has Priority 2, and its row, the second one, shows the high-priority
        // drawable.
        Assert.Equal(Resource.Drawable.priorityHigh, Tasks.ItemViews()[1].FindViewById<ImageView>(Resource.Id.imageViewPriority).ImageResource);

        // A scanned document bar code searches for its number; its prefix must be a document type.
        ZXing.Mobile.MobileBarcodeScanner.ShowToCamera(BarcodePicture("INV-1002"));
        Host.Input("tap Actions");
        Host.Input("tap Scan document");
        // GetList holds the rows the browse currently shows; the number after the document-type
        // prefix narrows them to task 1002.
        Assert.Equal(new[] { 1002 }, ((Wrk.Tasks.SqliteBrowse)Host.Top).GetList.Select(x => x.Id));
        ZXing.Mobile.MobileBarcodeScanner.ShowToCamera(BarcodePicture("42"));
        Host.Input("tap Actions");
        Host.Input("tap Scan document");
        Assert.Equal("Bar code document type is not specified.", Host.Toasts.Last());
        // The refused scan leaves the list with both rows again instead of keeping the earlier
        // filter on 1002.
        Assert.Equal(2, ((Wrk.Tasks.SqliteBrowse)Host.Top).GetList.Count());

        // Tapping a row's description opens the task's Detail screen.
        Host.Input("tap Invoice INV-42 from Example Ltd");
        Assert.Equal(typeof(Wrk.Tasks.Detail), Host.Top.GetType());
        Page(1);
        // The notes tab lists each note with its text and the code of the employee who wrote it.
        Assert.Matches(@"#0 .* \| Check the amount \| anna", Host.Screen());
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void StartedProcessIsExecutedAlongItsRouteAndTheNextTaskShows()
    {
        SignInWithATask("update Procedures set EmployeeId = 7");

        Host.Input("tap Actions");
        // The Actions menu offers the procedure as its code joined to its first step's name. Once
        // a description is entered and confirmed, the new process's first task opens at once in
        // Execute.
        Host.Input("tap INV - Approve invoice");
        ListRows.Enter("Description", "Invoice INV-45");
        Host.Input("tap OK");
        Assert.IsType<Wrk.Tasks.Execute>(Host.Top);
        var execute = Host.Screen();
        Assert.Matches(@"Process\s+- EditText: Invoice INV-45", execute);
        // The next task's deadline comes from its step's default duration (48 h), its employee from the process's.
        Assert.Contains(Library.Tools.Format<DtTime.Editor>(DateTime.Now.AddHours(48)).Split(' ')[0], execute);
        Assert.Matches(@"Employee\s+- EditText: Jonas Field", execute);
        // Duration is typed as text and stored as the decimal 1.5 checked below.
        ListRows.Enter("Duration", "1.5");
        ListRows.Enter("Notes", "Looks right");
        Host.Input("tap Save");

        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Host.Top);
        // The approval task is created before the payment task its execution spawns, so the lowest
        // task Id of the new process is the approval.
        int first = (int)Cell("select min(Id) from Tasks where ProcessId = (select Id from Processes where Description = 'Invoice INV-45')");
        Assert.Equal(new object[] { true, 1.5m, "Looks right" }, Sql($"select T1.Executed, T1.ExcDuration, T2.Notes from Tasks T1 join TskNotes T2 on T2.TaskId = T1.Id where T1.Id = {first}").Single());
        // SourceId ties the spawned task to the task whose execution created it; with only the
        // route from 21 to 22, it lands on step 22 for employee 7.
        Assert.Equal(new object[] { 22, 7 }, Sql($"select PrcTaskId, EmployeeId from Tasks where SourceId = {first}").Single());
        // The Today header now counts two tasks: the seeded 1001 and the new payment task.
        Host.Input("tap Today (1/2)");
        var list = Host.Screen();
        Assert.Contains("| Invoice INV-45 | Pay invoice | Invoice approval", list);
        // The executed approval task no longer appears in the list.
        Assert.DoesNotContain("Invoice INV-45 | Approve invoice", list);
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ExecuteWantsTheDurationAndOneOfTheRoutesAndAnAbandonedStartLeavesNoProcess()
    {
        // A second route out of step 21 means Save needs a route to be picked, unlike the previous
        // test with its single route.
        SignInWithATask(@"
            insert into PrcTasks (Id, Code, Name, ProcedureId) values (23, 'REJ', 'Return invoice', 11)
            insert into PrcTskRoutes (SrcPrcTaskId, DstPrcTaskId, Name) values (21, 23, 'Rejected')");
        Host.Input("tap Actions");
        Host.Input("tap INV - Approve invoice");
        Host.Input("tap OK");
        // The description is checked before the process is created and its task opened.
        Assert.Equal("Field Description has no value.", Host.Toasts.Last());
        ListRows.Enter("Description", "Invoice INV-45");
        Host.Input("tap OK");

        Host.Input("tap Save");
        // Save checks the duration first and the route after it, so each message appears only once
        // the earlier field is filled.
        Assert.Equal("Field Duration has no value.", Host.Toasts.Last());
        ListRows.Enter("Duration", "1");
        Host.Input("tap Save");
        Assert.Equal("No selected routes.", Host.Toasts.Last());
        // The started process already exists on the server while its first task is open.
        Assert.Equal(2, Cell("select count(*) from Processes"));
        // Backing out without saving removes that process and its task, leaving only the seeded
        // process 501 and task 1001.
        Host.Input("back");

        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Host.Top);
        Assert.Equal(501, Cell("select Id from Processes"));
        Assert.Equal(1001, Cell("select Id from Tasks"));
    }

    [Fact]
    public void SelfassignGivesTheOpenTaskToTheEmployee()
    {
        // Task 1002 has no employee, so its row shows the annotate icon in the assigned column.
        SignInWithATask(@"
            insert into Processes (Id, ProcedureId, Description, Status, Priority) values (502, 11, 'Invoice INV-43 from Acme', 0, 1)
            insert into Tasks (Id, ProcessId, PrcTaskId, InsDtTime) values (1002, 502, 21, getdate())");
        Host.Input("tap Today (0/2)");
        Assert.Equal(Resource.Drawable.annotate, Tasks.ItemViews()[1].FindViewById<ImageView>(Resource.Id.imageViewAssigned).ImageResource);

        // Self-assign asks for a note and, on Save, gives task 1002 to the signed-in employee 7
        // with the Assigned flag set.
        Act(1, "Self-assign");
        ListRows.Enter("Notes", "I take it");
        Host.Input("tap Save");

        Assert.Equal(new object[] { 7, true, "I take it" }, Sql("select T1.EmployeeId, T1.Assigned, T2.Notes from Tasks T1 join TskNotes T2 on T2.TaskId = T1.Id where T1.Id = 1002").Single());
        Assert.Contains("#1 00001002 | Today | I take it | Invoice INV-43 from Acme", Host.Screen());
        // The assigned icon on the same row switches from annotate to at_hide once the task
        // belongs to employee 7.
        Assert.Equal(Resource.Drawable.at_hide, Tasks.ItemViews()[1].FindViewById<ImageView>(Resource.Id.imageViewAssigned).ImageResource);
    }

    [Fact]
    public void TransferLooksUpOnlyTheEmployeesWhoMayDoTheTaskAndGivesItAway()
    {
        // Employee 9 is active but not linked to step 21, so the employee lookup must not offer
        // it.
        SignInWithATask("insert into Employees (Id, Code, FllName, FunctionId, Active) values (9, 'bob', 'Bob Driver', 1, 1)");
        Act(0, "Transfer");

        // Typing a code that no eligible employee has opens the employee browse with no records
        // instead of filling the field.
        ListRows.Enter("Employee", "bob");
        ListRows.Enter("Notes", "Please take over");
        Assert.IsType<Org.Employees.Browse>(Host.Top);
        Assert.Contains("No records", Host.Screen());
        // After back, the screen lists only employees 8 and 7, the ones linked to the task's step,
        // and one of them is picked by tapping.
        Host.Input("back");
        var eligible = Host.Screen();
        Assert.Matches(@"#0 Anna Clerk \| Technician\s+#1 Jonas Field \| Technician", eligible);
        Assert.DoesNotContain("Bob Driver", eligible);
        Host.Input("tap Anna Clerk");
        Host.Input("tap Save");

        // Save gives the task to employee 8, stores the note with Type 2 and adds a notification
        // row for the task.
        Assert.Equal(new object[] { 8, "Please take over", 1001 }, Sql("select T1.EmployeeId, T2.Notes, T3.TaskId from Tasks T1 join TskNotes T2 on T2.TaskId = T1.Id and T2.Type = 2 join TskNotifications T3 on T3.TaskId = T1.Id").Single());
        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Host.Top);
        // With the task now belonging to employee 8, employee 7's list is empty.
        Assert.Contains("No records", Host.Screen());
    }

    [Fact]
    public void ScheduleAsksBeforeGoingPastTheDeadlineAndMovesTheTaskLater()
    {
        // The deadline is five days out, and the user 'field' starts work at 08:30.
        SignInWithATask(@"
            update Tasks set DlnDtTime = dateadd(day, 5, getdate())
            insert into UsrOptions (UserId, OptionId, Value) values ('field', 'DflWrkStrTime', '08:30')");
        Act(0, "Schedule");

        // The time fills in with the user's work start when the date is picked.
        ListRows.Enter("Date", Library.Tools.Format<Date.Editor>(DateTime.Today.AddDays(10)), 1);
        ListRows.Enter("Duration", "2");
        // Ten days out passes the five-day deadline, so Save first asks for confirmation.
        Host.Input("tap Save");
        Assert.Equal("Scheduled time is later than deadline. Are you sure you want to save?", ((AlertDialog)Host.TopDialog).Message);
        Host.Input("dialog Yes");

        // SchDtTime is the picked date plus the work start, that is today + 10 days + 8.5 hours
        // (08:30); the duration is stored as 2.
        Assert.Equal(new object[] { true, DateTime.Today.AddDays(10).AddHours(8.5), 2m }, Sql("select Scheduled, SchDtTime, SchDuration from Tasks").Single());
        Assert.IsType<Wrk.Tasks.SqliteBrowse>(Host.Top);
        // The task moves to the Later group, which now heads the list at #0.
        Assert.Contains("#0 Later (0/1)", Host.Screen());
    }

    [Fact]
    public void AddNotesWantsTheNotesAndTheListShowsThem()
    {
        SignInWithATask();
        Act(0, "Add notes");

        Host.Input("tap Save");
        Assert.Equal("Field Notes has no value.", Host.Toasts.Last());
        ListRows.Enter("Notes", "Amount checked");
        Host.Input("tap Save");

        // The seeded note is Id 1, so the new note is Id 2, written for employee 7.
        Assert.Equal(new object[] { 7, "Amount checked" }, Sql("select EmployeeId, Notes from TskNotes where Id = 2").Single());
        Host.Input("tap Today (0/1)");
        // The list row now shows the newest note in place of the seeded one.
        Assert.Contains("| 00001001 | Today | Amount checked |", Host.Screen());
    }

    /// <summary>The user's rights on the task's attachments, and the task step's one photo slot.</summary>
    const string Receipts = @"
        insert into Objects (Id, HasAttachments, MaxAtcSize, MaxAtcDimension) values ('Tasks', 1, 1000000, 1600)
        insert into PrcTskAttachments (PrcTaskId, Name, Extension, Single, MaxDimension) values (21, 'Receipt', '.jpg', 1, 1600)
        insert into UsrObjects (UserId, ObjectId, VwData, VwAttachments, InsAttachments) values ('field', 'Tasks', 1, 1, 1)";

    [Fact]
    public void AddedPhotoIsUploadedListedWithTheTaskAndOpensDownloaded()
    {
        // Receipts grants 'field' the attachment rights and gives step 21 a single JPEG slot named
        // Receipt, which becomes the uploaded file's name.
        SignInWithATask(Receipts);
        Act(0, "Add attachments");
        // The first tile of the slot grid starts the camera through an ActionImageCapture intent,
        // which then shows up in Host.Intents.
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<GridView>().First().ItemViews()[0].PerformClick());
        var camera = Host.Intents.Last();
        Assert.Equal(Android.Provider.MediaStore.ActionImageCapture, camera.Intent.Action);
        // The intent's ExtraOutput Uri tells where the picture must be written. The test writes a
        // JPEG there and answers Ok, as a camera app would.
        var photo = AndroidX.Core.Content.FileProvider.GetFileForUri((Android.Net.Uri)camera.Intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput));
        using (var stream = File.Create(photo.AbsolutePath))
            BarcodePicture("receipt").Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, stream);
        camera.Answer(Result.Ok);
        Host.Input("tap Save");

        // The size stored on the server must equal the file's byte count, and the server copy
        // under ERP/Wrk/Tasks/1001 must match the file byte for byte.
        var size = new FileInfo(photo.AbsolutePath).Length;
        Assert.Equal(new object[] { (int)size }, Sql("select Size from Attachments where ModuleId = 'Wrk' and ObjectId = 'Tasks' and RecordId = '1001' and Name = 'Receipt.jpg'").Single());
        Assert.Equal(File.ReadAllBytes(photo.AbsolutePath), File.ReadAllBytes(Path.Combine(WebHosts.FilesFolder, "ERP/Wrk/Tasks/1001/Receipt.jpg")));
        // An empty UploadableAttachment table shows the upload queue was emptied once the file
        // reached the server.
        Assert.Empty(Settings.Sqlite.Table<Wrk.Tasks.UploadableAttachment>().ToList());
        // The single photo slot is filled, so the action is no longer offered.
        Host.Run(() => Tasks.PerformItemLongClick(0));
        Assert.DoesNotContain("Add attachments", Host.Screen());
        Host.Input("back");

        Host.Input("tap Today (0/1)");
        Host.Input("tap Invoice INV-42 from Example Ltd");
        Page(2);
        // The attachments tab shows the size in KB with one decimal. For example, 3174 bytes gives
        // 3174 / 1024 = 3.0996, shown as 3.1.
        Assert.Matches($@"#0 Receipt.jpg \| {Math.Round(size / 1024m, 1)} \(KB\) \| .* \| field", Host.Screen());
        Host.Input("tap Receipt.jpg");
        var view = Host.Intents.Last().Intent;
        Assert.Equal((Android.Content.Intent.ActionView, "image/*"), (view.Action, view.Type));
        Assert.Equal(File.ReadAllBytes(photo.AbsolutePath), File.ReadAllBytes(AndroidX.Core.Content.FileProvider.GetFileForUri(view.Data).AbsolutePath));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void AfterACancelledCameraThePickedPictureIsTheOneAdded()
    {
        SignInWithATask(Receipts);
        Act(0, "Add attachments");
        var tiles = Host.Top.ContentView.SelfAndDescendants().OfType<GridView>().First().ItemViews();
        // The camera tile is answered with cancel, so nothing is added; the second tile then picks
        // an existing picture.
        Host.Run(() => tiles[0].PerformClick());
        Host.Input("answer cancel");
        var picture = Path.Combine(Home, "picked.jpg");
        using (var stream = File.Create(picture))
            BarcodePicture("picked").Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, stream);
        Host.Run(() => tiles[1].PerformClick());
        // The picked file is answered by its path, and after Save the server copy must be this
        // picture.
        Host.Input("answer ok " + picture);
        Host.Input("tap Save");

        Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(Path.Combine(WebHosts.FilesFolder, "ERP/Wrk/Tasks/1001/Receipt.jpg")));
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ProcessOpensFromItsTaskWithAllItsTasksNotesAndAttachments()
    {
        // Adds an executed payment task 1000 of process 501 for employee 8, with its own note and
        // a server-side attachment row of 3174 bytes.
        SignInWithATask(Receipts + @"
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Assigned, Executed, InsDtTime) values (1000, 501, 22, 8, 1, 1, getdate())
            insert into TskNotes (TaskId, EmployeeId, Notes, DtTime) values (1000, 8, 'Paid in part', getdate())
            insert into Attachments (ModuleId, ObjectId, RecordId, Name, Size) values ('Wrk', 'Tasks', '1000', 'Transfer.jpg', 3174)");
        Host.Input("tap Today (0/1)");
        Host.Input("tap Invoice INV-42 from Example Ltd");

        var views = Host.Top.ContentView.SelfAndDescendants().ToList();
        // The process button is the first ImageButton after the TextView labelled Process, in
        // view-tree order.
        var process = views.Skip(views.FindIndex(v => v is TextView { Text: "Process" })).OfType<ImageButton>().First();
        Host.Run(() => process.PerformClick());

        Assert.Equal(typeof(Wrk.Processes.Detail), Host.Top.GetType());
        var general = Host.Screen();
        // The process number is padded to eight digits like task numbers, and Status 0 is shown as
        // In progress.
        Assert.Contains("EditText: 00000501", general);
        Assert.Contains("EditText: In progress", general);
        // The process notes gather every task's notes under its step's code and name.
        Assert.Matches(@"Notes\s+- EditText: PAY Pay invoice:\s+/\s+· anna: Paid in part\s+/\s+/\s+APR Approve invoice:\s+/\s+· anna: Check the amount", general);
        Page(1);
        Host.Input("tap PAY - Pay invoice");
        // Tapping a step expands it to show its attachments; the 3174 bytes show as 3.1 Kb.
        Assert.Matches(@"#0 PAY - Pay invoice\s+#1 Transfer.jpg \| 3.1 \(Kb\) \| .* \| sa", Host.Screen());
    }
}
