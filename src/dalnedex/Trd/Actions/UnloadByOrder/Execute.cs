/*
 * Lists the orders of the current employee's store that are dated with the server's current date
 * and have no InvArticles rows, and lets the user collect the outstanding articles of one order.
 * Execute hosts a single Orders page. SetData gives that page's OrdList fragment its query.
 * Tapping an order queries its remaining quantities and opens OrdArticles through its static Show,
 * which stores the arguments in static fields before starting the activity. After a successful
 * save, the callback empties the local SQLite article table and re-runs SetData.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Optimum.Library;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Keys = Android.Views.Keycode;

#nullable enable

namespace dalnedex.Trd.Actions.UnloadByOrder
{
	#region Execute

	/// <summary>
	/// Portrait only; listing the keyboard changes in ConfigurationChanges tells Android not to
	/// recreate the activity when a hardware keyboard is shown or hidden.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = (ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden))]
	[Optimum.Library.Permission("UnloadByOrder")]
    internal class Execute : Optimum.Library.PageActivity, IRefresh
	{
		#region Execute

		/// <summary>
		/// The only page returned by CreatePages; SetData reaches its fragment through ordList.
		/// </summary>
		private Orders orders = new Orders();

		public Execute()
			: base(false)
		{
		}

		protected override List<Optimum.Library.Page> CreatePages()
		{
            return new List<Optimum.Library.Page>() { orders };
		}

		/// <summary>
		/// The query asks spGetDflEmployee for the employee and resolves that employee's store,
		/// raising an error when there is no such store or more than one. Errors are passed to
		/// spErrHandler. The isnull(', ' + T3.Name, '') part adds the city only when one is found,
		/// so an address "Main 1" with no city stays "Main 1".
		/// </summary>
		protected override void SetData()
		{
			string sql = @"
					begin try
						declare @EmployeeId dtEmployeeId, @EmpStoreId dtStoreId, @Date dtDate

						execute spGetDflEmployee @EmployeeId output

						select @EmpStoreId = Id
						from Stores
						where EmployeeId = @EmployeeId

						if @EmpStoreId is null
							raiserror ('Duomenų bazėje nėra nurodyto darbuotojo sandėlio.', 16, 1)

						if exists(select count(*) from Stores where EmployeeId = @EmployeeId having count(*) > 1)
							raiserror ('Duomenų bazėje yra daugiau nei vienas nurodyto darbuotojo sandėlys.', 16, 1)

						select @Date = getdate()

						select T1.Id OrderId, T1.No OrderNo, T2.Name CmpName, T1.DlvAddress + isnull(', ' + T3.Name, '') DlvAddress
						from Orders T1
							join Companies T2 on T2.Id = T1.CstCompanyId
							left join Cities T3 on T3.Id = T1.DlvCityId
						where T1.Date = @Date 
							and T1.StoreId = @EmpStoreId
							and not exists 
								(
									select *
									from InvArticles
									where OrderId = T1.Id
								)
						order by T3.Name, T2.Name, T1.No, T1.DlvAddress
					end try
					begin catch
						execute spErrHandler
					end catch
				";
			// ordList is assigned in Orders.CreatePage, so this relies on the page having been
			// created before SetData runs.
			orders.ordList.SetSql(sql);
		}

        /// <summary>
        /// Called by SaveSuccessCallBack after an order is saved; it resets the list's SQL so the
        /// orders are queried again.
        /// </summary>
        public void Refresh()
        {
			SetData();
        }

        #endregion

        #region Orders

        private class Orders : Optimum.Library.Page
        {
            public OrdList? ordList;

            public Orders()
                : base(R._Execute)
            {
            }

            protected override void CreatePage()
            {
                AddFragment(ordList = new OrdList());
            }
        }

        private class OrdList : Optimum.Library.SqlListFragment
        {
            /// <summary>
            /// A recycled view is reused and inflated only when none is passed in; the column names
            /// match the aliases of the SetData query.
            /// </summary>
            protected override View GetListItemView(int position, View? view, ViewGroup? parent)
            {
                if (view == null)
                    view = Activity.LayoutInflater.Inflate(2131427375, null);

                DataRowView rowView = this[position];

                view.FindViewById<TextView>(2131230751).Text = Tools.ToStr(rowView["DlvAddress"]);
                view.FindViewById<TextView>(2131230750).Text = Tools.ToStr(rowView["CmpName"]);
                view.FindViewById<TextView>(2131230752).Text = Tools.ToStr(rowView["OrderNo"]);

                return view;
            }

            /// <summary>
            /// Builds the outstanding articles of the tapped order and opens OrdArticles with them.
            /// </summary>
            protected override void DoItemClick(int position)
            {                
                DataRowView rowView = this[position];

                // Q1 sums the ordered quantity per article and takes the largest Location of that
                // article in the order's store. Q2 sums what InvArticles already holds. With 10
                // ordered and 4 delivered the row gets 6; with no deliveries isnull gives 10; with
                // 10 delivered the row is dropped.
                string sql = @"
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
					";
                // Both {0} placeholders receive the same order id.
                sql = Tools.Arguments(sql, Tools.ToSql(Tools.ToInt(rowView["OrderId"])));

                // A missing Location comes back as DBNull, whose ToString() is an empty string.
                List<Optimum.Trd.Actions.CollectDocumentArticles.Execute.DocumentArticle>? items = Tools.GetDataTable(sql, Optimum.Settings.Server).Rows
                    .OfType<System.Data.DataRow>().Select(x => new Optimum.Trd.Actions.CollectDocumentArticles.Execute.DocumentArticle(Tools.ToInt(x["ArticleId"]).Value, Tools.ToDecimal(x["Quantity"]).Value, x["Location"].ToString() ?? "")).ToList();

                // The null validate handler lets OrdArticles run its own confirmation; an order
                // with nothing outstanding raises an error instead of opening an empty screen.
                if (items != null && items.Any())
                    OrdArticles.Show(Activity, R._Execute, Tools.ToInt(rowView["OrderId"]).Value, items, null, SaveSuccessCallBack, null);
                else
                    throw new Exception("Dokumentas neegzistuoja arba jame nėra prekių.");
            }

            /// <summary>
            /// Runs after OrdArticles saves. DeleteAll empties the local article table so the next
            /// collection starts without these rows. The cast holds because OrdList is only hosted
            /// by Execute.
            /// </summary>
            private void SaveSuccessCallBack()
            {
                Messaging.ShowToast("Užsakymo prekių surinkimas įvykdytas sėkmingai.");

                Optimum.Settings.Sqlite.DeleteAll<Optimum.Trd.Actions.CollectDocumentArticles.Execute.Trd_Actions_CollectDocumentArticles_Articles_Row>();

                ((Execute)Activity).Refresh();
            }
        }

        [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = (ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden))]
        private class OrdArticles : Optimum.Trd.Actions.CollectDocumentArticles.Execute, ISave
        {
            /// <summary>
            /// Static because Show fills these before StartActivity and the new instance reads
            /// them; a second Show overwrites them.
            /// </summary>
            protected static Action<Execute>? _validateHandler;
            private static int _orderId;

            /// <summary>
            /// Focus is cleared before checking. Every enabled, editable, non-optional editor must
            /// hold a value, and each editor's ValidateValue runs. On the default path, a mismatch
            /// between collected and document quantities asks a warning question, while a full
            /// match asks a plain confirmation; both proceed to Save2.
            /// </summary>
            protected override void ValidateSave()
            {
                if (CurrentFocus != null)
                    CurrentFocus.ClearFocus();

                foreach (EditorFragment editor in Editors)
                {
                    if (!editor.ReadOnly && !editor.Optional && editor.Enabled)
                    {
                        if (!editor.HasValue)
                            throw new Exception(Tools.Arguments("Neužpildytas langelis \"{0}\".", editor.Label));
                    }

                    editor.ValidateValue();
                }

                if (validateHandler == null)
                {
                    // All returns true on an empty table too, so having no rows at all is rejected
                    // the same way as having only zeros.
                    if (Optimum.Settings.Sqlite.Table<Optimum.Trd.Actions.CollectDocumentArticles.Execute.Trd_Actions_CollectDocumentArticles_Articles_Row>().All(x => x.ClcQuantity == 0m))
                        throw new Exception("Nenurodyta nė viena prekė.");

                    Optimum.Trd.Actions.CollectDocumentArticles.Execute.Articles articles = general.articles;
                    bool allDocCount = true;

                    for (int i = 0; i < articles.Count; i++)
                    {
                        // The loop stops at the first article whose collected quantity differs
                        // from the document quantity.
                        if (articles[i].ClcQuantity != articles[i].DcmQuantity)
                        {
                            allDocCount = false;
                            break;
                        }
                    }

                    if (!allDocCount)
                        Messaging.ShowWarningQuestion(
                            Tools.Arguments(
                                "Surinktos prekės arba jų kiekiai neatitinka dokumento.\r\n\r\nNuskanuotų dėžučių skaičius: {0}.\r\n\r\nAr tikrai norite baigti surinkimą?",
                                boxQuantity),
                            this, Save2, null);
                    else
                        Messaging.ShowWarningQuestion(
                            Tools.Arguments("Nuskanuotų dėžučių skaičius: {0}.\r\n\r\nAr tikrai norite įrašyti?", boxQuantity), this, 
                            Save2, null);

                }
                else
                {
                    validateHandler(this);
                }
            }

            /// <summary>
            /// Turns the local rows into a union-all select. For rows A 2 and B -1, that gives
            /// "select 'A' BarCode, 2 Quantity union all select 'B', -1". With no rows, a select
            /// that returns nothing keeps the insert valid.
            /// </summary>
            protected override void ProcessSave()
            {
                base.ProcessSave();

                StringBuilder sb = new StringBuilder();
                IEnumerable<Optimum.Trd.Actions.CollectDocumentArticles.Execute.Trd_Actions_CollectDocumentArticles_Articles_Row> qry = Optimum.Settings.Sqlite.Table<Optimum.Trd.Actions.CollectDocumentArticles.Execute.Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable();

                if (qry.Any())
                {
                    foreach (var row in qry)
                    {
                        if (sb.Length == 0)
                            sb.Append(Tools.Arguments("select {0} BarCode, {1} Quantity", Tools.ToSql(row.BarCode), Tools.ToSql(row.ClcQuantity)));
                        else
                            sb.Append(Tools.Arguments(" union all select {0}, {1}", Tools.ToSql(row.BarCode), Tools.ToSql(row.ClcQuantity)));
                    }
                }
                else
                    sb.Append("select '' BarCode, 0 Quantity where 1 = 2");

                // The temporary table is created once per connection and emptied on later runs.
                // Quantities are summed per bar code and zero totals dropped. An error is raised
                // for an unknown bar code or a negative total; otherwise spUnloadByOrder_Execute
                // runs with the order id.
                string sql = Tools.Arguments(@"
						begin try
							declare @ErrMessage dtNotes

							if object_id('tempdb..#UnloadedArticles') is null
								create table #UnloadedArticles
								(
									BarCode dtArtBarCode not null,
									Quantity dtQuantity not null
								)
							else
								delete #UnloadedArticles

							insert into #UnloadedArticles (BarCode, Quantity)
							select BarCode, sum(Quantity)
							from ({0}) T
							group by BarCode
							having sum(Quantity) <> 0

							select @ErrMessage = 'Duomenų bazėje nėra prekės brūkšninio kodo ' + BarCode + '.'
							from #UnloadedArticles T
							where not exists (select * from ArtBarCodes where BarCode = T.BarCode)
					
							if @ErrMessage is not null
								raiserror (@ErrMessage, 16, 1)
					
							select @ErrMessage = 'Prekės, kurios brūkšninis kodas ' + BarCode + ', surinktas kiekis yra neigiamas.'
							from #UnloadedArticles
							group by BarCode
							having sum(Quantity) < 0
					
							if @ErrMessage is not null
								raiserror (@ErrMessage, 16, 1)

							execute spUnloadByOrder_Execute {1}
						end try
						begin catch
							execute spErrHandler
						end catch	
					", sb.ToString(), Tools.ToSql(_orderId));

                Optimum.Settings.Server.Execute(sql);
            }

            /// <summary>
            /// Counts scans by adding Sign on each InsertArticle; it is shown in the confirmation
            /// messages and reset after a successful save.
            /// </summary>
            private int boxQuantity = 0;

            /// <summary>
            /// The save handler (SaveSuccessCallBack from OrdList) runs before Finish closes this
            /// activity.
            /// </summary>
            protected override void ProcessLongSaveSuccess()
            {
                boxQuantity = 0;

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
            /// Hides the base Show so that the order id is stored as well; an empty items list is
            /// rejected with ArgumentNullException.
            /// </summary>
            public static new void Show(Context context, string title, int orderId, List<Optimum.Trd.Actions.CollectDocumentArticles.Execute.DocumentArticle> items, Action<Execute>? validateHandler, Action? saveHandler, Action? cancelHandler)
            {
                if (context == null)
                    throw new ArgumentNullException(nameof(context));

                if (!Tools.HasValue(title))
                    throw new ArgumentNullException(nameof(title));

                if (items == null || !items.Any())
                    throw new ArgumentNullException(nameof(items));

                _title = title;
                _orderId = orderId;
                _items = items;
                _validateHandler = validateHandler;
                _saveHandler = saveHandler;
                _cancelHandler = cancelHandler;

                context.StartActivity(new Intent(context, typeof(OrdArticles)));
            }
        }

        #endregion

    }

    #endregion

}
