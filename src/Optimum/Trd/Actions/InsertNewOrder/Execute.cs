/*
 * Runs an Android screen for entering a new order: a header page, an article list kept in a local
 * SQLite table, and a totals page. Articles come in three ways: keystrokes from a hardware
 * scanner, a camera scan, or the separate ArticlesEdit activity. Each scan looks the barcode up on
 * the server, then either merges the quantity into the local row for that article id or inserts a
 * new row priced by server procedures. Saving turns every local row into an insert into a temp
 * table and sends it with the header values in one batch, which draws a new order number and calls
 * spOrdersIns. After a successful save the activity starts a fresh copy of itself for the next
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Views;
using Android.Widget;
using SQLite;
using Optimum.Library;

namespace Optimum.Trd.Actions.InsertNewOrder
{
	/// <summary>
	/// The activity is gated by the permission key in the first attribute. The second attribute
	/// fixes portrait orientation and declares keyboard configuration changes as handled by the
	/// activity, so attaching a hardware keyboard does not recreate it and lose the barcode buffer.
	/// </summary>
	[Optimum.Library.Permission("Mbl.InsertNewOrder")]
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Execute : Optimum.Library.PageActivity, ISave
	{
		/// <summary>
		/// The three pages are kept in fields so that this activity and the nested pages, through
		/// GetActivity&lt;Execute&gt;(), can read each other's editors.
		/// </summary>
		protected General general;
		protected Articles articlesPage;
		protected Totals totals;

		/// <summary>
		/// Holds the characters collected from key-up events until a suffix key arrives. It is
		/// emptied after every attempt, whether the attempt succeeded or failed.
		/// </summary>
		protected string barCode = string.Empty;
		/// <summary>
		/// Assigned inside Articles.CreateActions, so it stays null until that page has built its
		/// actions; ChangeScanningSign swaps its icon.
		/// </summary>
		protected XAction changeScanningSign;

		public Execute() : base(false)
		{
			// Scans start as additions; ChangeScanningSign flips this to -1 so that later scans
			// subtract their quantity instead.
			Sign = 1;
		}

		/// <summary>
		/// Treats a hardware scanner as a keyboard. Barcode characters are appended to the buffer,
		/// and a suffix character triggers parsing and insertion. Every other key is ignored here,
		/// and the key is always passed on to the base handler.
		/// </summary>
		public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			try
			{
				if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
					barCode += e.DisplayLabel;
				else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
				{
					// ParseQuantityBarCode splits the buffer into an article barcode and an
					// optional quantity; with no quantity, one unit is inserted. Any failure is
					// shown to the user, and the finally block clears the buffer so the next scan
					// starts empty.
					try { Settings.ParseQuantityBarCode(barCode, out string value, out decimal? qty); InsertArticle(value, qty ?? 1); }
					catch (Exception err) { Messaging.ShowError(err); }
					finally { barCode = string.Empty; }
				}
			}
			catch (Exception err)
			{
				Messaging.ShowError(err);
				return base.OnKeyUp(keyCode, e);
			}

			return base.OnKeyUp(keyCode, e);
		}

		protected override List<Optimum.Library.Page> CreatePages()
		{
			general = new General();
			articlesPage = new Articles();
			totals = new Totals();

			// The order of this list sets the page order: header, articles, totals.
			return new List<Library.Page> { general, articlesPage, totals };
		}

		/// <summary>
		/// Prefills the header. Customer and contact come from Module; department, project and the
		/// default store come from the Employees row whose Code equals the SQL login name. If no
		/// such employee exists, those three fields stay unset.
		/// </summary>
		protected override void SetData()
		{
			general.cstCompanyId.Value = Module.GetClnCompany();
			general.cntPersonId.Value = Module.GetClnCntPerson();

			var row = Tools.GetDataRow(@"
					select DepartmentId, ProjectId, (select DflStoreId from TrdSettings) StoreId 
					from Employees 
					where Code = suser_sname()
				", Settings.Server);

			if (row != null)
			{
				general.projectId.Value = Tools.ToInt(row["ProjectId"]);
				general.departmentId.Value = Tools.ToInt(row["DepartmentId"]);
				// The store comes from the TrdSettings subquery. The store editor is not optional,
				// and InsertArticle refuses new rows while it is empty.
				general.storeId.Value = Tools.ToInt(row["StoreId"]);
			}
		}

		/// <summary>
		/// On top of the base checks, rejects the save when the local article table has no rows.
		/// </summary>
		protected override void ValidateSave()
		{
			base.ValidateSave();
			if (Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().Count() == 0)
				throw new Exception(R.xNo_articles);
		}

		/// <summary>
		/// Builds one insert statement per local row and drops them into placeholder {8} of the
		/// server batch. Each row writes its Id to both ArticleId and _ArticleId, with Inserted set
		/// to 1 and Updated and Deleted set to 0.
		/// </summary>
		protected override void ProcessSave()
		{
			base.ProcessSave();

			// Starts empty. With no rows, {8} would be blank, and ValidateSave rejects that case.
			string articles = "";

			foreach (var row in Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().AsEnumerable())
				articles +=
					Tools.Arguments
					(
					@"
						insert into #OrdArticles (ArticleId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, DlvDate, Notes, _ArticleId, Inserted, Updated, Deleted)
						values ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, 1, 0, 0)
					",
					row.Id.ToSql(),
					row.Quantity.ToSql(),
					row.UntPrice.ToSql(),
					row.Discount.ToSql(),
					row.VatTariff.ToSql(),
					row.ExtPrice.ToSql(),
					row.DlvDate.ToSql(),
					row.Notes.ToSql(),
					row.Id.ToSql()
					);

			// The batch drops any leftover #OrdArticles in the session and recreates it before {8}
			// runs, because the inserts need the table to exist. It then takes a new order number
			// for the customer and the default employee, and finally calls spOrdersIns. Any SQL
			// error goes to spErrHandler. The unique constraints allow each article once; this
			// holds because the local table keys rows by article id.
			Tools.Execute(Tools.Arguments(@"
				begin try
					declare @Date dtDate, @No dtDocumentNo, @CstCompanyId dtCompanyId, @CntPersonId dtCntPersonId, @Reference dtSmlNotes, @Notes dtNotes, @RspEmployeeId dtEmployeeId, 
						@DepartmentId dtDepartmentId, @ProjectId dtProjectId, @StoreId dtStoreId, @Active dtBoolean

					if object_id('tempdb..#OrdArticles') is not null
						drop table #OrdArticles

					create table #OrdArticles
					(
						ArticleId dtArticleId not null,
						Quantity dtQuantity not null,
						UntPrice dtSlsUntPrice not null,
						Discount dtDiscount not null,
						VatTariff dtVatTariff not null,
						ExtPrice dtAmount not null,
						DlvDate dtDate not null,
						Notes dtNotes,
						_ArticleId dtArticleId not null,
						Inserted dtBoolean not null,
						Updated dtBoolean not null,
						Deleted dtBoolean not null,
						unique (ArticleId, Deleted),
						unique (_ArticleId, Inserted)
					)

					select @CstCompanyId = {0}, @CntPersonId = {1}, @Reference = {2}, @Notes = {3}, @DepartmentId = {4}, @ProjectId = {5}, @StoreId = {6}, @Active = {7}, @Date = getdate()

					execute spNewOrderNo @CstCompanyId, 0, @No output

					execute spGetDflEmployee @RspEmployeeId output

					{8}

					execute spOrdersIns @Date, @No, @CstCompanyId, @CntPersonId, @Reference, @Notes, @RspEmployeeId, @DepartmentId, @ProjectId, @StoreId, @Active, null
				end try
				begin catch
					execute spErrHandler
				end catch
			",
			general.cstCompanyId.SqlValue,
			general.cntPersonId.SqlValue,
			general.reference.SqlValue,
			general.notes.SqlValue,
			general.departmentId.SqlValue,
			general.projectId.SqlValue,
			general.storeId.SqlValue,
			general.active.SqlValue,
			articles
			),
			Settings.Server);
		}

		/// <summary>
		/// Shows a toast, starts a new Execute and finishes this one, so Back does not return to
		/// the order just saved.
		/// </summary>
		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();
			Messaging.ShowToast(R.mOrder_saved_successfully);
			StartActivity(new Intent(this, typeof(Execute)));
			Finish();
		}

		/// <summary>
		/// Resolves a scanned barcode to one article. T3 is the row of the scanned barcode and
		/// supplies Quantity, the units that barcode stands for. T1 is the article's main barcode
		/// row, and T2 gives code, name, notes and PckQuantity, which defaults to 1. Only the first
		/// result is used.
		/// </summary>
		protected void InsertArticle(string barCode, decimal quantity)
		{
			var article =
					Tools.GetDataTable(Tools.Arguments(@"
					select T1.ArticleId, T3.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, T2.Code, T2.FllName, T2.Notes
					from ArtBarCodes T1
						join Articles T2 on T2.Id = T1.ArticleId
						join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId
					where T1.Main = 1
						and T3.BarCode = {0}
				",
				barCode.ToSql()),
				Settings.Server).
				Rows.
				OfType<DataRow>().
				Select(x => new { ArticleId = x["ArticleId"].ToInt().Value, Code = x["Code"].ToStr(), Name = x["FllName"].ToStr(), Quantity = x["Quantity"].ToDecimal().Value, PckQuantity = x["PckQuantity"].ToDecimal().Value, Notes = x["Notes"].ToStr() }).
				FirstOrDefault();

			// An unknown barcode stops here, and the caller shows the error.
			if (article == null)
				throw new Exception(R.xSpecified_article_bar_code_does_not_exist);

			// The scanned count is scaled by the barcode's unit quantity and by Sign. Example:
			// Sign -1, scanned quantity 2, barcode Quantity 6 gives -12.
			var qty = article == null ? Sign * quantity : Sign * quantity * article.Quantity;

			// Looks for an existing local row for the same article, so that repeated scans merge
			// into one line.
			var row = (
						from x in Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().AsEnumerable()
						where x.Id == article.ArticleId
						select x).FirstOrDefault();

			if (row != null)
			{
				// Adds the signed quantity. Example: a row of 12 plus a scan of -12 reaches 0, and
				// the row is deleted instead of updated.
				row.Quantity = row.Quantity + qty;

				if (row.Quantity == 0)
					Settings.Sqlite.Delete(row);
				else
				{
					// Price is the net amount before VAT: Quantity * UntPrice * (1 - Discount).
					// For example, 10 * 2.50 * 0.9 gives 22.50. The extended price is recomputed
					// by Module.DflSlsExtPrice, and the delivery date is reset to today.
					row.Price = row.Quantity * row.UntPrice * (1 - row.Discount);
					row.ExtPrice = Module.DflSlsExtPrice(row.Quantity, row.UntPrice, row.Discount, row.VatTariff).Value;
					row.DlvDate = DateTime.Today;

					Settings.Sqlite.Update(row);
				}
			}
			else
			{
				decimal? untPrice = null;
				decimal? discount = null;
				decimal? price = null;
				decimal? vatTariff = null;
				decimal? extPrice = null;

				// A new row needs a customer, because spTrdDflSlsPrice prices the article for the
				// customer, today's date and the signed quantity.
				if (general.cstCompanyId.HasValue == false)
					throw new Exception(R.xCustomerIsNotSpecified);

				var quartet =
					Tools.GetDataRow(Tools.Arguments("spTrdDflSlsPrice {0}, {1}, {2}, {3}, 1, null, null, null, null",
						DateTime.Today.ToSql(), general.cstCompanyId.SqlValue, article.ArticleId.ToSql(), qty.ToSql()),
						Settings.Server);

				untPrice = quartet["UntPrice"].ToDecimal();
				discount = quartet["Discount"].ToDecimal();
				vatTariff = quartet["VatTariff"].ToDecimal();
				extPrice = quartet["ExtPrice"].ToDecimal();

				// Without a unit price nothing is inserted. Discount is read with .Value, so the
				// procedure is expected to return one.
				if (untPrice.HasValue == false)
					throw new Exception(R.xUnitPriceIsNotSpecified);

				// Uses the same net formula as a merged row.
				price = qty * untPrice.Value * (1 - discount.Value);

				// The store check comes after the price lookup but before the insert, so a missing
				// store leaves the local table untouched.
				if (general.storeId.HasValue == false)
					throw new Exception(R.xStoreIsNotSpecified);

				Settings.Sqlite.Insert(new Trd_Actions_InsertNewOrder_Execute_Articles_Row
				{
					Id = article.ArticleId,
					Code = article.Name,
					Name = article.Code,
					Quantity = qty,
					PckQuantity = article.PckQuantity,
					UntPrice = untPrice.Value,
					Discount = discount.Value,
					Price = price.Value,
					VatTariff = vatTariff.Value,
					ExtPrice = extPrice.Value,
					DlvDate = DateTime.Today,
					Notes = article.Notes
				});
			}

			// Reloads the list, then scrolls to the affected article. If the row was deleted, no
			// position matches and the list does not scroll.
			articlesPage.Refresh(false);

			for (int i = 0; i < articlesPage.Count; i++)
				if (articlesPage[i].Id == article.ArticleId)
				{
					articlesPage.ScrollToPosition(i);
					break;
				}
		}

		/// <summary>
		/// Opens the camera scanner in pure-barcode mode. The continuation runs on the UI
		/// synchronization context, so InsertArticle can update views. An empty or null result,
		/// such as a cancelled scan, does nothing. An exception rethrown inside the continuation
		/// faults the awaited task, and the outer catch shows it.
		/// </summary>
		protected async void ScanWithDeviceCamera()
		{
			try
			{
				var cts = new System.Threading.CancellationTokenSource();

				await Scanner.Scan(new ZXing.Mobile.MobileBarcodeScanningOptions { PureBarcode = true }).
					ContinueWith
					(
						t =>
						{
							try
							{
								if (t.Result != null && t.Result.Text.HasValue())
								{
									// Plays the scan sound before the lookup, so it sounds even
									// when the barcode later turns out unknown.
									Player.Start();
									Settings.ParseQuantityBarCode(t.Result.Text, out string value, out decimal? qty);
									InsertArticle(value, qty ?? 1);
								}
							}
							catch (Exception)
							{
								cts.Cancel();
								throw;
							}
						},
						cts.Token,
						System.Threading.Tasks.TaskContinuationOptions.None,
						System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext()
					);
			}
			catch (Exception err)
			{
				Messaging.ShowError(err);
			}
		}

		/// <summary>
		/// Either 1 or -1; every scanned quantity is multiplied by it in InsertArticle.
		/// </summary>
		protected int Sign { get; private set; }

		/// <summary>
		/// Flips between adding and subtracting, and swaps the toolbar icon so the current mode is
		/// visible. It relies on changeScanningSign having been assigned by the articles page.
		/// </summary>
		protected void ChangeScanningSign()
		{
			Sign = Sign * -1;

			if (Sign > 0)
				changeScanningSign.IconId = Resource.Drawable.plusSignDark;
			else
				changeScanningSign.IconId = Resource.Drawable.minusSignDark;
		}

		/// <summary>
		/// Created on first use with the Application context, then reused for every camera scan of
		/// this activity.
		/// </summary>
		private Scanner _scanner = null;
		protected Scanner Scanner
		{
			get
			{
				if (_scanner == null)
					_scanner = new Scanner(Application);

				return _scanner;
			}
		}

		/// <summary>
		/// Created on first use from the scan sound resource; the same player is restarted on each
		/// camera scan.
		/// </summary>
		private MediaPlayer _player = null;
		protected MediaPlayer Player
		{
			get
			{
				if (_player == null)
					_player = MediaPlayer.Create(this, Resource.Raw.BarCodeScanned);

				return _player;
			}
		}

		/// <summary>
		/// The header page. The customer lookup only offers companies that have a CstGroupId, and
		/// the customer and store editors are the only ones not marked optional.
		/// </summary>
		protected class General : Library.Page
		{
			public Trd.CompanyId.Editor cstCompanyId = new Trd.CompanyId.Editor(R.customer) { SqlWhere = "Companies.CstGroupId is not null" };
			public Trd.CntPersonId.Editor cntPersonId = new Trd.CntPersonId.Editor(R.contactPerson) { Optional = true };
			public SmlNotes.Editor reference = new SmlNotes.Editor(R.reference) { Optional = true };
			public Notes.Editor notes = new Notes.Editor(Optimum.Library.Texts.notes) { Optional = true };
			public Org.DepartmentId.Editor departmentId = new Org.DepartmentId.Editor(R.department) { Optional = true };
			public Org.ProjectId.Editor projectId = new Org.ProjectId.Editor(R.project) { Optional = true };
			public Trd.StoreId.Editor storeId = new Trd.StoreId.Editor(R.store);
			public Bool.Editor active = new Bool.Editor(Optimum.Library.Texts.active, false);

			/// <summary>
			/// ValueChanged and ValueModified are handled separately. The first updates the contact
			/// filter and currency; the second pulls default notes and warnings from the server.
			/// </summary>
			public General()
				: base(Optimum.Library.Texts.general)
			{
				this.cstCompanyId.ValueChanged += cstCompanyId_ValueChanged;
				this.cstCompanyId.ValueModified += new EventHandler(cstCompanyId_ValueModified);
			}

			protected override void CreatePage()
			{
				AddFragment(new Library.Entry(this.cstCompanyId));
				AddFragment(new Library.Entry(this.cntPersonId));
				AddFragment(new Library.Entry(this.reference));
				AddFragment(new Library.Entry(this.notes));
				AddFragment(new Library.Entry(this.departmentId));
				AddFragment(new Library.Entry(this.projectId));
				AddFragment(new Library.Entry(this.storeId));
				AddFragment(new Library.Entry(this.active));
			}

			/// <summary>
			/// Limits the contact-person lookup to persons of the chosen customer, or removes the
			/// limit when none is chosen. It also pushes the customer's currency to the totals
			/// page, which the same CreatePages call creates.
			/// </summary>
			private void cstCompanyId_ValueChanged(object sender, EventArgs e)
			{
				if (cstCompanyId.HasValue)
				{
					this.cntPersonId.SqlWhere = Tools.Arguments("CntPersons.CompanyId = {0}", cstCompanyId.SqlValue);
				}
				else
					this.cntPersonId.SqlWhere = null;

				GetActivity<Execute>().totals.CurrencyId = cstCompanyId.Currency;
			}

			/// <summary>
			/// Asks spTrdDflSlsConditions for today's conditions of the customer. Non-empty Notes
			/// replace the header notes, and a non-empty Warning is shown. Errors are only
			/// displayed, so the chosen customer stays set.
			/// </summary>
			private void cstCompanyId_ValueModified(object sender, EventArgs e)
			{
				try
				{
					if (cstCompanyId.HasValue)
					{
						// Today's date is passed as a SQL date value.
						var row = Settings.Server.GetDataRow(Tools.Arguments("spTrdDflSlsConditions {0}, {1}, 1, null, null, null, null", DateTime.Today.ToSql(), cstCompanyId.SqlValue));

						if (row["Notes"].ToString().HasValue())
							this.notes.Value = row["Notes"].ToString();

						if (row["Warning"].ToString().HasValue())
							Library.Messaging.ShowWarningInformation(row["Warning"].ToString(), this.Activity);
					}
				}
				catch (Exception err)
				{
					Library.Messaging.ShowError(err);
				}
			}
		}

		/// <summary>
		/// Lists the rows of the local SQLite table. Add, copy and edit go through ArticlesEdit,
		/// with the three message texts passed to the base.
		/// </summary>
		protected class Articles : Library.SubtableEditPage<Trd_Actions_InsertNewOrder_Execute_Articles_Row, ArticlesEdit>
		{
			public Articles()
				: base(R.articles, R.mInsert_new_order_article, R.mCopy_order_article, R.mEdit_order_article)
			{
			}

			/// <summary>
			/// Reuses a recycled view when Android supplies one, and inflates the item layout
			/// otherwise. Each call then rebinds every field from the row at that position.
			/// </summary>
			protected override Android.Views.View GetListItemView(int position, Android.Views.View view, Android.Views.ViewGroup parent)
			{
				if (view == null)
					view = this.Activity.LayoutInflater.Inflate(Resource.Layout.ordarticlepage_item, null);

				Trd_Actions_InsertNewOrder_Execute_Articles_Row row = this[position];

				view.FindViewById<TextView>(Resource.Id.article).Text = row.Name.ToStr();
				view.FindViewById<TextView>(Resource.Id.quantity).Text = Library.Quantity.Format(row.Quantity);

				var pckQuantityLabel = view.FindViewById<TextView>(Resource.Id.pckQuantity);
				pckQuantityLabel.Text = Library.Quantity.Format(row.PckQuantity, row.Quantity);

				if (pckQuantityLabel.Text.HasValue())
					pckQuantityLabel.Visibility = pckQuantityLabel.Text.HasValue() ? ViewStates.Visible : ViewStates.Gone;

				view.FindViewById<TextView>(Resource.Id.name).Text = row.Code.ToStr();

				return view;
			}

			/// <summary>
			/// Builds the toolbar: camera scan, sign toggle and manual insert. The assignment
			/// inside the list hands the sign action back to the activity, so ChangeScanningSign
			/// can change its icon later.
			/// </summary>
			public override List<XAction> CreateActions()
			{
				var activity = this.Activity as Execute;

				return new List<XAction>
				{
					new XAction(R.scanWithDeviceCamera, Resource.Drawable.scanDark, activity.ScanWithDeviceCamera, true),
					(activity.changeScanningSign = new XAction(R.changeScanningSign, Resource.Drawable.plusSignDark, activity.ChangeScanningSign)),
					new XAction(R.insertArticle, Resource.Drawable.addDark, Add)
				};
			}
		}

		/// <summary>
		/// A separate activity for adding, copying or editing one article row; it learns which row
		/// and which mode from the list page of the running Execute.
		/// </summary>
		[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
		protected class ArticlesEdit : Library.SubtableEditActivity<Trd_Actions_InsertNewOrder_Execute_Articles_Row>
		{
			protected General general;

			protected override List<Optimum.Library.Page> CreatePages()
			{
				general = new General();

				return new List<Library.Page> { general };
			}

			/// <summary>
			/// Reads title, row and mode from the Execute activity's articlesPage. That activity
			/// must therefore still be reachable through GetActivity while this one opens.
			/// </summary>
			protected override void GetData(out string title, out Trd_Actions_InsertNewOrder_Execute_Articles_Row row, out EditFormMode mode)
			{
				var current = Library.BaseActivity.GetActivity<Execute>().articlesPage;

				title = current.CurrentTitle;
				row = current.CurrentRow;
				mode = current.CurrentMode;
			}

			/// <summary>
			/// Row is null when inserting, and then only the quantity gets its default of 1.
			/// Otherwise every editor is loaded from the row.
			/// </summary>
			protected override void SetData()
			{
				int defaultQuantity = 1;

				if (Row != null)
				{
					general.articleId.Value = Row.Id;
					general.quantity.Value = Row.Quantity;
					general.pckQuantity.Value = Row.PckQuantity;
					general.untPrice.Value = Row.UntPrice;
					general.discount.Value = Row.Discount;
					general.price.Value = Row.Price;
					general.vatTariff.Value = Row.VatTariff;
					general.extPrice.Value = Row.ExtPrice;
					general.dlvDate.Value = Row.DlvDate;
					general.notes.Value = Row.Notes;
				}
				else
					general.quantity.Value = defaultQuantity;
			}

			/// <summary>
			/// Builds the row to store from the editors, so every editor read with .Value.Value
			/// must hold a value at this point. Code and Name take Name and Code the same way
			/// InsertArticle fills them, so list items look alike whichever path created them.
			/// </summary>
			protected override Trd_Actions_InsertNewOrder_Execute_Articles_Row GetRow2Save()
			{
				return new Trd_Actions_InsertNewOrder_Execute_Articles_Row
				{
					Id = general.articleId.Value.Value,
					Code = general.articleId.Name,
					Name = general.articleId.Code,
					Quantity = general.quantity.Value.Value,
					PckQuantity = general.pckQuantity.Value.Value,
					UntPrice = general.untPrice.Value.Value,
					Discount = general.discount.Value.Value,
					Price = general.price.Value.Value,
					VatTariff = general.vatTariff.Value.Value,
					ExtPrice = general.extPrice.Value.Value,
					DlvDate = general.dlvDate.Value.Value,
					Notes = general.notes.Value,
				};
			}

			/// <summary>
			/// Puts the scan action ahead of the base actions and passes it both the article and
			/// quantity editors.
			/// </summary>
			protected override List<XAction> CreateActions()
			{
				var actions = new List<XAction>
				{
					new Trd.ArticleId.ScanXAction(general.articleId, general.quantity, true),
				};

				actions.AddRange(base.CreateActions());

				return actions;
			}

			/// <summary>
			/// Editors for one row. pckQuantity is filled by code and saved with the row, but it
			/// gets no entry on the page.
			/// </summary>
			protected class General : Library.Page
			{
				public Trd.ArticleId.Editor articleId = new Trd.ArticleId.Editor(R.article);
				public Trd.Quantity.Editor quantity = new Trd.Quantity.Editor(R.quantity);
				public Trd.Quantity.Editor pckQuantity = new Trd.Quantity.Editor(R.quantity);
				public Trd.SlsUntPrice.Editor untPrice = new Trd.SlsUntPrice.Editor(R.unitPrice);
				public Trd.Discount.Editor discount = new Trd.Discount.Editor(R.discount);
				public Ldg.Amount.Editor price = new Ldg.Amount.Editor(R.amount, true);
				public VatTariff.Editor vatTariff = new VatTariff.Editor(R.vatTariff);
				public Ldg.Amount.Editor extPrice = new Ldg.Amount.Editor(R.extendedPrice) { Notable = true };
				public Date.Editor dlvDate = new Date.Editor(R.deliveryDate);
				public Notes.Editor notes = new Notes.Editor(Optimum.Library.Texts.notes) { Optional = true };

				public General() : base(Optimum.Library.Texts.general)
				{
				}

				/// <summary>
				/// Wires the recalculation chain. Changes to unit price, discount or quantity
				/// recompute the price, and edits to unit price, discount or VAT recompute the
				/// extended price. Editing the article or quantity refreshes delivery date and
				/// conditions, while editing the extended price works back to the unit price.
				/// Handlers on the same event run in the order they are subscribed, so the delivery
				/// date is fetched before the article handler runs.
				/// </summary>
				protected override void CreatePage()
				{
					this.articleId.ValueModified += new EventHandler(this.articleId_quantity_ValueModified);
					this.articleId.ValueModified += new EventHandler(this.articleId_ValueModified);
					this.articleId.ValueChanged += new EventHandler(this.articleId_ValueChanged);
					this.AddFragment(new Library.Entry(this.articleId));

					this.quantity.ValidMinValue = this.quantity.MinValue;
					this.quantity.ValueModified += new EventHandler(this.articleId_quantity_ValueModified);
					this.quantity.ValueChanged += new EventHandler(this.quantity_ValueChanged);
					this.quantity.ValueModified += new EventHandler(this.quantity_ValueModified);
					this.AddFragment(new Library.Entry(this.quantity));

					this.untPrice.ValidMinValue = this.untPrice.MinValue;
					this.untPrice.ValueChanged += new EventHandler(this.untPrice_ValueChanged);
					this.untPrice.ValueModified += new EventHandler(this.untPrice_ValueModified);
					this.AddFragment(new Library.Entry(this.untPrice));

					this.discount.ValueChanged += new EventHandler(this.discount_ValueChanged);
					this.discount.ValueModified += new EventHandler(this.discount_ValueModified);
					this.AddFragment(new Library.Entry(this.discount));

					this.AddFragment(new Library.Entry(this.price));

					this.vatTariff.ValueModified += new EventHandler(this.vatTariff_ValueModified);
					this.AddFragment(new Library.Entry(this.vatTariff));

					// Sets the lower limit for the extended price to zero.
					this.extPrice.ValidMinValue = 0;
					this.extPrice.ValueModified += new EventHandler(this.extPrice_ValueModified);
					this.AddFragment(new Library.Entry(this.extPrice));

					this.AddFragment(new Library.Entry(this.dlvDate));
					this.AddFragment(new Library.Entry(this.notes));
				}

				/// <summary>
				/// Asks spTrdDflSlsDlvDate for a delivery date. This happens only when article,
				/// header store and quantity are all set; otherwise the current date is kept.
				/// </summary>
				private void articleId_quantity_ValueModified(object sender, EventArgs e)
				{
					try
					{
						if (articleId.HasValue && GetActivity<Execute>().general.storeId.HasValue && this.quantity.HasValue)
						{
							var row = Settings.Server.GetDataRow(Tools.Arguments("spTrdDflSlsDlvDate {0}, {1}, {2}, {3}, 0, 1, null", DateTime.Today.ToSql(), articleId.SqlValue, GetActivity<Execute>().general.storeId.SqlValue, quantity.SqlValue));
							this.dlvDate.Value = row["DlvDate"].ToDateTime();
						}
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				/// <summary>
				/// Reloads prices through UpdateConditions, then reads the pack quantity (1 when
				/// null) and the notes from Articles. The notes replace whatever was typed before.
				/// </summary>
				public void articleId_ValueModified(object sender, EventArgs e)
				{
					try
					{
						if (this.articleId.HasValue)
						{
							UpdateConditions();
							var row = Tools.GetDataRow(
								Tools.Arguments(@"
									select isnull(PckQuantity, 1) PckQuantity, Notes
									from Articles
									where Id = {0}
								", articleId.SqlValue), Settings.Server);

							this.pckQuantity.Value = Tools.ToDecimal(row["PckQuantity"]);
							this.notes.Value = Tools.ToStr(row["Notes"]);
						}
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				/// <summary>
				/// Shows the quantity in the article's measure and the three money editors in the
				/// customer's currency.
				/// </summary>
				private void articleId_ValueChanged(object sender, EventArgs e)
				{
					try
					{
						if (this.articleId.HasValue)
						{
							this.quantity.Measure = this.articleId.Measure;
							this.untPrice.Measure = this.price.Measure = this.extPrice.Measure = GetActivity<Execute>().general.cstCompanyId.Currency;
						}
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				/// <summary>
				/// Conditions are fetched again on a quantity edit, because the sales price lookup
				/// takes the quantity as input.
				/// </summary>
				private void quantity_ValueModified(object sender, EventArgs e)
				{
					try
					{
						if (quantity.HasValue)
							UpdateConditions();
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				private void quantity_ValueChanged(object sender, EventArgs e)
				{
					try
					{
						UpdatePrice();
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				private void untPrice_ValueModified(object sender, EventArgs e)
				{
					try
					{
						UpdateExtPrice();
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				private void untPrice_ValueChanged(object sender, EventArgs e)
				{
					try
					{
						UpdatePrice();
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				private void discount_ValueModified(object sender, EventArgs e)
				{
					try
					{
						UpdateExtPrice();
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				private void discount_ValueChanged(object sender, EventArgs e)
				{
					try
					{
						UpdatePrice();
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				private void vatTariff_ValueModified(object sender, EventArgs e)
				{
					try
					{
						UpdateExtPrice();
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				/// <summary>
				/// Works back from the extended price and clears the discount. Example: 121 / 10 /
				/// (1 + 0.21) = 10.00 per unit. A quantity of 0 raises a decimal divide-by-zero
				/// error, which is caught and shown here.
				/// </summary>
				private void extPrice_ValueModified(object sender, EventArgs e)
				{
					try
					{
						if (quantity.HasValue && vatTariff.HasValue && extPrice.HasValue)
						{
							this.untPrice.Value = extPrice.Value.Value / quantity.Value.Value / (1 + vatTariff.Value.Value);
							this.discount.Value = 0;
						}
					}
					catch (Exception err)
					{
						Library.Messaging.ShowError(err);
					}
				}

				/// <summary>
				/// Price is net of discount and before VAT. Example: 4 * 5 * (1 - 0.25) = 15. If
				/// any input is missing, the price is cleared.
				/// </summary>
				private void UpdatePrice()
				{
					const int whole = 1;

					if (this.quantity.HasValue && this.untPrice.HasValue && this.discount.HasValue)
						this.price.Value = this.quantity.Value * this.untPrice.Value * (whole - this.discount.Value);
					else
						this.price.Value = null;
				}

				/// <summary>
				/// A consignment store with a price from Module.DflCnsPrice wins and returns early.
				/// Otherwise the sales price for today, the customer, the article and the quantity
				/// is used, including its extended price. Without a customer or quantity only the
				/// extended price is recomputed. On an error the extended price is still
				/// recomputed, and the exception is rethrown for the caller to show.
				/// </summary>
				private void UpdateConditions()
				{
					try
					{
						if (articleId.HasValue)
						{
							if (GetActivity<Execute>().general.storeId.HasValue)
							{
								if (Settings.Server.GetDataCell(Tools.Arguments("select Consignment from Stores where Id = {0}", GetActivity<Execute>().general.storeId.SqlValue)).ToBool().Value)
								{
									Module.DflCnsPrice(articleId.Value, GetActivity<Execute>().general.storeId.Value, out decimal? untPrice, out decimal? discount, out decimal? vatTariff);

									if (untPrice.HasValue)
									{
										this.untPrice.Value = untPrice;
										this.discount.Value = discount;
										this.vatTariff.Value = vatTariff;

										UpdateExtPrice();

										return;
									}
								}
							}

							if (GetActivity<Execute>().general.cstCompanyId.HasValue && this.quantity.HasValue)
							{
								Module.DflSlsPrice(DateTime.Today, GetActivity<Execute>().general.cstCompanyId.Value, articleId.Value, quantity.Value, out decimal? untPrice, out decimal? discount, out decimal? vatTariff, out decimal? extPrice);

								this.untPrice.Value = untPrice;
								this.discount.Value = discount;
								this.vatTariff.Value = vatTariff;
								this.extPrice.Value = extPrice;
							}
							else
								UpdateExtPrice();
						}
						else
							UpdateExtPrice();
					}
					catch
					{
						UpdateExtPrice();
						throw;
					}
				}

				/// <summary>
				/// Unlike UpdatePrice, it leaves the old extended price in place when any of the
				/// four inputs is missing.
				/// </summary>
				private void UpdateExtPrice()
				{
					if (this.quantity.HasValue && this.untPrice.HasValue && this.discount.HasValue && this.vatTariff.HasValue)
						this.extPrice.Value = Module.DflSlsExtPrice(this.quantity.Value, this.untPrice.Value, this.discount.Value, this.vatTariff.Value);
				}
			}
		}

		/// <summary>
		/// A read-only summary that is recomputed from the local table each time the page is shown.
		/// </summary>
		protected class Totals : Optimum.Library.Page
		{
			public Optimum.Count.Reader positionCount = new Optimum.Count.Reader(R.positionCount);
			public Trd.Quantity.Reader quantity = new Trd.Quantity.Reader(R.quantity);
			public Ldg.Amount.Reader price = new Ldg.Amount.Reader(R.price);
			public Ldg.Amount.Reader vat = new Ldg.Amount.Reader(R.vat);
			public Ldg.Amount.Reader extPrice = new Ldg.Amount.Reader(R.extPrice) { Notable = true };

			public Totals() : base(R.totals)
			{
			}

			protected override void CreatePage()
			{
				AddFragment(new Library.Entry(positionCount));
				AddFragment(new Library.Entry(quantity));
				AddFragment(new Library.Entry(price));
				AddFragment(new Library.Entry(vat));
				AddFragment(new Library.Entry(extPrice));
			}

			/// <summary>
			/// Counts rows and sums Quantity, Price and ExtPrice. VAT is the difference: an ext
			/// price of 121 and a price of 100 give 21. An empty table clears all five readers.
			/// </summary>
			public override void OnPageSelected()
			{
				base.OnPageSelected();

				if (Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().AsEnumerable().Any())
				{
					positionCount.Value = Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().ToList().Count;
					quantity.Value = Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().AsEnumerable().Sum(x => x.Quantity);
					price.Value = Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().AsEnumerable().Sum(x => x.Price);
					extPrice.Value = Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().AsEnumerable().Sum(x => x.ExtPrice);
					vat.Value = extPrice.Value - price.Value;
				}
				else
				{
					positionCount.ClearValue();
					quantity.ClearValue();
					price.ClearValue();
					extPrice.ClearValue();
					vat.ClearValue();
				}
			}

			/// <summary>
			/// Reads the price reader's measure. Setting it applies the currency to all three money
			/// readers, and the header sets it whenever the customer changes.
			/// </summary>
			public string CurrencyId
			{
				get { return this.price.Measure; }
				set
				{
					this.price.Measure = this.vat.Measure = this.extPrice.Measure = value;
				}
			}
		}

		/// <summary>
		/// One local row per article: Id holds the article id and is the primary key, which is why
		/// InsertArticle merges repeated scans instead of inserting.
		/// </summary>
		public class Trd_Actions_InsertNewOrder_Execute_Articles_Row : ISqliteRow
		{
			[PrimaryKey]
			public int Id { get; set; }
			public string Code { get; set; }
			public string Name { get; set; }
			public decimal Quantity { get; set; }
			public decimal PckQuantity { get; set; }
			public decimal UntPrice { get; set; }
			public decimal Discount { get; set; }
			public decimal Price { get; set; }
			public decimal VatTariff { get; set; }
			public decimal ExtPrice { get; set; }
			public DateTime DlvDate { get; set; }
			public string Notes { get; set; }

			/// <summary>
			/// An empty filter matches every row. Otherwise a row matches when Code or Name
			/// contains the text, ignoring case under the current culture, with nulls treated as
			/// empty.
			/// </summary>
			public bool MatchFilter(string filterText)
			{
				if (string.IsNullOrEmpty(filterText))
					return true;

				return (Code ?? string.Empty).IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) >= 0
					|| (Name ?? string.Empty).IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) >= 0;
			}
		}
	}
}
