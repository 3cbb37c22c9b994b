// Stand-in for Mono.Android's Android.App.AlertDialog: a dialog whose title, message, items and
// buttons the host reads, and whose buttons and items the host presses (the handler runs, then the
// dialog closes, as on Android).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    /// <summary>
    /// Mimics Android's AlertDialog and its builder, keeping button texts and handlers so the host
    /// can read the dialog and press its buttons or items.
    /// </summary>
    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
}

namespace Android.App
{
    public partial class AlertDialog : Dialog
    {
        readonly Dictionary<DialogButtonType, (string text, EventHandler<DialogClickEventArgs> handler)> buttons = new();
        readonly Dictionary<DialogButtonType, Button> buttonViews = new();
        EventHandler<DialogClickEventArgs> itemHandler;

        protected AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }
        public int IconId { get; private set; }
        public IReadOnlyList<string> Items { get; private set; } = Array.Empty<string>();
        /// <summary>The buttons' texts by kind.</summary>
        public IReadOnlyDictionary<DialogButtonType, string> Buttons => buttons.ToDictionary(x => x.Key, x => x.Value.text);

        public void SetMessage(string message) => Message = message;
        public void SetIcon(int resId) => IconId = resId;
        public void SetView(View view) => content = view;

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);
        public void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons[which] = (text, handler);
            if (buttonViews.TryGetValue(which, out var b)) b.Text = text;
        }

        /// <summary>The button of that kind; a tap runs its handler and closes the dialog.</summary>
        public Button GetButton(DialogButtonType which)
        {
            if (!buttons.TryGetValue(which, out var set)) return null;
            if (buttonViews.TryGetValue(which, out var b)) return b;
            b = new Button(Context) { Text = set.text, Id = (int)which };
            b.Click += (s, e) =>
            {
                buttons[which].handler?.Invoke(this, new DialogClickEventArgs((int)which));
                Dismiss();
            };
            return buttonViews[which] = b;
        }

        /// <summary>The host presses a button by kind or by its text.</summary>
        public bool Press(DialogButtonType which) => GetButton(which)?.PerformClick() ?? false;
        public bool Press(string text) => buttons.Where(x => x.Value.text == text).Select(x => (DialogButtonType?)x.Key).FirstOrDefault() is { } which && Press(which);

        /// <summary>The host taps list item n: its handler runs and the dialog closes.</summary>
        public void PressItem(int position)
        {
            if (position < 0 || position >= Items.Count) throw new ArgumentOutOfRangeException(nameof(position));
            itemHandler?.Invoke(this, new DialogClickEventArgs(position));
            Dismiss();
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetView(View view) { dialog.SetView(view); return this; }
            public Builder SetCancelable(bool value) { dialog.SetCancelable(value); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(DialogButtonType.Neutral, text, handler); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.Items = items; dialog.itemHandler = handler; return this; }
            /// <summary>
            /// Hands back the one dialog this builder made, so repeated calls return the same
            /// instance, while Android creates a new dialog on each call.
            /// </summary>
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }
}
