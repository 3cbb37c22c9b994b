using System.Reflection;
using System.Runtime.InteropServices;
using Android;
using Android.Graphics;
using SqlServer;
using Web;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Optimum.Tests;

/// <summary>
/// A fresh phone for each test: the app's data folder (HOME) is a new temporary folder, the
/// stand-in host is reset, and the app's static caches in Settings are dropped. Beside it runs a
/// fresh stand-in SQL Server (the ERP database with no rows, on a free port) and, for the whole
/// test process, the stand-in web hosts, which the app reaches through its proxy setting.
/// </summary>
public abstract class Phone : IDisposable
{
    protected readonly string Home = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "optimum-tests", Guid.NewGuid().ToString("N"));

    /// <summary>The stand-in SQL Server of this test.</summary>
    protected readonly StandIn Erp;

    /// <summary>The stand-in web hosts: vendor service, file store, SMS gateway and SMTP.</summary>
    protected static readonly WebStandIn WebHosts;

    static readonly string template = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "optimum-tests", "erp-" + Guid.NewGuid().ToString("N"));

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    static Phone()
    {
        // One certificate and one empty ERP database for the process, copied for each test.
        StandIn.Start(template, 0, seed: false).Dispose();
        WebHosts = WebStandIn.Start(template + "-web", 0, new WebOptions { WebUser = "web", WebPassword = "webpass" });
        var bundle = template + ".pem";
        File.WriteAllText(bundle, string.Concat(WebHosts.PemPaths.Prepend(System.IO.Path.Combine(template, "localhost.pem")).Select(File.ReadAllText)));
        // The app's TLS checks read the trusted certificates through OpenSSL, which takes them from the
        // process's native environment.
        setenv("SSL_CERT_FILE", bundle, 1);
        Environment.SetEnvironmentVariable("http_proxy", WebHosts.ProxyUrl);
        Environment.SetEnvironmentVariable("https_proxy", WebHosts.ProxyUrl);
    }

    protected Phone()
    {
        Environment.SetEnvironmentVariable("HOME", Home);
        Host.App = typeof(Startup).Assembly;
        Host.Reset(Home);
        Restart();
        var folder = System.IO.Path.Combine(Home, "erp");
        Directory.CreateDirectory(folder);
        foreach (var name in new[] { "ERP.db", "localhost.pfx", "localhost.pem" })
            File.Copy(System.IO.Path.Combine(template, name), System.IO.Path.Combine(folder, name));
        Erp = StandIn.Start(folder, 0);
    }

    /// <summary>Ends the app and starts its process again on the same data folder: no screens, no static state.</summary>
    protected void Restart()
    {
        Host.Restart();
        // A new process speaks the phone's language, whatever the last one was set to.
        Host.Run(() => Library.Language.SetUiLanguage(Library.Language.Default), quietMs: 0);
        Library.Language.SetUiLanguage(Library.Language.Default);
        Mbl.PhoneService.AllCalls = new();
        typeof(Mbl.PhoneService).GetProperty(nameof(Mbl.PhoneService.OngoingCall)).SetValue(null, null);
        Mbl.PhoneService.activity = null;
        ((Library.Server)typeof(Settings).GetField("_server", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Disconnect();
        foreach (var f in typeof(Settings).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            if (f.Name.StartsWith("_") && !f.IsInitOnly && f.FieldType != typeof(Library.Server))
            {
                if (f.GetValue(null) is IDisposable d) d.Dispose();
                f.SetValue(null, null);
            }
    }

    /// <summary>Runs T-SQL on the stand-in SQL Server as its owner, as the ERP's other users put their rows.</summary>
    protected List<object[]> Sql(string batch)
    {
        var results = Erp.Run(batch);
        if (results.OfType<SqlServer.Error>().FirstOrDefault() is { } error)
            throw new InvalidOperationException($"{error.Number}: {error.Message} (line {error.Line})");
        return results.OfType<Rows>().LastOrDefault()?.Values.ToList() ?? new();
    }

    /// <summary>The one value a query gives.</summary>
    protected object Cell(string query) => Sql(query).Single()[0];

    /// <summary>
    /// What every signed-in phone needs on the server: the login and its employee, the settings rows, and the
    /// user's rights on every object the app's screens name.
    /// </summary>
    protected void Basics()
    {
        var objects = typeof(Settings).Assembly.GetTypes()
            .SelectMany(t => t.GetCustomAttributes<Library.PermissionAttribute>(false)).Select(p => p.ObjectId).Distinct();
        Sql(@"
            insert into Logins (Name, Password) values ('field', 'secret')
            insert into Functions (Id, Name) values (1, 'Technician')
            insert into Departments (Id, FllCode, Name, Active) values (1, 'SRV', 'Service', 1)
            insert into Employees (Id, Code, FllName, FunctionId, DepartmentId, Active, Phone, Mobile, EMail) values (7, 'field', 'Jonas Field', 1, 1, 1, '+37052000007', '+37060000007', 'field@example.com')
            insert into ScrSettings (ModuleId, IntCntCode, IntAcsCode, NtnAcsCode, SmsSender) values ('Scr', '370', '00', '8', 'Example')
            insert into OrgSettings (CmpName, CmpCode, CmpEMail) values ('Example Ltd', '100', 'office@example.com')
            insert into TrdSettings (OrdTrnTypeId, InvTrnTypeId, RtrTrnTypeId, PrcOrdTrnTypeId, PrcInvTrnTypeId, PrcRtrTrnTypeId, StcRcpVchTrnTypeId, StcExpVchTrnTypeId, StcTrnVchTrnTypeId)
                values ('ORD', 'INV', 'RTR', 'PORD', 'PINV', 'PRTR', 'SRV', 'SEV', 'STV')
            insert into GrgSettings (WrkTrnTypeId) values ('WRK')
            insert into DbaSettings (WebUsername, WebPassword, FilesUrl) values ('web', 'webpass', '" + WebHosts.FilesUrl + @"')
            insert into UsrObjects (UserId, ObjectId, VwData, InsData, UpdData, DltData, VwAttachments, InsAttachments, DltAttachments)
            " + string.Join("\nunion all ", objects.Select(o => $"select 'field', '{o}', 1, 1, 1, 1, 1, 1, 1")));
    }

    /// <summary>
    /// Signs in from a fresh phone's Settings screen as a user does: the server, database, user and password typed,
    /// Save, the phone app role granted, Save again; the app connects, syncs and opens its first screen.
    /// </summary>
    protected void SignIn(string password = "secret")
    {
        Host.Launch();
        Host.Input("type serverName localhost:" + Erp.Port);
        Host.Input("type databaseName ERP");
        Host.Input("type userName field");
        Host.Input("type userPassword " + password);
        Host.Input("tap Save");
        Host.Input("dialog Set as default");
        Host.Input("tap Save");
    }

    /// <summary>Opens the drawer unless it is open, expands the group unless its entry shows, and taps the group's entry
    /// with that title, as a user reaches a screen from the main menu.</summary>
    protected static void OpenFromMenu(string group, string title)
    {
        if (Host.Find("activityBaseMenu") == null)
            Host.Input("tap home");
        List<string> Entries()
        {
            var items = Host.Screen().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith('#')).ToList();
            return items.Skip(items.FindIndex(l => l.EndsWith(" " + group))).Where(l => l.EndsWith(" " + title)).ToList();
        }
        if (Entries().Count == 0) Host.Input("tap " + group);
        Host.Input("item activityBaseMenu " + Entries()[0].Split(' ')[0].TrimStart('#'));
    }

    /// <summary>A picture of a bar code (QR by default), as the camera would see it.</summary>
    protected static Bitmap BarcodePicture(string text, ZXing.BarcodeFormat format = ZXing.BarcodeFormat.QR_CODE)
    {
        int width = format == ZXing.BarcodeFormat.QR_CODE ? 200 : 400, height = format == ZXing.BarcodeFormat.QR_CODE ? 200 : 100;
        var data = new ZXing.BarcodeWriterPixelData { Format = format, Options = new ZXing.Common.EncodingOptions { Width = width, Height = height } }.Write(text);
        var bitmap = Bitmap.CreateBitmap(data.Width, data.Height, Bitmap.Config.Argb8888);
        for (int y = 0; y < data.Height; y++)
            for (int x = 0; x < data.Width; x++)
                bitmap.SetPixel(x, y, data.Pixels[(y * data.Width + x) * 4] == 0 ? unchecked((int)0xff000000) : -1);
        return bitmap;
    }

    public void Dispose()
    {
        Restart();
        Erp.Dispose();
    }
}
