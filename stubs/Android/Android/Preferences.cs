// Stand-in for Mono.Android's Android.Preferences.PreferenceManager: the app's default preferences file.
using Android.Content;

namespace Android.Preferences
{
    public partial class PreferenceManager : Java.Lang.Object
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Open(Host.PackageName + "_preferences");
    }
}
