/*
 * Base screen for acting on one task, whose id arrives as the "Id" intent extra. When pages are
 * created, it loads the task's header: process, procedure, process task, notes, routing and
 * parallel-join flag. It reads from the server database when the network is connected and from the
 * local SQLite copy otherwise, and throws if the task's executed state does not match
 * forExecutedTask. For the Execute type and for subclasses in other namespaces, properties marked
 * with TaskParameterAttribute are then filled from the PrcTskParameters rows, falling back on
 * attribute defaults. On save, subclass SQL is run on the server: SqlCreateSubtables in
 * ValidateSave and SqlSave in ProcessSave, after which local browse data is refreshed.
 */
using Android.App;
using Android.Content.PM;
using Optimum.Library;
using Optimum.Wrk.Routing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xamarin.Essentials;
using SQLite;
using System.Net.Mail;
using System.ComponentModel;
using System.Runtime;
using System.Linq.Expressions;
using Android.Content;
using System.Net.Http;

namespace Optimum.Wrk.Tasks
{
	abstract class ActionActivity : PageActivity, ISave
	{
		/// <summary>
		/// forExecutedTask selects which tasks may be opened: null accepts any state, false
		/// requires a task not yet executed, true requires an executed one.
		/// </summary>
		public ActionActivity(bool? forExecutedTask) : base(false) { this.forExecutedTask = forExecutedTask; }
		public const string IdExtra = "Id";

		protected General general;
		protected Wrk.Routing.Option routing;
		protected bool prlPrcJoin;
		protected bool? forExecutedTask;

		/// <summary>
		/// id and prcTaskId are both labelled with R.task.
		/// </summary>
		protected Wrk.TaskId.Reader id = new Wrk.TaskId.Reader(R.task);
		protected Wrk.ProcedureId.Reader procedureId = new Wrk.ProcedureId.Reader(R.procedureId);
		protected Wrk.ProcessId.Reader processId = new Wrk.ProcessId.Reader(R.processId);
		protected Wrk.PrcTaskId.Reader prcTaskId = new Wrk.PrcTaskId.Reader(R.task);
		protected Optimum.Notes.Reader notes = new Optimum.Notes.Reader(Texts.notes);

		/// <summary>
		/// SetConstructorData must run before the General page is built so the readers it shows
		/// hold values; any exception it throws propagates out of CreatePages. Subclasses call this
		/// first and insert their own page at index 0, so General ends up last.
		/// </summary>
		protected override List<Page> CreatePages()
		{
			SetConstructorData();

			return new List<Page>() { (general = new General()) };
		}

		protected override void SetData() { }
		protected abstract string SqlSave();
		/// <summary>
		/// The default empty string makes ValidateSave skip the server call, since it only executes
		/// SQL that HasValue.
		/// </summary>
		protected virtual string SqlCreateSubtables() { return ""; }

		protected override void ValidateSave()
		{
			base.ValidateSave();

			var sql = SqlCreateSubtables();

			if (sql.HasValue())
				Tools.Execute(sql, Settings.Server);
		}

		protected override void ProcessSave()
		{
			base.ProcessSave();

			// A screen with nothing to write on the server (AddAttachments) gives no SqlSave.
			var sql = SqlSave();

			if (sql.HasValue())
				Tools.Execute(sql, Settings.Server);
			// Runs even when SqlSave gave nothing, so the local browse data reflects whatever the
			// save changed.
			SqliteBrowse.RefreshAndNotify();
		}

		/// <summary>
		/// The activity closes only after the long save has succeeded.
		/// </summary>
		protected override void ProcessLongSaveSuccess()
		{
			base.ProcessLongSaveSuccess();

			Finish();
		}

