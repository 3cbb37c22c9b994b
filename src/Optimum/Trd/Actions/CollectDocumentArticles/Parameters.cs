/*
 * Android activity that collects filters for picking the articles of trade documents: a date
 * range, an optional company, status toggles, a document type and a document number. Saving turns
 * the filters into a SQL query on the header table for the chosen type and lists the matching
 * documents. A barcode does something else: it is either typed by a keyboard-style scanner through
 * key events or read with the device camera, and it jumps straight to one document, loading its
 * article lines into the execution screen. Both paths read the editors of the shared General page,
 * and SetData is handed to each screen opened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;

using ZXing.Mobile;

using Optimum.Library;

namespace Optimum.Trd.Actions.CollectDocumentArticles
{
    /// <summary>
    /// The activity is kept in portrait, and keyboard changes are handled without recreating it, so
    /// the field holding barcode characters collected so far survives a keyboard attaching or
    /// hiding.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | 
        ConfigChanges.KeyboardHidden)]
    [Optimum.Library.Permission("Mbl.CollectDocumentArticles")]
    class Parameters : PageActivity, ISave
    {
        /// <summary>
        /// The single page of editors; its fields are public so the outer class can read and reset
        /// them when building queries.
        /// </summary>
        protected class General : Page
        {
            /// <summary>
            /// Both dates start at today, so an untouched range covers just one day.
            /// </summary>
            public Optimum.Date.Editor strDate = new Optimum.Date.Editor(R.strDate) { Value = DateTime.Today };
            public Optimum.Date.Editor endDate = new Optimum.Date.Editor(R.endDate) { Value = DateTime.Today };

            /// <summary>
            /// Optional, so it may have no value; ProcessSave adds a company condition only when
            /// HasValue is true.
            /// </summary>
            public Optimum.Trd.CompanyId.Editor companyId = new Optimum.Trd.CompanyId.Editor(R.company) { Optional = true };

            /// <summary>
            /// Starts checked. Its condition is only inserted into the order and purchase order
            /// queries.
            /// </summary>
            public Optimum.Bool.Editor showActiveOrdersOnly = new Optimum.Bool.Editor(R.showActiveOrdersOnly, false) { Value = true };
            /// <summary>
            /// When unchecked, documents whose ClcStatus is Collecting are excluded; shwCollected
            /// does the same for Collected.
            /// </summary>
            public Optimum.Bool.Editor shwCollecting = new Optimum.Bool.Editor(R.showCollectingDocuments, false);
            public Optimum.Bool.Editor shwCollected = new Optimum.Bool.Editor(R.showCollectedDocuments, false);

            /// <summary>
            /// Its integer value picks the query branch, indexes Titles and is set from the
            /// position of a barcode prefix in Settings.TrdTrnTypes.
            /// </summary>
            public Optimum.Trd.DocumentType.Editor documentType = new Optimum.Trd.DocumentType.Editor(R.documentType, false);
            public Optimum.DocumentNo.Editor documentNo = new Optimum.DocumentNo.Editor(R.documentNo);

            public General() : base(Texts.general) { }

            /// <summary>
            /// Entries are added in display order, and the type handler is attached before its
            /// entry so changes made through it narrow the company list.
            /// </summary>
            protected override void CreatePage()
            {
                AddFragment(new Entry(strDate));
                AddFragment(new Entry(endDate));
                AddFragment(new Entry(companyId));

                AddFragment(new Entry(showActiveOrdersOnly));
                AddFragment(new Entry(shwCollecting));
                AddFragment(new Entry(shwCollected));

                documentType.ValueModified += type_ValueModified;
                AddFragment(new Entry(documentType));
            }

            public override void OnResume()
            {
                try
                {
                    base.OnResume();

                    // After the base resume, input focus starts on the document type field.
                    documentType.View.RequestFocus();
                }
                catch (Exception e)
                {
                    Messaging.ShowError(e);
                }
            }

            /// <summary>
            /// Narrows the companies offered by companyId to match the chosen type. Sales types
            /// require a non-null CstGroupId and purchase types a non-null SplGroupId, while every
            /// other type clears the filter. For example, choosing PurchaseInvoice sets
            /// "Companies.SplGroupId is not null".
            /// </summary>
            private void type_ValueModified(object sender, EventArgs e)
            {
                try
                {
                    switch (documentType.Value)
                    {
                        case (int)DocumentType.Option.Order:
                        case (int)DocumentType.Option.Invoice:
                        case (int)DocumentType.Option.Returning:
                            companyId.SqlWhere = "Companies.CstGroupId is not null";
                            break;

                        case (int)DocumentType.Option.PurchaseOrder:
                        case (int)DocumentType.Option.PurchaseInvoice:
                        case (int)DocumentType.Option.PurchaseReturning:
                            companyId.SqlWhere = "Companies.SplGroupId is not null";
                            break;

                        // Same result as the default branch; transfer vouchers and unknown values
                        // reach that default.
                        case (int)DocumentType.Option.StockReceiptVoucher:
                        case (int)DocumentType.Option.StockExpenditureVoucher:
                            companyId.SqlWhere = "";
                            break;

                        default:
                            companyId.SqlWhere = "";
                            break;
                    }
                }
                catch (Exception x)
                {
                    Messaging.ShowError(x);
                }
            }
        }

        /// <summary>
        /// Both are created lazily by the Scanner and Player properties at the end of the class.
        /// </summary>
        private Scanner _scanner;
        private MediaPlayer _player;

        /// <summary>
        /// ShowDocumentsList indexes this directly with documentType.Value, so the order of these
        /// nine entries must follow the numeric values of the document type options.
        /// </summary>
        protected readonly string[] Titles = { R.orders, R.invoices, R.returnings, R.purchaseOrders,
            R.purchaseInvoices, R.purchaseReturnings, R.stockReceiptVouchers, R.stockExpenditureVouchers,
            R.stockTransferVouchers };
        protected General general = new General();

        /// <summary>
        /// Accumulates characters from key events until a suffix character arrives.
        /// </summary>
        protected string barCode = string.Empty;

        public Parameters() : base(false) { }

        /// <summary>
        /// Lets a scanner that types like a keyboard act as input. Each key whose character
        /// Settings accepts as a barcode character appends its label to barCode, and a suffix
        /// character passes the buffer to FillFields. For example, the keys of "PREFIX-12" followed
        /// by the suffix give FillFields("PREFIX-12"). The base handler runs in every case, so
        /// ordinary key handling continues.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            try
            {
                if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
                    barCode += e.DisplayLabel;
                else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
                {
                    // The finally empties the buffer even when the lookup fails, so the next scan
                    // starts fresh.
                    try { FillFields(barCode); }
                    catch (Exception x) { Messaging.ShowError(x); }
                    finally { barCode = string.Empty; }
                }
            }
            catch (Exception x)
            {
                Messaging.ShowError(x);

                return base.OnKeyUp(keyCode, e);
            }

            return base.OnKeyUp(keyCode, e);
        }

        protected override List<Page> CreatePages() => new List<Page>() { general };

        /// <summary>
        /// The camera action is listed first, ahead of the actions from the base class.
        /// </summary>
        protected override List<XAction> CreateActions()
        {
            List<XAction> actions = new List<XAction>()
            {
                new XAction(R.scanWithDeviceCamera, Resource.Drawable.camera, ScanWithDeviceCamera, true),
            };
            actions.AddRange(base.CreateActions());

            return actions;
        }

        /// <summary>
        /// Resets the filters: both dates to today, company, type and number cleared, and both
        /// status toggles unchecked. showActiveOrdersOnly is left as it is. The list and execution
        /// screens receive this method as a callback.
        /// </summary>
        protected override void SetData()
        {
            general.strDate.Value = DateTime.Today;

            general.endDate.Value = DateTime.Today;

            general.companyId.ClearValue();            
            general.documentType.ClearValue();
            general.documentNo.ClearValue();

            general.shwCollecting.Value = false;
            general.shwCollected.Value = false;
        }

        /// <summary>
        /// Builds the list query after the base save. Two condition fragments are collected: where
        /// holds the company and status conditions and goes into every branch, while ordersWhere
        /// holds the active condition and goes only into the order and purchase order branches.
        /// </summary>
        protected override void ProcessSave()
        {
            base.ProcessSave();

            string where = "", ordersWhere = "";

            // The company column depends on the type: sales types filter on CstCompanyId and
            // purchase types on SplCompanyId. Stock vouchers ignore a chosen company. Example:
            // Invoice with company 7 gives " and T1.CstCompanyId = 7".
            if (general.companyId.HasValue)
            {
                if (new[] { (int)DocumentType.Option.Order, (int)DocumentType.Option.Invoice, (int)DocumentType.Option.Returning }.Contains(general.documentType.Value.Value))
                    where = " and T1.CstCompanyId = {0}".Arguments(general.companyId.Value);
                else if (new[] { (int)DocumentType.Option.PurchaseOrder, (int)DocumentType.Option.PurchaseInvoice, (int)DocumentType.Option.PurchaseReturning }.Contains(general.documentType.Value.Value))
                    where = " and T1.SplCompanyId = {0}".Arguments(general.companyId.Value);
            }

            // Only consumed by the Order and PurchaseOrder queries below.
            if (general.showActiveOrdersOnly.Value.Value)
                ordersWhere += " and T1.Active = 1";

            // With both toggles unchecked, two "<>" conditions are appended, leaving only
            // documents in the other statuses.
            if (!general.shwCollecting.Value.Value)
                where += " and T1.ClcStatus <> {0}".Arguments(ClcStatus.Option.Collecting.ToInt());

            if (!general.shwCollected.Value.Value)
                where += " and T1.ClcStatus <> {0}".Arguments(ClcStatus.Option.Collected.ToInt());

            string sql;

            // Every branch returns Date, No, Notes, ClcStatus and a constant 0 Checked, which
            // ShowDocumentsList reads by name. Sales and purchase queries put the company name in
            // Notes, and the three sales queries also require at least one article line whose
            // article has Product = 1. Stock vouchers return their own Notes. The final else
            // handles transfer vouchers and any other value.
            if (general.documentType.Value.Value == DocumentType.Option.Order.ToInt())
                sql = @"
						select T1.Date, T1.No, T2.Name Notes, T1.ClcStatus, 0 Checked
						from Orders T1
							join Companies T2 on T2.Id = T1.CstCompanyId
						where T1.Date between {0} and {1}
							{2}
							and exists
								(
									select *
									from OrdArticles F1
										join Articles F2 on F2.Id = F1.ArticleId
									where F1.OrderId = T1.Id
										and F2.Product = 1
								)
							{3}
					".Arguments(general.strDate.SqlValue, general.endDate.SqlValue, ordersWhere, where);

            else if (general.documentType.Value.Value == DocumentType.Option.Invoice.ToInt())
                sql = @"
						select T1.Date, T1.No, T2.Name Notes, T1.ClcStatus, 0 Checked
						from Invoices T1
							join Companies T2 on T2.Id = T1.CstCompanyId
						where T1.Date between {0} and {1}
							and exists
								(
									select *
									from InvArticles F1
										join Articles F2 on F2.Id = F1.ArticleId
									where F1.InvoiceId = T1.Id
										and F2.Product = 1
								)
							{2}
					".Arguments(general.strDate.SqlValue, general.endDate.SqlValue, where);

            else if (general.documentType.Value.Value == DocumentType.Option.Returning.ToInt())
                sql = @"
						select T1.Date, T1.No, T2.Name Notes, T1.ClcStatus, 0 Checked
						from Returnings T1
							join Companies T2 on T2.Id = T1.CstCompanyId
						where T1.Date between {0} and {1}
							and exists
								(
									select *
									from RtrArticles F1
										join Articles F2 on F2.Id = F1.ArticleId
									where F1.ReturningId = T1.Id
										and F2.Product = 1
								)
							{2}
					".Arguments(general.strDate.SqlValue, general.endDate.SqlValue, where);

            else if (general.documentType.Value.Value == DocumentType.Option.PurchaseOrder.ToInt())
                sql = @"
						select T1.Date, T1.No, T2.Name Notes, T1.ClcStatus, 0 Checked, ClcStatus
						from PrcOrders T1
							join Companies T2 on T2.Id = T1.SplCompanyId
						where T1.Date between {0} and {1}
							{2}
							{3}
					".Arguments(general.strDate.SqlValue, general.endDate.SqlValue, ordersWhere, where);

            else if (general.documentType.Value.Value == DocumentType.Option.PurchaseInvoice.ToInt())
                sql = @"
						select T1.Date, T1.No, T2.Name Notes, T1.ClcStatus, 0 Checked
						from PrcInvoices T1
							join Companies T2 on T2.Id = T1.SplCompanyId
						where T1.Date between {0} and {1}
							{2}
					".Arguments(general.strDate.SqlValue, general.endDate.SqlValue, where);

            else if (general.documentType.Value.Value == DocumentType.Option.PurchaseReturning.ToInt())
                sql = @"
						select T1.Date, T1.No, T2.Name Notes, T1.ClcStatus, 0 Checked
						from PrcReturnings T1
							join Companies T2 on T2.Id = T1.SplCompanyId
						where T1.Date between {0} and {1}
							{2}
					".Arguments(general.strDate.SqlValue, general.endDate.SqlValue, where);

            else if (general.documentType.Value.Value == DocumentType.Option.StockReceiptVoucher.ToInt())
                sql = @"
						select T1.Date, T1.No, T1.Notes, T1.ClcStatus, 0 Checked
						from StcRcpVouchers T1
						where T1.Date between {0} and {1}
							{2}
					".Arguments(general.strDate.SqlValue, general.endDate.SqlValue, where);

            else if (general.documentType.Value.Value == DocumentType.Option.StockExpenditureVoucher.ToInt())
                sql = @"
						select T1.Date, T1.No, T1.Notes, T1.ClcStatus, 0 Checked
						from StcExpVouchers T1
						where T1.Date between {0} and {1}
							{2}
					".Arguments(general.strDate.SqlValue, general.endDate.SqlValue, where);

            else
                sql = @"
						select T1.Date, T1.No, T1.Notes, T1.ClcStatus, 0 Checked
						from StcTrnVouchers T1
						where T1.Date between {0} and {1}
							{2}
					".Arguments(general.strDate.SqlValue, general.endDate.SqlValue, where);

            ShowDocumentsList(sql);
        }

        /// <summary>
        /// Reads a barcode with the camera, using PureBarcode scanning. A non-empty result plays
        /// the beep and goes through the same FillFields path as keyboard scans. Exceptions are
        /// caught here because nothing awaits this async void method.
        /// </summary>
        async void ScanWithDeviceCamera()
        {
            try
            {
                var r = await Scanner.Scan(new MobileBarcodeScanningOptions() { PureBarcode = true });
                if (r != null && r.Text.HasValue())
                {
                    Player.Start();
                    FillFields(r.Text);
                }
            }
            catch (Exception x)
            {
                Messaging.ShowError(x);
            }
        }

        /// <summary>
        /// Expects barcodes of the form prefix-number. The text before the first dash must appear
        /// in Settings.TrdTrnTypes, and its position becomes the document type; the rest becomes
        /// the document number. For example, "PREFIX-1042" sets the number to "1042". A barcode
        /// with no dash, or one that starts with a dash, fails the dashIndex &gt; 0 test.
        /// </summary>
        void FillFields(string barcode)
        {
            try
            {
                int dashIndex = barcode.IndexOf('-');
                if ((dashIndex > 0) && Settings.TrdTrnTypes.Contains(barcode.Substring(0, dashIndex)))
                {
                    general.documentType.View.RequestFocus();

                    general.documentType.Value = Settings.TrdTrnTypes.IndexOf(barcode.Substring(0, dashIndex));
                    // Everything after the first dash is kept, including any later dashes; a
                    // barcode ending in the dash gives an empty number.
                    general.documentNo.Value = barcode.Substring(dashIndex + 1, barcode.Length - (dashIndex + 1));

                    string sql;

                    // Each branch sums quantities per article for documents with this number; the
                    // date range is not used. Location is the largest StcLevels location in the
                    // relevant store: the header store for orders and purchase orders, the line
                    // store for most others, and the source store for transfers. Articles with no
                    // stock level row get a null location. Only the sales branches keep Product =
                    // 1 articles.
                    if (general.documentType.Value.Value == DocumentType.Option.Order.ToInt())
                        sql = @"
								select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
								from OrdArticles T1
									join Orders T2 on T2.Id = T1.OrderId
									join Articles T3 on T3.Id = T1.ArticleId
									left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T2.StoreId
								where T2.No = {0}
									and T3.Product = 1
								group by T1.ArticleId
							".Arguments(general.documentNo.SqlValue);

                    else if (general.documentType.Value.Value == DocumentType.Option.Invoice.ToInt())
                        sql = @"
								select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
								from InvArticles T1
									join Invoices T2 on T2.Id = T1.InvoiceId
									join Articles T3 on T3.Id = T1.ArticleId
									left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
								where T2.No = {0}
									and T3.Product = 1
								group by T1.ArticleId
							".Arguments(general.documentNo.SqlValue);

                    else if (general.documentType.Value.Value == DocumentType.Option.Returning.ToInt())
                        sql = @"
								select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
								from RtrArticles T1
									join Returnings T2 on T2.Id = T1.ReturningId
									join Articles T3 on T3.Id = T1.ArticleId
									left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
								where T2.No = {0}
									and T3.Product = 1
								group by T1.ArticleId
							".Arguments(general.documentNo.SqlValue);

                    else if (general.documentType.Value.Value == DocumentType.Option.PurchaseOrder.ToInt())
                        sql = @"
								select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
								from PrcOrdArticles T1
									join PrcOrders T2 on T2.Id = T1.PrcOrderId
									join Articles T3 on T3.Id = T1.ArticleId
									left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T2.StoreId
								where T2.No = {0}
								group by T1.ArticleId
							".Arguments(general.documentNo.SqlValue);

                    else if (general.documentType.Value.Value == DocumentType.Option.PurchaseInvoice.ToInt())
                        sql = @"
								select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
								from PrcInvArticles T1
									join PrcInvoices T2 on T2.Id = T1.PrcInvoiceId
									join Articles T3 on T3.Id = T1.ArticleId
									left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
								where T2.No = {0}
								group by T1.ArticleId
							".Arguments(general.documentNo.SqlValue);

                    else if (general.documentType.Value.Value == DocumentType.Option.PurchaseReturning.ToInt())
                        sql = @"
								select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
								from PrcRtrArticles T1
									join PrcReturnings T2 on T2.Id = T1.PrcReturningId
									join Articles T3 on T3.Id = T1.ArticleId
									left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
								where T2.No = {0}
								group by T1.ArticleId
							".Arguments(general.documentNo.SqlValue);

                    else if (general.documentType.Value.Value == DocumentType.Option.StockReceiptVoucher.ToInt())
                        sql = @"
								select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
								from StcRcpVchArticles T1
									join StcRcpVouchers T2 on T2.Id = T1.StcRcpVoucherId
									join Articles T3 on T3.Id = T1.ArticleId
									left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
								where T2.No = {0}
								group by T1.ArticleId
							".Arguments(general.documentNo.SqlValue);

                    else if (general.documentType.Value.Value == DocumentType.Option.StockExpenditureVoucher.ToInt())
                        sql = @"
								select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
								from StcExpVchArticles T1
									join StcExpVouchers T2 on T2.Id = T1.StcExpVoucherId
									join Articles T3 on T3.Id = T1.ArticleId
									left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.StoreId
								where T2.No = {0}
								group by T1.ArticleId
							".Arguments(general.documentNo.SqlValue);

                    else
                        sql = @"
								select T1.ArticleId, sum(T1.Quantity) Quantity, max(T4.Location) Location
								from StcTrnVchArticles T1
									join StcTrnVouchers T2 on T2.Id = T1.StcTrnVoucherId
									join Articles T3 on T3.Id = T1.ArticleId
									left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = T1.SrcStoreId
								where T2.No = {0}
								group by T1.ArticleId
							".Arguments(general.documentNo.SqlValue);

                    // ShowExecute throws when nothing matches, and the catch below reports it.
                    ShowExecute(sql);
                }
                else
                {
                    // Clearing type and number before the error keeps the failed prefix from
                    // staying in the form.
                    general.documentType.ClearValue();
                    general.documentNo.ClearValue();

                    throw new Exception(R.xBar_code_document_type_is_not_specified);
                }
            }
            catch (Exception x)
            {
                Messaging.ShowError(x);
            }
        }

        /// <summary>
        /// Runs the query against Settings.Server and maps each row to an article, quantity and
        /// location. A null location from the left join becomes an empty string through ToString. A
        /// non-empty result opens Execute, titled with the type text and the number. An empty
        /// result clears the number and throws, and FillFields reports the error.
        /// </summary>
        protected virtual void ShowExecute(string sql)
        {
            List<Execute.DocumentArticle> list = 
                Tools.GetDataTable(sql, Settings.Server).Rows.OfType<DataRow>().Select(x => new Execute.DocumentArticle(x["ArticleId"].ToInt().Value,
                x["Quantity"].ToDecimal().Value, x["Location"].ToString())).ToList();

            if ((list != null) && list.Any())
                Execute.Show(this, "{0} {1}".Arguments(general.documentType.Text, general.documentNo.Value), general.documentType.Value, general.documentNo.Value, 
                    list, null, SetData, null);
            else
            {
                general.documentNo.ClearValue();

                throw new Exception(R.xScanned_document_does_not_exist);
            }
        }

        /// <summary>
        /// Maps each row of the list query and opens DocumentsList, titled from Titles by type.
        /// Exactly one match changes the title to the type text plus that document's number, and
        /// the row is rebuilt with Checked = 1 so it comes pre-selected. No matches throws for the
        /// caller to report.
        /// </summary>
        protected virtual void ShowDocumentsList(string sql)
        {
            List<DocumentsList.DocumentArticle> list = Tools.GetDataTable(sql, Settings.Server).Rows.OfType<DataRow>().Select(x =>
                new DocumentsList.DocumentArticle(x["Date"].ToString(), x["No"].ToString(), x["Notes"].ToString(), x["ClcStatus"].ToInt().Value,
                    x["Checked"].ToInt().Value)).ToList();

            if ((list != null) && list.Any())
            {
                string title = Titles[general.documentType.Value.Value];
                if (list.Count == 1)
                {
                    title = "{0} {1}".Arguments(general.documentType.Text, list[0].No);
                    list = new List<DocumentsList.DocumentArticle>() { new DocumentsList.DocumentArticle(list[0].Date, list[0].No, list[0].Notes, list[0].ClcStatus, 1) };
                }

                DocumentsList.Show(this, title, general.documentType.Value.Value, list, null, SetData, null);
            }
            else throw new Exception(R.xDocuments_matching_specified_filters_do_not_exist);
        }

        /// <summary>
        /// Both are created on first use and reused afterwards; the player loads the beep resource
        /// played after a successful camera scan.
        /// </summary>
        private Scanner Scanner { get { _scanner ??= new Scanner(Application); return _scanner; } }
        private MediaPlayer Player { get { _player ??= MediaPlayer.Create(this, Resource.Raw.beep); return _player; } }
    }
}
