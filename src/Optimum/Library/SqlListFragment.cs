using System;
using Android.Widget;
using System.Data;
using Android.Views;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Widget;

namespace Optimum.Library
{
    /// <summary>
    /// Fragment with a list view
    /// </summary>
    abstract class SqlListFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// List view
        /// </summary>
        ListView list;
        /// <summary>
        /// The SQL is kept here, but the adapter holds the SQL that is actually used.
        /// </summary>
        string sql;

        /// <summary>
        /// Gets the view of list
        /// </summary>
        /// <param name="position">Position</param>
        /// <param name="view">View</param>
        /// <param name="parent">Parent</param>
        /// <returns>List view</returns>
        protected abstract View GetListItemView(int position, View view, ViewGroup parent);

        /// <summary>
        /// Creates listview
        /// </summary>
        /// <param name="inflater">LayoutInflater</param>
        /// <param name="container">View container</param>
        /// <param name="savedInstanceState">Inserted state with Save definition</param>
        /// <returns>List view</returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // ll stays null if creating the layout fails, and null is then returned as the view.
            LinearLayout ll = null;

            try
            {
                ll = new LinearLayout(Activity);

                ll.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                ll.SetBackgroundColor(Colors.PageBackgroundCompact.ToAndroid());
                ll.FocusableInTouchMode = true;

                TextView tvEmpty = new TextView(Activity);
                tvEmpty.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                tvEmpty.Gravity = GravityFlags.Center;
                TextViewCompat.SetTextAppearance(tvEmpty, Android.Resource.Style.TextAppearanceMedium);
                tvEmpty.SetTextColor(ResourcesCompat.GetColorStateList(Resources, Resource.Color.cl_List_empty_message, null));
                tvEmpty.Text = Resx.Optimum.Library.SqlListFragment.noRecords;
                tvEmpty.Visibility = ViewStates.Gone;

                ll.AddView(tvEmpty);

                list = new ListView(Activity);
                list.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
                list.EmptyView = tvEmpty;
                list.ItemClick += list_ItemClick;
                list.ItemLongClick += list_ItemLongClick;

                ll.AddView(list);
            }
            catch (Exception error)
            {
                Messaging.ShowError(error);
            }

            return ll;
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
        /// Sets sql to selecet data from
        /// </summary>
        /// <param name="sql">Select sql statement</param>
        public void SetSql(string sql)
        {
            // Empty SQL is rejected too, and it is reported as ArgumentNullException.
            if (!Tools.HasValue(sql))
                throw new ArgumentNullException("sql");

            this.sql = sql;
            // The first call creates the adapter; later calls pass the new SQL to the same adapter
            // and keep it.
            if (list.Adapter == null)
                list.Adapter = new MySqlAdapter(this, sql);
            else
                Adapter.SetSql(sql);
        }

        /// <summary>
        /// Re-get data from query
        /// </summary>
        public void Refresh()
        {
            Adapter.Refresh();
        }

        /// <summary>
        /// Scroll to selected position
        /// </summary>
        /// <param name="position">Position</param>
        public void ScrollToPosition(int position)
        {
            // It always scrolls smoothly, with no row-count limit.
            list.SmoothScrollToPosition(position);
        }




        /// <summary>
        /// Current row number
        /// </summary>
        public DataRowView this[int position]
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
            set
            {
                Adapter.FilterText = value;
            }
        }





        /// <summary>
        /// Trenutni adapter
        /// </summary>
        MySqlAdapter Adapter
        {
            get
            {
                // A null adapter means SetSql has not run yet, and accessing it then throws.
                if (list.Adapter == null)
                    throw new Exception(Resx.Optimum.Settings.xNo_network_available);
                return (MySqlAdapter)list.Adapter;
            }
        }

        /// <summary>
        /// Adapter
        /// </summary>
        private class MySqlAdapter : SqlAdapter
        {
            SqlListFragment context;

            /// <summary>
            /// Default constructor
            /// </summary>
            /// <param name="context">Fragment</param>
            /// <param name="sql">List</param>
            public MySqlAdapter(SqlListFragment context, string sql)
                : base(sql)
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
                    // A failed row shows an empty view, so a single bad row does not break the
                    // whole list.
                    return new View(Android.App.Application.Context);
                }
            }
        }
    }
}
