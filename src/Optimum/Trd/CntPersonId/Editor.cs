/*
 * Id editor and reader for contact persons. It searches first by function name and then by full
 * name, and it lists only active persons ordered by full name.
 */
using System.Collections.Generic;
using Optimum.Library;

namespace Optimum.Trd.CntPersonId
{
    class Editor : SqlIdEditor<CntPersons.Browse, CntPersons.Detail>
    {
        /// <summary>
        /// The format string is the condition used to select a person by id.
        /// </summary>
        public Editor(string label) : base(label, "CntPersons.Id = {0}") { }

        protected override List<IdEditorSearchColumn> CreateSearchColumns()
        {
            // Function name must match exactly. The final full-name column takes an exact
            // condition and a substring condition built with like '%' + value + '%'.
            return new List<IdEditorSearchColumn>()
					{
						new SqlIdEditorSearchColumn<CntPersons.Browse, CntPersons.Detail>(this, "CntPrsFunctions.Name = {0}"),
						new SqlIdEditorFinalSearchColumn<CntPersons.Browse, CntPersons.Detail>(this, "CntPersons.FllName = {0}", "CntPersons.FllName like '%' + {0} + '%'")
					};
        }

        public override string SqlSelect(string sqlWhere)
        {
            string where = "";
            // SqlWhere from the base and the caller's sqlWhere each add " and <condition>" when
            // non-empty, and the result goes at {0} after CntPersons.Active = 1.
            if (SqlWhere.HasValue()) where += " and " + SqlWhere;
            if (sqlWhere.HasValue()) where += " and " + sqlWhere;

            return Tools.Arguments(@"
					select CntPersons.Id, CntPersons.FllName Name, CntPersons.Color
					from CntPersons
						left join CntPrsFunctions on CntPrsFunctions.Id = CntPersons.CntPrsFunctionId
					where CntPersons.Active = 1
						{0}
					order by CntPersons.FllName
				", where);
        }
    }

    class Reader : IdReader<CntPersons.Detail>
    {
        public Reader(string label) : base(label)
        {
        }
    }
}
