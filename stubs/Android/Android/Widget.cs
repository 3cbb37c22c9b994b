// Stand-in for Mono.Android's Android.Widget text and button widgets and toasts: they keep their
// text and checked state, raise their events when the host taps or types, and describe their state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public partial class TextView : View
    {
        public Graphics.Typeface Typeface { get; private set; }
        public Graphics.TypefaceStyle TypefaceStyle { get; private set; }
        public void SetTypeface(Graphics.Typeface typeface, Graphics.TypefaceStyle style) { Typeface = typeface; TypefaceStyle = style; }
        string text = "";
        IInputFilter[] filters = Array.Empty<IInputFilter>();
        internal int selectionStart, selectionEnd;

        public TextView(Context context) : base(context) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>Setting the text raises the change events as Android does (also when it stays the same).</summary>
        public string Text
        {
            get => text;
            set => Replace(0, text.Length, value ?? "", false);
        }
        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        /// <summary>Setting the input type makes the box single-line unless it is multi-line text, as on Android.</summary>
        public InputTypes InputType
        {
            get => inputType;
            set { inputType = value; SingleLine = !IsText || (value & InputTypes.TextFlagMultiLine) == 0; }
        }
        internal InputTypes inputType;
        bool IsText => ((int)inputType & 0xf) == (int)InputTypes.ClassText;
        public ImeAction ImeOptions { get; set; }
        public bool SelectAllOnFocus { get; private set; }
        public bool SingleLine { get; private set; }
        public int MinLines { get; private set; }
        public Content.Res.ColorStateList TextColors { get; private set; }
        public float TextSize { get; set; } = 14;
        public bool AllCaps { get; private set; }
        public int CompoundDrawablePadding { get; set; }
        public int[] CompoundDrawableIds { get; private set; } = new int[4];

        public void SetSelectAllOnFocus(bool value) => SelectAllOnFocus = value;
        public void SetSingleLine(bool value)
        {
            SingleLine = value;
            if (IsText) inputType = value ? inputType & ~InputTypes.TextFlagMultiLine : inputType | InputTypes.TextFlagMultiLine;
        }
        public void SetMinLines(int value) => MinLines = value;
        public void SetTextColor(Graphics.Color color) => TextColors = Content.Res.ColorStateList.ValueOf(color);
        public void SetTextColor(Content.Res.ColorStateList colors) => TextColors = colors;
        public void SetAllCaps(bool value) => AllCaps = value;
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) => CompoundDrawableIds = new[] { left, top, right, bottom };
        public void SetFilters(IInputFilter[] value) => filters = value ?? Array.Empty<IInputFilter>();

        /// <summary>Replaces text[start..end) with value through the input filters (typed, or the whole text set)
        /// and raises the before, on and after change events.</summary>
        internal void Replace(int start, int end, string value, bool typed)
        {
            if (typed && start == end && value.Length == 0) return;
            var dest = new SpannedString(typed ? text : "");
            foreach (var f in filters)
                if (f.FilterFormatted(new Java.Lang.String(value), 0, value.Length, dest, typed ? start : 0, typed ? end : 0) is { } o)
                    value = o.ToString();
            if (typed && start == end && value.Length == 0) return;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(text, start, end - start, value.Length));
            text = text.Substring(0, start) + value + text.Substring(end);
            selectionStart = selectionEnd = start + value.Length;
            TextChanged?.Invoke(this, new TextChangedEventArgs(text, start, end - start, value.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(() => text)));
        }

        /// <summary>An editor action (Next, Done...): the EditorAction handlers first, then Next and Previous move the focus.</summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            if (RaiseEditorAction(actionCode, null)) return;
            if (actionCode == ImeAction.Next || actionCode == ImeAction.Previous) MoveFocus(actionCode == ImeAction.Next ? 1 : -1);
        }

        /// <summary>Gives the focus to the next (or previous) view in the screen that takes it in touch mode.</summary>
        internal void MoveFocus(int step)
        {
            var views = RootView.SelfAndDescendants().Where(v => v == this || v.TakesFocusInTouchMode).ToList();
            views.ElementAtOrDefault(views.IndexOf(this) + step)?.RequestFocus();
        }

        internal bool RaiseEditorAction(ImeAction actionCode, KeyEvent e)
        {
            if (EditorAction == null) return false;
            var args = new EditorActionEventArgs(true, actionCode, e);
            EditorAction(this, args);
            return args.Handled;
        }

        /// <summary>The text as shown: a password as dots.</summary>
        public override string DescribeState() =>
            IsText && ((int)inputType & 0xff0) == (int)InputTypes.TextVariationPassword ? new string('\u2022', text.Length)
            : AllCaps ? text.ToUpperInvariant() : text;

        public partial class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    /// <summary>An edit box: the host types into it by setting Text, or by key events while it has the focus.</summary>
    public partial class EditText : TextView
    {
        bool enterDown;
        public EditText(Context context) : base(context)
        {
            FocusableInTouchMode = true;
            inputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;
        }

        public void SelectAll() { selectionStart = 0; selectionEnd = Text.Length; }

        public override bool RequestFocus()
        {
            bool had = IsFocused;
            base.RequestFocus();
            if (!had && SelectAllOnFocus) SelectAll();
            return true;
        }

        /// <summary>A tap on an edit box that lacks the focus only gives it the focus, as on Android.</summary>
        public override bool PerformClick()
        {
            if (Enabled && Focusable && FocusableInTouchMode && !IsFocused) return RequestFocus();
            return base.PerformClick();
        }

        /// <summary>A typed key: a character replaces the selection, Del deletes. Enter goes to the EditorAction
        /// handlers first; a multi-line box then takes a new line, a single-line one keeps it for the key's release.</summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (!Enabled) return false;
            int start = selectionStart, end = selectionEnd;
            if (keyCode == Keycode.Enter || keyCode == Keycode.NumpadEnter)
            {
                if (enterDown = RaiseEditorAction(ImeAction.ImeNull, e)) return true;
                if (SingleLine) return true;
                Replace(start, end, "\n", true);
                return true;
            }
            if (keyCode == Keycode.Del)
            {
                if (start == end && start > 0) start--;
                if (start < end) Replace(start, end, "", true);
                return true;
            }
            var c = e.Characters ?? (e.UnicodeChar > 0 ? ((char)e.UnicodeChar).ToString() : null);
            if (string.IsNullOrEmpty(c) || char.IsControl(c[0])) return false;
            Replace(start, end, c, true);
            return true;
        }

        /// <summary>Enter released in a single-line box: the EditorAction handlers that took the press, else
        /// the focus moves on to the next box.</summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (!Enabled || !SingleLine || keyCode != Keycode.Enter && keyCode != Keycode.NumpadEnter) return false;
            if (enterDown) { enterDown = false; if (RaiseEditorAction(ImeAction.ImeNull, e)) return true; }
            MoveFocus(1);
            return true;
        }
    }

    /// <summary>An edit box that offers its adapter's items, filtered by the typed text, in a drop-down.</summary>
    public partial class AutoCompleteTextView : EditText
    {
        IListAdapter adapter;
        Filter filter;
        bool blockCompletion;
        public AutoCompleteTextView(Context context) : base(context) { AfterTextChanged += (s, e) => TextEdited(); }

        public int Threshold { get; set; } = 2;
        /// <summary>Setting the adapter takes its filter at once, as Android does.</summary>
        public IListAdapter Adapter
        {
            get => adapter;
            set { adapter = value; filter = (value as IFilterable)?.Filter; }
        }
        public bool IsPopupShowing { get; private set; }
        public void ShowDropDown() => IsPopupShowing = true;

        void TextEdited()
        {
            if (filter == null || blockCompletion) return;
            if (Text.Length >= Threshold) filter.InvokeFilter(Text, count => IsPopupShowing = count > 0 && IsFocused);
            else { IsPopupShowing = false; filter.InvokeFilter(null, null); }
        }

        /// <summary>The drop-down's item views, as the host shows them.</summary>
        public IEnumerable<View> ItemViews()
        {
            if (adapter == null) yield break;
            for (int i = 0; i < adapter.Count; i++) yield return adapter.GetView(i, null, null);
        }

        /// <summary>The host picks drop-down item n: its text goes into the box and the drop-down closes.</summary>
        public void PerformCompletion(int position)
        {
            IsPopupShowing = false;
            blockCompletion = true;
            try { Text = adapter.GetItem(position)?.ToString(); }
            finally { blockCompletion = false; }
        }
    }

    /// <summary>A text with a check mark (the framework's spinner drop-down rows).</summary>
    public partial class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }
        public bool Checked { get; set; }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
    }

    public partial class ImageView : View
    {
        public Graphics.Bitmap Bitmap { get; private set; }
        public void SetImageBitmap(Graphics.Bitmap bitmap) { Bitmap = bitmap; Drawable = null; ImageResource = 0; }
        public ImageView(Context context) : base(context) { }

        public int ImageResource { get; private set; }
        public Graphics.Drawables.Drawable Drawable { get; private set; }
        public int ImageAlpha { get; set; } = 255;
        public void SetImageResource(int resId) { ImageResource = resId; Drawable = null; }
        public void SetImageDrawable(Graphics.Drawables.Drawable drawable) { Drawable = drawable; ImageResource = drawable?.ResourceId ?? 0; }
        public void SetScaleType(ScaleType type) { }

        public sealed partial class ScaleType : Java.Lang.Object
        {
            ScaleType() { }
            public static ScaleType CenterCrop { get; } = new();
            public static ScaleType FitCenter { get; } = new();
        }
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
    }

    /// <summary>A button with a checked state: a tap toggles it, a change raises CheckedChange.</summary>
    public abstract partial class CompoundButton : Button
    {
        bool isChecked;
        protected CompoundButton(Context context) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public virtual void Toggle() => Checked = !Checked;
        public void SetButtonDrawable(Graphics.Drawables.Drawable drawable) { }

        public override bool PerformClick()
        {
            if (!Enabled) return false;
            Toggle();
            return base.PerformClick();
        }

        public override string DescribeState() => (Checked ? "[x] " : "[ ] ") + Text;

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        /// <summary>A tap checks a radio button but never unchecks it.</summary>
        public override void Toggle() { if (!Checked) Checked = true; }
        public override string DescribeState() => (Checked ? "(x) " : "( ) ") + Text;
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A toast: Show records its text (or the texts of its custom view) with the host.</summary>
    public partial class Toast : Java.Lang.Object
    {
        string text;
        public Toast(Context context) { }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { text = text, Duration = duration };
        public ToastLength Duration { get; set; }
        public View View { get; set; }
        public void Show() => Host.Toast(text ?? string.Join(" ", View?.SelfAndDescendants().OfType<TextView>().Where(t => t.IsShown).Select(t => t.Text) ?? Array.Empty<string>()));
    }
}
