/*
 * Order-management task screen that, on load, writes a note into the first route naming the option
 * stored for the process. On save it runs the base save SQL and a stored procedure in one
 * transaction. The article list is hidden.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;

namespace _eshop.Trd.Processes.OrdManagement.CallCustomer
{
	[Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]

	class Execute : _eshop.Trd.Processes.OrdManagement.General.Execute
	{
		[TaskParameter]
		protected bool OpenDeliveryNote { get; set; }

		[TaskParameter]
		protected bool AttachDeliveryNote { get; set; }

		[TaskParameter("")]
		protected string SaveDeliveryNote { get; set; }

		protected override void SetData()
		{
			base.SetData();

			// The stored value is used directly as an index into the three-entry Options array, so
			// it must lie between 0 and 2.
			int val = Tools.ToInt(Optimum.Library.Tools.GetDataCell(Optimum.Library.Tools.Arguments("select PmnMethod from OrdManagements where ProcessId = {0}", processId.Value.Id.ToSql()), Optimum.Settings.Server)).Value;

			routes[0].Notes.Value = Tools.Arguments(R.Pick_up_0, _eshop.Trd.PmnMethod.Editor.Options[val]);
		}

		protected override string SqlSave()
        {
			return Tools.Arguments(
				@"
				begin try
					begin transaction

					{0}

					execute spOrdManagement_CallCustomer_Execute {1}

					commit transaction
				end try
				begin catch
					execute spErrHandler
				end catch
				",
				base.SqlSave(),
				id.SqlValue
				);
		}

		protected override bool ShowArticles => false;
	}
}
