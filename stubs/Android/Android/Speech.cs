// Stand-in for Mono.Android's Android.Speech.Tts: the app names the namespace in a using directive and calls nothing in it.
namespace Android.Speech.Tts
{
    public partial class TextToSpeech : Java.Lang.Object { }
}
