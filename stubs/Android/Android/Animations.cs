// Stand-in for Mono.Android's Android.Views.Animations: animations are loaded by id and recorded on
// the view that starts them (nothing moves).
namespace Android.Views.Animations
{
    public partial class Animation : Java.Lang.Object
    {
        internal Animation(int resId) { ResourceId = resId; }
        public int ResourceId { get; }
    }

    public static partial class AnimationUtils
    {
        public static Animation LoadAnimation(Content.Context context, int id) => new Animation(id);
    }
}
