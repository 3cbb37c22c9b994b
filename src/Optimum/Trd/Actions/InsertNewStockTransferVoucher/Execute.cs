/*
 * Builds a stock transfer voucher from articles collected in a local SQLite table. Lines arrive
 * from hardware-scanner keystrokes, camera scans or the edit page. InsertArticle resolves a bar
 * code on the server and adds its quantity, or subtracts it when the sign is negative. On save,
 * ValidateSave requires at least one local row. ProcessSave then turns each row into an insert and
 * runs one server batch that numbers and stores the voucher. On success a fresh instance of the
 * activity replaces this one.
 */
using Optimum.Library;
using System;
using System.Linq;
using System.Threading;

using ZXing.Mobile;

using L = Optimum.Library;
using Application = Android.App.Application;
using Actions = Android.App;

using Optimum.Library;
using Optimum.Trd;

namespace Optimum.Trd.Actions.InsertNewStockTransferVoucher
{
	[Actions::Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	[Optimum.Library.Permission("Mbl.InsertNewStcTrnVoucher")]
	partial class Execute : PageActivity, ISave
    {
        private General general;
        private Articles articles;
        private XAction changeScanningSign;

        /// <summary>
        /// Holds scanner characters across key-up events until a suffix key ends the code.
        /// </summary>
        private string barCode = string.Empty;
        /// <summary>
        /// Either 1 or -1. It starts at 1 and multiplies every scanned quantity, so scanning can
        /// remove stock from the list.
        /// </summary>
        protected int Sign { get; private set; }

        public Execute() : base(false) { Sign = 1; }

        public override bool OnKeyUp(Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            try
            {
                // Keys that are neither bar code characters nor a suffix are ignored, and the base
                // handler still runs on every path.
                if (Settings.IsBarCodeCharacter((char)e.UnicodeChar)) barCode += e.DisplayLabel;
                else
                    if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
                    {
                        try
                        {
                            string parsedBarCode;
                            decimal? quantity;

                            // The scanned text may carry its own quantity. When none is parsed,
                            // one unit is used.
                            Settings.ParseQuantityBarCode(barCode, out parsedBarCode, out quantity);
                            InsertArticle(parsedBarCode, quantity ?? 1);
                        }
                        catch (Exception ex)
                        {
                            Messaging.ShowError(ex);
                        }
                        finally
                        {
                            // The buffer is cleared even after a failed lookup, so a bad code does
                            // not run into the next scan.
                            barCode = string.Empty;
                        }
                    }
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
                return base.OnKeyUp(keyCode, e);
            }

            return base.OnKeyUp(keyCode, e);
        }

        protected override System.Collections.Generic.List<Page> CreatePages()
        {
            general = new General();
            articles = new Articles();

            return new System.Collections.Generic.List<Page> { general, articles };
        }

        protected override void SetData()
        {
            // Source and destination both start as the same default store.
            general.srcStoreId.Value = general.dstStoreId.Value = Module.GetDefaultStoreId();
        }

        protected override void ValidateSave()
        {
            base.ValidateSave();

            // Counts the whole local table, not the filtered list.
            if (Settings.Sqlite.Table<Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row>().Count() == 0) throw new Exception(R.xNo_articles);
        }

        protected override void ProcessSave()
        {
            base.ProcessSave();

            // Each local row becomes one insert. Placeholders {0}–{2} are written twice to fill
            // the tracking columns, price columns stay null, and the flags mark the line as
            // inserted.
            var sqlInsertArticles = "";
            foreach (var r in Settings.Sqlite.Table<Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row>().AsEnumerable())
                sqlInsertArticles +=
                    Tools.Arguments(@"
						insert into #StcTrnVchArticles
							(
								ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice, DstUntPrice, DstDiscount, DstVatTariff, DstExtPrice, 
								_ArticleId, _SrcStoreId, _DstStoreId, Inserted, Updated, Deleted
							)
						values ({0}, {1}, {2}, {3}, null, null, null, null, null, null, null, null, {0}, {1}, {2}, 1, 0, 0)
					", Tools.ToSql(r.Id), general.srcStoreId.SqlValue, general.dstStoreId.SqlValue, Tools.ToSql(r.Quantity));

            // The temp table is dropped if left over, then recreated before the spliced inserts at
            // {1} run, so they always target a fresh table. The voucher then gets the current
            // date, a new number and the default employee. Any error goes to spErrHandler. The
            // unique keys allow one line per article and store pair, which matches the local
            // table's single row per article.
            Tools.Execute(Tools.Arguments(@"
				begin try
					declare @Notes dtNotes = {0}

					declare @Date dtDate, @No dtDocumentNo, @RspEmployeeId dtEmployeeId

					if object_id('tempdb..#StcTrnVchArticles') is not null
						drop table #StcTrnVchArticles

					create table #StcTrnVchArticles
					(
						ArticleId dtArticleId not null,
						SrcStoreId dtStoreId not null,
						DstStoreId dtStoreId not null,
						Quantity dtQuantity not null,
						SrcUntPrice dtSlsUntPrice,
						SrcDiscount dtDiscount,
						SrcVatTariff dtVatTariff,
						SrcExtPrice dtAmount,
						DstUntPrice dtSlsUntPrice,
						DstDiscount dtDiscount,
						DstVatTariff dtVatTariff,
						DstExtPrice dtAmount,
						_ArticleId dtArticleId not null,
						_SrcStoreId dtStoreId not null,
						_DstStoreId dtStoreId not null,
						Inserted dtBoolean not null,
						Updated dtBoolean not null,
						Deleted dtBoolean not null,
						unique (ArticleId, SrcStoreId, DstStoreId, Deleted),
						unique (_ArticleId, _SrcStoreId, _DstStoreId, Inserted)
					)

					select @Date = getdate()

					execute spNewStcTrnVoucherNo 0, @No output

					execute spGetDflEmployee @RspEmployeeId output

					{1}

					execute spStcTrnVouchersIns @Date, @No, @Notes, @RspEmployeeId, null
				end try
				begin catch
					execute spErrHandler
				end catch
			", general.notes.SqlValue, sqlInsertArticles), Settings.Server);
        }

        protected override void ProcessLongSaveSuccess()
        {
            base.ProcessLongSaveSuccess();

            Messaging.ShowToast(R.mStock_transfer_voucher_saved_successfully);

            // Starting a new Execute and finishing this one leaves the user on an empty form for
            // the next voucher.
            StartActivity(new Android.Content.Intent(this, typeof(Execute)));
            Finish();
        }

        protected void InsertArticle(string barCode, decimal quantity)
        {
            // T3 matches the scanned code and T1 is the article's main bar code row. T3.Quantity
            // is the unit count of the scanned code, and a missing package quantity becomes 1.
            // Only the first matching row is used.
            var article = Tools.GetDataTable(Tools.Arguments(@"
					select T1.ArticleId, T3.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, T2.Code, T2.FllName
					from ArtBarCodes T1
						join Articles T2 on T2.Id = T1.ArticleId
						join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId
					where T1.Main = 1
						and T3.BarCode = {0}
				", Tools.ToSql(barCode)), Settings.Server).Rows.OfType<System.Data.DataRow>()
					.Select(x => new
					{
						ArticleId = Tools.ToInt(x["ArticleId"]).Value,
						Code = Tools.ToStr(x["Code"]),
						Name = Tools.ToStr(x["FllName"]),
						Quantity = Tools.ToDecimal(x["Quantity"]).Value,
						PckQuantity = Tools.ToDecimal(x["PckQuantity"]).Value,
					}).FirstOrDefault();

            if (article == null) throw new Exception(R.xSpecified_article_bar_code_does_not_exist);

            // Example: with Sign -1, a parsed quantity of 2 and a bar code quantity of 6, the
            // result is -12.
            var xQuantity = article == null ? Sign * quantity : Sign * quantity * article.Quantity;

            var row = Settings.Sqlite.Table<Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row>().AsEnumerable().Where(x => x.Id == article.ArticleId).FirstOrDefault();

            // The change is added to an existing line. A total of exactly zero deletes the row;
            // any other total, negative included, is updated.
            if (row != null)
            {
                row.Quantity += xQuantity;
                if (row.Quantity == 0) Settings.Sqlite.Delete(row); else Settings.Sqlite.Update(row);
            }
            else
                Settings.Sqlite.Insert(new Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row { Id = article.ArticleId, Code = article.Name, Name = article.Code, Quantity = xQuantity, PckQuantity = article.PckQuantity });

            // After refreshing, the list scrolls to the changed article. If the row was deleted,
            // no match is found and the list does not scroll.
            articles.Refresh(false);

            for (var i = 0; i < articles.Count; i++)
                if (articles[i].Id == article.ArticleId)
                {
                    articles.ScrollToPosition(i);
                    break;
                }
        }

        #region ScanWithDeviceCamera

        /// <summary>
        /// The continuation runs on the UI synchronization context because InsertArticle updates
        /// the list. A rethrown error reaches the await and is shown by the outer catch.
        /// </summary>
        private async void ScanWithDeviceCamera()
        {
            try
            {
                var cts = new CancellationTokenSource();

                await Scanner.Scan(new MobileBarcodeScanningOptions { PureBarcode = true }).ContinueWith(t =>
                {
                    try
                    {
                        if (t.Result != null && Tools.HasValue(t.Result.Text))
                        {
                            // The beep plays once a non-empty code is read, before the lookup, so
                            // it sounds even when the article is not found.
                            Player.Start();

                            string parsedBarCode;
                            decimal? quantity;

                            Settings.ParseQuantityBarCode(t.Result.Text, out parsedBarCode, out quantity);
                            InsertArticle(parsedBarCode, quantity ?? 1);
                        }
                    }
                    catch (Exception)
                    {
                        cts.Cancel();
                        throw;
                    }
                }, cts.Token, System.Threading.Tasks.TaskContinuationOptions.None, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        #endregion

        #region ChangeScanningSign

        private void ChangeScanningSign()
        {
            // Flips between 1 and -1, and the toolbar icon is switched to match.
            Sign *= -1;

            if (Sign > 0) changeScanningSign.IconId = Resource.Drawable.sign_plus_white; else changeScanningSign.IconId = Resource.Drawable.sign_minus_white;
        }

        #endregion

        #region Scanner

        private Scanner _scanner;
        /// <summary>
        /// Created on first use and reused for later scans.
        /// </summary>
        private Scanner Scanner
        {
            get
            {
                if (_scanner == null) _scanner = new Scanner(Application);
                return _scanner;
            }
        }

        #endregion

        #region Mtc_Player

        private Android.Media.MediaPlayer _player;
        /// <summary>
        /// Created on the first beep and reused after that.
        /// </summary>
        private Android.Media.MediaPlayer Player
        {
            get
            {
                if (_player == null) _player = Android.Media.MediaPlayer.Create(this, Resource.Raw.sr_scanner_beep);
                return _player;
            }
        }

        #endregion
    }
}
