/*
 * Runs the article-receiving step of an article transfer on the collect-articles task screen.
 * CreateArticles loads the task's collected voucher lines from the server and keeps the order
 * number and customer mobile. Save only validates: ValidateSave compares ordered, collected and
 * locally scanned quantities per article, picks one of three routes, and writes that route into
 * #ExcTask_Routes. It then calls Save2 directly or after a warning, and Save2 runs the long save
 * built by SqlSave. On success, ProcessLongSaveSuccess may send an SMS to the customer.
 */
using Android.App;
using Android.Content.PM;
using Optimum;
using Optimum.Wrk;
using Optimum.Wrk.Tasks;
using Optimum.Wrk.Tasks.CollectArticles;
using Optimum.Library;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Library = Optimum.Library;

namespace vallato.Trd.Processes.ArtTransfer.ReceiveArticles
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	internal class Execute : Optimum.Wrk.Tasks.CollectArticles.Execute
	{
		/// <summary>
		/// These are looked up with SearchBy.RouteName, so they must match the route names stored
		/// on the server exactly.
		/// </summary>
		private const string MismatchesExistRouteName = "Yra neatitikim\u0173";
		private const string MismatchesNotExistRouteName = "Neatitikim\u0173 n\u0117ra, nebuvo kliento u\u017esakymo";
		private const string CustomerInvoiceRouteName = "Neatitikim\u0173 n\u0117ra, buvo kliento u\u017esakymas";

		/// <summary>
		/// Set by ValidateSave and read by ProcessLongSaveSuccess, so the SMS decision follows the
		/// most recent validation.
		/// </summary>
		private bool mismatchesExist;
		/// <summary>
		/// Taken from the first row of CreateArticles; left null when the task has no collected
		/// lines.
		/// </summary>
		private string orderNo;
		private string cstMobile;

		/// <summary>
		/// Each row repeats the transfer's order number and mobile, so any row can supply them.
		/// </summary>
		protected override List<Article> CreateArticles()
		{
			var rows = Library.Tools.GetDataTable(Library.Tools.Arguments(
					@"
					select T1.ArticleId, T1.Quantity, T4.No OrderNo, T2.CstMobile
					from StcTrnVchArticles T1
						join ArtTransfers T2 on T2.ClcStcTrnVoucherId = T1.StcTrnVoucherId
						join Tasks T3 on T3.ProcessId = T2.ProcessId
						left join Orders T4 on T4.Id = T2.OrderId
					where T3.Id = {0}
				", Library.Tools.ToSql(Intent.GetIntExtra(Execute.IdExtra, 0))), Settings.Server).Rows.OfType<DataRow>();

			if (rows.Any())
			{
				orderNo = rows.First()["OrderNo"].ToString();
				cstMobile = rows.First()["CstMobile"].ToString();
			}

			return
				(from x in rows
					select new Article(Library.Tools.ToInt(x["ArticleId"]).Value, Library.Tools.ToDecimal(x["Quantity"]).Value))
					.ToList();
		}

		/// <summary>
		/// Nothing is written here; the save happens through Save2 once validation passes or the
		/// user confirms the warning.
		/// </summary>
		public override void Save()
		{  
			ValidateSave();
		}

		protected override void ValidateSave()
		{
			Refresh();

            base.ValidateSave();

			// Ordered lines come from the order voucher, collected lines from the collect voucher,
			// and received lines from the local SQLite rows. Each list fills only its own quantity
			// column and leaves the other two at zero, so summing per group merges them.
			var ordered =
				(from DataRow x in Library.Tools.GetDataTable(Library.Tools.Arguments(
					@"
					select isnull(T4.Code + ' - ', '') + T4.FllName FllName, (select BarCode from ArtBarCodes where ArticleId = T1.ArticleId and Main = 1) BarCode, T1.Quantity, T2.CstFllName, T2.CstMobile
					from StcTrnVchArticles T1
						join ArtTransfers T2 on T2.OrdStcTrnVoucherId = T1.StcTrnVoucherId
						join Tasks T3 on T3.ProcessId = T2.ProcessId
						join Articles T4 on T4.Id = T1.ArticleId
					where T3.Id = {0}
				", Library.Tools.ToSql(Intent.GetIntExtra(Execute.IdExtra, 0))), Settings.Server).Rows
				select new ArticleQuantities()
				{
					ArtFllName = x["FllName"].ToString(),
					BarCode = x["BarCode"].ToString(),
					OrdQuantity = Library.Tools.ToDecimal(x["Quantity"]).Value,
					ClcQuantity = 0,
					RcvQuantity = 0
				}).ToList();

			var collected =
				(from DataRow x in Library.Tools.GetDataTable(Library.Tools.Arguments(
					@"
					select isnull(T4.Code + ' - ', '') + T4.FllName FllName, (select BarCode from ArtBarCodes where ArticleId = T1.ArticleId and Main = 1) BarCode, T1.Quantity
					from StcTrnVchArticles T1
						join ArtTransfers T2 on T2.ClcStcTrnVoucherId = T1.StcTrnVoucherId
						join Tasks T3 on T3.ProcessId = T2.ProcessId
						join Articles T4 on T4.Id = T1.ArticleId
					where T3.Id = {0}
				", Library.Tools.ToSql(Intent.GetIntExtra(Execute.IdExtra, 0))), Settings.Server).Rows
				select new ArticleQuantities()
				{
					ArtFllName = x["FllName"].ToString(),
					BarCode = x["BarCode"].ToString(),
					OrdQuantity = 0,
					ClcQuantity = Library.Tools.ToDecimal(x["Quantity"]).Value,
					RcvQuantity = 0
				}).ToList();

			var received = new List<ArticleQuantities>();
			var table = Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable();
			foreach (var item in table)
			{
				received.Add(new ArticleQuantities()
				{
					ArtFllName = item.FllName,
					BarCode = item.BarCode,
					OrdQuantity = 0,
					ClcQuantity = 0,
					RcvQuantity = item.ClcQuantity
				});
			}

			// ArticleQuantities has no Equals override, so Union compares by reference and drops
			// nothing. Example: ordered 5, collected 5, received 4 for one name and barcode give
			// one group 5/5/4. The query is deferred and re-evaluated each time grouped is used.
			var grouped =
				from x in ordered.Union(collected).Union(received)
				group x by new { x.ArtFllName, x.BarCode } into g
				select new { g.Key.ArtFllName, g.Key.BarCode, OrdQuantity = g.Sum(x => x.OrdQuantity), ClcQuantity = g.Sum(x => x.ClcQuantity), RcvQuantity = g.Sum(x => x.RcvQuantity) };

			// A group with no article name stops validation, and the exception message carries
			// that group's barcode.
			var nonExistingArticle = grouped.FirstOrDefault(x => !Library.Tools.HasValue(x.ArtFllName));
			if (nonExistingArticle != null)
				throw new Exception(Library.Tools.Arguments("Prekės, kurios brūkšninis kodas {0}, duomenų bazėje nėra.", nonExistingArticle.BarCode));

			// && binds tighter than ||, so this is true unless all three quantities are equal.
			// Example: 5/4/5 fails the first part, since ordered equals received, but collected
			// differs from received, so it counts as a mismatch.
			mismatchesExist = grouped.Where(x => x.OrdQuantity != x.ClcQuantity && x.OrdQuantity != x.RcvQuantity || x.ClcQuantity != x.RcvQuantity).Any();

			Route route;
			// Any mismatch wins. Otherwise, a transfer linked to an order takes the
			// customer-invoice route, and one without an order takes the no-order route.
			if (mismatchesExist)
				route = GetRoute(MismatchesExistRouteName, SearchBy.RouteName);
			else if (Library.Tools.ToInt(Library.Tools.GetDataCell(Library.Tools.Arguments(
				@"
						select T1.OrderId
						from ArtTransfers T1
							join Tasks T2 on T2.ProcessId = T1.ProcessId
						where T2.Id = {0}
					", Library.Tools.ToSql(Intent.GetIntExtra(Execute.IdExtra, 0))), Settings.Server)).HasValue)
				route = GetRoute(CustomerInvoiceRouteName, SearchBy.RouteName);
			else
				route = GetRoute(MismatchesNotExistRouteName, SearchBy.RouteName);

			// Clears the table first, so only the route chosen by this validation remains, as a
			// single row.
			Library.Tools.Execute(Library.Tools.Arguments(
				@"
				delete #ExcTask_Routes

				insert into #ExcTask_Routes (PrcTaskId, DlnDtTime, SchDtTime, SchDuration, EmployeeId, Notes)
				values ({0}, {1}, null, null, {2}, {3})
			", Library.Tools.ToSql(route.DstPrcTaskId.Value.Id), route.DlnDtTime.SqlValue, route.EmployeeId.SqlValue, route.Notes.SqlValue),
				Settings.Server);

			// Only collected-versus-received differences raise the warning. A difference in
			// ordered quantity alone changes the route but skips the prompt.
			if (grouped.Any(x => x.RcvQuantity != x.ClcQuantity))
				Library.Messaging.ShowWarningQuestion(R.mArticles_list_have_inaccuracy, this, Save2);
			else
				Save2();
		}

		/// <summary>
		/// Public so it can serve as the warning's confirmation callback; save errors are shown to
		/// the user instead of propagating.
		/// </summary>
		public void Save2()
		{
			try
			{
				ProcessLongSave();
			}
			catch (Exception ex)
			{
				Library.Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// One instance per source row; at most one of the three quantities is nonzero.
		/// </summary>
		private class ArticleQuantities
		{
			public string ArtFllName;
			public string BarCode;
			public decimal OrdQuantity;
			public decimal ClcQuantity;
			public decimal RcvQuantity;
		}

		/// <summary>
		/// The SMS needs no mismatch plus an order number, a mobile and a template.
		/// spArtTransfer_SendSms runs only after Send returns.
		/// </summary>
		protected override void ProcessLongSaveSuccess()
		{
			if (!mismatchesExist && Library.Tools.HasValue(orderNo) && Library.Tools.HasValue(cstMobile) && Library.Tools.HasValue(SmsMessageTemplate))
			{
				new Optimum.Scr.SmsMessage(cstMobile, ReplaceTemplate(SmsMessageTemplate)).Send();
				Library.Tools.Execute(Library.Tools.Arguments("spArtTransfer_SendSms {0}", Library.Tools.ToSql(processId.Value.Id)), Settings.Server);
			}

			base.ProcessLongSaveSuccess();
		}

		/// <summary>
		/// Suggested employees are always filled for the customer-invoice route's destination task,
		/// whatever route validation chose.
		/// </summary>
		protected override string SqlSave()
		{
			string
				sqlSuggestedEmployeesTable = SqlFillSuggestedEmployeesTable(processId.Value.Id, GetRoute(CustomerInvoiceRouteName, SearchBy.RouteName).DstPrcTaskId.Value.Id);

			// The batch loads the current login's barcodes from SqlArticles and keeps only
			// barcodes whose total is nonzero. It turns positive totals into per-article rows in a
			// temp table, which is created once per connection and emptied on reuse. Inside one
			// transaction it then runs the stored procedure followed by the base save SQL, and any
			// error goes to spErrHandler.
			return Library.Tools.Arguments(
				@"
					begin try
						declare @RspEmployeeId dtEmployeeId, @ProcessId dtProcessId, @StcRcpTypeId dtStcRcpTypeId

						delete BarCodes
						where UserId = suser_sname()

						if object_id('tempdb..#ArtTransfer_ReceiveArticles_Execute') is null
							create table #ArtTransfer_ReceiveArticles_Execute
							(
								ArticleId dtArticleId not null,
								Quantity dtQuantity not null,
								unique (ArticleId)
							)
						else
							delete #ArtTransfer_ReceiveArticles_Execute

						insert into BarCodes (UserId, BarCode, Quantity)
						select suser_sname(), isnull(BarCode, ''), sum(Quantity)
						from ({1}) T
						group by BarCode
						having sum(Quantity) <> 0

						insert into #ArtTransfer_ReceiveArticles_Execute(ArticleId, Quantity)
						select T2.ArticleId, sum(T1.Quantity)
						from BarCodes T1
							join ArtBarCodes T2 on T2.BarCode = T1.BarCode
						where T1.UserId = suser_sname()
							and T1.Quantity > 0
						group by T2.ArticleId

						execute spGetDflEmployee @RspEmployeeId output

						select @ProcessId = ProcessId
						from Tasks
						where Id = {2}

						select @StcRcpTypeId = Id
						from StcRcpTypes
						where FllCode = {3}

						delete #ExcTask_SgsEmployees

						{4}

						begin transaction

						execute spArtTransfer_ReceiveArticles_Execute @ProcessId, @RspEmployeeId, @StcRcpTypeId

						{0}

						commit transaction
					end try
					begin catch
						execute spErrHandler
					end catch	
				",
				base.SqlSave(),
				SqlArticles,
				Library.Tools.ToSql(Intent.GetIntExtra(IdExtra, 0)),
				Library.Tools.ToSql(StockReceiptTypeFullCode),
				sqlSuggestedEmployeesTable);
		}

		protected override bool StandardRouting
		{
			get { return false; }
		}

		protected override bool ValidateExactMatch
		{
			get { return false; }
		}

		/// <summary>
		/// Suggests active employees whose DefaultStore user option equals the full code of the
		/// transfer's destination store.
		/// </summary>
		private string SqlFillSuggestedEmployeesTable(int processId, int prcTasks)
		{
			return Library.Tools.Arguments(
				@"
					insert into #ExcTask_SgsEmployees (PrcTaskId, EmployeeId)
					select {1}, T4.Id
                    from ArtTransfers T1
						join Stores T2 on T2.Id = T1.DstStoreId
						join UsrOptions T3 on T3.Value = T2.FllCode
						join Employees T4 on T4.Code = T3.UserId                       
                    where T1.ProcessId = {0}
						and T3.OptionId = 'DefaultStore'
						and T4.Active = 1
				",
				Library.Tools.ToSql(processId),
				Library.Tools.ToSql(prcTasks));
		}

		[TaskParameter]
		protected string StockReceiptTypeFullCode { get; set; }

		[TaskParameter]
		protected string SmsMessageTemplate { get; set; }

		/// <summary>
		/// Each name is both a {Name} placeholder in the template and a column returned by
		/// ReplaceTemplate's query.
		/// </summary>
		private static String[] TemplateReplacements = new String[] {"OrderNo", "PckUpAddress"};

		/// <summary>
		/// The inner join to Orders means a transfer without an order yields no row and throws.
		/// Example: "Nr. {OrderNo}" with order No 123 becomes "Nr. 123".
		/// </summary>
		private string ReplaceTemplate(string template)
		{
			var dicsql = Library.Tools.Arguments(
				@"
					select T2.No OrderNo, T3.Address + ', ' + T4.Name PckUpAddress
					from ArtTransfers T1
						join Orders T2 on T2.Id = T1.OrderId
						join Stores T3 on T3.Id = T1.DstStoreId
						left join Cities T4 on T4.Id = T3.CityId
					where T1.ProcessId = {0}
				", Library.Tools.ToSql(processId.Value.Id));

			var replacementDic = Settings.Server.GetDataRow(dicsql);
			if (replacementDic == null)
				throw new RecordNotFoundException();

			foreach (var replacement in TemplateReplacements)
				template = template.Replace("{" + replacement + "}", replacementDic[replacement].ToString());

			return template;
		}
	}
}
