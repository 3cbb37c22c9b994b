// Stand-in for Mono.Android's Android.App notification types that NotificationCompat builds on
// (Notification, NotificationManager, NotificationChannel, PendingIntent). The Android.App part
// owns these: this file mirrors the members this area uses, with the same names and types, and is
// to be deleted when that part is merged.
using System.Collections.Generic;
using Android.OS;

namespace Android.App
{
    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    [System.Flags]
    public enum NotificationFlags { ShowLights = 1, OngoingEvent = 2, Insistent = 4, OnlyAlertOnce = 8, AutoCancel = 16, NoClear = 32, ForegroundService = 64 }
    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

    public partial class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
    }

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
        public NotificationFlags Flags { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public PendingIntent FullScreenIntent { get; set; }
        public List<Action> Actions { get; } = new();
        public Bundle Extras { get; set; } = new Bundle();

        public partial class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }
            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }
    }

    public partial class NotificationManager : Java.Lang.Object
    {
        static readonly Dictionary<int, Notification> shown = new();
        static readonly Dictionary<string, NotificationChannel> channels = new();
        internal NotificationManager() { }
        public void Notify(int id, Notification notification) => shown[id] = notification;
        public void Cancel(int id) => shown.Remove(id);
        public void CreateNotificationChannel(NotificationChannel channel) => channels.TryAdd(channel.Id, channel);
        public NotificationChannel GetNotificationChannel(string channelId) => channels.GetValueOrDefault(channelId);
    }

    public sealed partial class PendingIntent : Java.Lang.Object { }
}
