using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Optimum.Library
{
    /// <summary>
    /// Activity for editing a row from sqlite with form
    /// </summary>
    /// <typeparam name="RowType">Row type</typeparam>
    abstract class SubtableEditActivity<RowType> : PageActivity, ISave where RowType : class, ISqliteRow, new()
    {

        /// <summary>
        /// Row before edit
        /// </summary>
        protected RowType Row
        {
            get;
            private set;
        }

        /// <summary>
        /// Edit form mode
        /// </summary>
        protected EditFormMode Mode
        {
            get;
            private set;
        }

        public SubtableEditActivity()
            : base(false)
        {
        }

        /// <summary>
        /// Get information about the editing
        /// </summary>
        /// <param name="title">Page title</param>
        /// <param name="row">Row for edit</param>
        /// <param name="mode">Edit mode</param>
        protected abstract void GetData(out string title, out RowType row, out EditFormMode mode);

        /// <summary>
        /// Gets updated row from view
        /// </summary>
        /// <returns>Updated row</returns>
        protected abstract RowType GetRow2Save();

        /// <summary>
        /// Append editing form to content activity when page opens
        /// </summary>
        protected override void OnResume()
        {
            bool resumed = false;
            try
            {
                string title;
                RowType row;
                EditFormMode mode;

                // GetData runs on every resume, so Row and Mode are refreshed each time the page
                // comes back.
                GetData(out title, out row, out mode);

                if (!Tools.HasValue(title))
                    throw new ArgumentNullException("title");
                // InsertNew needs a null row, and any other mode needs a row; a broken rule is
                // shown as an error, and the page still runs base.OnResume.
                if (mode == EditFormMode.InsertNew && row != null)
                    throw new ArgumentException("mode == EditFormMode.InsertNew && row != null");
                if (mode != EditFormMode.InsertNew && row == null)
                    throw new ArgumentException("mode != EditFormMode.InsertNew && row == null");

                Row = row;
                Mode = mode;

                resumed = true;
                base.OnResume();
                CustomTitle(title);
            }
            catch (Exception error)
            {
                if (!resumed)
                    base.OnResume();
                Messaging.ShowError(error);
            }
        }

        /// <summary>
        /// Saving data to sqlite
        /// </summary>
        protected override void ProcessSave()
        {
            // The base save runs first. If it throws, nothing in sqlite has changed.
            base.ProcessSave();
            RowType newRow = GetRow2Save();

            // The old row is removed first, so keeping the same Id while editing does not count as
            // a duplicate.
            if (Mode == EditFormMode.Edit)
                Settings.Sqlite.Delete(Row);

            if (Settings.Sqlite.Table<RowType>().AsEnumerable().Where(x => x.Id == newRow.Id).FirstOrDefault() != null)
            {
                // The old row is put back before the throw. A rejected edit then leaves the table
                // as it was, and it fails only when the new Id belongs to another row.
                if (Mode == EditFormMode.Edit)
                    Settings.Sqlite.Insert(Row);

                throw new ArgumentException(Resx.Optimum.Library.SubtableEditActivity.mRecord_already_exists);
            }

            // This is reached only when no row has newRow.Id, so the table never holds duplicate
            // ids.
            Settings.Sqlite.Insert(newRow);

            SetResult(Result.Ok);
            Finish();
        }
    }
}