		private void SetConstructorData()
		{
			if (Settings.NetworkConnected)
			{
				var sql =
					@"
					select T1.Id, T4.Id ProcedureId, T4.Name PrcName, T2.Id ProcessId, T2.Description PrcDescription, T3.Id PrcTaskId, T3.Name PrcTskName, T3.Color PrcTskColor, T1.Executed, T3.Routing, T3.PrlPrcJoin
					from Tasks T1
						join Processes T2 on T2.Id = T1.ProcessId
						join PrcTasks T3 on T3.Id = T1.PrcTaskId
						join Procedures T4 on T4.Id = T2.ProcedureId
					where T1.Id = {0}
				";

				// A missing extra reads as 0; the id is formatted into the {0} placeholder, and no
				// matching row leads to RecordNotFoundException.
				var row = Tools.GetDataRow(Tools.Arguments(sql, Tools.ToSql(Intent.GetIntExtra(IdExtra, 0))), Settings.Server);

				if (row is not null)
				{
					if (forExecutedTask != null)
					{
						// Example: with forExecutedTask false and Executed true, opening is
						// refused with xTask_is_done.
						if (forExecutedTask == false && Tools.ToBool(row["Executed"]).Value)
							throw new Exception(R.xTask_is_done);

						if (forExecutedTask == true && !Tools.ToBool(row["Executed"]).Value)
							throw new Exception(R.xTask_is_not_done);
					}

					// IdExtra is "Id", so the same constant names both the intent extra and the
					// result column.
					id.Value = Tools.ToInt(row[IdExtra]);
					processId.Value = IdValue.Create(Tools.ToInt(row["ProcessId"]), row["PrcDescription"].ToString(), true);
					procedureId.Value = Tools.GetIdValue(row, "ProcedureId", "PrcName");
					prcTaskId.Value = Tools.GetIdValue(row, "PrcTaskId", "PrcTskName", "PrcTskColor");
					// Notes are taken from the local SQLite data even on this online path.
					notes.Value = SqliteBrowse.GetNotes(Tools.ToInt(row[IdExtra]).Value);
					// The stored integer is cast straight to Routing.Option.
					routing = (Wrk.Routing.Option)Tools.ToInt(row["Routing"]).Value;
					prlPrcJoin = Tools.ToBool(row["PrlPrcJoin"]).Value;

					var type = GetType();

					// Only Execute and subclasses outside this namespace get custom parameters
					// bound; other screens here, such as AddNotes and AddAttachments, skip it.
					if (type == typeof(Execute) || (type.Namespace != typeof(ActionActivity).Namespace))
						SetParameterValues(Tools.ToInt(row["PrcTaskId"]).Value);
				}
				else
					throw new RecordNotFoundException();
			}
			else
			{
				// The whole local task table is read and filtered in memory by the id extra.
				var row = Settings.Sqlite.Table<SqliteBrowse.Wrk_Tasks_Row>().AsEnumerable().Where(x => x.Id == Intent.GetIntExtra(IdExtra, 0)).FirstOrDefault();

				if (row is not null)
				{
					if (forExecutedTask != null)
					{
						if (forExecutedTask == false && Tools.ToBool(row.Executed).Value)
							throw new Exception(R.xTask_is_done);

						if (forExecutedTask == true && !Tools.ToBool(row.Executed).Value)
							throw new Exception(R.xTask_is_not_done);
					}

					id.Value = row.Id;
					processId.Value = IdValue.Create(row.ProcessId, row.PrcDescription);
					procedureId.Value = IdValue.Create(row.ProcedureId, row.PrcName);
					prcTaskId.Value = IdValue.Create(row.PrcTaskId, row.PrcTskName, row.GetPrcTskColor());
					notes.Value = row.Notes;
					this.routing = (Wrk.Routing.Option)row.Routing;
					prlPrcJoin = Tools.ToBool(row.PrlPrcJoin).Value;

					var type = this.GetType();

					if (type == typeof(Execute) || (type.Namespace != typeof(ActionActivity).Namespace))
						SetParameterValues(row.PrcTaskId);
				}
				else
					throw new RecordNotFoundException();
			}
		}

