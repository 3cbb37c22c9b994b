/*
 * Runs an Android order-entry screen on which the user picks a customer company and a store, and
 * each choice narrows the lookup of the other. Order lines are kept in a local SQLite table. They
 * come from hardware-scanner keystrokes, from camera scans or from the ArticlesEdit form. Scans
 * and the edit form both limit the articles to the list from ArticlesList, and that list depends
 * on whether the customer is the write-off or the sales company in TrdSettings. When saving, the
 * screen first checks write-off quantity limits against the server, then builds a default cost
 * split in a session temp table, then runs the base save. After a successful save it opens a fresh
 * copy of itself.
 */
namespace brirorix.Trd.Actions.InsertNewOrder
{
	using Android.App;
	using Android.Content.PM;
	using Android.Graphics.Drawables;
	using Android.Views;
	using Android.Widget;
	using Optimum;
	using Optimum.Library;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Xamarin.Essentials;
	using InsertNewOrderStrings = Optimum.Trd.Actions.InsertNewOrder.R;
	using ZXing.Mobile;

	/// <summary>
	/// ConfigChanges.Orientation tells Android that the activity handles orientation changes
	/// itself, so it is not restarted and its buffered barcode and editor state survive a rotation.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
	internal class Execute : Optimum.Trd.Actions.InsertNewOrder.Execute
	{
		/// <summary>
		/// Created in CreatePages and null before that call, which is why later code dereferences
		/// it with the null-forgiving operator.
		/// </summary>
		Articles? articles;

		/// <summary>
		/// Limits which stores can be picked for the chosen customer.
		/// </summary>
		void cstCompanyId_ValueModified(object? sender, EventArgs e)
		{
			try
			{
				// Because SQL gives "and" higher precedence than "or", the filter reads as
				// follows. If the customer is the write-off company, the store must have
				// StrExpArticles rows. If it is the sales company, the store must have
				// StrSlsArticles rows. If it is neither, any store is allowed.
				if (this.general.cstCompanyId.HasValue)
					this.general.storeId.SqlWhere = Tools.Arguments(
						@"
							(
								(
									exists (select * from TrdSettings where WrtOffCompanyId = {0}) and exists (select * from StrExpArticles where StoreId = Stores.Id) 
									or exists (select * from TrdSettings where SlsCompanyId = {0}) and exists (select * from StrSlsArticles where StoreId = Stores.Id)
								)
								or (not exists (select * from TrdSettings where WrtOffCompanyId = {0}) and not exists (select * from TrdSettings where SlsCompanyId = {0}))
							)
						",
						this.general.cstCompanyId.SqlValue);
				else
					this.general.storeId.SqlWhere = null;
				// Called after every change, so once both customer and store are set, both editors
				// become disabled.
				this.SetReadOnly();
			}
			catch (Exception exception)
			{
				Optimum.Library.Messaging.ShowError(exception);
			}
		}

		/// <summary>
		/// The mirror of cstCompanyId_ValueModified, limiting which customers can be picked for the
		/// chosen store.
		/// </summary>
		void storeId_ValueModified(object? sender, EventArgs e)
		{
			try
			{
				// A store with expenditure or sales lists allows only the write-off and/or sales
				// company from TrdSettings. A store with neither list allows any company. In every
				// case the company must have a customer group.
				if (this.general.storeId.HasValue)
					this.general.cstCompanyId.SqlWhere = Tools.Arguments(
						@"
							(
								(exists (select * from StrExpArticles where StoreId = {0}) or exists (select * from StrSlsArticles where StoreId = {0}))
								and Companies.Id in
								(
									select (select WrtOffCompanyId from TrdSettings)
									from StrExpArticles
									where StoreId = {0}
	
									union all

									select (select SlsCompanyId from TrdSettings)
									from StrSlsArticles
									where StoreId = {0}
								) and Companies.CstGroupId is not null
								or (not exists (select * from StrExpArticles where StoreId = {0}) and not exists (select * from StrSlsArticles where StoreId = {0})) and Companies.CstGroupId is not null
							)
						",
						this.general.storeId.SqlValue);
				else
					this.general.cstCompanyId.SqlWhere = "Companies.CstGroupId is not null";
				this.SetReadOnly();
			}
			catch (Exception exception)
			{
				Optimum.Library.Messaging.ShowError(exception);
			}
		}

		/// <summary>
		/// Hardware scanners arrive as keystrokes. Barcode characters are appended to the barCode
		/// buffer, and the suffix key ends the code and inserts the article.
		/// </summary>
		public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			try
			{
				if (Optimum.Settings.IsBarCodeCharacter((char)e.UnicodeChar))
					this.barCode += e.DisplayLabel;
				else if (Optimum.Settings.IsBarCodeSuffix((char)e.UnicodeChar))
				{
					try
					{
						// Throws before parsing when the customer or store is missing, so nothing
						// is inserted without them.
						this.Validate();

						// The scanned text may carry a quantity. When it does not, quantity is
						// null and one unit is inserted.
						Optimum.Settings.ParseQuantityBarCode(this.barCode, out var barCode, out var quantity);
						this.InsertArticle(barCode, quantity ?? Decimal.One);
					}
					catch (Exception exc)
					{
						Optimum.Library.Messaging.ShowError(exc);
					}
					finally
					{
						// The buffer is cleared whether the insert succeeds or fails, so a bad
						// code does not leak into the next scan.
						this.barCode = String.Empty;
					}
				}
			}
			catch (Exception exc)
			{
				Optimum.Library.Messaging.ShowError(exc);
				// If the outer handler fails, the key is passed on to the base screen after the
				// error is shown.
				return base.OnKeyUp(keyCode, e);
			}

