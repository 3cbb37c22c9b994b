// Stand-in for Mono.Android's Android.Widget adapters and adapter views: lists ask their adapter for
// item views (after the current UI message, as a layout pass would), keep them as children, show
// their empty view, and raise their item events when the host taps or long-presses an item.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }
        bool IsEmpty { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
        bool IsEnabled(int position);
    }

    /// <summary>Lets a list hear of its adapter's NotifyDataSetChanged (Android's DataSetObserver).</summary>
    internal interface IObservableAdapter
    {
        event Action Changed;
    }

    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, IObservableAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual bool IsEmpty => Count == 0;
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool IsEnabled(int position) => true;

        event Action changed;
        event Action IObservableAdapter.Changed { add => changed += value; remove => changed -= value; }
        public virtual void NotifyDataSetChanged() => changed?.Invoke();
    }

    public abstract partial class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.FromValue(this[position]);
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    public partial class FilterResults : Java.Lang.Object
    {
        public int Count { get; set; }
        /// <summary>Any value (Android takes a Java object; arrays pass as they are here).</summary>
        public object Values { get; set; }
    }

    /// <summary>Filters for an auto-complete box: PerformFiltering at once, PublishResults after the current UI message.</summary>
    public abstract partial class Filter : Java.Lang.Object
    {
        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);
        protected void PublishResults(string constraint, FilterResults results) => PublishResults(constraint == null ? null : new Java.Lang.String(constraint), results);

        internal void InvokeFilter(string constraint, Action<int> completed)
        {
            var text = constraint == null ? null : new Java.Lang.String(constraint);
            // Android runs PerformFiltering on a worker thread. Here it runs on the calling thread
            // before InvokeFilter returns, and only PublishResults waits for the posted message.
            var results = PerformFiltering(text);
            Host.Post(() => { PublishResults(text, results); completed?.Invoke(results?.Count ?? 0); });
        }
    }

    /// <summary>A view whose children are the item views its adapter gives.</summary>
    public abstract partial class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        IAdapter adapter;
        View emptyView;
        bool layoutPosted, recyclerCleared;
        readonly List<int> itemTypes = new();
        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        internal IAdapter RawAdapter
        {
            get => adapter;
            set
            {
                if (adapter is IObservableAdapter o) o.Changed -= DataSetChanged;
                adapter = value;
                // A new adapter (or the same one set again) gets no old views to reuse, as Android clears its recycler.
                recyclerCleared = true;
                if (adapter is IObservableAdapter n) n.Changed += DataSetChanged;
                DataSetChanged();
            }
        }

        /// <summary>Shown instead of this view while the adapter is empty.</summary>
        public View EmptyView
        {
            get => emptyView;
            set { emptyView = value; UpdateEmptyStatus(); }
        }

        void UpdateEmptyStatus()
        {
            if (emptyView == null) return;
            bool empty = adapter == null || adapter.IsEmpty;
            emptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
            Visibility = empty ? ViewStates.Gone : ViewStates.Visible;
        }

        void DataSetChanged()
        {
            UpdateEmptyStatus();
            if (layoutPosted) return;
            layoutPosted = true;
            Host.Post(() => { if (layoutPosted) LayoutItems(); });
        }

        /// <summary>Asks the adapter for every item view (handing back the old view of the same type to reuse)
        /// and keeps them as children.</summary>
        void LayoutItems()
        {
            layoutPosted = false;
            var old = recyclerCleared ? new List<View>() : Children.ToList();
            recyclerCleared = false;
            var oldTypes = itemTypes.ToList();
            RemoveAllViews();
            itemTypes.Clear();
            if (adapter == null) return;
            // Every position gets a view at once, where Android asks the adapter only for the rows
            // that fit on screen, so a large adapter builds all its views here.
            for (int i = 0; i < adapter.Count; i++)
            {
                int type = adapter.GetItemViewType(i);
                var convert = i < old.Count && oldTypes[i] == type ? old[i] : null;
                // A null from GetView becomes an empty View here, where Android fails on it.
                base.AddView(adapter.GetView(i, convert, this) ?? new View(Context), -1);
                itemTypes.Add(type);
            }
        }

        /// <summary>The item views as the list shows them (the host reads and taps these).</summary>
        public IReadOnlyList<View> ItemViews()
        {
            if (layoutPosted || ChildCount != (adapter?.Count ?? 0)) LayoutItems();
            return Children.ToList();
        }

        /// <summary>A tap on item n (as the host does it): ItemClick, if the adapter enables the item.</summary>
        public bool PerformItemClick(int position) => PerformItemClick(ItemViews()[position], position, adapter.GetItemId(position));
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            // Android's own AdapterView.performItemClick does not check IsEnabled and only calls
            // the listener. This stub refuses disabled items here, so a host tap on one returns
            // false without raising ItemClick.
            if (adapter is IListAdapter l && !l.IsEnabled(position)) return false;
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        /// <summary>A long press on item n: ItemLongClick.</summary>
        public bool PerformItemLongClick(int position)
        {
            if (adapter is IListAdapter l && !l.IsEnabled(position) || ItemLongClick == null) return false;
            var args = new ItemLongClickEventArgs(true, this, ItemViews()[position], position, adapter.GetItemId(position));
            ItemLongClick(this, args);
            return args.Handled;
        }

        public partial class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public partial class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract partial class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        public T Adapter { get => (T)RawAdapter; set => RawAdapter = value; }
    }

    /// <summary>Nothing scrolls here: the host sees every item. As on the phone, a list takes focus in touch mode.</summary>
    public abstract partial class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { FocusableInTouchMode = true; }
        /// <summary>
        /// Both bodies are empty, unlike Android, where these move the list: nothing scrolls and
        /// the selection never changes.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }
        public void SetSelection(int position) { }

        public new partial class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public partial class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public Graphics.Drawables.Drawable Divider { get; set; }
    }

    public enum StretchMode { NoStretch = 0, StretchSpacing = 1, StretchColumnWidth = 2, StretchSpacingUniform = 3 }

    public partial class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }

        public int NumColumns { get; set; } = 1;
        public StretchMode StretchMode { get; set; } = StretchMode.StretchColumnWidth;
        /// <summary>
        /// These three ignore their argument, so column width and spacing keep no value, unlike
        /// Android's GridView, which stores them and lays out with them.
        /// </summary>
        public void SetColumnWidth(int width) { }
        public void SetHorizontalSpacing(int spacing) { }
        public void SetVerticalSpacing(int spacing) { }
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        int GetChildrenCount(int groupPosition);
        Java.Lang.Object GetGroup(int groupPosition);
        Java.Lang.Object GetChild(int groupPosition, int childPosition);
        long GetGroupId(int groupPosition);
        long GetChildId(int groupPosition, int childPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        bool IsChildSelectable(int groupPosition, int childPosition);
    }

    public abstract partial class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter, IObservableAdapter
    {
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public virtual bool IsEmpty => GroupCount == 0;
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        event Action changed;
        event Action IObservableAdapter.Changed { add => changed += value; remove => changed -= value; }
        public virtual void NotifyDataSetChanged() => changed?.Invoke();
    }

    /// <summary>A list of groups that expand to show their children. Its items (ItemViews, PerformItemClick)
    /// are the rows on show: each group, followed by its children while it is expanded.</summary>
    public partial class ExpandableListView : ListView
    {
        readonly HashSet<int> expanded = new();
        public ExpandableListView(Context context) : base(context) { }

        public event EventHandler<ChildClickEventArgs> ChildClick;

        public IExpandableListAdapter ExpandableListAdapter { get; private set; }
        public void SetAdapter(IExpandableListAdapter adapter)
        {
            ExpandableListAdapter = adapter;
            expanded.Clear();
            Adapter = adapter == null ? null : new Rows(this, adapter);
        }
        /// <summary>
        /// Both bodies are empty, unlike Android: no group indicator is kept, and no group is
        /// selected or scrolled to.
        /// </summary>
        public void SetGroupIndicator(Graphics.Drawables.Drawable drawable) { }
        public void SetSelectedGroup(int groupPosition) { }

        public bool IsGroupExpanded(int groupPosition) => expanded.Contains(groupPosition);
        public bool ExpandGroup(int groupPosition)
        {
            if (!expanded.Add(groupPosition)) return false;
            (Adapter as Rows)?.NotifyDataSetChanged();
            return true;
        }
        public bool CollapseGroup(int groupPosition)
        {
            if (!expanded.Remove(groupPosition)) return false;
            (Adapter as Rows)?.NotifyDataSetChanged();
            return true;
        }

        /// <summary>A tap on a row: a group row expands or collapses, a child row raises ChildClick.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            var (group, child) = ((Rows)Adapter).All[position];
            if (child < 0) return IsGroupExpanded(group) ? CollapseGroup(group) : ExpandGroup(group);
            if (ChildClick == null) return false;
            var e = new ChildClickEventArgs(true, this, view, group, child, id);
            ChildClick(this, e);
            return e.Handled;
        }

        /// <summary>The host taps child row (group, child), expanding the group first if it is collapsed.</summary>
        public bool PerformChildClick(int groupPosition, int childPosition)
        {
            ExpandGroup(groupPosition);
            return PerformItemClick(((Rows)Adapter).All.IndexOf((groupPosition, childPosition)));
        }

        /// <summary>The rows on show as one flat list adapter.</summary>
        sealed class Rows : BaseAdapter
        {
            readonly ExpandableListView list;
            readonly IExpandableListAdapter adapter;
            public Rows(ExpandableListView list, IExpandableListAdapter adapter)
            {
                this.list = list; this.adapter = adapter;
                if (adapter is IObservableAdapter o) o.Changed += NotifyDataSetChanged;
            }
            public List<(int group, int child)> All
            {
                get
                {
                    var rows = new List<(int, int)>();
                    for (int g = 0; g < adapter.GroupCount; g++)
                    {
                        rows.Add((g, -1));
                        if (list.IsGroupExpanded(g))
                            for (int c = 0, n = adapter.GetChildrenCount(g); c < n; c++) rows.Add((g, c));
                    }
                    return rows;
                }
            }
            public override int Count => All.Count;
            public override bool IsEmpty => adapter.IsEmpty;
            public override int GetItemViewType(int position) => All[position].child < 0 ? 0 : 1;
            public override bool IsEnabled(int position)
            {
                var (g, c) = All[position];
                return c < 0 || adapter.IsChildSelectable(g, c);
            }
            public override Java.Lang.Object GetItem(int position)
            {
                var (g, c) = All[position];
                return c < 0 ? adapter.GetGroup(g) : adapter.GetChild(g, c);
            }
            public override long GetItemId(int position)
            {
                var (g, c) = All[position];
                return c < 0 ? adapter.GetGroupId(g) : adapter.GetChildId(g, c);
            }
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var rows = All;
                var (g, c) = rows[position];
                return c < 0
                    ? adapter.GetGroupView(g, list.IsGroupExpanded(g), convertView, parent)
                    : adapter.GetChildView(g, c, position + 1 == rows.Count || rows[position + 1].child < 0, convertView, parent);
            }
        }

        public partial class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(bool handled, ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
            { Handled = handled; Parent = parent; ClickedView = clickedView; GroupPosition = groupPosition; ChildPosition = childPosition; Id = id; }
            public bool Handled { get; set; }
            public ExpandableListView Parent { get; }
            public View ClickedView { get; }
            public int GroupPosition { get; }
            public int ChildPosition { get; }
            public long Id { get; }
        }
    }
}
