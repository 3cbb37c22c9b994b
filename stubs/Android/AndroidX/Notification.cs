// Stand-in for AndroidX.Core.App's NotificationCompat (builder, call style), Person,
// NotificationManagerCompat (posting through the platform NotificationManager) and IconCompat.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public partial class NotificationCompat : Java.Lang.Object
    {
        public const string CategoryCall = "call";
        public const int VisibilityPrivate = 0;
        public const int VisibilityPublic = 1;
        public const int VisibilitySecret = -1;
        public const string ExtraPeople = "android.people";
        public const string ExtraCallType = "android.callType";

        public partial class Builder : Java.Lang.Object
        {
            /// <summary>
            /// One Notification is reused. Each Build returns the same object and applies the style
            /// again, so a second Build adds the call buttons twice. AndroidX builds a new
            /// Notification on each call.
            /// </summary>
            readonly Notification n = new();
            Style style;

            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { n.ContentText = text; return this; }
            public Builder SetTicker(string tickerText) { n.TickerText = tickerText; return this; }
            public Builder SetNumber(int number) { n.Number = number; return this; }
            public Builder SetAutoCancel(bool autoCancel) => Flag(NotificationFlags.AutoCancel, autoCancel);
            public Builder SetOngoing(bool ongoing) => Flag(NotificationFlags.OngoingEvent, ongoing);
            public Builder SetCategory(string category) { n.Category = category; return this; }
            public Builder SetColor(int argb) { n.Color = argb; return this; }
            public Builder SetVisibility(int visibility) { n.Visibility = (NotificationVisibility)visibility; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            /// <summary>
            /// The highPriority argument is ignored here, while AndroidX sets or clears the
            /// notification's high-priority flag from it.
            /// </summary>
            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority) { n.FullScreenIntent = intent; return this; }
            public Builder SetStyle(Style style) { this.style = style; return this; }
            public Builder AddPerson(Person person)
            {
                var people = new List<string>(n.Extras.GetStringArray(ExtraPeople) ?? new string[0]) { person.Name };
                n.Extras.PutStringArray(ExtraPeople, people.ToArray());
                return this;
            }

            /// <summary>The platform notification; a style adds what it shows (a call style: the caller and its buttons).</summary>
            public Notification Build()
            {
                style?.Apply(n);
                return n;
            }

            Builder Flag(NotificationFlags flag, bool on) { n.Flags = on ? n.Flags | flag : n.Flags & ~flag; return this; }
        }

        public abstract partial class Style : Java.Lang.Object
        {
            internal virtual void Apply(Notification n) { }
        }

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

            /// <summary>
            /// Nothing is checked here, while AndroidX throws when the person is null or has no
            /// name.
            /// </summary>
            public static CallStyle ForIncomingCall(Person person, PendingIntent declineIntent, PendingIntent answerIntent) =>
                new CallStyle(CallTypeIncoming, person, declineIntent, answerIntent, null);
            public static CallStyle ForOngoingCall(Person person, PendingIntent hangUpIntent) =>
                new CallStyle(CallTypeOngoing, person, null, null, hangUpIntent);

            internal override void Apply(Notification n)
            {
                n.ContentTitle ??= Person?.Name;
                n.Extras.PutInt(ExtraCallType, CallType);
                if (CallType == CallTypeIncoming)
                {
                    // The buttons here have no icon and fixed English titles, while AndroidX gives
                    // them its own icons and localized titles.
                    n.Actions.Add(new Notification.Action(0, "Decline", DeclineIntent));
                    n.Actions.Add(new Notification.Action(0, "Answer", AnswerIntent));
                }
                else n.Actions.Add(new Notification.Action(0, "Hang Up", HangUpIntent));
            }
        }
    }

    public partial class Person : Java.Lang.Object
    {
        Person(Builder b) { Name = b.name; Icon = b.icon; Important = b.important; }
        public string Name { get; }
        public Graphics.Drawable.IconCompat Icon { get; }
        public bool Important { get; }

        public partial class Builder : Java.Lang.Object
        {
            internal string name;
            internal Graphics.Drawable.IconCompat icon;
            internal bool important;
            public Builder SetName(string name) { this.name = name; return this; }
            public Builder SetIcon(Graphics.Drawable.IconCompat icon) { this.icon = icon; return this; }
            public Builder SetImportant(bool important) { this.important = important; return this; }
            public Person Build() => new Person(this);
        }
    }

    /// <summary>Posts through the platform's notification manager, which records what is shown for the host.</summary>
    public partial class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager platform;
        NotificationManagerCompat(Context context) { platform = (NotificationManager)context.GetSystemService(Context.NotificationService); }
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);

        public void Notify(int id, Notification notification) => platform.Notify(id, notification);
        public void Cancel(int id) => platform.Cancel(id);
        public NotificationChannel GetNotificationChannel(string channelId) => platform.GetNotificationChannel(channelId);
        public void CreateNotificationChannel(NotificationChannel channel) => platform.CreateNotificationChannel(channel);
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
