// Stand-in for Mono.Android's Android.Content.ContentResolver (filled by the content-provider part).
namespace Android.Content
{
    public partial class ContentResolver : Java.Lang.Object
    {
        internal static ContentResolver Instance { get; } = new ContentResolver();
    }
}
