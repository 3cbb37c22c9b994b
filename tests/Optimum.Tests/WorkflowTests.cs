#if false // Moves from the laid-out cache to a sync from the stand-in SQL Server; not built until it does.
using Android;
using Android.Views;
using Android.Widget;
using Optimum.Wrk.Tasks;

namespace Optimum.Tests;

/// <summary>
/// Workflow steps chosen at run time by a cached task's custom namespace: opened from the task list (the
/// execute button opens the step's Execute, a row tap its Detail) or, for a process, through Wrk.Module as
/// the process reader opens it. Each loads its task or process from SQL Server, where no server answers
/// here, and shows the program's own connection error.
/// </summary>
public class WorkflowTests : Phone
{
    const string ServerError = "A network-related or instance-specific error occurred while establishing a connection to SQL Server.";

    /// <summary>A synced phone of the customer with one cached task per step namespace (ids 1, 2, ...), on the task list, today's group open.</summary>
    void TaskList(string[] customer, params string[] steps)
    {
        SyncedPhone.Prepare(Home, customer);
        Settings.Sqlite.CreateTable<SqliteBrowse.Wrk_Tasks_Row>();
        Settings.Sqlite.DeleteAll<SqliteBrowse.Wrk_Tasks_Row>();
        for (int i = 0; i < steps.Length; i++)
            Settings.Sqlite.Insert(new SqliteBrowse.Wrk_Tasks_Row { Id = i + 1, Name = (1000001 + i).ToString(), PrcName = "Procedure", PrcTskName = steps[i].Split('.').Last(), PrcDescription = "Order 42", CstNamespace = steps[i], ProcedureId = 3, ProcessId = 20, PrcTaskId = 5 + i });
        Host.Launch();
        Host.Input($"tap Today (0/{steps.Length})");
    }

    static View Row(int taskId)
    {
        var view = Host.Find(taskId.ToString("00000000"));
        while (view.Parent is not ListView) view = (View)view.Parent;
        return view;
    }

    /// <summary>Asserts the screen now on top and the connection error it stopped at, then goes back to the task list.</summary>
    static void StopsAtServer(string type, string shows, int toasts)
    {
        Assert.Equal(type, Host.Top.GetType().FullName);
        Assert.Contains(shows, Host.Screen());
        Assert.Contains(Host.Toasts.Skip(toasts), t => t.StartsWith(ServerError));
        Host.Input("back");
        if (Host.TopDialog != null) Host.Input("dialog Yes");
        Assert.IsType<SqliteBrowse>(Host.Top);
    }

    static void Execute(int taskId, string type, string title)
    {
        var toasts = Host.Toasts.Count;
        Host.Run(() => Row(taskId).FindViewById(Resource.Id.imageButtonExecute).PerformClick());
        StopsAtServer(type, $"\"{title}\"", toasts);
    }

    static void Detail(int taskId, string type, string shows)
    {
        var toasts = Host.Toasts.Count;
        Host.Input("tap " + taskId.ToString("00000000"));
        StopsAtServer(type, shows, toasts);
    }

    /// <summary>What the process reader does once the server has named the procedure's namespace.</summary>
    static void Process(string cstNamespace, string shows)
    {
        var toasts = Host.Toasts.Count;
        Host.Run(() => Wrk.Module.StartCustomActionActivity<Wrk.Processes.Detail>(Host.Top, 20, cstNamespace));
        StopsAtServer(cstNamespace + ".Detail", shows, toasts);
    }

