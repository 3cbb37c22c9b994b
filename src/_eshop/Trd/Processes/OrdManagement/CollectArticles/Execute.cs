/*
 * Order-management task screen that cuts the outgoing routes down to one preselected route and
 * loads the articles to collect from the stock voucher linked to the order. The route depends on
 * the order's delivery method. A pick-up order leads to the CallCustomer task; any other method
 * leads to CallCarrier. Both task codes come from task parameters. Saving runs the base save and a
 * stored procedure in one transaction.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using System.Collections.Generic;
using System.Linq;

namespace _eshop.Trd.Processes.OrdManagement.CollectArticles
{
	[Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]

	class Execute : _eshop.Trd.Processes.OrdManagement.General.Execute
	{
		[TaskParameter]
		protected string CallCarrier { get; set; }

		[TaskParameter]
		protected string CallCustomer { get; set; }

		protected override List<Optimum.Wrk.Tasks.Execute.Route> CreateRoutes()
		{
			Optimum.Wrk.Tasks.Execute.Route route;
			List<Optimum.Wrk.Tasks.Execute.Route> routes = base.CreateRoutes();

			// Delivery is 0 only when the order's method equals the pick-up option. For example, a
			// pick-up order gives 0 and selects the CallCustomer route.
			string sql = Tools.Arguments(
				@"
				begin try
					declare @ProcessId dtProcessId = {0}, @PckUpDlvMethod dtDlvMethod = {1}

					select iif(DlvMethod = @PckUpDlvMethod, 0, 1) Delivery
					from OrdManagements
					where ProcessId = @ProcessId
				end try
				begin catch
					execute spErrHandler
				end catch
				",
				processId.Value.Id.ToSql(),
				((int)Trd.DlvMethod.Option.PickUp).ToSql()
				);

			System.Data.DataRow dataRow = Tools.GetDataRow(sql, Optimum.Settings.Server);

			// Without an order row for the process no route can be chosen, so loading fails here.
			if (dataRow == null) throw new RecordNotFoundException();

			if (dataRow["Delivery"].ToBool().Value)
				route = Optimum.Wrk.Tasks.Execute.GetRoute(routes, CallCarrier, Optimum.Wrk.Tasks.Execute.SearchBy.DestinationTaskCode);
			else
				route = Optimum.Wrk.Tasks.Execute.GetRoute(routes, CallCustomer, Optimum.Wrk.Tasks.Execute.SearchBy.DestinationTaskCode);

			// Only the chosen route is returned, already checked, so it is the single target
			// offered.
			route.Checked = true;
			return new List<Optimum.Wrk.Tasks.Execute.Route> { route };
		}

		protected override List<Optimum.Wrk.Tasks.CollectArticles.Execute.Article> CreateArticles()
		{
			// The left join keeps articles with no stock level in their source store; their
			// Location then becomes an empty string through DBNull's ToString.
			return
				Tools.GetDataTable(
					Tools.Arguments(
						@"
							select T3.ArticleId, T3.Quantity, T4.Location
							from Tasks T1
								join OrdManagements T2 on T2.ProcessId = T1.ProcessId
								join StcTrnVchArticles T3 on T3.StcTrnVoucherId = T2.RsrStcTrnVoucherId
								left join StcLevels T4 on T4.ArticleId = T3.ArticleId and T4.StoreId = T3.SrcStoreId
							where T1.Id = {0}
						",
						Intent.GetIntExtra(IdExtra, 0).ToSql()
						),
					Optimum.Settings.Server
					).Rows
					.Cast<System.Data.DataRow>()
					.Select(x => new Optimum.Wrk.Tasks.CollectArticles.Execute.Article(x["ArticleId"].ToInt().Value, x["Quantity"].ToDecimal().Value, x["Location"].ToString()))
					.ToList();
		}

		protected override string SqlSave()
        {
            return Tools.Arguments(
				@"
				begin try
					begin transaction

					{0}

					execute spOrdManagement_CollectArticles_Execute {1}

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
	}
}
