namespace Optimum;

public static partial class SyncedPhone
{
    /// <summary>
    /// Cached workflow tasks: two for today (one notified, one with a customer namespace's own
    /// detail screen), one in the week's group, one later (its namespace has only an abstract
    /// Execute); plus an open photo slot on task 1001 and a document type for scanned barcodes.
    /// </summary>
    static partial void AddTasks(SQLite.SQLiteConnection db)
    {
        db.CreateTable<Wrk.Tasks.SqliteBrowse.Wrk_Tasks_Row>();
        var today = DateTime.Today;
        db.InsertAll(new[]
        {
            new Wrk.Tasks.SqliteBrowse.Wrk_Tasks_Row { Id = 1001, Name = "1000001", Priority = 2, DtType = 2, PrcTskName = "Approve invoice", PrcDescription = "Invoice INV-42 from Example Ltd",
                PrcName = "Invoice approval", DtTime = today.AddHours(10).ToString("s"), EmployeeId = "7", Notes = "Check the amount", ProcedureId = 11, ProcessId = 501, PrcTaskId = 21,
                Notifications = 1, GroupId = 0 },
            new Wrk.Tasks.SqliteBrowse.Wrk_Tasks_Row { Id = 1002, Name = "1000002", Priority = 1, DtType = 0, PrcTskName = "Register request", PrcDescription = "Sale request from Acme",
                PrcName = "Sale", CstNamespace = "weltazo.Trd.Processes.Sale.RegisterRequest", ProcedureId = 12, ProcessId = 502, PrcTaskId = 22, GroupId = 0 },
            new Wrk.Tasks.SqliteBrowse.Wrk_Tasks_Row { Id = 1003, Name = "1000003", Priority = 1, DtType = 3, PrcTskName = "Call customer", PrcDescription = "Follow-up call",
                PrcName = "Customer care", DtTime = today.AddDays(1).AddHours(9).ToString("s"), EmployeeId = "7", ProcedureId = 13, ProcessId = 503, PrcTaskId = 23,
                GroupId = 1 },
            new Wrk.Tasks.SqliteBrowse.Wrk_Tasks_Row { Id = 1004, Name = "1000004", Priority = 1, DtType = 3, PrcTskName = "Collect order articles", PrcDescription = "Web order 77",
                PrcName = "Order management", CstNamespace = "_eshop.Trd.Processes.OrdManagement.General", DtTime = today.AddMonths(1).ToString("s"), EmployeeId = "7",
                ProcedureId = 14, ProcessId = 504, PrcTaskId = 24, GroupId = 2 },
        });
        // The document type that a scanned document barcode ("SF-42") must start with.
        db.InsertOrReplace(new Library.TrdTrnType { Id = 31, Name = "SF" });
        db.Insert(new Wrk.Tasks.AddableAttachment { TaskId = 1001, Name = "Photo", Extension = ".jpg", Single = true });
    }
}
