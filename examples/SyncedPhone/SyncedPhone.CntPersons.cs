using Optimum.Trd.CntPersons;

namespace Optimum;

public static partial class SyncedPhone
{
    /// <summary>The cached contact persons of the cached companies (the Contact persons list, and the phone app's caller lookup).</summary>
    static partial void AddCntPersons(SQLite.SQLiteConnection db)
    {
        db.CreateTable<SqliteBrowse.Trd_CntPersons_Row>();
        db.InsertAll(new[]
        {
            new SqliteBrowse.Trd_CntPersons_Row { Id = 1, Name = "Jonas Petraitis", FllName = "Jonas Petraitis", CompanyId = 1, CmpName = "Baltic Parts Ltd", FncName = "Buyer", Phone = "+37052000011", Mobile = "+37060000011", EMail = "jonas@balticparts.example", Color = "-16744448" },
            new SqliteBrowse.Trd_CntPersons_Row { Id = 2, Name = "Eva Lind", FllName = "Eva Lind", CompanyId = 2, CmpName = "North Garage", FncName = "Manager", Mobile = "+37060000012" },
        });
    }
}
