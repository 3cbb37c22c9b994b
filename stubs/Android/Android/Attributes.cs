// Stand-in for Mono.Android's manifest attributes (Android.App, Android.Content), Android.Content.PM
// and Android.Runtime: the host reads the attributes to find the launcher, intent filters and receivers.
using System;
using System.Collections.Generic;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public string TaskAffinity { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public string DataMimeType { get; set; }
        public bool AutoVerify { get; set; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Value { get; set; }
        public string Resource { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
        public string Permission { get; set; }
        public Content.PM.ForegroundService ForegroundServiceType { get; set; }
    }
}

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }
        public string[] Authorities { get; }
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool Syncable { get; set; }
        public bool GrantUriPermissions { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 0x10, KeyboardHidden = 0x20, Navigation = 0x40,
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800,
        Density = 0x1000, LayoutDirection = 0x2000, ColorMode = 0x4000, FontScale = 0x40000000
    }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, FullSensor = 10, Locked = 14 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Permission { Granted = 0, Denied = -1 }
    [Flags]
    public enum ForegroundService { None = 0, TypePhoneCall = 4, TypeDataSync = 1 }

    [Flags]
    public enum PackageInfoFlags { None = 0, Activities = 1, Signatures = 0x40, Permissions = 0x1000, SigningCertificates = 0x8000000 }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
        public long FirstInstallTime { get; set; }
        public long LastUpdateTime { get; set; }
    }

    /// <summary>Answers the app's own version, taken from the app assembly.</summary>
    public partial class PackageManager : Java.Lang.Object
    {
        internal static PackageManager Instance { get; } = new PackageManager();
        public const string FeatureTelephony = "android.hardware.telephony";
        public const string FeatureCamera = "android.hardware.camera";
        public const string FeatureMicrophone = "android.hardware.microphone";

        /// <summary>
        /// The flags are ignored: signatures are always filled in here, while Android fills them
        /// only when the signatures flag is asked for.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, 0);
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Only the app's own package is known here; Android finds other installed packages
            // too.
            if (packageName != Host.PackageName) throw new NameNotFoundException(packageName);
            var name = Host.App?.GetName();
            var version = name?.Version ?? new Version(1, 0);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}",
                VersionCode = version.Major * 10000 + version.Minor * 100 + Math.Max(version.Build, 0),
                LongVersionCode = version.Major * 10000 + version.Minor * 100 + Math.Max(version.Build, 0),
                Signatures = new[] { new Signature(Convert.ToHexString(name?.GetPublicKey() ?? Array.Empty<byte>()).ToLowerInvariant()) },
            };
        }
        /// <summary>
        /// Always true here, whatever the feature; Android answers by what the device has.
        /// </summary>
        public bool HasSystemFeature(string name) => true;
        /// <summary>
        /// Always null here; Android gives the launcher intent of an installed package that has
        /// one.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName) => null;

        public partial class NameNotFoundException : Exception { public NameNotFoundException(string name) : base(name) { } }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; }
        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { public bool AllMembers { get; set; } }

    public interface IJavaObject : IDisposable { IntPtr Handle { get; } }

    public static class Extensions
    {
        /// <summary>Java's cast: the stand-in's objects are already what they are.</summary>
        public static T JavaCast<T>(this object instance) where T : class => (T)instance;
    }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.Content.PM
{
    public partial class Signature : Java.Lang.Object
    {
        readonly string chars;
        public Signature(string chars) { this.chars = chars; }
        public string ToCharsString() => chars;
    }

    public partial class PackageInfo
    {
        public Signature[] Signatures { get; set; }
    }

    public partial class PackageManager
    {
        /// <summary>The stand-in reads no APK archive: like Android for a file it cannot parse, it answers null.</summary>
        public PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags) => null;
    }
}
