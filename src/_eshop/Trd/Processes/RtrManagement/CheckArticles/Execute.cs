/*
 * Adds a store selector to the return-check execution page, next to the order-process field
 * inserted by the general return task. The selector is defaulted to the default store. On save,
 * the task id, chosen store and Pay parameter go to the check procedure, in the same transaction
 * as the base save SQL.
 */
using System.Collections.Generic;
using Android.Content.PM;
using Android.App;
using Optimum.Library;
using Optimum.Trd;
using _eshop.Trd.Processes.RtrManagement.General;
using static Optimum.Library.Tools;
using static Optimum.Trd.Module;

namespace _eshop.Trd.Processes.RtrManagement.CheckArticles
{
    #region Attributes

    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]

    #endregion

    internal class Execute : General.Execute
    {
        #region Private

        protected override List<Page> CreatePages()
        {
            List<Page> Result = base.CreatePages();

            // Index 1 places the store entry after the order-process entry that the general task
            // inserts at index 0.
            executionPage.InsertFragment(1, new Entry(storeId));

            return Result;
        }

        protected override void SetData()
        {
            base.SetData();

            // Set after base.SetData, so the default store replaces whatever value the editor
            // held.
            storeId.Value = GetDefaultStoreId();
        }

        /// <summary>
        /// Parameters are passed by position: task id, then store id, then Pay as a SQL literal.
        /// </summary>
        protected override string SqlSave() =>
            Tools.Arguments(
                @"
begin try
	begin transaction

	{0}

	execute spRtrManagement_CheckArticles_Execute {1}, {2}, {3}

	commit transaction
end try
begin catch
	execute spErrHandler
end catch
				",
                base.SqlSave(),
				id.SqlValue,
                storeId.SqlValue,
				Tools.ToSql(Pay)
            );

        #endregion

        #region Parameters

        [TaskParameter]
        protected string Pay { get; set; }

        #endregion

        #region Controls

        /// <summary>
        /// Created with the instance, so it exists before CreatePages inserts it.
        /// </summary>
        protected Optimum.Trd.StoreId.Editor storeId = new Optimum.Trd.StoreId.Editor(R.storeId);

        #endregion
    }
}
