// Stand-in for AndroidX.AppCompat: the support action bar of AppCompatActivity, the drawer toggle,
// the action bar's SearchView and AppCompatResources.
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    using DrawerLayout = global::AndroidX.DrawerLayout.Widget.DrawerLayout;
    using GravityCompat = global::AndroidX.Core.View.GravityCompat;

    public partial class AppCompatActivity
    {
        ActionBar supportActionBar;
        public ActionBar SupportActionBar => supportActionBar ??= new ActionBar(this);
    }

    /// <summary>The bar at the top of an AppCompatActivity: the host shows its custom view or title.</summary>
    public partial class ActionBar : Java.Lang.Object
    {
        public const int DisplayUseLogo = 1;
        public const int DisplayShowHome = 2;
        public const int DisplayHomeAsUp = 4;
        public const int DisplayShowTitle = 8;
        public const int DisplayShowCustom = 16;
        internal const int HomeId = 0x0102002c; // android.R.id.home

        readonly AppCompatActivity activity;
        string title;
        internal ActionBar(AppCompatActivity activity) { this.activity = activity; }

        public Context ThemedContext => activity;
        public int DisplayOptions { get; set; } = DisplayShowHome | DisplayShowTitle;
        public View CustomView { get; set; }
        public string Title { get => title ?? activity.Title; set => title = value; }
        public bool IsShowing { get; private set; } = true;
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;

        /// <summary>What the bar shows: the custom view's texts when it shows one, else the title.</summary>
        public string DescribeState()
        {
            if (!IsShowing) return null;
            if ((DisplayOptions & DisplayShowCustom) != 0 && CustomView != null)
                return string.Join(" ", CustomView.SelfAndDescendants().Where(v => v.IsShown).Select(v => v.DescribeState()).Where(s => !string.IsNullOrEmpty(s)));
            return (DisplayOptions & DisplayShowTitle) != 0 ? Title : null;
        }

        /// <summary>The host's tap on the home/up button (shown with DisplayHomeAsUp): the activity gets the home item.</summary>
        public bool TapHome()
        {
            if ((DisplayOptions & DisplayHomeAsUp) == 0) return false;
            var home = new MenuItem(activity.OptionsMenu ?? new Menu(activity), 0, HomeId, 0, Title);
            return activity.OnOptionsItemSelected(home);
        }
    }

    /// <summary>Opens and closes the drawer from the action bar's home button.</summary>
    public partial class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        readonly DrawerLayout drawerLayout;

        /// <summary>
        /// The activity and both description resources are ignored here, while AndroidX's toggle
        /// uses them for the home indicator and its accessibility text.
        /// </summary>
        public ActionBarDrawerToggle(Android.App.Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            this.drawerLayout = drawerLayout;
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;
        /// <summary>
        /// SyncState does nothing in this stub; AndroidX's version sets the home indicator to match
        /// whether the drawer is open.
        /// </summary>
        public void SyncState() { }
        public void OnConfigurationChanged(Configuration newConfig) => SyncState();

        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item == null || item.ItemId != ActionBar.HomeId || !DrawerIndicatorEnabled) return false;
            // The drawer's lock mode is not checked here, while AndroidX's toggle will not open a
            // drawer locked closed or close one locked open.
            if (drawerLayout.IsDrawerOpen(GravityCompat.Start)) drawerLayout.CloseDrawer(GravityCompat.Start);
            else drawerLayout.OpenDrawer(GravityCompat.Start);
            return true;
        }

        /// <summary>
        /// The listener callbacks are empty in this stub, while AndroidX's toggle animates the
        /// indicator as the drawer slides and updates its description on open and close.
        /// </summary>
        public virtual void OnDrawerOpened(View drawerView) { }
        public virtual void OnDrawerClosed(View drawerView) { }
        public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
        public virtual void OnDrawerStateChanged(int newState) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>The search box of the action bar: the host types into it with SetQuery.</summary>
    public partial class SearchView : ViewGroup
    {
        string query = "";

        public SearchView(Context context) : base(context) { }
        public SearchView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public string QueryHint { get; set; }
        public string Query => query;
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public void SetQuery(string text, bool submit)
        {
            text ??= "";
            if (text != query)
            {
                query = text;
                QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, text));
            }
            if (submit && text.Length > 0) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, text));
        }

        // An action view is on screen only while its menu item is expanded.
        IMenuItem Item => (Context as Android.App.Activity)?.OptionsMenu?.All().FirstOrDefault(i => i.ActionView == this);
        public override ViewStates Visibility
        {
            get => Item is { IsActionViewExpanded: false } ? ViewStates.Gone : base.Visibility;
            set => base.Visibility = value;
        }

        public override string DescribeState() => query.Length > 0 ? query : QueryHint;

        public partial class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public partial class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static partial class AppCompatResources
    {
        public static Drawable GetDrawable(Context context, int resId) => context.Resources.GetDrawable(resId);
        public static ColorStateList GetColorStateList(Context context, int resId) => context.Resources.GetColorStateList(resId);
    }
}
