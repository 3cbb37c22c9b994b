/*
 * Collects scanned bar codes into a local SQLite table and then posts them to the server as one
 * stock transfer voucher. Hardware scanner keystrokes and ZXing camera scans both end in
 * InsertArticle. InsertArticle adds a signed quantity to the row for the bar code. It then asks
 * the server for the article's main bar code, multiplier, name and location, and moves the
 * quantity onto the main code. Refresh rebuilds the local table from a server-side aggregation.
 * ProcessSave calls Refresh and then runs one SQL batch that validates stores, bar codes and the
 * employee and creates the voucher. The lastRow and lastQuantity fields track the latest scan, so
 * its quantity can be highlighted and edited afterwards.
 */
namespace zentevan.Trd.Actions.TakeArticles;

using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Optimum;
using Optimum.Library;
using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZXing.Mobile;
using CollectArticlesExecute = Optimum.Trd.Actions.CollectArticles.Execute;

[Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden), Permission("TakeArticles")]
internal partial class Execute : PageActivity, ISave, IRefresh
{
	public const string ContactPersonBarCodeStart = "ID=";
	/// <summary>
	/// Option id looked up in UsrOptions for the current SQL login. Its Value is a store full code
	/// that picks the store whose Location is shown. If there is none, TrdSettings.DflStoreId is
	/// used.
	/// </summary>
	public const string UsrOptionId = "DefaultStore";

	/// <summary>
	/// Appended to the user's filter store full code to find the voucher's stores: a filter code X
	/// gives source X.FKT and destination X.SND.
	/// </summary>
	private const string SourceStoreSuffix = ".FKT";
	private const string DestinationStoreSuffix = ".SND";
	/// <summary>
	/// Employee code recorded as responsible on the voucher; the save batch raises an error if no
	/// Employees row has this code.
	/// </summary>
	private const string ResponsibleEmployeeCode = "ASP";

	/// <summary>
	/// Characters typed by a keyboard-wedge scanner build up here until a suffix character arrives.
	/// EditTotalQuantity also sets it to a row's name before the add-quantity dialog.
	/// </summary>
	private string barCode = string.Empty;

	protected General general;
	/// <summary>
	/// Signed amount, after any multiplier, that the latest InsertArticle or UpdateLastArticle
	/// added to lastRow. UpdateLastArticle subtracts it before adding the new value.
	/// </summary>
	protected decimal lastQuantity;
	/// <summary>
	/// Row touched by the latest insert, matched by Name for highlighting and editing. It can refer
	/// to a row already deleted because its quantity reached zero.
	/// </summary>
	protected CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row lastRow;
	/// <summary>
	/// Written into the voucher's XFields as CntPersonId and reset to 0 after a successful save.
	/// </summary>
	private int cntPersonId;
	/// <summary>
	/// Assigned in General.CreateActions so ChangeScanningSign and SwitchUnknownArticleFilter can
	/// swap the menu icon and text; null until the actions are created.
	/// </summary>
	private XAction changeScanningSign;
	private XAction switchUnknownArticleFilter;
	private Scanner _scanner;
	private MediaPlayer _player;

	public Execute() : base(false)
	{
		// Scans start as additions; ChangeScanningSign flips this between 1 and -1 so the same
		// scans subtract instead.
		Sign = 1;
	}

