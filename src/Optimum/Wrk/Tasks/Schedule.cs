/*
 * Lets the user set when a task is scheduled and for how long, then saves it through spSchTask.
 * Schedule inserts its SchedulePage as the first page. SetData loads the task's current times and
 * its default duration, and Save checks the entered values against the loaded dlnDtTime and
 * dflExcDuration before handing off to ProcessLongSave. SqlSave builds the stored-procedure call
 * from the same fields. SchTimeEditor watches the date editor and fills in a start time when a
 * date is picked but no time is set.
 */
using System;
using System.Collections.Generic;
using Optimum.DtTime;
using Optimum.Library;
using Optimum.Time;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Resources2 = Optimum.Wrk.Tasks.R;
using Reader = Optimum.DtTime.Reader;


namespace Optimum.Wrk.Tasks
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
	class Schedule : ActionActivity
	{
		/// <summary>
		/// Default duration of the task's process task, loaded in SetData. It is null when the row
		/// has none, which turns off the duration warning in Save.
		/// </summary>
		decimal? dflExcDuration;
		SchedulePage schedulePage;

		public Schedule() : base(false) {}

		protected override List<Page> CreatePages()
		{
			List<Page> pages = base.CreatePages();
			// Index 0 puts the schedule page ahead of the pages the base class supplies. The field
			// keeps the page reachable for SetData, Save and SqlSave.
			pages.Insert(0, schedulePage = new SchedulePage());
			return pages;
		}
	
		protected override void SetData()
		{
			base.SetData();
			// Duration falls back to the process task's default when the task has no SchDuration
			// of its own. DflExcDuration is read separately so the raw default stays available for
			// the comparison in Save.
			string sql = Tools.Arguments
				(	@"
					select T1.InsDtTime, T1.DlnDtTime, T1.SchDtTime, isnull(T1.SchDuration, T2.DflExcDuration) Duration, T2.DflExcDuration
					from Tasks T1
						join PrcTasks T2 on T2.Id = T1.PrcTaskId
					where T1.Id = {0}
				",
				id.SqlValue);

			System.Data.DataRow row = Tools.GetDataRow(sql, Settings.Server);
			if (row != null)
			{
				schedulePage.insDtTime.Value = Tools.ToDateTime(row["InsDtTime"]);
				schedulePage.dlnDtTime.Value = Tools.ToDateTime(row["DlnDtTime"]);
				// The same value goes to both editors. Save and SqlSave later recombine it from
				// the date of one and the hour and minute of the other.
				schedulePage.schDate.Value = Tools.ToDateTime(row["SchDtTime"]);
				schedulePage.schTime.Value = Tools.ToDateTime(row["SchDtTime"]);
				schedulePage.schDuration.Value = Tools.ToDecimal(row["Duration"]);
				dflExcDuration = Tools.ToDecimal(row["DflExcDuration"]);
			}
			else
				throw new RecordNotFoundException();
		}

		public override void Save()
		{
			ValidateSave();
			// Seconds are forced to zero, so a picked day with a time of 14:37 yields that day at
			// 14:37:00.
			DateTime dateTime = new DateTime(schedulePage.schDate.Value.Value.Year, schedulePage.schDate.Value.Value.Month, schedulePage.schDate.Value.Value.Day, schedulePage.schTime.Value.Value.Hour, schedulePage.schTime.Value.Value.Minute, 0);

			// Only one warning is shown. The deadline check runs first, so a time past dlnDtTime
			// with an overlong duration asks only about the deadline. The lambda passed with
			// either question continues with ProcessLongSave.
			if (schedulePage.dlnDtTime.HasValue && dateTime > schedulePage.dlnDtTime.Value)
				Messaging.ShowWarningQuestion(Resources2.xScheduled_time_is_later_than_deadline_Are_you_sure_you_want_to_save, this, () => ProcessLongSave());
			else if (dflExcDuration.HasValue && schedulePage.schDuration.Value > dflExcDuration && schedulePage.schDuration.Value.HasValue)
				Messaging.ShowWarningQuestion(Resources2.xScheduled_duration_is_longer_than_default_duration_Are_you_sure_you_want_to_save, this, () => ProcessLongSave());
			else
				ProcessLongSave();
		}

		protected override string SqlSave()
		{
			// Rebuilt the same way as in Save, so the stored value matches the one that was
			// checked.
			DateTime dateTime = new DateTime(schedulePage.schDate.Value.Value.Year, schedulePage.schDate.Value.Value.Month, schedulePage.schDate.Value.Value.Day, schedulePage.schTime.Value.Value.Hour, schedulePage.schTime.Value.Value.Minute, 0);
			return Tools.Arguments("execute spSchTask {0}, {1}, {2}, {3}", id.SqlValue, schedulePage.notes.SqlValue, Tools.ToSql(dateTime), schedulePage.schDuration.SqlValue);
		}

		class SchedulePage : Page
		{
			public SchTimeEditor schTime;
			public Reader insDtTime = new Reader(Texts.date);
			public Reader dlnDtTime = new Reader(Resources2.dlnDtTime);
			public new Date.Editor schDate = new Date.Editor(Texts.date);
			public Hours.Editor schDuration = new Hours.Editor(Resources2.duration);
			public Notes.Editor notes = new Notes.Editor(Texts.notes) { Optional = true };

			public SchedulePage() : base(Resources2.schedule)
			{
				// Built here rather than in a field initializer because it needs the schDate
				// instance field, which a C# field initializer cannot reference.
				schTime = new SchTimeEditor(Texts.time, schDate);								
			}

			protected override void CreatePage()
			{
				AddFragment(new GroupSeparator(Texts.insert));
				AddFragment(new Entry(insDtTime));
				AddFragment(new Entry(dlnDtTime));
				AddFragment(new GroupSeparator(Resources2.schedule));
				AddFragment(new Entry(schDate));
				AddFragment(new Entry(schTime));
				AddFragment(new Entry(schDuration));
				AddFragment(new Entry(notes));
			}
		}
	}

	class SchTimeEditor : Optimum.Time.Editor
	{
		Optimum.Library.DateBox date;
		DateTime? defaultTime;

		public SchTimeEditor(string label, Optimum.Library.DateBox date)
			: base(label)
		{
			if (date == null)
				throw new ArgumentNullException("date");

			this.date = date;
			// The handler is never removed, so this editor stays tied to the date editor for as
			// long as both exist.
			this.date.ValueChanged += dateTime_ValueChanged;
			this.defaultTime = Module.GetDflWrkStrTime();
		}

		void dateTime_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				// Fills the time only when a date is present and no time is set yet, so a time the
				// user chose is never overwritten. Without a default start time it falls back to
				// DateTime.Today, which is midnight.
				if (date.HasValue && !HasValue)
					if (defaultTime == null)
						Value = DateTime.Today;
					else
						Value = defaultTime.Value;
			}
			catch (Exception exception)
			{
				// The error is shown instead of rethrown because this code runs inside an event
				// raised by the date editor.
				Messaging.ShowError(exception);
			}
		}
		
	}
}
