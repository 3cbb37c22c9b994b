// Stand-in for Mono.Android's Android.App: activities with their lifecycle, the application, dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public partial class Application : ContextWrapper
    {
        public Application() { }
        public static Context Context { get; } = new Application();
        public virtual void OnCreate() { }
    }

    public partial class Activity : ContextThemeWrapper
    {
        internal Activity caller;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal View content;
        internal readonly List<Dialog> dialogs = new();
        internal Menu optionsMenu;
        internal Action<Result, Intent> onResult;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public bool IsResumed { get; internal set; }
        /// <summary>As on Android: the title set, else the activity's label, else the app's (which has none: its package name).</summary>
        public virtual string Title { get => title ?? Label; set => title = value; }
        string Label => System.Reflection.CustomAttributeExtensions.GetCustomAttribute<ActivityAttribute>(GetType())?.Label ?? Host.PackageName;
        string title;
        public void SetTitle(int resId) => Title = Resources.GetString(resId);
        public Activity Parent => null;
        public ComponentName CallingActivity => caller == null ? null : new ComponentName(this, caller.GetType());
        public Activity CallingActivityInstance => caller;
        public override Views.LayoutInflater LayoutInflater => new Views.LayoutInflater(this);
        public Window Window { get; } = new Window();
        public WindowManager WindowManager { get; } = new WindowManager();
        public virtual ComponentName ComponentName => new ComponentName(this, GetType());
        public View CurrentFocus => content?.SelfAndDescendants().FirstOrDefault(v => v.IsFocused);
        /// <summary>
        /// Does nothing here; on Android, setting this to true makes a dialog-themed activity
        /// finish when touched outside its window.
        /// </summary>
        public void SetFinishOnTouchOutside(bool value) { }
        public Application Application => (Application)Application.Context;
        public View ContentView => content;
        public Menu OptionsMenu => optionsMenu;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back) { OnBackPressed(); return true; }
            return false;
        }
        public virtual bool DispatchKeyEvent(KeyEvent e) => CurrentFocus?.DispatchKeyEvent(e) == true
            || (e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e));
        public virtual void OnConfigurationChanged(Content.Res.Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        // The host drives the lifecycle through these.
        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal virtual void PerformStart() => OnStart();
        internal void PerformPostCreate(Bundle state) => OnPostCreate(state);
        // The options menu is made when the activity first shows, and stays across pause and resume; the app remakes it
        // with InvalidateOptionsMenu (asked while not shown, it is remade when the activity shows again).
        internal virtual void PerformResume() { IsResumed = true; OnResume(); OnPostResume(); if (optionsMenu == null || menuInvalidated) InvalidateOptionsMenu(); }
        internal virtual void PerformPause() { IsResumed = false; OnPause(); }
        internal void PerformStop() => OnStop();
        internal virtual void PerformDestroy() { IsDestroyed = true; OnDestroy(); }
        internal void PerformRestart() => OnRestart();
        internal void PerformActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public virtual void SetContentView(int layoutResId) => SetContentView(LayoutInflater.Inflate(layoutResId, null));
        public virtual void SetContentView(View view) { content = view; }
        public virtual void SetContentView(View view, ViewGroup.LayoutParams p) { view.LayoutParameters = p; SetContentView(view); }
        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);
        public View FindViewById(int id) => content?.FindViewById(id);

        public override void StartActivity(Intent intent) => Host.StartActivity(this, intent, (int?)null);
        public override void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode);
        public virtual void StartActivityForResult(Type type, int requestCode) => StartActivityForResult(new Intent(this, type), requestCode);
        public void SetResult(Result resultCode) { this.resultCode = resultCode; }
        public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
        public virtual void Finish() => Host.Finish(this);
        public void FinishAffinity() { foreach (var a in Host.Activities.ToList()) Host.Finish(a); }
        /// <summary>
        /// Only finishes the activity; Android also removes its task, including from the recent
        /// tasks list.
        /// </summary>
        public void FinishAndRemoveTask() => Finish();
        public bool MoveTaskToBack(bool nonRoot) => true;
        /// <summary>
        /// An empty body here, while Android destroys the activity and creates a new instance of
        /// it.
        /// </summary>
        public void Recreate() { }
        // On the UI thread the action runs at once; from another thread it is posted.
        public void RunOnUiThread(Action action) { if (Host.OnUiThread) action(); else Host.Post(action); }
        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);
        bool menuInvalidated;
        public void InvalidateOptionsMenu()
        {
            menuInvalidated = !IsResumed || IsFinishing;
            if (menuInvalidated) return;
            optionsMenu = new Menu(this);
            if (OnCreateOptionsMenu(optionsMenu)) { DispatchOptionsMenu(optionsMenu); OnPrepareOptionsMenu(optionsMenu); }
        }
        internal virtual void DispatchOptionsMenu(Menu menu) { }
        public virtual MenuInflater MenuInflater => new MenuInflater();
        public void RequestPermissions(string[] permissions, int requestCode) => Host.RequestPermissions(this, permissions, requestCode);
        /// <summary>
        /// Always false here; Android answers true after the user has denied the permission without
        /// choosing not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public void SetShowWhenLocked(bool value) { }
        public void SetTurnScreenOn(bool value) { }
        public Content.PM.ScreenOrientation RequestedOrientation { get; set; }
    }

    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        protected View content;
        public Dialog(Context context) { Context = context; }
        /// <summary>
        /// The theme resource is ignored in this stub.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }
        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public Window Window { get; } = new Window();
        public View ContentView => content;
        public virtual string Title { get; set; }
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;
        public event EventHandler<DialogKeyEventArgs> KeyPress;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
        bool created;
        public virtual void Create() { if (!created) { created = true; OnCreate(null); } }
        public virtual void Show()
        {
            Create();
            if (IsShowing) return;
            IsShowing = true;
            Host.ShowDialog(this);
            OnStart();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Host.DismissDialog(this);
            OnStop();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
        /// <summary>
        /// Same as Dismiss here, so dismiss listeners run and OnStop is called; Android only hides
        /// the window without dismissing the dialog.
        /// </summary>
        public void Hide() => Dismiss();
        public void SetTitle(string title) => Title = title;
        public void SetTitle(int resId) => Title = Context.Resources.GetString(resId);
        public void SetCancelable(bool value) => Cancelable = value;
        public void SetCanceledOnTouchOutside(bool value) { }
        public virtual void SetContentView(int layoutResId) => content = new Views.LayoutInflater(Context).Inflate(layoutResId, null);
        public virtual void SetContentView(View view) => content = view;
        public virtual void SetContentView(View view, ViewGroup.LayoutParams p) { view.LayoutParameters = p; content = view; }
        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);
        public View FindViewById(int id) => content?.FindViewById(id);
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => DismissEvent += (s, e) => listener?.OnDismiss(this);
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => CancelEvent += (s, e) => listener?.OnCancel(this);
        /// <summary>The host's "back" while this dialog shows.</summary>
        public virtual void OnBackPressed() { if (Cancelable) Cancel(); }
        internal bool RaiseKey(DialogKeyEventArgs e) { KeyPress?.Invoke(this, e); return e.Handled; }
    }

    public partial class DialogKeyEventArgs : EventArgs
    {
        public DialogKeyEventArgs(Keycode keyCode, KeyEvent e) { KeyCode = keyCode; Event = e; }
        public Keycode KeyCode { get; }
        public KeyEvent Event { get; }
        public bool Handled { get; set; }
    }

}
