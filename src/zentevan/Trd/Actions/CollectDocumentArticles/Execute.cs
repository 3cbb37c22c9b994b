/*
 * Runs an Android activity that builds on the base screen for collecting a document's articles,
 * adds a page of file attachments, and marks the document as collected on the server. Show
 * validates its arguments and stores them in static fields, then starts the activity. Save allows
 * the update only when every article's collected quantity equals its document quantity, and then
 * runs one SQL batch. The attachments page works out the document's table and database id. It
 * lists the stored files, lets the user take a photo or pick images, asks for a name, uploads each
 * file and reloads the list. Tapping a row downloads the file and opens it in a viewer.
 */
using Android.Content.PM;
using AndroidX.Activity.Result.Contract;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Nfc;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.IO;
using Optimum;
using Optimum.Library;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Parameters = System.Collections.Generic.Dictionary<string, string>;
using Attachment = Optimum.Library.Attachment;

namespace zentevan.Trd.Actions.CollectDocumentArticles
{
	[Android.App.Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Execute : Optimum.Trd.Actions.CollectDocumentArticles.Execute
    {
		/// <summary>
		/// Set by Show before the activity starts, because Android creates the activity instance
		/// itself and cannot pass it constructor arguments.
		/// </summary>
		protected static Action<Execute> _validateHandler;

		/// <summary>
		/// Sukuria puslapius.
		/// </summary>
		/// <returns></returns>
		protected override List<Page> CreatePages()
		{
			List<Page> pages = base.CreatePages();

			// The attachments page is added after the base pages, so it is the last page.
			pages.Add(new AttachmentsPage(this));

			return pages;
		}

		/// <summary>
		/// Įrašo.
		/// </summary>
		public override void Save()
		{
			Optimum.Trd.Actions.CollectDocumentArticles.Execute.Articles articles = general.articles;
			bool validated = true;

			// The loop stops at the first mismatch. For example, an article with ClcQuantity 3 and
			// DcmQuantity 5 fails, so nothing is sent to the server.
			for (int i = 0; i < articles.Count; i++)
			{
				if (articles[i].ClcQuantity != articles[i].DcmQuantity)
				{
					validated = false;
					break;
				}
			}

			if (!validated)
				throw new Exception(R.xCollected_articles_or_quantity_do_not_match_document);

			// The document type code picks the branch in the SQL batch: 1 updates an invoice, 8
			// updates a StcTrnVouchers row, and any other code raises the type error.
			Tools.Execute(SqlUpdateCollected(documentType.Value, documentNo), Settings.Server);

			// ProcessLongSaveSuccess is passed to the information message as its callback.
			Messaging.ShowInformation(R.mDocument_is_marked_as_collected, this, ProcessLongSaveSuccess);
		}

		/// <summary>
		/// Parodo formą.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="title"></param>
		/// <param name="documentType"></param>
		/// <param name="documentNo"></param>
		public static void Show(Context context, string title, int? documentType, string documentNo, List<DocumentArticle> items, Action<Execute> validateHandler, Action saveHandler, Action cancelHandler)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			if (!Tools.HasValue(title))
				throw new ArgumentNullException("title");

			// An empty list is rejected with the same exception as a null list. documentType and
			// documentNo are not checked.
			if (items == null || !items.Any())
				throw new ArgumentNullException("items");

			// These are static, so a later call to Show overwrites the values for any instance
			// that reads them afterwards.
			_title = title;
			_documentType = documentType;
			_documentNo = documentNo;
			_items = items;
			_validateHandler = validateHandler;
			_saveHandler = saveHandler;
			_cancelHandler = cancelHandler;
			context.StartActivity(new Intent(context, typeof(Execute)));
		}

        #region Private

        /// <summary>
        /// Builds the batch text; Tools.Arguments fills {0} to {7} with SQL literals made by
        /// Tools.ToSql, and {7} is the numeric code of the Collected status.
        /// </summary>
        private string SqlUpdateCollected(int documentType, string scnDocumentNo)
		{
			// For an invoice the batch creates or empties the temp tables. It copies the invoice's
			// current lines, payments and interests into them unchanged, with all three flags set
			// to 0 and isnull(...,0) filling the not-null key columns. A missing document or one
			// already at status {7} raises an error. Notes get a fixed text and the server time in
			// style 120 (yyyy-mm-dd hh:mi:ss). A line break is added first only if notes already
			// exist, because null plus text yields null. Both procedure calls run inside one
			// transaction. Any error goes to spErrHandler.
			return Tools.Arguments(@"
begin try
	declare @ScnTrnTypeId tinyint = {0}, @DocumentNo dtDocumentNo = {1}

	declare @Date dtDate, @DocumentId dtDocumentId, @No dtDocumentNo, @CstCompanyId dtCompanyId, @DlvConditionId dtDlvConditionId, @TrpTypeId dtTrpTypeId, @Reference dtSmlNotes, @Notes dtNotes,
		@RspEmployeeId dtEmployeeId, @XFields xml, @ClcStatus dtClcStatus

	if @ScnTrnTypeId = 1
	begin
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

		select @Date = Date, @DocumentId = Id, @No = No, @CstCompanyId = CstCompanyId, @DlvConditionId = DlvConditionId, @TrpTypeId = TrpTypeId, @Reference = Reference, @Notes = Notes,
			@RspEmployeeId = RspEmployeeId, @XFields = XFields, @ClcStatus = ClcStatus
		from Invoices
		where No = @DocumentNo

		if @DocumentId is null
			raiserror ({2}, 16, 1)

		if @ClcStatus = {7}
			raiserror ({3}, 16, 1)

		insert into #InvArticles (ArticleId, StoreId, OrderId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, Notes, _ArticleId, _StoreId, _OrderId, Inserted, Updated, Deleted)
		select ArticleId, StoreId, OrderId, Quantity, UntPrice, Discount, VatTariff, ExtPrice, Notes, ArticleId, isnull(StoreId, 0), isnull(OrderId, 0), 0, 0, 0
		from InvArticles
		where InvoiceId = @DocumentId

		insert into #InvPayments (Date, Amount, _Date, Inserted, Updated, Deleted)
		select Date, Amount, Date, 0, 0, 0
		from InvPayments
		where InvoiceId = @DocumentId

		insert into #InvInterests (EmployeeId, DepartmentId, ProjectId, Amount, _EmployeeId, _DepartmentId, _ProjectId, Inserted, Updated, Deleted)
		select EmployeeId, DepartmentId, ProjectId, Amount, isnull(EmployeeId, 0), isnull(DepartmentId, 0), isnull(ProjectId, 0), 0, 0, 0
		from InvInterests
		where InvoiceId = @DocumentId

		select @Notes = isnull(@Notes + char(13) + char(10), '') + 'Surinkta su skaneriu. ' + convert(varchar, getdate(), 120)

		begin transaction

		execute spInvoicesUpd @Date, @DocumentId, @No, @CstCompanyId, @DlvConditionId, @TrpTypeId, @Reference, @Notes, @RspEmployeeId, @XFields

		execute spUpdInvClcStatus @DocumentId, {7}

		commit transaction
	end
	else if @ScnTrnTypeId = 8
	begin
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

		select @Date = Date, @DocumentId = Id, @No = No, @Notes = Notes, @RspEmployeeId = RspEmployeeId, @XFields = XFields, @ClcStatus = ClcStatus
		from StcTrnVouchers
		where No = @DocumentNo

		if @DocumentId is null
			raiserror ({4}, 16, 1)

		if @ClcStatus = {7}
			raiserror ({5}, 16, 1)

		select @Notes = isnull(@Notes + char(13) + char(10), '') + 'Surinkta su skaneriu. ' + convert(varchar, getdate(), 120)

		begin transaction

		execute spStcTrnVouchersUpd @Date, @DocumentId, @No, @Notes, @RspEmployeeId, @XFields

		execute spUpdStcTrnVchClcStatus @DocumentId, {7}

		commit transaction
	end
	else
		raiserror ({6}, 16, 1)
end try
begin catch
	execute spErrHandler
end catch
					"
			, Tools.ToSql(documentType)
			, Tools.ToSql(scnDocumentNo)
			, Tools.ToSql(R.xScanned_invoice_no_does_not_exist)
			, Tools.ToSql(R.xScanned_invoice_is_collected)
			, Tools.ToSql(R.xScanned_stock_receipt_voucher_no_does_not_exist)
			, Tools.ToSql(R.xScanned_stock_receipt_voucher_is_collected)
			, Tools.ToSql(R.xSelected_document_is_not_invoice_and_not_stock_receipt_voucher)
			, Tools.ToSql(Tools.ToInt(Optimum.Trd.ClcStatus.Option.Collected)));
		}

		#endregion

		/// <summary>
		/// Priedų puslapis.
		/// </summary>
		class AttachmentsPage : Page
		{
			/// <summary>
			/// Owning activity; its documentType and documentNo select the table and record.
			/// </summary>
			private Execute execute;
			private MySqlListFragment list = new MySqlListFragment();
			private AndroidX.Activity.Result.ActivityResultLauncher addPhotoResultLauncher;
			private AndroidX.Activity.Result.ActivityResultLauncher addAttachmentResultLauncher;
			/// <summary>
			/// Starts true, so the first showing of the page loads the list.
			/// </summary>
			private bool dirty;
			/// <summary>
			/// Assigned only in CreateActions. SetData reads it, so CreateActions must have run
			/// before SetData can set the list SQL.
			/// </summary>
			private string objectId;
			/// <summary>
			/// Database id of the document. It is fetched once and is then the cue that the list
			/// SQL has been set.
			/// </summary>
			private string sqlId;
			/// <summary>
			/// Set by AddPhoto and read back by the camera result callback, because the camera
			/// returns no file name.
			/// </summary>
			private Java.IO.File pictureFile;

			/// <summary>
			/// Konstruktorius.
			/// </summary>
			/// <param name="execute"></param>
			public AttachmentsPage(Execute execute) : base(R._Attachments)
			{
				// The launchers are registered at construction, since AndroidX result launchers
				// have to be registered before their owner is started.
				addPhotoResultLauncher = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(result =>
				{
					try
					{
						// Only an OK result leads to the naming dialog. A cancelled capture leaves
						// the planned file unused.
						if (result.ResultCode == Tools.ToInt(Android.App.Result.Ok))
							ShowPhotoNameDialog(pictureFile.Name);
					}
					catch (Exception ex)
					{
						Messaging.ShowError(ex);
					}
				}));
				addAttachmentResultLauncher = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback(result =>
				{
					try
					{
						if (result.ResultCode == Tools.ToInt(Android.App.Result.Ok))
						{
							List<string> pictures = new List<string>();
							Android.Content.Intent results = result.Data;

							// A multiple selection comes back as ClipData. A single pick comes
							// back only as the intent's Data URI.
							if (results.ClipData != null)
							{
								for (int i = 0; i < results.ClipData.ItemCount; i++)
									pictures.Add(GetPathFromUri(results.ClipData.GetItemAt(i).Uri));
							}
							else
								pictures.Add(GetPathFromUri(results.Data));

							// Each picked file is converted to a path first, so one missing file
							// fails the whole batch before any dialog opens.
							RenameAttachments(pictures);
						}

					}
					catch (Exception ex)
					{
						Messaging.ShowError(ex);
					}
				}));

				this.execute = execute;
				dirty = true;
			}

