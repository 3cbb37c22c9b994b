/*
 * Runs the phone app through workflow steps from start to finish. Each test seeds a procedure, its
 * steps and a task with Sql, signs in, opens today's tasks, taps a row's execute button and saves.
 * It then checks the rows written, the task that follows, any toast or dialog, and the files that
 * the SMS and mail folders gained. Task builds the common two-step procedure, and Transfer and
 * Service build on it. EshopOrder seeds its own. Texts() and Mails() are read before and after a
 * save so that Except leaves only what that save sent.
 */
using Android;
using Android.Views;
using Android.Widget;
using Optimum.Wrk.Tasks;

namespace Optimum.Tests;

/// <summary>
/// Workflow steps: each opens from the task list for a synced task whose process step names the step's
/// namespace, loads its data from the server, and Save runs the base task execution with the step's own procedure; the
/// process moves on, refusals show as the program's message, and texts and mails reach the gateway and SMTP stand-ins.
/// </summary>
public class WorkflowTests : Phone
{
    /// <summary>Procedure 11 whose first step 21 (task 1001 of process 501, assigned to employee 7) has the
    /// step's namespace and routes to step 22; signs in and opens today's tasks.</summary>
    void Task(string step, string procedureNamespace = null, string customer = null, string rows = "", string next = null)
    {
        // Basics runs before the seed because the script only updates DbaSettings, Departments and
        // Processes' employee 7 without inserting those rows, so it depends on what Basics has
        // laid down.
        Basics();
        // Optional arguments are spliced in as SQL literals: null becomes the keyword null and any
        // other value is quoted, so step "X" gives 'X'. rows is appended last, so callers can add
        // inserts or override earlier values with updates. identity_insert gives process 501 and
        // task 1001 the fixed ids that the tests and Execute look up.
        Sql($@"
            update DbaSettings set CustomContentKey = {(customer == null ? "null" : $"'{customer}'")}
            insert into Procedures (Id, Code, Name, CstNamespace) values (11, 'PRC', 'Procedure', {(procedureNamespace == null ? "null" : $"'{procedureNamespace}'")})
            insert into PrcTasks (Id, Code, Name, ProcedureId, CstNamespace) values (21, 'STEP', 'Step', 11, '{step}'), (22, 'NEXT', 'Next step', 11, {(next == null ? "null" : $"'{next}'")})
            insert into PrcTskRoutes (SrcPrcTaskId, DstPrcTaskId) values (21, 22)
            insert into PrcTskEmployees (PrcTaskId, EmployeeId) values (21, 7), (22, 7)
            set identity_insert Processes on
            insert into Processes (Id, ProcedureId, Description, Status, Priority, EmployeeId) values (501, 11, 'Order 42', 0, 1, 7)
            set identity_insert Tasks on
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Executed, Scheduled, Assigned, InsDtTime) values (1001, 501, 21, 7, 0, 0, 1, getdate())
            " + rows);
        SignIn();
        Host.Input("tap Today (0/1)");
    }

    /// <summary>Taps the execute button of the task's row on the task list.</summary>
    static void Execute(int taskId = 1001)
    {
        // The list shows task ids as eight-digit zero-padded text, so 1001 is found as "00001001".
        // The loop climbs from that text to the ListView's direct child, so the button search
        // stays inside that one row.
        var view = Host.Find(taskId.ToString("00000000"));
        while (view.Parent is not ListView) view = (View)view.Parent;
        // FindViewById on the row view picks that row's own execute button, not the first one on
        // the screen. The click goes through Host.Run, as the clicks in Press and Page do.
        Host.Run(() => view.FindViewById(Resource.Id.imageButtonExecute).PerformClick());
    }

    /// <summary>The texts the SMS gateway has taken so far.</summary>
    static List<string> Texts() => Directory.GetFiles(WebHosts.SmsFolder).Select(File.ReadAllText).ToList();

    /// <summary>The texts the activity shows, in order.</summary>
    static string Texts(Android.App.Activity activity) =>
        string.Join(" | ", activity.ContentView.SelfAndDescendants().Where(x => x.IsShown).OfType<TextView>().Select(x => x.Text).Where(x => !string.IsNullOrEmpty(x)));

    /// <summary>Taps the button that follows the label (a reader's detail button).</summary>
    static void Press(string label)
    {
        // Only shown views are kept, in tree order, so hidden pager pages and collapsed views
        // cannot match the label or the button.
        var views = Host.Top.ContentView.SelfAndDescendants().Where(x => x.IsShown).ToList();
        // The label must be a plain TextView, not an EditText holding the same text. The button is
        // the first Button or ImageButton at or after the label. If the label is missing,
        // FindIndex gives -1, Skip(-1) skips nothing and the search starts from the top. First
        // throws if no button follows.
        var button = views.Skip(views.FindIndex(x => x is TextView t && t is not EditText && t.Text == label)).First(x => x is Button or ImageButton);
        Host.Run(() => button.PerformClick());
    }

    /// <summary>The mails the SMTP server has taken so far.</summary>
    static List<string> Mails() => Directory.GetFiles(WebHosts.MailFolder).Select(File.ReadAllText).ToList();

