using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Widget;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using AndroidX.SwipeRefreshLayout.Widget;

namespace Optimum.Library
{
    /// <summary>
    /// Fragment with a list view
    /// </summary>
    abstract class SqliteListFragment<T> : AndroidX.Fragment.App.Fragment where T : class, ISqliteRow, new()
    {
        /// <summary>
        /// Maximum number of rows for smooth scrolling
        /// </summary>
        const int MaxSmoothScrollCount = 30;


        bool divider;

        SwipeRefreshLayout rLayout;
        /// <summary>
        /// List view
        /// </summary>
        ListView list;

        /// <summary>
        /// Gets the view of list
        /// </summary>
        /// <param name="position">Position</param>
        /// <param name="view">View</param>
        /// <param name="parent">Parent</param>
        /// <returns>List view</returns>
        protected abstract View GetListItemView(int position, View view, ViewGroup parent);

        public SqliteListFragment(bool divider=true)
        {
            this.divider = divider;
        }
        /// <summary>
        /// Creates listview
        /// </summary>
        /// <param name="inflater">LayoutInflater</param>
        /// <param name="container">View container</param>
        /// <param name="savedInstanceState">Inserted state with Save definition</param>
        /// <returns>List view</returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            try
            {
                // The refresh layout is the root of the view. Its own CanChildScrollUp looks for a
                // single child container that holds exactly two views, the empty view and the
                // list.
                rLayout = new SwipeRefreshLayoutWithEmpty(Activity);
                rLayout.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                rLayout.Refresh += swipeRefreshLayout_Refresh;
                // Pull-to-refresh is on only when the hosting activity implements IRefresh.
                rLayout.Enabled = Activity is IRefresh;

                // layout where all is in
                LinearLayout ll = new LinearLayout(Activity);
                ll.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                ll.SetBackgroundColor(Colors.PageBackgroundCompact.ToAndroid());
                ll.FocusableInTouchMode = true;
                // The layout takes focus so the list or a search field does not grab it when the
                // screen opens.
                ll.RequestFocus();

                rLayout.AddView(ll); 

                // instance of empty view
                TextView tvEmpty = new TextView(Activity);
                tvEmpty.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                tvEmpty.Gravity = GravityFlags.Center;
                TextViewCompat.SetTextAppearance(tvEmpty, Android.Resource.Style.TextAppearanceMedium);
                tvEmpty.SetTextColor(ResourcesCompat.GetColorStateList(Resources, Resource.Color.cl_List_empty_message, null));
                tvEmpty.Text = Resx.Optimum.Library.SqlListFragment.noRecords;
                tvEmpty.Visibility = ViewStates.Gone;

                // The empty view must be added before the list. CanChildScrollUp checks child 0
                // first and falls back to child 1 when child 0 is not visible.
                ll.AddView(tvEmpty);

                list = new ListView(Activity);
                list.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                list.EmptyView = tvEmpty;
                if (!divider)
                    list.Divider = null;
                list.ItemClick += list_ItemClick;
                list.ItemLongClick += list_ItemLongClick;

                // Add contained views to a layout
                ll.AddView(list);
            }
            catch (Exception error)
            {
                Messaging.ShowError(error);
            }

            return rLayout;
        }

        void swipeRefreshLayout_Refresh(object sender, EventArgs e)
        {
            try
            {
                var cts = new CancellationTokenSource();

                // The refresh runs on a worker thread so rebuilding the cache does not block the
                // UI. The spinner is stopped on the UI thread. The token is never cancelled.
                var task = Task.Factory.StartNew(() =>
                {
                    // Exceptions inside the task are not caught here, so if the refresh fails the
                    // spinner is never stopped. The hosting activity's refresh rebuilds the rows.
                    ((IRefresh)Activity).Refresh();

                    Activity.RunOnUiThread(delegate
                    {
                        rLayout.Refreshing = false;
                    });
                },
                cts.Token);
            }
            catch (Exception error)
            {
                Messaging.ShowError(error);
            }
        }

