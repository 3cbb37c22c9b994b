using Optimum.Trd.Companies;

namespace Optimum;

public static partial class SyncedPhone
{
    /// <summary>The cached companies (the Companies list, and the phone app's caller lookup).</summary>
    static partial void AddCompanies(SQLite.SQLiteConnection db)
    {
        db.CreateTable<SqliteBrowse.Trd_Companies_Row>();
        db.InsertAll(new[]
        {
            new SqliteBrowse.Trd_Companies_Row { Id = 1, Code = "C01", Name = "Baltic Parts Ltd", FllAddress = "Main St 1, Vilnius", Phone = "+37052000021", EMail = "info@balticparts.example" },
            new SqliteBrowse.Trd_Companies_Row { Id = 2, Code = "C02", Name = "North Garage", FllAddress = "Harbour Rd 5, Klaipeda", Phone = "+37046000022" },
        });
    }
}
