/*
 * Collects scanned article barcodes into a local SQLite table, shows them in a list, and on save
 * sends them to a SQL server as a single stock transfer voucher. Scanner key presses, camera scans
 * and the add-quantity dialog all go through InsertArticle. InsertArticle adds a signed quantity
 * to the row whose Name matches the barcode, resolving alternative barcodes locally and asking the
 * server for unnamed articles. Refresh rebuilds the local table from server-computed totals per
 * main barcode, and ProcessSave calls it before building the save batch. The fields lastRow and
 * lastQuantity hold the row changed last and the amount applied to it; the list highlight and the
 * edit-last-quantity dialog rely on them.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Optimum;
using Optimum.Library;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using ZXing.Mobile;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using System.Text;
using dorvenia.Trd;
using dorvenia.Trd.Actions;
using Optimum.Trd.Actions.CollectArticles;
using Optimum.Trd;

namespace dorvenia.Trd.Actions.TakeArticles
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	[Optimum.Library.Permission ("TakeArticles")]
	internal partial class Execute: PageActivity, ISave, IRefresh
	{
		public const string ContactPersonBarCodeStart = "ID=";
		/// <summary>
		/// Option key looked up in UsrOptions for the current SQL login to choose the default
		/// store, whose StcLevels location is shown; if the option or the store is missing,
		/// TrdSettings.DflStoreId is used.
		/// </summary>
		public const string UsrOptionId = "DefaultStore";

		/// <summary>
		/// Appended to the user's filter store full code from spGetUserFilterStore to find the
		/// source and destination stores; a filter code "X" gives "X.FKT" and "X.SND".
		/// </summary>
		private const string SourceStoreSuffix = ".FKT";
		private const string DestinationStoreSuffix = ".SND";
		/// <summary>
		/// Employees.Code recorded as responsible on the voucher; the save batch raises an error if
		/// no employee has this code.
		/// </summary>
		private const string ResponsibleEmployeeCode = "ASP";
		
		/// <summary>
		/// Scanner characters build up here until the suffix arrives; EditTotalQuantity also sets
		/// it to a row's Name. It is cleared after every insert attempt, so a failed code never
		/// becomes the start of the next one.
		/// </summary>
		private string barCode = string.Empty;
		protected General general;
		/// <summary>
		/// Signed amount last applied to lastRow, in that row's units (after any multiplier), so
		/// UpdateLastArticle can take it back out.
		/// </summary>
		protected decimal lastQuantity;
		/// <summary>
		/// Row changed last; the list highlights it, and only it may have its last quantity edited.
		/// It can still point to an object whose SQLite row was deleted because its total reached
		/// zero.
		/// </summary>
		protected Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row lastRow;
		/// <summary>
		/// Written into the voucher's XFields as CntPersonId and reset to 0 after a successful
		/// save.
		/// </summary>
		private int cntPersonId;
		/// <summary>
		/// Created in General.CreateActions; their icon and text are changed to show the current
		/// scan direction and filter state.
		/// </summary>
		private XAction changeScanningSign, switchUnknownArticleFilter;
				
		public Execute () : base (false)
		{
			// Scans start as additions; ChangeScanningSign flips this to -1 for subtractions.
			Sign = 1;
		}

		public override bool OnKeyDown (Keycode keyCode, KeyEvent e)
		{
			// Key presses build the barcode one character at a time; the suffix character ends the
			// code and submits it. Scanner keys are consumed; other keys go to the base class.
			if (Settings.IsBarCodeCharacter ((char) e.UnicodeChar))
				barCode += e.DisplayLabel;
			else if (Settings.IsBarCodeSuffix ((char) e.UnicodeChar))
			{
				// Errors are shown instead of escaping the key handler, and the finally block
				// empties the buffer whether the insert worked or not.
				try
				{
					InsertArticle (barCode, 1);
				}
				catch (Exception error)
				{
					Messaging.ShowError (error);
				}
				finally
				{
					barCode = string.Empty;
				}
			}
			else
				return base.OnKeyDown (keyCode, e);

			return true;
		}
		               
		protected override List <Page> CreatePages ()
		{
			// The page is kept in a field because Refresh, InsertArticle and the action handlers
			// reach the list through general.articles.
			return new List <Page> {(general = new General ())};
		}

		public void Refresh ()
		{
			// Each local barcode is joined to ArtBarCodes and replaced by its article's main
			// barcode, and its quantity is multiplied by that barcode's Quantity (1 when the
			// barcode is unknown). Totals are then summed per barcode and article, and zero totals
			// are dropped. For example, barcode "B" with ArtBarCodes.Quantity 6, scanned twice,
			// becomes 12 on the main barcode. Unknown barcodes keep their own text, a null name
			// and no location.
			var sql = Tools.Arguments (@"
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
				", UsrOptionId.ToSql (), SqlArticles);

			// Each server row becomes a local row object with Id left at default, so SQLite's
			// AutoIncrement gives it a new key on insert.
			var rows = Tools
				.GetDataTable (sql, Settings.Server)
				.Rows
				.OfType <DataRow> ()
				.AsEnumerable ()
				.Select (x => new Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row
				{
					Name = x ["BarCode"].ToString (),
					FllName = x ["FllName"].ToString (),
					Quantity = Convert.ToDecimal (x ["Quantity"]),
					PckQuantity = Convert.ToDecimal (x ["PckQuantity"]),
					Location = x ["Location"].ToString ()
				});

			// The local table is replaced only when the server returned rows; if every total
			// cancels to zero, the current local rows stay.
			if (rows != null && rows.Any ())
			{
				// The table is rebuilt from server totals; the Id values change, so the held
				// lastRow is looked up again by Name.
				Settings.Sqlite.DropTable <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ();
				Settings.Sqlite.CreateTable <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ();
				
				Settings.Sqlite.InsertAll (rows);

				string lastName = lastRow?.Name;
				lastRow = lastName == null ? null : Settings.Sqlite.Table <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ().AsEnumerable ().Where (x => x.Name == lastName).FirstOrDefault ();

				// After the rebuild the list is redrawn and scrolled to the row that was last
				// changed, if it still exists.
				var list = general.articles;

				list.Refresh (false);

				for (int i = 0; i < list.Count; i++)
					if (list [i].Name == lastRow?.Name)
					{
						list.ScrollToPosition (i);
						break;
					}
			}
		}

		protected override void SetData ()
		{
		}

		protected override void ValidateSave ()
		{
			base.ValidateSave ();

			// Saving is refused when nothing has been collected.
			if (Settings.Sqlite.Table <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ().Count () == 0) throw new Exception (R.xNo_articles);
		}

		protected override void ProcessSave ()
		{
			base.ProcessSave ();

			// Refresh runs first so the local rows are already merged onto main barcodes with
			// server names; SqlArticles below reads this refreshed table.
			Refresh ();

			// Copies the local rows into #CollectedArticles, grouped by barcode without zero
			// totals; it is placed at {3}, after the temp table has been created or emptied.
			var scSqlArticles = Tools.Arguments (@"
					insert into #CollectedArticles (BarCode, Quantity)
					select BarCode, sum(Quantity)
					from ({0}) T
					group by BarCode
					having sum(Quantity) <> 0
				", this.SqlArticles);

			// One batch, and each check raises severity 16 so control jumps to spErrHandler. The
			// argument order is: source and destination suffixes, employee code, the article
			// insert, contact person, input source, four error templates, then the Collected
			// status. Source and destination stores, barcodes, negative totals and the employee
			// are checked in that order. #StcTrnVchArticles is filled from the collected rows for
			// both stores with Inserted set. The voucher number is taken before the transaction;
			// the header insert, the Id lookup and the status update run inside it.
			var sql = Tools.Arguments (@"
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
				", SourceStoreSuffix.ToSql (), DestinationStoreSuffix.ToSql (), ResponsibleEmployeeCode.ToSql (), scSqlArticles, cntPersonId.ToSql (), ((int) InpSource.Option.Scanner).ToSql (), R.xStore_full_code_0_does_not_exist.ToSql (), R.xArticle_bar_code_0_does_not_exist.ToSql (), R.xArticle_with_bar_code_0_collected_quantity_is_negative.ToSql (), R.xEmployee_code_0_does_not_exist.ToSql(), ((int) Optimum.Trd.ClcStatus.Option.Collected).ToSql ());
			
			// The local rows stay until ProcessLongSaveSuccess clears them, so the collected data
			// is not lost if this call throws.
			Settings.Server.Execute (sql);
		}

		protected override void ProcessLongSaveSuccess ()
		{
			base.ProcessLongSaveSuccess ();
			
			Messaging.ShowToast (R.mStock_transfer_voucher_saved_successfully);
			// Clears the collection and resets the contact person so the next voucher starts
			// empty.
			Settings.Sqlite.DeleteAll <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ();
			general.articles.Refresh ();
			cntPersonId = 0;
		}

		/// <summary>
		/// Builds a SQL row source with one literal select per local row, joined by union all, with
		/// values passed through ToSql. With no rows it returns a query with the same columns that
		/// yields nothing, so the callers' from (...) clauses stay valid.
		/// </summary>
		private string SqlArticles
		{
			get
			{
				var sql = new StringBuilder ();
				var rows = Settings.Sqlite.Table <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ().AsEnumerable ();

				if (rows.Any ())
				{
					foreach (var row in rows)
						if (sql.Length == 0)
							sql.Append (Tools.Arguments ("select {0} BarCode, {1} Quantity", row.Name.ToSql (), row.Quantity.ToSql ()));
						else
							sql.Append (Tools.Arguments (" union all select {0}, {1}", row.Name.ToSql (), row.Quantity.ToSql ()));
				}
				else
					sql.Append ("select '' BarCode, 0 Quantity where 1 = 2");

				return sql.ToString ();
			}
		}

		/// <summary>
		/// Applies Sign * quantity in up to three steps. First it adds to a row with the same Name.
		/// If there is none, it looks the barcode up in the local alternative table, which gives a
		/// main barcode and a multiplier. Otherwise it creates an unnamed row. A total of zero
		/// deletes the row. If the resulting row still has no FllName, the server is asked for the
		/// article, and the amount is moved onto its main barcode.
		/// </summary>
		protected virtual void InsertArticle (string barCode, decimal quantity)
		{
			string name, location;
			decimal pckQuantity = 1, quantityNew;
			
			quantityNew = 0;
			lastQuantity = Sign * quantity;

			var lastArticle = Settings.Sqlite.Table <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ().AsEnumerable ().Where (x => x.Name == barCode).FirstOrDefault ();

			if (lastArticle != null)
			{
				lastArticle.Quantity += lastQuantity;
				lastRow = lastArticle;

				if (lastRow.Quantity == 0)
					Settings.Sqlite.Delete (lastRow);
				else
					Settings.Sqlite.Update (lastRow);
			}
			else
			{
				var alternativeRow = Settings.Sqlite.Table <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_AlternativeArticles_Row> ().AsEnumerable ().Where (x => x.BarCode == barCode).FirstOrDefault ();

				if (alternativeRow != null)
				{
					// An alternative barcode counts in multiples: with Sign 1, quantity 1 and
					// multiplier 6, 6 is added to the main barcode's row.
					lastQuantity *= alternativeRow.Quantity;
					
					lastArticle = Settings.Sqlite.Table <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ().AsEnumerable ().Where (x => x.Name == alternativeRow.MainBarCode).FirstOrDefault ();

					if (lastArticle != null)
					{
						lastArticle.Quantity += lastQuantity;
						lastRow = lastArticle;

						if (lastRow.Quantity == 0)
							Settings.Sqlite.Delete (lastRow);
						else
							Settings.Sqlite.Update (lastRow);
					}
					else
					{
						lastRow = new Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row
						{
							Name = alternativeRow.MainBarCode,
							FllName = alternativeRow.FllName,
							Quantity = lastQuantity,
							PckQuantity = alternativeRow.PckQuantity
						};

						Settings.Sqlite.Insert (lastRow);
					}
				}
				else
				{
					// Not known locally, so the row is stored under the scanned text with no name;
					// the server lookup below fills it in when it can.
					lastRow = new Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row
					{
						Name = barCode,
						Quantity = lastQuantity,
						PckQuantity = pckQuantity
					};

					Settings.Sqlite.Insert (lastRow);
				}
			}

			var list = general.articles;

			list.Refresh (false);

			for (int i = 0; i < list.Count; i++)
				if (list [i].Name == lastRow?.Name)
				{
					list.ScrollToPosition (i);
					break;
				}

			// The lookup finds the article whose barcode matches, returning its main barcode (T1)
			// and the scanned barcode's multiplier (T3.Quantity). No row comes back for an unknown
			// barcode or an article without a main barcode, and the list then marks the row as
			// nonexistent.
			if (!lastRow.FllName.HasValue ())
			{
				var sqlData = Tools.Arguments (@"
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
				", UsrOptionId.ToSql (), barCode.ToSql ());

				var data = Tools
					.GetDataTable (sqlData, Settings.Server)
					.Rows
					.OfType <DataRow> ()
					.AsEnumerable ()
					.Select (x => new
					{
						BarCode = x ["BarCode"].ToStr (),
						Quantity = x ["Quantity"].ToDecimal ().Value,
						PckQuantity = x ["PckQuantity"].ToDecimal ().Value,
						FllName = x ["FllName"].ToStr (),
						Location = x ["Location"].ToString ()
					})
					.FirstOrDefault ();
			
				if (data != null)
				{
					name = data.FllName;
					location = data.Location;
					// The server multiplier is applied to the scanned amount: Sign -1, quantity 1
					// and multiplier 6 give -6.
					quantityNew = Sign * quantity * data.Quantity;
					pckQuantity = data.PckQuantity;
					lastArticle = Settings.Sqlite.Table <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ().AsEnumerable ().Where (x => x.Name == data.BarCode).FirstOrDefault ();
				
					if (lastArticle != null)
					{
						lastArticle.FllName = name;
						lastArticle.Location = location;
						// When the scanned barcode is itself the main barcode, this row already
						// got lastQuantity above, so that amount is subtracted to avoid counting
						// it twice. For another barcode, the main row gets the full quantityNew.
						lastArticle.Quantity += quantityNew - (barCode != data.BarCode ? 0 : lastQuantity);
						lastArticle.PckQuantity = pckQuantity;
						lastRow = lastArticle;

						if (lastRow.Quantity == 0)
							Settings.Sqlite.Delete (lastRow);
						else
							Settings.Sqlite.Update (lastRow);
					}
					else
					{
						lastRow = new Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row
						{
							Name = data.BarCode,
							FllName = name,
							Quantity = quantityNew,
							PckQuantity = pckQuantity,
							Location = location
						};

						Settings.Sqlite.Insert (lastRow);
					}

					// The raw amount stored earlier under the scanned barcode is taken back off
					// that row; normally this brings it to zero, and the row is deleted.
					if (barCode != data.BarCode)
					{
						lastArticle = Settings.Sqlite.Table <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable ().Where (x => x.Name == barCode).FirstOrDefault ();
								
						if (lastArticle != null)
						{
							lastArticle.Quantity -= lastQuantity;

							if (lastArticle.Quantity == 0)
								Settings.Sqlite.Delete (lastArticle);
							else
								Settings.Sqlite.Update (lastArticle);
						}
						else
						{
							lastArticle = new Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row
							{
								Name = barCode,
								Quantity = -lastQuantity,
								PckQuantity = pckQuantity,
							};

							Settings.Sqlite.Insert (lastArticle);
						}
					}

					// From here on the last amount is in the main row's units, matching the
					// lastRow that UpdateLastArticle will adjust.
					lastQuantity = quantityNew;

					list.Refresh (false);

					for (int i = 0; i < list.Count; i++)
						if (list [i].Name == lastRow?.Name)
						{
							list.ScrollToPosition (i);
							break;
						}
				}
			}
		}

		/// <summary>
		/// Used by the add-quantity dialog, which has put the target row's Name into barCode; the
		/// buffer is cleared afterwards as with scanner input.
		/// </summary>
		private void InsertArticle (decimal quantity)
		{
			try
			{
				InsertArticle (barCode, quantity);
			}
			catch (Exception error)
			{
				Messaging.ShowError (error);
			}
			finally
			{
				barCode = string.Empty;
			}
		}

		/// <summary>
		/// Replaces the last applied amount without applying any multiplier. If lastRow is 10 and
		/// lastQuantity 4, entering 1 with Sign 1 gives 10 - 4 + 1 = 7, and lastQuantity becomes 1.
		/// </summary>
		private void UpdateLastArticle (decimal quantity)
		{
			try
			{
				lastRow.Quantity -= lastQuantity;
				lastRow.Quantity += quantity * Sign;
				lastQuantity = quantity * Sign;

				if (lastRow.Quantity != 0)
					Settings.Sqlite.Update (lastRow);
				else
					Settings.Sqlite.Delete (lastRow);

				general.articles.Refresh (false);
			}
			catch (Exception error)
			{
				Messaging.ShowError (error);
			}
		}

		private void ChangeScanningSign ()
		{
			// Sign only ever moves between 1 and -1, and the action icon shows which way the next
			// scans count.
			Sign *= -1;

			if (Sign > 0)
				changeScanningSign.IconId = Resource.Drawable.up;
			else
				changeScanningSign.IconId = Resource.Drawable.down;
		}
		
		private async void ScanWithDeviceCamera ()
		{
			try
			{	
				var cts = new CancellationTokenSource ();

				// The continuation runs on the UI thread after the camera scan finishes; errors
				// are rethrown so the outer catch shows them.
				await Scanner.Scan (new MobileBarcodeScanningOptions { PureBarcode = true })
					.ContinueWith (t =>
					{
						try
						{
							// An empty result, such as a cancelled scan, is ignored; the scan
							// sound plays before the article is inserted.
							if (t.Result != null && t.Result.Text.HasValue ())
							{
								Player.Start ();
								InsertArticle (t.Result.Text, 1);
							}
						}
						catch (Exception)
						{
							cts.Cancel ();
							throw;
						}
					}, cts.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext ());
			}
			catch (Exception error)
			{
				Messaging.ShowError (error);
			}
		}

		protected class Articles: SqliteListFragment <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row>
		{
			private Android.Graphics.Color lastItemBackground, defaultItemBackground;

			/// <summary>
			/// Dropping and recreating the table means every new list starts with no collected
			/// rows. Both highlight colours are made half transparent.
			/// </summary>
			public Articles (): base (true)
			{
				Settings.Sqlite.DropTable <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ();
				Settings.Sqlite.CreateTable <Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row> ();
				
				lastItemBackground = Colors.LastItemBackground.ToAndroid ();
				lastItemBackground.A = 128;

				defaultItemBackground = Colors.PageBackgroundCompact.ToAndroid ();
				defaultItemBackground.A = 128;
			}

			public override void OnViewCreated (View view, Bundle savedInstanceState)
			{
				try
				{
					base.OnViewCreated (view, savedInstanceState);

					SetSql (() => @"select 1 where 1 = 2");
				}
				catch (Exception error)
				{
					Messaging.ShowError (error);
				}
			}

			/// <summary>
			/// Reuses recycled views. It highlights the row whose Name matches lastRow, paints
			/// negative totals red, hides the pack text when it is empty, and shows the
			/// nonexistent-article message in red when FllName is empty.
			/// </summary>
			protected override View GetListItemView (int position, View view, ViewGroup parent)
			{
				if (view == null)
					view = Activity.LayoutInflater.Inflate (Resource.Layout.trd_actions_take_articles_item, null);

				var row = this [position];
				var execute = (Execute) Activity;
				
				if (execute.lastRow != null && row.Name == execute.lastRow.Name)
					view.SetBackgroundColor (lastItemBackground);
				else
					view.SetBackgroundColor (defaultItemBackground);

				var tvName = view.FindViewById <TextView> (Resource.Id.tvName);
				tvName.Text = row.Name;

				var tvLocation = view.FindViewById <TextView> (Resource.Id.tvLocation);
				tvLocation.Text = row.Location;

				var tvQuantity = view.FindViewById <TextView> (Resource.Id.tvQuantity);
				tvQuantity.Text = Quantity.Format (row.Quantity);

				if (row.Quantity < decimal.Zero)
					tvQuantity.SetBackgroundColor (Colors.RedBackground.ToAndroid ());
				else
					tvQuantity.SetBackgroundColor (Android.Graphics.Color.Transparent);

				var tvPckQuantity = view.FindViewById <TextView> (Resource.Id.tvPckQuantity);
				tvPckQuantity.Text = Quantity.Format (row.PckQuantity, row.Quantity);
				tvPckQuantity.Visibility = tvPckQuantity.Text.HasValue () ? ViewStates.Visible : ViewStates.Gone;
				
				var tvFllName = view.FindViewById <TextView> (Resource.Id.tvFllName);

				if (row.FllName.HasValue ())
				{
					tvFllName.Text = row.FllName;
					tvFllName.SetBackgroundColor (Android.Graphics.Color.Transparent);
				}
				else
				{
					tvFllName.Text = R.mArticle_does_not_exist;
					tvFllName.SetBackgroundColor (Colors.RedBackground.ToAndroid ());
				}

				return view;
			}

			/// <summary>
			/// A long press offers to edit the last scanned amount or to add a further amount to
			/// the pressed row.
			/// </summary>
			protected override void DoItemLongClick (int position)
			{
				var items = new List <ChoiceDialog.IconItem>
				{
					new ChoiceDialog.IconItem (R.editLastQuantity, Resource.Drawable.edit, () => EditLastQuantity (position)),
					new ChoiceDialog.IconItem (R.addQuantity, Resource.Drawable.plus, () => EditTotalQuantity (position))
				};

				ChoiceDialog.Show (Activity, R.actions, items: items);
			}

			private void EditLastQuantity (int position)
			{
				var row = this [position];
				var execute = (Execute) Activity;

				var quantity = new Optimum.Trd.Quantity.Editor (R.quantity)
				{
					Value = execute.lastQuantity
				};

				// Only the row changed last can be edited, because lastQuantity is known only for
				// that row.
				if (execute.lastRow == null || row.Name != execute.lastRow.Name)
					throw new Exception (R.xOnly_last_scanned_article_quantity_could_be_changed);

				EntryDialog.Show (Activity, R.editLastQuantity, entries: new List <Entry> { new Entry (quantity) }, commitLabel: Texts.save, commit: () => execute.UpdateLastArticle (quantity.Value.Value));
			}

			/// <summary>
			/// The row's Name is put into the activity's barCode so the dialog's commit goes
			/// through the normal InsertArticle path, starting from 1; cancelling clears it again.
			/// </summary>
			private void EditTotalQuantity (int position)
			{
				var execute = (Execute) Activity;
				int quantityLocal = 1;

				{
					var row = this [position];

					var quantity = new Optimum.Trd.Quantity.Editor (R.quantity)
					{
						Value = quantityLocal
					};

					execute.barCode = row.Name;
				
					EntryDialog.Show (Activity, R.addQuantity, entries: new List <Entry> { new Entry (quantity) }, commitLabel: Texts.save, commit: () => execute.InsertArticle (quantity.Value.Value), cancel: () => execute.barCode = string.Empty);
				}
			}
		}

		protected class General: Page
		{
			public Articles articles = new Articles ();

			public General (): base (Texts.general)
			{
			}

			protected override void CreatePage ()
			{
				AddFragment (articles);
			}

			/// <summary>
			/// Two of the actions are stored in the owner's fields here, so ChangeScanningSign and
			/// SwitchUnknownArticleFilter depend on this having run.
			/// </summary>
			public override List <XAction> CreateActions ()
			{
				var actions = base.CreateActions ();
				var owner = (Execute) Activity;

				actions.AddRange (new []
				{
					new XAction (R.scanWithDeviceCamera, Resource.Drawable.qrcode, owner.ScanWithDeviceCamera, true),
					owner.changeScanningSign = new XAction (R.changeScanningSign, Resource.Drawable.up, owner.ChangeScanningSign),
					owner.switchUnknownArticleFilter = new XAction (R.unknownArticles, Resource.Drawable.about, owner.SwitchUnknownArticleFilter)
				});

				return actions;
			}
		}

		/// <summary>
		/// Name holds the barcode, and an empty FllName marks an article the server does not know.
		/// Id is an auto-increment key that changes whenever the table is rebuilt, and MatchFilter
		/// accepts every row.
		/// </summary>
		public class Trd_Actions_CollectArticles_Articles_Row : ISqliteRow
		{
			[PrimaryKey, AutoIncrement]
			public int Id { get; set; }

			public string Name { get; set; }

			public string FllName { get; set; }

			public decimal Quantity { get; set; }

			public decimal PckQuantity { get; set; }

			public string Location { get; set; }

			public bool MatchFilter (string filterText)
			{
				return true;
			}
		}

		private void SwitchUnknownArticleFilter ()
		{
			// Toggles between all rows and only unnamed rows. The menu is invalidated so the new
			// icon and text appear, and the list is redrawn with the current filter.
			if (general.articles.Where != null)
			{
				general.articles.Where = null;
				switchUnknownArticleFilter.IconId = Resource.Drawable.about;
				switchUnknownArticleFilter.Text = R.unknownArticles;
			}
			else
			{
				general.articles.Where = x => !x.FllName.HasValue ();
				switchUnknownArticleFilter.IconId = Resource.Drawable.ic_action_warning;
				switchUnknownArticleFilter.Text = R.knownAndUnknownArticles;
			}

			this.InvalidateOptionsMenu ();
			general.articles.Refresh (false);
		}

		protected int Sign
		{
			// Set only inside this class: the constructor starts it at 1 and ChangeScanningSign
			// negates it.
			get;
			private set;
		}
		
		protected virtual int? StoreId
		{
			get
			{
				// Queries the server on every read for TrdSettings' default store, without
				// checking the per-user option.
				return Tools
					.GetDataCell ("select DflStoreId from TrdSettings", Settings.Server)
					.ToInt ();
			}
		}

		private Scanner _scanner;
		/// <summary>
		/// Created on the first camera scan and reused afterwards.
		/// </summary>
		private Scanner Scanner
		{
			get
			{
				if (_scanner == null)
					_scanner = new Scanner (Application);

				return _scanner;
			}
		}

		private MediaPlayer _player;
		/// <summary>
		/// Scan confirmation sound, created on first use from the raw resource and reused.
		/// </summary>
		private MediaPlayer Player
		{
			get
			{
				if (_player == null)
					_player = MediaPlayer.Create (this, Resource.Raw.scan);

				return _player;
			}
		}
	}
}
