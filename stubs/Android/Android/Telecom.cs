// Stand-in for Mono.Android's Android.Telecom: the in-call service that a default dialer app provides,
// the calls the system hands to it, and TelecomManager. The host drives calls through Android.Device.Phone
// (Ring, Dial) and Call.SetState; a call that ends is written to the call log as the phone does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Uri = Android.Net.Uri;

namespace Android.Telecom
{
    public enum CallState
    {
        New = 0, Dialing = 1, Ringing = 2, Holding = 3, Active = 4, Disconnected = 7, SelectPhoneAccount = 8,
        Connecting = 9, Disconnecting = 10, PullingCall = 11, AudioProcessing = 12, SimulatedRinging = 13,
        OnHold = Holding
    }

    public enum VideoProfileState { AudioOnly = 0, TxEnabled = 1, RxEnabled = 2, Bidirectional = 3, Paused = 4 }

    public partial class Call : Java.Lang.Object
    {
        readonly List<Callback> callbacks = new();
        readonly List<InCallService> services = new();
        readonly Details details;
        DateTime? activeSince;
        TimeSpan talked;
        bool rejected;

        Call(string number, string callerDisplayName, bool incoming, CallState state)
        {
            details = new Details(this, number == null ? null : Uri.FromParts("tel", number, null), callerDisplayName, incoming);
            State = state;
            Created = DateTime.Now;
        }

        /// <summary>A call coming in from the number (null for a call without a handle, like a conference), ringing.</summary>
        public static Call Incoming(string number, string callerDisplayName = null) => new Call(number, callerDisplayName, true, CallState.Ringing);
        /// <summary>A call the phone places to the number, connecting.</summary>
        public static Call Outgoing(string number) => new Call(number, null, false, CallState.Connecting);

        public CallState State { get; private set; }
        public DateTime Created { get; }
        public Details GetDetails() => details;
        public IList<Call> Children { get; } = new List<Call>();
        public Call Parent => null;
        /// <summary>What the app asked of this call (answer, reject, hold...), for the host to check.</summary>
        public List<string> Requests { get; } = new();

        public void Answer(VideoProfileState videoState) { Requests.Add("answer"); Change(CallState.Active); }
        public void Answer(int videoState) => Answer((VideoProfileState)videoState);
        public void Reject(bool rejectWithMessage, string textMessage) { Requests.Add("reject"); rejected = true; Change(CallState.Disconnected); }
        public void Disconnect() { Requests.Add("disconnect"); Change(CallState.Disconnected); }
        public void Hold() { Requests.Add("hold"); Change(CallState.Holding); }
        public void Unhold() { Requests.Add("unhold"); Change(CallState.Active); }
        public void PlayDtmfTone(char digit) => Requests.Add("dtmf " + digit);
        public void StopDtmfTone() { }

        public void RegisterCallback(Callback callback) { if (callback != null && !callbacks.Contains(callback)) callbacks.Add(callback); }
        public void RegisterCallback(Callback callback, Handler handler) => RegisterCallback(callback);
        public void UnregisterCallback(Callback callback) => callbacks.Remove(callback);

        // The app's requests take effect a moment later on the UI thread, as Telecom reports them back.
        void Change(CallState state)
        {
            if (State == CallState.Disconnected) return;
            Host.Post(() => SetState(state));
        }

        /// <summary>Moves the call to a new state as the network or the other party would (answered, held,
        /// hung up...), tells the registered callbacks, and when it ends logs it and removes it from the in-call services.</summary>
        public void SetState(CallState state) => Device.OnUiThread(() =>
        {
            if (State == state || State == CallState.Disconnected) return;
            if (state == CallState.Active) activeSince ??= DateTime.Now;
            else if (activeSince != null && State == CallState.Active && state == CallState.Disconnected) { talked += DateTime.Now - activeSince.Value; }
            State = state;
            foreach (var c in callbacks.ToList()) c.OnStateChanged(this, state);
            if (state != CallState.Disconnected) return;
            foreach (var c in callbacks.ToList()) c.OnCallDestroyed(this);
            if (details.Handle != null)
                Device.CallLog.Add(details.Handle.SchemeSpecificPart, Created, (long)talked.TotalSeconds,
                    activeSince != null ? (details.Incoming ? Provider.CallType.Incoming : Provider.CallType.Outgoing)
                    : !details.Incoming ? Provider.CallType.Outgoing : rejected ? Provider.CallType.Rejected : Provider.CallType.Missed,
                    details.CallerDisplayName);
            Device.Phone.Calls.Remove(this);
            foreach (var s in services.ToList()) { services.Remove(s); Host.Post(() => s.Remove(this)); }
        });

        internal void AddedTo(InCallService service) => services.Add(service);

        public override string ToString() => "Call [" + (details.Handle?.SchemeSpecificPart ?? "conference") + ", " + State + "]";

        public partial class Details : Java.Lang.Object
        {
            readonly Call call;
            internal Details(Call call, Uri handle, string callerDisplayName, bool incoming) { this.call = call; Handle = handle; CallerDisplayName = callerDisplayName; Incoming = incoming; }
            public Uri Handle { get; }
            public string CallerDisplayName { get; }
            public bool Incoming { get; }
            public CallState State => call.State;
            public Uri GetHandle() => Handle;
            public string GetCallerDisplayName() => CallerDisplayName;
            public int CallDirection => Incoming ? 0 : 1;
            public long CreationTimeMillis => new DateTimeOffset(call.Created).ToUnixTimeMilliseconds();
        }

