// Stand-in for AndroidX.Core's compat helpers (ContextCompat, ActivityCompat, ResourcesCompat,
// TextViewCompat, GravityCompat, PackageInfoCompat) and AndroidX.Core.SplashScreen.
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace AndroidX.Core.Content
{
    public partial class ContextCompat : Java.Lang.Object
    {
        public const int ReceiverExported = 2;
        public const int ReceiverNotExported = 4;

        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
        public static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter, int flags) =>
            context.RegisterReceiver(receiver, filter, (ReceiverFlags)flags);
    }
}

namespace AndroidX.Core.Content.Resources
{
    public partial class ResourcesCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetDrawable(id, theme);
        public static ColorStateList GetColorStateList(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetColorStateList(id, theme);
    }
}

namespace AndroidX.Core.Content.Pm
{
    public partial class PackageInfoCompat : Java.Lang.Object
    {
        public static long GetLongVersionCode(PackageInfo info) => info.LongVersionCode;
    }
}

namespace AndroidX.Core.App
{
    public partial class ActivityCompat : global::AndroidX.Core.Content.ContextCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.Widget
{
    public partial class TextViewCompat : Java.Lang.Object
    {
        /// <summary>Text styles are not drawn here; the view keeps its text and state.</summary>
        public static void SetTextAppearance(Android.Views.View textView, int resId) { }
    }
}

namespace AndroidX.Core.View
{
    public partial class GravityCompat : Java.Lang.Object
    {
        public const int Start = 0x800003;
        public const int End = 0x800005;
    }
}

namespace AndroidX.Core.SplashScreen
{
    public partial class SplashScreen : Java.Lang.Object
    {
        SplashScreen(Android.App.Activity activity) { Activity = activity; }
        public Android.App.Activity Activity { get; }
        /// <summary>
        /// This only wraps the activity: no splash is shown and no theme is switched, unlike
        /// AndroidX, which applies the post-splash theme on install.
        /// </summary>
        public static SplashScreen InstallSplashScreen(Android.App.Activity activity) => new SplashScreen(activity);
    }
}
