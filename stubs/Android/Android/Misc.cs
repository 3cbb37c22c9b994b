// Stand-in for Mono.Android's Android.Locations, Android.Nfc and Android.Gestures: the app names these
// namespaces in using directives and calls nothing in them.
namespace Android.Locations
{
    public partial class LocationManager : Java.Lang.Object { }
}

namespace Android.Nfc
{
    public partial class NfcAdapter : Java.Lang.Object { }
}

namespace Android.Gestures
{
    public partial class Gesture : Java.Lang.Object { }
}
