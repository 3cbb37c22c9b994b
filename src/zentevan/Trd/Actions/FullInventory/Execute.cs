/*
 * Keeps a running count of scanned bar codes in a local SQLite table and, on save, sends the
 * totals to the server to start a full inventory. Input comes from a hardware scanner through
 * OnKeyDown, from the device camera, or from a long-click dialog on a list item. All three routes
 * end in InsertArticle, which updates the local rows, asks the server for the article name and
 * main bar code when a row has no name, and then refreshes and scrolls the list. The fields
 * lastRow, lastQuantity, Sign and barCode carry state between these calls. ProcessSave first calls
 * Refresh to regroup the local rows on the server, and then validates them and runs
 * spStart_FullInventory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Views;
using ZXing.Mobile;
using Android.Widget;
using Android.Graphics;
using SQLite;
using Optimum;
using Optimum.Library;
using Optimum.Trd.Quantity;
using ArticlesRow = Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_Articles_Row;
using AlternativeArticlesRow = Optimum.Trd.Actions.CollectArticles.Execute.Trd_Actions_CollectArticles_AlternativeArticles_Row;

namespace zentevan.Trd.Actions.FullInventory
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
    [Optimum.Library.Permission("FullInventory")]
    partial class Execute : Optimum.Library.PageActivity, ISave, IRefresh
    {
        /// <summary>
        /// Passed as the first argument to spStart_FullInventory in ProcessSave.
        /// </summary>
        private const string CstInvProcedureCode = "KINV";
        /// <summary>
        /// Assigned in CreatePages. InsertArticle, Refresh, UpdateLastArticle and the toggles all
        /// read general.articles, so they rely on CreatePages having run first.
        /// </summary>
        protected General general;
        /// <summary>
        /// Signed amount most recently added to lastRow. UpdateLastArticle subtracts it before
        /// adding the edited value, so it must equal what was actually added.
        /// </summary>
        protected decimal lastQuantity;
        /// <summary>
        /// Row most recently changed. The list highlights it, and it is the only row whose last
        /// quantity can be edited.
        /// </summary>
        protected ArticlesRow lastRow;
        /// <summary>
        /// Passed as the second argument to spStart_FullInventory and reset to 0 after a successful
        /// save.
        /// </summary>
        private int cntPersonId;
        /// <summary>
        /// Stored when General.CreateActions builds the actions, so ChangeScanningSign can swap its
        /// icon.
        /// </summary>
        private XAction changeScanningSign;
        /// <summary>
        /// Stored when the actions are built, so SwitchUnknownArticleFilter can change its icon and
        /// text.
        /// </summary>
        private XAction switchUnknownArticleFilter;
        /// <summary>
        /// Collects scanner characters until a suffix key arrives. EditTotalQuantity also sets it
        /// to the name of the chosen item.
        /// </summary>
        string barCode = string.Empty;

        public Execute() : base(false)
        {
            // Starting with a positive sign means scans add to the counts until the user flips it.
            Sign = 1;
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Scanner characters are appended to barCode. For example, keys 1, 2, 3 followed by a
            // suffix key call InsertArticle("123") with one unit.
            if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
                barCode += e.DisplayLabel;
            else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
            {
                try
                {
                    InsertArticle(barCode);
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
                finally
                {
                    // The buffer is cleared even when the insert fails, so the next scan does not
                    // start with stale characters.
                    barCode = string.Empty;
                }
            }
            // Scanner keys are reported as handled, so they do not reach other views.
            if (Settings.IsBarCodeCharacter((char)e.UnicodeChar) || Settings.IsBarCodeSuffix((char)e.UnicodeChar))
                return true;
            // Keys that are not scanner characters or suffixes get the default handling.
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// The activity has a single page, which is also kept in general.
        /// </summary>
        protected override System.Collections.Generic.List<Page> CreatePages()
        {
            return new System.Collections.Generic.List<Page>() {
                (general = new General())
            };
        }

        public void Refresh()
        {
            // Sends the local rows to the server as the inline query from SqlArticles. Each known
            // bar code is replaced by its article's main bar code and its quantity is multiplied
            // by the ArtBarCodes factor; unknown codes stay as they are. Totals are then grouped,
            // zero sums dropped, and the name and location in the default store added. The default
            // store is the user's DefaultStore option, or TrdSettings.DflStoreId when that is
            // missing. Example: main code A counted 2 and box code B (factor 6, same article)
            // counted 2 give one row, A with 14.
            var sqlDefaultStoreId = Tools.Arguments(@"
					begin try
						declare @DflStoreId dtStoreId

						select @DflStoreId = T2.Id
						from UsrOptions T1
							left join Stores T2 on T2.FllCode = T1.Value
						where T1.UserId = suser_sname()
							and T1.OptionId = {0}

						if @DflStoreId is null
							select @DflStoreId = DflStoreId
							from TrdSettings

						;with Q1 (BarCode, ArticleId, Quantity) as
						(
							select
								case
									when T2.ArticleId is not null then (select BarCode from ArtBarCodes where ArticleId = T2.ArticleId and Main = 1)
									else T1.BarCode
								end BarCode,
								T2.ArticleId, T1.Quantity * isnull(T2.Quantity, 1)
							from ({1}) T1
								left join ArtBarCodes T2 on T2.BarCode = T1.BarCode
						),
						Q2 (BarCode, ArticleId, Quantity) as
						(
							select BarCode, ArticleId, sum(Quantity)
							from Q1
							group by BarCode, ArticleId
							having sum(Quantity) <> 0
						)
						select T1.BarCode, T1.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, isnull(T2.Code + ' - ', '') + T2.FllName FllName, T3.Location
						from Q2 T1
							left join Articles T2 on T2.Id = T1.ArticleId
							left join StcLevels T3 on T3.ArticleId = T2.Id and T3.StoreId = @DflStoreId 
						order by T1.BarCode, T2.Code, T2.FllName
					end try
					begin catch
						execute spErrHandler
					end catch	
				", Tools.ToSql("DefaultStore"), SqlArticles);
            var arts = Tools.GetDataTable(sqlDefaultStoreId, Settings.Server).Rows.OfType<DataRow>().AsEnumerable().Select(x => new ArticlesRow()
            {
                Name = x["BarCode"].ToString(),
                FllName = x["FllName"].ToString(),
                Quantity = Convert.ToDecimal(x["Quantity"]),
                PckQuantity = Convert.ToDecimal(x["PckQuantity"]),
                Location = x["Location"].ToString()
            });
            // When the server returns no rows, the local table is left as it is.
            if (arts != null && arts.Any())
            {
                // Dropping and recreating the table also restarts the auto-increment ids before
                // the regrouped rows are inserted.
                Settings.Sqlite.DropTable<ArticlesRow>();
                Settings.Sqlite.CreateTable<ArticlesRow>();
                Settings.Sqlite.InsertAll(arts);
                // The rebuilt rows have new ids, so the last scanned row is looked up again by name.
                string lastName = lastRow?.Name;
                lastRow = lastName == null ? null : Settings.Sqlite.Table<ArticlesRow>().AsEnumerable().Where(x => x.Name == lastName).FirstOrDefault();
                // Reloads the list and scrolls to the last scanned row if it still exists.
                var articles = general.articles;
                articles.Refresh(false);
                for (var i = 0; i < articles.Count; i++)
                    if (articles[i].Name == lastRow?.Name)
                    {
                        articles.ScrollToPosition(i);
                        break;
                    }
            }
        }

        protected override void SetData()
        {
        }

        protected override void ValidateSave()
        {
            base.ValidateSave();
            // Saving needs at least one counted row.
            if (Settings.Sqlite.Table<ArticlesRow>().Count() == 0)
                throw new Exception(R.xNo_articles);
        }

        protected override void ProcessSave()
        {
            base.ProcessSave();
            // Regroups the local rows first, so the rows sent below use main bar codes wherever
            // the server knows the article.
            Refresh();
            // Fills #CollectedArticles with one total per bar code; zero totals are left out.
            var sqlCollectedArticles = Tools.Arguments(@"
					insert into #CollectedArticles (BarCode, Quantity)
					select BarCode, sum(Quantity)
					from ({0}) T
					group by BarCode
					having sum(Quantity) <> 0
				", SqlArticles);
            // Creates the temp tables, or empties them if they already exist, then fills
            // #CollectedArticles. Any bar code missing from ArtBarCodes, or with a negative total,
            // raises a severity-16 error naming one such code, which jumps to the catch block and
            // spErrHandler. Otherwise the codes are mapped to article ids and
            // spStart_FullInventory runs with the procedure code and the person id.
            var sqlInsert = Tools.Arguments(@"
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

						if object_id('tempdb..#Start_FullInventory') is null
							create table #Start_FullInventory
							(
								ArticleId dtArticleId not null,
								Quantity dtQuantity not null
							)
						else
							delete #Start_FullInventory

						{0}

						select @ErrMessage = dbo.ErrFormat1({3}, BarCode)
						from #CollectedArticles T
						where not exists (select * from ArtBarCodes where BarCode = T.BarCode)
					
						if @ErrMessage is not null
							raiserror (@ErrMessage, 16, 1)
					
						select @ErrMessage = dbo.ErrFormat1({4}, BarCode)
						from #CollectedArticles
						group by BarCode
						having sum(Quantity) < 0
					
						if @ErrMessage is not null
							raiserror (@ErrMessage, 16, 1)

						insert into #Start_FullInventory (ArticleId, Quantity)
						select T2.ArticleId, T1.Quantity
						from #CollectedArticles T1
							join ArtBarCodes T2 on T2.BarCode = T1.BarCode

						execute spStart_FullInventory {1}, {2}
					end try
					begin catch
						execute spErrHandler
					end catch
				", sqlCollectedArticles, Tools.ToSql(CstInvProcedureCode), Tools.ToSql(cntPersonId), Tools.ToSql(R.xArticle_bar_code_does_not_exist_0), Tools.ToSql(R.xArticle_with_bar_code_0_collected_quantity_is_negative));
            Settings.Server.Execute(sqlInsert);
        }

        protected override void ProcessLongSaveSuccess()
        {
            // After a successful save, the local rows are emptied (the table itself is kept) and
            // the list is reloaded, so a new count can start.
            base.ProcessLongSaveSuccess();
            Messaging.ShowToast(R.mFact_articles_list_saved_successfully);
            Settings.Sqlite.DeleteAll<ArticlesRow>();
            general.articles.Refresh(false);
            cntPersonId = 0;
        }

        /// <summary>
        /// Either 1 or -1. It multiplies every quantity entered, so a negative sign makes scans
        /// subtract.
        /// </summary>
        protected int Sign { get; private set; }

        /// <summary>
        /// Builds a derived table of all local rows as chained select and union all statements. For
        /// rows A with 2 and B with -1 it yields select A BarCode, 2 Quantity union all select B,
        /// -1, with each value passed through Tools.ToSql. With no rows, it returns a select that
        /// has the same columns but yields nothing, so the outer SQL stays valid.
        /// </summary>
        private string SqlArticles
        {
            get
            {
                var ret = new StringBuilder();
                var arts = Settings.Sqlite.Table<ArticlesRow>().AsEnumerable();
                if (arts.Any())
                {
                    foreach (var row in arts)
                        if (ret.Length == 0)
                            ret.Append(Tools.Arguments(@"select {0} BarCode, {1} Quantity", Tools.ToSql(row.Name), Tools.ToSql(row.Quantity)));
                        else
                            ret.Append(Tools.Arguments(@" union all select {0}, {1}", Tools.ToSql(row.Name), Tools.ToSql(row.Quantity)));
                }
                else
                    ret.Append(@"select '' BarCode, 0 Quantity where 1 = 2");
                return ret.ToString();
            }
        }

        /// <summary>
        /// Adds a quantity for one bar code. The code is matched first to an existing row with that
        /// name, then to the AlternativeArticlesRow table, and otherwise becomes a new unnamed row.
        /// Any row whose total reaches zero is deleted. If the resulting row still has no name, the
        /// server lookup below moves the amount onto the article's main bar code.
        /// </summary>
        protected virtual void InsertArticle(string barCode, decimal quantity)
        {
            string fllName, location;
            var pckQuantity = Decimal.One;
            var articleQuantity = default(decimal);
            // For example, with Sign -1 and one scanned unit, lastQuantity is -1.
            lastQuantity = Sign * quantity;
            var row = Settings.Sqlite.Table<ArticlesRow>().Where(x => x.Name == barCode).FirstOrDefault();
            if (row != null) {
                row.Quantity += this.lastQuantity;
                lastRow = row;
                // Rows at zero are deleted rather than kept; lastRow still points to the deleted
                // object.
                if (lastRow.Quantity == 0)
                    Settings.Sqlite.Delete(lastRow);
                else
                    Settings.Sqlite.Update(lastRow);
            }
            else {
                var alternativeRow = Settings.Sqlite.Table<AlternativeArticlesRow>().Where(x => x.BarCode == barCode).FirstOrDefault();
                if (alternativeRow != null) {
                    // An alternative code adds a multiple of its main code. For example, a factor
                    // of 6 turns one scan into 6 on the row for MainBarCode.
                    lastQuantity *= alternativeRow.Quantity;
                    row = Settings.Sqlite.Table<ArticlesRow>().Where(x => x.Name == alternativeRow.MainBarCode).FirstOrDefault();
                    if (row != null) {
                        row.Quantity += this.lastQuantity;
                        lastRow = row;
                        if (lastRow.Quantity == 0)
                            Settings.Sqlite.Delete(lastRow);
                        else
                            Settings.Sqlite.Update(lastRow);
                    }
                    else {
                        lastRow = new ArticlesRow() {
                            Name = alternativeRow.MainBarCode,
                            FllName = alternativeRow.FllName,
                            Quantity = lastQuantity,
                            PckQuantity = alternativeRow.PckQuantity
                        };
                        Settings.Sqlite.Insert(lastRow);
                    }
                }
                else {
                    // A code not known locally is stored with no name and a pack quantity of 1,
                    // which triggers the server lookup below.
                    lastRow = new ArticlesRow() {
                        Name = barCode,
                        Quantity = lastQuantity,
                        PckQuantity = pckQuantity
                    };
                    Settings.Sqlite.Insert(lastRow);
                }
            }
            // The list is shown before the server lookup, so the scan appears even if the lookup
            // fails.
            var articles = general.articles;
            articles.Refresh(false);
            for (var i = 0; i < articles.Count; i++)
                if (articles[i].Name == lastRow?.Name) {
                    articles.ScrollToPosition(i);
                    break;
                }
            // Only rows without a name are looked up on the server.
            if (!Tools.HasValue(lastRow.FllName)) {
                // From the scanned code, finds the article's main bar code (T1), the scanned
                // code's own factor (T3.Quantity), the pack quantity, the name, and the location
                // in the default store.
                var sqlArticle = Tools.Arguments(@"
					begin try
						declare @DflStoreId dtStoreId

						select @DflStoreId = T2.Id
						from UsrOptions T1
							left join Stores T2 on T2.FllCode = T1.Value
						where T1.UserId = suser_sname()
							and T1.OptionId = {0}

						if @DflStoreId is null
							select @DflStoreId = DflStoreId
							from TrdSettings

						select T1.BarCode, T3.Quantity, isnull(T2.PckQuantity, 1) PckQuantity, isnull(T2.Code + ' - ', '') + T2.FllName FllName, T4.Location
						from ArtBarCodes T1
							join Articles T2 on T2.Id = T1.ArticleId
							join ArtBarCodes T3 on T3.ArticleId = T1.ArticleId
							left join StcLevels T4 on T4.ArticleId = T1.ArticleId and T4.StoreId = @DflStoreId
						where T1.Main = 1
							and T3.BarCode = {1}
					end try
					begin catch
						execute spErrHandler
					end catch
				", Tools.ToSql("DefaultStore"), Tools.ToSql(barCode));
                // Only the first returned row is used.
                var article = Tools.GetDataTable(sqlArticle, Settings.Server).Rows.OfType<DataRow>().Select(x => new
                {
                    BarCode = Tools.ToStr(x["BarCode"]),
                    Quantity = Tools.ToDecimal(x["Quantity"]).Value,
                    PckQuantity = Tools.ToDecimal(x["PckQuantity"]).Value,
                    FllName = Tools.ToStr(x["FllName"]),
                    Location = x["Location"].ToString()
                }).FirstOrDefault();
                // If the server does not know the code, the row stays unnamed and the list marks
                // it as not existing.
                if (article != null) {
                    fllName = article.FllName;
                    location = article.Location;
                    // For example, Sign 1, one unit and a box code with factor 12 give
                    // articleQuantity 12.
                    articleQuantity = Sign * quantity * article.Quantity;
                    pckQuantity = article.PckQuantity;
                    row = Settings.Sqlite.Table<ArticlesRow>().Where(x => x.Name == article.BarCode).FirstOrDefault();
                    if (row != null) {
                        row.FllName = fllName;
                        row.Location = location;
                        // If the scanned code is itself the main code, its row already got
                        // lastQuantity above, so only the difference is added here to avoid
                        // counting it twice.
                        row.Quantity += articleQuantity - (barCode != article.BarCode ? 0 : lastQuantity);
                        row.PckQuantity = pckQuantity;
                        lastRow = row;
                        if (lastRow.Quantity == 0)
                            Settings.Sqlite.Delete(lastRow);
                        else
                            Settings.Sqlite.Update(lastRow);
                    }
                    else {
                        lastRow = new ArticlesRow() {
                            Name = article.BarCode,
                            FllName = fllName,
                            Quantity = articleQuantity,
                            PckQuantity = pckQuantity,
                            Location = location
                        };
                        Settings.Sqlite.Insert(lastRow);
                    }
                    // The amount added under the scanned code is taken back from that row, or
                    // stored as a negative row if none exists. Example: box code B (factor 12,
                    // main A) was first stored as B with 1; now A gains 12, and B drops to 0 and
                    // is deleted.
                    if (barCode != article.BarCode) {
                        row = Settings.Sqlite.Table<ArticlesRow>().Where(x => x.Name == barCode).FirstOrDefault();
                        if (row != null) {
                            row.Quantity -= lastQuantity;
                            if (row.Quantity == 0)
                                Settings.Sqlite.Delete(row);
                            else
                                Settings.Sqlite.Update(row);
                        }
                        else {
                            row = new ArticlesRow() {
                                Name = barCode,
                                Quantity = -lastQuantity,
                                PckQuantity = pckQuantity
                            };
                            Settings.Sqlite.Insert(row);
                        }
                    }
                    // The last change now refers to the main code's row, so editing the last
                    // quantity adjusts the amount that row received.
                    lastQuantity = articleQuantity;
                    articles.Refresh(false);
                    for (var i = 0; i < articles.Count; i++)
                        if (articles[i].Name == lastRow?.Name) {
                            articles.ScrollToPosition(i);
                            break;
                        }
                }
            }
        }

        // A scanned bar code counts as one unit, signed by Sign.
        private void InsertArticle(string barCode) => InsertArticle(barCode, 1);

        /// <summary>
        /// Uses the buffered barCode set by EditTotalQuantity, and always clears the buffer
        /// afterwards.
        /// </summary>
        private void InsertArticle(decimal quantity)
        {
            try
            {
                InsertArticle(barCode, quantity);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
            finally
            {
                barCode = string.Empty;
            }
        }

        private void UpdateLastArticle(decimal quantity)
        {
            try
            {
                // Replaces the last added amount. For example, a row at 10 with lastQuantity 1,
                // edited to 5 with Sign 1, becomes 10 - 1 + 5 = 14, and lastQuantity becomes 5.
                lastRow.Quantity = lastRow.Quantity - lastQuantity + quantity * Sign;
                lastQuantity = quantity * Sign;
                if (lastRow.Quantity != 0)
                    Settings.Sqlite.Update(lastRow);
                else
                    Settings.Sqlite.Delete(lastRow);
                general.articles.Refresh(false);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        private void ChangeScanningSign()
        {
            // The icon shows the direction: arrow up while adding, arrow down while subtracting.
            Sign *= -1;
            if (Sign > 0)
                changeScanningSign.IconId = Resource.Drawable.arrowup;
            else
                changeScanningSign.IconId = Resource.Drawable.arrowdown;
        }

        private async void ScanWithDeviceCamera()
        {
            try
            {
                var cts = new CancellationTokenSource();
                // The continuation runs on the UI synchronization context, so InsertArticle can
                // refresh the list. A sound plays only when the scan returned non-empty text.
                await Scanner.Scan(new MobileBarcodeScanningOptions() { PureBarcode = true }).ContinueWith(t =>
                {
                    try
                    {
                        if (t.Result != null && Tools.HasValue(t.Result.Text))
                        {
                            Player.Start();
                            InsertArticle(t.Result.Text);
                        }
                    }
                    catch (Exception)
                    {
                        cts.Cancel();
                        // Rethrowing faults the awaited task, so the outer catch shows the error.
                        throw;
                    }
                }, cts.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        private void SwitchUnknownArticleFilter()
        {
            // Switches between showing all rows and showing only rows without a name; the action's
            // icon and text are swapped to match.
            if (general.articles.Where != null)
            {
                general.articles.Where = null;
                switchUnknownArticleFilter.IconId = Resource.Drawable.validate;
                switchUnknownArticleFilter.Text = R.unknownArticles;
            }
            else
            {
                general.articles.Where = x => !Tools.HasValue(x.FllName);
                switchUnknownArticleFilter.IconId = Resource.Drawable.validateyell;
                switchUnknownArticleFilter.Text = R.knownAndUnknownArticles;
            }
            // Rebuilds the options menu so the changed action text and icon appear.
            InvalidateOptionsMenu();
            general.articles.Refresh(false);
        }

        protected virtual int? StoreId
        {
            get
            {
                // Reads the server's default store from TrdSettings, without the per-user option
                // that Refresh and InsertArticle check first.
                return Tools.ToInt(Tools.GetDataCell(@"select DflStoreId from TrdSettings", Settings.Server));
            }
        }

        Optimum.Library.Scanner _scanner;
        private Optimum.Library.Scanner Scanner
        {
            get
            {
                // Created on first use, and then reused for the life of the activity.
                if (_scanner == null)
                    _scanner = new Optimum.Library.Scanner(Application);
                return _scanner;
            }
        }

        Android.Media.MediaPlayer _player;
        private Android.Media.MediaPlayer Player
        {
            get
            {
                // Created on first use with the decoded sound, and then reused for each camera
                // scan.
                if (_player == null)
                    _player = Android.Media.MediaPlayer.Create(this, Resource.Raw.decoded);
                return _player;
            }
        }

        /// <summary>
        /// The single page: it hosts the Articles list and adds the camera, sign and filter
        /// actions.
        /// </summary>
        protected class General : Page
        {
            public Articles articles = new Articles();

            public General()
              : base(Texts.general)
            {
            }

            protected override void CreatePage()
            {
                AddFragment(articles);
            }

            public override List<XAction> CreateActions()
            {
                var ret = base.CreateActions();
                // Assumes the page is hosted by Execute. The sign and filter actions are stored on
                // the activity so later toggles can update them.
                var act = (Execute)Activity;
                ret.AddRange(new List<XAction>() {
          new XAction(R.scanWithDeviceCamera, Resource.Drawable.camera, act.ScanWithDeviceCamera, true),
          (act.changeScanningSign = new XAction(R.changeScanningSign, Resource.Drawable.arrowup, act.ChangeScanningSign)),
          (act.switchUnknownArticleFilter = new XAction(R.unknownArticles, Resource.Drawable.validate, act.SwitchUnknownArticleFilter))
        });
                return ret;
            }
        }

        /// <summary>
        /// List of the local ArticlesRow table. Each item shows the bar code, location, quantity,
        /// pack quantity and name.
        /// </summary>
        protected class Articles : SqliteListFragment<ArticlesRow>
        {
            private Color lastItemBackground;
            private Color defaultItemBackground;

            public Articles() : base(true)
            {
                // Each new list starts from an empty local table, so rows left from an earlier
                // session are discarded.
                Settings.Sqlite.DropTable<ArticlesRow>();
                Settings.Sqlite.CreateTable<ArticlesRow>();
                lastItemBackground = Colors.LastItemBackground.ToAndroid();
                // An alpha of 128 makes both background colours half transparent.
                lastItemBackground.A = 128;
                defaultItemBackground = Colors.PageBackgroundCompact.ToAndroid();
                defaultItemBackground.A = 128;
            }

            public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
            {
                try
                {
                    base.OnViewCreated(view, savedInstanceState);
                    // The query supplied here returns no rows.
                    SetSql(() => "select 1 where 1 = 2");
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            }

            protected override View GetListItemView(int position, View view, ViewGroup parent)
            {
                if (view == null)
                    view = Activity.LayoutInflater.Inflate(Resource.Layout.structlist, null);
                var item = this[position];
                var act = (Execute)Activity;
                // The last scanned row gets its own background colour, so the user can see where
                // the latest scan went.
                if (act.lastRow != null && item.Name == act.lastRow.Name)
                    view.SetBackgroundColor(lastItemBackground);
                else
                    view.SetBackgroundColor(defaultItemBackground);
                var textViewBarCode = view.FindViewById<TextView>(Resource.Id.textViewBarCode);
                textViewBarCode.Text = item.Name;
                var textViewLocation = view.FindViewById<TextView>(Resource.Id.textViewLocation);
                textViewLocation.Text = item.Location;
                var textViewQuantity = view.FindViewById<TextView>(Resource.Id.textViewQuantity);
                textViewQuantity.Text = Quantity.Format(item.Quantity);
                // Negative totals, possible while scanning with a negative sign, are shown on a
                // red background.
                if (item.Quantity < 0)
                    textViewQuantity.SetBackgroundColor(Colors.RedBackground.ToAndroid());
                else
                    textViewQuantity.SetBackgroundColor(Color.Transparent);
                var textViewPckQuantity = view.FindViewById<TextView>(Resource.Id.textViewPckQuantity);
                textViewPckQuantity.Text = Quantity.Format(item.PckQuantity, item.Quantity);
                // The pack quantity line is hidden when the formatted text is empty.
                textViewPckQuantity.Visibility = Tools.HasValue(textViewPckQuantity.Text) ? ViewStates.Visible : ViewStates.Gone;
                var textViewFllName = view.FindViewById<TextView>(Resource.Id.textViewFllName);
                if (Tools.HasValue(item.FllName))
                {
                    textViewFllName.Text = item.FllName;
                    textViewFllName.SetBackgroundColor(Color.Transparent);
                }
                else
                {
                    // A row with no name has not been matched on the server; it is shown in red
                    // with the does-not-exist text.
                    textViewFllName.Text = R.mArticle_does_not_exist;
                    textViewFllName.SetBackgroundColor(Colors.RedBackground.ToAndroid());
                }
                return view;
            }

            protected override void DoItemLongClick(int position)
            {
                var items = new List<ChoiceDialog.IconItem>();
                // Two choices: edit the last scanned quantity, or add a quantity to this item.
                items.Add(new ChoiceDialog.IconItem(R.editLastQuantity, Resource.Drawable.edit, () => EditLastQuantity(position)));
                items.Add(new ChoiceDialog.IconItem(R.addQuantity, Resource.Drawable.plusf, () => EditTotalQuantity(position)));
                ChoiceDialog.Show(Activity, R.actions, items: items);
            }

            private void EditLastQuantity(int position)
            {
                var item = this[position];
                var act = (Execute)Activity;
                // Prefilled with the signed amount last added, and only allowed on the last
                // scanned row.
                var edtQuantity = new Editor(R.quantity) { Value = act.lastQuantity };
                if (act.lastRow == null || item.Name != act.lastRow.Name)
                    throw new System.Exception(R.xOnly_last_scanned_article_quantity_could_be_changed);
                EntryDialog.Show(Activity, R.editLastQuantity, entries: new System.Collections.Generic.List<Entry>() { new Entry(edtQuantity) }, okText: Texts.save, onOk: () => act.UpdateLastArticle(edtQuantity.Value.Value)
                );
            }

            private void EditTotalQuantity(int position)
            {
                var quantity = 1;
                {
                    var item = this[position];
                    var act = (Execute)Activity;
                    var edtQuantity = new Editor(R.quantity) { Value = quantity };
                    // Puts the item's name into the scan buffer, so the quantity entered goes
                    // through the same path as a scan. Cancel empties the buffer.
                    act.barCode = item.Name;
                    EntryDialog.Show(Activity, R.addQuantity, entries: new System.Collections.Generic.List<Entry>() { new Entry(edtQuantity) }, okText: Texts.save, onOk: () => act.InsertArticle(edtQuantity.Value.Value), onCancel: () => act.barCode = string.Empty
                );
                }
            }
        }

        /// <summary>
        /// SQLite row for one counted bar code, where Name holds the code. MatchFilter returns true
        /// for any text, so text filtering never hides a row.
        /// </summary>
        public class Trd_Actions_CollectArticles_Articles_Row : ISqliteRow
        {
            /// <summary>
            /// Assigned by SQLite on insert; Refresh's drop and recreate gives the rows new ids.
            /// </summary>
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Name { get; set; }
            public string FllName { get; set; }
            public decimal Quantity { get; set; }
            public decimal PckQuantity { get; set; }
            public string Location { get; set; }

            public bool MatchFilter(string filterText)
            {
                return true;
            }
        }
    }
}