			// Scanner keys are handled here; the base screen would buffer them a second time.
			return Optimum.Settings.IsBarCodeCharacter((char)e.UnicodeChar) || Optimum.Settings.IsBarCodeSuffix((char)e.UnicodeChar) || base.OnKeyUp(keyCode, e);
		}

		/// <summary>
		/// Replaces the base screen's second page with the Articles subtable page and wires the
		/// customer/store filters. This assumes the base list has at least two pages.
		/// </summary>
		protected override List<Page> CreatePages()
		{
			var pages = base.CreatePages();

			general.cstCompanyId.ValueModified += cstCompanyId_ValueModified;
			general.storeId.ValueModified += storeId_ValueModified;

			this.articles = new();
			pages.RemoveAt(1);
			pages.Insert(1, this.articles);
			return pages;
		}

		/// <summary>
		/// Runs the base checks first, then enforces the expenditure limit, but only when the
		/// customer is the write-off company and the current SQL login lacks the override option in
		/// UsrOptions.
		/// </summary>
		protected override void ValidateSave()
		{
			base.ValidateSave();
			var dr = Tools.GetDataRow(
				@$"
					select iif({general.cstCompanyId.SqlValue} = WrtOffCompanyId, 1, 0) WrtOffCompany, 
							iif(exists(select *	from UsrOptions	where UserId = suser_sname() and OptionId = {Tools.ToSql(OptionIds.AllowExceedingExpenditureArticleLimit)}), 1, 0) AllowExceedingExpenditureArticleLimit
						from TrdSettings
				", Optimum.Settings.Server);

			// The select on TrdSettings must return a row; ToBool of the 0/1 columns is never null
			// for such a row.
			var WrtOffCompany = Tools.ToBool(dr["WrtOffCompany"])!.Value;
			var AllowExceedingExpenditureArticleLimit = Tools.ToBool(dr["AllowExceedingExpenditureArticleLimit"])!.Value;

			if (WrtOffCompany && !AllowExceedingExpenditureArticleLimit)
			{
				// Available quantity per article is the store's StrExpArticles limit, minus
				// quantities on expenditure vouchers, minus the uninvoiced part of active orders.
				// Both deductions count from the first day of the month lying Expires months back,
				// or one month when Expires is null. For example, with Expires 2 in mid-March the
				// window starts on 1 January. A limit of 10, vouchers of 3, and an active order of
				// 5 with 1 invoiced gives 10 - 3 - 4 = 3.
				var avlQuantities = Tools.GetDataTable(@$"
					with Q1 (ArticleId, ExpQuantity) as
					(
						select T1.ArticleId, T1.Quantity - sum(case when T3.Id is not null then isnull(T2.Quantity, 0) else 0 end)
						from StrExpArticles T1								
							left join StcExpVchArticles T2 on T2.StoreId = T1.StoreId and T2.ArticleId = T1.ArticleId
							left join StcExpVouchers T3 on T3.Id = T2.StcExpVoucherId and T3.Date >= datefromparts(year(dateadd(month, -isnull(T1.Expires, 1), getdate())), month(dateadd(month, -isnull(T1.Expires, 1), getdate())), 1)
						where T1.StoreId = {general.storeId.SqlValue}
						group by T1.ArticleId, T1.Quantity
					),
					Q2 (ArticleId, OrdQuantity) as
					(
						select T1.ArticleId, sum(T1.Quantity - isnull(T4.Quantity, 0))
						from OrdArticles T1
							join Orders T2 on T2.Id = T1.OrderId
							join StrExpArticles T3 on T3.StoreId = T2.StoreId and T3.ArticleId = T1.ArticleId
							left join (select OrderId, ArticleId, sum(Quantity) Quantity from InvArticles group by OrderId, ArticleId) T4 on T4.OrderId = T1.OrderId and T4.ArticleId = T1.ArticleId
						where T2.Date >= datefromparts(year(dateadd(month, -isnull(T3.Expires, 1), getdate())), month(dateadd(month, -isnull(T3.Expires, 1), getdate())), 1)
							and T2.StoreId = {general.storeId.SqlValue}
							and T2.Active = 1
						group by T1.ArticleId
					)
					select T1.ArticleId, T1.ExpQuantity - isnull(T2.OrdQuantity, 0) AvlQuantity
					from Q1 T1
						left join Q2 T2 on T2.ArticleId = T1.ArticleId
				", Optimum.Settings.Server).Rows.Cast<DataRow>().Select(x => new AvlArtQuantities
				{
					ArticleId = Tools.ToInt(x["ArticleId"])!.Value,
					AvlQuantity = Tools.ToDecimal(x["AvlQuantity"])!.Value
				}).ToList();

				// Articles that have no StrExpArticles row for the store produce no availability
				// row, so Any finds no match and they are never blocked. An order line whose
				// quantity exceeds the available amount stops the save with an exception.
				for (var i = 0; i < this.articles!.Count; i++)
					if (avlQuantities.Any(x => x.ArticleId == this.articles[i].Id && x.AvlQuantity < this.articles[i].Quantity))
						throw new Exception($"Prekės {this.articles[i].Name} - {this.articles[i].Code} viršytas galimas nurašymo kiekis.");
			}
		}

		/// <summary>
		/// Temp tables belong to the server session, so #OrdInterests is built on
		/// Optimum.Settings.Server before base.ProcessSave is called. Existing copies are dropped
		/// first so a repeated save in the same session can create them again. The amount passed to
		/// spTrdDflOrdInterests is the sum of ExtPrice over all local order rows. The underscore
		/// columns replace null ids with 0 so the second unique key works on non-null values.
		/// </summary>
		protected override void ProcessSave()
		{
			//Apskaičiuokite ir įrašykite darbuotojų, padalinių ir projektų sąnaudas
			Tools.Execute(
				@$"
					begin try
						declare @EmployeeId dtEmployeeId

						if object_id('tempdb..#OrdInterests') is not null
						drop table #OrdInterests

						create table #OrdInterests
						(
							EmployeeId dtEmployeeId,
							DepartmentId dtDepartmentId,
							ProjectId dtProjectId,
							Amount dtAmount not null,
							ExpDate dtDate,
							_EmployeeId dtEmployeeId not null,
							_DepartmentId dtDepartmentId not null,
							_ProjectId dtProjectId not null,
							Inserted dtBoolean not null,
							Updated dtBoolean not null,
							Deleted dtBoolean not null,
							unique (EmployeeId, DepartmentId, ProjectId, Deleted),
							unique (_EmployeeId, _DepartmentId, _ProjectId, Inserted)
						)

						if object_id('tempdb..#TrdDflOrdInterests') is not null
						drop table #TrdDflOrdInterests

						create table #TrdDflOrdInterests
						(
							EmployeeId dtEmployeeId,
							DepartmentId dtDepartmentId,
							ProjectId dtProjectId,
							Amount dtAmount not null
						)

						execute spGetDflEmployee @EmployeeId output

						execute spTrdDflOrdInterests {this.general.cstCompanyId.SqlValue}, @EmployeeId, {Tools.ToSql(Optimum.Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().AsEnumerable().Sum(x => x.ExtPrice))}

						insert into #OrdInterests (EmployeeId, DepartmentId, ProjectId, Amount, ExpDate, _EmployeeId, _DepartmentId, _ProjectId, Inserted, Updated, Deleted)
						select EmployeeId, DepartmentId, ProjectId, Amount, null, isnull(EmployeeId, 0), isnull(DepartmentId, 0), isnull(ProjectId, 0), 1, 0, 0
						from #TrdDflOrdInterests
					end try
					begin catch
						execute spErrHandler
					end catch
				", Optimum.Settings.Server);

			// Called only after the temp table has been filled.
			base.ProcessSave();
		}

		/// <summary>
		/// Restarting the activity and finishing the current one leaves an empty form ready for the
		/// next order.
		/// </summary>
		protected override void ProcessLongSaveSuccess()
		{
			Messaging.ShowToast(InsertNewOrderStrings.mOrder_saved_successfully);
			this.StartActivity(new Android.Content.Intent(this, typeof(Execute)));
			this.Finish();
		}

		/// <summary>
		/// Adds a scanned article to the local order rows, or changes the quantity of an existing
		/// row. The change can be positive or negative depending on Sign.
		/// </summary>
		protected void InsertArticle(string barCode, decimal quantity)
		{
			string sqlArticleWhere = "";
			// An empty list means the customer is neither the write-off nor the sales company, so
			// no article restriction is added. Otherwise the clause is, for example, "and T2.Id in
			// (3, 7)".
			var articlesList = BaseActivity.GetActivity<Execute>()!.ArticlesList;
			if (articlesList.Any())
				sqlArticleWhere = "and T2.Id in (" + string.Join(", ", articlesList.Select(x => x.ToSql())) + ")";
			// T3 is the scanned barcode row and T1 is the main barcode of the same article. The
			// doubled braces survive string interpolation as {0} and {1} for Tools.Arguments.
			var article = Tools.GetDataTable(Tools.Arguments(
				@$"
					select T1.ArticleId, T3.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, T2.Code, T2.FllName, T2.Notes
					from ArtBarCodes T1
						join Articles T2 on T2.Id = T1.ArticleId
						join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId
					where T1.Main = 1
						and T3.BarCode = {{0}}
						{{1}}
				",
				barCode.ToSql(), sqlArticleWhere), Optimum.Settings.Server).Rows.Cast<DataRow>().Select(x => new
				{
					ArticleId = Tools.ToInt(x["ArticleId"])!.Value,
					Code = Tools.ToStr(x["Code"])!,
					Name = Tools.ToStr(x["FllName"])!,
					Quantity = Tools.ToDecimal(x["Quantity"])!.Value,
					PckQuantity = Tools.ToDecimal(x["PckQuantity"])!.Value,
					Notes = Tools.ToStr(x["Notes"])
				}).FirstOrDefault();

			if (article is null)
			{
				// The message depends on whether the lookup was restricted to the store's
				// expenditure or sales articles.
				if (articlesList.Any())
					throw new Exception("Nurodyto prekės brūkšninio kodo tarp sandėlio nurašomų arba parduodamų prekių nėra.");
				else
					throw new Exception(InsertNewOrderStrings.xSpecified_article_bar_code_does_not_exist);
			}

			// T3.Quantity is the unit count of the scanned barcode. With Sign 1, a scanned
			// quantity of 2 and a barcode quantity of 6 the change is 12. With Sign -1 it is -12.
			decimal quantity2 = article != null ? Sign * quantity * article.Quantity : Sign * quantity;

			// Rows are keyed by article id, so scanning the same article again updates one row
			// instead of adding a duplicate.
			var row = Optimum.Settings.Sqlite.Table<Trd_Actions_InsertNewOrder_Execute_Articles_Row>().AsEnumerable().Where(x => x.Id == article!.ArticleId).FirstOrDefault();
			if (row != null)
			{
				row.Quantity += quantity2;
				// A row brought back to exactly zero is deleted rather than kept with zero
				// quantity.
				if (row.Quantity == decimal.Zero)
					Optimum.Settings.Sqlite.Delete(row);
				else
				{
					// Price is the net amount before VAT, and ExtPrice is derived from the same
					// quantity, unit price, discount and VAT tariff.
					row.Price = row.Quantity * row.UntPrice * (1M - row.Discount);
					row.ExtPrice = Optimum.Trd.Module.DflSlsExtPrice(row.Quantity, row.UntPrice, row.Discount, row.VatTariff)!.Value;
					row.DlvDate = DateTime.Today;
					Optimum.Settings.Sqlite.Update(row);
				}
			}
			else
			{
				decimal? untPrice = null, discount = null, vatTariff = null, price = null, extPrice = null;

				if (!this.general.cstCompanyId.HasValue)
					throw new Exception(InsertNewOrderStrings.xCustomerIsNotSpecified);
				// Only a new row asks the server for a price. Existing rows keep their unit price
				// and discount and only rescale.
				var dr = Tools.GetDataRow(
					Tools.Arguments("spTrdDflSlsPrice {0}, {1}, {2}, {3}, 1, null, null, null, null", DateTime.Today.ToSql(), this.general.cstCompanyId.SqlValue, article!.ArticleId.ToSql(), quantity2.ToSql()),
					Optimum.Settings.Server);
				untPrice = Tools.ToDecimal(dr["UntPrice"]);
				discount = Tools.ToDecimal(dr["Discount"]);
				vatTariff = Tools.ToDecimal(dr["VatTariff"]);
				extPrice = Tools.ToDecimal(dr["ExtPrice"]);
				if (!untPrice.HasValue)
					throw new Exception(InsertNewOrderStrings.xUnitPriceIsNotSpecified);
				// For example, 12 units at 2.50 with a 0.1 discount give 12 * 2.50 * 0.9 = 27.
				price = quantity2 * untPrice!.Value * (1M - discount!.Value);

				if (!this.general.storeId.HasValue)
					throw new Exception(InsertNewOrderStrings.xStoreIsNotSpecified);

				Optimum.Settings.Sqlite.Insert(new Trd_Actions_InsertNewOrder_Execute_Articles_Row
				{
					Id = article!.ArticleId,
					Code = article.Name,
					Name = article.Code,
					Quantity = quantity2,
					PckQuantity = article.PckQuantity,
					UntPrice = untPrice!.Value,
					Discount = discount!.Value,
					Price = price!.Value,
					VatTariff = vatTariff!.Value,
					ExtPrice = extPrice!.Value,
					DlvDate = DateTime.Today,
					Notes = article.Notes
				});
			}

			// After the list is refreshed, it is scrolled to the touched row. A deleted row is no
			// longer found, so no scroll happens.
			this.articles!.Refresh(false);

			for (var i = 0; i < this.articles.Count; i++)
				if (this.articles[i].Id == article!.ArticleId)
				{
					this.articles.ScrollToPosition(i);
					break;
				}
		}

		/// <summary>
		/// The continuation runs on the UI synchronization context so that InsertArticle and the
		/// list refresh run on the main thread.
		/// </summary>
		protected async void ScanWithDeviceCamera()
		{
			try
			{
				this.Validate();

				var cts = new CancellationTokenSource();

				await this.Scanner!.Scan(new MobileBarcodeScanningOptions { PureBarcode = true }).ContinueWith(t =>
				{
					try
					{
						// A null result or an empty text inserts nothing. A sound is played only
						// for a code with text.
						if (t.Result != null)
						{
							if (Tools.HasValue(t.Result.Text))
							{
								this.Player!.Start();
								Optimum.Settings.ParseQuantityBarCode(t.Result.Text, out var barCode, out var quantity);
								this.InsertArticle(barCode, quantity ?? Decimal.One);
							}
						}
					}
					catch (Exception)
					{
						// Rethrowing faults the awaited task, so the outer catch shows the error
						// to the user.
						cts.Cancel();
						throw;
					}
				}, cts.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
			}
			catch (Exception e)
			{
				Optimum.Library.Messaging.ShowError(e);
			}
		}

		/// <summary>
		/// The precondition shared by keyboard scanning, camera scanning and manual adding: both
		/// customer and store must be set.
		/// </summary>
		public void Validate()
		{
			if (!this.general.cstCompanyId.HasValue)
				throw new Exception("Nenurodytas klientas.");
			if (!this.general.storeId.HasValue)
				throw new Exception("Nenurodytas sandėlys.");
		}

		/// <summary>
		/// When both values are set, the assigned expression is false, so both editors are disabled
		/// together. With either value missing, nothing is changed.
		/// </summary>
		public void SetReadOnly()
		{
			if (this.general.cstCompanyId.HasValue && this.general.storeId.HasValue)
				this.general.cstCompanyId.Enabled = this.general.storeId.Enabled = (!this.general.cstCompanyId.HasValue || !this.general.storeId.HasValue);
		}

		/// <summary>
		/// Queries the server on every access. It returns the store's active expenditure articles
		/// when the customer is the write-off company, and the store's active sales articles when
		/// it is the sales company. Otherwise it returns an empty list, because the condition 1
		/// &gt; 2 never selects a row.
		/// </summary>
		public List<int> ArticlesList
		{
			get
			{
				return Tools.GetDataTable(
						@$"
							begin try
								declare @CstCompanyId dtCompanyId = {general.cstCompanyId.SqlValue}, @StoreId dtStoreId = {general.storeId.SqlValue}

								declare @WrtOffCompanyId dtCompanyId, @SlsCompanyId dtCompanyId

								select @WrtOffCompanyId = WrtOffCompanyId, @SlsCompanyId = SlsCompanyId
								from TrdSettings

							if @CstCompanyId = @WrtOffCompanyId
								select T1.ArticleId
								from StrExpArticles T1
									join Articles T2 on T2.Id = T1.ArticleId
								where T1.StoreId = @StoreId
									and T2.Active = 1
							else if @CstCompanyId = @SlsCompanyId
								select T1.ArticleId
								from StrSlsArticles T1
									join Articles T2 on T2.Id = T1.ArticleId
								where T1.StoreId = @StoreId
									and T2.Active = 1
							else
								select 0 ArticleId
								where 1 > 2
							end try
							begin catch
								execute spErrHandler
							end catch
						",
						Optimum.Settings.Server).Rows.Cast<DataRow>().Select(x => Tools.ToInt(x["ArticleId"])!.Value).ToList();
			}
		}

		/// <summary>
		/// Lists the local SQLite order rows and opens ArticlesEdit to add, copy or edit one.
		/// </summary>
		protected class Articles : SubtableEditPage<Trd_Actions_InsertNewOrder_Execute_Articles_Row, ArticlesEdit>
		{
			public Articles()
				: base(InsertNewOrderStrings.articles, InsertNewOrderStrings.mInsert_new_order_article, InsertNewOrderStrings.mCopy_order_article, InsertNewOrderStrings.mEdit_order_article)
			{
			}

			/// <summary>
			/// Reuses the recycled view when one is given and inflates the row layout only when
			/// view is null.
			/// </summary>
			protected override Android.Views.View? GetListItemView(int position, Android.Views.View? view, Android.Views.ViewGroup parent)
			{
				if (view == null)
					view = this.Activity!.LayoutInflater.Inflate(Resource.Layout.trd_actions_insert_new_order_execute_articles_row_1, null);
				var row = this[position];
				view!.FindViewById<TextView>(Resource.Id.Name)!.Text = Tools.ToStr(row.Name);
				view!.FindViewById<TextView>(Resource.Id.Quantity)!.Text = Quantity.Format(row.Quantity);
				var pckQuantity = view!.FindViewById<TextView>(Resource.Id.PckQuantity);
				// The pack-quantity text is formatted from both pack size and quantity. Its
				// visibility is set only when that text is not empty.
				pckQuantity!.Text = Quantity.Format(row.PckQuantity, row.Quantity);
				if (Tools.HasValue(pckQuantity.Text))
					pckQuantity.Visibility = Tools.HasValue(pckQuantity.Text) ? ViewStates.Visible : ViewStates.Gone;
				view!.FindViewById<TextView>(Resource.Id.Code)!.Text = Tools.ToStr(row.Code);
				return view;
			}

			/// <summary>
			/// The swap-sign action is also stored in the activity's changeScanningSign field as it
			/// is created.
			/// </summary>
			public override List<XAction> CreateActions()
			{
				Execute activity = (Execute)this.Activity!;
				return new List<XAction> {
						new XAction(InsertNewOrderStrings.scanWithDeviceCamera, Resource.Drawable.materialui_barcode_scan, new Action(activity.ScanWithDeviceCamera), true),
						(activity.changeScanningSign = new(InsertNewOrderStrings.changeScanningSign, Resource.Drawable.mui_swap_horiz, new Action(activity.ChangeScanningSign))),
						new XAction(InsertNewOrderStrings.insertArticle, Resource.Drawable.materialui_plus_box_outline, new Action(AddArticle))
					};
			}

			/// <summary>
			/// Validate throws when the customer or store is missing, so Add is reached only when
			/// both are set.
			/// </summary>
			void AddArticle()
			{
				((Execute)this.Activity!).Validate();
				this.Add();
			}
		}

		[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
		protected class ArticlesEdit : SubtableEditActivity<Trd_Actions_InsertNewOrder_Execute_Articles_Row>
		{
			protected General? general;

			/// <summary>
			/// The edit form has a single page holding all editors.
			/// </summary>
			protected override List<Page> CreatePages()
			{
				this.general = new General();
				return new List<Page> { this.general };
			}

			/// <summary>
			/// Takes its title, row and mode from the running Execute screen's Articles page, so it
			/// depends on that screen still being alive.
			/// </summary>
			protected override void GetData(out string title, out Trd_Actions_InsertNewOrder_Execute_Articles_Row? row, out EditFormMode mode)
			{
				Articles articles = BaseActivity.GetActivity<Execute>()!.articles!;
				title = articles.CurrentTitle;
				row = articles.CurrentRow;
				mode = articles.CurrentMode;
			}

			/// <summary>
			/// Editing copies every stored field into the editors. A new row only gets the default
			/// quantity of 1.
			/// </summary>
			protected override void SetData()
			{
				int DefDlvQty = 1;
				if (this.Row != null)
				{
					this.general!.articleId.Value = this.Row.Id;
					this.general.quantity.Value = this.Row.Quantity;
					this.general.pckQuantity.Value = this.Row.PckQuantity;
					this.general.untPrice.Value = this.Row.UntPrice;
					this.general.discount.Value = this.Row.Discount;
					this.general.price.Value = this.Row.Price;
					this.general.vatTariff.Value = this.Row.VatTariff;
					this.general.extPrice.Value = this.Row.ExtPrice;
					this.general.dlvDate.Value = this.Row.DlvDate;
					this.general.notes.Value = this.Row.Notes;
				}
				else
					this.general!.quantity.Value = DefDlvQty;
			}

			/// <summary>
			/// Every editor except notes must hold a value, because each .Value!.Value throws on an
			/// empty editor.
			/// </summary>
			protected override Trd_Actions_InsertNewOrder_Execute_Articles_Row GetRow2Save()
			{
				return new Trd_Actions_InsertNewOrder_Execute_Articles_Row
				{
					Id = general!.articleId.Value!.Value,
					Code = general.articleId.Name,
					Name = general.articleId.Code,
					Quantity = general.quantity.Value!.Value,
					PckQuantity = general.pckQuantity.Value!.Value,
					UntPrice = general.untPrice.Value!.Value,
					Discount = general.discount.Value!.Value,
					Price = general.price.Value!.Value,
					VatTariff = general.vatTariff.Value!.Value,
					ExtPrice = general.extPrice.Value!.Value,
					DlvDate = general.dlvDate.Value!.Value,
					Notes = general.notes.Value
				};
			}

			protected override List<XAction> CreateActions()
			{
				// The scan action comes first, then the base actions.
				List<XAction> actions = new List<XAction> { new Optimum.Trd.ArticleId.ScanXAction(general!.articleId, general.quantity, true) };
				actions.AddRange(base.CreateActions());
				return actions;
			}

			/// <summary>
			/// Holds the line editors and recomputes prices, VAT-inclusive amount and delivery date
			/// when any of them changes.
			/// </summary>
			protected class General : Page
			{
				public Optimum.Trd.ArticleId.Editor articleId = new(InsertNewOrderStrings.article);
				public Optimum.Trd.Quantity.Editor quantity = new(InsertNewOrderStrings.quantity);
				public Optimum.Trd.Quantity.Editor pckQuantity = new(InsertNewOrderStrings.quantity);
				public Optimum.Trd.SlsUntPrice.Editor untPrice = new(InsertNewOrderStrings.unitPrice);
				public Optimum.Trd.Discount.Editor discount = new(InsertNewOrderStrings.discount);
				public Optimum.Ldg.Amount.Editor price = new(InsertNewOrderStrings.amount, true);
				public Optimum.Trd.VatTariff.Editor vatTariff = new(InsertNewOrderStrings.vatTariff);
				public Optimum.Ldg.Amount.Editor extPrice = new(InsertNewOrderStrings.extendedPrice) { Notable = true };
				public Optimum.Date.Editor dlvDate = new(InsertNewOrderStrings.deliveryDate);
				/// <summary>
				/// Notes is the only editor marked optional.
				/// </summary>
				public Optimum.Notes.Editor notes = new(Optimum.Library.Texts.notes) { Optional = true };

				public General()
					: base(Optimum.Library.Texts.general)
				{
				}

				/// <summary>
				/// Uses the same article restriction as InsertArticle. When there is none, only
				/// active articles are offered.
				/// </summary>
				protected override void CreatePage()
				{
					var articlesList = BaseActivity.GetActivity<Execute>()!.ArticlesList;
					if (articlesList.Any())
						this.articleId.SqlWhere = "Articles.Id in (" + string.Join(", ", articlesList.Select(x => x.ToSql())) + ")";
					else
						this.articleId.SqlWhere = "Articles.Active = 1";
					// articleId_quantity_ValueModified is subscribed before
					// articleId_ValueModified, so the delivery date is looked up before prices and
					// pack data.
					this.articleId.ValueModified += this.articleId_quantity_ValueModified;
					this.articleId.ValueModified += this.articleId_ValueModified;
					this.articleId.ValueChanged += this.articleId_ValueChanged;
					this.AddFragment(new Entry(this.articleId));
					this.quantity.ValidMinValue = this.quantity.MinValue;
					this.quantity.ValueModified += this.articleId_quantity_ValueModified;
					this.quantity.ValueChanged += this.quantity_ValueChanged;
					this.quantity.ValueModified += this.quantity_ValueModified;
					this.AddFragment(new Entry(this.quantity));
					this.untPrice.ValidMinValue = this.untPrice.MinValue;
					this.untPrice.ValueChanged += this.untPrice_ValueChanged;
					this.untPrice.ValueModified += this.untPrice_ValueModified;
					this.AddFragment(new Entry(this.untPrice));
					this.discount.ValueChanged += this.discount_ValueChanged;
					this.discount.ValueModified += this.discount_ValueModified;
					this.AddFragment(new Entry(this.discount));
					this.AddFragment(new Entry(this.price));
					this.vatTariff.ValueModified += this.vatTariff_ValueModified;
					this.AddFragment(new Entry(this.vatTariff));
					// The extended price may not go below zero.
					this.extPrice.ValidMinValue = decimal.Zero;
					this.extPrice.ValueModified += this.extPrice_ValueModified;
					this.AddFragment(new Entry(this.extPrice));
					this.AddFragment(new Entry(this.dlvDate));
					this.AddFragment(new Entry(this.notes));
				}

				/// <summary>
				/// Needs article, store and quantity. The delivery date comes from
				/// spTrdDflSlsDlvDate for today.
				/// </summary>
				void articleId_quantity_ValueModified(object? sender, EventArgs e)
				{
					try
					{
						if (this.articleId.HasValue && BaseActivity.GetActivity<Execute>()!.general.storeId.HasValue && this.quantity.HasValue)
						{
							string sql = Tools.Arguments(
								"spTrdDflSlsDlvDate {0}, {1}, {2}, {3}, 0, 1, null",
								DateTime.Today.ToSql(), this.articleId.SqlValue, BaseActivity.GetActivity<Execute>()!.general.storeId.SqlValue, this.quantity.SqlValue);
							var dr = Optimum.Settings.Server.GetDataRow(sql);
							this.dlvDate.Value = Tools.ToDateTime(dr["DlvDate"]);
						}
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				/// <summary>
				/// UpdateConditions runs before pack quantity and notes are read from Articles.
				/// </summary>
				public void articleId_ValueModified(object? sender, EventArgs e)
				{
					try
					{
						if (this.articleId.HasValue)
						{
							this.UpdateConditions();
							var dr = Tools.GetDataRow(
								Tools.Arguments(
									@"
										select isnull(PckQuantity, 1) PckQuantity, Notes
										from Articles
										where Id = {0}
									",
									articleId.SqlValue),
								Optimum.Settings.Server);
							this.pckQuantity.Value = Tools.ToDecimal(dr["PckQuantity"]);
							this.notes.Value = Tools.ToStr(dr["Notes"]);
						}
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				/// <summary>
				/// The quantity follows the article's measure, and all money editors follow the
				/// customer company's currency.
				/// </summary>
				void articleId_ValueChanged(object? sender, EventArgs e)
				{
					try
					{
						if (this.articleId.HasValue)
						{
							this.quantity.Measure = this.articleId.Measure;
							this.untPrice.Measure = this.price.Measure = this.extPrice.Measure = BaseActivity.GetActivity<Execute>()!.general.cstCompanyId.Currency;
						}
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				/// <summary>
				/// A modified quantity can change the sales price, so the full price lookup is
				/// repeated.
				/// </summary>
				void quantity_ValueModified(object? sender, EventArgs e)
				{
					try
					{
						if (this.quantity.HasValue)
							this.UpdateConditions();
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				/// <summary>
				/// Only the net price is recomputed here.
				/// </summary>
				void quantity_ValueChanged(object? sender, EventArgs e)
				{
					try
					{
						this.UpdatePrice();
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				void untPrice_ValueModified(object? sender, EventArgs e)
				{
					try
					{
						this.UpdateExtPrice();
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				void untPrice_ValueChanged(object? sender, EventArgs e)
				{
					try
					{
						this.UpdatePrice();
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				void discount_ValueModified(object? sender, EventArgs e)
				{
					try
					{
						this.UpdateExtPrice();
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				void discount_ValueChanged(object? sender, EventArgs e)
				{
					try
					{
						this.UpdatePrice();
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				void vatTariff_ValueModified(object? sender, EventArgs e)
				{
					try
					{
						this.UpdateExtPrice();
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				/// <summary>
				/// Works backwards from the VAT-inclusive amount and clears the discount. For
				/// example, 121 / 10 / 1.21 = 10. A zero quantity raises DivideByZeroException,
				/// which is shown as an error.
				/// </summary>
				void extPrice_ValueModified(object? sender, EventArgs e)
				{
					try
					{
						if (this.quantity.HasValue && this.vatTariff.HasValue && this.extPrice.HasValue)
						{
							this.untPrice.Value = this.extPrice.Value!.Value / this.quantity.Value!.Value / (1 + this.vatTariff.Value!.Value);
							this.discount.Value = default(decimal);
						}
					}
					catch (Exception e2)
					{
						Optimum.Library.Messaging.ShowError(e2);
					}
				}

				/// <summary>
				/// For example, 4 * 5 * (1 - 0.25) = 15. When any input is empty, price is cleared.
				/// </summary>
				void UpdatePrice()
				{
					var One = 1m;
					if (this.quantity.HasValue && this.untPrice.HasValue && this.discount.HasValue)
						this.price.Value = this.quantity.Value * this.untPrice.Value * (One - this.discount.Value);
					else
						this.price.Value = default;
				}

				/// <summary>
				/// A consignment store price takes priority and ends the method when it supplies a
				/// unit price. Otherwise the customer's sales price is used when customer and
				/// quantity are set. In every other case only the extended price is recomputed.
				/// </summary>
				void UpdateConditions()
				{
					try
					{
						if (this.articleId.HasValue)
						{
							if (BaseActivity.GetActivity<Execute>()!.general.storeId.HasValue)
								if (Tools.ToBool(Optimum.Settings.Server.GetDataCell(Tools.Arguments("select Consignment from Stores where Id = {0}", BaseActivity.GetActivity<Execute>()!.general.storeId.SqlValue)))!.Value)
								{
									Optimum.Trd.Module.DflCnsPrice(this.articleId.Value, BaseActivity.GetActivity<Execute>()!.general.storeId!.Value, out decimal? untPrice, out decimal? discount, out decimal? vatTariff);

									if (untPrice.HasValue)
									{
										this.untPrice.Value = untPrice;
										this.discount.Value = discount;
										this.vatTariff.Value = vatTariff;

										//Change extended price
										this.UpdateExtPrice();

										//Done, exit function
										return;
									}
								}

							if (BaseActivity.GetActivity<Execute>()!.general.cstCompanyId.HasValue && this.quantity.HasValue)
							{
								Optimum.Trd.Module.DflSlsPrice(DateTime.Today, BaseActivity.GetActivity<Execute>()!.general.cstCompanyId!.Value, this.articleId.Value, this.quantity.Value, out decimal? untPrice, out decimal? discount, out decimal? vatTariff, out decimal? extPrice);

								this.untPrice.Value = untPrice;
								this.discount.Value = discount;
								this.vatTariff.Value = vatTariff;
								this.extPrice.Value = extPrice;
							}
							else
								//Change extended price
								this.UpdateExtPrice();
						}
						else
							//Change extended price
							this.UpdateExtPrice();
					}
					catch
					{
						//Change extended price
						this.UpdateExtPrice();
						// The extended price is refreshed first, then the error is rethrown for
						// the calling handler to show.
						throw;
					}
				}

				/// <summary>
				/// When any input is empty, the previous extended price is left unchanged.
				/// </summary>
				void UpdateExtPrice()
				{
					if (this.quantity.HasValue && this.untPrice.HasValue && this.discount.HasValue && this.vatTariff.HasValue)
						this.extPrice.Value = Optimum.Trd.Module.DflSlsExtPrice(this.quantity.Value, this.untPrice.Value, this.discount.Value, this.vatTariff.Value);
				}
			}
		}

		/// <summary>
		/// One row of the availability query used by ValidateSave.
		/// </summary>
		private class AvlArtQuantities
		{
			public int ArticleId;
			public decimal AvlQuantity;
		}

		/// <summary>
		/// The value is matched against UsrOptions.OptionId for the current SQL login.
		/// </summary>
		private static class OptionIds
		{
			public const string AllowExceedingExpenditureArticleLimit = "AllowExceedingExpenditureArticleLimit";
		}
	}
}
