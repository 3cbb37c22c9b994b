/*
 * Builds a stock receipt voucher on an Android device and posts it to the server in one SQL batch.
 * A header page collects the receipt type, store and notes. An articles page lists rows kept in a
 * local SQLite table. Rows are added by manual entry, by a camera scan, or by keystrokes from a
 * hardware scanner. Each scan goes through InsertArticle, which adds to or subtracts from the
 * matching row depending on Sign. On save, every local row is turned into an insert into a server
 * temp table, the voucher stored procedure is run, and the activity restarts itself with an empty
 * form.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Acc = Optimum.Acc;
using Adm = Optimum.Adm;
using Fnd = Optimum.Fnd;
using Ldg = Optimum.Ldg;
using Lib = Optimum.Library;
using Trd = Optimum.Trd;

using ZXing.Mobile;
using ZXing;
using Android.Media;
using System.Threading;
using System.Threading.Tasks;

namespace Optimum.Trd.Actions.InsertNewStockReceiptVoucher
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	[Lib.Permission("Mbl.InsertNewStcRcpVoucher")]
	class Execute : Lib.PageActivity, Lib.ISave
	{
		#region General
		class General : Lib.Page
		{
			/// <summary>
			/// Hides the receipt types that TrdSettings names as the return type and the
			/// purchase-invoice type. isnull maps a missing setting to 0, because a comparison with
			/// null would be unknown in SQL and would filter out every row.
			/// </summary>
			public Trd.StcRcpTypeId.Editor stcRcpTypeId = new Trd.StcRcpTypeId.Editor(R.stcRcpTypeId) { SqlWhere = "StcRcpTypes.Id <> (select isnull(RtrStcRcpTypeId, 0) from TrdSettings) and Id <> (select isnull(PrcInvStcRcpTypeId, 0) from TrdSettings)" };
			public Trd.StoreId.Editor storeId = new Trd.StoreId.Editor(R.store);
			public Notes.Editor notes = new Notes.Editor(Lib.Texts.notes) { Optional = true };

			public General() : base(Lib.Texts.general)
			{
			}

			protected override void CreatePage()
			{
				AddFragment(new Lib.Entry(stcRcpTypeId));
				AddFragment(new Lib.Entry(storeId));
				AddFragment(new Lib.Entry(notes));
			}
		}
		#endregion General

		#region Articles
		class Articles : Lib.SubtableEditPage<Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row, ArticlesEdit>
		{
			public Articles() : base(R.articles, R.mInsert_stock_receipt_voucher_article, R.mCopy_stock_receipt_voucher_article, R.mEdit_stock_receipt_voucher_article)
			{
			}

			/// <summary>
			/// Reuses a recycled row view when the list passes one in, otherwise inflates the row
			/// layout. The pack-quantity text is formatted from both the pack quantity and the row
			/// quantity.
			/// </summary>
			protected override View GetListItemView(int position, View view, ViewGroup parent)
			{
				if (view == null)
					view = Activity.LayoutInflater.Inflate(Resource.Layout.Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row, null);

				Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row row = this[position];
				view.FindViewById<Android.Widget.TextView>(Resource.Id.name).Text = Lib.Tools.ToStr(row.Name);
				view.FindViewById<Android.Widget.TextView>(Resource.Id.quantity).Text = Lib.Quantity.Format(row.Quantity);
				Android.Widget.TextView pckQuantity = view.FindViewById<Android.Widget.TextView>(Resource.Id.pckQuantity);
				pckQuantity.Text = Lib.Quantity.Format(row.PckQuantity, row.Quantity);
				if (Lib.Tools.HasValue(pckQuantity.Text))
					pckQuantity.Visibility = Lib.Tools.HasValue(pckQuantity.Text) ? ViewStates.Visible : ViewStates.Gone;
				view.FindViewById<Android.Widget.TextView>(Resource.Id.code).Text = Lib.Tools.ToStr(row.Code);
				return view;
			}

			/// <summary>
			/// The change-sign action is stored on the activity. ChangeScanningSign uses that
			/// reference to swap the icon, so this method must run before the sign is toggled.
			/// </summary>
			public override List<Lib.XAction> CreateActions()
			{
				Execute execute = (Execute)Activity;
				return new List<Lib.XAction>
				{
					new Lib.XAction(R.scanWithDeviceCamera, Resource.Drawable.xaction_camera, execute.ScanWithDeviceCamera, true),
					(execute.changeScanningSign = new Lib.XAction(R.changeScanningSign, Resource.Drawable.xaction_trd_insert_stock_receipt_voucher_plus_scanning_signal, execute.ChangeScanningSign)),
					new Lib.XAction(R.insertArticle, Resource.Drawable.xaction_new_row, Add)
				};
			}
		}

		[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
		class ArticlesEdit : Lib.SubtableEditActivity<Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row>
		{
			class General : Lib.Page
			{
				public Trd.Cost.Editor cost;
				/// <summary>
				/// Only articles flagged Product = 1 can be picked.
				/// </summary>
				public Trd.ArticleId.Editor articleId = new Trd.ArticleId.Editor(R.article) { SqlWhere = "Articles.Product = 1" };
				public Trd.StoreId.Editor storeId = new Trd.StoreId.Editor(R.store);
				public Trd.Quantity.Editor quantity = new Trd.Quantity.Editor(R.quantity);
				/// <summary>
				/// This editor is never added to the page. Its value comes from an existing row in
				/// SetData or from the server lookup in articleId_ValueChanged, and it is carried
				/// into the saved row.
				/// </summary>
				public Trd.Quantity.Editor pckQuantity = new Trd.Quantity.Editor(R.quantity);
				public Trd.UntCost.Editor untCost = new Trd.UntCost.Editor(R.articles_untCost);

				public General() : base(Lib.Texts.general)
				{
				}

				protected override void CreatePage()
				{
					articleId.ValueChanged += articleId_ValueChanged;
					AddFragment(new Lib.Entry(articleId));
					// Makes the editor's own minimum value the lowest value that passes
					// validation.
					quantity.ValidMinValue = quantity.MinValue;
					AddFragment(new Lib.Entry(quantity));
					untCost.ValidMinValue = 0M;
					untCost.Measure = Ldg.Module.GetNtnCurrencyId();
					AddFragment(new Lib.Entry(untCost));
					// Created after quantity and untCost because the cost editor is built from
					// those two editors.
					cost = new Trd.Cost.Editor(R.articles_cost, quantity, untCost);
					AddFragment(new Lib.Entry(cost));
				}

				/// <summary>
				/// When an article is chosen, the quantity takes the article's measure. The pack
				/// quantity is read from Articles and becomes 1 when the column is null. Failures
				/// are shown as an error and do not propagate.
				/// </summary>
				void articleId_ValueChanged(object sender, EventArgs e)
				{
					try
					{
						if (articleId.HasValue)
						{
							quantity.Measure = articleId.Measure;
							pckQuantity.Value = Lib.Tools.ToDecimal(Lib.Tools.GetDataCell(Lib.Tools.Arguments("select isnull(PckQuantity, 1) PckQuantity from Articles where Id = {0}", articleId.SqlValue), Settings.Server));
						}
					}
					catch (Exception ex)
					{
						Lib.Messaging.ShowError(ex);
					}
				}
			}

			General general;

			protected override List<Lib.Page> CreatePages()
			{
				general = new General();
				return new List<Lib.Page> { general };
			}

			/// <summary>
			/// Takes the title, the row and the edit mode from the parent Execute activity's
			/// Articles page, which holds the row currently being edited.
			/// </summary>
			protected override void GetData(out string title, out Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row row, out Lib.EditFormMode mode)
			{
				Articles currentPage = GetActivity<Execute>().articles;
				title = currentPage.CurrentTitle;
				row = currentPage.CurrentRow;
				mode = currentPage.CurrentMode;
			}

			/// <summary>
			/// An existing row fills every editor. A new row only starts with a quantity of 1.
			/// </summary>
			protected override void SetData()
			{
				int quantity = 1;
				if (Row != null)
				{
					general.articleId.Value = Row.Id;
					general.quantity.Value = Row.Quantity;
					general.pckQuantity.Value = Row.PckQuantity;
					general.untCost.Value = Row.UntCost;
				}
				else
				{
					general.quantity.Value = quantity;
				}
			}

			/// <summary>
			/// The decimal and int casts need every editor to hold a value, so they throw if
			/// article, quantity, pack quantity or unit cost is empty.
			/// </summary>
			protected override Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row GetRow2Save()
			{
				return new Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row
				{
					Id = (int)general.articleId.Value,
					Code = general.articleId.Name,
					Name = general.articleId.Code,
					Quantity = (decimal)general.quantity.Value,
					PckQuantity = (decimal)general.pckQuantity.Value,
					UntCost = (decimal)general.untCost.Value
				};
			}

			protected override List<Lib.XAction> CreateActions()
			{
				// Puts the barcode scan action ahead of the actions the base class supplies. A
				// scan fills the article and quantity editors.
				List<Lib.XAction> actions = new List<Lib.XAction> { new Trd.ArticleId.ScanXAction(general.articleId, general.quantity, true) };
				actions.AddRange(base.CreateActions());
				return actions;
			}
		}

		/// <summary>
		/// The article id is the SQLite primary key, so the local table holds at most one row per
		/// article. InsertArticle depends on this to merge repeated scans of the same article.
		/// </summary>
		public class Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row : Lib.ISqliteRow
		{
			[SQLite.PrimaryKey]
			public int Id { get; set; }
			public string Code { get; set; }
			public string Name { get; set; }
			public decimal Quantity { get; set; }
			public decimal PckQuantity { get; set; }
			public decimal UntCost { get; set; }

			/// <summary>
			/// An empty filter matches every row. Otherwise the text must appear in Code or Name,
			/// ignoring case, and null fields count as empty strings.
			/// </summary>
			public bool MatchFilter(string filterText)
			{
				if (string.IsNullOrEmpty(filterText))
					return true;
				return (Code ?? string.Empty).Contains(filterText, StringComparison.OrdinalIgnoreCase)
					|| (Name ?? string.Empty).Contains(filterText, StringComparison.OrdinalIgnoreCase);
			}
		}
		#endregion Articles

		#region Fields
		General general;
		Articles articles;
		Lib.XAction changeScanningSign;
		/// <summary>
		/// Collects the characters sent as key events by a hardware scanner until a suffix
		/// character ends the barcode.
		/// </summary>
		private string barCode = string.Empty;

		Lib.Scanner _scanner;
		MediaPlayer _player;
		#endregion Fields

		#region COnstructors
		/// <summary>
		/// A Sign of 1 makes scans add quantity until the user toggles it.
		/// </summary>
		public Execute() : base(false)
		{
			Sign = 1;
		}
		#endregion COnstructors

		#region SuspendingPage
		/// <summary>
		/// Characters accepted as barcode characters are appended by their display label. A suffix
		/// character parses the buffer, which may carry a quantity (1 when it has none), and
		/// inserts the article. The buffer is cleared in finally, so a failed scan does not leak
		/// into the next one. The key is always passed on to the base handler.
		/// </summary>
		public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			try
			{
				if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
					barCode += e.DisplayLabel;
				else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
				{
					try
					{
						Settings.ParseQuantityBarCode(barCode, out string b, out decimal? q);
						InsertArticle(b, q ?? 1);
					}
					catch (Exception ex)
					{
						Lib.Messaging.ShowError(ex);
					}
					finally
					{
						barCode = string.Empty;
					}
				}
			}
			catch (Exception ex)
			{
				Lib.Messaging.ShowError(ex);
				return base.OnKeyUp(keyCode, e);
			}
			return base.OnKeyUp(keyCode, e);
		}
		#endregion SuspendingPage

		protected override List<Lib.Page> CreatePages()
		{
			general = new General();
			articles = new Articles();
			return new List<Lib.Page> { general, articles };
		}

		/// <summary>
		/// Prefills the store with the module's default store.
		/// </summary>
		protected override void SetData()
		{
			general.storeId.Value = Module.GetDefaultStoreId();
		}

		/// <summary>
		/// Rejects the save when the local articles table is empty.
		/// </summary>
		protected override void ValidateSave()
		{
			base.ValidateSave();
			IEnumerable<Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row> articles = Settings.Sqlite.Table<Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row>();
			if (articles.Count() == 0)
				throw new Exception(R.xNo_articles);
		}

		/// <summary>
		/// Emits one insert per local row, all using the header's store. Price, discount, VAT and
		/// extended price are null. The underscore columns repeat the article and store ids, and
		/// each row is marked Inserted = 1.
		/// </summary>
		protected override void ProcessSave()
		{
			base.ProcessSave();

			string articlesSql = "";
			foreach (Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row i in Settings.Sqlite.Table<Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row>())
				articlesSql += Lib.Tools.Arguments(@"
						insert into #StcRcpVchArticles (ArticleId, StoreId, Quantity, UntCost, UntPrice, Discount, VatTariff, ExtPrice, _ArticleId, _StoreId, Inserted, Updated, Deleted)
						values ({0}, {1}, {2}, {3}, null, null, null, null, {0}, {1}, 1, 0, 0)
					",
					Lib.Tools.ToSql(i.Id), general.storeId.SqlValue, Lib.Tools.ToSql(i.Quantity), Lib.Tools.ToSql(i.UntCost));

			// The article inserts ({3}) are spliced in after both temp tables are dropped and
			// recreated, because they target #StcRcpVchArticles. After that the procedures supply
			// the voucher number and default employee, and spStcRcpVouchersIns runs using the
			// current date. Any error goes to spErrHandler. The unique (ArticleId, StoreId,
			// Deleted) constraint relies on the local table holding one row per article.
			string sql = Lib.Tools.Arguments(@"
				begin try
					declare @StcRcpTypeId dtStcRcpTypeId = {0}, @StoreId dtStoreId = {1}, @Notes dtNotes = {2}

					declare @Date dtDate, @No dtDocumentNo, @RspEmployeeId dtEmployeeId

					if object_id('tempdb..#StcRcpVchArticles') is not null
						drop table #StcRcpVchArticles

					if object_id('tempdb..#StcRcpVchLots') is not null
						drop table #StcRcpVchLots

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

					select @Date = getdate()

					execute spNewStcRcpVoucherNo 0, @No output

					execute spGetDflEmployee @RspEmployeeId output

					{3}

					execute spStcRcpVouchersIns @Date, @No, null, @StcRcpTypeId, @Notes, @RspEmployeeId, null, null, null, null
				end try
				begin catch
					execute spErrHandler
				end catch
			",
				general.stcRcpTypeId.SqlValue, general.storeId.SqlValue, general.notes.SqlValue,
				articlesSql
			);

			// Runs the whole batch on the server in a single call.
			Lib.Tools.Execute(sql, Settings.Server);
		}

		/// <summary>
		/// Shows a toast, starts a fresh instance of this activity and finishes the current one, so
		/// the user lands on a blank voucher.
		/// </summary>
		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();
			Lib.Messaging.ShowToast(R.mStock_receipt_voucher_saved_successfully);
			StartActivity(new Android.Content.Intent(this, GetType()));
			Finish();
		}

		/// <summary>
		/// T3 is the scanned barcode and supplies its units per scan, while T1 requires the same
		/// article to have a main barcode. The added amount is Sign × quantity × barcode quantity.
		/// For example, Sign −1, a parsed quantity of 2 and a barcode quantity of 6 give −12.
		/// </summary>
		protected void InsertArticle(string barCode, decimal quantity)
		{
			var article = Lib.Tools.GetDataTable(Lib.Tools.Arguments(@"
					select T1.ArticleId, T3.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, T2.Code, T2.FllName
					from ArtBarCodes T1
						join Articles T2 on T2.Id = T1.ArticleId
						join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId
					where T1.Main = 1
						and T3.BarCode = {0}
				",
				Lib.Tools.ToSql(barCode)),
				Settings.Server).Rows.OfType<DataRow>().Select(x => new { ArticleId = Lib.Tools.ToInt(x["ArticleId"]).Value, Code = Lib.Tools.ToStr(x["Code"]), Name = Lib.Tools.ToStr(x["FllName"]), Quantity = Lib.Tools.ToDecimal(x["Quantity"]).Value, PckQuantity = Lib.Tools.ToDecimal(x["PckQuantity"]).Value }).FirstOrDefault();

			// An unknown barcode, or an article with no main barcode, throws here. Both callers
			// catch the exception and show it.
			if (article == null)
				throw new Exception(R.xSpecified_article_bar_code_does_not_exist);

			decimal qty = article == null ? (decimal)Sign * quantity : (decimal)Sign * quantity * article.Quantity;

			// Finds the existing local row for this article. If the new total is exactly zero the
			// row is deleted. A negative total is still kept, and a new article starts with a unit
			// cost of 0.
			Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row row = Settings.Sqlite.Table<Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row>().AsEnumerable().Where(x => x.Id == article.ArticleId).FirstOrDefault();
			if (row != null)
			{
				row.Quantity += qty;
				if (row.Quantity == 0)
					Settings.Sqlite.Delete(row);
				else
					Settings.Sqlite.Update(row);
			}
			else
			{
				Settings.Sqlite.Insert(new Trd_Actions_InsertNewStockReceiptVoucher_Execute_Articles_Row
				{
					Id = article.ArticleId,
					Code = article.Name,
					Name = article.Code,
					Quantity = qty,
					PckQuantity = article.PckQuantity,
					UntCost = 0M
				});
			}

			// Reloads the list from SQLite, then scrolls to the affected row if it is still there.
			articles.Refresh(false);
			for (int i = 0; i < articles.Count; i++)
				if (articles[i].Id == article.ArticleId)
				{
					articles.ScrollToPosition(i);
					break;
				}
		}

		/// <summary>
		/// The continuation runs on the UI synchronization context, so InsertArticle can refresh
		/// and scroll the list. A successful scan plays the beep before parsing. An exception
		/// inside the continuation is rethrown, faults the awaited task, and reaches the outer
		/// catch, which shows the error.
		/// </summary>
		private async void ScanWithDeviceCamera()
		{
			try
			{
				CancellationTokenSource cts = new CancellationTokenSource();
				await Scanner.Scan(new MobileBarcodeScanningOptions() { PureBarcode = true }).ContinueWith(t =>
				{
					try
					{
						if (t.Result != null && Lib.Tools.HasValue(t.Result.Text))
						{
							Player.Start();
							Settings.ParseQuantityBarCode(t.Result.Text, out string b, out decimal? q);
							InsertArticle(b, q ?? 1);
						}
					}
					catch (Exception)
					{
						cts.Cancel();
						throw;
					}
				}, cts.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
			}
			catch (Exception ex)
			{
				Lib.Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// Holds only +1 or −1. It starts at 1 in the constructor and is flipped by
		/// ChangeScanningSign.
		/// </summary>
		protected int Sign { get; private set; }

		/// <summary>
		/// Flips the sign for later scans and swaps the action icon to match. This needs
		/// changeScanningSign to have been set by Articles.CreateActions.
		/// </summary>
		private void ChangeScanningSign()
		{
			Sign *= -1;
			if (Sign > 0)
				changeScanningSign.IconId = Resource.Drawable.xaction_trd_insert_stock_receipt_voucher_plus_scanning_signal;
			else
				changeScanningSign.IconId = Resource.Drawable.xaction_trd_insert_stock_receipt_voucher_minus_scanning_signal;
		}

		/// <summary>
		/// The scanner is created on first use and then reused for the life of the activity.
		/// </summary>
		Lib.Scanner Scanner
		{
			get
			{
				_scanner ??= new Lib.Scanner(Application);
				return _scanner;
			}
		}

		/// <summary>
		/// The beep player is created on first use and replayed on each successful camera scan.
		/// </summary>
		MediaPlayer Player
		{
			get
			{
				_player ??= MediaPlayer.Create(this, Resource.Raw.pipbarcode);
				return _player;
			}
		}
	}
}
