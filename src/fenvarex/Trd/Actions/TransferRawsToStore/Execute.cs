/*
 * A phone activity that reuses the base article-collecting screen to scan raw materials, keeping a
 * running total per barcode in a local SQLite table. InsertArticle turns each scan into a signed
 * quantity, multiplied by the article's pack size from the server, and merges it into the local
 * rows. On save, the base save runs first and then SqlSave's script. The script builds one stock
 * transfer voucher from the store with full code GAMYBA into ŽALIAVOS, using the current SQL
 * login's rows in the server BarCodes table. After a successful long save, the local rows are
 * wiped and the list is reloaded.
 */
using Android.App;
using Android.Content.PM;
using System;
using System.Linq;
using Optimum.Library;

namespace fenvarex.Trd.Actions.TransferRawsToStore
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	[Optimum.Library.Permission("TransferRawsToStore")]
	class Execute : Optimum.Trd.Actions.CollectArticles.Execute, Optimum.Library.ISave
	{
		protected override void ProcessSave()
		{
			// The voucher script runs only after the base save step has finished; if either one
			// throws, no success handling follows here.
			base.ProcessSave();

			Optimum.Settings.Server.Execute(SqlSave());
		}

		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();
			Optimum.Library.Messaging.ShowToast("Sandėlio perkėlimo orderis įrašytas sėkmingai.");
			Optimum.Settings.Sqlite.DeleteAll<Trd_Actions_CollectArticles_Articles_Row>();
			general.articles.Refresh(false);
		}

		protected override void InsertArticle(string barCode, decimal quantity)
		{
			// The SQL already maps a null PckQuantity to 1; this fallback covers a lookup that
			// yields no value at all.
			int defaultPckQuantity = 1;

			try
			{
				var pckQuantity = Tools.ToDecimal(Tools.GetDataCell(Tools.Arguments(@"
						select isnull(T2.PckQuantity, 1)
						from ArtBarCodes T1
							join Articles T2 on T2.Id = T1.ArticleId
						where T1.BarCode = {0}
					",
					Tools.ToSql(barCode)), Optimum.Settings.Server));
				if (!pckQuantity.HasValue)
					pckQuantity = defaultPckQuantity;
				// Sign comes from the base class. For example, Sign 1, quantity 2 and pack size 6
				// give 12, while Sign -1 gives -12.
				lastQuantity = Sign * quantity * pckQuantity.Value;
				// Local rows are keyed by Name, which holds the scanned barcode, so repeated scans
				// of one barcode share a single row.
				Trd_Actions_CollectArticles_Articles_Row articleRow = Optimum.Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable().
					Where(x => x.Name == barCode).FirstOrDefault();
				if (articleRow != null)
				{
					articleRow.Quantity = articleRow.Quantity + lastQuantity;
					lastRow = articleRow;
					// A row whose total drops to exactly zero is deleted rather than kept. For
					// example, +12 followed by -12 removes the row.
					if (lastRow.Quantity != 0)
						Optimum.Settings.Sqlite.Update(lastRow);
					else
						Optimum.Settings.Sqlite.Delete(lastRow);
				}
				else
				{
					// For a barcode not yet stored, this fetches the article's full name and its
					// location in the default store. That store is the one whose full code matches
					// the user's option value, or TrdSettings.DflStoreId when there is none.
					// Location comes through a left join, so an article with no stock level in
					// that store still returns its name.
					var info = Tools.GetDataTable(Tools.Arguments(@"
							begin try
								declare @DflStoreId dtStoreId

								select @DflStoreId = T2.Id
								from UsrOptions T1
									left join Stores T2 on T2.FllCode = T1.Value
								where T1.UserId = suser_sname()
									and T1.OptionId = {0}

								if @DflStoreId is null
									select @DflStoreId = DflStoreId
									from TrdSettings

								select T2.FllName, T3.Location
								from ArtBarCodes T1
									join Articles T2 on T2.Id = T1.ArticleId
									left join StcLevels T3 on T3.ArticleId = T1.ArticleId and T3.StoreId = @DflStoreId
								where T1.BarCode = {1}
							end try
							begin catch
								execute spErrHandler
							end catch
						",
						Tools.ToSql(UsrOptionId),
						Tools.ToSql(barCode)), Optimum.Settings.Server
					).Rows.OfType<System.Data.DataRow>()
					.Select(x => new
					{
						FllName = Tools.ToStr(x["FllName"]),
						Location = x["Location"].ToString()
					}).FirstOrDefault();
					// If the lookup returned no row, the new row is still inserted, with a null
					// name and a null location.
					lastRow = new Trd_Actions_CollectArticles_Articles_Row()
					{
						Name = barCode,
						FllName = (info == null ? null : info.FllName),
						Quantity = lastQuantity,
						PckQuantity = pckQuantity.Value,
						Location = (info == null ? null : info.Location)
					};
					Optimum.Settings.Sqlite.Insert(lastRow);
				}
				var articles = general.articles;
				articles.Refresh(false);
				// After the refresh, the list scrolls to the first row carrying this barcode, so
				// the user sees the row just changed.
				for (int i = 0; i < articles.Count; i++)
					if (articles[i].Name == barCode)
					{
						articles.ScrollToPosition(i);
						break;
					}
			}
			catch (Exception ex)
			{
				// Any failure in the server queries or the SQLite writes is shown to the user and
				// not rethrown to the base class.
				Optimum.Library.Messaging.ShowError(ex);
			}
		}

		private string SqlSave()
		{
			// The script works in this order. It creates #StcTrnVchArticles or clears it. It
			// raises an error for any barcode with a nonzero total that is missing from
			// ArtBarCodes, or with a negative total. It resolves both stores by full code and
			// raises an error if either is missing, then takes a new voucher number. It then sums
			// positive totals per barcode and regroups them per article, so barcodes A (5) and B
			// (3) of one article become one line of 8. Barcodes whose total is zero are skipped.
			// Prices are left null, each line is flagged Inserted, and spStcTrnVouchersIns writes
			// the voucher.
			return $@"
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
	where FllCode = 'GAMYBA'

	if @SrcStoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""GAMYBA"".', 16, 1)

	select @DstStoreId = Id
	from Stores
	where FllCode = 'ŽALIAVOS'

	if @DstStoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""ŽALIAVOS"".', 16, 1)

	select @Date = getdate(), @Notes = 'Žaliavų likučio grąžinimas.'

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
	select T2.ArticleId, @SrcStoreId, @DstStoreId, sum(T1.Quantity), null, null, null, null, null, null, null, null, T2.ArticleId, @SrcStoreId, @DstStoreId, 1, 0, 0
	from Q T1
		join ArtBarCodes T2 on T2.BarCode = T1.BarCode
	group by T2.ArticleId

	execute spStcTrnVouchersIns @Date, @No, @Notes, @RspEmployeeId, null
end try
begin catch
	execute spErrHandler
end catch
				";
		}
	}
}
