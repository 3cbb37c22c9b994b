using System.Reflection;
using Android;
using Optimum.Library;

namespace Optimum;

/// <summary>
/// What a sync with the server leaves on a phone: the connection preferences saved for this app
/// version, and the SQLite cache (custom namespaces, database types, the user's object
/// permissions, and the rows of the cached lists), written through the app's own Settings.
/// The server named is this machine, where no ERP database answers.
/// </summary>
public static partial class SyncedPhone
{
    static readonly string[] textTypes =
    {
        "dtAddress", "dtAddressee", "dtArtBarCode", "dtArtCode", "dtArtGroupId", "dtArtName", "dtArtType", "dtAtcName", "dtBankId",
        "dtBnkAccountNo", "dtCarMark", "dtCarRegistrationNo", "dtCmpCode", "dtCmpName", "dtCntPrsFncName", "dtCntPrsGrpFllCode",
        "dtCntPrsGrpName", "dtCurrencyId", "dtDocumentNo", "dtDprFllCode", "dtDprName", "dtEMail", "dtEmpCode", "dtFlCnsTpName",
        "dtFlTpName", "dtFllName", "dtFrsName", "dtJobTpName", "dtLstName", "dtMeasureId", "dtNotes", "dtPhone", "dtPrjFllCode",
        "dtPrjName", "dtPrtCode", "dtPrtName", "dtPstCode", "dtSmlNotes", "dtStcExpTpFllCode", "dtStcExpTpName", "dtStcRcpTpFllCode",
        "dtStcRcpTpName", "dtStrFllCode", "dtStrLocation", "dtStrName", "dtTrackingNo", "dtWwwAddress",
    };
    static readonly (string name, int precision, int scale)[] numberTypes =
    {
        ("dtAmount", 19, 2), ("dtCarRun", 10, 0), ("dtCount", 10, 0), ("dtDiscount", 5, 2), ("dtFlQuantity", 9, 2), ("dtHours", 9, 2),
        ("dtMargin", 5, 2), ("dtQuantity", 19, 4), ("dtSlsUntPrice", 19, 4), ("dtUntCost", 19, 4), ("dtVatTariff", 5, 2),
    };

    /// <summary>Prepares the data folder home; the app's static caches must not yet be loaded.</summary>
    public static void Prepare(string home, params string[] customNamespaces)
    {
        Environment.SetEnvironmentVariable("HOME", home);
        Directory.CreateDirectory(home);
        Host.App = typeof(Settings).Assembly;
        Host.DataDir = home;

        var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context).Edit();
        prefs.PutString("serverName", Crypto.EncryptServerName("localhost"));
        prefs.PutString("databaseName", "ERP");
        prefs.PutString("userName", "field");
        prefs.PutString("userPassword", "secret");
        prefs.PutString("cacheServerName", Crypto.EncryptServerName("localhost"));
        prefs.PutString("cacheDatabaseName", "ERP");
        prefs.PutString("cacheUserName", "field");
        prefs.PutString("cacheUserPassword", "secret");
        prefs.PutString("cacheVersion", Settings.Version);
        prefs.PutString("language", "en");
        prefs.PutBoolean("useWiFiNetwork", true);
        prefs.PutBoolean("useMobileNetwork", true);
        prefs.PutString("autorefreshInterval", Settings.DefaultAutorefreshInterval);
        prefs.PutBoolean("defaultPhoneAppChecked", true);
        prefs.PutBoolean("serverCorrect", true);
        prefs.PutString("cacheCmpName", "Example Ltd");
        prefs.Commit();

        var db = Settings.Sqlite;
        db.CreateTable<CustomNamespace>();
        foreach (var name in customNamespaces) db.Insert(new CustomNamespace { Name = name });
        db.CreateTable<DbType>();
        foreach (var name in textTypes) db.InsertOrReplace(new DbType { Name = name, MaxLength = 100 });
        foreach (var (name, precision, scale) in numberTypes) db.InsertOrReplace(new DbType { Name = name, MaxLength = 9, Precision = precision, Scale = scale });
        db.CreateTable<DbObject>();
        db.CreateTable<TrdTrnType>();
        db.CreateTable<GrgTrnType>();
        db.CreateTable<UsrObject>();
        var objects = typeof(Settings).Assembly.GetTypes()
            .SelectMany(t => t.GetCustomAttributes<PermissionAttribute>(false)).Select(p => p.ObjectId).Distinct();
        foreach (var id in objects)
            db.InsertOrReplace(new UsrObject { ObjectId = id, VwData = true, InsData = true, UpdData = true, DltData = true, VwAttachments = true, InsAttachments = true, DltAttachments = true });
        db.CreateTable<Wrk.Tasks.AddableAttachment>();
        db.CreateTable<Wrk.Tasks.UploadableAttachment>();
        AddTasks(db);
        AddClockings(db);
        AddTrips(db);
        AddCompanies(db);
        AddCntPersons(db);
        AddEmployees(db);
        AddOther(db);
    }

    // The cached lists' rows, each list in its own file.
    static partial void AddTasks(SQLite.SQLiteConnection db);
    static partial void AddClockings(SQLite.SQLiteConnection db);
    static partial void AddTrips(SQLite.SQLiteConnection db);
    static partial void AddCompanies(SQLite.SQLiteConnection db);
    static partial void AddCntPersons(SQLite.SQLiteConnection db);
    static partial void AddEmployees(SQLite.SQLiteConnection db);
    static partial void AddOther(SQLite.SQLiteConnection db);
}