        public abstract partial class Callback : Java.Lang.Object
        {
            public virtual void OnStateChanged(Call call, CallState state) { }
            public virtual void OnDetailsChanged(Call call, Details details) { }
            public virtual void OnCallDestroyed(Call call) { }
        }
    }

    public abstract partial class InCallService : Service
    {
        public const string ServiceInterface = "android.telecom.InCallService";
        readonly List<Call> calls = new();
        public IList<Call> Calls => calls.AsReadOnly();

        public override IBinder OnBind(Intent intent) => new Android.OS.Binder();
        public virtual void OnCallAdded(Call call) { }
        public virtual void OnCallRemoved(Call call) { }
        public virtual void OnBringToForeground(bool showDialpad) { }

        internal void Add(Call call) { calls.Add(call); call.AddedTo(this); OnCallAdded(call); }
        internal void Remove(Call call) { if (calls.Remove(call)) OnCallRemoved(call); }
    }

    public partial class TelecomManager : Java.Lang.Object
    {
        public const string ActionChangeDefaultDialer = "android.telecom.action.CHANGE_DEFAULT_DIALER";
        public const string ExtraChangeDefaultDialerPackageName = "android.telecom.extra.CHANGE_DEFAULT_DIALER_PACKAGE_NAME";

        internal TelecomManager() { }
        /// <summary>The app's package once it holds the dialer role (Android.Device.Roles), else the phone's own dialer.</summary>
        public string DefaultDialerPackage => Device.Roles.Contains(App.Roles.RoleManager.RoleDialer) ? Host.PackageName : Device.Phone.SystemDialerPackage;
        public bool IsInCall => Device.Phone.Calls.Count > 0;
        /// <summary>Places a call: recorded in Device.Phone.Placed and, when the app is the default dialer, handed to its in-call service.</summary>
        public void PlaceCall(Uri address, Bundle extras)
        {
            Device.Phone.Placed.Add(address);
            if (DefaultDialerPackage == Host.PackageName) Device.Phone.Dial(address.SchemeSpecificPart);
        }
    }
}

namespace Android
{
    public static partial class Device
    {
        /// <summary>The phone's calls as the host plays them to the app's in-call service.</summary>
        public static partial class Phone
        {
            static Phone() { Host.Reset_ += () => { Calls.Clear(); Placed.Clear(); service = null; Type = Telephony.PhoneType.Gsm; }; }
            public static string SystemDialerPackage { get; set; } = "com.android.dialer";
            /// <summary>The radio the phone has (PhoneType.None for a tablet without one).</summary>
            public static Telephony.PhoneType Type { get; set; } = Telephony.PhoneType.Gsm;
            /// <summary>The calls in progress.</summary>
            public static List<Telecom.Call> Calls { get; } = new();
            /// <summary>Addresses the app asked TelecomManager.PlaceCall to call.</summary>
            public static List<Net.Uri> Placed { get; } = new();

            static Telecom.InCallService service;
            /// <summary>The app's in-call service (the one filtering android.telecom.InCallService), created and bound on the first call.</summary>
            public static Telecom.InCallService InCallService
            {
                get
                {
                    if (service != null) return service;
                    var type = Host.App.GetTypes().First(t => typeof(Telecom.InCallService).IsAssignableFrom(t) && !t.IsAbstract &&
                        t.GetCustomAttributes<App.IntentFilterAttribute>().Any(f => f.Actions.Contains(Telecom.InCallService.ServiceInterface)));
                    service = (Telecom.InCallService)Activator.CreateInstance(type, true);
                    var intent = new Content.Intent(Telecom.InCallService.ServiceInterface);
                    Host.Services.Add(new Host.RunningService { Intent = intent, Service = service });
                    OnUiThread(() => { service.OnCreate(); service.OnBind(intent); });
                    return service;
                }
            }

            /// <summary>A call starts: Telecom hands it to the app's in-call service while the app is the default phone app
            /// (Android.Device.Roles); else it rings on the phone's own dialer and only goes to the call log when it ends.</summary>
            public static Telecom.Call Add(Telecom.Call call)
            {
                Calls.Add(call);
                if (!Roles.Contains(App.Roles.RoleManager.RoleDialer)) return call;
                var s = InCallService;
                OnUiThread(() => s.Add(call));
                return call;
            }

            /// <summary>A call comes in from the number: it rings, on the app's call screen while the app is the phone app.</summary>
            public static Telecom.Call Ring(string number, string callerDisplayName = null) => Add(Telecom.Call.Incoming(number, callerDisplayName));
            /// <summary>The phone places a call to the number through the app's in-call service.</summary>
            public static Telecom.Call Dial(string number) => Add(Telecom.Call.Outgoing(number));

            /// <summary>Answers the app's latest request to become the default dialer (role request or change-dialer intent).</summary>
            public static void AnswerDefaultDialerRequest(bool accept)
            {
                var sent = Host.Intents.LastOrDefault(x => x.Intent.Action == Telecom.TelecomManager.ActionChangeDefaultDialer
                    || x.Intent.Action == App.Roles.RoleManager.ActionRequestRole && x.Intent.GetStringExtra(App.Roles.RoleManager.ExtraRoleName) == App.Roles.RoleManager.RoleDialer)
                    ?? throw new InvalidOperationException("The app has not asked to become the default dialer.");
                if (accept) Roles.Add(App.Roles.RoleManager.RoleDialer);
                sent.Answer(accept ? App.Result.Ok : App.Result.Canceled);
            }
        }
    }
}
