// Stand-in for Mono.Android's Android.Net connectivity: the active network as the host sets it in
// Android.Device.Network (Wi-Fi, mobile or none); a change is broadcast as CONNECTIVITY_ACTION.
namespace Android.Net
{
    public enum ConnectivityType { Mobile = 0, Wifi = 1, MobileMms = 2, MobileSupl = 3, MobileDun = 4, MobileHipri = 5, Wimax = 6, Bluetooth = 7, Dummy = 8, Ethernet = 9, Vpn = 17 }

    public partial class Uri : OS.IParcelable
    {
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + Encode(ssp) + (fragment == null ? "" : "#" + Encode(fragment)));
    }

    public partial class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
        internal ConnectivityManager() { }
        /// <summary>Null when the phone has no network.</summary>
        public NetworkInfo ActiveNetworkInfo => Device.Network.Type is ConnectivityType t ? new NetworkInfo(t) : null;
    }

    public partial class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { Type = type; }
        public ConnectivityType Type { get; }
        public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : Type == ConnectivityType.Mobile ? "MOBILE" : Type.ToString().ToUpperInvariant();
        public bool IsConnected => true;
        public bool IsConnectedOrConnecting => true;
        public bool IsAvailable => true;
        public override string ToString() => "[type: " + TypeName + ", state: CONNECTED]";
    }
}

namespace Android
{
    public static partial class Device
    {
        public static partial class Network
        {
            static Network() { Host.Reset_ += () => Type = Net.ConnectivityType.Wifi; }
            /// <summary>The connected network, or null for none. Setting it does not broadcast; use Change.</summary>
            public static Net.ConnectivityType? Type { get; set; } = Net.ConnectivityType.Wifi;

            /// <summary>Switches the network (null: none) and broadcasts CONNECTIVITY_ACTION as the phone does.</summary>
            public static void Change(Net.ConnectivityType? type)
            {
                Type = type;
                OnUiThread(() => Host.SendBroadcast(new Content.Intent(Net.ConnectivityManager.ConnectivityAction)));
            }
        }
    }
}
