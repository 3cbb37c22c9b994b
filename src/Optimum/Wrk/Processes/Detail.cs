/*
 * Shows one process record on an Android detail screen made of four pages: a general page, a page
 * of task attachments grouped by task, and shared attachment and activity-log pages. The general
 * page loads the process through one joined query, fills typed reader fields, and builds its notes
 * text from every task note of the process via GetNotes. The task-attachment page composes inline
 * SQL of file rows, and optionally placeholder rows for required but absent files, for each task
 * in scope. It wraps that SQL in a CTE query and hands the result to an expandable list fragment
 * that splits rows into task groups and file children. Two actions flip the scope and placeholder
 * flags and rerun SetData, and tapping a file child downloads it to a temporary file and opens it
 * with a view intent.
 */
#nullable disable
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Globalization;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.OS;
using Android.App;
using Android.Graphics.Drawables;
using Android.Content.PM;
using Android.Util;
using AndroidX.Core.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Fragment.App;
using Optimum.Library;
using Optimum.Wrk.ProcessId;
using ScreenOrientation = Android.Content.PM.ScreenOrientation;
using ConfigChanges = Android.Content.PM.ConfigChanges;
using static AndroidX.Core.Content.FileProvider;

namespace Optimum.Wrk.Processes
{
	/// <summary>
	/// Keyboard and keyboard-hidden changes are declared as handled by the activity, so they do not
	/// recreate it; any other configuration change still does.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Detail : DetailActivity
	{		
		/// <summary>
		/// The two shared pages receive the module and object names "Wrk" and "Processes", the same
		/// pair used for the process's own attachments and log.
		/// </summary>
		protected override List<DetailPage> CreateDetailPages()
		{
			return new List<DetailPage>() { new Detail.General(), new Detail.TskAttachments(), new AttachmentsDetailPage("Wrk", "Processes"), new ActLogDetailPage("Processes") };
		}

		protected class General : DetailPage
		{	
			/// <summary>
			/// Each reader is built once per page instance with its caption; SetData only assigns
			/// the Value of each one.
			/// </summary>
			protected Reader sourceId = new Reader(R.sourceId);
			protected NativeReader id = new NativeReader(Texts.no);
			protected Optimum.Wrk.ProcedureId.Reader procedureId = new Optimum.Wrk.ProcedureId.Reader(R.procedureId);
			protected Optimum.SmlNotes.Reader description = new Optimum.SmlNotes.Reader(Texts.description);
			protected Optimum.Notes.Reader notes = new Optimum.Notes.Reader(Texts.notes);
            protected Optimum.Wrk.PrcStatus.Reader status = new Optimum.Wrk.PrcStatus.Reader(R.status);
            protected Optimum.Wrk.Priority.Reader priority = new Optimum.Wrk.Priority.Reader(R.priority);
            protected Optimum.DtTime.Reader dlnDtTime = new Optimum.DtTime.Reader(R.dlnDtTime);
			protected Optimum.Org.EmployeeId.Reader employeeId = new Optimum.Org.EmployeeId.Reader(R.employeeId);
            protected Optimum.Org.DepartmentId.Reader departmentId = new Optimum.Org.DepartmentId.Reader(R.departmentId);
            protected Optimum.Org.ProjectId.Reader projectId = new Optimum.Org.ProjectId.Reader(R.projectId);

            public General() : base(Texts.general)
			{
			}
			
			/// <summary>
			/// A group separator captioned with the status text is placed between the identifying
			/// fields and the status, priority, deadline and assignment fields.
			/// </summary>
			protected override void CreatePage()
			{	
				AddFragment(new Entry(sourceId));					
				AddFragment(new Entry(id));
				AddFragment(new Entry(procedureId));
				AddFragment(new Entry(description));
				AddFragment(new Entry(notes));

				AddFragment(new GroupSeparator(R.status));
                AddFragment(new Entry(status));	
                AddFragment(new Entry(priority));  
                AddFragment(new Entry(dlnDtTime));
                AddFragment(new Entry(employeeId));
                AddFragment(new Entry(departmentId));					
				AddFragment(new Entry(projectId));
			}
			
			/// <summary>
			/// The left joins keep the process when its source, employee, department or project is
			/// absent. The inner join on Procedures drops it when its procedure row is missing,
			/// which then ends in RecordNotFoundException.
			/// </summary>
			protected override void SetData(string sqlId)
			{
				string sql = Tools.Arguments
				(
					@"
						select T1.SourceId, T2.Description PrcDescription, T1.Id, T1.ProcedureId, T3.Name PrcName, T1.Description, T1.Status, T1.Priority, T1.DlnDtTime, T1.EmployeeId, T4.Code EmpCode,
							T1.DepartmentId, T5.Name DprName, T1.ProjectId, T6.Name PrjName
						from Processes T1
							left join Processes T2 on T2.Id = T1.SourceId
							join Procedures T3 on T3.Id = T1.ProcedureId
							left join Employees T4 on T4.Id = T1.EmployeeId
							left join Departments T5 on T5.Id = T1.DepartmentId
							left join Projects T6 on T6.Id = T1.ProjectId
						where T1.Id = {0}
					",
					Tools.ToSql(sqlId)
				);
					
				// A null row means no process matched the id, and the else branch throws.
				DataRow row = Settings.Server.GetDataRow(sql);
                
				if (row != null)
				{
					// GetIdValue pairs an id column with its display column, for example SourceId
					// with the source process's description.
					sourceId.Value = Tools.GetIdValue(row, "SourceId", "PrcDescription");
					id.Value = Tools.ToInt(row["Id"]);
					procedureId.Value = Tools.GetIdValue(row, "ProcedureId", "PrcName");					
					description.Value = row["Description"].ToString();
					// Notes do not come from this row; they are rebuilt from task notes, and Value
					// is safe because Id matched the where clause.
					notes.Value = GetNotes(Tools.ToInt(row["Id"]).Value);
					status.Value = Tools.ToInt(row["Status"]);
					priority.Value = Tools.ToInt(row["Priority"]);	
					dlnDtTime.Value = Tools.ToDateTime(row["DlnDtTime"]);
					employeeId.Value = Tools.GetIdValue(row, "EmployeeId", "EmpCode");
					departmentId.Value = Tools.GetIdValue(row, "DepartmentId", "DprName");					
					projectId.Value = Tools.GetIdValue(row, "ProjectId", "PrjName");
				}
				else
					throw new RecordNotFoundException();
			}
		}

		/// <summary>
		/// Returns null when the process has no task notes. Rows are grouped by task and sorted by
		/// task, then task code, then note Id, so each task's notes appear in Id order. Example:
		/// task "T1 Review" with notes from EMP1 "ok" and EMP2 "done" yields "T1 Review:", then a
		/// line " · EMP1: ok", then a line " · EMP2: done". A second task follows after a blank
		/// line. Inner joins drop notes whose task, process task or employee row is missing.
		/// </summary>
		public static string GetNotes(int processId)
		{
			string notes = null;

			var groups = Tools.GetDataTable
            (
				Tools.Arguments
				(
					@"
					select T1.TaskId, T3.Code PrcTskCode, T3.Name PrcTskName, T4.Code EmpCode, T1.Notes
					from TskNotes T1
						join Tasks T2 on T2.Id = T1.TaskId
						join PrcTasks T3 on T3.Id = T2.PrcTaskId
						join Employees T4 on T4.Id = T1.EmployeeId
					where T2.ProcessId = {0}
					order by T1.TaskId, T3.Code, T1.Id
				",
					Tools.ToSql(processId)
				),
				Settings.Server
			)
			.Rows
			.OfType<DataRow>()
			.AsEnumerable()
			.GroupBy(x => x["TaskId"]);

			foreach (var group in groups)
			{
				// The blank-line separator is added only between task blocks, never before the
				// first one.
				if (Tools.HasValue(notes))
					notes += "\r\n\r\n";
				else
					notes = string.Empty;

				// Every row in a group shares one TaskId, so the first row gives the task's code
				// and name.
				notes += Tools.Arguments("{0} {1}:", group.First()["PrcTskCode"], group.First()["PrcTskName"]);

				foreach (DataRow row in group)
					notes += Tools.Arguments("\r\n · {0}: {1}", row["EmpCode"], row["Notes"]);
			}

			return notes;
		}

		/// <summary>
		/// Lists the files attached to tasks, one expandable group per task, with a toggle for task
		/// scope and another for placeholders of missing required files.
		/// </summary>
		protected class TskAttachments : DetailPage
		{
			/// <summary>
			/// One fragment instance serves every reload; SetSql builds its adapter on the first
			/// call and refreshes it afterwards.
			/// </summary>
			protected MyExpandableListViewFragment list = new MyExpandableListViewFragment();

			/// <summary>
			/// Kept so the toggle actions can call SetData again without a new argument.
			/// </summary>
			private string sqlId;
			/// <summary>
			/// True reads tasks of every process returned by AllProcesses for this process; false
			/// reads only this process's tasks.
			/// </summary>
			private bool showAllPrc = true;
			/// <summary>
			/// When true, SetData also adds one row per required file name that no attachment on
			/// the task matches.
			/// </summary>
			public bool showAllAtc = false;
			/// <summary>
			/// Ids of the tasks in scope, refilled by RefillExpanded at the start of each SetData.
			/// </summary>
			private List <int> expanded;
			/// <summary>
			/// SQL body of the QFiles CTE, rebuilt from null on every SetData.
			/// </summary>
			private string sqlFiles;

			/// <summary>
			/// The action objects are kept because their current Text doubles as the toggle state.
			/// </summary>
			private XAction switchAttachmentsFilter;
			private XAction switchProcessesFilter;

			public TskAttachments() : base(R.page_Attachments)
			{				
			}
			
		    protected override void CreatePage()
		    {
				AddFragment(list);
		    }

		    /// <summary>
		    /// RefillExpanded must run first because the loop walks the task ids it produces. Each
		    /// task costs one attachment query, plus one more when placeholders are on, before the
		    /// final list query runs.
		    /// </summary>
		    protected override void SetData(string sqlId)
		    {
				this.sqlId = sqlId;
				RefillExpanded();
				sqlFiles = null;

				foreach (var id in expanded)
				{
					var rows = Tools.GetDataTable(AttachmentsDetailPage.SqlAttachments("Wrk", "Tasks", id.ToString()), Settings.Server).Rows.OfType<DataRow>().AsEnumerable();

                    // The first row emits a select that names all ten columns, and later rows
                    // append positional "union all select" clauses. For example, two files on task
                    // 7 give "select 7 TaskId, ... union all select 7, ...". Every value goes
                    // through ToSql, and the date is wrapped in convert(smalldatetime, ...).
                    foreach (var row in rows)
						if (sqlFiles == null)
							sqlFiles = Tools.Arguments("select {0} TaskId, {1} ModuleId, {2} ObjectId, {3} Name, {4} SizeKb, {5} Url, convert(smalldatetime, {6}) DtTime, {7} UserId, {8} AttachmentId, {9} cDtTime",
								Tools.ToSql(id),
                                Tools.ToSql(row["ModuleId"].ToString()),
                                Tools.ToSql(row["ObjectId"].ToString()),
                                Tools.ToSql(row["Name"].ToString()),
                                Tools.ToSql(Tools.ToDecimal(row["SizeKb"])),
                                Tools.ToSql(row["Url"].ToString()),
                                Tools.ToSql(Tools.ToDateTime(row["DtTime"])),
                                Tools.ToSql(row["UserId"].ToString()),
                                Tools.ToSql(row["AttachmentId"].ToString()),
                                Tools.ToSql(Tools.ToInt(row["cDtTime"]))
							);
						else
							sqlFiles += Tools.Arguments(" union all select {0}, {1}, {2}, {3}, {4}, {5}, convert(smalldatetime, {6}), {7}, {8}, {9}",
								Tools.ToSql(id),
                                Tools.ToSql(row["ModuleId"].ToString()),
                                Tools.ToSql(row["ObjectId"].ToString()),
                                Tools.ToSql(row["Name"].ToString()),
                                Tools.ToSql(Tools.ToDecimal(row["SizeKb"])),
                                Tools.ToSql(row["Url"].ToString()),
                                Tools.ToSql(Tools.ToDateTime(row["DtTime"])),
                                Tools.ToSql(row["UserId"].ToString()),
                                Tools.ToSql(row["AttachmentId"].ToString()),
                                Tools.ToSql(Tools.ToInt(row["cDtTime"]))
							);

					// Placeholder rows set only TaskId and Name. The null AttachmentId later
					// colours them red, and the null SizeKb leaves their details blank and makes a
					// tap do nothing.
					if (showAllAtc)
					{
						rows = Tools.GetDataTable(SqlMissingAttachments(id), Settings.Server).Rows.OfType<DataRow>().AsEnumerable();

						foreach (var row in rows)
							if (sqlFiles == null)
								sqlFiles = Tools.Arguments("select {0} TaskId, null ModuleId, null ObjectId, {1} Name, null SizeKb, null Url, null DtTime, null UserId, null AttachmentId, null cDtTime", Tools.ToSql(id), Tools.ToSql(row["Name"].ToString()));
							else
								sqlFiles += Tools.Arguments(" union all select {0}, null, null, {1}, null, null, null, null, null, null", Tools.ToSql(id), Tools.ToSql(row["Name"].ToString()));
					}
				}

				// When no task has a file or a placeholder, sqlFiles gets a select that yields zero
				// rows, so the list is still re-queried. SqlAttachments needs a non-empty QFiles body.
				if (!Tools.HasValue(sqlFiles))
					sqlFiles = "select null TaskId, null ModuleId, null ObjectId, null Name, null SizeKb, null Url, null DtTime, null UserId, null AttachmentId, null cDtTime where 0 = 1";

				// SetSql runs the composed query and rebuilds the list.
				list.SetSql(SqlAttachments());
		    }

			/// <summary>
			/// The initial texts showAllProcesses1 and showAllAttachments0 correspond to the
			/// initial flag values true and false; the page's base actions follow the two toggles.
			/// </summary>
			public override List<XAction> CreateActions()
			{
				List<XAction> list = new List<XAction>();
				list.Add(switchProcessesFilter = new XAction(R.showAllProcesses1, Resource.Drawable.build, SwitchProcessesFilter, false));
                list.Add(switchAttachmentsFilter = new XAction(R.showAllAttachments0, Resource.Drawable.build, SwitchAttachmentsFilter, false));
                list.AddRange(base.CreateActions());
				
				return list;
			}

            /// <summary>
            /// Reads the state from the action's text, flips the flag and the text together, then
            /// reloads, which recomputes the task scope.
            /// </summary>
            private void SwitchProcessesFilter()
            {
                if (switchProcessesFilter.Text == R.showAllProcesses1)
                {
                    showAllPrc = false;
                    switchProcessesFilter.Text = R.showAllProcesses0;
                }
                else
                {
                    showAllPrc = true;
                    switchProcessesFilter.Text = R.showAllProcesses1;
                }

				SetData(sqlId);
            } 

            /// <summary>
            /// Same pattern as the process toggle; reloading rebuilds sqlFiles with or without
            /// placeholder rows.
            /// </summary>
            private void SwitchAttachmentsFilter()
            {
                if (switchAttachmentsFilter.Text == R.showAllAttachments0)
                {
                    showAllAtc = true;
                    switchAttachmentsFilter.Text = R.showAllAttachments1;
                }
                else
                {
                    showAllAtc = false;
                    switchAttachmentsFilter.Text = R.showAllAttachments0;
                }

                SetData(sqlId);
            }

            /// <summary>
            /// AllProcesses is a SQL function taking this process's id; Value assumes every
            /// Tasks.Id read back is non-null.
            /// </summary>
            private void RefillExpanded()
            {
				var where = "";

				if (showAllPrc)
                    where = Tools.Arguments("ProcessId in (select Id from AllProcesses({0}))", Tools.ToSql(sqlId));
				else
					where = Tools.Arguments("ProcessId = {0}", Tools.ToSql(sqlId));

				expanded = Tools.GetDataTable(Tools.Arguments("select Id from Tasks where {0}", where), Settings.Server).Rows.OfType<DataRow>().AsEnumerable().Select(x => Tools.ToInt(x["Id"]).Value).ToList();
            }

			/// <summary>
			/// Builds a union of literal task ids for the QExpanded CTE. With no ids it yields a
			/// zero-row select so the CTE stays valid.
			/// </summary>
			private string SqlExpanded()
			{
				string sql = null;

				if (expanded.Any())
				{
					foreach (var id in expanded)
						if (sql == null)
							sql = Tools.Arguments("select {0} TaskId", Tools.ToSql(id));
						else
							sql += Tools.Arguments(" union all select {0}", Tools.ToSql(id));
				}
				else
					sql = "select null TaskId where 0 = 1";

				return sql;
			}

			/// <summary>
			/// Only tasks present in QFiles become groups, so a task with no files and no
			/// placeholders is not listed. The first union part gives one header row per task, with
			/// ExpSorting 0 and a non-null PrcTskCode. The second part gives file rows with
			/// ExpSorting 1 and a null PrcTskCode, which is how SetSql tells children from headers.
			/// In cDefault, placeholders (null AttachmentId) get {3}, rows of this process get
			/// null, and rows of other processes get {4}. Sorting by TaskId, ExpSorting, Name puts
			/// each header before its files, and the files in name order.
			/// </summary>
			private string SqlAttachments()
			{
				return Tools.Arguments
				(@"
with QFiles (TaskId, ModuleId, ObjectId, Name, SizeKb, Url, DtTime, UserId, AttachmentId, cDtTime) as
(
	{1}
),
QExpanded (TaskId) as
(
	{2}
),
QTasks (TaskId, PrcTskCode, PrcTskName, Expanded) as
(
	select T1.TaskId, T3.Code, T3.Name,
		case
			when exists (select * from QExpanded where TaskId = T1.TaskId) then 1
			else 0
		end
	from (select distinct TaskId from QFiles) T1
		join Tasks T2 on T2.Id = T1.TaskId
		join PrcTasks T3 on T3.Id = T2.PrcTaskId
)
select T1.TaskId, T1.PrcTskCode, null ModuleId, null ObjectId, T1.PrcTskName Name, null SizeKb, null DtTime, null UserId, 0 ExpSorting,
	case
		when T2.ProcessId = {0} then null
		else {4}
	end cDefault
from QTasks T1
	join Tasks T2 on T2.Id = T1.TaskId

union all

select T2.TaskId, null, T2.ModuleId, T2.ObjectId, T2.Name, T2.SizeKb, T2.DtTime, T2.UserId, 1 ExpSorting,
	case
		when T2.AttachmentId is null then {3}
		when T3.ProcessId = {0} then null
		else {4}
	end
from QExpanded T1
	join QFiles T2 on T2.TaskId = T1.TaskId
	join Tasks T3 on T3.Id = T1.TaskId

order by TaskId, ExpSorting, Name
					",
					Tools.ToSql(sqlId),
					sqlFiles,
					SqlExpanded(),
					Tools.ToSql(Colors.RedBackground),
					Tools.ToSql(Colors.GreyBackground)
                );
			}

			/// <summary>
			/// Lists the required file names of the task's process-task template that no attachment
			/// on the task starts with. For example, a required "Invoice" counts as present when
			/// "Invoice_2.pdf" is attached. Both placeholders take the same task id.
			/// </summary>
			private string SqlMissingAttachments(int taskId)
			{
				return Tools.Arguments
				(@"
select T1.Name
from PrcTskAttachments T1
	join PrcTasks T2 on T2.Id = T1.PrcTaskId
	join Tasks T3 on T3.PrcTaskId = T2.Id
where T3.Id = {0}
	and not exists (select * from Attachments where ModuleId = 'Wrk' and ObjectId = 'Tasks' and RecordId = {0} and Name like T1.Name + '%')
					",
					Tools.ToSql(taskId)
                );
			}

			
			/// <summary>
			/// The view is built in code: a list and a "no records" text that the list uses as its
			/// empty view.
			/// </summary>
			protected class MyExpandableListViewFragment : AndroidX.Fragment.App.Fragment
			{
				private ExpandableListView list;
				private ExpandableListAdapter Adapter { get; set; }
				private List<DataRow> listGroupData;
				private Dictionary<int, List<DataRow>> listChildData;

				public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
				{			
						LinearLayout layoutMain = null;
					try
					{
						layoutMain = new LinearLayout(Activity);
						layoutMain.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
						layoutMain.SetBackgroundColor(Colors.PageBackgroundCompact.ToAndroid());
						
						TextView textView = new TextView(Activity);
						textView.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
						textView.Gravity = GravityFlags.Center;
						TextViewCompat.SetTextAppearance(textView, Android.Resource.Style.TextAppearanceLarge);
						textView.SetTextColor(ResourcesCompat.GetColorStateList(Resources, Resource.Color.material_emphasis_medium, null));
						textView.Text = R.noRecords;
						// The text starts hidden; ExpandableListView shows it while the adapter
						// has no groups.
						textView.Visibility = ViewStates.Gone;
						layoutMain.AddView(textView);

						list = new ExpandableListView(Activity);
						list.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
						list.EmptyView = textView;
						// The built-in indicator is removed because GetGroupView draws its own
						// expand image.
						list.SetGroupIndicator(null);
						list.ChildClick += list_ChildClick;
						layoutMain.AddView(list);
					}
					catch (Exception e)
					{
						Messaging.ShowError(e);
					}

					return layoutMain;
				}

				/// <summary>
				/// Finds the row by taking the group's TaskId as the dictionary key, then the child
				/// position. Only rows with a SizeKb are downloaded; placeholders have none, so
				/// tapping one does nothing.
				/// </summary>
				private void list_ChildClick(object sender, ExpandableListView.ChildClickEventArgs e)
				{
					try
					{
						DataRow row = listChildData[Tools.ToInt(listGroupData[e.GroupPosition]["TaskId"]).Value][e.ChildPosition];

                        if (row["SizeKb"] != DBNull.Value)
						{
							string moduleId = Tools.ToStr(row["ModuleId"]);
							string objectId = Tools.ToStr(row["ObjectId"]);
							string recordId = Tools.ToStr(row["TaskId"]);
							string name = Tools.ToStr(row["Name"]);
							var attachment = new Attachment(moduleId, objectId, recordId, name);
							var file = Settings.GetNewTemporaryFile(name);
							
							Tools.RunLongAction
							(
								Activity,
								() => attachment.Download(new FileInfo(file.AbsolutePath)),
								() => // on success
							    {
							        var intent = new Intent(Intent.ActionView);
							        // GrantReadUriPermission lets the receiving viewer read the
							        // content URI.
							        intent.SetFlags(ActivityFlags.ClearTop);
							        intent.AddFlags(ActivityFlags.GrantReadUriPermission);

									Android.Net.Uri uri;
									
									if (Settings.AndroidVersion >= BuildVersionCodes.N)
										uri = GetUriForFile(Application.Context, Settings.FileProviderAuthority, file);
									else
										uri = Android.Net.Uri.FromFile(file);

							        if (name.ToLower().Contains(".doc") || name.ToLower().Contains(".docx"))
							            intent.SetDataAndType(uri, "application/msword");
							        else if (name.ToLower().Contains(".xls") || name.ToLower().Contains(".xlsx"))
							            intent.SetDataAndType(uri, "application/vnd.ms-excel");
							        else if (name.ToLower().Contains(".ppt") || name.ToLower().Contains(".pptx"))
							            intent.SetDataAndType(uri, "application/vnd.ms-powerpoint");
							        else if (name.ToLower().Contains(".pdf"))
							            intent.SetDataAndType(uri, "application/pdf");
							        else if (name.ToLower().Contains(".txt"))
							            intent.SetDataAndType(uri, "text/plain");
							        else if (name.ToLower().Contains(".jpg") || name.ToLower().Contains(".jpeg") || name.ToLower().Contains(".png") || name.ToLower().Contains(".gif") || name.ToLower().Contains(".tiff"))
							            intent.SetDataAndType(uri, "image/*");
							        else if (name.ToLower().Contains(".rtf"))
							            intent.SetDataAndType(uri, "application/rtf");
							        else
							            intent.SetDataAndType(uri, "*/*");

							        StartActivity(intent);
							    },
								null
							);
						}
					}
					catch (Exception ex)
					{
						Messaging.ShowError(ex);
					}
				}

				/// <summary>
				/// Throws on an empty or null query. The list field is set in OnCreateView, so this
				/// must run after the view exists. Group rows are those with a non-empty
				/// PrcTskCode; each group's children are the rows with the same TaskId and an empty
				/// PrcTskCode.
				/// </summary>
				public void SetSql(string sql)
				{
					if (!sql.HasValue()) throw new ArgumentNullException("sql");

					listGroupData = new List<DataRow>();
					listChildData = new Dictionary<int, List<DataRow>>();
					DataTable data = Settings.Server.GetDataTable(sql);
					var groups = data.Rows.OfType<DataRow>().AsEnumerable().Where(x => x["PrcTskCode"].ToString().HasValue()).ToList();
					
					foreach (var row in groups)
						listGroupData.Add(row);

					foreach (var row in groups)
					{
						List<DataRow> childs = new List<DataRow>();

						foreach (var row2 in data.Rows.OfType<DataRow>())
							if (Tools.ToInt(row2["TaskId"]) == Tools.ToInt(row["TaskId"]) && !row2["PrcTskCode"].ToString().HasValue())
								childs.Add(row2);

						listChildData.Add(Tools.ToInt(row["TaskId"]).Value, childs);
					}

					// On the first call the adapter is created and attached; later calls pass
					// fresh lists to Refresh.
					if (list.Adapter == null)
						list.SetAdapter(Adapter = new ExpandableListAdapter(Activity, listGroupData, listChildData));
					else
						Adapter.Refresh(listGroupData, listChildData);
					
				}
			}


			/// <summary>
			/// Renders straight from the shared row lists. GetChild and GetGroup return null, ids
			/// are positions, and HasStableIds is false.
			/// </summary>
			class ExpandableListAdapter : BaseExpandableListAdapter
			{
				readonly Activity context;
				List<DataRow> listGroupData;
				Dictionary<int, List<DataRow>> listChildData;

				public ExpandableListAdapter(Activity context, List<DataRow> listGroupData, Dictionary<int, List<DataRow>> listChildData)
				{
					this.context = context;
					this.listGroupData = listGroupData;
					this.listChildData = listChildData;
				}

				public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
				{
					return null;
				}

				public override long GetChildId(int groupPosition, int childPosition)
				{
					return childPosition;
				}

				public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
				{
					// A recycled view is reused, so every field is reassigned below, including
					// nulls, to clear text left from an earlier row.
					convertView = (convertView ?? LayoutInflater.From(parent.Context).Inflate(Resource.Layout.result_attachment_child, null));
					
					var row = listChildData[Tools.ToInt(listGroupData[groupPosition]["TaskId"]).Value][childPosition];
						
					LinearLayout linearLayout = convertView.FindViewById<LinearLayout>(Resource.Id.linearLayout);
					TextView textViewName = convertView.FindViewById<TextView>(Resource.Id.textViewName);
					TextView textViewSizeKb = convertView.FindViewById<TextView>(Resource.Id.textViewSizeKb);
					TextView textViewDate = convertView.FindViewById<TextView>(Resource.Id.textViewDate);
					TextView textViewTime = convertView.FindViewById<TextView>(Resource.Id.textViewTime);
					TextView textViewUserId = convertView.FindViewById<TextView>(Resource.Id.textViewUserId);

					var drawableOutline = ResourcesCompat.GetDrawable(context.Resources, Resource.Drawable.page_outline, null);
					StateListDrawable drawable = new StateListDrawable();
					// StateListDrawable uses the first state that matches, so the pressed outline
					// comes first and the empty state set, which matches anything, comes last.
					drawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, drawableOutline);
					
					var color = 0;
					
					// cDefault holds a colour as an integer from the query. A DBNull turns into an
					// empty string, the parse fails, and the row falls back to white.
					if (int.TryParse(row["cDefault"].ToString(), out color))
						drawable.AddState(new int[] { }, new ColorDrawable(Tools.ToColor(color).Value.ToAndroid()));
					else
						drawable.AddState(new int[] { }, new ColorDrawable(Colors.White.ToAndroid()));

					linearLayout.Background = drawable;
					textViewName.Text = row["Name"].ToString();
					
					// Placeholder rows have no SizeKb, so their size, date, time and user fields
					// stay empty.
					if (row["SizeKb"] != DBNull.Value)
					{
						textViewSizeKb.Text = Tools.Arguments("{0} ({1})", row["SizeKb"], "Kb");
						textViewDate.Text = Tools.ToDateTime(row["DtTime"])?.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern);
						textViewTime.Text = Tools.ToDateTime(row["DtTime"])?.ToString(CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern);
						textViewUserId.Text = row["UserId"].ToString();
					}
					else
					{
						textViewSizeKb.Text = null;
						textViewDate.Text = null;
						textViewTime.Text = null;
						textViewUserId.Text = null;
					}

					return convertView;
				}

				/// <summary>
				/// The child count comes from the list stored under the group's TaskId; SetSql adds
				/// a list for every group, even an empty one.
				/// </summary>
				public override int GetChildrenCount(int groupPosition)
				{
					return listChildData[Tools.ToInt(listGroupData[groupPosition]["TaskId"]).Value].Count;						
				}
				
				public override Java.Lang.Object GetGroup(int groupPosition)
				{
					return null;
				}

				public override int GroupCount
				{
					get { return listGroupData.Count; }
				}

				public override long GetGroupId(int groupPosition)
				{
					return groupPosition;
				}
				
				public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
				{
					convertView = (convertView ?? LayoutInflater.From(parent.Context).Inflate(Resource.Layout.result_attachment_group, null));
					
					var row = listGroupData[groupPosition];

					// The image shows "left" when the group is expanded and "chevron" when it is
					// collapsed.
					convertView.FindViewById<ImageView>(Resource.Id.imageView).SetImageResource(isExpanded ? Resource.Drawable.left : Resource.Drawable.chevron);
                    TextView textView = convertView.FindViewById<TextView>(Resource.Id.textView);
                    var drawableOutline = ResourcesCompat.GetDrawable(context.Resources, Resource.Drawable.page_outline, null);
                    StateListDrawable drawable = new StateListDrawable();
                    drawable.AddState(new int[] { Android.Resource.Attribute.StatePressed }, drawableOutline);

                    var color = 0;

                    // Header rows of this process carry a null cDefault and use the
                    // group-separator colour; headers of tasks from other processes carry the grey
                    // value.
                    if (int.TryParse(row["cDefault"].ToString(), out color))
                        drawable.AddState(new int[] { }, new ColorDrawable(Tools.ToColor(color).Value.ToAndroid()));
                    else
                        drawable.AddState(new int[] { }, new ColorDrawable(Colors.GroupSeparatorBackground.ToAndroid()));

                    convertView.FindViewById<LinearLayout>(Resource.Id.linearLayout).Background = drawable;
                    // 8 dp is converted to pixels for the current display density before it is
                    // used as padding.
                    var size = Optimum.Library.Tools.Dp2Px(context.Resources, 8);
                    convertView.FindViewById<LinearLayout>(Resource.Id.linearLayout).SetPadding(size, size, size, size);
					// On header rows the Name column holds the process-task name, so the header
					// reads "code - name".
					textView.Text = row["PrcTskCode"].ToString() + " - " + row["Name"].ToString();
					textView.SetTextColor(Colors.GroupSeparatorText.ToAndroid());

					return convertView;
				}

				public override bool HasStableIds
				{
					get { return false; }
				}

				public override bool IsChildSelectable(int groupPosition, int childPosition)
				{
					return true;
				}

				/// <summary>
				/// Swaps in the lists that SetSql has just built and has the list redraw from them.
				/// </summary>
				public void Refresh(List<DataRow> listGroupData, Dictionary<int, List<DataRow>> listChildData)
				{
					this.listGroupData = listGroupData;
                    this.listChildData = listChildData;
                    NotifyDataSetChanged();
				}
			}
		}
	}
}
