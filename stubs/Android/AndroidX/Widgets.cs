// Stand-in for the AndroidX layout widgets: DrawerLayout, ViewPager (with PagerAdapter, PagerTabStrip
// and AndroidX.Fragment's FragmentPagerAdapter) and SwipeRefreshLayout.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>The first child is the content; the next is the drawer, on screen (visible) only while open.</summary>
    public partial class DrawerLayout : ViewGroup
    {
        readonly List<IDrawerListener> listeners = new();
        bool open;

        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        /// <summary>
        /// Only the second child is taken as the drawer, and every gravity argument below is
        /// ignored; AndroidX finds drawers by their layout gravity and can hold one on each edge.
        /// </summary>
        View Drawer => ChildCount > 1 ? GetChildAt(1) : null;

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (child == Drawer && !open) child.Visibility = ViewStates.Invisible;
        }

        public void SetDrawerShadow(int resId, int gravity) { }
        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);
        public void RemoveDrawerListener(IDrawerListener listener) => listeners.Remove(listener);
        public bool IsDrawerOpen(int gravity) => open;
        public bool IsDrawerVisible(int gravity) => open;

        /// <summary>
        /// Opening is instant here: listeners and the event fire before the call returns, and
        /// OnDrawerSlide and OnDrawerStateChanged are never called. AndroidX animates the slide,
        /// reports its progress and state, and calls OnDrawerOpened once it settles.
        /// </summary>
        public void OpenDrawer(int gravity)
        {
            var drawer = Drawer;
            if (open || drawer == null) return;
            open = true;
            drawer.Visibility = ViewStates.Visible;
            foreach (var l in listeners.ToList()) l.OnDrawerOpened(drawer);
            DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
        }

        public void CloseDrawer(int gravity)
        {
            var drawer = Drawer;
            if (!open || drawer == null) return;
            open = false;
            drawer.Visibility = ViewStates.Invisible;
            foreach (var l in listeners.ToList()) l.OnDrawerClosed(drawer);
            DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
        }

        public void CloseDrawers() => CloseDrawer(0);

        public interface IDrawerListener
        {
            void OnDrawerOpened(View drawerView);
            void OnDrawerClosed(View drawerView);
            void OnDrawerSlide(View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }

        public partial class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }

        public partial class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; }
            public View DrawerView { get; }
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    /// <summary>Pages through the adapter's items; all of them are made once the pager is on screen.</summary>
    public partial class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        readonly List<Java.Lang.Object> items = new();
        int current;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        /// <summary>
        /// Stored but never read, since every page is made; AndroidX keeps only this many pages on
        /// each side of the current one.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null && items.Count > 0)
                {
                    adapter.StartUpdate(this);
                    for (int i = 0; i < items.Count; i++) adapter.DestroyItem(this, i, items[i]);
                    adapter.FinishUpdate(this);
                }
                items.Clear();
                current = 0;
                adapter = value;
                // As on the phone, the pages are made at the first layout, once the pager is in the window.
                if (value != null) Android.Host.Post(() => Populate(value));
            }
        }

        void Populate(PagerAdapter a)
        {
            if (a != adapter || items.Count > 0) return;
            a.StartUpdate(this);
            for (int i = 0; i < a.Count; i++) items.Add(a.InstantiateItem(this, i));
            if (items.Count > 0) a.SetPrimaryItem(this, current, items[current]);
            a.FinishUpdate(this);
        }

        public int CurrentItem { get => current; set => SetCurrentItem(value, true); }

        /// <summary>
        /// smoothScroll is ignored, and the page changes at once.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            int count = adapter?.Count ?? 0;
            if (count == 0) return;
            item = Math.Max(0, Math.Min(item, count - 1));
            if (item == current) return;
            current = item;
            if (item < items.Count) { adapter.StartUpdate(this); adapter.SetPrimaryItem(this, item, items[item]); adapter.FinishUpdate(this); }
            // As on the phone, focus held on the page turned away goes to the first view of the new page that takes focus in touch mode.
            var page = item < items.Count ? Children.FirstOrDefault(c => adapter.IsViewFromObject(c, items[item])) : null;
            if (HasFocus && page != null && !page.HasFocus)
                page.SelfAndDescendants().FirstOrDefault(v => v.TakesFocusInTouchMode)?.RequestFocus();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        public override bool DispatchKeyEvent(KeyEvent e) => base.DispatchKeyEvent(e) || ExecuteKeyEvent(e);

        /// <summary>Left and right keys turn the page.</summary>
        public virtual bool ExecuteKeyEvent(KeyEvent e)
        {
            if (e.Action != KeyEventActions.Down) return false;
            int before = current;
            if (e.KeyCode == Keycode.DpadLeft) SetCurrentItem(current - 1, true);
            else if (e.KeyCode == Keycode.DpadRight) SetCurrentItem(current + 1, true);
            return current != before;
        }

        public override string DescribeState() =>
            adapter == null || adapter.Count == 0 ? null : $"page {current + 1}/{adapter.Count}: {adapter.GetPageTitle(current)}";

        public partial class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public abstract partial class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) =>
            throw new NotSupportedException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) =>
            throw new NotSupportedException("Required method destroyItem was not overridden");
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
    }

    /// <summary>The tab titles above the pages; the host selects a page with SelectTab.</summary>
    public partial class PagerTabStrip : ViewGroup
    {
        public PagerTabStrip(Context context) : base(context) { }
        public PagerTabStrip(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int TabIndicatorColor { get; set; }
        public void SetTabIndicatorColorResource(int resId) => TabIndicatorColor = Resources.GetColor(resId).ToArgb();

        ViewPager Pager => Parent as ViewPager;
        public void SelectTab(int position) => Pager?.SetCurrentItem(position, true);

        public override string DescribeState()
        {
            var a = Pager?.Adapter;
            if (a == null) return null;
            return string.Join(" | ", Enumerable.Range(0, a.Count).Select(i => i == Pager.CurrentItem ? "[" + a.GetPageTitle(i) + "]" : a.GetPageTitle(i)));
        }
    }
}