		/// <summary>
		/// Reflects over public and non-public instance properties carrying TaskParameterAttribute
		/// and assigns each one a value converted to its type. It throws on any mismatch between
		/// those properties and the stored parameters.
		/// </summary>
		private void SetParameterValues(int prcTaskId)
		{
			// parameters and keys are deferred LINQ queries, so they are re-evaluated on each
			// enumeration below.
			var parameters = GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(x => x.GetCustomAttributes(typeof(TaskParameterAttribute), true).Any()).Select(x => new { Name = x.Name, DefaultValue = (x.GetCustomAttributes(typeof(TaskParameterAttribute), true).OfType<TaskParameterAttribute>().First()).DefaultValue });
			var keys = parameters.Select(x => x.Name);
			var values = new Dictionary<string, string>();

			// A duplicate Name among the rows would make Dictionary.Add throw.
			foreach (DataRow row in Tools.GetDataTable(Tools.Arguments("select Name, Value from PrcTskParameters where PrcTaskId = {0}", Tools.ToSql(prcTaskId)), Settings.Server).Rows.OfType<DataRow>().AsEnumerable())
				values.Add(row["Name"].ToString(), Tools.ToStr(row["Value"]));

			// A default fills in only for a name with no stored row; a null default leaves the
			// name missing.
			foreach (var x in parameters)
				if (!values.Keys.Contains(x.Name) && x.DefaultValue is not null)
					values.Add(x.Name, x.DefaultValue);

			// Every marked property needs a value. For example, a property Limit with no row and
			// no default fails here, naming Limit.
			var key = keys.FirstOrDefault(x => !values.Keys.Contains(x));

			if (key.HasValue())
				throw new Exception(Tools.Arguments(R.xCustom_parameter_0_is_not_specified, key));

			// The reverse check: every stored parameter must match a marked property.
			key = values.Keys.FirstOrDefault(x => !keys.Contains(x));

			if (key.HasValue())
				throw new Exception(Tools.Arguments(R.xCustom_parameter_0_is_specified_but_not_defined, key));

			foreach (var x in keys)
			{
				var property = GetType().GetProperty(x, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				var value = values[x];

				try
				{
					// A string property accepts an empty value; any other type must have non-empty
					// text.
					if ((property.PropertyType != typeof(string)) && !value.HasValue())
						throw new Exception(R.xCustom_parameters_contain_empty_values);

					if (property.PropertyType == typeof(string))
						property.SetValue(this, Tools.ToStr(value));
					else if (property.PropertyType == typeof(bool))
						property.SetValue(this, Tools.ToBool(value).Value);
					else if (property.PropertyType == typeof(int))
						property.SetValue(this, Tools.ToInt(value, true).Value);
					else if (property.PropertyType == typeof(decimal))
						property.SetValue(this, Tools.ToDecimal(value, true).Value);
					else if (property.PropertyType == typeof(DateTime))
						property.SetValue(this, Tools.ToDateTime(value, true).Value);
					else
						throw new Exception(Tools.Arguments(R.xType_0_is_not_supported, property.PropertyType.FullName));
				}
				catch (Exception ex)
				{
					throw new Exception($"{Messaging.InnermostException(ex).Message}\n\n{Tools.Arguments(R.xError_processing_custom_parameter_0, x)}");
				}
			}

			// Subclass hook, called only after all parameters have been assigned.
			ValidateParameters();
		}

		protected virtual void ValidateParameters() { }
		
		#region General
		/// <summary>
		/// Page listing the header fields loaded by SetConstructorData, read from the owning
		/// activity.
		/// </summary>
		protected class General : Page
		{
			public General() : base(Texts.general) { }

			protected override void CreatePage()
			{
				var self = (ActionActivity)Activity;

				AddFragment(new Entry(self.id));
				AddFragment(new GroupSeparator());
				AddFragment(new Entry(self.procedureId));
				AddFragment(new Entry(self.processId));
				AddFragment(new Entry(self.prcTaskId));
				AddFragment(new Entry(self.notes));
			}
		}
		#endregion
	}
}
