// Stand-in for the SMS gateway (https://sms.baltneta.lt/external/get/): timestamp.php and the signed send.php.
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Web;

sealed class SmsGateway
{
    public const string Host = "sms.baltneta.lt";
    private const string TimeStampPath = "/external/get/timestamp.php";
    private const string SendPath = "/external/get/send.php";

    private readonly string folder;
    private readonly WebOptions options;
    private readonly object gate = new();

    public SmsGateway(string folder, WebOptions options)
    {
        this.folder = Path.Combine(folder, "sms");
        Directory.CreateDirectory(this.folder);
        this.options = options;
    }

    public HttpAnswer Handle(HttpRequest request, string target)
    {
        int mark = target.IndexOf('?');
        string path = mark < 0 ? target : target.Substring(0, mark);
        if (request.Method != "GET")
            return HttpAnswer.Plain(405);
        if (path == TimeStampPath)
            return HttpAnswer.Text(200, "text/html; charset=utf-8", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
        if (path == SendPath)
            return Send(Query(mark < 0 ? "" : target.Substring(mark + 1)));
        return HttpAnswer.Plain(404);
    }

    /// <summary>Checks the parameters and the signature, md5(login phone return sender text timestamp
    /// key) in lower-case hex, keeps the message as sms/N.txt and answers with its id.</summary>
    private HttpAnswer Send(Dictionary<string, string> query)
    {
        string Get(string name) => query.TryGetValue(name, out string value) && value != "" ? value : null;
        string signature = Get("signature"), login = Get("login"), text = Get("text"), phone = Get("phone"),
            sender = Get("sender"), timeStamp = Get("timestamp"), result = Get("return") ?? "";

        string error =
            signature == null ? "1" :
            login == null ? "2" :
            text == null ? "3" :
            phone == null ? "4" :
            sender == null ? "5" :
            timeStamp == null ? "24" :
            login != options.SmsLogin ? "7" :
            !phone.All(char.IsAsciiDigit) ? "16" :
            signature != Md5(login + phone + result + sender + text + timeStamp + options.SmsApiKey) ? "6" :
            null;
        if (error != null)
            return Xml($"<response><error>{error}</error></response>");

        int id;
        // No text message is sent to the phone, as the gateway would do. The message is kept as
        // the next free N.txt instead, counting on from the number of .txt files already there.
        // With 1.txt and 3.txt present, the count gives 3, which is taken, so the message becomes
        // 4.txt.
        lock (gate)
        {
            id = Directory.GetFiles(folder, "*.txt").Length + 1;
            while (File.Exists(Path.Combine(folder, id + ".txt")))
                id++;
            File.WriteAllText(Path.Combine(folder, id + ".txt"), $"Phone: {phone}\nSender: {sender}\n\n{text}", new UTF8Encoding(false));
        }
        return Xml($"<response><phone id_sms=\"{id}\">{SecurityElement.Escape(phone)}</phone></response>");
    }

    private static HttpAnswer Xml(string body) =>
        HttpAnswer.Text(200, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + body);

    /// <summary>The query's values percent-decoded (a '+' stays a '+': the app sends spaces as %20).</summary>
    private static Dictionary<string, string> Query(string query)
    {
        var values = new Dictionary<string, string>();
        foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int equals = pair.IndexOf('=');
            string name = equals < 0 ? pair : pair.Substring(0, equals);
            values[Uri.UnescapeDataString(name)] = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1));
        }
        return values;
    }

    private static string Md5(string input) =>
        Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));
}
