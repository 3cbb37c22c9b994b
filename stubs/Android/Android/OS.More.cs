// Stand-in for Mono.Android's Android.OS extras: shared storage folders (under the host's data folder),
// SystemClock, Handler/Looper posting to the host's UI thread, the vibrator, and Bundle.Empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Android.OS
{
    public partial class Bundle
    {
        public static Bundle Empty { get; } = new Bundle();
    }

    public static partial class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDcim = "DCIM";
        public const string DirectoryMusic = "Music";
        public const string DirectoryMovies = "Movies";

        /// <summary>The phone's shared storage: DataDir/sdcard.</summary>
        public static Java.IO.File ExternalStorageDirectory => Folder("");
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Folder(type ?? "");
        public static string ExternalStorageState => "mounted";
        /// <summary>Granted unless the host denies android.permission.MANAGE_EXTERNAL_STORAGE.</summary>
        public static bool IsExternalStorageManager => Host.Granted(Manifest.Permission.ManageExternalStorage);

        static Java.IO.File Folder(string type)
        {
            var path = Path.Combine(Host.DataDir, "sdcard", type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path.TrimEnd('/', '\\'));
        }
    }

    public static partial class SystemClock
    {
        public static long ElapsedRealtime() => System.Environment.TickCount64;
        public static long UptimeMillis() => System.Environment.TickCount64;
    }

    public sealed partial class Looper : Java.Lang.Object
    {
        Looper() { }
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => Host.OnUiThread ? MainLooper : null;
    }

    /// <summary>Posts work to the host's UI thread; delayed work is posted once its delay has passed.</summary>
    public partial class Handler : Java.Lang.Object
    {
        int generation;
        public Handler() { }
        public Handler(Looper looper) { }

        public bool Post(Action action) { int g = generation; Host.Post(() => { if (g == generation) action(); }); return true; }
        public bool Post(Java.Lang.IRunnable runnable) => Post(runnable.Run);
        public bool PostDelayed(Action action, long delayMillis)
        {
            int g = generation;
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis))).ContinueWith(_ => { if (g == generation) Post(action); });
            return true;
        }
        public bool PostDelayed(Java.Lang.IRunnable runnable, long delayMillis) => PostDelayed(runnable.Run, delayMillis);
        /// <summary>Drops everything posted and not yet run (the token is not used: all of it goes).</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => generation++;
        public Looper Looper => Looper.MainLooper;
    }

    public partial class Vibrator : Java.Lang.Object
    {
        internal Vibrator() { }
        public bool HasVibrator => true;
        public void Vibrate(long milliseconds) => Device.Vibrations.Add(milliseconds);
        public void Cancel() { }
    }
}

namespace Android
{
    public static partial class Device
    {
        static List<long> vibrations;
        /// <summary>How long the app asked the phone to vibrate, each time.</summary>
        public static List<long> Vibrations
        {
            get
            {
                if (vibrations == null) { vibrations = new(); Host.Reset_ += () => vibrations.Clear(); }
                return vibrations;
            }
        }
    }
}
