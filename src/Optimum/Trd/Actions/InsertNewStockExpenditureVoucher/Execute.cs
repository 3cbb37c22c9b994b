/*
 * Builds a stock expenditure voucher on a handheld device and saves it on the server. One page
 * collects the expenditure type, the store and the notes, and the other page lists article lines
 * held in a local SQLite table. Lines come from a hardware scanner's key events, from the device
 * camera, or from the edit activity. Each scan looks up the barcode on the server and adds or
 * subtracts quantity according to Sign. Saving checks that the local table has rows, then sends
 * one SQL batch that stages the lines in temp tables and inserts the voucher; after success the
 * form reopens as a new activity.
 */
using SQLite;
using System;
using System.Collections.Generic;
using Android.App;
using Optimum.Library;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Optimum.Trd;
using ZXing;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Optimum.Library.Data;
using Java.Lang;
using Exception = System.Exception;

namespace Optimum.Trd.Actions.InsertNewStockExpenditureVoucher
{
	/// <summary>
	/// Declaring the keyboard configuration changes means the activity is not recreated when the
	/// keyboard state changes, so the partial scan in barCode is kept.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden), Library.Permission("Mbl.InsertNewStcExpVoucher")]
	class Execute : PageActivity, ISave
	{
		#region Data

		/// <summary>
		/// Collects barcode characters from OnKeyUp until a suffix character arrives, and is
		/// cleared after every attempt to insert.
		/// </summary>
		string barCode = string.Empty;
		General general;
		Articles articles;
		/// <summary>
		/// Set by Articles.CreateActions so that ChangeScanningSign can swap its icon; it stays
		/// null until that page's actions exist.
		/// </summary>
		XAction changeScanningSign;

		#endregion

		#region Interface

		public Execute() : base(false)
		{
			// Scans start by adding quantity; ChangeScanningSign switches between +1 and -1.
			Sign = 1;
		}

		/// <summary>
		/// Handles a scanner that types like a keyboard: barcode characters are buffered, and a
		/// suffix character ends the scan. ParseQuantityBarCode splits the buffer into an article
		/// barcode and an optional quantity, and a missing quantity counts as 1. Any other key is
		/// passed on unchanged.
		/// </summary>
		public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			try
			{
				if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
					barCode += e.DisplayLabel;
				else
					if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
				{
					try
					{
						string articleBarCode;
						decimal? quantity;
						Settings.ParseQuantityBarCode(barCode, out articleBarCode, out quantity);
						InsertArticle(articleBarCode, quantity ?? 1);
					}
					catch (System.Exception ex)
					{
						Messaging.ShowError(ex);
					}
					finally
					{
						// Clearing in finally means a failed lookup does not leave stale
						// characters in front of the next scan.
						barCode = string.Empty;
					}
				}
			}
			catch (System.Exception ex)
			{
				Messaging.ShowError(ex);
				// The key still goes to the base handler after an error, so normal key behaviour
				// is kept.
				return base.OnKeyUp(keyCode, e);
			}
			return base.OnKeyUp(keyCode, e);
		}

		#endregion

		#region Pages

		class General : Page
		{
			#region Controls

			/// <summary>
			/// isnull(..., 0) keeps the comparison from being against null when a setting is empty,
			/// because Id &lt;&gt; null would filter out every row.
			/// </summary>
			public StcExpTypeId.Editor stcExpTypeId = new StcExpTypeId.Editor(R.stcExpTypeId) { SqlWhere = "StcExpTypes.Id <> (select isnull(InvStcExpTypeId, 0) from TrdSettings) and Id <> (select isnull(PrcRtrStcExpTypeId, 0) from TrdSettings)" };
			public StoreId.Editor storeId = new StoreId.Editor(R.store);
			public Notes.Editor notes = new Notes.Editor(Texts.notes) { Optional = true };

			#endregion

			#region Interface

			public General() : base(Texts.general) { }

			#endregion

			#region Base Members

			protected override void CreatePage()
			{
				AddFragment(new Entry(stcExpTypeId));
				AddFragment(new Entry(storeId));
				AddFragment(new Entry(notes));
			}

			#endregion
		}

		/// <summary>
		/// Shows the local SQLite lines and opens ArticlesEdit to insert, copy or edit one.
		/// </summary>
		class Articles : SubtableEditPage<Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row, ArticlesEdit>
		{
			#region Interface

			public Articles() : base(R.articles, R.mInsert_stock_expenditure_voucher_article, R.mCopy_stock_expenditure_voucher_article, R.mEdit_stock_expenditure_voucher_article) { }

			#endregion

			#region Base Members

