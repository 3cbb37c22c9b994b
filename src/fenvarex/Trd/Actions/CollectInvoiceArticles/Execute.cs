/*
 * Lists customer companies, per project, whose open product orders still exceed what has been
 * collected on the stock transfer voucher dated at the company's next invoice date. SetData hands
 * the list query to the CmpList fragment inside the single Companies page. Tapping a row fetches
 * that company's outstanding articles from the server and opens ClcArticles with them; its save
 * action runs SqlSave. After a successful save, the local collected rows are cleared and Refresh
 * re-runs SetData.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Optimum;
using Optimum.Library;
using Optimum.Trd.Actions.CollectDocumentArticles;
using CollectDocumentExecute = Optimum.Trd.Actions.CollectDocumentArticles.Execute;

namespace fenvarex.Trd.Actions.CollectInvoiceArticles
{
	/// <summary>
	/// Portrait only; keyboard changes are declared as handled by the activity, so Android does not
	/// recreate it when a hardware keyboard appears or hides.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	[Optimum.Library.Permission(nameof(CollectInvoiceArticles))]
	internal class Execute : PageActivity, IRefresh
	{
		/// <summary>
		/// Created with the activity so SetData can reach its cmpList field, which stays null until
		/// the page's CreatePage runs.
		/// </summary>
		private Companies companies = new Companies();

		public Execute() : base(false) { }

		protected override List<Page> CreatePages()
		{
			return new List<Page>() { companies };
		}
		protected override void SetData()
		{
			// Q1 sums invoiced quantity per active order and article, or 0 when nothing is
			// invoiced. Q2 turns each order line into ordered minus invoiced and sums that per
			// company, project and article. It keeps only product articles, companies with a next
			// invoice date, orders dated up to it, and lines due by NxtDlvDate; a null NxtDlvDate
			// drops the line. Q3 sums quantities already on vouchers dated exactly at NxtInvDate.
			// Example: 10 ordered and 4 invoiced leave 6; with 5 collected the company is listed,
			// with 6 it is not.
			string sql =
				@"
					;with Q1 (OrderId, ProjectId, ArticleId, InvQuantity) as
					( 
						select T1.OrderId, T2.ProjectId, T1.ArticleId, sum(isnull(T5.Quantity, 0))
						from OrdArticles T1
							join Orders T2 on T2.Id = T1.OrderId
							left join InvArticles T5 on T5.ArticleId = T1.ArticleId and T5.OrderId = T1.OrderId
						where T2.Active = 1
						group by T1.OrderId, T2.ProjectId, T1.ArticleId
					),
					Q2 (CompanyId, ProjectId, ArticleId, OrdQuantity) as
					(
						select T.CompanyId, T.ProjectId, T.ArticleId, sum(T.OrdQuantity)
						from
						(
							select T4.Id CompanyId, T2.ProjectId, T1.ArticleId, T1.Quantity - isnull(T5.InvQuantity, 0) OrdQuantity
								from OrdArticles T1
									join Orders T2 on T2.Id = T1.OrderId
									join Articles T3 on T3.Id = T1.ArticleId
									join Companies T4 on T4.Id = T2.CstCompanyId
									left join Q1 T5 on T5.OrderId = T1.OrderId and isnull(T5.ProjectId, 0) = isnull(T2.ProjectId, 0) and T5.ArticleId = T1.ArticleId
								where T2.Active = 1
									and T3.Product = 1
									and T4.NxtInvDate is not null
									and T2.Date <= T4.NxtInvDate
									and T1.DlvDate <= T4.NxtDlvDate
						) T
						group by T.CompanyId, T.ProjectId, T.ArticleId
					),
					Q3 (CompanyId, ProjectId, ArticleId, ClcQuantity) as
					( 
						select T3.Id, T2.ProjectId, T1.ArticleId, sum(T1.Quantity)
						from StcTrnVchArticles T1
							join StcTrnVouchers T2 on T2.Id = T1.StcTrnVoucherId
							join Companies T3 on T3.Id = T2.CompanyId and T3.NxtInvDate = T2.Date
						group by T3.Id, T2.ProjectId, T1.ArticleId
					)
					select distinct T1.CompanyId, T1.ProjectId, T6.Name CmpName,
						iif
							(
								T1.ProjectId is not null,
								T3.Name + isnull(', ' + T3.Address, '') + ', ' + isnull(T3.PstCode, '') + isnull(' ' + T4.Name, '') + isnull(', ' + T5.Name, ''),
								iif
								(
									T6.DlvAddress is not null,
									T6.DlvAddress + ', ' + isnull(T6.DlvPstCode, '') + isnull(' ' + T7.Name, '') + isnull(', ' + T8.Name, ''),
									isnull(T6.Address,'') + ', ' + isnull(T6.PstCode, '') + isnull(' ' + T9.Name, '') + isnull(', ' + T10.Name, '')
								)
							) CmpFllAddress
					from Q2 T1
						left join Q3 T2 on T2.CompanyId = T1.CompanyId and isnull(T2.ProjectId, 0) = isnull(T1.ProjectId, 0) and T2.ArticleId = T1.ArticleId
						left join Projects T3 on T3.Id = T1.ProjectId 
						left join Cities T4 on T4.Id = T3.CityId
						left join Countries T5 on T5.Id = T4.CountryId
						join Companies T6 on T6.Id = T1.CompanyId
						left join Cities T7 on T7.Id = T6.DlvCityId
						left join Countries T8 on T8.Id = T7.CountryId
						left join Cities T9 on T9.Id = T6.CityId
						left join Countries T10 on T10.Id = T9.CountryId
					where isnull(T2.ClcQuantity, 0) < T1.OrdQuantity
				";

			// The query yields one distinct row per company and project. isnull(ProjectId, 0) lets
			// a null project match a null project. The address is the project's when a project is
			// set, else the company's delivery address, else its main address.
			companies.cmpList.SetSql(sql);
		}
		/// <summary>
		/// Called from SaveSuccessCallBack through a cast of the hosting activity.
		/// </summary>
		public void Refresh()
		{
			SetData();
		}

		private class Companies : Page
		{
			public CmpList cmpList;

			public Companies() : base(R._Execute) { }

			protected override void CreatePage()
			{
				AddFragment(cmpList = new CmpList());
			}
		}
		private class CmpList : SqlListFragment
		{
			/// <summary>
			/// Reads CmpName and CmpFllAddress, so these column names must match the SQL built in
			/// SetData.
			/// </summary>
			protected override View GetListItemView(int position, View view, ViewGroup parent)
			{
				// A recycled view keeps its layout and only its texts are replaced.
				if (view == null)
				{
					view = Activity.LayoutInflater.Inflate(Resource.Layout.Trd_Actions_CollectInvoiceArticles_Item, null);
				}
				DataRowView row = this[position];
				view.FindViewById<TextView>(Resource.Id.TextViewCmpName).Text = row["CmpName"].ToString();
				view.FindViewById<TextView>(Resource.Id.TextViewCmpAddress).Text = row["CmpFllAddress"].ToString();

				return view;
			}
			protected override void DoItemClick(int position)
			{
				DataRowView row = this[position];

				// The temp tables are created when missing and emptied when they already exist in
				// the session, so repeated taps start empty. The result is whatever
				// #NotCollectedOrderedArticles holds after spCalculateOrderedArticles runs, summed
				// per article.
				List<CollectDocumentExecute.DocumentArticle> items = Tools.GetDataTable
				(
					Tools.Arguments
					(
						@"
						if object_id('tempdb..#OrderedArticles') is null
							create table #OrderedArticles
							(
								ArticleId dtArticleId not null,
								OrderId dtDocumentId not null,
								Quantity dtQuantity not null,
								Product dtBoolean not null
							)
						else
							delete #OrderedArticles

						if object_id('tempdb..#NotCollectedOrderedArticles') is null
							create table #NotCollectedOrderedArticles
							(
								ArticleId dtArticleId not null,
								Quantity dtQuantity not null
							)
						else
							delete #NotCollectedOrderedArticles

						execute spCalculateOrderedArticles {0}, {1}

						select ArticleId, sum(Quantity) Quantity
						from #NotCollectedOrderedArticles
						group by ArticleId
					", Tools.ToSql(Tools.ToInt(row["CompanyId"])), Tools.ToSql(Tools.ToInt(row["ProjectId"]))),
					Settings.Server
				).Rows
				.OfType<DataRow>()
				.Select(x => new CollectDocumentExecute.DocumentArticle(Tools.ToInt(x["ArticleId"]).Value, Tools.ToDecimal(x["Quantity"]).Value, null)).ToList();

				// The save handler runs SqlSave through Tools.RunLongAction and then
				// SaveSuccessCallBack, reading CompanyId and ProjectId from the same row. With
				// nothing outstanding, an exception is thrown instead of opening the screen.
				if (items != null && items.Any())
					ClcArticles.Show(Activity, R._Execute, items, null, () => Tools.RunLongAction(Activity, () => Settings.Server.Execute(SqlSave(Tools.ToInt(row["CompanyId"]).Value, Tools.ToInt(row["ProjectId"]))), SaveSuccessCallBack, null), null);
				else
					throw new Exception("Dokumentas neegzistuoja arba jame nėra prekių.");
			}
			/// <summary>
			/// Empties the local collected-rows table so the next company starts clean, then
			/// re-runs the list query. A company drops out once every article's collected quantity
			/// reaches its remaining ordered quantity.
			/// </summary>
			private void SaveSuccessCallBack()
			{
				Messaging.ShowToast("Sandėlio perkėlimo orderis įrašytas sėkmingai.");
				Settings.Sqlite.DeleteAll<CollectDocumentExecute.Trd_Actions_CollectDocumentArticles_Articles_Row>();
				((Execute)Activity).Refresh();
			}
			/// <summary>
			/// The whole batch is wrapped in try/catch. A raiserror with severity 16 jumps to
			/// spErrHandler, so no voucher procedure runs after a failed check. In the update
			/// branch, existing lines load with all flags 0. Collected quantities are added to
			/// matching articles with Updated = 1, and articles not yet on the voucher are added
			/// with Inserted = 1.
			/// </summary>
			private string SqlSave(int companyId, int? projectId)
			{
				// Checks run against the current login's BarCodes rows. First, a barcode with a
				// non-zero net and no ArtBarCodes match fails. Next, a negative net fails. Last,
				// an article that is not outstanding, or exceeds its outstanding total, fails; for
				// example, 8 collected against 6 fails and 6 passes. Both stores must exist. An
				// uninvoiced voucher at NxtInvDate for the company and project is extended;
				// otherwise a new one is numbered and inserted.
				return Tools.Arguments
				(
					@"
begin try
	declare @CompanyId dtCompanyId = {0}, @ProjectId dtProjectId = {1}

	declare @RspEmployeeId dtEmployeeId, @ErrMessage dtNotes, @SrcStoreId dtStoreId, @DstStoreId dtStoreId, @Date dtDate, @Notes dtNotes, @StcTrnVoucherId dtDocumentId, @No dtDocumentNo, @XFields xml

	if object_id('tempdb..#StcTrnVchArticles') is null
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
	else
		delete #StcTrnVchArticles

	if object_id('tempdb..#OrderedArticles') is null
		create table #OrderedArticles
		(
			ArticleId dtArticleId not null,
			OrderId dtDocumentId not null,
			Quantity dtQuantity not null,
			Product dtBoolean not null
		)
	else
		delete #OrderedArticles

	if object_id('tempdb..#NotCollectedOrderedArticles') is null
		create table #NotCollectedOrderedArticles
		(
			ArticleId dtArticleId not null,
			Quantity dtQuantity not null
		)
	else
		delete #NotCollectedOrderedArticles

	execute spCalculateOrderedArticles @CompanyId, @ProjectId

	execute spGetDflEmployee @RspEmployeeId output

	select @ErrMessage = 'Duomenų bazėje nėra prekės brūkšninio kodo ' + BarCode + '.'
	from BarCodes T
	where UserId = suser_sname()
		and not exists (select * from ArtBarCodes where BarCode = T.BarCode)
	group by BarCode
	having sum(Quantity) <> 0

	if @ErrMessage is not null
		raiserror (@ErrMessage, 16, 1)

	select @ErrMessage = 'Prekės, kurios brūkšninis kodas ' + BarCode + ', surinktas kiekis yra neigiamas.'
	from BarCodes
	where UserId = suser_sname()
	group by BarCode
	having sum(Quantity) < 0

	if @ErrMessage is not null
		raiserror (@ErrMessage, 16, 1)

	; with Q1 (BarCode, Quantity) as
	(
		select BarCode, sum(Quantity)
		from BarCodes
		where UserId = suser_sname()
		group by BarCode
		having sum(Quantity) > 0
	),
	Q2 (ArticleId, Quantity) as
	(
		select T2.ArticleId, sum(T1.Quantity)
		from Q1 T1
			join ArtBarCodes T2 on T2.BarCode = T1.BarCode
			join Articles T3 on T3.Id = T2.ArticleId
		group by T2.ArticleId
	)			
	select @ErrMessage = 'Surinktos prekės arba jų kiekiai neatitinka užsakymų prekių.'
	from Q2 T1
	where not exists (select * from #NotCollectedOrderedArticles where ArticleId = T1.ArticleId)
		or exists (select ArticleId from #NotCollectedOrderedArticles where ArticleId = T1.ArticleId group by ArticleId having sum(Quantity) < T1.Quantity)
		
	if @ErrMessage is not null
		raiserror (@ErrMessage, 16, 1)

	select @SrcStoreId = Id
	from Stores
	where FllCode = 'GATAVA'

	if @SrcStoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""GATAVA"".', 16, 1)

	select @DstStoreId = Id
	from Stores
	where FllCode = 'GATAVA.S'

	if @DstStoreId is null
		raiserror ('Duomenų bazėje nėra sandėlio pilno kodo ""GATAVA.S"".', 16, 1)

	select @Date = NxtInvDate
	from Companies
	where Id = @CompanyId	

	select @StcTrnVoucherId = Id, @Notes = Notes
	from StcTrnVouchers
	where Date = @Date
		and CompanyId = @CompanyId
		and isnull(ProjectId, 0) = isnull(@ProjectId, 0)
		and InvoiceId is null

	if @StcTrnVoucherId is null
	begin
		; with Q1 (BarCode, Quantity) as
		(
			select BarCode, sum(Quantity)
			from BarCodes
			where UserId = suser_sname()
			group by BarCode
			having sum(Quantity) > 0
		)
		insert into #StcTrnVchArticles
			(
				ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice, DstUntPrice, DstDiscount, DstVatTariff, DstExtPrice, _ArticleId, _SrcStoreId,
				_DstStoreId, Inserted, Updated, Deleted
			)
		select T2.ArticleId, @SrcStoreId, @DstStoreId, sum(T1.Quantity), null, null, null, null, null, null, null, null, T2.ArticleId, @SrcStoreId, @DstStoreId, 1, 0, 0
		from Q1 T1
			join ArtBarCodes T2 on T2.BarCode = T1.BarCode
			join Articles T3 on T3.Id = T2.ArticleId
		group by T2.ArticleId

		execute spNewStcTrnVoucherNo 0, @No output

		select @XFields = dbo.ModifyXFields(dbo.ModifyXFields(@XFields, 'CompanyId', @CompanyId), 'ProjectId', @ProjectId)

		execute spStcTrnVouchersIns @Date, @No, @Notes, @RspEmployeeId, @XFields
	end
	else
	begin
		insert into #StcTrnVchArticles
		(
			ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice, DstUntPrice, DstDiscount, DstVatTariff, DstExtPrice, _ArticleId, _SrcStoreId, _DstStoreId, Inserted,
			Updated, Deleted
		)
		select ArticleId, SrcStoreId, DstStoreId, Quantity, null, null, null, null, null, null, null, null, ArticleId, SrcStoreId, DstStoreId, 0, 0, 0
		from StcTrnVchArticles
		where StcTrnVoucherId = @StcTrnVoucherId

		; with Q1 (BarCode, Quantity) as
		(
			select BarCode, sum(Quantity)
			from BarCodes
			where UserId = suser_sname()
			group by BarCode
			having sum(Quantity) > 0
		),
		Q2 (ArticleId, Quantity) as
		(
			select T2.ArticleId, sum(T1.Quantity)
			from Q1 T1
				join ArtBarCodes T2 on T2.BarCode = T1.BarCode
				join Articles T3 on T3.Id = T2.ArticleId
			group by T2.ArticleId
		)
		update T2
		set T2.Quantity = T2.Quantity + T1.Quantity, Updated = 1
		from Q2 T1
			join #StcTrnVchArticles T2 on T2.ArticleId = T1.ArticleId
		where T2._ArticleId = T1.ArticleId
		
		; with Q1 (BarCode, Quantity) as
		(
			select BarCode, sum(Quantity)
			from BarCodes
			where UserId = suser_sname()
			group by BarCode
			having sum(Quantity) > 0
		),
		Q2 (ArticleId, Quantity) as
		(
			select T2.ArticleId, sum(T1.Quantity)
			from Q1 T1
				join ArtBarCodes T2 on T2.BarCode = T1.BarCode
				join Articles T3 on T3.Id = T2.ArticleId
			group by T2.ArticleId
		)
		insert into #StcTrnVchArticles
		(
			ArticleId, SrcStoreId, DstStoreId, Quantity, SrcUntPrice, SrcDiscount, SrcVatTariff, SrcExtPrice, DstUntPrice, DstDiscount, DstVatTariff, DstExtPrice, _ArticleId, _SrcStoreId, _DstStoreId, Inserted,
			Updated, Deleted
		)
		select T1.ArticleId, @SrcStoreId, @DstStoreId, T1.Quantity, null, null, null, null, null, null, null, null, T1.ArticleId, @SrcStoreId, @DstStoreId, 1, 0, 0
		from Q2 T1
		where not exists (select * from StcTrnVchArticles where StcTrnVoucherId = @StcTrnVoucherId and ArticleId = T1.ArticleId)

		select @No = No, @Notes = Notes, @RspEmployeeId = RspEmployeeId, @XFields = XFields
		from StcTrnVouchers
		where Id = @StcTrnVoucherId

		execute spStcTrnVouchersUpd @Date, @StcTrnVoucherId, @No, @Notes, @RspEmployeeId, @XFields
	end
end try
begin catch
	execute spErrHandler
end catch
				",
					Tools.ToSql(companyId),
					Tools.ToSql(projectId)
				);
			}
		}

		/// <summary>
		/// Reuses the shared document-collecting activity, changing how a barcode becomes a local
		/// row and how the screen opens.
		/// </summary>
		[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
		private class ClcArticles : CollectDocumentExecute, ISave
		{
			/// <summary>
			/// Hides the base field of the same name; Show assigns this one.
			/// </summary>
			protected static new Action<ClcArticles> _validateHandler;

			/// <summary>
			/// Adds one barcode's quantity to the local SQLite table of collected rows and scrolls
			/// the list to it. Any failure is shown as an error instead of propagating.
			/// </summary>
			protected override void InsertArticle(string barCode, decimal quantity)
			{
				int def = 1;
				try
				{
					// isnull gives 1 when the article has no pack quantity; a null result falls
					// back to def below.
					decimal? packQuantity = Tools.ToDecimal
					(
						Tools.GetDataCell
						(
							Tools.Arguments
							(
								@"
									select isnull(T2.PckQuantity, 1)
									from ArtBarCodes T1
										join Articles T2 on T2.Id = T1.ArticleId
									where T1.BarCode = {0}
								",
								Tools.ToSql(barCode)
							),
							Settings.Server
						)
					);

					if (packQuantity == null)
						packQuantity = def;

					// Example: Sign 1, quantity 2 and pack 6 give 12; Sign -1 gives -12, which
					// subtracts.
					lastQuantity = (decimal)Sign * quantity * packQuantity.Value;

					// Rows are keyed by barcode, so two barcodes of one article make two rows.
					var prevRow = Settings.Sqlite.Table<Trd_Actions_CollectDocumentArticles_Articles_Row>().AsEnumerable().Where(x => x.BarCode == barCode).FirstOrDefault();
					if (prevRow != null)
					{
						prevRow.ClcQuantity += lastQuantity;
						lastRow = prevRow;
						// A row netting to zero with no document quantity is deleted rather than
						// kept.
						if (lastRow.ClcQuantity == 0 && lastRow.DcmQuantity == 0)
							Settings.Sqlite.Delete(lastRow);
						else
							Settings.Sqlite.Update(lastRow);
					}
					else
					{
						// Only a barcode without a local row costs a second server lookup, for the
						// full name.
						string fllName = Tools.ToStr
						(
							Tools.GetDataCell
							(
								Tools.Arguments
								(
									@"
									select T2.FllName
									from ArtBarCodes T1
										join Articles T2 on T2.Id = T1.ArticleId
									where T1.BarCode = {0}
								",
									Tools.ToSql(barCode)
								),
								Settings.Server
							)
						);

						// New rows start with DcmQuantity 0 and keep the pack quantity found
						// above.
						lastRow = new Trd_Actions_CollectDocumentArticles_Articles_Row()
						{
							BarCode = barCode,
							FllName = fllName,
							ClcQuantity = lastQuantity,
							DcmQuantity = 0,
							DcmPckQuantity = packQuantity.Value
						};

						Settings.Sqlite.Insert(lastRow);
					}

					// Reloads the article list and scrolls to the first row with this barcode;
					// nothing scrolls if none matches.
					var _general = general.articles;
					_general.Refresh(false);
					for (int i = 0; i < _general.Count; ++i)
						if (_general[i].BarCode == barCode)
						{
							_general.ScrollToPosition(i);
							break;
						}
				}
				catch (Exception _ex)
				{
					Messaging.ShowError(_ex);
				}
			}
			/// <summary>
			/// Rejects a null context, an empty title and a null or empty list, then stores the
			/// arguments in static fields and starts ClcArticles with a plain Intent. Because the
			/// fields are static, a later Show overwrites them.
			/// </summary>
			public new static void Show(Context context, string title, List<DocumentArticle> items, Action<ClcArticles> validateHandler, Action saveHandler, Action cancelHandler)
			{
				if (context == null)
					throw new ArgumentNullException(nameof(context));
				if (!Tools.HasValue(title))
					throw new ArgumentNullException(nameof(title));
				if (items == null || !items.Any())
					throw new ArgumentNullException(nameof(items));

				_title = title;
				_items = items;
				_validateHandler = validateHandler;
				_saveHandler = saveHandler;
				_cancelHandler = cancelHandler;
				context.StartActivity(new Intent(context, typeof(ClcArticles)));
			}
		}
	}
}
