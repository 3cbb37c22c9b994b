/*
 * Runs a document-checking session on a handheld: the caller passes article ids, quantities and
 * locations through Show, and the user scans bar codes against them. Show parks its arguments in
 * static fields, and OnCreate moves them into the instance and reports a Collecting status. The
 * Articles fragment then loads the document rows into a local SQLite table with ClcQuantity 0.
 * Scans from the key-event reader, the camera or the menu all go through InsertArticle, which
 * edits that table and records lastRow and lastQuantity for highlighting and later correction.
 * Saving first calls Refresh to re-resolve every row on the server, then compares ClcQuantity with
 * DcmQuantity, picks a status, and writes per-bar-code totals plus that status in one batch.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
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

namespace Optimum.Trd.Actions.CollectDocumentArticles
{
	/// <summary>
	/// The listed keyboard changes are handled by the activity itself, so attaching or hiding a
	/// hardware keyboard does not recreate it and wipe the fields below.
	/// </summary>
	[Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	class Execute : Optimum.Library.PageActivity, ISave, IRefresh
	{
		/// <summary>
		/// Hand-off slots between Show and OnCreate, because the Intent carries no extras. Two Show
		/// calls before OnCreate runs would make the second overwrite the first.
		/// </summary>
		protected static String _title;
		protected static Int32? _documentType;
		protected static String _documentNo;
		protected static List<DocumentArticle> _items;
		protected static Action<Execute> _validateHandler;
		protected static Action _saveHandler;
		protected static Action _cancelHandler;

		/// <summary>
		/// Per-instance copies taken in OnCreate; everything after OnCreate reads these, never the
		/// static slots.
		/// </summary>
		protected String title;
		protected Int32? documentType;
		protected String documentNo;
		protected List<DocumentArticle> items;
		protected Action<Execute> validateHandler;
		protected Action saveHandler;
		protected Action cancelHandler;

		/// <summary>
		/// Either 1 or -1, starting at 1 and flipped by ChangeScanningSign; every scanned or edited
		/// quantity is multiplied by it, so -1 removes units instead of adding them.
		/// </summary>
		protected Int32 Sign { get; private set; }
        /// <summary>
        /// Collects characters from key events until the suffix character arrives.
        /// InsertCollectedQuantity and AssignBarCode also stash a row's bar code here for their
        /// dialog callbacks, which read it and reset it to empty.
        /// </summary>
        private String barCode = String.Empty;
		public General general;
		/// <summary>
		/// Signed quantity that the latest insert added to lastRow, after any multiplier was
		/// applied; UpdateLastArticle subtracts it to replace the last scan.
		/// </summary>
		protected Decimal lastQuantity;
		/// <summary>
		/// Row changed by the latest insert or assignment; the list highlights it and scrolls to
		/// it, and EditLastQuantity allows edits only on it.
		/// </summary>
		protected Trd_Actions_CollectDocumentArticles_Articles_Row lastRow;
		/// <summary>
		/// Assigned in General.CreateActions, so these stay null until the page has built its
		/// actions; the filter switches use their Text as state.
		/// </summary>
		private XAction changeScanningSign;
		/// <summary>
		/// Starts as Collecting; ValidateSave sets Missed or Collected just before saving, and
		/// ProcessSave sends it.
		/// </summary>
		private ClcStatus.Option clcStatus = ClcStatus.Option.Collecting;
		private XAction switchArticleFilter;
		private XAction switchUnknownArticleFilter;

		public Execute() : base(false)
		{
			// Scanning starts in adding mode.
			Sign = 1;
		}

		#region Events
		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(null);

				// Copy, then clear the static slots so a later launch cannot pick up this
				// session's items or handlers.
				title = _title;
				documentType = _documentType;
				documentNo = _documentNo;
				items = _items;
				validateHandler = _validateHandler;
				saveHandler = _saveHandler;
				cancelHandler = _cancelHandler;

				_title = null;
				_documentType = null;
				_documentNo = null;
				_items = null;
				_validateHandler = null;
				_saveHandler = null;
				_cancelHandler = null;

				// Marks the document as Collecting when a type and number were given; SqlClcStatus
				// returns an empty string otherwise, so nothing is executed.
				var sql = SqlClcStatus(clcStatus);
				if (sql.HasValue())
					Settings.Server.Execute(sql);
			}
			catch (Exception exception)
			{
				Messaging.ShowError(exception);
			}
		}

		protected override void OnResume()
		{
			try
			{
				base.OnResume();

				// Reapplied on every resume, not only on creation.
				CustomTitle(title);
			}
			catch (Exception exception)
			{
				Messaging.ShowError(exception);
			}
		}

		public override void OnBackPressed()
		{
			try
			{
				// Leaving needs confirmation. On yes, cancelHandler runs first, then the
				// NoCollection status is sent, and only then does the activity close; if the
				// status call throws, the error is shown and the activity stays open.
				Messaging.ShowQuestion
				(
					R.mAre_you_sure_you_want_to_cancel_collect_document_articles,
					this,
					() => 
					{
						try
						{
							if (cancelHandler != null)
								cancelHandler();

							var sql = SqlClcStatus(ClcStatus.Option.NoCollection);
							if (sql.HasValue())
								Settings.Server.Execute(sql);

							base.OnBackPressed();
						}
						catch (Exception exception)
						{
							Messaging.ShowError(exception);
						}
					}
				);
			}
			catch (Exception exception)
			{
				Messaging.ShowError(exception);
			}
		}

		/// <summary>
		/// Builds a bar code from key events: characters are appended by DisplayLabel, and the
		/// suffix character triggers the insert. For example keys 1, 2, 3 then the suffix give
		/// barCode "123"; if ParseQuantityBarCode yields no quantity, InsertArticle("123", 1) runs.
		/// </summary>
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (Settings.IsBarCodeCharacter((Char)e.UnicodeChar))			
				barCode += e.DisplayLabel;
			else if (Settings.IsBarCodeSuffix((Char)e.UnicodeChar))
			{
				try
				{
					Settings.ParseQuantityBarCode(barCode, out var itemCode, out var itemQuantity);

					InsertArticle(itemCode, itemQuantity ?? 1);
				}
				catch (Exception exception)
				{
					Messaging.ShowError(exception);
				}
				finally
				{
					// Cleared even when parsing or inserting fails, so a bad scan does not prefix
					// the next one.
					barCode = String.Empty;
				}
			}

			// Every key except Back is reported as handled, so scanner keystrokes do not reach
			// other handlers.
			if (keyCode == Keycode.Back)
				return base.OnKeyDown(keyCode, e);

			return true;
		}
		#endregion

		#region Base
		protected override List<Page> CreatePages()
		{
			return new List<Page>
			(
				new Page[]
				{
					general = new General()
				}
			);
		}

        /// <summary>
        /// Re-resolves the local rows through the server. Q1 maps each row to an article by any of
        /// its bar codes, multiplying by that bar code's Quantity, or by matching "Code - FllName",
        /// and switches to the article's main bar code. Q2 sums per bar code, article and location.
        /// Q3 names and numbers the rows. Example: a row for bar code X with 2, where X has
        /// Quantity 6 and main bar code M, becomes M with 12.
        /// </summary>
        public void Refresh()
        {
            var sql = Tools.Arguments
			(
				@"
					;with Q1 (BarCode, ArticleId, Location, ClcQuantity, DcmQuantity) as
					(
						select
							case
								when T2.ArticleId is not null then (select BarCode from ArtBarCodes where ArticleId = T2.ArticleId and Main = 1)
								when T3.Id is not null then (select BarCode from ArtBarCodes where ArticleId = T3.Id and Main = 1)
								else T1.BarCode
							end BarCode,
							isnull(T2.ArticleId, T3.Id), T1.Location, T1.Quantity * isnull(T2.Quantity, 1), T1.DcmQuantity
						from ({0}) T1
							left join ArtBarCodes T2 on T2.BarCode = T1.BarCode
							left join Articles T3 on isnull(T3.Code + ' - ', '') + T3.FllName = T1.FllName
					),
					Q2 (BarCode, ArticleId, Location, ClcQuantity, DcmQuantity) as
					(
						select BarCode, ArticleId, Location, sum(ClcQuantity), max(DcmQuantity)
						from Q1
						group by BarCode, ArticleId, Location
					),
					Q3 (BarCode, FllName, Location, ClcQuantity, DcmQuantity, DcmPckQuantity, RowNo) as
					(
						select isnull(T3.BarCode, T1.BarCode) BarCode, isnull(T2.Code + ' - ', '') + T2.FllName FllName, T1.Location, T1.ClcQuantity, T1.DcmQuantity, isnull(T2.PckQuantity, 1),
							row_number() over 
								(
									order by 
										case 
											when exists (select * from Q1 where Location is not null) then 
												case 
													when T1.Location is not null then 0 
													else 1 
												end
											else 1
										end,
										T1.Location, T3.BarCode, T2.FllName
								)
						from Q2 T1
							left join Articles T2 on T2.Id = T1.ArticleId
							left join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId and T3.Main = 1
					)
					select RowNo Id, RowNo + 1000000 Name, BarCode, FllName, Location, DcmQuantity, DcmPckQuantity, ClcQuantity
					from Q3
				",
				SqlArticles
			);            
			
			// GetDataTable runs once; the Select is lazy, so Any and InsertAll each map the same
			// DataTable rows again without another server call.
			var row = Tools
                .GetDataTable(sql, Settings.Server)
                .Rows
                .OfType<DataRow>()
                .AsEnumerable()
                .Select
                    (
                        x => new Trd_Actions_CollectDocumentArticles_Articles_Row
                        {
                            Id = x["Id"].ToInt()!.Value,
                            Name = x["Name"].ToString(),
                            BarCode = x["BarCode"].ToString(),
                            FllName = x["FllName"].ToString(),
                            Location = x["Location"].ToString(),
                            ClcQuantity = Convert.ToDecimal(x["ClcQuantity"]),
                            DcmQuantity = Convert.ToDecimal(x["DcmQuantity"]),
                            DcmPckQuantity = Convert.ToDecimal(x["DcmPckQuantity"])
                        }
                    );

            // The table is rebuilt only when the server returned rows; an empty result leaves the
            // local rows untouched.
            if (row != null && row.Any())
            {
                Settings.Sqlite.DropTable<Trd_Actions_CollectDocumentArticles_Articles_Row>();
                Settings.Sqlite.CreateTable<Trd_Actions_CollectDocumentArticles_Articles_Row>();
                Settings.Sqlite.InsertAll(row);

                // New rows get new ids, so the last row is found again by bar code, or by name
                // when it had no bar code.
                var previousRow = lastRow;
                if (previousRow != null)
                    lastRow = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => previousRow.BarCode.HasValue() ? x.BarCode == previousRow.BarCode : x.FllName == previousRow.FllName).FirstOrDefault();

                // Reloads the list and scrolls to the re-found last row; if it was not found,
                // lastRow is null and no scroll happens.
                var articles = general.articles;
                articles.Refresh(false);

                for (Int32 i = 0; i < articles.Count; i++)
                    if (articles[i].BarCode == lastRow?.BarCode)
                    {
                        articles.ScrollToPosition(i);
                        break;
                    }
            }
        }

        protected override void SetData()
        {
        }

        public override void Save()
        {
			// Saving always goes through validation, which also refreshes the rows from the
			// server.
			ValidateSave();
        }

		protected override void ValidateSave()
		{
			// Refresh runs before comparing, so the comparison sees quantities merged onto main
			// bar codes, not raw scans.
			Refresh();

			base.ValidateSave();

            // Without a custom handler, any row whose ClcQuantity differs from DcmQuantity asks
            // for confirmation and saves as Missed; if all rows match, it saves as Collected at
            // once. With a handler, this check and the status choice are skipped and the handler
            // gets the activity.
            if (validateHandler == null)
            {
                var items = general.articles;
                var ok = true;
                for (Int32 i = 0; i < items.Count; i++)
                    if (items[i].ClcQuantity != items[i].DcmQuantity)
                    {
                        ok = false;
                        break;
                    }
                if (!ok)							
					Messaging.ShowWarningQuestion
					(
						R.mCollected_articles_or_quantity_do_not_match_document,
						this,
						() =>
						{
							clcStatus = ClcStatus.Option.Missed;
							// Runs only if the user confirms the warning; declining leaves the
							// session open with nothing written.
							Save2();
						}
					);
				else
				{
					clcStatus = ClcStatus.Option.Collected;
					Save2();
				}
			}
            else
                validateHandler(this);
		}

		/// <summary>
		/// Public so code outside this class can start the save; errors from starting the long save
		/// are shown rather than thrown.
		/// </summary>
		public void Save2()
		{
			try
			{
				ProcessLongSave();
			}
			catch (Exception exception)
			{
				Messaging.ShowError(exception);
			}
		}

        /// <summary>
        /// One server batch in a try/catch: delete the current login's BarCodes rows, then insert
        /// quantities summed per bar code. Null bar codes become '' and zero totals are dropped, so
        /// rows of 3 and -3 for one code write nothing. Rows without a bar code all collapse into
        /// the single '' row. The status update is added at the end, or nothing is added when
        /// SqlClcStatus is empty.
        /// </summary>
        protected override void ProcessSave()
        {
            base.ProcessSave();

			var sql =
			$@"
					begin try
						delete BarCodes
						where UserId = suser_sname()

						insert into BarCodes (UserId, BarCode, Quantity)
						select suser_sname(), isnull(BarCode, ''), sum(Quantity)
						from ({this.SqlArticles}) T
						group by BarCode
						having sum(Quantity) <> 0

						{SqlClcStatus(this.clcStatus)}
					end try
					begin catch
						execute spErrHandler
					end catch	
				";

            Settings.Server.Execute(sql);
        }

		/// <summary>
		/// Runs after the long save succeeds: the caller's saveHandler runs first, then the toast,
		/// then the activity closes.
		/// </summary>
		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();

			if (saveHandler != null)
				saveHandler();

			Messaging.ShowToast(R.mBar_codes_were_saved_to_server_successfully);

			Finish();
		}

        /// <summary>
        /// Turns every local row into literal values joined with union all, with column names only
        /// on the first select because a union takes its names from that one. ClcQuantity is
        /// exposed as Quantity. An empty table yields a select that returns no rows but still has
        /// the expected columns, so the queries that embed it still parse.
        /// </summary>
        private string SqlArticles
        {
            get
            {
                StringBuilder sql = new StringBuilder();

                var row = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable();
                if (row.Any())
                {
                    foreach (var x in row)
                        if (sql.Length == 0)
                            sql.Append
                            (
                                Tools.Arguments
                                (
@"select {0} BarCode, {1} FllName, {2} Quantity, {3} DcmQuantity, {4} Location",
                                    x.BarCode.ToSql(),
                                    x.FllName.ToSql(),
                                    x.ClcQuantity.ToSql(),
                                    x.DcmQuantity.ToSql(),
                                    x.Location.ToSql()
                                )
                            );
                        else
                            sql.Append
                            (
                                Tools.Arguments
                                (
@" union all select {0}, {1}, {2}, {3}, {4}",
                                    x.BarCode.ToSql(),
                                    x.FllName.ToSql(),
                                    x.ClcQuantity.ToSql(),
                                    x.DcmQuantity.ToSql(),
                                    x.Location.ToSql()
                                )
                            );
                }
                else
                    sql.Append("select '' BarCode, '' FllName, 0 Quantity, 0 DcmQuantity, '' Location where 1 = 2");

                return sql.ToString();
            }
        }

		private string SqlClcStatus(ClcStatus.Option clcStatus)
		{
			var sql = "";

			if (documentType.HasValue && documentNo.HasValue())
			{				
				if (documentType == Tools.ToInt(DocumentType.Option.Order))
					sql = 
					$@"
						declare @DocumentId dtDocumentId

						select @DocumentId = Id
						from Orders
						where No = {documentNo.ToSql()}

						execute spUpdOrdClcStatus @DocumentId, {clcStatus.ToInt().ToSql()}
					";
				else if (documentType == Tools.ToInt(DocumentType.Option.Invoice))
					sql = 
					$@"
						declare @DocumentId dtDocumentId

						select @DocumentId = Id
						from Invoices
						where No = {documentNo.ToSql()}

						execute spUpdInvClcStatus @DocumentId, {clcStatus.ToInt().ToSql()}
					";
				else if (documentType == Tools.ToInt(DocumentType.Option.Returning))
					sql = 
					$@"
						declare @DocumentId dtDocumentId

						select @DocumentId = Id
						from Returnings
						where No = {documentNo.ToSql()}

						execute spUpdRtrClcStatus @DocumentId, {clcStatus.ToInt().ToSql()}
					";
				else if (documentType == Tools.ToInt(DocumentType.Option.PurchaseOrder))
					sql = 
					$@"
						declare @DocumentId dtDocumentId

						select @DocumentId = Id
						from PrcOrders
						where No = {documentNo.ToSql()}

						execute spUpdPrcOrdClcStatus @DocumentId, {clcStatus.ToInt().ToSql()}
					";
				else if (documentType == Tools.ToInt(DocumentType.Option.PurchaseInvoice))
					sql = 
					$@"
						declare @DocumentId dtDocumentId

						select @DocumentId = Id
						from PrcInvoices
						where No = {documentNo.ToSql()}

						execute spUpdPrcInvClcStatus @DocumentId, {clcStatus.ToInt().ToSql()}
					";
				else if (documentType == Tools.ToInt(DocumentType.Option.PurchaseReturning))
					sql = 
					$@"
						declare @DocumentId dtDocumentId

						select @DocumentId = Id
						from PrcReturnings
						where No = {documentNo.ToSql()}

						execute spUpdPrcRtrClcStatus @DocumentId, {clcStatus.ToInt().ToSql()}
					";
				else if (documentType == Tools.ToInt(DocumentType.Option.StockReceiptVoucher))
					sql = 
					$@"
						declare @DocumentId dtDocumentId

						select @DocumentId = Id
						from StcRcpVouchers
						where No = {documentNo.ToSql()}

						execute spUpdStcRcpVchClcStatus @DocumentId, {clcStatus.ToInt().ToSql()}
					";
				else if (documentType == Tools.ToInt(DocumentType.Option.StockExpenditureVoucher))
					sql = 
					$@"
						declare @DocumentId dtDocumentId

						select @DocumentId = Id
						from StcExpVouchers
						where No = {documentNo.ToSql()}

						execute spUpdStcExpVchClcStatus @DocumentId, {clcStatus.ToInt().ToSql()}
					";
				else
					sql = 
					$@"
						declare @DocumentId dtDocumentId

						select @DocumentId = Id
						from StcTrnVouchers
						where No = {documentNo.ToSql()}

						execute spUpdStcTrnVchClcStatus @DocumentId, {clcStatus.ToInt().ToSql()}
					";
			}

			return sql;
		}
		#endregion

		#region BarCode
		/// <summary>
		/// Adds a scan to the local table: first to a row with the same bar code; otherwise,
		/// through the CollectArticles alternative table, multiplied onto the row with the main bar
		/// code; otherwise as a new unnamed row. Rows whose two quantities both reach zero are
		/// deleted. If the resulting row is still unnamed, the server is asked which article the
		/// bar code belongs to, and the quantity is moved onto that article's main bar code row.
		/// </summary>
		protected virtual void InsertArticle(String barCode, Decimal quantity)
        {
			String fllName;			
			// Pack quantity used for unnamed rows, replaced when the server knows the article.
			var dcmPckQuantity = 1m;
			var clcQuantity = 0m;
            lastQuantity = Sign * quantity;

            // The filter runs in memory over all rows, after AsEnumerable, not in SQLite.
            var row = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == barCode).FirstOrDefault();
            if (row != null)
            {
                row.ClcQuantity += lastQuantity;
                lastRow = row;
                if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
                    Settings.Sqlite.Delete(lastRow);
                else
                    Settings.Sqlite.Update(lastRow);
            }
            else
            {
                var alternativeRow = Settings
                    .Sqlite
                    .Table<CollectArticles.Execute.Trd_Actions_CollectArticles_AlternativeArticles_Row>()
                    .AsEnumerable()
                    .Where(x => x.BarCode == barCode)
                    .FirstOrDefault();

                if (alternativeRow != null)
                {
                    // Example: an alternative code with Quantity 12 scanned once in adding mode
                    // adds 12 to the main bar code row, and lastQuantity becomes 12.
                    lastQuantity *= alternativeRow.Quantity;

                    row = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == alternativeRow.MainBarCode).FirstOrDefault();
                    if (row != null)
                    {
                        row.ClcQuantity += lastQuantity;
                        lastRow = row;
                        if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
                            Settings.Sqlite.Delete(lastRow);
                        else
                            Settings.Sqlite.Update(lastRow);
                    }
                    else
                    {
                        lastRow = new Trd_Actions_CollectDocumentArticles_Articles_Row
                        {
							BarCode = alternativeRow.MainBarCode,
							FllName = alternativeRow.FllName,
							ClcQuantity = lastQuantity,
							DcmQuantity = 0,
							DcmPckQuantity = alternativeRow.PckQuantity
						};

						Settings.Sqlite.Insert(lastRow);
                    }
                }
                else
                {
                    lastRow = new Trd_Actions_CollectDocumentArticles_Articles_Row
                    {
                        BarCode = barCode,
                        ClcQuantity = lastQuantity,
                        DcmQuantity = 0,
                        DcmPckQuantity = dcmPckQuantity
                    };

                    Settings.Sqlite.Insert(lastRow);
                }
            }

            var articles = general.articles;
            articles.Refresh(false);

            for (Int32 i = 0; i < articles.Count; i++)
                if (articles[i].BarCode == lastRow?.BarCode)
                {
                    articles.ScrollToPosition(i);
                    break;
                }

            // Only unnamed rows trigger the server lookup. T1 is the article's main bar code, T3
            // is the scanned one with its unit multiplier. No result leaves the row unnamed, and
            // the list shows it as a missing article.
            if (!lastRow.FllName.HasValue())
            {
                var article = Tools
                .GetDataTable(
	                $@"
						select T1.BarCode, T3.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, isnull(T2.Code + ' - ', '') + T2.FllName FllName
						from ArtBarCodes T1
							join Articles T2 on T2.Id = T1.ArticleId
							join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId
						where T1.Main = 1
							and T3.BarCode = {barCode.ToSql()}
					",
	                Settings.Server
                )
                .Rows
                .OfType<DataRow>()
                .Select(x => new { BarCode = x["BarCode"].ToStr(), Quantity = x["Quantity"].ToDecimal()!.Value, PckQuantity = x["PckQuantity"].ToDecimal()!.Value, FllName = x["FllName"].ToStr() })
                .FirstOrDefault();

                if (article != null)
                {
                    fllName = article.FllName;
                    // Example: scanning X once, where X has Quantity 6, gives 6 for the main bar
                    // code row.
                    clcQuantity = Sign * quantity * article.Quantity;
                    dcmPckQuantity = article.PckQuantity;

                    row = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == article.BarCode).FirstOrDefault();
                    if (row != null)
                    {
                        row.FllName = fllName;
                        // When the scanned code is itself the main one, the row already holds
                        // lastQuantity from the steps above, so it is subtracted to avoid counting
                        // twice: new row M with 1, multiplier 1, gives 1 + 1 - 1 = 1. For another
                        // code nothing is subtracted.
                        row.ClcQuantity = row.ClcQuantity + clcQuantity - (barCode == article.BarCode ? lastQuantity : 0);
                        row.DcmPckQuantity = dcmPckQuantity;
						lastRow = row;

						if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
							Settings.Sqlite.Delete(lastRow);
						else
							Settings.Sqlite.Update(lastRow);
					}
                    else
                    {
                        lastRow = new Trd_Actions_CollectDocumentArticles_Articles_Row
                        {
							BarCode = article.BarCode,
							FllName = fllName,
							ClcQuantity = clcQuantity,
							DcmQuantity = 0,
							DcmPckQuantity = dcmPckQuantity
						};

						Settings.Sqlite.Insert(lastRow);
					}

                    // Takes the raw scan back off the scanned code's own row. The row inserted
                    // above with exactly lastQuantity drops to zero and is deleted, or a negative
                    // row is created if none exists.
                    if (barCode != article.BarCode)
                    {                        
                        row = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == barCode).FirstOrDefault();
                        if (row != null)
                        {
                            row.ClcQuantity -= lastQuantity;
                            if (row.ClcQuantity == 0 && row.DcmQuantity == 0)
                                Settings.Sqlite.Delete(row);
                            else
                                Settings.Sqlite.Update(row);
                        }
                        else
                        {
                            row = new Trd_Actions_CollectDocumentArticles_Articles_Row
                            {
								BarCode = barCode,
								ClcQuantity = -lastQuantity,
								DcmQuantity = 0,
								DcmPckQuantity = dcmPckQuantity
							};

							Settings.Sqlite.Insert(row);
						}
                    }

                    // From here on, the last quantity is the converted amount on the main row, so
                    // editing the last quantity works in the article's units.
                    lastQuantity = clcQuantity;

                    articles = general.articles;
                    articles.Refresh(false);

                    for (Int32 i = 0; i < articles.Count; i++)
                        if (articles[i].BarCode == lastRow?.BarCode)
                        {
                            articles.ScrollToPosition(i);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Only changes an existing row with exactly this name; when none matches, nothing is
        /// inserted and lastQuantity and lastRow keep their old values, but the list is still
        /// refreshed.
        /// </summary>
        private void InsertArticleWithoutBarCode(String fllName, Decimal quantity)
        {
            var row = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.FllName == fllName).FirstOrDefault();
            if (row != null)
            {
                lastQuantity = Sign * quantity;
                row.ClcQuantity += lastQuantity;
                lastRow = row;
				if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
					Settings.Sqlite.Delete(lastRow);
				else
					Settings.Sqlite.Update(lastRow);
            }

            var articles = general.articles;
            articles.Refresh(false);

            for (Int32 i = 0; i < articles.Count; i++)
                if (articles[i].FllName == fllName)
                {
                    articles.ScrollToPosition(i);
                    break;
                }
        }

        /// <summary>
        /// Uses the bar code stashed in the field by InsertCollectedQuantity and always clears it
        /// afterwards, even on failure.
        /// </summary>
        private void InsertArticle(Decimal quantity)
        {
            try
            {
				InsertArticle(this.barCode, quantity);
            }
            catch (Exception exception)
            {
                Messaging.ShowError(exception);
            }
            finally
            {
                barCode = String.Empty;
            }
        }

        /// <summary>
        /// Replaces, not adds to, the last scan: subtract lastQuantity, then add the new value
        /// times the current Sign. Example: row at 6 from a scan of 6, edited to 4 → 6 - 6 + 4 = 4,
        /// and lastQuantity becomes 4. Sign is read now, so flipping it after scanning changes the
        /// sign of the edit.
        /// </summary>
        private void UpdateLastArticle(Decimal quantity)
        {
            try
            {
                lastRow.ClcQuantity = lastRow.ClcQuantity - lastQuantity + quantity * Sign;
                lastQuantity = quantity * Sign;

                if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
                    Settings.Sqlite.Delete(lastRow);
                else
                    Settings.Sqlite.Update(lastRow);

                general.articles.Refresh(false);
            }
            catch (Exception exception)
            {
                Messaging.ShowError(exception);
            }
        }

        private void ChangeScanningSign()
        {
            // The icon shows the current mode; the menu picks up the change when it is next drawn.
            Sign *= -1;

            if (Sign > 0)
                changeScanningSign.IconId = Resource.Drawable.ic_add;
            else
                changeScanningSign.IconId = Resource.Drawable.ic_subtract;
        }

		/// <summary>
		/// Lets the user pick an article restricted by the Product = 1 condition, then adds one
		/// unit under its main bar code through the normal scan path.
		/// </summary>
		private void InsertArticleAction()
		{
			var articleId = new Optimum.Trd.ArticleId.Editor(R.article) { SqlWhere = "Articles.Product = 1" };

			EntryDialog.Show
			(
				this,
				R.insertArticle,
				null,
				new List<Entry>
				{
					new Entry(articleId)
				},
				Texts.save,
				() => InsertArticleAction(articleId.Value)
			);
		}

		private void InsertArticleAction(Int32? articleId)
		{
			try
			{
				// An article with no main bar code cannot be added this way and raises an error
				// shown to the user.
				var barCode = Tools.GetDataCell(
				 	    Tools.Arguments
				    	(
							@"select BarCode from ArtBarCodes where ArticleId = {0} and Main = 1",
							articleId
						),
						Settings.Server
                ).ToStr();
				if (barCode.HasValue())
					InsertArticle(barCode, 1);
				else
					throw new Exception(R.xArticle_bar_code_is_not_specified);
			}
			catch (Exception exception)
			{
				Messaging.ShowError(exception);
			}
		}

        private MediaPlayer _player;
        private Library.Scanner _scanner;
        /// <summary>
        /// Scanner and sound player are created on first use and kept for the life of the activity.
        /// </summary>
        private Library.Scanner Scanner
        {
            get
            {
                if (_scanner == null)
                    _scanner = new Library.Scanner(this.Application);
                return _scanner;
            }
        }

        private MediaPlayer Player
        {
            get
            {
                if (_player == null)
                    _player = MediaPlayer.Create(this, Resource.Raw.le);
                return _player;
            }
        }

        /// <summary>
        /// The continuation runs on the UI synchronization context, so InsertArticle can refresh
        /// the list. An empty or missing result is ignored. The sound plays before parsing, so it
        /// also plays for codes that later fail. An exception in the continuation is rethrown,
        /// which faults the awaited task and lands in the outer catch that shows it.
        /// </summary>
        private async void ScanWithDeviceCamera()
        {
            try
            {
                var cts = new CancellationTokenSource();

                await Scanner.Scan
                (
                    new MobileBarcodeScanningOptions
                    {
                        PureBarcode = true
                    }
                )
                .ContinueWith
                (
                    t =>
                    {
                        try
                        {
                            if
                            (
                                t.Result != null &&
                                t.Result.Text.HasValue()
                            )
                            {
                                Player.Start();

                                Settings.ParseQuantityBarCode(t.Result.Text, out var itemCode, out var itemQuantity);

                                InsertArticle(itemCode, itemQuantity ?? 1);
                            }
                        }
                        catch (Exception)
                        {
                            cts.Cancel();
                            throw;
                        }
                    },
                    cts.Token,
                    TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext()
                );
            }
            catch (Exception exception)
            {
                Messaging.ShowError(exception);
            }
        }

        /// <summary>
        /// Each button's Text names the mode a tap switches to: Text equal to
        /// collectedAndNotCollectedArticles means the mismatch-only filter is on, and Text equal to
        /// knownAndUnknownArticles on the other button means the unnamed-only filter is on. Each
        /// switch rebuilds the full predicate from both states, since there is only one Where.
        /// </summary>
        private void SwitchArticleFilter()
        {
            if (switchArticleFilter.Text == R.collectedAndNotCollectedArticles)
            {
                if (switchUnknownArticleFilter.Text == R.knownAndUnknownArticles)
                    general.articles.Where = x => !x.FllName.HasValue();
                else
                    general.articles.Where = null;
                switchArticleFilter.IconId = R.Drawables.collectDocumentArticlesFilterNotCollectedArticles;
                switchArticleFilter.Text = R.notCollectedArticles;
            }
            else
            {
                if (switchUnknownArticleFilter.Text == R.knownAndUnknownArticles)
                    general.articles.Where = x => x.DcmQuantity != x.ClcQuantity && !x.FllName.HasValue();
                else
                    general.articles.Where = x => x.DcmQuantity != x.ClcQuantity;
                switchArticleFilter.IconId = R.Drawables.collectDocumentArticlesFilterCollectedAndNotCollectedArticles;
                switchArticleFilter.Text = R.collectedAndNotCollectedArticles;
            }

            // Redraws the menu so the new icon and text appear.
            InvalidateOptionsMenu();

            general.articles.Refresh(false);
        }

        /// <summary>
        /// Mirror of SwitchArticleFilter: toggles the unnamed-only condition and keeps the mismatch
        /// condition as the other button's Text shows it.
        /// </summary>
        private void SwitchUnknownArticleFilter()
        {
            if (switchUnknownArticleFilter.Text == R.knownAndUnknownArticles)
            {
                if (switchArticleFilter.Text == R.collectedAndNotCollectedArticles)
                    general.articles.Where = x => x.DcmQuantity != x.ClcQuantity;
                else
                    general.articles.Where = null;
                switchUnknownArticleFilter.IconId = R.Drawables.collectDocumentArticlesArticlesFilterUnknownArticles;
                switchUnknownArticleFilter.Text = R.unknownArticles;
            }
            else
            {
                if (switchArticleFilter.Text == R.collectedAndNotCollectedArticles)
                    general.articles.Where = x => x.DcmQuantity != x.ClcQuantity && !x.FllName.HasValue();
                else
                    general.articles.Where = x => !x.FllName.HasValue();
                switchUnknownArticleFilter.IconId = R.Drawables.collectDocumentArticlesFilterCollectedAndNotCollectedArticles;
                switchUnknownArticleFilter.Text = R.knownAndUnknownArticles;
            }

            InvalidateOptionsMenu();

            general.articles.Refresh(false);
        }
		#endregion

		#region Static methods
		/// <summary>
		/// documentType and documentNo are optional; without both, no status is sent to the server.
		/// An empty item list is rejected with ArgumentNullException, the same as null.
		/// </summary>
		public static void Show(Context context, String title, Int32? documentType, String documentNo, List<DocumentArticle> items, Action<Execute> validateHandler, Action saveHandler, Action cancelHandler = null)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (!title.HasValue())
				throw new ArgumentNullException(nameof(title));
			if (items == null || !items.Any())
				throw new ArgumentNullException(nameof(items));
			
			_title = title;
			_documentType = documentType;
			_documentNo = documentNo;
			_items = items;
			_validateHandler = validateHandler;
			_saveHandler = saveHandler;
			_cancelHandler = cancelHandler;

			// The arguments travel only through the static slots; OnCreate of the started activity
			// picks them up.
			context.StartActivity(new Intent(context, typeof(Execute)));
		}
		#endregion

		#region Subclasses
		/// <summary>
		/// One expected document line. A quantity of zero or below throws, and a null location is
		/// allowed.
		/// </summary>
		public class DocumentArticle
		{
			public DocumentArticle(Int32 articleId, Decimal quantity, String? location)
			{
				if (quantity <= 0)
					throw new ArgumentException(nameof(quantity) + " <= 0");
				
				ArticleId = articleId;
				Quantity = quantity;
				Location = location;
			}

			public Int32 ArticleId { get; private set; }
			public Decimal Quantity { get; private set; }
			public String? Location { get; private set; }
		}

		/// <summary>
		/// The activity's only page; it hosts the article list and builds the menu actions.
		/// </summary>
		public class General : Optimum.Library.Page
		{
			public Articles articles = new Articles();

			public General() : base(Texts.general)
			{

			}

			protected override void CreatePage()
			{
				AddFragment(articles);
			}

			/// <summary>
			/// Besides adding the menu entries, this stores three of the actions in activity
			/// fields, which the sign toggle and both filter switches need later.
			/// </summary>
			public override List<XAction> CreateActions()
			{
				var actions = base.CreateActions();
				var activity = (Execute)this.Activity;

				actions.AddRange
				(
					new List<XAction>
					{
						new XAction(R.scanWithDeviceCamera, Resource.Drawable.ic_camera, activity.ScanWithDeviceCamera, true),                        
						(activity.changeScanningSign = new XAction(R.changeScanningSign, Resource.Drawable.ic_add, activity.ChangeScanningSign)),
						new XAction(R.insertArticle, Resource.Drawable.ic_barcode, activity.InsertArticleAction),
						(activity.switchArticleFilter = new XAction(R.notCollectedArticles, R.Drawables.collectDocumentArticlesFilterNotCollectedArticles, activity.SwitchArticleFilter)),
						(activity.switchUnknownArticleFilter = new XAction(R.knownAndUnknownArticles, R.Drawables.collectDocumentArticlesFilterCollectedAndNotCollectedArticles, activity.SwitchUnknownArticleFilter))
					}
				);

				return actions;
			}
		}

		/// <summary>
		/// List fragment over the local row table; the activity indexes it, counts it and refreshes
		/// it after every change.
		/// </summary>
		public class Articles : SqliteListFragment<Trd_Actions_CollectDocumentArticles_Articles_Row>, IEnumerable<Trd_Actions_CollectDocumentArticles_Articles_Row>
		{
			/// <summary>
			/// Enumerates every counted row of the table, whatever the list filters show.
			/// </summary>
			public IEnumerator<Trd_Actions_CollectDocumentArticles_Articles_Row> GetEnumerator() => Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().GetEnumerator();
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

			/// <summary>
			/// Drops the table so each new fragment starts empty and no rows remain from an earlier
			/// session.
			/// </summary>
			public Articles() : base(true)
			{
				Settings.Sqlite.DropTable<Trd_Actions_CollectDocumentArticles_Articles_Row>();
				lastItemBackground = Colors.LastItemBackground.ToAndroid();
				// Half-transparent backgrounds: one for the last-changed row, one for all other
				// rows.
				lastItemBackground.A = 128;
				defaultItemBackground = Colors.PageBackgroundCompact.ToAndroid();
				defaultItemBackground.A = 128;
			}

			private Color lastItemBackground;
			private Color defaultItemBackground;

			public override void OnViewCreated(View view, Bundle savedInstanceState)
			{
				try
				{
					base.OnViewCreated(view, savedInstanceState);

					view.RequestFocus();

					// Builds literal selects from the activity's items, joined with union all. The
					// starting "where 1 > 2" select stays only for an empty list, which Show
					// rejects.
					var activity = (Execute)Activity;
					var sqlClc = "select null, null, null where 1 > 2";
					foreach (var x in activity.items)
						if (x == activity.items.First())
							sqlClc = Tools.Arguments
							(
								@" select {0}, {1}, {2}",
								x.ArticleId.ToSql(),
								x.Quantity.ToSql(),
								x.Location.ToSql()
							);
						else
							sqlClc += Tools.Arguments
							(
								@" union all select {0}, {1}, {2}",
								x.ArticleId.ToSql(),
								x.Quantity.ToSql(),
								x.Location.ToSql()
							);

					// Items whose article id is not in Articles are dropped by the inner join; the
					// main bar code comes from a left join and may be null. Ordering matches
					// Refresh, and ClcQuantity starts at 0 for every row.
					var sql = Tools.Arguments
					(
						@"
with Q1 (ArticleId, Quantity, Location) as -- dokumento prekės
(
	{0}
),
Q2 (BarCode, FllName, Location, DcmQuantity, DcmPckQuantity, RowNo) as
(
	select T3.BarCode, isnull(T2.Code + ' - ', '') + T2.FllName FllName, T1.Location, T1.Quantity, isnull(T2.PckQuantity, 1),
		row_number() over 
			(
				order by 
					case 
						when exists (select * from Q1 where Location is not null) then 
							case 
								when T1.Location is not null then 0 
								else 1 
							end
						else 1
					end,
					T1.Location, T3.BarCode, T2.FllName
			)
	from Q1 T1
		join Articles T2 on T2.Id = T1.ArticleId
		left join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId and T3.Main = 1
)
select RowNo Id, RowNo + 1000000 Name, BarCode, FllName, Location, DcmQuantity, DcmPckQuantity, 0 ClcQuantity
from Q2
						",
						sqlClc
					);

					SetSql(() => sql);
					// Runs both switches once to set the starting filter. From the initial labels
					// notCollectedArticles and knownAndUnknownArticles, the first call sets
					// mismatch and unnamed; the second removes the unnamed part. The list opens
					// showing only rows whose quantities differ.
					activity.SwitchArticleFilter();
					activity.SwitchUnknownArticleFilter();
				}
				catch (Exception exception)
				{
					Messaging.ShowError(exception);
				}
			}

			protected override View GetListItemView(Int32 position, View view, ViewGroup parent)
			{
				// Recycled item views are reused, so every field and colour below is set on each
				// call.
				if (view == null)
					view = Activity.LayoutInflater.Inflate(Resource.Layout.simple_collect_document_articles3_list_item, null);

				var row = this[position];
				var activity = (Execute)Activity;

				// The last row is found by bar code when it has one, otherwise by name, the same
				// rule Refresh uses.
				if
				(
					activity.lastRow != null &&
					(
						activity.lastRow.BarCode.HasValue() ? row.BarCode == activity.lastRow.BarCode : row.FllName == activity.lastRow.FllName
					)
				)
				    view.SetBackgroundColor(lastItemBackground);
				else
				    view.SetBackgroundColor(defaultItemBackground);
				
				var barCode = view.FindViewById<TextView>(Resource.Id.barCode);
				barCode.Text = row.BarCode;

                var location = view.FindViewById<TextView>(Resource.Id.location);
                location.Text = row.Location;

                var quantity = view.FindViewById<TextView>(Resource.Id.quantity);                
                quantity.Text = 
				    Tools.Arguments
				    (
                        "{0} / {1}",
                        Optimum.Library.Quantity.Format(row.ClcQuantity),
                        Optimum.Library.Quantity.Format(row.DcmQuantity)
                    );
				// Matching quantities show no colour; a quantity above zero but below the document
				// quantity shows yellow; anything else shows red. For example 5/5 has no colour,
				// 3/5 is yellow, and 0/5, 6/5 and a negative count are red.
				if (row.ClcQuantity == row.DcmQuantity)
					quantity.SetBackgroundColor(Color.Transparent);
				else if (row.ClcQuantity > 0 && row.ClcQuantity < row.DcmQuantity)
					quantity.SetBackgroundColor(Tools.ToAndroid(Colors.YellowBackground));
				else
					quantity.SetBackgroundColor(Tools.ToAndroid(Colors.RedBackground));

                var pckQuantity = view.FindViewById<TextView>(Resource.Id.pckQuantity);
                pckQuantity.Text = Optimum.Library.Quantity.Format(row.DcmPckQuantity, row.DcmQuantity);
                // Hidden when Quantity.Format returns no text.
                pckQuantity.Visibility = pckQuantity.Text.HasValue() ? ViewStates.Visible : ViewStates.Gone;

                var fllName = view.FindViewById<TextView>(Resource.Id.fllName);
				if (row.FllName.HasValue())
				{
					fllName.Text = row.FllName;					
					fllName.SetBackgroundColor(Color.Transparent);
				}
				else
				{
					fllName.Text = R.mArticle_does_not_exist;
					fllName.SetBackgroundColor(Tools.ToAndroid(Colors.RedBackground));
				}

                return view;
			}

			/// <summary>
			/// Resolves the article from the main bar code, else from the "Code - FllName" text,
			/// and opens its details. Rows matching neither throw.
			/// </summary>
			protected override void DoItemClick(Int32 position)
			{
				var articleId = Tools
                    .GetDataCell
                    (
	                    Tools.Arguments
						(
@"
						declare @ArticleId dtArticleId

						select @ArticleId = ArticleId
						from ArtBarCodes
						where BarCode = {0}
							and Main = 1

						if @ArticleId is null
							select @ArticleId = Id
							from Articles
							where isnull(Code + ' - ', '') + FllName = {1}

						select @ArticleId
					",
                        this[position].BarCode.ToSql(),
                        this[position].FllName.ToSql()
						),
						Settings.Server
                    )
                    .ToInt();
                if (!articleId.HasValue)
                    throw new Exception(R.xArticle_does_not_exist);

				var i = new Intent(Activity, typeof(Optimum.Trd.Articles.Detail));
	            i.PutExtra("Id", articleId.Value);
	            StartActivity(i);
            }

            protected override void DoItemLongClick(Int32 position)
            {
                var items = new List<Optimum.Library.ChoiceDialog.IconItem>();

                items.Add
                (
                    new Optimum.Library.ChoiceDialog.IconItem
                    (
						R.editLastQuantity,
						Resource.Drawable.ic_edit,
						() => EditLastQuantity(position)
                    )
                );

                items.Add
                (
                    new Optimum.Library.ChoiceDialog.IconItem
                    (
						R.addQuantity,
						Resource.Drawable.ic_add_quantity,
						() => InsertCollectedQuantity(position)
					)
				);

                // Offered only when the setting allows it and the row lacks a name or a bar code;
                // the expression reduces to "no name or no bar code".
                if
                (
                    Settings.AvailableAssignBarCode &&
                    (
                        (!this[position].FllName.HasValue()) ||
                        (this[position].FllName.HasValue() && !this[position].BarCode.HasValue())
                    )
                )
                    items.Add
                    (
                        new Optimum.Library.ChoiceDialog.IconItem
                        (
							R.assignBarCode,
							Resource.Drawable.ic_edit,
							() => AssignBarCode(position)
						)
					);

                ChoiceDialog.Show(Activity, R.actions, null, items);
            }

            /// <summary>
            /// Only the row that lastRow points to, matched on both bar code and name, can be
            /// edited. The dialog starts at lastQuantity, which already includes Sign and any
            /// multiplier.
            /// </summary>
            private void EditLastQuantity(Int32 position)
            {
                var row = this[position];
                var activity = (Execute)Activity;
                var quantity = new Optimum.Trd.Quantity.Editor(R.quantity) { Value = activity.lastQuantity };
                if (activity.lastRow == null || row.BarCode != activity.lastRow.BarCode || row.FllName != activity.lastRow.FllName)
                    throw new Exception(R.xOnly_last_scanned_article_quantity_could_be_changed);

                EntryDialog.Show
                (
                    Activity,
                    R.editLastQuantity,
                    null,
                    new List<Entry>
                    {
                        new Entry(quantity)
                    },
                    Texts.save,
                    () => 
                        activity.UpdateLastArticle(quantity.Value.Value)
                );
            }

            private void InsertCollectedQuantity(Int32 position)
            {
                // Dialog starts at one unit.
                Int32 defaultQuantity = 1;
                {
                var row = this[position];
                var activity = (Execute)Activity;
                var quantity = new Optimum.Trd.Quantity.Editor(R.quantity) { Value = defaultQuantity };

                // The bar code is passed through the activity field because the InsertArticle
                // overload reads it from there; cancelling clears it.
                activity.barCode = row.BarCode;

                if (activity.barCode.HasValue())
                    EntryDialog.Show
                    (
                        Activity,
                        R.addQuantity,
                        null,
                        new List<Entry>
                        {
                            new Entry(quantity)
                        },
                            Texts.save,
                            () =>
                            activity.InsertArticle(quantity.Value.Value),
                            () => activity.barCode = String.Empty
                    );
                else
                    EntryDialog.Show
                    (
                        Activity,
                        R.addQuantity,
                        null,
                        new List<Entry>
                        {
                            new Entry(quantity)
                        },
                        Texts.save,
                        () =>
                             activity.InsertArticleWithoutBarCode(row.FllName, quantity.Value.Value),
                            () => activity.barCode = String.Empty
                    );
                }
            }

            /// <summary>
            /// A row with a bar code but no article gets that bar code registered for a chosen
            /// article with a unit quantity. A named row with no bar code gets a typed-in bar code
            /// registered as its main one.
            /// </summary>
            private void AssignBarCode(Int32 position)
            {
                Int32 defaultQuantity = 1;
                if (this[position].BarCode.HasValue())
                {
                    ((Execute)Activity).barCode = this[position].BarCode;

                    var articleId = new Optimum.Trd.ArticleId.Editor(R.article);
                    var quantity = new Optimum.Trd.Quantity.Editor(R.quantity) { Value = defaultQuantity };

                    EntryDialog.Show
                    (
                        Activity,
                        R.assignBarCode,
                        null,
                        new List<Entry>
                        {
                            new Entry(articleId),
                            new Entry(quantity)
                        },
                        Texts.save,
                        () => AssignBarCode
                        (
                            articleId.Value,
                            Tools.Arguments
                            (
                                "{0}{1}",
                                articleId.Code.HasValue() ? Tools.Arguments("{0} - ", articleId.Code) : "",
                                articleId.Name
                            ),
                            quantity.Value.Value
                        ),
                        () =>
                        ((Execute)Activity).barCode = String.Empty
                    );
                }
                else
                {
                    var barCode = new Optimum.Trd.ArtBarCode.Editor(R.barCode);
                    EntryDialog.Show
                    (
                        Activity,
                        R.assignBarCode,
                        null,
                        new List<Entry>
                        {
                            new Entry(barCode)
                        },
                        Texts.save,
                        () => AssignBarCode(barCode.Value, this[position].FllName)
                    );
                }
            }

            /// <summary>
            /// Registers the stashed bar code for the article, making it main only if the article
            /// has no bar codes yet, and gets back the article's main bar code. The local row is
            /// then either relabelled or merged into a row already holding that article. Example:
            /// unknown row X with 2 assigned with quantity 6 to an article whose row M has 12 → M
            /// becomes 24 and X is deleted.
            /// </summary>
            private void AssignBarCode(Int32? articleId, String articleName, Decimal quantity)
            {
                try
                {
                    var barCode = ((Execute)Activity).barCode;
                    ((Execute)Activity).barCode = String.Empty;

                    // If no local row has the stashed bar code, First throws and the error is
                    // shown; nothing has reached the server yet at that point.
                    var row = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == barCode).First();
                    barCode = Tools
                        .GetDataCell
                        (
                            Tools.Arguments
                            (
				@"
							begin try
								declare @ArticleId dtArticleId, @BarCode dtArtBarCode, @Quantity dtQuantity

								select @ArticleId = {0}, @BarCode = {1}, @Quantity = {2}

								insert into ArtBarCodes (ArticleId, BarCode, Quantity, Main)
								select @ArticleId, @BarCode, @Quantity, iif(exists (select * from ArtBarCodes where ArticleId = @ArticleId), 0, 1)

								select BarCode
								from ArtBarCodes
								where ArticleId = @ArticleId
									and Main = 1	
							end try
							begin catch
								execute spErrHandler
							end catch
						",
                                articleId.ToSql(),
                                barCode.ToSql(),
                                quantity.ToSql()
                            ),
                            Settings.Server
                        )
                        .ToString();

                    // Looks first for a named row with the main bar code, then for a row with this
                    // name and no bar code.
                    var dirtyRow = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == barCode && x.FllName != null).FirstOrDefault();
                    if (dirtyRow == null)
                        dirtyRow = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.FllName == articleName && x.BarCode == null).FirstOrDefault();

                    // No other row, or the same row found again: relabel this row in place and
                    // convert its count into article units.
                    if (dirtyRow == null || row.BarCode == dirtyRow.BarCode)
                    {
                        row.FllName = articleName;
                        row.BarCode = barCode;
                        row.ClcQuantity = row.ClcQuantity * quantity;
                        Settings.Sqlite.Update(row);
                        ((Execute)Activity).lastRow = row;
                    }
                    else
                    {
                        dirtyRow.ClcQuantity += row.ClcQuantity * quantity;
                        dirtyRow.BarCode = barCode;
                        Settings.Sqlite.Update(dirtyRow);
                        Settings.Sqlite.Delete(row);
                        ((Execute)Activity).lastRow = dirtyRow;
                    }

                    Refresh(false);

                    for (Int32 i = 0; i < this.Count; i++)
                        if (this[i].BarCode == barCode)
                        {
                            ScrollToPosition(i);
                            break;
                        }
                }
                catch (Exception exception)
                {
                    Messaging.ShowError(exception);
                }
            }

            /// <summary>
            /// On the server this refuses a bar code that already exists, finds the article by its
            /// "Code - FllName" text and adds the bar code as main with quantity 1. Locally, an
            /// unnamed row already counted under that bar code is folded into the named row, which
            /// then takes the bar code.
            /// </summary>
            private void AssignBarCode(String barCode, String articleName)
            {
                try
                {
                    Tools.Execute
                    (
		                Tools.Arguments
		                (
@"
						begin try
							declare @ArticleId dtArticleId, @ArtFllName dtNotes, @BarCode dtArtBarCode

							select @ArtFllName = {0}, @BarCode = {1}

							if exists (select * from ArtBarCodes where BarCode = @BarCode)
								raiserror ('Nurodytas brūkšninis kodas jau priskirtas kitai prekei.', 16, 1)

							select @ArticleId = Id
							from Articles
							where isnull(Code + ' - ', '') + FllName = @ArtFllName

							insert into ArtBarCodes (ArticleId, BarCode, Quantity, Main)
							select @ArticleId, @BarCode, 1, 1
						end try
						begin catch
							execute spErrHandler
						end catch
					",
                                articleName.ToSql(),
                                barCode.ToSql()
                            ),
                            Settings.Server
                    );

                    // row holds scans made before the bar code was known; row1 is the named
                    // document row that receives them.
                    var row = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == barCode && x.FllName == null).FirstOrDefault();
                    var row1 = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.FllName == articleName).FirstOrDefault();
                    if (row == null)
                    {
                        row1.BarCode = barCode;
                        Settings.Sqlite.Update(row1);
                        ((Execute)Activity).lastRow = row1;
                    }
                    else
                    {
                        row1.ClcQuantity += row.ClcQuantity;
                        row1.BarCode = barCode;
                        Settings.Sqlite.Update(row1);
                        Settings.Sqlite.Delete(row);
                        ((Execute)Activity).lastRow = row1;
                    }

                    Refresh(false);

                    for (Int32 i = 0; i < this.Count; i++)
                        if (this[i].BarCode == barCode)
                        {
                            ScrollToPosition(i);
                            break;
                        }
                }
                catch (Exception exception)
                {
                    Messaging.ShowError(exception);
                }
            }
        }		
        #endregion

        /// <summary>
        /// One line of the session table. Id and Name come from the server queries (row number and
        /// row number + 1000000); rows added by InsertArticle leave Id unset for the auto-increment
        /// key. MatchFilter accepts every text, so text search never hides a row.
        /// </summary>
        public class Trd_Actions_CollectDocumentArticles_Articles_Row : ISqliteRow
        {
            [PrimaryKey, AutoIncrement]
            public Int32 Id { get; set; }
            public String Name { get; set; }
            public String? BarCode { get; set; }
            public String? FllName { get; set; }
            public String? Location { get; set; }
            public Decimal DcmQuantity { get; set; }
            public Decimal DcmPckQuantity { get; set; }
            public Decimal ClcQuantity { get; set; }
            public bool MatchFilter(string filterText)
            {
                return true;
            }
        }
    }
}
