// Stand-in for Mono.Android's Android.Manifest: the permission names the app asks for.
namespace Android
{
    public static partial class Manifest
    {
        public static partial class Permission
        {
            /// <summary>
            /// Only these permission names are defined; Android's Manifest.Permission has many
            /// more.
            /// </summary>
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string Camera = "android.permission.CAMERA";
            public const string ManageExternalStorage = "android.permission.MANAGE_EXTERNAL_STORAGE";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadCallLog = "android.permission.READ_CALL_LOG";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string SendSms = "android.permission.SEND_SMS";
            public const string SystemAlertWindow = "android.permission.SYSTEM_ALERT_WINDOW";
            public const string WriteCallLog = "android.permission.WRITE_CALL_LOG";
            public const string WriteContacts = "android.permission.WRITE_CONTACTS";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
