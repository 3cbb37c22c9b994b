/*
 * Shows a delivery note naming the order's carrier code on the first route. On save, it runs the
 * base save SQL and then the shipping procedure in one transaction, and it inherits customer
 * messaging.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Wrk.Tasks;
using static Optimum.Settings;
using static Optimum.Library.Tools;

namespace _eshop.Trd.Processes.OrdManagement.ShipArticles
{
    #region Attributes

    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]

    #endregion

    internal class Execute : _eshop.Trd.Processes.OrdManagement.General.Execute
    {
        #region Private

        protected override void SetData()
        {
			base.SetData();

            object CrrCode = Tools.GetDataCell(
                Tools.Arguments(@"select CrrCode from OrdManagements where ProcessId = {0}", Tools.ToSql(processId.Value.Id)), Optimum.Settings.Server
            );

            // Assumes at least one route exists. A null CrrCode is passed to the text as is.
            routes[0].Notes.Value = Tools.Arguments(R.Deliver_articles_0, CrrCode);
        }

        /// <summary>
        /// The base save SQL runs before spOrdManagement_ShipArticles_Execute inside the same
        /// transaction.
        /// </summary>
        protected override string SqlSave() =>
            Tools.Arguments(
                @"
begin try
	begin transaction

	{0}

	execute spOrdManagement_ShipArticles_Execute {1}

	commit transaction
end try
begin catch
	execute spErrHandler
end catch
				",
				base.SqlSave(),
				id.SqlValue
            );

        protected override bool ShowArticles => false;

        #endregion
    }
}
