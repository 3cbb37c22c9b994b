/*
 * Lists the work operations of the employee returned by spGetDflEmployee, both scheduled and
 * already running, and lets the user start, pause, stop or raise a call on each one.
 * RefreshSchedules runs the SqlSelect batch on the server through Settings.RefreshCache, which
 * fills the local SQLite table of Grg_Clockings_Row, and the base browse activity draws those rows
 * through GetListItemView. Each row button carries its row Id as a tag. GetCurrentRow turns that
 * tag back into a row, the click handler runs a stored procedure on Settings.Server, and Refresh
 * reloads the cache and redraws the list. SwitchScheduleFilter reads the action field that
 * CreateActions assigns, so that action must exist before the filter is switched.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Application = Android.App.Application;
using Optimum.Library;
using Optimum.Date;
using Optimum.Time;
using Optimum.Hours;
using System.Data;
using System.Linq;
using System.IO;
using Optimum.Wrk.Tasks;
using AndroidX.Core.Content;
using Button = Android.Widget.Button;

namespace Optimum.Grg
{
	/// <summary>
	/// The activity is locked to portrait and handles keyboard configuration changes itself, so
	/// showing or hiding a keyboard does not recreate it; the permission name matches the object id
	/// that RefreshSchedules checks.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
	[Permission("Mbl.Schedules")]
	class Clocking: SqliteBrowseActivity<Clocking.Grg_Clockings_Row>, IDetail
	{
		/// <summary>
		/// SqlSelect is passed as a delegate, so the base class builds the query text when it needs
		/// it rather than once at construction.
		/// </summary>
		public Clocking(): base(() => SqlSelect, listAllData: true) 
		{
		}

		/// <summary>
		/// Reloads server data every time the activity comes to the foreground, so clockings
		/// changed elsewhere show up; any failure is shown as a message instead of ending the
		/// activity.
		/// </summary>
		protected override void OnResume()
		{
			try
			{
				base.OnResume();
				Refresh();
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// Runs the filter toggle once at startup. CreateActions labels the action
		/// R.todaySchedulesOnly, so this first call takes the else branch, keeps only today's rows
		/// and relabels the action R.allDaysSchedules.
		/// </summary>
		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			try
			{
				base.OnPostCreate(savedInstanceState);
				SwitchScheduleFilter();
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// Views may be recycled, so every field and button state is reset from the current row on
		/// each call; click handlers are attached only to freshly inflated views so a recycled view
		/// never collects duplicate handlers.
		/// </summary>
		protected override View GetListItemView(int position, View view, ViewGroup parent)
		{
			bool isNewView = view == null;
			if (isNewView)
				view = LayoutInflater.Inflate(Resource.Layout.FileRow, null);

			// The start of the current week is found by stepping back from today to the culture's
			// first weekday. Example: today Sunday (0) with Monday (1) first gives diff -1,
			// wrapped to 6, so the previous Monday. The value is kept in the field and is not
			// recalculated for later rows.
			if (firstDayOfWeek == null)
			{
				DateTime today = DateTime.Today;
				int diff = (int)today.DayOfWeek - (int)Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
				if (diff < 0) diff += 7;
				firstDayOfWeek = today.AddDays(-diff).Date;
			}

			// The week is an inclusive seven-day range, so the last day is the first day plus six.
			if (lastDayOfWeek == null)
				lastDayOfWeek = firstDayOfWeek.Value.AddDays(7 - 1);

			Clocking.Grg_Clockings_Row row = this[position];
			LinearLayout? linBackground = view.FindViewById<LinearLayout>(Resource.Id.linBackground);
			TextView? txtDate = view.FindViewById<TextView>(Resource.Id.txtDate);
			TextView? txtTime = view.FindViewById<TextView>(Resource.Id.txtTime);
			TextView? txtDuration = view.FindViewById<TextView>(Resource.Id.txtDuration);
			TextView? txtPrcDescription = view.FindViewById<TextView>(Resource.Id.txtPrcDescription);
			TextView? txtOprName = view.FindViewById<TextView>(Resource.Id.txtOprName);
			LinearLayout? btnStateLayout = view.FindViewById<LinearLayout>(Resource.Id.btnStateLayout);
			ImageButton? start = view.FindViewById<ImageButton>(Resource.Id.start);
			// Each button stores the row Id under its own resource id as key, and GetCurrentRow
			// reads it back with the same key.
			start.SetTag(Resource.Id.start, row.Id);
			ImageButton? stop = view.FindViewById<ImageButton>(Resource.Id.stop);
			stop.SetTag(Resource.Id.stop, row.Id);
			ImageButton? pause = view.FindViewById<ImageButton>(Resource.Id.pause);
			pause.SetTag(Resource.Id.pause, row.Id);
			ImageButton? call = view.FindViewById<ImageButton>(Resource.Id.call);
			call.SetTag(Resource.Id.call, row.Id);

			DateTime? dtTime = row.GetDtTime();

			// A StateListDrawable uses the first state set that matches. The pressed colour must
			// therefore be added before the empty state set, which matches every state and would
			// otherwise always win.
			StateListDrawable backgroundDrawable = new StateListDrawable();
			backgroundDrawable.AddState(new[] { Android.Resource.Attribute.StatePressed }, AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(Resources, Resource.Color.Purple_500, theme: null));
			// OprColor holds an ARGB integer as text, taken from the operation's ColorId column in
			// SqlSelect.
			backgroundDrawable.AddState(new int[] { }, new ColorDrawable(Tools.ToAndroid(Color.FromArgb(int.Parse(row.OprColor)))));
			linBackground.Background = backgroundDrawable;

			// Today is tested first, so today's rows read R.today and never a weekday name. Other
			// dates inside the current week show their weekday, and any other date, or a null one,
			// goes through the date editor's formatting.
			if (dtTime != null && dtTime.Value.Date == DateTime.Today)
				txtDate.Text = R.today;
			else if (dtTime != null && dtTime.Value.Date >= firstDayOfWeek && dtTime.Value.Date <= lastDayOfWeek)
			{
				if (dtTime.Value.DayOfWeek == DayOfWeek.Monday)
					txtDate.Text = R.Monday;
				else if (dtTime.Value.DayOfWeek == DayOfWeek.Tuesday)
					txtDate.Text = R.Tuesday;
				else if (dtTime.Value.DayOfWeek == DayOfWeek.Wednesday)
					txtDate.Text = R.Wednesday;
				else if (dtTime.Value.DayOfWeek == DayOfWeek.Thursday)
					txtDate.Text = R.Thursday;
				else if (dtTime.Value.DayOfWeek == DayOfWeek.Friday)
					txtDate.Text = R.Friday;
				else if (dtTime.Value.DayOfWeek == DayOfWeek.Saturday)
					txtDate.Text = R.Saturday;
				else 
					txtDate.Text = R.Sunday;
			}
			else
				txtDate.Text = Tools.Format<Optimum.Date.Editor>(dtTime);

			// A time is shown only when the value has a time of day. A value at exactly midnight
			// shows no time, and the schedule part of SqlSelect already leaves out schedules at
			// 00:00.
			if (dtTime != null && dtTime.Value != dtTime.Value.Date)
				txtTime.Text = Tools.Format<Optimum.Time.Editor>(dtTime);
			else
				txtTime.Text = null;

			// Duration is parsed, then shown with group separators and two to four decimals before
			// the hours unit; with comma grouping, 1234.5 becomes "1,234.50".
			txtDuration.Text = Tools.Arguments("{0} {1}", String.Format("{0:#,##0.00##}", Tools.ToDecimal(row.Duration)), Optimum.Hours.R.measure);
			txtPrcDescription.Text = row.PrcDescription;
			txtOprName.Text = row.OprName;
			// BtnArColor is chosen in SqlSelect: orange after a call was raised, green while a
			// clocking is open, white when the operation has never been clocked, and grey
			// otherwise.
			btnStateLayout.SetBackgroundColor(Tools.ToAndroid(Color.FromArgb(int.Parse(row.BtnArColor))));

			// Each flag is 0 or 1 from SqlSelect. A 0 disables the button and dims it to alpha 50
			// of 255; stop and pause share the CanPauseOrStop flag.
			if (row.CanStart == 0)
			{
				start.ImageAlpha = 50;
				start.Enabled = false;
			}
			else
			{
				start.ImageAlpha = 255;
				start.Enabled = true;
			}

			if (row.CanPauseOrStop == 0)
			{
				stop.ImageAlpha = pause.ImageAlpha = 50;
				stop.Enabled = pause.Enabled = false;
			}
			else
			{
				stop.ImageAlpha = pause.ImageAlpha = 255;
				stop.Enabled = pause.Enabled = true;
			}

			if (row.CanCall == 0)
			{
				call.ImageAlpha = 50;
				call.Enabled = false;
			}
			else
			{
				call.ImageAlpha = 255;
				call.Enabled = true;
			}

			// Handlers find their row through the tag set above, so one handler serves whichever
			// row the view currently shows.
			if (isNewView)
			{
				start.Click += start_Click;
				stop.Click += stop_Click;
				pause.Click += pause_Click;
				call.Click += call_Click;
			}

			return view;
		}
		/// <summary>
		/// Adds the toggle action with its initial today-only label and icon; SwitchScheduleFilter
		/// later swaps both.
		/// </summary>
		protected override System.Collections.Generic.List<XAction> CreateActions()
		{
			var actions = base.CreateActions();
			actions.Add(switchScheduleFilter = new Optimum.Library.XAction(R.todaySchedulesOnly, Optimum.Resource.Drawable.ic_today, SwitchScheduleFilter, ifNotAlwaysShow: false));
			return actions;
		}

		/// <summary>
		/// The cache is rebuilt from the server before the list is redrawn; redrawing first would
		/// show the old cached rows.
		/// </summary>
		public override void Refresh()
		{
			RefreshSchedules();
			Refresh(false);
		}

		/// <summary>
		/// Opens a clocking for the row's work, sequence number and employee, then refreshes so
		/// CanStart, CanPauseOrStop and the colours are recalculated by the server query.
		/// </summary>
		private void start_Click(object sender, EventArgs e)
		{
			try
			{
				Clocking.Grg_Clockings_Row row = GetCurrentRow(sender, Resource.Id.start);
				Tools.Execute(Tools.Arguments("spWrkOprSchClockingsIns {0}, {1}, {2}", Tools.ToSql(row.WorkId), Tools.ToSql(row.GetSequenceNo()), Tools.ToSql(row.EmployeeId)), Settings.Server);
				Refresh();
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// Stopping always closes the row's clocking. When more than one open schedule exists for
		/// the same work, sequence and employee, the user is first asked whether the whole
		/// operation is finished. Yes marks every open schedule done and then closes the clocking;
		/// no only closes the clocking.
		/// </summary>
		private void stop_Click(object sender, EventArgs e)
		{
			try
			{
				Clocking.Grg_Clockings_Row row = GetCurrentRow(sender, Resource.Id.stop);

				// The rows come from a DataTable filled by the query, so the sequence can be
				// counted here and enumerated again inside the yes callback.
				IEnumerable<DataRow> schedules = Tools.GetDataTable(Tools.Arguments(@"
						select Id
						from WrkOprSchedules
						where WorkId = {0}
							and SequenceNo = {1}
							and EmployeeId = {2}
							and Done = 0
						order by Id
					", Tools.ToSql(row.WorkId), Tools.ToSql(row.GetSequenceNo()), Tools.ToSql(row.EmployeeId)), Settings.Server).Rows.OfType<DataRow>();

				if (schedules.Count() > 1)
				{
					// Reads the process description and operation name only to fill the question
					// text.
					DataRow operation = Tools.GetDataRow(Tools.Arguments(@"
							select T3.Description PrcDescription, T4.Name OprName
							from WrkOperations T1
								join Works T2 on T2.Id = T1.WorkId
								join Processes T3 on T3.Id = T2.ProcessId
								join Operations T4 on T4.Id = T1.OperationId
							where T1.WorkId = {0}
								and T1.SequenceNo = {1}
						", Tools.ToSql(row.WorkId), Tools.ToSql(row.GetSequenceNo())), Settings.Server);

					Messaging.ShowQuestion(Tools.Arguments(R.xIs_job_0_operation_1_completely_done, operation["PrcDescription"], operation["OprName"]), this, () =>
					{
						try
						{
							foreach (DataRow schedule in schedules)
								Tools.Execute(Tools.Arguments("spWrkOprSchDone {0}", Tools.ToSql(Tools.ToInt(schedule["Id"]))), Settings.Server);
							SetClockingDone(row.GetWrkOprClockingId());
						}
						catch (Exception ex)
						{
							Messaging.ShowError(ex);
						}
					}, () =>
					{
						try
						{
							SetClockingDone(row.GetWrkOprClockingId());
						}
						catch (Exception ex)
						{
							Messaging.ShowError(ex);
						}
					});
				}
				else
					SetClockingDone(row.GetWrkOprClockingId());
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// Passes true as the third argument of spWrkOprClcDone, which is the only difference from
		/// pause_Click's call, and then reloads the list.
		/// </summary>
		private void SetClockingDone(int? wrkOprClockingId)
		{
			Tools.Execute(Tools.Arguments("spWrkOprClcDone {0}, {1}, {2}", Tools.ToSql(wrkOprClockingId), "null", Tools.ToSql(true)), Settings.Server);
			Refresh();
		}

		/// <summary>
		/// Pause calls the same procedure as stop with false as the third argument, and never
		/// touches the schedules.
		/// </summary>
		private void pause_Click(object sender, EventArgs e)
		{
			try
			{
				Clocking.Grg_Clockings_Row row = GetCurrentRow(sender, Resource.Id.pause);
				Tools.Execute(Tools.Arguments("spWrkOprClcDone {0}, {1}, {2}", Tools.ToSql(row.GetWrkOprClockingId()), "null", Tools.ToSql(false)), Settings.Server);
				Refresh();
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// Raises a call. The reasons come from the entry task of the call procedure, which is the
		/// task that no PrcTskRoutes row points to. The dialog also asks for an employee and
		/// optional photos. On save, spStartCallAdvisorProcess returns a new task id, each photo is
		/// uploaded as an attachment of that task, and the list is refreshed.
		/// </summary>
		private void call_Click(object sender, EventArgs e)
		{
			try
			{
				Clocking.Grg_Clockings_Row row = GetCurrentRow(sender, Resource.Id.call);

				int? prcTaskId = null;
				// ClnProcedureId is text in the cache; when it does not parse as an integer,
				// prcTaskId stays null.
				if (row.GetClnProcedureId() != null)
					prcTaskId = Tools.ToInt(Tools.GetDataCell(Tools.Arguments(@" 
							select T.Id
							from PrcTasks T
							where ProcedureId = {0}
								and not exists 
								(
									select *
									from PrcTskRoutes
									where DstPrcTaskId = T.Id
								)
						", Tools.ToSql(row.GetClnProcedureId())), Settings.Server));

				var clnReason = new OptionEditor(R.reason, false, GetReasons(prcTaskId).ToArray());

				// Only employees who hold a task in the process of the row's work can be chosen.
				var clnEmployee = new Optimum.Org.EmployeeId.Editor(R.employeeId)
				{
					SqlWhere = Tools.Arguments("Employees.Id in (select distinct T2.EmployeeId from Works T1 join Tasks T2 on T2.ProcessId = T1.ProcessId where T1.Id = {0})", Tools.ToSql(row.WorkId))
				};

				var dialogPhotos = new Optimum.Library.ImageEditor(R.photos, null, false, ImageEditorStyle.Photo) { Optional = true };
				Optimum.Library.EntryDialog.Show(this, R.call, null, new List<Entry> { new Optimum.Library.Entry(clnReason), new Optimum.Library.Entry(clnEmployee), new Optimum.Library.Entry(dialogPhotos) }, Texts.save, () =>
				{
					int? taskId = Tools.ToInt(Tools.GetDataCell(Tools.Arguments(@"
						begin try
							declare @TaskId dtTaskId

							execute spStartCallAdvisorProcess {0}, {1}, {2}, {3}, {4}, @TaskId output

							select @TaskId
						end try
						begin catch
							execute spErrHandler
						end catch
					", Tools.ToSql(row.WorkId), Tools.ToSql(row.GetClnProcedureId()), Tools.ToSql(row.EmployeeId), clnEmployee.SqlValue, Tools.ToSql(clnReason.Text)), Settings.Server));

					// Uploads run after the procedure returns, because each attachment is filed
					// under the new task id.
					foreach (string filePath in dialogPhotos.Value)
					{
						FileInfo fileInfo = new FileInfo(filePath);
						new FileToUpload { Name = fileInfo.Name, FileInfo = fileInfo }.Upload(taskId.Value.ToString());
					}
					Refresh();
				}, null);
			}
			catch (Exception ex)
			{
				Messaging.ShowError(ex);
			}
		}

		/// <summary>
		/// The label always names the view that the next tap will show. Where = null shows every
		/// cached row, and Refresh(false) only reapplies the filter to the cache without querying
		/// the server.
		/// </summary>
		private void SwitchScheduleFilter()
		{
			if (switchScheduleFilter.Text == R.allDaysSchedules)
			{
				Where = null;
				switchScheduleFilter.Text = R.todaySchedulesOnly;
				switchScheduleFilter.IconId = Optimum.Resource.Drawable.ic_today;
			}
			else
			{
				Where = x => x.GetDtTime().Value.Date == DateTime.Today.Date;
				switchScheduleFilter.Text = R.allDaysSchedules;
				switchScheduleFilter.IconId = Optimum.Resource.Drawable.ic_calendar;
			}
			Refresh(false);
		}

		/// <summary>
		/// Reads the row Id from the button tag and looks it up in the SQLite table, which holds
		/// the rows from the latest refresh.
		/// </summary>
		private Clocking.Grg_Clockings_Row GetCurrentRow(object sender, int key)
		{
			ImageButton? img = sender as ImageButton;
			return Settings.Sqlite.Table<Clocking.Grg_Clockings_Row>().AsEnumerable().First(x => x.Id == Tools.ToInt(img.GetTag(key)));
		}

		/// <summary>
		/// Splits the task's Reasons parameter on commas and drops empty entries without trimming,
		/// so "A,,B," gives A and B and "A, B" gives "A" and " B". A missing or empty value throws
		/// an error that names the parameter.
		/// </summary>
		private List<string> GetReasons(int? prcTaskId)
		{
			string reasons = Tools.ToStr(Tools.GetDataCell(Tools.Arguments("select Value from PrcTskParameters where PrcTaskId = {0} and Name = {1}", Tools.ToSql(prcTaskId), Tools.ToSql(ParameterName)), Settings.Server));
			if (!Tools.HasValue(reasons))
				throw new Exception(Tools.Arguments(Optimum.Wrk.Tasks.R.xCustom_parameter_0_is_not_specified, ParameterName));
			return reasons.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
		}

		/// <summary>
		/// One cached row of SqlSelect. Id and Name both come from the same row_number, so Id
		/// follows the list order: today's rows first, then by time, description and sequence.
		/// Several columns are kept as text and read through the Get methods below.
		/// </summary>
		public class Grg_Clockings_Row: ISqliteRow
		{
			[SQLite.PrimaryKey]
			public int Id { get; set; }
			public string Name { get; set; }
			public string WrkOprClockingId { get; set; }
			public int WorkId { get; set; }
			public string SequenceNo { get; set; }
			public int EmployeeId { get; set; }
			public string PrcDescription { get; set; }
			public string StrDtTime { get; set; }
			public string Duration { get; set; }
			public string OprName { get; set; }
			public string OprColor { get; set; }
			public string BtnArColor { get; set; }
			public int CanStart { get; set; }
			public int CanPauseOrStop { get; set; }
			public int CanCall { get; set; }
			public string ClnProcedureId { get; set; }

			/// <summary>
			/// The filter text is lowercased for each test. Description and operation name are
			/// lowercased too, while the formatted date and duration are compared as the editors
			/// format them.
			/// </summary>
			public bool MatchFilter(string filterText)
			{
				return (Tools.HasValue(PrcDescription) && PrcDescription.ToLower().Contains(filterText.ToLower()))
					|| (GetDtTime() != null && Tools.Format<Optimum.Date.Editor>(GetDtTime()).Contains(filterText.ToLower()))
					|| (GetDuration() != null && Tools.Format<Optimum.Hours.Editor>(GetDuration()).Contains(filterText.ToLower()))
					|| (Tools.HasValue(OprName) && OprName.ToLower().Contains(filterText.ToLower()));
			}
			/// <summary>
			/// Each Get method returns null instead of throwing when the stored text does not
			/// parse.
			/// </summary>
			public int? GetWrkOprClockingId()
			{
				int result;
				if (int.TryParse(WrkOprClockingId, out result))
					return result;
				else
					return null;
			}
			public decimal? GetSequenceNo()
			{
				decimal result;
				if (decimal.TryParse(SequenceNo, out result))
					return result;
				else
					return null;
			}
			/// <summary>
			/// DateTime.TryParse uses the current culture, so StrDtTime must be in a form that
			/// culture accepts, or null is returned.
			/// </summary>
			public DateTime? GetDtTime()
			{
				DateTime result;
				if (DateTime.TryParse(StrDtTime, out result))
					return result;
				else
					return null;
			}
			public decimal? GetDuration()
			{
				decimal result;
				if (decimal.TryParse(Duration, out result))
					return result;
				else
					return null;
			}
			public int? GetClnProcedureId()
			{
				int result;
				if (int.TryParse(ClnProcedureId, out result))
					return result;
				else
					return null;
			}
		}
		/// <summary>
		/// Used both as the parameter name in GetReasons' query and in its error message.
		/// </summary>
		private const string ParameterName = "Reasons";

		/// <summary>
		/// Static, so it needs no activity instance. It reloads only when the user has a
		/// Mbl.Schedules entry with VwData set. ClockingsCount becomes the row count as text, or
		/// null when there are no rows.
		/// </summary>
		public static void RefreshSchedules()
		{
			Optimum.Library.UsrObject? usrObject = Settings.UsrObjects.FirstOrDefault(x => x.ObjectId == "Mbl.Schedules");
			if (usrObject != null && usrObject.VwData)
			{
				Settings.RefreshCache<Clocking.Grg_Clockings_Row>(SqlSelect);
				int clockingsCount = Settings.Sqlite.Table<Clocking.Grg_Clockings_Row>().Count();
				Settings.ClockingsCount = clockingsCount > 0 ? clockingsCount.ToString() : null;
			}
		}

		/// <summary>
		/// Assigned in CreateActions; SwitchScheduleFilter reads and rewrites its text and icon.
		/// </summary>
		private Library.XAction switchScheduleFilter;

		/// <summary>
		/// Both are filled on the first drawn row and then reused by GetListItemView for every
		/// later row.
		/// </summary>
		private DateTime? firstDayOfWeek;
		private DateTime? lastDayOfWeek;


		/// <summary>
		/// Collects into #W the employee's open schedules that have a non-midnight time and no open
		/// clocking, plus the employee's open clockings, all limited to in-progress processes. It
		/// then adds flags and colours: CanStart when no clocking exists, CanPauseOrStop when one
		/// does, and CanCall when a clocking is open, a call procedure is set and no call task
		/// already exists. Duration is divided by 60 and rounded to the dtHours scale. {0} is the
		/// in-progress status and {1} to {4} are the four button colours.
		/// </summary>
		private static string SqlSelect => Tools.Arguments(@"
				
begin try
	declare @EmployeeId dtEmployeeId, @HrsScale tinyint, @ClnProcedureId dtProcedureId

	if object_id('tempdb..#W') is null
		create table #W
		(
			WrkOprClockingId dtWrkOprClockingId, 
			WorkId dtDocumentId, 
			SequenceNo dtSequenceNo, 
			StrDtTime dtDtTime
		)
	else
		delete #W

	execute spGetDflEmployee @EmployeeId output

	select @HrsScale = scale
	from sys.types
	where name = 'dtHours'

	select @ClnProcedureId = ClnProcedureId
	from GrgSettings

	-- nurodyto darbuotojo suplanuotos operacijos, kurios nėra pradėtos ir nėra atliktos

	insert into #W (WrkOprClockingId, WorkId, SequenceNo, StrDtTime)
	select null, T1.WorkId, T1.SequenceNo, T1.StrDtTime
	from WrkOprSchedules T1
		join WrkOperations T2 on T2.WorkId = T1.WorkId
			and T2.SequenceNo = T1.SequenceNo
		join Works T3 on T3.Id = T1.WorkId
		join Processes T4 on T4.Id = T3.ProcessId
	where T1.Done = 0
		and (datepart(hh, T1.StrDtTime) > 0 or datepart(mi, T1.StrDtTime) > 0)
		and T1.EmployeeId = @EmployeeId
		and T2.Done = 0
		and T4.Status = {0}
		and not exists 
		(
			select *
			from WrkOprClockings
			where WorkId = T1.WorkId
				and SequenceNo = T1.SequenceNo
				and EmployeeId = T1.EmployeeId
				and Done = 0
		)

	-- nurodyto darbuotojo pradėti clocking'ai

	insert into #W (WrkOprClockingId, WorkId, SequenceNo, StrDtTime)
	select T1.Id, T1.WorkId, T1.SequenceNo, T1.StrDtTime
	from WrkOprClockings T1
		join WrkOperations T2 on T2.WorkId = T1.WorkId
			and T2.SequenceNo = T1.SequenceNo
		join Works T3 on T3.Id = T1.WorkId
		join Processes T4 on T4.Id = T3.ProcessId
	where T1.Done = 0
		and T1.EmployeeId = @EmployeeId
		and T2.Done = 0
		and T4.Status = {0}

	; with Q (WrkOprClockingId, WorkId, WorkNo, PrcDescription, SequenceNo, OprName, StrDtTime, Duration, ColorId, Ordering, CanStart, CanPauseOrStop, CallDone) as
	(
		select T1.WrkOprClockingId, T1.WorkId, T3.No, T4.Description, T1.SequenceNo, T5.Name + iif(T2.Notes is not null, char(13) + char(10) + left(T2.Notes, 100), ''), T1.StrDtTime,
			round(T2.Duration / 60, @HrsScale),	T5.ColorId, 
			iif(datediff(dy, T1.StrDtTime, getdate()) = 0, 0, 1), iif(T1.WrkOprClockingId is null, 1, 0), iif(T1.WrkOprClockingId is not null, 1, 0),
			iif
			(
				exists 
				(
					select F4.Id
					from Tasks F1
						join Processes F2 on F2.Id = F1.ProcessId
						join Processes F3 on F3.Id = F2.SourceId
						join Works F4 on F4.ProcessId = F3.Id
					where F1.SourceId is null
						and F1.EmployeeId = @EmployeeId
						and F2.ProcedureId = isnull(@ClnProcedureId, -1)
						and F2.Status = {0}
						and F4.Id = T1.WorkId
				),
				1,
				0
			)
		from #W T1
			join WrkOperations T2 on T2.WorkId = T1.WorkId and T2.SequenceNo = T1.SequenceNo
			join Works T3 on T3.Id = T1.WorkId
			join Processes T4 on T4.Id = T3.ProcessId
			join Operations T5 on T5.Id = T2.OperationId 
	)
	select row_number() over (order by Ordering, StrDtTime, PrcDescription, SequenceNo) Id, row_number() over (order by Ordering, StrDtTime, PrcDescription, SequenceNo) Name, WorkId, SequenceNo, 
		@EmployeeId EmployeeId, WrkOprClockingId, StrDtTime, Duration, PrcDescription, OprName, ColorId OprColor, CanStart, CanPauseOrStop,
		iif(CanPauseOrStop = 1 and @ClnProcedureId is not null and CallDone = 0, 1, 0) CanCall, @ClnProcedureId ClnProcedureId,
		case
			when CallDone = 1 then {1}
			when CanPauseOrStop = 1 then {2}
			when not exists (select * from WrkOprClockings where WorkId = T.WorkId and SequenceNo = T.SequenceNo) then {3}
			else {4}
		end BtnArColor
	from Q T
end try
begin catch
	execute spErrHandler
end catch
				", Tools.ToSql(Tools.ToInt(Wrk.PrcStatus.Option.InProgress)), Tools.ToSql(Library.Colors.OrangeBackground), Tools.ToSql(Library.Colors.GreenBackground), Tools.ToSql(Library.Colors.White), Tools.ToSql(Library.Colors.GreyBackground));


		/// <summary>
		/// Wraps an attachment filed under "Wrk", "Tasks", the given record id and Name. Each
		/// method builds a new Attachment, and MaxDimension stays null unless a caller sets it.
		/// </summary>
		public class FileToUpload
		{
			public string Name;
			public int? MaxDimension;
			public FileInfo FileInfo;
			/// <summary>
			/// Passes FileInfo and MaxDimension to the attachment's upload; call_Click uses the new
			/// task id as the record id.
			/// </summary>
			public void Upload(string recordId)
			{
				CreateAttachment(recordId).Upload(FileInfo, MaxDimension);
			}
			/// <summary>
			/// Hands the file and MaxDimension to the attachment's own size check for the same
			/// record id.
			/// </summary>
			public void ValidateSize(string recordId)
			{
				CreateAttachment(recordId).ValidateSize(FileInfo, MaxDimension);
			}
			/// <summary>
			/// Reports whether an attachment with this Name already exists for the record.
			/// </summary>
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
