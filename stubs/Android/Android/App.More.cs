// Stand-in for Mono.Android's Android.App services, notifications (recorded in Android.Device.Notifications
// for the host to show and tap), pending intents (performed through the host on Send) and Android.App.Roles.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract partial class Service : ContextWrapper
    {
        public Service() { }
        public virtual void OnCreate() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnDestroy() { }
    }

    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    [Flags]
    public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }

    [Flags]
    public enum NotificationFlags { ShowLights = 1, OngoingEvent = 2, Insistent = 4, OnlyAlertOnce = 8, AutoCancel = 16, NoClear = 32, ForegroundService = 64 }

    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

    public partial class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
        public override string ToString() => Id + " (" + Name + ", " + Importance + ")";
    }

    /// <summary>What the app asked the phone to show; set by Notification.Builder (or the AndroidX compat builder).</summary>
    public partial class Notification : Java.Lang.Object
    {
        public Notification() { }
        public string ChannelId { get; set; }
        public int SmallIcon { get; set; }
        public string ContentTitle { get; set; }
        public string ContentText { get; set; }
        public string TickerText { get; set; }
        public string Category { get; set; }
        public int Number { get; set; }
        public int Color { get; set; }
        public NotificationVisibility Visibility { get; set; }
        public NotificationDefaults Defaults { get; set; }
        public NotificationFlags Flags { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public PendingIntent FullScreenIntent { get; set; }
        public PendingIntent DeleteIntent { get; set; }
        public List<Action> Actions { get; } = new();
        public Bundle Extras { get; set; } = new Bundle();
        public long When { get; set; } = Java.Lang.JavaSystem.CurrentTimeMillis();

        public override string ToString() =>
            string.Join(" | ", new[] { ContentTitle, ContentText ?? TickerText }.Where(s => !string.IsNullOrEmpty(s)))
            + (Number > 0 ? " (" + Number + ")" : "") + (Actions.Count > 0 ? " [" + string.Join("] [", Actions.Select(a => a.Title)) + "]" : "");

        public partial class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }
            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly Notification n = new();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { n.ContentText = text; return this; }
            public Builder SetTicker(string tickerText) { n.TickerText = tickerText; return this; }
            public Builder SetCategory(string category) { n.Category = category; return this; }
            public Builder SetNumber(int number) { n.Number = number; return this; }
            public Builder SetColor(int argb) { n.Color = argb; return this; }
            public Builder SetVisibility(NotificationVisibility visibility) { n.Visibility = visibility; return this; }
            public Builder SetDefaults(NotificationDefaults defaults) { n.Defaults = defaults; return this; }
            public Builder SetAutoCancel(bool autoCancel) => Flag(NotificationFlags.AutoCancel, autoCancel);
            public Builder SetOngoing(bool ongoing) => Flag(NotificationFlags.OngoingEvent, ongoing);
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => Flag(NotificationFlags.OnlyAlertOnce, onlyAlertOnce);
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetDeleteIntent(PendingIntent intent) { n.DeleteIntent = intent; return this; }
            /// <summary>
            /// The highPriority argument is ignored here; Android's builder also sets the
            /// notification's high-priority flag from it.
            /// </summary>
            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) { n.FullScreenIntent = intent; return this; }
            public Builder AddAction(int icon, string title, PendingIntent intent) { n.Actions.Add(new Action(icon, title, intent)); return this; }
            public Builder SetExtras(Bundle extras) { n.Extras = extras; return this; }
            public Builder SetWhen(long when) { n.When = when; return this; }
            public Notification Build() => n;
            Builder Flag(NotificationFlags flag, bool on) { n.Flags = on ? n.Flags | flag : n.Flags & ~flag; return this; }
        }
    }

    public partial class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }
        public void Notify(int id, Notification notification) => Notify(null, id, notification);
        /// <summary>
        /// Posts the notification whatever channel it names, even one never created; Android, from
        /// API level 26, does not show a notification whose channel does not exist.
        /// </summary>
        public void Notify(string tag, int id, Notification notification) => Device.Notifications.Post(tag, id, notification);
        public void Cancel(int id) => Cancel(null, id);
        public void Cancel(string tag, int id) => Device.Notifications.Shown.RemoveAll(x => x.Tag == tag && x.Id == id);
        public void CancelAll() => Device.Notifications.Shown.Clear();
        /// <summary>
        /// A channel whose id is already registered is kept as it was; Android instead updates that
        /// existing channel's name and description from the one passed.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { if (!Device.Notifications.Channels.ContainsKey(channel.Id)) Device.Notifications.Channels[channel.Id] = channel; }
        public NotificationChannel GetNotificationChannel(string channelId) => Device.Notifications.Channels.GetValueOrDefault(channelId);
        public void DeleteNotificationChannel(string channelId) => Device.Notifications.Channels.Remove(channelId);
        public IList<NotificationChannel> NotificationChannels => Device.Notifications.Channels.Values.ToList();
        public bool AreNotificationsEnabled() => Host.Granted(Manifest.Permission.PostNotifications);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000,
        Immutable = 0x04000000, Mutable = 0x02000000, AllowUnsafeImplicitIntent = 0x01000000
    }

    /// <summary>An intent the app hands to the system to perform later; Send() performs it through the host.
    /// As on Android, asking again for the same target (kind, request code, action, data, component) gives the
    /// same pending intent, with its extras replaced under UpdateCurrent.</summary>
    public sealed partial class PendingIntent : Java.Lang.Object
    {
        public enum Kinds { Activity, Broadcast, Service }
        static readonly List<PendingIntent> all = new();
        static PendingIntent() { Host.Reset_ += () => { lock (all) all.Clear(); }; }

        PendingIntent(Kinds kind, int requestCode, Intent intent, PendingIntentFlags flags) { Kind = kind; RequestCode = requestCode; Intent = intent; Flags = flags; }
        public Kinds Kind { get; }
        public int RequestCode { get; }
        public Intent Intent { get; private set; }
        public PendingIntentFlags Flags { get; }
        public bool IsCanceled { get; private set; }
        public string CreatorPackage => Host.PackageName;

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kinds.Activity, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kinds.Broadcast, requestCode, intent, flags);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kinds.Service, requestCode, intent, flags);

        /// <summary>
        /// No check here that Immutable or Mutable is given; Android throws for a pending intent
        /// with neither when the app targets API level 31 or higher.
        /// </summary>
        static PendingIntent Get(Kinds kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (all)
            {
                var same = all.FirstOrDefault(p => p.Kind == kind && p.RequestCode == requestCode && p.Intent.Action == intent.Action
                    && Equals(p.Intent.Data, intent.Data) && p.Intent.Type == intent.Type && Equals(p.Intent.Component, intent.Component)
                    && p.Intent.Categories.SequenceEqual(intent.Categories));
                if (same != null && (flags & PendingIntentFlags.CancelCurrent) != 0) { same.Cancel(); same = null; }
                if ((flags & PendingIntentFlags.NoCreate) != 0) return same;
                if (same != null)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0) same.Intent = new Intent(intent);
                    return same;
                }
                var created = new PendingIntent(kind, requestCode, new Intent(intent), flags);
                all.Add(created);
                return created;
            }
        }

        public void Cancel() { IsCanceled = true; lock (all) all.Remove(this); }

        /// <summary>Performs the intent as the system would: starts the activity, sends the broadcast or starts the service.</summary>
        public void Send()
        {
            if (IsCanceled) throw new CanceledException();
            if ((Flags & PendingIntentFlags.OneShot) != 0) Cancel();
            var intent = new Intent(Intent);
            // When Send is called on the UI thread, the activity, broadcast or service starts
            // before Send returns; Android performs a pending intent asynchronously through the
            // system.
            Device.OnUiThread(() =>
            {
                switch (Kind)
                {
                    case Kinds.Activity: Host.StartActivity(Application.Context, intent, (Action<Result, Intent>)null); break;
                    case Kinds.Broadcast: Host.SendBroadcast(intent); break;
                    default: Host.StartService(intent); break;
                }
            });
        }

        public override string ToString() => "PendingIntent " + Kind + " " + Intent;

        public partial class CanceledException : Java.Lang.Exception
        {
            public CanceledException() : base("PendingIntent was canceled") { }
        }
    }
}

