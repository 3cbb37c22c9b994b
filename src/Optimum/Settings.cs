/*
 * Stores connection, network, sync and scanning preferences in the default shared preferences,
 * exposes them as static properties, and edits them on this screen. Connection data comes from the
 * preference fragment, from characters a hardware scanner types (buffered in OnKeyDown, acted on
 * in OnKeyUp), from the camera scanner, or from a link read in OnCreate, and each route runs Save1
 * then Save2. Save1 validates, reconnects the shared static Server and calls RefreshCacheAll to
 * rebuild the SQLite cache tables and reset the lazy static caches. Save2 sets up the sync account
 * and periodic sync and opens the first menu screen, while nested types serve background sync.
 */
using _egarage;
using Android.Accounts;
using Android.App;
using Android.App.Roles;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telecom;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.SplashScreen;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Java.IO;
using Java.Lang;
using Microsoft.Data.SqlClient;
using Optimum.Library;
using Optimum.Wrk.Tasks;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using Java.Util;

namespace Optimum
{
	/// <summary>
	/// Portrait only, and keyboard connect or hide changes are declared as handled by the activity,
	/// so Android does not recreate it and wipe the half-typed scan buffer. The intent filter lets
	/// browsable http links to the configured host open this activity directly; OnCreate then reads
	/// the first path segment of the link.
	/// </summary>
	[Activity(Theme = "@style/OptimumTheme", Exported = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, AutoVerify = true, DataScheme = "http", DataHost = "vendor.example")]
	class Settings : AndroidX.AppCompat.App.AppCompatActivity
	{
		// Placeholder letters read by ParseQuantityBarCodes. Each is compared against a
		// lower-cased rule character, so both upper and lower case work in a rule.
		private const string BarCodePlaceholder = "b";
		private const string QuantityPlaceholder = "q";
		private const string WeightPlaceholder = "w";
		// Request code for the change-default-dialer screen; a Canceled result with this code in
		// OnActivityResult marks the question as answered.
		private const int DefaultDialerRequestCode = 5;
		// Request code used when asking for the overlay permission; a denial with this code sends
		// the user to the overlay settings screen.
		private const int SystemAlertWindowRequestCode = 0;
		// Request code for the batch of runtime permissions; any denial with this code opens the
		// app's details page in system settings.
		private const int MultiplePermissionsRequestCode = 1;
		// Seconds between periodic syncs when nothing else is chosen: 86400 s is one day. It is
		// also the last entry value in the autorefresh list, so the default shows as a normal
		// choice.
		public const string DefaultAutorefreshInterval = "86400";
		// Name and type of the single device account that periodic sync is attached to; Save2
		// creates it when none of this type exists.
		public const string Account = "Optimum Account";
		public const string AccountType = "optimum";
		public const string SyncAdapter = "android.content.SyncAdapter";
		public const string AccountAuthenticator = "android.accounts.AccountAuthenticator";
		// Content authority shared by StubProvider, EnableSync and DisableSync; sync calls only
		// reach the adapter when all of them use this same value.
		public const string Authority = "lt.optimum.provider";
		public const string AuthenticatorServiceName = "lt.optimum.AuthenticatorService";
		public const string SyncServiceName = "lt.optimum.SyncService";
		public const string PhoneServiceReceiverIntent = "PhoneServiceReceiverIntent";

		// Runtime permissions asked for by RequestPermissions. The list is static and
		// RequestPermissions removes entries that do not apply to the running SDK level, so those
		// removals last for the rest of the process.
		public static List<string> permissions = new List<string>
			{
				Android.Manifest.Permission.Camera,
				Android.Manifest.Permission.ReadContacts,
				Android.Manifest.Permission.WriteContacts,
				Android.Manifest.Permission.RecordAudio,
				Android.Manifest.Permission.PostNotifications,
				Android.Manifest.Permission.ReadCallLog,
				Android.Manifest.Permission.WriteCallLog,
				Android.Manifest.Permission.ReadExternalStorage,
				Android.Manifest.Permission.WriteExternalStorage,
				Android.Manifest.Permission.CallPhone,
				Android.Manifest.Permission.SendSms,
				Android.Manifest.Permission.BluetoothConnect
			};
		// FileProvider authority and metadata name; DownloadAndInstallApk uses the authority to
		// turn the downloaded APK path into a content URI on API 24 and above.
		public const string FileProviderAuthority = "lt.optimum.fileprovider";
		public const string FileProviderPaths = "android.support.FILE_PROVIDER_PATHS";
		public const string ApkDownloadUrl = "http://www.vendor.example/get/lt.optimum.apk";
		public const string ApkFileName = "lt.optimum.apk";
		public const string DownloadAndInstall = "DownloadAndInstall";

		// Keys in the default shared preferences. The fragment's preference keys reuse the first
		// group, so values typed on screen and values read through the static properties are the
		// same entries.
		private static class PreferenceKeys
		{
			public const string LatestApkVersion = "latestApkVersion";
			public const string AvailableModules = "availableModules";
			public const string AvailableAssignBarCode = "availableAssignBarCode";
			public const string ServerCorrect = "serverCorrect";
			public const string ServerName = "serverName";
			public const string DatabaseName = "databaseName";
			public const string Username = "userName";
			public const string Password = "userPassword";
			public const string Language = "language";
			public const string UseWiFiNetwork = "useWiFiNetwork";
			public const string UseMobileNetwork = "useMobileNetwork";
			public const string AutorefreshInterval = "autorefreshInterval";
			public const string SaveContacts = "saveContacts";
			public const string ScanSuffix = "scanSuffix";
			public const string QntBarCodes = "qntBarCodes";
			public const string CacheVersion = "cacheVersion";
			public const string CacheServerName = "cacheServerName";
			public const string CacheDatabaseName = "cacheDatabaseName";
			public const string CacheUsername = "cacheUserName";
			public const string CachePassword = "cacheUserPassword";
			public const string CacheInternationalCountryCode = "cacheInternationalCountryCode";
			public const string CacheInternationalAccessCode = "cacheInternationalAccessCode";
			public const string CacheNationalAccessCode = "cacheNationalAccessCode";
			public const string CacheSmsSender = "cacheSmsSender";
			public const string CacheSmtpHost = "cacheSmtpHost";
			public const string CacheSmtpPort = "cacheSmtpPort";
			public const string CacheSmtpSslEnabled = "cacheSmtpSslEnabled";
			public const string CacheSmtpUsername = "cacheSmtpUser";
			public const string CacheSmtpPassword = "cacheSmtpPassword";
			public const string CacheCmpName = "cacheCmpName";
			public const string CacheCmpEMail = "cacheCmpEMail";
			public const string UrlArgument = "urlArgument";
			public const string DefaultPhoneAppChecked = "defaultPhoneAppChecked";
			public const string CheckedForUpdateDateTime = "checkedForUpdateDateTime";
			public const string CompaniesSyncDateTime = "companiesSyncDateTime";
			public const string CntPersonsSyncDateTime = "cntPersonsSyncDateTime";
			public const string CurrentMenuItem = "currentMenuItem";
			public const string TasksCounts = "tasksCounts";
			public const string TasksExpandGroup0 = "tasksExpandGroup0";
			public const string TasksExpandGroup1 = "tasksExpandGroup1";
			public const string TasksExpandGroup2 = "tasksExpandGroup2";
			public const string ClockingsCount = "clockingsCount";
			public const string MissedCallsCount = "missedCallsCount";
		}

		// Notification channel identifiers and notification ids shared with other parts of the
		// program.
		public static class Notification
		{
			public const string ChannelId = "OptimumChannel";
			public const string ChannelName = "Optimum";
			public const string CallChannelId = "OptimumCallChannel";
			public const string CallChannelName = "OptimumCall";
			public const int TaskNotificationId = 1;
			public const int MissedCallsNotificationId = 3;
			public const int CallNotificationId = 4;
		}

		// One server connection shared by the whole process. The Server property connects it on
		// demand, and Save1, OnNetworkStatusChanged and a failed Server access disconnect it.
		private static Library.Server _server = new Library.Server();
		// Lazily opened SQLite connection and lazily loaded copies of cached tables; a null field
		// means the next property read reloads it, which is how RefreshCacheAll forces fresh data.
		private static SQLite.SQLiteConnection _sqlite;
		private static Dba.Settings _dbaSettings;
		private static List<string> _customNamespaces;
		private static Dictionary<string, Library.DbType> _dbTypes;
		private static Dictionary<string, Library.DbObject> _dbObjects;
		private static List<string> _trdTrnTypes;
		private static List<string> _grgTrnTypes;
		private static IEnumerable<Library.UsrObject> _usrObjects;
		private static List<Library.MenuItem> _menuItems;
		// Created with the type and registered in the static constructor, so connectivity changes
		// are watched for as long as the process lives.
		private static NetworkChangesReceiver networkChangesReceiver = new NetworkChangesReceiver();
		// Account used by the sync calls; static and null until Save2 creates or recreates it.
		public static Android.Accounts.Account account;
		private Library.Scanner _scanner;
		private MyFragment myFragment;
		// Buffer of characters typed by a keyboard-style scanner; OnKeyUp hands it to
		// FillConnectionData when the suffix arrives and then empties it.
		private string connectionString = string.Empty;
		// Cached suffix character; set back to null whenever the scanSuffix preference changes, so
		// ScanSuffix rereads it.
		private static string _scanSuffix;
		// Parsed quantity bar code rules, built from QntBarCodes on first use.
		private static Dictionary<string, QuantityBarCode> _quantityBarCodes;
		// Key seen just before the current one; a left Shift here makes the next typed character
		// upper case.
		private static Android.Views.Keycode lastKeyCode;

		// Runs once, the first time any member of Settings is used. TypeFormats needs its instance
		// here because it is an auto-property, and the receiver is registered with the application
		// context rather than an activity so it outlives any single screen.
		static Settings()
		{
			TypeFormats = new Dictionary<string, TypeFormat>();
			networkChangesReceiver.NetworkStatusChanged += OnNetworkStatusChanged;
			Android.App.Application.Context.RegisterReceiver(networkChangesReceiver, new IntentFilter(ConnectivityManager.ConnectivityAction));
		}

		// Appends each typed character to the scan buffer. Left Shift, the suffix and keys with no
		// character (UnicodeChar 0) add nothing; case comes from the previous key, so ShiftLeft
		// followed by 'a' adds "A", while 'a' alone adds "a". Returning true consumes every key,
		// so scanner input never reaches other views.
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			try
			{
				if (e.KeyCode != Keycode.ShiftLeft && !IsBarCodeSuffix((char)e.UnicodeChar) && e.UnicodeChar != 0)
				{
					if (lastKeyCode == Keycode.ShiftLeft)
						connectionString += ((char)e.UnicodeChar).ToString().ToUpper();
					else
						connectionString += ((char)e.UnicodeChar).ToString().ToLower();
				}
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
			}
			finally
			{
				// Updated in finally so the shift state stays correct even when appending throws.
				lastKeyCode = e.KeyCode;
			}
			return true;
		}

