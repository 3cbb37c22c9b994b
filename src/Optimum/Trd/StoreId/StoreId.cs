/*
 * Lets the user pick a store by Id through Stores.Browse and Stores.Detail, with a read-only
 * Reader counterpart. Typed text can match FllCode exactly, or Name exactly or as a substring.
 */
using System.Collections.Generic;
using Optimum.Library;

namespace Optimum.Trd.StoreId
{
	class Editor : SqlIdEditor<Stores.Browse, Stores.Detail>
	{
		public Editor(string label)
			: base(label, "Id = {0}")
		{
		}

		protected override List<IdEditorSearchColumn> CreateSearchColumns()
		{
			return new List<IdEditorSearchColumn>()
			{
				new SqlIdEditorSearchColumn<Stores.Browse, Stores.Detail>(this, "FllCode = {0}"),
				new SqlIdEditorFinalSearchColumn<Stores.Browse, Stores.Detail>(this, "Name = {0}", "Name like '%' + {0} + '%'")
			};
		}

		#region SqlIdEditor<Stores.Browse,Stores.Detail> members

		public override string SqlSelect(string sqlWhere)
		{
			string sqlCommand_where = "";
			// The editor-wide SqlWhere and the per-call sqlWhere each add their own and clause, so
			// either one can be empty.
			if (Tools.HasValue(SqlWhere))
				sqlCommand_where += " and " + SqlWhere;
			if (Tools.HasValue(sqlWhere))
				sqlCommand_where += " and " + sqlWhere;
			return Tools.Arguments(@"
					select Id, FllCode Name
					from Stores
					where Active = 1
						{0}
					order by FllCode
				", sqlCommand_where);
		}

		#endregion
	}

	class Reader : IdReader<Stores.Detail>
	{
		public Reader(string label)
			: base(label)
		{
		}
	}
}
