// Stand-in for Mono.Android's Android.Telephony: the phone radio, as Android.Device.Phone.Type says.
namespace Android.Telephony
{
    public enum PhoneType { None = 0, Gsm = 1, Cdma = 2, Sip = 3 }

    public partial class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager() { }
        public PhoneType PhoneType => Device.Phone.Type;
    }
}
