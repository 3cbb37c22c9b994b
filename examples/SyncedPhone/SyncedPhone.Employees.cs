using Optimum.Org.Employees;

namespace Optimum;

public static partial class SyncedPhone
{
    /// <summary>The cached employees (the Employees list, and the phone app's caller lookup).</summary>
    static partial void AddEmployees(SQLite.SQLiteConnection db)
    {
        db.CreateTable<SqliteBrowse.Org_Employees_Row>();
        db.InsertAll(new[]
        {
            new SqliteBrowse.Org_Employees_Row { Id = 1, Code = "E01", Name = "Anna Berg", FllName = "Anna Berg", FncName = "Service advisor", Phone = "+37052000001", Mobile = "+37060000001", EMail = "anna.berg@example.com" },
            new SqliteBrowse.Org_Employees_Row { Id = 2, Code = "E02", Name = "Tomas Vilkas", FllName = "Tomas Vilkas", FncName = "Mechanic", Mobile = "+37060000002" },
        });
    }
}