namespace Android.App.Roles
{
    public partial class RoleManager : Java.Lang.Object
    {
        public const string RoleDialer = "android.app.role.DIALER";
        public const string RoleSms = "android.app.role.SMS";
        public const string RoleCallScreening = "android.app.role.CALL_SCREENING";
        public const string RoleBrowser = "android.app.role.BROWSER";
        public const string RoleHome = "android.app.role.HOME";
        public const string RoleAssistant = "android.app.role.ASSISTANT";
        public const string RoleEmergency = "android.app.role.EMERGENCY";
        public const string ActionRequestRole = "android.app.role.action.REQUEST_ROLE";
        public const string ExtraRoleName = "android.app.role.extra.ROLE_NAME";

        internal RoleManager() { }
        /// <summary>
        /// Always true in this stub, while Android answers false for a role the device does not
        /// offer.
        /// </summary>
        public bool IsRoleAvailable(string roleName) => true;
        /// <summary>Held when the host put the role in Android.Device.Roles.</summary>
        public bool IsRoleHeld(string roleName) => Device.Roles.Contains(roleName);
        public Content.Intent CreateRequestRoleIntent(string roleName) => new Content.Intent(ActionRequestRole).PutExtra(ExtraRoleName, roleName);
    }
}

namespace Android
{
    public static partial class Device
    {
        /// <summary>Runs an action on the UI thread: at once when already there, else through Host.Run.</summary>
        internal static void OnUiThread(Action action)
        {
            if (Host.OnUiThread) action(); else Host.Run(action);
        }