namespace AndroidX.Fragment.App
{
    /// <summary>Each page is the adapter's fragment, added by the fragment manager into the pager.</summary>
    public abstract partial class FragmentPagerAdapter : global::AndroidX.ViewPager.Widget.PagerAdapter
    {
        public const int BehaviorSetUserVisibleHint = 0;
        public const int BehaviorResumeOnlyCurrentFragment = 1;
        readonly FragmentManager manager;
        FragmentTransaction transaction;

        public FragmentPagerAdapter(FragmentManager fm) : this(fm, BehaviorSetUserVisibleHint) { }
        /// <summary>
        /// behavior is dropped, so pages are always marked with SetMenuVisibility and
        /// UserVisibleHint. With BehaviorResumeOnlyCurrentFragment, AndroidX caps the other pages'
        /// lifecycle instead of setting the hint.
        /// </summary>
        public FragmentPagerAdapter(FragmentManager fm, int behavior) { manager = fm; }

        public abstract Fragment GetItem(int position);
        public virtual long GetItemId(int position) => position;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (container.Id == View.NoId) throw new InvalidOperationException("ViewPager with adapter " + this + " requires a view id");
            transaction ??= manager.BeginTransaction();
            var name = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var fragment = manager.FindFragmentByTag(name);
            if (fragment != null) transaction.Attach(fragment);
            else transaction.Add(container.Id, fragment = GetItem(position), name);
            // Only the page on screen (the primary item) shows its options menu.
            if (fragment != primary) { fragment.SetMenuVisibility(false); fragment.UserVisibleHint = false; }
            return fragment;
        }

        Fragment primary;
        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = (Fragment)@object;
            if (fragment == primary) return;
            if (primary != null) { primary.SetMenuVisibility(false); primary.UserVisibleHint = false; }
            fragment.SetMenuVisibility(true);
            fragment.UserVisibleHint = true;
            primary = fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            transaction ??= manager.BeginTransaction();
            transaction.Detach((Fragment)@object);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            var t = transaction;
            transaction = null;
            t?.CommitNowAllowingStateLoss();
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    /// <summary>Pull to refresh: the host pulls with PullToRefresh.</summary>
    public partial class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler Refresh;
        public bool Refreshing { get; set; }

        /// <summary>
        /// Always false unless overridden; AndroidX asks the target child whether it can still
        /// scroll up.
        /// </summary>
        public virtual bool CanChildScrollUp() => false;

        /// <summary>The user's pull from the top: starts a refresh unless one runs or the content can still scroll up.</summary>
        public bool PullToRefresh()
        {
            if (!Enabled || Refreshing || CanChildScrollUp()) return false;
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public override string DescribeState() => Refreshing ? "refreshing" : null;
    }
}
