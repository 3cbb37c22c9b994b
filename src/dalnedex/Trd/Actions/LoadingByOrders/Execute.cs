/*
 * Lists the active orders for one date in the chosen employee's store. Tapping an order loads the
 * article quantities still undelivered for it and opens a collection screen, whose save sends the
 * scanned barcodes and quantities to the server in one SQL batch. Show stores its arguments in
 * static fields before starting the activity, and OnCreate moves them into instance fields and
 * clears the statics, so every launch must go through Show. OrdArticles hands over its arguments
 * the same way. After a successful save, the callback empties the local SQLite article rows and
 * rebuilds the order list.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Android.Net;
using Android.Graphics;
using Optimum;
using Optimum.Library;
using Optimum.Data.SqlBuilder;
using static Optimum.Settings;
using Optimum.Trd.Actions.CollectDocumentArticles;
using CollectDocumentArticles = Optimum.Trd.Actions.CollectDocumentArticles;

namespace dalnedex.Trd.Actions.LoadingByOrders
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Execute : PageActivity, IRefresh
	{
		/// <summary>
		/// These statics carry Show's arguments to the activity instance that Android creates; they
		/// hold values only between Show and OnCreate.
		/// </summary>
		static DateTime? _date;
		static int? _employeeId;
		static Action<Execute> _validateHandler;
		static Action _saveHandler;
		static Action _cancelHandler;
		DateTime? date;
		protected int? employeeId;
		Action<Execute> validateHandler;
		Action saveHandler;
		Action cancelHandler;
		Orders orders;

		public Execute() : base(false) { }

		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(null);

				// Copying and then clearing the statics ties each Show call to one OnCreate, so a
				// later launch cannot pick up stale handlers.
				date = _date;
				employeeId = _employeeId;
				validateHandler = _validateHandler;
				saveHandler = _saveHandler;
				cancelHandler = _cancelHandler;

				_date = null;
				_employeeId = null;
				_validateHandler = null;
				_saveHandler = null;
				_cancelHandler = null;
			}
			catch (Exception ex)
			{
				// Errors are shown to the user rather than rethrown.
				Messaging.ShowError(ex);
			}
		}

		protected override List<Page> CreatePages()
		{
			// The page is kept in a field so SetData can reach its list fragment.
			return new List<Page>() { (orders = new Orders()) };
		}

		protected override void SetData()
		{
			// Resolves the employee's store and raises an error if there is none or more than one.
			// It then selects that store's active orders on the date, sorted by city, company,
			// number and address. DlvAddress gets ", city" appended only when the city is known:
			// for address "Main 1" with no city, isnull turns the null concatenation into '' and
			// leaves "Main 1".
			var sql = Tools.Arguments(@"
					begin try
						declare @Date dtDate = {0}, @EmployeeId dtEmployeeId = {1}, @EmpStoreId dtStoreId

						select @EmpStoreId = Id
						from Stores
						where EmployeeId = @EmployeeId

						if @EmpStoreId is null
							raiserror ('Duomenų bazėje nėra nurodyto darbuotojo sandėlio.', 16, 1)

						if exists(select count(*) from Stores where EmployeeId = @EmployeeId having count(*) > 1)
							raiserror ('Duomenų bazėje yra daugiau nei vienas nurodyto darbuotojo sandėlys.', 16, 1)

						select T1.Id OrderId, T1.No OrderNo, T2.Name CmpName, T1.DlvAddress + isnull(', ' + T3.Name, '') DlvAddress
						from Orders T1
							join Companies T2 on T2.Id = T1.CstCompanyId
							left join Cities T3 on T3.Id = T1.DlvCityId
						where T1.Date = @Date 
							and T1.StoreId = @EmpStoreId
							and T1.Active = 1
						order by T3.Name, T2.Name, T1.No, T1.DlvAddress
					end try
					begin catch
						execute spErrHandler
					end catch
				", Tools.ToSql(date), Tools.ToSql(employeeId));

			orders.ordList.SetSql(sql);
		}

		/// <summary>
		/// Rebuilds the query so the list reflects changes saved on the server.
		/// </summary>
		public void Refresh()
		{
			SetData();
		}

		public static void Show(Context context, DateTime? date, int employeeId, Action<Execute> validateHandler, Action saveHandler, Action cancelHandler)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			if (!date.HasValue)
				throw new ArgumentNullException("date");

			// A zero employee id counts as missing and is rejected like a null argument.
			if (employeeId == 0)
				throw new ArgumentNullException("employeeId");

			_date = date;
			_employeeId = employeeId;
			_validateHandler = validateHandler;
			_saveHandler = saveHandler;
			_cancelHandler = cancelHandler;
			// The statics are set before StartActivity because OnCreate reads them.
			context.StartActivity(new Intent(context, typeof(Execute)));
		}

		class Orders : Page
		{
			public OrdList ordList;

			public Orders() : base(R._Execute) { }

			protected override void CreatePage()
			{
				AddFragment(ordList = new OrdList());
			}
		}

		class OrdList : SqlListFragment
		{
			protected override View GetListItemView(int position, View view, ViewGroup parent)
			{
				// A recycled view is reused, so the layout is inflated only when none is passed
				// in.
				if (view == null)
					view = Activity.LayoutInflater.Inflate(Resource.Layout.li_Orders, null);

				// The column names match the aliases in the SetData query.
				var row = this[position];

				view.FindViewById<TextView>(Resource.Id.orders_dlvAddress).Text = Tools.ToStr(row["DlvAddress"]);
				view.FindViewById<TextView>(Resource.Id.orders_name).Text = Tools.ToStr(row["CmpName"]);
				view.FindViewById<TextView>(Resource.Id.orders_no).Text = Tools.ToStr(row["OrderNo"]);

				return view;
			}

			protected override void DoItemClick(int position)
			{
				var row = this[position];
				// For each article in the order, subtracts the quantity already on InvArticles
				// from the ordered sum and keeps only positive remainders. For example, 10 ordered
				// with 4 delivered gives 6, and 10 delivered drops the article; an article with no
				// deliveries keeps its full ordered sum. Location is the highest StcLevels
				// location for the article in the order's store.
				var documentArticles = Tools.GetDataTable(Tools.Arguments(@"
						;with Q1 (ArticleId, Ordered, Location) as
						(
							select T1.ArticleId, sum(T1.Quantity), max(T3.Location)
							from OrdArticles T1
								join Orders T2 on T2.Id = T1.OrderId
								left join (select ArticleId, StoreId, max(Location) Location from StcLevels group by ArticleId, StoreId) T3 on T3.ArticleId = T1.ArticleId and T3.StoreId = T2.StoreId
							where T1.OrderId = {0}
							group by T1.ArticleId
						),
						Q2 (ArticleId, Delivered) as
						(
							select ArticleId, sum(Quantity)
							from InvArticles
							where OrderId = {0}
							group by ArticleId
						)
						select T1.ArticleId, T1.Ordered - isnull(T2.Delivered, 0) Quantity, T1.Location
						from Q1 T1
							left join Q2 T2 on T2.ArticleId = T1.ArticleId
						where T1.Ordered - isnull(T2.Delivered, 0) > 0
					", Tools.ToSql(Tools.ToInt(row["OrderId"]))), Settings.Server)
					.Rows
					.OfType<DataRow>()
					.Select(x => new Optimum.Trd.Actions.CollectDocumentArticles.Execute.DocumentArticle(Tools.ToInt(x["ArticleId"]).Value, Tools.ToDecimal(x["Quantity"]).Value, x["Location"].ToString()))
					.ToList();

				// An empty result means the order is missing or fully delivered, so nothing is
				// opened. SaveSuccessCallBack is passed as the save handler.
				if (documentArticles != null && documentArticles.Any())
					OrdArticles.Show(Activity, R._Execute, ((Execute)Activity).employeeId.Value, Tools.ToInt(row["OrderId"]).Value, documentArticles, null, SaveSuccessCallBack, null);
				else
					throw new Exception("Dokumentas neegzistuoja arba jame nėra prekių.");
			}

			void SaveSuccessCallBack()
			{
				Messaging.ShowToast("Užsakymo prekių surinkimas įvykdytas sėkmingai.");
				// Clearing the collected rows means the next order starts with an empty local
				// table.
				Sqlite.DeleteAll<CollectDocumentArticles.Execute.Trd_Actions_CollectDocumentArticles_Articles_Row>();
				((Execute)Activity).Refresh();
			}
		}

		[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
		class OrdArticles : CollectDocumentArticles.Execute, ISave
		{
			/// <summary>
			/// This hides the base static of the same name, and Show writes to this one rather than
			/// to the base's.
			/// </summary>
			protected static new Action<Execute> _validateHandler;
			/// <summary>
			/// Adds the base's Sign once per inserted article, whatever the quantity. It is shown
			/// in the save confirmation and reset after a successful save.
			/// </summary>
			int boxQuantity = 0;
			/// <summary>
			/// Written by Show and read by ProcessSave; they are not cleared afterwards.
			/// </summary>
			static int _employeeId;
			static int _orderId;

			protected override void ValidateSave()
			{
				if (CurrentFocus != null)
					CurrentFocus.ClearFocus();

				foreach (var e in Editors)
				{
					// Each editable, required, enabled editor that has no value stops the save
					// with its label in the message.
					if (!e.ReadOnly && !e.Optional && e.Enabled && !e.HasValue)
						throw new Exception(Tools.Arguments("Neužpildytas langelis \"{0}\".", e.Label));

					e.ValidateValue();
				}

				// Without an external validator, the screen's own checks run and a confirmation
				// leads to Save2. With one, the decision is left to the handler.
				if (validateHandler == null)
				{
					// All is true on an empty table, so having no rows is rejected just like
					// having only zero quantities.
					if (Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().All(x => x.ClcQuantity == 0))
						throw new Exception("Nenurodyta nė viena prekė.");

					// The wording of the warning changes when any collected quantity differs from
					// the document quantity.
					if (general.articles.All(x => x.ClcQuantity == x.DcmQuantity))
						Messaging.ShowWarningQuestion(Tools.Arguments(@"Nuskanuotų dėžučių skaičius: {0}.

Ar tikrai norite įrašyti?", boxQuantity), this, Save2);
					else
						Messaging.ShowWarningQuestion(Tools.Arguments(@"Surinktos prekės arba jų kiekiai neatitinka dokumento.

Nuskanuotų dėžučių skaičius: {0}.

Ar tikrai norite baigti surinkimą?", boxQuantity), this, Save2);
				}
				else
					validateHandler(this);
			}

			protected override void ProcessSave()
			{
				base.ProcessSave();

				var sb = new StringBuilder();
				var rows = Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable();

				// Builds one select of literals per local row, joined with union all. For example,
				// (A,2),(B,3) gives "select 'A' BarCode, 2 Quantity union all select 'B', 3". The
				// no-rows form returns no rows but keeps the column names, so "from ({0})" below
				// stays valid SQL.
				if (rows.Any())
				{
					foreach (var row in rows)
						if (sb.Length == 0)
							sb.Append(Tools.Arguments("select {0} BarCode, {1} Quantity", Tools.ToSql(row.BarCode), Tools.ToSql(row.ClcQuantity)));
						else
							sb.Append(Tools.Arguments(" union all select {0}, {1}", Tools.ToSql(row.BarCode), Tools.ToSql(row.ClcQuantity)));
				}
				else
					sb.Append("select '' BarCode, 0 Quantity where 1 = 2");

				// The temp table is created, or emptied if it already exists in the session, so
				// rows from an earlier save are not reused. Quantities are summed per barcode and
				// zero totals are dropped: A scanned +1, +1, -2 disappears. Unknown barcodes and
				// negative totals raise errors before the stored procedure gets the employee and
				// order.
				var sql = Tools.Arguments(@"
						begin try
							declare @ErrMessage dtNotes 

							if object_id('tempdb..#LoadedArticles') is null
								create table #LoadedArticles
								(
									BarCode dtArtBarCode not null,
									Quantity dtQuantity not null
								)
							else
								delete #LoadedArticles

							insert into #LoadedArticles (BarCode, Quantity)
							select BarCode, sum(Quantity)
							from ({0}) T
							group by BarCode
							having sum(Quantity) <> 0

							select @ErrMessage = 'Duomenų bazėje nėra prekės brūkšninio kodo ' + BarCode + '.'
							from #LoadedArticles T
							where not exists (select * from ArtBarCodes where BarCode = T.BarCode)

							if @ErrMessage is not null
								raiserror (@ErrMessage, 16, 1)

							select @ErrMessage = 'Prekės, kurios brūkšninis kodas ' + BarCode + ', surinktas kiekis yra neigiamas.'
							from #LoadedArticles
							group by BarCode
							having sum(Quantity) < 0

							if @ErrMessage is not null
								raiserror (@ErrMessage, 16, 1)

							execute spLoadingByOrders_Execute {1}, {2}
						end try
						begin catch
							execute spErrHandler
						end catch
					", sb.ToString(), Tools.ToSql(_employeeId), Tools.ToSql(_orderId));

				Settings.Server.Execute(sql);
			}

			protected override void ProcessLongSaveSuccess()
			{
				boxQuantity = 0;

				// For launches from DoItemClick, this is SaveSuccessCallBack, which refreshes the
				// order list.
				if (saveHandler != null)
					saveHandler();

				Finish();
			}

			protected override void InsertArticle(string barCode, decimal quantity)
			{
				boxQuantity += Sign;
				base.InsertArticle(barCode, quantity);
			}

			/// <summary>
			/// Unlike the outer Show, this one does not check employeeId or orderId. Its arguments
			/// are split between the base class statics and this class's statics.
			/// </summary>
			public new static void Show(Context context, string title, int employeeId, int orderId, List<Optimum.Trd.Actions.CollectDocumentArticles.Execute.DocumentArticle> items, Action<Execute> validateHandler, Action saveHandler, Action cancelHandler)
			{
				if (context == null)
					throw new ArgumentNullException("context");

				if (!title.HasValue())
					throw new ArgumentNullException("title");

				if (items == null || !items.Any())
					throw new ArgumentNullException("items");

				CollectDocumentArticles.Execute._title = title;
				OrdArticles._employeeId = employeeId;
				OrdArticles._orderId = orderId;
				CollectDocumentArticles.Execute._items = items;
				OrdArticles._validateHandler = validateHandler;
				CollectDocumentArticles.Execute._saveHandler = saveHandler;
				CollectDocumentArticles.Execute._cancelHandler = cancelHandler;
				context.StartActivity(new Intent(context, typeof(OrdArticles)));
			}
		}
	}
}
