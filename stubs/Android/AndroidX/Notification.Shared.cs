// Stand-in for Mono.Android's Android.App.Notification (shared with the Android.App part): the
// notification that NotificationCompat.Builder builds, and the Android.App types its builder takes.
using System.Collections.Generic;
using AndroidX.Core.App;

namespace Android.App
{
    public partial class Notification : Java.Lang.Object
    {
        internal Notification(NotificationCompat.Builder b)
        {
            ChannelId = b.ChannelId; Icon = b.smallIcon; ContentTitle = b.title; ContentText = b.text; TickerText = b.ticker;
            Number = b.number; AutoCancel = b.autoCancel; Ongoing = b.ongoing; Category = b.category; Color = b.color;
            Visibility = b.visibility; ContentIntent = b.contentIntent; FullScreenIntent = b.fullScreenIntent; Style = b.style;
            People = b.people.AsReadOnly();
        }

        public string ChannelId { get; }
        public int Icon { get; }
        public string ContentTitle { get; }
        public string ContentText { get; }
        public string TickerText { get; }
        public int Number { get; }
        public bool AutoCancel { get; }
        public bool Ongoing { get; }
        public string Category { get; }
        public int Color { get; }
        public int Visibility { get; }
        public PendingIntent ContentIntent { get; }
        public PendingIntent FullScreenIntent { get; }
        public NotificationCompat.Style Style { get; }
        public IReadOnlyList<Person> People { get; }
    }

    // Written by the Android.App part; named here so that the builder can take them.
    public partial class PendingIntent : Java.Lang.Object { }
    public partial class NotificationChannel : Java.Lang.Object { }
}