	public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
	{
		// Each scanner character is appended as its display label, so keys '1', '2', '3' and then
		// the suffix key produce InsertArticle("123").
		if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
			barCode += e.DisplayLabel;
		else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
		{
			try
			{
				// Adds one unit, signed by Sign, for the buffered bar code; errors are shown
				// rather than thrown out of the key handler.
				InsertArticle(barCode);
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
			finally
			{
				// Cleared even on failure, so a rejected bar code is not prefixed to the next
				// scan.
				barCode = string.Empty;
			}
		}

		// Scanner keys are reported as handled, so they do not reach other views.
		if (Settings.IsBarCodeCharacter((char)e.UnicodeChar) || Settings.IsBarCodeSuffix((char)e.UnicodeChar))
			return true;
		// Keys that are neither scanner characters nor the suffix keep their normal handling.
		return base.OnKeyDown(keyCode, e);
	}

	protected override List<Page> CreatePages()
	{
		return
		[
			general = new General()
		];
	}

	/// <summary>
	/// Sends every local row to the server as a derived table and normalizes them. Each bar code
	/// known in ArtBarCodes is replaced by its article's main bar code, and its quantity is
	/// multiplied by that code's ArtBarCodes.Quantity. Totals are summed per bar code and article,
	/// and zero totals are dropped. For example, pack code P with multiplier 6 scanned twice
	/// becomes one row for the main code with quantity 12. Unknown bar codes pass through with a
	/// null article, so their rows keep an empty FllName.
	/// </summary>
	public void Refresh()
	{
		// The default store only affects the Location column: it is the store matched by the
		// user's DefaultStore option, else TrdSettings.DflStoreId.
		string sql = Tools.Arguments(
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

						;with Q1 (BarCode, ArticleId, Quantity) as
						(
							select
								case
									when T2.ArticleId is not null then (select BarCode from ArtBarCodes where ArticleId = T2.ArticleId and Main = 1)
									else T1.BarCode
								end BarCode,
								T2.ArticleId, T1.Quantity * isnull(T2.Quantity, 1)
							from ({1}) T1
								left join ArtBarCodes T2 on T2.BarCode = T1.BarCode
						),
						Q2 (BarCode, ArticleId, Quantity) as
						(
							select BarCode, ArticleId, sum(Quantity)
							from Q1
							group by BarCode, ArticleId
							having sum(Quantity) <> 0
						)
						select T1.BarCode, T1.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, isnull(T2.Code + ' - ', '') + T2.FllName FllName, T3.Location
						from Q2 T1
							left join Articles T2 on T2.Id = T1.ArticleId
							left join StcLevels T3 on T3.ArticleId = T2.Id and T3.StoreId = @DflStoreId 
						order by T1.BarCode, T2.Code, T2.FllName
					end try
					begin catch
						execute spErrHandler
					end catch	
				"
			, UsrOptionId.ToSql(), SqlArticles
		);

		// The DataTable is fetched here; the projection runs each time rows is enumerated, by Any
		// and again by InsertAll.
		var rows = from DataRow x in Tools.GetDataTable(sql, Settings.Server).Rows
				   select new CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row
				   {
					   Name = x["BarCode"].ToString(),
					   FllName = x["FllName"].ToString(),
					   Quantity = Convert.ToDecimal(x["Quantity"]),
					   PckQuantity = Convert.ToDecimal(x["PckQuantity"]),
					   Location = x["Location"].ToString()
				   };

		// When the server returns no rows, for example because every bar code nets to zero, the
		// local table is left as it was.
		if (rows != null && rows.Any())
		{
			// Dropping and recreating the table replaces all local rows with the server's
			// aggregated rows.
			Settings.Sqlite.DropTable<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>();
			Settings.Sqlite.CreateTable<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>();

			// sqlite-net's second argument runs all the inserts in one transaction.
			Settings.Sqlite.InsertAll(rows, true);

			// The old lastRow object belongs to the dropped table, so it is looked up again by
			// Name. If its bar code was merged into a main code, the lookup gives null and nothing
			// is highlighted.
			if (lastRow != null)
			{
				string lastName = lastRow.Name;
				lastRow = Settings.Sqlite.Table<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable()
							.Where(x => x.Name == lastName).FirstOrDefault();
			}

			Articles articles = general.articles;
			// Reloads the list and scrolls to the last scanned row so it stays in view.
			articles.Refresh(false);

			for (int i = 0; i < articles.Count; i++)
				if (articles[i].Name == lastRow?.Name)
				{
					articles.ScrollToPosition(i);
					break;
				}
		}
	}

	#region Save

	/*************************************************************** Save ***************************************************************/

	protected override void SetData()
	{
	}

	protected override void ValidateSave()
	{
		base.ValidateSave();
		// Saving an empty collection is rejected before any server work.
		if (Settings.Sqlite.Table<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>().Count() == 0)
			throw new Exception(R.xNo_articles);
	}

	protected override void ProcessSave()
	{
		base.ProcessSave();

		// Normalizing first makes the posted bar codes and totals match what the list shows after
		// the save.
		Refresh();

		// Fills #CollectedArticles with one row per bar code and nonzero net quantity. It is
		// spliced into the batch below at {3}, after that temp table is created or cleared.
		string sqlCollectedArticles = Tools.Arguments(@"
					insert into #CollectedArticles (BarCode, Quantity)
					select BarCode, sum(Quantity)
					from ({0}) T
					group by BarCode
					having sum(Quantity) <> 0
				"
				, SqlArticles
			);

		// One batch creates or empties the session temp tables and resolves source and destination
		// stores from the filter store code. It raises an error for a missing store, a bar code
		// missing from ArtBarCodes, a negative net quantity or a missing responsible employee.
		// Notes are built from the destination store name and XFields from CntPersonId and the
		// scanner input source. Article lines go into #StcTrnVchArticles marked Inserted, and the
		// voucher number is taken before the transaction. Only the voucher insert, its id lookup
		// and the collected-status update run inside the transaction.
		string sql = Tools.Arguments(
				@"
					begin try
						declare @FltStrFllCode dtStrFllCode, @SrcStrFllCode dtStrFllCode, @DstStrFllCode dtStrFllCode, @SrcStoreId dtStoreId, @DstStoreId dtStoreId, @DstStrName dtStrName,
							@ErrMessage dtNotes, @Date dtDate, @StcTrnVoucherId dtDocumentId, @StcTrnVoucherNo dtDocumentNo, @StcTrnVchNotes dtNotes, @RspEmployeeId dtEmployeeId, @XFields xml

						if object_id('tempdb..#CollectedArticles') is null
							create table #CollectedArticles
							(
								BarCode dtArtBarCode not null,
								Quantity dtQuantity not null
							)
						else
							delete #CollectedArticles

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

						execute spGetUserFilterStore @FltStrFllCode output

						select @SrcStrFllCode = @FltStrFllCode + {0}, @DstStrFllCode = @FltStrFllCode + {1}

						select @SrcStoreId = Id 
						from Stores
						where FllCode = @SrcStrFllCode

						if @SrcStoreId is null
							select @ErrMessage = dbo.ErrFormat1({6}, @SrcStrFllCode)

						if @ErrMessage is not null
							raiserror (@ErrMessage, 16, 1)				
					
						select @DstStoreId = Id, @DstStrName = Name
						from Stores
						where FllCode = @DstStrFllCode

						if @DstStoreId is null
							select @ErrMessage = dbo.ErrFormat1({6}, @DstStrFllCode)

						if @ErrMessage is not null
							raiserror (@ErrMessage, 16, 1)	

						{3}

						select @ErrMessage = dbo.ErrFormat1({7}, BarCode)
						from #CollectedArticles T
						where not exists (select * from ArtBarCodes where BarCode = T.BarCode)
					
						if @ErrMessage is not null
							raiserror (@ErrMessage, 16, 1)
					
						select @ErrMessage = dbo.ErrFormat1({8}, BarCode)
						from #CollectedArticles
						group by BarCode
						having sum(Quantity) < 0
					
						if @ErrMessage is not null
							raiserror (@ErrMessage, 16, 1)

						select @Date = convert(date, getdate())

						select @RspEmployeeId = Id
						from Employees
						where Code = {2}

						if @RspEmployeeId is null
							select @ErrMessage = dbo.ErrFormat1({9}, {2})

						if @ErrMessage is not null
							raiserror (@ErrMessage, 16, 1)

						select @StcTrnVchNotes = isnull(@StcTrnVchNotes + char(13) + char(10), '') + @DstStrName + ' sunaudojimas'

						select @XFields = 
							dbo.ModifyXFields
								(
									dbo.ModifyXFields
										(
											@XFields,
											'CntPersonId',
											convert(varchar (max), {4})
										),
									'InpSource',
									convert(varchar (max), {5})
								)
						
						insert into #StcTrnVchArticles (ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice, DstUntPrice, DstDiscount, DstVatTariff, DstExtPrice, _ArticleId, _SrcStoreId, _DstStoreId, Inserted, Updated, Deleted)
						select T2.ArticleId, @SrcStoreId, @DstStoreId, T1.Quantity, null, null, null, null, null, null, null, null, isnull(T2.ArticleId, 0), isnull(@SrcStoreId, 0), isnull(@DstStoreId, 0), 1, 0, 0
						from #CollectedArticles T1
							join ArtBarCodes T2 on T2.BarCode = T1.BarCode

						execute spNewStcTrnVoucherNo 0, @StcTrnVoucherNo output

						begin transaction

						execute spStcTrnVouchersIns @Date, @StcTrnVoucherNo, @StcTrnVchNotes, @RspEmployeeId, @XFields

						select @StcTrnVoucherId = Id
						from StcTrnVouchers
						where No = @StcTrnVoucherNo

						execute spUpdStcTrnVchClcStatus @StcTrnVoucherId, {10}

						commit transaction
					end try
					begin catch
						execute spErrHandler
					end catch
				"
				, SourceStoreSuffix.ToSql(), DestinationStoreSuffix.ToSql(), ResponsibleEmployeeCode.ToSql(), sqlCollectedArticles, cntPersonId.ToSql(), Tools.ToInt(InpSource.Option.Scanner).ToSql(), R.xStore_full_code_0_does_not_exist.ToSql(), R.xArticle_bar_code_0_does_not_exist.ToSql(), R.xArticle_with_bar_code_0_collected_quantity_is_negative.ToSql(), R.xEmployee_code_0_does_not_exist.ToSql(), Tools.ToInt(Optimum.Trd.ClcStatus.Option.Collected).ToSql()
			);

		// A raiserror inside the try block jumps to the catch block, so a failed check stops the
		// batch before the transaction begins.
		Settings.Server.Execute(sql);
	}

	protected override void ProcessLongSaveSuccess()
	{
		// Runs after the voucher is saved: the local collection is cleared so the next collection
		// starts empty.
		base.ProcessLongSaveSuccess();

		Messaging.ShowToast(R.mStock_transfer_voucher_saved_successfully);

		Settings.Sqlite.DeleteAll<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>();

		general.articles.Refresh(false);

		// The next voucher's XFields get CntPersonId 0 unless it is set again.
		cntPersonId = 0;
	}

	#endregion

	/********************************************************* SqlArticles **************************************************************/

	private string SqlArticles
	{
		get
		{
			// Builds a union-all select of the local rows. For example, rows A with 2 and B with
			// -1 give "select 'A' BarCode, 2 Quantity union all select 'B', -1", with the values
			// quoted by ToSql. An empty table yields a select with the same columns that returns
			// no rows, so the derived table stays valid SQL.
			var builder = new StringBuilder();

			var articles = Settings.Sqlite.Table<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable();

			if (articles.Any())
			{
				foreach (var x in articles)
					if (builder.Length == 0)
						builder.Append(Tools.Arguments("select {0} BarCode, {1} Quantity", x.Name.ToSql(), x.Quantity.ToSql()));
					else
						builder.Append(Tools.Arguments(" union all select {0}, {1}", x.Name.ToSql(), x.Quantity.ToSql()));
			}
			else
				builder.Append("select '' BarCode, 0 Quantity where 1 = 2");

			return builder.ToString();
		}
	}

	/******************************************************* InsertArticle ***********************************************************/

	protected virtual void InsertArticle(string barCode, decimal quantity)
	{
		// The first pass is local: an exact Name match gets the signed amount. Otherwise an
		// alternative bar code is redirected to its main code with its multiplier. Otherwise a new
		// nameless row is created. When lastRow has no FllName, the second pass asks the server
		// for the article and moves the amount onto its main bar code.
		decimal pckQuantity = 1,
				_quantity;

		// Sign applies here, so with Sign -1 a scan of quantity 1 subtracts 1.
		lastQuantity = Sign * quantity;

		var row = Settings.Sqlite.Table<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable()
						.Where(x => x.Name == barCode).FirstOrDefault();

		if (row != null)
		{
			row.Quantity += lastQuantity;

			lastRow = row;

			// A row whose total reaches exactly zero is removed instead of being kept with
			// quantity 0.
			if (lastRow.Quantity == 0)
				Settings.Sqlite.Delete(lastRow);
			else
				Settings.Sqlite.Update(lastRow);
		}
		else
		{
			// Alternative rows map a bar code to a main bar code, a multiplier and article data.
			// For example, a carton code with Quantity 12 scanned once with Sign -1 subtracts 12
			// from the main code's row.
			var alternativeRow = Settings.Sqlite.Table<CollectArticlesExecute.Trd_Actions_CollectArticles_AlternativeArticles_Row>().AsEnumerable()
						.Where(x => x.BarCode == barCode).FirstOrDefault();

			if (alternativeRow != null)
			{
				lastQuantity *= alternativeRow.Quantity;

				row = Settings.Sqlite.Table<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable()
						.Where(x => x.Name == alternativeRow.MainBarCode).FirstOrDefault();

				if (row != null)
				{
					row.Quantity += lastQuantity;

					lastRow = row;

					if (lastRow.Quantity == 0)
						Settings.Sqlite.Delete(lastRow);
					else
						Settings.Sqlite.Update(lastRow);
				}
				else
				{
					// The name comes from the alternative row, so the server lookup below is
					// skipped; Location is left empty.
					lastRow = new CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row
					{
						Name = alternativeRow.MainBarCode,
						FllName = alternativeRow.FllName,
						Quantity = lastQuantity,
						PckQuantity = alternativeRow.PckQuantity
					};

					Settings.Sqlite.Insert(lastRow);
				}
			}
			else
			{
				// An unknown bar code gets a row with no FllName; that empty name triggers the
				// server lookup below.
				lastRow = new CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row
				{
					Name = barCode,
					Quantity = lastQuantity,
					PckQuantity = pckQuantity
				};

				Settings.Sqlite.Insert(lastRow);
			}
		}

		Articles articles = general.articles;
		articles.Refresh(false);

		for (int i = 0; i < articles.Count; i++)
			if (articles[i].Name == lastRow?.Name)
			{
				articles.ScrollToPosition(i);
				break;
			}

		/**************************************************** BarCode -> Article ****************************************************/

		if (!Tools.HasValue(lastRow.FllName))
		{
			// T3 is the scanned code's ArtBarCodes row and supplies the multiplier; T1 is the same
			// article's main bar code. No row comes back when the scanned code is not in
			// ArtBarCodes, and then the local row stays unnamed and is shown as not existing.
			var article =
				(
					from DataRow x in Tools.GetDataTable(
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

						select T1.BarCode, T3.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, isnull(T2.Code + ' - ', '') + T2.FllName FllName, T4.Location
						from ArtBarCodes T1
							join Articles T2 on T2.Id = T1.ArticleId
							join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = @DflStoreId
						where T1.Main = 1
							and T3.BarCode = {1}
					end try
					begin catch
						execute spErrHandler
					end catch
				"
							, UsrOptionId.ToSql(), barCode.ToSql()
						), Settings.Server).Rows
					select new
					{
						BarCode = Tools.ToStr(x["BarCode"]),
						Quantity = Tools.ToDecimal(x["Quantity"]).Value,
						PckQuantity = Tools.ToDecimal(x["PckQuantity"]).Value,
						FllName = Tools.ToStr(x["FllName"]),
						Location = x["Location"].ToString()
					}
				).FirstOrDefault();

			if (article != null)
			{
				var newFllName = article.FllName;
				var newLocation = article.Location;

				// The server-side multiplier for this bar code replaces lastQuantity; lastQuantity
				// keeps the unmultiplied amount of the first pass until the rows below are adjusted.
				_quantity = Sign * quantity * article.Quantity;
				// The package size replaces the default of 1 given to the first-pass row.
				pckQuantity = article.PckQuantity;

				row = Settings.Sqlite.Table<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable()
							.Where(x => x.Name == article.BarCode).FirstOrDefault();

				if (row != null)
				{
					row.FllName = newFllName;
					row.Location = newLocation;
					// If the scanned code differs from the main code, the first-pass amount sits
					// on the scanned code's row and is removed below, so the full _quantity is
					// added here. If they are equal, this row already holds that amount and only
					// the difference is added. Example: main code M scanned with multiplier 1 adds
					// 1 - 1 = 0 more.
					row.Quantity += _quantity - (barCode != article.BarCode ? 0 : lastQuantity);
					row.PckQuantity = pckQuantity;

					lastRow = row;

					if (lastRow.Quantity == 0)
						Settings.Sqlite.Delete(lastRow);
					else
						Settings.Sqlite.Update(lastRow);
				}
				else
				{
					lastRow = new CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row
					{
						Name = article.BarCode,
						FllName = newFllName,
						Quantity = _quantity,
						PckQuantity = pckQuantity,
						Location = newLocation
					};

					Settings.Sqlite.Insert(lastRow);
				}

				// Example: unknown code C scanned once, multiplier 6, main code M. M gains 6 and C
				// loses the first-pass 1, so C reaches 0 and is deleted. If the C row no longer
				// exists, a row with the negated amount is created instead, so the totals still
				// balance.
				if (barCode != article.BarCode)
				{
					row = Settings.Sqlite.Table<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable()
								.Where(x => x.Name == barCode).FirstOrDefault();

					if (row != null)
					{
						row.Quantity -= lastQuantity;

						if (row.Quantity == 0)
							Settings.Sqlite.Delete(row);
						else
							Settings.Sqlite.Update(row);
					}
					else
					{
						row = new CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row
						{
							Name = barCode,
							Quantity = -lastQuantity,
							PckQuantity = pckQuantity
						};

						Settings.Sqlite.Insert(row);
					}
				}

				// From now on lastQuantity holds the multiplied amount, which UpdateLastArticle
				// must undo.
				lastQuantity = _quantity;

				articles.Refresh(false);

				for (int i = 0; i < articles.Count; i++)
					if (articles[i].Name == lastRow?.Name)
					{
						articles.ScrollToPosition(i);
						break;
					}
			}
		}
	}

