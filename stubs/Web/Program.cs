// Stand-in for the web hosts the app reaches (vendor service, APK download, file store, SMS gateway, SMTP): the command that serves them.
using System.Runtime.InteropServices;
using Web;

const string usage = "usage: dotnet run --project stubs/Web -- FOLDER PORT [--apk-version N] [--apk FILE] [--web-user U] [--web-password P]\n" +
    "       [--smtp-port N] [--smtp-user U] [--smtp-password P] [--sms-login L] [--sms-key K]";
if (args.Length < 2 || !int.TryParse(args[1], out int port) || args.Length % 2 != 0)
{
    Console.Error.WriteLine(usage);
    return 2;
}
var options = new WebOptions();
for (int i = 2; i < args.Length; i += 2)
{
    string value = args[i + 1];
    switch (args[i])
    {
        case "--apk-version": options.ApkVersion = int.Parse(value); break;
        case "--apk": options.ApkFile = Path.GetFullPath(value); break;
        case "--web-user": options.WebUser = value; break;
        case "--web-password": options.WebPassword = value; break;
        case "--smtp-port": options.SmtpPort = int.Parse(value); break;
        case "--smtp-user": options.SmtpUser = value; break;
        case "--smtp-password": options.SmtpPassword = value; break;
        case "--sms-login": options.SmsLogin = value; break;
        case "--sms-key": options.SmsApiKey = value; break;
        default:
            Console.Error.WriteLine("unknown option " + args[i]);
            Console.Error.WriteLine(usage);
            return 2;
    }
}

using WebStandIn web = WebStandIn.Start(args[0], port, options);
Console.WriteLine($"http_proxy={web.ProxyUrl} https_proxy={web.ProxyUrl}");
Console.WriteLine($"FilesUrl: {web.FilesUrl}");
Console.WriteLine($"SMTP: localhost:{web.SmtpPort}");
Console.WriteLine($"PEM (add to SSL_CERT_FILE): {string.Join(" ", web.PemPaths)}");
Console.WriteLine($"Kept: {web.FilesFolder}, {web.SmsFolder}, {web.MailFolder}");

var stop = new ManualResetEventSlim();
using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); });
using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); });
stop.Wait();
return 0;
