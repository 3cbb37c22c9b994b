// Stand-in for the vendor's web service (DbaService.asmx, SOAP 1.1 GetApkVersion) and its APK download.
using System.Security;
using System.Xml.Linq;

namespace Web;

sealed class VendorService
{
    public const string ServiceHost = "ws.vendor.example";
    public const string ServicePath = "/OptimumWS/DbaService.asmx";
    public const string DownloadHost = "www.vendor.example";
    public const string DownloadPath = "/get/lt.optimum.apk";
    private const string Namespace = "http://www.vendor.example/";
    private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

    private readonly WebOptions options;

    public VendorService(WebOptions options)
    {
        this.options = options;
    }

    /// <summary>POST of a SOAP envelope: GetApkVersion with a User, answered with the version the
    /// stand-in was given, or a SOAP fault.</summary>
    public HttpAnswer Soap(HttpRequest request, string path)
    {
        if (path != ServicePath)
            return HttpAnswer.Plain(404);
        if (request.Method != "POST")
            return HttpAnswer.Plain(405);
        string action = (request.Header("SOAPAction") ?? "").Trim('"');
        if (action != Namespace + "GetApkVersion")
            return Fault("soap:Client", "Server did not recognize the value of HTTP Header SOAPAction: " + action + ".");

        XElement call;
        try
        {
            XDocument envelope = XDocument.Parse(System.Text.Encoding.UTF8.GetString(request.Body));
            call = envelope.Root.Element(XName.Get("Body", SoapNamespace))?.Element(XName.Get("GetApkVersion", Namespace));
        }
        catch (System.Xml.XmlException)
        {
            call = null;
        }
        if (call == null)
            return Fault("soap:Client", "Server was unable to read request.");
        XElement user = call.Element(XName.Get("user", Namespace));
        string userName = user?.Element(XName.Get("UserName", Namespace))?.Value;
        string password = user?.Element(XName.Get("Password", Namespace))?.Value;
        if (options.WebUser != null && (userName != options.WebUser || password != options.WebPassword))
            return Fault("soap:Server", "Incorrect user name or password.");

        return HttpAnswer.Text(200, "text/xml; charset=utf-8",
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            $"<soap:Envelope xmlns:soap=\"{SoapNamespace}\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
            $"<soap:Body><GetApkVersionResponse xmlns=\"{Namespace}\"><GetApkVersionResult>{options.ApkVersion}</GetApkVersionResult></GetApkVersionResponse></soap:Body>" +
            "</soap:Envelope>");
    }

    /// <summary>GET of the APK: the file the stand-in was given, or 404.</summary>
    public HttpAnswer Download(HttpRequest request, string path)
    {
        if (path != DownloadPath || options.ApkFile == null || !File.Exists(options.ApkFile))
            return HttpAnswer.Plain(404);
        if (request.Method != "GET")
            return HttpAnswer.Plain(405);
        return new HttpAnswer(200, "application/vnd.android.package-archive", File.ReadAllBytes(options.ApkFile));
    }

    private static HttpAnswer Fault(string code, string text) =>
        HttpAnswer.Text(500, "text/xml; charset=utf-8",
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            $"<soap:Envelope xmlns:soap=\"{SoapNamespace}\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
            $"<soap:Body><soap:Fault><faultcode>{code}</faultcode><faultstring>{SecurityElement.Escape(text)}</faultstring><detail /></soap:Fault></soap:Body>" +
            "</soap:Envelope>");
}