	/******************************************************* InsertArticle ***********************************************************/

	// A scanned bar code counts as one unit, signed by Sign.
	private void InsertArticle(string barCode) => InsertArticle(barCode, 1);

	/// <summary>
	/// Used by the add-quantity dialog, which sets barCode to the chosen row's name first; the
	/// buffer is cleared afterwards either way.
	/// </summary>
	private void InsertArticle(decimal quantity)
	{
		try
		{
			InsertArticle(barCode, quantity);
		}
		catch (Exception exc)
		{
			Messaging.ShowError(exc);
		}
		finally
		{
			barCode = string.Empty;
		}
	}

	/******************************************************* UpdateLastArticle ***********************************************************/

	private void UpdateLastArticle(decimal quantity)
	{
		try
		{
			// Replaces the last added amount instead of adding to it. Example: total 10 with
			// lastQuantity 6, new quantity 2 and Sign 1 gives 10 - 6 + 2 = 6 and lastQuantity 2.
			// The entered value is not multiplied by any bar code multiplier.
			lastRow.Quantity = lastRow.Quantity - lastQuantity + quantity * Sign;
			lastQuantity = quantity * Sign;

			if (lastRow.Quantity != 0)
				Settings.Sqlite.Update(lastRow);
			else
				Settings.Sqlite.Delete(lastRow);

			general.articles.Refresh(false);
		}
		catch (Exception exc)
		{
			Messaging.ShowError(exc);
		}
	}

