/*
 * Page host for an insert or edit form. The intent carries the record Id and an EditFormMode, and
 * every mode except Insert loads the record. Editors get defaults only in Insert mode, and saving
 * runs the subclass's insert or update SQL, then returns Ok and closes.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Optimum.Library
{
    internal abstract class EditActivity : PageActivity
    {
        #region data

        public const string IdExtra = "Id";
        public const string EditMode = "EditMode";

        #endregion

        #region properties

        public int Id => Intent.GetIntExtra(IdExtra, 0);

        /// <summary>
        /// A missing EditMode extra means Insert.
        /// </summary>
        public EditFormMode Mode => (EditFormMode)Intent.GetIntExtra(EditMode, (int)EditFormMode.Insert);

        #endregion

        #region construction

        public EditActivity() : base(false) { }

        #endregion

        #region methods

        protected abstract void SetData(int id);

        protected abstract string SqlInsert();

        protected abstract string SqlUpdate();

        protected override void SetData()
        {
            // Every mode other than plain Insert, including InsertCopy, loads the record by Id.
            if (Mode != EditFormMode.Insert)
                SetData(Id);
        }

        public override void AddEditor(EditorFragment editor)
        {
            base.AddEditor(editor);

            // Defaults are applied only for plain Insert, so InsertCopy does not receive them.
            if (Mode == EditFormMode.Insert && editor is IDefault ed)
                ed.SetDefault();
        }

        protected override void ProcessSave()
        {
            base.ProcessSave();

            // InsertCopy is saved as a new row through SqlInsert; every other mode except Insert
            // uses SqlUpdate.
            if (Mode == EditFormMode.Insert || Mode == EditFormMode.InsertCopy)
                Settings.Server.Execute(SqlInsert());
            else
                Settings.Server.Execute(SqlUpdate());
        }

        protected override void ProcessLongSaveSuccess()
        {
            base.ProcessLongSaveSuccess();

            var data = new Intent();

            // The result carries no extras, so the caller learns only that the save succeeded.
            SetResult(Result.Ok, data);
            Finish();
        }

        #endregion
    }
}
