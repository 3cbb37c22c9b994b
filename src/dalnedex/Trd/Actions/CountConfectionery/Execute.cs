/*
 * Collects scanned barcodes with quantities in a local SQLite table and posts them as a stock
 * receipt voucher on the server. Save only validates and asks for confirmation, showing a running
 * box count. Confirming runs the long save, whose ProcessSave turns the local rows into a SQL
 * batch. That batch either adds the quantities to today's newest matching voucher or inserts a new
 * one. On success the local rows and the count are cleared, so the box count is shared by
 * InsertArticle, the confirmation prompt and ProcessLongSaveSuccess.
 */
using System;
using System.Collections.Generic;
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

namespace dalnedex.Trd.Actions.CountConfectionery
{
	/// <summary>
	/// Portrait-only activity that keeps the base class's article collecting screen and changes
	/// only validation, the server write and the success handling.
	/// </summary>
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    [Permission("CountConfectionery")]
    class Execute : Optimum.Trd.Actions.CollectArticles.Execute, ISave
    {
        /// <summary>
        /// Running total shown in the confirmation prompt. It changes by Sign on each inserted
        /// article and is reset only after a successful save, so it survives a declined or failed
        /// save.
        /// </summary>
        private int boxQuantity = 0;


        /// <summary>
        /// Nothing is written here. ValidateSave ends with a question, and only a positive answer
        /// reaches Save2.
        /// </summary>
        public override void Save()
        {
            ValidateSave();

        }


        protected override void ValidateSave()
        {
            // Base checks run first, and any exception they throw stops the save before the
            // empty-table check or the prompt.
            base.ValidateSave();

            // An empty local table would produce no voucher lines, so it is rejected with a
            // message instead of reaching the server.
            if (Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().Count() == 0)
                throw new Exception(R.xNo_articles);

            // Save2 is the confirmation callback. The last argument is null, so declining does
            // nothing and keeps the collected rows.
            Messaging.ShowWarningQuestion(Tools.Arguments("Nuskanuotų dėžučių skaičius: {0}.\r\n\r\nAr tikrai norite įrašyti?", boxQuantity), this, Save2, null);
        }


