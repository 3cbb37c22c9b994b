/*
 * Lets the user choose, from a list of documents supplied by the caller, which ones to collect
 * articles from, then sums those documents' article quantities on the server and opens the Execute
 * screen with the result. Show stores its arguments in static fields and starts the activity, and
 * OnCreate copies them into instance fields and clears the statics, so each launch must go through
 * Show. The Articles fragment turns the in-memory list into a SQL query for its rows, and checkbox
 * clicks write the Checked flag to the row table in Settings.Sqlite. On save, ValidateSave
 * requires at least one checked row, and ProcessSave builds a query for the document type from the
 * checked numbers and passes it to ShowExecute.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Optimum.Library;
using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Optimum.Trd.Actions.CollectDocumentArticles
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, NoHistory = true)]
    class DocumentsList : PageActivity, ISave
    {
        /// <summary>
        /// Hand-off slots between Show and OnCreate, because the Intent started in Show carries no
        /// extras; a second Show before OnCreate runs would overwrite them.
        /// </summary>
        protected static string _title;
        protected static int _documentType;
        protected static List<DocumentArticle> _items;
        protected static Action<DocumentsList> _validateHandler;
        protected static Action _saveHandler;
        protected static Action _cancelHandler;

        /// <summary>
        /// Per-instance copies taken in OnCreate, so the activity keeps its data after the statics
        /// are cleared.
        /// </summary>
        protected string title;
        protected int documentType;
        protected List<DocumentArticle> items;
        protected Action<DocumentsList> validateHandler;
        protected Action saveHandler;
        protected Action cancelHandler;

        #region DocumentArticle

        /// <summary>
        /// One document offered for selection; Date must be a string DateTime.Parse accepts, since
        /// GetListItemView parses it, and Checked is 1 for a preselected document.
        /// </summary>
        public class DocumentArticle
        {
            public DocumentArticle(string date, string no, string notes, int status, int check)
            {
                Date = date;
                No = no;
                Notes = notes;
                ClcStatus = status;
                Checked = check;
            }

            public string Date { get; private set; }

            public string No { get; private set; }

            public string Notes { get; private set; }

            public int ClcStatus { get; private set; }

            public int Checked { get; private set; }
        }

        #endregion DocumentArticle

        #region General

        /// <summary>
        /// The only page of the activity; it hosts the Articles list fragment.
        /// </summary>
        public class General : Library.Page
        {
            public Articles articles = new Articles();

            public General()
                : base(Library.Texts.general)
            {
            }

            protected override void CreatePage()
            {
                AddFragment(articles);
            }
        }

        #endregion General

        #region Articles

        /// <summary>
        /// List of the offered documents, backed by the
        /// Trd_Actions_CollectDocumentArticles_DocumentsList_Row table in Settings.Sqlite.
        /// </summary>
        public class Articles : SqliteListFragment<Trd_Actions_CollectDocumentArticles_DocumentsList_Row>
        {
            public Articles()
                : base(true)
            {
                // Dropping the table discards rows from an earlier launch, so lookups by No and
                // the checked-row queries see only the current list.
                Settings.Sqlite.DropTable<Trd_Actions_CollectDocumentArticles_DocumentsList_Row>();
            }

            public override void OnViewCreated(View view, Bundle savedInstanceState)
            {
                try
                {
                    base.OnViewCreated(view, savedInstanceState);

                    // owner.items is never empty here, because Show rejects a null or empty list,
                    // so First() always finds an item.
                    var owner = (DocumentsList)Activity;
                    var sql1 = "";
                    // The first item opens with select and every later one with union all; two
                    // items give " select d1, n1, ... union all select d2, n2, ...", with each
                    // value written by ToSql.
                    foreach (var x in owner.items)
                        if (x == owner.items.First())
                            sql1 += Library.Tools.Arguments(" select {0}, {1}, {2}, {3}, {4}", x.Date.ToSql(), x.No.ToSql(), x.Notes.ToSql(), x.ClcStatus.ToSql(), x.Checked.ToSql());
                        else
                            sql1 += Library.Tools.Arguments(" union all select {0}, {1}, {2}, {3}, {4}", x.Date.ToSql(), x.No.ToSql(), x.Notes.ToSql(), x.ClcStatus.ToSql(), x.Checked.ToSql());
                    // The CTE names the columns to match the row class, so the caller's Date lands
                    // in Name, and row_number ordered by Name then No supplies the Id.
                    var sql2 = Library.Tools.Arguments(@"
							with Q (Name, No, Notes, ClcStatus, Checked) as
							(
								{0}
							)
							select row_number() over (order by Name, No) Id, Name, No, Notes, ClcStatus, Checked
							from Q
						", sql1);
                    // The query is passed as a delegate that always returns the same text built
                    // above.
                    SetSql(() => sql2);
                }
                catch (Exception x)
                {
                    // Errors are shown to the user instead of escaping the fragment lifecycle.
                    Library.Messaging.ShowError(x);
                }
            }

            /// <summary>
            /// Fills a recycled or newly inflated row view for the item at position.
            /// </summary>
            protected override View GetListItemView(int position, View view, ViewGroup parent)
            {
                var item = this[position];
                if (view == null)
                {
                    view = Activity.LayoutInflater.Inflate(Resource.Layout.ListItem_CollectDocumentArticles_DocumentsList, null);
                    // The click handler is attached only when the view is inflated, so a reused
                    // view never gets a second handler.
                    view.FindViewById<CheckBox>(Resource.Id.checkBox).Click += checkBox_Click;
                }

                var l = (LinearLayout)view.FindViewById(Resource.Id.layout1);
                // Background by collection status: none is transparent, collecting yellow, missed
                // red, and any other value green.
                if (item.ClcStatus == ClcStatus.Option.NoCollection.ToInt())
                    l.SetBackgroundColor(Color.Transparent);
                else if (item.ClcStatus == ClcStatus.Option.Collecting.ToInt())
                    l.SetBackgroundColor(Library.Colors.YellowBackground.ToAndroid());
                else if (item.ClcStatus == ClcStatus.Option.Missed.ToInt())
                    l.SetBackgroundColor(Library.Colors.RedBackground.ToAndroid());
                else
                    l.SetBackgroundColor(Library.Colors.GreenBackground.ToAndroid());

                var checkBox = view.FindViewById<CheckBox>(Resource.Id.checkBox);
                checkBox.Checked = item.Checked == 1;
                // The document number in Tag lets checkBox_Click find the row, since the same view
                // serves different positions over time.
                checkBox.Tag = item.No;

                // Name holds the caller's date string; it is parsed and shown in the Date.Editor
                // format.
                view.FindViewById<TextView>(Resource.Id.date).Text = Library.Tools.Format<Date.Editor>(DateTime.Parse(item.Name));
                view.FindViewById<TextView>(Resource.Id.no).Text = item.No;

                var textView = view.FindViewById<TextView>(Resource.Id.notes);
                textView.Text = item.Notes;
                // The notes line collapses when there are no notes, so the row takes no empty
                // space.
                if (item.Notes.HasValue())
                    textView.Visibility = ViewStates.Visible;
                else
                    textView.Visibility = ViewStates.Gone;

                return view;
            }

            /// <summary>
            /// Stores the new check state for the first row whose No matches the clicked box's tag,
            /// as 1 or 0, then refreshes the list so it shows the stored value.
            /// </summary>
            private void checkBox_Click(object sender, EventArgs e)
            {
                try
                {
                    var checkBox = (CheckBox)sender;
                    var no = (string)checkBox.Tag;
                    var item = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_DocumentsList_Row>().AsEnumerable().Where(x => x.No == no).FirstOrDefault();
                    item.Checked = checkBox.Checked.ToInt().Value;

                    Settings.Sqlite.Update(item);

                    Refresh(false);
                }
                catch (Exception x)
                {
                    Library.Messaging.ShowError(x);
                }
            }
        }

        /// <summary>
        /// Local table row; its column names match the CTE output of OnViewCreated.
        /// </summary>
        public class Trd_Actions_CollectDocumentArticles_DocumentsList_Row : ISqliteRow
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Name { get; set; }
            public string No { get; set; }
            public string Notes { get; set; }
            public int ClcStatus { get; set; }
            public int Checked { get; set; }

            /// <summary>
            /// Always true, so any filter text keeps every row.
            /// </summary>
            public bool MatchFilter(string filterText)
            {
                return true;
            }
        }

        #endregion Articles

        /// <summary>
        /// Entry point for callers: validates the arguments, parks them in the static fields and
        /// starts the activity. The three handlers may be null.
        /// </summary>
        public static void Show(Android.Content.Context context, string title, int documentType, List<DocumentArticle> items, Action<DocumentsList> validateHandler, Action saveHandler, Action cancelHandler)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // A null or empty title is rejected like a missing one.
            if (!title.HasValue())
                throw new ArgumentNullException("title");
            if (items == null || !items.Any())
                throw new ArgumentNullException("items");

            _title = title;
            _documentType = documentType;
            _items = items;
            _validateHandler = validateHandler;
            _saveHandler = saveHandler;
            _cancelHandler = cancelHandler;

            // The Intent holds no data; the activity reads everything from the static fields.
            var intent = new Android.Content.Intent(context, typeof(DocumentsList));
            context.StartActivity(intent);
        }

        public DocumentsList()
            : base(false)
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // Saved state is not passed to the base class.
                base.OnCreate(null);

                // Get static variables
                title = _title;
                // Copies are taken before the reset below, which must stay in this order.
                documentType = _documentType;
                items = _items;
                validateHandler = _validateHandler;
                saveHandler = _saveHandler;
                cancelHandler = _cancelHandler;

                // Reset static variables
                _title = null;
                // Clearing the statics releases the list and handlers; -1 marks that no document
                // type is pending.
                _documentType = -1;
                _items = null;
                _validateHandler = null;
                _saveHandler = null;
                _cancelHandler = null;
            }
            catch (Exception x)
            {
                Library.Messaging.ShowError(x);
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                // Applied on every resume, so the caller's title stays visible after returning
                // from Execute.
                CustomTitle(title);
            }
            catch (Exception x)
            {
                Library.Messaging.ShowError(x);
            }
        }

        /// <summary>
        /// The page is also kept in general for later access.
        /// </summary>
        protected override List<Library.Page> CreatePages()
        {
            return new List<Library.Page>() { (general = new General()) };
        }

        /// <summary>
        /// Empty; ShowExecute passes it to Execute as the save handler.
        /// </summary>
        protected override void SetData()
        {
        }

        public General general;

        /// <summary>
        /// Adds to the base checks the rule that at least one document must be checked; otherwise
        /// the save stops with a no-selected-documents message.
        /// </summary>
        protected override void ValidateSave()
        {
            base.ValidateSave();

            if (!Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_DocumentsList_Row>().AsEnumerable()
                .Any(x => x.Checked == 1))
                throw new Exception(R.xNo_selected_documents);
        }

        protected override void ProcessSave()
        {
            base.ProcessSave();

            // Checked numbers joined by commas for the in list; two checked documents give "a,b"
            // from their ToSql forms.
            var no = string.Join(",", Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_DocumentsList_Row>().AsEnumerable().Where(x => x.Checked == 1).Select(x => x.No.ToSql()).ToList());
            string sql;

            // One query per document type, each summing quantity per article over the selected
            // documents and taking the largest stock location in the relevant store. Order,
            // invoice and returning count only articles with Product = 1. Order and purchase order
            // take the store from the document header, the others from the line, and the final
            // else branch, which catches any other type value, uses the line's SrcStoreId.
            if (documentType == Trd.DocumentType.Option.Order.ToInt())
                sql = Library.Tools.Arguments(@"
						select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
						from OrdArticles T1
							join Orders T2 on T2.Id = T1.OrderId
							join Articles T3 on T3.Id = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T2.StoreId
						where T2.No in ({0})
							and T3.Product = 1
						group by T1.ArticleId
					", no);
            else if (documentType == Trd.DocumentType.Option.Invoice.ToInt())
                sql = Library.Tools.Arguments(@"
						select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
						from InvArticles T1
							join Invoices T2 on T2.Id = T1.InvoiceId
							join Articles T3 on T3.Id = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
						where T2.No in ({0})
							and T3.Product = 1
						group by T1.ArticleId
					", no);
            else if (documentType == Trd.DocumentType.Option.Returning.ToInt())
                sql = Library.Tools.Arguments(@"
						select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
						from RtrArticles T1
							join Returnings T2 on T2.Id = T1.ReturningId
							join Articles T3 on T3.Id = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
						where T2.No in ({0})
							and T3.Product = 1
						group by T1.ArticleId
					", no);
            else if (documentType == Trd.DocumentType.Option.PurchaseOrder.ToInt())
                sql = Library.Tools.Arguments(@"
						select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
						from PrcOrdArticles T1
							join PrcOrders T2 on T2.Id = T1.PrcOrderId
							join Articles T3 on T3.Id = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T2.StoreId
						where T2.No in ({0})
						group by T1.ArticleId
					", no);
            else if (documentType == Trd.DocumentType.Option.PurchaseInvoice.ToInt())
                sql = Library.Tools.Arguments(@"
						select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
						from PrcInvArticles T1
							join PrcInvoices T2 on T2.Id = T1.PrcInvoiceId
							join Articles T3 on T3.Id = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
						where T2.No in ({0})
						group by T1.ArticleId
					", no);
            else if (documentType == Trd.DocumentType.Option.PurchaseReturning.ToInt())
                sql = Library.Tools.Arguments(@"
						select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
						from PrcRtrArticles T1
							join PrcReturnings T2 on T2.Id = T1.PrcReturningId
							join Articles T3 on T3.Id = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
						where T2.No in ({0})
						group by T1.ArticleId
					", no);
            else if (documentType == Trd.DocumentType.Option.StockReceiptVoucher.ToInt())
                sql = Library.Tools.Arguments(@"
						select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
						from StcRcpVchArticles T1
							join StcRcpVouchers T2 on T2.Id = T1.StcRcpVoucherId
							join Articles T3 on T3.Id = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
						where T2.No in ({0})
						group by T1.ArticleId
					", no);
            else if (documentType == Trd.DocumentType.Option.StockExpenditureVoucher.ToInt())
                sql = Library.Tools.Arguments(@"
						select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
						from StcExpVchArticles T1
							join StcExpVouchers T2 on T2.Id = T1.StcExpVoucherId
							join Articles T3 on T3.Id = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
						where T2.No in ({0})
						group by T1.ArticleId
					", no);
            else
                sql = Library.Tools.Arguments(@"
						select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
						from StcTrnVchArticles T1
							join StcTrnVouchers T2 on T2.Id = T1.StcTrnVoucherId
							join Articles T3 on T3.Id = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.SrcStoreId
						where T2.No in ({0})
						group by T1.ArticleId
					", no);

            // Query execution and opening the next screen are in an overridable method.
            ShowExecute(sql);
        }

        /// <summary>
        /// Runs the query on Settings.Server and maps each row to an Execute.DocumentArticle; a
        /// null Location becomes an empty string, because DBNull.ToString returns one.
        /// </summary>
        protected virtual void ShowExecute(string sql)
        {
            var items = Library.Tools.GetDataTable(sql, Settings.Server).Rows
                .OfType<DataRow>()
                .Select(x => new Execute.DocumentArticle(x["ArticleId"].ToInt().Value, x["Quantity"].ToDecimal().Value, x["Location"].ToString()))
                .ToList();

            // An empty result means the documents are missing or hold only non-product articles,
            // and the save fails with that message.
            if (items != null && items.Any())
            {
                var title = Title;
                int? documentType = null;
                var no = string.Empty;

                var nos = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_DocumentsList_Row>().AsEnumerable().Where(x => x.Checked == 1).Select(x => x.No).ToList();
                // With exactly one checked document, the title becomes the type name plus its
                // number, and the type and number are passed on. With several, the activity title
                // is kept, the type is null and the number empty.
                if (nos.Count == 1)
                {
                    title = Library.Tools.Arguments("{0} {1}", Trd.DocumentType.Editor.Options[this.documentType], nos[0]);
                    documentType = this.documentType;
                    no = nos[0];
                }

                // Execute gets no validation handler, and its save calls this activity's empty
                // SetData.
                Execute.Show(this, title, documentType, no, items, validateHandler: null, saveHandler: SetData);
            }
            else
                throw new Exception(R.xDocuments_does_not_exist_or_they_contains_only_articles);
        }
    }
}
