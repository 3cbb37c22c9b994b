/*
 * Runs the screen for executing one workflow task. CreatePages loads the task's attachment
 * definitions and outgoing routes from the server before it builds the Execution, Attachments and
 * Routes pages, and each page's CreatePage reads those lists back. SetData fills the duration and
 * each route's deadline and employee defaults. ValidateSave checks the route choice and builds the
 * list of files to upload. SqlSave refills #ExcTask_Routes from the checked routes and calls
 * spExcTask, and ProcessSave uploads the files after the base save. Route fragments share the
 * parent's route list and keep their checked states consistent with the parent's routing option.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using AndroidX.Fragment.App;
using FileInfo = System.IO.FileInfo;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Optimum.Library;
using static Optimum.Library.Texts;

namespace Optimum.Wrk.Tasks
{
	/// <summary>
	/// ConfigurationChanges makes Android pass keyboard changes to the running activity instead of
	/// recreating it, so entered values survive.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	class Execute: ActionActivity
	{
		/// <summary>
		/// A route whose destination task has this CstNamespace is flagged Terminator, and a lone
		/// terminator route gets no Routes page.
		/// </summary>
		public const string TerminatorNamespace = "Optimum.Wrk.Tasks.Terminator";
		public const string ImageExtension1 = ".jpg";
		public const string ImageExtension2 = ".jpeg";
		public const string VoiceExtension = ".mp3";
		public const string DefaultTrackingUrlExpirationDays = "30";

		/// <summary>
		/// The page fields stay null when their page is not created, and other code tests
		/// attachmentsPage and routesPage for null to tell whether that page exists.
		/// </summary>
		protected Execution executionPage;
		Attachments attachmentsPage;
		Routes routesPage;

		protected List<Attachment> attachments;
		protected List<Route> routes;

		/// <summary>
		/// Built by ValidateSave and consumed by ProcessSave, so validation has to run before the
		/// save.
		/// </summary>
		List<FileToUpload> filesToUpload;

		public Execute(): base(false)
		{
		}

		/// <summary>
		/// The pages are inserted at index 0 in reverse order, so the result starts Execution,
		/// Attachments, Routes, followed by the base pages. Attachments and routes are loaded first
		/// because the pages' CreatePage methods read them.
		/// </summary>
		protected override List<Page> CreatePages()
		{
			var result = base.CreatePages();
			attachments = CreateAttachments();
			routes = CreateRoutes();

			// Example: a single route with Terminator true gives no Routes page, while a single
			// ordinary route or two routes of any kind do get one.
			if (routes.Any() && (routes.Count != 1 || !routes[0].Terminator))
				result.Insert(0, routesPage = new Routes());

			if (attachments.Any())
				result.Insert(0, attachmentsPage = new Attachments());

			result.Insert(0, executionPage = new Execution());

			// A value of 0 keeps the duration entry off the page. Otherwise its valid minimum is
			// set to the editor's own MinValue.
			if (Execute_Duration != 0)
			{
				executionPage.excDuration.ValidMinValue = executionPage.excDuration.MinValue;
				executionPage.AddFragment(new Entry(executionPage.excDuration));
			}

			if (Execute_Notes != 0)
				executionPage.AddFragment(new Entry(executionPage.notes));

			return result;
		}

		/// <summary>
		/// When Execute_Notes and Execute_Duration are both 0, the Execution page has no fragments
		/// and is removed.
		/// </summary>
		protected override void CleanPages()
		{
			base.CleanPages();
			if (executionPage != null && !executionPage.AddedFragments.Any())
				Pages.Remove(executionPage);
		}

		/// <summary>
		/// Returns the jpg, jpeg and mp3 attachment definitions of the task's process task, ordered
		/// by name. A Single definition is dropped once a stored attachment name starts with its
		/// name, and any definition with such a match has Required forced to 0.
		/// </summary>
		protected virtual List<Attachment> CreateAttachments()
		{
			return Tools.GetDataTable(Tools.Arguments(@"
					select Name, Extension, Single, MaxDimension,
						case
							when exists (select * from Attachments where ModuleId = 'Wrk' and ObjectId = 'Tasks' and RecordId = {0} and Name like PrcTskAttachments.Name + '%') then 0
							else Required
						end Required
					from PrcTskAttachments
					where PrcTaskId = (select PrcTaskId from Tasks where Id = {0})
						and (Single = 0 or not exists (select * from Attachments where ModuleId = 'Wrk' and ObjectId = 'Tasks' and RecordId = {0} and Name like PrcTskAttachments.Name + '%'))
						and (Extension = {1} or Extension = {2} or Extension = {3})
					order by Name
				", 
				id.SqlValue,
				Tools.ToSql(ImageExtension1), Tools.ToSql(ImageExtension2), Tools.ToSql(VoiceExtension)), Settings.Server).Rows
					.OfType<DataRow>().AsEnumerable().Select(x => new Attachment { Name = x["Name"].ToString(), Extension = x["Extension"].ToString(), Single = Tools.ToBool(x["Single"]).Value, Required = Tools.ToBool(x["Required"]).Value, MaxDimension = Tools.ToInt(x["MaxDimension"]) }).ToList();
		}

		/// <summary>
		/// Maps each outgoing route to a Route, with a null group read as an empty string. The
		/// total row count goes to every route, which uses it to decide whether a selector is
		/// shown.
		/// </summary>
		protected virtual List<Route> CreateRoutes()
		{
			return Tools.GetDataTable(Tools.Arguments(@"
					select T1.DstPrcTaskId, T2.Name DstPrcTskName, T2.Color DstPrcTskColor, T1.NtsRequired, isnull(T1.[Group], '') RtGroup, T1.Name RtName, T2.EmpAsgMethod, T2.CstNamespace
					from PrcTskRoutes T1
						join PrcTasks T2 on T2.Id = T1.DstPrcTaskId
					where T1.SrcPrcTaskId = (select PrcTaskId from Tasks where Id = {0})
					order by T1.[Group], T1.Name
				", 
				id.SqlValue), Settings.Server).Rows
					.OfType<DataRow>().AsEnumerable().Select(x => new Route(this, Tools.ToInt(x["DstPrcTaskId"]).Value, x["DstPrcTskName"].ToString(), Tools.ToInt(x["DstPrcTskColor"]), Tools.ToBool(x["NtsRequired"]).Value, x["RtGroup"].ToString(), Tools.ToStr(x["RtName"]), x.Table.Rows.Count, (EmpAsgMethod.Option)Tools.ToInt(x["EmpAsgMethod"]).Value, Tools.ToStr(x["CstNamespace"]))).ToList();
		}

		/// <summary>
		/// When routes exist, at least one has to be checked. A route without a selector always
		/// counts as checked.
		/// </summary>
		protected override void ValidateSave()
		{
			base.ValidateSave();

			if (routes.Any() && !routes.Exists(x => x.Checked))
				throw new Exception(R.xNo_selected_routes);

			// The list is recreated on every validation, so repeated attempts do not add
			// duplicates.
			filesToUpload = new List<FileToUpload>();

			// Only definitions holding a value are taken. If the editor has a value, the recorder
			// is ignored.
			if (attachmentsPage != null)
				foreach (var i in attachments.Where(x => x.Editor?.HasValue == true || x.Recorder?.HasValue == true))
				{
					if (i.Editor?.HasValue == true)
						if (i.Single)
						{
							var fileInfo = new FileInfo(i.Editor.Value[0]);
							filesToUpload.Add(new FileToUpload { Name = Tools.Arguments("{0}{1}", i.Name, fileInfo.Extension), MaxDimension = i.MaxDimension, FileInfo = fileInfo });
						}
						else
						{
							// j keeps counting across all files of one definition, and the
							// do/while skips numbers already stored for this task. Example: when
							// Photo (1).jpg exists, the first two new files become Photo (2).jpg
							// and Photo (3).jpg.
							var j = 1;
							foreach (var k in i.Editor.Value)
							{
								var fileInfo = new FileInfo(k);
								var file = default(FileToUpload);
								do file = new FileToUpload { Name = Tools.Arguments("{0} ({1}){2}", i.Name, j++, fileInfo.Extension), MaxDimension = i.MaxDimension, FileInfo = fileInfo };
								while (file.Exists(id.Value.ToString()));
								filesToUpload.Add(file);
							}
						}
					else if (i.Single)
					{
						var fileInfo = new FileInfo(i.Recorder.Value[0]);
						filesToUpload.Add(new FileToUpload { Name = Tools.Arguments("{0}{1}", i.Name, fileInfo.Extension), MaxDimension = i.MaxDimension, FileInfo = fileInfo });
					}
					else
					{
						// This is the same numbering as the image branch, applied to the recorded
						// files.
						var file = default(FileToUpload);
						var j = 1;
						foreach (var k in i.Recorder.Value)
						{
							var fileInfo = new FileInfo(k);
							do file = new FileToUpload { Name = Tools.Arguments("{0} ({1}){2}", i.Name, j++, fileInfo.Extension), MaxDimension = i.MaxDimension, FileInfo = fileInfo };
							while (file.Exists(id.Value.ToString()));
							filesToUpload.Add(file);
						}
					}
				}
		}

		/// <summary>
		/// The files are uploaded only after the base save, keyed by the task id.
		/// </summary>
		protected override void ProcessSave()
		{
			base.ProcessSave();

			foreach (var i in filesToUpload)
				i.Upload(id.Value.ToString());
		}

		/// <summary>
		/// The duration defaults to the task's scheduled duration, or the process task's default
		/// duration when that is null. A missing task row raises RecordNotFoundException. After
		/// that each route loads its own defaults.
		/// </summary>
		protected override void SetData()
		{
			base.SetData();

			var sql = Tools.Arguments(@"
					select isnull(T1.SchDuration, T2.DflExcDuration) SchDuration
					from Tasks T1
						join PrcTasks T2 on T2.Id = T1.PrcTaskId
					where T1.Id = {0}
				", 
				id.SqlValue);

			var taskRow = Tools.GetDataRow(sql, Settings.Server);

			if (taskRow != null)
				executionPage.excDuration.Value = Tools.ToDecimal(taskRow["SchDuration"]);
			else
				throw new RecordNotFoundException();

			foreach (var j in routes)
				j.SetData();
		}

		/// <summary>
		/// Each temp table is created if it does not exist and otherwise emptied, so a reused
		/// session starts without leftover rows.
		/// </summary>
		protected override string SqlCreateSubtables()
		{
			return base.SqlCreateSubtables() + @"
					if object_id('tempdb..#ExcTask_Routes') is null
						create table #ExcTask_Routes
						(
							PrcTaskId dtPrcTaskId not null,
							DlnDtTime dtDtTime,
							SchDtTime dtDtTime,
							SchDuration dtHours,
							EmployeeId dtEmployeeId,
							Notes dtNotes
						)
					else
						delete #ExcTask_Routes

					if object_id('tempdb..#ExcTask_SgsEmployees') is null
						create table #ExcTask_SgsEmployees
						(
							PrcTaskId dtPrcTaskId not null,
							EmployeeId dtEmployeeId not null
						)
					else
						delete #ExcTask_SgsEmployees
				";
		}

		/// <summary>
		/// Starts with a delete and adds one insert per checked route. SchDtTime and SchDuration
		/// are always inserted as null.
		/// </summary>
		protected virtual string SqlRefillRoutes()
		{
			var result = @"delete #ExcTask_Routes";

			foreach (var i in routes.Where(x => x.Checked))
				result += Tools.Arguments(@"
						insert into #ExcTask_Routes (PrcTaskId, DlnDtTime, SchDtTime, SchDuration, EmployeeId, Notes)
						values ({0}, {1}, null, null, {2}, {3})
					", 
					new object[] { Tools.ToSql(i.DstPrcTaskId.Value.Id), i.DlnDtTime.SqlValue, i.EmployeeId.SqlValue, i.Notes.SqlValue });

			return result;
		}

		/// <summary>
		/// The route refill runs only when StandardRouting is true, although its SQL is built
		/// either way. Any error raised inside the try block goes to spErrHandler.
		/// </summary>
		protected override string SqlSave()
		{
			return Tools.Arguments(@"
					begin try
						if {4} = 1
						begin
							{3}
						end

						execute spExcTask {0}, {1}, {2}
					end try
					begin catch
						execute spErrHandler
					end catch
				", 
				Tools.ToSql(id.Value), executionPage.notes.SqlValue, executionPage.excDuration.SqlValue, SqlRefillRoutes(), Tools.ToSql(StandardRouting));
		}

		/// <summary>
		/// Looks first for this task's own deadline when its process task matches dstPrcTaskId.
		/// When that finds no row or a null value, it asks spDflTskDeadline for a default.
		/// </summary>
		protected virtual DateTime? GetDestinationTaskDeadline(int dstPrcTaskId)
		{
			var result = Tools.ToDateTime(Tools.GetDataCell(Tools.Arguments(@"
					select DlnDtTime
					from Tasks
					where Id = {0}
						and PrcTaskId = {1}
				", Tools.ToSql(id.Value), Tools.ToSql(dstPrcTaskId)), Settings.Server));

			if (result != null)
				return result;
			else
				return Tools.ToDateTime(Tools.GetDataCell(Tools.Arguments(@"spDflTskDeadline {0}, 1, null", Tools.ToSql(dstPrcTaskId)), Settings.Server));
		}

		/// <summary>
		/// The default employee comes from spDflTskEmployee for the destination task within the
		/// current process.
		/// </summary>
		protected virtual int? GetDestinationTaskEmployee(int dstPrcTaskId)
		{
			return Tools.ToInt(Tools.GetDataCell(Tools.Arguments(@"spDflTskEmployee {0}, {1}, 1, null", Tools.ToSql(dstPrcTaskId), Tools.ToSql(processId.Value.Id)), Settings.Server));
		}

		protected enum SearchBy
		{
			RouteName,
			DestinationTaskName,
			DestinationTaskCode,
			DestinationTaskCstNamespace
		}

		/// <summary>
		/// A derived class returning false skips the route SQL in SqlSave, the selectors and the
		/// check coordination inside Route.
		/// </summary>
		protected virtual bool StandardRouting
		{
			get { return true; }
		}

		protected Route GetRoute(string searchFor, SearchBy searchBy)
		{
			return GetRoute(routes, searchFor, searchBy);
		}

		protected Route TryGetRoute(string searchFor, SearchBy searchBy)
		{
			return TryGetRoute(routes, searchFor, searchBy);
		}

		/// <summary>
		/// Works like TryGetRoute but throws, with searchFor in the message, when nothing matches.
		/// </summary>
		protected static Route GetRoute(List<Route> routes, string searchFor, SearchBy searchBy)
		{
			var result = TryGetRoute(routes, searchFor, searchBy);

			if (result == null)
				throw new Exception(Tools.Arguments(R.xRoute_0_does_not_exist, searchFor));

			return result;
		}

		/// <summary>
		/// Returns the first match in route order, or null. Any SearchBy value other than the first
		/// three compares CstNamespace.
		/// </summary>
		protected static Route TryGetRoute(List<Route> routes, string searchFor, SearchBy searchBy)
		{
			if (searchBy == SearchBy.RouteName)
				return routes.FirstOrDefault(x => x.Name == searchFor);
			else if (searchBy == SearchBy.DestinationTaskName)
				return routes.FirstOrDefault(x => x.DstPrcTaskId.Name == searchFor);
			else if (searchBy == SearchBy.DestinationTaskCode)
				return routes.FirstOrDefault(x => x.DstPrcTaskId.Code == searchFor);
			else
				return routes.FirstOrDefault(x => x.DstPrcTaskId.CstNamespace == searchFor);
		}

		/// <summary>
		/// Www_Name is required whenever Www_Notes, Www_Attachments or Www_Action has a value.
		/// </summary>
		protected override void ValidateParameters()
		{
			if (!Tools.HasValue(Www_Name) && (Tools.HasValue(Www_Notes) || Tools.HasValue(Www_Attachments) || Tools.HasValue(Www_Action)))
				throw new Exception(R.xAutomation_parameter_Www_Name_is_not_specified_thogh_other_Www_parameters_are_specified);
		}

		/// <summary>
		/// For both Execute_ parameters, 0 omits the field, 1 shows it disabled, 2 makes it
		/// optional, and any other value makes it required and editable.
		/// </summary>
		[TaskParameter("2")]
		protected int Execute_Notes { get; set; }

		[TaskParameter("3")]
		protected int Execute_Duration { get; set; }

		[TaskParameter("")]
		protected string Www_Name { get; set; }

		[TaskParameter("")]
		protected string Www_Notes { get; set; }

		[TaskParameter("")]
		protected string Www_Attachments { get; set; }

		[TaskParameter("")]
		protected string Www_Action { get; set; }

		[TaskParameter("30")]
		protected int Www_TrackingUrlExpirationDays { get; set; }

		protected class Execution: Page
		{
			public Hours.Editor excDuration = new Hours.Editor(R.duration);
			public Notes.Editor notes = new Notes.Editor(Optimum.Library.Texts.notes);

			public Execution():
				base(R.execution)
			{
			}

			protected override void CreatePage()
			{
				excDuration.Optional = ((Execute)Activity).Execute_Duration == 2;
				excDuration.Enabled = ((Execute)Activity).Execute_Duration != 1;
				notes.Optional = ((Execute)Activity).Execute_Notes == 2;
				notes.Enabled = ((Execute)Activity).Execute_Notes != 1;
			}
		}

		class Attachments: Page
		{
			public Attachments():
				base(R.attachments)
			{
			}

			/// <summary>
			/// An mp3 definition gets a voice recorder. Any other definition gets an image editor,
			/// in signature style when the lowercased name contains R.signature. Single passes a
			/// limit of 1, otherwise null.
			/// </summary>
			protected override void CreatePage()
			{
				foreach (var i in ((Execute)Activity).attachments)
					if (i.Extension.ToLower() == VoiceExtension)
					{
						if (i.Single)
							i.Recorder = new VoiceRecorder(i.Name, i.Extension.ToLower(), 1, false) { Optional = !i.Required };
						else
							i.Recorder = new VoiceRecorder(i.Name, i.Extension.ToLower(), null, false) { Optional = !i.Required };

						AddFragment(new Entry(i.Recorder));
					}
					else
					{
						var editorStyle = i.Name.ToLower().Contains(R.signature) ? ImageEditorStyle.Signature : ImageEditorStyle.Photo;

						if (i.Single)
							i.Editor = new ImageEditor(i.Name, i.Extension.ToLower(), 1, false, editorStyle) { Optional = !i.Required };
						else
							i.Editor = new ImageEditor(i.Name, i.Extension.ToLower(), null, false, editorStyle) { Optional = !i.Required };

						AddFragment(new Entry(i.Editor));
					}
			}
		}

		class Routes: Page
		{
			public Routes():
				base(R.route)
			{
			}

			protected override void CreatePage()
			{
				foreach (var i in ((Execute)Activity).routes)
					AddFragment(i);
			}
		}

		/// <summary>
		/// Shows one outgoing route: an optional selector or header, the read-only destination
		/// task, deadline, employee and notes.
		/// </summary>
		protected class Route: AndroidX.Fragment.App.Fragment
		{
			/// <summary>
			/// Id of the vertical layout that receives this route's child fragments.
			/// </summary>
			const int InitialId = 2000;
			GroupSeparator groupSeparator;
			Wrk.PrcTaskId.Reader dstPrcTaskId;
			DtTime.Editor dlnDtTime;
			Org.EmployeeId.Editor employeeId;
			Notes.Editor notes;
			Entry dstPrcTaskIdEntry, dlnDtTimeEntry, employeeIdEntry, notesEntry;

			Execute parent;
			EmpAsgMethod.Option empAsgMethod;

			/// <summary>
			/// A named route gets a plain header. With StandardRouting and more than one route,
			/// that header is replaced by a radio selector under OneTask, or by a checkbox under
			/// FewTasks or when the route has a group.
			/// </summary>
			public Route(Execute parent, int prcTaskId, string prcTskName, int? prcTskColor, bool ntsRequired, string rtGroup, string rtName, int rtCount, EmpAsgMethod.Option empAsgMethod, string cstNamespace)
			{
				this.parent = parent;
				this.empAsgMethod = empAsgMethod;

				Name = rtName;
				Group = rtGroup.ToUpper();
				Terminator = cstNamespace == TerminatorNamespace;

				if (Tools.HasValue(rtName))
					groupSeparator = new GroupSeparator(rtName);

				if (parent.StandardRouting && rtCount > 1)
					if (parent.routing == Routing.Option.OneTask)
					{
						groupSeparator = new GroupSeparator(GroupSeparatorStyle.RadioButton, rtName);
						groupSeparator.CheckedChanged += groupSeparator_CheckedChanged;
					}
					else if (parent.routing == Routing.Option.FewTasks || Tools.HasValue(Group))
					{
						groupSeparator = new GroupSeparator(GroupSeparatorStyle.CheckBox, rtName);
						groupSeparator.CheckedChanged += groupSeparator_CheckedChanged;
					}

				dstPrcTaskId = new Wrk.PrcTaskId.Reader(R.task);
				dstPrcTaskId.Value = IdValue.Create(prcTaskId, prcTskName, prcTskColor);

				dlnDtTime = new DtTime.Editor(R.dlnDtTime);
				dlnDtTime.Optional = true;
				// Deadline and employee can be edited only under Manual assignment.
				dlnDtTime.Enabled = empAsgMethod == Wrk.EmpAsgMethod.Option.Manual;

				employeeId = new Org.EmployeeId.Editor(R.employeeId);
				employeeId.Enabled = empAsgMethod == Wrk.EmpAsgMethod.Option.Manual;
				// The employee lookup is limited to the rows fPrcTskEmployees returns for the
				// destination process task.
				employeeId.SqlWhere += Tools.Arguments(@"Employees.Id in (select EmployeeId from fPrcTskEmployees({0}, null))", Tools.ToSql(prcTaskId));

				notes = new Notes.Editor(Optimum.Library.Texts.notes);
				notes.Optional = !ntsRequired;
			}

			public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				ScrollView result = null;

				try
				{
					result = new ScrollView(Activity);
					result.FillViewport = true;

					var root = new LinearLayout(Activity);
					root.Orientation = Android.Widget.Orientation.Vertical;
					root.Id = InitialId;
					result.AddView(root);

					var transaction = ChildFragmentManager.BeginTransaction();

					if (groupSeparator != null)
						transaction.Add(InitialId, groupSeparator);

					transaction
						.Add(InitialId, dstPrcTaskIdEntry = new Entry(DstPrcTaskId))
						.Add(InitialId, dlnDtTimeEntry = new Entry(DlnDtTime))
						.Add(InitialId, employeeIdEntry = new Entry(EmployeeId))
						.Add(InitialId, notesEntry = new Entry(Notes))
						.Commit();

					// Reassigning the current value applies the show or hide state to the entries
					// that were just added.
					Checked = Checked;
				}
				catch (Exception exception)
				{
					Messaging.ShowError(exception);
				}

				return result;
			}

			/// <summary>
			/// Reapplying the selector's new value runs the setter, which updates the other routes.
			/// </summary>
			void groupSeparator_CheckedChanged(object sender, EventArgs e)
			{
				try
				{
					Checked = Checked;
				}
				catch (Exception exception)
				{
					Messaging.ShowError(exception);
				}
			}

			public void SetData()
			{
				try
				{
					dlnDtTime.Value = parent.GetDestinationTaskDeadline(DstPrcTaskId.Value.Id);

					// Under SelfAssignment no default employee is loaded.
					if (empAsgMethod != Wrk.EmpAsgMethod.Option.SelfAssignment)
						employeeId.Value = parent.GetDestinationTaskEmployee(DstPrcTaskId.Value.Id);
				}
				catch (Exception exception)
				{
					Messaging.ShowError(exception);
				}
			}

			public bool Checked
			{
				get
				{
					// A route without a selector is always checked.
					return groupSeparator?.Checked ?? true;
				}

				set
				{
					if (groupSeparator != null)
						groupSeparator.Checked = value;

					dlnDtTime.Enabled = value && empAsgMethod == Wrk.EmpAsgMethod.Option.Manual;
					employeeId.Enabled = value && empAsgMethod == Wrk.EmpAsgMethod.Option.Manual;
					notes.Enabled = value;

					// The guard skips fragment work while the route is not attached to an
					// activity.
					if (parent.StandardRouting && Activity?.SupportFragmentManager != null)
					{
						var transaction = ChildFragmentManager.BeginTransaction();

						if (value)
						{
							// OneTask unchecks every other route. The other options uncheck routes
							// in other groups, and AllTasks also checks the rest of this group.
							// Example: with groups A(a1, a2) and B(b1), checking a1 unchecks b1
							// and checks a2. The setter a2 then runs finds nothing left to change.
							if (parent.routesPage != null)
								if (parent.routing == Routing.Option.OneTask)
								{
									foreach (var i in parent.routes.Where(x => x != this && x.Checked))
										i.Checked = false;
								}
								else
								{
									foreach (var i in parent.routes.Where(x => x.Group != Group && x.Checked))
										i.Checked = false;

									if (parent.routing == Routing.Option.AllTasks)
									{
										foreach (var j in parent.routes.Where(x => x.Group == Group && !x.Checked))
											j.Checked = true;
									}
								}

							transaction
								.Show(dstPrcTaskIdEntry)
								.Show(dlnDtTimeEntry)
								.Show(employeeIdEntry)
								.Show(notesEntry);
						}
						else
						{
							// Under AllTasks, unchecking one route unchecks its whole group. This
							// route is already unchecked above, so it is not revisited.
							if (parent.routesPage != null)
								if (parent.routing == Routing.Option.AllTasks)
								{
									foreach (var i in parent.routes.Where(x => x.Group == Group && x.Checked))
										i.Checked = false;
								}

							transaction
								.Hide(dstPrcTaskIdEntry)
								.Hide(dlnDtTimeEntry)
								.Hide(employeeIdEntry)
								.Hide(notesEntry);
						}

						transaction.Commit();
					}
				}
			}

			public string Name { get; }
			public string Group { get; }
			public bool Terminator { get; }
			public Wrk.PrcTaskId.Reader DstPrcTaskId { get { return dstPrcTaskId; } }
			public DtTime.Editor DlnDtTime { get { return dlnDtTime; } }
			public Org.EmployeeId.Editor EmployeeId { get { return employeeId; } }
			public Notes.Editor Notes { get { return notes; } }
		}

		/// <summary>
		/// Editor or Recorder is set by the Attachments page, depending on the extension.
		/// </summary>
		public class Attachment
		{
			public string Name;
			public string Extension;
			public bool Single;
			public bool Required;
			public int? MaxDimension;

			public ImageEditor Editor;
			public VoiceRecorder Recorder;
		}

		/// <summary>
		/// Each operation builds a library attachment for module Wrk, object Tasks, the given
		/// record id and Name.
		/// </summary>
		public class FileToUpload
		{
			public string Name;
			public int? MaxDimension;
			public FileInfo FileInfo;

			public void Upload(string recordId)
			{
				CreateAttachment(recordId).Upload(FileInfo, MaxDimension);
			}

			public void ValidateSize(string recordId)
			{
				CreateAttachment(recordId).ValidateSize(FileInfo, MaxDimension);
			}

			public bool Exists(string recordId)
			{
				return CreateAttachment(recordId).Exists;
			}

			Optimum.Library.Attachment CreateAttachment(string recordId)
			{
				return new Optimum.Library.Attachment("Wrk", "Tasks", recordId, Name);
			}
		}
	}
}
