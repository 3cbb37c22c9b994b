// Stand-in for Mono.Android's Android.Widget text and button widgets and toasts: they keep their
// text and checked state, raise their events when the host taps or types, and describe their state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public partial class TextView : View
    {
        string text = "";
        int selectionStart, selectionEnd;
        IInputFilter[] filters = Array.Empty<IInputFilter>();
        readonly List<ITextWatcher> watchers = new();
        IOnEditorActionListener editorActionListener;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>Setting the text raises the change events as Android does (also when it stays the same).</summary>
        public virtual string Text
        {
            get => text;
            set => Replace(0, text.Length, value ?? "", false);
        }
        public Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(text);
            set => Text = value?.ToString();
        }
        public void SetText(int resId) => Text = Resources.GetString(resId);
        public void SetText(string value, BufferType type) => Text = value;
        public void SetText(Java.Lang.ICharSequence value, BufferType type) => Text = value?.ToString();
        public int Length() => text.Length;
        public string Hint { get; set; }
        public virtual GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public ImeAction ImeOptions { get; set; }
        public int SelectionStart => selectionStart;
        public int SelectionEnd => selectionEnd;
        public bool SelectAllOnFocus { get; private set; }
        public bool SingleLine { get; private set; }
        public int MaxLines { get; set; } = int.MaxValue;
        public int MinLines { get; set; }
        public string Error { get; set; }
        public Content.Res.ColorStateList TextColors { get; private set; }
        public float TextSize { get; set; } = 14;
        public bool AllCaps { get; private set; }
        public int CompoundDrawablePadding { get; set; }
        public int[] CompoundDrawableIds { get; private set; } = new int[4];

        public void SetSelectAllOnFocus(bool value) => SelectAllOnFocus = value;
        public void SetSingleLine() => SetSingleLine(true);
        public void SetSingleLine(bool value) { SingleLine = value; if (value) MaxLines = 1; }
        public void SetMaxLines(int value) => MaxLines = value;
        public void SetMinLines(int value) => MinLines = value;
        public void SetTextColor(Graphics.Color color) => TextColors = Content.Res.ColorStateList.ValueOf(color);
        public void SetTextColor(Content.Res.ColorStateList colors) => TextColors = colors;
        public void SetAllCaps(bool value) => AllCaps = value;
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) => CompoundDrawableIds = new[] { left, top, right, bottom };
        public void SetLines(int value) => MaxLines = value;
        public void SetFilters(IInputFilter[] value) => filters = value ?? Array.Empty<IInputFilter>();
        public IInputFilter[] GetFilters() => filters;
        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);
        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);
        public void SetOnEditorActionListener(IOnEditorActionListener listener) => editorActionListener = listener;
        public void SetError(string error, Graphics.Drawables.Drawable icon) => Error = error;

        /// <summary>Replaces text[start..end) with value through the input filters and raises the change events.</summary>
        internal void Replace(int start, int end, string value, bool typed)
        {
            var dest = new SpannedString(typed ? text : "");
            int dstart = typed ? start : 0, dend = typed ? end : 0;
            foreach (var f in filters)
            {
                var o = f.FilterFormatted(new Java.Lang.String(value), 0, value.Length, dest, dstart, dend);
                if (o != null) value = o.ToString();
            }
            var old = text;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, start, end - start, value.Length));
            foreach (var w in watchers.ToList()) w.BeforeTextChanged(new Java.Lang.String(old), start, end - start, value.Length);
            text = old.Substring(0, start) + value + old.Substring(end);
            selectionStart = selectionEnd = start + value.Length;
            TextChanged?.Invoke(this, new TextChangedEventArgs(text, start, end - start, value.Length));
            foreach (var w in watchers.ToList()) w.OnTextChanged(new Java.Lang.String(text), start, end - start, value.Length);
            var editable = new Editable(() => text, v => Text = v);
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
            foreach (var w in watchers.ToList()) w.AfterTextChanged(editable);
        }

        internal void Select(int start, int end)
        {
            selectionStart = Math.Clamp(Math.Min(start, end), 0, text.Length);
            selectionEnd = Math.Clamp(Math.Max(start, end), 0, text.Length);
        }

        /// <summary>An editor action (Next, Done...): the listener first, then Next moves the focus on.</summary>
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            if (RaiseEditorAction(actionCode, null)) return;
            if (actionCode == ImeAction.Next || actionCode == ImeAction.Previous)
            {
                var views = RootView.SelfAndDescendants().Where(v => v == this || v.Focusable && v.FocusableInTouchMode && v.Enabled && v.IsShown).ToList();
                int i = views.IndexOf(this) + (actionCode == ImeAction.Next ? 1 : -1);
                if (i >= 0 && i < views.Count) views[i].RequestFocus();
            }
        }

        internal bool RaiseEditorAction(ImeAction actionCode, KeyEvent e)
        {
            if (editorActionListener != null && editorActionListener.OnEditorAction(this, actionCode, e)) return true;
            if (EditorAction == null) return false;
            var args = new EditorActionEventArgs(true, actionCode, e);
            EditorAction(this, args);
            return args.Handled;
        }

        public override string DescribeState() => AllCaps ? text.ToUpper() : text;

        public enum BufferType { Normal, Spannable, Editable }

        public interface IOnEditorActionListener { bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e); }

        public partial class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    /// <summary>An editable text box: the host types into it (Text, or key events while it has the focus).</summary>
    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context) { FocusableInTouchMode = true; }
        public EditText(Context context, IAttributeSet attrs) : this(context) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public IEditable EditableText => new Editable(() => Text, v => Text = v);
        public void SelectAll() => Select(0, Text.Length);
        public void SetSelection(int index) => Select(index, index);
        public void SetSelection(int start, int stop) => Select(start, stop);

        public override bool RequestFocus()
        {
            bool had = IsFocused;
            base.RequestFocus();
            if (!had && SelectAllOnFocus) SelectAll();
            return true;
        }

        /// <summary>A typed key: a character replaces the selection, Del deletes, Enter is an editor action.</summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (!Enabled) return false;
            int start = SelectionStart, end = SelectionEnd;
            if (keyCode == Keycode.Enter || keyCode == Keycode.NumpadEnter)
            {
                if (RaiseEditorAction(ImeAction.ImeNull, e)) return true;
                if (SingleLine || (InputType & InputTypes.TextFlagMultiLine) == 0) return false;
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
    }

    /// <summary>A text box that offers its adapter's (filtered) items as the user types.</summary>
    public partial class AutoCompleteTextView : EditText
    {
        IListAdapter adapter;
        public AutoCompleteTextView(Context context) : base(context) { TextChanged += (s, e) => Filter(); }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : this(context) { }

        public int Threshold { get; set; } = 2;
        public IListAdapter Adapter { get => adapter; set => adapter = value; }
        public void SetAdapter(IListAdapter value) => adapter = value;
        public bool IsPopupShowing { get; private set; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        void Filter()
        {
            if (Text.Length < Threshold || adapter is not IFilterable f) { IsPopupShowing = false; return; }
            f.Filter.InvokeFilter(Text, count => IsPopupShowing = count > 0 && IsFocused);
        }

        public void ShowDropDown() => IsPopupShowing = true;
        public void DismissDropDown() => IsPopupShowing = false;

        /// <summary>The drop-down's items as the host shows them.</summary>
        public IEnumerable<View> ItemViews()
        {
            if (adapter == null) yield break;
            for (int i = 0; i < adapter.Count; i++) yield return adapter.GetView(i, null, null);
        }

        /// <summary>The host picks drop-down item n: its text goes into the box.</summary>
        public void PerformCompletion(int position)
        {
            var item = adapter.GetItem(position);
            IsPopupShowing = false;
            Text = (adapter as IFilterable)?.Filter.ConvertResultToString(item) ?? item?.ToString();
            SetSelection(Text.Length);
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, null, position, adapter.GetItemId(position)));
        }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : this(context) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : this(context) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public int ImageResource { get; private set; }
        public int ImageAlpha { get; set; } = 255;
        public Graphics.Drawables.Drawable Drawable { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; Drawable = null; }
        public void SetImageDrawable(Graphics.Drawables.Drawable drawable) { Drawable = drawable; ImageResource = drawable?.ResourceId ?? 0; }
        public void SetScaleType(ScaleType type) { }

        public sealed partial class ScaleType : Java.Lang.Object
        {
            ScaleType() { }
            public static ScaleType Center { get; } = new();
            public static ScaleType CenterCrop { get; } = new();
            public static ScaleType CenterInside { get; } = new();
            public static ScaleType FitCenter { get; } = new();
            public static ScaleType FitXy { get; } = new();
        }
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : this(context) { }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
    }

    public interface ICheckable
    {
        bool Checked { get; set; }
        void Toggle();
    }

    /// <summary>A button with a checked state: a tap toggles it, a change raises CheckedChange.</summary>
    public abstract partial class CompoundButton : Button, ICheckable
    {
        bool isChecked;
        IOnCheckedChangeListener checkedChangeListener;
        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                checkedChangeListener?.OnCheckedChanged(this, value);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                CheckedChanged?.Invoke(this, value);
            }
        }
        internal event Action<CompoundButton, bool> CheckedChanged;
        public virtual void Toggle() => Checked = !Checked;
        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => checkedChangeListener = listener;
        public void SetButtonDrawable(Graphics.Drawables.Drawable drawable) { }
        public void SetButtonDrawable(int resId) { }

        public override bool PerformClick()
        {
            if (!Enabled) return false;
            Toggle();
            return base.PerformClick();
        }

        public override string DescribeState() => (Checked ? "[x] " : "[ ] ") + Text;

        public interface IOnCheckedChangeListener { void OnCheckedChanged(CompoundButton buttonView, bool isChecked); }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context) { }
    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context) { }
        /// <summary>A tap checks a radio button but never unchecks it.</summary>
        public override void Toggle() { if (!Checked) Checked = true; }
        public override string DescribeState() => (Checked ? "(x) " : "( ) ") + Text;
    }

    public partial class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A toast: Show records its text with the host.</summary>
    public partial class Toast : Java.Lang.Object
    {
        string text;
        public Toast(Context context) { }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { text = text, Duration = duration };
        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => MakeText(context, text?.ToString(), duration);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.Resources.GetString(resId), duration);
        public ToastLength Duration { get; set; }
        public View View { get; set; }
        public void SetText(string value) => text = value;
        public void SetText(int resId) => text = Content.Res.Resources.System.GetString(resId);
        public void Show() => Host.Toast(text ?? string.Join(" ", View?.SelfAndDescendants().OfType<TextView>().Where(t => t.IsShown).Select(t => t.Text) ?? Array.Empty<string>()));
        public void Cancel() => Host.Toasts.Remove(text);
    }

    static class WidgetAttributes
    {
        /// <summary>The plain attributes that layouts set on widgets.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register() => LayoutInflater.Inflated += (view, a) =>
        {
            if (view is TextView t)
            {
                if (a.TryGetValue("text", out var text)) t.Text = Resolve(text);
                if (a.TryGetValue("hint", out var hint)) t.Hint = Resolve(hint);
            }
            if (view is CompoundButton b && a.TryGetValue("checked", out var on)) b.Checked = on == "true";
            if (view is LinearLayout l && a.TryGetValue("orientation", out var o)) l.Orientation = o == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        };

        static string Resolve(string value)
        {
            if (!value.StartsWith("@string/")) return value;
            var res = Content.Res.Resources.System;
            return res.GetString(res.GetIdentifier(value.Substring(8), "string", null));
        }
    }
}
