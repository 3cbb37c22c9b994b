/*
 * Turns the barcode quantities collected under the current server login into one stock receipt
 * voucher of type BRK, with every line placed in the BROKAS store. ProcessSave runs the base save
 * and then sends the SQL batch from SqlSave to the server. After success, ProcessLongSaveSuccess
 * shows a toast, clears the local SQLite rows of collected articles and refreshes the article
 * list. The batch validates the collected barcodes the same way as the production count, but it
 * ignores pack sizes and per-article receipt stores.
 */
using Optimum.Library;
using Optimum.Library.Http;
using Optimum.Library.UI;

namespace fenvarex.Trd.Actions.CountSpoilage
{
	/// <summary>
	/// Portrait only, and keyboard changes are handled without recreating the activity.
	/// </summary>
	[Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	[Permission("CountSpoilage")]
	internal class Execute : Optimum.Trd.Actions.CollectArticles.Execute, ISave
	{
		protected override void ProcessSave()
		{
			base.ProcessSave();

			// The batch runs only after the base save has returned.
			Optimum.Settings.Server.Execute(SqlSave());
		}

		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();

			Messaging.ShowToast("Sandėlio pajamų orderis įrašytas sėkmingai.");
			// Local rows are cleared only in the success path, after the voucher has been written.
			Optimum.Settings.Sqlite.DeleteAll<Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row>();
			general.articles.Refresh(false);
		}

		/// <summary>
		/// The temp tables are created when the session lacks them and cleared otherwise. A missing
		/// BRK receipt type or BROKAS store stops the batch with raiserror before any lines are
		/// inserted.
		/// </summary>
		string SqlSave()
		{
			// Barcodes are first summed per barcode, keeping only positive totals, and are then
			// summed again per article. For example, barcodes A (2) and B (3) of the same article
			// give one line of quantity 5. Quantities are taken as scanned, with no PckQuantity
			// factor, and each line gets unit cost 0 and the flags Inserted 1, Updated 0, Deleted
			// 0.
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
	where FllCode = 'BRK'

	if @StcRcpTypeId is null
		raiserror ('Duomenų bazėje nėra sandėlio pajamų tipo pilno kodo ""BRK"".', 16, 1)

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
	where FllCode = 'BROKAS'

	if @StoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""BROKAS"".', 16, 1)

	select @Date = getdate(), @Notes = 'Brokuotos produkcijos pajamavimas.'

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
	select T2.ArticleId, @StoreId, sum(T1.Quantity), 0, null, null, null, null, T2.ArticleId, @StoreId, 1, 0, 0
	from Q T1
		join ArtBarCodes T2 on T2.BarCode = T1.BarCode
	group by T2.ArticleId

	execute spStcRcpVouchersIns @Date, @No, null, @StcRcpTypeId, @Notes, @RspEmployeeId, null, null, null, null
end try
begin catch
	execute spErrHandler
end catch
				";
		}
	}
}
