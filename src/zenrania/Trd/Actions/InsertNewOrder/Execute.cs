/*
 * Opens a new-order form that can be prefilled from a URL argument and saves it in one server
 * batch. SetData reads customer, store and employee ids from the argument, locks the prefilled
 * fields, and takes department and project from the employee. ProcessSave turns the article rows
 * kept in local SQLite into inserts for a temporary table and runs them with the order creation
 * procedures; on success the activity restarts in a new instance.
 */
using Android.App;
using Android.Content.PM;
using System.Data;
using System.Linq;

namespace zenrania.Trd.Actions.InsertNewOrder
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Optimum.Library.Managements.LocalizationManager.LOCALIZATION_ACTIVITY_CYCLE)]
	internal class Execute : Optimum.Trd.Actions.InsertNewOrder.Execute
	{
		protected override void SetData()
		{
			base.SetData();
			// The format is company_store_employee, e.g. "15_3_42" gives csId 15, whId 3, empId
			// 42; fewer than three parts skip all prefill, and a part that fails to parse becomes
			// 0.
			string[] arg = (Optimum.Settings.UrlArgument ?? "").Split('_');
			if (arg.Length > 2)
			{
				int csId;
				int.TryParse(arg[0], out csId);
				int whId;
				int.TryParse(arg[1], out whId);
				int empId;
				int.TryParse(arg[2], out empId);
				DataRow empDr = Optimum.Library.Tools.GetDataRow(Optimum.Library.Tools.Arguments(@"
					select DepartmentId, ProjectId
					from Employees 
					where Id = {0}
				", Optimum.Library.Tools.ToSql(empId)), Optimum.Settings.Server);
				general.cstCompanyId.Value = csId;
				general.cstCompanyId.Enabled = false;
				// The contact person is locked without a value being set here.
				general.cntPersonId.Enabled = false;
				// Without an employee row, project and department stay editable.
				if (empDr != null)
				{
					general.projectId.Value = Optimum.Library.Tools.ToInt(empDr["ProjectId"]);
					general.projectId.Enabled = false;
					general.departmentId.Value = Optimum.Library.Tools.ToInt(empDr["DepartmentId"]);
					general.departmentId.Enabled = false;
				}
				general.storeId.Value = whId;
				general.storeId.Enabled = false;
				general.active.Value = true;
				general.active.Enabled = false;
			}
		}

		protected override void ProcessSave()
		{
			int rspEmpId = 0;
			string ins = "";
			// Only the employee part is used here; 0 is sent as null so the batch falls back to
			// spGetDflEmployee.
			string[] arg = (Optimum.Settings.UrlArgument ?? "").Split('_');
			if (arg.Length > 2)
				int.TryParse(arg[2], out rspEmpId);
			foreach (Trd_Actions_InsertNewOrder_Execute_Articles_Row dr in Optimum.Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().AsEnumerable())
			{
				// Each local row becomes one insert flagged as inserted, with _ArticleId equal to
				// ArticleId; the unique (ArticleId, Deleted) key allows each article only once per
				// order.
				ins += Optimum.Library.Tools.Arguments(@"
						insert into #OrdArticles (ArticleId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, DlvDate, Notes, _ArticleId, Inserted, Updated, Deleted)
						values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, 1, 0, 0)
					", Optimum.Library.Tools.ToSql(dr.Id), Optimum.Library.Tools.ToSql(dr.Quantity), Optimum.Library.Tools.ToSql(dr.UntPrice), Optimum.Library.Tools.ToSql(dr.Discount), Optimum.Library.Tools.ToSql(dr.VatTariff), Optimum.Library.Tools.ToSql(dr.ExtPrice), Optimum.Library.Tools.ToSql(dr.DlvDate), Optimum.Library.Tools.ToSql(dr.Notes), Optimum.Library.Tools.ToSql(dr.Id));
			}
			// The batch drops and recreates #OrdArticles, and the inserts placed at {9} run after
			// that creation and after spNewOrderNo, just before spOrdersIns; any error inside the
			// try block goes to spErrHandler.
			Optimum.Library.Tools.Execute(Optimum.Library.Tools.Arguments(@"
				begin try
					declare @Date dtDate, @No dtDocumentNo, @CstCompanyId dtCompanyId, @CntPersonId dtCntPersonId, @Reference dtSmlNotes, @Notes dtNotes, @RspEmployeeId dtEmployeeId, 
						@DepartmentId dtDepartmentId, @ProjectId dtProjectId, @StoreId dtStoreId, @Active dtBoolean

					if object_id('tempdb..#OrdArticles') is not null
						drop table #OrdArticles

					create table #OrdArticles
					(
						ArticleId dtArticleId not null,
						Quantity dtQuantity not null,
						UntPrice dtSlsUntPrice not null,
						Discount dtDiscount not null,
						VatTariff dtVatTariff not null,
						ExtPrice dtAmount not null,
						DlvDate dtDate not null,
						Notes dtNotes,
						_ArticleId dtArticleId not null,
						Inserted dtBoolean not null,
						Updated dtBoolean not null,
						Deleted dtBoolean not null,
						unique (ArticleId, Deleted),
						unique (_ArticleId, Inserted)
					)

					select @CstCompanyId = {0}, @CntPersonId = {1}, @Reference = {2}, @Notes = {3}, @DepartmentId = {4}, @ProjectId = {5}, @StoreId = {6}, @Active = {7}, @Date = getdate(), @RspEmployeeId = {8}

					execute spNewOrderNo @CstCompanyId, 0, @No output

					if @RspEmployeeId is null
						execute spGetDflEmployee @RspEmployeeId output

					{9}

					execute spOrdersIns @Date, @No, @CstCompanyId, @CntPersonId, @Reference, @Notes, @RspEmployeeId, @DepartmentId, @ProjectId, @StoreId, @Active, null
				end try
				begin catch
					execute spErrHandler
				end catch
			", general.cstCompanyId.SqlValue, general.cntPersonId.SqlValue, general.reference.SqlValue, general.notes.SqlValue, general.departmentId.SqlValue, general.projectId.SqlValue, general.storeId.SqlValue, general.active.SqlValue, rspEmpId == 0 ? "null" : Optimum.Library.Tools.ToSql(rspEmpId), ins), Optimum.Settings.Server);
		}

		protected override void ProcessLongSaveSuccess()
		{
			Optimum.Library.Messaging.ShowToast(Optimum.Trd.Actions.InsertNewOrder.R.mOrder_saved_successfully);
			// Starts a new instance of this activity and finishes the current one, so the next
			// order begins on a new form.
			StartActivity(new Android.Content.Intent(this, typeof(Execute)));
			Finish();
		}
	}
}