		// Acts on key release of the suffix character: the buffered text is taken as a complete
		// connection code.
		public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			try
			{
				if (IsBarCodeSuffix((char)e.UnicodeChar))
				{
					try
					{
						FillConnectionData(connectionString);
					}
					catch (System.Exception x)
					{
						Library.Messaging.ShowError(x);
					}
					finally
					{
						// The buffer is emptied whether or not decoding worked, so a bad scan does
						// not prefix the next one.
						connectionString = string.Empty;
					}
				}
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
			}
			return true;
		}

		#region Activity events

		// Sets up a custom action bar and a bare LinearLayout that hosts the preference fragment.
		// When the activity was opened through a link to the configured host, the first path
		// segment is decoded and split on ';' into six or seven fields: two fill the server name
		// pattern, then database, user name, password and language, with an optional seventh
		// stored as UrlArgument.
		protected override void OnCreate(Bundle savedInstanceState)
		{
			try
			{
				base.OnCreate(savedInstanceState);
				SupportActionBar.DisplayOptions = AndroidX.AppCompat.App.ActionBar.DisplayShowCustom;
				View actionBarView = LayoutInflater.Inflate(Resource.Layout.list_actionbar, null);
				actionBarView.FindViewById<TextView>(Resource.Id.tvTitle).Text = Resx.Optimum.Settings._Settings;
				SupportActionBar.CustomView = actionBarView;
				LinearLayout linearLayout = new LinearLayout(this);
				// A fixed id gives the fragment transaction below a container to add into.
				linearLayout.Id = 999;
				SetContentView(linearLayout);
				SupportFragmentManager.BeginTransaction().Add(999, myFragment = new MyFragment()).Commit();
				Android.Net.Uri data = Intent.Data;
				if (data != null && data.Host == "vendor.example" && data.PathSegments.Any())
				{
					// A null decode becomes an empty string, which splits into a single empty
					// field, so the length check rejects it with one exception instead of a null
					// dereference.
					string[] arguments = (_egarage.Cryptography.Decode(data.PathSegments[0]) ?? "").Split(';');
					if (arguments.Length < 6 || arguments.Length > 7)
						throw new System.Exception("Nekorektiška nuoroda.");
					ServerName = Library.Tools.Arguments("d{0}.vendor.example:{1}", arguments[0], arguments[1]);
					DatabaseName = arguments[2];
					Username = arguments[3];
					Password = arguments[4];
					// The Language setter throws for a value not in Library.Language.Supported, so
					// a link with an unknown language stops here before anything is saved.
					Language = arguments[5];
					// Fills the Wi-Fi, mobile and interval preferences only when absent, so
					// Validate in Save1 does not fail on a fresh install opened from a link.
					SetDefaults();
					if (arguments.Length == 7)
						UrlArgument = arguments[6];
					// Save1 is the long action, Save2 the follow-up, and any exception message is
					// shown as a toast.
					Library.Tools.RunLongAction(this,
							() => Save1(),
							() => Save2(),
							x => Messaging.ShowToast(x.Message));
				}
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
			}
		}

		// Overlay request denied: opens the system overlay settings for this package. Batch
		// request: builds the list of denied entries (the permissions argument here is the
		// parameter, not the static list) and opens the app's details page if the list is not
		// empty. Other codes go to the base class.
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			try
			{
				if (requestCode == SystemAlertWindowRequestCode && grantResults.Length > 0 && grantResults[0] == Permission.Denied)
					StartActivity(new Intent(Android.Provider.Settings.ActionManageOverlayPermission, Android.Net.Uri.Parse("package:" + PackageName)));
				else if (requestCode == MultiplePermissionsRequestCode && grantResults.Length > 0)
				{
					string deniedPermissions = "";
					foreach (string permission in permissions)
						if (grantResults[Array.IndexOf(permissions, permission)] == Permission.Denied)
							deniedPermissions += "\n" + permission;
					if (deniedPermissions.HasValue())
						StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + PackageName)));
				}
				else
					base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
			}
		}

		// A Canceled result from the default-dialer request records the choice, so
		// RequestDefaultDialer no longer blocks Validate; when the user accepts, the package check
		// there passes instead.
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			try
			{
				base.OnActivityResult(requestCode, resultCode, data);
				if (requestCode == DefaultDialerRequestCode && resultCode == Result.Canceled)
					DefaultPhoneAppChecked = true;
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
			}
		}

		// Back does not close this screen; the normal way out is Save2, which starts the first
		// menu activity and finishes this one.
		public override void OnBackPressed()
		{
			// Do nothing
		}

		// Adds two always-visible actions: id 1 scans with the camera, id 0 saves.
		// OnOptionsItemSelected dispatches on these same ids.
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			try
			{
				var result = base.OnCreateOptionsMenu(menu);
				var scanMenuItem = menu.Add(0, 1, 0, Resx.Optimum.Settings.scanWithDeviceCamera);
				scanMenuItem.SetIcon(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.barcode, null));
				scanMenuItem.SetShowAsAction(ShowAsAction.Always | ShowAsAction.CollapseActionView);
				var saveMenuItem = menu.Add(0, 0, 0, Library.Texts.save);
				saveMenuItem.SetIcon(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.save, null));
				saveMenuItem.SetShowAsAction(ShowAsAction.Always | ShowAsAction.CollapseActionView);
				return result;
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
				return false;
			}
		}

		// Id 0 runs the same Save1/Save2 sequence as a link or a scan; id 1 starts the camera
		// scan. The base call still runs for both.
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			try
			{
				if (item.ItemId == 0)
					Library.Tools.RunLongAction(this,
							() => Save1(),
							() => Save2(),
							x => Messaging.ShowToast(x.Message));
				else if (item.ItemId == 1)
					ScanWithDeviceCamera();
				return base.OnOptionsItemSelected(item);
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
				return true;
			}
		}

		#endregion

		// Reacts to connectivity broadcasts. With an allowed network up, an interval above 1
		// re-enables sync; an interval of 1, the value stored for the not-set entry, disables sync
		// and drops the server connection. Nothing is done while offline, and any exception is
		// swallowed so a broadcast never surfaces an error.
		private static void OnNetworkStatusChanged(object sender, EventArgs e)
		{
			try
			{
				if (NetworkConnected)
					if ((int)Integer.ValueOf(AutorefreshInterval) > 1)
						EnableSync();
					else
					{
						DisableSync();
						_server.Disconnect();
					}
			}
			catch { }
		}

		// Checks required settings in order and throws the first failure. RequestPermissions and
		// RequestDefaultDialer return false while they have just launched a system request, so
		// Validate also throws then, and the user saves again after answering the system dialog.
		public static void Validate(Android.App.Activity activity)
		{
			if (!ServerName.HasValue())
				throw new System.Exception(Resx.Optimum.Settings.xServer_is_not_specified);
			if (!DatabaseName.HasValue())
				throw new System.Exception(Resx.Optimum.Settings.xDatabase_is_not_specified);
			if (!Username.HasValue())
				throw new System.Exception(Resx.Optimum.Settings.xUsername_is_not_specified);
			if (!Password.HasValue())
				throw new System.Exception(Resx.Optimum.Settings.xPassword_is_not_specified);
			if (!UseWifiNetwork && !UseMobileNetwork)
				throw new System.Exception(Resx.Optimum.Settings.xNo_network_specified);
			if (!RequestPermissions(activity))
				throw new System.Exception(Resx.Optimum.Settings.xApplication_is_missing_required_permissions);
			if (!RequestDefaultDialer(activity))
				throw new System.Exception(Resx.Optimum.Settings.xApplication_is_missing_required_permissions);
		}

		// async void, so every exception has to be caught here. A cancelled scan yields null or
		// empty text and is ignored.
		private async void ScanWithDeviceCamera()
		{
			try
			{
				var x = await Scanner.Scan();
				if (x != null && x.Text.HasValue())
					FillConnectionData(x.Text);
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
			}
		}

		// Decrypts the scanned key into the four connection values and writes them to preferences.
		// Detaching and re-attaching the fragment rebuilds its view so the summaries show the new
		// values; CommitAllowingStateLoss lets this run even after the activity has saved its
		// state. The save sequence then runs as for the menu action.
		private void FillConnectionData(string qrKey)
		{
			Crypto.DecryptApiKey(qrKey, out string serverName, out string databaseName, out string username, out string password);
			ServerName = serverName;
			DatabaseName = databaseName;
			Username = username;
			Password = password;
			if (SupportFragmentManager != null)
			{
				SupportFragmentManager.BeginTransaction().Detach(myFragment).CommitAllowingStateLoss();
				SupportFragmentManager.BeginTransaction().Attach(myFragment).CommitAllowingStateLoss();
			}
			Library.Tools.RunLongAction(this,
					() => Save1(),
					() => Save2(),
					x => Messaging.ShowToast(x.Message));
		}

		// Created on first use with the application object and reused for later scans.
		private Library.Scanner Scanner
		{
			get
			{
				if (_scanner == null)
					_scanner = new Optimum.Library.Scanner(Application);
				return _scanner;
			}
		}

		// Validates, then captures ConnectionDataChanged before RefreshCacheAll overwrites the
		// cached connection values it compares against. A change disconnects the shared server so
		// the next Server access logs in with the new values; reading Server connects and throws
		// on bad credentials.
		private void Save1()
		{
			Validate(this);
			bool connectionDataChanged = ConnectionDataChanged;
			if (connectionDataChanged && _server.Connected)
				_server.Disconnect();
			ServerCorrect = true;
			Library.Server server = Server;
			// The query yields 1 when the user's row count in UsrFrbModules differs from the total
			// module count, else 0; for example 3 of 10 gives 1. The result decides whether the
			// fragment shows server, database and user name in clear.
			AvailableModules = Tools.GetDataCell("select iif((select count(*) from UsrFrbModules where UserId = suser_sname()) <> (select count(*) from Modules), 1, 0)", Server).ToBool().Value;
			// Job tables are rebuilt only when the connection data or app version changed;
			// otherwise only the shared lookup tables are reloaded.
			RefreshCacheAll(connectionDataChanged);
			// Read after RefreshCacheAll has cleared _usrObjects, so it sees the rights just
			// loaded for this user.
			AvailableAssignBarCode = UsrObjects?.FirstOrDefault(x => x.ObjectId == "Mbl.AssignBarCode")?.VwData == true;
		}

		// Creates the sync account when none of this type exists or the static field was lost,
		// then applies the interval: "1" switches periodic sync off, any larger number of seconds
		// switches it on. Contacts are cleared when saving them is off, and the first menu item's
		// activity is started as a new task with the back stack cleared before this screen
		// finishes.
		private void Save2()
		{
			if (AccountManager.Get(this).GetAccountsByType(AccountType).Count() == 0 || account == null)
			{
				account = new Android.Accounts.Account(Account, AccountType);
				AccountManager accountManager = (AccountManager)Android.App.Application.Context.GetSystemService(Context.AccountService);
				accountManager.AddAccountExplicitly(account, null, null);
			}
			if ((int)Integer.ValueOf(AutorefreshInterval) == 1)
				Settings.DisableSync();
			else if ((int)Integer.ValueOf(AutorefreshInterval) > 1)
				Settings.EnableSync();
			if (!SaveContacts)
				ClearContacts();
			// Throws if MenuItems is empty after unavailable items were removed.
			StartActivity(new Intent(this, MenuItems[0].ActivityType).SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask | ActivityFlags.ClearTask));
			Finish();
		}

		// Deletes device contacts created by the phone service, recognised by an id marker in
		// their note. Matching contact ids are made distinct, joined into one OR selection on _id,
		// and each row found is deleted through its lookup URI. With no matches no query is made.
		private void ClearContacts()
		{
			var contactIds = Mbl.PhoneService.Contact.List.Where(x => x.Note.HasValue() && System.Text.RegularExpressions.Regex.IsMatch(x.Note, "EmployeeId=.*|CntPersonId=.*|CompanyId=.*")).Select(x => x.ContactId).Distinct();
			if (contactIds.Any())
			{
				var selection = string.Join(" OR ", contactIds.Select(x => "_id = '" + x + "'"));
				ICursor cur = ContentResolver.Query(ContactsContract.Contacts.ContentUri, null, selection, null, null);
				while (cur != null && cur.MoveToNext())
				{
					string lookupKey = cur.GetString(cur.GetColumnIndex("lookup"));
					Android.Net.Uri uri = Android.Net.Uri.WithAppendedPath(ContactsContract.Contacts.ContentLookupUri, lookupKey);
					ContentResolver.Delete(uri, null, null);
				}
				cur?.Close();
			}
		}

		// Rebuilds the local cache from the server. In-memory caches are cleared first so later
		// reads see new tables, and both sync timestamps go back to MinDateTime so the next
		// company and contact person refresh reloads everything. Each lookup table is dropped,
		// recreated and refilled; job tables are rebuilt only when refreshSqliteBrowse is true;
		// last, the current connection values and server settings are copied into preferences.
		public static void RefreshCacheAll(bool refreshSqliteBrowse)
		{
			// Clear cache
			_dbaSettings = null;
			_customNamespaces = null;
			_dbObjects = null;
			_trdTrnTypes = null;
			_grgTrnTypes = null;
			_usrObjects = null;
			_menuItems = null;
			_quantityBarCodes = null;
			CompaniesSyncDateTime = MinDateTime;
			CntPersonsSyncDateTime = MinDateTime;

			// Load CustomNamespace
			Sqlite.DropTable<Library.CustomNamespace>();
			Sqlite.CreateTable<Library.CustomNamespace>();
			// CustomContentKey holds names joined by '+', one row per name; for example "A+B"
			// gives two rows.
			if (DbaSettings.CustomContentKey.HasValue())
				foreach (var item in DbaSettings.CustomContentKey.Split('+'))
					Sqlite.Insert(new Library.CustomNamespace { Name = item });

			// Load DbType
			Sqlite.DropTable<Library.DbType>();
			Sqlite.CreateTable<Library.DbType>();
			// Caches the size, precision and scale of every server type whose name starts with
			// "dt".
			IEnumerable<Library.DbType> dbTyps = Tools.GetDataTable(@"
						select name, max_length, precision, scale
						from sys.types 
						where name like 'dt%'
					", Server).Rows.OfType<DataRow>().AsEnumerable().Select(x => new Library.DbType { Name = x["name"].ToString(), MaxLength = Convert.ToInt32(x["max_length"]), Precision = Convert.ToInt32(x["precision"]), Scale = Convert.ToInt32(x["scale"]) });
			Sqlite.InsertAll(dbTyps, true);

			// Load DbObject
			Sqlite.DropTable<Library.DbObject>();
			Sqlite.CreateTable<Library.DbObject>();
			IEnumerable<Library.DbObject> dbObjects = Tools.GetDataTable(@"
						select Id ObjectId, MaxAtcSize, MaxAtcDimension
						from Objects
						where HasAttachments = 1
					", Server).Rows.OfType<DataRow>().AsEnumerable().Select(x => new Library.DbObject { ObjectId = x["ObjectId"].ToStr(), MaxAttachmentSize = x["MaxAtcSize"].ToStr(), MaxAttachmentDimension = x["MaxAtcDimension"].ToStr() });
			Sqlite.InsertAll(dbObjects, true);

			// Load TrdTrnType
			Sqlite.DropTable<Library.TrdTrnType>();
			Sqlite.CreateTable<Library.TrdTrnType>();
			DataRow r = Tools.GetDataRow(@"
						select OrdTrnTypeId, InvTrnTypeId, RtrTrnTypeId, PrcOrdTrnTypeId, PrcInvTrnTypeId, PrcRtrTrnTypeId, StcRcpVchTrnTypeId, StcExpVchTrnTypeId, StcTrnVchTrnTypeId
						from TrdSettings
					", Server);
			// Ids 0 to 8 fix the order of TrdTrnTypes, which reads this table ordered by Id; for
			// example TrdTrnTypes[3] is PrcOrdTrnTypeId.
			Sqlite.Insert(new Library.TrdTrnType { Id = 0, Name = r["OrdTrnTypeId"].ToStr() });
			Sqlite.Insert(new Library.TrdTrnType { Id = 1, Name = r["InvTrnTypeId"].ToStr() });
			Sqlite.Insert(new Library.TrdTrnType { Id = 2, Name = r["RtrTrnTypeId"].ToStr() });
			Sqlite.Insert(new Library.TrdTrnType { Id = 3, Name = r["PrcOrdTrnTypeId"].ToStr() });
			Sqlite.Insert(new Library.TrdTrnType { Id = 4, Name = r["PrcInvTrnTypeId"].ToStr() });
			Sqlite.Insert(new Library.TrdTrnType { Id = 5, Name = r["PrcRtrTrnTypeId"].ToStr() });
			Sqlite.Insert(new Library.TrdTrnType { Id = 6, Name = r["StcRcpVchTrnTypeId"].ToStr() });
			Sqlite.Insert(new Library.TrdTrnType { Id = 7, Name = r["StcExpVchTrnTypeId"].ToStr() });
			Sqlite.Insert(new Library.TrdTrnType { Id = 8, Name = r["StcTrnVchTrnTypeId"].ToStr() });

			// Load GrgTrnType
			if (Tools.GetDataCell(@"
							if object_id('GrgSettings') is not null
								select 1
							else
								select 0
						", Server).ToBool().Value)
			{
				Sqlite.DropTable<Library.GrgTrnType>();
				Sqlite.CreateTable<Library.GrgTrnType>();
				r = Tools.GetDataRow(@"
							select WrkTrnTypeId
							from GrgSettings
						", Server);
				Sqlite.Insert(new Library.GrgTrnType { Id = 0, Name = r["WrkTrnTypeId"].ToStr() });
			}

			// Cache UsrObjects
			Sqlite.DropTable<Library.UsrObject>();
			Sqlite.CreateTable<Library.UsrObject>();
			// Missing rights come back as 0 through isnull, so every flag maps to false rather
			// than to a null bool.
			IEnumerable<Library.UsrObject> usrObjects = Tools.GetDataTable(@"
						select ObjectId, isnull(VwData, 0) VwData, isnull(InsData, 0) InsData, isnull(UpdData, 0) UpdData, isnull(DltData, 0) DltData, isnull(VwAttachments, 0) VwAttachments,
							isnull(InsAttachments, 0) InsAttachments, isnull(DltAttachments, 0) DltAttachments
						from UsrObjects
						where UserId = suser_sname()
					", Server).Rows.OfType<DataRow>().AsEnumerable().Select(x =>
					new Library.UsrObject
					{
						ObjectId = x["ObjectId"].ToStr(),
						VwData = x["VwData"].ToBool().Value,
						InsData = x["InsData"].ToBool().Value,
						UpdData = x["UpdData"].ToBool().Value,
						DltData = x["DltData"].ToBool().Value,
						VwAttachments = x["VwAttachments"].ToBool().Value,
						InsAttachments = x["InsAttachments"].ToBool().Value,
						DltAttachments = x["DltAttachments"].ToBool().Value
					});
			Sqlite.InsertAll(usrObjects, true);

			// Create job tables
			if (refreshSqliteBrowse)
			{
				Sqlite.DropTable<AddableAttachment>();
				Sqlite.CreateTable<AddableAttachment>();
				Sqlite.DropTable<UploadableAttachment>();
				Sqlite.CreateTable<UploadableAttachment>();

				// Picks browse screens by reflection: the base type name must start with
				// SqliteBrowseActivity, the PermissionAttribute ObjectId must match a user object
				// with view rights, and the type must be the activity of a visible menu item.
				// UsrObjects and MenuItems reload here because their caches were cleared above.
				Assembly currentAssembly = Assembly.GetExecutingAssembly();
				var cachebleTypes = currentAssembly
					.GetTypes()
					.Where(x =>
						x.BaseType != null &&
						x.BaseType.Name.StartsWith("SqliteBrowseActivity") &&
						UsrObjects.Any(y => ((Library.PermissionAttribute)x.GetCustomAttributes(typeof(Library.PermissionAttribute), false).FirstOrDefault())?.ObjectId == y.ObjectId && y.VwData) &&
						MenuItems.Any(y => y.ActivityType == x)
					);
				foreach (var cachebleType in cachebleTypes)
					if (cachebleType == typeof(SqliteBrowse))
						SqliteBrowse.RefreshAndNotify();
					else if (cachebleType == typeof(Grg.Clocking))
						Grg.Clocking.RefreshSchedules();
					else
					{
						// Builds the nested row type name from the screen's namespace. For
						// Optimum.Trd.Companies.SqliteBrowse the parts give
						// "Optimum.Trd.Companies.SqliteBrowse+Trd_Companies_Row", the type
						// RefreshCache treats as companies; GetType with true throws if no such
						// type exists.
						var typeParts = cachebleType.FullName.Split('.');
						var rowTypeName = Tools.Arguments("Optimum.{0}.{1}.{2}+{0}_{1}_Row", typeParts[1], typeParts[2], typeParts[3]);
						var rowType = currentAssembly.GetType(rowTypeName, true);
						// Each screen supplies its query through a static non-public SqlSelect
						// property, and RefreshCache is closed over the row type so it can build
						// typed rows.
						var sqlSelect = cachebleType.GetProperty("SqlSelect", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null).ToStr();
						var refreshMethod = typeof(Settings).GetMethod("RefreshCache");
						var generic = refreshMethod.MakeGenericMethod(rowType);
						generic.Invoke(null, new[] { sqlSelect });
					}
			}
			Optimum.Trd.Actions.CollectArticles.Execute.RefreshAlternativeArticles();

			// Cache global data
			CacheServerName = ServerName;
			CacheDatabaseName = DatabaseName;
			CacheUsername = Username;
			CachePassword = Password;
			CacheVersion = Version;
			var scrSettings = Tools.GetDataRow(@"
						select IntCntCode, IntAcsCode, NtnAcsCode, SmsSender, SmtpHost, isnull(SmtpPort, 0) SmtpPort, isnull(SmtpSslEnabled, 0) SmtpSslEnabled, SmtpUsername, SmtpPassword
						from ScrSettings
					", Server);
			// When either settings row is absent the earlier cached values are kept unchanged.
			if (scrSettings != null)
			{
				CacheIntCntCode = scrSettings["IntCntCode"].ToString();
				CacheIntAcsCode = scrSettings["IntAcsCode"].ToString();
				CacheNtnAcsCode = scrSettings["NtnAcsCode"].ToString();
				CacheSmsSender = scrSettings["SmsSender"].ToString();

				CacheSmtpHost = scrSettings["SmtpHost"].ToString();
				CacheSmtpPort = scrSettings["SmtpPort"].ToInt().Value;
				CacheSmtpSslEnabled = scrSettings["SmtpSslEnabled"].ToBool().Value;
				CacheSmtpUsername = scrSettings["SmtpUsername"].ToString();
				CacheSmtpPassword = scrSettings["SmtpPassword"].ToString();
			}
			var orgSettings = Tools.GetDataRow("select CmpName, CmpCode, CmpEMail from OrgSettings", Server);
			if (orgSettings != null)
			{
				CacheCmpName = orgSettings["CmpName"].ToString();
				CacheCmpEMail = orgSettings["CmpEMail"].ToStr();
			}
		}

		// Loads one cached table from the server. Companies and contact persons with a previous
		// sync time refresh incrementally; everything else, or a first run after RefreshCacheAll,
		// drops and recreates the table. Only int, string and decimal properties are filled, by
		// column name.
		public static void RefreshCache<T>(string sqlSelect) where T : new()
		{
			if (!sqlSelect.HasValue())
				throw new System.ArgumentNullException("sqlSelect");

			bool isCompanies = typeof(T) == typeof(Trd.Companies.SqliteBrowse.Trd_Companies_Row);
			bool isCntPersons = typeof(T) == typeof(Trd.CntPersons.SqliteBrowse.Trd_CntPersons_Row);
			string ledgeredIds = "";
			// The incremental query lists ids changed in ActLog since the last sync. For contact
			// persons it also adds every person whose company changed, so company edits refresh
			// the people under it.
			if (isCompanies && CompaniesSyncDateTime != MinDateTime)
				ledgeredIds = Tools.Arguments(@"select distinct RecordId from ActLog where DtTime >= {0} and ObjectId = 'Companies'", CompaniesSyncDateTime.ToSql());
			else if (isCntPersons && CntPersonsSyncDateTime != MinDateTime)
				ledgeredIds = Tools.Arguments(@"
						;with Q1 (CntPersonId) as
						(
							select distinct convert(int, RecordId)
							from ActLog
							where DtTime >= {0}
								and ObjectId = 'CntPersons'
						),
						Q2 (CompanyId) as
						(
							select distinct convert(int, RecordId)
							from ActLog
							where DtTime >= {0}
								and ObjectId = 'Companies'
						)
						select CntPersonId RecordId
						from Q1
						union
						select T1.Id
						from CntPersons T1
							join Q2 on Q2.CompanyId = T1.CompanyId
					", CntPersonsSyncDateTime.ToSql());
			// One batch returns up to three result sets: the screen's rows, the server's current
			// time, then the changed ids when an incremental query was added. Errors inside the
			// batch go to spErrHandler.
			string execSql = Tools.Arguments(@"
					begin try
						{0}

						select getdate() SyncDateTime

						{1}
					end try
					begin catch
						execute spErrHandler
					end catch
				", sqlSelect, ledgeredIds);
			DataTableCollection tableCollection = Server.GetDataSet(execSql).Tables;
			// Server time is used, not device time, so the next incremental query compares ActLog
			// against the same clock.
			DateTime? syncDateTime = tableCollection[1].Rows[0]["SyncDateTime"].ToDateTime();

			if (!ledgeredIds.HasValue())
			{
				Sqlite.DropTable<T>();
				Sqlite.CreateTable<T>();
			}
			else
			{
				// Local copies of changed ids are deleted before the first result set is inserted,
				// so the inserted rows take their place instead of sitting beside them.
				List<int?> recordIds = tableCollection[2].Rows.OfType<DataRow>().AsEnumerable().Select(x => x["RecordId"].ToInt()).ToList();
				if (recordIds.Any())
				{
					var sqlite3Command = new SQLiteCommand(Sqlite);
					sqlite3Command.CommandText = Tools.Arguments("delete from {0} where Id in ({1})", Sqlite.GetMapping<T>().TableName, string.Join(",", recordIds));
					sqlite3Command.ExecuteNonQuery();
				}
			}

			// Column names must equal property names. An int property with a null value throws
			// through .Value, and any property type other than int, string or decimal stops the
			// whole refresh with an error.
			PropertyInfo[] properties = typeof(T).GetProperties();
			List<T> objects = new List<T>();
			foreach (DataRow dataRow in tableCollection[0].Rows)
			{
				T @object = new T();
				foreach (PropertyInfo property in properties)
				{
					if (property.PropertyType == typeof(int))
						property.SetValue(@object, dataRow[property.Name].ToInt().Value);
					else if (property.PropertyType == typeof(string))
						property.SetValue(@object, dataRow[property.Name].ToStr());
					else if (property.PropertyType == typeof(decimal))
						property.SetValue(@object, dataRow[property.Name].ToDecimal());
					else
						throw new System.Exception(Tools.Arguments(Resx.Optimum.Settings.xType_0_not_supported, property.PropertyType));
				}
				objects.Add(@object);
			}
			Sqlite.InsertAll(objects, true);

			// The sync time is saved only after the insert succeeded, so a failure leaves the old
			// time and the same changes are fetched again. SetDateTime keeps only minutes:
			// 14:05:37 is stored as 14:05, and the >= comparison then takes a little overlap
			// instead of missing changes.
			if (isCompanies)
				CompaniesSyncDateTime = syncDateTime.Value;
			else if (isCntPersons)
				CntPersonsSyncDateTime = syncDateTime.Value;
		}

		#region Sync methods

		// Turns on the device-wide auto-sync switch if it is off, enables automatic sync for the
		// account and authority, and schedules a periodic sync every AutorefreshInterval seconds.
		// Android updates the period of an existing schedule with the same account, authority and
		// extras instead of adding a second one.
		public static void EnableSync()
		{
			if (!Android.Content.ContentResolver.MasterSyncAutomatically)
				Android.Content.ContentResolver.MasterSyncAutomatically = true;
			if (!Android.Content.ContentResolver.GetSyncAutomatically(account, Authority))
				Android.Content.ContentResolver.SetSyncAutomatically(account, Authority, true);
			Android.Content.ContentResolver.AddPeriodicSync(account, Authority, Bundle.Empty, Convert.ToInt64(AutorefreshInterval));
		}

		// Uses the same empty extras as EnableSync, which is what identifies the periodic sync
		// being removed.
		public static void DisableSync()
		{
			Android.Content.ContentResolver.RemovePeriodicSync(account, Authority, Bundle.Empty);
			Android.Content.ContentResolver.SetSyncAutomatically(account, Authority, false);
		}

		// Runs each sync on the framework's background thread: sets the UI language so resource
		// texts are localised, checks for a newer APK, then refreshes the browse data, clocking
		// schedules, companies and contact persons. Errors are dropped, except that a message
		// containing either of two server error texts switches sync off.
		public class MySyncAdapter : Android.Content.AbstractThreadedSyncAdapter
		{
			private Android.Content.ContentResolver contentResolver;

			public MySyncAdapter(Context context) : base(context, true)
			{
				contentResolver = context.ContentResolver;
			}

			public override void OnPerformSync(Android.Accounts.Account account, Bundle extras, string authority, ContentProviderClient provider, SyncResult syncResult)
			{
				try
				{
					Library.Language.SetUiLanguage(Settings.Language);
					Settings.CheckApkVersion();
					SqliteBrowse.RefreshAndNotify();
					Grg.Clocking.RefreshSchedules();
					Trd.Companies.SqliteBrowse.RefreshCompanies();
					Trd.CntPersons.SqliteBrowse.RefreshCntPersons();
				}
				catch (System.Exception ex)
				{
					if (ex.Message.Contains(Resx.Optimum.Library.Server.x18456) || ex.Message.Contains(Resx.Optimum.Library.Server.x4060))
						Settings.DisableSync();
				}
			}
		}

		// Authenticator service the sync account type needs. Every operation returns null, so the
		// account is created through AddAccountExplicitly in Save2, not through this
		// authenticator.
		[Service(Name = AuthenticatorServiceName, Exported = false), IntentFilter(new[] { AccountAuthenticator }), MetaData(AccountAuthenticator, Resource = "@xml/authenticator")]
		public class AuthenticatorService : Service
		{
			private Authenticator _authenticator;

			public override void OnCreate()
			{
				base.OnCreate();
				_authenticator = new Authenticator(this);
			}

			public override IBinder OnBind(Intent intent)
			{
				return _authenticator.IBinder;
			}

			public class Authenticator : AbstractAccountAuthenticator
			{
				public Authenticator(Context context) : base(context) { }

				public override Bundle EditProperties(AccountAuthenticatorResponse response, string accountType)
				{
					return null;
				}

				public override Bundle AddAccount(AccountAuthenticatorResponse response, string accountType, string authTokenType, string[] requiredFeatures, Bundle options)
				{
					return null;
				}

				public override Bundle ConfirmCredentials(AccountAuthenticatorResponse response, Android.Accounts.Account account, Bundle options)
				{
					return null;
				}

				public override Bundle GetAuthToken(AccountAuthenticatorResponse response, Android.Accounts.Account account, string authTokenType, Bundle options)
				{
					return null;
				}

				public override string GetAuthTokenLabel(string authTokenType)
				{
					return null;
				}

				public override Bundle UpdateCredentials(AccountAuthenticatorResponse response, Android.Accounts.Account account, string authTokenType, Bundle options)
				{
					return null;
				}

				public override Bundle HasFeatures(AccountAuthenticatorResponse response, Android.Accounts.Account account, string[] features)
				{
					return null;
				}
			}
		}

		// The adapter is static and created once per process, so every instance of the service
		// hands out the same binder.
		[Service(Name = Settings.SyncServiceName, Exported = false), IntentFilter(new[] { Settings.SyncAdapter }), MetaData(Settings.SyncAdapter, Resource = "@xml/syncadapter")]
		public class SyncService : Service
		{
			private static MySyncAdapter _syncAdapter;

			public override void OnCreate()
			{
				base.OnCreate();
				if (_syncAdapter == null)
					_syncAdapter = new MySyncAdapter(this.ApplicationContext);
			}

			public override IBinder OnBind(Intent intent)
			{
				return _syncAdapter.SyncAdapterBinder;
			}
		}

		// Syncable provider for Authority that the sync framework requires; it keeps no data and
		// each operation returns an empty or null result.
		[ContentProvider(new[] { Authority }, Syncable = true)]
		public class StubProvider : ContentProvider
		{
			public override bool OnCreate()
			{
				return true;
			}

			public override string GetType(Android.Net.Uri uri)
			{
				return string.Empty;
			}

			public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
			{
				return null;
			}

			public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
			{
				return null;
			}

			public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs)
			{
				return 0;
			}

			public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs)
			{
				return 0;
			}
		}

		#endregion

		#region Preferences activity

		// Preference screen built in code. Its keys come from PreferenceKeys, so edits land in the
		// same default shared preferences the static properties read. While resumed it listens for
		// changes to update summaries and apply side effects.
		private class MyFragment : PreferenceFragmentCompat, ISharedPreferencesOnSharedPreferenceChangeListener
		{
			/// <summary>
			/// Left empty because the screen is built in OnCreateView instead.
			/// </summary>
			public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
			{

			}

			public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				View result = null;
				try
				{
					result = base.OnCreateView(inflater, container, savedInstanceState);
					PreferenceScreen = PreferenceManager.CreatePreferenceScreen(Activity);

					//
					// serverName [EditText]
					//
					MyEditTextPreference serverPreference = new MyEditTextPreference(Activity);
					serverPreference.IconSpaceReserved = false;
					serverPreference.Key = PreferenceKeys.ServerName;
					serverPreference.Title = Resx.Optimum.Settings.serverName;
					serverPreference.DialogTitle = Resx.Optimum.Settings.serverName;
					serverPreference.Summary = Library.Texts.notSet;
					// Runs each time the edit dialog binds. Before the first successful save
					// (CacheVersion empty) or when AvailableModules is true the field is plain
					// text; otherwise it is masked like a password. The database and user name
					// fields use the same rule.
					serverPreference.BindEditText += (s, e) => // Do must be after Text is set and before DialogShow
					{
						((EditText)e.P0).InputType = !Tools.HasValue(CacheVersion) || AvailableModules ? Android.Text.InputTypes.ClassText : Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
					};
					PreferenceScreen.AddPreference(serverPreference);

					//
					// databaseName [EditText]
					//
					MyEditTextPreference databasePreference = new MyEditTextPreference(Activity);
					databasePreference.IconSpaceReserved = false;
					databasePreference.Key = PreferenceKeys.DatabaseName;
					databasePreference.Title = Resx.Optimum.Settings.databaseName;
					databasePreference.DialogTitle = Resx.Optimum.Settings.databaseName;
					databasePreference.Summary = Library.Texts.notSet;
					databasePreference.BindEditText += (s, e) => // Do must be after Text is set and before DialogShow
					{
						((EditText)e.P0).InputType = !Tools.HasValue(CacheVersion) || AvailableModules ? Android.Text.InputTypes.ClassText : Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
					};
					PreferenceScreen.AddPreference(databasePreference);

					//
					// userName [EditText]
					//
					MyEditTextPreference usernamePreference = new MyEditTextPreference(Activity);
					usernamePreference.IconSpaceReserved = false;
					usernamePreference.Key = PreferenceKeys.Username;
					usernamePreference.Title = Resx.Optimum.Settings.username;
					usernamePreference.DialogTitle = Resx.Optimum.Settings.username;
					usernamePreference.Summary = Library.Texts.notSet;
					usernamePreference.BindEditText += (s, e) => // Do must be after Text is set and before DialogShow
					{
						((EditText)e.P0).InputType = !Tools.HasValue(CacheVersion) || AvailableModules ? Android.Text.InputTypes.ClassText : Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
					};
					PreferenceScreen.AddPreference(usernamePreference);

					//
					// userPassword [EditText]
					//
					MyEditTextPreference passwordPreference = new MyEditTextPreference(Activity);
					passwordPreference.IconSpaceReserved = false;
					passwordPreference.Key = PreferenceKeys.Password;
					passwordPreference.Title = Resx.Optimum.Settings.password;
					passwordPreference.DialogTitle = Resx.Optimum.Settings.password;
					passwordPreference.Summary = Library.Texts.notSet;
					// The password field is always masked.
					passwordPreference.BindEditText += (s, e) => // Do must be after Text is set and before DialogShow
					{
						((EditText)e.P0).InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
					};
					PreferenceScreen.AddPreference(passwordPreference);

					//
					// language [List]
					//
					MyListPreference languagePreference = new MyListPreference(Activity);
					languagePreference.IconSpaceReserved = false;
					languagePreference.Key = PreferenceKeys.Language;
					languagePreference.Title = Resx.Optimum.Settings.language;
					languagePreference.DialogTitle = Resx.Optimum.Settings.language;
					// "%s" makes the list preference show the label of its current value as the
					// summary.
					languagePreference.Summary = "%s";
					languagePreference.SetEntries(new[] { Resx.Optimum.Settings.languageEn, Resx.Optimum.Settings.languageLt });
					languagePreference.SetEntryValues(new[] { "en", "lt" });
					PreferenceScreen.AddPreference(languagePreference);

					//
					// useWiFiNetwork [CheckBox]
					//
					MyCheckBoxPreference useWiFiNetworkPreference = new MyCheckBoxPreference(Activity);
					useWiFiNetworkPreference.IconSpaceReserved = false;
					useWiFiNetworkPreference.Key = PreferenceKeys.UseWiFiNetwork;
					useWiFiNetworkPreference.Title = Resx.Optimum.Settings.useWiFiNetwork;
					useWiFiNetworkPreference.Summary = Resx.Optimum.Settings.useWiFiNetworkSummary;
					PreferenceScreen.AddPreference(useWiFiNetworkPreference);

					//
					// useMobileNetwork [CheckBox]
					//
					MyCheckBoxPreference useMobileNetworkPreference = new MyCheckBoxPreference(Activity);
					useMobileNetworkPreference.IconSpaceReserved = false;
					useMobileNetworkPreference.Key = PreferenceKeys.UseMobileNetwork;
					useMobileNetworkPreference.Title = Resx.Optimum.Settings.useMobileNetwork;
					useMobileNetworkPreference.Summary = Resx.Optimum.Settings.useMobileNetworkSummary;
					PreferenceScreen.AddPreference(useMobileNetworkPreference);

					//
					// autorefreshInterval [List]
					//
					MyListPreference autorefreshIntervalPreference = new MyListPreference(Activity);
					autorefreshIntervalPreference.IconSpaceReserved = false;
					autorefreshIntervalPreference.Key = PreferenceKeys.AutorefreshInterval;
					autorefreshIntervalPreference.Title = Resx.Optimum.Settings.autorefreshInterval;
					autorefreshIntervalPreference.Summary = "%s";
					autorefreshIntervalPreference.SetEntries(new[] { Library.Texts.notSet, Resx.Optimum.Settings.autorefreshInterval1, Resx.Optimum.Settings.autorefreshInterval2, Resx.Optimum.Settings.autorefreshInterval3, Resx.Optimum.Settings.autorefreshInterval4, Resx.Optimum.Settings.autorefreshInterval5, Resx.Optimum.Settings.autorefreshInterval6 });
					// Values are seconds: "1" goes with the not-set label and switches sync off in
					// Save2 and on network changes, while 60 to 86400 set the period.
					autorefreshIntervalPreference.SetEntryValues(new[] { "1", "60", "300", "600", "1800", "3600", DefaultAutorefreshInterval });
					PreferenceScreen.AddPreference(autorefreshIntervalPreference);

					//
					// saveContacts [CheckBox]
					//
					MyCheckBoxPreference saveContactsPreference = new MyCheckBoxPreference(Activity);
					saveContactsPreference.IconSpaceReserved = false;
					saveContactsPreference.Key = PreferenceKeys.SaveContacts;
					saveContactsPreference.Title = Resx.Optimum.Settings.saveContacts;
					saveContactsPreference.Summary = Resx.Optimum.Settings.saveContactsSummary;
					// Only editable when the phone service exists, since ClearContacts works on
					// its contact list.
					saveContactsPreference.Enabled = Mbl.PhoneService.Exists;
					PreferenceScreen.AddPreference(saveContactsPreference);

					//
					// scanSuffix [EditText]
					//
					MyEditTextPreference scanSuffixPreference = new MyEditTextPreference(Activity);
					scanSuffixPreference.IconSpaceReserved = false;
					scanSuffixPreference.Key = PreferenceKeys.ScanSuffix;
					scanSuffixPreference.Title = Resx.Optimum.Settings.scanSuffix;
					scanSuffixPreference.DialogTitle = Resx.Optimum.Settings.scanSuffix;
					scanSuffixPreference.Summary = Library.Texts.notSet;
					// IsBarCodeSuffix compares one typed character with this text, so only a
					// one-character value can ever match; an empty value falls back to a tab.
					PreferenceScreen.AddPreference(scanSuffixPreference);

					//
					// qntBarCodes [EditText]
					//
					MyEditTextPreference qntBarCodesPreference = new MyEditTextPreference(Activity);
					qntBarCodesPreference.IconSpaceReserved = false;
					qntBarCodesPreference.Key = PreferenceKeys.QntBarCodes;
					qntBarCodesPreference.Title = Resx.Optimum.Settings.quantityBarCode;
					qntBarCodesPreference.DialogTitle = Resx.Optimum.Settings.quantityBarCode;
					qntBarCodesPreference.Summary = Library.Texts.notSet;
					// Rules in the format ParseQuantityBarCodes reads, separated by ';'.
					PreferenceScreen.AddPreference(qntBarCodesPreference);
				}
				catch (System.Exception x)
				{
					Library.Messaging.ShowError(x);
				}
				return result;
			}

			/// <summary>
			/// Registers for changes, then calls the handler directly for each text key so
			/// summaries reflect values that may have changed while paused, for example after a
			/// scan. The handler ignores its first argument, so passing null is enough.
			/// </summary>
			public override void OnResume()
			{
				try
				{
					base.OnResume();
					PreferenceScreen.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);
					OnSharedPreferenceChanged(null, PreferenceKeys.ServerName);
					OnSharedPreferenceChanged(null, PreferenceKeys.DatabaseName);
					OnSharedPreferenceChanged(null, PreferenceKeys.Username);
					OnSharedPreferenceChanged(null, PreferenceKeys.Password);
					OnSharedPreferenceChanged(null, PreferenceKeys.ScanSuffix);
					OnSharedPreferenceChanged(null, PreferenceKeys.QntBarCodes);
				}
				catch (System.Exception x)
				{
					Library.Messaging.ShowError(x);
				}
			}

			/// <summary>
			/// Unregisters the listener registered in OnResume, so no callbacks reach a paused
			/// fragment.
			/// </summary>
			public override void OnPause()
			{
				try
				{
					base.OnPause();
					PreferenceScreen.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
				}
				catch (System.Exception x)
				{
					Library.Messaging.ShowError(x);
				}
			}

			/// <summary>
			/// A new scan suffix drops the cached one. Server, database and user name summaries are
			/// shown as asterisks once setup is saved without AvailableModules, or when the screen
			/// was opened from a link; otherwise each key gets its own summary style. A language
			/// change applies it and then exits the app after the warning. Check boxes need no
			/// summary update.
			/// </summary>
			public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
			{
				try
				{
					if (key == PreferenceKeys.ScanSuffix)
						_scanSuffix = null;
					if (key != null)
					{
						if ((key == PreferenceKeys.ServerName || key == PreferenceKeys.DatabaseName || key == PreferenceKeys.Username)
								&& (Tools.HasValue(CacheVersion) && !AvailableModules || Activity.Intent.Data != null && Activity.Intent.Data.Host == "vendor.example"))
							SetPasswordPreferenceSummary(key);
						else if (key == PreferenceKeys.ServerName)
							SetServerNamePreferenceSummary(key);
						else if (key == PreferenceKeys.DatabaseName || key == PreferenceKeys.Username || key == PreferenceKeys.ScanSuffix || key == PreferenceKeys.QntBarCodes)
							SetTextPreferenceSummary(key);
						else if (key == PreferenceKeys.Password)
							SetPasswordPreferenceSummary(key);
						else if (key == PreferenceKeys.Language)
						{
							Library.Language.SetUiLanguage(Settings.Language);
							Library.Messaging.ShowWarningInformation(Resx.Optimum.Settings.mLanguage_has_been_changed_Application_will_close, Activity, Exit);
						}
						else if (key == PreferenceKeys.AutorefreshInterval)
							SetListPreferenceSummary(key);
					}
				}
				catch (System.Exception x)
				{
					Library.Messaging.ShowError(x);
				}
			}

			/// <summary>
			/// When a value exists, the text is rewritten from ServerName, which decrypts the
			/// stored value, back through EncryptServerName, so what stays in preferences is the
			/// encrypted form and the summary shows that stored text.
			/// </summary>
			private void SetServerNamePreferenceSummary(string key)
			{
				if (!key.HasValue())
					throw new System.ArgumentNullException("key");

				EditTextPreference preference = (EditTextPreference)FindPreference(key);
				if (Tools.HasValue(preference.Text))
				{
					preference.Text = Library.Crypto.EncryptServerName(ServerName); // Force encryption into database
					preference.Summary = preference.Text;
				}
				else
					preference.Summary = Library.Texts.notSet;
			}

			/// <summary>
			/// Only the summary is trimmed; the stored value keeps its spaces.
			/// </summary>
			private void SetTextPreferenceSummary(string key)
			{
				if (!key.HasValue())
					throw new System.ArgumentNullException("key");

				EditTextPreference preference = (EditTextPreference)FindPreference(key);
				if (Tools.HasValue(preference.Text))
					preference.Summary = preference.Text.Trim();
				else
					preference.Summary = Library.Texts.notSet;
			}

			/// <summary>
			/// Shows one asterisk per character of the trimmed value: "abc " gives "***".
			/// </summary>
			private void SetPasswordPreferenceSummary(string key)
			{
				if (!key.HasValue())
					throw new System.ArgumentNullException("key");

				EditTextPreference preference = (EditTextPreference)FindPreference(key);
				if (Tools.HasValue(preference.Text))
					preference.Summary = new string('*', preference.Text.Trim().Length);
				else
					preference.Summary = Library.Texts.notSet;
			}

			/// <summary>
			/// Shows the label of the selected value, for example the 60-second entry's text rather
			/// than "60".
			/// </summary>
			private void SetListPreferenceSummary(string key)
			{
				if (!key.HasValue())
					throw new System.ArgumentNullException("key");

				ListPreference preference = (ListPreference)FindPreference(key);
				if (Tools.HasValue(preference.Value))
					preference.Summary = preference.Entry;
				else
					preference.Summary = Library.Texts.notSet;
			}
		}

		// Edit-text preference that allows divider lines above and below its row.
		public class MyEditTextPreference : EditTextPreference
		{
			public MyEditTextPreference(Context context) : base(context) { }

			public override void OnBindViewHolder(PreferenceViewHolder holder)
			{
				try
				{
					base.OnBindViewHolder(holder);
					holder.DividerAllowedAbove = true;
					holder.DividerAllowedBelow = true;
				}
				catch (System.Exception x)
				{
					Library.Messaging.ShowError(x);
				}
			}
		}

		// Check box preference with the same divider behaviour.
		public class MyCheckBoxPreference : CheckBoxPreference
		{
			public MyCheckBoxPreference(Context context) : base(context) { }

			public override void OnBindViewHolder(PreferenceViewHolder holder)
			{
				try
				{
					base.OnBindViewHolder(holder);
					holder.DividerAllowedAbove = true;
					holder.DividerAllowedBelow = true;
				}
				catch (System.Exception x)
				{
					Library.Messaging.ShowError(x);
				}
			}
		}

		// List preference with the same divider behaviour.
		public class MyListPreference : ListPreference
		{
			public MyListPreference(Context context) : base(context) { }

			public override void OnBindViewHolder(PreferenceViewHolder holder)
			{
				try
				{
					base.OnBindViewHolder(holder);
					holder.DividerAllowedAbove = true;
					holder.DividerAllowedBelow = true;
				}
				catch (System.Exception x)
				{
					Library.Messaging.ShowError(x);
				}
			}
		}

		#endregion

		// Forwards each connectivity broadcast to the NetworkStatusChanged delegate, which the
		// static constructor points at OnNetworkStatusChanged.
		[BroadcastReceiver]
		private class NetworkChangesReceiver : BroadcastReceiver
		{
			public EventHandler NetworkStatusChanged;

			public override void OnReceive(Context context, Intent intent)
			{
				if (NetworkStatusChanged != null)
					NetworkStatusChanged(this, EventArgs.Empty);
			}
		}

		// FileProvider registered under FileProviderAuthority with the paths resource, through
		// which the downloaded APK is shared with the installer.
		[ContentProvider(new[] { FileProviderAuthority }, Exported = false, GrantUriPermissions = true), MetaData(FileProviderPaths, Resource = "@xml/providerpaths")]
		public class MyFileProvider : FileProvider
		{
		}

		// One quantity bar code rule: how many characters after the prefix are the bar code, how
		// many follow as the quantity, and the factor the parsed quantity is multiplied by.
		private struct QuantityBarCode
		{
			public int BarCodeLength;
			public int QuantityLength;
			public decimal QuantityMultiplier;
		}

		// Display format and unit read once from an editor type and kept in TypeFormats.
		private struct TypeFormat
		{
			public string Format;
			public string Measure;
		}

		#region Methods

		// ActiveNetworkInfo is null with no active network; the resulting exception is caught, so
		// offline reads as false.
		private static bool WifiConnected
		{
			get
			{
				try
				{
					ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
					NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;
					return activeConnection.Type == ConnectivityType.Wifi && activeConnection.IsConnected;
				}
				catch
				{
					return false;
				}
			}
		}

		private static bool MobileConnected
		{
			get
			{
				try
				{
					ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
					NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;
					return activeConnection.Type == ConnectivityType.Mobile && activeConnection.IsConnected;
				}
				catch
				{
					return false;
				}
			}
		}

		// Ends the process; passed as the callback of the language-change warning.
		private static void Exit()
		{
			try
			{
				Java.Lang.JavaSystem.Exit(0);
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
			}
		}

		// Drops permissions that do not apply: read storage above SV2, write storage above Q,
		// Bluetooth connect below S. Missing ones are requested in one batch; failing that, on R
		// and above without all-files access the settings screen is opened; failing that, overlay
		// permission is requested. Each of these returns false right after starting its request,
		// and true is returned only when nothing is left to ask.
		private static bool RequestPermissions(Android.App.Activity activity)
		{
			if (AndroidVersion > BuildVersionCodes.SV2)
				permissions.Remove(Android.Manifest.Permission.ReadExternalStorage);
			if (AndroidVersion > BuildVersionCodes.Q)
				permissions.Remove(Android.Manifest.Permission.WriteExternalStorage);
			if (AndroidVersion < BuildVersionCodes.S)
				permissions.Remove(Android.Manifest.Permission.BluetoothConnect);

			var requestedpermissions = new List<string>();
			foreach (string permission in permissions)
				if (ContextCompat.CheckSelfPermission(activity, permission) != Permission.Granted)
					requestedpermissions.Add(permission);

			if (requestedpermissions.Any())
			{
				ActivityCompat.RequestPermissions(activity, requestedpermissions.ToArray(), MultiplePermissionsRequestCode);
				return false;
			}
			else if (AndroidVersion > BuildVersionCodes.Q && !Android.OS.Environment.IsExternalStorageManager)
			{
				try
				{
					var uri = Android.Net.Uri.Parse("package:" + activity.PackageName);
					var intent = new Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission);
					intent.AddCategory(Intent.CategoryDefault);
					intent.SetData(uri);
					activity.StartActivity(intent);
				}
				catch
				{
					// Falls back to the general all-files-access screen when the package-specific
					// one cannot be started.
					activity.StartActivity(new Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission));
				}
				return false;
			}
			else if (!Android.Provider.Settings.CanDrawOverlays(activity))
			{
				string[] permissions = { Android.Manifest.Permission.SystemAlertWindow };
				// A denial of this request comes back with code 0 and is sent by
				// OnRequestPermissionsResult to the overlay settings screen.
				ActivityCompat.RequestPermissions(activity, permissions, SystemAlertWindowRequestCode);
				return false;
			}
			else
				return true;
		}

		// Skipped once the user has cancelled the request before. With the phone service present
		// and another app as default dialer, the request is launched only from the Settings
		// activity, through TelecomManager below Q and RoleManager from Q on, and false is
		// returned until this app becomes the default.
		private static bool RequestDefaultDialer(Android.App.Activity activity)
		{
			if (!DefaultPhoneAppChecked)
				if (Mbl.PhoneService.Exists && activity.PackageName != ((TelecomManager)activity.GetSystemService(Context.TelecomService)).DefaultDialerPackage)
				{
					// Request of service creates a service. So first step in Activity, not in service. OnBind method works just from second try
					if (activity is Settings)
						if (AndroidVersion < BuildVersionCodes.Q)
							activity.StartActivityForResult(new Intent(TelecomManager.ActionChangeDefaultDialer).PutExtra(TelecomManager.ExtraChangeDefaultDialerPackageName, activity.PackageName), DefaultDialerRequestCode);
						else
							activity.StartActivityForResult(((RoleManager)(activity.GetSystemService(Context.RoleService))).CreateRequestRoleIntent(RoleManager.RoleDialer), DefaultDialerRequestCode);
					return false;
				}
				else
					return true;
			else
				return true;
		}

		public static BuildVersionCodes AndroidVersion => Android.OS.Build.VERSION.SdkInt;

		// Throws when no allowed network is up and connects with the current preference values on
		// first use. Any failure disconnects before rethrowing, so the next access starts a fresh
		// connection attempt.
		public static Library.Server Server
		{
			get
			{
				try
				{
					if (!NetworkConnected)
						throw new System.Exception(Resx.Optimum.Settings.xNo_network_available);
					if (!_server.Connected)
						_server.Connect(ServerName, DatabaseName, Username, Password);
					return _server;
				}
				catch
				{
					_server.Disconnect();
					throw;
				}
			}
		}

		// One connection to Optimum.sqlite in the user profile folder, opened on first use; false
		// is the sqlite-net storeDateTimeAsTicks argument, so DateTime columns are stored as text
		// rather than ticks.
		public static SQLite.SQLiteConnection Sqlite
		{
			get
			{
				if (_sqlite == null)
				{
					// Get a reference to the SQLite database
					var dbPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Optimum.sqlite");
					_sqlite = new SQLiteConnection(dbPath, false);
				}
				return _sqlite;
			}
		}

		// Built from Server, so the first read after a cache reset needs a working connection.
		public static Dba.Settings DbaSettings
		{
			get
			{
				if (_dbaSettings == null)
					_dbaSettings = new Dba.Settings(Server);
				return _dbaSettings;
			}
		}

		public static List<string> CustomNamespaces
		{
			get
			{
				if (_customNamespaces == null)
					_customNamespaces = Sqlite.Table<Library.CustomNamespace>().AsEnumerable().OrderBy(x => x.Id).Select(x => x.Name).ToList();
				return _customNamespaces;
			}
		}

		// Keyed by type name; ToDictionary throws if two rows share a name.
		public static Dictionary<string, Library.DbType> DbTypes
		{
			get
			{
				if (_dbTypes == null)
					_dbTypes = Sqlite.Table<Library.DbType>().AsEnumerable().ToDictionary(x => x.Name);
				return _dbTypes;
			}
		}

		public static Dictionary<string, Library.DbObject> DbObjects
		{
			get
			{
				if (_dbObjects == null)
					_dbObjects = Sqlite.Table<Library.DbObject>().AsEnumerable().ToDictionary(x => x.ObjectId);
				return _dbObjects;
			}
		}

		// List position equals the Id written by RefreshCacheAll, 0 to 8.
		public static List<string> TrdTrnTypes
		{
			get
			{
				if (_trdTrnTypes == null)
					_trdTrnTypes = Sqlite.Table<Library.TrdTrnType>().AsEnumerable().OrderBy(x => x.Id).Select(x => x.Name).ToList();
				return _trdTrnTypes;
			}
		}

		public static List<string> GrgTrnTypes
		{
			get
			{
				if (_grgTrnTypes == null)
					_grgTrnTypes = Sqlite.Table<Library.GrgTrnType>().AsEnumerable().OrderBy(x => x.Id).Select(x => x.Name).ToList();
				return _grgTrnTypes;
			}
		}

		public static IEnumerable<Library.UsrObject> UsrObjects
		{
			get
			{
				if (_usrObjects == null)
					_usrObjects = Sqlite.Table<Library.UsrObject>().AsEnumerable();
				return _usrObjects;
			}
		}

		// Builds the menu, removes unavailable items, then drops separators that are first or last
		// in their category or directly followed by another separator. For a category Sep, A, Sep,
		// Sep, B, Sep the result is A, Sep, B: the first and last go, and the first of the middle
		// pair goes because another separator follows it.
		public static List<Library.MenuItem> MenuItems
		{
			get
			{
				if (_menuItems == null)
				{
					_menuItems = Library.Create.MenuBuilder().GetMenuItems();
					foreach (var item in _menuItems.Where(x => !x.Available).ToArray())
						_menuItems.Remove(item);
					var separators = _menuItems.Where(x => x.Separator).ToArray();
					for (int i = 0; i < separators.Length; i++)
					{
						var item = separators[i];
						if (item == _menuItems.Where(x => x.Category == item.Category).First())
							_menuItems.Remove(item);
						else if (item == _menuItems.Where(x => x.Category == item.Category).Last())
							_menuItems.Remove(item);
						else if (_menuItems.Where(x => x.Category == item.Category).SkipWhile(x => x != item).Skip(1).First().Separator)
							_menuItems.Remove(item);
					}
				}
				return _menuItems;
			}
		}

		// True only when the active network is of a type the user allowed; on Wi-Fi with Wi-Fi use
		// turned off it is false even though a connection exists.
		public static bool NetworkConnected => UseWifiNetwork && WifiConnected || UseMobileNetwork && MobileConnected;

		// A bar code character is a letter, digit, '-' or '=', never NUL and never the scan
		// suffix.
		public static bool IsBarCodeCharacter(char c)
		{
			return c.ToString() != ScanSuffix && c != '\0' && (char.IsLetterOrDigit(c) || c == '-' || c == '=');
		}

		public static bool IsBarCodeSuffix(char c)
		{
			return c.ToString() == ScanSuffix;
		}

		// Calls the SOAP service over HTTPS with 10-second timeouts for open, send, receive and
		// close, using the web credentials from DbaSettings, so it needs both internet access and
		// a server connection.
		public static int GetLatestApkVersion()
		{
			var timeout = TimeSpan.FromSeconds(10);
			var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport) { CloseTimeout = timeout, OpenTimeout = timeout, ReceiveTimeout = timeout, SendTimeout = timeout };
			var endpointAddress = new EndpointAddress("https://ws.vendor.example/OptimumWS/DbaService.asmx?WSDL");
			var client = new DbaService.DbaServiceSoapClient(binding, endpointAddress);
			var user = new DbaService.User { UserName = DbaSettings.WebUsername, Password = DbaSettings.WebPassword };
			return client.GetApkVersion(user);
		}

		/// <summary>
		/// Tells if message is perceived as HTML message
		/// </summary>
		/// <param name="message">Message to check against</param>
		/// <returns>Is message HTML message</returns>
		public static bool IsBodyHtml(MailMessage message)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			// A null or empty body counts as plain text; otherwise only a leading '<' after
			// trimming marks HTML.
			return message.Body.HasValue() && message.Body.Trim().StartsWith("<");
		}

		// Returns a file in TemporaryFolder whose name is not taken yet, without creating it. If
		// "report.pdf" exists it tries "report1.pdf", then "report2.pdf", and so on; only the last
		// extension is split off, so "a.tar.gz" becomes "a.tar1.gz".
		public static Java.IO.File GetNewTemporaryFile(string name)
		{
			int newFileSuffix = 1;
			string fileExtension = new FileInfo(name).Extension;
			string fileName = name.Substring(0, name.Length - fileExtension.Length);
			Java.IO.File file = new Java.IO.File(TemporaryFolder, name);
			while (file.Exists())
			{
				file = new Java.IO.File(TemporaryFolder, Tools.Arguments("{0}{1}{2}", fileName, newFileSuffix.ToString(), fileExtension));
				newFileSuffix++;
			}
			return file;
		}

		// Below R the folder is Optimum under the external storage root; from R on it is Optimum
		// under the public Documents folder. It is created when missing.
		public static Java.IO.File TemporaryFolder
		{
			get
			{
				Java.IO.File folder;
				if (AndroidVersion < BuildVersionCodes.R)
					folder = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory, "Optimum");
				else
					folder = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments), "Optimum");
				if (!folder.Exists())
					folder.Mkdirs();
				return folder;
			}
		}

		// Runs at most once per calendar day: the stored check date has no time part, and an unset
		// date reads as MinDateTime, so the first call always runs. A newer server version starts
		// the update screen with the download flag; then device and APK details are logged through
		// spLogSession with single quotes doubled for the SQL literal. The date is stamped even
		// when both steps failed.
		public static void CheckApkVersion()
		{
			if (DateTime.Today > CheckedForUpdateDateTime)
			{
				try
				{
					LatestApkVersion = GetLatestApkVersion();
					if (InstalledApkVersion < LatestApkVersion)
						Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, typeof(CheckForUpdate)).PutExtra(DownloadAndInstall, true).AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask));
				}
				catch (System.Exception x)
				{
					Library.Messaging.ShowError(x);
				}
				try
				{
					string session = $"Android {Android.OS.Build.VERSION.Release}, API {(int)AndroidVersion}, APK {InstalledApkVersion}, {Android.OS.Build.Brand} {Android.OS.Build.Model}".Replace("'", "''");
					Tools.Execute($"spLogSession '{session}'", Server);
				}
				catch { }
				CheckedForUpdateDateTime = DateTime.Today;
			}
		}

		// Downloads the APK to the public Downloads folder under ApkFileName and opens the
		// installer. The URI is a FileProvider content URI on API 24 and above, a file URI below.
		// An old file is deleted first because FileMode.CreateNew throws on an existing file; a
		// package whose signatures differ from the installed app's is deleted and reported as an
		// error.
		public static void DownloadAndInstallApk(Android.App.Activity activity)
		{
			try
			{
				if (!NetworkConnected)
					throw new System.Exception(Resx.Optimum.Settings.xNo_network_available);

				Java.IO.File file = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)?.ToString() + Tools.Arguments("/{0}", ApkFileName));
				Android.Net.Uri uri;
				if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
					uri = FileProvider.GetUriForFile(Android.App.Application.Context, FileProviderAuthority, file);
				else
					uri = Android.Net.Uri.FromFile(file);
				if (file.Exists())
					file.Delete();
				Tools.RunLongAction(activity,
					() =>
					{
						HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(ApkDownloadUrl);
						WebResponse webResponse = httpWebRequest.GetResponse();
						using (Stream stream = webResponse.GetResponseStream())
						{
							using (FileStream fileStream = new FileStream(file.AbsolutePath, FileMode.CreateNew))
							{
								stream.CopyTo(fileStream);
							}
						}
						if (!HasInstalledAppSignature(file.AbsolutePath))
						{
							file.Delete();
							throw new System.Exception("Downloaded package is not signed by the installed application's publisher.");
						}
					},
					() =>
					{
						var intent = new Intent(Intent.ActionView).SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
						intent.SetDataAndType(uri, "application/vnd.android.package-archive");
						activity.StartActivity(intent);
					},
					null);
			}
			catch (System.Exception x)
			{
				Library.Messaging.ShowError(x);
			}
		}

		// False when the archive cannot be read, has another package name, or either side has no
		// signatures. Both signature sets are turned to strings and sorted, so they match only
		// when they hold the same signatures regardless of order.
		private static bool HasInstalledAppSignature(string apkPath)
		{
			Context context = Android.App.Application.Context;
			PackageManager packageManager = context.PackageManager;
			PackageInfo archiveInfo = packageManager.GetPackageArchiveInfo(apkPath, PackageInfoFlags.Signatures);
			if (archiveInfo == null || archiveInfo.PackageName != context.PackageName || archiveInfo.Signatures == null || !archiveInfo.Signatures.Any())
				return false;
			PackageInfo installedInfo = packageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Signatures);
			if (installedInfo.Signatures == null || !installedInfo.Signatures.Any())
				return false;
			var archiveSignatures = archiveInfo.Signatures.Select(x => x.ToCharsString()).OrderBy(x => x).ToList();
			var installedSignatures = installedInfo.Signatures.Select(x => x.ToCharsString()).OrderBy(x => x).ToList();
			return archiveSignatures.SequenceEqual(installedSignatures);
		}

		#endregion

		#region Properties

		// Version name of the installed package; a change from CacheVersion counts as changed
		// connection data, so the first save after an update rebuilds the job tables.
		public static string Version => Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;

		// -1 until the first successful version check stores a value.
		public static int LatestApkVersion
		{
			get
			{
				return GetInt(PreferenceKeys.LatestApkVersion);
			}
			set
			{
				SetInt(PreferenceKeys.LatestApkVersion, value);
			}
		}

		// Integer version code, compared with LatestApkVersion to decide whether to offer an
		// update.
		public static int InstalledApkVersion => Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionCode;

		public static bool AvailableModules
		{
			get
			{
				return GetBoolean(PreferenceKeys.AvailableModules);
			}
			private set
			{
				SetBoolean(PreferenceKeys.AvailableModules, value);
			}
		}

		public static bool AvailableAssignBarCode
		{
			get
			{
				return GetBoolean(PreferenceKeys.AvailableAssignBarCode);
			}
			private set
			{
				SetBoolean(PreferenceKeys.AvailableAssignBarCode, value);
			}
		}

		public static bool ServerCorrect
		{
			get
			{
				return GetBoolean(PreferenceKeys.ServerCorrect);
			}
			set
			{
				SetBoolean(PreferenceKeys.ServerCorrect, value);
			}
		}

		// Stored encrypted; the getter decrypts and the setter encrypts, so code outside reads and
		// writes plain server names.
		public static string ServerName
		{
			get
			{
				return GetServerNameString(PreferenceKeys.ServerName);
			}
			private set
			{
				SetServerNameString(PreferenceKeys.ServerName, value);
			}
		}

		public static string DatabaseName
		{
			get
			{
				return GetString(PreferenceKeys.DatabaseName);
			}
			private set
			{
				SetString(PreferenceKeys.DatabaseName, value);
			}
		}

		public static string Username
		{
			get
			{
				return GetString(PreferenceKeys.Username);
			}
			private set
			{
				SetString(PreferenceKeys.Username, value);
			}
		}

		public static string Password
		{
			get
			{
				return GetString(PreferenceKeys.Password);
			}
			private set
			{
				SetString(PreferenceKeys.Password, value);
			}
		}

		public static string Language
		{
			get
			{
				return GetString(PreferenceKeys.Language);
			}
			private set
			{
				// Rejects empty and unsupported codes, so every stored language is one
				// Library.Language can apply.
				if (!value.HasValue())
					throw new System.Exception(Resx.Optimum.Settings.xLanguage_must_have_value);
				if (!Library.Language.Supported.Contains(value))
					throw new System.Exception(Tools.Arguments(Resx.Optimum.Settings.xLanguage_0_is_not_supported, value));
				SetString(PreferenceKeys.Language, value);
			}
		}

		public static bool UseWifiNetwork
		{
			get
			{
				return GetBoolean(PreferenceKeys.UseWiFiNetwork);
			}
			private set
			{
				SetBoolean(PreferenceKeys.UseWiFiNetwork, value);
			}
		}

		public static bool UseMobileNetwork
		{
			get
			{
				return GetBoolean(PreferenceKeys.UseMobileNetwork);
			}
			private set
			{
				SetBoolean(PreferenceKeys.UseMobileNetwork, value);
			}
		}

		// Seconds as text; "1" means sync is off and larger values are the sync period.
		public static string AutorefreshInterval
		{
			get
			{
				return GetString(PreferenceKeys.AutorefreshInterval);
			}
			private set
			{
				SetString(PreferenceKeys.AutorefreshInterval, value);
			}
		}

		public static bool SaveContacts
		{
			get
			{
				return GetBoolean(PreferenceKeys.SaveContacts);
			}
			private set
			{
				SetBoolean(PreferenceKeys.SaveContacts, value);
			}
		}

		// Cached after the first read and defaults to a tab when unset, so a scanner that ends
		// each code with Tab works without configuration. The fragment clears the cache when the
		// preference changes.
		public static string ScanSuffix
		{
			get
			{
				if (!_scanSuffix.HasValue())
				{
					_scanSuffix = GetString(PreferenceKeys.ScanSuffix);
					if (!_scanSuffix.HasValue())
						_scanSuffix = "\t";
				}
				return _scanSuffix;
			}
			private set
			{
				SetString(PreferenceKeys.ScanSuffix, value);
			}
		}

		// Raw rule text; the parsed form is cached in _quantityBarCodes, which RefreshCacheAll
		// clears.
		public static string QntBarCodes
		{
			get
			{
				return GetString(PreferenceKeys.QntBarCodes);
			}
			private set
			{
				SetString(PreferenceKeys.QntBarCodes, value);
			}
		}

		// Empty until RefreshCacheAll finishes once; its presence marks the app as configured.
		public static string CacheVersion
		{
			get
			{
				return GetString(PreferenceKeys.CacheVersion);
			}
			private set
			{
				SetString(PreferenceKeys.CacheVersion, value);
			}
		}

		// Copies of the connection values from the last full refresh, compared by
		// ConnectionDataChanged.
		public static string CacheServerName
		{
			get
			{
				return GetString(PreferenceKeys.CacheServerName);
			}
			private set
			{
				SetString(PreferenceKeys.CacheServerName, value);
			}
		}

		public static string CacheDatabaseName
		{
			get
			{
				return GetString(PreferenceKeys.CacheDatabaseName);
			}
			private set
			{
				SetString(PreferenceKeys.CacheDatabaseName, value);
			}
		}

		public static string CacheUsername
		{
			get
			{
				return GetString(PreferenceKeys.CacheUsername);
			}
			private set
			{
				SetString(PreferenceKeys.CacheUsername, value);
			}
		}

		public static string CachePassword
		{
			get
			{
				return GetString(PreferenceKeys.CachePassword);
			}
			private set
			{
				SetString(PreferenceKeys.CachePassword, value);
			}
		}

		// Phone number codes and SMS sender read from ScrSettings in RefreshCacheAll.
		public static string CacheIntCntCode
		{
			get
			{
				return GetString(PreferenceKeys.CacheInternationalCountryCode);
			}
			private set
			{
				SetString(PreferenceKeys.CacheInternationalCountryCode, value);
			}
		}

		public static string CacheIntAcsCode
		{
			get
			{
				return GetString(PreferenceKeys.CacheInternationalAccessCode);
			}
			private set
			{
				SetString(PreferenceKeys.CacheInternationalAccessCode, value);
			}
		}

		public static string CacheNtnAcsCode
		{
			get
			{
				return GetString(PreferenceKeys.CacheNationalAccessCode);
			}
			private set
			{
				SetString(PreferenceKeys.CacheNationalAccessCode, value);
			}
		}

		public static string CacheSmsSender
		{
			get
			{
				return GetString(PreferenceKeys.CacheSmsSender);
			}
			private set
			{
				SetString(PreferenceKeys.CacheSmsSender, value);
			}
		}

		// Needs at least one recipient. SMTP settings count as correct only with a host, a port
		// above 0 (an unset port reads as -1) and either both user name and password or neither; a
		// user name without a password throws. With credentials they are sent, otherwise default
		// credentials are used. Subject and body are sent as UTF-8 and HTML is detected from the
		// body.
		public static void SmtpSend(MailMessage message)
		{
			if (message == null)
				throw new System.ArgumentNullException("message");
			if (!message.To.Any())
				throw new System.ArgumentNullException("message.To");

			SmtpClient smtpClient;
			bool correctSmtpSettings = CacheSmtpHost.HasValue() && CacheSmtpPort > 0 && ((CacheSmtpUsername.HasValue() && CacheSmtpPassword.HasValue()) || (!CacheSmtpUsername.HasValue() && !CacheSmtpPassword.HasValue()));
			if (correctSmtpSettings)
			{
				smtpClient = new SmtpClient(CacheSmtpHost, CacheSmtpPort);
				smtpClient.EnableSsl = CacheSmtpSslEnabled;
				if (CacheSmtpUsername.HasValue())
					smtpClient.Credentials = new NetworkCredential(CacheSmtpUsername, CacheSmtpPassword);
				else
					smtpClient.UseDefaultCredentials = true;
			}
			else
				smtpClient = null;
			if (smtpClient == null)
				throw new System.Exception(Resx.Optimum.Settings.xSMTP_server_is_not_specified_or_specified_incorrectly);
			message.SubjectEncoding = System.Text.Encoding.UTF8;
			message.BodyEncoding = System.Text.Encoding.UTF8;
			message.IsBodyHtml = IsBodyHtml(message);
			smtpClient.Send(message);
		}

		// SMTP settings cached from ScrSettings; private because only SmtpSend reads them.
		private static string CacheSmtpHost
		{
			get
			{
				return GetString(PreferenceKeys.CacheSmtpHost);
			}
			set
			{
				SetString(PreferenceKeys.CacheSmtpHost, value);
			}
		}

		private static int CacheSmtpPort
		{
			get
			{
				return GetInt(PreferenceKeys.CacheSmtpPort);
			}
			set
			{
				SetInt(PreferenceKeys.CacheSmtpPort, value);
			}
		}

		private static bool CacheSmtpSslEnabled
		{
			get
			{
				return GetBoolean(PreferenceKeys.CacheSmtpSslEnabled);
			}
			set
			{
				SetBoolean(PreferenceKeys.CacheSmtpSslEnabled, value);
			}
		}

		private static string CacheSmtpUsername
		{
			get
			{
				return GetString(PreferenceKeys.CacheSmtpUsername);
			}
			set
			{
				SetString(PreferenceKeys.CacheSmtpUsername, value);
			}
		}

		private static string CacheSmtpPassword
		{
			get
			{
				return GetString(PreferenceKeys.CacheSmtpPassword);
			}
			set
			{
				SetString(PreferenceKeys.CacheSmtpPassword, value);
			}
		}

		public static string CacheCmpName
		{
			get
			{
				return GetString(PreferenceKeys.CacheCmpName);
			}
			private set
			{
				SetString(PreferenceKeys.CacheCmpName, value);
			}
		}

		public static string CacheCmpEMail
		{
			get
			{
				return GetString(PreferenceKeys.CacheCmpEMail);
			}
			private set
			{
				SetString(PreferenceKeys.CacheCmpEMail, value);
			}
		}

		// Optional seventh field of a setup link, empty when the link had six fields.
		public static string UrlArgument
		{
			get
			{
				return GetString(PreferenceKeys.UrlArgument);
			}
			private set
			{
				SetString(PreferenceKeys.UrlArgument, value);
			}
		}

		// Stored date-only through SetDate, which is what limits update checks to one per day.
		public static DateTime CheckedForUpdateDateTime
		{
			get
			{
				return GetDateTime(PreferenceKeys.CheckedForUpdateDateTime);
			}
			private set
			{
				SetDate(PreferenceKeys.CheckedForUpdateDateTime, value);
			}
		}

		// Server time of the last company refresh; MinDateTime means the next refresh reloads the
		// full table.
		public static DateTime CompaniesSyncDateTime
		{
			get
			{
				return GetDateTime(PreferenceKeys.CompaniesSyncDateTime);
			}
			set
			{
				SetDateTime(PreferenceKeys.CompaniesSyncDateTime, value);
			}
		}

		public static DateTime CntPersonsSyncDateTime
		{
			get
			{
				return GetDateTime(PreferenceKeys.CntPersonsSyncDateTime);
			}
			set
			{
				SetDateTime(PreferenceKeys.CntPersonsSyncDateTime, value);
			}
		}

		// Values stored here for other screens to read and write; nothing in this class reads
		// them.
		public static string CurrentMenuItem
		{
			get
			{
				return GetString(PreferenceKeys.CurrentMenuItem);
			}
			set
			{
				SetString(PreferenceKeys.CurrentMenuItem, value);
			}
		}

		public static string TasksCounts
		{
			get
			{
				return GetString(PreferenceKeys.TasksCounts);
			}
			set
			{
				SetString(PreferenceKeys.TasksCounts, value);
			}
		}

		public static bool TasksExpandGroup0
		{
			get
			{
				return GetBoolean(PreferenceKeys.TasksExpandGroup0);
			}
			set
			{
				SetBoolean(PreferenceKeys.TasksExpandGroup0, value);
			}
		}

		public static bool TasksExpandGroup1
		{
			get
			{
				return GetBoolean(PreferenceKeys.TasksExpandGroup1);
			}
			set
			{
				SetBoolean(PreferenceKeys.TasksExpandGroup1, value);
			}
		}

		public static bool TasksExpandGroup2
		{
			get
			{
				return GetBoolean(PreferenceKeys.TasksExpandGroup2);
			}
			set
			{
				SetBoolean(PreferenceKeys.TasksExpandGroup2, value);
			}
		}

		public static string ClockingsCount
		{
			get
			{
				return GetString(PreferenceKeys.ClockingsCount);
			}
			set
			{
				SetString(PreferenceKeys.ClockingsCount, value);
			}
		}

		public static string MissedCallsCount
		{
			get
			{
				return GetString(PreferenceKeys.MissedCallsCount);
			}
			set
			{
				SetString(PreferenceKeys.MissedCallsCount, value);
			}
		}

		// Set when the user cancels the default-dialer request, after which Validate no longer
		// asks.
		public static bool DefaultPhoneAppChecked
		{
			get
			{
				return GetBoolean(PreferenceKeys.DefaultPhoneAppChecked);
			}
			set
			{
				SetBoolean(PreferenceKeys.DefaultPhoneAppChecked, value);
			}
		}

		#endregion

		// Each default is written only when the key is absent, so a value the user turned off
		// stays off. Language comes from the device locale when supported, else "en", and is
		// applied to the UI at once.
		public static void SetDefaults()
		{
			if (!Language.HasValue())
				if (Optimum.Library.Language.Supported.Contains(Java.Util.Locale.Default.Language))
					Language = Java.Util.Locale.Default.Language;
				else
					Language = "en";
			Library.Language.SetUiLanguage(Language);

			if (!Contains(PreferenceKeys.UseWiFiNetwork))
				UseWifiNetwork = true;

			if (!Contains(PreferenceKeys.UseMobileNetwork))
				UseMobileNetwork = true;

			if (!Contains(PreferenceKeys.AutorefreshInterval))
				AutorefreshInterval = DefaultAutorefreshInterval;
		}

		private static bool Contains(string key)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			return Preferences.Contains(key);
		}

		private static int GetInt(string key)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			// -1 when the key is absent, which SmtpSend rejects as a port and CheckApkVersion
			// treats as older than any version.
			return Preferences.GetInt(key, -1);
		}

		private static void SetInt(string key, int value)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			var editor = Preferences.Edit();
			editor.PutInt(key, value);
			// Commit writes synchronously, so a value set here is on disk before the next line
			// reads preferences again.
			editor.Commit();
		}

		private static string GetString(string key)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			// Null when absent, which callers test with HasValue.
			return Preferences.GetString(key, null);
		}

		private static void SetString(string key, string value)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			var editor = Preferences.Edit();
			editor.PutString(key, value);
			editor.Commit();
		}

		private static string GetServerNameString(string key)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			return Library.Crypto.DecryptServerName(Preferences.GetString(key, null));
		}

		private static void SetServerNameString(string key, string value)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			var editor = Preferences.Edit();
			editor.PutString(key, Library.Crypto.EncryptServerName(value));
			editor.Commit();
		}

		private static bool GetBoolean(string key)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			// False when absent, so unchecked and never set look the same; SetDefaults uses
			// Contains to tell them apart.
			return Preferences.GetBoolean(key, false);
		}

		private static void SetBoolean(string key, bool value)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			var editor = Preferences.Edit();
			editor.PutBoolean(key, value);
			editor.Commit();
		}

		private static DateTime GetDateTime(string key)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			// An absent key parses the MinDateTime string, giving 1900-01-01.
			return DateTime.Parse(Preferences.GetString(key, MinDateTime.ToString()));
		}

		private static void SetDateTime(string key, DateTime value)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			var editor = Preferences.Edit();
			// The '/' in the format is the culture's date separator, and DateTime.Parse reads the
			// value back with the same current culture. Seconds are dropped.
			editor.PutString(key, value.ToString("yyyy/MM/dd HH:mm"));
			editor.Commit();
		}

		private static void SetDate(string key, DateTime value)
		{
			if (!key.HasValue())
				throw new System.ArgumentNullException("key");

			var editor = Preferences.Edit();
			// Date only, so two calls on the same day store the same value.
			editor.PutString(key, value.ToString("yyyy/MM/dd"));
			editor.Commit();
		}

		// 1900-01-01 marks "never synced" and "never checked".
		public static DateTime MinDateTime => new DateTime(1900, 1, 1);

		// The same default shared preferences the fragment edits, looked up from the application
		// context on every access.
		private static ISharedPreferences Preferences => Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

		// Server, database and user name compare without case, so "Server1" and "server1" count as
		// unchanged; password and version must match exactly.
		private static bool ConnectionDataChanged => Version != CacheVersion || ServerName.ToStr().ToLower() != CacheServerName.ToStr().ToLower() || DatabaseName.ToStr().ToLower() != CacheDatabaseName.ToStr().ToLower() || Username.ToStr().ToLower() != CacheUsername.ToStr().ToLower() || Password != CachePassword;

		// Finds the first rule whose digit prefix starts the code and splits off the bar code and
		// quantity after it. With rule "22bbbbbwwwww" and code "2212345012503", 2+5+5=12 fits in
		// 13 characters, the bar code is "12345" and "01250" gives 1250 × 0.001 = 1.250; the
		// trailing digit is ignored. Codes matching no rule, and empty codes, pass through with a
		// null quantity.
		public static void ParseQuantityBarCode(string quantityBarCode, out string barCode, out decimal? quantity)
		{
			if (quantityBarCode.HasValue())
			{
				var key = QuantityBarCodes.Keys.FirstOrDefault(x => quantityBarCode.StartsWith(x));
				if (key != null)
				{
					QuantityBarCode settings = QuantityBarCodes[key];
					if (quantityBarCode.Length >= key.Length + settings.BarCodeLength + settings.QuantityLength)
					{
						barCode = quantityBarCode.Substring(key.Length, settings.BarCodeLength);
						if (int.TryParse(quantityBarCode.Substring(key.Length + settings.BarCodeLength, settings.QuantityLength), out int q))
							quantity = q * settings.QuantityMultiplier;
						else
							throw new System.Exception(Resx.Optimum.Settings.xQuantity_bar_code_quantity_part_is_not_number);
					}
					else
						throw new System.Exception(Resx.Optimum.Settings.xQuantity_bar_code_length_is_not_sufficient_to_decode_bar_code_and_quantity);
				}
				else
				{
					barCode = quantityBarCode;
					quantity = null;
				}
			}
			else
			{
				barCode = quantityBarCode;
				quantity = null;
			}
		}

		// Each ';'-separated rule is leading digits as the prefix, then 'b' letters counting bar
		// code length, then a run of 'q' or 'w' counting quantity length. The first of those
		// letters sets the factor, 1 for 'q' and 0.001 for 'w', and later letters in the run do
		// not change it. An empty entry, as after a trailing ';', fails the leading-digits check,
		// and a repeated prefix makes Add throw.
		private static Dictionary<string, QuantityBarCode> ParseQuantityBarCodes(string s)
		{
			Dictionary<string, QuantityBarCode> result = new Dictionary<string, QuantityBarCode>();
			if (s.HasValue())
				foreach (var qbc in s.Split(';').Select(x => x.Trim()))
				{
					QuantityBarCode settings = new QuantityBarCode();
					string key = "";
					int i = 0;

					while (i < qbc.Length && char.IsNumber(qbc[i]))
					{
						key += qbc[i];
						i++;
					}
					if (key.HasValue())
					{
						while (i < qbc.Length && qbc[i].ToString().ToLower() == BarCodePlaceholder)
						{
							settings.BarCodeLength++;
							i++;
						}
						if (settings.BarCodeLength > 0)
						{
							while (i < qbc.Length && (qbc[i].ToString().ToLower() == QuantityPlaceholder || qbc[i].ToString().ToLower() == WeightPlaceholder))
							{
								if (settings.QuantityMultiplier == 0)
									if (qbc[i].ToString().ToLower() == QuantityPlaceholder)
										settings.QuantityMultiplier = 1;
									else
										settings.QuantityMultiplier = 0.001m; // From grams to kilograms
								settings.QuantityLength++;
								i++;
							}
							if (settings.QuantityLength > 0)
								result.Add(key, settings);
							else
								throw new System.Exception(Tools.Arguments(Resx.Optimum.Settings.xQuantity_bar_code_0_has_no_quantity_nor_weight_placeholders, qbc));
						}
						else
							throw new System.Exception(Tools.Arguments(Resx.Optimum.Settings.xQuantity_bar_code_0_has_no_bar_code_placeholder, qbc));
					}
					else
						throw new System.Exception(Tools.Arguments(Resx.Optimum.Settings.xQuantity_bar_code_0_does_not_start_with_numbers, qbc));
				}
			return result;
		}

		// Parsed on first use; a rule error throws on every access because the cache stays null.
		private static Dictionary<string, QuantityBarCode> QuantityBarCodes
		{
			get
			{
				if (_quantityBarCodes == null)
					_quantityBarCodes = ParseQuantityBarCodes(QntBarCodes);
				return _quantityBarCodes;
			}
		}

		// The inner call turns a format such as N2 into "{0:N2}", and the outer call applies that
		// to value.
		public static string Format<T>(object value) where T : EditorFragment, IDisplayFormattable
		{
			return Tools.Arguments(Tools.Arguments("{{0:{0}}}", GetTypeFormat<T>().Format), value);
		}

		private static string GetFormat<T>() where T : EditorFragment, IDisplayFormattable
		{
			return GetTypeFormat<T>().Format;
		}

		// Throws for a numeric box type that has no unit.
		private static string GetMeasure<T>() where T : NumericBox
		{
			string result = GetTypeFormat<T>().Measure;
			if (!result.HasValue())
				throw new System.Exception("!GetTypeFormat<T>().Measure.HasValue()");
			return result;
		}

		// Cached by full type name. On first use the type is built through its constructor taking
		// one string, only to read DisplayFormat and, for a NumericBox, Measure; a type without
		// such a constructor fails here.
		private static TypeFormat GetTypeFormat<T>() where T : EditorFragment, IDisplayFormattable
		{
			Type type = typeof(T);
			string key = type.FullName;
			TypeFormat result = new TypeFormat();
			if (!TypeFormats.ContainsKey(key))
			{
				var instance = (IDisplayFormattable)type.GetConstructor(new[] { typeof(string) }).Invoke(new[] { "not impotant" });
				result.Format = instance.DisplayFormat;
				if (instance is NumericBox numericBox)
					result.Measure = ((NumericBox)instance).Measure;
				TypeFormats.Add(key, result);
			}
			return TypeFormats[key];
		}

		// Created in the static constructor and filled one entry per editor type by GetTypeFormat.
		private static Dictionary<string, TypeFormat> TypeFormats
		{
			get;
			set;
		}
	}
}
