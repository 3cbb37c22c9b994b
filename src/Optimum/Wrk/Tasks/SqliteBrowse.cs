/*
 * Shows the current user's open workflow tasks in a grouped list that is cached in SQLite, and
 * lets the user execute them, act on them and start new processes. The list comes from SqlSelect:
 * RefreshAndNotify loads it into the local table, posts a notification for flagged tasks and
 * rebuilds the attachable-file table, then redraws the activity held in the static Instance.
 * GetListItemView draws each row and its group header, and the header and execute-button clicks
 * act on ids stored as view tags. Barcodes from a hardware scanner or the camera fill the search
 * box through FillSearchView. StartProcess runs a server script and then opens an Execute
 * activity; OnActivityResult cleans up afterwards with the remembered processId.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content.Resources;
using ZXing;
using ZXing.Mobile;
using Optimum.Library;
using Optimum.Wrk;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Optimum.Wrk.Tasks
{
	[Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
	[Permission("Mbl.Tasks")]
	class SqliteBrowse : SqliteBrowseActivity<SqliteBrowse.Wrk_Tasks_Row>, IDetail, IItemLongClick
	{
		/// <summary>
		/// Row shape of the local SQLite cache filled from SqlSelect, with one property per
		/// selected column. Date, employee and colour are kept as strings and parsed on demand by
		/// the Get methods.
		/// </summary>
		public class Wrk_Tasks_Row : ISqliteRow
		{
			/// <summary>
			/// Process priority, or the task's own priority when the process priority equals the
			/// Normal option.
			/// </summary>
			public int Priority { get; set; }
			/// <summary>
			/// 0 assigned, 1 deadline, 2 scheduled, 3 executed (from the CASE in SqlSelect, which
			/// checks 3 before 2); 4 cannot occur because the query keeps only unexecuted tasks.
			/// </summary>
			public int DtType { get; set; }
			[SQLite.PrimaryKey] public int Id { get; set; }
			public string Name { get; set; }
			/// <summary>
			/// Row number from SqlSelect plus 1000000, so it orders rows by group, priority, date
			/// and id.
			/// </summary>
			public string PrcTskName { get; set; }
			public string PrcDescription { get; set; }
			public string PrcName { get; set; }
			/// <summary>
			/// Scheduled time, or the deadline when no time is scheduled; parsed by GetDtTime.
			/// </summary>
			public string DtTime { get; set; }
			/// <summary>
			/// 0 when the task has a scheduled time, 1 when DtTime came from the deadline.
			/// </summary>
			public int DtTmGray { get; set; }
			public string EmployeeId { get; set; }
			public string CstNamespace { get; set; }
			public string? Notes { get; set; }
			public int GnrPurpose { get; set; }
			public int ProcedureId { get; set; }
			public int ProcessId { get; set; }
			public int PrcTaskId { get; set; }
			public int Executed { get; set; }
			/// <summary>
			/// 1 when at least one TskNotifications row exists for the task, otherwise 0.
			/// </summary>
			public int Notifications { get; set; }
			public int Routing { get; set; }
			public int PrlPrcJoin { get; set; }
			public string? PrcTskColor { get; set; }
			/// <summary>
			/// 0 = scheduled up to the end of today or not scheduled, 1 = up to the end of this
			/// week, 2 = later; used as an index into FullGroupsList.
			/// </summary>
			public int GroupId { get; set; }
			/// <summary>
			/// Case-insensitive match against the formatted id, names, description, formatted date
			/// and notes. The id and date texts are compared with the filter as given or lowered,
			/// not lowered themselves.
			/// </summary>
			public bool MatchFilter(string filterText)
			{
				return 
					Tools.Format<TaskId.Reader>(Id).Contains(filterText) || 
					Tools.HasValue(PrcTskName) && PrcTskName.ToLower().Contains(filterText.ToLower()) ||
					Tools.HasValue(PrcDescription) && PrcDescription.ToLower().Contains(filterText.ToLower()) ||
					Tools.HasValue(PrcName) && PrcName.ToLower().Contains(filterText.ToLower()) ||
					GetDtTime().HasValue && Tools.Format<Date.Editor>(GetDtTime()).Contains(filterText.ToLower()) ||
					Tools.HasValue(Notes) && Notes.ToLower().Contains(filterText.ToLower());
			}
			/// <summary>
			/// Returns null for an empty or non-numeric value, which the list treats as "not
			/// assigned to an employee".
			/// </summary>
			public int? GetEmployeeId()
			{
				if (int.TryParse(EmployeeId, out var result))
					return result;
				else
					return null;
			}
			public DateTime? GetDtTime()
			{
				if (DateTime.TryParse(DtTime, out DateTime result))
					return result;
				else
					return null;
			}
			public int? GetPrcTskColor()
			{
				if (int.TryParse(PrcTskColor, out int result))
					return result;
				else
					return null;
			}
		}
		/// <summary>
		/// Group titles indexed by Wrk_Tasks_Row.GroupId, so the order must match 0/1/2 in
		/// SqlSelect.
		/// </summary>
		public static List<string> FullGroupsList = new List<string>() { R.today, R.thisWeek, R.later };
		/// <summary>
		/// Extra set on the notification's intent; OnResume reads it to open the list with only new
		/// tasks shown.
		/// </summary>
		const string IntentNewTasksOnly = "IntentNewTasksOnly";
		const string ContactsCustomNamespace = "Optimum.Trd.Processes.Contacts";
		const string ContactsPlanCustomNamespace = "Optimum.Trd.Processes.Contacts.Plan";
		/// <summary>
		/// Characters collected from a hardware scanner until the suffix key arrives.
		/// </summary>
		private string barCode = string.Empty;
		/// <summary>
		/// The resumed activity, so the static RefreshAndNotify can redraw it; cleared in OnPause.
		/// </summary>
		private static SqliteBrowse? Instance = null;
		private XAction switchTaskFilter;
		/// <summary>
		/// Process created by StartProcess, passed to spDltEmpProcess when the Execute activity
		/// returns.
		/// </summary>
		private int? processId = null;
		private Scanner _scanner;
		private MediaPlayer _player;
		/// <summary>
		/// The base gets a lambda rather than a string, so each evaluation rebuilds SqlSelect with
		/// the current date.
		/// </summary>
		public SqliteBrowse() : base(() => SqlSelect, false) { Language.SetUiLanguage(Settings.Language); }

		private void groupView_Click(object? sender, EventArgs e)
		{
			try
			{
				// The group id was stored in the tag by GetListItemView. Ids 0 and 1 toggle their
				// own setting, and any other id toggles group 2.
				var groupId = Tools.ToInt(((LinearLayout)sender).GetTag(Resource.Id.linearLayoutGroup)).Value;
				if (groupId == 0)
					Settings.TasksExpandGroup0 = !Settings.TasksExpandGroup0;
				else if (groupId == 1)
					Settings.TasksExpandGroup1 = !Settings.TasksExpandGroup1;
				else
					Settings.TasksExpandGroup2 = !Settings.TasksExpandGroup2;
				Refresh(false);
			}
			catch (Exception exception) { Messaging.ShowError(exception); }
		}

		private void execute_Click(object? sender, EventArgs e)
		{
			try
			{
				if (!Settings.NetworkConnected)
					throw new Exception(Resx.Optimum.Settings.xNo_network_available);
				// The tag holds the task id set by GetListItemView; First throws when the task is
				// no longer in the cache, and the error is shown.
				var taskId = Tools.ToInt(((ImageButton)sender).GetTag(Resource.Id.imageButtonExecute)).Value;
				var row = Settings.Sqlite.Table<Wrk_Tasks_Row>().AsEnumerable().First(x => x.Id == taskId);
				if (CanExecuteTask(row.CstNamespace))
					Module.StartCustomExecuteActivity(this, row.Id, row.CstNamespace);
			}
			catch (Exception exception) { Messaging.ShowError(exception); }
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			// Keys from a hardware scanner are collected until the suffix key arrives. The buffer
			// is cleared even when the search fails. Other keys are passed to the base class.
			if (Settings.IsBarCodeCharacter((char)e.UnicodeChar))
				barCode += e.DisplayLabel;
			else if (Settings.IsBarCodeSuffix((char)e.UnicodeChar))
			{
				try
				{
					FillSearchView(barCode);
				}
				catch (Exception exception) { Messaging.ShowError(exception); }
				finally { barCode = string.Empty; }
			}
			else
				return base.OnKeyDown(keyCode, e);
			// Scanner keys are consumed here, so the base class never sees them.
			return true;
		}

		protected override void OnResume()
		{
			try
			{
				base.OnResume();
				Refresh(false);
				Instance = this;
				// Setting the label to newTasks first makes SwitchTaskFilter take its "show new
				// only" branch, whatever state the filter was in. Removing the extra keeps a later
				// resume from applying it again.
				if (Intent.GetBooleanExtra(IntentNewTasksOnly, false))
				{
					switchTaskFilter.Text = R.newTasks;
					SwitchTaskFilter();
					Intent.RemoveExtra(IntentNewTasksOnly);
				}
			}
			catch (Exception exception) { Messaging.ShowError(exception); }
		}

		protected override void OnPause()
		{
			try
			{
				base.OnPause();
				// Stops RefreshAndNotify from redrawing an activity that is not in the foreground.
				Instance = null;
			}
			catch (Exception exception) { Messaging.ShowError(exception); }
		}

		/// <summary>
		/// Each row view holds its own group header, which is shown only on the first row of its
		/// group in GetList order. For example, a group 0 with 5 rows, 2 of them with Notifications
		/// = 1, is titled "R.today (2/5)". Collapsing a group hides the content of its rows but
		/// keeps the header.
		/// </summary>
		protected override View? GetListItemView(int position, View? view, ViewGroup? parent)
		{
			var isNewView = view == null;
			if (isNewView) view = LayoutInflater.Inflate(Resource.Layout.sqlite_browse_wrk_tasks, null);
			var row = this[position];
			var group = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutGroup);
			var groupTitleIndicator = view.FindViewById<ImageView>(Resource.Id.imageViewGroupTitleIndicator);
			var groupTitleText = view.FindViewById<TextView>(Resource.Id.textViewGroupTitle);
			var content = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutContent);
			var priority = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutPriority);
			var priorityImage = view.FindViewById<ImageView>(Resource.Id.imageViewPriority);
			var title = view.FindViewById<TextView>(Resource.Id.textViewTitle);
			var notes = view.FindViewById<TextView>(Resource.Id.textViewNotes);
			var description = view.FindViewById<TextView>(Resource.Id.textViewDescription);
			var process = view.FindViewById<TextView>(Resource.Id.textViewProcess);
			var procedure = view.FindViewById<TextView>(Resource.Id.textViewProcedure);
			var datePart = view.FindViewById<TextView>(Resource.Id.textViewDate);
			var timePart = view.FindViewById<TextView>(Resource.Id.textViewTime);
			var notificationsIconView = view.FindViewById<ImageView>(Resource.Id.imageViewNotifications);
			var assignedIconView = view.FindViewById<ImageView>(Resource.Id.imageViewAssigned);
			var dateTypeIconView = view.FindViewById<ImageView>(Resource.Id.imageViewDtType);
			var executeIconView = view.FindViewById<ImageButton>(Resource.Id.imageButtonExecute);
			StateListDrawable droid;
			var rowsInGroup = GetList.Where(x => x.GroupId == row.GroupId).ToList();
			if (rowsInGroup.First() == row)
			{
				group.Visibility = ViewStates.Visible;
				droid = new StateListDrawable();
				droid.AddState(new int[] { Android.Resource.Attribute.StatePressed }, ResourcesCompat.GetDrawable(Resources, Resource.Color.GroupBackgroundPressed, null));
				droid.AddState(new int[] { Android.Resource.Attribute.StateActivated }, ResourcesCompat.GetDrawable(Resources, Resource.Color.GroupBackgroundFocused, null));
				droid.AddState(System.Array.Empty<int>(), ResourcesCompat.GetDrawable(Resources, Resource.Color.GroupBackground, null));
				group.Background = droid;
				group.SetTag(Resource.Id.linearLayoutGroup, row.GroupId);
				groupTitleText.Text = $"{FullGroupsList[row.GroupId]} ({rowsInGroup.Where(x => x.Notifications == 1).Count()}/{rowsInGroup.Count})";
			}
			else
				group.Visibility = ViewStates.Gone;
			// Expanded state is kept per group in Settings, and groupView_Click flips it.
			if (row.GroupId == 0 ? Settings.TasksExpandGroup0 : row.GroupId == 1 ? Settings.TasksExpandGroup1 : Settings.TasksExpandGroup2)
			{
				content.Visibility = ViewStates.Visible;
				groupTitleIndicator.SetImageResource(Resource.Drawable.collapse);
			}
			else
			{
				content.Visibility = ViewStates.Gone;
				groupTitleIndicator.SetImageResource(Resource.Drawable.expand);
			}
			var dt = row.GetDtTime();
			// Colour precedence: the task's own colour, then yellow for no date or today, red for
			// a past date, and white for a future date.
			System.Drawing.Color backColor = System.Drawing.Color.White;
			if (row.GetPrcTskColor().HasValue) 
				backColor = Tools.ToColor(row.GetPrcTskColor()).Value;
			else if (!dt.HasValue || dt.Value.Date == DateTime.Today)
				backColor = Colors.YellowBackground;
			else if (dt.Value.Date < DateTime.Today)
				backColor = Colors.RedBackground;
			droid = new StateListDrawable();
			droid.AddState(new int[] { Android.Resource.Attribute.StatePressed }, ResourcesCompat.GetDrawable(Resources, Resource.Color.ContentBackgroundPressed, null));
			droid.AddState(System.Array.Empty<int>(), new ColorDrawable(Tools.ToAndroid(backColor)));
			priority.Background = droid;
			// Low and Normal have their own images; any other value shows the high-priority image.
			if (row.Priority == (int)Priority.Option.Low)
				priorityImage.SetImageResource(Resource.Drawable.priorityLow);
			else if (row.Priority == (int)Priority.Option.Normal)
				priorityImage.SetImageResource(Android.Resource.Color.Transparent);
			else
				priorityImage.SetImageResource(Resource.Drawable.priorityHigh);
			title.Text = Tools.Format<TaskId.Reader>(row.Id);
			// Process name is shown only for tasks whose GnrPurpose converts to false.
			if (!Tools.ToBool(row.GnrPurpose).Value)
			{
				process.Visibility = ViewStates.Visible;
				process.Text = row.PrcTskName;
			}
			else
				process.Visibility = ViewStates.Gone;
			if (Tools.HasValue(row.Notes))
			{
				notes.Visibility = ViewStates.Visible;
				notes.Text = row.Notes;
			}
			else
				notes.Visibility = ViewStates.Gone;
			description.Text = row.PrcDescription;
			procedure.Text = row.PrcName;
			// A missing date and today's date both read as R.today; only other days are formatted.
			if (dt.HasValue && dt.Value.Date != DateTime.Today)
				datePart.Text = Tools.Format<Date.Editor>(dt);
			else
				datePart.Text = R.today;
			// Time appears only when the value has a time of day; a task due at 14:30 shows it,
			// one at exactly midnight does not.
			if (dt.HasValue && dt.Value != dt.Value.Date)
				timePart.Text = Tools.Format<Time.Editor>(dt);
			else
				timePart.Text = null;
			if (row.Notifications == 0)
				notificationsIconView.SetImageResource(Resource.Drawable.at_hide);
			else
				notificationsIconView.SetImageResource(Resource.Drawable.at_show);
			// A task with an employee shows at_hide; an unassigned task shows annotate.
			if (row.GetEmployeeId().HasValue)
				assignedIconView.SetImageResource(Resource.Drawable.at_hide);
			else
				assignedIconView.SetImageResource(Resource.Drawable.annotate);
			// Values outside 0-3 leave the image as it was.
			if (row.DtType == 0)
				dateTypeIconView.SetImageResource(Resource.Drawable.dateAssign);
			else if (row.DtType == 1)
				dateTypeIconView.SetImageResource(Resource.Drawable.dateDeadline);
			else if (row.DtType == 2)
				dateTypeIconView.SetImageResource(Resource.Drawable.calendar);
			else if (row.DtType == 3)
				dateTypeIconView.SetImageResource(Resource.Drawable.calendarX);
			if (CanExecuteTask(row.CstNamespace))
				executeIconView.Visibility = ViewStates.Visible;
			else
				executeIconView.Visibility = ViewStates.Gone;
			executeIconView.SetTag(Resource.Id.imageButtonExecute, row.Id);
			// Handlers are attached only when the view is inflated. They read the tags, which are
			// reset on every bind, so recycled views need no new handlers, and attaching again
			// would run them twice.
			if (isNewView)//runs only once
			{
				group.Click += groupView_Click;
				executeIconView.Click += execute_Click;
			}
			return view;
		}

		/// <summary>
		/// Runs after any child activity returns, whatever the request or result code. It removes
		/// the employee process started by StartProcess and reloads the list.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent? data)
		{
			try
			{
				base.OnActivityResult(requestCode, resultCode, data);
				Tools.Execute($"spDltEmpProcess {Tools.ToSql(processId)}", Settings.Server);
				Refresh();
			}
			catch (Exception exception) { Messaging.ShowError(exception); }
		}

		protected override List<XAction> CreateActions()
		{
			var result = base.CreateActions();
			// switchTaskFilter is assigned here, so this must run before OnResume or
			// SwitchTaskFilter uses the field.
			result.Add(switchTaskFilter = new XAction(R.newTasks, Resource.Drawable.task_show, new Action(SwitchTaskFilter)));
			result.Add(new XAction(R.scanDocument, Resource.Drawable.barcodeblue, new Action(ScanWithDeviceCamera)));
			// One action per procedure that allows manual start; building these queries the server
			// each time actions are created.
			result.AddRange(StartableProcedures.Where(x => x.MnlPrcStart).Select(x => new XAction(Tools.Arguments("{0} - {1}", x.Name, x.FirstTaskName), Resource.Drawable.startProcess, new Action(() => { StartProcess(x.Id, Tools.Arguments("{0} - {1}", x.Name, x.FirstTaskName), x.FirstTaskCstNamespace); }))).ToList());
			return result;
		}

		public override void Refresh()
		{
			// Set before RefreshAndNotify so that its final redraw reaches this activity.
			Instance = this;
			RefreshAndNotify();
		}

		public override void DoItemClick(int position)
		{
			var item = this[position];
			Module.StartCustomActionActivity<Detail>(this, item.Id, item.CstNamespace);
		}

		/// <summary>
		/// Execute is offered only when a matching Execute subclass exists. Attachments are offered
		/// only when RefreshAddableAttachments stored entries for this task.
		/// </summary>
		public void DoItemLongClick(int position)
		{
			var item = this[position];
			List<ChoiceDialog.IconItem> items = new();
			if (CanExecuteTask(item.CstNamespace))
				items.Add(new ChoiceDialog.IconItem(R.execute, Resource.Drawable.execute, () => Module.StartCustomExecuteActivity(this, item.Id, item.CstNamespace)));
			items.Add(new ChoiceDialog.IconItem(R.selfassign, Resource.Drawable.dateDeadline, () => Module.StartCustomActionActivity<Selfassign>(this, item.Id, item.CstNamespace)));
			items.Add(new ChoiceDialog.IconItem(R.transfer, Resource.Drawable.transfer, () => Module.StartCustomActionActivity<Transfer>(this, item.Id, item.CstNamespace)));
			items.Add(new ChoiceDialog.IconItem(R.schedule, Resource.Drawable.calendarX, () => Module.StartCustomActionActivity<Schedule>(this, item.Id, item.CstNamespace)));
			items.Add(new ChoiceDialog.IconItem(R.addNotes, Resource.Drawable.addNotes, () => Module.StartCustomActionActivity<AddNotes>(this, item.Id, item.CstNamespace)));
			if (Settings.Sqlite.Table<AddableAttachment>().Any(x => x.TaskId == item.Id))
				items.Add(new ChoiceDialog.IconItem(R.addAttachments, Resource.Drawable.addDocs, () => Module.StartCustomActionActivity<AddAttachments>(this, item.Id, item.CstNamespace)));
			ChoiceDialog.Show(this, R.actions, null, items);
		}

		private async void ScanWithDeviceCamera()
		{
			try
			{
				CancellationTokenSource cts = new();
				// The continuation runs on the UI synchronization context, so FillSearchView can
				// touch the search view. An empty scan result does nothing.
				await Scanner.Scan(new MobileBarcodeScanningOptions() { PureBarcode = true }).ContinueWith((t) =>
				{
					try
					{
						if (t.Result != null && Tools.HasValue(t.Result.Text))
						{
							Player.Start();
							FillSearchView(t.Result.Text);
						}
					}
					catch (Exception) { cts.Cancel(); throw; }
				}, cts.Token, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
			}
			catch (Exception exception) { Messaging.ShowError(exception); }
		}

		/// <summary>
		/// Expects "TYPE-rest" where TYPE is in Settings.TrdTrnTypes, and searches for the rest.
		/// For "INV-123" with INV listed, the query becomes "123"; "-123" (index 0) or text with no
		/// dash throws, and callers show the error.
		/// </summary>
		private void FillSearchView(string barcode)
		{
			var index = barcode.IndexOf('-');
			if (index <= 0 || !Settings.TrdTrnTypes.Contains(barcode.Substring(0, index)))
			{
				searchMenuItem.CollapseActionView();
				throw new Exception(R.xBar_code_document_type_is_not_specified);
			}
			if (!searchMenuItem.IsActionViewExpanded)
				searchMenuItem.ExpandActionView();
			searchView.SetQuery(barcode.Substring(index + 1, barcode.Length - (index + 1)), false);
			searchView.ClearFocus();
		}

		/// <summary>
		/// The label tells the current state: R.allTasks means the new-only filter is on. Switching
		/// it off also clears server notifications in the background.
		/// </summary>
		private void SwitchTaskFilter()
		{
			if (switchTaskFilter.Text == R.allTasks)
			{
				Where = null;
				switchTaskFilter.Text = R.newTasks;
				switchTaskFilter.IconId = Resource.Drawable.task_show;
				Tools.RunLongAction(this, CleanTaskNotifications);
			}
			else
			{
				// Keeps rows with Notifications = 1 that also exist in the local table.
				Where = x => Settings.Sqlite.Table<Wrk_Tasks_Row>().AsEnumerable().Any(y => y.Id == x.Id && x.Notifications == 1);
				switchTaskFilter.Text = R.allTasks;
				switchTaskFilter.IconId = Resource.Drawable.task_hide;
			}
		}

		/// <summary>
		/// Procedures whose first task (one with no incoming route) the current login may perform,
		/// matched through Employees.Code = suser_sname(). The procedure must be active, and the
		/// task must have no custom namespace or be the contacts-plan task of the contacts
		/// procedure. Any failure yields an empty list.
		/// </summary>
		private List<StartableProcedure> StartableProcedures
		{
			get
			{
				List<StartableProcedure> result = new();
				try
				{
					result.AddRange(
						Tools.GetDataTable(
							Tools.Arguments(
								@"
									select T2.Id, T2.Code, T1.Name FirstTaskName, T1.CstNamespace FirstTaskCstNamespace, T2.MnlPrcStart, T2.MnlSbpStart
									from PrcTasks T1
										join Procedures T2 on T2.Id = T1.ProcedureId
									where not exists (select * from PrcTskRoutes where DstPrcTaskId = T1.Id)
										and exists (select * from fPrcTskEmployees(T1.Id, null) where EmployeeId = (select Id from Employees where Code = suser_sname()))
										and T2.Active = 1
										and (T1.CstNamespace is null or T1.CstNamespace = {0} and T2.CstNamespace = {1})
									order by T2.Code
								", Tools.ToSql(ContactsPlanCustomNamespace), Tools.ToSql(ContactsCustomNamespace)),
							Settings.Server)
						.Rows.OfType<DataRow>().Select(x => new StartableProcedure(Tools.ToInt(x["Id"]).Value, x["Code"].ToString(), x["FirstTaskName"].ToString(), x["FirstTaskCstNamespace"].ToString(), Tools.ToBool(x["MnlPrcStart"]).Value, Tools.ToBool(x["MnlSbpStart"]).Value)));
				}
				catch { }
				return result;
			}
		}

		/// <summary>
		/// Without a custom namespace the user enters a description first; with one, the process
		/// starts at once with the editor's untouched value. The server returns ProcessId and
		/// FrsTaskId, and the first task is opened in Execute for a result.
		/// </summary>
		private async void StartProcess(int procedureId, string dialogTitle, string? cstNamespace)
		{
			try
			{
				var tcs = new TaskCompletionSource<bool>();
				SmlNotes.Editor prcDescription = new(Texts.description) { Multiline = false };
				Action strProcess = new(() =>
				{
					try
					{
						var row = Tools.GetDataRow(SqlStartProcess(procedureId, prcDescription.Value), Settings.Server);
						processId = Tools.ToInt(row["ProcessId"]);
						StartCustomActionActivityForResult<Execute>(Tools.ToInt(row["FrsTaskId"]).Value, cstNamespace);
						tcs.SetResult(true);
					}
					catch (Exception exception) { Messaging.ShowError(exception); }
				});
				if (!Tools.HasValue(cstNamespace))
					EntryDialog.Show(this, dialogTitle, Resource.Drawable.startProcessDialog, new List<Entry>() { new(prcDescription) }, R.okButton, strProcess, null);
				else
					strProcess();
				await tcs.Task;
			}
			catch (Exception exception) { Messaging.ShowError(exception); }
		}

		/// <summary>
		/// Fills defaults on the server (employee, process and task deadlines, owner data from
		/// Procedures), starts the process, and returns its id with its task ids. A null
		/// description becomes a single space.
		/// </summary>
		private string SqlStartProcess(int procedureId, string description) => Tools.Arguments(
				@"
begin try
	declare @SourceId dtProcessId, @ProcedureId dtProcedureId = {0}, @Description dtSmlNotes = isnull({1}, ' '), @PrcDlnDtTime dtDtTime, @EmployeeId dtEmployeeId, @DepartmentId dtDepartmentId, 
		@ProjectId dtProjectId,	@PrcTaskId dtPrcTaskId, @TskDlnDtTime dtDtTime, @TskEmployeeId dtEmployeeId, @ProcessId dtProcessId
	
	execute spGetDflEmployee @TskEmployeeId output

	execute spDflPrcDeadline @ProcedureId, 0, @PrcDlnDtTime output

	select @EmployeeId = EmployeeId, @DepartmentId = DepartmentId, @ProjectId = ProjectId
	from Procedures
	where Id = @ProcedureId
	
	select @PrcTaskId = Id
	from PrcTasks
	where ProcedureId = @ProcedureId
		and not exists (select * from PrcTskRoutes where DstPrcTaskId = PrcTasks.Id)
		
	execute spDflTskDeadline @PrcTaskId, 0, @TskDlnDtTime output
	
	execute spStrProcess @SourceId, @ProcedureId, @Description, null, 1, @PrcDlnDtTime, @EmployeeId, @DepartmentId, @ProjectId, @PrcTaskId, @TskDlnDtTime, @TskEmployeeId, @ProcessId output
	
	select @ProcessId ProcessId, Id FrsTaskId
	from Tasks
	where ProcessId = @ProcessId
end try
begin catch
	execute spErrHandler
end catch
", Tools.ToSql(procedureId), Tools.ToSql(description));

		private void StartCustomActionActivityForResult<T>(int id, string customNamespace)
		{
			// Request code 0; the task id travels as the "Id" extra.
			StartActivityForResult(new Intent(this, Module.CustomActionType<T>(customNamespace)).PutExtra("Id", id), 0);
		}

		/// <summary>
		/// Works only when the user's Mbl.Tasks object allows viewing data. Flagged tasks are
		/// counted among those assigned to an employee: with 3 assigned and 1 flagged, TasksCounts
		/// becomes "1/3", and it is null when none are assigned.
		/// </summary>
		public static void RefreshAndNotify()
		{
			var module = Settings.UsrObjects.FirstOrDefault(x => x.ObjectId == "Mbl.Tasks");
			if (module != null && module.VwData)
			{
				Module.UploadAttachments();
				Settings.RefreshCache<Wrk_Tasks_Row>(SqlSelect);
				var newTasks = Settings.Sqlite.Table<Wrk_Tasks_Row>().AsEnumerable();
				var notifications = newTasks.Where(x => x.GetEmployeeId().HasValue && x.Notifications == 1).ToList();
				var newTasksGroup = newTasks.Where(x => x.GetEmployeeId().HasValue).ToList();

				if (notifications.Any())
				{
					var notification = new NotificationCompat.Builder(Application.Context, Settings.Notification.ChannelId)
						.SetSmallIcon(Resource.Drawable.tasks)
						.SetTicker(Tools.Arguments(R.mNew_tasks_0, notifications.Count()))
						.SetContentTitle(Tools.Arguments(R.mNew_tasks_0, notifications.Count()))
						.SetContentText(R.mTap_to_browse)
						.SetAutoCancel(true)
						.SetNumber(notifications.Count())
						.SetContentIntent(PendingIntent.GetActivity(Application.Context, 0, new Intent(Application.Context, typeof(SqliteBrowse)).SetFlags(ActivityFlags.ClearTask).PutExtra(IntentNewTasksOnly, true), PendingIntentFlags.Immutable)).Build();
					notification.Defaults = NotificationDefaults.All;
					var notificationManager = (NotificationManager)Application.Context.GetSystemService(Application.NotificationService);

					// On Android 8 and later a notification channel must exist before posting, so
					// it is created if missing.
					if (Settings.AndroidVersion >= Library.AndroidVersion.Oreo && notificationManager.GetNotificationChannel(Settings.Notification.ChannelId) == null) //mandatory notification channel using API>=26
					{
						NotificationChannel notificationChannel = new NotificationChannel(Settings.Notification.ChannelId, Settings.Notification.ChannelName, Android.App.NotificationImportance.High);
						notificationManager.CreateNotificationChannel(notificationChannel);
					}
					// Cancelling first makes the notification appear again instead of silently
					// updating.
					notificationManager.Cancel(Settings.Notification.TaskNotificationId);
					notificationManager.Notify(Settings.Notification.TaskNotificationId, notification);
				}

				Settings.TasksCounts = newTasksGroup.Any() ? Tools.Arguments("{0}/{1}", notifications.Count(), newTasksGroup.Count()) : null;

				RefreshAddableAttachments();
				if (Instance != null)
					Instance.Refresh(false);
			}
		}

		/// <summary>
		/// Deletes each flagged task's server notification, then reloads the cache so the flags
		/// clear locally. It is called through Tools.RunLongAction.
		/// </summary>
		private void CleanTaskNotifications()
		{
			((NotificationManager)Application.Context.GetSystemService(Application.NotificationService)).Cancel(Settings.Notification.TaskNotificationId);
			var rows = Settings.Sqlite.Table<Wrk_Tasks_Row>().Where(x => x.Notifications == 1);
			if (rows.Any())
			{
				foreach (var row in rows)
					Tools.Execute($"spTskNotificationsDlt {Tools.ToSql(row.Id)}", Settings.Server);
				RefreshAndNotify();
			}
		}

		/// <summary>
		/// Joins all notes of a task in Id order as "CODE: text" lines separated by CRLF, for
		/// example "A: x\r\nB: y". Returns null when there are none.
		/// </summary>
		public static string? GetNotes(int taskId)
		{
			string? result = null;
			var rows = Tools.GetDataTable(Tools.Arguments(
				@"
					select T2.Code EmpCode, T1.Notes
					from TskNotes T1
						join Employees T2 on T2.Id = T1.EmployeeId
					where T1.TaskId = {0}
					order by T1.Id
				", Tools.ToSql(taskId)), Settings.Server).Rows.OfType<DataRow>();
			foreach (var row in rows)
			{
				if (Tools.HasValue(result))
					result += "\r\n";
				else
					result = string.Empty;
				result += Tools.Arguments("{0}: {1}", row["EmpCode"], row["Notes"]);
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the table from scratch for every cached task. Only .jpg, .jpeg and .mp3 slots
		/// are offered, and a Single slot disappears once the task has an attachment whose name
		/// starts with the slot name.
		/// </summary>
		private static void RefreshAddableAttachments()
		{
			Settings.Sqlite.DeleteAll<AddableAttachment>();
			var ids = Settings.Sqlite.Table<Wrk_Tasks_Row>().Select(x => x.Id);
			// Skipped when there are no tasks, since the IN list would be empty.
			if (ids.Any())
			{
				var addableAttachments = Tools.GetDataTable(Tools.Arguments(
								@"
									select T2.Id TaskId, T1.Name, T1.Extension, T1.Single, T1.MaxDimension
									from PrcTskAttachments T1
										join Tasks T2 on T2.PrcTaskId = T1.PrcTaskId
									where T2.Id in ({0})
										and (T1.Single = 0 or not exists (select * from Attachments where ModuleId = 'Wrk' and ObjectId = 'Tasks' and RecordId = T2.Id and Name like T1.Name + '%'))
										and (T1.Extension = {1} or T1.Extension = {2} or T1.Extension = {3})
									order by T1.Name
								", string.Join(',', ids), Tools.ToSql(".jpg"), Tools.ToSql(".jpeg"), Tools.ToSql(".mp3")), Settings.Server).Rows
							.OfType<DataRow>().Select(x => new AddableAttachment() 
							{ TaskId = Tools.ToInt(x["TaskId"]).Value, Name = x["Name"].ToString(), Extension = x["Extension"].ToString(), Single = Tools.ToBool(x["Single"]).Value, MaxDimension = Tools.ToStr(x["MaxDimension"]) }).ToList();
				Settings.Sqlite.InsertAll(addableAttachments, true);
			}
		}

		/// <summary>
		/// {0} is the Normal priority, {1} the InProgress status, {2} today and {3} the end of this
		/// week. It keeps unexecuted tasks of in-progress processes that are assigned to the user,
		/// or unassigned with no suggested employees while the user is eligible, or unassigned with
		/// the user among the suggested ones.
		/// </summary>
		private static string SqlSelect => Tools.Arguments(
			@"
					begin try
						declare @EmployeeId dtEmployeeId

						execute spGetDflEmployee @EmployeeId output

						select
							case
								when Processes.Priority = {0} then PrcTasks.Priority
								else Processes.Priority
							end Priority,
							case
								when Tasks.Executed = 1 then 4
								when Tasks.Scheduled = 1 then 3
								when Tasks.DlnDtTime is not null then 2
								when Tasks.Assigned = 1 then 1
								else 0
							end DtType,
							case
								when exists (select * from TskNotifications where TaskId = Tasks.Id) then 1
								else 0
							end Notifications,
							Tasks.Id, PrcTasks.Name PrcTskName, Processes.Description PrcDescription, Procedures.Name PrcName, isnull(Tasks.SchDtTime, Tasks.DlnDtTime) DtTime, 
							iif (Tasks.SchDtTime is not null, 0, 1) DtTmGray, Tasks.EmployeeId, PrcTasks.CstNamespace, Procedures.Id ProcedureId, Processes.Id ProcessId, PrcTasks.Id PrcTaskId,
							Tasks.Executed, PrcTasks.Routing, PrcTasks.PrlPrcJoin, PrcTasks.Color PrcTskColor,
							(select top 1 Notes from TskNotes where TaskId = Tasks.Id order by Id desc) Notes, PrcTasks.GnrPurpose,
							iif
							(
								isnull(Tasks.SchDtTime, dbo.EndOfDay({2})) <= dbo.EndOfDay({2}),
								0,
								iif(Tasks.SchDtTime <= {3},	1, 2)
							) GroupId,
							row_number() over
								(
									order by
										iif
										(
											isnull(Tasks.SchDtTime, dbo.EndOfDay({2})) <= dbo.EndOfDay({2}),
											0,
											iif(Tasks.SchDtTime <= {3},	1, 2)
										),
										case
											when Processes.Priority = {0} then PrcTasks.Priority
											else Processes.Priority
										end desc, -- prioritetas						
										isnull
										(
											Tasks.ExcDtTime,
											isnull
											(
												Tasks.SchDtTime,
												case 
													when Tasks.DlnDtTime is null then dbo.EndOfDay(getdate()) 
													when dbo.DtTime2Date(Tasks.DlnDtTime) <= dbo.DtTime2Date(getdate()) then Tasks.DlnDtTime 
													else dbo.EndOfDay(getdate())
												end
											)
										),
										Tasks.Id
								) + 1000000 Name
						from Tasks
							join Processes on Processes.Id = Tasks.ProcessId
							join Procedures on Procedures.Id = Processes.ProcedureId
							join PrcTasks on PrcTasks.Id = Tasks.PrcTaskId
						where Tasks.Executed = 0
							and Processes.Status = {1}
							and
								(
									(
										Tasks.EmployeeId is not null
										and Tasks.EmployeeId = @EmployeeId
									)
									or
									(
										Tasks.EmployeeId is null
										and not exists (select * from TskSgsEmployees where TaskId = Tasks.Id)
										and exists
											(
												select *	
												from fPrcTskEmployees(Tasks.PrcTaskId, null)
												where EmployeeId = @EmployeeId
											)
									)
									or
									(
										Tasks.EmployeeId is null
										and exists
											(
												select *	
												from TskSgsEmployees
												where TaskId = Tasks.Id
													and EmployeeId = @EmployeeId
											)
									)
								)
					end try
					begin catch
						execute spErrHandler
					end catch
				", Tools.ToSql(Tools.ToInt(Priority.Option.Normal)), Tools.ToSql(Tools.ToInt(PrcStatus.Option.InProgress)), Tools.ToSql(DateTime.Today), Tools.ToSql(Tools.EndOfWeek(DateTime.Today)));

		/// <summary>
		/// Empty namespace means the standard Execute screen. Otherwise some Execute subclass must
		/// live in exactly that namespace, and the assembly's types are scanned on every call.
		/// </summary>
		private static bool CanExecuteTask(string? cstNamespace)
		{
			if (!Tools.HasValue(cstNamespace))
				return true;
			else
				return Assembly.GetExecutingAssembly().GetTypes().Where(x => x.IsSubclassOf(typeof(Execute)) && x.Namespace == cstNamespace).Any();
		}
		/// <summary>
		/// Created on first use and then reused.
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
		/// <summary>
		/// Beep player, created on first camera scan and then reused.
		/// </summary>
		private MediaPlayer Player
		{
			get
			{
				if (_player == null)
					_player = MediaPlayer.Create(this, Resource.Raw.beep);
				return _player;
			}
		}
	}
}