	/******************************************************** ChangeScanningSign ***************************************************/

	private void ChangeScanningSign()
	{
		// Only the icon reflects the current direction; rows already collected are not changed.
		Sign = -Sign;

		if (Sign > 0)
			changeScanningSign.IconId = Resource.Drawable.changePositiveScanningSign;
		else
			changeScanningSign.IconId = Resource.Drawable.changeNegativeScanningSign;
	}

	/******************************************************* ScanWithDeviceCamera ***************************************************/

	private async void ScanWithDeviceCamera()
	{
		try
		{
			// Canceled only after an exception in the continuation; it is passed as the
			// continuation's token.
			var cts = new CancellationTokenSource();

			// The continuation runs on the current synchronization context, so InsertArticle can
			// update the list view. Awaiting it rethrows any exception from the continuation into
			// the outer catch. A canceled scan or empty text inserts nothing.
			await Scanner.Scan(new MobileBarcodeScanningOptions { PureBarcode = true }).ContinueWith(t =>
			{
				try
				{
					if (t.Result != null && Tools.HasValue(t.Result.Text))
					{
						// The sound plays before the insert, so it confirms a read even if the
						// insert then fails.
						Player.Start();
						InsertArticle(t.Result.Text);
					}
				}
				catch (Exception)
				{
					cts.Cancel();

					throw;
				}
			}, cts.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
		}
		catch (Exception exc)
		{
			Messaging.ShowError(exc);
		}
	}

	/******************************************************* SwitchUnknownArticleFilter ***************************************************/

	private void SwitchUnknownArticleFilter()
	{
		// When a filter is set, tapping clears it; otherwise only rows without FllName, meaning
		// unknown articles, are shown. The icon and text show what the next tap will do.
		if (general.articles.Where != null)
		{
			general.articles.Where = null;

			switchUnknownArticleFilter.IconId = Resource.Drawable.warning;
			switchUnknownArticleFilter.Text = R.unknownArticles;
		}
		else
		{
			general.articles.Where = (CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row x) => !Tools.HasValue(x.FllName);

			switchUnknownArticleFilter.IconId = Resource.Drawable.warningSelected;
			switchUnknownArticleFilter.Text = R.knownAndUnknownArticles;
		}

		// Rebuilds the options menu so the changed icon and text appear.
		InvalidateOptionsMenu();

		general.articles.Refresh(false);
	}

	/********************************************************** Sign ****************************************************************/

	protected int Sign {
		// Holds 1 or -1, set in the constructor and flipped only by ChangeScanningSign.
		get;
		private set;
	}

	/********************************************************** StoreId *************************************************************/

	protected virtual int? StoreId => Tools.ToInt(Tools.GetDataCell("select DflStoreId from TrdSettings", Settings.Server));

	#region classes

	/*********************************************************** General ************************************************************/

	protected class General : Page
	{
		/// <summary>
		/// Shared list fragment: Refresh, InsertArticle and the filter switch all reach the rows
		/// through this field.
		/// </summary>
		public Articles articles = new();

		public General() : base(Texts.general)
		{
		}

		protected override void CreatePage()
		{
			AddFragment(articles);
		}

		public override List<XAction> CreateActions()
		{
			List<XAction> list = base.CreateActions();

			// Storing the actions in the activity's fields gives the sign and filter handlers
			// access to them later.
			var activity = (Execute)Activity;

			list.AddRange
			(
				[
					new XAction(R.scanWithDeviceCamera, Resource.Drawable.camera, activity.ScanWithDeviceCamera, true),
					activity.changeScanningSign = new XAction(R.changeScanningSign, Resource.Drawable.changePositiveScanningSign, activity.ChangeScanningSign),
					activity.switchUnknownArticleFilter = new XAction(R.unknownArticles, Resource.Drawable.warning, activity.SwitchUnknownArticleFilter)
				]
			);

			return list;
		}
	}

	/************************************************************ Articles **********************************************************/

	protected class Articles : SqliteListFragment<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>
	{
		private Android.Graphics.Color lastItemBackground;
		private Android.Graphics.Color defaultItemBackground;

		public Articles() : base(true)
		{
			// Each new fragment starts with an empty local collection, discarding rows left from
			// earlier use.
			Settings.Sqlite.DropTable<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>();
			Settings.Sqlite.CreateTable<CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row>();

			lastItemBackground = Colors.LastItemBackground.ToAndroid();
			// Alpha 128 makes both row backgrounds half transparent.
			lastItemBackground.A = 128;

			defaultItemBackground = Colors.PageBackgroundCompact.ToAndroid();
			defaultItemBackground.A = 128;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			try
			{
				base.OnViewCreated(view, savedInstanceState);

				SetSql(() => "select 1 where 1 = 2");
			}
			catch (Exception exc)
			{
				Messaging.ShowError(exc);
			}
		}

		protected override View GetListItemView(int position, View view, ViewGroup parent)
		{
			if (view == null)
				view = Activity.LayoutInflater.Inflate(Resource.Layout.takeArticlesScanningItem, null);

			CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row article = this[position];
			var activity = (Execute)Activity;

			// Compared by Name because lastRow may be another instance than the row shown.
			if (activity.lastRow != null && article.Name == activity.lastRow.Name)
				view.SetBackgroundColor(lastItemBackground);
			else
				view.SetBackgroundColor(defaultItemBackground);

			TextView text = view.FindViewById<TextView>(Resource.Id.name);
			text.Text = article.Name;

			text = view.FindViewById<TextView>(Resource.Id.location);
			text.Text = article.Location;

			text = view.FindViewById<TextView>(Resource.Id.quantity);
			text.Text = Quantity.Format(article.Quantity);
			// A negative total, from scans with Sign -1, is marked with a red background.
			if (article.Quantity < 0)
				text.SetBackgroundColor(Colors.RedBackground.ToAndroid());
			else
				text.SetBackgroundColor(Android.Graphics.Color.Transparent);

			text = view.FindViewById<TextView>(Resource.Id.pckQuantity);
			text.Text = Quantity.Format(article.PckQuantity, article.Quantity);
			// The package-quantity text is hidden when the formatter returns an empty string.
			text.Visibility = text.Text.HasValue() ? ViewStates.Visible : ViewStates.Gone;

			text = view.FindViewById<TextView>(Resource.Id.fllName);
			// An empty FllName means neither the alternative table nor the server knew the bar
			// code.
			if (article.FllName.HasValue())
			{
				text.Text = article.FllName;
				text.SetBackgroundColor(Android.Graphics.Color.Transparent);
			}
			else
			{
				text.Text = R.mArticle_does_not_exist;
				text.SetBackgroundColor(Colors.RedBackground.ToAndroid());
			}

			return view;
		}

		protected override void DoItemLongClick(int position)
		{
			var items = new List<ChoiceDialog.IconItem>();

			// Both actions act on the pressed row; the first one is refused for any row but the
			// last scanned one.
			items.Add(new ChoiceDialog.IconItem(R.editLastQuantity, Resource.Drawable.edit, () => EditLastQuantity(position)));

			items.Add(new ChoiceDialog.IconItem(R.addQuantity, Resource.Drawable.quantity, () => EditTotalQuantity(position)));

			ChoiceDialog.Show(Activity, R.actions, null, items);
		}

		private void EditLastQuantity(int position)
		{
			CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row article = this[position];
			var activity = (Execute)Activity;

			// The editor is pre-filled with the signed, multiplied lastQuantity. Saving multiplies
			// the entered value by Sign again: with Sign -1 the editor shows -1, and entering 3
			// sets lastQuantity to -3.
			var quantity = new Optimum.Trd.Quantity.Editor(R.quantity) { Value = activity.lastQuantity };

			if (activity.lastRow == null || article.Name != activity.lastRow.Name)
				throw new Exception(R.xOnly_last_scanned_article_quantity_could_be_changed);

			EntryDialog.Show(Activity, R.editLastQuantity, null, (List<Entry>)[new(quantity)], Texts.save, () => activity.UpdateLastArticle(quantity.Value.Value));
		}

		private void EditTotalQuantity(int position)
		{
			int defaultQuantity = 1;

			{
				CollectArticlesExecute.Trd_Actions_CollectArticles_Articles_Row article = this[position];
				var activity = (Execute)Activity;

				var quantity = new Optimum.Trd.Quantity.Editor(R.quantity) { Value = defaultQuantity };

				// The add-quantity path reuses the scanner buffer: saving runs the full
				// InsertArticle with this name, and canceling clears the buffer.
				activity.barCode = article.Name;

				EntryDialog.Show(Activity, R.addQuantity, null, (List<Entry>)[new(quantity)], Texts.save, () => activity.InsertArticle(quantity.Value.Value), () => activity.barCode = string.Empty);
			}
		}
	}

	/*********************************************** Trd_Actions_CollectArticles_Articles_Row *********************************************/

	public class Trd_Actions_CollectArticles_Articles_Row : ISqliteRow
	{
		/// <summary>
		/// sqlite-net key; rows are found by Name, which holds the bar code, not by Id.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string Name { get; set; }
		public string FllName { get; set; }
		public decimal Quantity { get; set; }
		public decimal PckQuantity { get; set; }
		public string Location { get; set; }

		public bool MatchFilter(string filterText)
		{
			// The list's text filter excludes no row.
			return true;
		}
	}

	#endregion

	#region IScanner

	private Scanner Scanner {
		get {
			// Created on first camera scan and reused afterwards.
			if (_scanner == null)
				_scanner = new Scanner(Application);
			return _scanner;
		}
	}

	#endregion

	#region Player

	private MediaPlayer Player {
		get {
			// Created once from the raw scanner sound resource and replayed on each camera scan.
			if (_player == null)
				_player = MediaPlayer.Create(this, Resource.Raw.scanner_sound_effect);
			return _player;
		}
	}

	#endregion
}
