/*
 * Screen for the end-job task of a service process. The technician records the work description,
 * defect photos, receiver name, phone and signature, keeps a list of used materials, and sees
 * earlier services on the same project. SetData loads the service row from the server and copies
 * its material rows into a local SQLite table, which the Articles page and its ArticlesEdit
 * activity then edit. On save, ValidateSave prepares the photo and signature uploads. SqlSave
 * turns the local rows into inserts for a temporary table that the stored procedure reads in one
 * transaction, and ProcessSave then uploads the files.
 */
using Android.App;
using Android.Content.PM;
using Android.Text;
using Android.Widget;
using Optimum;
using Optimum.Library;
using Optimum.Wrk.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using static Optimum.Library.Tools;

namespace daltanix.Trd.Processes.Service.EndJob
{
	using Org;
	using Wrk;
	using Trd;

	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Execute : Optimum.Wrk.Tasks.Execute
	{
		public Optimum.Trd.CompanyId.Reader companyId = new Optimum.Trd.CompanyId.Reader("Klientas");
		/// <summary>
		/// A field initializer cannot reference the pstCode and cityId instance fields, so this
		/// reader is built in SetData.
		/// </summary>
		public daltanix.Org.Address.Reader address;
		public Optimum.Org.ProjectId.Reader projectId = new Optimum.Org.ProjectId.Reader("Projektas");
		public Optimum.Org.PstCode.Reader pstCode = new Optimum.Org.PstCode.Reader("Pašto indeksas");
		public Optimum.Org.CityId.Reader cityId = new Optimum.Org.CityId.Reader("Miestas");
		public Optimum.Notes.Reader prbDescription = new Optimum.Notes.Reader("Problemos aprašymas");
		public Optimum.Notes.Reader intNotes = new Optimum.Notes.Reader("Vidinės pastabos");
		public daltanix.Wrk.JobTpName.Reader jobTpName = new daltanix.Wrk.JobTpName.Reader("Darbų kategorija");
		public Optimum.CarRun.Reader carRun = new Optimum.CarRun.Reader("Nuvažiuotas atstumas");
		public Optimum.Notes.Editor jobDescription = new Optimum.Notes.Editor("Darbo aprašymas");
		public ImageEditor photoEditor = new ImageEditor("Defektuotų vietų nuotraukos", style: ImageEditorStyle.Photo) { Optional = true };
		public Optimum.FllName.Editor rcvPrsFllName = new Optimum.FllName.Editor("Priimantis asmuo");
		public Optimum.Org.Phone.Editor rcvPrsPhone = new Optimum.Org.Phone.Editor("Telefonas", redValue: true, showCallButton: true, showSendSmsButton: false);
		public ImageEditor signatureEditor = new ImageEditor("Remonto darbus priimu", 1, style: ImageEditorStyle.Signature);
		/// <summary>
		/// Starts at 2 and is sent as the fifth argument of spService_EndJob_Execute.
		/// </summary>
		public daltanix.Trd.Feedback.Editor feedback = new daltanix.Trd.Feedback.Editor("Kliento nuomonė", optional: false) { Value = 2 };

		/// <summary>
		/// ValidateSave fills this list and ProcessSave consumes it, so ValidateSave must run
		/// first.
		/// </summary>
		List<FileToUpload> filesToUpload;

		protected override List<Page> CreatePages()
		{
			var result = base.CreatePages();
			result.Insert(0, new Service());
			// The Articles instance is also kept in the articles field, so ArticlesEdit can read
			// the current row, title and mode from it.
			result.Insert(1, articles = new Articles());
			// Count() - 1 places the history page just before the last base page. With base pages
			// [A, B], the list becomes [Service, Articles, A, B] and then [Service, Articles, A,
			// SrvHistory, B].
			result.Insert(result.Count() - 1, new SrvHistory());
			return result;
		}

		protected class Service : Page
		{
			public Service() : base("Servisas") { }

			protected override void CreatePage()
			{
				AddFragment(new Entry(((Execute)Activity).companyId));
				AddFragment(new Entry(((Execute)Activity).projectId));
				AddFragment(new Entry(((Execute)Activity).address));
				AddFragment(new Entry(((Execute)Activity).prbDescription));
				AddFragment(new Entry(((Execute)Activity).intNotes));
				AddFragment(new Entry(((Execute)Activity).jobTpName));
				AddFragment(new Entry(((Execute)Activity).carRun));
				AddFragment(new GroupSeparator(((Execute)Activity).prcTaskId.Value.Name));
				AddFragment(new Entry(((Execute)Activity).jobDescription));
				AddFragment(new Entry(((Execute)Activity).photoEditor));
				AddFragment(new Entry(((Execute)Activity).rcvPrsFllName));
				AddFragment(new Entry(((Execute)Activity).rcvPrsPhone));
				AddFragment(new Entry(((Execute)Activity).signatureEditor));
			}
		}

		/// <summary>
		/// Set in CreatePages; ArticlesEdit.GetData reaches the selected row through it.
		/// </summary>
		Articles articles;

		class Articles : SubtableEditPage<Trd_Processes_Services_EndJob_Execute_Articles_Row, ArticlesEdit>
		{
			public Articles() : base("Sunaudotos medžiagos", "Naujos sunaudotos medžiagos įrašymas", "Sunaudotos medžiagos kopijavimas", "Sunaudotos medžiagos koregavimas")
			{
				// Clears every stored row of this type from the local SQLite table. SetData
				// refills that table from the server and SqlSave reads it back, so rows from an
				// earlier screen are not carried over.
				Optimum.Settings.Sqlite.DeleteAll<Trd_Processes_Services_EndJob_Execute_Articles_Row>();
			}

			protected override Android.Views.View GetListItemView(int position, Android.Views.View view, Android.Views.ViewGroup parent)
			{
				// A new item view is inflated only when the list passes none to reuse; a recycled
				// view just gets its texts and colour overwritten.
				if (view == null)
					view = Activity.LayoutInflater.Inflate(Resource.Layout.srv_articles_item, null);
				var row = this[position];
				var txtName = view.FindViewById<TextView>(Resource.Id.txtName);
				txtName.Text = Tools.ToStr(row.Name);
				var txtQuantity = view.FindViewById<TextView>(Resource.Id.txtQuantity);
				txtQuantity.Text = Quantity.Format(row.Quantity);
				var txtCode = view.FindViewById<TextView>(Resource.Id.txtCode);
				txtCode.Text = Tools.ToStr(row.Code);
				var txtStatus = view.FindViewById<TextView>(Resource.Id.txtStatus);
				// Status indexes the options directly and also picks the background: 0 is red, 1
				// is green, and anything else, such as 2 for new rows, is yellow.
				txtStatus.Text = daltanix.Trd.Status.Editor.Options[row.Status];
				if (row.Status == 0)
					txtStatus.SetBackgroundColor(Tools.ToAndroid(Colors.RedBackground));
				else if (row.Status == 1)
					txtStatus.SetBackgroundColor(Tools.ToAndroid(Colors.GreenBackground));
				else
					txtStatus.SetBackgroundColor(Tools.ToAndroid(Colors.YellowBackground));
				return view;
			}
		}

		[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
		class ArticlesEdit : SubtableEditActivity<Trd_Processes_Services_EndJob_Execute_Articles_Row>
		{
			General general;

			protected override List<Page> CreatePages()
			{
				general = new General();
				return new List<Page>() { general };
			}

			/// <summary>
			/// Takes the title, row and edit mode from the Articles page of the parent Execute
			/// activity.
			/// </summary>
			protected override void GetData(out string title, out Trd_Processes_Services_EndJob_Execute_Articles_Row row, out EditFormMode mode)
			{
				var exec = GetActivity<Execute>();
				title = exec.articles.CurrentTitle;
				row = exec.articles.CurrentRow;
				mode = exec.articles.CurrentMode;
			}

			protected override void SetData()
			{
				// An existing row copies its article, quantity and status into the editors. A new
				// row starts with quantity 1 and status 2.
				var DEFAULT_QUANTITY = 1;
				if (Row != null)
				{
					general.articleId.Value = Row.Id;
					general.quantity.Value = Row.Quantity;
					general.srvArtStatus.Value = Row.Status;
				}
				else
				{
					general.quantity.Value = DEFAULT_QUANTITY;
					general.srvArtStatus.Value = 2;
				}
			}

			/// <summary>
			/// Builds a fresh row from the three editors; each .Value.Value read needs its editor
			/// to hold a value.
			/// </summary>
			protected override Trd_Processes_Services_EndJob_Execute_Articles_Row GetRow2Save()
			{
				return new Trd_Processes_Services_EndJob_Execute_Articles_Row {
					Id = general.articleId.Value.Value,
					Code = general.articleId.Name,
					Name = general.articleId.Code,
					Quantity = general.quantity.Value.Value,
					Status = general.srvArtStatus.Value.Value
				};
			}

			protected override List<XAction> CreateActions()
			{
				// The barcode scan action, bound to the article editor, is listed before the base
				// actions.
				var result = new List<XAction>()
				{ new Optimum.Trd.ArticleId.ScanXAction(general.articleId, null, true) };
				result.AddRange(base.CreateActions());
				return result;
			}

			class General : Page
			{
				public Optimum.Trd.ArticleId.Editor articleId = new Optimum.Trd.ArticleId.Editor("Prekė");
				public Optimum.Trd.Quantity.Editor quantity = new Optimum.Trd.Quantity.Editor("Kiekis");
				public daltanix.Wrk.SrvArtStatus.Editor srvArtStatus = new daltanix.Wrk.SrvArtStatus.Editor("Būsena", false);

				public General()
					: base(Texts.general)
				{ }

				protected override void CreatePage()
				{
					AddFragment(new Entry(articleId));
					AddFragment(new Entry(quantity));
					AddFragment(new Entry(srvArtStatus));
				}
			}
		}

		protected override void ValidateSave()
		{
			base.ValidateSave();
			filesToUpload = new List<FileToUpload>();
			if (photoEditor.HasValue)
			{
				// The counter i carries on across photos, and the do-while raises it until
				// FileToUpload.Exists reports no file of that name for this task id. For example,
				// if "Defektas (1).jpg" already exists, the first photo becomes "Defektas (2).jpg"
				// and the next photo starts checking at 3.
				int i = 1;
				foreach (var file in photoEditor.Value)
				{
					FileToUpload fileToUpload;
					do
					{
						var temp = new FileToUpload();
						// The extension is the text after the last dot of the local file path.
						temp.Name = Tools.Arguments("{0} ({1}).{2}", "Defektas", i++, file.Split('.').Last());
						temp.FileInfo = new System.IO.FileInfo(file);
						fileToUpload = temp;
					}
					while (fileToUpload.Exists(id.Value.ToString()));
					filesToUpload.Add(fileToUpload);
				}
			}
			// Only the first signature image is uploaded. It gets the fixed name Parašas plus its
			// own extension, with no existence check like the photos get.
			if (signatureEditor.HasValue)
			{
				var file = signatureEditor.Value.First();
				filesToUpload.Add(new FileToUpload
				{
					Name = Tools.Arguments("{0}.{1}", "Parašas", file.Split('.').Last()),
					FileInfo = new System.IO.FileInfo(file)
				});
			}
		}

		protected override void ProcessSave()
		{
			// The base save runs first; the files upload only after it returns, each under this
			// task's id.
			base.ProcessSave();
			foreach (var i in filesToUpload)
				i.Upload(id.Value.ToString());
		}

		protected override void SetData()
		{
			base.SetData();
			// {0} is this task's id, used for ExcDuration, the minutes since the task row was
			// inserted; {1} is the process id. JobTypes and Cities are left joins, so a service
			// without a job type or project city still yields a row.
			var dr = Tools.GetDataRow(Tools.Arguments(@"
					select T2.Id CompanyId, T2.Name CmpName, T2.Color CmpColor, T1.RcvPrsFllName, T1.RcvPrsPhone, T4.Id ProjectId, T4.Name PrjName, T5.Name JobTpName, T1.CarRun, T1.PrbDescription,
						T1.IntNotes, T4.Address, T4.PstCode, T4.CityId, T6.Name CtName, T1.JobDescription, T1.IntNotes,	(select datediff(mi, InsDtTime, getdate()) from Tasks where Id = {0}) ExcDuration
					from Services T1
						join Companies T2 on T2.Id = T1.CompanyId
						join Processes T3 on T3.Id = T1.ProcessId
						join Projects T4 on T4.Id = T3.ProjectId
						left join JobTypes T5 on T5.Id = T1.JobTypeId
						left join Cities T6 on T6.Id = T4.CityId
					where T1.ProcessId = {1}
				", id.SqlValue, processId.Value.Id.ToSql()), Optimum.Settings.Server);
			if (dr != null)
			{
				companyId.Value = Tools.GetIdValue(dr, "CompanyId", "CmpName", "CmpColor");
				rcvPrsFllName.Value = dr["RcvPrsFllName"].ToString();
				rcvPrsPhone.Value = dr["RcvPrsPhone"].ToString();
				projectId.Value = Tools.GetIdValue(dr, "ProjectId", "PrjName");
				// The reader is created once; later SetData calls only refresh its value.
				if (address == null)
					address = new daltanix.Org.Address.Reader("Adresas", pstCode, cityId);
				address.Value = dr["Address"].ToString();
				pstCode.Value = dr["PstCode"].ToString();
				cityId.Value = Tools.GetIdValue(dr, "CityId", "CtName");
				prbDescription.Value = dr["PrbDescription"].ToString();
				intNotes.Value = dr["IntNotes"].ToString();
				jobTpName.Value = dr["JobTpName"].ToString();
				carRun.Value = Tools.ToDecimal(dr["CarRun"]);
				jobDescription.Value = dr["JobDescription"].ToString();
				// The execution page's notes are filled from the service's IntNotes column, and
				// SqlSave sends them back as the procedure's last argument.
				executionPage.notes.Value = dr["IntNotes"].ToString();
				// ExcDuration is in minutes, so dividing by 60 gives hours: 90 minutes becomes
				// 1.5.
				executionPage.excDuration.Value = Tools.ToDecimal(dr["ExcDuration"]).Value / 60;
			}
			// Loads the process's used materials. Each one is inserted into the local table that
			// the Articles page lists.
			var drArticle = Tools.GetDataTable(Tools.Arguments(@"
					select T1.ArticleId Id, T2.FllName Code, T2.Code Name, T1.Quantity, T1.Status
					from SrvArticles T1
						join Articles T2 on T2.Id = T1.ArticleId
					where T1.ProcessId = {0}
				", processId.Value.Id.ToSql()), Optimum.Settings.Server).Rows.OfType<DataRow>().AsEnumerable();
			foreach (var dr_art in drArticle)
				Optimum.Settings.Sqlite.Insert(new Trd_Processes_Services_EndJob_Execute_Articles_Row
				{
					Id = Tools.ToInt(dr_art[IdExtra]).Value,
					Code = dr_art["Code"].ToString(),
					Name = dr_art["Name"].ToString(),
					Quantity = Tools.ToDecimal(dr_art["Quantity"]).Value,
					Status = Tools.ToInt(dr_art["Status"]).Value
				});
		}

		protected override string SqlSave()
		{
			// Each local row becomes one insert into #SrvEndJobArticles. With no rows the string
			// stays empty and the procedure sees an empty table.
			string insertArticles = "";
			foreach (var i in Optimum.Settings.Sqlite.Table<Trd_Processes_Services_EndJob_Execute_Articles_Row>().AsEnumerable())
				insertArticles += Tools.Arguments(@"
						insert into #SrvEndJobArticles (ArticleId, Quantity, Status)
						values ({0}, {1}, {2})
					", i.Id.ToSql(), i.Quantity.ToSql(), i.Status.ToSql());
			// The temporary table is dropped first if it already exists in this session, then
			// recreated before the transaction starts. The base SQL, the article inserts and
			// spService_EndJob_Execute then run in one transaction, and errors go to spErrHandler.
			// The procedure's arguments are passed by position.
			return Tools.Arguments(@"
					begin try
						if object_id('tempdb..#SrvEndJobArticles') is not null
							drop table #SrvEndJobArticles

						create table #SrvEndJobArticles
						(
							ArticleId dtArticleId not null,
							Quantity dtQuantity not null,
							Status dtSrvArtStatus not null
						)

						begin transaction

						{0}

						{1}

						execute spService_EndJob_Execute {2}, {3}, {4}, {5}, {6}, {7}

						commit transaction
					end try
					begin catch
						execute spErrHandler
					end catch
				", base.SqlSave(), insertArticles, id.SqlValue, rcvPrsFllName.SqlValue, rcvPrsPhone.SqlValue, jobDescription.SqlValue, feedback.SqlValue, executionPage.notes.SqlValue);
		}

		class SrvHistory : Page
		{
			/// <summary>
			/// True until the history query is set. It is never reset, so the query is built only
			/// on the first selection of the page.
			/// </summary>
			bool dirty = true;
			MySqlListFragment list = new MySqlListFragment();

			public SrvHistory() : base("Serviso istorija") { }

			protected override void CreatePage()
			{
				AddFragment(list);
			}

			public override void OnPageSelected()
			{
				base.OnPageSelected();
				if (dirty)
				{
					// Lists the other services (excluding the current process) on the same
					// project. Each is dated by the ExcDtTime of its task with the lowest Id, and
					// the list is ordered newest first.
					var sql = Tools.Arguments(@"
						with Q (DtTime, JbName, IntNotes) as
						(
							select (select top 1 ExcDtTime from Tasks where ProcessId = T1.ProcessId order by Id), T3.Name, T1.IntNotes
							from Services T1
								join Processes T2 on T2.Id = T1.ProcessId
								left join JobTypes T3 on T3.Id = T1.JobTypeId
							where T1.ProcessId <> {0}
								and T2.ProjectId = 
								(
									select T2.ProjectId
									from Services T1
										join Processes T2 on T2.Id = T1.ProcessId
									where T1.ProcessId = {0}
								)
						)
						select DtTime, JbName, IntNotes
						from Q
						order by DtTime desc
					", ((Execute)Activity).processId.Value.Id.ToSql());
					list.SetSql(sql);
					dirty = false;
				}
			}

			class MySqlListFragment : SqlListFragment
			{
				protected override Android.Views.View GetListItemView(int position, Android.Views.View view, Android.Views.ViewGroup parent)
				{
					if (view == null)
						view = Activity.LayoutInflater.Inflate(Resource.Layout.srv_history_item, null);
					var row = this[position];
					var txtDtTime = view.FindViewById<TextView>(Resource.Id.txtDtTime);
					// .Value expects a non-null DtTime; the date is shown in the current UI
					// culture's short date pattern.
					txtDtTime.Text = Tools.ToDateTime(row["DtTime"]).Value.ToString(System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern);
					var txtJbName = view.FindViewById<TextView>(Resource.Id.txtJbName);
					txtJbName.Text = Tools.ToStr(row["JbName"]);
					var txtIntNotes = view.FindViewById<TextView>(Resource.Id.txtIntNotes);
					txtIntNotes.Text = Tools.ToStr(row["IntNotes"]);
					return view;
				}
			}
		}

		public class Trd_Processes_Services_EndJob_Execute_Articles_Row : ISqliteRow
		{
			/// <summary>
			/// Id is the primary key, so the local table holds at most one row per article id.
			/// </summary>
			[SQLite.PrimaryKey]
			public int Id { get; set; }
			public string Code { get; set; }
			public string Name { get; set; }
			public decimal Quantity { get; set; }
			public int Status { get; set; }

			public bool MatchFilter(string filterText)
			{
				// A null or empty filter matches every row. Otherwise the row matches when Name or
				// Code contains the text, ignoring case, with a null Name or Code treated as
				// empty.
				return string.IsNullOrEmpty(filterText)
					|| (Name ?? "").IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) >= 0
					|| (Code ?? "").IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) >= 0;
			}
		}
	}
}