    /// <summary>Turns the screen's pager to page n, as the user swipes; the page loads its data when shown.</summary>
    static void Page(int n) => Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AndroidX.ViewPager.Widget.ViewPager>().First().CurrentItem = n);

    /// <summary>
    /// The garage step fills its SMS template from the work and the department, and saving routes
    /// the process to step 22.
    /// </summary>
    [Fact]
    public void GarageTaskSavesAndTextsTheCustomer()
    {
        // The template takes {RegistrationNo} from the Works row. Its {Address} comes out as the
        // department's address and city name joined with a comma, as the last assertion shows.
        Task("Optimum.Grg.Tasks.General", rows: @"
            insert into PrcTskParameters (PrcTaskId, Name, Value) values (21, 'SmsMessageTemplate', 'Your car {RegistrationNo} is ready at {Address}.')
            insert into Cities (Id, Name) values (1, 'Vilnius')
            update Departments set Address = 'Main st. 1', CityId = 1
            update Processes set DepartmentId = 1
            insert into Works (No, ProcessId, CstCompanyId, RegistrationNo, CntPhone) values ('W-1', 501, 1, 'ABC123', '860000001')");
        Execute();
        // No Execute_Duration parameter is seeded here, unlike the theory below, so a duration is
        // typed in before saving.
        ListRows.Enter("Duration", "1.5");
        // The folder is read before the save so the Except after it leaves only the text this save
        // sent.
        var sent = Texts();
        Host.Input("tap Save");

        Assert.IsType<SqliteBrowse>(Host.Top);
        // The next task gets id 1002, one past the seeded 1001, and sits on step 22 ("Next step")
        // of the same process.
        Assert.Contains("00001002 | Today | Order 42 | Next step", Host.Screen());
        Assert.Equal(true, Cell("select Executed from Tasks where Id = 1001"));
        // The stored phone 860000001 appears as 37060000001: the leading 8 is replaced by 370 and
        // the rest is kept.
        Assert.Equal("Phone: 37060000001\nSender: Example\n\nYour car ABC123 is ready at Main st. 1, Vilnius.", Assert.Single(Texts().Except(sent)));
    }

    /// <summary>
    /// Each case leaves out one input the template needs. The first has no Works phone. The second
    /// has no OrgSettings company address, and no department is set on the process in this seed.
    /// </summary>
    [Theory]
    [InlineData(null, "Main st. 1", "Contact phone is not specified.")]
    [InlineData("860000001", null, "Organization module company or department address is not specified.")]
    public void GarageTaskWithoutWhatTheTextNeedsIsDoneButShowsWhyNothingWasSent(string phone, string address, string message)
    {
        // The doubled braces in this interpolated string produce the literal {Address} placeholder
        // in the stored template.
        Task("Optimum.Grg.Tasks.General", rows: $@"
            insert into PrcTskParameters (PrcTaskId, Name, Value) values (21, 'SmsMessageTemplate', 'Your car is ready at {{Address}}.'), (21, 'Execute_Duration', '0')
            update OrgSettings set CmpAddress = {(address == null ? "null" : $"'{address}'")}
            insert into Works (No, ProcessId, CstCompanyId, RegistrationNo, CntPhone) values ('W-1', 501, 1, 'ABC123', {(phone == null ? "null" : $"'{phone}'")})");
        Execute();
        var sent = Texts();
        Host.Input("tap Save");

        // The toast explains the missing data, but the save still goes through, as the Executed
        // check below shows.
        Assert.Equal(message, Host.Toasts.Last());
        // Assert.Equal on the two lists checks that the SMS folder holds exactly the same files,
        // in the same order, as before the save.
        Assert.Equal(sent, Texts());
        Assert.Equal(true, Cell("select Executed from Tasks where Id = 1001"));
    }

    /// <summary>
    /// An inspection step lists every InpItems row and refuses to save until each one has a rating.
    /// </summary>
    [Fact]
    public void InspectCarTakesARatingForEveryItemAndSavesThemToTheWork()
    {
        Task("Optimum.Grg.Tasks.InspectCar", rows: @"
            insert into PrcTskParameters (PrcTaskId, Name, Value) values (21, 'Execute_Duration', '0')
            insert into Works (No, ProcessId, CstCompanyId, RegistrationNo) values ('W-1', 501, 1, 'ABC123')
            insert into InpItems (Id, Code, Name) values (1, 'BRK', 'Brakes'), (2, 'TYR', 'Tyres')");
        Execute();
        Host.Input("tap Brakes");
        Host.Input("tap ( ) OK");
        Host.Input("tap Save");
        // Only Tyres is still unrated, and the refusal names it by name and then code.
        Assert.Equal("Inspection operation Tyres TYR is not done.", Host.Toasts.Last());

        Host.Input("tap Tyres");
        Host.Input("tap ( ) Repairable now");
        Host.Input("tap Save");

        Assert.IsType<SqliteBrowse>(Host.Top);
        // Rows are formatted as "item rating": the option tapped for Brakes is stored as rating 0
        // and the option tapped for Tyres as 2.
        Assert.Equal(new[] { "1 0", "2 2" }, Sql("select InpItemId, Rating from WrkInpItems order by 1").Select(r => $"{r[0]} {r[1]}"));
        Assert.Equal(true, Cell("select Executed from Tasks where Id = 1001"));
    }

    [Fact]
    public void CallAdvisorTaskCannotBeExecutedFromThePhone()
    {
        // No rows and no next namespace are passed, so step 22 has a null CstNamespace and no
        // parameters are seeded.
        Task("Optimum.Grg.Tasks.CallAdvisor");
        Execute();

        // As on a phone, the screen is made after the tap's handler returns, and its constructor refuses.
        Assert.IsType<SqliteBrowse>(Host.Top);
        // The exception's message is matched exactly, so the refusal is told apart from any other
        // crash.
        Assert.Contains(Host.Crashes, x => x.Message == "Can not execute specified task from this context.");
    }

    /// <summary>
    /// Plan and Do are two steps under the same procedure namespace. The Plan step's company and
    /// contact person carry over to the Do step and are written into Contacts when it is saved.
    /// </summary>
    [Fact]
    public void ContactIsPlannedThenDoneAndItsProcessShowsTheCompany()
    {
        // The procedure namespace lets Press("Process") open the process detail type checked
        // below.
        Task("Optimum.Trd.Processes.Contacts.Plan", "Optimum.Trd.Processes.Contacts", next: "Optimum.Trd.Processes.Contacts.Do", rows: @"
            insert into PrcTskParameters (PrcTaskId, Name, Value) values (21, 'Execute_Duration', '0'), (22, 'Execute_Duration', '0')
            insert into TrdContacts (ProcessId) values (501)
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Acme Ltd')
            insert into CntPersons (FrsName, LstName, CompanyId) values ('Ann', 'Smith', 1)");
        Execute();
        // Company is entered by its code and the contact person by last name. The Do screen then
        // shows the full name.
        ListRows.Enter("Company", "C1");
        ListRows.Enter("Contact person", "Smith");
        Host.Input("tap Save");

        // Tapping the id text opens the task's detail rather than its execute screen, which
        // Execute would open.
        Host.Input("tap 00001002");
        Assert.IsType<Trd.Processes.Contacts.Do.Detail>(Host.Top);
        Press("Process");
        Assert.IsType<Trd.Processes.Contacts.Detail>(Host.Top);
        Assert.Contains("Company | Acme Ltd", Texts(Host.Top));
        Host.Input("back");
        // Two backs are needed, one for the process detail and one for the task detail, to return
        // to the task list that Execute searches.
        Host.Input("back");
        Execute(1002);
        Assert.Contains("Company | Acme Ltd | ? | Contact person | Ann Smith", Texts(Host.Top));
        Host.Input("tap Save");

        // The contact row gets company 1, contact person 1 and employee 7, the employee the seeded
        // tasks are assigned to.
        Assert.Equal("1 1 7", string.Join(" ", Sql("select CompanyId, CntPersonId, RspEmployeeId from Contacts").Single()));
        // After the last step the process Status is 3, the same value the e-shop test checks at
        // its end.
        Assert.Equal(3, Cell("select Status from Processes where Id = 501"));
    }

    [Fact]
    public void BrirorixContactAsksWhoTakesTheNextTask()
    {
        // The customer argument sets DbaSettings.CustomContentKey to the prefix of the step's
        // namespace. No procedure namespace is given.
        Task("brirorix.Trd.Processes.Contacts.Do", customer: "brirorix", rows: @"
            insert into PrcTskParameters (PrcTaskId, Name, Value) values (21, 'Execute_Duration', '0')
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Acme Ltd')
            insert into TrdContacts (ProcessId, CompanyId) values (501, 1)");
        Execute();
        Host.Input("tap Save");
        // Save is refused until the Employee field, which decides who gets the next task, has a
        // value.
        Assert.Equal("Field Employee has no value.", Host.Toasts.Last());

        ListRows.Enter("Employee", "field");
        Host.Input("tap Save");
        Assert.Equal(1, Cell("select CompanyId from Contacts"));
        // Entering "field" picks employee 7, to whom the new step 22 task is given.
        Assert.Equal(7, Cell("select EmployeeId from Tasks where PrcTaskId = 22"));
    }

    /// <summary>An e-shop order (process 501, to pick up at the shop, cash on delivery) of two units of article 1, its
    /// steps 21-25 (payment, reservation, collection, shipping, calling the customer), and its first task on step 21.</summary>
    void EshopOrder(int step = 21, string rows = "")
    {
        // Unlike Task, this seed builds its own seven-step procedure: steps 21 to 25 carry
        // namespaces, 26 has none and 27 ends the process.
        Basics();
        // SMTP points at localhost on WebHosts.SmtpPort without SSL, so mails reach the server
        // whose folder Mails reads. Steps 21 to 25 get empty SMS and mail templates that tests
        // overwrite. The routing parameters name step codes: 21 goes to RSV or ODC, and 23 to SHP
        // or CLC. The order is picked up at store 2, which has an address and city. Store 1, the
        // default store, has neither.
        Sql($@"
            update DbaSettings set CustomContentKey = '_eshop'
            update ScrSettings set SmtpHost = 'localhost', SmtpPort = {WebHosts.SmtpPort}, SmtpSslEnabled = 0
            update TrdSettings set DflStoreId = 1
            insert into Cities (Id, Name) values (1, 'Vilnius')
            insert into Stores (Id, FllCode, Name, Address, CityId) values (1, 'MAIN', 'Main store', null, null), (2, 'SHOP', 'Shop', 'Shop st. 2', 1)
            insert into Articles (Id, Code, Name, FllName, MeasureId, ArtGroupId) values (1, 'A1', 'Paint', 'White paint', 1, 1)
            insert into ArtBarCodes (BarCode, ArticleId, Quantity, Main) values ('4770000000014', 1, 1, 1)
            insert into Procedures (Id, Code, Name) values (11, 'ESO', 'E-shop order')
            insert into PrcTasks (Id, Code, Name, ProcedureId, CstNamespace) values
                (21, 'PAY', 'Receive payment', 11, '_eshop.Trd.Processes.OrdManagement.ReceivePaymentOrder'),
                (22, 'RSV', 'Reserve', 11, '_eshop.Trd.Processes.OrdManagement.ReserveArticles'),
                (23, 'CLT', 'Collect', 11, '_eshop.Trd.Processes.OrdManagement.CollectArticles'),
                (24, 'SHP', 'Ship', 11, '_eshop.Trd.Processes.OrdManagement.ShipArticles'),
                (25, 'CLC', 'Call customer', 11, '_eshop.Trd.Processes.OrdManagement.CallCustomer'),
                (26, 'ODC', 'Order for delivery', 11, null),
                (27, 'END', 'End', 11, 'Optimum.Wrk.Tasks.Terminator')
            insert into PrcTskRoutes (SrcPrcTaskId, DstPrcTaskId, Name) values (21, 22, 'Reserve'), (21, 26, 'Order'), (22, 23, null), (23, 24, 'Ship'), (23, 25, 'Call'), (24, 27, null), (25, 27, null)
            insert into PrcTskEmployees (PrcTaskId, EmployeeId) select Id, 7 from PrcTasks
            insert into PrcTskParameters (PrcTaskId, Name, Value)
            select Id, 'Execute_Duration', '0' from PrcTasks
            union all select Id, 'SmsMessageTemplate', '' from PrcTasks where Id between 21 and 25
            union all select Id, 'EMailSubjectTemplate', '' from PrcTasks where Id between 21 and 25
            union all select Id, 'EMailMessageTemplate', '' from PrcTasks where Id between 21 and 25
            union all select Id, 'OpenDeliveryNote', 'False' from PrcTasks where Id in (22, 25)
            union all select Id, 'AttachDeliveryNote', 'False' from PrcTasks where Id in (22, 25)
            union all select 21, 'ReserveArticles', 'RSV' union all select 21, 'OrderWithDeliveryToCustomer', 'ODC'
            union all select 23, 'CallCarrier', 'SHP' union all select 23, 'CallCustomer', 'CLC'
            set identity_insert Processes on
            insert into Processes (Id, ProcedureId, Description, EmployeeId) values (501, 11, 'Order E-100', 7)
            set identity_insert Tasks on
            insert into Tasks (Id, ProcessId, PrcTaskId, EmployeeId, Assigned, InsDtTime) values (1001, 501, {step}, 7, 1, getdate())
            insert into OrdManagements (ProcessId, PmnMethod, DlvMethod, CstPhone, CstFrsName, CstLstName, CstEMail, OrderNo, PckUpStoreId)
                values (501, 0, 0, '860000002', 'Ann', 'Smith', 'ann@example.com', 'E-100', 2)
            insert into OrdMngArticles (ProcessId, ArticleId, Quantity) values (501, 1, 2)
            " + rows);
        SignIn();
        Host.Input("tap Today (0/1)");
    }

    [Fact]
    public void EshopOrderIsPaidReservedCollectedAndCalledInThenTheCustomerIsTextedAndMailed()
    {
        // Only step 23 gets an SMS and a mail template, and step 22 an SMS one. The other steps
        // keep empty templates.
        EshopOrder(rows: @"
            update PrcTskParameters set Value = 'Order {OrderNo} is ready at {PckUpAddress}.' where PrcTaskId = 23 and Name = 'SmsMessageTemplate'
            update PrcTskParameters set Value = 'Order {OrderNo}' where PrcTaskId = 23 and Name = 'EMailSubjectTemplate'
            update PrcTskParameters set Value = 'Your order {OrderNo} waits for you.' where PrcTaskId = 23 and Name = 'EMailMessageTemplate'
            update PrcTskParameters set Value = 'Order {OrderNo} is reserved.' where PrcTaskId = 22 and Name = 'SmsMessageTemplate'");
        Execute(1001);
        Host.Input("tap Save");
        Execute(1002);
        // The folder is read before the first reserve attempt, so both the refused and the
        // accepted save are measured against it.
        var beforeReserve = Texts();
        Host.Input("tap Save");
        // With no Stock rows the reservation is refused and the task stays open on the same
        // screen, so the next Save retries it.
        Assert.Equal("Task has not been completed because not all order articles have been reserved.", Host.Toasts.Last());
        Assert.Empty(Texts().Except(beforeReserve));
        Sql("insert into Stock (ArticleId, StoreId, Quantity) values (1, 1, 5)");
        Host.Input("tap Save");
        Assert.EndsWith("Order E-100 is reserved.", Assert.Single(Texts().Except(beforeReserve)));
        // The reservation voucher moves the ordered 2 units from store 1, the default store, to
        // store 2, the pickup store: the row reads "1 2 2".
        Assert.Equal("1 2 2", string.Join(" ", Sql("select T2.SrcStoreId, T2.DstStoreId, convert(int, T2.Quantity) from OrdManagements T1 join StcTrnVchArticles T2 on T2.StcTrnVoucherId = T1.RsrStcTrnVoucherId").Single()));

        Execute(1003);
        // The collection screen starts each barcode at 0 of the 2 ordered units. Each scan
        // followed by a tab adds one, so two scans complete it.
        Assert.Contains("#0 4770000000014 | 0 / 2 | A1 - White paint", Host.Screen());
        Host.Run(() => Host.Keys("4770000000014\t4770000000014\t"));
        var (texts, mails) = (Texts(), Mails());
        Host.Input("tap Save");
        // {PckUpAddress} becomes store 2's address and city, "Shop st. 2, Vilnius". Phone
        // 860000002 becomes 37060000002.
        Assert.Equal("Phone: 37060000002\nSender: Example\n\nOrder E-100 is ready at Shop st. 2, Vilnius.", Assert.Single(Texts().Except(texts)));
        var mail = Assert.Single(Mails().Except(mails));
        // The mail is addressed to the order's first and last name with its e-mail, and the
        // subject template fills {OrderNo}.
        Assert.Contains("To: \"Ann Smith\" <ann@example.com>", mail);
        Assert.Contains("Subject: Order E-100", mail);
        Assert.Equal(3, Cell("select T2.ClcStatus from OrdManagements T1 join StcTrnVouchers T2 on T2.Id = T1.RsrStcTrnVoucherId"));

        Execute(1004);
        Assert.Contains("Call customer", Host.Screen());
        Host.Input("tap Save");
        // Tasks are listed in id order: the process went through 21, 22, 23 and then 25, never
        // creating a task on step 24.
        Assert.Equal(new[] { 21, 22, 23, 25 }, Sql("select PrcTaskId from Tasks where Executed = 1 order by Id").Select(r => (int)r[0]));
        Assert.Equal(3, Cell("select Status from Processes where Id = 501"));
    }

    [Fact]
    public void EshopOrderIsShippedOnlyWithItsParcels()
    {
        // The task starts directly on step 24, with DlvMethod 1 and reservation voucher 1 already
        // at ClcStatus 3, so only the parcels are missing.
        EshopOrder(24, @"
            update PrcTskParameters set Value = 'Order {OrderNo} is on its way: {TrackingNos}.' where PrcTaskId = 24 and Name = 'SmsMessageTemplate'
            update OrdManagements set DlvMethod = 1, RsrStcTrnVoucherId = 1
            set identity_insert StcTrnVouchers on
            insert into StcTrnVouchers (Id, No, Date, ClcStatus) values (1, '1', getdate(), 3)");
        Execute();
        Host.Input("tap Save");
        // Shipping is refused until OrdMngParcels has a row for the process.
        Assert.Equal("The order's parcels are not given.", Host.Toasts.Last());

        Sql("insert into OrdMngParcels (ProcessId, TrackingNo) values (501, 'TR123')");
        var texts = Texts();
        Host.Input("tap Save");
        Assert.IsType<SqliteBrowse>(Host.Top);
        // {TrackingNos} is filled from the parcel rows; with one parcel it gives "TR123".
        Assert.EndsWith("Order E-100 is on its way: TR123.", Assert.Single(Texts().Except(texts)));
    }

    [Fact]
    public void EshopReturnIsAnnouncedThenCheckedIntoTheStore()
    {
        // Process 500 is the finished order, Status 3, linked to the return process 501 through
        // RtrManagements.OrdMngProcessId. Every step gets the same SMS template, and step 22's is
        // then replaced by the update at the end of the script.
        Task("_eshop.Trd.Processes.RtrManagement.General", customer: "_eshop", next: "_eshop.Trd.Processes.RtrManagement.CheckArticles", rows: @"
            update TrdSettings set DflStoreId = 1
            insert into Stores (Id, FllCode, Name) values (1, 'MAIN', 'Main store')
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Retail customers')
            insert into Invoices (No, Date, CstCompanyId) values ('INV-7', getdate(), 1)
            insert into InvArticles (InvoiceId, ArticleId, Quantity) values (1, 1, 2)
            insert into Processes (Id, ProcedureId, Description, Status) values (500, 11, 'Order E-100', 3)
            insert into OrdManagements (ProcessId, CstPhone, CstFrsName, CstLstName, CstEMail, OrderNo, InvoiceId) values (500, '860000002', 'Ann', 'Smith', 'ann@example.com', 'E-100', 1)
            insert into RtrManagements (ProcessId, OrdMngProcessId) values (501, 500)
            insert into PrcTskParameters (PrcTaskId, Name, Value)
            select Id, 'Execute_Duration', '0' from PrcTasks
            union all select Id, 'SmsMessageTemplate', 'Return of order {OrderNo} ({InvoiceNo}) is received.' from PrcTasks
            union all select Id, 'EMailSubjectTemplate', '' from PrcTasks
            union all select Id, 'EMailMessageTemplate', '' from PrcTasks
            union all select 22, 'Pay', 'PAY'
            update PrcTskParameters set Value = 'Returning {ReturningNo} of order {OrderNo} is checked.' where PrcTaskId = 22 and Name = 'SmsMessageTemplate'");
        Execute();
        var texts = Texts();
        Host.Input("tap Save");
        // {InvoiceNo} comes from the order's invoice, INV-7, and {OrderNo} from the order.
        Assert.EndsWith("\n\nReturn of order E-100 (INV-7) is received.", Assert.Single(Texts().Except(texts)));

        Execute(1002);
        // The check screen starts with the default store, store 1, shown by its code.
        Assert.Contains("Store | MAIN", Texts(Host.Top));
        texts = Texts();
        Host.Input("tap Save");
        // Returning 1 takes article 1 into store 1, 2 units, the quantity of the invoice line.
        Assert.Equal("1 1 1 2", string.Join(" ", Sql("select T1.No, T2.ArticleId, T2.StoreId, convert(int, T2.Quantity) from Returnings T1 join RtrArticles T2 on T2.ReturningId = T1.Id join RtrManagements T3 on T3.ReturningId = T1.Id").Single()));
        Assert.EndsWith("\n\nReturning 1 of order E-100 is checked.", Assert.Single(Texts().Except(texts)));
    }

    /// <summary>An article transfer (process 501) of two units of article 1 from store 1 to store 2 for order ORD-1, with
    /// its steps: 21 collect, 22 receive, then 23-25 by what the receiving found (the route names the code looks for).</summary>
    const string Mismatches = "Yra neatitikim\u0173", NoMismatches = "Neatitikim\u0173 n\u0117ra, nebuvo kliento u\u017esakymo",
        NoMismatchesOrder = "Neatitikim\u0173 n\u0117ra, buvo kliento u\u017esakymas";

    /// <summary>
    /// Transfer builds on Task. A null collect becomes an empty namespace, and the first update in
    /// the script then sets it to null. The procedure namespace is derived from the customer key.
    /// The task is moved to the chosen step. Step 22 routes to 23, 24 and 25 under the names held
    /// in Mismatches, NoMismatches and NoMismatchesOrder. The order voucher, id 1, moves 2 units
    /// from store 1 to store 2. Doubled braces leave {OrderNo} and {PckUpAddress} as placeholders.
    /// </summary>
    void Transfer(string customer, string collect, string receive, int step, string rows = "")
    {
        Task(collect ?? "", customer: customer, next: receive, rows: $@"
            update PrcTasks set CstNamespace = null where Id = 21 and CstNamespace = ''
            insert into PrcTasks (Id, Code, Name, ProcedureId) values (23, 'MIS', 'Check mismatches', 11), (24, 'STK', 'Put in stock', 11), (25, 'INV', 'Invoice', 11)
            insert into PrcTskRoutes (SrcPrcTaskId, DstPrcTaskId, Name) values (22, 23, '{Mismatches}'), (22, 24, '{NoMismatches}'), (22, 25, '{NoMismatchesOrder}')
            insert into PrcTskEmployees (PrcTaskId, EmployeeId) values (23, 7), (24, 7), (25, 7)
            update Procedures set CstNamespace = '{customer}.Trd.Processes.ArtTransfer'
            update Tasks set PrcTaskId = {step}
            insert into PrcTskParameters (PrcTaskId, Name, Value) values (21, 'Execute_Duration', '0'), (22, 'Execute_Duration', '0'),
                (22, 'StockReceiptTypeFullCode', 'SURPLUS'), (22, 'SmsMessageTemplate', 'Order {{OrderNo}} waits at {{PckUpAddress}}.')
            insert into StcRcpTypes (Id, FllCode, Name) values (1, 'SURPLUS', 'Surplus')
            insert into Cities (Id, Name) values (1, 'Vilnius')
            insert into Stores (Id, FllCode, Name, Address, CityId) values (1, 'MAIN', 'Main store', null, null), (2, 'SHOP', 'Shop', 'Shop st. 2', 1)
            insert into Articles (Id, Code, Name, FllName, MeasureId, ArtGroupId) values (1, 'A1', 'Paint', 'White paint', 1, 1)
            insert into ArtBarCodes (BarCode, ArticleId, Quantity, Main) values ('4770000000014', 1, 1, 1)
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Acme Ltd')
            insert into Orders (No, Date, CstCompanyId) values ('ORD-1', getdate(), 1)
            insert into StcTrnVouchers (No, Date) values ('1', getdate())
            insert into StcTrnVchArticles (StcTrnVoucherId, ArticleId, SrcStoreId, DstStoreId, Quantity) values (1, 1, 1, 2, 2)
            insert into ArtTransfers (ProcessId, SrcStoreId, DstStoreId, OrdStcTrnVoucherId, OrderId, CstFllName, CstMobile)
                values (501, 1, 2, 1, 1, 'Ann Smith', '860000002')
            " + rows);
    }

    [Fact]
    public void CyladorTransferIsCollectedThenReceivedAndTheCustomerTexted()
    {
        // The task starts on step 21, so both the collection and the receiving are done on the
        // phone.
        Transfer("cylador", "cylador.Trd.Processes.ArtTransfer.CollectArticles", "cylador.Trd.Processes.ArtTransfer.ReceiveArticles", 21);
        Execute();
        Host.Run(() => Host.Keys("4770000000014\t4770000000014\t"));
        Host.Input("tap Save");
        // The collection saves voucher 2, the next after the seeded order voucher 1, and the
        // dialog reports it together with order ORD-1.
        Assert.Equal("Įrašyto surinkimo perkėlimo orderio numeris 2.\nUžsakymo numeris ORD-1.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        Host.Input("dialog OK");

        Execute(1002);
        Host.Run(() => Host.Keys("4770000000014\t4770000000014\t"));
        var texts = Texts();
        Host.Input("tap Save");
        // The text goes to the transfer's CstMobile and names the destination store's address and
        // city.
        Assert.EndsWith("Order ORD-1 waits at Shop st. 2, Vilnius.", Assert.Single(Texts().Except(texts)));
        // Collection voucher 2, receiving voucher 3 and the sent flag are all stored on the
        // transfer.
        Assert.Equal("2 3 True", string.Join(" ", Sql("select ClcStcTrnVoucherId, RcvStcTrnVoucherId, SmsSent from ArtTransfers").Single()));
        // Task 1003 sits on step 25, reached over the route named NoMismatchesOrder.
        Assert.Equal(25, Cell("select PrcTaskId from Tasks where Id = 1003"));

        Host.Input("tap 00001003");
        Press("Process");
        Assert.IsType<cylador.Trd.Processes.ArtTransfer.Detail>(Host.Top);
        // The detail's second page loads its data only when shown, so it is turned to before its
        // texts are read.
        Page(1);
        Assert.Contains("Galutinis paskirties sandėlys | SHOP", Texts(Host.Top));
        Assert.Contains("Sms žinutė išsiųsta | Yes", Texts(Host.Top));
    }

    [Fact]
    public void VallatoTransferReceivedWithASurplusGoesToTheMismatchStepWithoutText()
    {
        // With collect null, step 21 has no namespace, the task starts on step 22, and the extra
        // voucher 2 already stands as the collection.
        Transfer("vallato", null, "vallato.Trd.Processes.ArtTransfer.ReceiveArticles", 22, @"
            insert into StcTrnVouchers (No, Date) values ('2', getdate())
            insert into StcTrnVchArticles (StcTrnVoucherId, ArticleId, SrcStoreId, DstStoreId, Quantity) values (2, 1, 1, 2, 2)
            update ArtTransfers set ClcStcTrnVoucherId = 2");
        Execute();
        // Three scans against the 2 collected units leave one unit over.
        Host.Run(() => Host.Keys("4770000000014\t4770000000014\t4770000000014\t"));
        var texts = Texts();
        Host.Input("tap Save");
        Assert.Equal("Articles list has inaccuracies.", ((Android.App.AlertDialog)Host.TopDialog).Message);
        // Answering Yes accepts the difference, and the process goes on over the Mismatches route.
        Host.Input("dialog Yes");

        // The next task is looked up by SourceId, the task it came from, and sits on step 23.
        Assert.Equal(23, Cell("select PrcTaskId from Tasks where SourceId = 1001"));
        // Receiving voucher 3 is written. The surplus unit goes in on a receipt voucher of type 1
        // (SURPLUS, named by step 22's parameter) into store 2.
        Assert.Equal("3 1 2 1", string.Join(" ", Sql("select T1.RcvStcTrnVoucherId, T2.StcRcpTypeId, T3.StoreId, convert(int, T3.Quantity) from ArtTransfers T1 join StcRcpVouchers T2 on T2.Id = T1.StcRcpVoucherId join StcRcpVchArticles T3 on T3.StcRcpVoucherId = T2.Id").Single()));
        // No text is sent when mismatches were found, though step 22 has an SMS template.
        Assert.Equal(texts, Texts());
    }

    /// <summary>A field-service job (process 501 of project 1 for company 1) on the step given, routed on to the next.</summary>
    void Service(string step, string next, string rows = "") =>
        Task("daltanix.Trd.Processes.Service." + step, "daltanix.Trd.Processes.Service", "daltanix", next: next == null ? null : "daltanix.Trd.Processes.Service." + next, rows: @"
            insert into PrcTskParameters (PrcTaskId, Name, Value) values (21, 'Execute_Duration', '0'), (22, 'Execute_Duration', '0')
            insert into Cities (Id, Name) values (1, 'Vilnius')
            insert into Projects (Id, FllCode, Name, Address, CityId) values (1, 'PRJ', 'Site A', 'Site st. 1', 1)
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Acme Ltd')
            insert into JobTypes (Id, Name) values (1, 'Plumbing'), (2, 'Heating')
            insert into Measures (Id, Name) values (1, 'pcs')
            insert into Articles (Id, Code, Name, FllName, MeasureId, ArtGroupId) values (1, 'P1', 'Pipe', 'Copper pipe', 1, 1), (2, 'V1', 'Valve', 'Brass valve', 1, 1)
            update Processes set ProjectId = 1
            insert into Services (ProcessId, CompanyId, JobTypeId, PrbDescription, VstDtTime) values (501, 1, 1, 'Leaking pipe', '2030-01-15 10:00')
            " + rows);

    [Fact]
    public void ServiceJobIsAcceptedThenAssigned()
    {
        // The update renames every existing route, here only 21 to 22. The tap below chooses it
        // over the added route to step 23.
        Service("AcceptJob", "AssignTechnician", @"
            update PrcTskRoutes set Name = 'Darbo imuosi'
            insert into PrcTasks (Id, Code, Name, ProcedureId) values (23, 'REF', 'Refused', 11)
            insert into PrcTskRoutes (SrcPrcTaskId, DstPrcTaskId, Name) values (21, 23, 'Darbo nesiimu')");
        Execute();
        // The step screen shows the project's address joined with its city, and the job's problem
        // description.
        Assert.Contains("Adresas | Site st. 1, Vilnius | ! | Problemos aprašymas | Leaking pipe", Texts(Host.Top));
        Press("Process");
        Assert.IsType<daltanix.Trd.Processes.Service.Detail>(Host.Top);
        Assert.Contains("Klientas | Acme Ltd", Texts(Host.Top));
        Host.Input("back");
        Host.Input("tap Darbo imuosi");
        Host.Input("tap Save");
        // The next task's deadline is copied from the job's VstDtTime.
        Assert.Equal(new DateTime(2030, 1, 15, 10, 0, 0), Cell("select DlnDtTime from Tasks where Id = 1002"));

        Execute(1002);
        ListRows.Enter("Ataskaitos gavėjas", "Ann Smith");
        ListRows.Enter("Darbų kategorija", "Heating");
        ListRows.Enter("Prioritetas", "High");
        Host.Input("tap Save");
        // The report recipient's name is stored as typed, and the chosen job type is stored as id
        // 2.
        Assert.Equal("Ann Smith 2", string.Join(" ", Sql("select RprCntPrsFllName, JobTypeId from Services").Single()));
        // The chosen priority is stored on the process as 2.
        Assert.Equal(2, Cell("select Priority from Processes"));
    }

    [Fact]
    public void ServiceJobIsStartedThenEndedWithItsArticlesAndSignature()
    {
        // The Objects row for 'Tasks' goes with the signature saved later as an attachment of task
        // 1002.
        Service("StartJob", "EndJob", @"
            insert into SrvArticles (ProcessId, ArticleId, Quantity, Status) values (501, 1, 3, 0)
            insert into Objects (Id, HasAttachments) values ('Tasks', 1)");
        Execute();
        ListRows.Enter("Nuvažiuotas atstumas", "42");
        Host.Input("tap Save");
        // The distance entered on the start step is stored on the job as CarRun.
        Assert.Equal(42, Cell("select CarRun from Services"));

        Execute(1002);
        Page(1);
        Host.Input("tap Insert new");
        ListRows.Enter("Prekė", "V1");
        ListRows.Enter("Kiekis", "2");
        Host.Input("tap Save");
        // The new article row is #1, after the seeded pipe at #0.
        Assert.Contains("#1 V1 | 2 | Brass valve | Nežinoma", Host.Screen());
        Page(0);
        // The first item of the last non-list AdapterView on page 0 is clicked, and the signature
        // view is then drawn on and saved.
        Host.Run(() => Host.Top.ContentView.SelfAndDescendants().OfType<AdapterView>().Last(x => x is not ListView).ItemViews()[0].PerformClick());
        Host.Input("draw SignatureView");
        Host.Input("tap Save");
        ListRows.Enter("Darbo aprašymas", "Valve replaced");
        ListRows.Enter("Priimantis asmuo", "Bob Stone");
        ListRows.Enter("Telefonas", "860000003");
        Host.Input("tap Save");

        Assert.IsType<SqliteBrowse>(Host.Top);
        // Phone 860000003 is stored formatted as "+370 600 00003", and Feedback is stored as 2.
        Assert.Equal("Bob Stone +370 600 00003 Valve replaced 2", string.Join(" ", Sql("select RcvPrsFllName, RcvPrsPhone, JobDescription, Feedback from Services").Single()));
        // The seeded pipe row keeps status 0 and quantity 3, while the added valve row is saved
        // with status 2.
        Assert.Equal(new[] { "1 3 0", "2 2 2" }, Sql("select ArticleId, convert(int, Quantity), Status from SrvArticles order by 1").Select(r => string.Join(" ", r)));
        // The signature is saved as an attachment of task 1002.
        Assert.Equal("Parašas.jpg", Cell("select Name from Attachments where ObjectId = 'Tasks' and RecordId = '1002'"));
    }

    [Fact]
    public void WeltazoSaleStepShowsItsCustomerAndProcessButCannotBeExecuted()
    {
        Task("weltazo.Trd.Processes.Sale.MakeOffer", "weltazo.Trd.Processes.Sale", "weltazo", rows: @"
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Acme Ltd')
            insert into CntPersons (FrsName, LstName, CompanyId) values ('Ann', 'Smith', 1)
            insert into Sales (ProcessId, CstCompanyId, CstCntPersonId) values (501, 1, 1)");
        // This step shows no execute button, so the row can only be opened as a detail.
        Assert.Null(Host.Find("imageButtonExecute"));
        Host.Input("tap 00001001");
        Assert.IsType<weltazo.Trd.Processes.Sale.MakeOffer.Detail>(Host.Top);
        Assert.Contains("Klientas | Acme Ltd | Kontaktinis asmuo | Ann Smith", Texts(Host.Top));

        Press("Process");
        Assert.IsType<weltazo.Trd.Processes.Sale.Detail>(Host.Top);
        // The process detail shows the same customer company and contact person as the step's
        // detail.
        Assert.Contains("Klientas | Acme Ltd | Kontaktinis asmuo | Ann Smith", Texts(Host.Top));
    }

    [Fact]
    public void ZentevanPaintsAreMadeIntoStockAndIssuedToTheOrder()
    {
        Task("zentevan.Trd.Processes.PntProduction.MakePaints", "zentevan.Trd.Processes.PntProduction", "zentevan", rows: @"
            insert into PrcTskParameters (PrcTaskId, Name, Value) values (21, 'Execute_Duration', '0')
            insert into Companies (Id, Code, Name) values (1, 'C1', 'Acme Ltd')
            insert into TrdContacts (ProcessId, CompanyId) values (501, 1)
            insert into Orders (No, Date, CstCompanyId) values ('ORD-1', getdate(), 1)
            insert into Measures (Id, Name) values (1, 'l')
            insert into Articles (Id, Code, Name, FllName, MeasureId, ArtGroupId) values (1, 'WP', 'Paint', 'White paint', 1, 1)
            insert into PntProduction (ProcessId, ArticleId, Quantity, OrderId) values (501, 1, 10, 1)
            insert into Stores (Id, FllCode, Name) values (1, 'MAIN', 'Main store'), (2, 'PAINT', 'Paint shop')
            insert into StcRcpTypes (Id, FllCode, Name) values (1, 'PRD', 'Production')
            insert into StcExpTypes (Id, FllCode, Name) values (1, 'SLS', 'Sales')");
        Execute();
        // Receipt and expense stores and types are entered by their codes: PAINT is store 2, PRD
        // and SLS are type 1 each.
        ListRows.Enter("Pajamavimo sandėlys", "PAINT");
        ListRows.Enter("Sandėlio pajamų tipas", "PRD");
        ListRows.Enter("Išlaidavimo sandėlys", "PAINT");
        ListRows.Enter("Sandėlio išlaidų tipas", "SLS");
        Host.Input("tap Save");

        // The receipt and the expense each carry the production's 10 units through store 2 with
        // type 1, giving "2 1 10 2 1 10".
        Assert.Equal("2 1 10 2 1 10", string.Join(" ", Sql(@"select T2.StoreId, T3.StcRcpTypeId, convert(int, T2.Quantity), T4.StoreId, T5.StcExpTypeId, convert(int, T4.Quantity)
            from PntProduction T1 join StcRcpVchArticles T2 on T2.StcRcpVoucherId = T1.StcRcpVoucherId join StcRcpVouchers T3 on T3.Id = T1.StcRcpVoucherId
                join StcExpVchArticles T4 on T4.StcExpVoucherId = T1.StcExpVoucherId join StcExpVouchers T5 on T5.Id = T1.StcExpVoucherId").Single()));
        // Saving also writes a Contacts row for company 1, the company of the process's
        // TrdContacts row.
        Assert.Equal(1, Cell("select CompanyId from Contacts"));
        Host.Input("tap 00001002");
        Press("Process");
        Assert.IsType<zentevan.Trd.Processes.PntProduction.Detail>(Host.Top);
        Assert.Contains("Užsakymas | ORD-1 | Prekė | White paint", Texts(Host.Top));
        // The process detail lists both vouchers as number 1.
        Assert.Contains("Sandėlio pajamų orderis | 1 | Sandėlio išlaidų orderis | 1", Texts(Host.Top));
    }
}