        void Save2()
        {
            try
            {
                // Errors from the long save are shown to the user instead of leaving the dialog
                // callback.
                ProcessLongSave();
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }


        protected override void ProcessSave() /*gamyba*/
        {
            base.ProcessSave();


            // Builds one select per local row joined by union all. For example, rows A with 2 and
            // A with 3 give two selects, and the BarCode and Quantity column names come only from
            // the first.
            StringBuilder sb = new StringBuilder();
            IEnumerable<Trd_Actions_CollectArticles_Articles_Row> articleRows = Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable();

            // With no rows, a select that returns nothing but still has both columns keeps the
            // derived table below valid.
            if (articleRows.Any())
            {
                foreach (var row in articleRows)
                    if (sb.Length == 0)
                        sb.Append(Tools.Arguments("select {0} BarCode, {1} Quantity", Tools.ToSql(row.Name), Tools.ToSql(row.Quantity)));
                    else
                        sb.Append(Tools.Arguments(" union all select {0}, {1}", Tools.ToSql(row.Name), Tools.ToSql(row.Quantity)));
            }
            else
                sb.Append("select '' BarCode, 0 Quantity where 1 = 2");

            // Sums per barcode and drops zero totals, so A 2 and A 3 insert one row A 5, while A 2
            // and A -2 insert nothing. Negative totals stay and are rejected later in the batch.
            string scCollection = Tools.Arguments(@"
					insert into #CollectedArticles (BarCode, Quantity)
					select BarCode, sum(Quantity)
					from ({0}) T
					group by BarCode
					having sum(Quantity) <> 0
				", sb.ToString());


            // One T-SQL batch inside try/catch. It creates or clears the temp tables, reads the
            // voucher type and store from TrdSettings, and fills #CollectedArticles. It raises an
            // error on an unknown barcode or a negative total, then finds today's newest voucher
            // for that type and the default employee. If one is found, its matching lines get the
            // collected quantity added and are flagged Updated, and the remaining articles are
            // flagged Inserted before spStcRcpVouchersUpd. Otherwise all articles are flagged
            // Inserted and a new number is taken before spStcRcpVouchersIns.
            Tools.Execute(Tools.Arguments(@"
				begin try
					declare @StcRcpTypeId dtStcRcpTypeId, @StoreId dtStoreId, @Date dtDate, @StcRcpVoucherId dtDocumentId, @StcRcpVoucherNo dtDocumentNo, @StcRcpVchNotes dtNotes, @RspEmployeeId dtEmployeeId,
						@EmployeeId dtEmployeeId, @DepartmentId dtDepartmentId, @ProjectId dtProjectId, @XFields xml, @ErrMessage dtNotes

					if object_id('tempdb..#CollectedArticles') is null
						create table #CollectedArticles
						(
							BarCode dtArtBarCode not null,
							Quantity dtQuantity not null
						)
					else
						delete #CollectedArticles

					if object_id('tempdb..#StcRcpVchArticles') is null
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
					else
						delete #StcRcpVchArticles

					if object_id('tempdb..#StcRcpVchLots') is null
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
					else
						delete #StcRcpVchLots

					select @StcRcpTypeId = PrdStcRcpTypeId, @StoreId = DflStoreId
					from TrdSettings

					if @StcRcpTypeId is null
						raiserror ('Nenurodytas ""Prekybos"" modulio nuostatų gamybos produkcijos pajamavimo sandėlio pajamų tipas.', 16, 1)

					if @StoreId is null
						raiserror ('Nenurodytas ""Prekybos"" modulio nuostatų standartinis sandėlys.', 16, 1)

					{0}

					select @ErrMessage = 'Duomenų bazėje nėra prekės brūkšninio kodo ' + BarCode + '.'
					from #CollectedArticles T
					where not exists (select * from ArtBarCodes where BarCode = T.BarCode)
					
					if @ErrMessage is not null
						raiserror (@ErrMessage, 16, 1)
					
					select @ErrMessage = 'Prekės, kurios brūkšninis kodas ' + BarCode + ', surinktas kiekis yra neigiamas.'
					from #CollectedArticles
					group by BarCode
					having sum(Quantity) < 0
					
					if @ErrMessage is not null
						raiserror (@ErrMessage, 16, 1)

					select @Date = convert(date, getdate())

					execute spGetDflEmployee @RspEmployeeId output

					select top 1 @StcRcpVoucherId = Id, @StcRcpVoucherNo = No, @StcRcpVchNotes = Notes, @EmployeeId = EmployeeId, @DepartmentId = DepartmentId,
						@ProjectId = ProjectId, @XFields = XFields
					from StcRcpVouchers
					where Date = @Date
						and StcRcpTypeId = @StcRcpTypeId
						and RspEmployeeId = @RspEmployeeId
					order by No desc

					if @StcRcpVoucherId is not null
						begin
							insert into #StcRcpVchArticles (ArticleId, StoreId, Quantity, UntCost, UntPrice, Discount, VatTariff, ExtPrice, _ArticleId, _StoreId, Inserted, Updated, Deleted)
							select T1.ArticleId, T1.StoreId, T1.Quantity + T3.Quantity, T1.UntCost, T1.UntPrice, T1.Discount, T1.VatTariff, T1.ExtPrice, T1.ArticleId, T1.StoreId, 0, 1, 0
							from StcRcpVchArticles T1
								join ArtBarCodes T2 on T2.ArticleId = T1.ArticleId
								join #CollectedArticles T3 on T3.BarCode = T2.BarCode
							where T1.StcRcpVoucherId = @StcRcpVoucherId
								and T1.StoreId = @StoreId

							insert into #StcRcpVchArticles (ArticleId, StoreId, Quantity, UntCost, UntPrice, Discount, VatTariff, ExtPrice, _ArticleId, _StoreId, Inserted, Updated, Deleted)
							select T2.ArticleId, @StoreId, T1.Quantity, 0, null, null, null, null, T2.ArticleId, @StoreId, 1, 0, 0
							from #CollectedArticles T1
								join ArtBarCodes T2 on T2.BarCode = T1.BarCode
							where not exists (select * from StcRcpVchArticles where StcRcpVoucherId = @StcRcpVoucherId and ArticleId = T2.ArticleId and StoreId = @StoreId)

							execute spStcRcpVouchersUpd @Date, @StcRcpVoucherId, @StcRcpVoucherNo, @StcRcpTypeId, @StcRcpVchNotes, @RspEmployeeId, @EmployeeId, @DepartmentId, @ProjectId, @XFields
						end
					else
						begin
							insert into #StcRcpVchArticles (ArticleId, StoreId, Quantity, UntCost, UntPrice, Discount, VatTariff, ExtPrice, _ArticleId, _StoreId, Inserted, Updated, Deleted)
							select T2.ArticleId, @StoreId, T1.Quantity, 0, null, null, null, null, T2.ArticleId, @StoreId, 1, 0, 0
							from #CollectedArticles T1
								join ArtBarCodes T2 on T2.BarCode = T1.BarCode

							execute spNewStcRcpVoucherNo 0, @StcRcpVoucherNo output

							execute spStcRcpVouchersIns @Date, @StcRcpVoucherNo, null, @StcRcpTypeId, null, @RspEmployeeId, null, null, null, null
						end
				end try
				begin catch
					execute spErrHandler
				end catch
			", scCollection), Settings.Server);
        }


        /// <summary>
        /// Runs only after the long save succeeds. Clearing the local table here, not in
        /// ProcessSave, leaves the scans in place for a retry when the server write fails.
        /// </summary>
        protected override void ProcessLongSaveSuccess()
        {
            boxQuantity = 0;
            Messaging.ShowToast(R.mStock_receipt_voucher_saved_successfully);

            Settings.Sqlite.DeleteAll<Trd_Actions_CollectArticles_Articles_Row>();
            // Reloads the list so it shows the emptied table.
            general.articles.Refresh(false);
        }


        /// <summary>
        /// Adds Sign once per call, whatever the quantity, before the base class stores the
        /// article.
        /// </summary>
        protected override void InsertArticle(string barCode, decimal quantity)
        {
            boxQuantity += Sign;
            base.InsertArticle(barCode, quantity);
        }

    }
}
