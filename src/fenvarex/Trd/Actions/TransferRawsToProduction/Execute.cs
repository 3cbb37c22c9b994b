/*
 * Activity that turns the current user's collected bar codes into a stock transfer voucher from
 * the ŽALIAVOS store to the GAMYBA store. It overrides InsertArticle so that each scan is scaled
 * by the article's pack quantity, read from the server, and merged into a local SQLite row keyed
 * by bar code. That row also holds the article's full name and its location in a default store.
 * Saving runs the inherited save and then the server batch. After a successful long save, the
 * local rows are deleted and the list is refreshed.
 */
using System;
using System.Linq;
using System.Data;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Views;
using Optimum;
using Optimum.Library;

namespace fenvarex.Trd.Actions.TransferRawsToProduction
{
	[global::Android.App.Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
	[Optimum.Library.Permission("TransferRawsToProduction")]
	class Execute : Optimum.Trd.Actions.CollectArticles.Execute, ISave
	{
		protected override void ProcessSave()
		{
			base.ProcessSave();

			Settings.Server.Execute(SqlSave());
		}

		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();

			Messaging.ShowToast("Sandėlio perkėlimo orderis įrašytas sėkmingai.");

			Settings.Sqlite.DeleteAll<Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row>();

			general.articles.Refresh();
		}

		/// <summary>
		/// Any exception from the server lookups or the local table work is caught and shown as an
		/// error instead of propagating to the caller.
		/// </summary>
		protected override void InsertArticle(string barCode, decimal quantity)
		{
			try
			{
				// Reads the pack quantity for the scanned bar code from the server; a null result
				// falls back to 1 below.
				decimal? pckQuantity = Tools.ToDecimal(Tools.GetDataCell(
					Tools.Arguments(
						@"
						select isnull(T2.PckQuantity, 1)
						from ArtBarCodes T1
							join Articles T2 on T2.Id = T1.ArticleId
						where T1.BarCode = {0}
					",
						Tools.ToSql(barCode)
					),
					Settings.Server
				));

				pckQuantity ??= 1;

				// Sign comes from the base class and is multiplied in. Example: Sign 1, quantity 2
				// and a pack of 6 give 12; with Sign -1 the result is -12.
				lastQuantity = Sign * quantity * pckQuantity.Value;

				// Loads the whole local table and matches on Name, which holds the bar code; only
				// the first match is used.
				var row = Settings.Sqlite.Table<Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.Name == barCode).FirstOrDefault();

				if (row != null)
				{
					row.Quantity += lastQuantity;

					lastRow = row;

					// When a row's running total comes back to exactly zero it is deleted rather
					// than updated, so 12 followed by -12 removes it; lastRow still refers to the
					// deleted row.
					if (lastRow.Quantity != decimal.Zero)
						Settings.Sqlite.Update(lastRow);

					else
						Settings.Sqlite.Delete(lastRow);
				}

				else
				{
					// Only bar codes without a local row need this lookup. The default store is
					// the one whose full code equals the user's option value for UsrOptionId, or
					// TrdSettings.DflStoreId if there is none. Location comes from that store's
					// StcLevels row; the outer join leaves it null when that row is missing, and
					// ToString turns that null into an empty string.
					var articleInfo = Tools.GetDataTable(
						Tools.Arguments(
							@"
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
							Tools.ToSql(barCode)
						),
						Settings.Server
					)
					.Rows
					.OfType<DataRow>()
					.Select(x => new
						{
							FllName = Tools.ToStr(x["FllName"]),
							Location = x["Location"].ToString(),
						}
					)
					.FirstOrDefault();

					// For a bar code with no article, articleInfo is null, so the row is still
					// stored with its bar code and quantity but with no name or location.
					lastRow = new Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row() { Name = barCode, FllName = articleInfo?.FllName, Quantity = lastQuantity, PckQuantity = pckQuantity.Value, Location = articleInfo?.Location };

					Settings.Sqlite.Insert(lastRow);
				}

				var articles = general.articles;

				// After reloading the list, it scrolls to the first entry for this bar code; a row
				// that was just deleted has no entry, so the list does not scroll.
				articles.Refresh(false);

				for (var i = 0; i < articles.Count; i++)

					if (articles[i].Name == barCode)
					{
						articles.ScrollToPosition(i);

						break;
					}
			}

			catch (Exception e)
			{
				Messaging.ShowError(e);
			}
		}

		/// <summary>
		/// Follows the same steps as the production-to-store batch, but uses ŽALIAVOS and GAMYBA.
		/// Each article's quantity is the plain sum of BarCodes.Quantity, with no PckQuantity
		/// factor in the SQL. Example: two bar codes of one article totalling 4 and 6 give a single
		/// line of 10.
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
	where FllCode = 'ŽALIAVOS'

	if @SrcStoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""ŽALIAVOS"".', 16, 1)

	select @DstStoreId = Id
	from Stores
	where FllCode = 'GAMYBA'

	if @DstStoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""GAMYBA"".', 16, 1)

	select @Date = getdate(), @Notes = 'Žaliavų perdavimas gamybai.'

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
