/*
 * Sends one SMS through an HTTP GET to a remote service. Send first fetches a timestamp from the
 * service. It then signs the login, phone digits, result type, sender, text, timestamp and key
 * with an MD5 hex digest, and sends the same values in the query string. The XML reply is read
 * into Response, and a non-empty error code becomes an exception whose text comes from ErrorTexts.
 * Send overwrites the stored phone number and text, so the object keeps the cleaned values
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Optimum.Library;
using Optimum.Org;
using Optimum.Scr.SmsMessageXml;

namespace Optimum.Scr
{
    public class SmsMessage
    {
        private const string Login = "YOUR_LOGIN";
        private const string ApiKey = "YOUR_API_KEY";
        private const string Plus = "+";
        private string phoneNo;
        private string text;

        public SmsMessage(string phoneNo, string text)
        {
            // ToStr runs before the null check, so the exception fires only when ToStr itself
            // returns null.
            this.phoneNo = phoneNo.ToStr() ?? throw new ArgumentNullException(nameof(phoneNo));
            this.text = text.ToStr() ?? throw new ArgumentNullException(nameof(text));
        }

        public void Send()
        {
            // Fails before any network call when no sender name is set.
            if (!Settings.CacheSmsSender.HasValue()) throw new Exception(Resx.Optimum.Scr.SmsMessage.xSecurity_module_SMS_sender_is_not_specified);

            // The number goes through the phone editor's formatter first, then every non-digit is
            // removed. For example, "+370 600 12345" becomes "37060012345" if Format returns it
            // unchanged.
            phoneNo = Regex.Replace(Org.Phone.Editor.Format(phoneNo), "[^0-9]+", "");

            // Each plus sign in the text becomes a space before signing. The signature is
            // therefore computed over the same text that is later escaped into the query.
            text = text.Replace(Plus[0], ' ');

            string timeStamp = GetTimeStamp();
            // The values are joined with no separators, in this fixed order. Changing the order or
            // any one value changes the digest.
            string input = Tools.Arguments("{0}{1}{2}{3}{4}{5}{6}", Login, phoneNo, Url.ResultType, Settings.CacheSmsSender, text, timeStamp, ApiKey);
            string sign = GetMD5Hash(input);
            // Only the text is percent-escaped. The phone is already digits, and the other values
            // are sent as they are.
            string urlParameters = Tools.Arguments("login={0}&signature={1}&phone={2}&text={3}&sender={4}&timestamp={5}&return={6}", Login, sign, phoneNo, Uri.EscapeDataString(text), Settings.CacheSmsSender, timeStamp, Url.ResultType);
            string url = Tools.Arguments("{0}{1}?{2}", Url.Address, Url.Send, urlParameters);

            // Sets TLS 1.2 for the whole process before the request; GetTimeStamp does the same.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (HttpClient httpClient = new HttpClient())
            {
                var response = httpClient.GetAsync(new Uri(url));
                response.Wait();
                if (response.Result.IsSuccessStatusCode)
                {
                    var content = response.Result.Content.ReadAsStringAsync();
                    content.Wait();

                    XmlSerializer serializer = new XmlSerializer(typeof(global::Optimum.Scr.SmsMessageXml.Response));
                    
                    using (StringReader reader = new StringReader(content.Result))
                    {
                        global::Optimum.Scr.SmsMessageXml.Response responseXml = (global::Optimum.Scr.SmsMessageXml.Response)serializer.Deserialize(reader);
                        // A success status is not enough on its own. The service can report
                        // failure inside the XML, and a non-empty error code is turned into an
                        // exception.
                        if (responseXml.Error.HasValue()) throw new Exception(responseXml.ErrorText);
                    }
                }
                else
                {
                    // On a non-success HTTP status, the message holds the reason phrase and the
                    // full request URL.
                    throw new Exception(Tools.Arguments("{0}\n\nKlaida su metodu {1}.", response.Result.ReasonPhrase, url));
                }
            }
        }

        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes as 32 lowercase hex characters, two per byte.
        /// </summary>
        private static string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                    sb.Append(hashBytes[i].ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns the service's timestamp body as received, with no trimming. A non-success status
        /// throws instead.
        /// </summary>
        private static string GetTimeStamp()
        {
            string o = null;
            string url = Tools.Arguments("{0}{1}", Url.Address, Url.TimeStamp);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (HttpClient httpClient = new HttpClient())
            {
                var response = httpClient.GetAsync(new Uri(url));
                response.Wait();
                if (response.Result.IsSuccessStatusCode)
                {
                    var content = response.Result.Content.ReadAsStringAsync();
                    content.Wait();
                    o = content.Result;
                }
                else
                {
                    throw new Exception(Tools.Arguments("{0}\n\nKlaida su metodu {1}.", response.Result.ReasonPhrase, url));
                }
            }
            return o;
        }

        /// <summary>
        /// Maps codes from the reply's error element to English messages. Response.ErrorText looks
        /// codes up here and uses a generic text for unknown ones.
        /// </summary>
        public static Dictionary<string, string> ErrorTexts = new Dictionary<string, string>()
        {
            { "000", "Service unavailable."},
            { "1", "Signature not specified."},
            { "2", "Login not specified."},
            { "3", "Text not specified."},
            { "4", "Phone number not specified."},
            { "5", "Sender not specified."},
            { "6", "Invalid signature."},
            { "7", "Invalid login."},
            { "8", "Invalid sender name."},
            { "9", "Sender name not registered."},
            { "10", "Sender name not approved."},
            { "11", "There are forbidden words in the text."},
            { "12", "Error in SMS sending."},
            { "13", "Phone number is in the stop list. SMS sending to this number is forbidden."},
            { "14", "There are more than 50 numbers in the request."},
            { "15", "List not specified."},
            { "16", "Invalid phone number."},
            { "17", "SMS ID not specified."},
            { "18", "Status not obtained."},
            { "19", "Empty response."},
            { "20", "The number already exists."},
            { "21", "No name."},
            { "22", "Template already exists."},
            { "23", "Month not specifies."},
            { "24", "Timestamp not specified."},
            { "25", "Error in access to the list."},
            { "26", "There are no numbers in the list."},
            { "27", "No valid numbers."},
            { "28", "Date of start not specified."},
            { "29", "Date of end not specified."},
            { "30", "No date."},
            { "31", "Closing direction to the user."},
            { "32", "Not enough money."}
        };
        /// <summary>
        /// Parts of the service URL: the base address, the two script names and the requested reply
        /// format. The reply format is also part of the signature.
        /// </summary>
        private static class Url
        {
            public static string Address = "https://sms.baltneta.lt/external/get/";
            public static string TimeStamp = "timestamp.php";
            public static string Send = "send.php";
            public static string ResultType = "xml";
        }
    }
}
