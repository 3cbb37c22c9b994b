/*
 * Shows one task's main fields as entries grouped under separators. CreatePage adds an Entry for
 * each reader field, and SetData loads a single row by task id, joining process, procedure,
 * template task and employee, then assigns each reader's Value. Because the readers are fields,
 * the entries in the layout and the values loaded by SetData are the same objects.
 */
using Android.App;
using System.Data;
using System.Globalization;

using Optimum.Library;
using Optimum.Wrk;
using Optimum.Org;

namespace Optimum.Wrk.Tasks
{
	partial class Detail
	{
        protected class General : DetailPage
        {
			/// <summary>
			/// Each reader holds one displayed value, and the same instance is both wrapped in an
			/// Entry by CreatePage and filled by SetData.
			/// </summary>
			protected TaskId.Reader sourceId = new (R.sourceId);
			protected TaskId.NativeReader id = new(Texts.no);
			protected  ProcedureId.Reader procedureId = new (R.procedureId);
			protected ProcessId.Reader processId = new (R.processId);
			protected PrcTaskId.Reader prcTaskId = new (R.task);
			/// <summary>
			/// insDtTime, asgDtTime and schDtTime share the same label, so the group separator
			/// placed above each one is what distinguishes them.
			/// </summary>
			protected DtTime.Reader insDtTime = new (Texts.date);
			protected DtTime.Reader dlnDtTime = new (R.dlnDtTime);
			protected DtTime.Reader asgDtTime = new (Texts.date);
			protected DtTime.Reader schDtTime = new (Texts.date);
			protected Hours.Reader schDuration = new (R.duration);
			protected Org.EmployeeId.Reader employeeId = new (R.employeeId);

            public General() : base(Texts.general) { }
            protected override void CreatePage()
			{
				AddFragment(new GroupSeparator(R.task));
				AddFragment(new Entry(sourceId));
				AddFragment(new Entry(id));

				AddFragment(new GroupSeparator());
				AddFragment(new Entry(procedureId));
				AddFragment(new Entry(processId));
				AddFragment(new Entry(prcTaskId));

				AddFragment(new GroupSeparator(Texts.insert));
				AddFragment(new Entry(insDtTime));
				AddFragment(new Entry(dlnDtTime));

				AddFragment(new GroupSeparator(R.assignment));
				AddFragment(new Entry(asgDtTime));
				AddFragment(new Entry(employeeId));

				AddFragment(new GroupSeparator(R.schedule));
				AddFragment(new Entry(schDtTime));
				AddFragment(new Entry(schDuration));
			}
            protected override void SetData(string sqlId)
            {
				// sqlId is parsed as an invariant integer and written back out before
				// substitution, so a non-numeric id throws FormatException instead of reaching the
				// SQL text.
				string sqlSelect = Tools.Arguments(@"
						select T1.Id, T1.SourceId, T3.Id ProcedureId, T3.Name PrcName, T2.Id ProcessId, T2.Description PrcDescription, T4.Id PrcTaskId, T4.Name PrcTskName, T4.Color PrcTskColor,
							T1.InsDtTime, T1.DlnDtTime,	T1.AsgDtTime, T1.SchDtTime, T1.SchDuration, T5.Id EmployeeId, T5.Code EmpCode
						from Tasks T1
							join Processes T2 on T2.Id = T1.ProcessId
							join Procedures T3 on T3.Id = T2.ProcedureId
							join PrcTasks T4 on T4.Id = T1.PrcTaskId
							left join Employees T5 on T5.Id = T1.EmployeeId
						where T1.Id = {0}
					", int.Parse(sqlId, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
				// Inner joins drop a task whose process, procedure or template task row is
				// missing, so the null branch covers those cases as well as an unknown id.
				DataRow rw = Settings.Server.GetDataRow(sqlSelect);
				if (rw != null)
				{
					id.Value = Tools.ToInt(rw["Id"]);
					sourceId.Value = Tools.ToInt(rw["SourceId"]);
					procedureId.Value = Tools.GetIdValue(rw, "ProcedureId", "PrcName");
					// The process is built directly with its Description as its text, unlike the
					// other id fields, which go through Tools.GetIdValue.
					processId.Value = IdValue.Create(Tools.ToInt(rw["ProcessId"]), rw["PrcDescription"].ToString(), true);
					// The template task's value also carries its Color column.
					prcTaskId.Value = Tools.GetIdValue(rw, "PrcTaskId", "PrcTskName", "PrcTskColor");
					insDtTime.Value = Tools.ToDateTime(rw["InsDtTime"]);
					dlnDtTime.Value = Tools.ToDateTime(rw["DlnDtTime"]);
					asgDtTime.Value = Tools.ToDateTime(rw["AsgDtTime"]);
					schDtTime.Value = Tools.ToDateTime(rw["SchDtTime"]);
					schDuration.Value = Tools.ToDecimal(rw["SchDuration"]);
					// EmployeeId and EmpCode come from the left join, so they are null in the row
					// for a task without an employee.
					employeeId.Value = Tools.GetIdValue(rw,"EmployeeId","EmpCode");
				}
				else
					throw new RecordNotFoundException();
            }
        }
    }
}
