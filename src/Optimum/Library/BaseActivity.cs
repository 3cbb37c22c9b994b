/*
 * Provides the shared shell for the app's screens: a drawer with an expandable navigation menu, a
 * custom toolbar title, a content fragment supplied by the subclass, and toolbar actions derived
 * from the optional ISearch, IAdd, ISave and IFilter interfaces. OnCreate builds the drawer and
 * menu, registers the activity in a static list, adds the content fragment and creates the action
 * list. OnCreateOptionsMenu turns that list into toolbar items and an overflow submenu, and
 * OnOptionsItemSelected maps the tapped item id back to its action. Tapping a menu entry starts
 * the chosen activity and finishes every registered one. Nearly every callback catches exceptions
 * and reports them through Messaging.ShowError instead of letting them propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.View;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Settings = Optimum.Settings;
using Object = Java.Lang.Object;
using Fragment = AndroidX.Fragment.App.Fragment;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using R = Resx.Optimum.Library.BaseActivity;

namespace Optimum.Library;

/// <summary>
/// Subclasses must supply the content fragment through CreateContent and may override
/// CreateActions; the toolbar shows search, add, save and filter actions depending on which of
/// those interfaces the subclass implements.
/// </summary>
abstract class BaseActivity : AppCompatActivity
{
    /// <summary>
    /// Toolbar item ids start here, at 10 plus the action's index in the action list; MenuAdapter
    /// also passes this value to Tools.Dp2Px as its base padding.
    /// </summary>
    public const int FirstMenuItemId = 10;
    /// <summary>
    /// Used both as the overflow submenu's item id and as the order value of every added menu item.
    /// </summary>
    public const int OverflowItemId = 99;
    /// <summary>
    /// Every activity adds itself here in OnCreate and removes itself in OnDestroy; menu_ChildClick
    /// finishes all entries and GetActivity searches them.
    /// </summary>
    static List<BaseActivity> openActivities = new();

    DrawerLayout drawerLayout;
    ActionBarDrawerToggle drawerToggle;
    TextView title;
    ExpandableListView menu;
    MenuAdapter menuAdapter;
    XAction searchAction;
    protected SearchView searchView;
    protected IMenuItem searchMenuItem;
    /// <summary>
    /// Built once in OnCreate; each action's position in this list determines its menu item id.
    /// </summary>
    List<XAction> actions;
    IMenu actionMenu;
    ISubMenu actionMenuOverflow;

    protected abstract Fragment CreateContent();

    protected override void OnCreate(Bundle savedInstanceState)
    {
        try
        {
            // Passing null instead of the saved state means no saved fragments are restored, so
            // the single Add of the content fragment below cannot stack onto a restored copy.
            base.OnCreate(null);

            // Runs before any layout is inflated, so the views created below are built after the
            // language is set.
            Library.Language.SetUiLanguage(Settings.Language);
            SetContentView(Resource.Layout.Activity_Base);

            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.activityBaseDrawer);
            drawerLayout.SetDrawerShadow(Resource.Drawable.DrawerShadow, GravityCompat.Start);
            drawerLayout.DrawerOpened += drawerLayout_DrawerOpened;
            menuAdapter = new MenuAdapter(this);
            menu = FindViewById<ExpandableListView>(Resource.Id.activityBaseMenu);
            menu.SetAdapter(menuAdapter);
            menu.ChildClick += menu_ChildClick;

            // Records this activity as the current menu entry before the drawer is first drawn, so
            // the matching row is highlighted.
            SetCurrentMenuItem();

            drawerToggle = new ActionBarDrawerToggle(this, drawerLayout, Resource.String.DrawerOpenDescription, Resource.String.DrawerCloseDescription);
            drawerToggle.DrawerIndicatorEnabled = true;
            drawerLayout.AddDrawerListener(drawerToggle);

            // Shows the custom title view set below, plus the home button that the drawer toggle
            // turns into the drawer indicator.
            SupportActionBar.DisplayOptions = AndroidX.AppCompat.App.ActionBar.DisplayShowCustom | AndroidX.AppCompat.App.ActionBar.DisplayHomeAsUp;

            var customView = LayoutInflater.Inflate(Resource.Layout.Toolbar_Title, null);
            title = customView.FindViewById<TextView>(Resource.Id.toolbarTitle);
            title.Click += title_Click;
            SupportActionBar.CustomView = customView;

            openActivities.Add(this);

            Content = CreateContent();
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.activityBaseContent, Content).Commit();
            // Any later change to an action's icon or text invalidates the options menu, so
            // OnCreateOptionsMenu rebuilds the items.
            actions = CreateActions();
            foreach (var x in actions)
            {
                x.IconChanged += action_IconTextChanged;
                x.TextChanged += action_IconTextChanged;
            }
        }
        catch (Exception e)
        {
            Messaging.ShowError(e);
        }
    }

    /// <summary>
    /// Counts shown in the menu can change while the drawer is closed, so the rows are refreshed
    /// and the current group re-expanded each time it opens.
    /// </summary>
    void drawerLayout_DrawerOpened(object sender, DrawerLayout.DrawerOpenedEventArgs e)
    {
        try
        {
            if (menuAdapter != null)
            {
                menuAdapter.NotifyDataSetChanged();
                ExpandCurrentMenuGroup();
            }
        }
        catch (Exception ex)
        {
            Messaging.ShowError(ex);
        }
    }

    protected override void OnResume()
    {
        try
        {
            base.OnResume();

            // Runs on every resume, so a title set with CustomTitle during OnCreate is replaced
            // here.
            CustomTitle(Tools.GetActivityTitle(GetType()));
            if (menuAdapter != null) menuAdapter.NotifyDataSetChanged();
        }
        catch (Exception e)
        {
            Messaging.ShowError(e);
        }
    }

    protected override void OnPostCreate(Bundle savedInstanceState)
    {
        try
        {
            base.OnPostCreate(savedInstanceState);
            // Brings the drawer indicator in line with the drawer's actual open or closed state
            // once creation has finished.
            drawerToggle.SyncState();
        }
        catch (Exception e)
        {
            Messaging.ShowError(e);
        }
    }

    /// <summary>
    /// Splits actions between toolbar and overflow: with actions [search, add, filter] where only
    /// filter has ShowInActionBar false, search gets id 10 and add id 11 on the toolbar, while
    /// filter gets id 2 inside the submenu with id 99.
    /// </summary>
    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        try
        {
            var b = base.OnCreateOptionsMenu(menu);

            actionMenu = menu;
            var actionBarActions = new List<XAction>();
            var actionMenuActions = new List<XAction>();
            // When every action has ShowInActionBar set, no overflow submenu is created and all
            // actions go straight onto the toolbar.
            if (actions.Where(x => !x.ShowInActionBar).Count() > 0)
            {
                actionBarActions.AddRange(actions.Where(x => x.ShowInActionBar));
                actionMenuActions.AddRange(actions.Where(x => !x.ShowInActionBar));
            }
            else actionBarActions.AddRange(actions);
            foreach (var x in actionBarActions)
            {
                x.ItemId = BaseActivity.FirstMenuItemId + actions.IndexOf(x);
                var itemActionBar = menu.Add(0, x.ItemId, BaseActivity.OverflowItemId, x.Text);
                itemActionBar.SetIcon(x.IconId);
                // CollapseActionView lets the search item expand into its SearchView and collapse
                // back again.
                itemActionBar.SetShowAsAction(ShowAsAction.Always | ShowAsAction.CollapseActionView);
                // Compared by reference with the action created in CreateActions, so a subclass
                // that builds its own list without that object gets no search view.
                if (x == searchAction)
                {
                    itemActionBar.SetActionView(new SearchView(SupportActionBar.ThemedContext));
                    searchMenuItem = itemActionBar;
                    itemActionBar.SetOnActionExpandListener(new OnActionExpandListener(this));
                    searchView = (SearchView)itemActionBar.ActionView;
                    searchView.QueryHint = R.search + "...";
                    searchView.QueryTextChange += searchView_QueryTextChange;
                    // CallingActivity is only non-null when this activity was started for a
                    // result; in that case an initial query passed in the IdEditor.SearchText
                    // extra is applied.
                    if (CallingActivity != null)
                    {
                        var searchText = Intent.GetStringExtra(IdEditor.SearchText);
                        if (Tools.HasValue(searchText))
                        {
                            searchMenuItem.ExpandActionView();
                            searchView.SetQuery(searchText, false);
                        }
                    }
                }
            }
            if (actionMenuActions.Any())
            {
                actionMenuOverflow = menu.AddSubMenu(0, BaseActivity.OverflowItemId, BaseActivity.OverflowItemId, R.actions);
                actionMenuOverflow.SetIcon(ResourcesCompat.GetDrawable(Resources, Resource.Drawable.icon_action_overflow, null));
                actionMenuOverflow.Item.SetShowAsAction(ShowAsAction.Always);
                foreach (var x in actionMenuActions)
                {
                    x.ItemId = actions.IndexOf(x);
                    var itemOverflow = actionMenuOverflow.Add(0, actions.IndexOf(x), BaseActivity.OverflowItemId, x.Text);
                    itemOverflow.SetIcon(x.IconId);
                }
            }

            // Returns the base result, which decides whether the menu is shown.
            return b;
        }
        catch (Exception e)
        {
            Messaging.ShowError(e);
            return false;
        }
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        try
        {
            var b = base.OnOptionsItemSelected(item);
            // The drawer toggle gets the first chance, so a tap on the home button opens or closes
            // the drawer instead of being matched against the actions.
            if (drawerToggle.OnOptionsItemSelected(item)) return true;
            // Matches by the ItemId assigned in OnCreateOptionsMenu; the overflow submenu's own id
            // matches no action.
            var x = actions.FirstOrDefault(x => x.ItemId == item.ItemId);
            if (x != null) x.Action();
            return b;
        }
        catch (Exception e)
        {
            Messaging.ShowError(e);
            // Reports the item as handled even after a failure.
            return true;
        }
    }

    public override void OnConfigurationChanged(Configuration newConfig)
    {
        try
        {
            base.OnConfigurationChanged(newConfig);
            drawerToggle.OnConfigurationChanged(newConfig);
        }
        catch (Exception e)
        {
            Messaging.ShowError(e);
        }
    }

    public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
    {
        try
        {
            if (keyCode == Keycode.Menu && e.Action == KeyEventActions.Down && actions.Where(x => !x.ShowInActionBar).Any())
                actionMenu.PerformIdentifierAction(actions.Count, 0);
        }
        catch (Exception ex)
        {
            Messaging.ShowError(ex);
        }
        // The base handling runs whether or not the menu-key branch above fired.
        return base.OnKeyUp(keyCode, e);
    }

    public override void OnBackPressed()
    {
        try
        {
            // While the search field is showing, Back collapses it (which clears the search
            // through OnActionExpandListener) instead of leaving the screen.
            if (searchView != null && searchView.IsShown) searchMenuItem.CollapseActionView();
            else base.OnBackPressed();
        }
        catch (Exception e)
        {
            Messaging.ShowError(e);
        }
    }

    protected override void OnDestroy()
    {
        try
        {
            // Removed before base teardown so GetActivity and menu_ChildClick no longer see this
            // instance.
            openActivities.Remove(this);
            base.OnDestroy();
        }
        catch (Exception e)
        {
            Messaging.ShowError(e);
        }
    }

    void menu_ChildClick(object sender, ExpandableListView.ChildClickEventArgs e)
    {
        try
        {
            // While the installed version is older than the latest known one, every menu tap leads
            // to the update screen instead of the chosen entry.
            if (Settings.InstalledApkVersion < Settings.LatestApkVersion) StartActivity(typeof(Optimum.CheckForUpdate));
            else StartActivity(Settings.MenuItems
                .Where(x => x.Category == menuAdapter.Categories[e.GroupPosition])
                .ToList()[e.ChildPosition].ActivityType);
            // Finishes every activity registered so far, this one included, so the newly started
            // screen replaces the whole stack.
            foreach (var x in openActivities) x.Finish();
        }
        catch (Exception ex)
        {
            Messaging.ShowError(ex);
        }
        finally
        {
            // In finally so the drawer closes even when starting the activity failed.
            drawerLayout.CloseDrawer(GravityCompat.Start);
        }
    }

    void title_Click(object sender, EventArgs e)
    {
        try
        {
            // Clearing and then setting Selected ensures every tap produces a new change into the
            // selected state, even if the title was already selected.
            if (title.Selected) title.Selected = false;
            title.Selected = true;
        }
        catch (Exception ex)
        {
            Messaging.ShowError(ex);
        }
    }

    void searchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
    {
        try
        {
            drawerLayout.CloseDrawer(GravityCompat.Start);
            // Every keystroke closes the drawer and forwards the current text to ISearch.Search.
            if (this is ISearch) ((ISearch)this).Search(e.NewText);
        }
        catch (Exception ex)
        {
            Messaging.ShowError(ex);
        }
    }

    void action_IconTextChanged(object sender, EventArgs e)
    {
        try
        {
            // Rebuilds the options menu through OnCreateOptionsMenu, so the toolbar picks up the
            // new icon or text.
            InvalidateOptionsMenu();
        }
        catch (Exception ex)
        {
            Messaging.ShowError(ex);
        }
    }

    /// <summary>
    /// The default list follows a fixed order: search, add, save, filter. Search, add and save
    /// request a place on the toolbar, while filter leaves that argument at XAction's default.
    /// </summary>
    protected virtual List<XAction> CreateActions()
    {
        var actions = new List<XAction>();
        // The search action does nothing when invoked because its SearchView does the work; the
        // object is also kept in searchAction so OnCreateOptionsMenu can recognise it.
        if (this is ISearch) actions.Add(searchAction = new XAction(R.search, Resource.Drawable.icon_action_search, () => { }, true));
        if (this is IAdd) actions.Add(new XAction(R.add, Resource.Drawable.icon_action_add, ((IAdd)this).Add, true));
        if (this is ISave) actions.Add(new XAction(R.save, Resource.Drawable.icon_action_save, ((ISave)this).Save, true));
        if (this is IFilter) actions.Add(new XAction(R.filter, Resource.Drawable.icon_action_filter, ((IFilter)this).Filter));
        return actions;
    }

    /// <summary>
    /// Assigned once in OnCreate from CreateContent and placed in the activityBaseContent
    /// container.
    /// </summary>
    protected Fragment Content { get; private set; }

    protected void CustomTitle(string activityTitle) { title.Text = activityTitle; }

    /// <summary>
    /// Only screens that appear in Settings.MenuItems change the stored current entry, so opening
    /// any other screen keeps the previous highlight; the setting is written only when the value
    /// differs.
    /// </summary>
    void SetCurrentMenuItem()
    {
        if (Settings.MenuItems.FirstOrDefault(x => x.ActivityType == GetType()) != null)
            if (Settings.CurrentMenuItem != GetType().FullName) Settings.CurrentMenuItem = GetType().FullName;
    }

    /// <summary>
    /// Expands the group that holds the current entry, along with any group whose category is
    /// empty, collapses the rest and selects the current group. Categories are distinct, so IndexOf
    /// gives each group its own position.
    /// </summary>
    void ExpandCurrentMenuGroup()
    {
        var x = menuAdapter.Categories;
        int groupPosition = x.IndexOf(Settings.MenuItems.FirstOrDefault(x => x.ActivityType != null && x.ActivityType.FullName == Settings.CurrentMenuItem).Category);
        foreach (var y in x)
            if (x.IndexOf(y) == groupPosition || !Tools.HasValue(y)) menu.ExpandGroup(x.IndexOf(y));
            else menu.CollapseGroup(x.IndexOf(y));
        menu.SetSelectedGroup(groupPosition);
    }

    /// <summary>
    /// Looks for a registered custom subclass of T first and falls back to T itself. It returns the
    /// most recently opened activity of exactly that type, or null if there is none.
    /// </summary>
    public static T GetActivity<T>() where T : BaseActivity
    {
        var type = Create.FindCustomSubclass(typeof(T));
        if (type == null) type = typeof(T);
        return (T)openActivities.LastOrDefault(x => x.GetType() == type);
    }

    /// <summary>
    /// Builds the drawer menu directly from Settings.MenuItems, with one group per category and one
    /// child per entry in that category.
    /// </summary>
    class MenuAdapter : BaseExpandableListAdapter
    {
        BaseActivity context;

        public MenuAdapter(BaseActivity context)
        {
            this.context = context;
            // Categories are captured once here, while child counts and rows query
            // Settings.MenuItems again on every call.
            Categories = Settings.MenuItems.Select(x => x.Category).Distinct().ToList();
        }

        public override int GroupCount { get => Categories.Count; }

        /// <summary>
        /// Ids are plain positions; see GetGroupId and GetChildId.
        /// </summary>
        public override bool HasStableIds => true;

        /// <summary>
        /// Rows read their data from Settings.MenuItems, so no child object is needed.
        /// </summary>
        public override Object GetChild(int groupPosition, int childPosition) { return null; }

        public override long GetChildId(int groupPosition, int childPosition) { return childPosition; }

        public override int GetChildrenCount(int groupPosition)
        {
            return Settings.MenuItems.Where(x => x.Category == Categories[groupPosition]).ToList().Count;
        }

        public List<string> Categories { get; }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            try
            {
                // Recycled views keep their earlier state, so each branch below sets padding,
                // background, clickability and visibility all over again.
                convertView ??= context.LayoutInflater.Inflate(Resource.Layout.ActivityBaseMenuItem, null);
                var menuItem = Settings.MenuItems.Where(x => x.Category == Categories[groupPosition]).ToList()[childPosition];
                var imageIcon = convertView.FindViewById<ImageView>(Resource.Id.activityBaseMenuItemIcon);
                var title = convertView.FindViewById<TextView>(Resource.Id.activityBaseMenuItemTitle);
                var textCount = convertView.FindViewById<TextView>(Resource.Id.activityBaseMenuItemCount);
                var textSeparator = convertView.FindViewById<View>(Resource.Id.activityBaseMenuSeparator);
                // Converts 10 dp to pixels; entries in a named category are indented three times
                // that amount on the left.
                int dp10 = Tools.Dp2Px(context.Resources, BaseActivity.FirstMenuItemId);
                if (!menuItem.Separator)
                {
                    if (Tools.HasValue(menuItem.Category)) convertView.SetPadding(dp10 * 3, dp10, dp10, dp10);
                    else convertView.SetPadding(dp10, dp10, dp10, dp10);
                    if (menuItem.ActivityType.FullName == Settings.CurrentMenuItem)
                    {
                        var sld = new StateListDrawable();
                        // The pressed state is added before the empty state because a
                        // StateListDrawable uses the first matching entry, and an empty state set
                        // matches everything.
                        sld.AddState(new int[] { Android.Resource.Attribute.StatePressed }, ResourcesCompat.GetDrawable(context.Resources, Resource.Color.MenuItemSelectedBackground, null));
                        sld.AddState(new int[] { }, ResourcesCompat.GetDrawable(context.Resources, Resource.Color.MenuItemBackground, null));
                        convertView.Background = sld;
                    }
                    else if (Tools.HasValue(menuItem.Category))
                    {
                        var sld = new StateListDrawable();
                        sld.AddState(new int[] { Android.Resource.Attribute.StatePressed }, ResourcesCompat.GetDrawable(context.Resources, Resource.Color.MenuItemSelectedBackground, null));
                        sld.AddState(new int[] { Android.Resource.Attribute.StateActivated }, ResourcesCompat.GetDrawable(context.Resources, Resource.Color.MenuItemBackground, null));
                        sld.AddState(new int[] { }, ResourcesCompat.GetDrawable(context.Resources, Resource.Color.MenuItemBackgroundSubItem, null));
                        convertView.Background = sld;
                    }
                    else
                    {
                        // Entries without a category use the theme's activatedBackgroundIndicator
                        // for their background.
                        var typedValue = new TypedValue();
                        context.Theme.ResolveAttribute(Android.Resource.Attribute.ActivatedBackgroundIndicator, typedValue, true);
                        convertView.Background = ResourcesCompat.GetDrawable(context.Resources, typedValue.ResourceId, null);
                    }
                    // Leaving the row non-clickable lets the ExpandableListView handle taps and
                    // raise ChildClick.
                    convertView.Clickable = false;
                    convertView.Enabled = true;
                    imageIcon.Visibility = ViewStates.Visible;
                    title.Visibility = ViewStates.Visible;
                    textCount.Visibility = Tools.HasValue(menuItem.GetCount()) ? ViewStates.Visible : ViewStates.Gone;
                    textSeparator.Visibility = ViewStates.Gone;
                    if (menuItem.ImageId != null) imageIcon.SetImageResource(menuItem.ImageId.Value);
                    else imageIcon.SetImageResource(Resource.Drawable.MenuItemDefaultIcon);
                    title.Text = menuItem.Title;
                    textCount.Text = menuItem.GetCount();
                    // A count such as "3/5" gets the pending background, whereas "0/5" or "7" get
                    // the normal one.
                    if (textCount.Text.Contains("/") && !textCount.Text.StartsWith("0/")) textCount.SetBackgroundResource(Resource.Drawable.MenuItemBackgroundMessagesPending);
                    else textCount.SetBackgroundResource(Resource.Drawable.MenuItemBackgroundMessages);
                }
                else
                {
                    int dp3 = Tools.Dp2Px(context.Resources, 3);
                    if (Tools.HasValue(menuItem.Category)) convertView.SetPadding(dp10 * 3, dp3, dp10, dp3);
                    else convertView.SetPadding(dp10, dp3, dp10, dp3);
                    convertView.SetBackgroundResource(Resource.Color.MenuItemBackgroundSubItem);
                    // Separator rows are clickable but disabled, so they consume taps themselves
                    // and do not raise ChildClick.
                    convertView.Clickable = true;
                    convertView.Enabled = false;
                    imageIcon.Visibility = ViewStates.Gone;
                    title.Visibility = ViewStates.Gone;
                    textCount.Visibility = ViewStates.Gone;
                    textSeparator.Visibility = ViewStates.Visible;
                }
                return convertView;
            }
            catch (Exception e)
            {
                Messaging.ShowError(e);
                // Falls back to an empty view so the list can still lay out after an error.
                return new View(Android.App.Application.Context);
            }
        }

        public override Object GetGroup(int groupPosition) { return null; }

        public override long GetGroupId(int groupPosition) { return groupPosition; }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            try
            {
                convertView ??= context.LayoutInflater.Inflate(Resource.Layout.ActivityBaseMenuGroup, null);
                var groupHeaderTitle = convertView.FindViewById<TextView>(Resource.Id.activityBaseMenuGroupTitle);
                var groupHeaderIcon = convertView.FindViewById<ImageView>(Resource.Id.activityBaseMenuGroupIcon);
                int dp10 = Tools.Dp2Px(context.Resources, BaseActivity.FirstMenuItemId);
                convertView.SetPadding(dp10, dp10, dp10, dp10);
                // A group with an empty category hides its header, which leaves its entries
                // looking like top-level rows.
                if (!Tools.HasValue(Categories[groupPosition]))
                {
                    groupHeaderTitle.Visibility = ViewStates.Gone;
                    groupHeaderIcon.Visibility = ViewStates.Gone;
                }
                else
                {
                    groupHeaderTitle.Visibility = ViewStates.Visible;
                    groupHeaderIcon.Visibility = ViewStates.Visible;
                }
                groupHeaderTitle.Text = Categories[groupPosition];
                if (isExpanded) groupHeaderIcon.SetImageResource(Resource.Drawable.icon_keyboard_arrow_up);
                else groupHeaderIcon.SetImageResource(Resource.Drawable.icon_keyboard_arrow_down);
                return convertView;
            }
            catch (Exception e)
            {
                Messaging.ShowError(e);
                return new View(Android.App.Application.Context);
            }
        }

        /// <summary>
        /// Children must be selectable for ChildClick to fire.
        /// </summary>
        public override bool IsChildSelectable(int groupPosition, int childPosition) { return true; }
    }

    /// <summary>
    /// Returns true for both expand and collapse, so both are allowed; on collapse the activity is
    /// told to search with null.
    /// </summary>
    class OnActionExpandListener : Object, IMenuItemOnActionExpandListener
    {
        Activity activity;

        public OnActionExpandListener(Activity activity)
        {
            try
            {
                this.activity = activity;
            }
            catch (Exception e)
            {
                Messaging.ShowError(e);
            }
        }

        public bool OnMenuItemActionExpand(IMenuItem item)
        {
            return true;
        }

        public bool OnMenuItemActionCollapse(IMenuItem item)
        {
            try
            {
                if (activity is ISearch) ((ISearch)activity).Search(null);
                return true;
            }
            catch (Exception e)
            {
                Messaging.ShowError(e);
                return true;
            }
        }

        public IMenuItem MenuItem { get; set; }
    }

    /// <summary>
    /// Intent extra keys; SearchText is read in OnCreateOptionsMenu to prefill the search field.
    /// </summary>
    public static class IdEditor
    {
        public const string SearchText = "SearchText";
        public const string SqlWhere = "SqlWhere";
        public const string Id = "Id";
        public const string Name = "Name";
        public const string Color = "Color";
    }
}
