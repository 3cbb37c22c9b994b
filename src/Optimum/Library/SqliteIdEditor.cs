using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Linq;

namespace Optimum.Library
{
    /// <summary>
    /// Custom id editor with 1 sqlite table
    /// </summary>
    /// <typeparam name="B">Table from</typeparam>
    /// <typeparam name="D">Table from detail activity</typeparam>
    /// <typeparam name="R">Table from sqlite</typeparam>
    abstract class SqliteIdEditor<B, D, R> : IdEditor<B, D>
        where B : IBrowse
        where D : DetailActivity
        where R : class, ISqliteRow, new()
    {
        Func<R, bool> _where;

        public SqliteIdEditor(string label) : base(label)
        {
        }

        /// <summary>
        /// Convert id to nullable object
        /// </summary>
        /// <returns>Object</returns>
        protected override IdValue ParseId(int? id)
        {
            // Returns null when there is no id, when no row has that id, or when the row fails
            // Where.
            if (id.HasValue)
            {
                R o;

                // Find uses the primary key; with a Where the whole table is read and filtered in
                // memory.
                if (Where == null)
                    o = Settings.Sqlite.Find<R>(id.Value);
                else
                    o = Settings.Sqlite.Table<R>().AsEnumerable().FirstOrDefault(x => x.Id == id.Value && Where(x));

                if (o != null)
                    return IdValue.Create(o.Id, o.Name);
                else
                    return null;
            }
            else
                return null;
        }



        /// <summary>
        /// Poziva se kada treba popunit datu tabelu i kad krene choice aktivitija 
        /// da bi mogao provjerit nad tom aktivitijom Where (find column)
        /// </summary>
        public override void ShowChoice()
        {
            // The Where is handed to the pick activity through a shared static because an Intent
            // cannot carry a delegate; the browse fragment reads it and clears it.
            Tools.LastSqliteIdEditorWhere = Where;
            base.ShowChoice();
        }
        /// <summary>
        /// Dodatni Where nad tabelom
        /// </summary>
        public Func<R, bool> Where
        {
            get
            {
                return _where;
            }
            set
            {
                _where = value;
                // Assigning Value to itself makes the editor check the current value again against
                // the new Where.
                Value = Value;
            }
        }
    }
}
