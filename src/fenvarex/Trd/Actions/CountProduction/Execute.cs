/*
 * Turns the barcode quantities collected under the current server login into one stock receipt
 * voucher for produced goods, on top of the inherited collect-articles screen. ProcessSave lets
 * the base class run first and then sends the SQL batch from SqlSave to the server. After the long
 * save succeeds, ProcessLongSaveSuccess shows a toast, empties the local SQLite table of collected
 * rows and refreshes the article list, so the next count starts empty.
 */
using Optimum.Library;
using Optimum.Library.Http;
using Optimum.Library.UI;

namespace fenvarex.Trd.Actions.CountProduction
{
	/// <summary>
	/// Keeps the screen in portrait and has the activity handle keyboard changes itself, so Android
	/// does not recreate it when a hardware keyboard appears or hides.
	/// </summary>
	[Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	[Permission("CountProduction")]
	internal class Execute : Optimum.Trd.Actions.CollectArticles.Execute, ISave
	{
		protected override void ProcessSave()
		{
			base.ProcessSave();

			// The whole voucher is built in one server batch, and any raiserror inside it is
			// passed to spErrHandler in the batch's catch block.
			Optimum.Settings.Server.Execute(SqlSave());
		}

		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();

			Messaging.ShowToast("Sandėlio pajamų orderis įrašytas sėkmingai.");
			// Runs only in the success handler, so collected rows are removed only after the save
			// has completed.
			Optimum.Settings.Sqlite.DeleteAll<Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row>();
			general.articles.Refresh(false);
		}

		/// <summary>
		/// The batch creates #StcRcpVchArticles and #StcRcpVchLots when the session has none and
		/// empties them otherwise, so a second save on the same connection starts without earlier
		/// lines.
		/// </summary>
		string SqlSave()
		{
			// Totals BarCodes per barcode for suser_sname(). A nonzero total with no ArtBarCodes
			// entry, or any negative total, aborts; if several qualify, only one barcode is
			// reported. Positive totals are multiplied by PckQuantity (1 when null), so scans of 3
			// and -1 with PckQuantity 6 give 12. Each line goes to PrdRcpStoreId, or TRANSIT when
			// that is null. Grouping by article and store gives one row per article, which keeps
			// unique (ArticleId, StoreId, Deleted).
			return @"
begin try
	declare @Date dtDate, @No dtDocumentNo, @StcRcpTypeId dtStcRcpTypeId, @Notes dtNotes, @RspEmployeeId dtEmployeeId, @StoreId dtStoreId, @ErrMessage dtNotes

	if object_id('tempdb..#StcRcpVchArticles') is null
	begin
		create table #StcRcpVchArticles
		(
			ArticleId dtArticleId not null,
			StoreId dtStoreId not null,
			Quantity dtQuantity not null,
			UntCost dtUntCost not null,
			UntPrice dtSlsUntPrice,
			Discount dtDiscount,
			VatTariff dtVatTariff,
			ExtPrice dtAmount,
			_ArticleId dtArticleId not null,
			_StoreId dtStoreId not null,
			Inserted dtBoolean not null,
			Updated dtBoolean not null,
			Deleted dtBoolean not null,
			unique (ArticleId, StoreId, Deleted),
			unique (_ArticleId, _StoreId, Inserted)    
		)

		create table #StcRcpVchLots
		(
			Id dtId not null,
			ArticleId dtArticleId not null,
			StoreId dtStoreId not null,
			No dtLotNo not null,
			ExpDate dtDate,
			Quantity dtQuantity not null,
			Notes dtNotes,
			XFields xml,
			_Id dtId not null,
			Inserted dtBoolean not null,
			Updated dtBoolean not null,
			Deleted dtBoolean not null,
			unique (Id, Deleted),
			unique (_Id, Inserted),
			unique (ArticleId, StoreId, No, Deleted)
		)
	end
	else
	begin
		delete #StcRcpVchArticles

		delete #StcRcpVchLots
	end

	select @StcRcpTypeId = Id
	from StcRcpTypes
	where FllCode = 'GAM'

	if @StcRcpTypeId is null
		raiserror ('Duomenų bazėje nėra sandėlio pajamų tipo pilno kodo ""GAM"".', 16, 1)

	execute spGetDflEmployee @RspEmployeeId output

	select @ErrMessage = 'Duomenų bazėje nėra prekės brūkšninio kodo ' + BarCode + '.'
	from BarCodes T
	where UserId = suser_sname()
		and not exists (select * from ArtBarCodes where BarCode = T.BarCode)
	group by BarCode
	having sum(Quantity) <> 0

	if @ErrMessage is not null
		raiserror (@ErrMessage, 16, 1)

	select @ErrMessage = 'Prekės, kurios brūkšninis kodas ' + BarCode + ', surinktas kiekis yra neigiamas.'
	from BarCodes
	where UserId = suser_sname()
	group by BarCode
	having sum(Quantity) < 0

	if @ErrMessage is not null
		raiserror (@ErrMessage, 16, 1)

	select @StoreId = Id
	from Stores
	where FllCode = 'TRANSIT'

	if @StoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""TRANSIT"".', 16, 1)

	select @Date = getdate(), @Notes = 'Produkcijos pajamavimas.'

	execute spNewStcRcpVoucherNo 0, @No output

	;with Q (BarCode, Quantity) as
	(
		select BarCode, sum(Quantity)
		from BarCodes
		where UserId = suser_sname()
		group by BarCode
		having sum(Quantity) > 0
	)
	insert into #StcRcpVchArticles (ArticleId, StoreId, Quantity, UntCost, UntPrice, Discount, VatTariff, ExtPrice, _ArticleId, _StoreId, Inserted, Updated, Deleted)
	select T2.ArticleId, isnull(T3.PrdRcpStoreId, @StoreId), sum(T1.Quantity * isnull(T3.PckQuantity, 1)), 0, null, null, null, null, T2.ArticleId, isnull(T3.PrdRcpStoreId, @StoreId), 1, 0, 0
	from Q T1
		join ArtBarCodes T2 on T2.BarCode = T1.BarCode
		join Articles T3 on T3.Id = T2.ArticleId
	group by T2.ArticleId, T3.PrdRcpStoreId

	execute spStcRcpVouchersIns @Date, @No, null, @StcRcpTypeId, @Notes, @RspEmployeeId, null, null, null, null
end try
begin catch
	execute spErrHandler
end catch
				";
		}
	}
}
