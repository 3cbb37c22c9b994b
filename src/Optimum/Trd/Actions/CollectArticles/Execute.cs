/*
 * An Android screen for counting stock by bar code: it sums signed quantities per bar code in a
 * local SQLite table and later uploads the totals to the server. Scans come from a hardware
 * scanner typing into the activity (OnKeyDown), from the device camera, from picking an article,
 * or from a row's long-press menu, and every path ends in InsertArticle. InsertArticle folds a
 * scanned code into its article's main bar code, first through the cached alternative codes and
 * then through a server lookup for rows that still have no name. lastRow and lastQuantity remember
 * the latest scan so its list item is highlighted and its amount can be edited. Refresh and
 * ProcessSave send the local rows to the server as an inline SQL table (SqlArticles) to merge or
 * store them.
 */
using Android.App;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Optimum.Library;
using Optimum.Trd.ArticleId;
using Optimum.Trd.Articles;
using Optimum.Trd.Quantity;
using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZXing;
using ZXing.Mobile;

namespace Optimum.Trd.Actions.CollectArticles
{
	/// <summary>
	/// Declaring orientation and screen size changes as handled stops Android from recreating the
	/// activity on those changes, so the in-memory scan state (barCode, lastRow, lastQuantity,
	/// Sign) is kept.
	/// </summary>
	[Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	[Permission("Mbl.CollectArticles")]
	class Execute : PageActivity, ISave, IRefresh
	{
		/// <summary>
		/// Option id used in the SQL to find the user's default store through UsrOptions and
		/// Stores.FllCode; when that finds nothing, the SQL falls back to TrdSettings.DflStoreId.
		/// </summary>
		protected const string UsrOptionId = "DefaultStore";

		protected General general;
		/// <summary>
		/// Signed amount the latest scan added to lastRow; UpdateLastArticle subtracts it before
		/// adding the new value, so it must always match what was last applied to lastRow.
		/// </summary>
		protected decimal lastQuantity;
		/// <summary>
		/// Row touched by the latest scan, matched by Name for highlighting and for the only row
		/// whose last quantity may be edited; it can still point at a row that was deleted when its
		/// total reached zero.
		/// </summary>
		protected Trd_Actions_CollectArticles_Articles_Row lastRow;
		/// <summary>
		/// Buffer for characters typed by a hardware scanner; EditTotalQuantity and AssignBarCode
		/// also use it to hand a row's bar code to their dialog callbacks.
		/// </summary>
		private string barCode = string.Empty;
		/// <summary>
		/// Either 1 or -1, flipped by ChangeScanningSign; every scanned quantity is multiplied by
		/// it, so a negative sign makes scans subtract.
		/// </summary>
		protected int Sign { get; private set; }
		/// <summary>
		/// Runs a server query each time it is read.
		/// </summary>
		protected virtual int? StoreId => Tools.ToInt(Tools.GetDataCell("select DflStoreId from TrdSettings", Settings.Server));
		/// <summary>
		/// Assigned in General.CreateActions; the toggle methods change their icon and text, so
		/// they are null until the page actions are built.
		/// </summary>
		private XAction changeScanningSign, switchUnknownArticleFilter;

		private Scanner _scanner;
		/// <summary>
		/// Created on the first camera scan and reused afterwards.
		/// </summary>
		private Scanner Scanner
		{
			get
			{
				if (_scanner == null)
					_scanner = new Scanner(Application);
				return _scanner;
			}
		}
		
		private MediaPlayer _player;
		/// <summary>
		/// The laser sound is loaded once, on the first successful camera scan, and replayed for
		/// later ones.
		/// </summary>
		private MediaPlayer Player
		{
			get
			{
				if (_player == null)
					_player = MediaPlayer.Create(this, Resource.Raw.laser);
				return _player;
			}
		}

		public Execute()
			: base(false)
		{
			// Scans add by default.
			Sign = 1;
		}

		public override void OnBackPressed()
		{
			try
			{
				// base.OnBackPressed is passed as the confirm callback, so the screen closes only
				// when the user answers yes.
				Messaging.ShowQuestion(R.mAre_you_sure_you_want_to_cancel_collect_articles, this, base.OnBackPressed);
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			// Scanner characters pile up in barCode until a suffix character arrives. The buffer
			// is then split into a bar code and an optional quantity (1 when absent) and inserted.
			// The finally block empties the buffer even on error, so a bad scan does not corrupt
			// the next one.
			if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
				barCode += e.DisplayLabel;
			else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
				try
				{
					// The local barCode shadows the field; this.barCode is the raw buffer,
					// including any quantity part.
					Settings.ParseQuantityBarCode(this.barCode, out string barCode, out decimal? quantity);
					InsertArticle(barCode, quantity ?? 1);
				}
				catch (Exception ex)
				{
					Messaging.ShowError(ex);
				}
				finally
				{
					this.barCode = string.Empty;
				}
			// Returning true marks every key except Back as handled, so scanner keystrokes are not
			// passed on.
			return keyCode == Keycode.Back ? base.OnKeyDown(keyCode, e) : true;
		}

		protected override List<Page> CreatePages()
		{
			// The general field is set only here; InsertArticle, Refresh, UpdateLastArticle and
			// SwitchUnknownArticleFilter all read general.articles and depend on it.
			return new List<Page> { (general = new General()) };
		}

		/// <summary>
		/// Rebuilds the local rows on the server side. Each bar code is mapped through ArtBarCodes
		/// to its article's main bar code and multiplied by that code's Quantity, and totals are
		/// summed per main code with zero totals dropped. Name, pack size and location in the
		/// default store are added. For example, 2 scans of a pack code with Quantity 6 plus 3
		/// scans of the main code become one main-code row of 15. Unknown codes keep their own code
		/// and get no name.
		/// </summary>
		public void Refresh()
		{
			string sql = Tools.Arguments
			(
                @"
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
				", Tools.ToSql(UsrOptionId), SqlArticles
			);
			IEnumerable<Trd_Actions_CollectArticles_Articles_Row> rows = Tools.GetDataTable(sql, Settings.Server).Rows.OfType<DataRow>().AsEnumerable().Select(x => new Trd_Actions_CollectArticles_Articles_Row
				{
					Name = x["BarCode"].ToString(),
					FllName = x["FllName"].ToString(),
					Quantity = Convert.ToDecimal(x["Quantity"]),
					PckQuantity = Convert.ToDecimal(x["PckQuantity"]),
					Location = x["Location"].ToString()
				});
			// The local table is replaced only when the server returned at least one row; an empty
			// result leaves the local table as it was.
			if (rows != null && rows.Any())
			{
				Settings.Sqlite.DropTable<Trd_Actions_CollectArticles_Articles_Row>();
				Settings.Sqlite.CreateTable<Trd_Actions_CollectArticles_Articles_Row>();
				Settings.Sqlite.InsertAll(rows);
				// Recreating the table gives rows new ids, so the last row is found again by its
				// Name before the list is redrawn and scrolled to it.
				string lastName = lastRow?.Name;
				lastRow = lastName == null ? null : Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.Name == lastName).FirstOrDefault();
				Articles articles = general.articles;
				articles.Refresh(false);
				for (int i = 0; i < articles.Count; i++)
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

		protected override void ProcessSave()
		{
			// Refresh runs before the upload so SqlArticles is read from rows already merged onto
			// main bar codes. The user's previous BarCodes rows are then deleted and replaced,
			// with a null bar code stored as ''.
			base.ProcessSave();
			Refresh();
            string sql = Tools.Arguments
			(@"
					begin try
						delete BarCodes
						where UserId = suser_sname()

						insert into BarCodes (UserId, BarCode, Quantity)
						select suser_sname(), isnull(BarCode, ''), sum(Quantity)
						from ({0}) T
						group by BarCode
						having sum(Quantity) <> 0
					end try
					begin catch
						execute spErrHandler
					end catch	
				", SqlArticles
			);
			Settings.Server.Execute(sql);
		}

		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();
			Messaging.ShowToast(R.mBar_codes_were_saved_to_server_successfully);
		}

		/// <summary>
		/// Turns every local row into one select joined by union all, with values passed through
		/// Tools.ToSql. An empty table yields a select with 1 = 2 that returns no rows but still
		/// names the BarCode and Quantity columns, so the callers' from ({0}) T1 stays valid SQL.
		/// </summary>
		protected string SqlArticles
		{
			get
			{
				StringBuilder sql = new StringBuilder();
				var articles = Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable();
				if (articles.Any())
					foreach (var article in articles)
						if (sql.Length == 0)
							sql.Append(Tools.Arguments("select {0} BarCode, {1} Quantity", Tools.ToSql(article.Name), Tools.ToSql(article.Quantity)));
						else
							sql.Append(Tools.Arguments(" union all select {0}, {1}", Tools.ToSql(article.Name), Tools.ToSql(article.Quantity)));
				else
					sql.Append("select '' BarCode, 0 Quantity where 1 = 2");
				return sql.ToString();
			}
		}

		/// <summary>
		/// First applies the signed amount locally. An existing row with the exact code is updated.
		/// Otherwise a cached alternative code is redirected to its main code. Otherwise a new
		/// unnamed row is inserted. A row whose total reaches zero is deleted. The list is then
		/// redrawn, and if the row has no name a server lookup follows.
		/// </summary>
		protected virtual void InsertArticle(string barCode, decimal quantity)
		{
			string fllName, location;
			decimal pckQuantity = 1;
			lastQuantity = Sign * quantity;
			Trd_Actions_CollectArticles_Articles_Row row = Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.Name == barCode).FirstOrDefault();
			if (row != null)
			{
				row.Quantity = row.Quantity + lastQuantity;
				lastRow = row;
				if (lastRow.Quantity == 0)
					Settings.Sqlite.Delete(lastRow);
				else
					Settings.Sqlite.Update(lastRow);
			}
			else
			{
				// The cache is filled by RefreshAlternativeArticles. For example, an alternative
				// with Quantity 12 scanned twice with Sign -1 adds -24 to the main code's row.
				Trd_Actions_CollectArticles_AlternativeArticles_Row alternativeRow = Settings.Sqlite.Table<Trd_Actions_CollectArticles_AlternativeArticles_Row>().AsEnumerable().Where(x => x.BarCode == barCode).FirstOrDefault();
				if (alternativeRow != null)
				{
					lastQuantity = lastQuantity * alternativeRow.Quantity;
					row = Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.Name == alternativeRow.MainBarCode).FirstOrDefault();
					if (row != null)
					{
						row.Quantity = row.Quantity + lastQuantity;
						lastRow = row;
						if (lastRow.Quantity == 0)
							Settings.Sqlite.Delete(lastRow);
						else
							Settings.Sqlite.Update(lastRow);
					}
					else
					{
						lastRow = new Trd_Actions_CollectArticles_Articles_Row { Name = alternativeRow.MainBarCode, FllName = alternativeRow.FllName, Quantity = lastQuantity, PckQuantity = alternativeRow.PckQuantity };
						Settings.Sqlite.Insert(lastRow);
					}
				}
				else
				{
					// The code is known neither locally nor in the cache, so it is stored under
					// the raw code with no FllName and resolved below.
					lastRow = new Trd_Actions_CollectArticles_Articles_Row { Name = barCode, Quantity = lastQuantity, PckQuantity = pckQuantity };
					Settings.Sqlite.Insert(lastRow);
				}
			}
			Articles articles = general.articles;
			articles.Refresh(false);
			for (int i = 0; i < articles.Count; i++)
				if (articles[i].Name == lastRow?.Name)
				{
					articles.ScrollToPosition(i);
					break;
				}
			// Runs when the row still has no name: a new unknown code, or an existing row that was
			// never resolved. The server query looks the scanned code up in ArtBarCodes and
			// returns the article's main code, the scanned code's multiplier, the name, the pack
			// size and the location. When nothing is found, the row stays unnamed and is shown as
			// an unknown article.
			if (!Tools.HasValue(lastRow.FllName))
			{
				var article = Tools.GetDataTable(Tools.Arguments
				(@"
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
				", Tools.ToSql(UsrOptionId), Tools.ToSql(barCode)), Settings.Server).Rows.OfType<DataRow>().AsEnumerable()
				.Select(x => new { BarCode = Tools.ToStr(x["BarCode"]), Quantity = Tools.ToDecimal(x["Quantity"]).Value, PckQuantity = Tools.ToDecimal(x["PckQuantity"]).Value, FllName = Tools.ToStr(x["FllName"]), Location = x["Location"].ToString() }).FirstOrDefault();
				if (article != null)
				{
					fllName = article.FllName;
					location = article.Location;
					// Recomputed from the original argument times the server multiplier;
					// lastQuantity still holds the amount already put on the row for the raw code.
					quantity = Sign * quantity * article.Quantity;
					pckQuantity = article.PckQuantity;
					row = Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.Name == article.BarCode).FirstOrDefault();
					if (row != null)
					{
						row.FllName = fllName;
						row.Location = location;
						// When the scanned code is itself the main code, the amount already added
						// to this same row in the first step is taken off so it is not counted
						// twice. For example, a new main code scanned once with multiplier 1 gives
						// 1 + 1 - 1 = 1.
						row.Quantity = row.Quantity + quantity - (barCode != article.BarCode ? 0 : lastQuantity);
						row.PckQuantity = pckQuantity;

						lastRow = row;
						if (lastRow.Quantity == 0)
							Settings.Sqlite.Delete(lastRow);
						else
							Settings.Sqlite.Update(lastRow);
					}
					else
					{
						lastRow = new Trd_Actions_CollectArticles_Articles_Row { Name = article.BarCode, FllName = fllName, Quantity = quantity, PckQuantity = pckQuantity, Location = location };

						Settings.Sqlite.Insert(lastRow);
					}
					// The amount placed under the raw code is removed again, moving it to the main
					// code. For example, unknown pack code P scanned once with multiplier 6: P
					// first gets 1, the main code gets +6, and P drops to 0 and is deleted.
					if (barCode != article.BarCode)
					{
						row = Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.Name == barCode).FirstOrDefault();
						if (row != null)
						{
							row.Quantity = row.Quantity - lastQuantity;
							if (row.Quantity == 0)
								Settings.Sqlite.Delete(row);
							else
								Settings.Sqlite.Update(row);
						}
						else
						{
							row = new Trd_Actions_CollectArticles_Articles_Row { Name = barCode, Quantity = -lastQuantity, PckQuantity = pckQuantity };
							Settings.Sqlite.Insert(row);
						}
					}
					// From here lastQuantity is the amount on the main code's row, so
					// UpdateLastArticle edits lastRow consistently.
					lastQuantity = quantity;
					articles.Refresh(false);
					for (int i = 0; i < articles.Count; i++)
						if (articles[i].Name == lastRow?.Name)
						{
							articles.ScrollToPosition(i);
							break;
						}
				}
			}
		}

		/// <summary>
		/// Used by the add-quantity dialog: the bar code comes from the barCode field set before
		/// the dialog opened, and the field is emptied afterwards either way.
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

		/// <summary>
		/// Swaps the last scan's contribution for the new one. For example, lastRow at 10 with
		/// lastQuantity 4, edited to 1 with Sign 1, becomes 10 - 4 + 1 = 7. The current Sign is
		/// applied, not the one in force at scan time.
		/// </summary>
		void UpdateLastArticle(decimal quantity)
		{
			try
			{
				lastRow.Quantity = lastRow.Quantity - lastQuantity + (quantity * Sign);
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
			// The icon shows whether scans now add or subtract.
			Sign *= -1;
			if (Sign > 0)
				changeScanningSign.IconId = Resource.Drawable.plusCircle;
			else
				changeScanningSign.IconId = Resource.Drawable.minusCircle;
		}

		private void InsertArticleAction()
		{
			// Only articles with Product = 1 can be picked; the save callback passes the chosen id
			// on.
			Trd.ArticleId.Editor articleId = new Trd.ArticleId.Editor(R.article)
				{
					SqlWhere = "Articles.Product = 1",
				};
			EntryDialog.Show(this, R.insertArticle, itemsEx: new List<Entry> { new Entry(articleId) }, save: () => InsertArticleAction(articleId.Value));
		}

		private void InsertArticleAction(int? articleId)
		{
			try
			{
				// The article's main bar code is inserted as one unit scaled by Sign. An article
				// without a main code raises an error that is shown to the user.
				string barCode = Tools.ToStr(Tools.GetDataCell(Tools.Arguments
				(@"
						select BarCode from ArtBarCodes where ArticleId = {0} and Main = 1
					", articleId), Settings.Server));
				if (Tools.HasValue(barCode))
					InsertArticle(barCode, 1);
				else
					throw new Exception(R.xArticle_bar_code_is_not_specified);
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		private async void ScanWithDeviceCamera()
		{
			try
			{
				// The continuation runs on the UI synchronization context, so InsertArticle can
				// update the list. A null result or empty text is ignored. An exception rethrown
				// inside the continuation faults the awaited task and reaches the outer catch,
				// where it is shown.
				await Scanner.Scan(new MobileBarcodeScanningOptions { PureBarcode = true }).ContinueWith(t =>
				{
					try
					{
						if (t.Result is not null && Tools.HasValue(t.Result.Text))
						{
							Player.Start();
							Settings.ParseQuantityBarCode(t.Result.Text, out string barCode, out decimal? quantity);
							InsertArticle(barCode, quantity ?? 1);
						}
					}
					catch (Exception)
					{
						throw;
					}

				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
			
		}

		private void SwitchUnknownArticleFilter()
		{
			// Toggles between all rows and only rows without a name. The icon and text then
			// describe the mode the next tap will switch to, and InvalidateOptionsMenu redraws the
			// menu with them.
			if (general.articles.Where is null)
			{
				general.articles.Where = x => !Tools.HasValue(x.FllName);
				switchUnknownArticleFilter.IconId = Resource.Drawable.questionMarkCircle;
				switchUnknownArticleFilter.Text = R.knownAndUnknownArticles;
			}
			else
			{
				general.articles.Where = null;
				switchUnknownArticleFilter.IconId = Resource.Drawable.questionOutline;
				switchUnknownArticleFilter.Text = R.unknownArticles;
			}
			InvalidateOptionsMenu();
			general.articles.Refresh(false);
		}

		/// <summary>
		/// The single page of the screen: it hosts the Articles list and wires its menu actions to
		/// the activity's private methods. It also stores the two toggle actions in the activity so
		/// their icons can be changed later.
		/// </summary>
		protected class General : Page
		{
			/// <summary>
			/// The cast is valid only while the page is attached to an Execute activity.
			/// </summary>
			private Execute execute => (Execute)Activity;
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
				List<XAction> actions = base.CreateActions();
				actions.AddRange(new List<XAction>
					{
						new XAction(R.scanWithDeviceCamera, Resource.Drawable.camera, execute.ScanWithDeviceCamera, true),
						(execute.changeScanningSign = new XAction(R.changeScanningSign, Resource.Drawable.plusCircle, execute.ChangeScanningSign)),
						new XAction(R.insertArticle, Resource.Drawable.box, execute.InsertArticleAction),
						(execute.switchUnknownArticleFilter = new XAction(R.unknownArticles, Resource.Drawable.questionOutline, execute.SwitchUnknownArticleFilter)),
					});
				return actions;
			}
		}

		/// <summary>
		/// List fragment over the local table. The constructor drops and recreates the table, so
		/// each new fragment starts with an empty collection.
		/// </summary>
		protected class Articles : SqliteListFragment<Trd_Actions_CollectArticles_Articles_Row>
		{
			private Android.Graphics.Color lastItemBackground;
			private Android.Graphics.Color defaultItemBackground;

			public Articles()
				: base(true)
			{
				Settings.Sqlite.DropTable<Trd_Actions_CollectArticles_Articles_Row>();
				Settings.Sqlite.CreateTable<Trd_Actions_CollectArticles_Articles_Row>();
				lastItemBackground = Colors.LastItemBackground.ToAndroid();
				// Alpha 128 makes both row backgrounds half transparent.
				lastItemBackground.A = 128;
				defaultItemBackground = Colors.PageBackgroundCompact.ToAndroid();
				defaultItemBackground.A = 128;
			}

			public override void OnViewCreated(View view, Bundle savedInstanceState)
			{
				try
				{
					base.OnViewCreated(view, savedInstanceState);
					SetSql(() => "select 1 where 1 = 2");
				}
				catch (Exception ex)
				{
					Messaging.ShowError(ex);
				}
			}

			/// <summary>
			/// List items are recycled, so every background and text is set in both branches;
			/// otherwise a reused view would keep the last row's colors. The last scanned row is
			/// highlighted, negative totals are shown in red, and the pack quantity is hidden when
			/// formatting gives no text.
			/// </summary>
			protected override View GetListItemView(int position, View view, ViewGroup parent)
			{
				if (view == null)
					view = Activity.LayoutInflater.Inflate(Resource.Layout.collectArticlesListItem, null);
				Trd_Actions_CollectArticles_Articles_Row item = this[position];
				Execute execute = ((Execute)Activity);
				if (execute.lastRow != null && item.Name == execute.lastRow.Name)
					view.SetBackgroundColor(lastItemBackground);
				else
					view.SetBackgroundColor(defaultItemBackground);
				TextView tvName = view.FindViewById<TextView>(Resource.Id.tvBarCode);
				tvName.Text = item.Name;
				TextView tvLocation = view.FindViewById<TextView>(Resource.Id.tvLocation);
				tvLocation.Text = item.Location;
				TextView tvQuantity = view.FindViewById<TextView>(Resource.Id.tvQuantity);
				tvQuantity.Text = Library.Quantity.Format(item.Quantity);
				if (item.Quantity < 0)
					tvQuantity.SetBackgroundColor(Colors.RedBackground.ToAndroid());
				else
					tvQuantity.SetBackgroundColor(Android.Graphics.Color.Transparent);

				TextView tvPckQty = view.FindViewById<TextView>(Resource.Id.tvPckQty);
				tvPckQty.Text = Library.Quantity.Format(item.PckQuantity, item.Quantity);
				tvPckQty.Visibility = Tools.HasValue(tvPckQty.Text) ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;

				TextView tvArtName = view.FindViewById<TextView>(Resource.Id.tvArtName);
				if (Tools.HasValue(item.FllName))
				{
					tvArtName.Text = item.FllName;
					tvArtName.SetBackgroundColor(Android.Graphics.Color.Transparent);
				}
				else
				{
					tvArtName.Text = R.mArticle_does_not_exist;
					tvArtName.SetBackgroundColor(Colors.RedBackground.ToAndroid());
				}
				return view;
			}

			protected override void DoItemClick(int position)
			{
				// Opens the article whose main bar code equals the row's Name; a code with no main
				// bar code match raises an error instead.
				int? articleId = Tools.ToInt(Tools.GetDataCell(Tools.Arguments("select ArticleId from ArtBarCodes where BarCode = {0} and Main = 1", Tools.ToSql(this[position].Name)), Settings.Server));
				if (!articleId.HasValue)
					throw new Exception(R.xArticle_does_not_exist);
				Android.Content.Intent intent = new Android.Content.Intent(Activity, typeof(Trd.Articles.Detail));
				intent.PutExtra("Id", articleId.Value);
				StartActivity(intent);
			}

			protected override void DoItemLongClick(int position)
			{
                List<ChoiceDialog.IconItem> iconItems = new List<ChoiceDialog.IconItem>();
				iconItems.Add(new ChoiceDialog.IconItem(R.editLastQuantity, Resource.Drawable.changeQuantity, () => EditLastQuantity(position)));
				iconItems.Add(new ChoiceDialog.IconItem(R.addQuantity, Resource.Drawable.quantity, () => EditTotalQuantity(position)));
				// Assigning a bar code is offered only when the setting allows it and the row has
				// no article name.
				if (Settings.AvailableAssignBarCode && !Tools.HasValue(this[position].FllName))
					iconItems.Add(new ChoiceDialog.IconItem(R.assignBarCode, Resource.Drawable.changeQuantity, () => AssignBarCode(position)));
				ChoiceDialog.Show(Activity, R.actions, null, iconItems);
			}

			private void EditLastQuantity(int position)
			{
				Trd_Actions_CollectArticles_Articles_Row row = this[position];
				Execute execute = (Execute)Activity;
				Trd.Quantity.Editor quantity = new Trd.Quantity.Editor(R.quantity)
					{
						Value = execute.lastQuantity,
					};
				// The editor is built before this check, but the dialog opens only for the row
				// matching lastRow; any other row raises an error.
				if (execute.lastRow == null || row.Name != execute.lastRow.Name)
					throw new Exception(R.xOnly_last_scanned_article_quantity_could_be_changed);
				EntryDialog.Show(Activity, R.editLastQuantity, itemsEx: new List<Entry> { new Entry(quantity) }, save: () => execute.UpdateLastArticle(quantity.Value.Value));
			}

			private void EditTotalQuantity(int position)
			{
				int quantity = 1;
				Trd_Actions_CollectArticles_Articles_Row row = this[position];
				Execute execute = (Execute)Activity;
                Trd.Quantity.Editor quantityText = new Trd.Quantity.Editor(R.quantity)
                    {
                        Value = quantity,
                    };
				// Any row can be added to. Its code is parked in barCode so the save goes through
				// InsertArticle(decimal) and the full resolution path, and cancel empties the
				// field.
				execute.barCode = row.Name;
                EntryDialog.Show(Activity, R.addQuantity, itemsEx: new List<Entry> { new Entry(quantityText) }, save: () => execute.InsertArticle(quantityText.Value.Value), cancel: () => execute.barCode = string.Empty);
			}

			private void AssignBarCode(int position)
			{
				int quantity = 1;
				((Execute)Activity).barCode = this[position].Name;
				Trd.ArticleId.Editor articleId = new Trd.ArticleId.Editor(R.article);
				Trd.Quantity.Editor quantityText = new Trd.Quantity.Editor("Kiekis")
					{
						Value = quantity,
					};
				EntryDialog.Show(Activity, R.assignBarCode, itemsEx: new List<Entry> { new Entry(articleId), new Entry(quantityText) }, save: () => AssignBarCode(articleId.Value, articleId.Name, quantityText.Value.Value),
					cancel: () => ((Execute)Activity).barCode = string.Empty);
			}

			/// <summary>
			/// Links the row's code to the chosen article in ArtBarCodes with the given multiplier.
			/// It becomes the main code only if the article had no bar codes yet, and the article's
			/// main code comes back.
			/// </summary>
			void AssignBarCode(int? articleId, string articleName, decimal quantity)
			{
				try
				{
					string barCode = ((Execute)Activity).barCode;
					((Execute)Activity).barCode = string.Empty;
					// First throws if the row is gone; the catch below shows the error.
					Trd_Actions_CollectArticles_Articles_Row row = Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.Name == barCode).First();
					barCode = Tools.GetDataCell(Tools.Arguments
					(@"
							begin try
								declare @ArticleId dtArticleId, @BarCode dtArtBarCode, @Quantity dtQuantity

								select @ArticleId = {0}, @BarCode = {1}, @Quantity = {2}

								insert into ArtBarCodes (ArticleId, BarCode, Quantity, Main)
								select @ArticleId, @BarCode, @Quantity, iif(exists (select * from ArtBarCodes where ArticleId = @ArticleId), 0, 1)

								select BarCode
								from ArtBarCodes
								where ArticleId = @ArticleId
									and Main = 1	
							end try
							begin catch
								execute spErrHandler
							end catch
						", Tools.ToSql(articleId), Tools.ToSql(barCode), Tools.ToSql(quantity)), Settings.Server).ToString();
					Trd_Actions_CollectArticles_Articles_Row mainRow = Settings.Sqlite.Table<Trd_Actions_CollectArticles_Articles_Row>().AsEnumerable().Where(x => x.Name == barCode).FirstOrDefault();
					// With no other local row under the main code, the row is renamed and scaled
					// in place. Otherwise it is merged: for example, row X at 3 with multiplier 6
					// and main row M at 4 leaves M at 22, and X is deleted.
					if (mainRow is null || row.Name == mainRow.Name)
					{
						row.FllName = articleName;
						row.Name = barCode;
						row.Quantity *= quantity;
						Settings.Sqlite.Update(row);
						((Execute)Activity).lastRow = row;
					}
					else
					{
						mainRow.Quantity += row.Quantity * quantity;
						Settings.Sqlite.Update(mainRow);
						Settings.Sqlite.Delete(row);
						((Execute)Activity).lastRow = mainRow;
					}
					Refresh(false);
					for (int i = 0; i < Count; i++)
						if (this[i].Name == barCode)
						{
							ScrollToPosition(i);
							break;
						}
				}
				catch (Exception ex)
				{
					Messaging.ShowError(ex);
				}
			}
		}

		/// <summary>
		/// One local row per bar code. Name is the code, which becomes the main code once resolved;
		/// an empty FllName marks an unknown article. MatchFilter accepts every filter text.
		/// </summary>
		public class Trd_Actions_CollectArticles_Articles_Row : ISqliteRow
		{
			[AutoIncrement, PrimaryKey]
			public int Id { get; set; }
			public string Name { get; set; }
			public string FllName { get; set; }
			public decimal Quantity { get; set; }
			public decimal PckQuantity { get; set; }
			public string Location { get; set; }

			public bool MatchFilter(string filterText) => true;
		}

		/// <summary>
		/// Cache row keyed by a non-main bar code, giving its main code, article name, multiplier
		/// and pack size.
		/// </summary>
		public class Trd_Actions_CollectArticles_AlternativeArticles_Row
		{
			[PrimaryKey]
			public string BarCode { get; set; }
			public string MainBarCode { get; set; }
			public string FllName { get; set; }
			public decimal Quantity { get; set; }
			public decimal PckQuantity { get; set; }
		}

		/// <summary>
		/// Fills the cache with every non-main bar code paired with its article's main code. The
		/// inner join on T2.Main = 1 leaves out articles without a main code. It is static, so it
		/// can run without an open collecting screen.
		/// </summary>
		public static void RefreshAlternativeArticles()
		{
			string sql = @"
					select T2.BarCode MainBarCode, T1.BarCode, isnull(T3.Code + ' - ', '') + T3.FllName FllName, T1.Quantity, isnull(T3.PckQuantity, 1) PckQuantity
					from ArtBarCodes T1
						join ArtBarCodes T2 on T2.ArticleId = T1.ArticleId
						join Articles T3 on T3.Id = T1.ArticleId
					where T1.Main = 0
						and T2.Main = 1
				";
			Settings.RefreshCache<Trd_Actions_CollectArticles_AlternativeArticles_Row>(sql);
		}
	}
}
