// The stand-in Android host itself: the activity stack, the UI thread's message queue, and what
// the app showed or asked of the device (dialogs, toasts, notifications, outside intents),
// recorded so that a launcher program or a test can show and answer them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android
{
    public static partial class Host
    {
        /// <summary>An intent that left the app (a call, the camera, a file picker, a browser...).</summary>
        public partial class Sent
        {
            public Sent(Context from, Intent intent, Action<Result, Intent> onResult) { From = from; Intent = intent; OnResult = onResult; }
            public Context From { get; }
            public Intent Intent { get; }
            internal Action<Result, Intent> OnResult;
            public bool WantsResult => OnResult != null;
            /// <summary>Answers the app as the outside activity would when it returns.</summary>
            public void Answer(Result result, Intent data = null)
            {
                var callback = OnResult; OnResult = null;
                Run(() => callback?.Invoke(result, data));
            }
        }

        public partial class RunningService
        {
            public Intent Intent { get; set; }
            public object Service { get; set; }
        }

        public static string PackageName { get; set; } = "lt.optimum";
        public static string DataDir { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        static Assembly app;
        public static Assembly App
        {
            get => app ??= AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant") != null);
            set => app = value;
        }

        public static List<Activity> Activities { get; } = new();
        public static Activity Top => Activities.LastOrDefault();
        public static List<Dialog> Dialogs { get; } = new();
        public static Dialog TopDialog => Dialogs.LastOrDefault();
        public static List<string> Toasts { get; } = new();
        public static List<Sent> Intents { get; } = new();
        public static List<Intent> Broadcasts { get; } = new();
        public static List<RunningService> Services { get; } = new();
        public static List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers { get; } = new();
        public static HashSet<string> DeniedPermissions { get; } = new();
        public static List<string> RequestedPermissions { get; } = new();
        public static int? ExitCode { get; private set; }
        /// <summary>Set when the app threw past its own handlers on the UI thread.</summary>
        public static List<Exception> Crashes { get; } = new();

        /// <summary>Forgets all state: a phone with the given data folder, holding only what the phone kept there.</summary>
        public static void Reset(string dataDir)
        {
            // The previous phone's open screens close, so that what they hold statically while shown is let go.
            foreach (var a in Enumerable.Reverse(Activities.ToList()))
                try { a.IsFinishing = true; if (a.IsResumed) a.PerformPause(); a.PerformStop(); a.PerformDestroy(); } catch (Exception) { }
            Activities.Clear(); Dialogs.Clear(); Toasts.Clear(); Intents.Clear(); Broadcasts.Clear();
            Services.Clear(); Receivers.Clear(); services.Clear(); DeniedPermissions.Clear(); RequestedPermissions.Clear(); Crashes.Clear();
            ExitCode = null; OpenMenu = null; starting = 0; toastsShown = intentsShown = crashesShown = 0;
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            SharedPreferences.ForgetAll();
            while (queue.TryDequeue(out _)) { }
            Reset_?.Invoke();
            Device.LoadKept();
        }

        /// <summary>Ends the app's process, as when the phone restarts it: its screens close, what was shown goes;
        /// what the phone keeps in the data folder (preferences, roles, accounts and syncs, call log, contacts) stays.</summary>
        public static void Restart() => Reset(DataDir);

        /// <summary>Other parts of the stand-in forget their recorded state through this.</summary>
        public static event Action Reset_;

        // ---- UI thread ----
        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
        static readonly UiContext ui = new();
        static readonly ConcurrentQueue<Action> queue = new();
        static readonly SemaphoreSlim posted = new(0);
        static Thread uiThread;
        public static bool OnUiThread => Thread.CurrentThread == uiThread;

        public static void Post(Action action) { queue.Enqueue(action); posted.Release(); }

        /// <summary>Runs an input on the UI thread, then everything it posted, until the app is quiet.</summary>
        public static void Run(Action action, int quietMs = 300, int maxMs = 120000)
        {
            var old = SynchronizationContext.Current;
            var oldThread = uiThread;
            SynchronizationContext.SetSynchronizationContext(ui);
            uiThread = Thread.CurrentThread;
            try
            {
                Execute(action);
                var until = DateTime.UtcNow.AddMilliseconds(maxMs);
                while (DateTime.UtcNow < until)
                {
                    while (queue.TryDequeue(out var next)) Execute(next);
                    // A user waits while a progress spinner shows or a pulled list refreshes: the app is working in the background.
                    if (!posted.Wait(quietMs) && !Busy) break;
                }
                Execute(LayOut);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
                uiThread = oldThread;
                if (oldThread == null) Device.Keep();
            }
        }

        /// <summary>As the phone lays out what it shows once the UI thread is quiet: shown views that have no size yet get the screen's.</summary>
        static void LayOut()
        {
            var screen = new Display();
            foreach (var v in Dialogs.Select(d => d.ContentView).Append(Top?.ContentView).SelectMany(Visible).Where(v => v.Width == 0 && v.Height == 0).ToList())
                v.Layout(0, 0, screen.Width, screen.Height);
        }

        static bool Busy => Dialogs.Any(d => d.IsShowing && d.ContentView?.SelfAndDescendants().Any(v => v is Widget.ProgressBar) == true)
            || Visible(Top?.ContentView).OfType<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>().Any(l => l.Refreshing);

        static void Execute(Action action)
        {
            try { action(); }
            // What the app threw, not the stand-in's reflection wrapper around it (an activity's constructor).
            catch (Exception e) { Crashes.Add(e is TargetInvocationException { InnerException: { } inner } ? inner : e); }
        }

        // ---- activities ----
        /// <summary>Starts the activity marked MainLauncher, as the phone's launcher does.</summary>
        public static Activity Launch(Intent intent = null)
        {
            Run(() => StartLauncher(intent));
            return Top;
        }

        static void StartLauncher(Intent intent)
        {
            var type = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            intent ??= new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            intent.Component = new ComponentName(Application.Context, type);
            StartActivity(Application.Context, intent, (Action<Result, Intent>)null);
        }

        /// <summary>Opens an intent from outside the app (a link, a dial request), as the system would.</summary>
        public static void Open(Intent intent) => Run(() => StartActivity(Application.Context, intent, (Action<Result, Intent>)null));

        internal static void StartActivity(Context from, Intent intent, int? requestCode)
        {
            Action<Result, Intent> onResult = null;
            if (requestCode >= 0 && from is Activity caller)
                onResult = (r, d) => caller.PerformActivityResult(requestCode.Value, r, d);
            StartActivity(from, intent, onResult);
        }

        public static void StartActivity(Context from, Intent intent, Action<Result, Intent> onResult)
        {
            var type = intent.Component?.Type ?? Resolve(intent);
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                Intents.Add(new Sent(from, intent, onResult));
                if (onResult != null && IsDialerRequest(intent)) AskDefaultDialer(from);
                // Telecom places a call to a tel: number; while the app is the phone app, its in-call service shows it.
                if (intent.Action == Intent.ActionCall && intent.Data?.Scheme == "tel" && Device.Roles.Contains(Android.App.Roles.RoleManager.RoleDialer))
                    Device.Phone.Dial(intent.Data.SchemeSpecificPart);
                return;
            }
            // As on Android, the new activity comes up on a later turn of the UI thread, after the caller's code has run.
            starting++;
            Post(() => { starting--; Start(from, type, intent, onResult); });
        }

        static int starting;

        static void Start(Context from, Type type, Intent intent, Action<Result, Intent> onResult)
        {
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
                foreach (var a in Activities.ToList()) Close(a, false);
            else if ((intent.Flags & ActivityFlags.ClearTop) != 0 && Activities.Any(a => a.GetType() == type))
            {
                var existing = Activities.Last(a => a.GetType() == type);
                foreach (var a in Activities.Skip(Activities.IndexOf(existing) + 1).ToList()) Close(a, false);
                // Without SingleTop (flag or launch mode) Android finishes the instance and creates a new one below.
                if ((intent.Flags & ActivityFlags.SingleTop) == 0 && type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode is null or Content.PM.LaunchMode.Multiple)
                    Close(existing, false);
                else
                {
                    existing.Intent = intent;
                    existing.PerformNewIntent(intent);
                    if (!existing.IsResumed) { existing.PerformRestart(); existing.PerformStart(); existing.PerformResume(); }
                    return;
                }
            }
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.onResult = onResult;
            // Started for a result: the starting activity is its caller (Activity.CallingActivity).
            if (onResult != null) activity.caller = from as Activity;
            var previous = Top;
            if (previous != null && previous.IsResumed) previous.PerformPause();
            Activities.Add(activity);
            activity.PerformCreate(null);
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformPostCreate(null);
                activity.PerformResume();
            }
            // An activity marked NoHistory goes as soon as another one covers it.
            if (previous != null && !previous.IsFinishing && (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true
                || (previous.Intent?.Flags & ActivityFlags.NoHistory) != 0))
                Close(previous, false);
        }

        /// <summary>The app activity whose intent filter takes this implicit intent (a deep link, a dial).</summary>
        static Type Resolve(Intent intent)
        {
            if (intent.Action == null) return null;
            foreach (var t in App.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t)))
                foreach (var f in t.GetCustomAttributes<IntentFilterAttribute>())
                {
                    if (!f.Actions.Contains(intent.Action)) continue;
                    if (f.DataScheme != null && f.DataScheme != intent.Data?.Scheme) continue;
                    if (f.DataHost != null && f.DataHost != intent.Data?.Host) continue;
                    if (f.DataScheme == null && intent.Data != null && intent.Action != Intent.ActionMain) continue;
                    return t;
                }
            return null;
        }

        static bool IsDialerRequest(Intent intent) => intent.Action == Telecom.TelecomManager.ActionChangeDefaultDialer
            || intent.Action == Android.App.Roles.RoleManager.ActionRequestRole && intent.GetStringExtra(Android.App.Roles.RoleManager.ExtraRoleName) == Android.App.Roles.RoleManager.RoleDialer;

        /// <summary>The phone's own question whether the app may be the default phone app; its buttons answer the request.</summary>
        static void AskDefaultDialer(Context from) =>
            new AlertDialog.Builder(from)
                .SetTitle("Set as your default phone app?")
                .SetPositiveButton("Set as default", (s, e) => Device.Phone.AnswerDefaultDialerRequest(true))
                .SetNegativeButton("Cancel", (s, e) => Device.Phone.AnswerDefaultDialerRequest(false))
                .SetCancelable(false)
                .Show();

        /// <summary>As on a phone, a finished activity goes once the current message is handled: code that finishes
        /// the activities of a list while going through it sees the list unchanged.</summary>
        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            Post(() => Close(activity, true));
        }

        static void Close(Activity activity, bool resumeNext)
        {
            if (!Activities.Contains(activity)) return;
            activity.IsFinishing = true;
            bool wasTop = Top == activity;
            if (activity.IsResumed) activity.PerformPause();
            Activities.Remove(activity);
            foreach (var d in Dialogs.Where(d => d.Context == activity || (d.Context as ContextWrapper)?.BaseContext == activity).ToList()) Dialogs.Remove(d);
            activity.PerformStop();
            activity.PerformDestroy();
            var callback = activity.onResult;
            activity.onResult = null;
            callback?.Invoke(activity.resultCode, activity.resultData);
            if (resumeNext && wasTop && starting == 0 && Top != null && !Top.IsResumed && !Top.IsFinishing)
            {
                Top.PerformRestart();
                Top.PerformStart();
                Top.PerformResume();
            }
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            RequestedPermissions.AddRange(permissions);
            var results = permissions.Select(p => Granted(p) ? Content.PM.Permission.Granted : Content.PM.Permission.Denied).ToArray();
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public static bool Granted(string permission) => !DeniedPermissions.Contains(permission);

        // ---- dialogs, toasts, broadcasts, services ----
        internal static void ShowDialog(Dialog dialog) { Dialogs.Remove(dialog); Dialogs.Add(dialog); }
        internal static void DismissDialog(Dialog dialog) => Dialogs.Remove(dialog);
        public static void Toast(string text) => Toasts.Add(text);

        public static void SendBroadcast(Intent intent)
        {
            Broadcasts.Add(intent);
            foreach (var (receiver, filter) in Receivers.ToList())
                if (filter.HasAction(intent.Action)) Post(() => receiver.OnReceive(Application.Context, intent));
            foreach (var t in App.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var declared = t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action));
                if (declared || intent.Component?.Type == t)
                    Post(() => ((BroadcastReceiver)Activator.CreateInstance(t, true)).OnReceive(Application.Context, intent));
            }
        }

        internal static ComponentName StartService(Intent intent)
        {
            Services.Add(new RunningService { Intent = intent });
            return intent.Component;
        }

        /// <summary>The sub-menu the user opened from the action bar, shown until an item is tapped.</summary>
        public static Menu OpenMenu { get; set; }

        /// <summary>A tap on an options-menu item: its listener, else its sub-menu opens, else the activity and its fragments handle it.</summary>
        public static bool TapMenuItem(MenuItem item)
        {
            if (!item.IsVisible || !item.IsEnabled) return false;
            OpenMenu = null;
            if (item.InvokeClickListener()) return true;
            if (item.HasSubMenu) { OpenMenu = (Menu)item.SubMenu; return true; }
            var activity = Top;
            if (activity == null) return false;
            if (activity.OnOptionsItemSelected(item)) return true;
            return activity is AndroidX.Fragment.App.FragmentActivity fa
                && fa.SupportFragmentManager.AllAttached().Any(f => f.HasOptionsMenu && f.MenuVisible && f.OnOptionsItemSelected(item));
        }

        internal static void Exit(int status) { ExitCode = status; foreach (var a in Activities.ToList()) Close(a, false); }

        /// <summary>System services by name, made once per phone.</summary>
        static readonly Dictionary<string, string> serviceTypes = new()
        {
            [Context.NotificationService] = "Android.App.NotificationManager",
            [Context.TelephonyService] = "Android.Telephony.TelephonyManager",
            [Context.TelecomService] = "Android.Telecom.TelecomManager",
            [Context.BluetoothService] = "Android.Bluetooth.BluetoothManager",
            [Context.InputMethodService] = "Android.Views.InputMethods.InputMethodManager",
            [Context.ConnectivityService] = "Android.Net.ConnectivityManager",
            [Context.AccountService] = "Android.Accounts.AccountManager",
            [Context.RoleService] = "Android.App.Roles.RoleManager",
            [Context.AudioService] = "Android.Media.AudioManager",
            [Context.VibratorService] = "Android.OS.Vibrator",
            [Context.WindowService] = "Android.Views.WindowManager",
            [Context.LayoutInflaterService] = "Android.Views.LayoutInflater",
        };
        static readonly Dictionary<string, Java.Lang.Object> services = new();
        public static Java.Lang.Object GetSystemService(string name)
        {
            if (services.TryGetValue(name, out var s)) return s;
            var type = serviceTypes.TryGetValue(name, out var typeName) ? typeof(Host).Assembly.GetType(typeName) : null;
            return type == null ? null : services[name] = (Java.Lang.Object)Activator.CreateInstance(type, true);
        }
    }
}
