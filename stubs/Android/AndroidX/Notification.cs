// Stand-in for AndroidX.Core.App's NotificationCompat (builder, call style), Person,
// NotificationManagerCompat (posted notifications recorded for the host) and IconCompat.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public partial class NotificationCompat : Java.Lang.Object
    {
        public const string CategoryCall = "call";
        public const string CategoryMessage = "msg";
        public const int VisibilityPrivate = 0;
        public const int VisibilityPublic = 1;
        public const int VisibilitySecret = -1;

        public partial class Builder : Java.Lang.Object
        {
            public Builder(Context context, string channelId) { Context = context; ChannelId = channelId; }
            public Context Context { get; }
            public string ChannelId { get; }
            internal int smallIcon, number, color, visibility;
            internal string title, text, ticker, category;
            internal bool autoCancel, ongoing;
            internal PendingIntent contentIntent, fullScreenIntent;
            internal Style style;
            internal readonly List<Person> people = new();

            public Builder SetSmallIcon(int icon) { smallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetContentText(string text) { this.text = text; return this; }
            public Builder SetTicker(string tickerText) { ticker = tickerText; return this; }
            public Builder SetNumber(int number) { this.number = number; return this; }
            public Builder SetAutoCancel(bool autoCancel) { this.autoCancel = autoCancel; return this; }
            public Builder SetOngoing(bool ongoing) { this.ongoing = ongoing; return this; }
            public Builder SetCategory(string category) { this.category = category; return this; }
            public Builder SetColor(int argb) { color = argb; return this; }
            public Builder SetVisibility(int visibility) { this.visibility = visibility; return this; }
            public Builder SetContentIntent(PendingIntent intent) { contentIntent = intent; return this; }
            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) { fullScreenIntent = intent; return this; }
            public Builder SetStyle(Style style) { this.style = style; return this; }
            public Builder AddPerson(Person person) { people.Add(person); return this; }
            public Notification Build() => new Notification(this);
        }

        public abstract partial class Style : Java.Lang.Object { }

        public partial class CallStyle : Style
        {
            public const int CallTypeIncoming = 1;
            public const int CallTypeOngoing = 2;
            CallStyle(int callType, Person person, PendingIntent decline, PendingIntent answer, PendingIntent hangUp)
            {
                CallType = callType; Person = person; DeclineIntent = decline; AnswerIntent = answer; HangUpIntent = hangUp;
            }
            public int CallType { get; }
            public Person Person { get; }
            public PendingIntent DeclineIntent { get; }
            public PendingIntent AnswerIntent { get; }
            public PendingIntent HangUpIntent { get; }

            public static CallStyle ForIncomingCall(Person person, PendingIntent declineIntent, PendingIntent answerIntent) =>
                new CallStyle(CallTypeIncoming, person, declineIntent, answerIntent, null);
            public static CallStyle ForOngoingCall(Person person, PendingIntent hangUpIntent) =>
                new CallStyle(CallTypeOngoing, person, null, null, hangUpIntent);
        }
    }

    public partial class Person : Java.Lang.Object
    {
        Person(Builder b) { Name = b.name; Icon = b.icon; Important = b.important; Key = b.key; }
        public string Name { get; }
        public Graphics.Drawable.IconCompat Icon { get; }
        public bool Important { get; }
        public string Key { get; }

        public partial class Builder : Java.Lang.Object
        {
            internal string name, key;
            internal Graphics.Drawable.IconCompat icon;
            internal bool important;
            public Builder SetName(string name) { this.name = name; return this; }
            public Builder SetIcon(Graphics.Drawable.IconCompat icon) { this.icon = icon; return this; }
            public Builder SetImportant(bool important) { this.important = important; return this; }
            public Builder SetKey(string key) { this.key = key; return this; }
            public Person Build() => new Person(this);
        }
    }

    /// <summary>Posts notifications into a record the host shows (id -> notification).</summary>
    public partial class NotificationManagerCompat : Java.Lang.Object
    {
        /// <summary>The notifications on show, by id.</summary>
        public static Dictionary<int, Notification> Posted { get; } = new();
        static NotificationManagerCompat() { Android.Host.Reset_ += () => Posted.Clear(); }

        readonly Context context;
        NotificationManagerCompat(Context context) { this.context = context; }
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);

        public void Notify(int id, Notification notification) { Posted.Remove(id); Posted[id] = notification; }
        public void Cancel(int id) => Posted.Remove(id);
        public void CancelAll() => Posted.Clear();

        // Channels live in the platform's notification manager, as on the phone.
        dynamic Platform => context.GetSystemService(Context.NotificationService);
        public NotificationChannel GetNotificationChannel(string channelId) { var m = Platform; return m == null ? null : (NotificationChannel)m.GetNotificationChannel(channelId); }
        public void CreateNotificationChannel(NotificationChannel channel) { var m = Platform; if (m != null) m.CreateNotificationChannel(channel); }
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public partial class IconCompat : Java.Lang.Object
    {
        IconCompat(int resId) { ResId = resId; }
        public int ResId { get; }
        public static IconCompat CreateWithResource(Context context, int resId) => new IconCompat(resId);
    }
}