			/// <summary>
			/// Reuses the recycled view when given one. Name goes into the code view and Code into
			/// the name view; InsertArticle and GetRow2Save fill Code and Name in the same crossed
			/// way.
			/// </summary>
			protected override View GetListItemView(int position, View view, ViewGroup parent)
			{
				if (view == null)
					view = Activity.LayoutInflater.Inflate(Resource.Layout.Trd_Doc_List_Item, null);
				Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row row = this[position];
				view.FindViewById<TextView>(Resource.Id.code).Text = Tools.ToStr(row.Name);
				view.FindViewById<TextView>(Resource.Id.fllName).Text = Library.Quantity.Format(row.Quantity);
				TextView pckQuantity = view.FindViewById<TextView>(Resource.Id.pckQuantity);
				// The package line is hidden when formatting gives no text.
				pckQuantity.Text = Library.Quantity.Format(row.PckQuantity, row.Quantity);
				if (Tools.HasValue(pckQuantity.Text))
					pckQuantity.Visibility = Tools.HasValue(pckQuantity.Text) ? ViewStates.Visible : ViewStates.Gone;
				view.FindViewById<TextView>(Resource.Id.name).Text = Tools.ToStr(row.Code);
				return view;
			}

			public override List<XAction> CreateActions()
			{
				Execute activity = (Execute)Activity;
				// The scanning-sign action is stored on the activity as it is built, so that its
				// icon can be changed later.
				return
				[
					new XAction(R.scanWithDeviceCamera, Resource.Drawable.Camera_icon, activity.ScanWithDeviceCamera, true),
					activity.changeScanningSign = new XAction(R.changeScanningSign, Resource.Drawable.Exposure_plus_1_icon, activity.ChangeScanningSign),
					new XAction(R.insertArticle, Resource.Drawable.Add_icon, Add),
				];
			}

			#endregion
		}

