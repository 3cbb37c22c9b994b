// Stand-in for Mono.Android's Android.Provider: the system settings screens and the content URIs and
// column names of the call log, contacts, media and documents providers.
using Android.Content;
using Uri = Android.Net.Uri;

namespace Android.Provider
{
    public partial class Settings : Java.Lang.Object
    {
        public const string ActionManageOverlayPermission = "android.settings.action.MANAGE_OVERLAY_PERMISSION";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";
        public const string ActionManageAllFilesAccessPermission = "android.settings.MANAGE_ALL_FILES_ACCESS_PERMISSION";

        /// <summary>Granted unless the host denies android.permission.SYSTEM_ALERT_WINDOW.</summary>
        public static bool CanDrawOverlays(Context context) => Host.Granted(Manifest.Permission.SystemAlertWindow);
    }

    public static partial class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";

        public static partial class Images { public static partial class Media { public static Uri ExternalContentUri { get; } = Uri.Parse("content://media/external/images/media"); } }
        public static partial class Audio { public static partial class Media { public static Uri ExternalContentUri { get; } = Uri.Parse("content://media/external/audio/media"); } }
    }

    public enum CallType { Incoming = 1, Outgoing = 2, Missed = 3, Voicemail = 4, Rejected = 5, Blocked = 6, AnsweredExternally = 7 }

    public static partial class CallLog
    {
        public const string Authority = "call_log";

        public static partial class Calls
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://call_log/calls");
            public const string Id = "_id";
            public const string Number = "number";
            public const string Date = "date";
            public const string Duration = "duration";
            public const string Type = "type";
            public const string CachedName = "name";
            public const string New = "new";
            public const string IsRead = "is_read";
        }
    }

    public static partial class ContactsContract
    {
        public const string Authority = "com.android.contacts";
        public static Uri AuthorityUri { get; } = Uri.Parse("content://com.android.contacts");

        public static partial class Contacts
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/contacts");
            public static Uri ContentLookupUri { get; } = Uri.Parse("content://com.android.contacts/contacts/lookup");
            public static partial class InterfaceConsts
            {
                public const string Id = "_id";
                public const string DisplayName = "display_name";
                public const string LookupKey = "lookup";
                public const string HasPhoneNumber = "has_phone_number";
            }
        }

        public static partial class RawContacts
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/raw_contacts");
            public static partial class InterfaceConsts
            {
                public const string Id = "_id";
                public const string ContactId = "contact_id";
                public const string AccountType = "account_type";
                public const string AccountName = "account_name";
                public const string Deleted = "deleted";
            }
        }

        public static partial class Data
        {
            public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/data");
            public static partial class InterfaceConsts
            {
                public const string Id = "_id";
                public const string RawContactId = "raw_contact_id";
                public const string ContactId = "contact_id";
                public const string Mimetype = "mimetype";
                public const string DisplayName = "display_name";
                public const string LookupKey = "lookup";
                public const string Data1 = "data1", Data2 = "data2", Data3 = "data3", Data4 = "data4", Data5 = "data5",
                    Data6 = "data6", Data7 = "data7", Data8 = "data8", Data9 = "data9", Data10 = "data10",
                    Data11 = "data11", Data12 = "data12", Data13 = "data13", Data14 = "data14", Data15 = "data15";
            }
        }

        public static partial class PhoneLookup
        {
            public static Uri ContentFilterUri { get; } = Uri.Parse("content://com.android.contacts/phone_lookup");
        }

        public static partial class CommonDataKinds
        {
            public static partial class StructuredName
            {
                public const string ContentItemType = "vnd.android.cursor.item/name";
                public const string DisplayName = "data1";
                public static partial class InterfaceConsts { public const string Data1 = "data1"; }
            }

            public static partial class Phone
            {
                public const string ContentItemType = "vnd.android.cursor.item/phone_v2";
                public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/data/phones");
                public const string Number = "data1";
                public static partial class InterfaceConsts { public const string Type = "data2"; public const string Label = "data3"; public const string Data1 = "data1"; }
            }

            public static partial class Email
            {
                public const string ContentItemType = "vnd.android.cursor.item/email_v2";
                public static Uri ContentUri { get; } = Uri.Parse("content://com.android.contacts/data/emails");
                public const string Address = "data1";
                public static partial class InterfaceConsts { public const string Type = "data2"; public const string Label = "data3"; public const string Data1 = "data1"; }
            }

            public static partial class Organization
            {
                public const string ContentItemType = "vnd.android.cursor.item/organization";
                public const string Company = "data1";
                public const string Title = "data4";
            }

            public static partial class Note
            {
                public const string ContentItemType = "vnd.android.cursor.item/note";
                public const string NoteColumn = "data1";
            }
        }
    }

    /// <summary>Document URIs have the form content://AUTHORITY/document/ID (or .../tree/ID/document/ID).</summary>
    public static partial class DocumentsContract
    {
        /// <summary>
        /// The context is ignored and any content URI with a document-shaped path passes, while
        /// Android's IsDocumentUri also uses the context to check that the authority belongs to an
        /// installed documents provider.
        /// </summary>
        public static bool IsDocumentUri(Context context, Uri uri)
        {
            var s = uri?.PathSegments;
            if (uri?.Scheme != "content" || s == null) return false;
            return s.Count == 2 && s[0] == "document" || s.Count == 4 && s[0] == "tree" && s[2] == "document";
        }

        public static string GetDocumentId(Uri documentUri)
        {
            var s = documentUri.PathSegments;
            var i = s.IndexOf("document");
            return i >= 0 && i + 1 < s.Count ? s[i + 1] : throw new System.ArgumentException("Invalid URI: " + documentUri);
        }
    }
}
