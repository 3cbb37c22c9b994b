/*
 * Maps the SMS service's XML reply, which holds an optional SMS id on the phone element and an
 * error code that ErrorText turns into a message.
 */
using System.Xml.Serialization;
using Optimum.Library;

namespace Optimum.Scr.SmsMessageXml
{
    [XmlRoot("response")]
    public class Response
    {
        [XmlElement("phone")]
        public Phone Result;

        [XmlElement("error")]
        public string Error;

        [XmlIgnore]
        public string ErrorText
        {
            get
            {
                // Returns null when there is no error, and a generic message for codes not in the
                // table.
                if (Error.HasValue())
                {
                    if (SmsMessage.ErrorTexts.ContainsKey(Error)) return SmsMessage.ErrorTexts[Error];
                    else return "Unspecified error.";
                }
                else return null;
            }
        }
    }

    public class Phone
    {
        [XmlAttribute("id_sms")]
        public string SmsId;
    }
}
