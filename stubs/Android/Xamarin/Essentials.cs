// Stand-in for Xamarin.Essentials' Platform: initialisation with the application, recorded.
namespace Xamarin.Essentials
{
    public static partial class Platform
    {
        public static Android.Content.Context AppContext { get; private set; }
        public static void Init(Android.App.Application application) => AppContext = application;
    }
}
