// Stand-in for Mono.Android's Android.Views: views that keep their state and raise their events,
// view groups, the layout inflater that builds views from the app's own layout XML, menus and keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;
        static int nextGeneratedId = 1;
        readonly Dictionary<int, Java.Lang.Object> tags = new();

        public View(Context context) { Context = context; }
        /// <summary>
        /// Unlike Android, these constructors read nothing from attrs or the style; layout
        /// attributes reach widgets only through LayoutInflater.Inflated.
        /// </summary>
        public View(Context context, Util.IAttributeSet attrs) : this(context) { }
        public View(Context context, Util.IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public Context Context { get; }
        public virtual int Id { get; set; } = NoId;
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Focusable { get; set; } = true;
        public bool FocusableInTouchMode { get; set; }
        public bool Selected { get; set; }
        public bool Activated { get; set; }
        public bool Pressed { get; set; }
        public bool IsFocused { get; private set; }
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public View RootView => Parent is View p ? p.RootView : this;
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public float Alpha { get; set; } = 1;
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Measured size is the laid-out size here, and SetMeasuredDimension writes Width and
        /// Height; Android keeps these apart.
        /// </summary>
        public int MeasuredWidth => Width;
        public int MeasuredHeight => Height;
        public Content.Res.Resources Resources => Context?.Resources ?? Content.Res.Resources.System;
        /// <summary>
        /// Android also gives false for a view not attached to a window; here a visible view with
        /// no parent counts as shown.
        /// </summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent is not View p || p.IsShown);
        /// <summary>A shown, enabled view that takes focus in touch mode, as the phone's focus search looks for.</summary>
        internal bool TakesFocusInTouchMode => Focusable && FocusableInTouchMode && Enabled && IsShown;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<KeyEventArgs> KeyPress;
        public event EventHandler<TouchEventArgs> Touch;

        /// <summary>
        /// Unlike Android's atomic counter, which wraps to stay clear of resource ids, this one is
        /// not thread-safe and never wraps.
        /// </summary>
        public static int GenerateViewId() => nextGeneratedId++;
        /// <summary>
        /// Android throws for a key that is not an app resource id; this stub takes any key.
        /// </summary>
        public void SetTag(int key, Java.Lang.Object tag) => tags[key] = tag;
        public Java.Lang.Object GetTag(int key) => tags.GetValueOrDefault(key);

        IOnClickListener clickListener;
        IOnLongClickListener longClickListener;
        public void SetOnClickListener(IOnClickListener listener) { clickListener = listener; Clickable = true; }
        public void SetOnLongClickListener(IOnLongClickListener listener) { longClickListener = listener; LongClickable = true; }

        /// <summary>A tap: what the host does when the user taps this view.</summary>
        public virtual bool PerformClick()
        {
            if (!Enabled) return false;
            bool handled = clickListener != null || Click != null;
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        /// <summary>
        /// Android runs long-click listeners on a disabled view too; this stub returns false first.
        /// </summary>
        public virtual bool PerformLongClick()
        {
            if (!Enabled) return false;
            if (longClickListener != null) return longClickListener.OnLongClick(this);
            if (LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        /// <summary>
        /// Android refuses focus (returns false) for a view that is not focusable, enabled and
        /// visible; this stub always focuses it.
        /// </summary>
        public virtual bool RequestFocus()
        {
            if (RootView is View root) foreach (var v in root.SelfAndDescendants()) if (v != this && v.IsFocused) v.SetFocus(false);
            SetFocus(true);
            return true;
        }
        public void ClearFocus() => SetFocus(false);
        internal void SetFocus(bool value)
        {
            if (IsFocused == value) return;
            IsFocused = value;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true, value));
        }

        /// <summary>
        /// Unlike Android, KeyPress is raised even on a disabled view, and a Multiple action goes
        /// to OnKeyUp.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            var args = new KeyEventArgs(true, e.KeyCode, e);
            if (KeyPress != null) { KeyPress(this, args); if (args.Handled) return true; }
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        }
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        /// <summary>
        /// Android skips the touch listener on a disabled view; this stub always raises Touch.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch != null) { var args = new TouchEventArgs(true, e); Touch(this, args); if (args.Handled) return true; }
            return OnTouchEvent(e);
        }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public View FindViewById(int id) => id == NoId ? null : SelfAndDescendants().FirstOrDefault(v => v.Id == id);
        public T FindViewWithTag<T>(Java.Lang.Object tag) where T : View => SelfAndDescendants().OfType<T>().FirstOrDefault(v => Equals(v.Tag, tag));

        public IEnumerable<View> SelfAndDescendants()
        {
            yield return this;
            if (this is ViewGroup g)
                foreach (var c in g.Children.ToList())
                    foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        public void Invalidate() { }
        public void PostInvalidate() { }
        public void RequestLayout() { }
        public bool Post(Action action) { Host.Post(action); return true; }
        /// <summary>
        /// The delay is ignored: the action is posted at once.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis) { Host.Post(action); return true; }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnDraw(Graphics.Canvas canvas) { }
        public virtual void Draw(Graphics.Canvas canvas) => OnDraw(canvas);
        protected void SetMeasuredDimension(int width, int height) { Width = width; Height = height; }
        /// <summary>The host lays a view out at a size; a change of size reaches OnSizeChanged.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int ow = Width, oh = Height;
            Width = r - l; Height = b - t;
            if (Width != ow || Height != oh) OnSizeChanged(Width, Height, ow, oh);
        }

        /// <summary>The state the host shows for this view (text, checked, ...), or null.</summary>
        public virtual string DescribeState() => null;

        public interface IOnClickListener { void OnClick(View v); }
        public interface IOnLongClickListener { bool OnLongClick(View v); }
        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }
        public interface IOnKeyListener { bool OnKey(View v, Keycode keyCode, KeyEvent e); }

        public partial class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public partial class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool handled, bool hasFocus) { Handled = handled; HasFocus = hasFocus; }
            public bool Handled { get; set; }
            public bool HasFocus { get; }
        }
        public partial class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }
        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public interface IViewParent { }

    public partial class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, Util.IAttributeSet attrs) : base(context) { }
        public ViewGroup(Context context, Util.IAttributeSet attrs, int defStyleAttr) : base(context) { }

        public IReadOnlyList<View> Children => children;
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public int IndexOfChild(View child) => children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            // Android throws when the child already has a parent; this stub moves it.
            if (child.Parent is ViewGroup old) old.RemoveView(child);
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
            child.Parent = this;
        }
        public virtual void AddView(View child, LayoutParams p) { child.LayoutParameters = p; AddView(child); }
        public virtual void AddView(View child, int index, LayoutParams p) { child.LayoutParameters = p; AddView(child, index); }
        public virtual void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));
        public virtual void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public virtual void RemoveViewAt(int index) => RemoveView(children[index]);
        public virtual void RemoveAllViews() { foreach (var c in children.ToList()) RemoveView(c); }
        public void RemoveAllViewsInLayout() => RemoveAllViews();
        /// <summary>
        /// A bool here, where Android has an enum, and nothing reads it.
        /// </summary>
        public bool DescendantFocusability { get; set; }

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    public partial class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        /// <summary>
        /// The theme is ignored, and SetTheme does nothing.
        /// </summary>
        public ContextThemeWrapper(Context context, int themeResId) : base(context) { }
        public virtual void SetTheme(int resId) { }
    }

    /// <summary>Builds views from the app's layout XML (embedded as res/layout/NAME.xml).</summary>
    public partial class LayoutInflater : Java.Lang.Object
    {
        public LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var xml = Content.Res.Resources.System.GetLayout(resource);
            var view = Build(xml.Root);
            // Android gives the view layout params that root builds from the XML's layout_
            // attributes; this stub adds it with none.
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        View Build(XElement e)
        {
            // Android supports merge and include; this stub throws.
            if (e.Name.LocalName == "merge" || e.Name.LocalName == "include")
                throw new NotSupportedException("<" + e.Name.LocalName + "> in a layout");
            var view = CreateView(e.Name.LocalName);
            var res = Content.Res.Resources.System;
            var id = (string)e.Attribute(android + "id");
            if (id != null) view.Id = res.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", id.StartsWith("@android:") ? "android" : null);
            Inflated?.Invoke(view, e.Attributes().Where(a => a.Name.Namespace == android).ToDictionary(a => a.Name.LocalName, a => a.Value));
            if (view is ViewGroup g)
                foreach (var c in e.Elements()) g.AddView(Build(c));
            return view;
        }

        /// <summary>Lets the widgets read the plain attributes a layout sets (text, orientation, ...).</summary>
        internal static Action<View, Dictionary<string, string>> Inflated;

        View CreateView(string name)
        {
            Type type;
            if (name.Contains('.'))
                type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                    ?? Host.App?.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<Runtime.RegisterAttribute>()?.Name == name)
                    ?? Host.App?.GetType(name);
            else
                type = typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name)
                    ?? typeof(View).Assembly.GetType("Android.Webkit." + name);
            if (type == null) throw new InvalidOperationException("Unknown view type " + name);
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // Android builds views through the (Context, IAttributeSet) constructor; this stub
            // prefers (Context) and otherwise passes null attributes.
            return type.GetConstructor(flags, new[] { typeof(Context) }) is { } c1 ? (View)c1.Invoke(new object[] { Context })
                : (View)type.GetConstructor(flags, new[] { typeof(Context), typeof(Util.IAttributeSet) }).Invoke(new object[] { Context, null });
        }

    }

    public partial class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public SoftInput SoftInputMode { get; private set; }
        public View DecorView { get; set; }
        /// <summary>
        /// Android mirrors these flags into Attributes.Flags; here they stay apart.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        /// <summary>
        /// These do nothing, where Android updates the window's attributes or look.
        /// </summary>
        public void SetLayout(int width, int height) { }
        public void SetBackgroundDrawableResource(int resId) { }
        public void SetBackgroundDrawable(Graphics.Drawables.Drawable drawable) { }
        public void SetGravity(GravityFlags gravity) { }
        public void SetStatusBarColor(Graphics.Color color) { }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
    }

    public partial class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public WindowManagerTypes Type { get; set; }
        public WindowManagerFlags Flags { get; set; }
        public GravityFlags Gravity { get; set; }
    }

    public enum WindowManagerTypes { ApplicationOverlay = 2038, Phone = 2002, SystemAlert = 2003 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80, ShowWhenLocked = 0x80000, TurnScreenOn = 0x200000, DismissKeyguard = 0x400000, NotFocusable = 8, NotTouchModal = 0x20, Secure = 0x2000, Fullscreen = 0x400 }

    [Flags]
    public enum SoftInput { StateHidden = 2, StateVisible = 4, StateAlwaysHidden = 3, StateAlwaysVisible = 5, AdjustResize = 0x10, AdjustPan = 0x20, AdjustNothing = 0x30 }

    public partial class WindowManager : Java.Lang.Object
    {
        public Display DefaultDisplay { get; } = new Display();
        /// <summary>
        /// Nothing is shown or removed, unlike Android's WindowManager.
        /// </summary>
        public void AddView(View view, ViewGroup.LayoutParams p) { }
        public void RemoveView(View view) { }
    }

    public partial class Display : Java.Lang.Object
    {
        /// <summary>
        /// The metrics are left unchanged and the size is fixed, whatever the device.
        /// </summary>
        public void GetMetrics(Util.DisplayMetrics metrics) { }
        public int Width => 1080;
        public int Height => 1920;
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterVertical = 16, CenterHorizontal = 1,
        Center = 17, Start = 0x800003, End = 0x800005, FillHorizontal = 7, FillVertical = 112, Fill = 119
    }

    public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int RepeatCount { get; set; }
        public MetaKeyStates MetaState { get; set; }
        public bool IsShiftPressed => (MetaState & MetaKeyStates.ShiftOn) != 0;
        public string Characters { get; set; }
        public int UnicodeChar => GetUnicodeChar(MetaState);
        /// <summary>
        /// A fixed table stands in for Android's key character map: shift changes only letters, and
        /// other keys give 0.
        /// </summary>
        public int GetUnicodeChar(MetaKeyStates meta)
        {
            int k = (int)KeyCode;
            bool shift = (meta & MetaKeyStates.ShiftOn) != 0;
            if (k >= (int)Keycode.Num0 && k <= (int)Keycode.Num9) return '0' + k - (int)Keycode.Num0;
            if (k >= (int)Keycode.A && k <= (int)Keycode.Z) return (shift ? 'A' : 'a') + k - (int)Keycode.A;
            return KeyCode switch
            {
                Keycode.Space => ' ', Keycode.Minus => '-', Keycode.Period => '.', Keycode.Comma => ',',
                Keycode.Slash => '/', Keycode.Plus => '+', Keycode.Equals => '=', Keycode.Semicolon => ';',
                Keycode.Enter => '\n', Keycode.Tab => '\t', Keycode.Star => '*', Keycode.Pound => '#', _ => 0
            };
        }
        // The character printed on the key: capital letters, as on Android's keymaps.
        public char DisplayLabel => char.ToUpperInvariant((char)GetUnicodeChar(0));
        public char Number => (char)GetUnicodeChar(0);

        /// <summary>The key that types character c (for the host's hardware-scanner input), or Unknown.</summary>
        public static (Keycode code, bool shift) ForChar(char c)
        {
            if (c >= '0' && c <= '9') return (Keycode.Num0 + (c - '0'), false);
            if (c >= 'a' && c <= 'z') return (Keycode.A + (c - 'a'), false);
            if (c >= 'A' && c <= 'Z') return (Keycode.A + (c - 'A'), true);
            return (c switch
            {
                ' ' => Keycode.Space, '-' => Keycode.Minus, '.' => Keycode.Period, ',' => Keycode.Comma, '/' => Keycode.Slash,
                '+' => Keycode.Plus, '=' => Keycode.Equals, ';' => Keycode.Semicolon, '\n' => Keycode.Enter, '\t' => Keycode.Tab,
                '*' => Keycode.Star, '#' => Keycode.Pound, _ => Keycode.Unknown
            }, false);
        }
    }

    [Flags]
    public enum MetaKeyStates { None = 0, ShiftOn = 1, AltOn = 2, CtrlOn = 0x1000, ShiftLeftOn = 0x40 }

    public enum Keycode
    {
        Unknown = 0, SoftLeft = 1, SoftRight = 2, Home = 3, Back = 4, Call = 5, Endcall = 6,
        Num0 = 7, Num1, Num2, Num3, Num4, Num5, Num6, Num7, Num8, Num9,
        Star = 17, Pound = 18, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23,
        VolumeUp = 24, VolumeDown = 25, Power = 26, Camera = 27, Clear = 28,
        A = 29, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Comma = 55, Period = 56, AltLeft = 57, AltRight = 58, ShiftLeft = 59, ShiftRight = 60, Tab = 61, Space = 62,
        Sym = 63, Explorer = 64, Envelope = 65, Enter = 66, Del = 67, Grave = 68, Minus = 69, Equals = 70,
        LeftBracket = 71, RightBracket = 72, Backslash = 73, Semicolon = 74, Apostrophe = 75, Slash = 76, At = 77,
        Plus = 81, Menu = 82, Search = 84, Escape = 111, ForwardDel = 112, CtrlLeft = 113, CtrlRight = 114,
        F1 = 131, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumpadEnter = 160, ButtonL1 = 102, ButtonR1 = 103, Unknown280 = 280, Unknown293 = 293
    }

    public interface IMenu
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        ISubMenu AddSubMenu(string title);
        ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);
        ISubMenu AddSubMenu(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        bool HasVisibleItems { get; }
        void Clear();
        void RemoveItem(int id);
        bool PerformIdentifierAction(int id, int flags);
    }

    public interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }
        ISubMenu SetIcon(int iconRes);
        ISubMenu SetIcon(Graphics.Drawables.Drawable icon);
        ISubMenu SetHeaderTitle(string title);
    }

    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }

    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        string TitleFormatted { get; }
        Java.Lang.ICharSequence TitleFormattedJava { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int titleRes);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Graphics.Drawables.Drawable icon);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool value);
        IMenuItem SetCheckable(bool value);
        IMenuItem SetShowAsAction(ShowAsAction action);
        void SetShowAsActionFlags(ShowAsAction action);
        IMenuItem SetActionView(View view);
        IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener listener);
        IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener listener);
        bool ExpandActionView();
        bool CollapseActionView();
        bool IsActionViewExpanded { get; }
    }

    public interface IMenuItemOnActionExpandListener
    {
        bool OnMenuItemActionExpand(IMenuItem item);
        bool OnMenuItemActionCollapse(IMenuItem item);
    }

    public interface IMenuItemOnMenuItemClickListener { bool OnMenuItemClick(IMenuItem item); }

    /// <summary>A menu the host can show and tap: items with id, title, visibility and sub-menus.</summary>
    public partial class Menu : Java.Lang.Object, ISubMenu
    {
        readonly List<MenuItem> items = new();
        public Menu(Context context, MenuItem owner = null) { Context = context; Item = owner; }
        public Context Context { get; }
        public IReadOnlyList<MenuItem> Items => items;
        public IMenuItem Item { get; }
        public string HeaderTitle { get; private set; }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title) => Add(groupId, itemId, order, title?.ToString());
        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, Context.Resources.GetString(titleRes));
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(this, groupId, itemId, order, title);
            items.Add(item);
            return item;
        }
        public ISubMenu AddSubMenu(string title) => AddSubMenu(0, 0, 0, title);
        public ISubMenu AddSubMenu(int groupId, int itemId, int order, Java.Lang.ICharSequence title) => AddSubMenu(groupId, itemId, order, title?.ToString());
        public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var item = (MenuItem)Add(groupId, itemId, order, title);
            item.subMenu = new Menu(Context, item);
            return item.subMenu;
        }
        public IMenuItem FindItem(int id) => items.FirstOrDefault(x => x.ItemId == id) ?? items.Select(x => x.subMenu?.FindItem(id)).FirstOrDefault(x => x != null);
        public IMenuItem GetItem(int index) => items[index];
        public int Size() => items.Count;
        public bool HasVisibleItems => items.Any(x => x.IsVisible);
        public void Clear() => items.Clear();
        /// <summary>
        /// Android removes only the first item with the id; this stub removes every one.
        /// </summary>
        public void RemoveItem(int id) => items.RemoveAll(x => x.ItemId == id);
        public ISubMenu SetIcon(int iconRes) { Item?.SetIcon(iconRes); return this; }
        public ISubMenu SetIcon(Graphics.Drawables.Drawable icon) { Item?.SetIcon(icon); return this; }
        /// <summary>Taps the item with this id, as the app's own code asks (e.g. to open an overflow sub-menu).</summary>
        public bool PerformIdentifierAction(int id, int flags) => FindItem(id) is MenuItem item && Host.TapMenuItem(item);
        public ISubMenu SetHeaderTitle(string title) { HeaderTitle = title; return this; }
        public IEnumerable<MenuItem> All() => items.SelectMany(x => x.subMenu == null ? new[] { x } : new[] { x }.Concat(x.subMenu.All()));
    }

    public partial class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal Menu subMenu;
        IMenuItemOnMenuItemClickListener clickListener;
        IMenuItemOnActionExpandListener expandListener;
        public MenuItem(Menu menu, int groupId, int itemId, int order, string title) { Menu = menu; GroupId = groupId; ItemId = itemId; Order = order; Title = title; }
        public Menu Menu { get; }
        public int ItemId { get; }
        public int GroupId { get; }
        public int Order { get; }
        public string Title { get; private set; }
        public int IconRes { get; private set; }
        public string TitleFormatted => Title;
        public Java.Lang.ICharSequence TitleFormattedJava => new Java.Lang.String(Title);
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool IsCheckable { get; private set; }
        public bool HasSubMenu => subMenu != null;
        public ISubMenu SubMenu => subMenu;
        public View ActionView { get; private set; }
        public bool IsActionViewExpanded { get; private set; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetTitle(int titleRes) { Title = Menu.Context.Resources.GetString(titleRes); return this; }
        public IMenuItem SetIcon(int iconRes) { IconRes = iconRes; return this; }
        /// <summary>
        /// The drawable is ignored, as are the show-as-action calls below.
        /// </summary>
        public IMenuItem SetIcon(Graphics.Drawables.Drawable icon) => this;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool value) { IsChecked = value; return this; }
        public IMenuItem SetCheckable(bool value) { IsCheckable = value; return this; }
        public IMenuItem SetShowAsAction(ShowAsAction action) => this;
        public void SetShowAsActionFlags(ShowAsAction action) { }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public IMenuItem SetOnActionExpandListener(IMenuItemOnActionExpandListener listener) { expandListener = listener; return this; }
        public IMenuItem SetOnMenuItemClickListener(IMenuItemOnMenuItemClickListener listener) { clickListener = listener; return this; }
        /// <summary>
        /// Android returns false when there is no action view or the listener refuses; these always
        /// return true.
        /// </summary>
        public bool ExpandActionView() { if (expandListener == null || expandListener.OnMenuItemActionExpand(this)) IsActionViewExpanded = true; return true; }
        // A search view whose item collapses is emptied, as on a phone.
        public bool CollapseActionView() { if (expandListener == null || expandListener.OnMenuItemActionCollapse(this)) { IsActionViewExpanded = false; (ActionView as AndroidX.AppCompat.Widget.SearchView)?.SetQuery("", false); } return true; }
        internal bool InvokeClickListener() => clickListener != null && clickListener.OnMenuItemClick(this);
    }

    public partial class MenuInflater : Java.Lang.Object
    {
        /// <summary>
        /// Nothing is read or added to the menu, unlike Android.
        /// </summary>
        public void Inflate(int menuRes, IMenu menu) { }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4 }

    public partial class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
        /// <summary>
        /// The times and meta state are dropped.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public float X { get; }
        public float Y { get; }
        public float GetX() => X;
        public float GetY() => Y;
        /// <summary>
        /// Android's raw coordinates are on the screen; here they equal X and Y.
        /// </summary>
        public float RawX => X;
        public float RawY => Y;
    }
}
