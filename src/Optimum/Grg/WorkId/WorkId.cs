/*
 * Lets the user pick an in-progress work by number, prefixed number, customer company or process
 * description, and supplies a text box for showing a work's description. Editor's list comes from
 * a query that joins each work to its process and customer company and keeps only in-progress
 * processes.
 */
using System.Collections.Generic;
using Android.Widget;

using static Optimum.Library.Tools;

namespace Optimum.Grg.WorkId
{
    internal class Editor : Library.SqlIdEditor<Works.Browse, Works.Detail>
    {
        public Editor(string label) : base(label, "Works.Id = {0}")
        {
        }

        protected override List<Library.IdEditorSearchColumn> CreateSearchColumns()
        {
            var result = new List<Library.IdEditorSearchColumn>();
            result.Add(new Library.SqlIdEditorSearchColumn<Works.Browse, Works.Detail>(this, "Works.No = {0}"));
            // Matches the entered text against the work number prefixed with the first GrgTrnTypes
            // entry and a dash; the inner {0} survives formatting and stays as the slot for the
            // entered value.
            result.Add(new Library.SqlIdEditorSearchColumn<Works.Browse, Works.Detail>(this, Library.Tools.Arguments("'{0}-' + {1}", Settings.GrgTrnTypes[0], "Works.No = {0}")));
            result.Add(new Library.SqlIdEditorSearchColumn<Works.Browse, Works.Detail>(this, "Companies.Name = {0}"));
            result.Add(new Library.SqlIdEditorFinalSearchColumn<Works.Browse, Works.Detail>(this, "Processes.Description = {0}", "Processes.Description like '%' + {0} + '%'"));
            return result;
        }

        public override string SqlSelect(string sqlWhere)
        {
            var where = "";
            if (Library.Tools.HasValue(SqlWhere)) where += " and " + SqlWhere;
            // The editor's own filter and the caller's filter are each appended with and after the
            // status test, so with neither set every in-progress work is listed.
            if (Library.Tools.HasValue(sqlWhere)) where += " and " + sqlWhere;
            return Library.Tools.Arguments
                (
                    @"
					select Works.Id, Processes.Description Name, Companies.Name CmpName
					from Works
						join Processes on Processes.Id = Works.ProcessId
						join Companies on Companies.Id = Works.CstCompanyId
					where Processes.Status = {0}
						{1}
					order by Processes.Description
				",
                    Library.Tools.ToSql(Library.Tools.ToInt(Wrk.PrcStatus.Option.InProgress)),
                    where
                );
        }

        public void Clear()
        {
            Box.Text = string.Empty;
        }
    }

    class Reader : Library.DbTextBox
    {
        public Reader(string label) : base(label, "dtSmlNotes", true)
        {
        }
    }
}