        /// <summary>
        /// Row got click
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        void list_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                DoItemClick(e.Position);
            }
            catch (Exception error)
            {
                Messaging.ShowError(error);
            }
        }

        /// <summary>
        /// Row got a long click
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        void list_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            try
            {
                DoItemLongClick(e.Position);
            }
            catch (Exception error)
            {
                Messaging.ShowError(error);
            }
        }

        protected virtual void DoItemClick(int position)
        {
        }

        protected virtual void DoItemLongClick(int position)
        {
        }
        /// <summary>
        /// Sets sql getter for the view, this must call and get called only once
        /// </summary>
        /// <param name="getSql">Function that gets sql</param>
        public void SetSql(Func<string> getSql)
        {
            if (getSql == null)
                throw new ArgumentNullException("getSql");
            // The adapter constructor loads the data at once and rebuilds the cache only when the
            // table is missing.
            list.Adapter = new MySqliteAdapter<T>(this, getSql);
        }

        /// <summary>
        /// Re-get data from query
        /// </summary>
        public void Refresh()
        {
            Adapter.Refresh();
        }
        
        /// <summary>
        /// Re-get data and refresh cachable data
        /// </summary>
        public void Refresh(bool refreshCache)
        {
            Adapter.Refresh(refreshCache);
        }

        /// <summary>
        /// Scroll to selected position
        /// </summary>
        /// <param name="position">Position</param>
        public void ScrollToPosition(int position)
        {
            // Above 30 rows the list jumps to the position, because a smooth scroll that long is
            // slow.
            if (Count > MaxSmoothScrollCount)
                list.SetSelection(position);
            else
                list.SmoothScrollToPosition(position);
        }

        /// <summary>
        /// Get instance
        /// </summary>
        /// <param name="position">Row</param>
        /// <returns>LINQ object from sqlite</returns>
        public T this[int position]
        {
            get
            {
                return Adapter[position];
            }
        }

        /// <summary>
        /// Number of rows in list
        /// </summary>
        public int Count
        {
            get
            {
                return Adapter.Count;
            }
        }

        /// <summary>
        /// Filter text set
        /// </summary>
        public string FilterText
        {
            get
            {
                return Adapter.FilterText;
            }
            set
            {
                Adapter.FilterText = value;
            }
        }

        /// <summary>
        /// Dodatan Where nad tabelom
        /// </summary>
        public Func<T, bool> Where
        {
            get
            {
                return Adapter.Where;
            }
            set
            {
                Adapter.Where = value;
            }
        }








        /// <summary>
        /// Trenutni adapter
        /// </summary>
        MySqliteAdapter<T> Adapter
        {
            get
            {
                // A null adapter means SetSql has not run yet, and accessing it then throws.
                if (list.Adapter == null)
                    throw new Exception(Resx.Optimum.Settings.xNo_network_available);
                return (MySqliteAdapter<T>)list.Adapter;
            }
        }

        /// <summary>
        /// Vraca listu objekata iz viewa koja se trenutno prikazuje u fragmentu
        /// </summary>
        public List<T> GetList
        {
            get
            {
                return Adapter.GetList;
            }
        }




        /// <summary>
        /// Adapter
        /// </summary>
        /// <typeparam name="T2">Table type</typeparam>
        private class MySqliteAdapter<T2> : SqliteAdapter<T2> where T2 : class, ISqliteRow, new()
        {
            SqliteListFragment<T2> context;

            /// <summary>
            /// Default constructor
            /// </summary>
            /// <param name="context">Fragment</param>
            /// <param name="getSql">Function geter of sql to select data from</param>
            public MySqliteAdapter(SqliteListFragment<T2> context, Func<string> getSql)
                : base(context.Activity, getSql)
            {
                this.context = context;
            }

            /// <summary>
            /// Gets view of listview and draw it
            /// </summary>
            /// <param name="position">Row</param>
            /// <param name="view">View</param>
            /// <param name="parent">Parent</param>
            /// <returns>View with rows</returns>
            public override View GetView(int position, View view, ViewGroup parent)
            {
                try
                {
                    return context.GetListItemView(position, view, parent);
                }
                catch (Exception error)
                {
                    Messaging.ShowError(error);
                    return new View(Android.App.Application.Context);
                }
            }
        }

        private class SwipeRefreshLayoutWithEmpty : SwipeRefreshLayout
        {
            ViewGroup container;

            public SwipeRefreshLayoutWithEmpty(Context context) : base(context)
            {
            }
            public SwipeRefreshLayoutWithEmpty(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
            {
            }
            public override bool CanChildScrollUp()
            {
                try
                {
                    // The first child that is a ViewGroup is found once and reused afterwards.
                    if (container == null)
                    {
                        for (int i = 0; i < ChildCount; i++)
                            if (GetChildAt(i) is ViewGroup)
                            {
                                container = (ViewGroup)GetChildAt(i);
                                break;
                            }
                    }

                    if (container == null)
                        throw new Exception("Container view not found");

                    if (container.ChildCount != 2)
                        throw new Exception("Container must have an empty view and content view");

                    // The empty view has Visibility Gone when there are rows, so the check uses
                    // the list in that case.
                    View content = container.GetChildAt(0);
                    if (content.Visibility != ViewStates.Visible)
                        content = container.GetChildAt(1);

                    // A value of -1 asks whether the view can scroll up; when it cannot, a pull
                    // starts a refresh.
                    return content.CanScrollVertically(-1);
                }
                catch (Exception error)
                {
                    Messaging.ShowError(error);
                    // On error it returns false, so a pull always starts a refresh.
                    return false;
                }
            }
        }
    }
}
