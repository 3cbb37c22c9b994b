using System;
using System.Collections.Generic;
using System.Reflection;
using AndroidX.Fragment.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.Core.Widget;
using AndroidX.Core.Content;
using Android.App;

namespace Optimum.Library
{
    /// <summary>
    /// Base class for listviews with data from sqlit
    /// </summary>
    /// <typeparam name="R">Sqlite mapping object</typeparam>
    abstract class SqliteBrowseActivity<R> : BaseActivity, IBrowse, ISearch, IRefresh, IItemClick where R : class, ISqliteRow, new()
    {
        /// <summary>
        /// Fragment with custom list view
        /// </summary>
        MySqliteListFragment list;

        /// <summary>
        /// Function with sql of view, because of a Where that can be appended
        /// </summary>
        Func<string> getSql;

        /// <summary>
        /// Kept only until the list fragment is created, where false removes the row dividers.
        /// </summary>
        bool divider;

        /// <summary>
        /// Gets view of a list row
        /// </summary>
        /// <param name="position">Row</param>
        /// <param name="view">View</param>
        /// <param name="parent">Parent</param>
        /// <returns>View with row</returns>
        protected abstract View GetListItemView(int position, View view, ViewGroup parent);

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="getSql">Function with sql of view, because of a Where that can be appended</param>
        /// <param name="divider">Show dividers between rows</param>
        /// <param name="listAllData">Accepted from callers that state it; the list always holds every cached row that Where and the filter text let through</param>
        public SqliteBrowseActivity(Func<string> getSql, bool divider = true, bool listAllData = true)
        {
            // Errors are shown to the user instead of thrown, so with a null getSql the activity
            // still starts and fails later when the fragment calls SetSql.
            try
            {
                this.getSql = getSql ?? throw new ArgumentNullException("getSql");
                this.divider = divider;
            }
            catch(Exception error)
            {
                Messaging.ShowError(error);
            }
        }

        /// <summary>
        /// Create list of rows fragment
        /// </summary>
        /// <returns>List</returns>
        protected override AndroidX.Fragment.App.Fragment CreateContent()
        {
            // The fragment is kept in list; every member below uses it, so none of them may be
            // called before CreateContent.
            return list = new MySqliteListFragment(divider);
        }

        /// <summary>
        /// Refresh list
        /// </summary>
        public virtual void Refresh()
        {
            list.Refresh();
        }

        /// <summary>
        /// Refresh list
        /// </summary>
        public void Refresh(bool refreshCache)
        {
            list.Refresh(refreshCache);
        }



        /// <summary>
        /// Search on the List gui
        /// </summary>
        /// <param name="searchText">Text to search or filter rows</param>
        public void Search(string searchText)
        {
            list.FilterText = searchText;
        }


        /// <summary>
        /// Called when a row is clicked
        /// </summary>
        /// <param name="position">Row position</param>
        public virtual void DoItemClick(int position)
        {
            // A row opens a detail only when the activity implements IDetail; otherwise a click
            // does nothing here.
            if (this is IDetail)
            {
                // The detail activity must be a class named Detail in the same namespace as this
                // activity and in the executing assembly, otherwise detailType is null.
                string detailClassName = GetType().Namespace + ".Detail";
                Type detailType = Assembly.GetExecutingAssembly().GetType(detailClassName);

                R row = this[position];
                Intent intent = new Intent(this, detailType);

                // The detail receives the row's Id under the extra "Id", not its position.
                intent.PutExtra("Id", row.Id);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Detail button clicked event
        /// </summary>
        public void Detail()
        {
        }



        /// <summary>
        /// Scroll list to position
        /// </summary>
        /// <param name="position">Position</param>
        public void ScrollToPosition(int position)
        {
            list.ScrollToPosition(position);
        }

        public R this[int position]
        {
            get
            {
                return list[position];
            }
        }




        /// <summary>
        /// Koliko ima redaka u prikazu
        /// </summary>
        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// Dodatan Where nad tabelom
        /// </summary>
        public Func<R, bool> Where
        {
            get
            {
                return list.Where;
            }
            set
            {
                list.Where = value;
            }
        }

        /// <summary>
        /// Vraca listu objekata iz viewa koja se trenutno prikazuje u fragmentu
        /// </summary>
        public List<R> GetList
        {
            get
            {
                return list.GetList;
            }
        }




        /// <summary>
        /// Fragment with a listview
        /// </summary>
        private class MySqliteListFragment : SqliteListFragment<R>
        {
            /// <summary>
            /// Where used for picking, kept for when the view is created again
            /// </summary>
            Func<R, bool> pickWhere;

            public MySqliteListFragment(bool divider) : base(divider)
            {
            }

            /// <summary>
            /// Called when the view is created
            /// </summary>
            /// <param name="view">View</param>
            /// <param name="savedInstanceState">Saved data</param>
            public override void OnViewCreated(View view, Bundle savedInstanceState)
            {
                try
                {
                    base.OnViewCreated(view, savedInstanceState);

                    GradientDrawable gd = new GradientDrawable();
                    gd.SetColor((int)Colors.White.ToAndroid());

                    StateListDrawable sld = new StateListDrawable();
                    sld.AddState(new int[] { Android.Resource.Attribute.StateFocused }, gd);
                    view.Background = sld;

                    // The adapter is created only here, after the view exists, so Refresh, Search,
                    // Where and the indexer throw until this has run.
                    SetSql(((SqliteBrowseActivity<R>)Activity).getSql);

                    // When the activity was started for a result, the Where stored by
                    // SqliteIdEditor.ShowChoice limits the rows that can be picked. It is cleared
                    // after one use so it does not apply to a later pick screen.
                    if(Activity.CallingActivity!=null)
                    {
                        if(Tools.LastSqliteIdEditorWhere != null)
                        {
                            pickWhere = (Func<R, bool>)Tools.LastSqliteIdEditorWhere;
                            Tools.LastSqliteIdEditorWhere = null;
                        }
                        Where = pickWhere;
                    }
                }
                catch(Exception error)
                {
                    Messaging.ShowError(error);
                }
            }


            /// <summary>
            /// Gets view of listview and draw it
            /// </summary>
            /// <param name="position">Row</param>
            /// <param name="view">View</param>
            /// <param name="parent">Parent</param>
            /// <returns>View with rows</returns>
            protected override View GetListItemView(int position, View view, ViewGroup parent)
            {
                return ((SqliteBrowseActivity<R>)Activity).GetListItemView(position, view, parent);
            }


            protected override void DoItemClick(int position)
            {
                // In pick mode a click returns the row Id under "Id" with Result.Ok and closes the
                // activity, and the activity's own DoItemClick is skipped.
                if (Activity.CallingActivity != null)
                {
                    Intent intent = new Intent();
                    R row = this[position];
                    intent.PutExtra("Id", row.Id);
                    Activity.SetResult(Result.Ok, intent);
                    Activity.Finish();
                }
                else if(Activity is IItemClick)
                    (Activity as IItemClick).DoItemClick(position);
            }


            protected override void DoItemLongClick(int position)
            {
                if (Activity is IItemLongClick)
                    (Activity as IItemLongClick).DoItemLongClick(position);
            }
        }
    }
}
