/*
 * Reserves order articles and completes the task only when every article is reserved. The save SQL
 * runs the reservation procedure and, in the same transaction, runs the base save only if the
 * procedure reports completion. Inherited messaging calls the overridden send methods, which skip
 * sending unless the task's Executed flag is set. ProcessSave then throws when the flag is still
 * unset.
 */
using System;
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Wrk.Tasks;
using static Optimum.Settings;
using static Optimum.Library.Tools;

namespace _eshop.Trd.Processes.OrdManagement.ReserveArticles
{
    #region Attributes

    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]

    #endregion

    internal class Execute : _eshop.Trd.Processes.OrdManagement.General.Execute
    {
        #region Private

        protected override void ProcessSave()
        {
            base.ProcessSave();

            // This check runs after the transaction has committed, so any reservations already
            // made are kept even though the user gets an error.
            if (!Executed)
                throw new Exception(R.mTask_has_not_been_complete_because_not_all_order_articles_have_been_reserved);
        }

        // The customer is told of the order only once every article is reserved.
        protected override void SendSmsMessage() { if (Executed) base.SendSmsMessage(); }

        protected override void SendEMailMessage() { if (Executed) base.SendEMailMessage(); }

        /// <summary>
        /// Re-queried on every read, so ProcessSave and each send method each hit the database
        /// separately.
        /// </summary>
        private bool Executed => Tools.ToBool(Tools.GetDataCell(
            Tools.Arguments(@"select Executed from Tasks where Id = {0}", id.SqlValue), Optimum.Settings.Server
        )).Value;

        protected override string SqlSave() =>
            Tools.Arguments(
                @"
begin try
	declare @Complete dtBoolean

	begin transaction

	execute spOrdManagement_ReserveArticles_Execute {1}, @Complete output

	if @Complete = 1
		{0}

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

        #region Parameters

        [TaskParameter]
        protected bool OpenDeliveryNote { get; set; }
        [TaskParameter]
        protected bool AttachDeliveryNote { get; set; }
        [TaskParameter("")]
        protected string SaveDeliveryNote { get; set; }

        #endregion
    }
}
