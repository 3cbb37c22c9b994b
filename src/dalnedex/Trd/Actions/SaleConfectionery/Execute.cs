/*
 * Extends the article-collecting screen with a customer page and a running box count, and turns
 * the locally stored scans into a sales invoice on the server. Save only calls ValidateSave, which
 * checks that rows exist and asks for confirmation. Confirming runs Save2 and then the long save.
 * In the long save, ProcessSave first totals the scans per article, then prices each article and
 * inserts the invoice in one batch. On success, ProcessLongSaveSuccess resets the count and the
 * local rows. The customer page refreshes the delivery address from the server whenever the chosen
 * company changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Optimum;
using Optimum.Library;
using Optimum.Trd.Actions.CollectArticles;

namespace dalnedex.Trd.Actions.SaleConfectionery
{
	/// <summary>
	/// Sells confectionery boxes to a customer: the boxes are scanned as in CountConfectionery and
	/// the save writes a sales invoice for the chosen customer from the user's default store, each
	/// article at its default sales price.
	/// </summary>
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    [Permission("SaleConfectionery")]
    class Execute : Optimum.Trd.Actions.CollectArticles.Execute, ISave
    {
        /// <summary>
        /// Counts scans, not quantities, as in CountConfectionery.
        /// </summary>
        private int boxQuantity = 0;

        /// <summary>
        /// Set in CreatePages. ProcessSave reads the chosen company from it, so the pages must
        /// exist before a save.
        /// </summary>
        private Customer customer;


        protected override List<Page> CreatePages()
        {
            // The customer page comes before the scanned boxes.
            List<Page> pages = base.CreatePages();
            // The assignment inside the call keeps the page instance for ProcessSave while adding
            // it to the list.
            pages.Insert(0, customer = new Customer());
            return pages;
        }


        public override void Save()
        {
            // Saving only starts after the user confirms the prompt raised here; Save2 then runs
            // the long save.
            ValidateSave();

        }


        protected override void ValidateSave()
        {
            // The base checks run first, so their errors come before the empty-list check and the
            // prompt.
            base.ValidateSave();

            // Counts the locally stored scan rows, not boxQuantity. With no rows, the save stops
            // before any prompt.
            if (Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().Count() == 0)
                throw new Exception(R.xNo_articles);

            // The prompt shows boxQuantity. Save2 is passed for confirming and null for the other
            // answer, so declining saves nothing.
            Messaging.ShowWarningQuestion(Tools.Arguments("Nuskanuotų dėžučių skaičius: {0}.\r\n\r\nAr tikrai norite įrašyti?", boxQuantity), this, Save2, null);
        }


        void Save2()
        {
            try
            {
                ProcessLongSave();
            }
            catch (Exception ex)
            {
                // Errors from the long save are shown instead of thrown, so the local rows stay in
                // place for another attempt.
                Messaging.ShowError(ex);
            }
        }


        /// <summary>
        /// Runs inside the long save: the base work first, then one query that totals the scans and
        /// one batch that writes the invoice.
        /// </summary>
        protected override void ProcessSave() /*pardavimas*/
        {
            base.ProcessSave();

            // The chosen customer's id. It is used both to price each line and as @CstCompanyId of
            // the invoice.
            int companyId = customer.cstCompanyId.Value.Value;

            // The scanned codes are summed per code and refused when unknown or negative, as in
            // CountConfectionery, and then summed per article.
            IEnumerable<DataRow> articles = Tools.GetDataTable(Tools.Arguments(@"
				begin try
					declare @ErrMessage dtNotes

					if object_id('tempdb..#CollectedArticles') is null
						create table #CollectedArticles
						(
							BarCode dtArtBarCode not null,
							Quantity dtQuantity not null
						)
					else
						delete #CollectedArticles

					insert into #CollectedArticles (BarCode, Quantity)
					select BarCode, sum(Quantity)
					from ({0}) T
					group by BarCode
					having sum(Quantity) <> 0

					select @ErrMessage = 'Duomenų bazėje nėra prekės brūkšninio kodo ' + BarCode + '.'
					from #CollectedArticles T
					where not exists (select * from ArtBarCodes where BarCode = T.BarCode)

					if @ErrMessage is not null
						raiserror (@ErrMessage, 16, 1)

					select @ErrMessage = 'Prekės, kurios brūkšninis kodas ' + BarCode + ', surinktas kiekis yra neigiamas.'
					from #CollectedArticles
					where Quantity < 0

					if @ErrMessage is not null
						raiserror (@ErrMessage, 16, 1)

					select T2.ArticleId, sum(T1.Quantity) Quantity
					from #CollectedArticles T1
						join ArtBarCodes T2 on T2.BarCode = T1.BarCode
					group by T2.ArticleId
				end try
				begin catch
					execute spErrHandler
				end catch
			", SqlArticles), Settings.Server).Rows.OfType<DataRow>().ToList();

            // Each line takes the customer's default sales price for today, as a new order line
            // does.
            StringBuilder sb = new StringBuilder();
            // articles holds one row per article from the first query. Example: code A has rows of
            // 1, 1, 1 and -1, so it sums to 2; code B of the same article sums to 1; a code that
            // sums to 0 is dropped by the having clause. The article therefore gets one row with
            // quantity 3. When several codes are unknown, the select assignment keeps only one
            // message, and raiserror at severity 16 jumps to spErrHandler.
            foreach (DataRow row in articles)
            {
                // The query gives no nulls here, since ArticleId comes from a join and Quantity is
                // a sum over a not null column.
                int articleId = Tools.ToInt(row["ArticleId"]).Value;
                decimal quantity = Tools.ToDecimal(row["Quantity"]).Value;
                // The price is looked up for today and for the summed quantity, so it sees the
                // article total rather than single scans.
                Optimum.Trd.Module.DflSlsPrice(DateTime.Today, companyId, articleId, quantity, out decimal? untPrice, out decimal? discount, out decimal? vatTariff, out decimal? extPrice);
                // One unpriced article stops the whole save before the invoice batch is sent, so
                // no partial invoice is written.
                if (!untPrice.HasValue)
                    throw new Exception(Optimum.Trd.Actions.InsertNewOrder.R.xUnitPriceIsNotSpecified);

                // Only the first select names its columns, and the union all rows take those
                // names. Example: two articles give one named select and one union all select,
                // which the invoice batch reads as its derived table {2}.
                if (sb.Length == 0)
                    sb.Append(Tools.Arguments("select {0} ArticleId, {1} Quantity, {2} UntPrice, {3} Discount, {4} VatTariff, {5} ExtPrice",
                        Tools.ToSql(articleId), Tools.ToSql(quantity), Tools.ToSql(untPrice), Tools.ToSql(discount), Tools.ToSql(vatTariff), Tools.ToSql(extPrice)));
                else
                    sb.Append(Tools.Arguments(" union all select {0}, {1}, {2}, {3}, {4}, {5}",
                        Tools.ToSql(articleId), Tools.ToSql(quantity), Tools.ToSql(untPrice), Tools.ToSql(discount), Tools.ToSql(vatTariff), Tools.ToSql(extPrice)));
            }

            // Temp tables are created or emptied first because they can survive earlier calls on
            // the same server session; spInvoicesIns reads them.
            Tools.Execute(Tools.Arguments(@"
				begin try
					declare @CstCompanyId dtCompanyId = {0}, @StoreId dtStoreId = {1}

					declare @Date dtDate, @No dtDocumentNo, @RspEmployeeId dtEmployeeId

					if object_id('tempdb..#InvArticles') is null
						create table #InvArticles
						(
							ArticleId dtArticleId not null,
							StoreId dtStoreId not null,
							OrderId dtDocumentId,
							Quantity dtQuantity not null,
							UntPrice dtSlsUntPrice not null,
							Discount dtDiscount not null,
							VatTariff dtVatTariff not null,
							ExtPrice dtAmount not null,
							Notes dtNotes,
							_ArticleId dtArticleId not null,
							_StoreId dtStoreId not null,
							_OrderId dtDocumentId not null,
							Inserted dtBoolean not null,
							Updated dtBoolean not null,
							Deleted dtBoolean not null,
							unique (ArticleId, StoreId, OrderId, Deleted),
							unique (_ArticleId, _StoreId, _OrderId, Inserted)
						)
					else
						delete #InvArticles

					if object_id('tempdb..#InvPayments') is null
						create table #InvPayments
						(
							Date dtDate not null,
							Amount dtAmount not null,
							_Date dtDate not null,
							Inserted dtBoolean not null,
							Updated dtBoolean not null,
							Deleted dtBoolean not null,
							unique (Date, Deleted),
							unique (_Date, Inserted)
						)
					else
						delete #InvPayments

					if object_id('tempdb..#InvInterests') is null
						create table #InvInterests
						(
							EmployeeId dtEmployeeId,
							DepartmentId dtDepartmentId,
							ProjectId dtProjectId,
							Amount dtAmount not null,
							_EmployeeId dtEmployeeId not null,
							_DepartmentId dtDepartmentId not null,
							_ProjectId dtProjectId not null,
							Inserted dtBoolean not null,
							Updated dtBoolean not null,
							Deleted dtBoolean not null,
							unique (EmployeeId, DepartmentId, ProjectId, Deleted),
							unique (_EmployeeId, _DepartmentId, _ProjectId, Inserted)
						)
					else
						delete #InvInterests

					if object_id('tempdb..#InvLotClearings') is null
						create table #InvLotClearings
						(
							Id dtId not null,
							LotId dtId not null,
							ArticleId dtArticleId not null,
							StoreId dtStoreId not null,
							OrderId dtDocumentId,
							Quantity dtQuantity not null,
							XFields xml,
							_Id dtId not null,
							Inserted dtBoolean not null,
							Updated dtBoolean not null,
							Deleted dtBoolean not null,
							unique (Id, Deleted),
							unique (_Id, Inserted),
							unique (LotId, ArticleId, StoreId, OrderId, Deleted)
						)
					else
						delete #InvLotClearings

					if @StoreId is null
						raiserror ('Nenurodytas ""Prekybos"" modulio nuostatų standartinis sandėlys.', 16, 1)

					insert into #InvArticles (ArticleId, StoreId, OrderId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, Notes, _ArticleId, _StoreId, _OrderId, Inserted, Updated, Deleted)
					select ArticleId, @StoreId, null, Quantity, UntPrice, Discount, VatTariff, ExtPrice, null, ArticleId, @StoreId, 0, 1, 0, 0
					from ({2}) T

					select @Date = convert(date, getdate())

					execute spGetDflEmployee @RspEmployeeId output

					execute spNewInvoiceNo 0, @No output

					execute spInvoicesIns @Date, @No, @CstCompanyId, null, null, null, null, @RspEmployeeId, null
				end try
				begin catch
					execute spErrHandler
				end catch
			", Tools.ToSql(companyId), Tools.ToSql(Optimum.Trd.Module.GetDefaultStoreId()), sb.ToString()), Settings.Server);
        }


        protected override void ProcessLongSaveSuccess()
        {
            // The count, the local rows and the list are cleared together so the next sale starts
            // from zero; the customer stays chosen.
            boxQuantity = 0;
            Messaging.ShowToast(R.mInvoice_saved_successfully);

            // With the local rows gone, the next ValidateSave fails with no articles until new
            // boxes are scanned.
            Settings.Sqlite.DeleteAll<Trd_Actions_CollectArticles_Articles_Row>();
            general.articles.Refresh(false);
        }


        protected override void InsertArticle(string barCode, decimal quantity)
        {
            // boxQuantity moves by Sign once per scan, whatever quantity is passed. It changes
            // before the base call, so it changes even when the base insert throws.
            boxQuantity += Sign;
            base.InsertArticle(barCode, quantity);
        }


        /// <summary>
        /// The customer, and the address the boxes go to: the customer's delivery address, or its
        /// address when it has none.
        /// </summary>
        private class Customer : Page
        {
            /// <summary>
            /// SqlWhere limits the choice to companies that have a customer group.
            /// </summary>
            public Optimum.Trd.CompanyId.Editor cstCompanyId = new Optimum.Trd.CompanyId.Editor(R.cstCompanyId) { SqlWhere = "Companies.CstGroupId is not null" };
            public Optimum.Notes.Reader dlvAddress = new Optimum.Notes.Reader(R.dlvAddress);

            public Customer()
                : base(R.cstCompanyId)
            {
                // Wired in the constructor, so every change of customer, including clearing it,
                // refreshes the address.
                cstCompanyId.ValueChanged += cstCompanyId_ValueChanged;
            }

            protected override void CreatePage()
            {
                AddFragment(new Entry(cstCompanyId));
                AddFragment(new Entry(dlvAddress));
            }

            private void cstCompanyId_ValueChanged(object sender, EventArgs e)
            {
                try
                {
                    // Example: delivery address "Main 1", postcode "LT-1", city "Town" in country
                    // "Land" gives "Main 1, LT-1 Town, Land". With no delivery city, the city and
                    // the country both drop out. Without a delivery address, the same form is
                    // built from Address, PstCode and the city, and a null Address leaves a
                    // leading ", ".
                    if (cstCompanyId.HasValue)
                        dlvAddress.Value = Tools.ToStr(Tools.GetDataCell(Tools.Arguments(@"
							declare @CompanyId dtCompanyId = {0}

							select
								iif
								(
									T1.DlvAddress is not null,
									T1.DlvAddress + ', ' + isnull(T1.DlvPstCode, '') + isnull(' ' + T2.Name, '') + isnull(', ' + T3.Name, ''),
									isnull(T1.Address, '') + ', ' + isnull(T1.PstCode, '') + isnull(' ' + T4.Name, '') + isnull(', ' + T5.Name, '')
								) DlvAddress
							from Companies T1
								left join Cities T2 on T2.Id = T1.DlvCityId
								left join Countries T3 on T3.Id = T2.CountryId
								left join Cities T4 on T4.Id = T1.CityId
								left join Countries T5 on T5.Id = T4.CountryId
							where T1.Id = @CompanyId
						", cstCompanyId.SqlValue), Settings.Server));
                    else
                        dlvAddress.Value = null;
                }
                catch (Exception ex)
                {
                    // A failed lookup is shown, and dlvAddress keeps its previous value.
                    Messaging.ShowError(ex);
                }
            }
        }
    }
}
