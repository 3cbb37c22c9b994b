// Stand-in for Mono.Android's Android.Bluetooth: the adapter and its profile connections, as the host
// sets them in Android.Device.Bluetooth.
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public enum ProfileType { Headset = 1, A2dp = 2, Health = 3, HidDevice = 19, HearingAid = 21, LeAudio = 22 }
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

    public partial class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager() { }
        /// <summary>Null when the phone has no Bluetooth (Device.Bluetooth.Present is false).</summary>
        public BluetoothAdapter Adapter => Device.Bluetooth.Present ? BluetoothAdapter.Instance : null;
    }

    public partial class BluetoothAdapter : Java.Lang.Object
    {
        internal static BluetoothAdapter Instance { get; } = new BluetoothAdapter();
        BluetoothAdapter() { }
        public static BluetoothAdapter DefaultAdapter => Device.Bluetooth.Present ? Instance : null;
        public bool IsEnabled => Device.Bluetooth.Enabled;
        public ProfileState GetProfileConnectionState(ProfileType profile) =>
            Device.Bluetooth.Enabled ? Device.Bluetooth.Profiles.GetValueOrDefault(profile) : ProfileState.Disconnected;
    }
}

namespace Android
{
    public static partial class Device
    {
        public static partial class Bluetooth
        {
            static Bluetooth() { Host.Reset_ += () => { Present = true; Enabled = false; Profiles.Clear(); }; }
            public static bool Present { get; set; } = true;
            public static bool Enabled { get; set; }
            /// <summary>Connection state per profile (e.g. a headset); profiles not listed are disconnected.</summary>
            public static Dictionary<global::Android.Bluetooth.ProfileType, global::Android.Bluetooth.ProfileState> Profiles { get; } = new();
        }
    }
}