        static HashSet<string> roles;
        /// <summary>The roles (Android.App.Roles.RoleManager.Role*) the app holds.</summary>
        public static HashSet<string> Roles
        {
            get
            {
                if (roles == null) { roles = new(); Host.Reset_ += () => roles.Clear(); }
                return roles;
            }
        }

        /// <summary>What the app showed in the notification shade.</summary>
        public static partial class Notifications
        {
            public sealed class Posted
            {
                internal Posted(string tag, int id, App.Notification notification) { Tag = tag; Id = id; Notification = notification; }
                public string Tag { get; }
                public int Id { get; }
                public App.Notification Notification { get; }
                public override string ToString() => "#" + Id + (Tag == null ? "" : " " + Tag) + ": " + Notification;
            }

            static Notifications() { Host.Reset_ += () => { Shown.Clear(); History.Clear(); Channels.Clear(); }; }
            /// <summary>The notifications now in the shade, in the order they were last posted.</summary>
            public static List<Posted> Shown { get; } = new();
            /// <summary>Every notification ever posted, including those since cancelled or replaced.</summary>
            public static List<Posted> History { get; } = new();
            public static Dictionary<string, App.NotificationChannel> Channels { get; } = new();

            internal static void Post(string tag, int id, App.Notification notification)
            {
                var posted = new Posted(tag, id, notification);
                Shown.RemoveAll(x => x.Tag == tag && x.Id == id);
                Shown.Add(posted);
                History.Add(posted);
            }

            /// <summary>Taps a shown notification: sends its content intent and removes it if it auto-cancels.</summary>
            public static void Tap(int id, string tag = null)
            {
                var posted = Shown.LastOrDefault(x => x.Id == id && x.Tag == tag) ?? throw new InvalidOperationException("No notification " + id + " is shown.");
                if ((posted.Notification.Flags & App.NotificationFlags.AutoCancel) != 0) Shown.Remove(posted);
                posted.Notification.ContentIntent?.Send();
            }

            /// <summary>Taps one of a shown notification's action buttons (by its title).</summary>
            public static void TapAction(int id, string title, string tag = null)
            {
                var posted = Shown.LastOrDefault(x => x.Id == id && x.Tag == tag) ?? throw new InvalidOperationException("No notification " + id + " is shown.");
                posted.Notification.Actions.First(a => a.Title == title).ActionIntent?.Send();
            }
        }
    }
}
