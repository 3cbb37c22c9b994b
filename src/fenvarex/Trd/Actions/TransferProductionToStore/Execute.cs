/*
 * Activity that turns the current user's collected bar codes into one stock transfer voucher, from
 * the store with full code TRANSIT to the store with full code GATAVA. Saving runs the inherited
 * collect-articles save, then sends the batch built by SqlSave to the server. When the long save
 * succeeds, the local collected rows are deleted and the article list is refreshed. Scanning and
 * list handling come from the base class.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Views;
using Optimum;
using Optimum.Library;

namespace fenvarex.Trd.Actions.TransferProductionToStore
{
	[global::Android.App.Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
	[Optimum.Library.Permission("TransferProductionToStore")]
	class Execute : Optimum.Trd.Actions.CollectArticles.Execute, ISave
	{
		/// <summary>
		/// The inherited save logic runs before the transfer batch is sent to Settings.Server.
		/// </summary>
		protected override void ProcessSave()
		{
			base.ProcessSave();

			Settings.Server.Execute(SqlSave());
		}

		/// <summary>
		/// Deleting every local collected-article row after success means the next session starts
		/// empty, and the refresh stops the list from showing rows that were already saved.
		/// </summary>
		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();

			Messaging.ShowToast("Sandėlio perkėlimo orderis įrašytas sėkmingai.");

			Settings.Sqlite.DeleteAll<Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row>();

			general.articles.Refresh();
		}

		/// <summary>
		/// The whole batch sits in one try/catch that hands errors to spErrHandler. It creates
		/// #StcTrnVchArticles, or empties it if the session already has one. It stops if any bar
		/// code with a nonzero total is missing from ArtBarCodes or if any bar code total is
		/// negative. It then looks up both stores by full code and inserts one line per article,
		/// multiplying quantity by the article's PckQuantity, or by 1 when that is null. Example: a
		/// bar code totalling 3 with PckQuantity 12 gives 36. Bar codes that sum to zero are
		/// skipped.
		/// </summary>
		string SqlSave() =>
			@"
begin try
	declare @Date dtDate, @No dtDocumentNo, @Notes dtNotes, @RspEmployeeId dtEmployeeId, @SrcStoreId dtStoreId, @DstStoreId dtStoreId, @ErrMessage dtNotes

	if object_id('tempdb..#StcTrnVchArticles') is null
		create table #StcTrnVchArticles
		(
			ArticleId dtArticleId not null,
			SrcStoreId dtStoreId not null,
			DstStoreId dtStoreId not null,
			Quantity dtQuantity not null,
			SrcUntPrice dtSlsUntPrice,
			SrcDiscount dtDiscount,
			SrcVatTariff dtVatTariff,
			SrcExtPrice dtAmount,
			DstUntPrice dtSlsUntPrice,
			DstDiscount dtDiscount,
			DstVatTariff dtVatTariff,
			DstExtPrice dtAmount,
			_ArticleId dtArticleId not null,
			_SrcStoreId dtStoreId not null,
			_DstStoreId dtStoreId not null,
			Inserted dtBoolean not null,
			Updated dtBoolean not null,
			Deleted dtBoolean not null,
			unique (ArticleId, SrcStoreId, DstStoreId, Deleted),
			unique (_ArticleId, _SrcStoreId, _DstStoreId, Inserted)
		)
	else
		delete #StcTrnVchArticles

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

	select @SrcStoreId = Id
	from Stores
	where FllCode = 'TRANSIT'

	if @SrcStoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""TRANSIT"".', 16, 1)

	select @DstStoreId = Id
	from Stores
	where FllCode = 'GATAVA'

	if @DstStoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""GATAVA"".', 16, 1)

	select @Date = getdate(), @Notes = 'Produkcijos priėmimas.'

	execute spNewStcTrnVoucherNo 0, @No output

	; with Q (BarCode, Quantity) as
	(
		select BarCode, sum(Quantity)
		from BarCodes
		where UserId = suser_sname()
		group by BarCode
		having sum(Quantity) > 0
	)
	insert into #StcTrnVchArticles
	(
		ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice, DstUntPrice, DstDiscount, DstVatTariff, DstExtPrice, _ArticleId, _SrcStoreId, _DstStoreId, Inserted,
		Updated, Deleted
	)
	select T2.ArticleId, @SrcStoreId, @DstStoreId, sum(T1.Quantity * isnull(T3.PckQuantity, 1)), null, null, null, null, null, null, null, null, T2.ArticleId, @SrcStoreId, @DstStoreId, 1, 0, 0
	from Q T1
		join ArtBarCodes T2 on T2.BarCode = T1.BarCode
		join Articles T3 on T3.Id = T2.ArticleId
	group by T2.ArticleId, T3.PrdRcpStoreId

	execute spStcTrnVouchersIns @Date, @No, @Notes, @RspEmployeeId, null
end try
begin catch
	execute spErrHandler
end catch
				";
	}
}
