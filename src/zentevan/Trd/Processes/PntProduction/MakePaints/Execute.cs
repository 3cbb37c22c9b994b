/*
 * Task screen that adds four editors to the top of the base execution page: receipt store and
 * type, and expense store and type. On save it passes their values to a stored procedure. The
 * procedure runs after the base save SQL inside one transaction, and errors go to spErrHandler.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Trd;
using System.Collections.Generic;

namespace zentevan.Trd.Processes.PntProduction.MakePaints
{
	[Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]

	class Execute : Optimum.Trd.Processes.Contacts.Do.Execute
	{
		private Optimum.Trd.StoreId.Editor stcRcpStoreId = new Optimum.Trd.StoreId.Editor("Pajamavimo sandėlys");
		private Optimum.Trd.StcRcpTypeId.Editor stcRcpTypeId = new Optimum.Trd.StcRcpTypeId.Editor("Sandėlio pajamų tipas");
		private Optimum.Trd.StoreId.Editor stcExpStoreId = new Optimum.Trd.StoreId.Editor("Išlaidavimo sandėlys");
		private Optimum.Trd.StcExpTypeId.Editor stcExpTypeId = new Optimum.Trd.StcExpTypeId.Editor("Sandėlio išlaidų tipas");

		protected override List<Optimum.Library.Page> CreatePages()
		{
			List<Optimum.Library.Page> pages = base.CreatePages();

			// Fixed indexes 0 to 3 place the four editors above the base fragments, in declaration
			// order.
			executionPage.InsertFragment(0, new Optimum.Library.Entry(stcRcpStoreId));
			executionPage.InsertFragment(1, new Optimum.Library.Entry(stcRcpTypeId));
			executionPage.InsertFragment(2, new Optimum.Library.Entry(stcExpStoreId));
			executionPage.InsertFragment(3, new Optimum.Library.Entry(stcExpTypeId));

			return pages;
		}

		protected override string SqlSave()
		{
			// Argument order must match the procedure: task id, then receipt store and type, then
			// expense store and type.
			return
				Tools.Arguments(
					@"
					begin try
						begin transaction

						{0}

						execute spPntProduction_MakePaints_Execute {1}, {2}, {3}, {4}, {5}

						commit transaction
					end try
					begin catch
						execute spErrHandler
					end catch
				",
				base.SqlSave(),
				id.SqlValue,
				stcRcpStoreId.SqlValue,
				stcRcpTypeId.SqlValue,
				stcExpStoreId.SqlValue,
				stcExpTypeId.SqlValue);
		}
	}
}
