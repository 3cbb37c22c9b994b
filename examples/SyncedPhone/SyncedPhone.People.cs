namespace Optimum;

public static partial class SyncedPhone
{
    /// <summary>The customers the user may see.</summary>
    static partial void AddCompanies(SQLite.SQLiteConnection db)
    {
        db.CreateTable<Trd.Companies.SqliteBrowse.Trd_Companies_Row>();
        db.Insert(new Trd.Companies.SqliteBrowse.Trd_Companies_Row { Id = 201, Code = "BP", Name = "Baltic Parts", FllAddress = "Main St 1, Vilnius", Phone = "+37052000201", Mobile = "+37061000201", EMail = "info@balticparts.example", Color = System.Drawing.Color.FromArgb(192, 255, 192).ToArgb().ToString() });
        db.Insert(new Trd.Companies.SqliteBrowse.Trd_Companies_Row { Id = 202, Code = "NT", Name = "Nordic Tools", FllAddress = "Harbour Rd 5, Klaipeda", Phone = "+37046000202" });
    }

    /// <summary>The customers' contact persons.</summary>
    static partial void AddCntPersons(SQLite.SQLiteConnection db)
    {
        db.CreateTable<Trd.CntPersons.SqliteBrowse.Trd_CntPersons_Row>();
        db.Insert(new Trd.CntPersons.SqliteBrowse.Trd_CntPersons_Row { Id = 301, Name = "Ona Petraitė", FllName = "Ona Petraitė", CompanyId = 201, CmpName = "Baltic Parts", FncName = "Buyer", Phone = "+37052000301", Mobile = "+37061000301", EMail = "ona@balticparts.example" });
        db.Insert(new Trd.CntPersons.SqliteBrowse.Trd_CntPersons_Row { Id = 302, Name = "Jonas Kazlauskas", FllName = "Jonas Kazlauskas", CompanyId = 202, CmpName = "Nordic Tools", FncName = "Director", Phone = "+37046000302" });
    }

    /// <summary>The company's active employees.</summary>
    static partial void AddEmployees(SQLite.SQLiteConnection db)
    {
        db.CreateTable<Org.Employees.SqliteBrowse.Org_Employees_Row>();
        db.Insert(new Org.Employees.SqliteBrowse.Org_Employees_Row { Id = 12, Code = "field", Name = "Tomas Field", FllName = "Tomas Field", FncName = "Mechanic", Mobile = "+37061000012", EMail = "tomas@example.lt" });
        db.Insert(new Org.Employees.SqliteBrowse.Org_Employees_Row { Id = 13, Code = "rasa", Name = "Rasa Vaitkutė", FllName = "Rasa Vaitkutė", FncName = "Service advisor", Phone = "+37052000013", Mobile = "+37061000013" });
    }
}