			/// <summary>
			/// Tvarko.
			/// </summary>
			public override void OnResume()
			{
				try
				{
					base.OnResume();

					// The list is reloaded on resume only when PageId is 1 and the data is marked
					// dirty.
					if (PageId == 1)
					{
						if (dirty)
						{
							SetData();
							dirty = false;
						}
					}
				}
				catch (Exception ex)
				{
					Messaging.ShowError(ex);
				}
			}

			/// <summary>
			/// Tvarko.
			/// </summary>
			public override void OnPageSelected()
			{
				base.OnPageSelected();

				if (dirty)
				{
					SetData();
					dirty = false;
				}
			}

			/// <summary>
			/// Sukuria puslapį.
			/// </summary>
			protected override void CreatePage()
			{
				AddFragment(list);
			}

			/// <summary>
			/// Nustato įrašus.
			/// </summary>
			protected void SetData()
			{
				// The id lookup and the SetSql call happen once. Later calls only refresh the
				// existing query.
				if (!Tools.HasValue(sqlId))
				{
					DataRow dr;
					string query;

					// This mapping must match CreateActions. Any type not listed falls through to
					// StcTrnVouchers.
					if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.Order))
						query = Tools.Arguments("select Id from Orders where No = {0}", Tools.ToSql(execute.documentNo));
					else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.Invoice))
						query = Tools.Arguments("select Id from Invoices where No = {0}", Tools.ToSql(execute.documentNo));
					else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.Returning))
						query = Tools.Arguments("select Id from Returnings where No = {0}", Tools.ToSql(execute.documentNo));
					else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.PurchaseOrder))
						query = Tools.Arguments("select Id from PrcOrders where No = {0}", Tools.ToSql(execute.documentNo));
					else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.PurchaseInvoice))
						query = Tools.Arguments("select Id from PrcInvoices where No = {0}", Tools.ToSql(execute.documentNo));
					else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.PurchaseReturning))
						query = Tools.Arguments("select Id from PrcReturnings where No = {0}", Tools.ToSql(execute.documentNo));
					else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.StockReceiptVoucher))
						query = Tools.Arguments("select Id from StcRcpVouchers where No = {0}", Tools.ToSql(execute.documentNo));
					else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.StockExpenditureVoucher))
						query = Tools.Arguments("select Id from StcExpVouchers where No = {0}", Tools.ToSql(execute.documentNo));
					else
						query = Tools.Arguments("select Id from StcTrnVouchers where No = {0}", Tools.ToSql(execute.documentNo));

					dr = Tools.GetDataRow(query, Settings.Server);
					sqlId = dr[0].ToString();

					// Without view permission for this object the list gets no SQL, but Refresh
					// still runs.
					if (Settings.UsrObjects.Any(x => x.ObjectId == objectId && x.VwAttachments))
						list.SetSql(SqlAttachments(objectId, sqlId));
				}

				list.Refresh();
			}

			/// <summary>
			/// Sukuria veiksmus.
			/// </summary>
			/// <returns></returns>
			public override List<XAction> CreateActions()
			{
				List<XAction> actions = base.CreateActions();

				// Any document type not listed falls through to StcTrnVouchers, the same as in
				// SetData.
				if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.Order))
					objectId = "Orders";
				else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.Invoice))
					objectId = "Invoices";
				else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.Returning))
					objectId = "Returnings";
				else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.PurchaseOrder))
					objectId = "PrcOrders";
				else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.PurchaseInvoice))
					objectId = "PrcInvoices";
				else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.PurchaseReturning))
					objectId = "PrcReturnings";
				else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.StockReceiptVoucher))
					objectId = "StcRcpVouchers";
				else if (execute.documentType == Tools.ToInt(Optimum.Trd.DocumentType.Option.StockExpenditureVoucher))
					objectId = "StcExpVouchers";
				else
					objectId = "StcTrnVouchers";

				// Both add actions appear only with insert permission on this object.
				if (Settings.UsrObjects.Any(x => x.ObjectId == objectId && x.InsAttachments))
				{
					actions.Add(new XAction(Texts.insertNew, Resource.Drawable.photo_icon, AddPhoto, true));
					actions.Add(new XAction(Texts.insertNew, Resource.Drawable.attachment_icon, AddAttachment, true));
				}

				return actions;
			}

			/// <summary>
			/// Grąžina SQL.
			/// </summary>
			/// <returns></returns>
			public static string SqlAttachments(string objectId, string recordId)
			{
				// "[X]" stands in for the file name in the URL. The query swaps it for each
				// lowercased name.
				string url = Settings.DbaSettings.GetFileUrl(Settings.Server.DatabaseName, "Trd", objectId, recordId, "[X]");

				// Q1 groups the insert log rows (Action 0) of each file under this record, taking
				// the latest time and the count. Q2 joins back to find the user at that latest
				// time. cDtTime returns the yellow background color when a file was inserted more
				// than once. For example, three log rows for Trd/Invoices/42/a.jpg give InsCount
				// 3, so that row is highlighted. Files with no log row keep null time and user
				// because of the left join.
				return Tools.Arguments(@"
				with Q1 (RecordId, MaxDtTime, InsCount) as
				(
					select RecordId, max(DtTime), count(*)
					from ActLog
					where ObjectId = 'Attachments'
						and Action = 0
						and RecordId like 'Trd/' + {0} + '/' + {1} + '/%'
					group by RecordId
				),
				Q2 (RecordId, DtTime, UserId, InsCount) as
				(
					select T1.RecordId, max(T1.DtTime), max(T1.UserId), max(Q1.InsCount)
					from ActLog T1
						join Q1 on Q1.RecordId = T1.RecordId and Q1.MaxDtTime = T1.DtTime
					where T1.ObjectId = 'Attachments'
						and T1.Action = 0
					group by T1.RecordId -- šis grupavimas reikalingas, nes tą pačią min. gali būti keli įrašai, o DtTime tikslumas yra viena minutė
				)
				select T1.ModuleId, T1.ObjectId, T1.RecordId, T1.Name, T1.SizeKb, replace({2}, {3}, lower(T1.Name)) Url, T2.DtTime, T2.UserId,
					T1.ModuleId + '/' + T1.ObjectId + '/' + T1.RecordId + '/' + T1.Name AttachmentId,
					case
						when T2.InsCount > 1 then {4}
						else null
					end cDtTime
				from Attachments T1
					left join Q2 T2 on T2.RecordId = T1.ModuleId + '/' + T1.ObjectId + '/' + T1.RecordId + '/' + T1.Name
				where T1.ObjectId = {0}
					and T1.RecordId = {1}
				order by T1.Name
				", Tools.ToSql(objectId)
				 , Tools.ToSql(recordId)
				 , Tools.ToSql(url)
				 , Tools.ToSql("[X]")
				 , Tools.ToSql(Colors.YellowBackground));
			}

			#region Private

			private void AddPhoto()
			{
				Java.IO.File path = Settings.TemporaryFolder;
				// The name is precise to the second, so two photos taken in the same second get
				// the same name.
				string pictureName = Tools.Arguments("IMG_{0:yyyyMMdd_HHmmss}.jpg", DateTime.Now);
				pictureFile = new Java.IO.File(path, pictureName);
				Intent takePictureIntent = new Intent(Android.Provider.MediaStore.ActionImageCapture);

				if(Settings.AndroidVersion >= BuildVersionCodes.N)
					takePictureIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Settings.FileProviderAuthority, pictureFile));
				else
					takePictureIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, Android.Net.Uri.FromFile(pictureFile));

				addPhotoResultLauncher.Launch(takePictureIntent);
			}
			private void AddAttachment()
			{
				Intent intent = new Intent(Intent.ActionGetContent);
				intent.SetType("image/*");

				// Multiple selection is requested only where the platform supports the extra, API
				// 18 and up.
				if(Settings.AndroidVersion >= BuildVersionCodes.JellyBeanMr2)
					intent.PutExtra(Intent.ExtraAllowMultiple, true);

				addAttachmentResultLauncher.Launch(intent);
			}
			private string GetPathFromUri(Android.Net.Uri uri)
			{
				string picturePath = Optimum.Library.ImageEditor.GetPathFromUri(Activity, uri);

				// Throws when the URI resolves to no existing local file.
				if (!System.IO.File.Exists(picturePath))
					throw new Exception(R.xFile_could_not_be_found);

				return picturePath;
			}
			/// <summary>
			/// Each dialog is awaited in turn, so the naming dialogs appear one after another and
			/// not all at once.
			/// </summary>
			private async void RenameAttachments(List<string> l)
			{
				foreach (string pictureName in l)
					await ShowAttachmentNameDialog(pictureName);
			}
			private void ShowPhotoNameDialog(string pictureName)
			{
				// The default name is the text before the first dot. For example, photo.jpg gives
				// photo, and index 1 of the split gives the extension jpg.
				Optimum.Notes.Editor name = new Optimum.Notes.Editor(Texts.name)
				{
					Optional = true,
					Multiline = false,
					Value = pictureName.Split('.')[0]
				};

				EntryDialog.Show(Activity, R.saveAttachment, Resource.Drawable.CloudUpload, new List<Optimum.Library.Entry>()
				{
					new Optimum.Library.Entry(name)
				}, Texts.save, () => 
				{
					try
					{
						if (name.HasValue)
						{
							Attachment attachment = new Attachment("Trd", objectId, sqlId, name.Value + "." + pictureName.Split('.')[1]);

							Tools.RunLongAction(Activity, delegate ()
							{
								attachment.Upload(new System.IO.FileInfo(pictureFile.AbsolutePath));
							}, delegate ()
							{
								SetData();
							});
						}
						else
						{
							// An empty name shows a toast and reopens the same dialog, so the user
							// can only leave by giving a name.
							Messaging.ShowToast(R.xName_is_not_specified);
							ShowPhotoNameDialog(pictureName);
						}
					}
					catch (Exception ex)
					{
						Messaging.ShowError(ex);
					}
				});
			}
			private Task ShowAttachmentNameDialog(string pictureName)
			{
				// Lets RenameAttachments wait until this file has a name. The result is set once
				// the upload is started, not when it finishes.
				var tcs = new TaskCompletionSource<bool>();

				// Only the last path segment is used. For example, /storage/pics/cat.png gives the
				// default name cat and the extension png.
				Optimum.Notes.Editor name = new Optimum.Notes.Editor(Texts.name)
				{
					Optional = true,
					Multiline = false,
					Value = pictureName.Split('/').Last().Split('.')[0]
				};

				EntryDialog.Show(Activity, R.saveAttachment, Resource.Drawable.CloudUpload, new List<Optimum.Library.Entry>()
				{
					new Optimum.Library.Entry(name)
				}, Texts.save, () =>
				{
					try
					{
						if (name.HasValue)
						{
							Attachment attachment = new Attachment("Trd", objectId, sqlId, name.Value + "." + pictureName.Split('/').Last().Split('.')[1]);

							Tools.RunLongAction(Activity, delegate ()
							{
								attachment.Upload(new System.IO.FileInfo(pictureName));
							}, delegate ()
							{
								SetData();
							});

							tcs.SetResult(true);
						}
						else
						{
							Messaging.ShowToast(R.xName_is_not_specified);
							// The reopened dialog's task is chained into this one, so the caller
							// keeps waiting until a name is given.
							ShowAttachmentNameDialog(pictureName).ContinueWith(t => tcs.TrySetResult(true));
						}
					}
					catch (Exception ex)
					{
						Messaging.ShowError(ex);
					}
				});

				return tcs.Task;
			}

			#endregion

			/// <summary>
			/// Užklausų sąrašas.
			/// </summary>
			class MySqlListFragment : SqlListFragment
			{
				/// <summary>
				/// Sukuria eilutės elementą.
				/// </summary>
				/// <param name="position"></param>
				/// <param name="view"></param>
				/// <param name="parent"></param>
				/// <returns></returns>
				protected override View GetListItemView(int position, View view, ViewGroup parent)
				{
					// A recycled row view is reused. A new one is inflated only when none is
					// passed in.
					if (view == null)
						view = Activity.LayoutInflater.Inflate(Resource.Layout.attachments_list_fragment, null);

					DataRowView dr = this[position];
					view.FindViewById<TextView>(Resource.Id.name).Text = Tools.ToStr(dr["Name"]);
					// The size is shown as the number followed by the kb label in brackets.
					view.FindViewById<TextView>(Resource.Id.sizeKb).Text = Tools.Arguments("{0} ({1})", dr["SizeKb"], R.kb);
					// DtTime comes from a left join and can be null for files with no log entry,
					// and the date and time are then left blank.
					view.FindViewById<TextView>(Resource.Id.date).Text = Tools.ToDateTime(dr["DtTime"])?.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern);
					// The time uses the short time pattern of the current UI culture.
					view.FindViewById<TextView>(Resource.Id.time).Text = Tools.ToDateTime(dr["DtTime"])?.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern);
					view.FindViewById<TextView>(Resource.Id.userId).Text = Tools.ToStr(dr["UserId"]);

					return view;
				}

				/// <summary>
				/// Atidaro.
				/// </summary>
				/// <param name="position"></param>
				protected override void DoItemClick(int position)
				{
					string moduleId = Tools.ToStr(this[position]["ModuleId"]);
					string objectId = Tools.ToStr(this[position]["ObjectId"]);
					string recordId = Tools.ToStr(this[position]["RecordId"]);
					string name = Tools.ToStr(this[position]["Name"]);
					Attachment attachment = new Attachment(moduleId, objectId, recordId, name);
					// The download goes to a new temporary file named after the attachment, and is
					// then opened by another app.
					Java.IO.File tempFile = Settings.GetNewTemporaryFile(name);

					Tools.RunLongAction(Activity, delegate ()
					{
						attachment.Download(new System.IO.FileInfo(tempFile.AbsolutePath));
					}, delegate ()
					{
						Intent fileIntent = new Intent(Intent.ActionView);
						fileIntent.SetFlags(ActivityFlags.ClearTop);
						// Lets the viewer app read the content URI used from Android N onward.
						fileIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

						Android.Net.Uri file;

						if(Settings.AndroidVersion >= BuildVersionCodes.N)
							file = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Settings.FileProviderAuthority, tempFile);
						else
							file = Android.Net.Uri.FromFile(tempFile);

						if (name.ToLower().Contains(".doc") || name.ToLower().Contains(".docx"))
							fileIntent.SetDataAndType(file, "application/msword");
						else if (name.ToLower().Contains(".xls") || name.ToLower().Contains(".xlsx"))
							fileIntent.SetDataAndType(file, "application/vnd.ms-excel");
						else if (name.ToLower().Contains(".ppt") || name.ToLower().Contains(".pptx"))
							fileIntent.SetDataAndType(file, "application/vnd.ms-powerpoint");
						else if (name.ToLower().Contains(".pdf"))
							fileIntent.SetDataAndType(file, "application/pdf");
						else if (name.ToLower().Contains(".txt"))
							fileIntent.SetDataAndType(file, "text/plain");
						else if (name.ToLower().Contains(".jpg") || name.ToLower().Contains(".jpeg") || name.ToLower().Contains(".png") || name.ToLower().Contains(".gif") || name.ToLower().Contains(".tiff"))
							fileIntent.SetDataAndType(file, "image/*");
						else if (name.ToLower().Contains(".rtf"))
							fileIntent.SetDataAndType(file, "application/rtf");
						else
							fileIntent.SetDataAndType(file, "*/*");

						StartActivity(fileIntent);
					});
				}
			}
		}
	}
}
