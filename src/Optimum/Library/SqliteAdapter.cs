using Android.Content;
using Android.Widget;
using System.Collections.Generic;
using System;
using System.Linq;
using Android.App;

namespace Optimum.Library
{
    /// <summary>
    /// Base class for odapters for my sqlite listview
    /// </summary>
    /// <typeparam name="T">Table type linq</typeparam>
    abstract class SqliteAdapter<T> : BaseAdapter<T> where T : class, ISqliteRow, new()
    {
        /// <summary>
        /// list is the rows on display and fullList is the whole cached table; with no filter and
        /// no Where, list is the same instance as fullList.
        /// </summary>
        List<T> list;
        List<T> fullList;
        string _filterText;
        Func<T, bool> _where;

        Activity activity;
        Func<string> getSql;


        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="activity">Activity</param>
        /// <param name="getSql">Function with sql of view</param>
        public SqliteAdapter(Activity activity, Func<string> getSql)
        {
            // The constructor runs Refresh(false), so both arguments must already be stored before
            // it.
            this.activity = activity ?? throw new ArgumentNullException("activity");
            this.getSql = getSql ?? throw new ArgumentNullException("getSql");

            Refresh(false);
        }

        /// <summary>
        /// Get ID from position
        /// </summary>
        /// <param name="position">Posicija</param>
        /// <returns>Pozicija kao ID</returns>
        public override long GetItemId(int position)
        {
            // The id is only the position in the filtered list, so it changes whenever the filter
            // or Where changes and is not the row Id.
            return position;
        }



        /// <summary>
        /// Re-get data from query
        /// </summary>
        public void Refresh()
        {
            Refresh(true);
        }

        public void Refresh(bool refreshCache)
        {
            // The cache is rebuilt if the table is missing even when refreshCache is false, so the
            // first open of a screen fills it from getSql().
            bool tableExists = Settings.Sqlite.ExecuteScalar<int>("select count(*) from sqlite_master where type = 'table' and name = ?", Settings.Sqlite.GetMapping<T>().TableName) == 1;

            if (refreshCache || !tableExists)
                Settings.RefreshCache<T>(getSql());

            // Rows are sorted by Name in memory, so every refresh reads the whole table.
            fullList = Settings.Sqlite.Table<T>().AsEnumerable().OrderBy(x => x.Name).ToList();
            // Refresh can run on a pull-to-refresh worker thread, so the shown list is swapped and
            // the view notified only on the UI thread.
            activity.RunOnUiThread(delegate
            {
                SetList();
                NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Set displayed rows list
        /// </summary>
        void SetList()
        {
            // Filter text and Where are combined with AND; an empty filter text counts as no
            // filter.
            if (Tools.HasValue(FilterText) && Where != null)
                list = fullList.Where(x => x.MatchFilter(FilterText) && Where(x)).ToList();
            else if (Tools.HasValue(FilterText) && Where == null)
                list = fullList.Where(x => x.MatchFilter(FilterText)).ToList();
            else if (!Tools.HasValue(FilterText) && Where != null)
                list = fullList.Where(x => Where(x)).ToList();
            else
                list = fullList;
        }

        /// <summary>
        /// Filter text
        /// </summary>
        public string FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                // Setting the filter text refilters fullList at once, so it must be set on the UI
                // thread.
                _filterText = value;
                SetList();
                this.NotifyDataSetChanged();
            }
        }




        /// <summary>
        /// Dodatan Where nad tabelom
        /// </summary>
        public Func<T, bool> Where
        {
            get
            {
                return _where;
            }
            set
            {
                // Setting Where refilters at once, so it must be set on the UI thread; null means
                // no extra condition.
                _where = value;
                SetList();
                this.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Indeksirani pristup
        /// </summary>
        public override T this[int position]
        {
            get
            {
                // The position refers to the filtered list, not fullList.
                return list[position];
            }
        }

        /// <summary>
        /// Trenutna lista objekata
        /// </summary>
        public List<T> GetList
        {
            get
            {
                // This returns the live list instance, which may also be fullList, so callers
                // should not change it.
                return list;
            }
        }

        /// <summary>
        /// Koliko ima elemenata
        /// </summary>
        public override int Count
        {
            get
            {
                return list.Count;
            }
        }
    }
}
