/*
 * An Android screen that receives articles for an article transfer task, building on the
 * collect-articles task. It seeds the article list from the server's collection voucher. On save
 * it compares ordered, collected and locally scanned quantities, picks a follow-up route, may ask
 * the user to confirm, and then runs the long save whose SQL records the stock receipt. After a
 * successful save with no mismatches, it texts the customer an SMS built from a template and tells
 * the server. The fields mismatchesExist, orderNo and cstMobile carry values from the earlier
 * steps to ProcessLongSaveSuccess.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Optimum;
using Optimum.Library;
using Optimum.Scr;

namespace cylador.Trd.Processes.ArtTransfer.ReceiveArticles;

[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
class Execute : Optimum.Wrk.Tasks.CollectArticles.Execute
{
	/// <summary>
	/// Looked up against StcRcpTypes.FllCode in SqlSave to get the receipt type id.
	/// </summary>
	[TaskParameter] protected string StockReceiptTypeFullCode { get; set; }
	/// <summary>
	/// May contain {OrderNo} and {PckUpAddress} placeholders; when it has no value, no SMS is sent.
	/// </summary>
	[TaskParameter] protected string SmsMessageTemplate { get; set; }
	const string MismatchesExistRouteName = "Yra neatitikimų";
	const string MismatchesNotExistRouteName = "Neatitikimų nėra, nebuvo kliento užsakymo";
	const string CustomerInvoiceRouteName = "Neatitikimų nėra, buvo kliento užsakymas";
	/// <summary>
	/// Each name must match a column alias returned by the query in ReplaceTemplate.
	/// </summary>
	static string[] TemplateReplacements = new string[]
	{
		"OrderNo", "PckUpAddress"
	};
	/// <summary>
	/// Set in ValidateSave and read in ProcessLongSaveSuccess, so validation must run before the
	/// save completes.
	/// </summary>
	bool mismatchesExist;
	string orderNo;
	string cstMobile;
	protected override List<Article> CreateArticles()
	{
		// Reads the collection voucher's lines for this task's process; the left join keeps rows
		// when the transfer has no order, leaving OrderNo null.
		var rows = Tools.GetDataTable(Tools.Arguments(@"
					select T1.ArticleId, T1.Quantity, T4.No OrderNo, T2.CstMobile
					from StcTrnVchArticles T1
						join ArtTransfers T2 on T2.ClcStcTrnVoucherId = T1.StcTrnVoucherId
						join Tasks T3 on T3.ProcessId = T2.ProcessId
						left join Orders T4 on T4.Id = T2.OrderId
					where T3.Id = {0}
				", Tools.ToSql(Intent.GetIntExtra(IdExtra, 0))), Settings.Server)
			.Rows.OfType<DataRow>();
		// With no rows, orderNo and cstMobile stay null and the SMS step is skipped.
		if (rows.Any())
		{
			orderNo = rows.First()["OrderNo"].ToString();
			cstMobile = rows.First()["CstMobile"].ToString();
		}
		// The null-forgiving .Value throws if an id or quantity cannot be converted.
		return rows.Select(x => new Article(Tools.ToInt(x["ArticleId"])!.Value, Tools.ToDecimal(x["Quantity"])!.Value)).ToList();
	}

	/// <summary>
	/// Saving only starts validation; ValidateSave continues to Save2, possibly after a
	/// confirmation dialog.
	/// </summary>
	public override void Save()
	{
		ValidateSave();
	}

	protected override void ValidateSave()
	{
		Refresh();
		base.ValidateSave();
		// Ordered quantities come from the order voucher (OrdStcTrnVoucherId), each row with the
		// article's main barcode.
		var ordQuantities = Tools.GetDataTable(Tools.Arguments(@"
					select isnull(T4.Code + ' - ', '') + T4.FllName FllName, (select BarCode from ArtBarCodes where ArticleId = T1.ArticleId and Main = 1) BarCode, T1.Quantity, T2.CstFllName, T2.CstMobile
					from StcTrnVchArticles T1
						join ArtTransfers T2 on T2.OrdStcTrnVoucherId = T1.StcTrnVoucherId
						join Tasks T3 on T3.ProcessId = T2.ProcessId
						join Articles T4 on T4.Id = T1.ArticleId
					where T3.Id = {0}
				", Tools.ToSql(Intent.GetIntExtra(IdExtra, 0))), Settings.Server).Rows.OfType<DataRow>().Select(x => new ArticleQuantities
				{
					ArtFllName = x["FllName"].ToString()!,
					BarCode = x["BarCode"].ToString()!,
					OrdQuantity = Tools.ToDecimal(x["Quantity"])!.Value,
					ClcQuantity = 0,
					RcvQuantity = 0
				}).ToList();
		// Collected quantities come from the collection voucher (ClcStcTrnVoucherId).
		var clcQuantities = Tools.GetDataTable(Tools.Arguments(@"
					select isnull(T4.Code + ' - ', '') + T4.FllName FllName, (select BarCode from ArtBarCodes where ArticleId = T1.ArticleId and Main = 1) BarCode, T1.Quantity
					from StcTrnVchArticles T1
						join ArtTransfers T2 on T2.ClcStcTrnVoucherId = T1.StcTrnVoucherId
						join Tasks T3 on T3.ProcessId = T2.ProcessId
						join Articles T4 on T4.Id = T1.ArticleId
					where T3.Id = {0}
				", Tools.ToSql(Intent.GetIntExtra(IdExtra, 0))), Settings.Server).Rows.OfType<DataRow>().Select(x => new ArticleQuantities
				{
					ArtFllName = x["FllName"].ToString()!,
					BarCode = x["BarCode"].ToString()!,
					OrdQuantity = 0,
					ClcQuantity = Tools.ToDecimal(x["Quantity"])!.Value,
					RcvQuantity = 0
				}).ToList();
		// Received quantities are what was scanned on the device, stored in the local SQLite
		// table's ClcQuantity column.
		var rcvQuantities = new List<ArticleQuantities>();
		foreach (var x in Settings.Sqlite.Table<Wrk_Tasks_CollectArticles_Articles_Row>().AsEnumerable())
			rcvQuantities.Add(new ArticleQuantities
			{
				ArtFllName = x.FllName!,
				BarCode = x.BarCode!,
				OrdQuantity = 0,
				ClcQuantity = 0,
				RcvQuantity = x.ClcQuantity
			});
		// ArticleQuantities does not override equality, so Union keeps every item. Grouping by
		// name and barcode then sums each kind, e.g. ordered 5, collected 5 and scanned 4 give one
		// group (5, 5, 4).
		var quantityGroups = ordQuantities.Union(clcQuantities).Union(rcvQuantities).GroupBy(x => new { x.ArtFllName, x.BarCode }).Select(g => new
		{
			g.Key.ArtFllName,
			g.Key.BarCode,
			OrdQuantity = g.Sum(x => x.OrdQuantity),
			ClcQuantity = g.Sum(x => x.ClcQuantity),
			RcvQuantity = g.Sum(x => x.RcvQuantity)
		});
		// A group whose article name has no value stops the save with an error that shows its
		// barcode.
		var unknownBarCodeGroup = quantityGroups.FirstOrDefault(x => !Tools.HasValue(x.ArtFllName));
		if (unknownBarCodeGroup != null)
			throw new Exception(Tools.Arguments("Prekės, kurios brūkšninis kodas {0}, duomenų bazėje nėra.", unknownBarCodeGroup.BarCode));
		// Any group where the three sums differ, such as (5, 5, 4), counts as a mismatch.
		mismatchesExist = quantityGroups.Where(x => x.OrdQuantity != x.ClcQuantity || x.ClcQuantity != x.RcvQuantity).Any();
		// A mismatch picks MismatchesExistRouteName. Otherwise the route is
		// CustomerInvoiceRouteName when the transfer has an OrderId, and
		// MismatchesNotExistRouteName when it does not.
		var route = mismatchesExist ? GetRoute(MismatchesExistRouteName, SearchBy.RouteName) :
			Tools.ToInt(Tools.GetDataCell(Tools.Arguments(@"
						select T1.OrderId
						from ArtTransfers T1
							join Tasks T2 on T2.ProcessId = T1.ProcessId
						where T2.Id = {0}
					", Tools.ToSql(Intent.GetIntExtra(IdExtra, 0))), Settings.Server)) != null ? GetRoute(CustomerInvoiceRouteName, SearchBy.RouteName) :
					GetRoute(MismatchesNotExistRouteName, SearchBy.RouteName);
		// Clears the temp table first so it holds only the chosen route's row.
		Tools.Execute(Tools.Arguments(@"
				delete #ExcTask_Routes

				insert into #ExcTask_Routes (PrcTaskId, DlnDtTime, SchDtTime, SchDuration, EmployeeId, Notes)
				values ({0}, {1}, null, null, {2}, {3})
			", Tools.ToSql(route.DstPrcTaskId!.Value.Id), route.DlnDtTime.SqlValue, route.EmployeeId.SqlValue, route.Notes.SqlValue), Settings.Server);
		// Only a difference between scanned and collected quantities asks for confirmation; Save2
		// runs if the user accepts.
		if (quantityGroups.Any(x => x.RcvQuantity != x.ClcQuantity))
			Messaging.ShowWarningQuestion(R.mArticles_list_have_inaccuracy, this, Save2);
		else
			Save2();
	}

	/// <summary>
	/// Errors are shown rather than thrown because this can run from the dialog callback.
	/// </summary>
	public void Save2()
	{
		try
		{
			ProcessLongSave();
		}
		catch (Exception ex)
		{
			Messaging.ShowError(ex);
		}
	}

	protected override void ProcessLongSaveSuccess()
	{
		// All four conditions must hold before a message is sent.
		if (!mismatchesExist && Tools.HasValue(orderNo) && Tools.HasValue(cstMobile) && Tools.HasValue(SmsMessageTemplate))
		{
			new SmsMessage(cstMobile, ReplaceTemplate(SmsMessageTemplate)).Send();
			// Runs after the SMS has been sent, passing the process id.
			Tools.Execute(Tools.Arguments("spArtTransferSendSms {0}", Tools.ToSql(processId!.Value.Id)), Settings.Server);
		}
		base.ProcessLongSaveSuccess();
	}

	/// <summary>
	/// Scanned rows ({1}) are summed per barcode into the user's BarCodes rows, then mapped to
	/// article ids with positive totals. {4} fills the suggested employees for the customer-invoice
	/// route's task. The receipt procedure and the base save SQL ({0}) run in one transaction, and
	/// errors go to spErrHandler.
	/// </summary>
	protected override string SqlSave() => Tools.Arguments(@"
					begin try
						declare @RspEmployeeId dtEmployeeId, @ProcessId dtProcessId, @StcRcpTypeId dtStcRcpTypeId

						delete BarCodes
						where UserId = suser_sname()

						if object_id('tempdb..#ArtTransferReceiveArticles') is null
							create table #ArtTransferReceiveArticles
							(
								ArticleId dtArticleId not null,
								Quantity dtQuantity not null,
								unique (ArticleId)
							)
						else
							delete #ArtTransferReceiveArticles

						insert into BarCodes (UserId, BarCode, Quantity)
						select suser_sname(), isnull(BarCode, ''), sum(Quantity)
						from ({1}) T
						group by BarCode
						having sum(Quantity) <> 0

						insert into #ArtTransferReceiveArticles(ArticleId, Quantity)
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

						execute spArtTransferReceiveArticles @ProcessId, @RspEmployeeId, @StcRcpTypeId

						{0}

						commit transaction
					end try
					begin catch
						execute spErrHandler
					end catch	
				", base.SqlSave(), SqlArticles, Tools.ToSql(Intent.GetIntExtra(IdExtra, 0)), Tools.ToSql(StockReceiptTypeFullCode),
					CollectArticles.Execute.SqlFillSuggestedEmployeesTable(processId!.Value.Id, GetRoute(CustomerInvoiceRouteName, SearchBy.RouteName).DstPrcTaskId!.Value.Id));

	/// <summary>
	/// The route is chosen and written in ValidateSave instead.
	/// </summary>
	protected override bool StandardRouting => false;

	/// <summary>
	/// Quantity differences are compared and warned about in ValidateSave instead.
	/// </summary>
	protected override bool ValidateExactMatch => false;

	/// <summary>
	/// Gets the order number and pick-up address (store address and city) and throws if the
	/// transfer has no matching order. It replaces each {Name} placeholder, so "Order {OrderNo}"
	/// with order 123 becomes "Order 123".
	/// </summary>
	string ReplaceTemplate(string template)
	{
		var sql = Tools.Arguments(@"
					select T2.No OrderNo, T3.Address + ', ' + T4.Name PckUpAddress
					from ArtTransfers T1
						join Orders T2 on T2.Id = T1.OrderId
						join Stores T3 on T3.Id = T1.DstStoreId
						left join Cities T4 on T4.Id = T3.CityId
					where T1.ProcessId = {0}
				", Tools.ToSql(processId!.Value.Id));
		var row = Settings.Server.GetDataRow(sql);
		if (row == null)
			throw new RecordNotFoundException();
		foreach (var x in TemplateReplacements)
			template = template.Replace("{" + x + "}", row[x].ToString());
		return template;
	}

	/// <summary>
	/// One entry per source row, with only the quantity from that source set and the other two
	/// zero.
	/// </summary>
	class ArticleQuantities
	{
		public string ArtFllName;
		public string BarCode;
		public decimal OrdQuantity;
		public decimal ClcQuantity;
		public decimal RcvQuantity;
	};
}
