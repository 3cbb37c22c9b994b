/*
 * Picks the single next step of an order whose payment was received. A SQL decision selects either
 * the route to the ReserveArticles task or the route to the OrderWithDeliveryToCustomer task. That
 * route is returned checked, as the only entry of the list. Customer messaging is inherited from
 * the general order-management task.
 */
using System.Collections.Generic;
using Optimum.Library;
using Android.Content.PM;
using Android.App;
using Optimum.Wrk.Tasks;
using _eshop.Trd.Processes.OrdManagement.General;
using static Optimum.Settings;
using static Optimum.Library.Tools;

namespace _eshop.Trd.Processes.OrdManagement.ReceivePaymentOrder
{
    #region Attributes

    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]

    #endregion

    internal class Execute : _eshop.Trd.Processes.OrdManagement.General.Execute
    {
        #region Private

        protected override List<Route> CreateRoutes()
        {
            List<Route> Routes = base.CreateRoutes();

            // The batch returns 1 (reserve) when payment is COD or delivery is pickup. It also
            // returns 1 when any article's supplier company is missing or has no CrrStoreId, which
            // the left join turns into null, or when articles come from more than one supplier.
            // Otherwise it returns 2. For example, card payment, courier delivery and one supplier
            // with a carrier store give 2.
            string Sql = Tools.Arguments
            (
                 @"
begin try
	declare @ProcessId dtProcessId, @PmnMethod dtPmnMethod, @DlvMethod dtDlvMethod, @CodPmnMethod dtPmnMethod, @PckUpDlvMethod dtDlvMethod

	select @ProcessId = {0}, @CodPmnMethod = {1}, @PckUpDlvMethod = {2}

	select @PmnMethod = PmnMethod, @DlvMethod = DlvMethod
	from OrdManagements
	where ProcessId = @ProcessId

	if @PmnMethod = @CodPmnMethod or @DlvMethod = @PckUpDlvMethod
		select 1 -- prekių rezervavimas
	else if exists
		(
			select *
			from OrdMngArticles T1
				join Articles T2 on T2.Id = T1.ArticleId
				left join Companies T3 on T3.Id = T2.SplCompanyId
			where T1.ProcessId = @ProcessId
				and T3.CrrStoreId is null
		)
		select 1 -- prekių rezervavimas
	else if
		(
			select count(distinct T2.SplCompanyId)
			from OrdMngArticles T1
				join Articles T2 on T2.Id = T1.ArticleId
			where T1.ProcessId = @ProcessId
		) > 1
		select 1 -- prekių rezervavimas
	else
		select 2 -- pirkimo užakymas su pristatymu klientui
end try
begin catch
	execute spErrHandler
end catch
				",
				Tools.ToSql(processId.Value.Id),
				Tools.ToSql(Tools.ToInt(PmnMethod.Option.COD)),
				Tools.ToSql(Tools.ToInt(DlvMethod.Option.PickUp))
            );

            int Value = Tools.ToInt(Tools.GetDataCell(Sql, Optimum.Settings.Server)).Value;

            Route Route;

            // Any value other than 1 selects the delivery-to-customer route.
            if (Value == 1)
                Route = GetRoute(Routes, ReserveArticles, SearchBy.DestinationTaskCode);
            else
                Route = GetRoute(Routes, OrderWithDeliveryToCustomer, SearchBy.DestinationTaskCode);

            Route.Checked = true;

            // The returned list holds just the chosen route, already marked checked.
            return new List<Route> { Route };
        }

        protected override bool ShowArticles => false;

        #endregion

        #region Parameters

        [TaskParameter]
        protected string ReserveArticles { get; set; }
        [TaskParameter]
        protected string OrderWithDeliveryToCustomer { get; set; }

        #endregion
    }
}