    [Fact]
    public void GarageTaskFinishOpensAndStopsAtServer()
    {
        TaskList([], "Optimum.Grg.Tasks.General");
        Execute(1, "Optimum.Grg.Tasks.General.Execute", "General task");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void InspectCarOpensAndStopsAtServer()
    {
        TaskList([], "Optimum.Grg.Tasks.InspectCar");
        Execute(1, "Optimum.Grg.Tasks.InspectCar.Execute", "Inspect car");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void CallAdvisorTaskCannotBeExecutedHere()
    {
        TaskList([], "Optimum.Grg.Tasks.CallAdvisor");
        Host.Run(() => Row(1).FindViewById(Resource.Id.imageButtonExecute).PerformClick());

        // As on a phone, the screen is made after the tap's handler returns, and its constructor refuses.
        Assert.IsType<SqliteBrowse>(Host.Top);
        Assert.Contains(Host.Crashes, x => x.InnerException?.Message == "Can not execute specified task from this context.");
    }

    [Fact]
    public void ContactPlanAndDoStepsAndTheirProcessOpenAndStopAtServer()
    {
        TaskList([], "Optimum.Trd.Processes.Contacts.Plan", "Optimum.Trd.Processes.Contacts.Do");
        Detail(1, "Optimum.Trd.Processes.Contacts.Plan.Detail", "Contact person");
        Execute(1, "Optimum.Trd.Processes.Contacts.Plan.Execute", "Plan contact");
        Detail(2, "Optimum.Trd.Processes.Contacts.Do.Detail", "Contact person");
        Execute(2, "Optimum.Trd.Processes.Contacts.Do.Execute", "Do contact");
        Process("Optimum.Trd.Processes.Contacts", "Contact person");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void BrirorixContactDoOpensAndStopsAtServer()
    {
        TaskList(["brirorix"], "brirorix.Trd.Processes.Contacts.Do");
        Execute(1, "brirorix.Trd.Processes.Contacts.Do.Execute", "Do contact");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void EshopOrderStepsOpenAndStopAtServer()
    {
        TaskList(["_eshop"], "_eshop.Trd.Processes.OrdManagement.CollectArticles", "_eshop.Trd.Processes.OrdManagement.ReserveArticles",
            "_eshop.Trd.Processes.OrdManagement.ReceivePaymentOrder", "_eshop.Trd.Processes.OrdManagement.ShipArticles", "_eshop.Trd.Processes.OrdManagement.CallCustomer");
        Execute(1, "_eshop.Trd.Processes.OrdManagement.CollectArticles.Execute", "Collect articles");
        Execute(2, "_eshop.Trd.Processes.OrdManagement.ReserveArticles.Execute", "Reserve articles");
        Execute(3, "_eshop.Trd.Processes.OrdManagement.ReceivePaymentOrder.Execute", "Receive payment order");
        Execute(4, "_eshop.Trd.Processes.OrdManagement.ShipArticles.Execute", "Ship articles");
        Execute(5, "_eshop.Trd.Processes.OrdManagement.CallCustomer.Execute", "Call customer");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void EshopReturnStepsOpenAndStopAtServer()
    {
        TaskList(["_eshop"], "_eshop.Trd.Processes.RtrManagement.General", "_eshop.Trd.Processes.RtrManagement.CheckArticles");
        Execute(1, "_eshop.Trd.Processes.RtrManagement.General.Execute", "Return management");
        Execute(2, "_eshop.Trd.Processes.RtrManagement.CheckArticles.Execute", "Check articles");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void CyladorTransferStepsAndProcessOpenAndStopAtServer()
    {
        TaskList(["cylador"], "cylador.Trd.Processes.ArtTransfer.CollectArticles", "cylador.Trd.Processes.ArtTransfer.ReceiveArticles");
        Execute(1, "cylador.Trd.Processes.ArtTransfer.CollectArticles.Execute", "Collect articles");
        Execute(2, "cylador.Trd.Processes.ArtTransfer.ReceiveArticles.Execute", "Receive articles");
        Process("cylador.Trd.Processes.ArtTransfer", "Galutinis paskirties sandėlys");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void VallatoReceiveStepAndProcessOpenAndStopAtServer()
    {
        TaskList(["vallato"], "vallato.Trd.Processes.ArtTransfer.ReceiveArticles");
        Execute(1, "vallato.Trd.Processes.ArtTransfer.ReceiveArticles.Execute", "Receive articles");
        Process("vallato.Trd.Processes.ArtTransfer", "Galutinis paskirties sandėlys");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void DaltanixServiceStepsAndProcessOpenAndStopAtServer()
    {
        TaskList(["daltanix"], "daltanix.Trd.Processes.Service.AcceptJob", "daltanix.Trd.Processes.Service.AssignTechnician",
            "daltanix.Trd.Processes.Service.StartJob", "daltanix.Trd.Processes.Service.EndJob");
        Execute(1, "daltanix.Trd.Processes.Service.AcceptJob.Execute", "Accept job");
        Execute(2, "daltanix.Trd.Processes.Service.AssignTechnician.Execute", "Assign technician");
        Execute(3, "daltanix.Trd.Processes.Service.StartJob.Execute", "Start job");
        Execute(4, "daltanix.Trd.Processes.Service.EndJob.Execute", "End job");
        Process("daltanix.Trd.Processes.Service", "SERVISAS");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void WeltazoSaleStepsShowDetailOnlyAndStopAtServer()
    {
        TaskList(["weltazo"], "weltazo.Trd.Processes.Sale.RegisterRequest", "weltazo.Trd.Processes.Sale.MakeOffer", "weltazo.Trd.Processes.Sale.CustomerApproval");
        Assert.Null(Host.Find("imageButtonExecute"));
        Detail(1, "weltazo.Trd.Processes.Sale.RegisterRequest.Detail", "Klientas");
        Detail(2, "weltazo.Trd.Processes.Sale.MakeOffer.Detail", "Klientas");
        Detail(3, "weltazo.Trd.Processes.Sale.CustomerApproval.Detail", "Klientas");
        Process("weltazo.Trd.Processes.Sale", "Bendri duomenys");
        Assert.Empty(Host.Crashes);
    }

    [Fact]
    public void ZentevanMakePaintsAndProcessOpenAndStopAtServer()
    {
        TaskList(["zentevan"], "zentevan.Trd.Processes.PntProduction.MakePaints");
        Execute(1, "zentevan.Trd.Processes.PntProduction.MakePaints.Execute", "Make paints");
        Process("zentevan.Trd.Processes.PntProduction", "DAŽŲ GAMYBA");
        Assert.Empty(Host.Crashes);
    }
}
#endif