		[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
		class ArticlesEdit : SubtableEditActivity<Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row>
		{
			#region Pages

			class General : Page
			{
				#region Controls

				/// <summary>
				/// Only articles flagged as products can be chosen.
				/// </summary>
				public ArticleId.Editor articleId = new ArticleId.Editor(R.article) { SqlWhere = "Articles.Product = 1" };			
				public Quantity.Editor quantity = new Quantity.Editor(R.quantity);
				public Quantity.Editor pckQuantity = new Quantity.Editor(R.quantity);

				#endregion

				#region Interface

				public General() : base(Texts.general) { }

				#endregion

				#region Base Members

				protected override void CreatePage()
				{
					articleId.ValueChanged += articleId_ValueChanged;
					AddFragment(new Entry(articleId));
					quantity.ValidMinValue = quantity.MinValue;
					AddFragment(new Entry(quantity));
				}

				/// <summary>
				/// When an article is chosen, the quantity takes the article's measure, and the
				/// package quantity is read from the server, falling back to 1 when it is null.
				/// </summary>
				void articleId_ValueChanged(object sender, EventArgs e)
				{
					try
					{
						if (articleId.HasValue)
						{
							quantity.Measure = articleId.Measure;
							pckQuantity.Value = Tools.ToDecimal(Tools.GetDataCell(Tools.Arguments("select isnull(PckQuantity, 1) PckQuantity from Articles where Id = {0}", articleId.SqlValue), Settings.Server));
						}
					}
					catch (System.Exception ex)
					{
						Messaging.ShowError(ex);
					}
				}

				#endregion
			}

			#endregion

			#region Data

			General general;

			#endregion

			#region Base Members

			protected override List<Page> CreatePages()
			{
				general = new General();
				return [general];
			}

			/// <summary>
			/// Reads the title, the row and the mode from the parent Articles page's current state,
			/// so the Execute activity must still hold its articles page.
			/// </summary>
			protected override void GetData(out string title, out Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row row, out EditFormMode mode)
			{
				Articles parent = GetActivity<Execute>().articles;
				title = parent.CurrentTitle;
				row = parent.CurrentRow;
				mode = parent.CurrentMode;
			}

			/// <summary>
			/// Editing or copying fills the controls from the row; a new line starts with quantity
			/// 1.
			/// </summary>
			protected override void SetData()
			{
				int val = 1;
				if (Row != null)
				{
					general.articleId.Value = Row.Id;
					general.quantity.Value = Row.Quantity;
					general.pckQuantity.Value = Row.PckQuantity;
				}
				else
					general.quantity.Value = val;
			}

			/// <summary>
			/// Value.Value throws if the article, quantity or package quantity editor is empty.
			/// </summary>
			protected override Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row GetRow2Save()
			{
				return new Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row { Id = general.articleId.Value.Value, Code = general.articleId.Name, Name = general.articleId.Code, Quantity = general.quantity.Value.Value, PckQuantity = general.pckQuantity.Value.Value };
			}

			protected override List<XAction> CreateActions()
			{
				// The scan action comes first, ahead of the base actions.
				List<XAction> ret = [new ArticleId.ScanXAction(general.articleId, general.quantity, true)];
				ret.AddRange(base.CreateActions());
				return ret;
			}

			#endregion
		}

		#endregion

		#region Base Members

		protected override List<Page> CreatePages()
		{
			// The list order sets the page order: general first, then articles.
			general = new General();
			articles = new Articles();
			return [general, articles];
		}

		protected override void SetData()
		{
			// The default store is preset, and the user can change it.
			general.storeId.Value = Module.GetDefaultStoreId();
		}

		protected override void ValidateSave()
		{
			base.ValidateSave();
			// Counts every row in the local table, not only the rows currently shown.
			if (Settings.Sqlite.Table<Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row>().Count() == 0)
				throw new Exception(R.xNo_articles);
		}

		/// <summary>
		/// Builds one insert per local row into #StcExpVchArticles. These inserts are placed in the
		/// batch after the temp table is created. Each line uses the single header store, copies
		/// its keys into the underscore columns, and is flagged Inserted=1, Updated=0, Deleted=0.
		/// Because the local primary key is the article id, each article appears once, which meets
		/// the unique (ArticleId, StoreId, Deleted) constraint.
		/// </summary>
		protected override void ProcessSave()
		{
			base.ProcessSave();
			string articles = "";
			foreach (var x in Settings.Sqlite.Table<Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row>().AsEnumerable())
				articles +=
				Tools.Arguments(@"
						insert into #StcExpVchArticles (ArticleId, StoreId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, _ArticleId, _StoreId, Inserted, Updated, Deleted)
						values ({0}, {1}, {2}, null, null, null, null, {0}, {1}, 1, 0, 0)
					", Tools.ToSql(x.Id), general.storeId.SqlValue, Tools.ToSql(x.Quantity));
			// The batch drops any leftover temp tables and recreates them. It takes the current
			// date, gets a new document number and the default employee, inserts the lines, and
			// then calls spStcExpVouchersIns. #StcExpVchLotClearings is created but stays empty.
			// Any error inside the try goes to spErrHandler.
			Tools.Execute(Tools.Arguments(@"
				begin try
					declare @StcExpTypeId dtStcExpTypeId = {0}, @StoreId dtStoreId = {1}, @Notes dtNotes = {2}

					declare @Date dtDate, @No dtDocumentNo, @RspEmployeeId dtEmployeeId

					if object_id('tempdb..#StcExpVchArticles') is not null
						drop table #StcExpVchArticles

					if object_id('tempdb..#StcExpVchLotClearings') is not null
						drop table #StcExpVchLotClearings

					create table #StcExpVchArticles
					(
						ArticleId dtArticleId not null,
						StoreId dtStoreId not null,
						Quantity dtQuantity not null,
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

					create table #StcExpVchLotClearings
					(
						Id dtId not null,
						LotId dtId not null,
						ArticleId dtArticleId not null,
						StoreId dtStoreId not null,
						Quantity dtQuantity not null,
						XFields xml,
						_Id dtId not null,
						Inserted dtBoolean not null,
						Updated dtBoolean not null,
						Deleted dtBoolean not null,
						unique (Id, Deleted),
						unique (_Id, Inserted),
						unique (LotId, ArticleId, StoreId, Deleted)
					)

					select @Date = getdate()

					execute spNewStcExpVoucherNo 0, @No output

					execute spGetDflEmployee @RspEmployeeId output

					{3}

					execute spStcExpVouchersIns @Date, @No, null, @StcExpTypeId, @Notes, @RspEmployeeId, null, null, null, null
				end try
				begin catch
					execute spErrHandler
				end catch
			", general.stcExpTypeId.SqlValue, general.storeId.SqlValue, general.notes.SqlValue, articles), Settings.Server);
		}

		/// <summary>
		/// After a save succeeds, a toast is shown, a new Execute activity is started and this one
		/// is finished, so the user gets a fresh form.
		/// </summary>
		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();
			Messaging.ShowToast(R.mStock_expenditure_voucher_saved_successfully);
			StartActivity(new Intent(this, typeof(Execute)));
			Finish();
		}

		#endregion

		#region Operations

		/// <summary>
		/// Finds the article by any of its barcodes (T3). It also requires a main barcode row for
		/// that article (T1), or the lookup fails. T3.Quantity is the unit count of the scanned
		/// barcode.
		/// </summary>
		protected void InsertArticle(string barCode, decimal quantity)
		{
			var article = Tools.GetDataTable(Tools.Arguments(@"
					select T1.ArticleId, T3.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, T2.Code, T2.FllName
					from ArtBarCodes T1
						join Articles T2 on T2.Id = T1.ArticleId
						join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId
					where T1.Main = 1
						and T3.BarCode = {0}
				", Tools.ToSql(barCode)), Settings.Server)
				.Rows.OfType<DataRow>().Select(x => new { ArticleId = Tools.ToInt(x["ArticleId"]).Value, Code = Tools.ToStr(x["Code"]), Name = Tools.ToStr(x["FllName"]), Quantity = Tools.ToDecimal(x["Quantity"]).Value, PckQuantity = Tools.ToDecimal(x["PckQuantity"]).Value }).FirstOrDefault();

			if (article == null)
				throw new Exception(R.xSpecified_article_bar_code_does_not_exist);
			else
			{
				// Example: a pack barcode with Quantity 6 scanned as quantity 2 while Sign is -1
				// gives -12.
				var insQty = article != null ? Sign * quantity * article.Quantity : Sign * quantity;
				// Continuing the example, an existing line of 12 becomes 0 and is deleted. Any
				// other result, negative included, is updated. With no existing line, a new row is
				// inserted, even with a negative quantity.
				var row = Settings.Sqlite.Table<Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row>().AsEnumerable().Where(x => x.Id == article.ArticleId).FirstOrDefault();
				if (row != null)
				{
					row.Quantity += insQty;
					if (row.Quantity == 0)
						Settings.Sqlite.Delete(row);
					else
						Settings.Sqlite.Update(row);
				}
				else
					Settings.Sqlite.Insert(new Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row { Id = article.ArticleId, Code = article.Name, Name = article.Code, Quantity = insQty, PckQuantity = article.PckQuantity });
				// After refreshing, the list scrolls to the changed article; nothing scrolls when
				// that line was just deleted.
				articles.Refresh(false);
				for (int i = 0; i < articles.Count; i++)
					if (articles[i].Id == article.ArticleId)
					{
						articles.ScrollToPosition(i);
						break;
					}
			}
		}

		#endregion

		#region Data

		/// <summary>
		/// Id is the article id and the primary key, so each article has one local line.
		/// </summary>
		public class Trd_Actions_InsertNewStockExpenditureVoucher_Execute_Articles_Row : ISqliteRow
		{
			#region Properties

			[PrimaryKey]
			public int Id { get; set; }
			public string Code { get; set; }
			public string Name { get; set; }
			public decimal Quantity { get; set; }
			public decimal PckQuantity { get; set; }

			#endregion

			#region Base Members

			public bool MatchFilter(string filterText)
			{
				// Filtering is not offered for this list.
				throw new NotSupportedException();
			}

			#endregion
		}

		#endregion

		#region Scanning

		/// <summary>
		/// The continuation runs on the UI synchronization context, so InsertArticle updates SQLite
		/// and the list on the UI thread. A valid read plays a beep first. Any exception inside the
		/// continuation is rethrown, faults the awaited task and reaches the outer catch, which
		/// shows the error.
		/// </summary>
		async void ScanWithDeviceCamera()
		{
			try
			{
				var source = new CancellationTokenSource();
				await Scanner.Scan(new ZXing.Mobile.MobileBarcodeScanningOptions { PureBarcode = true })
					.ContinueWith(t => 
					{
						try
						{
							if (t.Result != null && Tools.HasValue(t.Result.Text))
							{
								Player.Start();
								string articleBarCode;
								decimal? quantity;
								Settings.ParseQuantityBarCode(t.Result.Text, out articleBarCode, out quantity);
								InsertArticle(articleBarCode, quantity ?? 1);
							}
						}
						catch (Exception)
						{
							source.Cancel();
							throw;
						}
					}, source.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
			}
			catch (System.Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		#endregion

		protected int Sign { get; private set; }

		/// <summary>
		/// Switches Sign between +1 and -1 and shows the matching icon on the action.
		/// </summary>
		private void ChangeScanningSign()
		{
			Sign *= -1;
			if (Sign > 0)
				changeScanningSign.IconId = Resource.Drawable.Exposure_plus_1_icon;
			else
				changeScanningSign.IconId = Resource.Drawable.Exposure_neg_1_icon;
		}

		Scanner _scanner;
		/// <summary>
		/// Created on first use with the application context and reused after that.
		/// </summary>
		private Scanner Scanner
		{
			get
			{
				if (_scanner == null)
					_scanner = new Scanner(Application);
				return _scanner;
			}
		}

		MediaPlayer _player;
		/// <summary>
		/// The beep player is created on first use and reused for every camera scan.
		/// </summary>
		private MediaPlayer Player
		{
			get
			{
				if (_player == null)
					_player = MediaPlayer.Create(this, Resource.Raw.Beep);
				return _player;
			}
		}
	}
}
